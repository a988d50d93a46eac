/*
 * Lookups that read a WindowReference from an entity's cache, where WindowReference.Create stores
 * it, or from a selectable's entity; HasWindow and TryGetWindow report whether that entry is
 * non-null.
 */
namespace Walkthrough2D {
	public static class WindowDataExtension {
		public static bool HasWindow(this BaseEntity entity) {
			return entity.GetWindow() != null;
		}

		public static bool TryGetWindow(this BaseEntity entity, out WindowReference window) {
			// The out value is assigned even when null, so window is null whenever the result is
			// false.
			return (window = entity.GetWindow()) != null;
		}

		public static WindowReference GetWindow(this BaseEntity entity) {
			return entity.cached.windowReference;
		}

		public static bool HasWindow(this Selectable selectable) {
			return selectable.entity.HasWindow();
		}

		public static WindowReference GetWindow(this Selectable selectable) {
			return selectable.entity.GetWindow();
		}
	}
}
