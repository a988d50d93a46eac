/*
 * Encodes a building scene, or single objects, as a stream of tokens with flags, and decodes such
 * a stream back into scene objects. Write emits the scene header, auto-save data, preferences,
 * default wall thicknesses, address and area groups, then each storey from the lowest up, and last
 * the scene tail holding view state. Read passes each token to ProcessOneToken until the stream
 * ends or a SceneTail is handled. Group tokens push onto a shared stack that sets the current
 * storey, room, wall, side index or object for the records inside them, and EndGroup pops it. The
 * creating and deleting flag bits are swapped for undo and cleared for paste-properties, so one
 * stream can create, remove or edit objects.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/* Apex Format = Designed to efficiently encode Buiding data for efficient transmission of the A.P.E.X. format.
 *           Each record represents an action on an object, such as creating, editing or deleting it.
 */
 
public class ApexFormat : ApexStreamer
{
	/// <summary>
	/// The mode is written as one byte and cast back on reading, so the order of these values fixes
	/// the stored numbers (Walk = 0 up to AreaCalculate = 5); reordering or inserting values
	/// changes what existing files mean.
	/// </summary>
	private enum Mode {Walk, Aerial, Sketch, Preview2D, Preview3D, AreaCalculate};

	/// <summary>
	/// StartSave stores this value when asked to, and Read uses it when the stream carries a
	/// negative version; the version checks in ReadSkirting and the scene tail decide which fields
	/// a stream holds.
	/// </summary>
	private const int currentVersion = 29; 	// If you change anything here, also changed AppVersion.formatVersion

	// GroupInfo flags
	public const short isGroup = 1 << 12;		//	(1<<12) Indicates this is group rather than token, and following data will be other side effects of this token
	public const short isCreating = 1 << 11;		//	(1<<11) Indicates that an object is being created (e.g. a wall), or moved (e.g. copy and paste or cancel deleting)
	public const short isDeleting = 1 << 10;		//	(1<<10) Indicates that an object is being deleted
	public const short saveChildren = 1 << 9;		//	(1<<9) Indicates that all children should be saved
	/// <summary>
	/// 2048 | 1024 = 3072; the undo paths XOR flags with it, so a creating record (2048) becomes
	/// deleting (1024) and the reverse.
	/// </summary>
	public const short creationMask = isCreating | isDeleting;
	/// <summary>
	/// 4096 | 2048 | 1024 | 512 = 7680, given to the base streamer as its flag mask and also passed
	/// by the static LogData.
	/// </summary>
	public const short apexFormatFlagMask = isGroup | isCreating | isDeleting | saveChildren;
	// Other names of isCreating and isDeleting, as Wall.Read/Write use them (the other objects test 2048 and 1024)
	public const short INIT = isCreating;
	public const short MOD = isDeleting;


	/// <summary>
	/// The component of the innermost open group of each kind; PushGroup sets these and PopGroup
	/// clears them, except objInfo, which falls back to an enclosing CurrentObject group.
	/// </summary>
	public Storey storey;
	public ArchRoom room;
	public Wall wall;
	public ObjectInfo objInfo;

	/// <summary>
	/// When set, storeys are rearranged in this order, inside the scene tail for sketch, preview
	/// and area modes and again after the read loop; each use sets it to null so it is applied
	/// once.
	/// </summary>
	public List< Storey > storeyOrder;

	/// <summary>
	/// Read only by the scene header: when true and the stored name is non-null, the stored name
	/// becomes the scene file name, otherwise the streamer's url is used.
	/// </summary>
	public bool loadFileNameFromFile = false;
	
	/// <summary>
	/// Set by an excluded Object record so that the group carrying that object's data is skipped;
	/// ProcessOneToken clears it after the next token, group or not.
	/// </summary>
	public bool skipNextGroup = false;

	public ReadType readType;

	/// <summary>
	/// Bits tested against BehaviourType values for Door, Windows and Object; a set bit leaves
	/// records of that kind unbuilt.
	/// </summary>
	public int exclusionFlags = 0;

	public List<Wall> newWalls = null;

	public bool saveAndLoadInteriorFlags = false;

	public bool addUndoForObjectsWhenReading = false;

	/// <summary>
	/// Groups opened by WriteGroupStart or ReadGroupStart; starts and ends must nest so that each
	/// end pops the group it closes.
	/// </summary>
	private List<GroupInfo> groupStack;

	/// <summary>
	/// Side index of the open CurrentWallSideIndex group, or -1 when none is open.
	/// </summary>
	public int currentIndex = -1;

	public ApexFormat(Vector3 offset = default(Vector3), ApexDebugLevel _debug = ApexDebugLevel.None) : base(offset, _debug)
	{
		// The callbacks let the base class print token and flag names in its logs.
		flagMask = apexFormatFlagMask;
		tokenNameCB = TokenName;
		flagNamesCB = FlagNames;

		groupStack = new List<GroupInfo> ();
	}

