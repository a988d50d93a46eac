/*
 * Computes bounds from the 3D points of every line in a dictionary, so that the base class can
 * turn them into a screen rectangle.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class VectorLineBounds : ScreenBoundable
{
    Dictionary<string, VectorLine> lineDictionary;

    public VectorLineBounds(Dictionary<string, VectorLine> lineDictionary, Camera cam) : base(cam)
    {
        this.lineDictionary = lineDictionary;
    }

    /// <summary>
    /// The static point list is shared by every instance and refilled on each call; 2D lines are
    /// skipped with an error, and a null dictionary leaves the list empty.
    /// </summary>
    public override Bounds GetBounds()
    {
        points.Clear();
        PopulatePointsFromDictionary();

        return VectorManager.GetBounds(points);
    }

    private void PopulatePointsFromDictionary()
    {
        if (lineDictionary == null)
        {
            return;
        }

        foreach (var pair in lineDictionary)
        {
            var line = pair.Value;
            if (line.is2D)
            {
                Utils.LogError("Line is 2D. Currently unsupported to generate bounds");
                continue;
            }
            points.AddRange(line.points3);
        }
    }
    
    static List<Vector3> points = new List<Vector3>();
}
