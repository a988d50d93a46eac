using UnityEngine;
using System.Collections.Generic;

// A junction joins two or more objects together.
// Each object has its own "socket" in the junction.
// The socket defines the rectangle that connects the two objects.

public class SnapJunction
{
	public List<SnapSocket> sockets; // the list of sockets connected
	static bool isBusyCreatingWinder = false;

	//---------

	public string description
	{
		get
		{
			string s = "Junc" + centre.ToString();
			for (int i = 0; i < sockets.Count; i++)
			{
				int j = sockets[i].snapShape.regions.IndexOf(sockets[i]);
				s += " " + sockets[i].snapShape.name + "-" + j + ",";
			}
			return s;
		}
	}

	//---------

	public Vector3 centre
	{
		get
		{
			if (sockets.Count == 0)
			{
				return Vector3.zero;
			}
			else if (sockets.Count == 1)
			{
				return sockets[0].newCentre; // the object is only attached on one side
			}

			// Only non-SnapSide sockets are averaged, and the result is then projected onto the
			// side's plane.
			Vector3 newCentre = Vector3.zero;
			int itemCount = 0;
			for (int i = 0; i < sockets.Count; i++)
			{
				if (sockets[i].snapSide == null)
				{
					newCentre += sockets[i].newCentre; // ignore SnapSides
					itemCount++;
				}
			}
			newCentre /= itemCount;

			if (snapSide != null)
			{
				newCentre -= Vector3.Dot(newCentre - snapSide.startPt, snapSide.normal) * snapSide.normal; // push the new centre onto the snap side
			}

			return newCentre;
		}
	}

	//---------

	public SnapSide snapSide
	{
		get
		{
			if (sockets.Count == 0)
			{
				return null;
			}
			return sockets[0].snapSide;
		}
	}

	//---------

	public SnapJunction()
	{
		sockets = new List<SnapSocket>();
	}

	//---------

	public void UpdateObjectGeometry()
	{
		// called when the junction's centre point has moved
		foreach (SnapSocket s in sockets)
		{
			SnapShape ss = s.snapShape;
			ss.snapPos = ss.objTransform.position;
			ss.GetObjectInfo().RequestGeometryUpdate();
		}
	}

	//---------

	public void AddSocket(SnapSocket socket)
	{
		if (sockets.Contains(socket))
		{
			return;
		}

		if (socket.junction != null)
		{
			socket.RemoveJunction();
		}

		socket.junction = this;
		int i;
		// SnapSide sockets always go to index 0, because snapSide and centre read the side from
		// sockets[0].
		if (socket.snapSide != null)
		{
			i = 0;
		}
		else if (sockets.Count <= 1)
		{
			i = sockets.Count;
		}
		else
		{
			// sort the sockets in order of their angle around the first element
			float a1 = Utils.Angle(-(sockets[0].normal), -(socket.normal));
			for (i = 1; i < sockets.Count; i++)
			{
				float a2 = Utils.Angle(-(sockets[0].normal), -(sockets[i].normal));
				if (a2 > a1)
				{
					break;
					// sockets is a sorted list, so we found our insertion point
				}
			}
		}

		if (!sockets.Contains(socket))
		{
			sockets.Insert(i, socket); // insert the reference
		}

		// The new socket's meeting point and the following socket's meeting point both change when
		// a socket is inserted.
		EvaluateStartPoint(i);
		EvaluateStartPoint(i + 1);
		UpdateObjectGeometry();
	}
	
	//---------
	
	public void RemoveSocket(SnapSocket socket, bool keepSnapSideSocket = false)
	{
		int i = sockets.IndexOf(socket);
		if (i < 0)
		{
			return;
		}

		// Undo is registered before any geometry changes, so it keeps the state from before the
		// change.
		if (UndoAction.isOpen)
		{
			// changing geometry, so register undo
			for (int j = 0; j < sockets.Count; j++)
			{
				ObjectInfo oi = sockets[j].GetObjectInfo();
				if (oi != null)
				{
					UndoAction.Add(UndoType.ChangeObject, oi.gameObject);
				}
			}
		}

		if (!keepSnapSideSocket)
		{
			if (socket.snapSide != null)
			{
				socket.snapSide.sockets.Remove(socket);
			}
		}

		Stairs stairs = socket.snapShape.GetStairs();
		if (stairs != null)
		{
			stairs.RequestUpdateHeights();
		}
		else
		{
			UpdateObjectGeometry();
		}
		
		// The socket is leaving, so its trimmed ends go back to the untrimmed ones.
		socket.newLocalStartPt = socket.localStartPt;
		socket.newLocalEndPt = socket.localEndPt;
		
		// After removal, index i holds the socket that followed, so its meeting point must be
		// found again against its new neighbour.
		sockets.RemoveAt(i);
		EvaluateStartPoint(i);
	}
	
