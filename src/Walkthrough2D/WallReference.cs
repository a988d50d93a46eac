/*
 * Entity component linking a 3D Wall to its flat 2D top view. Create puts WallReference and
 * VisibleComponent on a new entity around the wall's renderer, looks up the wall's scene element,
 * and returns null when the wall has no start joint. DrawWalls builds views only for walls that
 * have outline vertices. For each one, CreateFullWallViews makes a View2D under the holder, adds a
 * MeshCollider and fills both through UpdateWallReference, which can be called again to rebuild
 * them. The materials are created lazily and shared statically. UpdateOpeningReferences refreshes
 * the already registered 2D doors, windows and empty openings that belong to the wall's openings.
 */
using System.Collections.Generic;
using APEX;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
	public sealed class WallReference : BaseComponent {
		Wall _wall;
		public SceneElement element { get; private set; }

		public VisibleComponent visible { get; private set; }

		public View2D wall2D;
		public MeshCollider wall2DCollider;

		static Material mSharedMaterial;
		static Material mSharedHighlightMaterial;
		static Material mSharedGhostMaterial;

		public static readonly WallReference NullWall = new WallReference();

		#region API

		public Vector3[] outlineVertices {
			get {
				// Builds a new array on each access, reading the Wall component from the entity's
				// GameObject instead of the cached _wall.
				return entity.GetGameObject().GetComponent<Wall>().GetOutline().ToArray();
			}
		}

		public Wall wall {
			// Looked up from the entity's GameObject on first use and kept in _wall afterwards.
			get { return _wall = _wall ?? entity.GetGameObject().GetComponent<Wall>(); }
		}

		public float thickness {
			get { return wall.thickness; }
		}

		public bool hasValidProperties {
			get {
				// A wall without a start joint counts as invalid, and Create returns null for it.
				return wall.startJoint != null;
			}
		}

		public GameObject createdWall {
			get {
				return wall2D.GetGameObject();
			}
		}

		public static Material sharedMaterial {
			get {
				mSharedMaterial = mSharedMaterial ?? W2DUtils.CreateUnlitMaterial(Color.black);
				return mSharedMaterial;
			}
		}

		public static Material sharedHighlightMaterial {
			get {
				if (mSharedHighlightMaterial == null) {
					var color = Color.yellow;
					// Yellow at 65% opacity, so the walls stay visible under the highlight.
					color.a = 0.65f;
					mSharedHighlightMaterial = W2DUtils.CreateUnlitTransparentMaterial(color);
				}
				return mSharedHighlightMaterial;
			}
		}

		public static Material sharedGhostMaterial {
			get {
				if (mSharedGhostMaterial == null) {
					mSharedGhostMaterial =
						W2DUtils.CreateUnlitMaterial(Color.Lerp(Color.gray, Color.white, 0.75f));
				}
				return mSharedGhostMaterial;
			}
		}

		#endregion

		#region static methods

		public static bool IsValidWall(GameObject target) {
			// Only the "Wall" tag is checked.
			return target.CompareTag("Wall");
		}

		public static WallReference Create(Wall wall) {
			return Create(wall.GetComponent<MeshRenderer>());
		}

		public static WallReference Create(MeshRenderer renderer) {
			var entity = BaseEntity.Create();
			// Cached on the entity so later code can reach the WallReference from the entity
			// itself.
			var wallReference = entity.cached.wallReference = entity.AddComponent<WallReference>();
			entity.cached.visible = entity.AddComponent<VisibleComponent>();

			entity.core.SetCore(renderer.gameObject);
			entity.cached.visible.SetVisible(renderer);

			// The scene element is looked up before validity is checked.
			wallReference.element = SceneTrackers.GetWall(wallReference.wall);
			if (!wallReference.hasValidProperties) {
				return null;
			}
			return wallReference;
		}

		public static GameObject CreateWallHolder() {
			return new GameObject {transform = {position = Vector3.zero}, name = "WallHolder"};
		}


		public static void DrawWalls(ICollection<WallReference> walls, Transform holder) {
			foreach (var wallReference in walls) {
				var verts = wallReference.outlineVertices;
				// Walls with an empty outline are logged and skipped and get no wall2D;
				// UpdateWallReference and AddSelectableOnWallReference then return early for them.
				if (verts.Length == 0) {
					Debug.LogWarning(wallReference.entity.core.gameObject.name + " has invalid vert count");
					continue;
				}
				CreateFullWallViews(wallReference, holder);
			}
		}

		public static void UpdateOpeningReferences(WallReference wallRef, W2DStructure structure) {
			List<Selectable> selectables = structure.selectables;
			var wall = wallRef.wall;
			// Every selectable is compared against each opening, so the cost is openings ×
			// selectables; for each opening only the first non-null of door, window or empty
			// opening is matched.
			for (var index = 0; index < wall.openings.Count; index++) {
				var o = wall.openings[index];
				for (var sIndex = 0; sIndex < selectables.Count; sIndex++) {
					var selectable = selectables[sIndex];
					if (o.door != null) {
						var door = selectable.GetDoor();
						if (door != null) {
							if (o.door == door.door) {
								CreateDoorRepresentations.UpdateDoorReference(door, structure.initialCam.unityCamera);
							}
						}
					}
					else if (o.window != null) {
						var window = selectable.GetWindow();
						if (window != null) {
							if (o.window == window.window) {
								CreateWindowRepresentations.UpdateWindowReference(window);
							}
						}
					}
					else if (o.emptyOpening != null) {
						var empty = selectable.GetEmptyOpening();
						if (empty != null) {
							if (o.emptyOpening == empty.opening.emptyOpening) {
								CreateEmptyOpeningRepresentation.UpdateOpeningReference(empty,
									structure.initialCam.unityCamera);
							}
						}
					}
				}
			}
		}

		public static View2D CreateFullWallViews(WallReference wallReference, Transform wallHolder) {
			if (wallHolder == null || wallReference == null) return null;

			var wallView = View2D.CreateNew(wallHolder.transform, wallReference.entity, sharedMaterial);
			wallView.GetTransform().FollowParentYAxis();
			wallReference.wall2D = wallView;
			// The collider is added before UpdateWallReference, which gives it the same mesh as
			// the filter.
			wallReference.wall2DCollider = wallView.GetGameObject().AddComponent<MeshCollider>();
			// Overrides the "Minimap" layer that View2D.Create assigned.
			wallView.GetGameObject().layer = LayerMask.NameToLayer("Sketch");
			UpdateWallReference(wallReference);
			return wallView;
		}

		//This rebuilds the top mesh of wall2D and its collider
		public static void UpdateWallReference(WallReference wallReference) {
			if (wallReference.wall2D == null) {
				return;
			}
			// The filter's existing mesh is cleared and reused as the triangulation target; a new
			// Mesh is made only on the first build.
			var polyMesh = new PolyMesh(null, -1);
			wallReference.wall.CreateWallTopMesh(polyMesh, 0f, false, true, false, true, -1);
			var filter = wallReference.wall2D.visible.filter;
			var mesh = filter.sharedMesh;
			if (mesh == null) {
				mesh = new Mesh();
			}
			else {
				mesh.Clear();
			}
			polyMesh.LocalTransform(wallReference.wall.transform);
			mesh = polyMesh.Triangulate(mesh, 0.001f);
			filter.sharedMesh = mesh;
			// The collider gets the same mesh that is drawn, so touches match the visible wall
			// top.
			wallReference.wall2DCollider.sharedMesh = mesh;
		}

		#endregion

		public bool IsDiagonal() {
			var dir = wall.GetDirection();
			// Diagonal unless the direction is almost parallel to the X or Z axis; for example, a
			// direction of (1,0,0) is not diagonal, but a normalized (1,0,1) is.
			if (dir.AlmostParallel(Vector3.right, 0.001f) || dir.AlmostParallel(Vector3.forward, 0.001f))
				return false;

			return true;
		}

		#region cleanup

		public void Destroy() {
			// Destroys this entity and, when a 2D view exists, also that view's entity and
			// GameObject.
			BaseEntity.DestroyEntity(entity);
			if (wall2D != null) {
				BaseEntity.DestroyEntity(wall2D.entity);
				wall2D.entity.GetGameObject().DestroyObject(true);
			}
		}

		#endregion
	}
}
