/*
 * Holds the wall being created. emptyWall is one shared sentinel, and IsEmpty compares by
 * reference, so a different instance with a null reference is not empty.
 */
namespace Walkthrough2D.Sketch {
	using UnityEngine;

	public class CreateWallState {
		public static readonly CreateWallState emptyWall = new CreateWallState {
			wall2DReference = null,
		};
		public WallReference wall2DReference;
		public bool isReady;

		public Wall wall3D {
			get { return wall2DReference == null
					? null
					: wall2DReference.wall; }
		}
	}

	public static class CreateWallStateExtension {
		public static bool IsEmpty( this CreateWallState wallState ) {
			return wallState == CreateWallState.emptyWall;
		}
	}
}
