/*
 * Lays a window's panels side by side across a wall opening and builds one 3D child per panel.
 */
using System.Collections.Generic;
using UnityEngine;


public sealed class InWallWindow3DBuilder : Window3DBuilder {

    /// <summary>
    /// Splits the opening into metadata.panelCount equal panels at the opening's vertical centre,
    /// on the mid line for straight walls. For example, width 3 and 3 panels give centres 0.5, 1.5
    /// and 2.5 past startDist, each spanning plus or minus 0.5.
    /// </summary>
    protected override void PopulatePanel(List<Panel2D> panel) {
        // Determine individual panel widths and divisions.
        int panelCount = metadata.panelCount;
        float widthTotal = openingRect.width;
        float panelWidth = widthTotal / panelCount;
        float panelHalfWidth = panelWidth / 2;

        Vector3 panelOffset = Vector3.zero;
        panelOffset.y = openingRect.y + openingRect.height / 2;
        panelOffset.z =
            opening.wall.IsCurved() ?
                0 : opening.wall.MidRadius(false);

        // Counting from 1 makes panel n's centre offset (n - 0.5) × panelWidth.
        for (int panelNumber = 1; panelNumber <= panelCount; ++panelNumber) {
            int offsetCount = panelNumber - 0;

            //  calculate the start/end position of each sub-panel
            float widthOffsetPoint = panelWidth * offsetCount - (panelHalfWidth);

            var wall = opening.wall;

            panelOffset.x = opening.startDist + widthOffsetPoint;
            var mid = wall.ParametricToStoreySpace(panelOffset);

            Vector3 startPt = panelOffset;
            startPt.x += -panelHalfWidth;

            startPt = wall.ParametricToStoreySpace(startPt);

            Vector3 endPt = panelOffset;
            endPt.x += panelHalfWidth;

            endPt = wall.ParametricToStoreySpace(endPt);

            panel.Add(new Panel2D(startPt, endPt));
        }
    }

    protected override void OnCreate3D() {
        //  create for each panel instead of merge them all as an entire window
        foreach (Panel2D panel in window.panels) {
            CreatePanelChild(panel.line.startPt, panel.line.endPt);
        }
    }
}
