/*
 * DataNode.cs
 * Version:  v1.1
 * Details: for more details about this iteration of the node structure
 * see the complementary document: Development of DataNode Structures and Access.
 */

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Base node to provide basic tree node funcionalities.
/// This version of the node does not contain any "faster lookup" collection for accessing
/// respective data type values.
/// Data types are accessed by querying the child node and casting it out (which still 
/// on average performs better than string comparisons + access to another collection).
/// This decision is made because most collections throughtout APEX are generally short.
/// </summary>
[Serializable]
public class DataNode : ISerializable
{
    /// <summary>
    /// Names of the serialization entries; GetObjectData and the deserializing constructor must use
    /// the same strings.
    /// </summary>
    public const string CHILDREN = "CHILDREN";
    /// <summary>
    /// Children keyed by their own key; AddChild with a key already present replaces the earlier
    /// child.
    /// </summary>
    private Dictionary<string, DataNode> children;

    public DataNode parent { get; private set; }
    public const string PARENT = "PARENT";

    public string key { get; protected set; }
    public const string KEY = "KEY";

    /// <summary>
    /// Not serialized and cleared by every child change, so it is rebuilt from the dictionary on
    /// the next read.
    /// </summary>
    [NonSerialized]
    private List<DataNode> _cachedChildrenValues;
    /// <summary>
    /// Returns the cached list itself, so all callers share one instance until the next child
    /// change.
    /// </summary>
    public List<DataNode> cachedChildrenValues
    {
        get
        {
            return _cachedChildrenValues ?? (_cachedChildrenValues = new List<DataNode>(children.Values));
        }
    }
    /// <summary>
    /// Protected so subclasses can build on it; outside code makes plain nodes through Create.
    /// </summary>
    protected DataNode()
    {
        children = new Dictionary<string, DataNode>();
    }