	public bool StartSave(string path = null, bool storeVersion = false)
	{
		// When storeVersion is false the base gets -1; Read later replaces a negative version with
		// currentVersion.
		return base.StartSave(path, storeVersion ? currentVersion : -1);
	}

	public static string TokenName(short token)
	{
		return ((Token)token).ToString();
	}

	/// <summary>
	/// Example: isGroup | isDeleting (5120) gives "Group|Deleting", with the leading bar dropped by
	/// Substring(1); saveChildren alone (512) matches no name and gives "0x200".
	/// </summary>
	public static string FlagNames(short flags)
	{
		string s = "";
		if(Utils.HasBit(flags, ApexFormat.isGroup))
			s += "|Group";
		if(Utils.HasBit(flags, ApexFormat.isCreating))
			s += "|Creating";
		if(Utils.HasBit(flags, ApexFormat.isDeleting))
			s += "|Deleting";
		if(s == "")
			return "0x" + flags.ToString("x");
		return s.Substring(1);
	}

	public void WriteToken(Token token, short flags = 0)
	{
		base.WriteToken((short)token, flags);
	}
		
	/// <summary>
	/// The header is the token with flags, then the object name, then its id; ReadObjectHeader
	/// reads the name and id after the caller has already taken the token.
	/// </summary>
	public void WriteObjectHeader(Token token, short flags, GameObject obj)
	{
		WriteToken(token, flags);
		WriteString(obj.name);
		WriteObjectId(obj.gameObject, DataType.ObjectId);
	}

	/// <summary>
	/// With isCreating set it returns null and the caller builds the object. Otherwise it finds the
	/// object by id, and either removes it and returns null when isDeleting is set, or gives it the
	/// stored name. The name and id are passed out in every case.
	/// </summary>
	public GameObject ReadObjectHeader(short flags, out string name, out int id)
	{
		name = ReadString("name");
		id = ReadObjectId(null);
		GameObject obj = null;
		if(!Utils.HasBit(flags, ApexFormat.isCreating))
		{
			obj = Multiplayer.Find(id);
			if(Utils.HasBit(flags, ApexFormat.isDeleting))
			{
				CameraController.self.RemoveObject(obj, false);
				obj = null;
			}
			else if(obj != null)
				obj.name = name;
		}
		return obj;
	}

	/// <summary>
	/// Records the group and makes its object the current context for its token; CurrentStorey also
	/// switches the camera's current storey, keeping the previous one in prevCurrentStorey for
	/// PopGroup.
	/// </summary>
	public void PushGroup(Token token, GameObject obj, int index = -1)
	{
		GroupInfo g = new GroupInfo();
		g.token = token;
		g.obj = obj;
		g.index = index;
		groupStack.Add(g);

		if(token == Token.CurrentStorey)
		{
			storey = (obj == null) ? null : obj.GetComponent<Storey>();
			prevCurrentStorey = CameraController.self.currentStorey;
			CameraController.self.currentStorey = storey;
		}
		else if(token == Token.CurrentRoom)
			room = (obj == null) ? null : obj.GetComponent<ArchRoom>();
		else if(token == Token.CurrentWall)
			wall = (obj == null) ? null : CameraController.self.GetSelectedWall(obj);
		else if(token == Token.CurrentWallSideIndex)
			currentIndex = index;
		else if(token == Token.CurrentObject)
			objInfo = (obj == null) ? null : obj.GetComponent<ObjectInfo>();
	}

	/// <summary>
	/// The camera storey in effect before the CurrentStorey group was opened; PopGroup puts it
	/// back.
	/// </summary>
	private Storey prevCurrentStorey = null;
	
	/// <summary>
	/// Removes the top group whatever its token and undoes the context it set. With no open group
	/// the index becomes -1 and the list access throws; inside Read this is caught and the load
	/// returns false.
	/// </summary>
	public GroupInfo PopGroup()
	{
		int pos = groupStack.Count;
		GroupInfo g = groupStack[--pos];
		groupStack.RemoveAt(pos);

		Token token = g.token;
		if(token == Token.CurrentStorey)
		{
			storey = null;
			CameraController.self.currentStorey = prevCurrentStorey;
			prevCurrentStorey = null;
		}
		else if(token == Token.CurrentRoom)
			room = null;
		else if(token == Token.CurrentWall)
			wall = null;
		else if(token == Token.CurrentWallSideIndex)
			currentIndex = -1;
		else if(token == Token.CurrentObject)
		{
			// The remaining stack is then searched downward for an enclosing CurrentObject group;
			// the nearest one restores objInfo, or leaves it null if that group's object is null.
			objInfo = null;
			// Check for object we are in the middle of defining
			for(int i = pos-1; i >= 0; i--)
			{
				if(groupStack[i].token != Token.CurrentObject)
					continue;
				
				GameObject obj = groupStack[i].obj;
				if(obj == null)
					break;
				
				objInfo = obj.GetComponent<ObjectInfo>();
				break;
			}
		}

		return g;
	}

