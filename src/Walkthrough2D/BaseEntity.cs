/*
 * Keeps a registry of 2D-view entities. Create builds a hidden GameObject under one shared
 * container, gives it a CoreComponent and a CachedComponent, and adds the entity to a static list.
 * Components added through AddComponent are kept in the entity's own list, and GetComponent
 * searches that list rather than Unity's. An entity counts as dead once it is destroyed, once its
 * holder is gone, or once the core's object has been destroyed. Purge destroys dead entities, and
 * FindEntitiesWithComponent skips them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// An entity of the 2D views: a GameObject that carries its components. <see cref="core"/> holds the
    /// object the entity stands for and <see cref="cached"/> the components looked up often.
    /// </summary>
    public sealed class BaseEntity
    {
        private const string CONTAINER_NAME = "W2DEntities";

        private static readonly List<BaseEntity> entities = new List<BaseEntity>();
        private static GameObject container;

        private readonly GameObject holder;
        private readonly List<BaseComponent> components = new List<BaseComponent>();
        private bool destroyed;

        public CoreComponent core { get; private set; }
        internal CachedComponent cached { get; private set; }

        /// <summary>
        /// Destroyed, or the object it stood for is gone.
        /// </summary>
        public bool isDead
        {
            get
            {
                // Unity's overloaded == makes holder == null true once the GameObject has been
                // destroyed, even if something else destroyed it.
                if (destroyed || holder == null)
                    return true;
                var coreObject = core.gameObject;
                // The ReferenceEquals test separates a reference that was never set from one that
                // Unity reports as destroyed. Only the destroyed one counts as dead, so a core
                // whose object was never assigned keeps its entity alive.
                return !ReferenceEquals(coreObject, null) && coreObject == null;
            }
        }

        private BaseEntity()
        {
            // The holder must exist before the AddComponent calls below, because they attach the
            // components to it.
            holder = new GameObject("Entity");
            holder.transform.SetParent(GetContainer(), false);
            core = AddComponent<CoreComponent>();
            cached = AddComponent<CachedComponent>();
            // This runs after both components exist, so the cached component can reach the core.
            cached.core = core;
        }

        private static Transform GetContainer()
        {
            // The container is built lazily. It is built again if it was destroyed, because
            // Unity's == treats a destroyed object as null.
            if (container == null)
            {
                container = new GameObject(CONTAINER_NAME);
                container.hideFlags = HideFlags.HideInHierarchy;
                // The container is hidden from the Hierarchy window and survives scene loads, so
                // entities persist across scenes until they are destroyed explicitly.
                Object.DontDestroyOnLoad(container);
            }
            return container.transform;
        }

        #region Entities

        public static BaseEntity Create()
        {
            // The constructor is private, so this is the only way to make an entity, and every
            // entity ends up in the list that Purge and FindEntitiesWithComponent walk.
            var entity = new BaseEntity();
            entities.Add(entity);
            return entity;
        }

        public static void DestroyEntity(BaseEntity entity)
        {
            // The destroyed flag makes a second call a no-op.
            if (entity == null || entity.destroyed)
                return;

            entity.destroyed = true;
            entities.Remove(entity);
            // Object.Destroy takes effect at the end of the frame. The flag set above makes isDead
            // true at once anyway.
            if (entity.holder != null)
                Object.Destroy(entity.holder);
        }

        /// <summary>
        /// Destroys the entities that are dead and forgets them.
        /// </summary>
        public static void Purge()
        {
            // The loop runs backwards because DestroyEntity removes from this list. With entities
            // [A, B] and A dead, a forward pass would move B to index 0 and then stop at index 1
            // without checking it.
            for (var i = entities.Count - 1; i >= 0; i--)
            {
                var entity = entities[i];
                if (entity.isDead)
                    DestroyEntity(entity);
            }
        }

        /// <summary>
        /// The components of type T of every living entity.
        /// </summary>
        public static List<T> FindEntitiesWithComponent<T>() where T : BaseComponent
        {
            var found = new List<T>();
            var count = entities.Count;
            for (var i = 0; i < count; i++)
            {
                var entity = entities[i];
                if (entity.isDead)
                    continue;

                // Only the first component matching T is returned for each entity.
                var component = entity.GetComponent<T>();
                if (component != null)
                    found.Add(component);
            }
            return found;
        }

        #endregion

        #region Components

        public static T AddComponent<T>(BaseEntity entity) where T : BaseComponent
        {
            return entity.AddComponent<T>();
        }

        public static T GetComponent<T>(BaseEntity entity) where T : BaseComponent
        {
            return entity.GetComponent<T>();
        }

        public static void RemoveComponent<T>(BaseEntity entity) where T : BaseComponent
        {
            entity.RemoveComponent<T>();
        }

        public T AddComponent<T>() where T : BaseComponent
        {
            var component = holder.AddComponent<T>();
            component.entity = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : BaseComponent
        {
            var count = components.Count;
            for (var i = 0; i < count; i++)
            {
                // With the as cast, a subclass of T also matches, and the first one added wins.
                // Components attached to the holder without going through AddComponent are never
                // found.
                var component = components[i] as T;
                if (component != null)
                    return component;
            }
            return null;
        }

        public T GetOrAddComponent<T>() where T : BaseComponent
        {
            var component = GetComponent<T>();
            return component != null ? component : AddComponent<T>();
        }

        public void RemoveComponent<T>() where T : BaseComponent
        {
            var component = GetComponent<T>();
            if (component == null)
                return;

            components.Remove(component);
            // The component is destroyed only at the end of the frame, but it has already left the
            // list, so GetComponent stops returning it straight away.
            Object.Destroy(component);
        }

        #endregion
    }
}
