using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

// Reader of legacy .mdl scene files. Such a file is a sequence of values, each written by .NET's
// BinaryFormatter as one message: numbers, strings, arrays and the Serial* classes below.
// Deserialize() reads the next value; the Load* methods read the next value as a vector, a mesh, a
// transform or a reference to an object loaded earlier. Only primitives, strings, enums, arrays of them
// and the nested [Serializable] classes of FileStreamer are created: any other type is refused.
public class FileStreamer
{
    public delegate string FixPathCB(FileStreamer io, string path, List<string> errors);

    public int version = -1;
    public bool debug;
    public string url;
    public Stream stream { get; private set; }

    /// <summary>
    /// The binder is set once here, so every value read goes through its type check.
    /// </summary>
    readonly BinaryFormatter formatter = new BinaryFormatter { Binder = new MdlBinder() };
    readonly List<GameObject> objectRefs = new List<GameObject>();

    [Serializable]
    public class SerialVector3
    {
        public float x;
        public float y;
        public float z;

        public SerialVector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 AsVector3()
        {
            return new Vector3(x, y, z);
        }
    }

    [Serializable]
    public class SerialTransform
    {
        public SerialVector3 position;
        public float[] rotation;        // quaternion x, y, z, w
        public SerialVector3 scale;

        public void AsTransform(Transform t)
        {
            if (position != null)
                t.localPosition = position.AsVector3();
            if (rotation != null && rotation.Length >= 4)
                t.localRotation = new Quaternion(rotation[0], rotation[1], rotation[2], rotation[3]);
            if (scale != null)
                t.localScale = scale.AsVector3();
        }
    }

    // The types a .mdl file may hold; others are refused. Classes are matched by their name within
    // FileStreamer, as older versions of the app had them elsewhere.
    class MdlBinder : SerializationBinder
    {
        static readonly Type[] primitives =
        {
            typeof(bool), typeof(byte), typeof(sbyte), typeof(char), typeof(short), typeof(ushort), typeof(int),
            typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(string),
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // An array type name carries its brackets, e.g. "System.Single[]"; the element name is
            // matched first and the brackets are applied afterwards.
            int bracket = typeName.IndexOf('[');
            string name = bracket >= 0 ? typeName.Substring(0, bracket) : typeName;
            Type type = Array.Find(primitives, t => t.FullName == name);
            if (type == null)
            {
                // Only the part after the last '+' or '.' is kept, e.g. "A.B+SerialTransform"
                // becomes "SerialTransform". This way a class still binds when it was written from
                // another namespace or outer class.
                Type nested = typeof(FileStreamer).GetNestedType(name.Substring(Math.Max(name.LastIndexOf('+'), name.LastIndexOf('.')) + 1));
                if (nested != null && nested.IsDefined(typeof(SerializableAttribute), false))
                    type = nested;
            }
            if (type == null)
            {
                Type enumType = typeof(FileStreamer).Assembly.GetType(name);   // an enum value, e.g. a door's type
                if (enumType != null && enumType.IsEnum)
                    type = enumType;
            }
            // Each bracket group wraps the type once, so "[][]" makes a jagged array. "[]" gives
            // one dimension and "[,,]" gives rank 3. A group holding anything but commas, or with
            // no closing bracket, refuses the type.
            for (int i = bracket; type != null && i >= 0 && i < typeName.Length; i = typeName.IndexOf('[', i + 1))
            {
                int close = typeName.IndexOf(']', i);
                string dims = close > i ? typeName.Substring(i + 1, close - i - 1) : null;
                type = dims == null || dims.Trim(',').Length > 0 ? null
                    : dims.Length == 0 ? type.MakeArrayType() : type.MakeArrayType(dims.Length + 1);
            }
            if (type == null)
                throw new SerializationException("Unexpected type in MDL file: " + typeName);
            return type;
        }
    }

    public bool StartLoad(Stream _stream, string _url)
    {
        url = _url;
        stream = _stream;
        // The numbering restarts with each file, because references are indices into this list.
        objectRefs.Clear();
        version = -1;
        return stream != null;
    }

