/*
 * Turns text assets made of "x y" lines into 2D profile points. Each asset is parsed once and its
 * points are cached, and every call returns a new scaled array.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public sealed class SkirtingAssetEvaluator
{
	private Dictionary<TextAsset, Vector2[]> pointsCache = new Dictionary<TextAsset, Vector2[]>();
	private bool HasCachedPoints(TextAsset textAsset)
	{
		return pointsCache.ContainsKey(textAsset);
	}

	/// <summary>
	/// A static scratch list shared by all instances. Each call clears it and returns it copied
	/// into a new array.
	/// </summary>
	private static List<Vector2> _scaledPts = new List<Vector2>();
	public Vector2[] GetPoints(TextAsset asset, bool capBase, float scale)
	{
        _scaledPts.Clear();
        Vector2[] source;
        if (!HasCachedPoints(asset))
        {
            var asPts = ReadTextAsset(asset);
            if (asPts != null) {
                pointsCache.Add(asset,  asPts);
            } else {
                // A failed read returns null and is not cached, so the next call reads the asset
                // again.
                return null;
            }
        }

        source = pointsCache[asset];
        // With capBase the output begins with the origin and repeats the first scaled point. For
        // example, source (1,2),(3,4) at scale 2 gives (0,0),(2,4),(2,4),(6,8).
        if (capBase) {
            _scaledPts.Add(Vector2.zero);
        }
        foreach (Vector2 pt in source) {
            Vector2 scaledPt = pt * scale;
            _scaledPts.Add(scaledPt);
            if (capBase && _scaledPts.Count == 2) {
                _scaledPts.Add(scaledPt);
            }
        }
		return _scaledPts.ToArray();
	}

	private Vector2[] ReadTextAsset(TextAsset asset)
	{
		List<Vector2> points = new List<Vector2>();
		try
		{
			// A line that is empty after leading spaces is skipped. Every other line gives one
			// point from its first two numbers.
			foreach(string ln in asset.text.Split('\n'))
			{
				int p = Utils.SkipSpace(ln, 0);
				if (p >= ln.Length)
					continue;
				Vector2 xy;
				xy.x = Utils.ReadFloat(ln, ref p);
				p = Utils.SkipSpace(ln, p);
				xy.y = Utils.ReadFloat(ln, ref p);
				points.Add(xy);
			}
		}
		catch (IOException e)
		{
			Utils.Log("Couldn't open profile " + asset + ": " + e.Message);
			return null;
		}
			return points.ToArray();
	}
}
