using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class VariantInfo
{
	public string name;
	public Color colour;
}

public class SharedObjectInfo
{
	public int uniqueId;
	public string url;
	public int version;
    public Vector3 centre;
    public Vector3 extents;
	public ObjectGeomType geomType;
	public StairType stairType;
	public PlaceOn placement;
    public string[] categories;
    public string[] canSitOn;
	public int snapSides;
    public bool ignoreMouldings;
	public ScaleType scaleType;
	public VariantInfo[] variants;
	public bool usePrefabHeight;
	public ColumnFlags columnFlags;
	public List<AuxData> data;
    public List<GameObject> instances;		// all instances of this object

	// Constructor
    public SharedObjectInfo()
    {
        uniqueId = -1;
        version = -1;
        centre = Vector3.zero;
		extents = new Vector3(0.5f, 0.5f, 0.5f);
		geomType = ObjectGeomType.Normal;
		stairType = StairType.Normal;
		placement = PlaceOn.Floor;
        categories = null;
		canSitOn = null;
        snapSides = 1;
        ignoreMouldings = false;
		scaleType = ScaleType.Free;
		variants = null;
		usePrefabHeight = false;
		columnFlags = ColumnFlags.Undefined;
        data = null;
        instances = new List<GameObject>();
    }

	// How many data defined by user
	public int DataSize()
	{
		if (data == null)
			return 0;
		return data.Count;
	}

	// Add a new data
	public AuxData AddData(string name, AuxData.Type type, float val)
	{
		if (data == null)
			data = new List<AuxData>();

		AuxData d = new AuxData(name, type, val);
		data.Add(d);
		return d;
	}

	// Add new data
	public AuxData AddData(string name, AuxData.Type type, string val)
	{
		if (data == null)
			data = new List<AuxData>();

		AuxData d = new AuxData(name, type, val);
		data.Add(d);
		return d;
	}

	// Add an instance
    public void AddInstance(GameObject obj)
    {
        instances.Add(obj);
    }

	// Remove an instance
	public void RemoveInstance(GameObject obj)
	{
		instances.Remove(obj);

		// If this was the last instance that's referencing this data
		// destroy the original meshes as well
		if (instances.Count == 0)
		{
			Utils.DestroyHierarchyObjectMeshes(obj);
			Utils.DestroyHierarchyMeshCollidersMeshes(obj);
		}
	}

	// Check all instances are still around (e.g. check for deleted objects)
	public void CheckInstances()
	{
		for (int i = instances.Count-1; i >= 0; i--)
		{
			// Unity's == reports destroyed objects as null. Walking backwards keeps RemoveAt from
			// skipping entries.
			if (instances[i] == null)
			{
				Utils.LogError("Instance deleted unexpectedly");
				instances.RemoveAt(i);
			}
		}
	}

	// Get an instance
	public GameObject GetInstance()
	{
		CheckInstances();
		if (instances.Count > 0)
			return instances[0];
		return null;
	}

	public bool CanSitOn(GameObject parent)
	{
		string OmniSurface = "OmniSurface";
		if (!ObjectIdMap.HasSharedData(parent))
			return true;	// No shared data - approximate
		SharedObjectInfo pinfo = ObjectIdMap.Find(parent);
		
		if (pinfo == null)
		{
			ObjectInfo info = parent.GetComponent<ObjectInfo>();
			Utils.LogError("Couldn't find shared info for " + parent.name + ", id " + (info ? info.uniqueId : -1));
			return false;
		}
		
		if (pinfo.categories == null || pinfo.categories.Length == 0)
			return false;
		
		foreach (string pcat in pinfo.categories)
		{
			// An OmniSurface parent accepts any object that may go on the floor. Otherwise one
			// category of the parent must match an entry in canSitOn.
			if (Utils.StrSame(pcat, OmniSurface) && Utils.HasBit((int)this.placement, (int)PlaceOn.Floor))
			{
				return true;
			}

            if (canSitOn != null)
            {
                foreach (string cCat in canSitOn)
                {
                    if (Utils.StrSame(cCat, pcat))
                    {
                        return true;
                    }
                }
            }
		}
		return false;
	}
	
	// Check if this object can sit on the given parent object
	// Using the hit will allow the normal to be checked, e.g. to allow a ceilling object on the wall
	public bool CanSitOn(GameObject parent, Vector3 norm)
	{
		if (parent == null)
			return false;

		// If this allows floor objects and a new stand on area can be created for it
		if (Utils.HasBit((int)this.placement, (int)PlaceOn.Floor) && CameraController.CanStandOn(parent) && norm.y > 0.5f)
			return true;

		// Hmm, standOnArea can also be created on a ceilling edge (so that an object can sit on it)
		// Now check using the main object of a ceilling so don't mistake StandOnArea as an actual door
		parent = CameraController.GetMainObject(parent);

		// Ceiling objects
		if (Utils.HasBit((int)this.placement, (int)PlaceOn.Ceiling) && parent.tag == "Ceiling")
			return true;
		
		// Wall objects
		if (Utils.HasAnyBit((int)this.placement, (int)PlaceOn.WallsFront | (int)PlaceOn.WallsBack) && parent.tag == "WallSide")
			return true;
		
		// Door objects
		if (Utils.HasBit((int)this.placement, (int)PlaceOn.Doors) && parent.tag == "Door")
			return true;

		// Architrave objects
		if (Utils.HasBit((int)this.placement, (int)PlaceOn.Mouldings))
		{
			if (parent.tag == "Skirting")
				return true;
			if (parent.tag == "Cornice")
				return true;
			if (parent.tag == "Architrave")
				return true;
		}

		// Can't sit on anyuthing else
		if (!CameraController.IsObject(parent))
			return false;

		// Objects without the Objects flag only reach the category check when the normal is within
		// 0.01 of straight up.
		if (!Utils.HasBit((int)this.placement, (int)PlaceOn.Objects) && !Utils.AlmostEqual(norm, Vector3.up, 0.01f))
			return false;

		// Now check if can sit
		return CanSitOn(parent);
	}

