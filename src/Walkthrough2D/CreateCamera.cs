/*
 * Generate step that creates a main camera and an "Initial_"-prefixed camera for a structure, both
 * culling to the named layers. The first named layer becomes the structure's assigned layer.
 */
using Walkthrough2D.Sketch;
using UnityEngine;

namespace Walkthrough2D
{
	public class CreateCamera : IGenerateWalkthrough2D
	{
		string _name;
		string[] _layers;

		public CreateCamera(string name, params string[] layers)
		{
			_name = name;
			_layers = layers;
		}

		CreateCamera() {}

		public void Generate(W2DStructure structure)
		{
			structure.camera = MmCamera.Create(_name);
			// _layers needs at least one entry; with none this index throws.
			structure.assignedLayer = LayerMask.NameToLayer(_layers[0]);
			structure.camera.unityCamera.cullingMask = LayerMask.GetMask(_layers);

			structure.initialCam = MmCamera.Create("Initial_" + _name);
			structure.initialCam.unityCamera.cullingMask = LayerMask.GetMask(_layers);
		}
	}
}
