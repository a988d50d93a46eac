/*
 * Links a sprite prefab with object ids and a front direction, and computes the scale that makes
 * the prefab's sprite match a given size.
 */
using System;
using UnityEngine;

/// <summary>
/// This is a group of sprite for various object of types
/// </summary>
[Serializable]
public class SVGObjectGroup
{
    public GameObject prefab;
    public int[] relatedObjIDs;
    public Vector2 frontDir;

    /// <summary>
    /// Read from the prefab's SpriteRenderer on first use and cached after that.
    /// </summary>
    private Bounds? _bounds;
    private Bounds spriteBound
    {
        get
        {
            if (!_bounds.HasValue)
            {
                _bounds = prefab.GetComponent<SpriteRenderer>().bounds;
            }

            return _bounds.Value;
        }
    }

    private Vector3 size
    {
        get
        {
            return spriteBound.size;
        }
    }

    /// <summary>
    /// Divides each axis by the sprite size; a sprite 0.5 by 0.5 scaled to an object 2 by 1 gives 4
    /// and 2.
    /// </summary>
    public Vector3 ComputeScale(Vector3 objSize)
    {
        for (int i = 0; i < 3; i++)
        {
            objSize[i] /= size[i];
        }

        return objSize;
    }
}
