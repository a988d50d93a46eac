/*
 * Holds a 3D point with an original-edge flag, a used flag and an optional float array, and can
 * wrap one in a LinkedListNode. Copying a point marks the source as used, while every new point,
 * copy or not, starts unused. Each array passed in goes through Utils.CopyArray.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolygonPt {
	public Vector3 pt;
	public bool isOrigEdge;
	public bool isUsed;
	public float[] values;
	public float x { get => pt.x; set => pt.x = value; }
	public float y { get => pt.y; set => pt.y = value; }
	public float z { get => pt.z; set => pt.z = value; }
	/// <summary>
	/// Index 0, 1 and 2 read and write x, y and z of pt, following the indexing of Vector3.
	/// </summary>
	public float this[int index]
	{
		get => pt[index];
		set => pt[index] = value;
	}
	public PolygonPt()
	{
		pt = Vector3.zero;
		isOrigEdge = true;
		isUsed = false;
		values = null;
	}
	public PolygonPt(Vector3 _pt, bool _isOrigEdge = true, float[] _values = null)
	{
		pt = _pt;
		isOrigEdge = _isOrigEdge;
		isUsed = false;
		values = Utils.CopyArray(_values);
	}
	/// <summary>
	/// The copy starts with isUsed false and sets the source's isUsed to true, so making a copy
	/// changes the point it was made from.
	/// </summary>
	public PolygonPt(PolygonPt _from)
	{
		pt = _from.pt;
		isOrigEdge = _from.isOrigEdge;
		isUsed = false;
		values = Utils.CopyArray(_from.values);
		_from.isUsed = true;
	}
	/// <summary>
	/// Fills every slot with a default point at the origin, with isOrigEdge true, so no slot is
	/// null.
	/// </summary>
	public static PolygonPt[] CreateArray(int len)
	{
		var arr = new PolygonPt[len];
		for(int i = 0; i < len; i++) {
			arr[i] = new PolygonPt();
		}
		return arr;
	}
	public static LinkedListNode<PolygonPt> NewNode(Vector3 _pt, bool _isOrigEdge = true, float[] _values = null)
	{
		return new LinkedListNode<PolygonPt>(new PolygonPt(_pt, _isOrigEdge, _values));
	}
	/// <summary>
	/// Goes through the copy constructor, so the point passed in is marked as used.
	/// </summary>
	public static LinkedListNode<PolygonPt> NewNode(PolygonPt _pt)
	{
		return new LinkedListNode<PolygonPt>(new PolygonPt(_pt));
	}
}
