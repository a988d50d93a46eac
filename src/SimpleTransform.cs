using UnityEngine;

// A snapshot of a transform's world position, rotation and scale, that keeps converting points
// after the object it was taken from has moved.
public class SimpleTransform
{
    public Vector3 position = Vector3.zero;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 scale = Vector3.one;

    public void FromWorld(Transform transform)
    {
        position = transform.position;
        rotation = transform.rotation;
        scale = transform.lossyScale;
    }

    public Vector3 TransformVector(Vector3 vec)
    {
        return rotation * Vector3.Scale(vec, scale);
    }

    public Vector3 TransformPoint(Vector3 pt)
    {
        return position + TransformVector(pt);
    }

    public Vector3 InverseTransformPoint(Vector3 pt)
    {
        Vector3 local = Quaternion.Inverse(rotation) * (pt - position);
        return new Vector3(
            scale.x != 0 ? local.x / scale.x : 0,
            scale.y != 0 ? local.y / scale.y : 0,
            scale.z != 0 ? local.z / scale.z : 0);
    }
}
