/*
 * Keeps structure.scaleFactor, the screen pixels per world unit of the initial camera, in step
 * with the screen height, that camera's orthographic size and whether the minimap is on. It
 * recomputes only when one of these differs from the last call.
 */
using UnityEngine;

namespace Walkthrough2D
{
	public class SetScaleFactor : IGenerateWalkthrough2D, IUpdateWalkthrough2D
	{
		private Camera _cam;
		private float _lastHeight;
		private float _lastOrthographicSize;
		private bool _lastMinimapEnabled;
		private float _camViewportSize = 0.28f;

		public void Generate(W2DStructure structure)
		{
			_cam = structure.initialCam.unityCamera;
			float currentHeight = Screen.height;
			float currentOrthographicSize = _cam.orthographicSize;
			bool currentMinimapEnabled = CameraController.self.minimap.enabled;
			if (_lastHeight != currentHeight || currentOrthographicSize != _lastOrthographicSize || currentMinimapEnabled != _lastMinimapEnabled)
			{
                if(currentMinimapEnabled){
                    // With the minimap on, only 0.28 of the screen height is used. A 1000-pixel
                    // screen and size 5 give 100 without the minimap and 28 with it.
                    structure.scaleFactor = currentHeight * _camViewportSize / 2f / currentOrthographicSize;
                }
                else{
                    structure.scaleFactor = currentHeight / 2f / currentOrthographicSize;
                }
				_lastHeight = currentHeight;
				_lastOrthographicSize = currentOrthographicSize;
				_lastMinimapEnabled = currentMinimapEnabled;
			}
		}

		public void Update(W2DStructure structure)
		{
			Generate(structure);
		}
	}
}