	//---------

	public void EvaluateStartPoint(int socketIndex) // called when a new socket is added
	{
		if (sockets.Count == 0)
		{
			return;
		}
		else if (sockets.Count == 1)
		{
			// only attached on one side so there's no intersection to find
			SnapSocket ss = sockets[0];
			ss.newLocalStartPt = ss.localStartPt;
			ss.newLocalEndPt = ss.localEndPt;
			return;
		}
		
		//---------------
		
		socketIndex %= sockets.Count;
		SnapSocket socket1 = sockets[socketIndex];
		SnapSocket socket2 = sockets[Utils.DecMod(socketIndex, sockets.Count)];
		WhichEnd whichEnd1 = WhichEnd.Start;
		float curveRadius1 = socket1.width / 2;
		float curveRadius2 = socket2.width / 2;
		Vector3 centre = (socket1.centre + socket2.centre) / 2; // the centre of the two objects' positions, used for evaluating the line of a straight segment

		if (socket1.snapSide != null)
		{
			// the SnapSide curve should have a radius equal to the depth of the opposite object
			ObjectInfo oi = socket1.snapShape.GetObjectInfo();
			if (oi != null)
			{
				if (socket1.IsFrontOrBack())
				{
					curveRadius1 = oi.dimensions.z / 2;
				}
				else
				{
					curveRadius1 = oi.dimensions.x / 2;
				}
			}

			centre = socket2.centre;
		}
		if (socket2.snapSide != null)
		{
			// the SnapSide curve should have a radius equal to the depth of the opposite object
			ObjectInfo oi = socket2.snapShape.GetObjectInfo();
			if (oi != null)
			{
				if (socket2.IsFrontOrBack())
				{
					curveRadius2 = oi.dimensions.z / 2;
				}
				else
				{
					curveRadius2 = oi.dimensions.x / 2;
				}
			}

			centre = socket1.centre;
		}
		
		// The radius sign tells the intersection which side to offset on. For socket1, Left and
		// Right keep it positive, and Right intersects at the curve's End. Any other side is
		// negated. For socket2, Right and Back are negated.
		if (socket1.whichSide == SnapShape.Side.Right)
		{
			whichEnd1 = WhichEnd.End;
			
		}
		else if (socket1.whichSide != SnapShape.Side.Left)
		{
			curveRadius1 = -curveRadius1;
		}

		if (socket2.whichSide == SnapShape.Side.Right ||
		    socket2.whichSide == SnapShape.Side.Back)
		{
			curveRadius2 = -curveRadius2;
		}

		SelfContainedCurve selfCurve1 = null;
		SelfContainedCurve selfCurve2 = null;
		Curve curve1 = socket1.snapShape.GetCurve();
		// The shape's own curve is kept only when a SnapSide socket lies on a side, or a plain
		// socket lies on the front or back. Otherwise a straight line is built, and its radius is
		// zeroed because that line already lies on the socket.
		if (socket1.IsFrontOrBack() != (socket1.snapSide != null))
		{
			curve1 = null;
		}

		if (curve1 == null)
		{
			if (socket1.snapSide == null)
			{
				selfCurve1 = new SelfContainedCurve (
					socket1.localEndPt,
					socket1.localEndPt + socket1.localNormal,
					0
				);
			}
			else
			{
				// SnapSide
				selfCurve1 = new SelfContainedCurve (
					socket1.localStartPt,
					socket1.localEndPt,
					0
				);
			}
			curve1 = selfCurve1.curve;
			curveRadius1 = 0;
		}
		
		Curve curve2 = socket2.snapShape.GetCurve();
		if (socket2.IsFrontOrBack() != (socket2.snapSide != null))
		{
			curve2 = null;
		}

		if (curve2 == null)
		{
			if (socket2.snapSide == null)
			{
				selfCurve2 = new SelfContainedCurve (
					socket2.localStartPt,
					socket2.localStartPt + socket2.localNormal,
					0
				);
			}
			else
			{
				// SnapSide
				selfCurve2 = new SelfContainedCurve (
					socket2.localStartPt,
					socket2.localEndPt,
					0
				);
			}
			curve2 = selfCurve2.curve;
			curveRadius2 = 0;
		}
		
		// find the point where both sockets meet
		// (it doesn't matter which middle they give us, as we're just going to use the start point)
		Vector3 newStartPt;
		bool intersects = false;
		// A curved curve on either side counts as meeting even when the intersection test fails.
		if (curve1.GetIntersectionPt (
			out newStartPt,
			whichEnd1, curve2, null,
			MayExtend.Both,
			curveRadius1, curveRadius2,
			socket1.snapShape.geomTransform, socket2.snapShape.geomTransform,
			centre, null, null, null, null
		) || curve1.IsCurved() || curve2.IsCurved())
		{
			intersects = true;

			if (curve1.IsCurved () && curve2.IsCurved ())
			{
				// when both curves are arcs, we have to test if they're actually both part of the same parent circle
				Vector3 c1 = socket1.snapShape.geomTransform.TransformPoint (curve1.arcCentre);
				Vector3 c2 = socket2.snapShape.geomTransform.TransformPoint (curve2.arcCentre);
				if (Utils.AlmostEqual (c1, c2))
				{
					intersects = false; // they don't actually intersect each other because they're just different arcs on the same circle
				}
			}

			if (intersects)
			{
				// The meeting point becomes the previous socket's new start and this socket's new
				// end.
				socket2.newStartPt = newStartPt;
				socket1.newEndPt = newStartPt;
			}
		}
		
		// Fallback for sockets that don't meet. Take the gap along socket2's normal and slide both
		// ends by it along their own normals, e.g. a gap of 0.5 moves each end 0.5 units.
		if (!intersects)
		{
			// the sockets won't intersect the correct planes, probably because they're too far away (e.g. a 90 degree corner with a curved stairs in it)
			float dot = Vector3.Dot(socket1.endPt - socket2.startPt, socket2.normal);
			socket2.newStartPt = socket2.startPt + socket2.normal * dot;
			socket1.newEndPt   = socket1.endPt   + socket1.normal * dot;
		}
	}
	
