using UnityEngine;

// Highlights (or removes the highlight of) a selected object of the 3D view: its geometry object and
// the parts under it, in the given material or colour (the selection colour when none is given).
public class GameobjectHighlighter
{
    readonly GameObject obj;
    readonly bool highlight;
    readonly Material material;
    readonly Color color;
    readonly bool filled;

    public GameobjectHighlighter(GameObject obj, bool highlight, Material material, Color color, bool filled)
    {
        this.obj = obj;
        this.highlight = highlight;
        this.material = material;
        this.color = color;
        this.filled = filled;
    }

    public void Execute()
    {
        // The highlight applies to the geometry object, not to obj; without one, nothing happens.
        GameObject geomObj = CameraController.GetGeometryObject(obj);
        if (geomObj == null)
            return;

        Color c = color;
        // An all-zero colour means that none was given, so transparent black can't be asked for.
        // An object snapped to a wall gets the snap colour.
        if (c == default(Color) && CameraController.self != null)
        {
            ObjectInfo info = geomObj.GetComponent<ObjectInfo>();
            c = info != null && info.snappedWall != null ? CameraController.self.highlightSnapColor : CameraController.self.highlightColor;
        }

        ShaderHighlight shaderHighlight = new ShaderHighlight(geomObj, highlight, c, filled);
        shaderHighlight.material = material;
        // Children are included, so the parts under the geometry object are highlighted too.
        shaderHighlight.includeChildren = true;
        shaderHighlight.Execute();
    }
}
