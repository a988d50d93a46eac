/*
 * Draws a filler for an opening as one textured Vectrosity line built from opening, as wide as the
 * wall in pixels, parented under holderTransform and given a collider. Create just runs Refresh.
 */
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D
{
    public sealed class OpeningFiller2DBuilder : Window2DBuilder
    {
        private VectorLine fillerLine;

        protected override void OnInitialize()
        {
        }

        public override void Create()
        {
            Refresh();
        }

        public override void Destroy()
        {
            if (fillerLine != null)
                VectorLine.Destroy(ref fillerLine);
        }

        public override void Refresh()
        {
            Texture2D openingTexture = Resources.Load("Minimap/BasicWindow") as Texture2D;

            fillerLine = CreateEmptyOpeningRepresentation.CreateOpeningLine(opening, 0.05f);

            // When no line comes back, nothing is drawn, and Destroy skips the null fillerLine.
            if (fillerLine != null)
            {
                fillerLine.texture = openingTexture;
                fillerLine.SetWidth(wallThincknesInPixel);
                fillerLine.Draw3D();
                fillerLine.rectTransform.SetParentAndFollow(holderTransform);
                fillerLine.AddColliderOnVectorLine();
            }
        }
    }
}
