/*
 * Tracks one ghosted storey and the walls mirrored for it. wallPairs maps each 3D Wall to the
 * WallReference created in AddWall. The walls and storeys trackers receive matching adds and
 * removes. updatedWalls collects references of tracked walls on the current storey that were
 * changed since the last ClearState. SetTargetStorey replaces the current storey; passing null
 * just removes it.
 */
namespace Walkthrough2D.Sketch {
	using System.Collections.Generic;
	using UnityEngine;

	public class GhostStorey : BaseComponent {
		public ComponentTracker<WallReference> walls { get; private set; }
		public ComponentTracker<StoreyReference> storeys { get; private set; }
		public HashSet<WallReference> updatedWalls { get; private set; }
		private Dictionary<Wall, WallReference> wallPairs;
		public Transform ghostHolder;
		private StoreyReference currentStorey;

		public GhostStorey() {
			wallPairs = new Dictionary<Wall, WallReference>();
			walls = new ComponentTracker<WallReference>();
			storeys = new ComponentTracker<StoreyReference>();
			updatedWalls = new HashSet<WallReference>();
		}

		/// <summary>
		/// Returns false while no storey is targeted.
		/// </summary>
		public bool IsWallOnGhostedStorey( Wall wall ) {
			if (currentStorey == null) {
				return false;
			}
			return wall.IsOnSameStorey( currentStorey.storey.transform );
		}

		public void SetTargetStorey( Storey storey ) {
			// replace the last one
			if (currentStorey != null) {
				RemoveCurrentStorey();
			}
			if (storey != null) {
				AddStorey( storey );
			}
		}

		public void UpdateWall(Wall wall) {
			if (wall == null) {
				return;
			}
			// Walls off the ghosted storey, and walls never passed to AddWall, are not recorded.
			if (!IsWallOnGhostedStorey( wall )) {
				return;
			}

			WallReference wallRef;
			if (wallPairs.TryGetValue( wall, out wallRef )) {
				updatedWalls.Add( wallRef );
			}
		}

		public void AddWall(Wall wall) {
			// A repeated AddWall for the same wall is ignored, so each wall gets one reference.
			if (wallPairs.ContainsKey( wall )) {
				return;
			}
			var wallRef = WallReference.Create( wall );
			walls.AddComponent( wallRef );
			wallPairs.Add( wall, wallRef );
		}

		public bool IsWallGhosted(Wall wall) {
			if (wall == null) {
				Utils.LogError( "Unable to handle null walls as Ghosted" );
				return false;
			}
			return wallPairs.ContainsKey( wall );
		}

		public void RemoveWall(Wall wall) {
			if (wall == null) {
				Utils.LogError( "Using Ghost Wall removing with missing reference, possible leaking resources" );
				return;
			}
			WallReference wallRef;
			if (!wallPairs.TryGetValue( wall, out wallRef )) {
				Utils.LogError( "Removing an inexistent tracked wall" );
				return;
			}

			wallPairs.Remove( wall );
			walls.RemovedComponent( wallRef );
		}

		private void AddStorey( Storey storey ) {
			currentStorey = StoreyReference.Create( storey );
			storeys.AddComponent( currentStorey );
		}

		/// <summary>
		/// Requires a current storey; its entity is destroyed, not just untracked.
		/// </summary>
		public void RemoveCurrentStorey() {
			storeys.RemovedComponent( currentStorey );
			BaseEntity.DestroyEntity( currentStorey.entity );
			currentStorey = null;
		}

		public void ClearState() {
			storeys.ClearState();
			walls.ClearState();
			updatedWalls.Clear();
		}

		/// <summary>
		/// Clean leaves currentStorey set.
		/// </summary>
		public void Clean() {
			walls.Clean();
			storeys.Clean();
			wallPairs.Clear();
			updatedWalls.Clear();
		}
	}
}
