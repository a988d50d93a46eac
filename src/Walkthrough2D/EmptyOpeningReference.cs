/*
 * Builds and holds the 2D scene object for an opening in a wall. Create makes a fresh entity and
 * caches this component on it so the OpeningDataExtension lookups can find it. It then gives the
 * entity a new "Opening2D" GameObject under the structure's opening holder and attaches a
 * procedural view whose refresher is an EmptyOpeningView. CreateEmptyOpenings can later regroup
 * such references under a new holder at the world origin. The thickness and kind flags are read
 * live from the wrapped Opening each time, so they follow later edits to it.
 */
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D
{
    public class EmptyOpeningReference : BaseComponent
    {
        public VisibleComponent visible { get; private set; }

        public float thickness { get { return opening.wall.thickness; } }
        static Material mSharedMaterial;
        /// <summary>
        /// Created on first access and then reused, so every instance shares one material.
        /// </summary>
        public static Material sharedMaterial { get { mSharedMaterial = mSharedMaterial ?? W2DUtils.CreateUnlitMaterial(new Color(255, 255, 255, 1)); return mSharedMaterial; } }
        /// <summary>
        /// Calls Resources.Load on every access with no caching; the as cast yields null if the
        /// asset is missing or is not a Texture2D.
        /// </summary>
        public static Texture2D texture { get { return Resources.Load("Minimap/Opening") as Texture2D; } }
        public Opening opening;
        public VectorLine line;
        public VectorLine architraveLine;
        public bool IsDoorOnly { get { return opening.door != null; } }
        public bool IsWindowOnly { get { return opening.window != null; } }
        public bool IsEmptyOpening { get { return opening.emptyOpening != null; } }

        public static EmptyOpeningReference Create(Opening opening, W2DStructure structure)
        {
            BaseEntity baseEntity = BaseEntity.Create();
            // Caching the component on the entity is what makes GetEmptyOpening and
            // TryGetEmptyOpening work for this entity.
            EmptyOpeningReference emptyOpeningReference = baseEntity.cached.openingReference = baseEntity.AddComponent<EmptyOpeningReference>();

            // The core must be set before GetTransform is called below, since the transform is
            // taken from this new GameObject.
            baseEntity.core.SetCore(new GameObject("Opening2D"));
            emptyOpeningReference.opening = opening;

            Transform emptyOpeningTransform = emptyOpeningReference.GetTransform();
            emptyOpeningTransform.SetParent(structure.openingHolder.transform);
            emptyOpeningTransform.localPosition = Vector3.zero;
            emptyOpeningTransform.localScale = Vector3.one;
            // The view's refresher is bound to the structure's initial camera as it is at creation
            // time.
            ProceduralView.AddorGetDefaultProceduralView(baseEntity).SetRefresher(new EmptyOpeningView(emptyOpeningReference, structure.initialCam));

            return emptyOpeningReference;
        }

        public static GameObject CreateEmptyOpenings(System.Collections.Generic.ICollection<EmptyOpeningReference> openings)
        {
            GameObject openingHolder = new GameObject("OpeningHolder");
            openingHolder.transform.position = Vector3.zero;
            foreach (var opening in openings)
            {
                Transform openingTransform = opening.GetTransform();
                // Reparents each reference, replacing whatever holder it had, then resets it to
                // the holder's origin at unit scale.
                openingTransform.SetParent(openingHolder.transform);
                openingTransform.localPosition = Vector3.zero;
                openingTransform.localScale = Vector3.one;
            }
            return openingHolder;
        }

        public void DestroyLines()
        {
            // Only the main line is destroyed here; architraveLine is left as it is.
            VectorLine.Destroy(ref this.line);
            this.line = null;
        }
    }
}
