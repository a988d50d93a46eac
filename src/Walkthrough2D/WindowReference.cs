/*
 * Entity component for a window's 2D representation. Create makes a new entity cached as
 * windowReference and gives it a "Window2D" GameObject that follows the given parent. It asks the
 * Window for a 2D builder, which becomes the creator and destroyer on the entity's ProceduralView.
 * A nested WindowView is registered as the refresher and calls
 * CreateWindowRepresentations.UpdateWindowReference. CreateWindowHolder reparents existing window
 * views under a new holder placed at the origin.
 */
using System.Collections.Generic;
using APEX;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
	public class WindowReference : BaseComponent {
		public Window window;
		internal Window2DBuilder builder2D { get; private set; }

		static Material mSharedMaterial;

		public Wall wall {
			get { return window.opening.wall; }
		}

		public Opening opening {
			get { return window.opening; }
		}

		public float thickness {
			get { return opening.wall.thickness; }
		}

		public static Material sharedMaterial {
			get {
				mSharedMaterial = mSharedMaterial ?? W2DUtils.CreateUnlitMaterial(new Color(255, 255, 255, 1));
				return mSharedMaterial;
			}
		}

		Transform transform2D {
			get { return entity.GetTransform(); }
		}

		public static WindowReference Create(Window window, Transform parent, Camera camera) {
			var entity = BaseEntity.Create();
			var windowReference = entity.cached.windowReference = entity.AddComponent<WindowReference>();
			windowReference.entity.core.SetCore(new GameObject("Window2D"));
			// The transform is parented before window and builder are set.
			windowReference.transform2D.SetParentAndFollow(parent);

			windowReference.window = window;
			var builder2D =
				window.Request2DBuilder(windowReference) as Window2DBuilder;
			windowReference.builder2D = builder2D;

			ProceduralView.AddOrGetProceduralView(entity)
				.SetCreator(builder2D)
				.SetDestroyer(builder2D)
				.SetRefresher(new WindowView(windowReference));

			return windowReference;
		}

		public static GameObject CreateWindowHolder(ICollection<WindowReference> windows) {
			var holder = new GameObject("WindowHolder");
			holder.transform.position = Vector3.zero;
			var holderTransform = holder.transform;
			foreach (var windowReference in windows) {
				// Reparenting moves each window view away from the parent it was given in Create.
				windowReference.transform2D.SetParentAndFollow(holderTransform);
			}
			return holder;
		}

		class WindowView : ViewRefresher {
			public WindowReference window { get; private set; }

			public WindowView(WindowReference windowReference) {
				window = windowReference;
			}

			/// <summary>
			/// A refresh rebuilds the window's representation through UpdateWindowReference, the
			/// same call that WallReference.UpdateOpeningReferences uses.
			/// </summary>
			public void Refresh() {
				CreateWindowRepresentations.UpdateWindowReference(window);
			}
		}
	}
}