	//---------
	
	public SnapSocket FindSocket(SnapShape shape)
	{
		for (int i = 0; i < sockets.Count; i++)
		{
			if (sockets[i].snapShape == shape)
			{
				return sockets[i];
			}
		}
		return null;
	}
	
	//---------
		
	public bool IsConnected(SnapShape shape)
	{
		for (int i = 0; i < sockets.Count; i++)
		{
			if (sockets[i].snapShape == shape)
			{
				return true;
			}
		}
		
		return false;
	}
	
	//---------

	// This gets the "next" socket assuming that we're iterating around the junction clockwise
	
	public SnapSocket GetNextSocket(int index)
	{
		if (index < 0)
		{
			return null;
		}

		// Wraps so the last socket's next is the first.
		int i = Utils.IncMod(index, sockets.Count);
		return sockets[i];
	}
	
	//---------
	
	public SnapSocket GetNextSocket(SnapSocket socket)
	{
		return GetNextSocket(sockets.IndexOf(socket));
	}
	
	//---------
	
	// This gets the "previous" socket assuming that we're iterating around the junction clockwise
	
	public SnapSocket GetPrevSocket(int index)
	{
		if (index < 0)
		{
			return null;
		}

		int i = Utils.DecMod(index, sockets.Count);

		return sockets[i];
	}
	
	//---------
	
	public SnapSocket GetPrevSocket(SnapSocket socket)
	{
		return GetPrevSocket(sockets.IndexOf(socket));
	}
	
	//---------
	
	public bool AllSameHeight()
	{
		if (sockets.Count < 2)
		{
			return true;
		}
		float h1 = sockets[0].snapShape.GetObjectInfo().dimensions.y;
		for (int i = 1; i < sockets.Count; i++)
		{
			float h2 = sockets[i].snapShape.GetObjectInfo().dimensions.y;
			if (!Utils.AlmostEqual(h1, h2))
			{
				return false;
			}
		}
		
		return true;
	}
	
	//---------

