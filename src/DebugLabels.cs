/*
 * Declares a static DrawText call taking a position, text, optional color and duration.
 */
using UnityEngine;

public class DebugLabels : MonoBehaviour {

	public static void DrawText(Vector3 pos, string text, Color? color = null, float duration = 0f){
	}
}
