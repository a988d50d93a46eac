/*
 * Component that ties an ObjectInfo to its 2D view. Create builds a new entity holding Object2D
 * and ProceduralView, and a modification checker that watches the source GameObject. One
 * Object2DBuilder is wired in as the view's creator, destroyer and refresher. Callers then pass
 * the modified set to SetupDirtyChecker, call view.creator.Create(), and only then call
 * AttachSelectable, which reads the builder's created view. AttachSelectable chooses sprite-based
 * or line-based touch, highlight and bounds, depending on whether the builder has an svg.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using Walkthrough2D.Sketch;
using Material = UnityEngine.Material;
using Transform = UnityEngine.Transform;

namespace Walkthrough2D {
	public sealed class Object2D : BaseComponent {
		public ObjectInfo objectInfo { get; private set; }

		public ProceduralView view { get; private set; }

		#region Refresher

		IsSourceModified isModified;

		#endregion

		public bool isSolid { get; private set; }

		public Dictionary<string, VectorLine> lines { get; private set; }
		public Object2DBuilder viewBuilder { get; private set; }

		internal static Object2D Create(ObjectInfo objInfo, Transform parent,
			MmCamera zoomingCamera) {
			// A null ObjectInfo yields null instead of an Object2D.
			if (objInfo == null) {
				return null;
			}
			var obj2D = Create(objInfo);
			var builder = new Object2DBuilder(objInfo, parent, zoomingCamera);

			obj2D.isSolid = true;

			obj2D.SetupBuilderFields(builder);
			obj2D.viewBuilder = builder;
			obj2D.lines = builder.lines;
			// The checker compares against the 3D object's GameObject; its modifiedSet stays unset
			// until SetupDirtyChecker is called.
			obj2D.isModified.sourceGo = objInfo.gameObject;

			return obj2D;
		}

		static Object2D Create(ObjectInfo source) {
			var entity = BaseEntity.Create();
			var object2D = entity.AddComponent<Object2D>();
			object2D.objectInfo = source;
			object2D.view = entity.AddComponent<ProceduralView>();

			var isModifier = object2D.isModified = new IsSourceModified();
			object2D.view.SetNeedsModifyChecker(isModifier);

			return object2D;
		}

		/// <summary>
		/// The constraint lets one builder fill all three view roles, and the entity core is
		/// pointed at the builder's createdView.
		/// </summary>
		void SetupBuilderFields<T>(T builder)
			where T : ViewCreator, ViewDestroyer, ViewRefresher {
			view.SetCreator(builder)
				.SetDestroyer(builder)
				.SetRefresher(builder);
			entity.core.SetCore(builder.createdView);
		}

		public void SetupDirtyChecker(HashSet<GameObject> modifiedObjects) {
			isModified.modifiedSet = modifiedObjects;
		}

		public void AttachSelectable(W2DStructure structure) {
			// The view must already have been created, because createdView's GameObject is read
			// here.
			var view = viewBuilder.createdView.gameObject;
			IHighlight highlight = Selectable.defaultHighlight;
			ITouchable touch = Selectable.defaultTouch;
			ScreenBoundable visibleBounds = null;

			Camera cam = structure.mainCamera;

			// SVG objects are touched through a child collider and highlighted through a child
			// sprite; other objects use their Vectrosity line dictionary for touch, highlight and
			// bounds.
			if (viewBuilder.svg != null) {
				var boxCol = view.GetComponentInChildren<Collider>();
				var spriteRen = view.GetComponentInChildren<SpriteRenderer>();
				touch = new TouchCollider(cam, boxCol);
				highlight = new HighlightObject2D(spriteRen);
				visibleBounds = new SpriteRenderBounds(spriteRen, cam);
			}
			else {
				var lineDict = viewBuilder.lines;
				touch = new TouchLineDictionary(lineDict);
				highlight = new HighlightVectorLines(lineDict);
				visibleBounds = new VectorLineBounds(lineDict, cam);
			}

			// Only this touch/highlight selectable is returned from AddSelectable and registered
			// with the structure; the menu, bounds, select and move behaviours go on the same
			// entity.
			var selectable = entity.AddSelectable(touch, highlight);

			var menu = new ObjectAccordionInfo("Delete", SelectionGroupType.SKETCHOBJECT);

			entity.AddSelectable(menu);
			entity.AddSelectable(visibleBounds);
			entity.AddSelectable(new SelectObject2D(structure as SketchStructure, this));
			entity.AddSelectable(new MoveObject2D(objectInfo, this, highlight));


			var bench = objectInfo.GetKitchenBench();
			var stairs = objectInfo.GetStairs();
			// A kitchen bench takes precedence over the generic object tracker when choosing the
			// scene element.
			SceneElement element = bench != null
				? SceneTrackers.GetKitchenBench(bench)
				: objectInfo != null ? SceneTrackers.GetObject(objectInfo) : null;

			selectable.SetElement(element);
			structure.selectables.Add(selectable);
		}
	}
}
