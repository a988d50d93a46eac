using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// A placed object shown on the minimap, by a view that follows the object.
    /// </summary>
    internal sealed class ObjectReference : BaseComponent
    {
        /// <summary>
        /// Created on first use and then shared, so every minimap view draws with one gray
        /// material.
        /// </summary>
        static Material mSharedMaterial;

        public View2D view2D { get; private set; }

        public static Material sharedMaterial
        {
            get
            {
                mSharedMaterial = mSharedMaterial ?? W2DUtils.CreateUnlitMaterial(Color.gray);
                return mSharedMaterial;
            }
        }

        /// <summary>
        /// A placed object that is shown and drawn; doors, windows and openings have views of their own.
        /// </summary>
        public static bool IsValidObject(GameObject target)
        {
            // Inactive objects are left off the minimap. Destroyed objects are too, since Unity's
            // == null also catches those.
            if (target == null || !target.activeInHierarchy)
                return false;

            if (target.CompareTag("Door") || target.CompareTag("Window") || target.CompareTag("EmptyOpening"))
                return false;

            // Only objects with a mesh somewhere below them have something to draw;
            // CreateMinimapObjects looks the mesh up again.
            return target.GetComponentInChildren<MeshFilter>() != null;
        }

        public static ObjectReference Create(GameObject target)
        {
            var entity = BaseEntity.Create();
            var objectReference = entity.cached.objectReference = entity.AddComponent<ObjectReference>();
            entity.core.SetCore(target);
            return objectReference;
        }

        /// <summary>
        /// Creates the holder of the objects' minimap views, each a copy of its object's mesh following the object.
        /// </summary>
        public static GameObject CreateMinimapObjects(ICollection<ObjectReference> objects)
        {
            var holder = new GameObject("ObjectHolder");
            holder.transform.position = Vector3.zero;
            foreach (var objectReference in objects)
            {
                var target = objectReference.GetGameObject();
                // A reference whose object is gone gets no view, and its view2D stays null.
                if (target == null)
                    continue;

                var view2D = View2D.CreateNew(holder.transform, objectReference.entity, sharedMaterial);
                var source = target.GetComponentInChildren<MeshFilter>();
                // Without a mesh the view is still created and follows the object, but takes no
                // mesh from it.
                if (source != null)
                {
                    view2D.visible.filter.sharedMesh = source.sharedMesh;
                }

                var viewTransform = view2D.GetTransform();
                viewTransform.rotation = target.transform.rotation;
                // lossyScale is the world scale, so the view matches the object's size even though
                // it sits under the holder rather than under the object's parents.
                viewTransform.localScale = target.transform.lossyScale;
                view2D.isFollowing = true;
                objectReference.view2D = view2D;
            }
            return holder;
        }
    }
}
