/*
 * Computes storey-space draw endpoints for openings' snap lines on a wall and stores them on each
 * line through SetDrawnEnds. ProjectHorizontals copies the bottom and top lines of every opening
 * on a set of walls onto one target wall, stretches each copy to that wall's length and clips it.
 * AssignDrawData processes every line of the wall's own openings in place. Both go through
 * GenerateDrawLineData. The result lists are static and are cleared on each call, so a returned
 * list is only valid until the next call to the same method.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public static class SnapLineDrawHelper {
    private static List<ParametricSnapLine> projectedHorizontals = new List<ParametricSnapLine>();

    public static List<ParametricSnapLine> ProjectHorizontals(Wall projectedWall, IEnumerable<Wall> projectingWalls) {
        projectedHorizontals.Clear();
        bool hasSelfWall = false;
        foreach(var wall in projectingWalls) {
            // The target wall must be among the projecting walls; otherwise the whole result is
            // discarded below.
            if (wall == projectedWall) {
                hasSelfWall = true;
            }

            foreach(var opening in wall.openings) {
                ParametricSnapLine[] horizontals = opening.snapLines.horizontals;
                int snapLineCount = horizontals.Length;

                ParametricSnapLine[] temp = new ParametricSnapLine[snapLineCount];
                for (int i = 0; i < snapLineCount; i++) {
                    // clone the snap line to a different wall
                    temp[i] = ParametricSnapLine.Duplicate(horizontals[i]);
                    temp[i].SetProjectedWall(projectedWall);

                    // change the line's end to project
                    var line = temp[i];
                    var end = line.end;
                    // Every copied line is stretched to the target wall's length, whatever the
                    // length of the wall it came from.
                    end.x = projectedWall.Length();
                    line.ChangeEnd(end);
                }

                var projectedHorizontalsData = GenerateDrawLineData(projectedWall, temp);
                projectedHorizontals.AddRange(projectedHorizontalsData);
            }
        }

        if (!hasSelfWall) {
            Debug.LogError("Unable to find projected wall from list");
            projectedHorizontals.Clear();
        }

        return projectedHorizontals;
    }

    //generally for full projection for 2d mode
    static List<ParametricSnapLine> wallSetLines = new List<ParametricSnapLine>();
    /// <summary>
    /// This writes draw data onto the openings' own line instances, not onto copies.
    /// </summary>
    public static IEnumerable<ParametricSnapLine> AssignDrawData(Wall wall) {
        wallSetLines.Clear();
        foreach (var opening in wall.openings) {
            var result = GenerateDrawLineData(wall, opening.snapLines.allLines);
            wallSetLines.AddRange(result);
        }

        return wallSetLines;
    }

    private static List<ParametricSnapLine> generatedLines = new List<ParametricSnapLine>();
    private static IEnumerable<ParametricSnapLine> GenerateDrawLineData(Wall projectedWall, IEnumerable<ParametricSnapLine> snapLines) {
        generatedLines.Clear();
        // This segment is the wall's top edge in parametric space, from startHeight at x 0 to
        // endHeight at the wall's length, so a sloped top is supported.
        Vector2 wallStart = new Vector2(0, projectedWall.startHeight);
        Vector2 wallEnd = new Vector2(projectedWall.Length(), projectedWall.endHeight);
        
        foreach (var horizontal in snapLines) {
            Vector2 resultOnWall;
            var isect = Utils.IsectLineSegments(out resultOnWall, wallStart, wallEnd, horizontal.start, horizontal.end);
            var intersects = isect != IsectType.Miss;

            Vector3 start, end;
            horizontal.GetWorldEnds(out start, out end, projectedWall);
            if (intersects) {
                // Vertical lines run upward from y 0, so a crossing with the top edge cuts off the
                // end, which is the top point.
                if (horizontal.isVertical) {
                    end = projectedWall.ParametricToStoreySpace(resultOnWall);
                }
                else if (horizontal.isHorizontal) {
                    // On a wall that rises toward its end, the low part of the top edge is near
                    // the start, so the start side of the line is cut back to the crossing.
                    // Otherwise the end side is cut back.
                    if (projectedWall.endHeight > projectedWall.startHeight) {
                        start = projectedWall.ParametricToStoreySpace(resultOnWall);
                    }
                    else {
                        end = projectedWall.ParametricToStoreySpace(resultOnWall);
                    }
                }

            }

            // ParametricToStoreySpace leaves out the wall's own height offset, so the wall
            // transform's y is added to both ends.
            var wallY = projectedWall.transform.position.y;
            start.y += wallY;
            end.y += wallY;
            horizontal.SetDrawnEnds(start, end);
            generatedLines.Add(horizontal);
        }

        return generatedLines;
    }

    public static void OnDrawGizmos(Wall wall) {
        var wallLines = AssignDrawData(wall);
        foreach (var line in wallLines) {
            Gizmos.DrawLine(line.drawStart, line.drawEnd);
        }
    }
}
