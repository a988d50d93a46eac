/*
 * A DataNode holding one bool, made through CreateBoolNode and written and read back by .NET
 * serialization under "boolVal", after the base node's own data.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public sealed class BoolNode : DataNode, ISerializable
{
    private bool _value;

    public bool BoolValue
    {
        get { return _value; }
        set { _value = value; }
    }

    /// <summary>
    /// Private, so other code makes nodes through CreateBoolNode, which also sets the key.
    /// </summary>
    private BoolNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("boolVal", _value, typeof(bool));
    }

    /// <summary>
    /// Deserialization constructor: the base reads its data first, and the key name must match the
    /// one in GetObjectData.
    /// </summary>
    public BoolNode(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        _value = (bool)info.GetValue("boolVal", typeof(bool));
    }

    public static BoolNode CreateBoolNode(string key, bool value)
    {
        return new BoolNode() { BoolValue = value, key = key };
    }

    public override string ToString()
    {
        return string.Format("Key: {0}   Value: {1}", key, _value);
    }
}
