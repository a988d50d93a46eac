/*
 * Extension that allows a 2D view only when the component exists and is active in the hierarchy,
 * and its scene element exists without Has2D already set.
 */
using UnityEngine;

namespace Walkthrough2D {
	public static class Object2DHelper {
		public static bool CanCreate2D<T>(this T target, SceneElement sceneElement) where T : Component {
			if (target == null) {
				return false;
			}
			if (!target.gameObject.activeInHierarchy) {
				return false;
			}
			if (sceneElement == null) {
				return false;
			}
			if (sceneElement.Has2D) {
				return false;
			}
			return true;
		}
	}
}
