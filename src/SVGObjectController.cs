/*
 * Creates and recycles sprite objects for drawable objects, using one pool for each SVGObjectGroup
 * found in the shared database. CreateSVG looks up the group, creates its pool on first use and
 * returns a pooled object together with an SVGInstance that records the group and the object.
 * DestroySVG uses that record to return the object to the same pool. The highlight and normal 2D
 * materials are loaded once in Awake and exposed statically through MainSystem.shared.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controller for all svg related information.
/// </summary>
public class SVGObjectController : MonoBehaviour
{
    /// <summary>
    /// allowing pre-caching objects
    /// </summary>
    Dictionary<SVGObjectGroup, GameObjectSimPool> cachedSVG;
    SVGObjectDatabase database;

    public Material highlight2D { get; private set; }
    public static Material highlight
    {
        get
        {
            return MainSystem.shared.svgObject.highlight2D;
        }
    }

    public Material normal2D { get; private set; }
    public static Material normal
    {
        get
        {
            return MainSystem.shared.svgObject.normal2D;
        }
    }

    void Awake()
    {
        cachedSVG = new Dictionary<SVGObjectGroup, GameObjectSimPool>();
        // Resources.Load returns null if no material of that name exists, so both properties can
        // be null.
        database = SVGObjectDatabase.shared;

        // populate data
        highlight2D = Resources.Load<Material>("Object2DHighlight");
        normal2D = Resources.Load<Material>("Object2DNormal");
    }

    public bool HasSVG(ObjectInfo info)
    {
        return database.FindSVG(info) != null;
    }

    public bool IsObjectDrawable(ObjectInfo info)
    {
        return database.IsObjectDrawable(info);
    }

    /// <summary>
    /// Create SVG given object info
    /// </summary>
    /// <param name="info"></param>
    /// <returns>created gameobject</returns>
    public GameObject CreateSVG(ObjectInfo info, out SVGInstance instance)
    {
        instance = null;
        // check if valid
        if(info == null)
        {
            Utils.LogError("ObjectInfo is invalid for creation");
            return null;
        }

        // Find svg group
        GameObjectSimPool pool = null;
        SVGObjectGroup group = database.FindSVG(info);
        if (group == null)
        {
            return null;
        }

        // check if exist in cache
        if(!cachedSVG.TryGetValue(group, out pool))
        {
            pool = new GameObjectSimPool(new SVGPoolAllocator(group));
            cachedSVG.Add(group, pool);
        }

        var go = pool.Create();

        // create instance
        instance = SVGInstance.Create(group, go);

        return go;
    }

    /// <summary>
    /// Returns false for a null instance or when no pool exists for its group, and otherwise the
    /// result of the pool's Destroy.
    /// </summary>
    public bool DestroySVG(SVGInstance svg)
    {
        if (svg == null)
        {
            return false;
        }

        GameObjectSimPool pool = null;
        // check if exist in cache
        if (!cachedSVG.TryGetValue(svg.group, out pool))
        {
            return false;
        }

        return pool.Destroy(svg.pooledObject);
    }

    /// <summary>
    /// Only Create can build one, so every instance pairs a pooled object with the group whose pool
    /// it came from, which DestroySVG needs.
    /// </summary>
    public sealed class SVGInstance
    {
        private SVGInstance() { }
        internal SVGObjectGroup group { get; private set; }
        internal GameObject pooledObject { get; private set; }
        internal SpriteRenderer spriteView { get; private set; }

        public static SVGInstance Create(SVGObjectGroup group, GameObject go)
        {
            return new SVGInstance
            {
                group = group,
                pooledObject = go,
                spriteView = go.GetComponent<SpriteRenderer>()
            };
        }
    }

    /// <summary>
    /// Supplies pool objects by instantiating the group prefab; nothing extra is done when objects
    /// are recycled or destroyed.
    /// </summary>
    class SVGPoolAllocator : GameObjectSimPool.IPoolEvent
    {
        private SVGObjectGroup svgGroup;

        public SVGPoolAllocator(SVGObjectGroup objGroup)
        {
            svgGroup = objGroup;
        }

        public GameObject OnCreateNew()
        {
            return Instantiate(svgGroup.prefab);
        }

        public void OnDestroy(GameObject go)
        {

        }

        public void OnRecycle(GameObject go)
        {

        }
    }
}
