/*
 * Two press-and-hold buttons drive zooming through the structure's ZoomPanState. The first frame
 * of a press sets a single zoomOffset step. Each frame after that nudges zoomVelocity toward a
 * cap. Releasing both buttons, or clicking either one, stops the zoom and resets the press state.
 * CreateOnParent has to fetch the ContinuousButton parts, and Init has to supply the structure,
 * before a press occurs.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Walkthrough2D
{
	public class ZoomButton : MonoBehaviour
	{
		[SerializeField] private APEXButton zoomIn;
		private ContinuousButton zoomInContinuous;

		[SerializeField] private APEXButton zoomOut;
		private ContinuousButton zoomOutContinuous;

		private W2DStructure structure;
		private ContinuousButton currentPressed;
		private bool isZoomOnceApplied;
		private Camera entityCam => structure.camera.unityCamera;

		public static ZoomButton CreateOnParent(Transform parent)
		{
			// Loads the prefab from Resources and caches each button's ContinuousButton, which
			// Update polls every frame.
			var obj = Instantiate(Resources.Load<GameObject>("UI/ZoomButtons"), parent);
			var instance = obj.GetComponent<ZoomButton>();
			instance.zoomInContinuous = instance.zoomIn.GetComponent<ContinuousButton>();
			instance.zoomOutContinuous = instance.zoomOut.GetComponent<ContinuousButton>();

			return instance;
		}

		public void Init(W2DStructure structure)
		{
			this.structure = structure;
			isZoomOnceApplied = false;

			InitializeButton(zoomIn);
			InitializeButton(zoomOut);
		}

		private void InitializeButton(APEXButton button)
		{
			ApplyButtonTheme.ApplyButtonColor(button);

			// Removing the listeners first keeps repeated Init calls from adding the same handler
			// more than once.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(ResetAndStop);
		}

		private void ResetAndStop()
		{
			Reset();
			Stop();
		}

		private void TryStopAndReset()
		{
			if (currentPressed != null)
			{
				Stop();
			}

			Reset();
		}

		private void Stop()
		{
			structure.zoomPanState.StopZoomOffset();
			structure.zoomPanState.ResetZoomVelocity();
		}

		private void Reset()
		{
			isZoomOnceApplied = false;
			currentPressed = null;
		}

		private void Update()
		{
			// If both buttons are held, zoom in wins.
			var state = ZoomPanState.ZOOM.NONE;
			if (zoomInContinuous.isPressing)
			{
				state = ZoomPanState.ZOOM.IN;
				currentPressed = zoomInContinuous;
			}
			else if (zoomOutContinuous.isPressing)
			{
				state = ZoomPanState.ZOOM.OUT;
				currentPressed = zoomOutContinuous;
			}
			else
			{
				// Neither button is held. If a press was active, the zoom is stopped, and the
				// press state is always cleared.
				TryStopAndReset();
			}

			if (currentPressed == null)
			{
				return;
			}

			// The first frame of a press applies a single offset step, and every later frame
			// accelerates.
			if (!isZoomOnceApplied)
			{
				ZoomOnce(state);
			}
			else
			{
				ZoomAccelerate(state);
			}
		}

		private void ZoomOnce(ZoomPanState.ZOOM state)
		{
			float zoomOffset = ZoomPanState.GetZoomViewOffset(entityCam, state, 0.25f);
			structure.zoomPanState.zoomOffset = zoomOffset;
			isZoomOnceApplied = true;
		}

		private void ZoomAccelerate(ZoomPanState.ZOOM state)
		{
			// time between applying speed in second
			const float timeBetweenApply = 1f / 120;
			// the highest ZoomVelocity will be at this value
			const float velocityCap = 0.5f;

			float currentZoomVelocity = structure.zoomPanState.zoomVelocity;
			// The step is applied once per Update, not scaled by frame time. If GetStateSign
			// returns 1, zooming from zero reaches the 0.5 cap after 60 frames.
			currentZoomVelocity += timeBetweenApply * ZoomPanState.GetStateSign(state);
			currentZoomVelocity = Mathf.Clamp(currentZoomVelocity, -velocityCap, velocityCap);

			structure.zoomPanState.zoomVelocity = currentZoomVelocity;
		}
	}
}
