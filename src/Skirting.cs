/*
 * Models one moulding profile (base skirting, cornice, door or window architrave, sill or apron)
 * hung on a parent: a wall vector, one side of an opening, or an object info. SetProfile loads the
 * profile text resource by path, reads its points through the skirting points evaluator and caches
 * depth and height, which GetDepth and GetHeight report only while isEnabled holds. GetGameObject
 * finds the scene object in the parent slot chosen by type and parent kind, creating and storing
 * it when asked. Materials are read and written through the parent's MaterialReference and pushed
 * onto each object in skirtingObjects.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class Skirting:ISpecialSelectionObject
{
	public ProfileType		type;
	/// <summary>
	/// Parent links are not serialized, so they stay null after deserialization until code assigns
	/// them again.
	/// </summary>
	[System.NonSerialized]
	public WallVec		wallVec;				// the parent WallVec
	[System.NonSerialized]
	public Opening		opening;				// the parent Opening
	[System.NonSerialized]
	public ObjectInfo	objectInfo;				// the parent ObjectInfo
	/// <summary>
	/// Index into the opening's per-side arrays (archObj, sillObj, apronObj) and into
	/// opening.GetWallSide; the wall and object constructors set 0.
	/// </summary>
	public int			whichSide;
	public float		scale;


	/// <summary>
	/// Cached from the loaded profile by SetProfile and reset to 0 when the profile is cleared;
	/// GetDepth and GetHeight hide them while disabled.
	/// </summary>
	private float 		depth;
	private float 		height;
	public bool			capBase;
	public string		profileAssetPath;
	public TextAsset 		profileAsset;
	public GameObject	skirtingObject;
	/// <summary>
	/// Every scene object carrying this profile's geometry, used for highlighting and material
	/// application; skirtingObject holds the last one added and serves as the selection object.
	/// </summary>
	private List<GameObject>			skirtingObjects;
	/// <summary>
	/// Raw on/off flag; isEnabled also requires a profile path and, for base and cornice, a visible
	/// floor or ceiling.
	/// </summary>
	public bool			_isEnabled=true;

	public bool isEnabled{
		get{
			// For example, a base skirting with _isEnabled true and a path set still reports false
			// when its room hides the floor, so GetDepth returns 0 and Same treats it as absent.
			if (!_isEnabled || string.IsNullOrEmpty(profileAssetPath))
				return false;
			
			if (type == ProfileType.BASE ||
				type == ProfileType.CORNICE) {
				// Base and cornice need a room to decide visibility; with no room they count as
				// disabled, while opening types skip this check.
				ArchRoom	room	= GetRoom();
				if (room == null)
					return false;
				// if the room's floor is not drawn, the skirting should also not be drawn
				if (type == ProfileType.BASE &&
					room.IsFloorHidden()) {
					return false;
				}
				// if the room's ceiling is not drawn, the cornice (ceiling cap) should also not be drawn
				if (type == ProfileType.CORNICE &&
					room.IsCeilingHidden()) {
					return false;
				}
			}

			return true;
		}
		set{
			_isEnabled = value;
		}
	}
	public List<GameObject> GetSkirtingObjects{
		get{
			return skirtingObjects;
		}
	}
	
	public Skirting(WallVec parentWallVec, ProfileType profileType, bool capProfileBase=true, float profileScale=1.0f){
		Init(profileType, capProfileBase, profileScale);
		wallVec  = parentWallVec;
		whichSide = 0;
	}
	
	public Skirting(Opening parentOpening, int wallSideIndex, ProfileType profileType, bool capProfileBase=true, float profileScale=1.0f){
		Init(profileType, capProfileBase, profileScale);
		opening = parentOpening;
		whichSide = wallSideIndex;
		if (skirtingObjects == null)
			skirtingObjects = new List<GameObject>();
	}

	public Skirting(Opening parentOpening, ProfileType profileType){
		Init(profileType);
		opening = parentOpening;
		// This overload leaves whichSide at its default 0 and creates the scene object right away,
		// so it fills the opening's side-0 slot.
		GetGameObject(true);
	}

	public Skirting(ObjectInfo parentObject, ProfileType profileType, bool capProfileBase=true, float profileScale=1.0f){
		Init(profileType, capProfileBase, profileScale);
		objectInfo = parentObject;
		whichSide = 0;
	}

	public Skirting(Skirting skirting){
		Init(skirting.type, skirting.capBase, skirting.scale);
		wallVec = skirting.wallVec;
		opening = skirting.opening;
		objectInfo = skirting.objectInfo;
		whichSide = skirting.whichSide;
		// Parents are copied before InheritFrom so the material lookup resolves through the same
		// owner; the object list is a fresh empty one from Init.
		InheritFrom(skirting, true);
	}

	void Init(ProfileType profileType, bool capProfileBase=true, float profileScale=1.0f){
		type = profileType;
		scale = profileScale;
		capBase = capProfileBase;
		if (skirtingObjects == null)
			skirtingObjects = new List<GameObject>();
	}

	/// <summary>
	/// Copies dimensions, path, loaded asset and the raw enable flag; a null source leaves this
	/// skirting unchanged. With inheritMaterials, the source's resolved material is written into
	/// this skirting's own material reference.
	/// </summary>
	public void InheritFrom(Skirting skirting, bool inheritMaterials){
		if (skirting == null)
			return;
		depth = skirting.depth;
		height = skirting.height;
		profileAssetPath = skirting.profileAssetPath;
		profileAsset = skirting.profileAsset;
		_isEnabled = skirting._isEnabled;
		if (inheritMaterials) {
			Material mat = skirting.GetMaterial();
			SetMaterial(mat);
		}
	}

	/// <summary>
	/// Disabled skirtings are first turned into null, so two disabled ones compare equal and a
	/// disabled one never equals an enabled one. Enabled ones match by reference, by the same
	/// asset, or by equal asset names; two enabled skirtings whose assets are both null also match.
	/// </summary>
	public static bool Same(Skirting skirt1, Skirting skirt2){
		if (skirt1 != null && !skirt1.isEnabled)
			skirt1 = null;
		if (skirt2 != null && !skirt2.isEnabled)
			skirt2 = null;

		if (skirt1 == skirt2)
			return true;
		if (skirt1 == null || skirt2 == null)
			return false;
		
		if (skirt1.profileAsset == skirt2.profileAsset)
			return true;
		if (skirt1.profileAsset == null || skirt2.profileAsset == null)
			return false;
		return skirt1.profileAsset.name == skirt2.profileAsset.name;
	}
	
	public void ClearMesh(){
		// Passing false means no object is created just to clear it; the mesh is only cleared and
		// reassigned when it has triangles.
		GameObject wallSideObject = GetGameObject(false);
		Mesh mesh = Utils.GetObjectMesh(wallSideObject);
		if (mesh != null && mesh.triangles.Length>0) {
			mesh.Clear();
			Utils.SetObjectMesh(wallSideObject, mesh);
		}
	}

	public void DeleteSkirtingObjects(){
		// Destroys from the end, then empties the list and the selection object so no destroyed
		// object stays referenced.
		for (int i=skirtingObjects.Count-1; i>=0; i--) {
			Utils.DestroyObject(skirtingObjects[i]);
		}
		skirtingObjects.Clear();
		skirtingObject = null;
	}

	public void AddSkirtingObject(GameObject go){
		// The object always becomes the selection object, even when it is already listed; the list
		// itself holds no duplicates.
		skirtingObject = go;
		if (!skirtingObjects.Contains(go))
			skirtingObjects.Add(go);
	}

	public void EnableSkirting(bool enable, bool undoable=true){
		// The undo step is recorded against the owner before any state changes; openings use the
		// architrave undo type, walls and objects the skirting one.
		if (undoable) {
			if (opening!=null)
				UndoAction.Add(UndoType.ChangeArchitraves, opening.GetGameObject());
			else if (wallVec!=null)
				UndoAction.Add(UndoType.ChangeSkirting, wallVec.wall.gameObject);
			else if (objectInfo != null)
				UndoAction.Add(UndoType.ChangeSkirting, objectInfo.gameObject);
		}
		_isEnabled = enable;
		if (enable) {
			// With no path yet, a default asset from ReadIFC is picked by type with the global
			// profile scale: cornices from Profiles/Cornice, sills from Profiles/Sill, the rest
			// from Profiles/Skirting. A type outside these six loads nothing.
			if (string.IsNullOrEmpty(profileAssetPath)) {
				if (type == ProfileType.CORNICE) {
					SetProfile("Profiles/Cornice/"+ReadIFC.self.corniceAsset.name, ReadIFC.self.profileScale);
					return;
				}
				if (type == ProfileType.BASE) {
					SetProfile("Profiles/Skirting/"+ReadIFC.self.skirtingAsset.name, ReadIFC.self.profileScale);
					return;
				}
				if (type == ProfileType.DOOR_ARCH) {
					SetProfile("Profiles/Skirting/"+ReadIFC.self.doorArchAsset.name, ReadIFC.self.profileScale);
					return;
				}
				if (type == ProfileType.WINDOW_ARCH) {
					SetProfile("Profiles/Skirting/"+ReadIFC.self.windowArchAsset.name, ReadIFC.self.profileScale);
					return;
				}
				if (type == ProfileType.SILL) {
					SetProfile("Profiles/Sill/"+ReadIFC.self.sillAsset.name, ReadIFC.self.profileScale);
					return;
				}
				if (type == ProfileType.APRON) {
					SetProfile("Profiles/Skirting/"+ReadIFC.self.apronAsset.name, ReadIFC.self.profileScale);
					return;
				}
			}
			else {
				// force makes SetProfile reload and notify the owner although the path is
				// unchanged; the default scale of -1 keeps the current scale.
				SetProfile(profileAssetPath, force:true);
			}
		}
		else {
			HighlightObjects(false);
			// A null path clears the dimensions and mesh but leaves profileAssetPath as it was, so
			// enabling again reloads the same profile.
			SetProfile(null, undoType:UndoType.Unknown, force:true);
		}
	}

	public GameObject GetGameObject(bool createIfNecessary){
		GameObject		obj=null;
		// Opening types keep the ARCHITRAVE geometry type; only the wall and object slots set
		// SKIRTING or CORNICE. The first branch matching both type and parent wins, and a
		// combination with no slot returns null.
		ReadIFC.GeometryType geoType=ReadIFC.GeometryType.ARCHITRAVE;
		if (type == ProfileType.BASE && wallVec!=null) {
			obj = wallVec.skirtingObj;
			geoType = ReadIFC.GeometryType.SKIRTING;
		}
		else if (type == ProfileType.CORNICE && wallVec!=null) {
			obj = wallVec.corniceObj;
			geoType = ReadIFC.GeometryType.CORNICE;
		}
		else if ((type == ProfileType.DOOR_ARCH || type == ProfileType.WINDOW_ARCH) && opening!=null) {
			obj = opening.archObj[whichSide];
		}
		else if (type == ProfileType.SILL && opening!=null) {
			obj = opening.sillObj[whichSide];
		}
		else if (type == ProfileType.APRON && opening!=null) {
			obj = opening.apronObj[whichSide];
		}
		else if (type == ProfileType.BASE && objectInfo!=null) {
			obj = objectInfo.GetSkirtingObj(false);
			geoType = ReadIFC.GeometryType.SKIRTING;
		}
		else if (type == ProfileType.CORNICE && objectInfo!=null) {
			obj = objectInfo.GetSkirtingObj(true);
			geoType = ReadIFC.GeometryType.CORNICE;
		}
		else
			return null;

		if (obj == null) {
			if (!createIfNecessary)
				return null;
			// The new object goes under the object info's transform, or for walls and openings
			// under the storey's architrave holder (architrave types) or the wall side itself.
			Transform		parent=null;
			if (objectInfo != null)
				parent = objectInfo.transform;
			else {
				WallSide		ws = GetWallSide();
				// The coroutine runs even when the wall side already exists; once a wall side is
				// found it calls GetGameObject again, which then finds the stored object or
				// creates it if the first attempt found no parent.
				CameraController.self.w2dController.StartCoroutineFromMono(WaitForWall());

				if (ws!=null) {
					if (IsArchitraveType(type)) {
						Storey	storey = ws.GetStorey();
						parent = storey.architraveHolder;
					}
					else
						parent = ws.transform;
				}
			}

			if (parent == null)
				return null;
			obj = ReadIFC.self.CreateGameObject(geoType, type.ToString(), parent);
			// The SkirtingObj component links the scene object back to this skirting so it can be
			// resolved from the object.
			SkirtingObj	skirtingObj = obj.GetComponent<SkirtingObj>();
			if (skirtingObj!=null)
				skirtingObj.skirting = this;
			
			// Storing the object in the same slot the lookup above reads means later calls reuse
			// it instead of creating another.
			if (type == ProfileType.BASE && wallVec!=null)
				wallVec.skirtingObj = obj;
			else if (type == ProfileType.CORNICE && wallVec!=null)
				wallVec.corniceObj = obj;
			else if ((type == ProfileType.DOOR_ARCH || type == ProfileType.WINDOW_ARCH) && opening!=null)
				opening.archObj[whichSide] = obj;
			else if (type == ProfileType.SILL && opening!=null)
				opening.sillObj[whichSide] = obj;
			else if (type == ProfileType.APRON && opening!=null)
				opening.apronObj[whichSide] = obj;
			else if (type == ProfileType.BASE && objectInfo!=null)
				objectInfo.SetSkirtingObj(obj, false);
			else if (type == ProfileType.CORNICE && objectInfo!=null)
				objectInfo.SetSkirtingObj(obj, true);
		}

		return obj;
	}

	System.Collections.IEnumerator WaitForWall(){
		yield return new WaitUntil(()=>{
			return GetWallSide() != null;
		});
		GetGameObject(true);
	}

	public BaseObject GetOwner(){
		// Lookup order is opening, then wall, then object info.
		if (opening != null)
			return opening.GetBaseObject();
		else if (wallVec != null)
			return wallVec.wall;
		else if (objectInfo != null)
			return objectInfo;
		return null;
	}

	public GameObject GetOwnerGameObject(){
		BaseObject	owner = GetOwner();
		if (owner == null)
			return null;
		return owner.gameObject;
	}

	public bool IsCornice(){
		// Decided by identity with the parent's cornice slot, not by type.
		if (wallVec != null)
			return wallVec.cornice == this;
		return objectInfo != null && objectInfo.GetSkirting(true) == this;
	}

	public bool IsArchitrave(){
		// Decided by parent kind, so sills and aprons on openings also count.
		return opening != null;
	}

	public static bool IsArchitraveType(ProfileType type){
		return type == ProfileType.DOOR_ARCH ||
			type == ProfileType.WINDOW_ARCH ||
			type == ProfileType.SILL ||
			type == ProfileType.APRON;
	}

	public void SetProfile(string assetPath, float profileScale=-1.0f, UndoType undoType=UndoType.Unknown, 
		GameObject parentObject=null, bool force=false){
		if (undoType != UndoType.Unknown)
			UndoAction.Add(undoType, parentObject);
		// A profileScale of 0 or below means keep the current scale. For example, with the same
		// path and scale 1, passing 1 returns early while passing 1.5 reloads.
		if (!force && assetPath == profileAssetPath) {
			if (profileScale <= 0.0f || profileScale == scale)
				return;
		}
		// The owner is told to rebuild before the profile changes, including when the profile is
		// being cleared.
		WallSide ws = GetWallSide();
		if (ws != null) {
			WallVec wv = ws.GetWallVec();
			if (wv != null)
				wv.NeedSkirting(IsCornice());
		}
		if (objectInfo != null)
			objectInfo.RequestSkirtingUpdate();
		// A null path clears the loaded asset but keeps the stored path.
		if (assetPath!= null)
			profileAssetPath = assetPath;
		profileAsset = null;
		if (assetPath == null) {
			depth = 0.0f;
			height = 0.0f;
			ClearMesh();
			return;
		}
		
		profileAsset = (TextAsset)Resources.Load(profileAssetPath);

		// Scale is set before ReadProfile because the evaluator uses it to produce the points that
		// depth and height come from.
		if (profileScale>0.0f)
			scale = profileScale;
		
		Vector2[] profile = ReadProfile();
		depth = Utils.GetProfileDepth(profile);
		height = Utils.GetProfileHeight(profile);
	}

	public static Vector2[] GetProfile(Skirting skirt){
		// Null for a missing or disabled skirting, so callers can treat both alike.
		if (skirt == null || !skirt.isEnabled)
			return null;
		return skirt.ReadProfile();
	}

	public float GetDepth(){
		if (!isEnabled)
			return 0.0f;
		return depth;
	}

	public float GetHeight(){
		if (!isEnabled)
			return 0.0f;
		return height;
	}

	// ISelectionObject implementations
	public WallSide			wallSide{
		// Unlike GetWallSide, this resolves only through a wall vector and is null for openings.
		get {
			if (wallVec != null)
				return wallVec.wallSide;
			return null;
		}
	}

	public WallSide GetWallSide(){
		if (wallVec != null)
			return wallVec.wallSide;
		if (opening != null)
			return opening.GetWallSide(whichSide);
		return null;
	}

	public ArchRoom			GetRoom(){
		// The wall side's room takes precedence; object infos ask their own object.
		WallSide	ws = GetWallSide();
		if (ws != null)
			return ws.room;
		if (objectInfo != null)
			return objectInfo.GetRoom();
		return null;
	}

	public void HighlightObjects(bool doHighlight){
		if (skirtingObjects == null)
			return;
		for (int i=0; i<skirtingObjects.Count; i++) {
			if (skirtingObjects[i]!=null) {
				if (doHighlight)
					CameraController.sceneHighlighter.AddHighlightedObject(skirtingObjects[i]);
			}
		}
	}

	public MaterialReference GetMaterialRef(){
		// For object infos, base material exists only on columns, while cornice material is taken
		// from a column first, then a beam.
		if (objectInfo != null) {
			Column column = objectInfo.GetColumn();
			Beam beam = objectInfo.GetBeam();
			if (type == ProfileType.BASE && column != null)
				return column.GetMaterialRef(Column.MaterialIndex.Skirting);
			if (type == ProfileType.CORNICE) {
				if (column != null)
					return column.GetMaterialRef(Column.MaterialIndex.Cornice);
				if (beam != null)
					return beam.GetMaterialRef(Beam.MaterialIndex.Cornice);
			}
			return null;
		}

		WallSide ws = GetWallSide();
		if (ws == null)
			return null;
		WallVec wv = ws.GetWallVec();
		// Opening types are also reached only when the wall side has a wall vector; their
		// reference then comes from the opening.
		if (wv != null) {
			if (type == ProfileType.BASE)
				return wv.GetMaterialRef(WallVec.MaterialIndex.Skirting);
			if (type == ProfileType.CORNICE)
				return wv.GetMaterialRef(WallVec.MaterialIndex.Cornice);
			if (type == ProfileType.DOOR_ARCH || type == ProfileType.WINDOW_ARCH)
				return opening.GetMaterialRef(Opening.MaterialIndex.Architrave);
			if (type == ProfileType.SILL)
				return opening.GetMaterialRef(Opening.MaterialIndex.Sill);
			if (type == ProfileType.APRON)
				return opening.GetMaterialRef(Opening.MaterialIndex.Apron);
		}
		return null;
	}

	public Material GetMaterial(){
		MaterialReference	matRef = GetMaterialRef();
		if (matRef == null)
			return null;
		return matRef.GetMaterial();
	}
	
	public void SetMaterial(MaterialReference matRef){
		if (matRef == null)
			return;
		MaterialReference	selfRef = GetMaterialRef();
		if (selfRef == null)
			return;
		// The given reference is copied into this skirting's own reference, which is then applied
		// to every object.
		selfRef.Set(matRef);
		ApplyMaterial(selfRef);
	}

	public void SetMaterial(Material mat){
		if (skirtingObjects == null || mat == null)
			return;
		MaterialReference	matRef = GetMaterialRef();
		if (matRef == null)
			return;
		// The material is written into the own reference, then the reference overload copies it
		// onto itself and applies it.
		matRef.Set(mat);
		SetMaterial(matRef);
	}

	public void ApplyMaterial(MaterialReference matRef){
		if (matRef == null)
			return;
		int count = skirtingObjects.Count;
		// Null entries, such as destroyed objects, are skipped.
		for (int i=0; i<count; i++) {
			if (skirtingObjects[i]!=null)
				matRef.ApplyMaterial(skirtingObjects[i]);
		}
	}

	/****************  INTERNAL FUNCTIONS ***************/
	Vector2[] ReadProfile(){
		// Points depend on the asset, capBase and scale, so any change to these needs a new read.
		if (profileAsset == null)
			return null;
		return CameraController.self.skirtingPointsEvaluator.GetPoints(profileAsset, capBase, scale);
	}

	public bool IsInsideRoom(ArchRoom room){
		return GetRoom() == room;
	}

	public GameObject selectionObjectGO{
		get{
			return skirtingObject;
		}
	}

	public void Highlight(SelectElementViewHandler viewHandler, bool doHighlight){
		HighlightObjects(doHighlight);
	}

	public void Select(SelectElementViewHandler viewHandler, bool flag){
		// Selection uses the shared default behavior.
		ISelectionObjectExtensions.DefaultSelect(this, flag);
	}
}
