/*
 * Draws a bay window on the 2D plan with Vectrosity lines parented under holderTransform. These
 * are a black continuous wall polyline through the panel endpoints, a textured, shortened line per
 * panel, and an opening line when the opening has no bay floor. Create just runs Refresh; Destroy
 * releases the wall, panel and opening lines.
 */
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;

namespace Walkthrough2D
{
    public class BayWindow2DBuilder : Window2DBuilder
    {
        const float Y_OFFSET = 0.01f;
        VectorLine wallLine;
        const float WINDOW_THICKNESS = 0.2f;

        /// <summary>
        /// Converts the world-space thickness to pixels for SetWidth; if UnitsPerPixel returned
        /// 0.01, 0.2 / 0.01 gives 20 pixels.
        /// </summary>
        static float windowThickness { get { return WINDOW_THICKNESS / ScalarConversion.UnitsPerPixel(vectrosityCam); } }


        protected override void OnInitialize()
        {
        }

        void GenerateWallLines()
        {
            // The polyline takes the first panel's start, then every panel's end, joining the
            // panels into one path, so 3 panels give 4 vertices.
            List<Vector3> vertices = new List<Vector3>();
            var panelCount = window3D.panelCount;
            for (int i = 0; i < panelCount; i++)
            {
                Panel2D panel = window3D.panels[i];

                if (i == 0)
                {
                    vertices.Add(panel.line.startPt);
                }

                vertices.Add(panel.line.endPt);
            }
            wallLine = new VectorLine("WallLine", vertices, 0.1f * CameraController.self.w2dScaleFactor, LineType.Continuous);
            wallLine.color = Color.black;
            wallLine.SetWidth(windowThickness);
            wallLine.Draw3D();
            wallLine.joins = Vectrosity.Joins.Weld;

            wallLine.rectTransform.SetParentAndFollow(holderTransform);
            // Both the wall line and the opening line sit Y_OFFSET (0.01) below the holder origin.
            wallLine.rectTransform.localPosition = Vector3.zero - new Vector3(0, Y_OFFSET, 0);

            // A collider is added only while preview is enabled.
            if (CameraController.self.preview.enabled)
            {
                wallLine.AddColliderOnVectorLine();
            }
        }

        void GeneratePanelLines()
        {
            panelLines.Clear();
            foreach (var panel in window3D.panels)
            {
                Vector3 start = panel.line.startPt;
                Vector3 end = panel.line.endPt;

                var sizeDiff = Vector3.Distance(start, end);
                // Each end is pulled in by a tenth of the panel length, capped at 0.25: a 1-unit
                // panel loses 0.1 per end leaving 0.8, and a 4-unit panel loses 0.25 per end
                // leaving 3.5.
                sizeDiff = Mathf.Min(0.25f, sizeDiff * 0.1f);

                var sizeDiffVec = (end - start).normalized * sizeDiff;

                start += sizeDiffVec;
                end -= sizeDiffVec;

                VectorLine panelLine = new VectorLine("TestPanel", new List<Vector3>() { start, end }, 0.1f);
                panelLine.texture = Resources.Load("Minimap/BasicWindow") as Texture2D;
                panelLine.SetWidth(windowThickness);
                panelLine.Draw3D();
                panelLine.rectTransform.SetParentAndFollow(holderTransform);
                panelLines.Add(panelLine);
            }
        }

        void GenerateOpening()
        {
            openingLine = CreateEmptyOpeningRepresentation.CreateOpeningLine(opening, 0.05f);
            if (openingLine != null)
            {
                openingLine.Draw3D();
                openingLine.rectTransform.SetParentAndFollow(holderTransform);
                openingLine.rectTransform.Translate(-Vector3.up * Y_OFFSET);
            }
        }


        public override void Create()
        {
            Refresh();
        }

        public override void Refresh()
        {
            GenerateWallLines();
            GeneratePanelLines();
            if (!window3D.opening.HasBayFloor)
            {
                GenerateOpening();
            }
        }

        public override void Destroy()
        {
            VectorLine.Destroy(ref wallLine);

            VectorLine.Destroy(panelLines);

            // openingLine is null when the opening has a bay floor or CreateOpeningLine gave no
            // line.
            if (openingLine != null)
                VectorLine.Destroy(ref openingLine);
        }
    }
}
