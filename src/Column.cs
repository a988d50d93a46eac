/*
 * Builds and maintains one column: three material slots (body, skirting, cornice), a mesh
 * generated from a footprint outline, and a height fitted to the ceiling above. Awake runs Init to
 * create the skirting objects and material references, then Start runs InitGeometry, which picks
 * the geometry child and queues a height update and a geometry update. Height work is batched in a
 * static list drained by ApplyAllHeightUpdates. Geometry work is flagged on the owning ObjectInfo
 * and done in ApplyGeometryUpdate. Static selection history lets a new column copy materials and
 * trims from a recently selected or nearby column.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Walkthrough2D.AreaModule;

public class Column : BaseObject, ISpecialSelectionObject, ISelectionObject, ISnappableDynamicObject, ICurveUser
{
    /// <summary>
    /// Built in the constructor as radius-defined; its endpoints come from GetCurveStart and
    /// GetCurveEnd below.
    /// </summary>
    public Curve curve;

    /// <summary>
    /// One entry per MaterialIndex slot, sized to Count (3) by Init; GetMaterialRef indexes it by
    /// casting the enum value.
    /// </summary>
    public MaterialReference[] materialRefs = null;

    /// <summary>
    /// Holds both the shape (read through ShapeMask) and behaviour bits such as AutoGeometry,
    /// AllowMaterial and NeedHeight.
    /// </summary>
    public ColumnFlags flags;

    public Skirting skirting = null;
    public Skirting cornice = null;

    public enum MaterialIndex
    {
        Main,
        Skirting,
        Cornice,
        Count,
        /// <summary>
        /// Default (-1) is a marker meaning "same slot as the target"; GetMaterialRef returns null
        /// for it and for Count.
        /// </summary>
        Default = -1
    };

    GameObject geomObj = null;
    public GameObject skirtingObj = null;
    public GameObject corniceObj = null;

    /// <summary>
    /// Ceiling plane in ObjectInfo local space, set by UpdateHeight. GetOutline(true) samples it
    /// for top heights and cornices take its normal; it stays zero until the first height update.
    /// </summary>
    Vector4 ceilingEqn = Vector4.zero;

    /// <summary>
    /// Cached on first read; later reads return the cached AreaMesh without calling SetDependency
    /// again.
    /// </summary>
    AreaMesh _areaMesh = null;
    public AreaMesh areaMesh {
        get {
            var pi = GetObjectInfo();
            var am = _areaMesh ?? AreaMesh.AddOrGet(pi.gameObject)
                .SetDependency(new ColumnAreaMesh { objectInfo = pi });
            _areaMesh = am;
            return am;
        }
    }

    public Column ()
    {
        // Flags start as Undefined, so GetShape yields no shape bits until real flags are
        // assigned.
        curve = new Curve(this, DefineCurveUsing.Radius);
        flags = ColumnFlags.Undefined;
    }

    void Awake()
    {
        // Init must come before InitGeometry in Start, because ApplyAllMaterials dereferences the
        // material refs and Skirting objects created here.
        Init();
        SceneTrackers.CreateColumn(this);
    }

    void Start()
    {
        InitGeometry();
    }

    void OnDestroy()
    {
        // Relies on Init having created both Skirting objects during Awake.
        skirting.DeleteSkirtingObjects();
        cornice.DeleteSkirtingObjects();
        SceneTrackers.DestroyColumn(this);
    }

    /// <summary>
    /// Shared by every column: the latest and the one before it, read by InheritProperties to
    /// choose a source column.
    /// </summary>
    private static Column lastSelectedColumn = null;
    private static Column prevSelectedColumn = null;

    public void Init()
    {
        // Once geometry exists the column counts as initialised, so a repeated call keeps the
        // existing skirting objects and material choices.
        if (geomObj != null)
        {
            return;
        }

        var objInfo = GetObjectInfo();
        skirting = new Skirting(objInfo, ProfileType.SKIRTING);
        skirting.SetProfile("Profiles/Skirting/" + ReadIFC.self.skirtingAsset.name, ReadIFC.self.profileScale);
        cornice = new Skirting(objInfo, ProfileType.CORNICE, true);

        // Every slot starts with the column material; passing false keeps Init from pushing
        // properties to snapped columns.
        materialRefs = MaterialReference.CreateArray((int) MaterialIndex.Count);
        SetMaterial(MaterialIndex.Main, ReadIFC.self.columnMaterial, false);
        SetMaterial(MaterialIndex.Skirting, ReadIFC.self.columnMaterial, false);
        SetMaterial(MaterialIndex.Cornice, ReadIFC.self.columnMaterial, false);
    }

    public bool HasBit(ColumnFlags bit) => Utils.HasBit((int) flags, (int) bit);
    public void ClearBits(ColumnFlags bits) => flags = (ColumnFlags) Utils.ClearBits((int) flags, (int) bits);
    public void SetBits(ColumnFlags bits) => flags = (ColumnFlags) Utils.SetBits((int) flags, (int) bits);
    public void SetBitsTo(ColumnFlags bits, bool on) => flags = (ColumnFlags) Utils.SetBitsTo((int) flags, (int) bits, on);

    /// <summary>
    /// Masks off the behaviour bits so the result can be compared directly with a shape value such
    /// as Round.
    /// </summary>
    public ColumnFlags GetShape() => flags & ColumnFlags.ShapeMask;

    public MaterialIndex GetMaterialIndex(GameObject obj)
    {
        if (obj == geomObj)
        {
            return MaterialIndex.Main;
        }
        else if (obj == skirtingObj)
        {
            return MaterialIndex.Skirting;
        }
        else if (obj == corniceObj)
        {
            return MaterialIndex.Cornice;
        }
        else
        {
            // Any other object, including null, falls back to the body slot.
            return MaterialIndex.Main;
        }
    }

    public GameObject GetObject(MaterialIndex materialIndex)
    {
        switch (materialIndex)
        {
            case MaterialIndex.Main: return geomObj;
            case MaterialIndex.Skirting: return skirtingObj;
            case MaterialIndex.Cornice: return corniceObj;

            // Default and Count have no object and return null.
            default: return null;
        }
    }

    public MaterialReference GetMaterialRef(MaterialIndex materialIndex)
    {
        int index = (int) materialIndex;
        // Rejects Default (-1) and Count (3), so only 0..2 map to stored references.
        if (index < 0 || index >= materialRefs.Length)
        {
            return null;
        }
        else
        {
            return materialRefs[index];
        }
    }

    public void ApplyMaterial(MaterialIndex materialIndex)
    {
        var matRef = GetMaterialRef(materialIndex);
        if (materialIndex == MaterialIndex.Main)
        {
            // The body material is applied only when AllowMaterial is set and geometry exists;
            // otherwise the reference is stored but not shown.
            if (HasBit(ColumnFlags.AllowMaterial) && geomObj != null)
            {
                matRef.ApplyMaterial(geomObj);
            }
        }
        else if (materialIndex == MaterialIndex.Skirting)
        {
            // Skirting and cornice hand the reference to their Skirting object, which applies it
            // to its own pieces.
            skirting.ApplyMaterial(matRef);
        }
        else if (materialIndex == MaterialIndex.Cornice)
        {
            cornice.ApplyMaterial(matRef);
        }
    }

    public void ApplyAllMaterials()
    {
        for (int i = 0; i < (int) MaterialIndex.Count; i++)
        {
            ApplyMaterial((MaterialIndex) i);
        }
    }

    public void CopyMaterialFrom(MaterialIndex toIndex, Column fromVec, MaterialIndex fromIndex = MaterialIndex.Default)
    {
        // Default copies between matching slots, e.g. CopyMaterialFrom(Skirting, other) takes
        // other's Skirting reference.
        if (fromIndex == MaterialIndex.Default)
        {
            fromIndex = toIndex;
        }
        GetMaterialRef(toIndex).Set(fromVec.GetMaterialRef(fromIndex));

        ApplyMaterial(toIndex);
    }

    public void CopyAllMaterialsFrom(Column fromVec)
    {
        // Runs over materialRefs.Length, which equals Count after Init, so each slot is copied
        // from the same slot of the source.
        for (int i = 0; i < materialRefs.Length; i ++)
        {
            CopyMaterialFrom((MaterialIndex) i, fromVec);
        }
    }

    public void SetMaterial(MaterialIndex materialIndex, MaterialVariant matVariant, bool applyToAllSnappedColumns = true)
    {
        // Store first, then apply, so ApplyMaterial reads the new reference.
        GetMaterialRef(materialIndex).Set(matVariant);

        ApplyMaterial(materialIndex);

        if (applyToAllSnappedColumns)
        {
            // Passes this column to each connected column through InheritPropertiesFrom.
            SendPropertiesToConnectedObjects();
        }
    }

    public void SetMaterial(MaterialIndex materialIndex, Material material, bool applyToAllSnappedColumns = true)
    {
        // Resolves the plain Material to its BasicMaterial variant and reuses the variant
        // overload.
        SetMaterial(materialIndex, BasicMaterial.Find(material), applyToAllSnappedColumns);
    }

    public void SetMainMaterial(MaterialVariant matVariant, bool applyToAllSnappedColumns = true)
    {
        SetMaterial(MaterialIndex.Main, matVariant, applyToAllSnappedColumns);
    }

    public void InitGeometry()
    {
        if (geomObj != null)
        {
            return;
        }

        // In auto mode any existing children are replaced by a fresh empty mesh object that
        // UpdateGeometry fills later.
        if (HasBit(ColumnFlags.AutoGeometry))
        {
            Utils.DestroyChildren(transform);
            geomObj = Utils.CreateEmptyMeshObject("ColumnGeom", null, transform);
        }
        // Geometry is always taken as the first child: the created mesh object in auto mode,
        // otherwise the geometry already under this transform.
        geomObj = transform.GetChild(0).gameObject;

        // Only generated geometry gets a collider added; ApplyGeometryUpdate later sizes it to the
        // object's dimensions.
        if (HasBit(ColumnFlags.AutoGeometry) && GetComponent<BoxCollider>() == null)
        {
            gameObject.AddComponent<BoxCollider>();
        }
        // Materials are applied after geomObj is set, since the body slot needs it; the height and
        // mesh work is only queued here.
        ApplyAllMaterials();
        RequestUpdateHeight();
        RequestGeometryUpdate();
    }

    public ObjectInfo GetObjectInfo()
    {
        // Unity's overloaded equality makes this true for a destroyed component, avoiding
        // transform access on it.
        if (this == null)
        {
            return null;
        }

        // The owning ObjectInfo sits on the grandparent; a shallower hierarchy yields null.
        if (transform.parent == null || transform.parent.parent == null)
        {
            return null;
        }

        return transform.parent.parent.GetComponent<ObjectInfo>();
    }

    Vector3 GetDimensions()
    {
        return GetObjectInfo().dimensions;
    }

    /// <summary>
    /// Pending height updates; the NeedHeight bit keeps each column in it at most once until the
    /// list is drained.
    /// </summary>
    private static List<Column> needHeightsList = new List<Column>();

    /// <summary>
    /// Returns the footprint in ObjectInfo local space, with corners clockwise seen from above, at
    /// floor level or on the ceiling plane, and optionally in world space.
    /// </summary>
    public Vector3[] GetOutline(bool atTop = false, bool worldSpace = false)
    {
        var objInfo = GetObjectInfo();
        if (objInfo == null)
        {
            return null;
        }

        Vector3[] outline = null;
        float x, y, z;
        float xr, zr;

        // Half extents come from the snap shape's bounding box when there is one, else from the
        // object dimensions; e.g. dimensions x 0.4, z 0.6 give xr 0.2 and zr 0.3.
        if (objInfo.snapShape != null)
        {
            outline = objInfo.snapShape.GetLocalOutline(out _, out _, out _);
            Utils.GetBBox(out var mn, out var mx, outline);
            xr = (mx.x - mn.x) / 2f;
            zr = (mx.z - mn.z) / 2f;
        }
        else
        {
            xr = objInfo.dimensions.x / 2f;
            zr = objInfo.dimensions.z / 2f;
        }

        if (atTop)
        {
            y = objInfo.dimensions.y;
        }
        else
        {
            y = 0f;
        }

        // Round columns ignore any snap outline and use a 64-point ellipse 5.625 degrees apart: i
        // 0 gives (xr, y, 0), i 16 gives (0, y, -zr).
        if (GetShape() == ColumnFlags.Round)
        {
            const int steps = 64;
            outline = new Vector3[steps];
            for (int i = 0; i < steps; i++)
            {
                float ang = Utils.DegToRad(i * 360f / steps);
                x = Mathf.Cos(ang) * xr;
                z = -Mathf.Sin(ang) * zr;
                outline[i] = new Vector3(x, y, z);
            }
        }
        else if (outline != null)
        {
            // A non-round snap shape keeps its own outline, only levelled to y.
            for (int i = 0; i < outline.Length; i++)
            {
                outline[i] = Utils.SetY(outline[i], y);
            }
        }
        else
        {
            // Fallback rectangle in the same clockwise order, e.g. (-0.2,-0.3), (-0.2,0.3),
            // (0.2,0.3), (0.2,-0.3).
            outline = new Vector3[4];
            outline[0] = new Vector3(-xr, y, -zr);
            outline[1] = new Vector3(-xr, y, zr);
            outline[2] = new Vector3(xr, y, zr);
            outline[3] = new Vector3(xr, y, -zr);
        }

        // The top outline follows the ceiling plane, so each corner can get a different height
        // under a sloped ceiling.
        if (atTop)
        {
            for (int i = 0; i < outline.Length; i ++)
            {
                outline[i].y =  Utils.FindHeightOfPlaneXZ(outline[i].x, outline[i].z, ceilingEqn);
            }
        }
        if (worldSpace)
        {
            // Uses the ObjectInfo transform, matching the local space the outline is built in.
            Transform trans = objInfo.transform;
            for (int i = 0; i < outline.Length; i ++)
            {
                outline[i] = trans.TransformPoint(outline[i]);
            }
        }

        return outline;
    }

    public Vector3[] Get2DOutline(bool toWorldSpace = false, float y = 0)
    {
        var outline = GetOutline(false, toWorldSpace);
        // Flattens every point to the given y after any world transform, giving a planar
        // footprint.
        Utils.BatchSetY(ref outline, y);
        return outline;
    }

     Vector2 TopPointToUV(Vector3 pt, bool isConnected)
    {
        // Connected columns use world XZ for top UVs, placing their tops in one shared texture
        // space; others use local XZ.
        if (isConnected)
        {
            return Utils.To2D(transform.TransformPoint(pt));
        }
        else
        {
            return Utils.To2D(pt);
        }
    }

    Vector2 SidePointToUV(float x, float y)
    {
        return new Vector2(x, y);
    }

    /// <summary>
    /// Adds one vertical quad from startPt to endPt spanning minus to plus half height, and returns
    /// the edge length so the caller can advance u.
    /// </summary>
    float UpdateSide(Vector3 startPt, Vector3 endPt, float uStart,
        List<Vector3> allVerts, List<Vector3> allNorms, List<Vector2> allUVs, List<int> allTris)
    {
        Vector3[] verts = new Vector3[4];
        Vector2[] sidePts = new Vector2[4];

        float dim = GetDimensions().y / 2f;
        float ybot = -dim;

        verts[0] = endPt;
        verts[1] = endPt;
        verts[0].y = ybot;
        verts[1].y = dim;
        verts[2] = startPt;
        verts[3] = startPt;
        verts[2].y = dim;
        verts[3].y = ybot;

        // With clockwise outlines this left-hand perpendicular points outward: an edge along +z on
        // the -x side gets normal (-1, 0, 0).
        Vector3 chord = endPt - startPt;
        float chordLen = chord.magnitude;
        chord = chord / chordLen;
        Vector3 norm = new Vector3(-chord.z, 0.0f, chord.x);

        // u runs along the perimeter in world units and v from 0 to the full height; e.g. uStart
        // 0.6 and length 0.4 span u 0.6 to 1.0.
        sidePts[0] = SidePointToUV(uStart + chordLen, 0);
        sidePts[1] = SidePointToUV(uStart + chordLen, dim - ybot);
        sidePts[2] = SidePointToUV(uStart, dim - ybot);
        sidePts[3] = SidePointToUV(uStart, 0);

        Utils.AddConvexPolygon(allVerts, allNorms, allUVs, allTris, verts, norm, sidePts);
        return chordLen;
    }

    void UpdateGeometry(ref Vector3[] outline)
    {
        // Needs both an outline and a geometry child; imported geometry is never rebuilt.
        if (outline == null ||geomObj == null)
        {
            return;
        }

        if (!HasBit(ColumnFlags.AutoGeometry))
        {
            return;
        }

        var verts = new List<Vector3>();
        var norms = new List<Vector3>();
        var uvs = new List<Vector2>();
        var tris = new List<int>();

        float uStart = 0;
        int i;
        for (i = 0; i < outline.Length; i ++)
        {
            // IncMod wraps the last index to 0, so the final side closes the outline.
            int j = Utils.IncMod(i, outline.Length);
            // Accumulating u keeps the texture continuous around the corners.
            uStart += UpdateSide(outline[i], outline[j], uStart, verts, norms, uvs, tris);
        }

        var dim = GetDimensions() / 2f;
        Vector2[] topPts;

        topPts = new Vector2[outline.Length];
        for (i = 0; i < outline.Length; i ++)
        {
            // The cap is placed flat at half height, matching the top of the side quads rather
            // than the ceiling plane.
            outline[i].y = dim.y;
        }

        var objInfo = GetObjectInfo();
        var isConnected = objInfo.IsConnected();
        for (i = 0; i < outline.Length; i ++)
        {
            topPts[i] = TopPointToUV(outline[i], isConnected);
        }

        Utils.AddConvexPolygon(verts, norms, uvs, tris, outline, Vector3.up, topPts);

        // Rewrites the existing shared mesh in place instead of assigning a new one.
        var mesh = geomObj.GetComponent<MeshFilter>().sharedMesh;

        // Clearing first stops old triangle indices being checked against a new, possibly shorter
        // vertex array.
        mesh.Clear();

        mesh.vertices = verts.ToArray();
        mesh.normals = norms.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.triangles = tris.ToArray();

        mesh.RecalculateBounds();

        // Skirting and cornice depend on this geometry, so they are queued for rebuild after every
        // mesh change.
        objInfo.RequestSkirtingUpdate();
    }

    public void RequestGeometryUpdate()
    {
        var objInfo = GetObjectInfo();
        if (objInfo != null)
        {
            objInfo.RequestGeometryUpdate();
        }
    }

    /// <summary>
    /// Sweeps the skirting profile (or the cornice profile when isCornice) along the floor or
    /// ceiling outline and stores the merged mesh on the matching Skirting object.
    /// </summary>
    public void CreateSkirtingBoards(bool isCornice = false)
    {
        if (!HasBit(ColumnFlags.AutoGeometry))
        {
            return;
        }

        var skt = isCornice ? cornice : skirting;
        var prof = Skirting.GetProfile(skt);
        // Without a profile the old mesh is cleared and nothing is built.
        if (prof == null)
        {
            skt.ClearMesh();
            return;
        }

        Vector3[] outline = GetOutline(isCornice);
        List<PolyMesh> parts = new List<PolyMesh>();
        var geomType = isCornice ? ReadIFC.GeometryType.CORNICE : ReadIFC.GeometryType.SKIRTING;
        Vector3 c, next, nextNext;
        Vector3 nn = isCornice ? Vector3.down : Vector3.up;

        // c, next and nextNext are the directions of the previous, current and following edges;
        // only the first iteration computes c and next directly.
        c = next = nextNext = Vector3.zero;

        float uStart = 0f;
        for (int i = 0; i < outline.Length; i ++)
        {
            int j = Utils.DecMod(i, outline.Length);
            int k = Utils.IncMod(i, outline.Length);
            // For a 4-point outline at i 0: j is 3, k is 1 and m is 2, so the edge 0 to 1 is built
            // with edges 3 to 0 and 1 to 2 as neighbours.
            int m = Utils.IncMod(k, outline.Length);
            if (i == 0)
            {
                c = (outline[i] - outline[j]).normalized;
                next = (outline[k] - outline[i]).normalized;
            }
            nextNext = (outline[m] - outline[k]).normalized;

            if (isCornice)
            {
                // Cornices take the ceiling plane's normal instead of straight down.
                nn = ceilingEqn;
            }

            Utils.CreateSkirtingBoard(
                parts, "",
                geomType,
                prof,
                outline[i],
                outline[k],
                c, nextNext, nn,
                Utils.CounterClock90(next),
                !isCornice, false,
                skt, uStart);

            // Each board starts its u where the previous board ended.
            uStart += (outline[k] - outline[i]).magnitude;

            // Rolls the three directions forward one edge so the next iteration only computes the
            // new following direction.
            c = next;
            next = nextNext;
        }

        var pm = PolyMesh.MergeMeshes(parts);

        var go = skt.GetGameObject(true);
        var mesh = Utils.GetObjectMesh(go);

        // With no pieces the mesh is kept but emptied, creating one if the object has none.
        if (pm != null)
        {
            mesh = pm.Triangulate(mesh);
        }
        else
        {
            if (mesh == null)
            {
                mesh = new Mesh();
            }
            mesh.Clear();
        }

        Utils.SetObjectMesh(go, mesh);

        go.name = "Column " + (isCornice ? "Cornice" : "Skirt");
        mesh.name = go.name;
        skt.AddSkirtingObject(go);

        {
            // Reapplies the stored material so the rebuilt mesh shows it.
            var matRef = skt.GetMaterialRef();
            if (matRef != null)
            {
                skt.SetMaterial(matRef);
            }
        }
    }

    public void ApplyGeometryUpdate()
    {
        var objInfo = GetObjectInfo();
        if (objInfo == null || geomObj == null)
        {
            return;
        }

        if (!objInfo.HasBit(ObjectFlags.NeedGeometry))
        {
            return;
        }

        // Clearing before the work lets anything triggered below request another update.
        objInfo.ClearBit(ObjectFlags.NeedGeometry); // allow update to set again in current frame

        if (!HasBit(ColumnFlags.AutoGeometry))
        {
            return;
        }

        // The generated mesh spans minus to plus half height around its origin, so raising it by
        // half height puts its base on the ObjectInfo floor.
        var p = transform.localPosition;
        p.y = objInfo.dimensions.y / 2f;
        transform.localPosition = p;

        var outline = GetOutline();
        UpdateGeometry(ref outline);

        // update collider to cover object
        BoxCollider bc = GetComponent<BoxCollider>();
        if (bc != null)
        {
            bc.center = Vector3.zero;
            // A zero centre with full dimensions matches the mesh span set up above.
            bc.size = objInfo.dimensions;
        }

        // if column is highlighted then highlight with new geometry
        var go = objInfo.gameObject;
        if (CameraController.sceneHighlighter != null && CameraController.sceneHighlighter.IsObjectHighlighted(go))
        {
            CameraController.sceneHighlighter.UpdateHighlight(go);
        }
    }

    /// <summary>
    /// Finds the ceiling above the column, stores it as ceilingEqn and sets the ObjectInfo height
    /// to fit under it.
    /// </summary>
    void UpdateHeight()
    {
        var objInfo = GetObjectInfo();
        // Cleared up front so a later RequestUpdateHeight queues the column again; a missing
        // storey leaves the height unchanged.
        ClearBits(ColumnFlags.NeedHeight);
        if (objInfo.storey == null)
        {
            return;
        }

        float height = 0f;
        Vector3 pos = objInfo.transform.position;
        Vector3 normal = Vector3.down;

        // if within room then use room ceiling
        ArchRoom room = objInfo.GetRoom();
        Mesh mesh = null;
        if (room != null)
        {
            mesh = Utils.GetObjectMesh(room.ceilingObj);
            // A room ceiling that does not cover the column's XZ position is discarded, though
            // room stays set for the floor offset below.
            if (mesh != null && !Utils.PtInMeshXZ(pos, mesh, out height, out normal))
            {
                mesh = null;
            }
        }

        if (mesh == null)
        {
            if (objInfo.snappedWall != null)
            {
                room = objInfo.snappedWall.room;
                if (room != null)
                {
                    mesh = Utils.GetObjectMesh(room.ceilingObj);
                }
                if (mesh != null)
                {
                    // Samples the room ceiling just off the wall face only for its slope; if that
                    // misses, the normal falls back to straight down.
                    if (!Utils.PtInMeshXZ(objInfo.snappedWall.GetNearestPt(pos) + 0.01f * objInfo.snappedWall.GetNormal(pos), mesh, out height, out normal))
                    {
                        normal = Vector3.down;
                    }
                }
                // use wall ceiling height instead. NOTE: ignores angled walls, only uses height at wall position
                height = objInfo.snappedWall.GetCeilingHeight(pos);
            }
            else
            {
                // Without a usable room ceiling or a wall, the storey's flat ceiling height is
                // used.
                height = objInfo.storey.GetCeilingHeight();   
            }
        }
        if (room != null)
        {
            // The room's floor offset is removed from whichever height was found.
            height -= room.floorHeightOffset;
        }

        pos.y += height;
        pos = objInfo.transform.InverseTransformPoint(pos);
        normal = objInfo.transform.InverseTransformVector(normal);
        // Plane built in ObjectInfo local space, the same space GetOutline samples it in.
        ceilingEqn = Utils.CalcPlaneEqn(pos, normal);

        // Generated columns rise to the highest corner of the sloped ceiling and imported ones
        // drop to the lowest; e.g. corners at 2.6 and 2.7 give 2.7 for generated geometry.
        var outline = GetOutline(true);
        for (int i = 0; i < outline.Length; i ++)
        {
            if (HasBit(ColumnFlags.AutoGeometry))
            {
                if (outline[i].y > height)
                { // if any end is outside boundary of the mesh, then use the highest point
                    height = outline[i].y;
                }
            }
            else
            { // if any end is outside boundary of the mesh, then use the lowest point
                if (outline[i].y < height)
                {
                    height = outline[i].y;
                }
            }

        }
        var dims = objInfo.dimensions;
        dims.y = height;
        objInfo.SetSize(dims);

    }

    public void RequestUpdateHeight()
    {
        // The flag prevents duplicate entries in the shared list.
        if (!HasBit(ColumnFlags.NeedHeight))
        {
            SetBits(ColumnFlags.NeedHeight);
            needHeightsList.Add(this);
        }
    }

    public static void ApplyAllHeightUpdates()
    {
        for (int i = 0; i < needHeightsList.Count; i ++)
        {
            // Unity's null check skips columns destroyed since they were queued.
            if (needHeightsList[i] != null)
            {
                needHeightsList[i].UpdateHeight();
            }
        }
        // The list is emptied only after all pending columns are processed.
        needHeightsList.Clear();
    }

    public void OnSelect()
    {
        // On the first selection prev stays null; afterwards it holds the column selected before
        // the current one.
        if (lastSelectedColumn != null)
        {
            prevSelectedColumn = lastSelectedColumn;
        }
        lastSelectedColumn = this;
    }

    public bool HasPreviouslySelected()
    {
        // Reports whether any column has ever been selected, not whether this one has.
        return lastSelectedColumn != null || prevSelectedColumn != null;
    }

    /// <summary>
    /// Only NewObject copies trims, materials and geometry; Snapping and AlreadySnapped just
    /// request a height update.
    /// </summary>
    public enum InheritanceType
    {
        NewObject,
        Snapping,
        AlreadySnapped
    };

    public void InheritPropertiesFrom(Column from, InheritanceType inheritanceType)
    {
        if (inheritanceType == InheritanceType.NewObject)
        {
            var objInfo = GetObjectInfo();
            var fromObjInfo = from.GetObjectInfo();
            // The true argument is forwarded to both Skirting.InheritFrom calls.
            skirting.InheritFrom(from.skirting, true);
            cornice.InheritFrom(from.cornice, true);
            CopyAllMaterialsFrom(from);
            RequestGeometryUpdate();
        }
        // Runs for every inheritance type, since snapping can change which ceiling applies.
        RequestUpdateHeight();
    }

    public void InheritProperties(SnapJunction junction, SnapSocket toSocket)
    {
        Column snappedTo = null;
        // Takes the first socket whose snap shape belongs to a column; later sockets are ignored.
        for (int i = 0; i < junction.sockets.Count; i ++)
        {
            var socket = junction.sockets[i];
            var snap = socket.snapShape;
            if (snap != null)
            {
                snappedTo = snap.GetColumn();
                if (snappedTo != null)
                {
                    InheritPropertiesFrom(snappedTo, InheritanceType.Snapping);
                    return;
                }
            }
        }
    }

    public void InheritProperties()
    {
        // Preference order: the last selected column, then the previous one, skipping this column
        // itself.
        if (lastSelectedColumn != null && lastSelectedColumn != this)
        {
            InheritPropertiesFrom(lastSelectedColumn, InheritanceType.NewObject);
        }
        else if (prevSelectedColumn != null && prevSelectedColumn != this)
        {
            InheritPropertiesFrom(prevSelectedColumn, InheritanceType.NewObject);
        }
        else
        {
            var objInfo = GetObjectInfo();
            int storeyIdx = CameraController.self.GetStorey(objInfo.gameObject).index;
            int minStoreyDist = Int32.MaxValue;
            float minDist = Single.MaxValue;
            Column better = null;
            ObjectInfo testObj = null;
            // ForEachObject is called with the previous result until it returns null, visiting
            // each object in turn.
            while ((testObj = CameraController.self.ForEachObject(testObj)) != null)
            {
                var testColumn = testObj.GetColumn();
                if (testColumn == null || testColumn == this)
                {
                    continue;
                }

                int testStoreyIdx = CameraController.self.GetStorey(testObj.gameObject).index;
                int testStoreyDist = testStoreyIdx - storeyIdx;
                if (testStoreyDist < 0)
                {
                    testStoreyDist = -testStoreyDist;
                }

                var planeVec = testObj.transform.position - objInfo.transform.position;
                planeVec.y = 0f;
                float testDist = planeVec.magnitude;
                // Storey distance ranks first and horizontal distance breaks ties, e.g. a column
                // on the same storey 5 m away beats one a storey apart 1 m away.
                if (better == null || testStoreyDist < minStoreyDist || (testStoreyDist == minStoreyDist && testDist < minDist))
                {
                    minStoreyDist = testStoreyDist;
                    minDist = testDist;
                    better = testColumn;
                }
            }

            if (better != null)
            {
                InheritPropertiesFrom(better, InheritanceType.NewObject);
            }
        }
    }

    public void SendPropertiesToConnectedObjects()
    {
        // Columns without a snap shape have no connections, so nothing is sent.
        var snap = GetObjectInfo().snapShape;
        if (snap == null)
        {
            return;
        }

        var all = snap.GetAllConnected();
        for (int i = 0; i < all.Count; i ++)
        {
            // The object cast forces a reference comparison so the column's own snap shape is
            // skipped.
            if ((object) all[i] != snap)
            {
                var other = all[i].GetColumn();
                if (other != null)
                {
                    // With AlreadySnapped, each connected column only requests a height update.
                    other.InheritPropertiesFrom(this, InheritanceType.AlreadySnapped);
                }
            }
        }
    }

    GameObject _selectionPropertyGO = null;
    public GameObject selectionObjectGO
    {
        get
        {
            if (_selectionPropertyGO == null)
            {
                // Searches upward from the parent and takes the first ObjectInfo found; the result
                // is cached for later reads.
                _selectionPropertyGO = transform.parent.GetComponentInParent<ObjectInfo>().gameObject;
            }
            return _selectionPropertyGO;
        }
    }

    public void Select(SelectElementViewHandler viewHandler, bool flag)
    {
        ISelectionObjectExtensions.DefaultSelect(this, flag);
        Highlight(viewHandler, flag);
    }

    public void Highlight(SelectElementViewHandler viewHandler, bool flag)
    {
        // Columns snapped to a wall highlight in the snap colour, others in the normal highlight
        // colour.
        var color = GetObjectInfo() != null && GetObjectInfo().snappedWall
            ? CameraController.self.highlightSnapColor
            : CameraController.self.highlightColor;

        // Only the body geometry is highlighted; skirting and cornice objects are not passed.
        var shaderHighlightCmd = new ShaderHighlight(geomObj, flag, color);

        shaderHighlightCmd.Execute();
    }

    public Vector3 GetCurveStart()
    {
        // The curve runs across the width along local x; e.g. width 0.5 gives start (-0.25, 0, 0)
        // and end (0.25, 0, 0).
        return new Vector3(-GetDimensions().x / 2f, 0f, 0f);
    }
    public Vector3 GetCurveEnd()
    {
        return new Vector3(+GetDimensions().x / 2f, 0f, 0f);
    }
    public Vector3 GetChordDirection()
    {
        return (Vector3.right);
    }

    public string GetCurveName()
    {
        // Returns the name of the GameObject this component is on.
        return (name);
    }
}
