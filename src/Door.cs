/*
 * Builds, animates and saves a door that sits inside a wall opening. Create clears the old
 * children and instantiates one geometry prefab per panel. It scales each panel to its share of
 * the opening and chains the panels so each is the child of the one before, then aligns the door
 * in the wall, sets up the collider and materials, and checks for swing overlap. Open and Close
 * run SendOpen or SendClose locally and as Photon RPCs on the other clients. A hinged door first
 * turns its handle (handleAnim, stepped in Update) and then moves (angleAnim, stepped in
 * FixedUpdate), and SetAngleCB turns each animated value into panel rotations or slide offsets.
 * Write and Read store the same fields in the same order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Catalog entry for an opening; the icon doubles as the source of a texture.
/// </summary>
[System.Serializable]
public class ArchOpeningPrototype
{
    public Sprite icon;
    public string id;
    public string labelName;
    /// <summary>
    /// Reads the icon's texture, so icon must be assigned first.
    /// </summary>
    public Texture2D texture2D { get { return icon.texture; } }
}

/// <summary>
/// Door catalog entry; SetType(ArchDoorPrototype) copies type and both panel counts from it, though
/// SetType may override the counts for some types.
/// </summary>
[System.Serializable]
public class ArchDoorPrototype : ArchOpeningPrototype
{
    public Door.Type type;
    public int panel1Count;
    public int panel2Count;
    public SizeEvaluator.Axes defaultSize;
}

/************************************************************************************/

public class Door : EmptyOpening
{
    /// <summary>
    /// Init treats Slide, SlideCavity and Garage as sliding types. Only Single and Double can swing
    /// fully and get swing-overlap checks.
    /// </summary>
    public enum Type
    {
        Single,
        Double,
        Bifold,
        BifoldCentral,
        Slide,
        SlideCavity,
        Garage,
        Count,
    }

    /// <summary>
    /// Init sets Idle, an accepted handle target sets TurningHandle, and an accepted door target
    /// sets MovingDoor. Only SetHandleAngleCB reads the state.
    /// </summary>
    enum State
    {
        Idle,
        TurningHandle,  // Turn the handle before opening the door
        MovingDoor //move door
    }

    /// <summary>
    /// Filled by Create with one Panel per mesh. Its HasCollision flag stops SetAngleCB from moving
    /// the panels.
    /// </summary>
    public PanelCollection panelCollection = new PanelCollection();
    
    public ArchDoorPrototype doorPrototype { get; private set; }

    // All values are local
    public float closedAngle;
    /// <summary>
    /// Also the rate base for ComputeDurationFromAngle: 75 degrees over doorDuration 2 s gives 37.5
    /// degrees per second.
    /// </summary>
    public const float openAngle = 75.0f;

    /// <summary>
    /// For sliding types the animated value is a ratio that SetAngleCB multiplies by panelSize, so
    /// 0.9 moves a panel by 0.9 of its width (or of its height for a garage door).
    /// </summary>
    public float openSlideRatio = 0.9f;
    public float closedSlideRatio;

    float doorDuration = 2.0f;
    public float handleDownDuration = 0.2f;
    public float handleUpDuration = 0.8f;
    /// <summary>
    /// Handle rest angle; SetHandleAngleCB applies it negated about local Z.
    /// </summary>
    public float minHandleAngle;
    public float maxHandleAngle = 60.0f;

    [HideInInspector]
    public Type type;
    [HideInInspector]
    public float thickness;
    [HideInInspector]
    public float panelSize = 0.8f;
    public bool swingLeft;
    [HideInInspector]
    public bool hingeAtStart = true;
    [HideInInspector]
    public Transform handle;

    /// <summary>
    /// Path passed to Resources.Load. When it is empty or fails to load, Create uses the default
    /// prefab and stores "Doors/" plus its name here.
    /// </summary>
    [HideInInspector]
    public string geomPrefabPath;
    /// <summary>
    /// Panel counts of group A (PanelA*) and group B (PanelB*), which hang from opposite ends of
    /// the opening.
    /// </summary>
    [HideInInspector]
    public int numPanels1;
    [HideInInspector]
    public int numPanels2;
    
    /// <summary>
    /// Last angle or ratio applied while no panel collided; SetTargetAngle restarts the animation
    /// from it.
    /// </summary>
    float currentTrackedAngle;
    /// <summary>
    /// Set only by Init, so it follows type only after Init or SetType has run.
    /// </summary>
    bool isSliding;
    State state;
    Transform rotationTarget;
    
    AnimateValue angleAnim;
    AnimateValue handleAnim;
    /// <summary>
    /// Open state saved by SetOpenState(true) so that SetOpenState(false) can return to it.
    /// </summary>
    bool prevIsOpen;
    
    public bool IsOpen { get; private set; }
    public bool IsClose { get { return !IsOpen; } }
    
    /// <summary>
    /// Computed in Create as hingeAtStart == swingLeft; the same condition gives GetSwingSide 1.
    /// </summary>
    [HideInInspector]
    public bool onPositiveSide;
    [HideInInspector]
    public Door copiedFrom;
    /// <summary>
    /// Holds back repeated intersection notices until a check finds no overlap.
    /// </summary>
    private bool didNotify = false;
    private bool isAutoOpenEnabled = true;

    /// <summary>
    /// Swing segments from the last CheckDoorIfPossibleIntersect. Other doors read them, so they
    /// are empty until that door's own check has run.
    /// </summary>
    List<Vector3> points = new List<Vector3>();

    /// <summary>
    /// Start runs after Awake, so the animators exist before the first Update.
    /// </summary>
    void Start()
    {
        Init();
    }

	/// <summary>
	/// Registers with SceneTrackers; OnDestroy unregisters.
	/// </summary>
	private void Awake()
	{
        SceneTrackers.CreateDoor(this);
    }

