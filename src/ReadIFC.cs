/*
 * Loads an IFC text model into the scene and rebuilds it as storeys, walls, wall sides, openings,
 * doors, windows, rooms and imported objects. Read clears the previous scene and state, passes
 * each text line to ReadLine to build the node list, sorts it by id, then offers every node to the
 * Read* handlers in id order; those handlers fill the walls list and leave currentWall,
 * currentOpening and currentStorey for the nodes that follow. The wall sides are then cleaned up:
 * zero-length and back-to-back sides are dropped, sides are split at tee junctions, and sides are
 * linked into room loops through JoinWallSidesAroundRoom before rooms are built and discarded
 * sides destroyed. Last, rooms are named from comment points, wall meshes are built, objects
 * resting on other objects are reparented, and cornice profiles are applied from an optional
 * companion XML stream.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// See https://en.wikipedia.org/wiki/Industry_Foundation_Classes
// and https://www.buildingsmart.org/standards/bsi-standards/industry-foundation-classes/

public partial class ReadIFC : MonoBehaviour
{
    /// <summary>
    /// Selects the prefab in CreateGameObject and the branch taken in ReadGeometry: WALL builds a
    /// wall and its sides, OPENING only measures the opening's extent on the current wall, and
    /// OBJECT goes through object import.
    /// </summary>
    public enum GeometryType
    {
        WALL, WALL_SIDE, OPENING, OBJECT, DOWNLIGHT, SKIRTING, CORNICE, ARCHITRAVE, WINDOW
    };

    /// <summary>
    /// Only Log checks this flag; LogError always forwards its message.
    /// </summary>
    public bool loggingEnabled;

    /// <summary>
    /// The cornice assets' names are appended to "Profiles/Cornice/" in ReadXML to build the
    /// profile path handed to SetProfile.
    /// </summary>
    [HeaderAttribute("Object Connections")]
    public TextAsset skirtingAsset;
    public TextAsset doorArchAsset;
    public TextAsset windowArchAsset;
    public TextAsset sillAsset;
    public TextAsset apronAsset;
    public TextAsset corniceAsset;
    public TextAsset ornateCorniceAsset;
    public TextAsset benchTopEdgeAsset;
    public Material benchTopMaterial;
    public Material benchSideMaterial;
    public Material stepMaterial;
    public Material riserMaterial;
    public Material stairSupportMaterial;
    public Material columnMaterial;
    public Material beamMaterial;
    public CameraController camController;
    public UnityEngine.UI.Text debugText;

    /// <summary>
    /// CreateGameObject picks one of these, first by GeometryType and then by name prefix, for
    /// example a name starting with "Deck" gets fixedPrefab.
    /// </summary>
    [HeaderAttribute("Prefabs")]
    public GameObject doorGeomPrefab;
    public GameObject doorRootPrefab;
    public GameObject doorPanelPrefab;
    public GameObject windowPrefab;
    public GameObject emptyOpeningPrefab;
    public GameObject storeyPrefab;
    public GameObject roomPrefab;
    public GameObject ceilingPrefab;
    public GameObject roofPrefab;
    public GameObject wallPrefab;
    public GameObject wallSidePrefab;
    public GameObject downlightPrefab;
    public GameObject skirtingPrefab;
    public GameObject cornicePrefab;
    public GameObject architravePrefab;
    public GameObject objectPrefab;
    public GameObject fixedPrefab;
    public GameObject stairsPrefab;
    public GameObject swappedPrefab;
    public GameObject scaleNodePrefab;
    public GameObject benchPrefab;
    public GameObject columnPrefab;
    public GameObject beamPrefab;


    // DATA MODEL ==================================================================================
    //

    public float ceilingToFloor = 0.1f;
    /// <summary>
    /// Scale passed to SetProfile when ReadXML applies cornice profiles.
    /// </summary>
    public float profileScale   = 1;
    public float floorPlanAspect = 1;
    public float downlightSpacing = 2.4f;
    public float stairHeadHeight = 2;

    /// <summary>
    /// Sorted by id after loading, so FindNode can binary search it and the scan visits nodes in id
    /// order whatever their order in the file.
    /// </summary>
    private IFCNode[] nodes;
    /// <summary>
    /// Walls in the order ReadWall met them; NextWallSide walks the sides of walls[0], then
    /// walls[1], and so on, so every wall-side pass in Read follows this order.
    /// </summary>
    private List<Wall> walls;

    [System.NonSerialized]
    public List<IFCRoomName> roomNames;

    [System.NonSerialized]
    public Storey currentStorey;
    /// <summary>
    /// Incremented by ReadLine for each storey node while loading, so room-name comments carry the
    /// index of the storey they follow; Read starts it at -1 so the first storey is 0.
    /// </summary>
    int currentStoreyIdx;

    /// <summary>
    /// Left by ReadGeometry after a wall node; ReadOpening builds its Opening on this wall, so each
    /// opening attaches to the most recent wall before it in id order.
    /// </summary>
    Wall currentWall;           // returned by ReadWall
    Opening currentOpening;     // returned by ReadOpening
    [System.NonSerialized]
    public List<IFCDoorParams> doorParamsList;
    int doorIndex;

    /// <summary>
    /// Multiplier from file units to metres, set by ReadUnits and applied by ReadDist and ReadPt.
    /// With .MILLI. it is 0.001, so a wall height of 2700 reads as 2.7.
    /// </summary>
    private float globalScale = 1; // metres(1)/mm(0.001), metres/cm(0.01)


    [System.NonSerialized]
    public int downlightIdx;

    /// <summary>
    /// Last wall object CreateGameObject made; objects of type OPENING are parented under it when
    /// no parent is given.
    /// </summary>
    private GameObject wallNode;
    /// <summary>
    /// For imported objects that use prefab height, ReadGeometry stores the top y of the IFC mesh
    /// here; the sitting-object pass starts its downward ray at storey height plus this value. It
    /// exists only during Read.
    /// </summary>
    private Dictionary<GameObject, float> origMaxYMap;

    /// <summary>
    /// Static reference to the active reader, assigned in the constructor, in Start and again at
    /// the start of Read.
    /// </summary>
    public static ReadIFC self;
    /// <summary>
    /// Tolerance for point comparisons in the wall-side passes and for the cap test in
    /// ReadGeometry.
    /// </summary>
    private float eps = 0.001f;        // 1mm


    private ReadIFC() { self = this; }       // private constructor because can't use constructors with component
    void Start()      { self = this; }



    public void Log(string str)
    {
        if (loggingEnabled)
        {
            Utils.Log(str);
        }
    }

    public void LogError(string str)
    {
        Utils.LogError(str);
    }



    // READ ========================================================================================

    public bool Read(Stream stream, string fileName, bool fromAssets, Stream xmlStream)
    {
        string line;
        List<IFCNode> nodeList = new List<IFCNode>();
        int  i;
        int  wallIdx;
        int  nsideIdx;
        WallSide side, side2, splitSide;
        Vector3 isectPt;

        // Assigned again here so the static reference points at this reader when Read is called
        // before Start.
        self = this;
        Log("\nLoad IFC: " + fileName);
        // Cleared before any wall side of the new model is created.
        WallVec.wallSidesHaveBeenSet = false;

        // destroy children
        for (i = transform.childCount - 1; i >= 0; i--)
            DestroyImmediate(transform.GetChild(i).gameObject);

        Multiplayer.ResetNextNetId(true);


        // reset state
        wallNode = null;
        // Read can run more than once; every field the handlers share is reset so nothing from an
        // earlier model is reused.
        currentStorey = null;
        currentStoreyIdx = -1;
        currentWall = null;
        currentOpening = null;
        doorIndex = 0;
        downlightIdx = 0;
        roomNames = new List<IFCRoomName>();
        doorParamsList = new List<IFCDoorParams>();
        walls = new List<Wall>();


        // LOAD file into nodeList
        try
        {
            // Three sources, tried in this order: an open stream, a Resources text asset named
            // fileName, or a file path on disk.
            if (stream != null)
            {
                using (System.IO.StreamReader file = new System.IO.StreamReader(stream))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        ReadLine(line, ref nodeList);
                    }
                }
            }
            else
            if (fromAssets)
            {
                // Resources.Load looks up the asset by name and the text is split on newline
                // characters; each piece goes through the same ReadLine as a file line.
                string[] standardLines = (Resources.Load(fileName) as TextAsset).text.Split("\n"[0]);
                foreach (string standardLine in standardLines)
                {
                    ReadLine(standardLine, ref nodeList);
                }
            }
            else
            {
                using (System.IO.StreamReader file = new System.IO.StreamReader(fileName))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        ReadLine(line, ref nodeList);
                    }
                }
            }
        }
        catch (IOException e)
        {
            LogError("Couldn't open file " + fileName + ": " + e.Message);
            return false;
        }

        // The file name without folder or extension becomes the scene name.
        camController.sceneName = Path.GetFileNameWithoutExtension(fileName);
        origMaxYMap = new Dictionary<GameObject, float>();

        // Sorted by id so FindNode's binary search works.
        nodes = nodeList.ToArray();
        System.Array.Sort(nodes);


        // SCAN file to find elements ==============================================================

        int nodeCount = nodes.Length;
        currentStoreyIdx = -1;
        // The first handler that recognises a node's command handles it and the rest are skipped.
        // Because nodes go in id order, a storey or wall read here sets the current storey or wall
        // for the nodes that follow it.
        for (i = 0; i < nodeCount; i++)
        {
            // Attempt to read each node/command - order looks important
            if (ReadUnits(i)    ||
                ReadStorey(i)   ||
                ReadWall(i)     ||
                ReadOpening(i)  ||
                ReadWindowOrDoor(this, i) ||
                ReadObject(i))
            { }
        }

        // CLASSIFY room sides ====================================================================

        wallIdx = nsideIdx = 0;

        // remove co-incident wall sides
        Log("\nDelete coincident wall sides...");
        // Pass one marks any side whose start and end lie within 1mm of each other, and any two
        // sides of different walls under the same parent where one runs exactly opposite the other
        // (A to B against B to A). Both sides of such a pair face into the gap between two
        // abutting walls, so neither can bound a room.
        side = null;
        while ((side = NextWallSide(ref wallIdx, side)) != null)
        {
            if (!side.discard)
            {
                if (Utils.AlmostEqual(side.start, side.end, eps))
                {
                    side.discard = true;
                    continue;
                }

                // The inner walk starts from the outer side's position, so each pair is checked
                // once.
                nsideIdx = wallIdx;
                side2 = side;
                while ((side2 = NextWallSide(ref nsideIdx, side2)) != null)
                {
                    if (!side2.discard &&
                         side2.wall != side.wall &&
                         side2.wall.transform.parent == side.wall.transform.parent)
                    {
                        if (Utils.AlmostEqual(side2.start, side2.end, eps))
                        {
                            side2.discard = true;
                            continue;
                        }

                        if (Utils.AlmostEqual(side.start, side2.end, eps) &&
                            Utils.AlmostEqual(side.end, side2.start, eps))
                        {
                            side.discard = true;
                            side2.discard = true;
                        }
                    }
                }
            }
        }


        // split room sides that pass through ends of others
        Log("\nSplitting wall sides into room sides...");
        // Pass two builds room order: sides meeting end to start are joined, and a side whose end
        // lies on the inside of another side splits that side and forms a tee.
        side = null;
        while ((side = NextWallSide(ref wallIdx, side)) != null)
        {
            if (!side.discard)
            {
                nsideIdx = wallIdx;
                side2 = side;
                while ((side2 = NextWallSide(ref nsideIdx, side2)) != null)
                {
                    if (!side2.discard &&
                         side2.wall != side.wall &&
                         side2.wall.transform.parent == side.wall.transform.parent)
                    {
                        //  _side        _side2
                        // O - - >     . - - - >

                        float eps2 = eps;

                        // side ends where side2 starts, so side2 follows side around the room; the
                        // reverse case joins them the other way.
                        if (Utils.AlmostEqual(side.end, side2.start, eps2))
                        {
                            JoinWallSidesAroundRoom(side, side2, "A");
                        }
                        else
                        if (Utils.AlmostEqual(side2.end, side.start, eps2))
                        {
                            JoinWallSidesAroundRoom(side2, side, "B");
                        }
                        else if (Utils.IsectRaysXZ(out isectPt, side.start, side.dir, side2.start, side2.dir, eps2))
                        {
                            float dist;

                            // Case C: side starts on side2. side2 keeps the piece up to the
                            // crossing and leads into side; the remaining piece is marked
                            // discardLater and the inner walk continues from it.
                            if (Utils.AlmostEqual(side.start, isectPt, eps2) &&
                                !side2.IsCurved())     // only allow curved to meet straight at ends
                            {
                                // SPLIT side2, insert tee
                                //   _side          _side2
                                // O - - ->   T - - - 
                                //               ^ insert
                                dist = side2.Dist(isectPt);
                                // Splits only when the crossing is more than 1mm from both ends of
                                // side2; for a side2 3m long, a crossing 0.5mm from its start is
                                // left alone.
                                if (dist > eps2 && dist < side2.Length() - eps2)
                                {
                                    // side already has a predecessor, so no second one is forced
                                    // on it; the conflict is logged and nothing is split.
                                    if (side.prevInRoom != null)
                                    {
                                        LogError("C:Want tee " +side2.Name("f3") + " over " + side.Name("f3") + " but");
                                        LogError(" already " + side.prevInRoom.Name("f3")+ " ->");
                                    }
                                    else
                                    {
                                        Log("C:Tee " + side2.Name("f3") + " over " + side.Name("f3"));
                                        splitSide = side2.Split(isectPt);

                                        side2.discardLater = false;
                                        splitSide.discardLater = true;
                                        side2.nextInRoom = side;
                                        side2 = splitSide;
                                    }
                                }
                            }
                            else
                            if (Utils.AlmostEqual(side.end, isectPt, eps2) &&
                                !side2.IsCurved())     // only allow curved to meet straight at ends
                            {
                                // SPLIT side2, insert tee
                                //   _side          _side2
                                // O - - ->   <-----T
                                //                ^ insert
                                dist = side2.Dist(isectPt);
                                if (dist > eps2 && dist < side2.Length() - eps2)
                                {
                                    if (side.nextInRoom != null)
                                    {
                                        LogError("D:Want tee " + side2.Name("f3") + " over " + side.Name("f3") + " but");
                                        LogError(" already -> " + side.nextInRoom.Name("f3"));
                                    }
                                    else
                                    {
                                        Log("D:Tee " + side2.Name("f3") + " over " + side.Name("f3"));
                                        splitSide = side2.Split(isectPt);

                                        splitSide.discardLater = false;
                                        side2.discardLater = true;
                                        side2.nextInRoom = null;
                                        side.nextInRoom = splitSide;
                                        side2 = splitSide;
                                    }
                                }
                            }
                            else
                            if (Utils.AlmostEqual(side2.start, isectPt, eps2) &&
                                !side.IsCurved())      // only allow curved to meet straight at ends
                            {
                                // SPLIT side, insert tee
                                //   _side          _side2
                                // T- - - - >     O - - ->
                                //   ^ insert
                                dist = side.Dist(isectPt);
                                if (dist > eps2 && dist < side.Length() - eps2)
                                {
                                    if (side2.prevInRoom != null)
                                    {
                                        LogError("E:Want tee " + side.Name("f3") + " over " + side2.Name("f3") + " but");
                                        LogError(" already " + side2.prevInRoom.Name("f3") + " ->");
                                    }
                                    else
                                    {
                                        Log("E:Tee " + side.Name("f3") + " over " + side2.Name("f3"));
                                        splitSide = side.Split(isectPt);

                                        side.discardLater = false;
                                        splitSide.discardLater = true;
                                        side.nextInRoom = side2;
                                    }
                                }
                            }
                            else
                            if (Utils.AlmostEqual(side2.end, isectPt, eps2) &&
                                !side.IsCurved())      // only allow curved to meet straight at ends
                            {
                                // SPLIT side, insert tee
                                //   _side          _side2
                                //  T- - - - >   <-- O
                                //   ^ insert
                                dist = side.Dist(isectPt);
                                if (dist > eps2 && dist < side.Length() - eps2)
                                {
                                    if (side2.nextInRoom != null)
                                    {
                                        LogError("F:Want tee " + side.Name("f3") + " over " + side2.Name("f3") + " but");
                                        LogError(" already -> " + side2.nextInRoom.Name("f3"));
                                    }
                                    else
                                    {
                                        Log("F:Tee " + side.Name("f3") + " over " + side2.Name("f3"));
                                        splitSide = side.Split(isectPt);

                                        splitSide.discardLater = false;
                                        side.discardLater = true;
                                        side.nextInRoom = null;
                                        side2.nextInRoom = splitSide;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        // Pass three turns every pending discard into a real one, then joins each side that still
        // has no successor to the next side of its own wall, if that side has no predecessor. When
        // either side of the new link was not pending discard, both are kept.
        Log("\nTie up loose ends...");
        side = null;
        while ((side = NextWallSide(ref wallIdx, side)) != null)
        {
            if (side.discardLater)
                side.discard = true;

            if (side.nextInRoom != null)
                continue;

            WallSide nextSide = side.nextInWall;
            if (nextSide == null || nextSide.prevInRoom != null)
                continue;

            Log("Join " + side.Name("f3") + " -> " + nextSide.Name("f3"));
            side.SetNextInRoom(nextSide);
            if (!side.discardLater || !nextSide.discardLater)
            {
                side.discard = false;
                nextSide.discard = false;
                side.discardLater = false;
                nextSide.discardLater = false;
            }
        }


        // Openings on curved walls are spread out only after the wall sides have been settled.
        foreach (Wall wall in walls)
            if (wall.IsCurved())
                wall.SpreadOpeningsEvenly();


        ObjectInfo objInfo = null;
        // ForEachObject starts from null and returns each object in turn; benches and stairs are
        // set up only once all objects exist.
        while ((objInfo = camController.ForEachObject(objInfo)) != null)
        {
            KitchenBench bench = objInfo.GetKitchenBench();
            if (bench != null)
            {
                bench.Init();
                bench.ApplyGeometryUpdate();
            }

            Stairs stairs = objInfo.GetStairs();
            if (stairs != null)
            {
                stairs.Init();
                stairs.ApplyGeometryUpdate();
            }
        }


        // create processor rooms that define all interior BoundaryLoops
        List<ArchRoom> rooms = new List<ArchRoom>();
        // Rooms CreateRoom makes only for processing go into rooms2 and are destroyed later; kept
        // rooms go into rooms.
        List<ArchRoom> rooms2 = new List<ArchRoom>();
        // Exterior rooms are numbered from 1: Exterior_1, Exterior_2 and so on.
        int externIdx = 1;

        Log("\nCreating rooms...");
        side = null;
        while ((side = NextWallSide(ref wallIdx, side)) != null)
        {
            Log(side.Name("f3") + ", next " +
                (side.nextInRoom != null ? side.nextInRoom.wall.name : "null") + 
                (side.discard || side.discardLater ? ", discarded" : ""));

            // A side already placed in a room is skipped, so each loop of sides produces at most
            // one room.
            if (side.room != null)
                continue;
            // The storey comes from the side's wall, so the room is created on that storey.
            currentStorey = walls[wallIdx].storey;
            camController.currentStorey = currentStorey;

            ArchRoom room = side.CreateRoom(null, null, rooms2, true);
            if (room == null)
                continue;

            rooms.Add(room);
        }


        // delete unused wall sides
        side = null;
        Log("\nDeleting discarded wall sides...");
        // The next side is fetched before the current one is destroyed, because NextWallSide needs
        // the current side to advance. The first pass has side null and only primes the walk.
        do
        {
            side2 = NextWallSide(ref wallIdx, side);

            if (side != null && side.discard)
            {
                side.RemoveFromLists();
                DestroyImmediate(side.gameObject);
            }
            side = side2;
        }
        while (side != null);


        // remove processing only rooms & rooms that didn't get any sides
        foreach (ArchRoom room in rooms2)
            DestroyImmediate(room.gameObject);


        // instantiate room/floor objects in Building folder
        for (int roomIdx = 0; roomIdx < rooms.Count; roomIdx++)
        {
            ArchRoom room = rooms[roomIdx];
            currentStorey = room.storey;
            camController.currentStorey = currentStorey;
            room.CreateGeometry(true);

            if (!room.isInterior)
            {
                room.name = "Exterior_" + externIdx++;
            }
            else
            {
                // The first room name on the same storey whose point lies inside this floor mesh,
                // within 0.001, is used; the points were converted to metres when read.
                Mesh roomMesh = Utils.GetObjectMesh(room.floorObj);

                // find name
                for (i = 0; i < roomNames.Count; i++)
                {
                    if (roomNames[i].storeyIdx != currentStorey.index)
                        continue;

                    if (!Utils.PtInFlatMesh(roomNames[i].pt, roomMesh, 0.001f))
                        continue;

                    Log("Renaming '" + room.name + "' as '" + roomNames[i].name + "'");
                    room.name = roomNames[i].name;
                    roomMesh.name = room.name;
                    if (room.ceilingObj != null)
                    {
                        room.ceilingObj.name = room.name + "_Ceiling";
                        roomMesh = Utils.GetObjectMesh(room.ceilingObj);
                        roomMesh.name = room.ceilingObj.name;
                    }
                    break;
                }
            }

            // Walks the room's side loop for the log and marks STUCK where the chain breaks before
            // it returns to the first side.
            string debugStr = name + ": " + (room.isInterior ? "Int" : "Ext") + "; ";
            side = room.firstSide;
            do
            {
                debugStr += " " + side.wall.name;

                side = side.NextInRoom(false, false);
                if (side == null)
                    debugStr += " STUCK!";

                debugStr += ",";
            }
            while (side != room.firstSide && side != null);

            Log(debugStr);
        }

        // The names are needed only for this renaming, so the list is released.
        roomNames = null;


        // combine wall sides into walls
        foreach (Wall wall in walls)
            wall.CreateMesh(this, float.MaxValue);

        if (walls == null)
            return false;

        camController.CreateAllWindowsAndDoors();
        camController.FixCeilingObjectHeights();
        SnapShape.AutoSnapAllObjects();

        List<GameObject> oldParents = new List<GameObject>();
        List<GameObject> newParents = new List<GameObject>();

        Log("\nFind sitting objects");
        // For each storey from lowest up, every object that has a canSitOn list casts a ray
        // straight down from the top centre of its bounding box, or from its recorded prefab
        // height. It is turned off for the cast so the ray can't hit itself. If the ray hits
        // another object, allowed by CanSitOn when that object is tagged Swapped, the object is
        // moved onto the top of the other's box.
        for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
        {
            // Walked backwards over the storey's children; the reparenting itself waits until
            // after the scan.
            for (i = storey.transform.childCount - 1; i >= 0; i--)
            {
                GameObject obj = storey.transform.GetChild(i).gameObject;
                if (!CameraController.IsObject(obj))
                    continue;

                SharedObjectInfo sharedInfo = ObjectIdMap.Find(obj);
                if (sharedInfo == null || sharedInfo.canSitOn == null || sharedInfo.canSitOn.Length == 0)
                    continue;

                float prefabHeight = -1;
                if (sharedInfo.usePrefabHeight)
                {
                    float maxY;
                    if (origMaxYMap.TryGetValue(obj, out maxY))
                        prefabHeight = storey.transform.localPosition.y + maxY;
                }

                Vector3 pt, pt2;
                Utils.GetBBox(obj, out pt, out pt2);
                Vector3 rayStart = (pt + pt2) / 2;
                rayStart.y = pt2.y;
                // -1 means no recorded height, so the box top is used.
                if (prefabHeight > 0)
                    rayStart.y = prefabHeight;

                obj.SetActive(false);
                bool hitSomething = Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit);
                obj.SetActive(true);
                if (!hitSomething)
                    continue;

                GameObject otherObj = hit.collider.gameObject;
                otherObj = CameraController.GetMainObject(otherObj);
                if (!CameraController.IsObject(otherObj))
                    continue;

                if (otherObj.CompareTag("Swapped") && !sharedInfo.CanSitOn(hit))
                        continue;

                Utils.GetBBox(otherObj, out pt, out pt2);
                Vector3 pos = obj.transform.position;
                pos.y = pt2.y;
                obj.transform.position = pos;

                oldParents.Add(obj);
                newParents.Add(otherObj);
            }
        }

        // Reparenting only now keeps the storey's child indexes steady during the scan above.
        for (i=0; i<oldParents.Count; i++)
            oldParents[i].transform.SetParent(newParents[i].transform);

        oldParents.Clear();
        oldParents = null;
        newParents.Clear();
        newParents = null;

        CameraController.self.UpdateAllHoles();

        origMaxYMap.Clear();
        origMaxYMap = null;
        // Only the xmlStream is read; the .xml file name is used just for log text.
        ReadXML(Utils.ChangeExtension(fileName, ".xml"), xmlStream);

        WallVec.UpdateAllSkirting();

        return true;
    }


    /// <summary>
    /// Reads the companion XML one line at a time by matching tags at the start of each line rather
    /// than parsing XML: RoomTitle sets the current room name, and Coving applies a cornice profile
    /// to every side of that room. The value is the text up to the next '&lt;', so
    /// "&lt;RoomTitle&gt;Kitchen&lt;/RoomTitle&gt;" gives "Kitchen". Returns false with no stream
    /// or on an IOException.
    /// </summary>
    private bool ReadXML(string url, Stream stream)
    {
        // set sizes of things that couldn't be easily set in IFC
        if (stream == null)
            return false;

        if (string.IsNullOrEmpty(url))
            url = "<unnamed>";
        Log("\nLoad XML: " + url);

        try
        {
            // Disposing the StreamReader also closes the stream passed in.
            using (System.IO.StreamReader file = new StreamReader(stream))
            {
                string line;
                string roomName = null;

                while ((line = file.ReadLine()) != null)
                {
                    string text;
                    int idx = Utils.SkipSpace(line, 0);
                    int endIdx;

                    if ((endIdx = Utils.SkipExpected(line, idx, "<RoomTitle>")) >= 0)
                    {
                        idx = endIdx;
                        endIdx = Utils.SkipTo(line, idx, "<");
                        roomName = line.Substring(idx, endIdx-idx);
                        continue;
                    }

                    if ((endIdx = Utils.SkipExpected(line, idx, "<Coving>")) >= 0)
                    {
                        idx = endIdx;
                        endIdx = Utils.SkipTo(line, idx, "<");
                        text = line.Substring(idx, endIdx-idx);

                        ArchRoom room = CameraController.self.FindRoomByName(roomName);
                        if (room != null && !string.IsNullOrEmpty(text))
                        {
                            WallSide side = room.firstSide;
                            do {
                                // The value "ornate" selects the ornate asset when one is set; any
                                // other value uses the plain cornice asset, and with no asset no
                                // profile is applied.
                                string cornicePath = "Profiles/Cornice/";
                                if (Utils.StrSame(text, "ornate") && ornateCorniceAsset != null)
                                    cornicePath += ornateCorniceAsset.name;
                                else
                                if (corniceAsset != null)
                                    cornicePath += corniceAsset.name;
                                else
                                    cornicePath = null;

                                if (cornicePath != null)
                                    side.cornice.SetProfile(cornicePath, profileScale, UndoType.Unknown, null, false);

                                // Follows the room loop through nextInRoom until it is back at the
                                // first side or the chain ends.
                                side = side.nextInRoom;
                            }
                            while (side != room.firstSide && side != null);
                        }

                        continue;
                    }
                }
            }
        }
        catch (IOException e)
        {
            LogError("Couldn't open file " + url + ": " + e.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Links side to side2 as consecutive sides of one room when side's end meets side2's start.
    /// Several sides can meet at one point, so an existing link is kept when Utils.Angle, measured
    /// from side's reversed direction, gives it the smaller value than side2. Otherwise the old
    /// link is undone in both directions before joining.
    /// </summary>
    void JoinWallSidesAroundRoom(WallSide side, WallSide side2, string debugLabel)
    {
        // already joined? continue
        if (side.nextInRoom == side2 && side2.prevInRoom == side)
            return;

        if (side.nextInRoom != null)
        {
            // side.nextInRoom might be trying to cling on to side when side could fit better elsewhere
            Vector2 dir_side = Utils.To2D(side.dir);
            Vector2 dir_side2 = Utils.To2D(side2.dir);
            Vector2 dir_side_nextInRoom = Utils.To2D(side.nextInRoom.dir);
            // The current successor of side is kept and side2 stays unlinked.
            if (Utils.Angle(-dir_side, dir_side_nextInRoom) < Utils.Angle(-dir_side, dir_side2))
                return;

            // we want to link side and side2, so disconnect its previous links
            Log(debugLabel + ":Override " + side.Name("f3") + " -> " + side.nextInRoom.Name("f3"));
            // Both ends of the old link are cleared so no side is left pointing at a partner that
            // no longer points back.
            side.nextInRoom.prevInRoom = null;
            side.nextInRoom = null;
        }

        if (side2.prevInRoom != null)
        {
            // side2.prevInRoom might be trying to cling on to side2 when side could fit better elsewhere
            Vector2 dir_side = Utils.To2D(side.dir);
            Vector2 dir_side2 = Utils.To2D(side2.dir);
            Vector2 dir_side2_prevInRoom = Utils.To2D(side2.prevInRoom.dir);
            // Same test against side2's current predecessor, using that predecessor's reversed
            // direction.
            if (Utils.Angle(-dir_side, -dir_side2_prevInRoom) < Utils.Angle(-dir_side, dir_side2))
                return;

            // we want to link side and side2, so disconnect its previous links
            Log(debugLabel + ":Override " + side2.prevInRoom.Name("f3") + " -> " + side2.Name("f3"));
            side2.prevInRoom.nextInRoom = null;
            side2.prevInRoom = null;
        }

        // link up the two sides - allowed since different walls
        Log(debugLabel + ":Join " + side.Name("f3") + " -> " + side2.Name("f3"));
        side.SetNextInRoom(side2);
        // Sides joined here are kept even when a tee split had marked them for later discard.
        side.discardLater = false;
        side2.discardLater = false;
    }
}