	public void WriteGroupStart(Token token, GameObject obj, int index = -1)
	{
		// Layout: the token with isGroup, then either the side index as an int or an object
		// reference, the order ReadGroupStart reads them in.
		WriteToken(token, ApexFormat.isGroup);

		if(token == Token.CurrentWallSideIndex)
			WriteInt(index);
		else 
		{
			if(token == Token.CurrentWall && (obj != null))
			{	// WallSide objects must be considered part of their parent wall, get it now, if it exists
				Wall parent = CameraController.self.GetSelectedWall(obj);
				if(parent != null)
					obj = parent.gameObject;
			}
			// When a parent wall was found, both the written reference and the pushed group use
			// the wall rather than the WallSide.
			WriteObjectRef(obj);
		}

		PushGroup(token, obj, index);

		// Full debug indents the log by one step per open group; the end methods cut the same step
		// off again.
		if(debug == ApexDebugLevel.Full)
		{
			Log("{");
			indent += indentStep;
		}
	}
	
	/// <summary>
	/// Mirrors WriteGroupStart: reads the side index for CurrentWallSideIndex and an object
	/// reference for any other token, then pushes the group; context and errors go to
	/// ReadObjectRef.
	/// </summary>
	public void ReadGroupStart(Token token, string context = null, List<string> errors = null)
	{
		GameObject obj = null;
		int index = -1;
		if(token == Token.CurrentWallSideIndex)
			index = ReadInt();
		else
			ReadObjectRef(out obj, context, errors);

		PushGroup(token, obj, index);

		if(debug == ApexDebugLevel.Full)
		{
			Log("{");
			indent += indentStep;
		}
	}

	public void WriteGroupEnd(Token token)
	{
		// Whatever group is on top is popped before EndGroup is written, so ends must be written
		// in the reverse order of their starts.
		PopGroup();
		
		WriteToken(Token.EndGroup);
		
		if(debug == ApexDebugLevel.Full)
		{
			indent = indent.Substring(0, indent.Length - indentStep.Length);
			Log("}");
		}
	}
		
	public void ReadGroupEnd()
	{
		// Called when an EndGroup token is read; pops the group pushed by the matching
		// ReadGroupStart.
		PopGroup();

		if(debug == ApexDebugLevel.Full)
		{
			indent = indent.Substring(0, indent.Length - indentStep.Length);
			Log("}");
		}
	}
	
	/// <summary>
	/// Used after a group start has been read but not pushed; takes tokens up to the EndGroup that
	/// closes it, counting nested starts so that their EndGroups are passed over. Example: inner
	/// start (count 1), EndGroup (1 is above 0, count becomes 0), EndGroup (0, return). No group is
	/// pushed or popped, so the stack stays balanced.
	/// </summary>
	public void SkipGroup()
	{
		Token token;
		short flags;
		int groupCount = 0;
		while(SkipUntilToken())
		{
			token = (Token)ReadToken(out flags);
			if(Utils.HasBit(flags, ApexFormat.isGroup))	groupCount++;
			else if(token == Token.EndGroup) 
				if(groupCount-- <= 0) return;
		}
	}

	/* Skitings Data */
	public void WriteSkirting(Skirting skirting)
	{
		// Layout: enabled flag, profile path, then a scale only when the path is non-empty; a null
		// skirting writes false and a null path.
		WriteBool(skirting != null ? skirting._isEnabled : false);
		string profileAssetPath = null;
		if(skirting != null)
			profileAssetPath = skirting.profileAssetPath;
		WriteString(profileAssetPath);
		if(!string.IsNullOrEmpty(profileAssetPath))
			WriteFloat(skirting.scale);
	}
	
	public void ReadSkirting(Skirting skirting)
	{
		bool isEnabled = true;
		// Streams before version 18 hold no enabled flag, so it stays true.
		if(version >= 18)
			isEnabled = ReadBool("isEnabled");
		string profileAssetPath = ReadString();
		float scale = 1.0f;
		if(!string.IsNullOrEmpty(profileAssetPath))
			scale = ReadFloat();
		// The fields are read even for a null skirting so that the stream position stays aligned.
		if(skirting != null)
		{
			skirting.SetProfile(profileAssetPath, scale);
			skirting.isEnabled = isEnabled;
		}
	}
	/* End Skitings Data */

	// Read/Write MaterialReference
	public void Write(MaterialReference matRef)
	{
		WriteString(matRef.id);
		WriteColor(matRef.color);
	}

	public void Read(MaterialReference matRef)
	{
		string id = ReadString();
		Color color = ReadColor();
		// The id and colour are read even for a null target; Read of an array relies on this to
		// discard entries.
		if(matRef != null)
			matRef.Set(id, color, null);
	}

	// Read/Write MaterialReference Array
	public void Write(ref MaterialReference[] materialRefs)
	{
		WriteInt(materialRefs.Length);
		for(int i = 0; i < materialRefs.Length; i++)
			Write(materialRefs[i]);
	}

