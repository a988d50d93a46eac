/*
 * Highlights a room and its walls. The constructor wraps the room object with the transparent
 * sketch material and each wall's createdWall with highlightMaterial, which may be null. Show and
 * Hide set isHighlighted, then forward to the room first and to each wall in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D
{
    public sealed class HighlightRoom : IHighlight
    {
        HighlightGameobject target;

        Transform targetTransform;

        List<HighlightGameobject> wallHighlights;

        public bool isHighlighted { get; private set; }

        internal HighlightRoom(GameObject go,
            List<WallReference> walls,
            Material highlightMaterial = null)
        {
            wallHighlights = new List<HighlightGameobject>();

            for (int i = 0; i < walls.Count; i++)
            {
                wallHighlights.Add(new HighlightGameobject(walls[i].createdWall, highlightMaterial));
            }

            // highlightMaterial applies only to the walls; the room always uses the fixed sketch
            // material.
            target = new HighlightGameobject(go, HighlightFinalize.sketchHighlightMaterialTransparent);
        }
        public void Hide()
        {
            isHighlighted = false;
            target.Hide();

            for (int i = 0; i < wallHighlights.Count; i++)
            {
                wallHighlights[i].Hide();
            }
        }

        public void Show()
        {
            isHighlighted = true;
            target.Show();

            for (int i = 0; i < wallHighlights.Count; i++)
            {
                wallHighlights[i].Show();
            }
        }
    }
}
