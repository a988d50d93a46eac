/*
 * Builds and maintains a kitchen bench from three child meshes: a top, its sides and a profiled
 * top edge. The shape comes from the outline of the snap shape on the ObjectInfo two levels up the
 * hierarchy. Init creates the edge profile, two material slots and the child objects, then flags
 * that ObjectInfo for a rebuild, and ApplyGeometryUpdate later rebuilds only while the flag is
 * set. Changes spread between benches: setting a material pushes all properties to the benches
 * snapped to this one, and a new bench copies them from the last selected, the previously selected
 * or the nearest bench.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KitchenBench : BaseObject, ISpecialSelectionObject, ISelectionObject, ISnappableDynamicObject, ICurveUser
{
    /// <summary>
    /// Top and Side are the slots of materialRefs and Count sizes that array. Default (-1) means
    /// "same slot as the target" in CopyMaterialFrom and is out of range for GetMaterialRef.
    /// </summary>
    public enum MaterialIndex { Top = 0, Side, Count, Default = -1 }
    /// <summary>
    /// Decides which of this bench's own dimensions survive InheritPropertiesFrom: NewObject keeps
    /// only x, the others keep x and z.
    /// </summary>
    public enum InheritanceType { NewObject, Snapping, AlreadySnapped }

    public        Skirting                         edgeShape;
    public        Curve                            curve;

    public        MaterialReference[]              materialRefs;

    private       GameObject                       topObj;
    private       GameObject                       sideObj;
    private       GameObject                       topEdges;
    private       GameObject                       _selectionPropertyGO;

    /// <summary>
    /// Static, so shared by every bench. OnSelect updates these, and the parameterless
    /// InheritProperties reads them to choose a source bench.
    /// </summary>
    static        KitchenBench                     lastSelectedBench;
    static        KitchenBench                     prevSelectedBench;

    public KitchenBench()
    {
        curve = new Curve(this, DefineCurveUsing.Radius);
    }

    /// <summary>
    /// Init runs before registration, so the tracker only ever sees a bench whose materials and
    /// child meshes exist.
    /// </summary>
    void Awake()
    {
        Init();
        SceneTrackers.CreateBench(this);
    }
    void OnDestroy()
    {
        SceneTrackers.DestroyBench(this);
    }
    public void Init()
    {
        // A non-null topObj means Init already ran, so repeated calls neither rebuild the children
        // nor reset materials.
        if (topObj != null)
            return;

        edgeShape = new Skirting((ObjectInfo)null, ProfileType.BENCH_TOP, false, 1.0f);
        // Stays null when no bench-top edge asset is configured, and SetProfile receives that
        // null.
        string profileName = null;
        if (ReadIFC.self.benchTopEdgeAsset != null)
            profileName = "Profiles/BenchTop/" + ReadIFC.self.benchTopEdgeAsset.name;
        edgeShape.SetProfile(profileName, ReadIFC.self.profileScale, UndoType.Unknown, null, false);

        // The array must exist before SetMaterial indexes it. Propagation is off because nothing
        // is connected yet. ApplyMaterial does nothing here since topObj is still null, and
        // InitGeometry applies the materials later.
        materialRefs = MaterialReference.CreateArray((int) MaterialIndex.Count);
        SetMaterial(MaterialIndex.Top , ReadIFC.self.benchTopMaterial , false);
        SetMaterial(MaterialIndex.Side, ReadIFC.self.benchSideMaterial, false);

        InitGeometry();
    }

    //================================
    // Materials
    //================================
    public MaterialIndex GetMaterialIndex(GameObject obj)
    {
        // Anything that is not the side mesh, including the top edge mesh, counts as Top.
        if (obj == topObj  ) return MaterialIndex.Top;
        if (obj == sideObj ) return MaterialIndex.Side;
        return MaterialIndex.Top;
    }
    public GameObject GetObject(MaterialIndex materialIndex)
    {
        switch (materialIndex) {
            case MaterialIndex.Top   : return topObj  ;
            case MaterialIndex.Side  : return sideObj ;
            default                  : return null;
        }
    }
    /// <summary>
    /// Returns null for any index outside 0..Count-1, including Default.
    /// </summary>
    public MaterialReference GetMaterialRef(MaterialIndex materialIndex)
    {
        int idx = (int) materialIndex;
        if (idx < 0 || idx >= materialRefs.Length)
            return null;
        return materialRefs[idx];
    }
    public void ApplyMaterial(MaterialIndex materialIndex)
    {
        MaterialReference  mr  = GetMaterialRef(materialIndex);
        // The Top material covers both the flat top and the profiled edge mesh, so both always
        // match.
        if (materialIndex == MaterialIndex.Top) {
            if (topObj != null) {
                mr.ApplyMaterial(topObj, 0);
                mr.ApplyMaterial(topEdges, 0);
            }
        }
        else if (materialIndex == MaterialIndex.Side) {
            if (sideObj != null)
                mr.ApplyMaterial(sideObj, 0);
        }
    }
    public void ApplyAllMaterials()
    {
        for (int i=0; i<(int) MaterialIndex.Count; i++)
            ApplyMaterial((MaterialIndex) i);
    }
    public void CopyMaterialFrom(MaterialIndex toIndex, KitchenBench fromVec, MaterialIndex fromIndex = MaterialIndex.Default)
    {
        // With Default, slot N of this bench copies slot N of the source.
        if (fromIndex == MaterialIndex.Default)
            fromIndex = toIndex;
        GetMaterialRef(toIndex).Set(fromVec.GetMaterialRef(fromIndex));
        ApplyMaterial(toIndex);
    }
    public void CopyAllMaterialsFrom(KitchenBench fromVec)
    {
        for (int i=0; i<materialRefs.Length; i++)
            CopyMaterialFrom((MaterialIndex) i, fromVec);
    }
    /// <summary>
    /// Stores the variant, shows it at once, and by default pushes all properties to connected
    /// benches. Each of them copies through CopyAllMaterialsFrom, not SetMaterial, so the push does
    /// not recurse back.
    /// </summary>
    public void SetMaterial(MaterialIndex materialIndex, MaterialVariant matVariant, bool applyToAllSnappedBenches = true)
    {
        GetMaterialRef(materialIndex).Set(matVariant);
        ApplyMaterial(materialIndex);
        if (applyToAllSnappedBenches) 
            SendPropertiesToConnectedObjects();
    }
    /// <summary>
    /// BasicMaterial.Find turns a plain Unity material into the variant the slot stores.
    /// </summary>
    public void SetMaterial(MaterialIndex materialIndex, Material material, bool applyToAllSnappedBenches = true)
    {
        SetMaterial(materialIndex, BasicMaterial.Find(material), applyToAllSnappedBenches);
    }
    public void SetTopMaterial(MaterialVariant matVariant, bool applyToAllSnappedBenches = true)
    {
        SetMaterial(MaterialIndex.Top, matVariant, applyToAllSnappedBenches);
    }
    public void SetSideMaterial(MaterialVariant matVariant, bool applyToAllSnappedBenches = true)
    {
        SetMaterial(MaterialIndex.Side, matVariant, applyToAllSnappedBenches);
    }
    
    //================================
    // Geometry
    //================================
    void InitGeometry()
    {
        // Removes any existing children first, so the bench always ends with exactly these three
        // tagged mesh objects. The BoxCollider is added only once. The meshes stay empty until
        // ApplyGeometryUpdate runs for the requested update.
        Utils.DestroyChildren(transform);
        topObj   = Utils.CreateEmptyMeshObject("Top"    , null, transform);
        sideObj  = Utils.CreateEmptyMeshObject("Sides"  , null, transform);
        topEdges = Utils.CreateEmptyMeshObject("TopEdge", null, transform);
        topObj  .tag = "BenchPart";
        sideObj .tag = "BenchPart";
        topEdges.tag = "BenchPart";

        if (GetComponent<BoxCollider>() == null)
            gameObject.AddComponent<BoxCollider>();

        ApplyAllMaterials();
        RequestGeometryUpdate();
    }
    /// <summary>
    /// The owning ObjectInfo is the grandparent. A shallower hierarchy gives null, which
    /// RequestGeometryUpdate and ApplyGeometryUpdate tolerate but GetDimensions does not.
    /// </summary>
    public ObjectInfo GetObjectInfo()
    {
        if (transform.parent == null || transform.parent.parent == null)
            return null;
        return transform.parent.parent.GetComponent<ObjectInfo>();
    }
    Vector3 GetDimensions()
    {
        return GetObjectInfo().dimensions;
    }
    /// <summary>
    /// Connected benches map their top by world XZ, so the mapping does not depend on each bench's
    /// local frame. A free bench uses its local XZ.
    /// </summary>
    Vector2 TopPointToUV(Vector3 pt, bool isConnected)
    {
        if (isConnected)
            return Utils.To2D(transform.TransformPoint(pt));
        else
            return Utils.To2D(pt);
    }
    /// <summary>
    /// Side UVs are plain lengths: u runs along the edge and v up the face, in model units.
    /// </summary>
    Vector2 SidePointToUV(float x, float y)
    {
        return new Vector2(x, y);
    }
    
    /// <summary>
    /// Builds the flat top face from the snap outline. Entry i of hasProfile refers to the edge
    /// from vertex i to vertex i+1. prevDirs and nextDirs are not read here.
    /// </summary>
    void UpdateTop(ref Vector3[] outline, ref bool[] hasProfile, ref Vector3[] prevDirs, ref Vector3[] nextDirs)
    {
        if (outline == null)
            return;

        var allVerts   = new List<Vector3>();
        var allNorms   = new List<Vector3>();
        var allUVs     = new List<Vector2>();
        var allTris    = new List<int>();

        // The bench transform sits at half height, so the top face lies at +halfDim.y in local
        // space. The outline array is raised to that height in place.
        Vector3  halfDim = GetDimensions()/2;                        
        Vector2[] uv = new Vector2[outline.Length];
        int i;
        for (i = 0; i < outline.Length; i++) {
            outline[i].y = halfDim.y;
        }
        Vector3[] outline1 = outline;

        if (edgeShape != null) {
            Vector2[] profile = Skirting.GetProfile(edgeShape);
            // Width is the x span between the first and last profile points. A width within 0.001
            // of zero leaves the top outline unchanged.
            float profileWidth = profile[0].x - profile[profile.Length-1].x;
            if (!Utils.AlmostZero(profileWidth, 0.001f)) {
                outline1 = new Vector3[outline.Length];
                
                Vector3 isect, prevPt, nextPt, prevPrevDir = Vector3.zero, prevDir, prevSide = Vector3.zero, nextSide;
                // Seeds the loop with the closing edge (last vertex to vertex 0), so vertex 0 sees
                // it as its incoming edge. The side vectors are the left perpendiculars (-z, 0, x)
                // of each direction.
                int prevIdx = outline.Length - 1;
                prevDir  = (outline[0] - outline[prevIdx]).normalized;
                nextSide = new Vector3(-prevDir.z, 0, prevDir.x);
                // Per vertex: prevPrevDir and prevSide belong to the incoming edge, prevDir and
                // nextSide to the outgoing one. Each profiled edge line is shifted by profileWidth
                // along its side vector and the two lines are intersected. Example: incoming edge
                // +x, outgoing edge +z, both profiled, width 0.02, corner (0,0): prevPt is
                // (0,0.02) heading +x, nextPt is (-0.02,0) heading +z, so the corner moves to
                // (-0.02,0.02).
                for (i = 0; i < outline.Length; i++) {
                    int nextIdx = Utils.IncMod(i, outline.Length);
                    prevPrevDir  = prevDir;
                    prevSide     = nextSide;

                    prevDir  = (outline[nextIdx] - outline[i]).normalized;
                    nextSide = new Vector3(-prevDir.z, 0, prevDir.x);

                    outline1[i] = outline[i];
                    if (hasProfile[i] || hasProfile[prevIdx]) {
                        prevPt = outline[i];
                        if (hasProfile[prevIdx])
                            prevPt += profileWidth * prevSide;
                            
                        nextPt = outline[i];
                        if (hasProfile[i])
                            nextPt += profileWidth * nextSide;

                        // When the two edge lines give no intersection, the shifted start of the
                        // outgoing edge is used instead.
                        if (Utils.IsectRaysXZ(out isect, prevPt, prevPrevDir, nextPt, prevDir))
                            outline1[i] = isect;
                        else
                            outline1[i] = nextPt;
                    }
                    prevIdx = i;
                }
            }
        }
        
        bool isConnected = GetObjectInfo().IsConnected();        
        for (i=0; i<outline1.Length; i++)
            uv[i] = TopPointToUV(outline1[i], isConnected);            
            
        // The adjusted outline becomes one upward-facing polygon with the UVs computed above.
        Utils.AddConvexPolygon(allVerts, allNorms, allUVs, allTris, 
            outline1, 
            Vector3.up,
            uv,
            false
        );
        // The shared mesh is cleared and refilled, so the top MeshFilter keeps the same Mesh
        // instance.
        Mesh mesh = topObj.GetComponent<MeshFilter>().sharedMesh;
        mesh.Clear();
        mesh.vertices  = allVerts.ToArray();
        mesh.normals   = allNorms.ToArray();
        mesh.uv        = allUVs.ToArray();
        mesh.triangles = allTris.ToArray();
        mesh.RecalculateBounds();
    }

    /// <summary>
    /// Appends one vertical quad for the edge startPt→endPt to the shared lists. For a profiled
    /// edge it also adds a profile piece to edgeMeshes along the quad's upper border.
    /// </summary>
    void UpdateSide(Vector3 startPt, Vector3 endPt, bool hasProfile, Vector3 prevDir, Vector3 nextDir, List<Vector3> allVerts, List<Vector3> allNorms, List<Vector2> allUVs, List<int> allTris, List<PolyMesh> edgeMeshes)
    {
        var pts = new Vector3[4];
        var uvs = new Vector2[4];
        
        // The bench is centred vertically, so the face spans ±half the height.
        float upper =  GetDimensions().y/2;
        float lower = -upper;
        if (edgeShape == null)
            hasProfile = false;
                        
        Vector2[] profileCoords = null;
        // On a profiled edge the flat face stops below the profile. Example: height 0.04 and
        // profile height 0.01 make the face run from -0.02 to 0.01, a v span of 0.03.
        if (hasProfile) {
            profileCoords = Skirting.GetProfile(edgeShape);
            upper -= edgeShape.GetHeight();
        }

        // Corners run end-lower, end-upper, start-upper, start-lower. pts[1] and pts[2] are the
        // upper border that the profile follows.
        pts[0] = endPt;
        pts[1] = endPt;
        pts[0].y = lower;
        pts[1].y = upper;
        
        pts[2] = startPt;
        pts[3] = startPt;
        pts[2].y = upper;
        pts[3].y = lower;

        // The quad's normal is the left perpendicular of the edge direction, the same convention
        // UpdateTop uses to shift profiled edges.
        Vector3 dirPt = endPt - startPt;
        float width = dirPt.magnitude;
        dirPt = dirPt/width;        
        Vector3 side  = new Vector3(-dirPt.z, 0, dirPt.x);
        uvs[0] = SidePointToUV(0    , 0            );
        uvs[1] = SidePointToUV(0    , upper - lower);
        uvs[2] = SidePointToUV(width, upper - lower);
        uvs[3] = SidePointToUV(width, 0            );

        Utils.AddConvexPolygon(allVerts, allNorms, allUVs, allTris,
            pts, 
            side,
            uvs,
            false
        );
        
        // The negated neighbour directions set how the profile piece is cut at each end.
        if (hasProfile) {
            Utils.CreateSkirtingBoard(edgeMeshes, "", ReadIFC.GeometryType.SKIRTING,
                profileCoords, pts[1], pts[2], 
                -nextDir, -prevDir, Vector3.up, side, true, true, edgeShape, 0, null, null);
        }        
    }
    
    /// <summary>
    /// Walks every outline edge, wrapping from the last vertex to vertex 0. All side quads go into
    /// the side mesh, and all profile pieces are merged into the top edge mesh.
    /// </summary>
    void UpdateSides(ref Vector3[] outline, ref bool[] hasProfile, ref Vector3[] prevDirs, ref Vector3[] nextDirs)
    {
        var allVerts   = new List<Vector3>();
        var allNorms   = new List<Vector3>();
        var allUVs     = new List<Vector2>();
        var allTris    = new List<int>();

        var edgeMeshes = new List<PolyMesh>();

        for (int i=0; i < outline.Length; i++) {
            int nextIdx = Utils.IncMod(i, outline.Length);
            UpdateSide(
                outline[i], outline[nextIdx], 
                hasProfile[i], prevDirs[i], nextDirs[i], 
                allVerts, allNorms, allUVs, allTris, edgeMeshes);
        }
        Mesh mesh = sideObj.GetComponent<MeshFilter>().sharedMesh;
        mesh.Clear();
        mesh.vertices  = allVerts.ToArray();
        mesh.normals   = allNorms.ToArray();
        mesh.uv        = allUVs.ToArray();
        mesh.triangles = allTris.ToArray();
        mesh.RecalculateBounds();

        // The edge mesh is cleared before merging, so it stays empty when the merge yields
        // nothing.
        mesh = topEdges.GetComponent<MeshFilter>().sharedMesh;
        mesh.Clear();
            
        PolyMesh finalMesh = PolyMesh.MergeMeshes(edgeMeshes);
        if (finalMesh != null) {
            finalMesh.GenerateNormals();
            finalMesh.Triangulate(mesh, 0.001f);
            mesh.name = "TopEdges";

            mesh.RecalculateBounds();
        }
    }
    /// <summary>
    /// Only raises the flag on the ObjectInfo; the actual rebuild happens in ApplyGeometryUpdate.
    /// Nothing happens when the bench has no ObjectInfo.
    /// </summary>
    public void RequestGeometryUpdate()
    {
        var info = GetObjectInfo();
        if (info != null)
            info.RequestGeometryUpdate();        
    }
    public void ApplyGeometryUpdate()
    {
        var info = GetObjectInfo();
        if (info == null)
            return;
        // The flag is cleared before rebuilding, so each request leads to at most one rebuild.
        if (!info.HasBit(ObjectFlags.NeedGeometry))
            return;
        
        info.ClearBit(ObjectFlags.NeedGeometry);
        
        // Lifting the transform by half the height puts the bench bottom at local y = 0 under its
        // parent.
        Vector3  pos = transform.localPosition;
        pos.y = info.dimensions.y / 2;
        transform.localPosition = pos;        

        if (info.snapShape != null) {
            info.snapShape.UpdateRect();
            MainSystem.shared.InformFor2DRefresh(info.gameObject);       // The edited snapShape, is cached in 2D View. Refresh it.
            bool[] hasProfile;
            Vector3[] outline, prevDirs, nextDirs;
            // The same outline arrays feed both builds. UpdateTop changes the y values in place,
            // and UpdateSide overrides them.
            outline = info.snapShape.GetLocalOutline(out hasProfile, out prevDirs, out nextDirs);
            UpdateTop (ref outline, ref hasProfile, ref prevDirs, ref nextDirs);
            UpdateSides(ref outline, ref hasProfile, ref prevDirs, ref nextDirs);
        }
        
        // The collider is centred and covers the full dimensions of the bench.
        BoxCollider c = GetComponent<BoxCollider>();
        c.center = Vector3.zero;
        c.size   = info.dimensions;
        
        info.UpdateHoles();
        
        var go = info.gameObject;
        if (CameraController.sceneHighlighter != null && CameraController.sceneHighlighter.IsObjectHighlighted(go))
            CameraController.sceneHighlighter.UpdateHighlight(go);
    }
    
    /// <summary>
    /// The previous "last" moves to prevSelectedBench, so selecting the same bench twice makes both
    /// fields point to it.
    /// </summary>
    public void OnSelect()
    {
        if (lastSelectedBench != null)
            prevSelectedBench = lastSelectedBench;
        lastSelectedBench = this;
    }
    /// <summary>
    /// Checks the static fields, so it is true once any bench has been selected, whichever bench
    /// asks.
    /// </summary>
    public bool HasPreviouslySelected()
    {
        return lastSelectedBench != null || prevSelectedBench != null;
    }
    /// <summary>
    /// Example: own size (2, 0.04, 0.6), source (1.5, 0.03, 0.65). NewObject gives (2, 0.03, 0.65);
    /// Snapping or AlreadySnapped gives (2, 0.03, 0.6). Edge profile and all materials are copied
    /// as well, followed by a geometry request.
    /// </summary>
    public void InheritPropertiesFrom(KitchenBench from, InheritanceType inheritanceType)
    {
        // A bench takes over the properties of an existing one (new, snapping or already snapped)
        {
            //let's inherit thickness property, for shape consistency, not sure if this is needed.
            ObjectInfo info             = GetObjectInfo();
            Vector3    fromThicknessVec = from.GetObjectInfo().dimensions;

            fromThicknessVec.x = info.dimensions.x;
            if (inheritanceType != InheritanceType.NewObject)
                fromThicknessVec.z = info.dimensions.z;
            info.SetSize(fromThicknessVec);

            edgeShape.InheritFrom(from.edgeShape, true);

            CopyAllMaterialsFrom(from);
            RequestGeometryUpdate();

            return;
        }
    }

    /// <summary>
    /// Copies from the first socket, in list order, whose snap shape has a bench, and stops there.
    /// If no socket has a bench, nothing changes.
    /// </summary>
    public void InheritProperties(SnapJunction junction, SnapSocket toSocket)
    {
        KitchenBench benchToInheritFrom = null;
        for (int i=0; i < junction.sockets.Count; i++) {
            SnapShape snapShape = junction.sockets[i].snapShape;
            if (snapShape != null) {
                benchToInheritFrom = snapShape.GetKitchenBench();
                if (benchToInheritFrom != null) {
                    InheritPropertiesFrom(benchToInheritFrom, InheritanceType.Snapping);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// The source is the last selected bench, then the previously selected one, skipping this
    /// bench. After that comes the bench closest in storey index, with ties broken by horizontal
    /// distance. If no other bench exists, nothing changes.
    /// </summary>
    public void InheritProperties()
    {
        if (lastSelectedBench != null && lastSelectedBench != this) {
            InheritPropertiesFrom(lastSelectedBench, InheritanceType.NewObject);
            return;
        }
        if (prevSelectedBench != null && prevSelectedBench != this) {
            InheritPropertiesFrom(prevSelectedBench, InheritanceType.NewObject);
            return;
        }

        ObjectInfo myInfo        = this.GetObjectInfo();
        int        myStoreyIndex = CameraController.self.GetStorey(myInfo.gameObject).index;    // My storey
        int        bestStoreyDelta = int.MaxValue;      // If the storeyIndex is the match, set to 0, else the diff in level indexs.
        float      bestDist        = float.MaxValue;
        KitchenBench closest       = null;
        ObjectInfo info = null;
        // ForEachObject takes the previous object and returns the next one; null ends the walk.
        while ((info = CameraController.self.ForEachObject(info)) != null) {
            KitchenBench bench = info.GetKitchenBench();
            if (bench != null && bench != this) {
                int storeyDelta = CameraController.self.GetStorey(info.gameObject).index - myStoreyIndex;
                if (storeyDelta < 0) storeyDelta = -storeyDelta;
                Vector3 diff = info.transform.position - myInfo.transform.position;
                diff.y = 0;
                float distFromMe = diff.magnitude;
                // && binds tighter than ||, so distance decides only between equal storey gaps.
                // Example: a bench on the same storey 5 m away beats one a storey above 1 m away.
                if (closest == null || storeyDelta < bestStoreyDelta || storeyDelta == bestStoreyDelta && distFromMe < bestDist) {
                    bestStoreyDelta = storeyDelta;
                    bestDist        = distFromMe;
                    closest         = bench;
                }
            }
        }
        if (closest != null) {
            InheritPropertiesFrom(closest, InheritanceType.NewObject);
            return;
        }
    }
    /// <summary>
    /// Pushes this bench's height, edge profile and materials to every other bench connected
    /// through its snap shape. AlreadySnapped keeps each target's own length and depth.
    /// </summary>
    public void SendPropertiesToConnectedObjects()  // For a snapped bench
    {
        SnapShape snapShape = GetObjectInfo().snapShape;
        if (snapShape == null)
            return;
        var connectedShapes = snapShape.GetAllConnected();
        for (int i=0; i< connectedShapes.Count; i++) {
            if (connectedShapes[i] == snapShape)
                continue;
            KitchenBench connectedBench = connectedShapes[i].GetKitchenBench();
            if (connectedBench != null)
                connectedBench.InheritPropertiesFrom(this, InheritanceType.AlreadySnapped);
        }
    }
    /// <summary>
    /// Resolved on first access by searching upward from the parent, then cached.
    /// </summary>
    public GameObject selectionObjectGO {
        get {
            if (_selectionPropertyGO == null) {
                _selectionPropertyGO = transform.parent.GetComponentInParent<ObjectInfo>().gameObject;
            }
            return _selectionPropertyGO;
        }
    }
    public void Select(SelectElementViewHandler viewHandler, bool flag) {
        this.DefaultSelect(flag);
        Highlight(viewHandler, flag);
    }
    /// <summary>
    /// A view handler named "BenchTop" highlights the top and its edge mesh; any other handler
    /// highlights the sides. Snapped-to-wall benches use the snap colour.
    /// </summary>
    public void Highlight(SelectElementViewHandler viewHandler, bool flag) {
        bool isTop = viewHandler.viewHandlerName == "BenchTop";
        Color color = GetObjectInfo() != null && GetObjectInfo().snappedWall ? CameraController.self.highlightSnapColor : CameraController.self.highlightColor;

        if (isTop) {
            ShaderHighlight shaderHighlightTop = new ShaderHighlight(topObj, flag, color, true);
            shaderHighlightTop.Execute();

            ShaderHighlight shaderHighlightEdge = new ShaderHighlight(topEdges, flag, color, true);
            shaderHighlightEdge.Execute();
        } else {
            ShaderHighlight shaderHighlightSide = new ShaderHighlight(sideObj, flag, color, true);
            shaderHighlightSide.Execute();
        }
    }

    /// <summary>
    /// The curve chord runs along local x across the full length at y = 0. Example: length 2 gives
    /// (-1,0,0) to (1,0,0).
    /// </summary>
    public Vector3 GetCurveStart()
    {
        return new Vector3(-GetDimensions().x/2, 0, 0);
    }
    public Vector3 GetCurveEnd()
    {
        return new Vector3(+GetDimensions().x/2, 0, 0);
    }
    public Vector3 GetChordDirection()
    {
        return Vector3.right;
    }
    public string GetCurveName()    // Used for Edit Channels
    {
        return name;
    }
       
}
