/*
 * Last generation step: removes the touch collider from every room label, then has
 * SelectionResolver resolve all updated meshes.
 */
using UnityEngine;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D.AreaModule
{
    public class PostInitialize : IGenerateWalkthrough2D
    {

        public void Generate(W2DStructure structure)
        {
            foreach (var rl in structure.roomLabels)
            {
                rl.placement.RemoveTouchableCollider();
            }

            SelectionResolver.ResolveAllUpdatedMesh();
        }
    }
}