    /// <summary>
    /// The parent reference is stored as well as the children, so a node's serialized graph reaches
    /// up the tree as well as down.
    /// </summary>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue(CHILDREN, children, typeof(Dictionary<string, DataNode>));
        info.AddValue(PARENT, parent, typeof(DataNode));
        info.AddValue(KEY, key, typeof(string));
    }

    /// <summary>
    /// Restores the same three entries that GetObjectData wrote; the child cache starts empty and
    /// is rebuilt lazily.
    /// </summary>
    public DataNode(SerializationInfo info, StreamingContext context)
    {
        children = (Dictionary<string, DataNode>)info.GetValue(CHILDREN, typeof(Dictionary<string, DataNode>));
        parent = (DataNode)info.GetValue(PARENT, typeof(DataNode));
        key = (string)info.GetValue(KEY, typeof(string));
    }

    /// <summary>
    /// Walks the tree depth-first without recursion, keeping a stack of the siblings still to print
    /// at each level. A root with children A and B prints "+- root as 'DataNode'", then "   +- A
    /// ..." and "   +- B ...". If A had a child C, C's line would be "   |  +- C ...", because B
    /// still waits at the level above.
    /// </summary>
    public static string PrintTree(DataNode tree)
    {
        string output = "";
        List<DataNode> subnodes = new List<DataNode>();
		subnodes.Add(tree);
		List<List<DataNode>> optiontrace = new List<List<DataNode>>();
		optiontrace.Add(subnodes);

		while (optiontrace.Count > 0)
		{
			// Takes the deepest level; an emptied level is popped so printing resumes with its
			// parent's remaining siblings.
			List<DataNode> options = optiontrace[optiontrace.Count - 1];
			if (options.Count == 0)
			{
				optiontrace.RemoveAt(optiontrace.Count - 1);
				continue;
			}
			tree = options[0];
			// Removing the node before building the prefix means a level's remaining count shows
			// whether a sibling follows, which chooses between "|  " and "   ".
			options.RemoveAt(0);
			string line = "";
			for (int i=0; i<optiontrace.Count - 1; i++)
			{
				line += optiontrace[i].Count > 0 ? "|  " : "   ";
			}
            string nodeTypeText = string.Format(" as '{0}'", tree.GetType().ToString());

            output += line + "+- " + tree.key + nodeTypeText +"\n";
			if (tree.children.Count > 0)
			{
				optiontrace.Add(new List<DataNode>(tree.children.Values));
            }
        }
        return output;
    }

    public static DataNode Create(string key)
    {
        return new DataNode() { key = key };
    }

    public void RemoveAllChild()
    {
        // Detaches every child's parent before clearing, so no child keeps pointing at this node.
        foreach (DataNode child in children.Values) child.parent = null;
        _cachedChildrenValues = null;
        children.Clear();
    }
    public bool RemoveChild(DataNode child)
    {
        // Matches by key alone, so the entry removed is whichever child holds that key.
        if(children.ContainsKey(child.key))
        {
            _cachedChildrenValues = null;
            children.Remove(child.key);
            child.parent = null;
            return true;
        }
        return false;
    }
    public void RemoveFromParent()
    {
        // A root has nothing to leave.
        if (parent == null) return;
        parent.RemoveChild(this);
    }
    public void AddChild(DataNode child)
    {
        if (ReferenceEquals(child, this))
        {
            Debug.LogError("Unable to Add self as child");
            return;
        }
        if (child == null)
        {
            Debug.LogError("Null child is not accepted");
            return;
        }
        // Already a child of this node, so nothing changes and the cache stays valid.
        if (ReferenceEquals(child.parent, this))
        {
            return;
        }
        // Leaving the old parent first keeps each node under at most one parent.
        child.RemoveFromParent();
        _cachedChildrenValues = null;
        children[child.key] = child;
        child.parent = this;
    }
    /// <summary>
    /// Splits the path on '/', e.g. "a/b/c", and steps down one key per segment; it returns false
    /// if a segment is missing or the final node is not a T.
    /// </summary>
    public bool HasChild<T>(string childHierarchy) where T : DataNode
    {
        Queue<string> hierarchy = new Queue<string>();
        DataNode temp = this;
        string[] splitHierarchy = childHierarchy.Split('/');
        foreach (var item in splitHierarchy)
        {
            hierarchy.Enqueue(item);
        }
        while (hierarchy.Count > 0)
        {
            string child = hierarchy.Dequeue();
            temp = temp.FindImmediateChild(child);
            if (temp == null) return false;
        }
        if (temp as T == null) return false;
        return true;
    }
    /// <summary>
    /// Same walk as HasChild, but logs an error and returns null on a missing segment or a type
    /// mismatch.
    /// </summary>
    public T FindChild<T>(string childHierarchy) where T : DataNode
    {
        Queue<string> hierarchy = new Queue<string>();
        DataNode temp = this;
        string[] splitHierarchy = childHierarchy.Split('/');
        foreach (var item in splitHierarchy)
        {
            hierarchy.Enqueue(item);
        }
        while (hierarchy.Count > 0)
        {
            string child = hierarchy.Dequeue();
            temp = temp.FindImmediateChild(child);
            if(temp == null)
            {
                Debug.LogError("Invalid Child: " + childHierarchy);
                return null;
            }
        }
        T returnobject  = temp as T;
        if(returnobject == null) Debug.LogError("Unable to Return Casted Child");
        return (returnobject);
    }
    private DataNode FindImmediateChild(string key)
    {
        if (children.ContainsKey(key)) return children[key];
        return null;
    }
    /// <summary>
    /// Calls the listener once per child in dictionary order; adding or removing children from
    /// inside the listener makes the enumerator throw.
    /// </summary>
    public void IterateChildren(Action<DataNode> childListener)
    {
        foreach (DataNode node in children.Values)
        {
            childListener(node);
        }
    }

    /// <summary>
    /// Returns the dictionary's live value collection, not a copy.
    /// </summary>
    public IEnumerable<DataNode> ChildrenEnumberable()
    {
        return children.Values;
    }

    public int ChildCount { get { return children.Count; } }
    /// <summary>
    /// Copies the keys into a new array, so later child changes do not affect it.
    /// </summary>
    public string[] ChildrenKeys { get
        {
            string[] childKeys = new string[children.Count];
            children.Keys.CopyTo(childKeys, 0);
            return childKeys;
        }
    }
}

