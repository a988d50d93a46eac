/*
 * Moves and resizes a structure's orthographic camera each frame, using the pan and zoom offsets
 * that input has recorded in its ZoomPanState. Update runs its steps in a fixed order: it shifts
 * the camera for an on-screen keyboard, applies the pending pan, eases in the gradual zoom, eases
 * towards the pinch target, then clamps zoom velocity. A sketch structure that is transitioning
 * skips every step and has its zoom offset dropped. Pan and gradual-zoom offsets are used up as
 * they are applied, so input must record new ones before the next Update.
 */
using Walkthrough2D.Sketch;
using UnityEngine;

namespace Walkthrough2D
{
	public class ApplyPanAndZoomOnCamera : IUpdateWalkthrough2D
	{
		public delegate void CameraSizeChange();
		/// <summary>
		/// Static, so subscribers hear size changes from every instance; it is raised after each
		/// gradual-zoom step and each pinch-ease frame.
		/// </summary>
		public static event CameraSizeChange cameraSizeChange;

		private W2DStructure data;
		ZoomPanState zoom { get { return data.zoomPanState; } }
		Camera camera { get { return data.camera.unityCamera; } }

		//OSK specific
		bool oskIsShowing;
		/// <summary>
		/// Camera position saved just before shifting for the keyboard, and restored when the
		/// keyboard goes away.
		/// </summary>
		Vector3 prevPosition;
		float keyboardHeight;

		public void Update(W2DStructure structure)
		{
			// Stored first, because the zoom and camera properties and every later step read from
			// the structure held here.
			data = structure;
			if(IsTransitioning())
			{
				// Clearing the offset here keeps zoom input gathered during a transition from
				// being applied once it ends.
				zoom.StopZoomOffset();
				return;
			}

			ApplyOSKPan();
			ApplyPanning();
			ApplyGradualZoom();
			ApplyPinchZoom();
			ApplyPinchZoomRelease();
			CheckZoomPinchVelocityStop();
		}

		bool IsTransitioning()
		{
			var sketchStructure = data as SketchStructure;
			if(sketchStructure != null)
				return sketchStructure.isTransitioning;

			return false;
		}

		/// <summary>
		/// Applies the panning based on the recorded pan offset from the controller input
		/// </summary>
		void ApplyPanning()
		{
			Vector3 panOffset = Vector3.zero;
			// Screen-plane pan x and y map onto world x and z, since the camera looks down the y
			// axis.
			panOffset.x += zoom.panOffset.x;
			panOffset.z += zoom.panOffset.y;

			camera.transform.position += panOffset;
			// The offset is cleared once applied, so the same pan is never added on two frames.
			zoom.StopPanOffset();
		}

		void ApplyOSKPan()
		{
			CameraController controller = CameraController.self;
			if(controller.onScreenKeyboard != null && controller.onScreenKeyboard.isActive)
			{
				if(controller.onScreenKeyboard == null || controller.onScreenKeyboard.focus == null)
					return;

				// The keyboard height is read, and the shift scheduled, only on the first frame
				// the keyboard shows; oskIsShowing keeps later frames from scheduling it again.
				if(!oskIsShowing)
				{
					keyboardHeight = UIHelper.GetKeyboardHeight();
					
					Utils.CallMethodNextFrame(ChangeCameraPosition);
					
					oskIsShowing = true;
				}
			}
			else if(oskIsShowing)
			{
				// Keyboard hidden after having shown: the camera goes back to where it was before
				// the shift, and any pan made meanwhile is discarded.
				camera.transform.position = prevPosition;
				oskIsShowing = false;
			}
		}

		void ChangeCameraPosition()
		{
			CameraController controller = MainSystem.shared;
			if(controller.onScreenKeyboard.focus == null)
				return;

			float overTapHeight = controller.onScreenKeyboard.focus.preferredHeight;
			Vector3 screenPos = controller.onScreenKeyboard.focus.transform.position;

			Vector3 camPosition = camera.transform.position;
			Vector3 screenOffset = Vector3.zero;

			// Saved even when no shift follows, so hiding the keyboard always restores this
			// position.
			prevPosition = camPosition;
			// Shifts only when the focused element sits below the keyboard top in screen y. The
			// camera z moves by the world distance between the element and a screen point at
			// keyboard height plus the element's height.
			if(screenPos.y < keyboardHeight)
			{
				screenOffset.y = keyboardHeight + overTapHeight;

				Vector3 worldPos = data.camera.unityCamera.ScreenToWorldPoint(screenPos);
				Vector3 worldOffset = data.camera.unityCamera.ScreenToWorldPoint(screenOffset);

				var zChange = worldPos.z - worldOffset.z;

				camPosition.z += zChange;
				camera.transform.position = camPosition;
			}
		}

