/*
 * Builds the minimap's object and user holders, and caches the following and full View2D lists
 * that the minimap runners iterate on each update.
 */
using Walkthrough2D;
using Walkthrough2D.Minimap;
using UnityEngine;

namespace Walkthrough2D.Minimap {
    public class CreateMinimapHolders : IGenerateWalkthrough2D {
        public void Generate(W2DStructure structure) {
            var r = (structure as MinimapStructure);
            r.objHolder = ObjectReference.CreateMinimapObjects(r.objs);
            r.userHolder = new GameObject("UserHolder");
            r.followingViews = View2D.GetAllFollowing();
            r.minimapObjects = View2D.GetAll();
        }
    }
}
