/*
 * Implements the walkthrough update hook with an empty Update.
 */
namespace Walkthrough2D.Sketch {
	using UnityEngine;

	public class AddRoomSelectables : IUpdateWalkthrough2D {
		public void Update( W2DStructure structure ) {

		}
	}
}
