/*
 * Runs the placement of a new opening from a resource path and holds static helpers for fitting
 * openings into walls. A session starts with CreateOrphanOpening, which stores the create data and
 * an Opening with no wall. FindGoodPlacement then raycasts from the mouse: the first WallSide hit
 * attaches the orphan to that wall and builds its door, window or empty-opening object, and later
 * hits move and validate it. DropOpening ends the session and deletes the opening if its last
 * placement was not accepted. Resizing goes through ResizeOpening, which asks CanResize to check
 * the wall-side bounds and the neighbouring openings before applying anything.
 */
using System;
using UnityEngine;

public class OpeningHandler : MonoBehaviour
{
    private const string RES_PATH = "!res";
    /// <summary>
    /// The folder prefixes are matched by IsDoorPath and IsWindowPath and stripped by the
    /// Get*IDFromPath methods to leave the prototype id.
    /// </summary>
    public const string WINDOW_FOLDER_PATH = "!res-windows/";
    public const string DOOR_FOLDER_PATH = "!res-doors/";

    public OpeningCreateData createData { get; private set; }
    public Opening createdOpening { get; private set; }
    
    private void Awake()
    {
        createdOpening = null;
    }
    
    /// <summary>
    /// Keeps the opening's width while pushing it inside the usable span of its wall. The start is
    /// clamped up and the end re-derived from it; then the end is clamped down and the start
    /// re-derived; finally the start is clamped up again. When the opening is wider than the span,
    /// the left bound therefore has the last word.
    /// </summary>
    public static void HorizontalWallClamp(Opening opening)
    {
        Wall wall = opening.wall;
        float Width = opening.ArcWidth();
        float startBorder;
        float endBorder;
        float bottomBorder;
        float topBorder;
        opening.GetOpeningBorders(out startBorder, out endBorder, out bottomBorder, out topBorder);
        
        // Half the thickest wall meeting each joint, plus the opening's own border on that side,
        // gives the clearance kept from each end.
        float startWallThickness = wall.startJoint.GetThickestAdjacent(wall) / 2f;
        float leftBound = startWallThickness + startBorder;
        float endWallThickness = wall.endJoint.GetThickestAdjacent(wall) / 2f;
        float rightBound = endWallThickness + endBorder;
        float rightWallBound = wall.Length() - rightBound;
        
        opening.SetStart(Mathf.Max(opening.startDist, leftBound));

        float leftBoundWithOffset = opening.startDist + Width;
        opening.SetEnd(leftBoundWithOffset);
        
        // Example: length 5, both clearances 0.2, width 1 and start 4.5. The start stays 4.5, the
        // end becomes 5.5 and clamps to 4.8, and the start then becomes 3.8.
        opening.SetEnd(Mathf.Min(opening.endDist, rightWallBound));

        float end = opening.endDist - Width;
        opening.SetStart(end);
        
        
        opening.SetStart(Mathf.Max(end, leftBound));
    }

