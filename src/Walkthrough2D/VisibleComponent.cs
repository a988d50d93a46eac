using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// The renderer and mesh that show an entity.
    /// </summary>
    public sealed class VisibleComponent : BaseComponent
    {
        /// <summary>
        /// View2D sets a material on meshRenderer right after SetVisible, so meshRenderer must be
        /// set by that point.
        /// </summary>
        public MeshRenderer meshRenderer;
        public MeshFilter filter;
    }
}