/// <summary>
/// Holds one value of any type; the value is written under "dataVal", so T must be serializable by
/// the formatter in use.
/// </summary>
[Serializable]
public sealed class DataNode<T> : DataNode, ISerializable
{
    private T _value;
    public T Value
    {
        get { return _value; }
        set { _value = value; }
    }

    /// <summary>
    /// Private so instances come only from CreateDataNode, which sets both key and value.
    /// </summary>
    private DataNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("dataVal", _value, typeof(T));
    }

    public DataNode(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        _value = (T)info.GetValue("dataVal", typeof(T));
    }

    public static DataNode<T> CreateDataNode(string key, T value)
    {
        return new DataNode<T>() { key = key , _value = value };
    }

    public override string ToString()
    {
        return string.Format("Key: {0}   Value: {1}", key, _value);
    }

}

/// <summary>
/// Holds a reference to a Unity object; instances are built only through Create.
/// </summary>
public sealed class UnityObjectNode : DataNode
{
    public UnityEngine.Object unityObj;

    public static UnityObjectNode Create(string key, UnityEngine.Object obj)
    {
        return new UnityObjectNode() { unityObj = obj, key = key };
    }
}

/// <summary>
/// Holds one float, written under "floatVal" beside the base node's data.
/// </summary>
[Serializable]
public sealed class FloatNode : DataNode, ISerializable
{
    private float _value;

    public float FloatValue
    {
        get { return _value; }
        set { _value = value; }
    }

    private FloatNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("floatVal", _value, typeof(float));
    }

    public FloatNode(SerializationInfo info, StreamingContext context) :base(info, context)
    {
        _value = (float)info.GetValue("floatVal", typeof(float));
    }

    public static FloatNode CreateFloatNode(string key, float value)
    {
        return new FloatNode() {FloatValue = value, key = key };
    }

    /// <summary>
    /// Same effect as setting FloatValue.
    /// </summary>
    public void SetFloat(float value)
    {
        FloatValue = value;
    }

    public override string ToString()
    {
        return string.Format("Key: {0}   Value: {1}", key, _value);
    }
}

/// <summary>
/// Holds one int, written under "intVal".
/// </summary>
[Serializable]
public sealed class IntNode : DataNode, ISerializable
{
    private int _value;
    public int IntValue
    {
        get { return _value; }
        set { _value = value; }
    }

    private IntNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("intVal", _value, typeof(int));
    }

    public IntNode(SerializationInfo info, StreamingContext context) : base(info,context)
    {
        _value = (int)info.GetValue("intVal", typeof(int));
    }

    public static IntNode CreateIntNode(string key, int value)
    {
        return new IntNode() { IntValue = value, key = key };
    }

    public override string ToString()
    {
        return string.Format("Key: {0}   Value: {1}", key, _value);
    }
}

/// <summary>
/// Stores photo metadata only: type, width, height and texture format, with the enums written as
/// ints and cast back on load.
/// </summary>
[Serializable]
public class PhotoNode : DataNode,ISerializable
{
    public enum TYPE
    {
        NONE,
        PNG,
        JPG_360,
        JPG_NORMAL
    }

    TYPE photoType;

    public TYPE PhotoType
    {
        get
        {
            return photoType;
        }
    }

    /// <summary>
    /// Both sizes stay -1 until CreatePhotoNode sets them.
    /// </summary>
    int photoWidth = -1, photoHeight = -1;
    TextureFormat photoFormat;

    const string PHOTO_BYTE = "pbyte";
    const string PHOTO_TYPE = "ptype";
    const string PHOTO_WIDTH = "pw";
    const string PHOTO_HEIGHT = "ph";
    const string PHOTO_FORMAT = "pf";

    public const string SPRITE_CHILD = "sprite";

