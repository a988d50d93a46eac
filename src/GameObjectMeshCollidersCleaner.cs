/*
 * Hands its GameObject to Utils.DestroyHierarchyMeshCollidersMeshes when the object is destroyed.
 */
using UnityEngine;

public class GameObjectMeshCollidersCleaner : MonoBehaviour {

    void OnDestroy() {
        Utils.DestroyHierarchyMeshCollidersMeshes(gameObject);
    }
}