	/// <summary>
	/// With skip true every entry is read into null, so the whole array is consumed without
	/// changes.
	/// </summary>
	public void Read(ref MaterialReference[] materialRefs, bool skip = false)
	{
		int count = ReadInt();
		for(int i = 0; i < count; i++)
		{	// The stored count may not match the current array size, extra entries are read and discarded
			MaterialReference matRef = null;
			if((i < materialRefs.Length) && !skip)
				matRef = materialRefs[i];
			Read(matRef);
		}
	}

	/* Support for restoring objects that change during loading */
	public GameObject FindFirstDefinedObject(bool isUndoing, out short token, out short flags, out int tokenPos)
	{	// For changing topology we just want to find an object that surely exists before load, so we can get to its storey
		// Assumes we are not inside any groups, so no unblanced EndGroup tokens are skipped over
		ApexDebugLevel d = debug;
		// Debug output is silenced during the scan and restored on each return path.
		debug = ApexDebugLevel.None;
		if(!SkipUntil(DataType.ObjectId, out token, out flags, out tokenPos))
		{	
			debug = d;
			return null;
		}

		// Undo applies the records in the reverse sense, so the creation bits are swapped as in
		// Read.
		if(isUndoing && Utils.HasAnyBit(flags, ApexFormat.creationMask)) 
			flags = (short)(flags ^ ApexFormat.creationMask);

		if(Utils.HasBit(flags, ApexFormat.isCreating)) // Because on undo everything used to remake an existing object is destroyed first
		{	
			debug = d;
			return null;
		}

		int id = ReadObjectId();
		debug = d;
		// A negative id returns null without a lookup.
		if(id < 0)
			return null;

		return Multiplayer.Find(id);
	}

	static public GameObject FindFirstDefinedObject(bool isUndoing, ref byte[] data, out short token, out short flags, out int tokenPos)
	{	// For static use to lookup on data alone
		// A throwaway reader over data; when StartLoad fails, the outputs keep -1, 0 and -1 and
		// null is returned.
		ApexFormat format = new ApexFormat();
		ApexDebugLevel d = format.debug;
		format.debug = ApexDebugLevel.None;
		token = -1;
		flags = 0;
		tokenPos = -1;
		bool result = format.StartLoad(ref data, "");
		GameObject o = null;
		if(result)
			o = format.FindFirstDefinedObject(isUndoing, out token, out flags, out tokenPos);
		format.debug = d;
		return o;
	}
	/* End Support for restoring objects that change during loading */
	
	static public Token GetGroupToken(GameObject obj, out int groupIndex)
	{
		// Tags are checked before the Storey component: Swapped gives CurrentObject, Wall gives
		// CurrentWall, WallSide gives CurrentWall plus its index within the wall, Floor gives
		// CurrentRoom, and anything else is Undefined with groupIndex -1.
		groupIndex = -1;
		string tag = obj.tag;
		if(tag == "Swapped") // Is an object
			return Token.CurrentObject;
		if(tag == "Wall")
			return Token.CurrentWall;
		if(tag == "WallSide")
		{	// returns a group index
			WallSide wallSide = obj.GetComponent<WallSide>();
			groupIndex = wallSide.GetIndexWithinWall();
			return Token.CurrentWall;
		}
		else if(tag == "Floor")
			return Token.CurrentRoom;
		else if(obj.GetComponent<Storey>() != null)
			return Token.CurrentStorey;
		return Token.Undefined;
	}

	// Returns the BaseObject to save for a group object obj with parent
	static public BaseObject GetBaseObjectToSave(GameObject obj)
	{
		// Components of other types are returned as found, including null when obj has no
		// BaseObject.
		BaseObject objectToRead = obj.GetComponent<BaseObject>();
		if(objectToRead is WallSide)
			objectToRead = CameraController.self.GetSelectedWall(obj);	// WallSides can be children of multiple walls, return the wall for this one
		else if(objectToRead is Ceiling)
			objectToRead = obj.transform.parent.GetComponent<ArchRoom>(); // Ceilings could be over one room or a room and above room, save the room - ArchRoom.GetCeilingFromPositionY will do the correct thing when reading
		else if(objectToRead is SkirtingObj)
			objectToRead = (objectToRead as SkirtingObj).skirting.GetOwner();
		return objectToRead;
	}

