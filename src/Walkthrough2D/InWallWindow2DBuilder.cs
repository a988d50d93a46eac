/*
 * Draws an in-wall window as one textured Vectrosity line per panel, spanning the panel's full
 * start to end. Each line is as wide as the wall in pixels, parented under holderTransform and
 * given a collider. Destroy releases every line held in panelLines.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

namespace Walkthrough2D
{
    public sealed class InWallWindow2DBuilder : Window2DBuilder
    {
        private Texture2D panelTexture;

        List<VectorLine> panelLines = new List<VectorLine>();

        protected override void OnInitialize()
        {
        }

        public override void Create()
        {
            // The texture is loaded only here, so calling Refresh before Create draws lines with
            // no texture.
            panelTexture = Resources.Load<Texture2D>("Minimap/BasicWindow");
            Refresh();
        }

        public override void Destroy()
        {
            VectorLine.Destroy(panelLines);
        }

        public override void Refresh()
        {
            foreach (var panel in window3D.panels)
            {
                VectorLine panelLine = new VectorLine("TestPanel", new List<Vector3>() { panel.line.startPt, panel.line.endPt }, 0.1f);
                panelLine.texture = panelTexture;
                panelLine.SetWidth(wallThincknesInPixel);
                panelLine.Draw3D();
                panelLine.rectTransform.SetParentAndFollow(holderTransform);
                panelLine.AddColliderOnVectorLine();
                panelLines.Add(panelLine);
            }
        }
    }
}
