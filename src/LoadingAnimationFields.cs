/*
 * A ScriptableObject asset, created from the editor's asset menu, that holds tunable rotate and
 * fill settings for a loading animation.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LoadingAnimationFields", menuName = "Loading Utility/Animation Fields", order = 100)]
public class LoadingAnimationFields : ScriptableObject
{
    public float              rotateSpeed = 360f;
    public float              rotateDuration = 1f;
    public float              fillDuration = 1f;
    public float              fillSpeed = 1f;
}
