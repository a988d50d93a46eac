using UnityEngine;

// Maps a point from one transform's space to another's (see Utils.RelativeTransformPt).
public delegate Vector3 RelativeTransformPtCB(Transform to, Transform from, Vector3 pt, Utils.ToLocalCB toLocalCB);
