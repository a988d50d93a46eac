/*
 * Each LateUpdate writes heading and pitch onto the euler y and x of a descendant named Head or,
 * failing that, Head_M, keeping its z; with neither found it does nothing.
 */
using UnityEngine;

public class HeadController : MonoBehaviour {

    [HideInInspector]
    public float heading; // y axis

    [HideInInspector]
    public float pitch; // x axis

    [HideInInspector]
    Transform headTransform;

    void Start() {
        headTransform = Utils.FindDescendant(transform, "Head");
        if (headTransform == null) {
            headTransform = Utils.FindDescendant(transform, "Head_M");
        }
    }

    void LateUpdate() {

        if (headTransform == null) {
            return;
        }

        Vector3 rot = headTransform.eulerAngles;
        rot.x = pitch;
        rot.y = heading;
        headTransform.eulerAngles = rot;
    }

}