    private PhotoNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(PHOTO_TYPE, (int)photoType, typeof(int));
        info.AddValue(PHOTO_WIDTH, photoWidth, typeof(int));
        info.AddValue(PHOTO_HEIGHT, photoHeight, typeof(int));
        info.AddValue(PHOTO_FORMAT, (int)photoFormat, typeof(int));
    }

    public PhotoNode(SerializationInfo info, StreamingContext context): base(info,context)
    {
        photoType = (TYPE)info.GetValue(PHOTO_TYPE, typeof(int));
        photoWidth = (int)info.GetValue(PHOTO_WIDTH, typeof(int));
        photoHeight = (int)info.GetValue(PHOTO_HEIGHT, typeof(int));
        photoFormat = (TextureFormat)info.GetValue(PHOTO_FORMAT, typeof(int));
    }

    public static PhotoNode CreatePhotoNode(string key,TYPE type,int width,int height, TextureFormat format)
    {
        // TYPE.NONE is rejected, so every node built here has a real photo type.
        if(type == TYPE.NONE)
        {
            throw new Exception("Invalid Photo Type");
        }
        return new PhotoNode() { photoWidth = width, photoHeight = height, photoFormat = format, key = key,photoType = type};
    }

}

/// <summary>
/// Keeps four state nodes both as named properties and as children, so tree lookups and direct
/// access reach the same nodes.
/// </summary>
[Serializable]
public sealed class SelectionNode : DataNode
{
    public DataNode normal { get; private set; }
    public DataNode pressed { get; private set; }
    public DataNode highlighted { get; private set; }
    public DataNode disabled { get; private set; }

    private SelectionNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("normal", normal, typeof(DataNode));
        info.AddValue("pressed", pressed, typeof(DataNode));
        info.AddValue("highlighted", highlighted, typeof(DataNode));
        info.AddValue("disabled", disabled, typeof(DataNode));
    }

    /// <summary>
    /// The state references are restored from their own entries, apart from the children
    /// dictionary.
    /// </summary>
    public SelectionNode(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        normal = (DataNode)info.GetValue("normal", typeof(DataNode));
        pressed = (DataNode)info.GetValue("pressed", typeof(DataNode));
        highlighted = (DataNode)info.GetValue("highlighted", typeof(DataNode));
        disabled = (DataNode)info.GetValue("disabled", typeof(DataNode));
    }

    public static SelectionNode CreateSelectionNode(
        string key,
        DataNode normal,
        DataNode pressed,
        DataNode highlighted,
        DataNode disabled)
    {
        SelectionNode selectNode = new SelectionNode();
        selectNode.key = key;

        selectNode.normal = normal;
        selectNode.pressed = pressed;
        selectNode.disabled = disabled;
        selectNode.highlighted = highlighted;

        // Children are added in the order highlighted, normal, pressed, disabled; if two states
        // share a key the later one replaces the earlier in children, while both properties still
        // hold their nodes.
        if (highlighted != null) selectNode.AddChild(highlighted);
        if (normal != null) selectNode.AddChild(normal);
        if (pressed != null) selectNode.AddChild(pressed);
        if (disabled != null) selectNode.AddChild(disabled);

        return selectNode;
    }
}

/// <summary>
/// Holds a Sprite reference set only through CreateSpriteNode.
/// </summary>
[Serializable]
public sealed class SpriteNode : DataNode
{
    public Sprite sprite { get; private set; }

    public static SpriteNode CreateSpriteNode(string key, Sprite sprite)
    {
        return new SpriteNode() { key = key, sprite = sprite };
    }
}

/// <summary>
/// Holds one string, written under "strVal".
/// </summary>
[Serializable]
public sealed class StringNode : DataNode, ISerializable
{
    private string _value;
    public string StrValue
    {
        get { return _value; }
        set { _value = value; }
    }

    private StringNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("strVal", _value, typeof(string));
    }

    public StringNode(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        _value = (string)info.GetValue("strVal", typeof(string));
    }

    public static StringNode CreateStringNode(string key, string value)
    {
        return new StringNode() { StrValue = value, key = key };
    }

    public override string ToString()
    {
        return string.Format("Key: {0}   Value: {1}", key, _value);
    }
}
