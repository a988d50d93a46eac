/*
 * Keeps the named area groups, their layers and the helper area meshes for float bays, stair holes
 * and unusable room space. Groups are found by a lowercase key and numbered by list position, and
 * those numbers are what the pending id lists refer to. Loading does not assign meshes directly:
 * each Request call stores ids per element in a pending dictionary, and OnLateUpdate resolves them
 * through SetupAreaMesh, which adds the mesh to each group by id and rebuilds it, then every
 * pending dictionary is cleared. The two source classes tell a caller where to fetch an area mesh
 * and whether it can be used yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.ArchOpening;
using Debug = UnityEngine.Debug;

namespace Walkthrough2D.AreaModule
{
	/// <summary>
	/// Hands out a fixed area mesh, which is usable while the mesh exists and the optional
	/// room-change check is absent or reports true.
	/// </summary>
	internal class DefaultSource : IUpdateMeshSource
	{
		private AreaMesh source;
		private HasChangedInternalRooms hasChangedRoom;
		
		public DefaultSource(AreaMesh source, HasChangedInternalRooms hasChangedRoom)
		{
			this.source = source;
			this.hasChangedRoom = hasChangedRoom;
		}
		
		public AreaMesh Get ()
		{
			return source;
		}

		public bool IsValid()
		{
			var isValidRoom = hasChangedRoom == null || hasChangedRoom.IsTrue();
			return source != null && isValidRoom;
		}
	}
	
	/// <summary>
	/// Reads the area mesh through the wall vector's current wall side on each call, so it follows
	/// side changes. IsValid should pass before Get, because Get dereferences wallSide.
	/// </summary>
	internal class WallVecSource : IUpdateMeshSource
	{
		private WallVec wallVec;
		
		public WallVecSource(WallVec wallvec)
		{
			this.wallVec = wallvec;
		}
		
		public AreaMesh Get ()
		{
			return wallVec.wallSide.areaMesh;
		}

		public bool IsValid()
		{
			// The Unity bool conversion makes a destroyed area mesh count as invalid.
			return wallVec.wallSide != null && wallVec.wallSide.areaMesh;
		}
	}
	
	public sealed class AreaGroupController
	{
		#region Legacy reference versions of loading an area group

        public const int UNUSABLE_ROOM_VERSION = 29;
        /// <summary>
        /// The CanLoad checks compare these against a file's io version, and a version at or above
        /// the constant passes.
        /// </summary>
        public const int AREA_V1 = 22;
        public const int AREA_V1_1 = 22;
        public const int AREA_V1_2 = 22;
        public const int AREA_V1_3 = 23;
		#endregion

		#region For load calls

		/// <summary>
		/// Static, so every controller shares one holder object for the helper area meshes.
		/// </summary>
		static Transform _areaMeshHolder;
		/// <summary>
		/// Lists all nine pending dictionaries so they can be cleared together. A new pending
		/// dictionary must be added to this array in the constructor, or it is never cleared.
		/// </summary>
		IDictionary[] pendingItems;
		/// <summary>
		/// Group-to-index and index-to-group maps, rebuilt by RefreshIDs whenever the group list
		/// changes.
		/// </summary>
		Dictionary<AreaGroup, int> saveIDs = new Dictionary<AreaGroup, int>();
		Dictionary<int, AreaGroup> loadIDs = new Dictionary<int, AreaGroup>();
		
		#endregion		
		
		/// <summary>
		/// Each pending map keeps the group ids for one element until ApplyPendingRecordRequest
		/// runs. A second request for the same element replaces the first.
		/// </summary>
		Dictionary<ArchRoom, int[]> pendingCeiling = new Dictionary<ArchRoom, int[]>();
		Dictionary<ArchRoom, int[]> pendingUnusable = new Dictionary<ArchRoom, int[]>();
		Dictionary<AreaMesh, int[]> pendingFloor = new Dictionary<AreaMesh, int[]>();
		Dictionary<WallVec, int[]> pendingWallVec = new Dictionary<WallVec, int[]>();
		Dictionary<Stairs, int[]> pendingStairs = new Dictionary<Stairs, int[]>();
		Dictionary<Stairs, int[]> pendingHoles = new Dictionary<Stairs, int[]>();
		Dictionary<Column, int[]> pendingColumn = new Dictionary<Column, int[]>();
		Dictionary<OpeningSide, int[]> pendingOpeningSide = new Dictionary<OpeningSide, int[]>();
		Dictionary<Opening, int[]> pendingFloatBaySide = new Dictionary<Opening, int[]>();

		#region Room-specific areaMeshes
		/// <summary>
		/// Helper area meshes are created on demand per element and parented under
		/// contentTransform, and the Remove methods destroy their objects.
		/// </summary>
		Dictionary<Opening, AreaMesh> floatingBay = new Dictionary<Opening, AreaMesh>();
		Dictionary<Stairs, AreaMesh> downStairHole = new Dictionary<Stairs, AreaMesh>();
		Dictionary<ArchRoom, AreaMesh> unusableRoomsSpace = new Dictionary<ArchRoom, AreaMesh>();
		#endregion

		List<AreaGroup> groups = new List<AreaGroup>();
		List<LayerGroup> layers = new List<LayerGroup>();
		public LayerGroup defaultLayer = new LayerGroup(null);

		public Transform contentTransform { get {
			// Created lazily and marked DontDestroyOnLoad so the holder survives scene loads. If
			// it is destroyed, the Unity null check makes the next access build a new one.
			if(_areaMeshHolder == null){
				GameObject metaObject = new GameObject("AreaMeshHolder");
				metaObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
				
				UnityEngine.Object.DontDestroyOnLoad(metaObject);
				_areaMeshHolder = metaObject.transform;
			}

			return _areaMeshHolder;
		} }

		public AreaGroup selected {get; private set;}
		public List<AreaGroup> aliveGroups { get { return groups; } }
		public object sideBarLastSelection;
		RecentUpdatedArea recentUpdatedArea;

		public AreaGroupController(RecentUpdatedArea highlightUpdated)
		{
			recentUpdatedArea = highlightUpdated;
			pendingItems = new IDictionary[] { pendingFloor, pendingCeiling, pendingWallVec, pendingColumn, pendingStairs, pendingOpeningSide, pendingHoles, pendingFloatBaySide, pendingUnusable };
		}

		public static AreaGroupController instance { get { return MainSystem.areaGroups; } }

		public LayerGroup[] GetLayerGroups () {
			return layers.ToArray();
		}

		public string[] GetAllGroupNames() {
			int i = 0;
			string[] names = new string[groups.Count];

			foreach(AreaGroup group in groups)
			{
				names[i] = group.areaName;
				i++;
			}

			return names;
		}

		public void DeleteAllGroups()
		{
			// Walks backward because DeleteGroup removes each group from the list.
			for (int i = groups.Count - 1; i >= 0; i--)
			{
				MainSystem.areaGroups.DeleteGroup(groups[i]);
			}
		}

		/// <summary>
		/// Rebuilds the groups from AreaPortalData.areaTypes into the default layer. It then builds
		/// one layer per user-preference layer type and puts into it each group whose name that
		/// type lists, skipping names with no matching group.
		/// </summary>
		public void Reset(){
			DeleteAllGroups();
			recentUpdatedArea.OnResetScene();
			groups.Clear();
			saveIDs.Clear();
			loadIDs.Clear();
			layers.Clear();
			selected = null;

			defaultLayer.Clear();
			if(AreaPortalData.areaTypes != null)
				foreach (var areaType in AreaPortalData.areaTypes)
				{
					var areaGroup = CreateGroup(areaType);
					defaultLayer.AddGroup(areaGroup);
					areaGroup.AssignToLayer(defaultLayer);
				}

			var pref = MainSystem.userPrefs;
			// Without preferences the method returns before any layer is added, so layers stays
			// empty.
			if(pref == null) {
				Utils.LogError("Reset with missing user preference");
				return;
			}
			
			foreach (var layer in pref.layerTypes) {
				LayerGroup group = new LayerGroup(layer);
				layers.Add(group);
				foreach (var areaName in layer.areaNames)
				{
					var srcGroup = FindGroup(areaName);
					if(srcGroup != null) {
						group.AddGroup(srcGroup);
						srcGroup.AssignToLayer(group);
					}
				}
			}

			// The default layer is appended only when no preference layer exists or when it still
			// holds groups.
			if(layers.Count == 0 || defaultLayer.groups.Count > 0) {
				layers.Add(defaultLayer);
			}
		}

		public bool IsGroupActive(AreaGroup group) {
			return groups.Contains(group);
		}
		
		public AreaMesh GetOrAddFloatBay(Opening opening)
		{
			AreaMesh areamesh = null;
			// An opening that already has a mesh gets that mesh back, so repeated calls never
			// create a second object.
			if (!floatingBay.TryGetValue(opening, out areamesh))
			{
				GameObject mesh = new GameObject ("FloatingBay-Area");
				areamesh = mesh.AddComponent<AreaMesh>().SetDependency(new FloatingbayMesh(){ opening = opening});
				areamesh.transform.SetParent(contentTransform);
				floatingBay.Add(opening, areamesh);
			}
			return areamesh;
		}
		
		public bool RemoveFloatBay(Opening opening)
		{
			AreaMesh areamesh;
			if (floatingBay.TryGetValue(opening, out areamesh))
			{
				// Unity defers Destroy to the end of the frame, but the dictionary entry goes at
				// once, so a later GetOrAddFloatBay builds a fresh mesh.
				UnityEngine.Object.Destroy(areamesh.gameObject);
				return floatingBay.Remove(opening);
			}else
			{
				return false;
			}
		}
		
		public bool HasFloatBay(Opening opening)
		{
			return floatingBay.ContainsKey(opening);
		}

		public AreaMesh GetOrAddHole(Stairs hole)
		{
			AreaMesh areaMesh = null;
			if (!downStairHole.TryGetValue(hole, out areaMesh))
			{
				GameObject meshObj = new GameObject ("Stair-Hole");
				
				areaMesh = meshObj.AddComponent<AreaMesh>().SetDependency(new HoleAreaMesh(){ stairs = hole});
				areaMesh.transform.SetParent(contentTransform);
				downStairHole.Add(hole, areaMesh);
			}
			return areaMesh;
		}

		public bool RemoveHole(Stairs stairs)
		{
			AreaMesh mesh;
			if (downStairHole.TryGetValue(stairs, out mesh))
			{
				if (mesh != null) UnityEngine.Object.Destroy(mesh.gameObject);
				return downStairHole.Remove(stairs);
			}else
			{
				return false;
			}
		}

		public bool HasHole(Stairs stair)
		{
			return downStairHole.ContainsKey(stair);
		}

		public AreaMesh GetOrAddUnusableSpace(ArchRoom room)
		{
			// A null room gives null, since it could not serve as a dictionary key.
			if (room == null) return null;
			AreaMesh areaMesh = null;
			if (!unusableRoomsSpace.TryGetValue(room, out areaMesh))
			{
				GameObject meshObj = new GameObject (room.name + "-UnusableSpace");
				areaMesh = meshObj.AddComponent<AreaMesh>().SetDependency(new UnusableRoomSpace(){ archRoom = room});
				areaMesh.transform.SetParent(contentTransform);
				unusableRoomsSpace.Add(room, areaMesh);
			}
			return areaMesh;
		}

		public bool RemoveUnusableSpace(ArchRoom room) {
			AreaMesh mesh;
			if (unusableRoomsSpace.TryGetValue(room, out mesh))
			{
				if (mesh != null) UnityEngine.Object.Destroy(mesh.gameObject);
				return unusableRoomsSpace.Remove(room);
			}else
			{
				return false;
			}
		}

		public bool HasUnusableSpace(ArchRoom room)
		{
			return unusableRoomsSpace.ContainsKey(room);
		}

		#region CRUD Functions

		public AreaGroup FindGroup(string name){
			if(name == null) return null;
			for (int i = 0; i < groups.Count; i++)
			{
				if(Utils.StrSame(name, groups[i].areaName)){
					return groups[i];
				}
			}
			return null;
		}

		public AreaGroup CreateGroup(string name){
			// Keys are lowercase names, so names that differ only in case share a group: creating
			// "Kitchen" and then "kitchen" returns the first group unchanged. A new group goes to
			// the end of the list, so existing IDs keep their numbers.
			string key = GenerateKey(name);
			foreach (var val in groups)
			{
				if(val.key == key) return val;
			}
			AreaGroup areaGroup = new AreaGroup(name, key);
			groups.Add(areaGroup);
			RefreshIDs();
			return areaGroup;
		}

		public AreaGroup CreateGroup(AreaType areaType){
			var ag = CreateGroup(areaType.areaName);
			ag.areaType = areaType;
			return ag;
		}


		//Requested to rename to newName
		public void RenameGroup(AreaGroup group, string newName){
			string key = GenerateKey(newName);
			group.ChangeNameAndKey(newName, key);
		}

		//This generates a key for grouping
		static string GenerateKey(string name)
		{
			// A null name throws here, since ToLower is called on it.
			return name.ToLower();
		}

		//Requested to delete areaGroup
		public bool DeleteGroup(AreaGroup group)
		{
			// Meshes leave the group before it is dropped from the list and its layer, and IDs are
			// renumbered last. The result is always true.
			group.RemoveAllMesh();
			groups.Remove(group);
			group.AssignToLayer(null);
			RefreshIDs();
			return true;
		}

		/// <summary>
		/// IDs are list positions. With groups A, B and C numbered 0, 1 and 2, deleting B gives C
		/// the id 1, so ids recorded before a delete no longer point to the same groups.
		/// </summary>
		void RefreshIDs()
		{
			loadIDs.Clear();
			saveIDs.Clear();
			int index = 0;
			foreach (var val in groups)
			{
				saveIDs.Add(val, index);
				loadIDs.Add(index, val);
				index++;
			}
		}

		//Internal Use Only
		public int GetID(AreaGroup group)
		{
			int val;
			// Groups not in the list give -1.
			if (!saveIDs.TryGetValue(group, out val)){
				return -1;
			}
			return val;
		}
		#endregion

		//Updates the selected group and updates the highlight to show the newly chosen area group
		public void SetSelectedGroup(AreaGroup group) {
			// The old selection's highlight is hidden before the new one is shown. A null group
			// clears the selection but is still passed to RequestShowHighlight.
			if(selected != null) recentUpdatedArea.RequestHideHighlight(selected);
			selected = group;
			recentUpdatedArea.RequestShowHighlight(selected);
		}

		//Adds the mesh to a particular area group, this updates the UI to show the mesh is part of the group
		public void AddAreaMesh(AreaMesh areaMesh, AreaGroup group = null) {
			// A null group falls back to the selected group, and with neither, nothing is added.
			if(group == null) group = this.selected;
			if(group != null){
				group.AddToGroup(areaMesh);
			}else{
				ShowNullSelection();
			}
		}

		//Removes the mesh from a particular area group, this updates the UI to show the mesh is no longer part of the group
		public void RemoveAreaMesh(AreaMesh areaMesh, AreaGroup group = null) {
			if(areaMesh == null) return;
			if(group == null) group = this.selected;
			if(group != null){
				group.RemoveFromGroup(areaMesh);
			}else{
				ShowNullSelection();
			}
		}

		//Adds or Removes the mesh to the group
		public void AddOrRemoveMesh(AreaMesh areaMesh, bool doAdd, AreaGroup group = null){
			if(doAdd){
				AddAreaMesh(areaMesh, group);
			}else{
				RemoveAreaMesh(areaMesh, group);
			}
		}

		//This can be used to have a default behaviour when no group is selected.
		void ShowNullSelection(){
			
		}
		
		#region IO Functions for area groups


		//Used to determine if area groups created be the io version can be loaded by the program.
		public static bool CanLoadV1(int currentIOVersion){
			return currentIOVersion >= AREA_V1;
		}
		
		public static bool CanLoadV1_1(int currentIOVersion)
		{
			return currentIOVersion >= AREA_V1_1;
		}

		public static bool CanLoadV1_2(int currentIOVersion)
		{
			return currentIOVersion >= AREA_V1_2;
		}
		
		public static bool CanLoadV1_3(int currentIOVersion)
		{
			return currentIOVersion >= AREA_V1_3;
		}
		
		//Write Routine
		public void Write(ApexFormat io)
		{
			// Groups are written in list order, which is the order RefreshIDs numbers them by.
			foreach (var val in groups)
			{
				val.Write(io);
			}
		}

		public void RequestUnusableSpace(ArchRoom room, int[] ids) {
			pendingUnusable[room] = ids;
		}
		
		public void RequestCeilingAssign(ArchRoom room, int[] ids) {
			pendingCeiling[room] = ids;
		}

		public void RequestFloorAssign(AreaMesh areaMesh, int[] ids) {
			pendingFloor[areaMesh] = ids;
		}

		public void RequestWallVecAssign(WallVec wallVec, int[] ids) {
			pendingWallVec[wallVec] = ids;
		}

		public void RequestStairAssign(Stairs stairs, int[] ids) {
			pendingStairs[stairs] = ids;
		}

		public void RequestHoleAssign(Stairs stairs, int[] ids) {
			pendingHoles[stairs] = ids;
		}

		public void RequestColumnAssign(Column columns, int[] ids) {
			pendingColumn[columns] = ids;
		}

		public void RequestOpeningAssign(Opening opening, int[] side0IDs, int[] side1IDs) {
			// UpdateSides runs first so that both entries of oSides can serve as keys for the two
			// id lists.
			OpeningSide.UpdateSides(opening);
			pendingOpeningSide[opening.oSides[0]] = side0IDs;
			pendingOpeningSide[opening.oSides[1]] = side1IDs;
		}

		public void RequestFloatBayAssign(Opening opening, int[] ids) {
			pendingFloatBaySide[opening] = ids;
		}

		public void OnLateUpdate() {
			//Dirty checkings are done late updating, should be the best time to check.
			ApplyPendingRecordRequest();
		}

		/// <summary>
		/// ApplyPendingRecordRequest calls this first, and it clears pendingFloor on its own.
		/// </summary>
		public void ApplyPendingRoomRequests() {
			//applies on floors only when first opened the new apex file
			foreach (var val in pendingFloor)
			{
				SetupAreaMesh(val.Key, val.Value);
			}
			pendingFloor.Clear();
		}

		public void ApplyPendingRecordRequest()
		{
			// Floors go first, then ceilings, wall sides, stair holes, float bays, stairs,
			// columns, opening sides and unusable space. An entry is skipped when its element, or
			// in SetupAreaMesh its mesh, is null.
			ApplyPendingRoomRequests();

			foreach (var val in pendingCeiling)
			{
				var room = val.Key;
				if(room != null) SetupAreaMesh(room.ceilingAreamesh, val.Value);
			}

			foreach (var val in pendingWallVec)
			{
				var vec = val.Key;
				if(vec != null){
					var wall = vec.wallSide;
					if(wall != null){
						var ids = val.Value;
						SetupAreaMesh(wall.areaMesh, ids);
					}
				}
			}

			foreach (var val in pendingHoles)
			{
				var stair = val.Key;
				if(stair != null){
					SetupAreaMesh(stair.holeMesh, val.Value);
				}
			}

			foreach (var val in pendingFloatBaySide)
			{
				var opening = val.Key;
				if(opening != null){
					// Float bay meshes are created here if the opening has none yet, while the
					// other kinds use a mesh the element already holds.
					var areaMesh = GetOrAddFloatBay(opening);
					SetupAreaMesh(areaMesh, val.Value);
				}
			}

			foreach (var val in pendingStairs)
			{
				var stair = val.Key;
				if(stair != null) SetupAreaMesh(stair.areaMesh, val.Value);
			}
			
			foreach (var val in pendingColumn)
			{
				var column = val.Key;
				if(column != null) SetupAreaMesh(column.areaMesh, val.Value);
			}

			foreach (var val in pendingOpeningSide)
			{
				var opening = val.Key;
				if(opening != null) SetupAreaMesh(opening.areaMesh, val.Value);
			}

			foreach (var val in pendingUnusable)
			{
				var room = val.Key;
				// The Unity bool check also skips rooms that have been destroyed.
				if (room) SetupAreaMesh(room.unusableAreaMesh, val.Value);
			}

			// Clears every pending map, including entries skipped above, so unresolved requests
			// are dropped rather than retried.
			ClearAllPendingItems();
		}
		bool HasAnyPendingItem()
		{
			foreach (var val in pendingItems)
			{
				if(val.Count > 0) return true;
			}
			return false;
		}

		void ClearAllPendingItems()
		{
			foreach (var val in pendingItems)
			{
				val.Clear();
			}
		}

		/// <summary>
		/// Each id must be a key in loadIDs, or the lookup throws KeyNotFoundException. The mesh is
		/// rebuilt even when ids is null.
		/// </summary>
		void SetupAreaMesh(AreaMesh mesh, int[] ids)
		{
			if(mesh == null) return;
			if(ids != null)
				foreach (var val in ids)
				{
					loadIDs[val].AddToGroup(mesh);
				}
			mesh.GenerateMesh();
		}
		#endregion
	}
}
