/*
 * Turns two-finger touch input into pinch-zoom and two-finger-pan targets in the shared
 * ZoomPanState, and records whether the finger gap grew or shrank. Update runs a fixed order. It
 * starts a pinch on the frame a second touch begins, counts time while a pinch lacks two touches,
 * and ends the pinch once that time passes STOP_PINCH_DURATION. It then updates targets and the
 * zoom direction. Starting a pinch resets an active click cycle, and ending one with one finger
 * down forces the input cycle to start again.
 */
using UnityEngine;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D
{
    public class SetPinchZoomPanState : IUpdateWalkthrough2D
	{
		private W2DStructure _structure;
		private ZoomPanState _zoomPanState;
		private Camera _camera;

		/// <summary>
		/// The tolerances are in centimetres and are compared after converting pixel distances with
		/// ScalarConversion.
		/// </summary>
		public const float PINCH_CM_TOLERANCE = 0.001f;
        public const float PAN_ZOOM_CM_TOLERANCE = 0.015000001f;
		public const float STOP_PINCH_DURATION = 0.1f;
        public const float MIN_PINCH_ANGLE_THRESHOLD = 37.5f;

		/// <summary>
		/// This is the world point under the finger midpoint when the pinch started. Pan targets
		/// are later derived from it.
		/// </summary>
		Vector2 initialScreenMidPoint = Vector2.zero;
		float touchSeparationChange;
		float stopPinchCurrentTime;
		bool wasOnPinch;
		bool called;
		bool wasTwoTouchesPan;

		/// <summary>
		/// True once the touch count has differed from two for longer than 0.1 s of accumulated
		/// frame time.
		/// </summary>
		bool onPostPinchReady{ get { return stopPinchCurrentTime > STOP_PINCH_DURATION; }}
		bool hasTwoTouches{ get { return ApexTouch.numTouches == 2; }}
        bool touchZeroMoved{ get { return ScalarConversion.PixelsToCentimeters( Mathf.Abs(ApexTouch.deltaPos.magnitude) ) > PINCH_CM_TOLERANCE;}}
		bool touchOneMoved{ get { return ScalarConversion.PixelsToCentimeters( Mathf.Abs(ApexTouch.deltaPos2.magnitude) ) > PINCH_CM_TOLERANCE; }}
		Vector2 cameraPosition{ get { return _camera.transform.position.To2D(); }}
		/// <summary>
		/// This gives world units per screen pixel, since orthographicSize is half the view height
		/// in world units. Size 5 on a 1000-pixel-high screen gives 5 / 500 = 0.01.
		/// </summary>
		float cameraScale{ get { return _camera.orthographicSize / (Screen.height / 2f); }}
        /// <summary>
        /// Pixel offset of the two touches' midpoint from the screen centre.
        /// </summary>
        Vector2 midPoint{ get { return new Vector2((ApexTouch.touchPos.x + ApexTouch.touchPos2.x) / 2f - Screen.width / 2,
                                                   (ApexTouch.touchPos.y + ApexTouch.touchPos2.y) / 2f - Screen.height / 2);
            }}

        public void Update(W2DStructure structure)
        {
			_structure = structure;
			_zoomPanState = structure.zoomPanState;
			_camera = structure.camera.unityCamera;

			InitializePinch();
            UpdateTimeForStopPinch();
            CheckPostPinch();
			UpdatePinch();
			UpdateZoomState();
        }

        private void UpdateTimeForStopPinch()
		{
			// Time only accumulates while a pinch is flagged and the touch count is not exactly
			// two. Each such frame also resets an active click cycle.
			if(_zoomPanState.onPinch && ApexTouch.numTouches != 2)
			{
				stopPinchCurrentTime += Time.deltaTime;
				ResetInputStateIfActive();
			}
		}

        private void CheckPostPinch()
		{
			if(!onPostPinchReady) return;

			_zoomPanState.StopPinch();
            if(ApexTouch.numTouches == 1){ ForceInputStateStart(); }
			stopPinchCurrentTime = 0;
			touchSeparationChange = 0;
            wasTwoTouchesPan = false;
		}

		private void InitializePinch()
		{
			// A pinch starts only with exactly two touches, no pinch already running, and one of
			// them beginning on this frame.
			if(!(hasTwoTouches && !_zoomPanState.onPinch && (ApexTouch.touchBegan || ApexTouch.touchBegan2))) return;

		    initialScreenMidPoint = cameraPosition + midPoint * cameraScale;
            _zoomPanState.StopPinchVelocities();
		    // The current and target zoom and position start equal to the camera's, so the pinch
		    // begins without a jump.
		    _zoomPanState.onPinchZoom = _zoomPanState.pinchTargetZoom = _camera.orthographicSize;
		    _zoomPanState.onPinchPosition = _zoomPanState.pinchTargetPosition = _camera.transform.position;
		    _zoomPanState.zoomEaseCurrentTime = 0;
		    _zoomPanState.panEaseCurrentTime = 0;
            stopPinchCurrentTime = 0;
            wasTwoTouchesPan = false;
            ResetInputStateIfActive();
		    _zoomPanState.onPinch = true;
        }
        
        private void UpdatePinch()
		{
			if(!hasTwoTouches || ApexTouch.touchEnded || ApexTouch.touchEnded) return;
			
			// On a frame where either touch begins, the separation change is not recomputed and
			// keeps its previous value.
			if(!ApexTouch.touchBegan && !ApexTouch.touchBegan2) 
			{
				UpdateTouchSeparationChange();
			}
			
			if(touchOneMoved || touchZeroMoved)
			{
                // Nearly parallel movement with a steady gap counts as a pan and only moves the
                // target position. Anything else also adjusts the target zoom.
                wasTwoTouchesPan = IsTwoTouchesPan(MIN_PINCH_ANGLE_THRESHOLD);
								
				SetPinchTargetPosition();
                if(!wasTwoTouchesPan)
				{
					_zoomPanState.panEaseCurrentTime = STOP_PINCH_DURATION;
					_zoomPanState.zoomEaseCurrentTime = 0;
					AddPinchTargetZoom();	
				}
                else
				{
					_zoomPanState.panEaseCurrentTime = 0;
				}
			}
		}

		void UpdateTouchSeparationChange()
		{
			float prevTouchSeperation = (ApexTouch.prevTouchPos2 - ApexTouch.prevTouchPos).magnitude;
			float touchSeperation = (ApexTouch.touchPos2 - ApexTouch.touchPos).magnitude;
			// The value is positive when the fingers move closer, which maps to ZOOM.OUT. Going
			// from 200 to 250 pixels apart gives -50, which maps to ZOOM.IN.
			touchSeparationChange = (prevTouchSeperation - touchSeperation);
		}

		void UpdateZoomState()
		{
			_zoomPanState.zoomState = GetZoomStateByTouchSeparationChange();
		}

		ZoomPanState.ZOOM GetZoomStateByTouchSeparationChange()
		{
			if(touchSeparationChange == 0) { return ZoomPanState.ZOOM.NONE; }
			if(touchSeparationChange < 0) { return ZoomPanState.ZOOM.IN; }

			return ZoomPanState.ZOOM.OUT;
		}

		/// <summary>
		/// The target keeps the start point under the current midpoint. Take scale 0.01 and a
		/// camera at 0, with the start midpoint 100 px right: the start point is 1. If the midpoint
		/// is now 300 px right, the target is 1 - 3 = -2, and -2 + 300 * 0.01 = 1.
		/// </summary>
		void SetPinchTargetPosition()
		{
			_zoomPanState.onPinchPosition = _camera.transform.position; // initial position/center of the screen

			// touch position
			_zoomPanState.pinchTargetPosition = new Vector3( initialScreenMidPoint.x - midPoint.x * cameraScale, 
                                                             _camera.transform.position.y, 
                                                             initialScreenMidPoint.y - midPoint.y * cameraScale);
		}

		void AddPinchTargetZoom()
		{
			float prevTouchSeperation = (ApexTouch.prevTouchPos2 - ApexTouch.prevTouchPos).magnitude;
            float touchSeperation = (ApexTouch.touchPos2 - ApexTouch.touchPos).magnitude;

			_zoomPanState.onPinchZoom = _camera.orthographicSize;

            // The zero checks prevent a division by zero when the two touches coincide.
            if(touchSeperation != 0 && prevTouchSeperation != 0)
            {
				// The target size is divided by the growth ratio. Spreading from 200 to 250 pixels
				// gives a ratio of 1.25, so a target of 10 becomes 8, a smaller orthographic size.
				_zoomPanState.pinchTargetZoom /= touchSeperation / prevTouchSeperation;
            }
			
			// The target orthographic size never drops below 1.
			_zoomPanState.pinchTargetZoom = Mathf.Max(_zoomPanState.pinchTargetZoom, 1);
		}

		void ResetInputStateIfActive()
		{
			InputState input = _structure.input;

			if(input.clickCycleActive)
			{
				input.Reset();
			}
		}

		void ForceInputStateStart()
		{
			_structure.input.ForceStart();
		}

        bool IsTwoTouchesPan(float eps = MIN_PINCH_ANGLE_THRESHOLD)
        {
			// A pan needs both touches to move past the tolerance, their deltas to be parallel
			// within eps, and the separation change to stay under 0.015 cm.
			return touchZeroMoved && touchOneMoved && Utils.AlmostParallel(ApexTouch.deltaPos, ApexTouch.deltaPos2, eps) &&
			       Mathf.Abs(ScalarConversion.PixelsToCentimeters(touchSeparationChange)) < PAN_ZOOM_CM_TOLERANCE;
        }
    }
}
