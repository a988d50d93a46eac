/*
 * Writes a Color through .NET serialization as a four-float array under "colorVal" and reads it
 * back by index in the same order. Nodes are made through CreateColorNode, since the parameterless
 * constructor is private.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// A DataNode holding a colour: the "color" child that CSVTheme adds under each value of a theme section.
/// </summary>
[Serializable]
public sealed class ColorNode : DataNode, ISerializable
{
    private Color _value;
    public Color color
    {
        get { return _value; }
        set { _value = value; }
    }

    private ColorNode() { }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // The r, g, b, a order must match the constructor's indices 0 to 3; e.g. opaque red is
        // stored as {1, 0, 0, 1}.
        info.AddValue("colorVal", new float[] { _value.r, _value.g, _value.b, _value.a }, typeof(float[]));
    }

    public ColorNode(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        float[] rgba = (float[])info.GetValue("colorVal", typeof(float[]));
        // A stored array shorter than four floats throws IndexOutOfRangeException here.
        _value = new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
    }

    public static ColorNode CreateColorNode(string key, Color value)
    {
        return new ColorNode() { color = value, key = key };
    }

    public override string ToString()
    {
        return string.Format("Key: {0}   Value: {1}", key, _value);
    }
}
