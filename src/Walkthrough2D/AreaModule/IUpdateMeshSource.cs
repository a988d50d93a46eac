/*
 * Internal contract that reports whether a source is valid and supplies an AreaMesh.
 */
namespace Walkthrough2D.AreaModule
{
    internal interface IUpdateMeshSource
    {
        bool IsValid();

        AreaMesh Get();
    }
}
