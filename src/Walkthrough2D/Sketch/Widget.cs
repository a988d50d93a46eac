/*
 * Base widget state. Show toggles the entity's core object when it exists.
 */
namespace Walkthrough2D.Sketch {
	using UnityEngine;

	public class Widget : BaseComponent {
		public GameObject go;
		public BoxCollider collider;
		public WidgetType type;

		public void Show( bool show ) {
			if (entity.core.gameObject != null) {
				entity.core.gameObject.SetActive( show );
			}
		}
	}
}