    // The file starts with its version number
    public bool LoadVersion()
    {
        try
        {
            object v = Deserialize();
            if (!(v is int))
            {
                Utils.LogError("Not an MDL file: " + url);
                return false;
            }
            version = (int)v;
            if (debug)
                Utils.Log("MDL version " + version + ": " + url);
            // A version of zero or below is treated as a failed load, even though it was read.
            return version > 0;
        }
        catch (Exception e)
        {
            Utils.LogError("Failed to read MDL version of " + url + ": " + e.Message);
            return false;
        }
    }

    // A null value (the end of a list) is a message of a header, a null record and the end record, which
    // BinaryFormatter doesn't read back: it is recognised here.
    const int NullMessageLength = 19;
    /// <summary>
    /// The null message is 19 bytes: a 17-byte header record whose first byte is 0, then record
    /// types 10 and 11.
    /// </summary>
    const byte NullRecord = 10, EndRecord = 11;

    public object Deserialize()
    {
        if (stream == null)
            throw new SerializationException("FileStreamer: no stream to load from");
        long start = stream.Position;
        byte[] head = new byte[NullMessageLength];
        if (stream.Read(head, 0, head.Length) == head.Length && head[0] == 0 && head[17] == NullRecord && head[18] == EndRecord)
        {
            if (debug)
                Utils.Log("   read null");
            return null;
        }
        // The position is rewound whenever the 19 bytes were not a null message, including a short
        // read at the end of the stream, so the formatter reads the whole message.
        stream.Position = start;
        object value = formatter.Deserialize(stream);
        if (debug)
            Utils.Log("   read " + Describe(value));
        return value;
    }

    public string LoadString()
    {
        // A null value passes through as null; any other non-string value throws on the cast.
        return (string)Deserialize();
    }

    public Vector2 LoadVector2()
    {
        float[] f = ToFloats(Deserialize(), 2);
        return new Vector2(f[0], f[1]);
    }

    public Vector3 LoadVector3()
    {
        float[] f = ToFloats(Deserialize(), 3);
        return new Vector3(f[0], f[1], f[2]);
    }

    public Quaternion LoadQuaternion()
    {
        float[] f = ToFloats(Deserialize(), 4);
        return new Quaternion(f[0], f[1], f[2], f[3]);
    }

    public Color LoadColor()
    {
        float[] f = ToFloats(Deserialize(), 4);
        return new Color(f[0], f[1], f[2], f[3]);
    }

    public Vector3[] LoadVector3Array()
    {
        return ToVector3Array(Deserialize());
    }