	/// <summary>
	/// Unit vector along the opening pointing toward the hinge end: s−e when the hinge is at the
	/// start, e−s otherwise.
	/// </summary>
	public Vector3 GetDoorDirection()
    {
		Vector3 s, e;
		opening.GetWorldEndPoints(out s, out e);

		if (!hingeAtStart)
		{
			return (e - s).normalized;
		}
		else
		{
			return (s - e).normalized;
		}
	}

	/// <summary>
	/// Horizontal unit vector at right angles to the opening, pointing into the room the door
	/// swings into. Its sign flips with swingLeft. Sliding, bifold and garage doors get
	/// Vector3.zero.
	/// </summary>
	public Vector3 GetDoorSwingDirection()
	{
		if (type != Type.Single && type != Type.Double)
		{
			return Vector3.zero;
		}

		Vector3 direction = GetDoorDirection();

		direction *= swingLeft ? 1.0f : -1.0f;

		return Vector3.Cross(Vector3.up, direction);
	}

	/// <summary>
	/// 1 when swingLeft equals hingeAtStart, 0 otherwise. CheckDoorIfPossibleIntersect passes it to
	/// the wall as a side index.
	/// </summary>
	public int GetSwingSide()
	{
		if (swingLeft == hingeAtStart)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Inverse of GetSwingSide: with hingeAtStart true, 0 gives swingLeft false and 1 gives true,
	/// so GetSwingSide returns val again.
	/// </summary>
	public void SetSwingSide(int val)
	{
        swingLeft = hingeAtStart == (val == 0) ? false : true;
	}

	/// <summary>
	/// Records undo before flipping. It does not call Create, so panels and onPositiveSide change
	/// only on the next rebuild.
	/// </summary>
	public void ToggleSwingSide()
    {
        UndoAction.Add(UndoType.DoorSwingSide, gameObject);
		swingLeft = !swingLeft;
	}

	/// <summary>
	/// Same as ToggleSwingSide, but for the hinge end.
	/// </summary>
	public void ToggleHingeAtStart()
	{
		UndoAction.Add(UndoType.DoorHinge, gameObject);

		hingeAtStart = !hingeAtStart;
	}

    /// <summary>
    /// Debug aid for single doors: rays from both ends and from the bounds center, two units long
    /// along the swing direction, shown for 50 seconds.
    /// </summary>
    public void DebugDrawDirection()
    {
		if (type != Type.Single)
		{
			return;
		}

		const float duration = 50.0f;
		const float breadth = 2.0f;

		Vector3 s, e;
		opening.GetWorldEndPoints(out s, out e);
		Vector3 dir = GetDoorSwingDirection() * breadth;

		Debug.DrawRay(s, dir, Color.green, duration);
		Debug.DrawRay(e, dir, Color.red, duration);

		Bounds bbox = Utils.GetTotalBounds(transform);
		Debug.DrawRay(bbox.center, dir, Color.blue, duration);
	}

	/// <summary>
	/// Resets both animators to their closed values and marks the door closed. Start and every
	/// SetType call run it, so changing the type also snaps the door shut.
	/// </summary>
	void Init()
    {
        state = State.Idle;
        isSliding = (type == Type.Slide || type == Type.SlideCavity || type == Type.Garage);
        
        float f;
        if (isSliding)
        {
            f = closedSlideRatio;
        }
        else
        {
            f = closedAngle;
        }
        angleAnim = new AnimateValue(f, SetAngleCB);

        IsOpen = false;
        
        handleAnim = new AnimateValue(minHandleAngle, SetHandleAngleCB);
    }

    public void SetType(ArchDoorPrototype type)
    {
        doorPrototype = type;
        SetType(type.type, type.panel1Count, type.panel2Count);
    }

    /// <summary>
    /// Single, SlideCavity and Garage are forced to 1+0 panels and Double to 1+1. Bifold,
    /// BifoldCentral and Slide keep the given counts. It does not rebuild the geometry.
    /// </summary>
    public void SetType(Type doorType, int nPanels1, int nPanels2)
    {
        type = doorType;
        numPanels1 = nPanels1;
        numPanels2 = nPanels2;

        if( type == Type.Single || type == Type.SlideCavity || type == Type.Garage )
        {
            numPanels1 = 1;
            numPanels2 = 0;
        }
        else if( type == Type.Double )
        {
            numPanels1 = 1;
            numPanels2 = 1;
        }

        Init();
    }

    /// <summary>
    /// Models each hinged leaf as a line segment and warns once if any segment crosses one from
    /// another Single or Double door in the room on this door's swing side.
    /// </summary>
    public void CheckDoorIfPossibleIntersect()
    {
        if (type != Type.Single && type != Type.Double)
            return;

        bool intersect = false;
        Vector3 start, end;
        opening.GetWorldEndPoints(out start, out end);

        var pSize = GetDoorSwingDirection() * panelSize;

        // Unit vector toward the hinge end, scaled to one panel width.
        var hingeDir = hingeAtStart ? (start - end).normalized * panelSize : (end - start).normalized * panelSize;

        points.Clear();

        if (type == Door.Type.Single)
        {
            // Single leaf: segment from the point one panel width back from the free end to the
            // point one panel width out from the hinge end along the swing direction.
            if (hingeAtStart)
            {
                points.Add(end + hingeDir);
                points.Add(start + pSize);
            }
            else
            {
                points.Add(start + hingeDir);
                points.Add(end + pSize);
            }
        }
        else if (type == Door.Type.Double)
        {
            // Double doors: one segment straight out from each end along the swing direction.
            points.Add(start);
            points.Add(start + pSize);
            points.Add(end);
            points.Add(end + pSize);
        }

        // The points are already stored at this point, so other doors can test against them even
        // when no wall side is found.
        WallSide theWallSide = opening.wall.GetSide(GetSwingSide());
        if (theWallSide == null)
            return;

        List<Door> doors = theWallSide.room.GetAllDoorsInRoom();

        int count = doors.Count;
        for (int i = 0; i < count; ++i)
        {
            Door otherDoor = doors[i];
            if (otherDoor == this)
                continue;

            // Compares only against doors whose own points are filled, and picks segment pairs by
            // the two types: 1, 2 or 4 tests.
            if (otherDoor.type == Door.Type.Single && otherDoor.points.Count >= 2
                || otherDoor.type == Door.Type.Double && otherDoor.points.Count >= 4)
            {
                if (this.type == Door.Type.Single && otherDoor.type == Door.Type.Single)
                {
                    intersect = Utils.DoLineSegmentsIntersect(points[0], points[1], otherDoor.points[0], otherDoor.points[1]);
                }
                else if (this.type == Door.Type.Single && otherDoor.type == Door.Type.Double)
                {
                    var r1 = Utils.DoLineSegmentsIntersect(points[0], points[1], otherDoor.points[0], otherDoor.points[1]);
                    var r2 = Utils.DoLineSegmentsIntersect(points[0], points[1], otherDoor.points[2], otherDoor.points[3]);
                    intersect = r1 || r2;
                }
                else if (this.type == Door.Type.Double && otherDoor.type == Door.Type.Single)
                {
                    var r1 = Utils.DoLineSegmentsIntersect(points[0], points[1], otherDoor.points[0], otherDoor.points[1]);
                    var r2 = Utils.DoLineSegmentsIntersect(points[2], points[3], otherDoor.points[0], otherDoor.points[1]);
                    intersect = r1 || r2;
                }
                else if (this.type == Door.Type.Double && otherDoor.type == Door.Type.Double)
                {
                    var r1 = Utils.DoLineSegmentsIntersect(points[0], points[1], otherDoor.points[0], otherDoor.points[1]);
                    var r2 = Utils.DoLineSegmentsIntersect(points[2], points[3], otherDoor.points[0], otherDoor.points[1]);
                    var r3 = Utils.DoLineSegmentsIntersect(points[0], points[1], otherDoor.points[2], otherDoor.points[3]);
                    var r4 = Utils.DoLineSegmentsIntersect(points[2], points[3], otherDoor.points[2], otherDoor.points[3]);
                    intersect = r1 || r2 || r3 || r4;
                }
            }

            // Stops at the first overlapping door.
            if (intersect) break;
        }

        // Clearing didNotify lets the next new overlap notify again.
        if (!intersect)
        {
            didNotify = false;
            return;
        }

        if (!didNotify)
        {
            Utils.Notify($"Possible Door Swing Intersection.");
            didNotify = true;
        }
    }

    /// <summary>
    /// Rebuilds all panel geometry from the current type, counts, hinge and swing settings. It is
    /// called again by ChangeDoorStyle and whenever the layout must change.
    /// </summary>
    public void Create()
    {
        opening.IsValid();

        CameraController.self.InformNewOpening(opening);

        // True when the door had children before this rebuild. The current animated angles are
        // then reapplied to the new panels after placement.
        bool handlesDoorAnims = (transform.childCount > 0);

        // Clean up, delete children (except rim)

        for (int ii = transform.childCount - 1; ii >= 0; --ii)
        {
            GameObject child = transform.GetChild(ii).gameObject;
            if (child != wallRim) //keep wallrim
            {
                Utils.DestroyMeshes(child);
                GameObject.DestroyImmediate(child);
            }
        }

        float dThickness = thickness;

		onPositiveSide = (hingeAtStart == swingLeft);

		// A bifold door never keeps a closed angle of exactly zero; zero becomes 1 degree.
		if (type == Type.Bifold || type == Type.BifoldCentral)
        {
            if (closedAngle == 0.0f)
            {
                closedAngle = 1.0f;
            }
        }

        GameObject geomPrefab = null;

        if (!string.IsNullOrEmpty(geomPrefabPath))
        {
            geomPrefab = (GameObject)Resources.Load(geomPrefabPath);
        }
        if (geomPrefab == null)
        {
            geomPrefab = ReadIFC.self.doorGeomPrefab;
            geomPrefabPath = "Doors/" + geomPrefab.name;
        }

        // Calculate dimensions

        float width = opening.endDist - opening.startDist;

        // On a curved wall the opening length is an arc. On the positive side it is rescaled to
        // the hinge radius, one wall thickness out or in depending on curve direction, and it is
        // then converted to a chord. Example: R 5, thickness 0.2, clockwise, width 1.0 gives an
        // arc of 1.04 at radius 5.2, then its chord.
        if (opening.wall.IsCurved())
        {
            float R = opening.wall.GetMainRadius();
            float rHinge = R; // at this radial distance the hinge is affixed
            if (onPositiveSide)
            {
                // Hinge won't be flippable on a curved wall, so base it off the empty opening, which has a discrete setting for being on the positive or negative half of the wall 
                // (presumably due to a windows sill). Negative and positive would be symmetric but for the fact that the base radius is calculated for the outer side of the wall.

                if (opening.wall.IsCurvedClockwise())
                    rHinge = rHinge + opening.wall.thickness;
                else
                    rHinge = rHinge - opening.wall.thickness;

                width *= rHinge / R;
            }

            width = Utils.ArcToChordLength(width, rHinge);
        }

		// x is the width of one panel, y the height, z the thickness. Example: width 1.6 split 2+2
		// gives 0.4 per panel.
		Vector3 panelSpecs = new Vector3(width, opening.top - opening.bottom, dThickness);
		panelSpecs.x /= (float)(numPanels1 + numPanels2);
		this.panelSize = panelSpecs.x;
		// Garage doors slide up, so their slide distance unit is the height.
		if( type == Type.Garage )
        {
			this.panelSize = panelSpecs.y;
		}

		Vector3 localPosition = Vector3.zero;

        // Old Panel entries must go before new ones are added for the rebuilt meshes.
        panelCollection.ClearPanels();

        // Partition panels into two groups to support double doors with opposing hinges,
        // and for sliding doors, partition into sets sliding in opposing directions.
        for ( int ii = 0; ii < 2; ++ii )
        {
            // Each group restarts at the door root. Within a group every panel is parented to the
            // previous one, so moving or rotating a panel carries all later ones, which is how
            // bifolds fold.
            Transform parent = transform;

            // Generate every panel in the current partition.
            int numPanels = (ii == 0) ? numPanels1 : numPanels2;
            bool swingParity = hingeAtStart;
            if ( ii == 1 )
            {
				// Second door always swings the opposite of first.
				swingParity = !swingParity;
            }

            // Alternates per panel (toggled at the end of the loop), so thickness offsets zigzag
            // between the faces.
            bool currHingeSide = onPositiveSide;
            for (int jj = 0; jj < numPanels; ++jj)
            {
                // Create panel transform (controls position/rotation) and sub-object for 
                // 3D geometry (useful for scaling according to other constraints).
                GameObject doorPanel = (GameObject)Instantiate(ReadIFC.self.doorPanelPrefab);
                // Names like PanelA1 and PanelA2 are what GetPanelTransform and SetAngleCB look up
                // through the chain.
                doorPanel.name = GetPanelNamePrefix(ii) + (jj + 1);

                GameObject geom = Instantiate(geomPrefab);
                geom.name = name + " Geom";
                geom.transform.SetParent(doorPanel.transform, false);
                geom.transform.localPosition = Vector3.zero;
                
                // Configure sub-transforms (mesh, handle)
                GameObject doorMesh = geom.transform.GetChild(0).gameObject;
                panelCollection.Add(doorMesh.AddComponent<Panel>());

                Transform handleTransform = geom.transform.Find("Handle");

                // Every panel except the last of its group, and every garage panel, loses all
                // children after the mesh, so only the last panel of each group keeps its handle
                // and extras.
                if ( (jj < (numPanels-1)) || (type == Type.Garage) )
                {
                    // Remove extra geom, but only in parts that actually have
                    // that geom.  (Ex: Garage door has no handle.)
                    for( int i = geom.transform.childCount - 1; i >= 1; --i )
                    {
                        GameObject doorGeomDelete = geom.transform.GetChild(i).gameObject;
                        Utils.DestroyMaterials(doorGeomDelete, true);
                        GameObject.DestroyImmediate(doorGeomDelete);
                    }

                    // Remove handle in all but first panel
                    handleTransform = null;
                }

                if (handleTransform != null)
                {
                    handle = handleTransform;
                }

                // Get mesh bounding box

                Vector3 bbMin, bbMax;
                Utils.GetBBox(doorMesh, out bbMin, out bbMax);
                Vector3 meshCenter = (bbMin + bbMax) * 0.5f;
                Vector3 meshSize = bbMax - bbMin;

                // Calculate relative dimensions and adjust handle, if present

                if (dThickness == 0.0f)
                {
                    dThickness = meshSize.z;
                    panelSpecs.z = dThickness;
                }

				// Scales width and height to fit the panel. Depth is left at 1, so the mesh keeps
				// its own thickness. Example: a 0.9×2.1 mesh for a 0.45×2.1 panel gives (0.5, 1,
				// 1).
				Vector3 panelScale = new Vector3(panelSpecs.x / meshSize.x, panelSpecs.y / meshSize.y, 1.0f);

                /***** Set local position for panel *****/
                localPosition = Vector3.zero;
                // First panel of each group starts at its end of the opening
                if ( jj == 0 )
                {
                    // Sliding doors on the positive side are pushed back by one thickness.
                    if (IsSliding() && onPositiveSide)
                    {
                        localPosition.z = -panelSpecs.z;
                    }

                    // The first panel of group B starts at the far end, at +width, or at −width
                    // when its parity is set.
                    if (ii > 0)
                    {
                        // SECOND door
                        localPosition.x = width;
                        if (swingParity)
                        {
                            localPosition.x = -localPosition.x;
                        }
                    }
                }
                else
                {
                    // successive panels are aligned relative to the previous
                    localPosition.x = panelSpecs.x;
                    if( !swingParity )
                    {
                        localPosition.x = -localPosition.x;
                    }

                    // Offset thickness to prevent z-fighting
                    localPosition.z = panelSpecs.z;
                    if (IsSliding())
                    {
                        if( onPositiveSide )
						{
                            localPosition.z = -localPosition.z;
                        }
                    }
                    else
                    {
                        if (!currHingeSide)
                        {
                            localPosition.z = -localPosition.z;
                        }
                    }
                    
                }

                doorPanel.transform.localPosition = localPosition;
                // SetParent with false keeps localPosition as given, so the offset is relative to
                // the previous panel in the chain.
                doorPanel.transform.SetParent(parent, false);
                parent = doorPanel.transform; // next in chain is a child.


                /***** Set local position for geom *****/
                // With scaling
                localPosition = Vector3.zero;
                // Moves the geometry half a panel away from the panel origin, so the origin
                // becomes the hinge edge, then removes the mesh's own scaled center offset.
                // Example: specs (0.8, 2.0, 0.04) give (0.4, 1.0, 0.02) before the center is
                // subtracted.
                localPosition = panelSpecs * 0.5f;
               
                if (!swingParity)
                {
                    localPosition.x = -localPosition.x;
                }

                if (currHingeSide && !IsSliding())
                {
                    localPosition.z = -localPosition.z;
                }

                if (ii == 0 && jj == 0)
                {
                    localPosition.x -= meshCenter.x * panelScale.x;
                }
                localPosition.y -= meshCenter.y * panelScale.y;
                localPosition.z -= meshCenter.z * panelScale.z;

                geom.transform.localPosition = localPosition;

                // Turning 180° about Y mirrors the leaf for the opposite hinge parity.
                if( swingParity )
                {
					geom.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
				}

                // Apply scale
                Vector3 scale = doorMesh.transform.localScale;
                scale.x *= panelScale.x;
                scale.y *= panelScale.y;
                scale.z *= panelScale.z;
                doorMesh.transform.localScale = scale;

                // Extra
                if( handleTransform != null )
                {
                    localPosition = handleTransform.localPosition;
                    localPosition.x *= panelScale.x;
                    localPosition.y *= panelScale.y;
                    localPosition.z *= panelScale.z;
                    handleTransform.localPosition = localPosition;
                }

                // -1 for mesh
                for (int i = 1; i < geom.transform.childCount; ++i)
                {
                    Transform child = geom.transform.GetChild(i);
                    //make sure its not the hanlde
                    if (child != handleTransform)
                    {
                        //only non handle parts
                        var childBounds = Utils.GetMeshBounds(child.gameObject);
                        Vector3 bboxCenter = childBounds.center;
                        localPosition = child.localPosition;
                        localPosition.x = (localPosition.x + bboxCenter.x) * panelScale.x - bboxCenter.x;
                        localPosition.y = (localPosition.y + bboxCenter.y) * panelScale.y - bboxCenter.y;
                        localPosition.z = (localPosition.z + bboxCenter.z) * panelScale.z - bboxCenter.z;
                        child.localPosition = localPosition;
                    }
                }

                currHingeSide = !currHingeSide;
            }
        }

        // Cavity sliders and central bifolds are centered in the wall and shifted half a door
        // thickness toward the swing side. Other doors sit on the forward face, or the backward
        // face when on the positive side.
        WallAlign windowAlign = WallAlign.ForwardSide;
        float windowAlignOffset = 0.0f;
        if (type == Type.SlideCavity || type == Type.BifoldCentral)
        {
            windowAlign = WallAlign.Centre;
            if (onPositiveSide)
            {
                windowAlignOffset = dThickness / 2.0f;
            }
            else
            {
                windowAlignOffset = -dThickness / 2.0f;
            }
        }
		else if(onPositiveSide)
		{
            windowAlign = WallAlign.BackwardSide;
        }
        opening.PutWindowOrDoorInOpening(windowAlign, windowAlignOffset);

        if (handlesDoorAnims)
        {
            ApplyCurrentAngles();
        }

        // Box collider
        BoxCollider collider = gameObject.GetComponent<BoxCollider>();
        collider.size = new Vector3(width, 0.2f, panelSpecs.z);
        collider.center = new Vector3(width / 2f, 0.1f, panelSpecs.z / 2f + windowAlignOffset);
        if (!hingeAtStart)
        {
            collider.center = new Vector3(-width / 2f, 0.1f, panelSpecs.z / 2f + windowAlignOffset);
        }

        if (onPositiveSide)
        {
            collider.center = new Vector3(collider.center.x, collider.center.y, -collider.center.z);
        }

        // Kinematic and without gravity, so physics never moves the door itself.
        Rigidbody body = gameObject.GetComponent<Rigidbody>();
        if (body == null)
        {
            body = gameObject.AddComponent<Rigidbody>();
        }
        body.isKinematic = true;
        body.useGravity = false;

        panelCollection.DoorData = this;
        panelCollection.SetupPanels(transform);

        ApplyMaterial();

        // Each rebuild rechecks the swing overlap with the new panelSize and hinge.
        CheckDoorIfPossibleIntersect();
    }

    public static string GetPanelNamePrefix( int whichEnd )
    {
        if (whichEnd == 0)
        {
            return "PanelA";
        }
        return "PanelB";
    }

    /// <summary>
    /// Walks the chain: panel 3 of end 0 is root/PanelA1/PanelA2/PanelA3. panelNumber 0 returns the
    /// door root.
    /// </summary>
    public Transform GetPanelTransform(int whichEnd, int panelNumber)
    {
        string pfx = GetPanelNamePrefix(whichEnd);
        Transform res = transform;
        for (int i = 1; i <= panelNumber; i++)
        {
            res = res.Find(pfx + i);
            if (res == null)
                return null;
        }
        return res;
    }

    /// <summary>
    /// Expects the geometry instance to be the panel's first child; Create parents it before
    /// chaining the next panel. Its first child is the mesh.
    /// </summary>
    public GameObject GetPanelGeom( int whichEnd, int panelNumber )
    {
        Transform panel = GetPanelTransform( whichEnd, panelNumber );
        if (panel == null)
            return null;
        Transform res = panel.transform.GetChild(0);
        if (res == null)
            return null;
        return res.GetChild(0).gameObject;
    }

    /// <summary>
    /// Accepts only objects tagged "Door", then scans both groups panel by panel until a lookup
    /// returns null.
    /// </summary>
    public bool IsPanelGeom( GameObject obj )
    {
        if (obj == null || !obj.CompareTag("Door") )
            return false;
        for( int whichEnd = 0; whichEnd < 2; ++whichEnd )
        {
            int i = 1;
            for(;;)
            {
                GameObject panel = GetPanelGeom(whichEnd, i);
                if (panel == null)
                    break;
                if (panel == obj)
                    return true;
                i++;
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the opening's panel material when none is given. It writes material slot 0 of every
    /// panel mesh in both groups.
    /// </summary>
    public void ApplyMaterial(MaterialReference matRef = null)
    {
        if (matRef == null)
            matRef = GetMaterialRef();
        if (matRef == null)
            return;

        for (int whichEnd = 0; whichEnd < 2; ++whichEnd)
        {
            int i = 1;
            for (;;)
            {
                GameObject panel = GetPanelGeom(whichEnd, i);
                if (panel == null)
                    break;
                matRef.ApplyMaterial(panel, 0);
                i++;
            }
        }
    }
    
    public MaterialReference GetMaterialRef()
    {
        return opening.GetMaterialRef(Opening.MaterialIndex.Panel);
    }

    public Material GetMaterial()
    {
        MaterialReference matRef = GetMaterialRef();
        return matRef.GetMaterial();
    }

    /// <summary>
    /// Copies the given reference into the opening's panel reference, then repaints all panels from
    /// it.
    /// </summary>
    public void SetMaterial(MaterialReference matRef)
    {
        if (matRef == null)
            return;

        MaterialReference doorRef = GetMaterialRef();
        if (doorRef == null)
            return;
        doorRef.Set(matRef);
        ApplyMaterial(doorRef);
    }

    /// <summary>
    /// Stores the material in the opening's reference, then goes through the reference overload,
    /// which sets and applies it.
    /// </summary>
    public void SetMaterial(Material material)
    {
        if (material == null)
            return;

        MaterialReference doorRef = GetMaterialRef();
        if (doorRef == null)
            return;
        doorRef.Set(material);
        SetMaterial(doorRef);
    }

    public bool IsSameGeomPrefabPath(string otherGeomPrefabPath)
    {
        return this.geomPrefabPath == otherGeomPrefabPath;
    }

    /// <summary>
    /// Rebuilds only when the path differs. A null path that differs leads Create to load the
    /// default prefab and record its path.
    /// </summary>
    public void ChangeDoorStyle(string newGeomPrefabPath)
    {
        if(IsSameGeomPrefabPath(newGeomPrefabPath))
            return;
        geomPrefabPath = newGeomPrefabPath;
        Create();
    }

    /// <summary>
    /// The state changes only when the animator accepts the target.
    /// </summary>
    public void SetTargetHandleAngle(float angle, float duration)
    {
        if (handleAnim.SetTarget(angle, duration))
        {
            state = State.TurningHandle;
        }
    }

    /// <summary>
    /// Sets IsOpen first and tells the panel collection to open or close, then starts the door
    /// animation.
    /// </summary>
    void ApplyAnimationTargetState( bool isOpen, float targetAngle, float duration )
    {
        this.IsOpen = isOpen;
        if( isOpen )
        {
            panelCollection.Open();
        }
        else
        {
            panelCollection.Close();
        }
        SetTargetAngle(targetAngle, doorDuration);
    }

    // For the menu's benefit
    public void Open()
    {
        SendOpen();

        if (Multiplayer.isConnected)
        {
            PhotonView photonView = this.gameObject.GetComponent<PhotonView>();
            if (photonView != null)
            {
                photonView.RPC("SendOpen", PhotonTargets.Others, null);

                Debug.Log("PUN RPC was called on door " + this.gameObject.name);
            }
        }
    }

    // For the menu's benefit
    public void Close()
    {
        SendClose();

        if (Multiplayer.isConnected)
        {
            PhotonView photonView = this.gameObject.GetComponent<PhotonView>();
            if (photonView != null)
            {
                photonView.RPC("SendClose", PhotonTargets.Others, null);

                Debug.Log("PUN RPC was called on door " + this.gameObject.name);
            }
        }
    }

    // For Speaker Network calls
    [PunRPC]
    public void SendOpen()
    {
        panelCollection.Reset();
        if (isSliding)
        {
            if(angleAnim.mCurrentValue == openSlideRatio)
                return;
            ApplyAnimationTargetState(true, openSlideRatio, doorDuration);
        }
        else
        {
            if (angleAnim.mCurrentValue == openAngle)
                return;

            if (angleAnim.mCurrentValue == closedAngle)
            {
                // closed
                // open handle; the door starts moving once the handle is down
                SetTargetHandleAngle(maxHandleAngle, handleDownDuration);
                return;
            }
            else
            {
                // partial open/closed
                // close handle
                SetTargetHandleAngle(minHandleAngle, handleUpDuration);
            }

            float duration = ComputeDurationFromAngle(DoorOpenAngle);
            ApplyAnimationTargetState(true, DoorOpenAngle, duration);
        }
    }

    // For Speaker Network calls
    [PunRPC]
    public void SendClose()
    {
        panelCollection.Reset();
        if (isSliding)
        {
            if (angleAnim.mCurrentValue == closedSlideRatio)
                return;

            ApplyAnimationTargetState(false, closedSlideRatio, doorDuration);
        }
        else
        {
            if (angleAnim.mCurrentValue == closedAngle)
                return;

            ApplyAnimationTargetState(false, closedAngle, doorDuration);
        }
    }

    /// <summary>
    /// Toggles on IsOpen. Closing also turns auto-open back on, which broadcasts its own RPC.
    /// </summary>
    public void OpenOrClose()
    {
        bool isOpen = false;
		if (IsOpen)
		{
            Close();

            AutoOpenEnabled = true;

            isOpen = false;
		}
		else
		{
            Open();

            isOpen = true;
		}

		if (Multiplayer.isConnected)
		{
			PhotonView photonView = this.gameObject.GetComponent<PhotonView>();
			if (photonView != null)
			{
                if(isOpen)
                    photonView.RPC("SendOpen", PhotonTargets.Others, null);
                else
                    photonView.RPC("SendClose", PhotonTargets.Others, null);

                Debug.Log("PUN RPC was called on door " + this.gameObject.name);
			}
		}
	}
    
    /// <summary>
    /// The setter broadcasts to the other clients. They receive SendAutoOpenEnabled, which writes
    /// the field directly, so the change is not sent back.
    /// </summary>
    [PunRPC]
    public bool AutoOpenEnabled { 
		get { return isAutoOpenEnabled; }
		set { isAutoOpenEnabled = value;

			if (Multiplayer.isConnected)
			{
				PhotonView photonView = this.gameObject.GetComponent<PhotonView>();
				if (photonView != null)
				{
					photonView.RPC("SendAutoOpenEnabled", PhotonTargets.Others, value);

					Debug.Log("PUN RPC was called on door " + this.gameObject.name);
				}
			}
		} 
	}

	// For Speaker Network calls
	[PunRPC]
    public void SendAutoOpenEnabled(bool val)
    {
        isAutoOpenEnabled = val;
	}

    bool IsSliding()
    {
        return (isSliding);
    }

    /// <summary>
    /// Pushes the current animated values into freshly built panels without marking them finished.
    /// </summary>
    void ApplyCurrentAngles()
    {
        SetAngleCB(angleAnim.mCurrentValue, false);
        SetHandleAngleCB(handleAnim.mCurrentValue, false);
    }
    
    /// <summary>
    /// Time proportional to the angle at openAngle per doorDuration: 75° gives 2 s. Abs makes
    /// negative targets take the same time.
    /// </summary>
    float ComputeDurationFromAngle(float targetAngle)
    {
        float degPerSec = openAngle / doorDuration;
        return Mathf.Abs(targetAngle) / degPerSec;
    }

	bool CanFullSwing
	{
		get {
			return (type == Type.Double) || (type == Type.Single);
		}
	}

	const float fullSwingAngle = 175.0f;
	/// <summary>
	/// Single and Double doors open to 175°; every other type uses openAngle.
	/// </summary>
	float DoorOpenAngle
	{
        get
        {
			if (!CanFullSwing)
				return openAngle;
			return fullSwingAngle;
        }
    }

    /// <summary>
    /// Stops the animation where a panel was blocked and finishes the panel state. If the door
    /// counts as closed, it is reopened.
    /// </summary>
    void HandleAngleOnCollision( float angle )
    {
        if(this.angleAnim != null)
        {
            this.angleAnim.mTargetValue = angle;
            this.angleAnim.Cancel();
            panelCollection.DoFinishedState();
            if (IsClose)
            {
                // Except for when we're blocked trying to fully open the door
                Open();
            }
        }
    }

    /// <summary>
    /// Snaps the door at once through SetAngleCB, without the animators, to openAngle (not the full
    /// 175°) or to the open slide ratio. Closing returns to the open position saved before, if
    /// there was one, otherwise snaps to 0. IsOpen is not changed.
    /// </summary>
    public void SetOpenState( bool open )
    {
        if( open )
        {
			prevIsOpen = IsOpen;

			if (type == Type.Bifold || type == Type.BifoldCentral || type == Type.Double || type == Type.Single)
            {
                SetAngleCB(openAngle, true);
            }
            else
            {
                SetAngleCB(openSlideRatio, true);
            }
        }
        else
        {
            if( this.prevIsOpen )
            {
                // Pop back up to the open position that we came from when we last closed before selecting this door.
                // We don't want to clobber our auto-open state.
                SetOpenState(true);
                return;
            }
            SetAngleCB(0.0f, true);
        }
    }
    
    /// <summary>
    /// Callback for angleAnim and direct calls. The value is in degrees for hinged doors and is a
    /// ratio for sliding ones. Group B gets the negated value, and swingLeft flips both groups.
    /// While a panel collides, no panel moves and the collision handler takes over.
    /// </summary>
    public void SetAngleCB(float angle, bool finished)
    {
        float radangle = angle;
        if (finished)
        {
            panelCollection.DoFinishedState();
            if (IsClose)
            {
                panelCollection.Reset();
            }
        }
        if (!panelCollection.HasCollision)
        {
            currentTrackedAngle = angle;
        }
        else
        {
            HandleAngleOnCollision(angle);
            return;
        }

        int whichEnd;
        int whichPanel;

        for (whichEnd = 0; whichEnd < 2; ++whichEnd)
        {
            string prefix = GetPanelNamePrefix(whichEnd);
            if (whichEnd == 0)
            {
                angle = radangle;
            }
            else
            {
                angle = -radangle;
            }
            if (swingLeft)
            {
                angle = -angle;
            }
            Transform cur = transform;
            whichPanel = 1;
            for (;;)
            {
                cur = cur.Find(prefix + whichPanel);
                if (cur == null)
                    break;

                // Because panels are chained, local angles a, −2a, 2a… give absolute angles a, −a,
                // a…, the zigzag of a fold. Example: 30° gives 30, −30, 30.
                if (!isSliding)
                {
                    cur.localEulerAngles = new Vector3(0.0f, angle, 0.0f);

                    if (whichPanel == 1)
                    {
                        // As a central bifold folds, its first panel slides by half a panel times
                        // sin(angle) so the pair stays centered. The sign flips when hingeAtStart
                        // equals swingLeft.
                        if (type == Type.BifoldCentral)
                        {
                            Vector3 p = cur.transform.localPosition;
                            p.z = panelSize / 2.0f * Mathf.Sin( Utils.DegToRad(radangle) );
                            if (hingeAtStart == swingLeft)
                            {
                                p.z = -p.z;
                            }
                            cur.transform.localPosition = p;
                        }
                        angle = angle * 2.0f;
                    }

                    // For next door
                    angle = -angle;
                }
                else
                {
                    // Garage: each panel rises by |ratio| × panelSize, its height, relative to its
                    // parent.
                    if (type == Type.Garage)
                    {
                        // Slide up by setting Y only
                        cur.localPosition = new Vector3(0.0f, Mathf.Abs(angle) * panelSize, 0.0f);
                    }
                    else
                    {
                        // Panel 1 of a plain slider stays put. Each later panel, and a cavity
                        // slider's first panel, gets its base offset plus or minus ratio ×
                        // panelSize. Example: panelSize 0.9 and ratio 0.9 turn a base of 0.9 into
                        // 1.71 or 0.09. At ratio 0 the base matches Create's placement.
                        if (whichPanel > 1 || type == Type.SlideCavity)
                        {
                            Vector3 v = cur.transform.localPosition;
                            v.x = (whichPanel == 1) ? 0.0f : panelSize;
                            if (hingeAtStart == (whichEnd == 1))
                            {
                                v.x = -v.x;
                            }

                            if (hingeAtStart == swingLeft)
                            {
                                v.x += angle * panelSize;
                            }
                            else
                            {
                                v.x = v.x - angle * panelSize;
                            }
                            cur.transform.localPosition = v;
                        }
                    }
                }
                whichPanel++;
            }
        }
    }

    /// <summary>
    /// Rotates the handle about its local Z. When a handle turn finishes in TurningHandle, the
    /// handle starts back and the door starts opening to DoorOpenAngle. That door target is set
    /// after the handle target, so once accepted the state is MovingDoor and the return of the
    /// handle does not trigger this again.
    /// </summary>
    void SetHandleAngleCB(float angle, bool finished)
    {
        if (handle != null)
        {
            handle.localEulerAngles = new Vector3(0.0f, 0.0f, -angle);
        }

        if (finished && state == State.TurningHandle)
        {
            SetTargetHandleAngle(minHandleAngle, handleUpDuration);

            angleAnim.UpdateCurrentValue(0.0f);

            float duration = ComputeDurationFromAngle(DoorOpenAngle);
            ApplyAnimationTargetState(true, DoorOpenAngle, duration);
        }
    }

    /// <summary>
    /// True when onPositiveSide and swingLeft differ.
    /// </summary>
    public bool DrawInOppositeDirection()
    {
        return (!onPositiveSide && swingLeft) || (onPositiveSide && !swingLeft);
    }

    /// <summary>
    /// Cancels any running motion and restarts from the last angle applied without collision, so a
    /// reversal mid-swing continues from where the panels are.
    /// </summary>
    void SetTargetAngle(float angle, float duration)
    {
        angleAnim.Cancel();
        angleAnim.UpdateCurrentValue(currentTrackedAngle);

        if (angleAnim.SetTarget(angle, duration))
        {
            state = State.MovingDoor;
        }
    }

	public int GetPanelCount()
	{
        return GetComponentsInChildren<Panel>().Length;
	}

    /// <summary>
    /// True whenever group B has panels, which includes Double doors.
    /// </summary>
    public bool IsTwoWaySliding()
    {
        if (numPanels2 > 0)
            return true;

        return false;
    }

    /// <summary>
    /// The handle moves per frame; the door angle moves per physics step in FixedUpdate.
    /// </summary>
    void Update()
    {
        handleAnim.Update();
    }

    private void FixedUpdate()
    {
        angleAnim.Update();
    }

    /// <summary>
    /// Height in world space of the first MeshRenderer's bounds only; 0 with no renderers.
    /// </summary>
    public float GetHeight()
    {
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        if (renderers != null && renderers.Length > 0)
        {
            return renderers[0].bounds.max.y - renderers[0].bounds.min.y;
        }

        return 0.0f;
    }

    void OnDestroy()
    {
        Utils.DestroyHierarchyMaterials(this.gameObject);
        SceneTrackers.DestroyDoor(this);
    }

    /// <summary>
    /// Writes nothing after logging when there is no opening. The field order must match Read.
    /// </summary>
    public void Write(ApexFormat io, short flags = 2048)
    {
        if( this.opening == null )
        {
            Utils.LogError("Door.Write(): null opening");
            return;
        }

		io.WriteObjectHeader(Token.Door, flags, gameObject);

        this.opening.Write(io);
        io.WriteInt( (int)this.numPanels1 );
        io.WriteInt( (int)this.numPanels2 );
        io.WriteFloat(this.thickness);
        io.WriteBool(this.swingLeft);
        io.WriteBool(this.hingeAtStart);
        io.WriteInt( (int)this.type );
        io.WriteString(this.geomPrefabPath);
    }

    /// <summary>
    /// With flag bit 2048, a new door root is instantiated under the current wall with the saved
    /// network id. Without it, the object comes from the header. The result is null when no Door
    /// component is found.
    /// </summary>
    static public GameObject Read( ApexFormat io, short flags = 2048 )
    {
        if( Utils.HasBit(flags, 2048) && io.wall == null )
        {
            Utils.LogError("Door.Read(): not called within a Token.CurrentWall group");
        }

        // Base
        string objName;
        int netId;
        GameObject go = io.ReadObjectHeader(flags, out objName, out netId);

        if (Utils.HasBit(flags, 2048) && io.wall != null )
        {
            Transform parent = io.wall.transform;
            go = Multiplayer.Instantiate(ReadIFC.self.doorRootPrefab, objName, parent);
            Multiplayer.SetNetId(go, netId);
        }

        Door door = null;
        if( go != null )
        {
            door = go.GetComponent<Door>();
        }

        if (door == null)
        {
            return null;
        }

        Opening.Read(io, flags, door);
        door.numPanels1 = io.ReadInt("numPanels1");
        door.numPanels2 = io.ReadInt("numPanels2");
        door.thickness = io.ReadFloat("thickness");
        door.swingLeft = io.ReadBool("swingLeft");
        door.hingeAtStart = io.ReadBool("hingeAtStart");
        // SetType reruns Init and forces the panel counts for the stored type. ChangeDoorStyle
        // then rebuilds only if the saved path differs from the current one.
        door.SetType((Type)io.ReadInt("type"), door.numPanels1, door.numPanels2);
        door.ChangeDoorStyle(io.ReadString("style")); // Can be null, which is fine

        return go;
    }

    /// <summary>
    /// Editor gizmo: a red line two units long from the opening center, at right angles to the
    /// opening, since (v.z, 0, −v.x) turns v by 90° in the horizontal plane.
    /// </summary>
    void OnDrawGizmos()
    {
        if (opening != null)
        {
            Vector3 s, e;
            opening.GetWorldEndPoints(out s, out e);

            Vector3 c = opening.GetCenter();
            Vector3 v = (e - s).normalized;
            v = new Vector3(v.z, 0.0f, -v.x);

            const float breadth = 2.0f;
            Vector3 argh = v * breadth + c;
            argh.y = c.y;

            Gizmos.color = Color.red;
            Gizmos.DrawLine(c, argh);
        }
    }
}
