/*
 * Builds and maintains a beam: a box-shaped or snap-shape-outlined mesh, plus a cornice skirting,
 * held under an ObjectInfo two levels up in the hierarchy. Awake runs Init, which creates the
 * cornice and the material slots and then the mesh child, and registers the beam with
 * SceneTrackers; OnDestroy unregisters it. Geometry changes are only requested through the
 * ObjectInfo. ApplyGeometryUpdate does the rebuild later, and only while the NeedGeometry flag is
 * set. Static last and previous selections, shared by all beams, decide where a new beam copies
 * its cornice and materials from. Material changes can be pushed to every beam connected through
 * the snap shape.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Beam : BaseObject, ISpecialSelectionObject, ISnappableDynamicObject, ICurveUser
{
	//! Vector representing the geometry
	public Curve curve;

	/// <summary>
	/// Count gives the number of material slots (two). Default (-1) means "the same slot as the
	/// target" in CopyMaterialFrom.
	/// </summary>
	public enum MaterialIndex
	{
		Main = 0,
		Cornice,
		Count,
		Default = -1
	}
	public MaterialReference[] materialRefs;
	/// <summary>
	/// Static, so one selection history is shared across all beams; OnSelect updates it.
	/// </summary>
	private static Beam lastSelectedBeam = null;
	private static Beam prevSelectedBeam = null;

	// Skirting
	public Skirting cornice;

	//Geometry
	private GameObject geomObj = null;
	public GameObject corniceObj = null;

	/// <summary>
	/// The curve is built here with this beam as its user, so it exists before Awake runs.
	/// </summary>
	public Beam()
	{
		curve = new Curve(this, DefineCurveUsing.Radius);
	}

	void Awake()
	{
		Init();
		SceneTrackers.CreateBeam(this);
	}

	void OnDestroy()
	{
		SceneTrackers.DestroyBeam(this);
	}

	public enum InheritanceType
	{
		NewObject = 0,
		Snapping,
		AlreadySnapped,
	}

	/// <summary>
	/// A non-null geomObj marks the beam as initialised, so later calls return at once. Order
	/// matters: the cornice and materialRefs must exist before SetMaterial applies to them, and
	/// SetMaterial passes false so nothing is pushed to connected beams during setup.
	/// </summary>
	public void Init()
	{
		if (geomObj != null)
		{
			return;
		}

		ObjectInfo objInfo = GetObjectInfo();

		cornice = new Skirting(objInfo, ProfileType.CORNICE, true);

		materialRefs = MaterialReference.CreateArray((int)MaterialIndex.Count);

		SetMaterial(MaterialIndex.Main, ReadIFC.self.beamMaterial, false);
		SetMaterial(MaterialIndex.Cornice, ReadIFC.self.beamMaterial, false);

		InitGeometry();
	}

	/// <summary>
	/// Any object that is neither the mesh child nor the cornice object falls back to Main.
	/// </summary>
	public MaterialIndex GetMaterialIndex(GameObject obj)
	{
		if (obj == this.geomObj)
		{
			return MaterialIndex.Main;
		}
		if (obj == this.corniceObj)
		{
			return MaterialIndex.Cornice;
		}
		return MaterialIndex.Main;
	}

	public GameObject GetObject(MaterialIndex materialIndex)
	{
		switch (materialIndex)
		{
			case MaterialIndex.Main: return geomObj;
			case MaterialIndex.Cornice: return corniceObj;
			default: return null;
		}
	}

	/// <summary>
	/// Returns null for Default (-1), for Count, and for anything past the array.
	/// </summary>
	public MaterialReference GetMaterialRef(MaterialIndex materialIndex)
	{
		int materialIndexValue = (int)materialIndex;
		if (materialIndexValue < 0 || materialIndexValue >= materialRefs.Length)
		{
			return null;
		}
		return materialRefs[materialIndexValue];
	}

	/// <summary>
	/// Main goes straight onto the mesh child's first material slot, while Cornice goes through the
	/// skirting. Other indices match no case and do nothing.
	/// </summary>
	public void ApplyMaterial(MaterialIndex materialIndex)
	{
		var matRef = GetMaterialRef(materialIndex);

		switch (materialIndex)
		{
			case MaterialIndex.Main: matRef.ApplyMaterial(geomObj, 0); break;
			case MaterialIndex.Cornice: cornice.ApplyMaterial(matRef); break;
		}
	}

	public void ApplyAllMaterials()
	{
		for (int i = 0; i < (int)MaterialIndex.Count; i++)
		{
			ApplyMaterial((MaterialIndex)i);
		}
	}

	/// <summary>
	/// With Default the same slot is copied; CopyMaterialFrom(Cornice, other) takes other's Cornice
	/// slot.
	/// </summary>
	public void CopyMaterialFrom(MaterialIndex toIndex, Beam fromVec, MaterialIndex fromIndex = MaterialIndex.Default)
	{
		if (fromIndex == MaterialIndex.Default) { fromIndex = toIndex; }
		GetMaterialRef(toIndex).Set(fromVec.GetMaterialRef(fromIndex), null);
		ApplyMaterial(toIndex);
	}

	public void CopyAllMaterialsFrom(Beam fromVec)
	{
		for (int i = 0; i < materialRefs.Length; i++)
		{
			CopyMaterialFrom((MaterialIndex)i, fromVec, MaterialIndex.Default);
		}
	}

	/// <summary>
	/// Stores the variant, reapplies it, and by default propagates it to snapped beams through
	/// SendPropertiesToConnectedObjects.
	/// </summary>
	public void SetMaterial(MaterialIndex materialIndex, MaterialVariant matVariant, bool applyToAllSnappedBeams = true)
	{
		var matRef = GetMaterialRef(materialIndex);
		matRef.Set(matVariant, null);
		ApplyMaterial(materialIndex);
		if (applyToAllSnappedBeams)
		{
			SendPropertiesToConnectedObjects();
		}
	}

	/// <summary>
	/// Material overload: looks up the matching variant with BasicMaterial.Find and forwards to the
	/// overload above.
	/// </summary>
	public void SetMaterial(MaterialIndex materialIndex, Material material, bool applyToAllSnappedBeams = true)
	{
		SetMaterial(materialIndex, BasicMaterial.Find(material), applyToAllSnappedBeams);
	}

	public void SetMainMaterial(MaterialVariant matVariant, bool applyToAllSnappedBeams = true)
	{
		SetMaterial(MaterialIndex.Main, matVariant, applyToAllSnappedBeams);
	}

	/// <summary>
	/// Destroys every existing child of this transform before creating the mesh child. A
	/// BoxCollider is added only if missing. The mesh itself is built later by ApplyGeometryUpdate
	/// after the request below.
	/// </summary>
	private void InitGeometry()
	{
		Utils.DestroyChildren(transform);

		//main geom
		geomObj = Utils.CreateEmptyMeshObject("BeamGeom", null, this.transform);

		if (this.GetComponent<BoxCollider>() == null)
		{
			gameObject.AddComponent<BoxCollider>();
		}

		ApplyAllMaterials();
		RequestGeometryUpdate();
	}

	/// <summary>
	/// Expects the ObjectInfo on the grandparent and returns null when the beam is not two levels
	/// deep. GetDimensions and several other callers use the result directly, so they need that
	/// hierarchy in place.
	/// </summary>
	public ObjectInfo GetObjectInfo()
	{
		if (transform.parent == null || transform.parent.parent == null)
		{
			return null;
		}
		return transform.parent.parent.GetComponent<ObjectInfo>();
	}

	private Vector3 GetDimensions()
	{
		return GetObjectInfo().dimensions;
	}

	/// <summary>
	/// With a snap shape, its local outline is used with every y set to the full height. Without
	/// one, a rectangle from the half extents is used: dimensions (4, 0.5, 0.3) give corners (±2,
	/// 0.5, ±0.15). World space is computed through the ObjectInfo transform, not the beam's.
	/// </summary>
	public Vector3[] GetOutline(bool worldSpace = false)
	{
		ObjectInfo objInfo = GetObjectInfo();

		if (objInfo == null || this.geomObj == null)
		{
			return null;
		}

		Vector3[] outline = null;

		float height, halfX, halfZ;

		if (objInfo.snapShape != null)
		{
			bool[] hasProfile;
			Vector3[] prevDirs, nextDirs;
			outline = objInfo.snapShape.GetLocalOutline(out hasProfile, out prevDirs, out nextDirs);

			Vector3 bboxMin, bboxMax;
			Utils.GetBBox(out bboxMin, out bboxMax, outline);

			// Half size in Regular skirting coordinate system: -X and +Z
			halfX = (bboxMax.x - bboxMin.x) / 2.0f;
			halfZ = (bboxMax.z - bboxMin.z) / 2.0f;
		}
		else
		{
			halfX = objInfo.dimensions.x / 2.0f;
			halfZ = objInfo.dimensions.z / 2.0f;
		}

		height = objInfo.dimensions.y;

		if (outline != null)
		{
			for (int i = 0; i < outline.Length; i++)
			{
				outline[i] = outline[i].SetY(height);
			}
		}
		else
		{
			// Corner order is (-x,-z), (-x,+z), (+x,+z), (+x,-z).
			outline = new Vector3[4];
			outline[0] = new Vector3(-halfX, height, -halfZ);
			outline[1] = new Vector3(-halfX, height, halfZ);
			outline[2] = new Vector3(halfX, height, halfZ);
			outline[3] = new Vector3(halfX, height, -halfZ);
		}

		if (worldSpace)
		{
			for (int i = 0; i < outline.Length; i++)
			{
				outline[i] = objInfo.transform.TransformPoint(outline[i]);
			}
		}
		return outline;
	}

	/// <summary>
	/// Connected beams take UVs from world-space XZ, so adjoining pieces share one texture space;
	/// unconnected ones use local XZ.
	/// </summary>
	private Vector2 TopPointToUV(Vector3 pt, bool isConnected)
	{
		if (isConnected)
		{
			return Utils.To2D(transform.TransformPoint(pt));
		}
		return Utils.To2D(pt);
	}

	/// <summary>
	/// Side UVs are distance along the edge in x and height in y.
	/// </summary>
	private Vector2 SidePointToUV(float x, float y)
	{
		return new Vector2(x, y);
	}

	/// <summary>
	/// Sets every outline point to half height, which makes this the top face in local space. It
	/// writes into the caller's array, so UpdateSides sees the same points. The mesh contents are
	/// replaced with only this face.
	/// </summary>
	private void UpdateTop(ref Vector3[] outline, ref bool[] hasProfile, ref Vector3[] prevDirs, ref Vector3[] nextDirs)
	{
		if (outline == null)
		{
			return;
		}

		List<Vector3> allVerts = new List<Vector3>();
		List<Vector3> allNorms = new List<Vector3>();
		List<Vector2> allUVs = new List<Vector2>();
		List<int> allTris = new List<int>();

		var dim = GetDimensions();
		var halfDim = dim / 2.0f;

		Vector2[] uvs = new Vector2[outline.Length];

		for (int j = 0; j < outline.Length; j++)
		{
			outline[j].y = halfDim.y;
		}

		bool isConnected = GetObjectInfo().IsConnected();
		for (int i = 0; i < outline.Length; i++)
		{
			uvs[i] = TopPointToUV(outline[i], isConnected);
		}
		Utils.AddConvexPolygon(allVerts, allNorms, allUVs, allTris, outline, Vector3.up, uvs, false);

		// Assign to mesh
		Mesh mesh = geomObj.GetComponent<MeshFilter>().sharedMesh;
		mesh.Clear();
		mesh.vertices = allVerts.ToArray();
		mesh.normals = allNorms.ToArray();
		mesh.uv = allUVs.ToArray();
		mesh.triangles = allTris.ToArray();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Builds one quad from minY to maxY between the edge ends, ordered end-bottom, end-top,
	/// start-top, start-bottom. The normal is the tangent turned in XZ. An edge from (0,0,0) to
	/// (2,0,0) gives tangent (1,0,0), normal (0,0,1), and UVs spanning 2 by the height.
	/// </summary>
	private void UpdateSide(Vector3 startPt, Vector3 endPt, bool OBSOLETE,
							Vector3 prevDir, Vector3 nextDir,
							List<Vector3> allVerts, List<Vector3> allNorms, List<Vector2> allUVs, List<int> allTris, List<PolyMesh> edgeMeshes)
	{
		// Pairs of points
		Vector3[] pts = new Vector3[4];
		Vector2[] uvs = new Vector2[4];

		float halfHeight = GetDimensions().y / 2.0f;
		float minY = -halfHeight;
		float maxY = +halfHeight;

		pts[0] = endPt;
		pts[1] = endPt;
		pts[0].y = minY;
		pts[1].y = maxY;

		pts[2] = startPt;
		pts[3] = startPt;
		pts[2].y = maxY;
		pts[3].y = minY;

		Vector3 tangent = (endPt - startPt);
		float length = tangent.magnitude;
		tangent /= length;
		Vector3 normal = new Vector3(-tangent.z, 0.0f, tangent.x);

		uvs[0] = SidePointToUV(0.0f, 0.0f);
		uvs[1] = SidePointToUV(0.0f, maxY - minY);
		uvs[2] = SidePointToUV(length, maxY - minY);
		uvs[3] = SidePointToUV(length, 0.0f);

		Utils.AddConvexPolygon(allVerts, allNorms, allUVs, allTris, pts, normal, uvs, false);
	}

	/// <summary>
	/// Starts from the mesh UpdateTop just wrote, so the result holds top plus sides; it must run
	/// after UpdateTop. Edge i joins point i to i+1, and the last edge wraps to the first point.
	/// </summary>
	private void UpdateSides(ref Vector3[] outline, ref bool[] hasProfile, ref Vector3[] prevDirs, ref Vector3[] nextDirs)
	{
		Mesh topMesh = geomObj.GetComponent<MeshFilter>().sharedMesh;
		List<Vector3> allVerts = new List<Vector3>(topMesh.vertices);
		List<Vector3> allNorms = new List<Vector3>(topMesh.normals);
		List<Vector2> allUVs = new List<Vector2>(topMesh.uv);
		List<int> allTris = new List<int>(topMesh.triangles);
		List<PolyMesh> edgeMeshes = new List<PolyMesh>();

		for (int i = 0; i < outline.Length; i++)
		{
			int f = i.IncMod(outline.Length);

			UpdateSide(outline[i], outline[f],
						hasProfile[i], prevDirs[i], nextDirs[i],
						allVerts, allNorms, allUVs, allTris,
						edgeMeshes);
		}

		//note: we can't use MergePolyMeshes for sides, since they
		//may have different textures

		Mesh mesh = geomObj.GetComponent<MeshFilter>().sharedMesh;
		mesh.Clear();
		mesh.vertices = allVerts.ToArray();
		mesh.normals = allNorms.ToArray();
		mesh.uv = allUVs.ToArray();
		mesh.triangles = allTris.ToArray();
		mesh.RecalculateBounds();
	}

	/// <summary>
	/// Only NewObject copies the cornice settings and all material slots and then requests a
	/// rebuild; the other types leave this beam unchanged.
	/// </summary>
	public void InheritPropertiesFrom(Beam from, InheritanceType inheritanceType)
	{
		if (inheritanceType == InheritanceType.NewObject)
		{
			var objInfoTo = GetObjectInfo();
			var objInfoFrom = from.GetObjectInfo();

			cornice.InheritFrom(from.cornice, true);
			CopyAllMaterialsFrom(from);

			RequestGeometryUpdate();
		}
	}

	/// <summary>
	/// Forwards to the ObjectInfo and does nothing when there is none.
	/// </summary>
	public void RequestGeometryUpdate()
	{
		var objInfo = GetObjectInfo();
		if (objInfo != null)
		{
			objInfo.RequestGeometryUpdate();
		}
	}

	/// <summary>
	/// A null profile clears the cornice mesh. Otherwise one downward-facing skirting segment is
	/// made per world-space outline edge. dir0 is the incoming edge direction, dir1 the current one
	/// and dir2 the following one; they roll forward each step, so each direction is computed once
	/// after the first.
	/// </summary>
	public void CreateCornices()
	{
		Vector2[] profile = Skirting.GetProfile(cornice);
		if (profile == null)
		{
			cornice.ClearMesh();
			return;
		}

		Vector3[] outline = GetOutline(true);
		List<PolyMesh> edgeMeshes = new List<PolyMesh>();
		var geomType = ReadIFC.GeometryType.CORNICE;

		Vector3 dir0 = Vector3.zero;
		Vector3 dir1 = Vector3.zero;
		Vector3 dir2 = Vector3.zero;

		Vector3 faceNormal = Vector3.down;

		for (int i = 0; i < outline.Length; i++)
		{
			// Indices wrap around: with four points, i=0 gives prev 3, and i=3 gives next 0 and
			// nextnext 1.
			int prev = i.DecMod(outline.Length);
			int next = i.IncMod(outline.Length);
			int nextnext = next.IncMod(outline.Length);

			if (i == 0)
			{
				dir0 = (outline[i] - outline[prev]).normalized;
				dir1 = (outline[next] - outline[i]).normalized;
			}

			dir2 = (outline[nextnext] - outline[next]).normalized;
			Utils.CreateSkirtingBoard(edgeMeshes, "",
										geomType, profile,
										outline[i], outline[next], dir0, dir2, faceNormal, dir1.CounterClock90(), false, false, null, 0.0f, null, null);
			dir0 = dir1;
			dir1 = dir2;
		}

		// Mesh used to enclose the gap where some skirts are cut
		// This mesh consists of all the skirtings with their large faces joined together.
		PolyMesh meshCut = PolyMesh.MergeMeshes(edgeMeshes);

		GameObject go = cornice.GetGameObject(true);
		Mesh mesh = Utils.GetObjectMesh(go);

		// The merged segments are triangulated into the existing cornice mesh. With no segments,
		// the old mesh (or a new one) is emptied instead.
		if (meshCut != null)
		{
			mesh = meshCut.Triangulate(mesh, 0.001f);
		}
		else
		{
			// No cornice
			if (mesh == null) { mesh = new Mesh(); }
			mesh.Clear();
		}

		go.name = "Beam Cornice";
		mesh.name = go.name;
		Utils.SetObjectMesh(go, mesh);

		// Reapply material
		var matRef = cornice.GetMaterialRef();
		// The mesh was just replaced, so the stored material is set again.
		if (matRef != null)
		{
			cornice.SetMaterial(matRef);
		}
	}

	/// <summary>
	/// Runs only while NeedGeometry is set, and clears it first, so further calls do nothing until
	/// another request. The mesh spans -height/2 to +height/2, and raising the beam by height/2
	/// puts it from 0 to height: for height 0.5, localPosition.y becomes 0.25.
	/// </summary>
	public void ApplyGeometryUpdate()
	{
		var objInfo = GetObjectInfo();
		if (objInfo == null) { return; }

		if (!objInfo.HasBit(ObjectFlags.NeedGeometry)) { return; }

		objInfo.ClearBit(ObjectFlags.NeedGeometry);

		// center it around the local origin to avoid the beam diagonal when rotating with respect to the upper vertex
		Vector3 pos = transform.localPosition;
		pos.y = objInfo.dimensions.y / 2.0f;
		transform.localPosition = pos;

		// The mesh is rebuilt only when a snap shape exists; otherwise the previous mesh stays.
		// UpdateRect runs before the outline is read.
		if (objInfo.snapShape != null)
		{
			// Make sure that ObjectInfo.position & yLevel are OK
			objInfo.snapShape.UpdateRect();

			MainSystem.shared.InformFor2DRefresh(objInfo.gameObject);

			bool[] hasProfile;
			Vector3[] prevDirs, nextDirs;
			Vector3[] outline = objInfo.snapShape.GetLocalOutline(out hasProfile, out prevDirs, out nextDirs);

			UpdateTop(ref outline, ref hasProfile, ref prevDirs, ref nextDirs);
			UpdateSides(ref outline, ref hasProfile, ref prevDirs, ref nextDirs);
		}

		// The collider is centred with the full dimensions, matching the centred mesh.
		var box = GetComponent<BoxCollider>();
		box.center = Vector3.zero;
		box.size = objInfo.dimensions;

		objInfo.UpdateHoles();

		var objInfoGO = objInfo.gameObject;
		// The highlight is refreshed only if a highlighter exists and currently highlights this
		// object.
		if (CameraController.sceneHighlighter != null && CameraController.sceneHighlighter.IsObjectHighlighted(objInfoGO))
		{
			CameraController.sceneHighlighter.UpdateHighlight(objInfoGO);
		}
	}

	//ISelectionObject implementation

	public void OnSelect()
	{
		// The old last selection moves to prev only if there was one. Selecting the same beam
		// twice makes both refer to it.
		if (lastSelectedBeam != null)
		{
			prevSelectedBeam = lastSelectedBeam;
		}
		lastSelectedBeam = this;
	}

	/// <summary>
	/// True once any beam has been selected, even if that beam is this one.
	/// </summary>
	public bool HasPreviouslySelected()
	{
		return lastSelectedBeam != null || prevSelectedBeam != null;
	}

	/// <summary>
	/// Takes the first socket, in list order, whose snap shape has a beam, and stops there.
	/// </summary>
	public void InheritProperties(SnapJunction junction, SnapSocket toSocket)
	{
		Beam source = null;
		for (int i = 0; i < junction.sockets.Count; i++)
		{
			var snapShape = junction.sockets[i].snapShape;
			if (snapShape != null)
			{
				source = snapShape.GetBeam();
				if (source != null)
				{
					InheritPropertiesFrom(source, InheritanceType.Snapping);
					return;
				}
			}
		};
	}

	/// <summary>
	/// Priority: last selected beam, then previous selected beam (each only if not this one), then
	/// the nearest other beam.
	/// </summary>
	public void InheritProperties()
	{
		if (lastSelectedBeam != null && lastSelectedBeam != this)
		{
			InheritPropertiesFrom(lastSelectedBeam, InheritanceType.NewObject);
			return;
		}

		if (prevSelectedBeam != null && prevSelectedBeam != this)
		{
			InheritPropertiesFrom(prevSelectedBeam, InheritanceType.NewObject);
			return;
		}

		// Default: find closest Beam in terms of storey and XZ distance
		var loc = GetObjectInfo();
		int thisStorey = CameraController.self.GetStorey(loc.gameObject).index;

		//Search for another beam
		int closestStoreyDist = int.MaxValue;
		float closestDistFlat = float.MaxValue;
		Beam closestBeam = null;
		ObjectInfo objInfo = null;

		// ForEachObject is called with the previous result until it returns null.
		while ((objInfo = CameraController.self.ForEachObject(objInfo)) != null)
		{
			var objBeam = objInfo.GetBeam();
			if (objBeam == null || objBeam == this)
			{
				continue;
			}

			int currStorey = CameraController.self.GetStorey(objInfo.gameObject).index;
			int currStoreyDist = currStorey - thisStorey;
			if (currStoreyDist < 0) { currStoreyDist = -currStoreyDist; }
			Vector3 diffFlat = objInfo.transform.position - loc.transform.position;
			diffFlat.y = 0.0f;
			float currDistFlat = diffFlat.magnitude;
			// Storey distance, taken as an absolute value, wins first, and flat XZ distance breaks
			// ties. A beam on the same storey 10 m away beats one a storey away at 1 m.
			if (closestBeam == null || currStoreyDist < closestStoreyDist || (currStoreyDist == closestStoreyDist && currDistFlat < closestDistFlat))
			{
				closestStoreyDist = currStoreyDist;
				closestDistFlat = currDistFlat;
				closestBeam = objBeam;
			}
		}

		//Found something, inherit from it
		if (closestBeam != null)
		{
			InheritPropertiesFrom(closestBeam, InheritanceType.NewObject);
			return;
		}
	}

	/// <summary>
	/// Each snap shape connected to this one, except its own, passes its beam this beam's
	/// properties with AlreadySnapped.
	/// </summary>
	public void SendPropertiesToConnectedObjects()
	{
		var oi = GetObjectInfo();
		var snapShape = oi.snapShape;
		if (snapShape == null)
		{
			return;
		}

		var allSnappedShapes = snapShape.GetAllConnected();
		for (int i = 0; i < allSnappedShapes.Count; i++)
		{
			var aShape = allSnappedShapes[i];
			if (aShape == snapShape) { continue; }

			var beam = aShape.GetBeam();
			if (beam != null)
			{
				beam.InheritPropertiesFrom(this, InheritanceType.AlreadySnapped);
			}
		}
	}

	GameObject _selectionPropertyGO = null;
	/// <summary>
	/// Finds the ObjectInfo from the parent upward on first use and caches its game object.
	/// </summary>
	public GameObject selectionObjectGO
	{
		get
		{
			if (_selectionPropertyGO == null)
			{
				_selectionPropertyGO = transform.parent.GetComponentInParent<ObjectInfo>().gameObject;
			}
			return _selectionPropertyGO;
		}
	}

	// Select element from popup editor UI
	public void Select(SelectElementViewHandler viewHandler, bool flag)
	{
		this.DefaultSelect(flag);
		Highlight(viewHandler, flag);
	}

	/// <summary>
	/// Uses the snap colour when the ObjectInfo has a snapped wall. Only the main mesh child is
	/// highlighted, not the cornice.
	/// </summary>
	public void Highlight(SelectElementViewHandler viewHandler, bool flag)
	{
		Color hColor = GetObjectInfo() != null && GetObjectInfo().snappedWall ? CameraController.self.highlightSnapColor : CameraController.self.highlightColor;

		ShaderHighlight h = new ShaderHighlight(geomObj, flag, hColor);
		h.Execute();
	}

	//ICurveUser implementation

	//! Get the start of the curve that defines this object
	public Vector3 GetCurveStart()
	{
		// The curve runs along local X across the full length: length 4 gives -2 to +2, matching
		// the chord direction below.
		return new Vector3(-GetDimensions().x / 2.0f, 0.0f, 0.0f);
	}

	//! Get the end of the curve that defines this object
	public Vector3 GetCurveEnd()
	{
		return new Vector3(GetDimensions().x / 2.0f, 0.0f, 0.0f);
	}

	public Vector3 GetChordDirection()
	{
		return Vector3.right;
	}

	public string GetCurveName()
	{
		return this.name;
	}
}
