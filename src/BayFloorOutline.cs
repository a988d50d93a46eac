/*
 * Splices bay window outlines into a wall side's floor or ceiling outline. IncludeBayOutline
 * converts the outline into the wall's parametric space, where x runs along the wall, and orders
 * it by ascending x. It then drops points lying strictly inside a bay opening and inserts each
 * bay's inner panel points in opening order. Finally it restores the side's original direction and
 * converts back to storey space. The steps share state through fields set by earlier steps (wall,
 * isAscending, the linked outline and the sorted bays), so they must run in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The algorithm for injecting points into original bay floor
/// </summary>
public sealed class BayFloorOutLineInject
{
    class OutlineData
    {
        public List<Vector3> points;
        public LinkedListNode<Vector3> insertNode;
    }
    Dictionary<BayWindow3DBuilder, OutlineData> bayOutlines;
    List<Vector3> resultOutline;

    LinkedList<Vector3> injectableOutline;
    Wall wall; // cache for easier parametric space
    Vector3 wallSideDepth; // cache for easier reference
    bool isAscending;

    bool isCeilingOutline;
    float ceilingHeight;

    List<Vector3> windowPts = new List<Vector3>(); // reusable array
    List<BayWindow3DBuilder> sortedWindows = new List<BayWindow3DBuilder>();// reusable array

    public BayFloorOutLineInject()
    {
        bayOutlines = new Dictionary<BayWindow3DBuilder, OutlineData>();
        resultOutline = new List<Vector3>();
    }

    public List<Vector3> IncludeBayOutline(List<Vector3> renderedSideOutline, WallSide side, bool withCeilingHeight)
    {
        if (renderedSideOutline.Count < 1)
            return renderedSideOutline; // return quickly since there is no point to inject

        wall = side.wall;
        Vector3 startParam = wall.StoreySpaceToParametric(side.start);
        Vector3 endParam = wall.StoreySpaceToParametric(side.end);
        // Records which way the side runs along the wall, so the result can be turned back to the
        // same direction at the end.
        isAscending = startParam.x < endParam.x;
        isCeilingOutline = withCeilingHeight;
        ceilingHeight = side.startCeilingHeight;

        GenerateInjectableOutline(renderedSideOutline);
        PopulateBayWindowReference();
        RemovePointsInsideOpenings();
        InsertBayOutlines();
        ConvertResultToStoreySpace();
        return resultOutline;
    }

    void GenerateInjectableOutline(IEnumerable<Vector3> storeyOutline)
    {
        var paraOutline = new List<Vector3>();
        foreach (var worldPt in storeyOutline)
        {
            paraOutline.Add(wall.StoreySpaceToParametric(worldPt));
        }

        ReverseTo(paraOutline);
        wallSideDepth = new Vector3(0, 0, paraOutline[0].z);
        injectableOutline = new LinkedList<Vector3>(paraOutline);
    }

    /// <summary>
    /// Only the first and last x are compared. For example, x values 5,3,1 with needsAscending are
    /// reversed to 1,3,5, and equal end x values leave the list as it is.
    /// </summary>
    static void ReverseTo(List<Vector3> pts, bool needsAscending = true)
    {
        if (pts.Count < 2)
            return;

        var firstIsBefore = pts[0].x < pts[pts.Count - 1].x;
        var secondIsBefore = pts[0].x > pts[pts.Count - 1].x;
        if ((needsAscending && secondIsBefore) || (!needsAscending && firstIsBefore))
        {
            pts.Reverse();
        }
    }

    void PopulateBayWindowReference()
    {
        bayOutlines.Clear();
        sortedWindows.Clear();

        foreach (var window in wall.openings)
        {
            // Floor outlines take bays with a bay floor, and ceiling outlines take bays with a bay
            // ceiling. The local names shadow the field, so "this." selects the field.
            var isFloorOutline = !this.isCeilingOutline && window.HasBayFloor;
            var isCeilingOutline = this.isCeilingOutline && window.HasBayCeiling;
            if (isFloorOutline || isCeilingOutline)
            {
                sortedWindows.Add(window.window.bayWindow);
            }
        }
        // Sorting by start distance lets InsertBayOutlines place the bays left to right with one
        // forward-moving cursor.
        sortedWindows.Sort((a, b) => a.opening.startDist.CompareTo(b.opening.startDist));

        var ceilingOffset = Vector3.zero;
        foreach (var window in sortedWindows)
        {
            windowPts.Clear();

            // Ceiling outlines lift a ceiling-mounted bay's points to the side's start ceiling
            // height; floor outlines keep y unchanged.
            ceilingOffset.y = (isCeilingOutline && window.isOnCeiling) ? ceilingHeight : 0;

            foreach (var subPanel in window.areaPanel)
            {
                var line = subPanel.internalSide;
                var p1 = wall.StoreySpaceToParametric(line.startPt) + ceilingOffset;
                var p2 = wall.StoreySpaceToParametric(line.endPt) + ceilingOffset;

                windowPts.Add(p1);
                windowPts.Add(p2);
            }

            ReverseTo(windowPts);

            var outlineData = new OutlineData();
            outlineData.points = new List<Vector3>(windowPts);
            outlineData.insertNode = injectableOutline.First;
            // Dictionary.Add throws if the same bay builder appears twice.
            bayOutlines.Add(window, outlineData);
        }
    }

    /// <summary>
    /// if the wall's opening segment contain some elements, this is going to delete interfering points
    /// </summary>
    void RemovePointsInsideOpenings()
    {
        var currentNode = injectableOutline.First;
        do
        {
            if (IsNodeInsideWindows(currentNode))
            {
                // After a removal the cursor steps back to the previous node so the following Next
                // does not skip a point. Removing the head leaves the cursor null, and the next
                // step restarts from the new First. For example, x values 0,2,4,6 with an opening
                // from 1 to 5 leave 0,6.
                var prevNode = currentNode.Previous;
                injectableOutline.Remove(currentNode);
                currentNode = prevNode;
            }
            var nextNode = currentNode != null ? currentNode.Next : injectableOutline.First;
            currentNode = nextNode;
        } while (currentNode != null);
    }

    bool IsNodeInsideWindows(LinkedListNode<Vector3> node)
    {
        var nodePt = node.Value;
        var x = nodePt.x;
        foreach (var window in sortedWindows)
        {
            var opening = window.opening;
            // The strict comparisons keep points that lie exactly at an opening's ends.
            if (x > opening.startDist && x < opening.endDist)
            {
                return true;
            }
        }

        return false;
    }

    void InsertBayOutlines()
    {
        // mark the beginning of the outline
        var storeyFirstPt = injectableOutline.First;
        // When a descending side is reduced to one node, the first bay point is added in front of
        // that node rather than after it.
        bool isOnlyNode = !isAscending && injectableOutline.Count == 1;
        foreach (var window in sortedWindows)
        {
            var data = bayOutlines[window];
            var firstStoreyPt = data.points[0];

            // this hierachy node must maintain the order of outline
            // if the opening segmented has no outlines, just insert from the first node
            var lastOutlineNode = FindBestInjectArea(firstStoreyPt, storeyFirstPt) ?? storeyFirstPt;

            foreach (var outlinePt in data.points)
            {
                if (isOnlyNode)
                {
                    lastOutlineNode = injectableOutline.AddFirst(outlinePt);
                }
                else
                {
                    lastOutlineNode = injectableOutline.AddAfter(lastOutlineNode, outlinePt);
                }

                // The search cursor advances past this bay's points, so the next bay, which starts
                // further along, is inserted after them.
                storeyFirstPt = lastOutlineNode;
                isOnlyNode = false;
            }
        }
    }

    /// <summary>
    /// Returns the node before the first node with a larger x. This is null when no node is larger
    /// or when the larger node is the start of the list, and the caller then falls back to its
    /// start node.
    /// </summary>
    LinkedListNode<Vector3> FindBestInjectArea(Vector3 startPt, LinkedListNode<Vector3> startNode)
    {
        LinkedListNode<Vector3> prevInject = null;
        for (var currentNode = startNode; currentNode != null; currentNode = currentNode.Next)
        {
            if (currentNode.Value.x > startPt.x)
            {
                return currentNode.Previous;
            }
        }

        return prevInject;
    }

    void ConvertResultToStoreySpace()
    {
        resultOutline = new List<Vector3>(injectableOutline);

        // convert to storey space
        int count = resultOutline.Count;
        // Puts the points back in the side's own direction before the parametric-to-storey
        // conversion.
        ReverseTo(resultOutline, isAscending);
        for (int i = 0; i < count; i++)
        {
            resultOutline[i] = wall.ParametricToStoreySpace(resultOutline[i]);
        }
    }
}
