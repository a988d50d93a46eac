/*
 * Generator that asks the camera controller's opening handler to create an orphan opening from the
 * stored path. It does nothing if the handler already reports a created opening.
 */
using UnityEngine;
using Walkthrough2D;

namespace Walkthrough2D.Sketch { 
    public class CreateOpeningObject : IGenerateWalkthrough2D {
        public CreateOpeningObject(string path) {
            _path = path;
        }

        public void Generate(W2DStructure structure) {
            OpeningHandler openingHandler = CameraController.self.openingHandler;

            if (openingHandler.HasCreatedOpening) {
                return;
            }

            openingHandler.CreateOrphanOpening(_path);
        }

        string _path;
    }
}
