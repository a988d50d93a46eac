using UnityEngine;

namespace Walkthrough2D
{
	public class SetScaleFactor : IGenerateWalkthrough2D, IUpdateWalkthrough2D
	{
		private Camera _cam;
		private float _lastHeight;
		private float _lastOrthographicSize;
		private float _camViewportSize = 0.28f;

		public void Generate(W2DStructure structure)
		{
			_cam = structure.initialCam.unityCamera;
			float currentHeight = Screen.height;
			float currentOrthographicSize = _cam.orthographicSize;
			if (_lastHeight != currentHeight || currentOrthographicSize != _lastOrthographicSize)
			{
                if(CameraController.self.minimap.enabled){
                    structure.scaleFactor = currentHeight * _camViewportSize / 2f / currentOrthographicSize;
                }
                else{
                    structure.scaleFactor = currentHeight / 2f / currentOrthographicSize;
                }
				_lastHeight = currentHeight;
				_lastOrthographicSize = currentOrthographicSize;
			}
		}

		public void Update(W2DStructure structure)
		{
			Generate(structure);
		}
	}
}