    /// <summary>
    /// The opening itself is skipped by reference. Rect.Overlaps uses strict comparisons, so two
    /// openings that only share an edge do not count as colliding.
    /// </summary>
    public static bool IsOpeningCollidingWithOther(Opening opening)
    {
        Rect thisRect = opening.GetRect();
        
        foreach (Opening otherOpening in opening.wall.openings)
        {
            if (otherOpening == opening)
            {
                continue;
            }

            if (otherOpening.GetRect().Overlaps(thisRect))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Needs createdOpening and createData from CreateOrphanOpening; FindGoodPlacement calls it
    /// right after giving the orphan a wall.
    /// </summary>
    public void GenerateCreateDataObject()
    {
        GenerateOpening(createdOpening, createData);
    }

    /// <summary>
    /// The builder is picked by the first kind that matches, in the order door, window, empty
    /// opening; data matching none builds nothing. An empty opening from the window folder is
    /// lifted to DEFAULT_WINDOW_BOTTOM before its object is made, and only this branch asks the
    /// wall to update here.
    /// </summary>
    public static void GenerateOpening(Opening opening, OpeningCreateData createData)
    {
        if (createData.IsDoor)
        {
            CreateDoor(opening, createData.doorPrototype);
        }
        else if (createData.IsWindow)
        {
            CreateWindow(opening, createData.windowType);
        }
        else if (createData.IsEmptyOpening)
        {
            if (IsWindowPath(createData.path))
            {
                opening.SetBottom(OpeningCreateData.DEFAULT_WINDOW_BOTTOM);
            }
            CreateEmptyOpening(opening);
            opening.wall.NeedUpdate();
        }
    }

    /// <summary>
    /// The door is parented under the wall's transform, and its prefab path, hinge and swing flags
    /// and type are all set before AttachOpening runs.
    /// </summary>
    private static void CreateDoor(Opening opening, ArchDoorPrototype type)
    {
        Transform holder = opening.wall.transform;
        Door newDoor = Multiplayer.Instantiate(ReadIFC.self.doorRootPrefab, "Door", holder).GetComponent<Door>();
        newDoor.geomPrefabPath = "Doors/" + ReadIFC.self.doorGeomPrefab.name;
        newDoor.swingLeft = false;
        newDoor.hingeAtStart = true;
        newDoor.SetType(type);
        opening.AttachOpening(newDoor, true);
    }

    /// <summary>
    /// The window is attached first, and a view update is then requested from metadata built from
    /// the opening, the prototype and the window's current pane count.
    /// </summary>
    private static void CreateWindow(Opening opening, ArchWindowPrototype type)
    {
        Transform holder = opening.wall.transform;
        Window newWindow = Multiplayer.Instantiate(ReadIFC.self.windowPrefab, "Window", holder).GetComponent<Window>();
        opening.AttachOpening(newWindow, true);
        newWindow.RequestViewUpdate(ArchWindowMetadata.Create(opening, type, newWindow.mNumPanesX));
    }

    /// <summary>
    /// undoable is forwarded to AttachOpening, and colliders are built only after the object is
    /// attached.
    /// </summary>
    public static void CreateEmptyOpening(Opening opening, bool undoable = true)
    {
        Transform holder = opening.wall.transform;
        EmptyOpening newEmptyOpening = Multiplayer.Instantiate(ReadIFC.self.emptyOpeningPrefab, "EmptyOpening", holder).GetComponent<EmptyOpening>();
        opening.AttachOpening(newEmptyOpening, undoable);
        
        newEmptyOpening.CreateColliders();
    }

    /// <summary>
    /// Returns the side to resize, or null when the proposed rect (which already includes the
    /// opening's border) is not allowed. Vertical limits depend on the kind of opening. Doors,
    /// empty door openings and bays with a floor but no ceiling check only the top. Bays with only
    /// a ceiling check only the bottom. Any other opening checks each edge unless a bay covers it.
    /// </summary>
    public static RectSide.SideResult CanResize(Rect currentRect, Opening opening, Wall wall,
        WallSide side, Vector3 scaleDirection, bool isSlider = false)
    {
        RectSide.SideResult resizeSide = null;
        
        Rect[] nearbyRects = CameraController.self.CombinedOpeningRect(wall.openings.ToArray(), opening, side);
        Rect parametricRect = side.GetParametricRect(true);
        
        bool isWithinLeftWall;
        bool isWithinRightWall;
        bool isWithinCeiling = true;
        bool isWithinFloor = true;

        // Horizontal checks allow a tolerance of 0.001, widened by the opening's width for cavity
        // sliding doors. Example: a cavity door 0.9 wide lets xMin fall as far as 0.901 below the
        // side's xMin.
        float cavitySlidingOffset = 0.001f;
        if (opening.door != null && opening.door.type == Door.Type.SlideCavity)
        {
            cavitySlidingOffset += opening.ArcWidth();
        }
        
        isWithinLeftWall =  currentRect.xMin + cavitySlidingOffset >= parametricRect.xMin; 
        isWithinRightWall = currentRect.xMax <= parametricRect.xMax + cavitySlidingOffset;
        
        if (opening.door != null || (opening.emptyOpening != null && opening.isDoor) || (opening.HasBayFloor && !opening.HasBayCeiling))
        {
            isWithinCeiling = currentRect.yMax < parametricRect.yMax;
        }
        
        else if (opening.HasBayCeiling && !opening.HasBayFloor)
        {
            isWithinFloor = currentRect.yMin > parametricRect.yMin;
        }

        else 
        {
            isWithinCeiling = opening.HasBayCeiling || (currentRect.yMax < parametricRect.yMax);
            isWithinFloor = opening.HasBayFloor || (currentRect.yMin > parametricRect.yMin);
        }

        // In a slider drag, a broken bound only blocks scaling further past it. For example,
        // outside the left wall a negative x scale returns null but a positive one is allowed.
        // With a zero scale direction, every bound must hold. Non-slider resizes skip these bound
        // tests and only face the neighbour test below.
        if (isSlider)
        {
            if (!isWithinLeftWall && scaleDirection.x < 0)
            {
                return null;
            }
            if (!isWithinRightWall && scaleDirection.x > 0)
            {
                return null;
            }
            if (!isWithinCeiling && scaleDirection.y > 0)
            {
                return null;
            }
            if (!isWithinFloor && scaleDirection.y < 0)
            {
                return null;
            }

            if (scaleDirection == Vector3.zero)
            {
                if (!isWithinLeftWall || !isWithinRightWall || !isWithinCeiling || !isWithinFloor)
                    return null;
                else
                    resizeSide = RectSide.GetResizableSide(currentRect, parametricRect);
            }
            else
                resizeSide = RectSide.GetResizableSide(currentRect, parametricRect);
        }
        else
            resizeSide = RectSide.GetResizableSide(currentRect, parametricRect);
        
        // Any overlap with a nearby opening rect rejects the resize, whichever side was chosen.
        for (int i = 0; i < nearbyRects.Length; i++)
        {
            Rect nearbyRect = nearbyRects[i];
            if (currentRect.Overlaps(nearbyRect))
            {
                return null;
            }
        }
        return resizeSide;
    }

    /// <summary>
    /// Cached across calls and replaced whenever the opening's side for sideIndex differs, so
    /// CanResize gets the side of the opening currently being resized.
    /// </summary>
    private static WallSide openingWallSide;
    public static bool ResizeOpening(Opening opening, float start, float end, float top, float bottom, 
        Vector3 scaleDirection, int sideIndex = 0, bool isSlider = false)
    {
        Wall wall = opening.wall;

        if (openingWallSide == null || (openingWallSide != null && opening.GetWallSide(sideIndex) != openingWallSide))
        {
            openingWallSide = opening.GetWallSide(sideIndex);
        }
        
        // Rect.MinMaxRect takes xmin, ymin, xmax, ymax. The border is added only for the checks;
        // Resize still receives the raw values.
        Rect proposedRect = Rect.MinMaxRect(start, bottom, end, top);
        proposedRect = opening.GetOpeningRectWithBorder(proposedRect, sideIndex);
        
        RectSide.SideResult resizeSide = CanResize(proposedRect, opening, wall, openingWallSide, scaleDirection, isSlider);
        bool canResize = resizeSide != null;
        
        if (resizeSide != null)
        {
            opening.Resize(start, end, top, bottom, resizeSide, isSlider);
        }

        return canResize;
    }

    /// <summary>
    /// Builds a wall side's usable area in parametric coordinates. x spans the side's end points
    /// and is sorted because they may run against the wall's direction. y runs from the skirting
    /// height up to the higher ceiling end minus the cornice. Example: ceilings of 2.7 and 2.5 with
    /// a cornice of 0.1 and a skirting of 0.1 give y from 0.1 to 2.6.
    /// </summary>
    public static Rect GetBorderedWallside(WallSide side)
    {
        Rect oRect = new Rect();
        Wall wall = side.wall;

        float start = wall.StoreySpaceToParametric(side.start).x;
        float end = wall.StoreySpaceToParametric(side.end).x;
        if (start > end)
        {
            Utils.Swap(ref start, ref end);
        }

        oRect.xMin = start;
        oRect.xMax = end;

        float top = Mathf.Max(side.endCeilingHeight, side.startCeilingHeight);
        top -= side.GetCorniceHeight();
        oRect.yMax = top;
        oRect.yMin = side.GetSkirtingHeight();
        return oRect;
    }

    /// <summary>
    /// Centres the opening on the given parametric distances using the width and height from the
    /// data's size axes; a coordinate of zero or less leaves that axis untouched. Example: width 1
    /// at x 3 gives 2.5 to 3.5. A window 1.2 tall at y 1.7 gives bottom 1.1 and top 2.3. Floor
    /// openings use centerDistY only as a trigger and run from 0 to their height.
    /// </summary>
    public static void SetOpeningPlacement(Opening opening, OpeningCreateData openingCreateData, float centerDistX, float centerDistY)
    {
        SizeEvaluator.AssignTarget(opening, openingCreateData.sizeProtocol);

        if (centerDistX > 0)
        {
            float halfWidthOfOpening = SizeEvaluator.GetWidth() / 2f;

            opening.startDist = centerDistX - halfWidthOfOpening;
            opening.endDist = centerDistX + halfWidthOfOpening;
        }

        if (centerDistY > 0)
        {
            float height = SizeEvaluator.GetHeight();

            bool isDoorOpening = openingCreateData.IsOnFloor;
            // Empty openings decide by comparing prototype ids, not references.
            if (openingCreateData.IsEmptyOpening)
            {
                isDoorOpening = openingCreateData.openingType.id.Equals(ArchEmptyOpeningTypes.emptyOpenings.doorOpening.id);
            }

            if (isDoorOpening)
            {
                opening.top = height;
                opening.bottom = 0;
            }
            else
            {
                float halfHeightOfOpening = height / 2f;
                
                opening.top = centerDistY + halfHeightOfOpening;
                opening.bottom = centerDistY - halfHeightOfOpening;
            }
        }
    }

    /// <summary>
    /// x is the distance along the wall, and y is made relative to the height of the wall's
    /// transform.
    /// </summary>
    public static void GetDistFromWorldPt(WallSide wallside, Vector3 worldPt, out float distX, out float distY)
    {
        Vector3 wallSpace = wallside.wall.StoreyToWallSpace(worldPt);
        Vector3 parametricSpace = wallside.wall.WallSpaceToParametric(wallSpace);
        distX = parametricSpace.x;
        distY = parametricSpace.y - wallside.wall.transform.position.y;
    }

    private bool _isOpeningOnGoodPlacement;
    /// <summary>
    /// True only while an opening exists and has a wall, and the last MoveToGoodPlacement was
    /// accepted by CanMoveOpening.
    /// </summary>
    public bool IsOpeningOnGoodPlacement { get { return HasCreatedOpening && createdOpening.wall != null && _isOpeningOnGoodPlacement; } }
    
    /// <summary>
    /// The opening is moved first and validated afterwards, so it moves even to a spot that is
    /// refused. The stored flag then decides whether DropOpening deletes it.
    /// </summary>
    private void MoveToGoodPlacement(Vector3 worldPt, Opening opening, WallSide side)
    {
        GetDistFromWorldPt(side, worldPt, out float centerDistX, out float centerDistY);
        SetOpeningPlacement(opening, createData, centerDistX, centerDistY);
        _isOpeningOnGoodPlacement = CameraController.self.CanMoveOpening(opening, side, worldPt, false, false);
    }

    public bool HasCreatedOpening { get { return createdOpening != null; } }
    private bool IsOpeningAnOrphan { get { return HasCreatedOpening && createdOpening.wall == null; } }

    public void CreateOrphanOpening(string path)
    {
        OpeningCreateData createData = CreateOpeningDataFromPath(path);
        CreateOrphanOpening(createData);
    }
    
    /// <summary>
    /// A door or window path whose prototype lookup returns null is retried as an empty opening,
    /// and anything still unresolved throws. The path is stored on the result because
    /// GenerateOpening reads it to tell empty openings from the window folder apart.
    /// </summary>
    public static OpeningCreateData CreateOpeningDataFromPath(string path)
    {
        OpeningCreateData createData = null;
        
        if (IsDoorPath(path))
        {
            createData = OpeningCreateData.CreateDoor(path);
        }
        else if (IsWindowPath(path))
        {
            createData = OpeningCreateData.CreateWindow(path);
        }

        if (createData == null && IsDoorOrWindowPath(path))
        {
            createData = OpeningCreateData.CreateEmptyOpening(path);
        }
        
        if (createData == null)
        {
            throw new Exception("Invalid path for opening: " + path);
        }
        createData.path = path;
        return createData;
    }

    /// <summary>
    /// Null data only logs a warning. An orphan still waiting for a wall blocks a new opening with
    /// an exception, while an opening that already has a wall is simply replaced in createdOpening.
    /// </summary>
    private void CreateOrphanOpening(OpeningCreateData data)
    {
        if (data == null)
        {
            Debug.LogWarning("Orphan create data is null");
            return;    
        }
        
        if (IsOpeningAnOrphan)
        {
            throw new Exception("Unable to Create Opening due to another existing opening");
        }

        createData = data;
        createdOpening = new Opening(null);
        _isOpeningOnGoodPlacement = false;
    }
    
    /// <summary>
    /// The drop is handed to the controller first. The opening is then deleted if its placement was
    /// not accepted, which includes one that never got a wall, and the session state is cleared.
    /// </summary>
    public void DropOpening()
    {
        CameraController.self.poController.HandleInsertDropRequest();
        
        if (HasCreatedOpening && !IsOpeningOnGoodPlacement)
        {
            createdOpening.Delete(false);
        }
        
        createdOpening = null;
        createData = null;
        _isOpeningOnGoodPlacement = false;
        CameraController.self.createdNewItem = true;
    }
    
    /// <summary>
    /// Nothing happens when the ray misses, or when the hit collider is not tagged WallSide or has
    /// no WallSide component. The first valid hit only attaches the orphan and builds its object;
    /// positioning starts with the next call.
    /// </summary>
    public void FindGoodPlacement()
    {
        CameraController camCtrl = CameraController.self;
        RaycastHit hit;
        WallSide side = null;
        
        if (!Physics.Raycast(camCtrl.mCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity))
        {
            return;
        }

        if (hit.collider.tag.Equals("WallSide"))
        {
            side = hit.collider.GetComponent<WallSide>();
        }
        
        if (side == null)
        {
            return;
        }

        if (IsOpeningAnOrphan)
        {
            createdOpening.wall = side.wall;
            side.wall.AddOpening(createdOpening);
            GenerateCreateDataObject();
            return;
        }
    
        MoveToGoodPlacement(hit.point, createdOpening, side);
    }
    
    /// <summary>
    /// Places from a supplied side and point instead of a mouse raycast, and skips the orphan
    /// attachment step.
    /// </summary>
    public void FindGoodPlacementSketch(Wall wall, WallSide wallSide, Vector3 point)
    {
        MoveToGoodPlacement(point, createdOpening, wallSide);
    }

    public static bool IsRelatedPath(string path)
    {
        return StringExtensions.IsLowerContains(path, RES_PATH);
    }

    public static bool IsDoorOrWindowPath(string path)
    {
        return IsDoorPath(path) || IsWindowPath(path);
    }
    
    public static bool IsDoorPath(string path)
    {
        return StringExtensions.IsLowerContains(path, DOOR_FOLDER_PATH);
    }
    
    public static bool IsWindowPath(string path)
    {
        return StringExtensions.IsLowerContains(path, WINDOW_FOLDER_PATH);
    }

    public static string GetWindowIDFromPath(string path)
    {
        // Removes every occurrence of the prefix; for example, "!res-windows/A" gives "A".
        return path.Replace(WINDOW_FOLDER_PATH, "");
    }

    public static string GetDoorIDFromPath(string path)
    {
        return path.Replace(DOOR_FOLDER_PATH, "");
    }
}
