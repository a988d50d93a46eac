using UnityEngine;

// List of undoable actions
public class UndoNode
{
	public UndoType type;
	public byte[] data;
	public byte[] reverseData; // used if someone else needs to undo it
	public UndoNode older;                  // add to older list
	public UndoNode newer;

	public UndoNode(UndoType _type) { type = _type; }
	public UndoNode Next(bool undo) { return undo ? older : newer; } // should never return the node in question

	/// <summary>
	/// A node counts as listed if it has an older neighbour or is the oldest node.
	/// </summary>
	public bool IsInList(UndoAction action) { return older != null || this == action.oldestNode; }
	public void AddToList(UndoAction action, UndoNode insertBeforeThis = null)
	{
		// Places this node on the older side of insertBeforeThis. If insertBeforeThis had no older
		// neighbour, this node becomes the oldest.
		if (insertBeforeThis != null)
		{
			// insert ourselves right before this node
			if (insertBeforeThis.older != null)
				insertBeforeThis.older.newer = this;
			else
				action.oldestNode = this;

			newer = insertBeforeThis;
			older = insertBeforeThis.older;
			insertBeforeThis.older = this;
		}
		else
		{
			// Without a target, the node is appended as the newest.
			if (action.newestNode != null)
				action.newestNode.newer = this;
			else
				action.oldestNode = this;

			newer = null;
			older = action.newestNode;
			action.newestNode = this;
		}
	}
	public void RemoveFromList(UndoAction action)
    {
		// Unlinks the node and moves the list ends as needed. A node not in the list is left
		// untouched.
		if (IsInList(action))
		{
			if (older != null)
				older.newer = newer;
			else
				action.oldestNode = newer;

			if (newer != null)
				newer.older = older;
			else
				action.newestNode = older;

			older = null;
			newer = null;
		}
    }
	public void Delete(UndoAction action)
	{
		RemoveFromList(action);

		// erase all the data
		data = null;
	}

	public static byte[] CreateData(GameObject obj, short flags, bool includeParent = true)
    {
		// Returns null when obj is null or any save step fails.
		if (obj == null) 
			return null; 

		ApexFormat file = new ApexFormat();
		if (!file.StartSave())
			return null;

		if (!file.WriteObject(obj, flags, includeParent))
			return null;

		// finish off file
		return file.Close();
	}

	public static UndoNode Create(UndoType _type, GameObject obj, short flags, bool includeParent = true)
    {
		byte[] someData = CreateData(obj, flags, includeParent);
		if (someData == null)
			return null;

		return new UndoNode(_type) { data = someData };
    }

	public GameObject GetGameObject(bool undoing, out short token, out short flags, out int tokenPos)
	{
		return ApexFormat.FindFirstDefinedObject(undoing, ref data, out token, out flags, out tokenPos);
	}

	/// <summary>
	/// reverseData is captured only once, before the data is applied, and is skipped when flags has
	/// any bit of 3072.
	/// </summary>
	public void PreUndoRedo(bool undo)
    {
		if (reverseData != null)
			return;

		short token;
		short flags;
		int tokenPos;
		GameObject obj = GetGameObject(undo, out token, out flags, out tokenPos);

		// Don't create reverseData if this action is based on an instance. Use the current state of the instance as the reverse thing, and don't require the object to be under the mouse anymore
		if (!Utils.HasAnyBit(flags, 3072))
			reverseData = CreateData(obj, flags);
	}

	public void DoOneUndoRedo(bool undo, WhatToUndo whatToUndo = WhatToUndo.All) 
	{
		short token;
		short flags;
		int tokenPos;
		GameObject obj = GetGameObject(undo, out token, out flags, out tokenPos);

		// Filters by token and flags so callers can replay a subset. A skipped node keeps its data
		// unchanged.
		if (whatToUndo == WhatToUndo.AllOtherThanCreation && Utils.HasAnyBit(flags, 3072))
			return;

		if (whatToUndo == WhatToUndo.WallCreationAndChange)
		{
			if (token != 111 || Utils.HasBit(flags, 1024))
				return;
		}
		else if (whatToUndo == WhatToUndo.WallDeletion)
        {
			if (token != 111 || !Utils.HasBit(flags, 1024))
				return;
		}
		else if (whatToUndo == WhatToUndo.OpeningsAndObjects)
        {
			if (token != 114 && token != 115 && token != 116 && token != 117)
				return;
        }
		else if (whatToUndo == WhatToUndo.NotWallsOpeningsObjects)
		{
			if (token == 111 || token == 114 || token == 115 || token == 116 || token == 117 )
				return;
		}

		UndoAction.Log(" DoOneUndoRedo: " + type + ", flags " + ApexFormat.FlagNames(flags) + ", id " + Multiplayer.NetIdToString(Multiplayer.GetNetId(obj)) + ", " + (obj == null ? "null" : obj.name));

		ApexFormat file = new ApexFormat();
		if (file.StartLoad(ref data, undo ? "Undo" : "Redo"))
			file.Read(undo ? ReadType.Undo : ReadType.Redo, null);
		// Close runs even when StartLoad fails.
		file.Close();

		// We have changed data properly. However if we this is autopublished then we want to continue undoing the other player's redo - it hasn't been sent to other players yet.
		if (reverseData != null)
        {
			if (Multiplayer.isConnected && Multiplayer.isMaster)
				Utils.Swap(ref data, ref reverseData);
			else
            {
				data = reverseData;
				reverseData = null;
			}
		}
	}

}
