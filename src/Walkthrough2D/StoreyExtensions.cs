/*
 * Extension checks for whether a room or a wall belongs to a given storey Transform; the wall form
 * returns false when the wall has no storey.
 */
using UnityEngine;

namespace Walkthrough2D {
	public static class StoreyExtensions {
		public static bool IsOnSameStorey(this ArchRoom room, Transform storey) {
			return room.storey.transform == storey.transform;
		}
		public static bool IsOnSameStorey(this Wall wall, Transform storey) {
			return wall.storey != null && wall.storey.transform == storey;
		}
	}
}
