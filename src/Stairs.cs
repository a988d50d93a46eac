/*
 * Builds the meshes of a flight of stairs, and the outlines other systems need, from the size held
 * by the ObjectInfo two levels up the hierarchy, and keeps the heights of chained flights
 * consistent. Changes to type, curvature, direction or position call RequestUpdateHeights, which
 * queues the flight in a static list and asks the ObjectInfo for a geometry update.
 * ApplyGeometryUpdate later empties that queue: it walks each queued flight's chain through its
 * snap sockets, gives each flight a base height and a rise in proportion to its run, and then
 * rebuilds the step, riser and support meshes and a combined collider. Materials, risers, support,
 * under type and width pass to connected flights through InheritPropertiesFrom, and new flights
 * copy them from the last two selected flights.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.AreaModule;

// A flight of stairs placed as an object (its ObjectInfo holds the size: x along the run, y the rise, z the
// width). The flight runs along its curve from the bottom (-x) to the top (+x); a curved flight turns about the
// curve's arc centre. Flights and winders snapped end to end share the rise of their storey, each taking
// the part of it that its run is of the whole. The steps, risers and supports are built as meshes under it.
public class Stairs : BaseObject, ISpecialSelectionObject, ISelectionObject, ISnappableDynamicObject, ICurveUser
{
	/// <summary>
	/// Indexes materialRefs and picks the part object; Count (3) sizes the array, and Default (-1)
	/// maps to no part and no reference.
	/// </summary>
	public enum MaterialIndex { Step = 0, Riser, Support, Count, Default = -1 }

	/// <summary>
	/// Upper bound on a riser used to count steps: a rise of 2.5 gives 2.5 / 0.19 ≈ 13.16, so 14
	/// steps.
	/// </summary>
	const float maxRiserHeight = 0.19f;
	/// <summary>
	/// The underside of each tread is drawn this far below its top, and the supports stop there.
	/// </summary>
	const float treadThickness = 0.04f;
	const float riserThickness = 0.02f;
	/// <summary>
	/// Width of each stringer built by the UnderSides and UnderCentral supports.
	/// </summary>
	const float stringerWidth = 0.05f;

	public StairType type = StairType.Normal;
	public bool hasStepAtTop = true;
	public StairSupport supportType = StairSupport.Boxed;
	public UnderStairs underType = UnderStairs.Steps;
	public bool hasRisers = true;
	public MaterialReference[] materialRefs;
	public Curve curve;
	/// <summary>
	/// Only its presence matters here: OnMoved then asks for a geometry update.
	/// </summary>
	public DownStairHoles ceilingHole;

	// Height of the bottom of this flight above its storey's floor.
	public float baseHeight { get; private set; }

	GameObject stepObj;
	GameObject riserObj;
	GameObject supportObj;
	GameObject _selectionPropertyGO;
	AreaMesh _areaMesh;

	/// <summary>
	/// Flights whose heights wait for ApplyAllHeightUpdates; the list is static, so one pass serves
	/// every flight.
	/// </summary>
	static readonly List<Stairs> heightUpdates = new List<Stairs>();
	/// <summary>
	/// The last two flights selected; InheritProperties copies from these before searching for the
	/// nearest flight.
	/// </summary>
	static Stairs lastSelectedStairs;
	static Stairs prevSelectedStairs;

	public Stairs()
	{
		curve = new Curve(this, DefineCurveUsing.Radius);
	}

	void Awake()
	{
		Init();
		// Registered with SceneTrackers here and removed in OnDestroy, so the element property
		// finds this flight in between.
		SceneTrackers.CreateStairs(this);
	}

	void OnDestroy()
	{
		// Taken out of the queue so that a destroyed flight is not processed; the loop also skips
		// entries that compare equal to null.
		heightUpdates.Remove(this);
		SceneTrackers.DestroyStair(this);
	}

	public void Init()
	{
		// stepObj is set only below, so a second call returns here; ApplyGeometryUpdate calls Init
		// again when the parts are gone.
		if (stepObj != null)
			return;

		materialRefs = MaterialReference.CreateArray((int)MaterialIndex.Count);
		// The support material starts from ReadIFC's stairSupportMaterial when one is set.
		if (ReadIFC.self != null && ReadIFC.self.stairSupportMaterial != null)
			GetMaterialRef(MaterialIndex.Support).Set(BasicMaterial.Find(ReadIFC.self.stairSupportMaterial));

		// Existing children are removed first, so the three part objects are the only children the
		// meshes go to.
		Utils.DestroyChildren(transform);
		stepObj = Utils.CreateEmptyMeshObject("Steps", null, transform);
		riserObj = Utils.CreateEmptyMeshObject("Risers", null, transform);
		supportObj = Utils.CreateEmptyMeshObject("Support", null, transform);
		stepObj.tag = "StairPart";
		riserObj.tag = "StairPart";
		supportObj.tag = "StairPart";

		// The collider is added once; ApplyGeometryUpdate gives it a new mesh on every rebuild.
		if (GetComponent<MeshCollider>() == null)
			gameObject.AddComponent<MeshCollider>();

		ApplyAllMaterials();
		RequestGeometryUpdate();

		// Register with the 2D views
		if (CameraController.self != null)
			CameraController.self.InformNewStairs(this);
	}

	//================================
	// Links
	//================================
	public ObjectInfo GetObjectInfo()
	{
		// this == null catches a destroyed component; without an ObjectInfo grandparent, most
		// methods below do nothing or use defaults.
		if (this == null || transform.parent == null || transform.parent.parent == null)
			return null;
		return transform.parent.parent.GetComponent<ObjectInfo>();
	}

	public GameObject GetRootObject()
	{
		ObjectInfo info = GetObjectInfo();
		return info != null ? info.gameObject : gameObject;
	}

	public Storey GetStorey()
	{
		ObjectInfo info = GetObjectInfo();
		if (info != null && info.storey != null)
			return info.storey;
		// Without a storey on the ObjectInfo, the camera controller looks it up from the root
		// object.
		return CameraController.self.GetStorey(GetRootObject());
	}

	public SnapShape GetSnapShape()
	{
		ObjectInfo info = GetObjectInfo();
		return info != null ? info.snapShape : null;
	}

	// The bottom of the flight is its left (-x) end, the top its right end.
	public SnapSocket GetBottomSocket()
	{
		SnapShape shape = GetSnapShape();
		return shape != null ? shape.GetLeftSocket() : null;
	}

	public SnapSocket GetTopSocket()
	{
		SnapShape shape = GetSnapShape();
		return shape != null ? shape.GetRightSocket() : null;
	}

	public SceneElement element
	{
		get { return SceneTrackers.GetStairs(this); }
	}

	public MeshCollider GetCollider()
	{
		return GetComponent<MeshCollider>();
	}

	public AreaMesh areaMesh
	{
		get
		{
			if (_areaMesh == null)
			{
				ObjectInfo info = GetObjectInfo();
				GameObject go = info != null ? info.gameObject : gameObject;
				// Created on first use on the ObjectInfo's object and cached in _areaMesh.
				_areaMesh = AreaMesh.AddOrGet(go).SetDependency(new StairAreaMesh { stairs = this });
			}
			return _areaMesh;
		}
	}

	public AreaMesh holeMesh
	{
		get { return MainSystem.areaGroups.GetOrAddHole(this); }
	}

	//================================
	// Type and shape
	//================================
	public bool IsWinder()
	{
		return type == StairType.Winder || type == StairType.SquareWinder;
	}

	// Landings and winders join two flights; they only snap to other joiners' flights.
	public bool IsJoiner()
	{
		return type == StairType.Landing || IsWinder();
	}

	public bool WasAutoCreated()
	{
		ObjectInfo info = GetObjectInfo();
		return info != null && info.HasBit(ObjectFlags.AutoCreated);
	}

	public void SetType(StairType newType)
	{
		type = newType;
		// SquareWinder gets a cornered curve, and Normal and Landing an unmodified one; Winder
		// keeps its current curve.
		if (type == StairType.SquareWinder)
			curve.SetCornered();
		else if (type == StairType.Normal || type == StairType.Landing)
			curve.SetUnmodified();
		RequestUpdateHeights();
	}

	public float radius { get { return curve.radius; } }
	public bool arcClockwise { get { return curve.arcClockwise; } }

	// radius <= 0 makes a straight flight.
	public void SetCurvature(float newRadius, bool clockwise)
	{
		// A radius of 0 or less is stored as -1, a straight flight: SetCurvature(0, true) and
		// SetCurvature(-3, false) both straighten it.
		curve.radius = newRadius > 0f ? newRadius : -1f;
		curve.arcClockwise = clockwise;
		SyncCurveCentre();
		RequestUpdateHeights();
	}

	// Keeps the arc centre of a curved flight on the side it turns to, at its radius from both ends of the run.
	void SyncCurveCentre()
	{
		if (!curve.IsCurved())
			return;
		float half = GetCurveEnd().x;
		float r = curve.radius;
		// h is the distance from the chord's midpoint to the centre: a run of 4 (half 2) with
		// radius 2.5 gives h = √(6.25 − 4) = 1.5. A radius shorter than half the run clamps h to
		// 0, which puts the centre at the midpoint.
		float h = Mathf.Sqrt(Mathf.Max(0f, r * r - half * half));
		// A clockwise flight has its centre on the -z side and a counterclockwise one on +z.
		Vector3 centre = new Vector3(0f, 0f, curve.arcClockwise ? -h : h);
		if (curve.arcCentre != centre)
			curve.arcCentre = centre;
	}

	public void SetCurveUnmodified()
	{
		curve.SetUnmodified();
		RequestGeometryUpdate();
	}

	public void SetCornered()
	{
		curve.SetCornered();
		RequestGeometryUpdate();
	}

	// Turns the flight round, so that it climbs the other way over the same ground.
	public void Reverse()
	{
		ObjectInfo info = GetObjectInfo();
		Transform t = info != null ? info.transform : transform;
		// The world point of the local origin is recorded before the turn, and the transform is
		// shifted by any difference afterwards, so the flight turns in place about that point.
		Vector3 centre = t.TransformPoint(Vector3.zero);
		t.Rotate(new Vector3(0f, 180f, 0f));
		t.position += centre - t.TransformPoint(Vector3.zero);
		if (curve.IsCurved())
		{
			// Climbing a reversed curved flight turns the other way, so the arc direction flips
			// and the centre is moved to the other side.
			curve.arcClockwise = !curve.arcClockwise;
			SyncCurveCentre();
		}
		RequestUpdateHeights();
	}

	public static void ReverseSelected()
	{
		GameObject selected = CameraController.self.selectedObj;
		Stairs stairs = CameraController.GetStairs(selected);
		if (stairs == null)
			return;
		// The undo state is recorded on the root object before the reversal changes it.
		UndoAction.Add(UndoType.ChangeStairs, stairs.GetRootObject());
		stairs.Reverse();
	}

	//================================
	// Heights
	//================================
	float StoreyRise()
	{
		Storey storey = GetStorey();
		// Rise of a storey is its ceiling height plus floor thickness, with a thickness of 0.1
		// when ReadIFC is missing: a ceiling of 2.4 gives 2.5.
		float ceilingToFloor = ReadIFC.self != null ? ReadIFC.self.ceilingToFloor : 0.1f;
		float ceiling = storey != null ? storey.GetCeilingHeight() : Storey.defaultCeilingHeight;
		return ceiling + ceilingToFloor;
	}

	public int stepCount
	{
		get
		{
			ObjectInfo info = GetObjectInfo();
			float rise = info != null ? info.dimensions.y : StoreyRise();
			// The 0.001 keeps a rise that is an exact multiple of the riser height from rounding
			// up one step, and Max keeps at least one step.
			int count = Mathf.Max(1, Mathf.CeilToInt(rise / maxRiserHeight - 0.001f));
			// Without a step at the top, the floor above acts as the last step: 14 steps become
			// 13.
			return hasStepAtTop ? count : Mathf.Max(1, count - 1);
		}
	}

	// Where (as ratios along the curve) the flight passes the ceiling line less head room, so that the floor
	// above needs a hole over it.
	public float holeStartRatio
	{
		get
		{
			ObjectInfo info = GetObjectInfo();
			// Without a size or a positive rise, the ratio is 1, which gives no hole.
			if (info == null || info.dimensions.y <= 0f)
				return 1f;
			Storey storey = GetStorey();
			float ceiling = storey != null ? storey.GetCeilingHeight() : Storey.defaultCeilingHeight;
			float headHeight = ReadIFC.self != null ? ReadIFC.self.stairHeadHeight : 2f;
			float top = baseHeight + info.dimensions.y;
			float clearLine = ceiling - headHeight;
			if (top <= clearLine)
				return 1f;
			// Ceiling 2.4 with head height 2 gives a clear line of 0.4; a flight from 0 rising 2.5
			// passes it at 0.4 / 2.5 = 0.16 of its run.
			return Mathf.Clamp01((clearLine - baseHeight) / info.dimensions.y);
		}
	}

	// Where the flight reaches the floor above (its top, unless it would rise past that floor).
	public float holeEndRatio
	{
		get
		{
			ObjectInfo info = GetObjectInfo();
			if (info == null || info.dimensions.y <= 0f)
				return 1f;
			// StoreyRise 2.5 with base 0 and rise 2.5 gives 1; the lower of two chained flights
			// (rise 1.25) gives 2, clamped to 1.
			return Mathf.Clamp01((StoreyRise() - baseHeight) / info.dimensions.y);
		}
	}

	public int visibleStepCountOnHole
	{
		get
		{
			// 14 steps over ratios 0.16 to 1 gives ceil(14 × 0.84 − 0.001) = ceil(11.759) = 12
			// steps.
			int count = Mathf.CeilToInt(stepCount * (holeEndRatio - holeStartRatio) - 0.001f);
			return Mathf.Max(1, count);
		}
	}

	public void RequestUpdateHeights()
	{
		// The Contains test queues a flight only once, however many changes ask for it.
		if (!heightUpdates.Contains(this))
			heightUpdates.Add(this);
		RequestGeometryUpdate();
	}

	public static void ApplyAllHeightUpdates()
	{
		// Flights already handled as part of another flight's chain are not walked again in the
		// same pass.
		var done = new HashSet<Stairs>();
		for (int i = 0; i < heightUpdates.Count; i++)
		{
			Stairs stairs = heightUpdates[i];
			if (stairs == null || done.Contains(stairs))
				continue;
			foreach (Stairs s in stairs.UpdateHeightsOfChain())
				done.Add(s);
		}
		// The loop reads Count on every pass, so flights queued while it runs are also handled
		// before the clear.
		heightUpdates.Clear();
	}

	Stairs NextInChain(bool upwards)
	{
		SnapSocket socket = upwards ? GetTopSocket() : GetBottomSocket();
		if (socket == null || socket.junction == null)
			return null;
		// Returns the first other flight found at the junction; sockets of shapes that are not
		// stairs are passed over.
		foreach (SnapSocket other in socket.junction.sockets)
		{
			if (other == null || other == socket || other.snapShape == null)
				continue;
			Stairs stairs = other.snapShape.GetStairs();
			if (stairs != null && stairs != this)
				return stairs;
		}
		return null;
	}

	// Shares the storey's rise between the flights snapped end to end with this one, bottom first.
	List<Stairs> UpdateHeightsOfChain()
	{
		var chain = new List<Stairs>();
		Stairs bottom = this;
		var seen = new HashSet<Stairs> { this };
		Stairs prev;
		// Walks down to the lowest flight; seen stops the walk when the chain loops back, as a
		// closed ring of flights would.
		while ((prev = bottom.NextInChain(false)) != null && !seen.Contains(prev))
		{
			seen.Add(prev);
			bottom = prev;
		}
		seen.Clear();
		// Walks up from the bottom, so chain holds the flights in climbing order and base heights
		// grow along it.
		for (Stairs s = bottom; s != null && !seen.Contains(s); s = s.NextInChain(true))
		{
			seen.Add(s);
			chain.Add(s);
		}

		float total = 0f;
		foreach (Stairs s in chain)
			total += Mathf.Max(0.001f, s.RunLength());
		float rise = StoreyRise();
		float height = 0f;
		foreach (Stairs s in chain)
		{
			ObjectInfo info = s.GetObjectInfo();
			// Rise 2.5 over runs of 3 and 2 gives a total of 5, shares of 1.5 and 1.0, and base
			// heights of 0 and 1.5.
			float share = rise * Mathf.Max(0.001f, s.RunLength()) / total;
			s.baseHeight = height;
			height += share;
			// The size is set only when the share differs by more than 0.001, so unchanged flights
			// are not resized.
			if (info != null && !Utils.AlmostEqual(info.dimensions.y, share, 0.001f))
			{
				Vector3 size = info.dimensions;
				size.y = share;
				info.SetSize(size, false);
			}
			s.RequestGeometryUpdate();
		}
		return chain;
	}

	float RunLength()
	{
		ObjectInfo info = GetObjectInfo();
		if (info == null)
			return 0f;
		// A curved flight uses its arc length and a straight one its x size, so winders and
		// straight flights share the rise fairly.
		return curve.IsCurved() ? Mathf.Abs(curve.ArcLength()) : info.dimensions.x;
	}

	public void OnMoved()
	{
		if (ceilingHole != null)
			RequestGeometryUpdate();
		RequestUpdateHeights();
	}

	//================================
	// Outlines
	//================================
	Vector3[] LocalOutline(float startRatio, float endRatio, int segments)
	{
		ObjectInfo info = GetObjectInfo();
		if (info == null)
			return null;
		// The centre is synced first so the outline follows the current run length and radius.
		SyncCurveCentre();
		float halfWidth = info.dimensions.z / 2;
		var near = new List<Vector3>();
		var far = new List<Vector3>();
		segments = Mathf.Max(1, segments);
		for (int i = 0; i <= segments; i++)
		{
			float ratio = Mathf.Lerp(startRatio, endRatio, (float)i / segments);
			near.Add(curve.GetPtAtRatio(ratio, -halfWidth, true));
			far.Add(curve.GetPtAtRatio(ratio, halfWidth, true));
		}
		// The near side runs from start to end and the far side back again, closing the polygon: 2
		// segments give 3 + 3 = 6 points.
		far.Reverse();
		near.AddRange(far);
		return near.ToArray();
	}

	// Hole the flight needs in the floor above (local points, at height y).
	public Vector3[] GetCeilingHole(float y = 0f)
	{
		float start = holeStartRatio;
		// When the flight never passes the clear line, both ratios are 1 and no hole is needed.
		if (start >= holeEndRatio - 0.001f)
			return null;
		// One segment per visible step lets the hole of a curved flight follow its curve.
		Vector3[] pts = LocalOutline(start, holeEndRatio, visibleStepCountOnHole);
		if (pts == null)
			return null;
		for (int i = 0; i < pts.Length; i++)
			pts[i].y = y;
		return pts;
	}

	// Ground the flight covers, in world space.
	public Vector3[] GetTopViewPolygon()
	{
		Vector3[] pts = LocalOutline(0f, 1f, stepCount);
		if (pts == null)
			return null;
		// Outline points are local to the flight, so they are converted to world space with its
		// own transform.
		for (int i = 0; i < pts.Length; i++)
			pts[i] = transform.TransformPoint(pts[i]);
		return pts;
	}

	public Vector3[] GetFloorHole()
	{
		Vector3[] pts = GetTopViewPolygon();
		// An empty array instead of null when the flight has no ObjectInfo.
		if (pts == null)
			return new Vector3[0];
		for (int i = 0; i < pts.Length; i++)
			pts[i].y = 0f;
		return pts;
	}

	//================================
	// Materials
	//================================
	public MaterialIndex GetMaterialIndex(GameObject obj)
	{
		if (obj == riserObj) return MaterialIndex.Riser;
		if (obj == supportObj) return MaterialIndex.Support;
		// Any other object, null included, counts as the steps.
		return MaterialIndex.Step;
	}

	public GameObject GetObject(MaterialIndex materialIndex)
	{
		switch (materialIndex)
		{
			case MaterialIndex.Step: return stepObj;
			case MaterialIndex.Riser: return riserObj;
			case MaterialIndex.Support: return supportObj;
			default: return null;
		}
	}

	public MaterialReference GetMaterialRef(MaterialIndex materialIndex)
	{
		int idx = (int)materialIndex;
		// Default (-1), or a call before Init has made the array, gives null.
		if (materialRefs == null || idx < 0 || idx >= materialRefs.Length)
			return null;
		return materialRefs[idx];
	}

	public void ApplyMaterial(MaterialIndex materialIndex)
	{
		MaterialReference matRef = GetMaterialRef(materialIndex);
		GameObject obj = GetObject(materialIndex);
		if (matRef != null && obj != null)
			matRef.ApplyMaterial(obj, 0);
	}

	public void ApplyAllMaterials()
	{
		for (int i = 0; i < (int)MaterialIndex.Count; i++)
			ApplyMaterial((MaterialIndex)i);
	}

	public void CopyAllMaterialsFrom(Stairs from)
	{
		// Copies up to the shorter of the two arrays.
		for (int i = 0; i < materialRefs.Length && i < from.materialRefs.Length; i++)
			materialRefs[i].Set(from.materialRefs[i]);
		ApplyAllMaterials();
	}

	void SetMaterial(MaterialIndex materialIndex, MaterialVariant matVariant, bool applyToConnected)
	{
		GetMaterialRef(materialIndex).Set(matVariant);
		ApplyMaterial(materialIndex);
		// Connected flights take the new material through InheritPropertiesFrom, which also copies
		// the other shared properties.
		if (applyToConnected)
			SendPropertiesToConnectedObjects();
	}

	public void SetStepMaterial(MaterialVariant matVariant, bool applyToConnected = true)
	{
		SetMaterial(MaterialIndex.Step, matVariant, applyToConnected);
	}

	public void SetRiserMaterial(MaterialVariant matVariant, bool applyToConnected = true)
	{
		SetMaterial(MaterialIndex.Riser, matVariant, applyToConnected);
	}

	public void SetSupportMaterial(MaterialVariant matVariant, bool applyToConnected = true)
	{
		SetMaterial(MaterialIndex.Support, matVariant, applyToConnected);
	}

	//================================
	// Geometry
	//================================
	public void RequestGeometryUpdate()
	{
		ObjectInfo info = GetObjectInfo();
		if (info != null)
			info.RequestGeometryUpdate();
	}

	public void ApplyGeometryUpdate()
	{
		ObjectInfo info = GetObjectInfo();
		if (info == null)
			return;
		// Pending heights are applied first so the meshes use the new base height and rise; this
		// empties the whole queue, not only this flight's chain.
		if (heightUpdates.Contains(this))
			ApplyAllHeightUpdates();
		// The flag is cleared before building, so meshes are rebuilt only when something asked for
		// it since the last build.
		if (!info.HasBit(ObjectFlags.NeedGeometry))
			return;
		info.ClearBit(ObjectFlags.NeedGeometry);

		if (stepObj == null)
			Init();

		// Local y is forced to 0 because the height of the flight is built into the meshes through
		// baseHeight.
		Vector3 pos = transform.localPosition;
		pos.y = 0f;
		transform.localPosition = pos;

		if (info.snapShape != null)
		{
			info.snapShape.UpdateRect();
			MainSystem.shared.InformFor2DRefresh(info.gameObject);
		}

		BuildMeshes(info.dimensions);

		// The whole flight takes taps: steps, risers and support together.
		MeshCollider collider = GetCollider();
		if (collider != null)
		{
			GameObject[] parts = { stepObj, riserObj, supportObj };
			var combine = new CombineInstance[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				combine[i] = new CombineInstance { mesh = Utils.GetObjectMesh(parts[i]), transform = Matrix4x4.identity };
			var mesh = new Mesh();
			// The three parts go into one merged mesh, so a tap on any part hits this one
			// collider; a new mesh is made on each rebuild.
			mesh.CombineMeshes(combine, true, true);
			collider.sharedMesh = mesh;
		}

		info.UpdateHoles();

		GameObject go = info.gameObject;
		// A highlighted flight gets its highlight redone, so the overlays match the new meshes.
		if (CameraController.sceneHighlighter != null && CameraController.sceneHighlighter.IsObjectHighlighted(go))
			CameraController.sceneHighlighter.UpdateHighlight(go);
	}

	void BuildMeshes(Vector3 dims)
	{
		var stepVerts = new List<Vector3>(); var stepNorms = new List<Vector3>(); var stepUVs = new List<Vector2>(); var stepTris = new List<int>();
		var riserVerts = new List<Vector3>(); var riserNorms = new List<Vector3>(); var riserUVs = new List<Vector2>(); var riserTris = new List<int>();
		var supVerts = new List<Vector3>(); var supNorms = new List<Vector3>(); var supUVs = new List<Vector2>(); var supTris = new List<int>();

		SyncCurveCentre();
		int count = stepCount;
		float halfWidth = dims.z / 2;
		// A rise of 2.5 over 14 steps gives risers of about 0.179; without a top step, 13 steps
		// share 14 risers, so the last one ends a riser below the top.
		float stepRise = dims.y / Mathf.Max(1, hasStepAtTop ? count : count + 1);

		for (int i = 0; i < count; i++)
		{
			float r0 = (float)i / count;
			float r1 = (float)(i + 1) / count;
			// Step i reaches i + 1 risers above the flight's base, so the top of the first step is
			// one riser up.
			float top = baseHeight + stepRise * (i + 1);
			float bottom = top - stepRise;

			// a and b are the near edge (-halfWidth) at the step's start and end, and c and d the
			// far edge at its end and start.
			Vector3 a = curve.GetPtAtRatio(r0, -halfWidth, true);
			Vector3 b = curve.GetPtAtRatio(r1, -halfWidth, true);
			Vector3 c = curve.GetPtAtRatio(r1, halfWidth, true);
			Vector3 d = curve.GetPtAtRatio(r0, halfWidth, true);

			// Tread
			AddQuad(stepVerts, stepNorms, stepUVs, stepTris, At(a, top), At(d, top), At(c, top), At(b, top), Vector3.up);
			AddQuad(stepVerts, stepNorms, stepUVs, stepTris, At(a, top - treadThickness), At(b, top - treadThickness), At(c, top - treadThickness), At(d, top - treadThickness), Vector3.down);

			// Riser at the front of the step
			if (hasRisers)
			{
				// The riser stands on the step's start edge from a to d and faces back down the
				// run.
				Vector3 front = -curve.GetDirection(a, true);
				AddQuad(riserVerts, riserNorms, riserUVs, riserTris, At(a, bottom), At(a, top), At(d, top), At(d, bottom), front);
			}

			// Support under the step
			float supportBottom = underType == UnderStairs.ToFloor ? baseHeight : Mathf.Max(baseHeight, bottom - stepRise);
			if (underType == UnderStairs.Smooth)
				supportBottom = Mathf.Max(baseHeight, baseHeight + (dims.y * r0) - 2 * stepRise);
			switch (supportType)
			{
				case StairSupport.Boxed:
					// Boxed adds a near side face, a far side face and a bottom face for each
					// step.
					AddQuad(supVerts, supNorms, supUVs, supTris, At(a, supportBottom), At(b, supportBottom), At(b, top - treadThickness), At(a, top - treadThickness), Side(a, b, false));
					AddQuad(supVerts, supNorms, supUVs, supTris, At(d, top - treadThickness), At(c, top - treadThickness), At(c, supportBottom), At(d, supportBottom), Side(d, c, true));
					AddQuad(supVerts, supNorms, supUVs, supTris, At(a, supportBottom), At(d, supportBottom), At(c, supportBottom), At(b, supportBottom), Vector3.down);
					break;
				case StairSupport.UnderSides:
					// Each stringer is inset by half its width, so its outer face lies on the edge
					// of the flight.
					AddStringer(supVerts, supNorms, supUVs, supTris, r0, r1, -halfWidth + stringerWidth / 2, supportBottom, top - treadThickness);
					AddStringer(supVerts, supNorms, supUVs, supTris, r0, r1, halfWidth - stringerWidth / 2, supportBottom, top - treadThickness);
					break;
				case StairSupport.UnderCentral:
					AddStringer(supVerts, supNorms, supUVs, supTris, r0, r1, 0f, supportBottom, top - treadThickness);
					break;
			}
		}

		SetMesh(stepObj, stepVerts, stepNorms, stepUVs, stepTris, "Steps");
		SetMesh(riserObj, riserVerts, riserNorms, riserUVs, riserTris, "Risers");
		SetMesh(supportObj, supVerts, supNorms, supUVs, supTris, "Support");
	}

	static Vector3 At(Vector3 pt, float y)
	{
		pt.y = y;
		return pt;
	}

	Vector3 Side(Vector3 p0, Vector3 p1, bool far)
	{
		Vector3 along = p1 - p0;
		along.y = 0;
		// The horizontal chord turned by Utils.Clock90 gives the near side's normal, and the far
		// side takes the opposite one.
		Vector3 normal = Utils.Clock90(along.normalized);
		return far ? -normal : normal;
	}

	void AddStringer(List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris, float r0, float r1, float offset, float bottom, float top)
	{
		float half = stringerWidth / 2;
		Vector3 a = curve.GetPtAtRatio(r0, offset - half, true);
		Vector3 b = curve.GetPtAtRatio(r1, offset - half, true);
		Vector3 c = curve.GetPtAtRatio(r1, offset + half, true);
		Vector3 d = curve.GetPtAtRatio(r0, offset + half, true);
		AddQuad(verts, norms, uvs, tris, At(a, bottom), At(b, bottom), At(b, top), At(a, top), Side(a, b, false));
		AddQuad(verts, norms, uvs, tris, At(d, top), At(c, top), At(c, bottom), At(d, bottom), Side(d, c, true));
		AddQuad(verts, norms, uvs, tris, At(a, bottom), At(d, bottom), At(c, bottom), At(b, bottom), Vector3.down);
	}

	static void AddQuad(List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 normal)
	{
		var pts = new Vector3[] { p0, p1, p2, p3 };
		float w = Vector3.Distance(p0, p1), h = Vector3.Distance(p1, p2);
		// UVs are set in distance units, so a face 2 by 0.5 gets UVs up to (2, 0.5) and the
		// texture repeats by size.
		var polyUVs = new Vector2[] { Vector2.zero, new Vector2(w, 0), new Vector2(w, h), new Vector2(0, h) };
		Utils.AddConvexPolygon(verts, norms, uvs, tris, pts, normal, polyUVs, false);
	}

	static void SetMesh(GameObject obj, List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, List<int> tris, string name)
	{
		if (obj == null)
			return;
		Mesh mesh = Utils.GetObjectMesh(obj);
		// A part without a mesh is left as it is.
		if (mesh == null)
			return;
		mesh.Clear();
		mesh.vertices = verts.ToArray();
		mesh.normals = norms.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = tris.ToArray();
		mesh.name = name;
		mesh.RecalculateBounds();
	}

	//================================
	// Snapping and selection
	//================================
	public void OnSelect()
	{
		// The previous flight changes only when there was a last one, so selecting after a reset
		// keeps the older previous flight.
		if (lastSelectedStairs != null)
			prevSelectedStairs = lastSelectedStairs;
		lastSelectedStairs = this;
	}

	public bool HasPreviouslySelected()
	{
		return lastSelectedStairs != null || prevSelectedStairs != null;
	}

	void InheritPropertiesFrom(Stairs from)
	{
		if (from == null || from == this)
			return;
		// Risers, support, under type, width and materials are copied; type, curvature and top
		// step are not.
		hasRisers = from.hasRisers;
		supportType = from.supportType;
		underType = from.underType;
		ObjectInfo info = GetObjectInfo();
		ObjectInfo fromInfo = from.GetObjectInfo();
		if (info != null && fromInfo != null && !Utils.AlmostEqual(info.dimensions.z, fromInfo.dimensions.z, 0.001f))
		{
			Vector3 size = info.dimensions;
			size.z = fromInfo.dimensions.z;
			info.SetSize(size, false);
		}
		CopyAllMaterialsFrom(from);
		// The width may have changed, so heights are queued again and the flight is rebuilt.
		RequestUpdateHeights();
	}

	public void InheritProperties(SnapJunction junction, SnapSocket toSocket)
	{
		for (int i = 0; i < junction.sockets.Count; i++)
		{
			// Copies from the first flight found at the junction other than this one.
			SnapShape snapShape = junction.sockets[i].snapShape;
			Stairs from = snapShape != null ? snapShape.GetStairs() : null;
			if (from != null && from != this)
			{
				InheritPropertiesFrom(from);
				return;
			}
		}
	}

	public void InheritProperties()
	{
		// The last selected flight is tried first, then the one before it, and then the nearest
		// flight.
		if (lastSelectedStairs != null && lastSelectedStairs != this)
		{
			InheritPropertiesFrom(lastSelectedStairs);
			return;
		}
		if (prevSelectedStairs != null && prevSelectedStairs != this)
		{
			InheritPropertiesFrom(prevSelectedStairs);
			return;
		}
		ObjectInfo myInfo = GetObjectInfo();
		if (myInfo == null)
			return;
		Stairs closest = null;
		float bestDist = float.MaxValue;
		ObjectInfo info = null;
		// ForEachObject is called with the previous result until it returns null; distance is
		// measured in the horizontal plane.
		while ((info = CameraController.self.ForEachObject(info)) != null)
		{
			Stairs stairs = info.GetStairs();
			if (stairs == null || stairs == this)
				continue;
			Vector3 diff = info.transform.position - myInfo.transform.position;
			diff.y = 0;
			if (diff.magnitude < bestDist)
			{
				bestDist = diff.magnitude;
				closest = stairs;
			}
		}
		if (closest != null)
			InheritPropertiesFrom(closest);
	}

	public void SendPropertiesToConnectedObjects()
	{
		SnapShape snapShape = GetSnapShape();
		if (snapShape == null)
			return;
		var connected = snapShape.GetAllConnected();
		for (int i = 0; i < connected.Count; i++)
		{
			if (connected[i] == snapShape)
				continue;
			Stairs stairs = connected[i].GetStairs();
			if (stairs != null)
				stairs.InheritPropertiesFrom(this);
		}
	}

	public GameObject selectionObjectGO
	{
		get
		{
			// The root object is found on first use and cached.
			if (_selectionPropertyGO == null)
				_selectionPropertyGO = GetRootObject();
			return _selectionPropertyGO;
		}
	}

	public void Select(SelectElementViewHandler viewHandler, bool flag)
	{
		this.DefaultSelect(flag);
		Highlight(viewHandler, flag);
	}

	public void Highlight(SelectElementViewHandler viewHandler, bool flag)
	{
		GameObject part = stepObj;
		// The view handler's name picks the part: "Riser", "Support", or the steps for any other
		// name.
		if (viewHandler.viewHandlerName == "Riser")
			part = riserObj;
		else if (viewHandler.viewHandlerName == "Support")
			part = supportObj;
		Color color = CameraController.self.highlightColor;
		// A filled highlight on the chosen part only, in the camera's highlight colour.
		ShaderHighlight highlight = new ShaderHighlight(part, flag, color, true);
		highlight.Execute();
	}

	//================================
	// ICurveUser: the run from bottom (-x) to top (+x)
	//================================
	public Vector3 GetCurveStart()
	{
		ObjectInfo info = GetObjectInfo();
		// Without a size the run is 1 long, from -0.5 to 0.5.
		float half = info != null ? info.dimensions.x / 2 : 0.5f;
		return new Vector3(-half, 0f, 0f);
	}

	public Vector3 GetCurveEnd()
	{
		ObjectInfo info = GetObjectInfo();
		float half = info != null ? info.dimensions.x / 2 : 0.5f;
		return new Vector3(half, 0f, 0f);
	}

	public Vector3 GetChordDirection()
	{
		// The chord runs along +x even when the flight is curved, since the run always goes from
		// -x to +x.
		return Vector3.right;
	}

	public string GetCurveName()
	{
		return name;
	}
}