	/* Obj serialization */
	public bool WriteObject(GameObject obj, short flags = isCreating, bool includeParent = false)
	{
		if(obj == null) return false;

		Token parentToken = Token.Undefined;
		int groupIndex = -1;
		// Writes up to two enclosing groups and then the record. Example: for an object under a
		// WallSide with index 1, this gives a CurrentWall start, a CurrentWallSideIndex start with
		// 1, the record, then two EndGroups. obj must have a parent here.
		if(includeParent)
		{
			GameObject parent = obj.transform.parent.gameObject;
			parentToken = GetGroupToken(parent, out groupIndex); // for WallSides, returns grouping index
			if(parentToken != Token.Undefined)
				WriteGroupStart(parentToken, parent);
			if(groupIndex >= 0)
				WriteGroupStart(Token.CurrentWallSideIndex, null, groupIndex);
		}

		// Children are saved when saveChildren is set or the record creates or deletes; only the
		// ObjectInfo, Wall and Storey writers take this value.
		bool saveChildren = Utils.HasAnyBit(flags, (short)(ApexFormat.saveChildren | ApexFormat.creationMask));

		// Find type for WallSides, Ceilings and SkirtingObjs
		BaseObject objectToRead = GetBaseObjectToSave(obj);

		// The type checks run in this order and only the first match writes.
		Door door = objectToRead as Door;
		if(door != null)
			door.Write(this, flags);
		else 
		{
			Window window = objectToRead as Window;
			if(window != null)
				window.Write(this, flags);
			else 
			{
				EmptyOpening emptyOpening = objectToRead as EmptyOpening;
				if(emptyOpening != null)
					emptyOpening.Write(this, flags);
				else
				{
					ObjectInfo objectInfo = objectToRead as ObjectInfo;
					if(objectInfo != null)
						objectInfo.Write(this, flags, saveChildren);
					else 
					{
						Wall wall = objectToRead as Wall;
						if(wall != null)
							wall.Write(this, flags, saveChildren, true);
						else 
						{
							ArchRoom room = objectToRead as ArchRoom;
							if(room != null)
								room.Write(this, flags);
							else 
							{
								Storey storey = objectToRead as Storey;
								if(storey != null)
									storey.Write(this, flags, saveChildren);
								else
								{
									// No writer matched: the groups opened above are closed
									// innermost first so the stream stays balanced, and false
									// reports that no record was written.
									if(groupIndex >= 0)
										WriteGroupEnd(Token.CurrentWallSideIndex);
									if(parentToken != Token.Undefined)
										WriteGroupEnd(parentToken);
									return false;
								}
							}
						}
					}
				}
			}
		}

		// The same closing order applies after a successful write.
		if(includeParent)
		{
			if(groupIndex >= 0)
				WriteGroupEnd(Token.CurrentWallSideIndex);
			if(parentToken != Token.Undefined)
				WriteGroupEnd(parentToken);
		}
		return true;
	}
	/* End Obj serialization */


