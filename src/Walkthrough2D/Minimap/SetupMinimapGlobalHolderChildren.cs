/*
 * Puts the object and user holders under the global holder and lifts them to local heights 6 and
 * 7, so users sit above objects. Must run after CreateMinimapHolders.
 */
using Walkthrough2D;
using Walkthrough2D.Minimap;
using UnityEngine;

namespace Walkthrough2D.Minimap {
    public class SetupMinimapGlobalHolderChildren : IGenerateWalkthrough2D {
      
        public void Generate(W2DStructure structure) {
            var r = structure as MinimapStructure;

            r.objHolder.transform.SetParent(r.globalHolder.transform);
            r.userHolder.transform.SetParent(r.globalHolder.transform);
            SetLocalY(r.objHolder.transform, 6);
            SetLocalY(r.userHolder.transform, 7);
        }
        /// <summary>
        /// localPosition is a struct, so it is copied, changed and written back.
        /// </summary>
        void SetLocalY(Transform target,float yValue) {
            var v = target.transform.localPosition;
            v.y = yValue;
            target.transform.localPosition = v;
        }
    }
}
