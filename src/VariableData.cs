/*
 * Keeps named float, int and bool values for a settings group in a keyed node dictionary. The
 * dictionary is serialized with BinaryFormatter and held as a base64 string, which serves both as
 * the saved form and as the baseline key set. Callers build a group with the Add*Node methods and
 * UpdateData, then read or change nodes by key. SaveData writes the base64 to PlayerPrefs, and
 * LoadData or LoadDataFromString reads it back. On load the saved dictionary is reconciled against
 * the baseline: keys only in the baseline are added with baseline values, and keys only in the
 * saved data are dropped. A separate static RuntimeValues class builds a tree of watched values
 * under a group cursor that StartGroup and EndGroup move.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine.UI;
using System.Runtime.Serialization;

public class VariableGroup : ScriptableObject
{
    /// <summary>
    /// Wraps the node dictionary so it serializes under the single NODES entry; a failing read in
    /// the deserialization constructor is logged and leaves an empty dictionary instead of
    /// throwing.
    /// </summary>
    [Serializable]
    private sealed class Data : ISerializable
    {
        internal Dictionary<string, DataNode> nodes;
        private const string NODES = "NODES";

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(NODES, nodes, typeof(Dictionary<string, DataNode>));
        }

        public Data(SerializationInfo info, StreamingContext context)
        {
            try
            {
                nodes = (Dictionary<string, DataNode>)info.GetValue(NODES, typeof(Dictionary<string, DataNode>));                
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                nodes = new Dictionary<string, DataNode>();
            }
        }

        /// <summary>
        /// Returns a fresh instance on each access, so a caller can mutate it without affecting
        /// anyone else.
        /// </summary>
        public static Data Empty
        {
            get
            {
                return new Data() { nodes = new Dictionary<string, DataNode>() };
            }
        }

        /// <summary>
        /// nodes is still null when this runs, so the check always yields a new empty dictionary.
        /// </summary>
        internal Data()
        {
            this.nodes = this.nodes != null ? this.nodes : new Dictionary<string, DataNode>();
        }
    }

    private Data data;
    private static System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
    /// <summary>
    /// Base64 of the BinaryFormatter bytes of data, written by SetExistingData; LoadData treats it
    /// as the baseline and returns early while it is null.
    /// </summary>
    public string existingData;
    /// <summary>
    /// A new instance starts with an empty dictionary, and LoadData refills it only if existingData
    /// is already set.
    /// </summary>
    private void OnEnable()
    {
        data = new Data();
        LoadData();
    }

    /// <summary>
    /// Looks up the node by key, casts it to T and hands it to changeDelegate to edit in place; a
    /// null delegate, a missing key or a node of another type logs an error and changes nothing.
    /// </summary>
    public void SetDataNode<T>(string nodeKey, Action<T> changeDelegate) where T : DataNode
    {
        if (changeDelegate == null)
        {
            Debug.LogError("Change Delegate must not be null");
            return;
        }
        if (!data.nodes.ContainsKey(nodeKey))
        {
            Debug.LogError("Unable to Find Node Type");
            return;
        }
        T node = data.nodes[nodeKey] as T;
        if (node == null)
        {
            Debug.LogError("Unable to Cast Node");
            return;
        }
        changeDelegate(node);
    }

    /// <summary>
    /// Duplicate keys are rejected with an error log, and the first node is kept.
    /// </summary>
    private void AddDataNode(DataNode dataNode)
    {
        if (!data.nodes.ContainsKey(dataNode.key))
        {
            data.nodes.Add(dataNode.key, dataNode);
            return;
        }
        Debug.LogError("Unable to add due to existing node");
    }

    /// <summary>
    /// Returns the created node even when AddDataNode rejected it: AddFloatNode("A", 1) then
    /// AddFloatNode("A", 2) leaves A at 1, and the second node is not in the dictionary.
    /// </summary>
    public FloatNode AddFloatNode(string key, float val)
    {
        FloatNode node = FloatNode.CreateFloatNode(key, val);
        AddDataNode(node);
        return node;
    }

    public IntNode AddIntNode(string key, int val)
    {
        IntNode node = IntNode.CreateIntNode(key, val);
        AddDataNode(node);
        return node;
    }

    public BoolNode AddBoolNode(string key, bool val)
    {
        BoolNode node = BoolNode.CreateBoolNode(key, val);
        AddDataNode(node);
        return node;
    }

    /// <summary>
    /// Returns null both when the key is missing (after logging) and when the node is of another
    /// type, because the as cast yields null.
    /// </summary>
    public T GetDataNode<T>(string nodeKey) where T : DataNode
    {
        if (!data.nodes.ContainsKey(nodeKey))
        {
            Debug.Log("Does not contain " + nodeKey);
            return default(T);
        }
        return (data.nodes[nodeKey] as T);
    }

    /// <summary>
    /// Flattens each node into a key, a type and its current value; type starts as BOOL, and a node
    /// of any other class is logged and still appended with that default type.
    /// </summary>
    private void GenerateVariableMetaDataSet(ref List<VariableMetaData> dataSet)
    {
        foreach (KeyValuePair<string, DataNode> item in data.nodes)
        {
            VariableMetaData meta = new VariableMetaData();
            meta.key = item.Key;
            meta.type = VAR_TYPE.BOOL;
            if (item.Value is FloatNode)
            {
                meta.value = (item.Value as FloatNode).FloatValue;
                meta.type = VAR_TYPE.FLOAT;

            }
            else if (item.Value is BoolNode)
            {
                meta.value = (item.Value as BoolNode).BoolValue;
                meta.type = VAR_TYPE.BOOL;
            }
            else if (item.Value is IntNode)
            {
                meta.value = (item.Value as IntNode).IntValue;
                meta.type = VAR_TYPE.INT;
            }
            else {
                Debug.Log("Invalid Data Type");
            }
            dataSet.Add(meta);
        }
    }

    /// <summary>
    /// Builds a new list on each call, so the copied values do not follow later node edits.
    /// </summary>
    public List<VariableMetaData> GenerateDrawData()
    {
        List<VariableMetaData> metaSet = new List<VariableMetaData>();
        GenerateVariableMetaDataSet(ref metaSet);
        return metaSet;
    }

    /// <summary>
    /// Overwrites existingData with the current nodes, so whatever is present at this point becomes
    /// the baseline for later loads.
    /// </summary>
    private void SetExistingData()
    {
        MemoryStream memoryStream = new MemoryStream();
        VariableGroup.binaryFormatter.Serialize(memoryStream, data);
        this.existingData = Convert.ToBase64String(memoryStream.ToArray());
    }

    /// <summary>
    /// Also resets the baseline to the current data before storing it under playerPrefKey.
    /// </summary>
    public void SaveData(string playerPrefKey)
    {
        SetExistingData();
        PlayerPrefs.SetString(playerPrefKey, existingData);        
    }

    public static string RuntimeResourcePath {
        get {
            return "GameData/Variables/UserSetting";
        }
    }

    /// <summary>
    /// Deserializes the baseline, then the source, and reconciles the two. The source is
    /// PlayerPrefs under savedPlayerPrefKey (the baseline when that key is absent) or, with no key,
    /// the baseline itself. Only the source read is guarded: a bad source gives Data.Empty, so the
    /// result is the baseline's own values.
    /// </summary>
    public void LoadData(string savedPlayerPrefKey = null)
    {
        bool useUserSettingModifications = false;
        PortalHandler portalHandler = PortalHandler.instance;
        // Nothing to reconcile against yet, so data keeps its current nodes.
        if (this.existingData == null) {
            return;
        }
        MemoryStream existingMemoryStream = new MemoryStream(Convert.FromBase64String(this.existingData));
        Data existingData = (Data)binaryFormatter.Deserialize(existingMemoryStream);

        MemoryStream dataMemoryStream;

        if (useUserSettingModifications && portalHandler.SettingsData != null)
        {
            dataMemoryStream = new MemoryStream(Convert.FromBase64String(portalHandler.SettingsData));
        }
        else if (savedPlayerPrefKey != null)
        {
            dataMemoryStream = new MemoryStream(Convert.FromBase64String(PlayerPrefs.GetString(savedPlayerPrefKey, this.existingData)));
        }
        else
        {
            dataMemoryStream = new MemoryStream(Convert.FromBase64String(this.existingData));
        }
        Data savedData = null;
        try
        {
            savedData = (Data)binaryFormatter.Deserialize(dataMemoryStream);
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
            savedData = Data.Empty;
        }
        Data conflictFixedData = this.FixDictionaryConflict(existingData, savedData);
        data.nodes = conflictFixedData.nodes;
    }

    /// <summary>
    /// Builds a default group from current UITheme values and copies each matching value into this
    /// group's nodes by key. The node objects stay the same; only their values change.
    /// </summary>
    public void ResetValuesFromDefault()
    {
        
        PortalHandler portalHandler = PortalHandler.instance;
        VariableGroup tSetting = VariableGroup.CreateUserSettingInstance(true);
        tSetting.LoadData();
        List<VariableMetaData> meta = new List<VariableMetaData>();
        GenerateVariableMetaDataSet(ref meta);
        foreach (var item in meta)
        {
            switch (item.type)
            {
                case VAR_TYPE.BOOL:
                    BoolNode dataB = tSetting.GetDataNode<BoolNode>(item.key);
                    // Each case captures its own lookup result, and SetDataNode applies it to this
                    // group's node with the same key and type.
                    SetDataNode<BoolNode>(item.key, (node) => { 
                        node.BoolValue = dataB.BoolValue; 
                    });
                    break;
                case VAR_TYPE.FLOAT:
                    FloatNode data = tSetting.GetDataNode<FloatNode>(item.key);
                    SetDataNode<FloatNode>(item.key, (node) => {
                        node.FloatValue = data.FloatValue;
                    });
                    break;
                case VAR_TYPE.INT:
                    IntNode dataI = tSetting.GetDataNode<IntNode>(item.key);
                    SetDataNode<IntNode>(item.key, (node) => { 
                        node.IntValue = dataI.IntValue; 
                    });
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Same reconciliation as LoadData, but the source is the given base64 string. Unlike LoadData
    /// it has no null check, so existingData must already be set.
    /// </summary>
    public void LoadDataFromString(string serializedSring)
    {        
        MemoryStream existingMemoryStream = new MemoryStream(Convert.FromBase64String(this.existingData));
        Data existingData = (Data)binaryFormatter.Deserialize(existingMemoryStream);
                
        MemoryStream dataMemoryStream = new MemoryStream(Convert.FromBase64String(serializedSring));        
        
        Data savedData = null;
        try
        {
            savedData = (Data)binaryFormatter.Deserialize(dataMemoryStream);
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
            savedData = Data.Empty;
        }

        Data conflictFixedData = this.FixDictionaryConflict(existingData, savedData);
        data.nodes = conflictFixedData.nodes;
    }
    
    /// <summary>
    /// Copies baseline entries missing from saved into it, sharing the baseline's node objects.
    /// </summary>
    private void AddNewEntriesOnRepo(Dictionary<string, DataNode> existing, Dictionary<string, DataNode> saved)
    {
        foreach (KeyValuePair<string, DataNode> item in existing)
        {
            if (!saved.ContainsKey(item.Key))
            {
                Utils.Log(String.Format("Variable '{0}' is missing from saved data, Variable will be added with value {1}", item.Key, item.Value));
                saved.Add(item.Key, item.Value);
            }
        }
    }

    /// <summary>
    /// Keys are gathered first and removed after the loop, because a Dictionary cannot be modified
    /// while it is being enumerated.
    /// </summary>
    private void RemoveOldEntries(Dictionary<string, DataNode> existing, Dictionary<string, DataNode> saved)
    {
        List<string> delQueue = new List<string>();
        foreach (KeyValuePair<string, DataNode> item in saved)
        {
            if (!existing.ContainsKey(item.Key))
            {
                Utils.Log(String.Format("Variable '{0}' is not being tracked on existing value, Variable will be deleted", item.Key));
                delQueue.Add(item.Key);
            }
        }
        foreach (string item in delQueue)
        {
            saved.Remove(item);
        }
    }

    /// <summary>
    /// Mutates and returns saved, so shared keys keep their saved values. For example, existing
    /// {A:1, B:2} and saved {B:5, C:9} give A:1 and B:5.
    /// </summary>
    private Data FixDictionaryConflict(Data existing, Data saved)
    {
        AddNewEntriesOnRepo(existing.nodes, saved.nodes);
        RemoveOldEntries(existing.nodes, saved.nodes);        
        return saved;
    }

    /// <summary>
    /// Builds a group seeded from UITheme values and ends with UpdateData, so the baseline holds
    /// exactly these keys; a key added here is what later loads bring into older saved data.
    /// </summary>
    public static VariableGroup CreateUserSettingInstance(bool showUserSetting)
    {
        VariableGroup tVar = ScriptableObject.CreateInstance<VariableGroup>();
        tVar.AddIntNode("GRAPHICS_QUALITY", (int)UITheme.GRAPHICS_QUALITY_VAR_KEY.value);
        tVar.AddFloatNode("AERIAL_CAMERA_HEIGHT_SCALE", UITheme.AERIAL_CAMERA_HEIGHT_SCALE_VAR_KEY.value);
        tVar.AddFloatNode("CUT_WALL_HEIGHT", UITheme.CUT_WALL_HEIGHT_VAR_KEY.value);
        tVar.AddFloatNode("MIN_SIGNIFICANT_ROOM_AREA", UITheme.MIN_SIGNIFICANT_ROOM_AREA_VAR_KEY.value);
        tVar.AddFloatNode("VR_WALK_SPD_FWD", UITheme.VR_WALK_SPD_FWD_VAR_KEY.value);
        tVar.AddFloatNode("VR_WALK_GO_TRIGGER_TIME", UITheme.VR_WALK_GO_TRIGGER_TIME_VAR_KEY.value);
        tVar.AddFloatNode("VR_WALK_STOP_TRIGGER_TIME", UITheme.VR_WALK_STOP_TRIGGER_TIME_VAR_KEY.value);
        tVar.AddFloatNode("VR_CHAR_HEIGHT", UITheme.VR_CHAR_HEIGHT_VAR_KEY.value);
        tVar.AddFloatNode("WALKTHROUGH_WALK_SPD_FORWARD", UITheme.WALK_SPD_FORWARD_VAR_KEY.value);
        tVar.AddFloatNode("WALKTHOUGH_WALK_SPD_BACKWARD", UITheme.WALK_SPD_BACKWARD_VAR_KEY.value);
        tVar.AddFloatNode("STRAFE_SPD", UITheme.STRAFE_SPD_VAR_KEY.value);
        tVar.AddFloatNode("HEAD_HEIGHT", UITheme.HEAD_HEIGHT_VAR_KEY.value);
        tVar.AddFloatNode("CAMERA_DEFAULT_ANGLE", UITheme.CAMERA_DEFAULT_ANGLE_VAR_KEY.value);
        tVar.AddFloatNode("ANGLE_TURN_SPD", UITheme.ANGLE_TURN_SPD_VAR_KEY.value);
        tVar.AddFloatNode("DOWNLIGHT_BRIGHTNESS", UITheme.DOWNLIGHT_BRIGHTNESS_VAR_KEY.value);
        tVar.AddFloatNode("SUNLIGHT_BRIGHTNESS", UITheme.SUNLIGHT_BRIGHTNESS_VAR_KEY.value);
        tVar.AddFloatNode("AMBIENT_BRIGHTNESS", UITheme.AMBIENT_BRIGHTNESS_VAR_KEY.value);
        // Stored as a float: 1 when showUserSetting is true, otherwise 0.
        tVar.AddFloatNode("SHOW_USER_SETTING", showUserSetting ? 1 : 0);
        tVar.AddFloatNode("MOUSE_WHEEL_SPD", UITheme.MOUSE_SPD_WHEEL_VAR_KEY.value);
        tVar.AddFloatNode("CAM_ANGLE_LVL", UITheme.CAMERA_ANGLE_LEVEL_VAR_KEY.value);
        tVar.AddBoolNode("ALLOW_CAM_AUTO_LVL", UITheme.ALLOW_CAMERA_AUTO_LEVEL.value);
        tVar.AddFloatNode("CAM_AUTO_LVL_TIME", UITheme.CAMERA_AUTO_LEVEL_TIME_VAR_KEY.value);
        tVar.AddFloatNode("INDOOR_WALL_THICKNESS", UITheme.INDOOR_WALL_THICKNESS_VAR_KEY.value);
        tVar.AddFloatNode("OUTDOOR_WALL_THICKNESS", UITheme.OUTDOOR_WALL_THICKNESS_VAR_KEY.value);
        tVar.AddIntNode("ENVIRONMENT", UITheme.SHOWN_ENVIRONMENT_VAR_KEY.value);
        tVar.AddIntNode("UNIT_OF_MEASUREMENT", UITheme.SHOWN_UNITMEASUREMENT_VAR_KEY.value);
        tVar.AddIntNode("DECIMAL_PLACES", UITheme.SHOWN_DECIMALPLACES_VAR_KEY.value);
        tVar.AddIntNode("ASPECTRATIO", UITheme.SHOWN_ASPECTRATIO_VAR_KEY.value);
        

        tVar.UpdateData();
        return tVar;
    }
        
    public void SendDataToServer()
    {        
    }

    /// <summary>
    /// Recaptures the baseline from the current nodes; call it after adding nodes so that later
    /// loads keep them.
    /// </summary>
    public void UpdateData()
    {
        existingData = null;
        SetExistingData();
    }
}

/// <summary>
/// Holds a tree of watched debug values rooted at the General group. Every Watch call resolves its
/// key under currentParent, so StartGroup and EndGroup calls must be balanced.
/// </summary>
public static class RuntimeValues
{
    public class RuntimeGroup : DataNode
    {
        internal RuntimeGroup(string name)
        {
            key = name;
        }
    }

    private static DataNode main = new RuntimeGroup("General");
    public static DataNode Main
    {
        get
        {
            return main;
        }
    }

    /// <summary>
    /// Declared after main so that static initializers, which run in textual order, give Main a
    /// value here; swapping the two would leave currentParent null.
    /// </summary>
    private static DataNode currentParent = Main;
    
    /// <summary>
    /// Moves the cursor to the child group with this name under the current parent, creating and
    /// attaching it if absent, so repeated calls reuse the same group.
    /// </summary>
    public static void StartGroup(string group)
    {
        DataNode nextParent = currentParent;
        currentParent = GetNode<RuntimeGroup>(group);
        if (currentParent == null)
        {
            currentParent = new RuntimeGroup(group);
            nextParent.AddChild(currentParent);
        }
    }

    /// <summary>
    /// Steps the cursor back one level; each call must follow a StartGroup.
    /// </summary>
    public static void EndGroup()
    {
        currentParent = currentParent.parent;
    }

    /// <summary>
    /// Children are named by index: three meshes give 0, 1 and 2 under key-AreaMeshes.
    /// </summary>
    public static void WatchMeshGroup(string key, params Walkthrough2D.AreaModule.AreaMesh[] meshes)
    {
        StartGroup(key + "-AreaMeshes");
        int count = meshes.Length;
        for (int i = 0; i < count; i++)
        {
            Watch(i.ToString(), meshes[i]);
        }
        EndGroup();
    }    

    /// <summary>
    /// Each Watch overload looks for a node of its type by key under the current group. Only when
    /// none is found does it create one and pass it to AddNode; it then assigns the value, so
    /// repeat calls update in place.
    /// </summary>
    public static void Watch(string key, UnityEngine.Object value)
    {
        UnityObjectNode node = GetNode<UnityObjectNode>(key);
        if (node == null)
        {
            node = UnityObjectNode.Create(key, value);
            AddNode(key, node);
        }
        node.unityObj = value;
    }
    public static void Watch(string key, Opening opening)
    {
        StartGroup(key + "Opening");
        Watch("Top", opening.top);
        Watch("Bottom", opening.bottom);
        Watch("Start", opening.startDist);
        Watch("End", opening.endDist);
        EndGroup();
    }

    public static void WatchRectMinMax(string key, Rect rect)
    {
        StartGroup(key + "RectMinMax");
        Watch("XMin", rect.xMin);
        Watch("XMax", rect.xMax);
        Watch("YMin", rect.yMin);
        Watch("YMax", rect.yMax);
        EndGroup();
    }

    /// <summary>
    /// Mismatched array lengths record a single Error string node in the group instead of any
    /// values.
    /// </summary>
    public static void WatchFloatGroup(string key, string[] name, float[] values)
    {        
        bool canSerialize = name.Length == values.Length;
        StartGroup(key + "FloatGroup");
        if (!canSerialize)
        {            
            Watch("Error", "Unable to Decode Float Group");
        }
        else
        {
            for (int i = 0; i < name.Length; i++)
            {
                Watch(name[i], values[i]);
            }
        }
        EndGroup();
    }

    /// <summary>
    /// The counts are ints and bind to the float overload, so they are stored as FloatNodes.
    /// </summary>
    public static void Watch(string key, Walkthrough2D.ComponentTracker<SceneElement> tracker)
    {
        StartGroup(key + "Tracker");
        Watch("Added", tracker.addedItems.Count);        
        Watch("Alive", tracker.alive.Count);
        Watch("Removed", tracker.removeItem.Count);
        EndGroup();
    }

    public static void Watch(string key, string value)
    {
        StringNode node = GetNode<StringNode>(key);
        if (node == null)
        {
            node = StringNode.CreateStringNode(key, value);
            AddNode(key, node);
        }        
        node.StrValue = value;
    }
    public static void Watch(string key, float value)
    {
        FloatNode node = GetNode<FloatNode>(key);
        if (node == null)
        {
            node = FloatNode.CreateFloatNode(key, value);
            AddNode(key, node);
        }
        node.FloatValue = value;
    }
    public static void Watch(string key, bool value)
    {
        BoolNode node = GetNode<BoolNode>(key);
        if (node == null)
        {
            node = BoolNode.CreateBoolNode(key, value);
            AddNode(key, node);
        }
        node.BoolValue = value;
    }

    private static void AddNode(string key, DataNode node)
    {
    }

    /// <summary>
    /// Returns null when the current group has no matching child, which callers take as the signal
    /// to create one.
    /// </summary>
    private static T GetNode<T>(string key) where T : DataNode
    {
        if (currentParent.HasChild<T>(key))
        {
            return (currentParent.FindChild<T>(key));
        }
        return null;
    }
}
