/*
 * Links a 3D source object to its 2D view entity for menu drag and drop. view2D stays null until
 * RelateEntityWithSource is called, so GetViewSelectable depends on that call.
 */
namespace Walkthrough2D.Sketch {
	using UnityEngine;

	public class MenuDroppable : BaseComponent {
		public GameObject source3D { get; private set; }
		public BaseEntity view2D { get; private set; }

		public Selectable GetViewSelectable() {
			return view2D.cached.selectable;
		}

		public static MenuDroppable Create( GameObject source ) {
			var obj = BaseEntity.Create().AddComponent<MenuDroppable>();
			obj.source3D = source;
			obj.isDragging = false;
			return obj;
		}

		public void RelateEntityWithSource( BaseEntity entity ) {
			this.view2D = entity;
		}

		public bool isDragging;
	}
}
