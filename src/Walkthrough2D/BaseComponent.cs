using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// A component of a <see cref="BaseEntity"/>: lives on the entity's GameObject and knows its entity.
    /// </summary>
    public class BaseComponent : MonoBehaviour
    {
        /// <summary>
        /// Set by BaseEntity.AddComponent when the component is added through its entity.
        /// </summary>
        public BaseEntity entity { get; internal set; }
    }
}