		/// <summary>
		/// Applies the gradual zoom based on the recorded zoom offset from the controller input
		/// </summary>
		void ApplyGradualZoom()
		{
			float easeMag = 0.75f;
			// Each frame adds a quarter of the remaining offset and keeps three quarters. For
			// example, an offset of 1.0 adds 0.25 and leaves 0.75, then adds 0.1875 and leaves
			// 0.5625, so the additions sum towards the whole offset.
			float addedAmt = Mathf.Lerp(0, zoom.zoomOffset, 0.25f);
			zoom.zoomOffset = Mathf.Lerp(0, zoom.zoomOffset, easeMag);
			camera.orthographicSize += addedAmt;
			// The size is floored at 1, so zooming in never collapses the view.
			camera.orthographicSize = Mathf.Max(camera.orthographicSize, 1.0f);
			OnCameraChangeSize();

			if(Mathf.Abs(zoom.zoomOffset) < 0.01f)
				zoom.StopZoomOffset();
		}

		void ApplyPinchZoom()
		{
			if(zoom.onPinch)
			{
				// Both ratios measure progress through a 0.1 second ease and are computed before
				// either timer advances this frame.
				float easeTimeRatio = zoom.panEaseCurrentTime / 0.1f;
				float easeZoomRatio = zoom.zoomEaseCurrentTime / 0.1f;
				
				if(easeZoomRatio < 1.0f)
				{
					zoom.zoomEaseCurrentTime += Time.deltaTime;
					easeZoomRatio = Mathf.Clamp01(zoom.zoomEaseCurrentTime / 0.1f);
					camera.orthographicSize = Mathf.Lerp(zoom.onPinchZoom, zoom.pinchTargetZoom, easeZoomRatio);

					// Once the pan ease has already finished, the position also follows the zoom
					// ratio, so position and size arrive at the pinch target together.
					if(easeTimeRatio >= 1)
						camera.transform.position = Vector3.Lerp(zoom.onPinchPosition, zoom.pinchTargetPosition, easeZoomRatio);

					zoom.currentZoom = camera.orthographicSize;

					OnCameraChangeSize();
				}

				// The pan ease runs its own 0.1 second timer alongside the zoom ease.
				if(easeTimeRatio < 1.0f)
				{
					zoom.panEaseCurrentTime += Time.deltaTime;
					easeTimeRatio = Mathf.Clamp01(zoom.panEaseCurrentTime / 0.1f);
					camera.transform.position = Vector3.Lerp(zoom.onPinchPosition, zoom.pinchTargetPosition, easeTimeRatio);
				}
			}
		}

		void ApplyPinchZoomRelease()
		{
		}

		/// <summary>
		/// Stops the velocity from carrying over for zooming
		/// </summary>
		void CheckZoomPinchVelocityStop()
		{
			// When a pinch still has velocity and the tracked zoom has dropped below 1, the size
			// snaps to 1 and the velocity is cleared.
			if(Mathf.Abs(zoom.pinchZoomVelocity) > 0 && zoom.currentZoom < 1)
			{
				camera.orthographicSize = 1;
				zoom.pinchZoomVelocity = 0;
			}
		}

		// A function that slowly decreases the velocity of the pan after letting go
		private Vector3 UpdateVelocityDeceleration(Vector3 velocity, float deccelRate)
		{
			// Make sure there is no possibility of a falsely high deceleration
			deccelRate = Mathf.Max(deccelRate, 0);

			// Set the new velocity with deceleration
			velocity *= Mathf.Pow(deccelRate, Time.deltaTime);

			return velocity;
		}

		/// <summary>
		/// Multiplies by deccelRate raised to deltaTime, so the decay is per second rather than per
		/// frame: with a rate of 0.5, two 0.5 second frames each multiply by about 0.707, which
		/// halves the speed over one second. Negative rates are raised to 0.
		/// UpdateVelocityDeceleration applies the same rule to a vector.
		/// </summary>
		private float UpdateSpeedDecceleration(float speed, float deccelRate)
		{
			// Make sure there is no possibility of a falsely high deceleration
			deccelRate = Mathf.Max(deccelRate, 0);

			// Set the new velocity with deceleration
			speed *= Mathf.Pow(deccelRate, Time.deltaTime);

			return speed;
		}

		private void OnCameraChangeSize()
		{
			// The null check skips raising the event when nothing is subscribed.
			if(cameraSizeChange != null)
				cameraSizeChange();
		}
	}
}
