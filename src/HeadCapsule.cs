/*
 * Adds a capsule collider that takes over from a given one, copying its radius and height and
 * disabling the old one, and keeps its own world rotation at identity.
 */
using UnityEngine;

public class HeadCapsule : MonoBehaviour
{
    CapsuleCollider capsule;

    void Awake()
    {
        capsule = gameObject.AddComponent<CapsuleCollider>();
        name = "HeadCapsule";
    }

    public void UpdatePosition(CapsuleCollider previousCollider)
    {
        previousCollider.enabled = false;

        capsule.radius = previousCollider.radius;
        capsule.height = previousCollider.height;

        Transform parentTransform = transform.parent;
        Quaternion parentRot = parentTransform.rotation; //backup parent rotation
        parentTransform.rotation = Quaternion.identity;

        transform.localPosition = Vector3.zero;

        Vector3 center = Vector3.zero;
        // For a height of 0.3 the centre sits at 0.1 - 0.15 = -0.05 on local y, lowering the
        // capsule below this object's origin.
        center.y += 0.1f - previousCollider.height / 2f;
        capsule.center = center;

        parentTransform.rotation = parentRot; //restore parent rotation
    }

    void Update()
    {
        if(transform.hasChanged)
            transform.rotation = Quaternion.identity;
    }
}
