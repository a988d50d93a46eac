/*
 * Collects zoom and pan offsets from keys, the mouse wheel and mouse drags into the shared
 * ZoomPanState, using whichever of the sketcher, minimap or area structures the given structure
 * is. The zoom offset gains key steps, wheel scroll and the stored zoom velocity on every call.
 * The pan offset gains axis keys and drag deltas only when the active mode allows panning. The
 * subtype casts are refreshed on each call, and they decide which UI hit tests gate the wheel and
 * panning.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Walkthrough2D.AreaModule;
using Walkthrough2D.Minimap;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class SetZoomPanState : IUpdateWalkthrough2D
	{
		private W2DStructure data;
        Minimap.MinimapStructure minimap;
		SketchStructure sketcher;
        AreaModuleStructure area;

		const float ZOOM_WHEEL_MULTIPLIER = 0.45f;
		ZoomPanState zoomPan{ get{ return data.zoomPanState; }}
		Camera camera{ get{ return data.camera.unityCamera; }}
		MinimapUIHandler.PanZoomArea panZoomArea{ get{ return CameraController.self.minimap.uiHandler.panZoomArea; }}

		public void Update(W2DStructure structure)
		{
			SetDataStructure(structure);
			SetActiveSketcherZoomButton();
			// currentZoom is set before AddZoomOnly because the wheel offset scales with it.
			zoomPan.currentZoom = structure.camera.orthographicSize;
			AddZoomOnly();
			AddPanOnlyOffset();
		}

        private void SetDataStructure(W2DStructure structure)
        {
			data = structure;
			area = data as AreaModuleStructure;
			sketcher = data as SketchStructure;
			minimap = data as Minimap.MinimapStructure;
        }

		void SetActiveSketcherZoomButton()
		{
			if(sketcher.IsMissing()) return;
			
			// The sketcher's zoom button is shown only while at least one wall exists.
			var isVisible = data.walls.Count > 0;
			CameraController.self.sketch.zoomButton.gameObject.SetActive(isVisible);
		}

		void AddZoomOnly()
		{
			zoomPan.zoomOffset += GetOffsetFromKeycode();
			zoomPan.zoomOffset += GetOffsetFromMouseWheel();

			AccelarateZoomOffset();
		}

		void AccelarateZoomOffset()
		{
			// The stored velocity is added on every call, on top of any key or wheel input.
			zoomPan.zoomOffset += zoomPan.zoomVelocity;
		}

		private float GetOffsetFromKeycode()
		{
			if(!InputExtension.AreKeycodesAllowed()) return 0;

			var state = ZoomPanState.ZOOM.NONE;

			// GetKeyUp fires once on release, so each key press gives one zoom step.
			if(Input.GetKeyUp(KeyCode.Equals) || 
			   Input.GetKeyUp(KeyCode.KeypadPlus) || 
			   Input.GetKeyUp(KeyCode.Plus)) 
			{
				state = ZoomPanState.ZOOM.IN;
			}
			else if(Input.GetKeyUp(KeyCode.Minus) || 
			        Input.GetKeyUp(KeyCode.KeypadMinus))
			{
				state = ZoomPanState.ZOOM.OUT;
			}

			bool isInputValid = state != ZoomPanState.ZOOM.NONE;

			if(isInputValid)
			{
				// A key step cancels any running zoom velocity before its offset is applied.
				zoomPan.ResetZoomVelocity();

				return ZoomPanState.GetZoomViewOffset(camera, state);
			}

			return 0;
		}

		private bool CanZoomWheelOnWalkthrough()
		{
			if(!ApexTouch.IsMouseOnScreen()) return false;

			// The minimap is checked before the sketcher and the area. A structure matching none
			// of them throws.
			if(W2DUtils.IsValid(minimap))
			{
				return IsOnMinimapZoomable();
			}

			if(W2DUtils.IsValid(sketcher))
			{
				var raycasts = UIHelperExtensions.RaycastAll(EventSystem.current, sketcher.input.pointer);
				bool isOverDimension = false;

				foreach (var raycast in raycasts)
				{
					// Hovering a dimension lets the wheel zoom even when the pointer is over UI.
					if(sketcher.dimensionGroup.IsDimension(raycast.gameObject))
					{
						isOverDimension = true;
						break;
					}
				}

				return isOverDimension || !CameraController.self.IsOverUI();
			}

			if(W2DUtils.IsValid(area))
			{
				return !CameraController.self.IsOverUI();
			}
			
			throw new Exception("Invalid ZoomPanMode: Unknown Zoom wheel state");
		}

		private float GetOffsetFromMouseWheel()
		{
			// The axis is negated before scaling.
			float delta = -Input.GetAxis("Mouse ScrollWheel");

			bool isNull = Mathf.Abs(delta) <= Mathf.Epsilon;

			if(isNull) return 0;

			if(CanZoomWheelOnWalkthrough()) 
			{
				// Scrolling scales with the current size: size 10 and an axis value of -0.1 give
				// 10 * 0.1 * 0.45 = 0.45.
				return zoomPan.currentZoom * delta * ZOOM_WHEEL_MULTIPLIER;
			}

			return 0;
		}

		private void AddPanOnlyOffset()
		{
			// On the frame a click ends, the pan state returns to NONE and no pan offset is added.
			if(data.input.clickEnd)
			{ 
				zoomPan.panState = ZoomPanState.PAN.NONE;
				return;
			}
			if(!CanPanOnInput()) return;
			
			AddKeyboardPanOffset();
			AddMouseDragOffset();
		}

		private void AddKeyboardPanOffset()
		{
			// Keyboard panning runs only with no drag in progress, and only when keycodes are
			// allowed or a minimap structure is present.
			bool areInvalidConditions = InputExtension.AreKeycodesAllowed() || minimap != null;
			if(data.input.didDrag || areInvalidConditions == false) return;
			
			bool isPerformingRotation = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

			// Holding Ctrl or Shift suppresses keyboard panning.
			if((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) || isPerformingRotation)
			{
				return;
			}
			
			float x = -Input.GetAxis("Horizontal");
			float y = -Input.GetAxis("Vertical");
	
			// Full axis input pans 5 units per second, so a 0.02 s frame adds 0.1.
			zoomPan.panOffset.x += x * 5 * Time.deltaTime;
			zoomPan.panOffset.y += y * 5 * Time.deltaTime;

			bool isActive = Mathf.Abs(x) > Mathf.Epsilon || Mathf.Abs(y) > Mathf.Epsilon;

			// The pan state is only set to INPUT on a frame with a key press.
			if(Input.anyKeyDown && isActive)
			{
				zoomPan.panState = ZoomPanState.PAN.INPUT;
			}
		} 

		private void AddMouseDragOffset()
		{
			bool isLongPressWhenDrag = data.input.didDrag ? false : data.input.isLongHold;
			bool isNormalDrag = data.input.clickDown && data.input.didDrag;

			if(!isNormalDrag)
			{
				return;
			}
			
			Vector2 panOffset = zoomPan.panOffset;
			// The drag's world x and z deltas are subtracted into pan x and y.
			panOffset.x += -data.input.deltaWorldPosition.x;
			panOffset.y += -data.input.deltaWorldPosition.z;
			zoomPan.panOffset = panOffset;
			zoomPan.panState = ZoomPanState.PAN.INPUT;
		}

		private bool CanPanOnInput()
		{
			// With two touches, panning is left to the pinch handling.
			if(Input.touchCount == 2) return false;

			bool canPan = false;

			// The sketcher is checked first. If no mode matches, panning is refused.
			if(W2DUtils.IsValid(sketcher)) 
			{
				canPan = CanPanOnSketcher();
			}
			else if(W2DUtils.IsValid(minimap)) 
			{
				canPan = CanPanOnMinimap();
			}
			else if(W2DUtils.IsValid(area))
			{
				canPan = CanPanOnArea();
			}

			return canPan;
		}

		private bool CanPanOnSketcher()
		{
			if (sketcher.input.wasClickStartOverUI) 
			{
				return false;
			}

			// The sketcher pans only when the click did not start over UI, did not start on a
			// selected object, and the wall-creation state is empty and not ready.
			return CanPanFromSelections() && sketcher.createWallState.IsEmpty() && !sketcher.createWallState.isReady;
		}
		
		private bool CanPanOnArea()
		{
			if (area.input.wasClickStartOverUI) 
			{
				return false;
			}

			return true;
		}

		private bool CanPanFromSelections()
		{
			var target = sketcher.inputClickStartSelectable;
			return sketcher.selectedObjects.Count == 0 || HasNoTouchedSelection(target);
		}

		private bool HasNoTouchedSelection(Selectable target)
		{
			foreach (var selectable in sketcher.selectedObjects)
			{
				if(selectable == target)
				{
					return false;
				}
			}
			return true;
		}

		private bool CanPanOnMinimap()
		{
			return IsOnMinimapZoomable() && panZoomArea.CanMousePan;
		}

		private bool IsOnMinimapZoomable()
		{
			return panZoomArea.CanZoomWheel;
		}
	}
}