	public bool CanSitOn(RaycastHit hit)
	{
		GameObject parent = CameraController.GetHitObject(hit);
		return CanSitOn(parent, hit.normal);
	}

    // Advance a particular side to the next allowed.
    public static SnapSides GetNextSnapSide(SnapSides side)
    {
		// Cycles Back, Right, Front, Left. Any other value, including combined flags, returns
		// Back.
		switch (side)
        {
            case SnapSides.Back: { return SnapSides.Right; }
            case SnapSides.Right: { return SnapSides.Front; }
            case SnapSides.Front: { return SnapSides.Left; }
            case SnapSides.Left: { return SnapSides.Back; }
        }
        return SnapSides.Back;
    }

	public static SnapSides GetPrevSnapSide(SnapSides side)
	{
		// Reverse of GetNextSnapSide.
		switch (side)
		{
			case SnapSides.Back: { return SnapSides.Left; }
			case SnapSides.Left: { return SnapSides.Front; }
			case SnapSides.Front: { return SnapSides.Right; }
			case SnapSides.Right: { return SnapSides.Back; }
		}
		return SnapSides.Back;
	}

	public bool IsCeilingObject()
	{
		return Utils.HasBit((int)this.placement, (int)PlaceOn.Ceiling);
	}

    /// <summary>
    /// 15 is 0xF (low four bits), 4080 is 0xFF0 (bits 4 to 11), and 4095 is 0xFFF. The wall and
    /// object masks OR together to SnapSidesAll.
    /// </summary>
    public const int CanSnapToWalls = 15;
    public const int CanSnapToObjects = 4080;
    public const int SnapSidesAll = 4095;
}

public class ObjectBrowserNode
{
	public static ObjectBrowserNode root = new ObjectBrowserNode();

	public string name;
	public List<ObjectBrowserNode> children;

	/// <summary>
	/// A null list and an empty list both count as zero children.
	/// </summary>
	public int numChildren => children == null ? 0 : children.Count;

	public ObjectBrowserNode(string _name = null)
	{
		name = _name;
		children = null;
	}

	public void Clear()
	{
		if (children != null)
		{
			for (int i = 0; i < children.Count; i++)
				children[i].Clear();
		}
		name = null;
		children = null;
	}

	public static void ClearAll()
	{
		root.Clear();
	}

	public bool IsFolder()
	{
		// A node is a folder only once AddChild has created its list, so a folder may end up with
		// no children.
		return children != null;
	}

    ObjectBrowserNode FindChild(string childName)
    {
		// Something went wrong creating the object browser nodes, abort
		if (children == null)
			return null;

        for (int i = 0; i < children.Count; i++)
        {
            if (Utils.StrSame(children[i].name, childName))
                return children[i];
        }

        return null;
    }

    /// <summary>
    /// A null or empty path returns root. Segments are split on '/', a trailing slash is ignored,
    /// and an empty segment from "//" or a leading slash is looked up by empty name.
    /// </summary>
    public static ObjectBrowserNode FindPath(string path)
    {
        ObjectBrowserNode node = root;

        if (path != null)
        {
            int startPos = 0;
            int pathLen = path.Length;

            while (startPos < pathLen)
            {
                int slashPos = path.IndexOf('/', startPos);
                if (slashPos < 0)
                    slashPos = pathLen;
                node = node.FindChild(path.Substring(startPos, slashPos - startPos));

                if (node == null)
                    return null;

                startPos = slashPos;
                if (startPos < pathLen)
                    startPos++;
            }
        }

        return node;
    }

    ObjectBrowserNode AddChild(string childName)
    {
		// It's just easier to create npt null children lists
		if (children == null)
			children = new List<ObjectBrowserNode>();

        ObjectBrowserNode child = FindChild(childName);
        if (child == null)
        {
            child = new ObjectBrowserNode(childName);
            children.Add(child);
        }

        return child;
    }

    /// <summary>
    /// path must not be null. Empty segments create children with empty names, and existing
    /// children are reused rather than duplicated.
    /// </summary>
    public static ObjectBrowserNode AddPath(string path)
    {
        ObjectBrowserNode node = root;

        int startPos = 0;
        int pathLen = path.Length;

        while (startPos < pathLen)
        {
            int slashPos = path.IndexOf('/', startPos);
            if (slashPos < 0)
                slashPos = pathLen;

            node = node.AddChild(path.Substring(startPos, slashPos - startPos));

            startPos = slashPos;
            if (startPos < pathLen)
                startPos++;
        }

        return node;
    }

	// Compare if the same - for data checks
	public bool Equals(ObjectBrowserNode other)
	{
        // Compare basics
        if (name != other.name)
            return false;
        if (numChildren != other.numChildren)
            return false;

        // Nothing more to compare
        if (numChildren == 0)
            return true;

        // Compare all children
        for (int i = 0; i < children.Count; i++)
            if (!children[i].Equals(other.children[i]))
                return false;

        return true;
	}

	public void Log(string indent = "")
	{
        // The root has no name and is not printed, so its children print with one space of indent.
        if (!string.IsNullOrEmpty(name))
        {
            Utils.Log(indent + name);
		}

        if (children != null)
        {
            indent += " ";
            for (int i = 0; i < children.Count; i++)
                children[i].Log(indent);
        }
    }

	public static void LogAll()
	{
		Utils.Log("ObjectBrowserNode tree:");
		root.Log();
	}
}
