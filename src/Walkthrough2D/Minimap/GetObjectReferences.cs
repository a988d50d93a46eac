/*
 * Collects an ObjectReference for each valid ObjectInfo found under the structure's target and
 * adds it to the minimap's objs list. A null structure is ignored.
 */
using Walkthrough2D;
using Walkthrough2D.Minimap;

namespace Walkthrough2D.Minimap {
    public class GetObjectReferences : IGenerateWalkthrough2D {
        public void Generate(W2DStructure structure) {
            if (structure == null) {
                return;
            }
            var r = structure as MinimapStructure;
            var infos = structure.target.GetComponentsInChildren<ObjectInfo>();
            foreach (var item in infos) {
                // Objects that fail IsValidObject get no reference.
                if (ObjectReference.IsValidObject(item.gameObject)) {
                    var temp = ObjectReference.Create(item.gameObject);
                    r.objs.Add(temp);
                }
            }
        }
    }
}
