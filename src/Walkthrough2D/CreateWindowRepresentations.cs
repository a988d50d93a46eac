using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using AreaModuleStructure = Walkthrough2D.AreaModule.AreaModuleStructure;
using Debug = UnityEngine.Debug;

namespace Walkthrough2D 
{

	/// <summary>
	/// This class is responsible for only creating the representation of the windows, it needs the WindowReferences
	/// already held by the structure to do so.
	/// </summary>
	internal class CreateWindowRepresentations : IGenerateWalkthrough2D
	{
		W2DStructure _structure;

		bool _delay = true;

		public CreateWindowRepresentations (bool delay = true)
		{
			_delay = delay;
		}

		public void Generate(W2DStructure structure)
		{
			_structure = structure;
			VectorLine.SetCamera3D (structure.initialCam.unityCamera);
			List<WindowReference> refs = _structure.windows;
			int cachedCount = refs.Count;			

			// In area modules, windows with a bay floor are named but not drawn.
			bool isAreaModule = structure is AreaModule.AreaModuleStructure;
			for (int i = 0; i < cachedCount; i++)
			{
				// Declared inside the loop, so each delayed callback captures its own window.
				WindowReference windowRef = refs[i];
				windowRef.GetGameObject ().name = "WindowRef_" + i;

                if (windowRef.window.opening.HasBayFloor && isAreaModule) {
                    continue;
                }

                // The update is queued on the post-render controller's post-mesh callbacks instead
                // of running now.
                if (_delay) {
                    CameraController.self.postRenderController.AddPostMeshCallbacks (delegate
                    {
						UpdateWindowReference (windowRef);
                    });
                }
                else {
                    UpdateWindowReference (windowRef);
                }
			}
		}

		/// <summary>
		/// Logs and returns null when the opening or its window is null. Otherwise needs
		/// structure.windowHolder to exist.
		/// </summary>
		public static WindowReference AddWindowReference (Opening opening, W2DStructure structure)
		{
			if (opening == null || opening.window == null)
			{
				Debug.LogError ("Either opening or window is null, cannot add reference");
				return null;
			}

			WindowReference windowRef = WindowReference.Create (opening.window, structure.windowHolder.transform, structure.camera.unityCamera);
			structure.windows.Add (windowRef);

			return windowRef;
		}

		/// <summary>
		/// Updates the window rep to match the 3D data
		/// </summary>
		/// <param name="windowReference">Window reference.</param>
		public static void UpdateWindowReference (WindowReference windowReference)
		{
            // If window does not exist
            if (windowReference.GetGameObject () == null)
            {
                // do not update just return
                return;
            }
            
            // update all the panel meshes
            windowReference.window.UpdatesPanelData();

            // kill builder 
            windowReference.builder2D.Destroy ();

            // The old builder and children go before Create, so geometry is not doubled.
            Utils.DestroyChildren (windowReference.GetGameObject ());

        // create builder 
        windowReference.builder2D.Create ();
		}
	}
}
