/*
 * Records edits as a doubly linked list of actions, each holding a doubly linked list of UndoNode
 * records, with static pointers oldest, newest and current. Add opens an action and appends nodes
 * to it. Close then adds a node for each queued new wall, clears the objects' AddedToUndo bits,
 * moves current to the next newer action and shares the action with other players. After a Close,
 * current points at the first action that can be redone, and null means every action is applied.
 * DoUndoRedo moves current back before an undo, replays nodes newest-first for undo and
 * oldest-first for redo, and moves current forward after a redo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UndoAction
{
	/// <summary>
	/// WriteAction writes this first, and ReadAction reads it and ignores it.
	/// </summary>
	public static short dataTransferVersion = 1;
	/// <summary>
	/// The master raises it on each Close and each undo or redo, and WriteAction copies it into
	/// each action it sends.
	/// </summary>
	public static int stateId = 0;
	public static UndoAction oldest = null;
	public static UndoAction newest = null;
	private static UndoAction _current = null;
	/// <summary>
	/// Every assignment refreshes the toolbar buttons through UndoManager.instance, so the manager
	/// must exist before the first action is built.
	/// </summary>
	public static UndoAction current {
		get { return _current; }
		set {
			_current = value;
			UndoManager.instance.UpdateButtonAvailabilities();
		}
	}
	public static bool isOpen = false;
	/// <summary>
	/// While set, Close returns false, unless IsClosing sees that no touch or left mouse button is
	/// held.
	/// </summary>
	public static bool delayClosingUndo = false;
	/// <summary>
	/// Set while nodes are replayed, so Add calls made during the replay are ignored and undo and
	/// redo can't start again inside themselves.
	/// </summary>
	public static bool isUndoing = false;
	/// <summary>
	/// Close turns each queued wall into a CreateWall node and then empties the list.
	/// </summary>
	public static List<Wall> newWalls = new List<Wall>();

	public UndoType type;
	public int playerId;
	public UndoNode oldestNode;
	public UndoNode newestNode;
	public UndoAction older;
	public UndoAction newer;
	public bool hasWalls;
	/// <summary>
	/// Walks the node list from newest to oldest on each read, so the cost grows with the number of
	/// nodes.
	/// </summary>
	public int numNodes {
		get {
			int n = 0;
			for(UndoNode node = newestNode; node != null; node = node.older) {
				n++;
			}

			return n;
		}
	}

	/// <summary>
	/// Building an action opens it, makes it current and, through AddToList, deletes any actions
	/// that were waiting to be redone.
	/// </summary>
	public UndoAction(UndoType _type)
	{
		type = _type;
		playerId = PhotonNetwork.player.ID;
		hasWalls = false;
		MainSystem.recentUpdatedArea.OnNewUserAction(type);
		AddToList();
	}

	public static void Log(string message)
	{
		if(CameraController.self.undoLoggingEnabled) {
			Utils.Log(message);
		}
	}

	public static void StartLongAction()
	{
		delayClosingUndo = true;
	}

	public bool IsInList()
	{
		// A lone action also has older null, so older alone can't tell whether it is linked; the
		// first action in the list is matched through oldest.
		return (older != null || this == oldest);
	}

	/// <summary>
	/// Example: actions A, B and C with current B, meaning B and C are undone. TruncateList deletes
	/// B and then C, which leaves current null, and this action is linked after A. If Close
	/// refuses, nothing is truncated.
	/// </summary>
	public void AddToList()
	{
		TruncateList();
		if(newest != null) {
			newest.newer = this;
		} else {
			oldest = this;
		}
		newer = null;
		older = newest;
		newest = this;
		isOpen = true;
		current = this;
	}

	public void RemoveFromList()
	{
		if(IsInList()) {
			UndoAction c = current;
			// When the current action is removed, current passes to the next newer action, so
			// TruncateList's loop walks forward until current is null.
			if(this == current) {
				c = newer;
			}

			if(older != null) {
				older.newer = newer;
			} else {
				oldest = newer;
			}
			if(newer != null) {
				newer.older = older;
			} else {
				newest = older;
			}
			older = null;
			newer = null;
			current = c;
		}
	}

	/// <summary>
	/// The loop stops only when oldestNode becomes null, so UndoNode.Delete must unlink the node
	/// from this action.
	/// </summary>
	public void Delete()
	{
		while(oldestNode != null) {
			oldestNode.Delete(this);
		}
		RemoveFromList();
	}

	/// <summary>
	/// If Close refuses to close the open action, nothing is deleted. Otherwise current is set to
	/// oldest, so TruncateList deletes every action.
	/// </summary>
	public static void DeleteAll()
	{
		delayClosingUndo = false;
		if(!Close()) {
			return;
		}
		current = oldest;
		TruncateList();
	}

	static void TruncateList()
	{
		if(!Close()) {
			return;
		}
		while(current != null) {
			current.Delete();
		}
	}

	/// <summary>
	/// Returns false when undoing, when obj is null or has no base object, when the object is
	/// already recorded, when node creation fails, or when no action is current. On success the
	/// object is marked, so later calls in the same action skip it until Close clears the marks.
	/// </summary>
	static public bool Add(UndoType _type, GameObject obj, short flags = 0, bool includeParent = true, UndoNode insertBeforeThis = null)
	{
		if(isUndoing) {
			return false;
		}

		if(obj == null) {
			return false;
		}

		// if child node of e.g. joint, set obj to the wall and call GetComponent to get BaseObject type
		// The baseObj contains the setBits (added to undo) and all the _unity functions
		// e.g. _undoParent is the wall while the joint is the XxxObj
		// To compare _undoParent and _setFromGameObject, see GetGameObject function
		BaseObject baseObj = ApexFormat.GetBaseObjectToSave(obj);
		if(baseObj == null) {
			return false;
		}

		// An object that is already recorded is skipped unless flags has a bit of 3072. It is
		// still recorded when flags has the 512 bit and the object was not yet recorded
		// recursively.
		if(baseObj.HasAnyBit(BaseFlags.AddedToUndoMask) && !Utils.HasAnyBit(flags, 3072)) {
			if(baseObj.HasBit(BaseFlags.AddedToUndoRecursive) || !Utils.HasBit(flags, 512)) {
				return false;
			}
		}

		Wall wall = baseObj as Wall;
		if(wall != null) {
			// Called before this wall's own node is created and linked.
			wall.AddUndoDependents(flags);
		}

		UndoNode n = UndoNode.Create(_type, obj, flags, includeParent);
		if(n == null) {
			return false;
		}

		// Opened only after a node exists, so a call that records nothing never starts an action.
		Open(_type);

		MainSystem.recentUpdatedArea.AddFromUndo(obj, _type);

		if(current == null) {
			return false;
		}
		n.AddToList(current, insertBeforeThis);
		baseObj.SetBit(BaseFlags.AddedToUndo);
		if(Utils.HasBit(flags, 512)) {
			baseObj.SetBit(BaseFlags.AddedToUndoRecursive);
		}
		Log(" UndoAction.Add: changed " + baseObj.desc);

		if(wall != null) {
			current.hasWalls = true;
		}
		return true;
	}

	/// <summary>
	/// Nothing is recorded yet; Close records the wall. The AddedToUndo bit makes ordinary Add
	/// calls skip the wall. Close passes 2048, which lies inside 3072, so the skip test does not
	/// block that call.
	/// </summary>
	public static void AddNewWall(Wall wall)
	{
		Log(" UndoAction.AddNewWall: " + wall.description);
		wall.SetBit(BaseFlags.AddedToUndo);
		newWalls.Add(wall);
	}

	public static void Open(UndoType _type)
	{
		// if Undo is not Open, make a new Undo Action
		if(!isOpen) {
			Log("");
			Log("UndoAction.Open: " + _type);
			new UndoAction(_type);
		}
	}

	/// <summary>
	/// Deletes the open action with all its nodes. isOpen is cleared even when nothing was open.
	/// </summary>
	public static void Cancel()
	{
		if(isOpen && current != null) {
			current.Delete();
		}
		isOpen = false;
	}

	public static bool IsClosing
	{
		get {
			return (delayClosingUndo && Input.touchCount == 0 && !Input.GetMouseButton(0));
		}
	}

	/// <summary>
	/// Returns false when the action can't close yet, and callers such as TruncateList and
	/// DoUndoRedo then stop. It returns true when nothing is open or the action was closed.
	/// </summary>
	public static bool Close()
	{
		if(IsClosing) {
			delayClosingUndo = false;
		}

		// If no undo action to do, return true
		if(!isOpen) {
			return true;
		}

		// if no current undo action, or joint/vector is open, return false
		if(delayClosingUndo || WallJoint.DoesNeedUpdate() || WallVec.DoesNeedUpdate()) {
			return false;
		}

		// if no current undo nodes, return true
		if(current == null) {
			Utils.LogError("UndoAction.Close(): current == null");
			isOpen = false;
			return true;
		}
		Log("UndoAction.Close: " + newWalls.Count + " new walls");

		// The lock test runs before the queued walls become nodes, and its result is acted on only
		// after current has moved on.
		bool preventLockBreaking = WallVec.PerformLockTests();
		
		// for each action, if there is a new wall, add a new wall node to the action list
		UndoAction lastOne = current;
		try {
			for(int i = 0; i < newWalls.Count; i++) {
				Wall wall = newWalls[i];
				if(wall == null) {
					continue;
				}
				UndoAction.Add(UndoType.CreateWall, wall.gameObject, 2048, true);
			}

			// Cleared right after the walls are recorded, before the bit-clearing pass.
			newWalls.Clear();
			// Clearing the marks lets the next action record these objects again.
			for(UndoNode n = current.oldestNode; n != null; n = n.newer) {
				short setBits, setFlags;
				int _undoFlagsPos;
				GameObject setGameObj = n.GetGameObject(true, out setBits, out setFlags, out _undoFlagsPos);

				if(setGameObj == null) {
					// deleted, so no bits set
					continue;
				}

				BaseObject setBase = setGameObj.GetComponent<BaseObject>();
				Log(" UndoAction.Close: flags " + ApexFormat.FlagNames(setFlags) + ": " + setBase.desc);
				setBase.ClearBit(BaseFlags.AddedToUndoMask);
			}
		} catch(Exception e) {
			Utils.LogError("UndoAction.Close failed: " + e);
		}
		if(current != null) {
			// When the newest action closes, newer is null, so current becomes null: nothing is
			// left to redo.
			current = current.newer;
		}

		isOpen = false;
		SceneModified.Set();

		// Undoes the action at once. Because it stays in the list, Redo can still apply it.
		if(preventLockBreaking && CameraController.self.preventLockBreaking) {
			DoUndo(true);
			Utils.Notify("Change prevented as it would break a locked measurement. To make the change anyway, press Redo.", -1);
		} else if(Multiplayer.isConnected) {
			// Only the master counts the new state and builds the reverse data before the action
			// is sent.
			if(Multiplayer.isMaster) {
				// send event for the edit as this is executed by server
				stateId++;
				Multiplayer.self.activePlayerId = -1;
				
				//For master, preUndoRedo finalizes unity stuff, and sets up serializers
				lastOne.PreUndoRedo(true);
			}
			Multiplayer.SendActionEvent(lastOne, false);
		}
		return true;
	}

	/// <summary>
	/// Finds the first node, oldest first, whose object is obj. When replacementFlags is zero or
	/// more and the node has a flag position, the stored short there is overwritten in place with
	/// setBits OR replacementFlags.
	/// </summary>
	public UndoNode FindNode(GameObject obj, short replacementFlags = -1)
	{
		if(obj == null) {
			return null;
		}

		for(UndoNode n = oldestNode; n != null; n = n.newer) {
			short setBits, setFlags;
			int _undoFlagsPos;
			if(n.GetGameObject(false, out setBits, out setFlags, out _undoFlagsPos) == obj) {
				if(replacementFlags >= 0 && _undoFlagsPos >= 0) {
					short newFlags = (short)(setBits | replacementFlags);
					ApexStreamer.ReplaceShort(ref n.data, _undoFlagsPos, newFlags);
				}
				return n;
			}
		}

		return null;
	}

	public static UndoNode FindCurrentNode(GameObject obj, short replacementFlags = -1)
	{
		if(current == null) {
			return null;
		}
		return current.FindNode(obj, replacementFlags);
	}

	public static bool IsStackEmpty()
	{
		return (oldest == null);
	}

	/// <summary>
	/// An open action counts as undoable, since DoUndoRedo closes it first. Example: actions A and
	/// B with current B, so B is undone and A is applied. B.older is A, so A can be undone. With
	/// current A, everything is already undone.
	/// </summary>
	public static bool CanUndo()
	{
		if(isOpen && current != null) {
			return true;
		}

		return (oldest != null && (current == null || current.older != null));
	}

	public static bool CanRedo()
	{
		return (!isOpen && current != null);
	}

	/// <summary>
	/// For undo it walks from the newest node back, which is the same order DoUndoRedo replays the
	/// nodes in.
	/// </summary>
	void PreUndoRedo(bool undo)
	{
		UndoNode n = oldestNode;
		if(undo) {
			n = newestNode;
		}
		for(; n != null; n = n.Next(undo)) {
			n.PreUndoRedo(undo);
		}
	}

	/// <summary>
	/// The steps run in this order: close any open action, check that undo or redo is possible,
	/// move current back for an undo, save the current state, apply the nodes, then move current
	/// forward for a redo.
	/// </summary>
	public static void DoUndoRedo(bool undo, bool sendEvent = true)
	{

		if(isUndoing || delayClosingUndo) {
			return;
		}

		if(!Close()) {
			return;
		}

		if(undo) {
			if(!CanUndo()) {
				return;
			}
		} else {
			if(!CanRedo()) {
				return;
			}
		}

		isUndoing = true;
		if(undo) {
			if(current == null) {
				// A null current means every action is applied, so the newest one is undone.
				current = newest;
			} else {
				current = current.older;
			}
		}

		WallVec.blockAutoWallThicknessForOneFrame = true;
		GameObject building = CameraController.self.building;
		// building must be active to do updates
		var activeSelf = building.activeSelf;
		// Turned on for the replay and set back to its old state afterwards.
		building.SetActive(true);
		try {
			Log("");
			Log("DoUndoRedo: " + (undo ? "undo" : "redo") + ", save current state");
			UndoNode n;
			UndoNode list = current.oldestNode;
			if(undo) {
				list = current.newestNode;
			}
			current.PreUndoRedo(undo);

			Log(" DoUndoRedo: " + (undo ? "undo" : "redo") + ", apply changes");
			// The passes recreate walls first, then openings and objects, then wall deletions,
			// then everything else, so attached items have a wall to return to. Each pass walks
			// the whole node list in the same direction.
			if(current.hasWalls) {
				// create walls before undoing openings, objects and joints
				for(n = list; n != null; n = n.Next(undo)) {
					n.DoOneUndoRedo(undo, WhatToUndo.WallCreationAndChange);
				}
				// undo openings and objects
				for(n = list; n != null; n = n.Next(undo)) {
					n.DoOneUndoRedo(undo, WhatToUndo.OpeningsAndObjects);
				}
				// undo wall deletion after else we discard objects/openings attached to this Wall
				for(n = list; n != null; n = n.Next(undo)) {
					n.DoOneUndoRedo(undo, WhatToUndo.WallDeletion);
				}
				// undo joints and vecs unless other object was attached to it
				for(n = list; n != null; n = n.Next(undo)) {
					n.DoOneUndoRedo(undo, WhatToUndo.NotWallsOpeningsObjects);
				}
			} else {
				//	no walls, so undo all 
				for(n = list; n != null; n = n.Next(undo)) {
					n.DoOneUndoRedo(undo, WhatToUndo.All);
				}
			}
		} catch(Exception e) {
			// An error in any pass is logged, and isUndoing, the building's active state and
			// current are still restored afterwards.
			Utils.LogError("DoUndoRedo failed: " + e);
		}
		isUndoing = false;
		building.SetActive(activeSelf);
		if(!undo) {
			current = current.newer;
		}
		if(CameraController.self.selectedObj != null) {
			CameraController.self.Deselect();
		}
		SelectionMenuManager.Instance.HideAll();
		SceneModified.Set();
		WallVec.ClearLockTests();
		SelectionMenuManager.Instance.HideAll();
		CameraController.sceneHighlighter.UpdateCurrentViewHandler(null);
		CameraController.self.UpdateWallWidgets();

		if(Multiplayer.isMaster) {
			// undo/redo performed in the master. inc the state
			stateId++;
			Multiplayer.self.activePlayerId = -1;
		}
		// Passing false applies the step locally without broadcasting it.
		if(sendEvent) {
			var io = Multiplayer.ToUndoRedoData(undo, stateId);
			Multiplayer.SendEvent(Multiplayer.Event.UndoRedo, io);
		}
	}

	public static void DoUndo(bool sendEvent = true)
	{
		DoUndoRedo(true, sendEvent);
	}

	public static void DoRedo(bool sendEvent = true)
	{
		DoUndoRedo(false, sendEvent);
	}

	public static void UndoOneObject(GameObject obj, WhatToUndo whatToUndo = WhatToUndo.All)
	{
		if(isUndoing) {
			return;
		}
		if(current == null) {
			return;
		}
		if(obj == null) {
			return;
		}

		isUndoing = true;
		try {
			UndoNode n = current.FindNode(obj);
			if(n != null) {
				n.DoOneUndoRedo(true, whatToUndo);
			}
		} catch(Exception e) {
			Utils.LogError("UndoOneObject failed for " + obj.name + ": " + e);
		}
		isUndoing = false;
	}

	/// <summary>
	/// Format: version, stateId, type, playerId, hasWalls, then a type and a byte array for each
	/// node oldest first, ended by -1. When reversed is set, a missing reverseData is filled in
	/// first and then written in place of data.
	/// </summary>
	public void WriteAction(ApexStreamer io, bool reversed)
	{
		io.WriteShort(dataTransferVersion);
		io.WriteInt(stateId);
		io.WriteInt((int)type);
		io.WriteInt(playerId);
		io.WriteBool(hasWalls);

		bool undo = true;
		for(UndoNode n = oldestNode; n != null; n = n.newer) {
			if(reversed && n.reverseData == null) {
				// Save the reverse operation
				n.PreUndoRedo(undo);
			}
			io.WriteInt((int)n.type);
			io.WriteByteArray(reversed && n.reverseData != null ? n.reverseData : n.data);
			// The reverse data is kept only on a connected master and cleared in every other case.
			if(!Multiplayer.isConnected || !Multiplayer.isMaster) {
				n.reverseData = null;
			}
		}

		io.WriteInt(-1);
	}

	/// <summary>
	/// Reads the format written by WriteAction and stops at the first negative node type. Returns
	/// null when an action is open or no nodes were read. Building the action still truncates the
	/// redo list and makes it current. stateIdPos is the stream offset of stateId, the position
	/// after that int minus 4.
	/// </summary>
	public static UndoAction ReadAction(ApexStreamer io, out int newStateId, out int stateIdPos)
	{
		newStateId = stateId;
		stateIdPos = -1;

		if(isOpen) {
			Utils.LogError("UndoAction.ReadAction(): another undo is open");
			return null;
		}

		io.ReadShort("UndoAction version");
		newStateId = io.ReadInt("stateId");
		stateIdPos = io.position-4; // position inside stream for state id
		UndoAction undoAction = new UndoAction((UndoType)io.ReadInt("type"));
		isOpen = false; // the UndoAction opens when it is constructed. Just want it to be listed
		undoAction.playerId = io.ReadInt("playerId");
		undoAction.hasWalls = io.ReadBool("hasWalls");

		int t;
		while((t = io.ReadInt()) >= 0) {
			UndoNode n = new UndoNode((UndoType)t);
			n.data = io.ReadByteArray();
			n.AddToList(undoAction);
		}

		isOpen = false;
		if(undoAction.oldestNode == null) {
			undoAction.Delete();
			return null;
		}
		return undoAction;
	}

	/// <summary>
	/// The newest node's line gets "&gt; " when this action is current. Each later line is
	/// indented.
	/// </summary>
	public void LogOne(bool undo, bool full = false)
	{
		UndoNode n = newestNode;
		for(; n != null; n = n.older) {
			string str = "";
			if(n != newestNode) {
				str += "    ";
			} else if(current == this) {
				str += "> ";
			} else {
				str += "  ";
			}
			str += n.type + ", ";
			short setBits, setFlags;
			int _undoFlagsPos;
			GameObject setGameObj = n.GetGameObject(undo, out setBits, out setFlags, out _undoFlagsPos);
			str += Utils.GetObjectPath(setGameObj);
			int objectNetId = Multiplayer.GetNetId(setGameObj);
			str += ", id " + Multiplayer.NetIdToString(objectNetId) + ", flags " + ApexFormat.FlagNames(setFlags) + ", size " + n.data.Length;
			if(n.reverseData != null) {
				str += ", reverseSize " + n.reverseData.Length;
			}
			if(n == newestNode && Multiplayer.isConnected) {
				str += ", player " + playerId;
			}
			Utils.Log(str);
			if(full) {
				Utils.Log("    ==== Start data ====");
				ApexFormat.LogData(ref n.data, ApexDebugLevel.Full, null);
				Utils.Log("    ==== End data ====");
			}
		}
	}

	/// <summary>
	/// Prints actions newest first. Those newer than current, and current itself, are logged with
	/// undo false; older ones with undo true. When current is null, a lone "&gt;" comes first and
	/// every action is logged with undo true.
	/// </summary>
	public static void LogAll(string title = "", bool full = false)
	{
		Utils.Log("");
		Utils.Log("Undo stack, newest to oldest: " + title);
		bool undo = false;
		if(current == null) {
			undo = true;
			Utils.Log(">");
		}
		for(UndoAction lst = newest; lst != null; lst = lst.older) {
			lst.LogOne(undo, full);
			if(lst == current) {
				undo = true;
			}
		}
	}
}