	public Stairs CreateWinder()
	{
		Stairs stairs;
		// Set around the snapping below, so a nested call returns null instead of building a
		// second winder.
		if (isBusyCreatingWinder)
		{
			return null;
		}

		if (sockets.Count != 2)
		{
			return null;
		}
		SnapSocket socket1 = sockets [0];
		SnapSocket socket2 = sockets [1];
		SnapShape shape1 = socket1.snapShape;
		SnapShape shape2 = socket2.snapShape;
		Stairs existing1 = shape1.GetStairs ();
		Stairs existing2 = shape2.GetStairs ();
		if (existing1 == null || existing2 == null)
		{
			return null;
		}

		Vector3 newNormal = socket1.normal + socket2.normal;
		// Opposite normals sum to zero, which means a straight run with no corner to wind.
		if (Utils.AlmostZero (newNormal))
		{
			return null;
		}

		// This keeps the corner angle within 0 to 180 by swapping the pair, e.g. 270 becomes 90.
		float a = Utils.Angle (socket1.normal, -socket2.normal);
		if (a > 180)
		{
			// wrong way
			Utils.Swap (ref socket1, ref socket2);
			Utils.Swap (ref shape1, ref shape2);
			a = 360 - a;
		}

		// the shapes must intersect at the corner to be wound
		if (!Utils.AlmostEqual (socket1.newEndPt, socket2.newStartPt))
		{
			return null;
		}

		Vector3 newPos = socket1.newEndPt;

		CameraController cc = CameraController.self;
		GameObject go = cc.StartImportingObject ("stairs/winder square", null, null, cc.currentStorey.transform);
		if (go == null)
		{
			return null;
		}
		ObjectInfo oi = go.GetComponent<ObjectInfo> ();
		stairs = oi.GetStairs ();
		stairs.Init ();
		oi.SetBit (ObjectFlags.AutoCreated);

		// work out which of the existing two staircases we should preference when creating the winder
		SnapShape useThisShape = shape1;
		SnapSocket useThisSocket = socket1;
		// When both sockets lie on a SnapSide, the narrower one is preferred.
		if (socket1.snapSide != null)
		{
			if (socket2.snapSide == null || socket2.width < socket1.width)
			{
				useThisShape = shape2;
				useThisSocket = socket2;
			}
		}

		newNormal.Normalize ();
		ObjectInfo existingOI = useThisShape.GetObjectInfo ();
		float existingDepth = existingOI.dimensions.z;
		if (useThisSocket.IsFrontOrBack ())
		{
			existingDepth = existingOI.dimensions.x;
		}
		float offsetByHalfDepth = existingDepth / 2;
		// The winder sits half the existing depth out from the corner, along the bisecting normal,
		// at the existing stairs' height.
		Vector3 newSize = newPos + offsetByHalfDepth * newNormal;
		newSize.y = existingOI.transform.localPosition.y;
		oi.transform.localPosition = newSize;
		float newAngleY = Utils.RadToDeg (Mathf.Atan2 (newNormal.x, newNormal.z));
		bool clockwise = true;
		SnapShape newShape = oi.snapShape;
		SnapSocket newInnerSocket = newShape.GetLeftSocket ();
		SnapSocket newOuterSocket = newShape.GetRightSocket ();

		// Here the winder faces the other way, so the rotation, the winding direction and the
		// inner/outer sockets are all flipped.
		if (useThisSocket.IsAtTop () == (useThisSocket == socket2))
		{
			// the new shape we're creating is on the inside of the curved steps
			newAngleY -= 180;
			clockwise = false;
			Utils.Swap (ref newInnerSocket, ref newOuterSocket);
		}

		oi.transform.localEulerAngles = new Vector3 (0, newAngleY, 0);
		// don't think we care about newAngleZ when adapting a winder, you can lean it by moving the treads
		
		float newWidth = Utils.DegToRad (a) * offsetByHalfDepth;
		// (don't think we need to maintain the initial width of newSteps, because it's being sized anyway to form the banisters)

		stairs.SetCurvature (offsetByHalfDepth, clockwise);
		oi.SetSize (new Vector3 (newWidth, 1, existingDepth), false);
		oi.snapShape.UpdateSnapShape ();

		// Move the bottom socket
		isBusyCreatingWinder = true;
		try
		{
			socket2.RemoveJunction (true);
			newInnerSocket.Snap (socket1, false, false, true); // don't update geometry as we haven't resized all the pieces yet
			newOuterSocket.Snap (socket2, false, false, true);
			stairs.InheritProperties ();
		}
		catch (System.Exception e)
		{
			Utils.LogError ("SnapJunction.CreateWinder: " + e);
		}
		// Cleared after the catch, so an exception caught while snapping still resets the flag.
		isBusyCreatingWinder = false;

		if (UndoAction.isOpen)
		{
			UndoAction.Add (UndoType.CreateObject, go, 2048);
		}

		return stairs;
	}
}
