/*
 * Draws the on-screen guide for a new wall with Vectrosity lines: a projected line along the
 * chosen direction, two circles marking the pre-create and create distances, and a fan of every
 * snap direction held by the WallDirectionOptions. SetLine builds the lines or reuses them and
 * marks the guide as shown. Show and Hide only toggle each line's active flag, and they do nothing
 * before the first SetLine, when the lines do not exist yet.
 */
namespace Walkthrough2D.Sketch {
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

internal class NewWallGuide {
  readonly Color circleColor = UITheme.circle_help_lines.color;
  readonly Color angleLineColor = UITheme.help_lines.color;
  readonly Color projectedLineColor = UITheme.element_selected.color;
  readonly float projectedLineWidth = HelpLinesPool.refWidth;
  readonly float angleLineWidth = HelpLinesPool.refWidth;
  readonly float circleWidth = 2f;

  VectorLine projectedBranchLine;
  VectorLine innerBranchDistanceLine;
  VectorLine outerBranchDistanceLine;
  VectorLine angleBranchLine;
  bool isShown;
  int layer;
  float yAxisPt;

  DrawThresholds threshold;
  WallDirectionOptions snappedAngles;

  public bool isVisible { get { return isShown; } }

  public NewWallGuide(DrawThresholds threshold, WallDirectionOptions snappedAngles, int layer) {
    this.layer = layer;
    this.threshold = threshold;
    this.snappedAngles = snappedAngles;
    // All guide lines are raised by this many units on the Y axis.
    yAxisPt = 2f;
  }

  public void SetLine(Vector3 lineStart, Vector3 direction) {
    var yAxis = Vector3.up * yAxisPt;
    // Mathf.Lerp clamps t to 1, so distance equals create.inWorld, and the projected line is twice
    // that long.
    var distance = Mathf.Lerp(threshold.preCreate.inWorld, threshold.create.inWorld, 1.2f);
    var lineEnd = lineStart + (direction * distance * 2) + yAxis;
    if (projectedBranchLine == null)
      projectedBranchLine = new VectorLine("ProjectedLine", new List<Vector3>() { lineStart, lineEnd }, projectedLineWidth);
    else
      projectedBranchLine.points3 = new List<Vector3>() { lineStart, lineEnd };
    // Discrete draws each pair of points as its own segment.
    projectedBranchLine.lineType = LineType.Discrete;
    projectedBranchLine.SetColor(projectedLineColor);
    projectedBranchLine.SetWidth(projectedLineWidth);
    projectedBranchLine.smoothWidth = true;
    projectedBranchLine.Draw3D();

    if (innerBranchDistanceLine == null)
      innerBranchDistanceLine = new VectorLine("InnerCircle", new List<Vector3>(32), circleWidth);
    // This draws a 16-segment circle around the raised start point, with the pre-create distance
    // as its radius; the outer circle uses the create distance.
    innerBranchDistanceLine.MakeCircle(lineStart + yAxis, Vector3.up, threshold.preCreate.inWorld, 16);
    innerBranchDistanceLine.SetColor(circleColor);
    innerBranchDistanceLine.SetWidth(circleWidth);
    innerBranchDistanceLine.Draw3D();

    if (outerBranchDistanceLine == null)
      outerBranchDistanceLine = new VectorLine("OuterCircle", new List<Vector3>(32), circleWidth);
    outerBranchDistanceLine.MakeCircle(lineStart + yAxis, Vector3.up, threshold.create.inWorld, 16);
    outerBranchDistanceLine.SetColor(circleColor);
    outerBranchDistanceLine.SetWidth(circleWidth);
    outerBranchDistanceLine.Draw3D();

    var angledList = new List<Vector3>();
    // The direction fan reaches twice as far as the projected line, which is 4 × create.inWorld.
    distance *= 2;
    // Each direction adds a start point and an end point, so the list holds two points per
    // direction.
    foreach (var db in snappedAngles.enumerableDirectables) {
      var lineEndAngled = lineStart + (db.direction * distance) + yAxis;
      angledList.Add(lineStart);
      angledList.Add(lineEndAngled);
    }
    if (angleBranchLine == null)
      angleBranchLine = new VectorLine("AngleLine", angledList, angleLineWidth);
    else
      angleBranchLine.points3 = angledList;
    angleBranchLine.lineType = LineType.Discrete;
    angleBranchLine.SetColor(angleLineColor);
    angleBranchLine.SetWidth(angleLineWidth);
    angleBranchLine.smoothWidth = true;
    angleBranchLine.Draw3D();

    angleBranchLine.layer = layer;
    outerBranchDistanceLine.layer = layer;
    innerBranchDistanceLine.layer = layer;
    projectedBranchLine.layer = layer;
    isShown = true;
  }

  public void Show() {
    // Only SetLine sets isShown, so before that call the lines are null and this returns early.
    if (!isShown) return;
    outerBranchDistanceLine.active = true;
    innerBranchDistanceLine.active = true;
    projectedBranchLine.active = true;
    angleBranchLine.active = true;
  }

  public void Hide() {
    if (!isShown) return;
    outerBranchDistanceLine.active = false;
    innerBranchDistanceLine.active = false;
    projectedBranchLine.active = false;
    angleBranchLine.active = false;
  }
}
}