	public bool Write()
	{
		// The sections are written in the order Read meets them. SceneTail must be last, since
		// Read stops there, and its trailing fields follow in the exact order ProcessOneToken
		// reads them.
		try
		{
			CameraController ccInstance = CameraController.self;

			WriteToken(Token.SceneHeader);
			WriteString(AppVersion.asString);
			WriteString(ccInstance.sceneFileName);
			WritePosRot(ccInstance.transform);

			WriteToken(Token.AutoSaveHeader);
			WriteBool(ccInstance.isAutoSave);
			WriteString(ccInstance.originalSceneFileName);

			// Save Preference data										
			string jsonText = MainSystem.userPrefs.jsonText;
			// With no preference text the JSONFile token is left out.
			if (!string.IsNullOrEmpty(jsonText))
			{
				WriteToken(Token.JSONFile);
				WriteString(jsonText);
			}

			WriteToken(Token.DefaultWallThicknesses);
			SettingsController levelSetting = ccInstance.settings;
			// Thicknesses are stored in base units; on load a value of zero or less becomes 0.2
			// for outer walls and 0.1 for inner walls.
			WriteFloat(levelSetting.outerWallThickness.GetBaseUnitValue());
			WriteFloat(levelSetting.innerWallThickness.GetBaseUnitValue());

			MainSystem.addressProperty.Write(this);

			MainSystem.areaGroups.Write(this);

			// Each storey goes as a creating record that saves its children, from the lowest
			// upward.
			for(Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
				storey.Write(this, ApexFormat.isCreating, true);

			WriteToken(Token.SceneTail);

			// The first camera flag that is set chooses the mode, in this order; with none set,
			// Walk is stored.
			Mode mode = Mode.Walk;
			if(ccInstance.aerialMode)
				mode = Mode.Aerial;
			else if(ccInstance.sketchMode)
				mode = Mode.Sketch;
			else if(ccInstance.areaMode)
				mode = Mode.AreaCalculate;
			else if(ccInstance.previewMode)
			{
				if(ccInstance.is2DPreview)
					mode = Mode.Preview2D;
				else mode = Mode.Preview3D;
			}
			WriteByte((byte)mode);
			// -1 is written when no storey is current.
			WriteInt(ccInstance.currentStorey != null ? ccInstance.currentStorey.index : -1);
			WriteBool(ccInstance.showMetricMeasurement);
			WriteBool(ccInstance.showImperialMeasurement);
			WriteString(ccInstance.disclaimerText);
			WriteBool(ccInstance.showDisclaimerText);
			WriteBool(ccInstance.show2DColour);

			// Each image entry is position, angle and scale; the logo and watermark entries follow
			// their show flag, and the north point has none.
			var image = ccInstance.imageReference;
			WriteVector2(image[ImageReference.NORTH_POINT_STRING].ratioPosition, true);
			WriteFloat(image[ImageReference.NORTH_POINT_STRING].angle);
			WriteFloat(image[ImageReference.NORTH_POINT_STRING].scale);

			WriteBool(ccInstance.showFirstLogo);
			WriteVector2(image[ImageReference.FIRST_LOGO_STRING].ratioPosition, true);
			WriteFloat(image[ImageReference.FIRST_LOGO_STRING].angle);
			WriteFloat(image[ImageReference.FIRST_LOGO_STRING].scale);
			
			WriteBool(ccInstance.showSecondLogo);
			WriteVector2(image[ImageReference.SECOND_LOGO_STRING].ratioPosition, true);
			WriteFloat(image[ImageReference.SECOND_LOGO_STRING].angle);
			WriteFloat(image[ImageReference.SECOND_LOGO_STRING].scale);
			
			WriteBool(ccInstance.showThirdLogo);
			WriteVector2(image[ImageReference.THIRD_LOGO_STRING].ratioPosition, true);
			WriteFloat(image[ImageReference.THIRD_LOGO_STRING].angle);
			WriteFloat(image[ImageReference.THIRD_LOGO_STRING].scale);
			
			WriteBool(ccInstance.showWatermark);
			WriteVector2(image[ImageReference.WATERMARK_STRING].ratioPosition, true);
			WriteFloat(image[ImageReference.WATERMARK_STRING].angle);
			WriteFloat(image[ImageReference.WATERMARK_STRING].scale);
		}
		catch (Exception e)
		{
			LogError("ApexFormat.Write failed: " + e);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The first object returned by a reader for a record with isCreating; it is set once and not
	/// reset here.
	/// </summary>
	public GameObject firstCreatedObject = null;

	private void ProcessOneToken(Token token, short flags, List<string> errors = null)
	{
		// A group token reads or skips the group start, then clears skipNextGroup and returns
		// without the switch.
		if(Utils.HasBit(flags, ApexFormat.isGroup))
		{
			if(skipNextGroup)
				SkipGroup();
			else
				ReadGroupStart(token, "" + token, errors);
				
			skipNextGroup = false;
			SkipUntilToken();
			return;
		}

		CameraController ccInstance = CameraController.self;
		GameObject obj = null; 
		// Any other token clears skipNextGroup, so only a group directly after an excluded Object
		// is skipped.
		skipNextGroup = false;
		switch(token)
		{
		case Token.SceneHeader:
		{
			// A scene header deletes the current building before any stored objects are built.
			WallVec.blockAutoWallThicknessForOneFrame = true;
			ccInstance.DeleteBuilding(true);
			
			string appVersion = ReadString();
			if(debug > 0) 
				Log(" App version when saved: " + appVersion);
			
			string filename = ReadString();
			if(loadFileNameFromFile && filename != null)
				ccInstance.sceneFileName = filename;
			else
				ccInstance.sceneFileName = this.url;
			// The scene name is the file name without its extension, unescaped.
			ccInstance.sceneName = Path.GetFileNameWithoutExtension(ccInstance.sceneFileName).UnescapeFilename();

			ReadPosRot(ccInstance.transform);
		}
			break;
		case Token.AutoSaveHeader:
			{
				// Auto-save fields exist from version 9; older streams hold only the token.
				if(version >= 9)
				{
					ccInstance.isAutoSave = ReadBool();
					ccInstance.originalSceneFileName = ReadString();
				}
			}
			break;
		case Token.JSONFile:
			{
				string jsonText = ReadString();
				MainSystem.userPrefs.GetDataFromJSONString(jsonText);
			}
			break;
		case Token.DefaultWallThicknesses:
			{
				float thickness = ReadFloat();
				if(thickness <= 0)
					thickness = 0.2f;
				ccInstance.settings.SetOuterWallThickness(thickness);
				thickness = ReadFloat();
				if(thickness <= 0)
					thickness = 0.1f;
				ccInstance.settings.SetInnerWallThickness(thickness);
			}
			break;
		case Token.AddressProperty:
			{
				// Address data is read only from version 11.
				if(version >= 11)
					MainSystem.addressProperty.Read(this);
			}
			break;
		case Token.AreaGroup:
			{
				Walkthrough2D.AreaModule.AreaGroup.Read(this, version);
			}
			break;
		case Token.SceneTail:
		{
			// The mode byte and storey index come first, matching Write; the mode chooses which
			// camera mode method runs.
			Mode mode = (Mode)ReadByte();
			int storeyIndex = ReadInt();
			if(mode == Mode.Aerial)
				ccInstance.OnAerialMode();
			else if(mode == Mode.Sketch)
				ccInstance.OnSketchMode();
			else if(mode == Mode.Preview2D)
			{
				ccInstance.is2DPreview = true;
				ccInstance.OnPreviewMode();
			}
			else if(mode == Mode.Preview3D)
			{
				ccInstance.is2DPreview = false;
				ccInstance.OnPreviewMode();
			}
			else if(mode == Mode.AreaCalculate)
				ccInstance.OnCalculateMode();
			else
				ccInstance.OnWalkthroughMode();

			// For sketch, preview and area modes the storey order is applied and LateUpdate runs
			// before the current storey is chosen; storeyOrder is then null, so Read does not
			// apply it again.
			if(mode == Mode.Sketch || mode == Mode.Preview2D || mode == Mode.Preview3D || mode == Mode.Sketch || mode == Mode.AreaCalculate)
			{
				if(storeyOrder != null)
					Storey.RearrangeStoreys(storeyOrder);
				storeyOrder = null;
 				ccInstance.LateUpdate();
			}
			// The stored index is matched bottom-up; if no storey matches, the current storey is
			// left unchanged.
			Storey storey = Storey.FindStoreyByBottomUpIndex(storeyIndex);
			if(storey != null)
				ccInstance.OnChangeStorey(storey.transform);
			if(version >= 2) 
			{
				ccInstance.showMetricMeasurement = ReadBool();
				ccInstance.showImperialMeasurement = ReadBool();
			}
			// For streams before version 5, winder stairs whose top and bottom sockets are both
			// connected are marked AutoCreated.
			if(version < 5)
			{
				ObjectInfo objectInfo = null;
				while((objectInfo = ccInstance.ForEachObject(objectInfo)) != null)
				{
					Stairs stairs = objectInfo.GetStairs();	// These were auto-created by the group when added
					if(stairs != null && stairs.IsWinder())
					{
						SnapSocket topSocket = stairs.GetTopSocket();
						SnapSocket botSocket = stairs.GetBottomSocket();
						if(topSocket != null && topSocket.IsConnected() && botSocket != null && botSocket.IsConnected())
							stairs.GetObjectInfo().SetBit(ObjectFlags.AutoCreated);
					}
				}
			}
			// Each later field is present only from the version it is checked against, in the same
			// order Write uses.
			if(version >= 6)
				ccInstance.disclaimerText = ReadString();
			if(version >= 14)
				ccInstance.showDisclaimerText = ReadBool();
			if(version >= 16)
			{
				ccInstance.show2DColour = ReadBool();
			}

			// From version 25 positions are Vector2; the watermark's position, angle and scale are
			// present only from 26, though its show flag is read from 25.
			if(version >= 25)
			{
				var image = ccInstance.imageReference;
				image[ImageReference.NORTH_POINT_STRING].ratioPosition = ReadVector2(null, true);
				image[ImageReference.NORTH_POINT_STRING].angle = ReadFloat();
				image[ImageReference.NORTH_POINT_STRING].scale = ReadFloat();

				ccInstance.showFirstLogo = ReadBool();
				image[ImageReference.FIRST_LOGO_STRING].ratioPosition = ReadVector2(null, true);
				image[ImageReference.FIRST_LOGO_STRING].angle = ReadFloat();
				image[ImageReference.FIRST_LOGO_STRING].scale = ReadFloat();
				
				ccInstance.showSecondLogo = ReadBool();
				image[ImageReference.SECOND_LOGO_STRING].ratioPosition = ReadVector2(null, true);
				image[ImageReference.SECOND_LOGO_STRING].angle = ReadFloat();
				image[ImageReference.SECOND_LOGO_STRING].scale = ReadFloat();
				
				ccInstance.showThirdLogo = ReadBool();
				image[ImageReference.THIRD_LOGO_STRING].ratioPosition = ReadVector2(null, true);
				image[ImageReference.THIRD_LOGO_STRING].angle = ReadFloat();
				image[ImageReference.THIRD_LOGO_STRING].scale = ReadFloat();
				
				ccInstance.showWatermark = ReadBool();
				if(version >= 26)
				{
					image[ImageReference.WATERMARK_STRING].ratioPosition = ReadVector2(null, true);
					image[ImageReference.WATERMARK_STRING].angle = ReadFloat();
					image[ImageReference.WATERMARK_STRING].scale = ReadFloat();
				}
			}
			else
			{
				// Before version 21, no north point correction
				if(version >= 21)
				{
					ccInstance.northPointPosition = ReadVector3(null, true);
					ccInstance.northPointAngle = ReadFloat();
				}

				// Version 24 stored Vector3 positions; they are read to keep the stream aligned,
				// then every image is Reset and the logos and watermark are hidden. Versions 21 to
				// 23 hold only the north point position and angle.
				if(version >= 24)
				{	// Later format version update to ratios
					var image = ccInstance.imageReference;
					image[ImageReference.NORTH_POINT_STRING].ratioPosition = (Vector2)ReadVector3(null, true);
					image[ImageReference.NORTH_POINT_STRING].angle = ReadFloat();
					image[ImageReference.NORTH_POINT_STRING].scale = ReadFloat();

					ccInstance.showFirstLogo = ReadBool();
					image[ImageReference.FIRST_LOGO_STRING].ratioPosition = (Vector2)ReadVector3(null, true);
					image[ImageReference.FIRST_LOGO_STRING].angle = ReadFloat();
					image[ImageReference.FIRST_LOGO_STRING].scale = ReadFloat();
					
					ccInstance.showSecondLogo = ReadBool();
					image[ImageReference.SECOND_LOGO_STRING].ratioPosition = (Vector2)ReadVector3(null, true);
					image[ImageReference.SECOND_LOGO_STRING].angle = ReadFloat();
					image[ImageReference.SECOND_LOGO_STRING].scale = ReadFloat();
					
					ccInstance.showThirdLogo = ReadBool();
					image[ImageReference.THIRD_LOGO_STRING].ratioPosition = (Vector2)ReadVector3(null, true);
					image[ImageReference.THIRD_LOGO_STRING].angle = ReadFloat();
					image[ImageReference.THIRD_LOGO_STRING].scale = ReadFloat();
					
					ccInstance.showWatermark = ReadBool();

					// Reset boosted scales
					image[ImageReference.NORTH_POINT_STRING].Reset();

					ccInstance.showFirstLogo = false;
					image[ImageReference.FIRST_LOGO_STRING].Reset();
					
					ccInstance.showSecondLogo = false;
					image[ImageReference.SECOND_LOGO_STRING].Reset();
					
					ccInstance.showThirdLogo = false;
					image[ImageReference.THIRD_LOGO_STRING].Reset();
					
					ccInstance.showWatermark = false;
					image[ImageReference.WATERMARK_STRING].Reset();
				}
			}

			// The second argument is true for streams before version 12.
			ccInstance.PostSceneLoad(this, version < 12);
		}
		break;
		case Token.EndGroup:
			ReadGroupEnd();
			break;
		case Token.Storey:
			obj = Storey.Read(this, flags);
			break;
		case Token.Wall:
			obj = Wall.Read(this, flags);
			break;
		case Token.WallVec:
			WallVec.Read(this, flags);
			break;
		case Token.Room:
			obj = ArchRoom.Read(this, flags);
			break;
		case Token.Door:
			// Excluded doors and windows are not read; SkipUntilToken at the end moves on to the
			// next token.
			if(!Utils.HasBit(exclusionFlags, (int)BehaviourType.Door))
				obj = Door.Read(this, flags);
			break;
		case Token.Window:
			if(!Utils.HasBit(exclusionFlags, (int)BehaviourType.Windows))
				obj = Window.Read(this, flags);
			break;
		case Token.EmptyOpening:
			obj = EmptyOpening.Read(this, flags);
			break;
		case Token.Object:
			if(!Utils.HasBit(exclusionFlags, (int)BehaviourType.Object))
				obj = ObjectInfo.Read(this, flags);
			else
				skipNextGroup = true;
			break;
		}
		if(obj != null && firstCreatedObject == null && Utils.HasBit(flags, ApexFormat.isCreating))
			firstCreatedObject = obj;
		SkipUntilToken();
	}

	public bool Read(ReadType _readType, List<string> errors = null)
	{
		// The highest storey before loading is passed to RearrangeStoreys after the loop.
		Storey originalHighest = Storey.highest;
		readType = _readType;

		try
		{
 			// A negative version means none was stored, so the current format is assumed.
 			if(version < 0) version = currentVersion;
			// Load and Paste ask for new ids for the objects read.
			if(readType == ReadType.Load || readType == ReadType.Paste)
				allocateNewIds = true;
			while(!IsEndOfStream())
			{
				short flags;
				Token token = (Token)ReadToken(out flags);
				// Undo swaps the creation bits, for example 2048 becomes 1024 so a created object
				// is deleted; PasteProperties clears both bits so records edit existing objects.
				if(readType == ReadType.Undo)
				{
					if(Utils.HasAnyBit(flags, ApexFormat.creationMask))
						flags = (short)(flags ^ ApexFormat.creationMask);
				}
				else if(readType == ReadType.PasteProperties)
					flags = (short)Utils.ClearBits(flags, ApexFormat.creationMask);
				ProcessOneToken(token, flags, errors);
				// Reading stops after SceneTail even if more data remains.
				if(token == Token.SceneTail)
					break;
			}
			if(storeyOrder != null)
				Storey.RearrangeStoreys(storeyOrder, false, false, originalHighest);
			storeyOrder = null;
			MainSystem.areaGroups.ApplyPendingRoomRequests();
		}
		catch (Exception e)
		{
			LogError("ApexFormat.Read failed: " + e);
			return false;
		}
		
		return true;
	}
	
	// Static functions

	static public bool allowLoadingConnectivity = true;

	/// <summary>
	/// Logs raw data with this format's flag mask and name callbacks.
	/// </summary>
	static public void LogData(ref byte[] data, ApexDebugLevel _debug= ApexDebugLevel.Full, string title = null)
	{	// static
		ApexStreamer.LogData(ref data, apexFormatFlagMask, TokenName, FlagNames, _debug, title);
	}

}
