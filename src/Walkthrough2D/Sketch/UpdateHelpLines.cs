/*
 * Generate creates the help-lines pool on the sketch camera, so it must run before the first
 * Update. Each Update redraws the pool, clears the help-lines dirty flag and drops the cached
 * structure.
 */
namespace Walkthrough2D.Sketch
{
    public class UpdateHelpLines : IUpdateWalkthrough2D, IGenerateWalkthrough2D
    {
        private SketchStructure _sketcher;

        public void Generate(W2DStructure structure)
        {
            _sketcher = structure as SketchStructure;
            _sketcher.helpLinesPool = new HelpLinesPool(_sketcher.camera.unityCamera);
        }

        public void Update(W2DStructure structure)
        {
            _sketcher = structure as SketchStructure;

            // Redraws on every update, whether or not isHelpLinesDirty was set.
            _sketcher.helpLinesPool.Redraw();

            _sketcher.isHelpLinesDirty = false;

            _sketcher = null;
        }
    }
}
