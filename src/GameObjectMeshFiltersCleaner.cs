/*
 * Hands its GameObject to Utils.DestroyHierarchyObjectMeshes when the object is destroyed.
 */
using UnityEngine;

public class GameObjectMeshFiltersCleaner : MonoBehaviour {

    void OnDestroy() {
        Utils.DestroyHierarchyObjectMeshes(gameObject);
    }
}
