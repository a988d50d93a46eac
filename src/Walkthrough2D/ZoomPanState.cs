/*
 * Holds the mutable zoom, pan and pinch values of a 2D camera controller, with helpers that zero
 * parts of them. Zooming counts as active while a zoom offset remains or a pinch has not yet
 * settled on its target zoom.
 */
using UnityEngine;

namespace Walkthrough2D
{
	public class ZoomPanState
	{
		public const float ZOOM_ONCE_MULTIPLIER = 0.25f;
		public const float MIN_ORTHO_SIZE = 1f;
		public const float PINCH_PAN_EASE_DURATION = 0.1f;

		public PAN panState;
		public Vector2 panOffset;
		public float zoomVelocity;
		public float zoomEaseCurrentTime = PINCH_PAN_EASE_DURATION;
		public float panEaseCurrentTime = PINCH_PAN_EASE_DURATION;
		float _zoomOffset;

		public float currentZoom;
		public ZOOM zoomState;
		public bool onPinch;
		public float onPinchZoom;
		public float pinchTargetZoom;
		public Vector3 onPinchPosition;
		public Vector3 pinchTargetPosition;

		public float pinchZoomVelocity;
		public Vector3 pinchVelocity;

		public bool isZooming
		{
			get
			{
				return Mathf.Abs(_zoomOffset) > Mathf.Epsilon || hasPinchValues;
			}
		}

		/// <summary>
		/// True during a pinch until the current zoom equals the target and the zoom velocity is
		/// not positive.
		/// </summary>
		bool hasPinchValues { get { return onPinch && (pinchTargetZoom != currentZoom || pinchZoomVelocity > 0f); } }

		public float zoomOffset
		{
			get
			{
				return _zoomOffset;
			}
			set
			{
				_zoomOffset = value;
			}
		}

		public enum PAN { NONE, INPUT, EDGE }
		public enum ZOOM { NONE, IN, OUT }

		private class DefaultState : IState
		{
			bool IState.CanPanOnInput()
			{
				return false;
			}

			bool IState.CanUseZoomWheel()
			{
				return false;
			}
		}
		public interface IState
		{
			bool CanUseZoomWheel();
			bool CanPanOnInput();
		}

		public void StopZoomOffset()
		{
			zoomOffset = 0f;
		}

		public void ResetZoomVelocity()
		{
			zoomVelocity = 0f;
		}

		public void StopPanOffset()
		{
			panOffset = Vector2.zero;
		}

		public void StopPinch()
		{
			StopPinchVelocities();
			onPinch = false;
		}

		internal void InitializePinch(MmCamera camera)
		{
			// Seeds the pinch targets from the camera's current position and orthographic size.
			pinchTargetPosition = W2DUtils.GetTransform(camera).position;
			pinchTargetZoom = camera.orthographicSize;
		}

		public void StopPinchVelocities()
		{
			pinchVelocity = Vector3.zero;
			pinchZoomVelocity = 0f;
		}

		public static float GetZoomViewOffset(Camera camera, ZOOM state, float multiplier = 0.25f)
		{
			// Zooming in gives a negative offset; for example, orthographic size 8 with the
			// default 0.25 gives -2 for IN and +2 for NONE or OUT.
			var sign = GetStateSign(state);
			return camera.orthographicSize * multiplier * sign;
		}
		public static float GetStateSign(ZOOM state)
		{
			return state == ZOOM.IN ? -1 : 1;
		}
		public override string ToString()
		{
			return string.Format
				(
				"Pan State: {0} -- Pan Offset: {1} -- Zoom Velocity: {2} -- Zoom Offset: {3} -- Current Zoom: {4}",
				panState, panOffset, zoomVelocity, zoomOffset, currentZoom
				);
		}
	}
}
