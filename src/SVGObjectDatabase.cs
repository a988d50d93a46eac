/*
 * Maps object ids to SVG groups and marks which ids are drawable. The shared getter loads the data
 * once from the Resources asset named Object2DDatabase. It also builds the id lookups on first
 * load, so IsObjectDrawable and FindSVG rely on InitializePairs having run.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Object2DDatabase", menuName = "Object2DDatabase")]
public class SVGObjectDatabase : ScriptableObject
{
	private static SVGObjectDatabase _shared;

	public static SVGObjectDatabase shared
	{
		get
		{
			if (_shared == null)
			{
				_shared = Resources.Load<SVGObjectDatabase>("Object2DDatabase");

				_shared.InitializePairs();
			}

			return _shared;
		}
	}

	public int[] drawables;
	public SVGObjectGroup[] groups;

	private Dictionary<int, SVGObjectGroup> _relatedGroups;
	private HashSet<int> _drawableObjects;

	/// <summary>
	/// Returns -1 when the group is not in groups.
	/// </summary>
	public int FindGroupIndex(SVGObjectGroup group)
	{
		for (int i = 0; i < groups.Length; i++)
		{
			if (group == groups[i])
			{
				return i;
			}
		}

		return -1;
	}

	public bool IsObjectDrawable(ObjectInfo info)
	{
		return _drawableObjects.Contains(info.uniqueId);
	}

	public SVGObjectGroup FindSVG(ObjectInfo info)
	{
		SVGObjectGroup s;
		if (_relatedGroups.TryGetValue(info.uniqueId, out s))
			return s;
		return null;
	}

	public void InitializePairs()
	{
		_relatedGroups = GetObjectGroupRelation();
		_drawableObjects = new HashSet<int>(drawables);
	}
	
	public Dictionary<int, SVGObjectGroup> GetObjectGroupRelation()
	{
		Dictionary<int, SVGObjectGroup> groupRelation = new Dictionary<int, SVGObjectGroup>();
		foreach (var group in groups)
		{
			foreach (var id in group.relatedObjIDs)
			{
				// An id listed in two groups makes Add throw, so each id may belong to only one
				// group.
				groupRelation.Add(id, group);
			}
		}

		return groupRelation;
	}
}
