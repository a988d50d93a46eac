/*
 * Rebuilds scene objects from an MDL stream, one record per call to LoadMdlObject, then fills in
 * cross-object links with LoadObjectConnections and materials with LoadObjectMaterials, gating
 * every read on io.version so older files still parse. Each read must match the writer's order
 * exactly, so values that are absent or no longer used are still read and dropped to keep the
 * stream aligned. LoadMdlObject shares state across calls: currentWall and currentRoom carry the
 * last wall and floor forward to the doors, windows and wall-sides that follow them, and the
 * ancestors list rebuilds the parent hierarchy. SaveScene rotates numbered backups before writing,
 * and the list readers turn text streams into scene URLs for the load controller.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class CameraController: MonoBehaviour, IMoveArrowPressed
{
    #region MDL File Stuff

    /// <summary>
    /// Reads one object record: its name, then type-specific fields chosen by objType, then
    /// (version 23 on) a stream object reference, then a hierarchy depth that places the object
    /// under the right ancestor. Unknown or missing database objects still have their data
    /// consumed, so the next record starts at the right place.
    /// </summary>
    public void LoadMdlObject(FileStreamer io, string objType, Storey storey, List<GameObject> ancestors)
    {
		// Starts as the storey, but wall-sides are re-parented under storey.wallSides and openings
		// under the current wall.
		Transform parent	    = storey.transform;
		GameObject createdObj	= null;

        if (io.debug)
            ioLog(" LoadMdlObject");

        string          uniqueName  = io.LoadString();
		ioLog("  Object " + objType + ", '" + uniqueName + "'");
		// Version 15 files hold one extra value after the name that is read and discarded.
		if (io.version == 15)
			io.Deserialize();
		if (objType == "Wall")
		{
			Wall wall = Wall.CreateWallObject(uniqueName, parent);
			createdObj = wall.gameObject;
			// Kept so that later Door, Window and EmptyOpening records in the same stream attach
			// to this wall.
			currentWall = wall;
			io.Load(wall.transform);
			// Two heights follow. Example: stored 2.4 then 2.7; from version 34 the wall gets
			// start 2.4 and end 2.7, while older files get 2.4 at both ends and the second value
			// is dropped.
			float height = (float) io.Deserialize();
			wall.SetStartHeight(height, false, false);
			wall.SetEndHeight(height, false, false);
            height = (float)io.Deserialize();
            if (io.version >= 34)
            {
                wall.SetEndHeight(height, false, false);
            }
            // Pre-24 files store one more value here that is no longer used.
            if (io.version < 24)
                io.Deserialize();
			wall.arcCentre = io.LoadVector3();
            if (io.version >= 37)
    			wall.isThicknessLocked = (bool) io.Deserialize();
			if (io.version >= 33)
			{
				// Lock lengths for both wall ends, index 0 then 1, present only from version 33.
				wall.wallVecs[0].SetLockLength((float) io.Deserialize());
				wall.wallVecs[1].SetLockLength((float) io.Deserialize());
			}
            if (io.version >= 38)
            {
                wall.autoReachCeiling = (bool)io.Deserialize();
                wall.reachesCeiling = (bool)io.Deserialize();
            }
            else
            {
                // Files older than 38 default both ceiling flags to true.
                wall.autoReachCeiling = true;
                wall.reachesCeiling = true;
            }

			if (io.version < 8)
				io.LoadVector3Array();      // from-points and to-points list
			if (io.version >= 28)
				wall.isTransformBasedOnWallVecs = true;			// Make sure this is set so that OnTransformChanged will make it consistent with any changes to the transform
			// Each opening is stored as four floats in this order: start distance, end distance,
			// bottom, top.
			int count       = (int) io.Deserialize();
			wall.openings.Clear();
			for (int i = 0; i < count; i++)
			{
                Opening    newOpening = new Opening(wall);

				newOpening.startDist   = (float) io.Deserialize();
				newOpening.endDist     = (float) io.Deserialize();
				newOpening.bottom      = (float) io.Deserialize();
				newOpening.top         = (float) io.Deserialize();
			}
		}

		if (objType == "Floor")
		{
			// Kept in currentRoom so that pre-22 wall-side records can be named after and appended
			// to this room.
			ArchRoom        room = storey.CreateRoomObject(uniqueName);    // Does not set currentRoom
			currentRoom = room;
			createdObj = room.gameObject;
            if (io.version >= 36)
                room.floorHeightOffset = (float)io.Deserialize();
            room.isInterior = (bool)io.Deserialize();
			room.isUnclosed = (bool)io.Deserialize();
			room.photoAspectRatios = (float[]) io.Deserialize();
            // The name and dimension toggles exist only in files written at the current format
            // version.
            if (io.version >= cMDLFileVersion)
            {
                room.isToggleRoomName = (bool)io.Deserialize();
                room.isToggleDimension = (bool)io.Deserialize();
            }
		}

		if (objType == "WallSide")
		{
            parent = storey.wallSides;
			// Before version 22 wall-side names were room-relative, so the room name and its index
			// in the storey are prefixed to keep names unique; FixOldObjectPath builds the same
			// form when resolving old references.
			if (io.version < 22)
			{
				if (currentRoom != null && storey != null)
					uniqueName = currentRoom.name + "_" + storey.GetRoomIndex(currentRoom) + "_" + uniqueName;
			}
            createdObj = Multiplayer.Instantiate(ReadIFC.self.wallSidePrefab, viewId: -1, name: uniqueName, parent: parent);

            WallSide wallSide = createdObj.GetComponent<WallSide>();
            wallSide.Init();
            // Old files link wall-sides to rooms by stream order; newer ones store the room as a
            // reference read in LoadObjectConnections.
            if (io.version < 22 && currentRoom != null)
    			currentRoom.AppendWallSide(wallSide);
            Vector3 startPoint = io.LoadVector3();
            Vector3 endPoint = io.LoadVector3();
            wallSide.SetEndPoints(startPoint, endPoint);
            // Pre-36 files store a third vector that is no longer used.
            if (io.version < 36)
                io.LoadVector3();
            wallSide.isCap = (bool)io.Deserialize();
			// Before version 4 the radius slot held a different value that is now discarded.
			if (io.version < 4)
				io.Deserialize();
			else
				wallSide.radius = (float)io.Deserialize();
			if (io.version >= 7)
				wallSide.arcClockwise = (bool)io.Deserialize();
			// Skirting and cornice profiles always follow, in that order.
			LoadSkirting(io, wallSide.skirting);
			LoadSkirting(io, wallSide.cornice);
		}

        Opening opening = null;

        // Door, Window and EmptyOpening all rely on currentWall, set by an earlier Wall record,
        // and read an index into that wall's openings list.
        if (objType == "Door")
        {
            parent = currentWall.transform;
            createdObj = Multiplayer.Instantiate(ReadIFC.self.doorRootPrefab, viewId: -1, name: uniqueName, parent: parent);

            Door door = createdObj.GetComponent<Door>();
            int openingIndex = (int)io.Deserialize();
            // An index outside the list leaves the component unattached, but its remaining fields
            // are still read.
            if (openingIndex >= 0 && openingIndex < currentWall.openings.Count)
            {
                currentWall.openings[openingIndex].AttachOpening(door);
            }
            door.geomPrefabPath = io.LoadString();
            door.type = (Door.Type)io.Deserialize();
            door.numPanels1 = (int)io.Deserialize();
            door.numPanels2 = (int)io.Deserialize();
            door.thickness = (float)io.Deserialize();
            door.swingLeft = (bool)io.Deserialize();
            door.hingeAtStart = (bool)io.Deserialize();
            door.SetType(door.type, door.numPanels1, door.numPanels2);      // force visual update

            opening = door.opening;
        }
        if (objType == "Window")
        {
            parent = currentWall.transform;
            createdObj = Multiplayer.Instantiate(ReadIFC.self.windowPrefab, viewId: -1, name: uniqueName, parent: parent);

            Window window = createdObj.GetComponent<Window>();
            int openingIndex = (int)io.Deserialize();
            if (openingIndex >= 0 && openingIndex < currentWall.openings.Count)
            {
                currentWall.openings[openingIndex].AttachOpening(window);
            }

            opening = window.opening;
        }
        if (objType == "EmptyOpening")
        {
            parent = currentWall.transform;
            createdObj = Multiplayer.Instantiate(ReadIFC.self.emptyOpeningPrefab, viewId: -1, name: uniqueName, parent: parent);

            EmptyOpening opening2 = createdObj.GetComponent<EmptyOpening>();
            int openingIndex = (int)io.Deserialize();
            if (openingIndex >= 0 && openingIndex < currentWall.openings.Count)
            {
                currentWall.openings[openingIndex].AttachOpening(opening2);
            }

            opening = opening2.opening;
        }

        // Each opening stores six skirting records, arch, sill and apron for each of its two
        // faces.
        if (opening != null)
        {
            for (int i = 0; i < 2; i++)
            {
                LoadSkirting(io, opening.arch[i]);
                LoadSkirting(io, opening.sill[i]);
                LoadSkirting(io, opening.apron[i]);
            }
        }

		// Library objects looked up by name; size, colour and special geometry data follow,
		// depending on version.
		if (objType == "Swapped")
		{
			// Always invoke the serialised transform handler, it will detect absence of localMatrix element and set (for backwards-compatibility)
			FileStreamer.SerialTransform trans = (FileStreamer.SerialTransform) io.Deserialize();
            FileStreamer.SerialTransform innerTrans = null;
            SharedObjectInfo objInfo = new SharedObjectInfo();

            // Defaults used when the file is too old to store these values.
            Vector3 scale = Vector3.one;
            int colourVariant = -1;
            ObjectGeomType geomType = ObjectGeomType.Normal;

            if (io.version >= 9)
            {
                // Version 9 files store a scale value here that is read and ignored.
                if (io.version < 10)
        			io.Deserialize();				// Was scale

                objInfo.centre = io.LoadVector3();
                objInfo.extents = io.LoadVector3();
                if (io.version >= 19)
                    scale = io.LoadVector3();
                if (io.version >= 17)
                    colourVariant = (int)io.Deserialize();
                if (io.version >= 20)
                    geomType = (ObjectGeomType)(int)io.Deserialize();
                objInfo.geomType = geomType;
            }
            else
                innerTrans = (FileStreamer.SerialTransform)io.Deserialize();

			// On failure the remaining per-type data must still be read before jumping to
			// registration.
			createdObj = ReadIFC.self.InstantiateObject(uniqueName, objInfo, -1);
			if (createdObj == null)         // Object could not be found in database: read past the rest of its data
			{
				// Skips exactly what the found-object path would read: one skirting for a kitchen
				// bench, or for stairs an optional type (version 30 on) plus six values (step at
				// top, support, under type, risers, curvature, convexity).
				if (geomType == ObjectGeomType.KitchenBench)
					LoadSkirting(io, null);
				else if (geomType == ObjectGeomType.Stairs && io.version >= 29)
				{
					if (io.version >= 30)
						io.Deserialize();
					for (int n = 0; n < 6; n++)
						io.Deserialize();
				}
				goto RegisterObject;
			}

            // When a ScaleNode child exists the saved scale is moved onto it and reset to one on
            // the root, so the scale is not applied twice.
            GameObject scaleNode = Utils.FindChildWithTag(createdObj, "ScaleNode");
            if (scaleNode == null)
                scaleNode = createdObj;                             // For compatibility with old objects
            else
            {
                scaleNode.transform.localScale = trans.scale.AsVector3();
                trans.scale = new FileStreamer.SerialVector3(new Vector3(1, 1, 1));
            }

            GameObject innerObj = null;
            // The first child of the scale node is taken as the geometry; without one the object
            // is reported unavailable and its transform is not applied.
            if (scaleNode != null && scaleNode.transform.childCount > 0)
                innerObj = scaleNode.transform.GetChild(0).gameObject;

            if (innerObj == null)
            {
                ioLogError("Object " + uniqueName + " unavailable!");
            }
            else
            {
                createdObj.transform.SetParent(parent, false);
                trans.AsTransform(createdObj.transform);
    			if (innerTrans != null)
	    			innerTrans.AsTransform(innerObj.transform);
            }

			ObjectInfo info             = createdObj.GetComponent<ObjectInfo>();

		    // Colour variant -1 means none was stored.
		    if (colourVariant >= 0 && info != null)
                info.ApplyVariant(colourVariant);

            // From version 19 the stored size vector is applied through SetSize.
            if (io.version >= 19 && info != null)
                info.SetSize(scale);

            // Bench and stairs data are read in the same order as in the skip branch above.
            if (geomType == ObjectGeomType.KitchenBench)
			{
				KitchenBench	bench = info.GetKitchenBench();
				bench.Init();
				LoadSkirting(io, bench.edgeShape);
            }
            if (geomType == ObjectGeomType.Stairs)
            {
                Stairs stairs = info.GetStairs();
                stairs.Init();

                // Stair settings exist from version 29 and the stair type from 30; curvature and
                // convexity are applied together after both are read.
                if (io.version >= 29)
                {
                    if (io.version >= 30)
                    {
                        StairType thisStairType = (StairType)(int)io.Deserialize();
                        stairs.SetType(thisStairType);
                    }
                    stairs.hasStepAtTop = (bool)io.Deserialize();
                    stairs.supportType = (StairSupport)(int)io.Deserialize();
                    stairs.underType = (UnderStairs)(int)io.Deserialize();
                    stairs.hasRisers = (bool)io.Deserialize();
                    float curvature = (float)io.Deserialize();
                    bool isConvex = (bool)io.Deserialize();
                    stairs.SetCurvature(curvature, isConvex);
                }
            }
		}

		// Stairs stored as a mesh: the mesh is used only to size a library stairs object and is
		// destroyed afterwards.
		if (objType == "Stairs")
		{
			// Always invoke the serialised transform handler, it will detect absence of localMatrix element and set (for backwards-compatibility)
			FileStreamer.SerialTransform trans = (FileStreamer.SerialTransform) io.Deserialize();
            // Bounds are recalculated because the extents below come from them.
            Mesh		mesh 			= io.LoadMesh();
            mesh.RecalculateBounds();

            createdObj = null;
            // Objects whose names match "Joiner" under Utils.StrNSame get no stairs object, but
            // their transform and mesh are still read.
            if (!Utils.StrNSame(uniqueName, "Joiner"))
            {
                SharedObjectInfo  objInfo = new SharedObjectInfo();
                objInfo.centre = Vector3.zero;      // not available; will be zero as position is extracted by transform
                // Extents are half-sizes; SetSize below receives the full size, e.g. extents (0.5,
                // 1, 2) give size (1, 2, 4).
                objInfo.extents = mesh.bounds.extents;
                objInfo.geomType = ObjectGeomType.Stairs;

                createdObj      = ReadIFC.self.InstantiateObject(uniqueName, objInfo);
                if (createdObj == null)
                {
                    GameObject.DestroyImmediate(mesh);
                    goto RegisterObject;
                }
            
                ObjectInfo  info            = createdObj.GetComponent<ObjectInfo>();
                Stairs      stairs          = info.GetStairs();
                stairs.Init();
                stairs.supportType = StairSupport.Boxed;                    // force setting step to version 1 model
                trans.AsTransform(createdObj.transform);
                info.SetSize(objInfo.extents * 2.0f);

                // Handle stairs objects saved with version one definition over-riding local transform
                ReadIFC.ConvertOldStairs(createdObj, mesh);
            }

		    // Reached by both branches; the mesh is not kept on any object.
		    GameObject.DestroyImmediate(mesh);

        }
        else if (MustSaveGeometry(objType))
        {
			// Objects whose geometry is saved with them: a fixed or movable prefab gets the loaded
			// transform and mesh, and its dimensions come from the collider box measured in its
			// own space.
			GameObject			prefab;
			if (objType == "ObjectFixed")
				prefab = ReadIFC.self.fixedPrefab;
			else
				prefab = ReadIFC.self.objectPrefab;
			createdObj = Multiplayer.Instantiate(prefab, viewId: -1, name: uniqueName, parent: parent);
			io.Load(createdObj.transform);
			Mesh		mesh 			= io.LoadMesh();
			Utils.SetObjectMesh(createdObj, mesh, null);
            ObjectInfo  info            = createdObj.GetComponent<ObjectInfo>();
            if (info != null)
            {
                Vector3 boundsMin, boundsMax;
                Utils.GetRelativeColliderBBox(createdObj, createdObj.transform, out boundsMin, out boundsMax);
                info.dimensions = boundsMax - boundsMin;
            }
        }

    // Reached by every record, including those whose object could not be created, so stream
    // references and hierarchy data stay in step.
    RegisterObject:
        if (io.version >= 23)
            io.CreateNewObjectRef(createdObj);


        // From version 13 every record carries hierarchy data; older files carry it only for
        // objects, and from version 12 for wall-sides too.
        if (io.version >= 13 || IsObject(objType) || (io.version >= 12 && objType == "WallSide"))
   		{
			int				ID                  = 0;
			// The ID is the nesting depth; files older than 11 store none, so it stays 0 (top
			// level).
			if (io.version >= 11)
				ID = (int) io.Deserialize();
			if (createdObj != null)
			{
				// Trims the ancestor list to depth ID, appends this object at that depth and
				// parents it to the entry one level up. Example: ancestors holds 4 entries and ID
				// is 2, so two are removed, the object becomes entry 2 and its parent is entry 1.
				while (ancestors.Count > ID)
					ancestors.RemoveAt(ancestors.Count - 1);
				ancestors.Add(createdObj);
                if (ID > 0 && objType != "WallSide")			// Hacky fix here as wall-sides won't have intermediate parent due to naming of storey-relative path
    				createdObj.transform.SetParent(ancestors[ID - 1].transform, false);
            }
		}

    }

    /// <summary>
    /// Rewrites a pre-22 reference path to a wall-side into the newer storey-relative form.
    /// Example: "Storey/Kitchen/Side3" with the room found at index 0 becomes
    /// "Storey/WallSides/Kitchen_0_Side3". Other paths and newer files are returned unchanged.
    /// </summary>
    public static string FixOldObjectPath(FileStreamer io, string path, List<string> errors = null)
    {
        if (io.version < 22)
        {
            // Needs at least two separators so that both the room segment and the side name can be
            // taken.
            int lastSepIdx = path.LastIndexOf("/");
            int prevSepIdx = lastSepIdx > 0 ? path.LastIndexOf("/", lastSepIdx - 1) : -1;
            if (lastSepIdx >= 0 && prevSepIdx >= 0)
            {
                string  lastObjName = path.Substring(lastSepIdx + 1);
                if (lastObjName.Contains("Side"))
                {
                    GameObject  parentObj = Utils.FindObjectFromUniquePath(path.Substring(0, lastSepIdx));
                    ArchRoom    room = (bool)parentObj ? parentObj.GetComponent<ArchRoom>() : null;

                    // A colon inside the room segment marks a prefix to strip; a colon at or
                    // before the segment's start is ignored and the whole segment is used.
                    int         colonIndex = path.LastIndexOf(":", lastSepIdx);      // IFC prefix for object
                    if (colonIndex < 0 || colonIndex <= prevSepIdx + 1)
                        colonIndex = lastSepIdx;
                    // Segment between the two separators, cut at the colon if one was found.
                    string      middleChunk = path.Substring(prevSepIdx + 1, colonIndex - prevSepIdx - 1);
                    if (room != null)
                        middleChunk += "_" + room.storey.GetRoomIndex(room);

                    // Keeps everything up to and including the separator before the room segment.
                    path = path.Substring(0, prevSepIdx + 1);

                    path += "WallSides/" + middleChunk + "_" + lastObjName;

                }
            }
        }
        
        // Else, its a new structure and don't need patching
        return path;
    }


    /// <summary>
    /// Second pass after all objects exist: reads the references that link walls, rooms, wall-sides
    /// and snapped objects, in a fixed order decided by which components obj has and by io.version.
    /// </summary>
    public void LoadObjectConnections(FileStreamer io, GameObject obj, List<string> errors = null)
    {
        // A null object consumes nothing here, so connection records are expected only for objects
        // that were created.
        if (obj == null)
            return;
        ioLog("  ObjectConnections " + obj.tag + ", '" + obj.name + "'");
        Wall        wall    = obj.GetComponent<Wall>();
        GameObject  newObj;
        if (wall != null)
        {
            // Old path references are passed through FixOldObjectPath so renamed wall-sides can
            // still be resolved.
            io.LoadGameObject(out newObj, "Connect wall to side", errors, FixOldObjectPath);
            wall.firstSide = newObj ? newObj.GetComponent<WallSide>() : null;
        }

        if (io.version >= 22)
        {
            ArchRoom    room = obj.GetComponent<ArchRoom>();
            if (room != null)
            {
                io.LoadGameObject(out newObj, "Connect room to side", errors, FixOldObjectPath);
                room.firstSide = newObj ? newObj.GetComponent<WallSide>() : null;
            }
        }
        WallSide    wallSide = obj.GetComponent<WallSide>();
        if (wallSide != null)
        {
            io.LoadGameObject(out newObj, "Connect wall-side to wall", errors);
            wallSide.wall     = newObj ? newObj.GetComponent<Wall>() : null;

            io.LoadGameObject(out newObj, "Connect wall-side to next-in-wall", errors, FixOldObjectPath);
            wallSide.nextInWall = newObj ? newObj.GetComponent<WallSide>() : null;

            // Files older than 25 also store a previous link, which is read and dropped.
            if (io.version < 25)
                io.LoadGameObject(out newObj, "Connect wall-side to prev-in-wall", errors, FixOldObjectPath);

            // Before version 22 the room is not stored; the room set while loading the object is
            // re-applied through SetRoom.
            if (io.version < 22)
                wallSide.SetRoom(wallSide.room);
            else
            {
                io.LoadGameObject(out newObj, "Connect wall-side to room", errors);
                wallSide.room     = newObj ? newObj.GetComponent<ArchRoom>() : null;

                io.LoadGameObject(out newObj, "Connect wall-side to next-in-room", errors, FixOldObjectPath);
                wallSide.SetNextInRoom(newObj ? newObj.GetComponent<WallSide>() : null);

                if (io.version < 25)
                    io.LoadGameObject(out newObj, "Connect wall-side to prev-in-room", errors, FixOldObjectPath);
            }
        }

        // From version 18 objects store up to two snapped wall-sides, then from version 21 a list
        // of snap connections.
        ObjectInfo	info	= obj.GetComponent<ObjectInfo>();
		if (info != null && io.version >= 18)
		{
            io.LoadGameObject(out newObj, "Connect object to snapped wall", errors, FixOldObjectPath);
            wallSide = newObj ? newObj.GetComponent<WallSide>() : null;
            io.LoadGameObject(out newObj, "Connect object to second snapped wall", errors, FixOldObjectPath);
            WallSide    wallSide2 = newObj ? newObj.GetComponent<WallSide>() : null;
			info.SnapToWall(wallSide, wallSide2);

            if (io.version >= 21)
            {
                // Snap data is nested lists, each ended by a negative index: for each of this
                // object's region indices, a list of (other region index, other object) pairs.
                // Each pair is read in full even when it cannot be linked.
                for (SnapShape myShape = info.snapShape; ; )
                {
                    int thisRegionInd = (int)io.Deserialize();
                    if (thisRegionInd <= -1)
                        break;
                    for (; ; )
                    {
                        int otherRegionInd = (int)io.Deserialize();
                        if (otherRegionInd <= -1)
                            break;
                        io.LoadGameObject(out newObj, "Snapping objects together", errors);
                        ObjectInfo otherObj = newObj ? newObj.GetComponent<ObjectInfo>() : null;
                        // Joins only when both regions are in range and both are SnapSockets, by
                        // adding the other socket to this socket's junction.
                        if (myShape != null && otherObj != null && otherObj.snapShape != null &&
                            thisRegionInd < myShape.regions.Count && otherRegionInd < otherObj.snapShape.regions.Count)
                        {
                            SnapShape otherShape = otherObj.snapShape;
                            if (myShape.regions[thisRegionInd] is SnapSocket thisSocket &&
                                otherShape.regions[otherRegionInd] is SnapSocket otherSocket)
                            {
                                SnapJunction    junction = thisSocket.GetOrCreateJunction();
                                junction.AddSocket(otherSocket);
                            }
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// From version 27 a stored flag says whether a material follows; older files infer it from
    /// whether this skirting currently has an object.
    /// </summary>
    public void LoadSkirtingMaterial(FileStreamer io, Skirting skirt)
    {
        bool    hasObject = skirt != null && skirt.skirtingObject != null;
        // Read even when skirt is null so the stream stays aligned.
        if (io.version >= 27)
            hasObject = (bool)io.Deserialize();
        if (hasObject)
            LoadMaterial(io, null, skirt.skirtingObject, 0);
    }

    /// <summary>
    /// Reads the materials saved for one object. The count is always read first, and every material
    /// in the record is consumed even when the object is null or has fewer slots, so the next
    /// record is read from the right place.
    /// </summary>
    public void LoadObjectMaterials(FileStreamer io, GameObject obj, List<string> errors = null)
    {
        // For the stairs branch this count also decides which stair parts have a material stored.
        int         numMats = (int) io.Deserialize();

        // Without an object the materials are read and discarded.
        if (obj == null)
        {
            for (int i = 0; i < numMats; i++)
                LoadMaterial(io);
            return;
        }

        string      objTag = obj.tag;
        ioLog("  ObjectMaterials " + objTag + ", '" + obj.name + "'");

        Door		door	= obj.GetComponent<Door>();
        KitchenBench bench = GetKitchenBench(obj);
        Stairs      stairs = GetStairs(obj);

		// Doors load a single material onto the object; kitchen benches read a top then a side
		// variant.
		if (door != null)
		{
            LoadMaterial(io, null, obj);
        }
        else if (bench != null)
		{
            bench.SetTopMaterial(LoadMaterialVariant(io));		// Hat
			bench.SetSideMaterial(LoadMaterialVariant(io));
		}
        else if (stairs != null)
        {
            // One material means only the step was stored; two add the riser; three add the
            // support.
            if (numMats >= 1)
            {
                if (numMats == 1)       // support not allocated, so use step
                {
                    LoadMaterial(io, null, stairs.GetObject(Stairs.MaterialIndex.Step));
                }
                else
                    stairs.SetStepMaterial(LoadMaterialVariant(io));
            }
            if (numMats >= 2)
            {
                stairs.SetRiserMaterial(LoadMaterialVariant(io));
            }
            if (numMats >= 3)
            {
                stairs.SetSupportMaterial(LoadMaterialVariant(io));
            }
        }
        else
		{
			string  name        = obj.name;		// Log for testing
            ArchRoom    room    = obj.GetComponent<ArchRoom>();
            if (room != null)
                obj = room.floorObj;

			// Materials that are asset references are read and assigned through the shared array
			// instead of per-instance copies.
			bool		assetMaterial = GetMaterialReference(obj) != null;
			Renderer	rend = numMats > 0 ? obj.GetComponent<Renderer>() : null;
			if (rend != null)
			{
				Material[]	mats = Utils.GetObjectMaterials(obj, assetMaterial);
                // Walls from before version 41 and windows may legitimately differ in material
                // count, so no error is logged for them, and old walls are not resized either.
                bool        isOldWall = io.version < 41 && obj.GetComponent<Wall>() != null;
				if(numMats != mats.Length && !isOldWall && objTag != "Window")
				{
					String err = "Loading " + numMats + " materials but " + name + " has " + mats.Length;
					errors?.Add(err);
				}
				// Example: 3 stored and 2 slots on a non-old wall grow the array to 3 so all three
				// load; on an old wall the third is read and dropped by the loop below.
				if (numMats > mats.Length && !isOldWall)
				{
					Array.Resize(ref mats, numMats);
					if (assetMaterial)
						rend.sharedMaterials = mats;
					else
						rend.materials = mats;
				}
				// Slots past the object's array are still read so the stream stays aligned.
				for (int i = 0; i < numMats; i++)
				{
					if (i < mats.Length)
						LoadMaterial(io, mats[i], obj, i);
					else
						LoadMaterial(io);
				}
			}
            // From version 23 a room's interior ceiling material, and a wall-side's skirting then
            // cornice materials, follow.
            if (io.version >= 23)
            {
                if (room != null && room.isInterior && room.ceilingObj != null)
                    LoadMaterial(io, null, room.ceilingObj, 0);
                WallSide    wallSide = obj.GetComponent<WallSide>();
                if (wallSide != null)
                {
                    LoadSkirtingMaterial(io, wallSide.skirting);
                    LoadSkirtingMaterial(io, wallSide.cornice);
                }
            }
            // From version 43 walls also store the floor-strip and ceiling-strip materials.
            if (io.version >= 43)
            {
                Wall wall = obj.GetComponent<Wall>();
                if (wall != null)
                {
                    LoadMaterial(io, null, wall.floorStrips, 0);
                    LoadMaterial(io, null, wall.ceilingStrips, 0);
                }
            }
        }

        // Opening skirting materials follow in the same six-record order as the geometry, plus the
        // wall rim material from version 42.
        Opening opening = GetOpening(obj, true);
        if (io.version >= 23 && opening != null)
        {
            for (int i = 0; i < 2; i++)
            {
                LoadSkirtingMaterial(io, opening.arch[i]);
                LoadSkirtingMaterial(io, opening.sill[i]);
                LoadSkirtingMaterial(io, opening.apron[i]);
            }
            if (io.version >= 42)
                LoadMaterial(io, null, opening.wallRim, 0);
        }
    }

	#endregion

	#region Load & Save Scene

	/// <summary>
	/// Writes the scene to path, optionally moving the previous file into a numbered backup first.
	/// Returns false if the save could not start, otherwise the result of the write.
	/// </summary>
	public bool SaveScene(string path, bool saveBackup = false, bool updateCurrentFileName = true)
	{
		// Backups are named "<name>_BAK_<n>.bak" beside the original, with n from 0 to 9.
		if (saveBackup && File.Exists(path))
		{
			string				backupStem	= Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));		// Filename minus path and extension
			const int			cKeepCount	= 10;
			const int			cKeepMax	= cKeepCount - 1;

			backupStem += "_BAK_";
			string		backupPath = "";					// Find a backup number that doesn't exist
			int			i;
			// Takes the first unused number from 0; if all ten exist the loop ends with i at 10
			// and backupPath still naming the ninth slot.
			for (i = 0; i <= cKeepMax; i++)
			{
				backupPath = backupStem + i + ".bak";
				if (!File.Exists(backupPath))
					break;
			}
			// Moving rather than copying leaves path free for the new save.
			File.Move(path, backupPath);						// Move last save to backup number (or overwrite if they've all been allocated)
			// The file removed here is the one numbered by Utils.IncMod from i and cKeepCount.
			backupPath = backupStem + Utils.IncMod(i, (cKeepCount)) + ".bak";		// Delete lowest numbered backup to prevent accumulation
			if (File.Exists(backupPath))
				File.Delete(backupPath);
		}

		// Set before writing, so it holds the new path whether or not the save then succeeds.
		if (updateCurrentFileName)
			sceneFileName = path;

        // Close is reached only after StartSave succeeds.
        ApexFormat      io = new ApexFormat();
        if (!io.StartSave(path, true))
            return false;
        bool        success = io.Write();
		io.Close();
		return success;
	}

    /// <summary>
    /// Opens path for reading and hands back the stream for the caller to finish; returns null when
    /// it cannot be opened.
    /// </summary>
    public ApexFormat LoadFile(string path)
    {
        ApexFormat	io = new ApexFormat();
        if (!io.StartLoad(path))
			return null;
        return io;
    }

    // Load scene from an action.json file
    public bool FinishLoadingSceneList(ApexFormat io)
    {
        // Portal handling applies only on WebGL when a portal handler exists and reports it is a
        // portal.
        bool        isPortal = Application.platform == RuntimePlatform.WebGLPlayer && portalHandler != null && portalHandler.IsPortal;
        string[]    scenePaths = ReadTxtListFile(io).ToArray();
        
        // To override url (from portalHandler), need to pass array in (and set isWebScene
        if (isPortal)
            portalHandler.SetSceneName(scenePaths);

        // The list is handed to the load controller, flagged as a portal load when applicable.
        loadSceneController.OpenCommand(scenePaths, isPortal);
        return true;
    }

    // Load revisions from an action.json file
    public void FinishLoadingRevisionsList(ApexFormat io)
    {
        // Same portal test as the scene list; here the portal gets the revision URLs as its
        // auto-save names.
        bool        isPortal = Application.platform == RuntimePlatform.WebGLPlayer && portalHandler != null && portalHandler.IsPortal;
        string[]    revisionURLs = ReadTxtListFile(io).ToArray();

        // To override url (from portalHandler), need to pass array in (and set isWebScene
        if (isPortal)
            portalHandler.SetAutoSaveSceneName(revisionURLs);

        // Adds the revisions to the scene list, passing the URL they were loaded from.
        loadSceneController.IncludeInSceneList(revisionURLs, io.url);
    }

    /// <summary>
    /// Reads one entry per line of io's stream and turns each line into a full scene URL by
    /// prefixing a fixed base address; an empty stream gives an empty list.
    /// </summary>
    List<string> ReadTxtListFile(ApexFormat io)
    {
        List<string> lines = new List<string>();
        // Disposing the reader also closes io.stream, so io cannot be read again afterwards.
        using (StreamReader streamReader = new StreamReader(io.stream))
        {
            string text;
            while ((text = streamReader.ReadLine()) != null)
            {
                lines.Add("https://scenes.example/configs/Scenes/" + text); // PATCH BECAUSE THE URLS ARE CONSTRUCTED SERVER-SIDE; THEY WILL BE CORRECT
            }
        }
        return lines;
    }

    #endregion
}
