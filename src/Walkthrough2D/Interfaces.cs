/*
 * Declares four single-method contracts, each taking a W2DStructure: generate, update, late update
 * and clean. A type can implement any of these steps on its own, without the others.
 */
namespace Walkthrough2D
{
    public interface IGenerateWalkthrough2D
    {
        void Generate(W2DStructure structure);
    }

    public interface IUpdateWalkthrough2D
    {
        void Update(W2DStructure structure);
    }

    public interface ILateUpdateWalkthrough2D
    {
        void LateUpdate(W2DStructure structure);
    }

    public interface ICleanWalkthrough2D
    {
        void Clean(W2DStructure structure);
    }
}