    // A mesh: its vertices, triangles, normals (may be empty) and uvs (u, v pairs; may be empty)
    public Mesh LoadMesh()
    {
        // The four values are always read in this order, even when some are empty. Missing
        // vertices or triangles become empty arrays.
        Vector3[] vertices = LoadVector3Array() ?? new Vector3[0];
        int[] triangles = (int[])Deserialize() ?? new int[0];
        Vector3[] normals = LoadVector3Array();
        float[] uvs = (float[])Deserialize();

        Mesh mesh = new Mesh();
        // Vertices must be set before triangles: Unity checks the triangle indices against the
        // current vertex count.
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        // UVs are used only with exactly two floats per vertex, e.g. 8 floats for 4 vertices;
        // otherwise the mesh has no UVs.
        if (uvs != null && uvs.Length == vertices.Length * 2)
        {
            Vector2[] uv = new Vector2[vertices.Length];
            for (int i = 0; i < uv.Length; i++)
                uv[i] = new Vector2(uvs[2 * i], uvs[2 * i + 1]);
            mesh.uv = uv;
        }
        // Normals of the wrong count are ignored and recomputed from the triangles.
        if (normals != null && normals.Length == vertices.Length)
            mesh.normals = normals;
        else
            mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    public void Load(Transform t)
    {
        // A value that isn't a SerialTransform throws on the cast; a null leaves the transform
        // untouched.
        SerialTransform trans = (SerialTransform)Deserialize();
        if (trans != null)
            trans.AsTransform(t);
    }

    // Objects are numbered in the order they are created while loading, for later references to them
    public void CreateNewObjectRef(GameObject obj)
    {
        // Objects must be registered in the same order they were written, or the indices in later
        // references point at the wrong objects.
        objectRefs.Add(obj);
    }

    // Reads a reference to an object: its number (from version 23) or its path in the scene.
    // False at the end of a list of references (a null value); true otherwise, with obj null when the
    // reference is empty or the object isn't found (which is noted in errors).
    public bool LoadGameObject(out GameObject obj, string context, List<string> errors = null, FixPathCB fixPath = null)
    {
        obj = null;
        object value = Deserialize();
        if (value == null)
            return false;

        if (value is int)
        {
            int index = (int)value;
            // A negative index is an empty reference and raises no error.
            if (index < 0)
                return true;
            // An index past the registered objects, or one pointing at a destroyed object, gives
            // null and an error.
            if (index < objectRefs.Count)
                obj = objectRefs[index];
            if (obj == null)
                AddError(errors, context + ": object " + index + " not found");
            return true;
        }

        string path = value as string;
        if (path == null)
            throw new SerializationException(context + ": expected an object reference, read " + Describe(value));
        if (path.Length == 0)
            return true;
        // The callback may rewrite the path before lookup, and it may add its own errors.
        if (fixPath != null)
            path = fixPath(this, path, errors);
        obj = Utils.FindObjectFromUniquePath(path);
        if (obj == null)
            AddError(errors, context + ": " + path + " not found");
        return true;
    }

    void AddError(List<string> errors, string message)
    {
        if (debug)
            Utils.Log("   " + message);
        if (errors != null)
            errors.Add(message);
    }

    static string Describe(object value)
    {
        if (value == null)
            return "null";
        Array array = value as Array;
        if (array != null)
            return value.GetType().Name + " [" + array.Length + "]";
        // For example "Int32 5", or "Single[] [3]" for an array.
        return value.GetType().Name + " " + value;
    }

    /// <summary>
    /// A SerialVector3 fills at most three numbers: with count 4 the fourth is 0, and with count 2
    /// z is dropped. An array needs at least count elements; extra ones are ignored. Any numeric
    /// element type is converted to float.
    /// </summary>
    static float[] ToFloats(object value, int count)
    {
        float[] result = new float[count];
        SerialVector3 sv = value as SerialVector3;
        if (sv != null)
        {
            float[] xyz = { sv.x, sv.y, sv.z };
            Array.Copy(xyz, result, Math.Min(count, 3));
            return result;
        }
        Array array = value as Array;
        if (array == null || array.Length < count)
            throw new SerializationException("Expected " + count + " numbers, read " + Describe(value));
        for (int i = 0; i < count; i++)
            result[i] = Convert.ToSingle(array.GetValue(i));
        return result;
    }

    static Vector3[] ToVector3Array(object value)
    {
        if (value == null)
            return null;
        float[] flat = value as float[];
        if (flat != null)
        {
            // A flat float list is read in triples; 1 or 2 leftover floats are dropped, e.g. 7
            // floats give 2 points.
            Vector3[] points = new Vector3[flat.Length / 3];
            for (int i = 0; i < points.Length; i++)
                points[i] = new Vector3(flat[3 * i], flat[3 * i + 1], flat[3 * i + 2]);
            return points;
        }
        Array array = value as Array;
        if (array == null)
            throw new SerializationException("Expected a list of points, read " + Describe(value));
        Vector3[] result = new Vector3[array.Length];
        for (int i = 0; i < result.Length; i++)
        {
            SerialVector3 sv = array.GetValue(i) as SerialVector3;
            // Elements that aren't SerialVector3 become Vector3.zero, keeping the array length.
            result[i] = sv != null ? sv.AsVector3() : Vector3.zero;
        }
        return result;
    }
}
