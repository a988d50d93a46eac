/*
 * Entity component for a mesh shown in the 2D map. Create wraps an existing MeshRenderer in a new
 * entity with a VisibleComponent, puts its GameObject on the "Minimap" layer and clears the
 * following and dirty flags. CreateAndSetup then links the referenced entity, copies its name,
 * parents the view and applies a material. CreateNew makes a bare GameObject with a MeshFilter and
 * MeshRenderer for that path. The static finders scan every entity carrying a View2D and filter by
 * a predicate.
 */
using System.Collections.Generic;
using APEX;
using UnityEngine;
using Walkthrough2D.Sketch;
using Object = UnityEngine.Object;

namespace Walkthrough2D {
	public sealed class View2D : BaseComponent {
		public bool isFollowing;
		public bool isDirty;

		public VisibleComponent visible {
			get { return entity.cached.visible; }
		}

		public BaseEntity reference { get; private set; }

		static View2D Create(MeshRenderer renderer) {
			var entity = BaseEntity.Create();
			var new2DView = entity.AddComponent<View2D>();
			entity.cached.visible = entity.AddComponent<VisibleComponent>();

			var rendererGameObject = renderer.gameObject;
			// Callers may change this layer afterwards; WallReference.CreateFullWallViews moves
			// wall views to "Sketch".
			rendererGameObject.layer = LayerMask.NameToLayer("Minimap");
			entity.core.SetCore(rendererGameObject);
			entity.cached.visible.SetVisible(renderer);
			new2DView.isFollowing = false;
			new2DView.isDirty = false;

			return new2DView;
		}

		//WallHolder is the parent
		public static View2D CreateAndSetup(MeshRenderer renderer, Transform parent, BaseEntity reference,
			Material material) {
			var mapView = Create(renderer);
			mapView.reference = reference;
			// The name is copied only when the reference has a core GameObject; reference itself
			// is dereferenced, so it must not be null.
			if (reference.core.gameObject != null) {
				mapView.entity.core.gameObject.name = reference.core.gameObject.name;
			}
			if (parent != null) {
				mapView.entity.core.transform.SetParent(parent);
			}
			if (material != null) {
				// Assigned as sharedMaterial, so every view given the same Material shares that
				// one instance.
				mapView.visible.meshRenderer.sharedMaterial = material;
			}
			return mapView;
		}

		public static View2D CreateNew(Transform parent, BaseEntity reference, Material material = null) {
			var obj = new GameObject(); //to be added to the actual map
			obj.AddComponent<MeshFilter>();
			var meshRenderer = obj.AddComponent<MeshRenderer>();
			return CreateAndSetup(meshRenderer, parent, reference, material);
		}

		private delegate bool EntityCondition(View2D minimapView);

		/// <summary>
		/// Returns a new list on every call, in the order FindEntitiesWithComponent yields the
		/// views.
		/// </summary>
		static List<View2D> FindMinimapEntities(EntityCondition predicate) {
			var found = BaseEntity.FindEntitiesWithComponent<View2D>();
			var refined = new List<View2D>();
			for (var i = 0; i < found.Count; i++) {
				var minimapView = found[i];
				if (predicate(minimapView)) {
					refined.Add(minimapView);
				}
			}
			return refined;
		}

		public static List<View2D> GetAllFollowing() {
			return FindMinimapEntities(view => view.isFollowing);
		}

		public static List<View2D> GetAll() {
			return FindMinimapEntities(view => true);
		}
	}
}
