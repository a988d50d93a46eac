/*
 * Creates sketch handle widgets from prefabs chosen by WidgetType. Each instantiated object is
 * wrapped in a new entity that gets its core set to it. A handle can also carry an attached wall
 * reference or raw opening, which highlighting code reads.
 */
namespace Walkthrough2D.Sketch {
	using System;
	using UnityEngine;

	public class HandleWidget : Widget {
		const string CURVING_WALL = "Minimap/CurvingWallHandlePrefab";
		const string JOINT_HANDLE = "Minimap/JointHandlePrefab";
		const string WALL_HEIGHT_INDICATOR = "Minimap/WallHeightIndicatorPrefab";
		const string RESIZE_EDGE = "Minimap/ResizeEdgeWidget";
		const string LABEL_MOVE = "Minimap/LabelMoveWidget";
		const string LABEL_ROTATE = "Minimap/LabelRotateWidget";
		const string LABEL_RESIZE = "Minimap/LabelResizeWidget";
		/// <summary>
		/// Indexed by (int)WidgetType, so the entry order must follow the enum's numeric values.
		/// Index 0 holds an empty path.
		/// </summary>
		static string[] widgetPrefabPath = new string[] {
			String.Empty,
			CURVING_WALL,
			JOINT_HANDLE,
			WALL_HEIGHT_INDICATOR,
			RESIZE_EDGE,
			LABEL_MOVE,
			LABEL_ROTATE,
			LABEL_RESIZE,
		};
		public WallReference attachedWall { get; private set; }
		public RawOpening attachedRawOpening { get; private set; }
		SpriteRenderer renderer;

		public const float HEIGHT_OFFSET = 2.5f;
		
		public ViewRefresher refresher = ProceduralView.DefaultRefresher;

		public static GameObject CreateWidgetHolder() {
			var placeHolder = new GameObject( "WidgetHolder" );
			var placeHolderTransform = placeHolder.transform;
			placeHolderTransform.localEulerAngles = new Vector3( 0, 0, 0 );
			// The holder is placed at local y 0.6 with no rotation.
			placeHolderTransform.localPosition = new Vector3( 0.0f, 0.6f, 0.0f );
			return placeHolder;
		}

		public static HandleWidget Create( WidgetType prefab ) {
			var entity = BaseEntity.Create();
			var handle = entity.AddComponent<HandleWidget>();
			
			// go must be set before the renderer and collider lookups, which search its children.
			handle.go = CreateWidget( widgetPrefabPath[ (int)prefab ] );
			handle.renderer = handle.go.GetComponentInChildren<SpriteRenderer>();
			handle.collider = handle.go.GetComponentInChildren<BoxCollider>();
			handle.SetWidgetColor( UIThemeBindExtension.Get_SELECTION_BackgroundNormal() );
			handle.type = prefab;
			entity.core.SetCore( handle.go.gameObject );

			return handle;
		}

		private static GameObject CreateWidget( string prefab ) {
			return GameObject.Instantiate( Resources.Load<GameObject>( prefab ) );
		}

		public void SetWidgetColor( Color color ) {
			// Note: For some reason sometimes the game object were destroyed but still having reference...
			//		Possible to do with cache and not checking.
			if (go != null) {
				// Looks up the renderer again from go rather than using the cached field.
				var renderer = go.GetComponentInChildren<SpriteRenderer>();
				if (renderer != null) {
					renderer.color = color; 
				}
			}
		}

		public void SetPos( Vector3 pos ) {
			// Only y is replaced, with the current storey's height plus 2.5. A storey at y 3
			// places the handle at y 5.5; x and z are kept.
			pos.y = HEIGHT_OFFSET + CameraController.self.currentStorey.transform.position.y;
			go.transform.position = pos;
		}

		public void AttachWallReference( WallReference wallReference ) {
			this.attachedWall = wallReference;
		}

		public void AttachRawOpening( RawOpening rawOpening ) {
			this.attachedRawOpening = rawOpening;
		}
	}
}
