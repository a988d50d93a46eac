/*
 * Represents one face of an opening, either side 0 or side 1, each matching the wall side with the
 * same index, as a GameObject under the area-groups content transform. UpdateSides creates both
 * faces once per opening that has a wall and hands them to the opening. Each face can then trace
 * its footprint outline in the XZ plane and triangulate it into a mesh for its lazily created
 * AreaMesh. The outline comes from the bay panels when the opening has a bay floor, and otherwise
 * from the opening's span on the wall curve. Destroying a face clears its slot in the opening's
 * sides array.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.AreaModule;

public class OpeningSide : MonoBehaviour
{
    public Opening opening { get; private set; }
    public int sideIndex { get; private set; }
    public WallSide side { get { return opening.wall.GetSide(sideIndex); } }

    private AreaMesh _areaMesh;
    public AreaMesh areaMesh
    {
        get
        {
            // Created on first access and cached; the AreaMesh depends on an OpeningSideAreaMesh
            // that points back to this side.
            return _areaMesh = _areaMesh ?? AreaMesh.AddOrGet(gameObject)
            .SetDependency(new OpeningSideAreaMesh
            {
                openingSide = this,
            });
        }
    }

    public static void UpdateSides(Opening opening)
    {
        if (opening.wall == null)
        {
            return;
        }

        Transform sideParent = MainSystem.areaGroups.contentTransform;
        if (sideParent == null)
        {
            Utils.LogError("Unable to attached side from opening, due to lack of attachment");
            return;
        }

        // Nothing is rebuilt once oSides is set, so the two sides are created only once.
        if (opening.oSides != null)
        {
            return;
        }

        OpeningSide leftSide = GenerateSide(opening, 0, sideParent);
        OpeningSide rightSide = GenerateSide(opening, 1, sideParent);
        
        opening.SetSides(leftSide, rightSide);
    }
    
    private static OpeningSide GenerateSide(Opening o, int index, Transform sideParent)
    {
        // Any side already held in that slot is destroyed immediately before its replacement is
        // made.
        if (o.sides != null && o.sides[index] != null)
        {
            DestroyImmediate(o.sides[index]);
            o.sides[index] = null;
        }
        
        GameObject wsObject = new GameObject("Side" + index);
        OpeningSide side = wsObject.AddComponent<OpeningSide>();
        side.opening = o;
        side.sideIndex = index;
        wsObject.transform.SetParent(sideParent);
        
        return side;
    }
    /// <summary>
    /// Samples the wall curve between the opening's start and end, taken as fractions of the
    /// curve's arc length, and appends two outline passes into one list. Example: on a curve 4
    /// long, an opening from 1 to 2 uses 0.25 to 0.5; InverseLerp clamps the fractions to 0..1. The
    /// list is reversed when the side's end lies further along parametric x than its start.
    /// </summary>
    private Vector3[] CreateWindowMeshPoints()
    {
        if(opening == null || opening.wall == null)
        {
            return null;
        }

        Wall wall = opening.wall;
        WallSide side = wall.GetSide(sideIndex);

        Curve curve = wall.wallVecs[0].curve;
        float length = curve.ArcLength();
        float startCdist = Mathf.InverseLerp(0f, length, opening.startDist);
        float finalEndCdist = Mathf.InverseLerp(0f, length, opening.endDist);

        float height = wall.StoreySpaceToParametric(side.start).z;
        
        List<Vector3> list = new List<Vector3>();
        curve.GetOutline(list, IncludeEnds.Both, height, 0, startCdist, finalEndCdist, 0.0f, float.MaxValue, 64f, 3);
        curve.GetOutline(list, IncludeEnds.Both, 0.0f, 1, startCdist, finalEndCdist, 0.0f, float.MaxValue, 64f, 3);
        
        Vector3 parametricStart = wall.StoreySpaceToParametric(side.start);
        if (wall.StoreySpaceToParametric(side.end).x > parametricStart.x)
        {
            list.Reverse();
        }
        return list.ToArray();
    }
    
    /// <summary>
    /// Traces a closed loop for a bay. It first walks each panel's internal line or external line,
    /// depending on whether this side faces into the bay, then comes back along the panels' middle
    /// lines in reverse order. The loop is flipped when needed so its directed area is
    /// non-negative, and then every y is zeroed.
    /// </summary>
    public Vector3[] CreateBayMeshPoints()
    {
        BayWindow3DBuilder bay = opening.bay;
        Wall wall = opening.wall;
        int numPanel = bay.subPanelCount;

        List<Vector3> points = new List<Vector3>();
        bool isInsideBay = side.GetSideIndex() == bay.sideIndex;
        float height = wall.StoreySpaceToParametric(side.start).z;
        for (int i = 0; i < numPanel; i++)
        {
            StraightXZLine line = null;
            if (isInsideBay)
            {
                line = bay.areaPanel[i].internalSide;
            }
            else
            {
                line = bay.areaPanel[i].externalSide;
            }

            points.Add(line.startPt);
            points.Add(line.endPt);
        }

        for (int i = numPanel - 1; i >= 0; i--)
        {
            StraightXZLine hLine = bay.areaPanel[i].midSide;
            Vector3 lineStart = wall.StoreySpaceToParametric(hLine.endPt);
            Vector3 lineEnd = wall.StoreySpaceToParametric(hLine.startPt);
            // After the swap, lineStart holds the larger parametric x.
            if (lineStart.x < lineEnd.x)
            {
                Utils.Swap(ref lineStart, ref lineEnd);
            }

            // On the inside face, when the last middle line reaches past the opening's end, a
            // point on the wall at endDist is inserted first; the first panel does the same at
            // startDist.
            if (isInsideBay && lineStart.x > opening.endDist && i == numPanel - 1)
            {
                points.Add(wall.ParametricToStoreySpace(new Vector3(opening.endDist, hLine.endPt.y, height)));
            }
            points.Add(hLine.endPt);
            points.Add(hLine.startPt);

            if (isInsideBay && lineEnd.x < opening.startDist && i == 0)
            {
                points.Add(wall.ParametricToStoreySpace(new Vector3(opening.startDist, hLine.startPt.y, height)));
            }
        }

        float area = Utils.GetDirectedArea(points.ToArray()).y;
        if (area < 0f)
        {
            points.Reverse();
        }

        Utils.BatchSetY(points, 0f);

        return points.ToArray();
    }

    /// <summary>
    /// Bays with a floor use the panel outline. Every other opening uses the curve outline, which
    /// returns null when the opening has no wall.
    /// </summary>
    public Vector3[] GenerateMeshPoints()
    {
        if (opening.HasBayFloor)
        {
            return CreateBayMeshPoints();
        }
        return CreateWindowMeshPoints();
    }

    /// <summary>
    /// Scratch list shared by all sides and emptied after each mesh is built.
    /// </summary>
    private static List<Vector3> tmpMeshPts = new List<Vector3>();
    public Mesh GenerateXZMesh(float y = 0)
    {
        PolyMesh mesh = new PolyMesh("OpeningSide");
        Vector3[] pts = GenerateMeshPoints();
        if (pts == null)
        {
            return null;
        }

        // Every point is flattened to the requested y before triangulation; null points return
        // before the scratch list is touched.
        tmpMeshPts.AddRange(pts);
        Utils.BatchSetY(tmpMeshPts, y);
        mesh.AddPolygon(tmpMeshPts.ToArray(), null);
        tmpMeshPts.Clear();
        return mesh.Triangulate(new Mesh());
    }

    private void OnDestroy()
    {
        // Only this side's slot is cleared, so the opening keeps no reference to a destroyed side.
        if (opening.sides != null)
        {
            opening.sides[sideIndex] = null;
        }
    }
}
