using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using UnityEngine;

// Reader of legacy .mdl scene files. Such a file is a sequence of values, each written by .NET's
// BinaryFormatter as one message (MS-NRBF): numbers, strings, arrays and the Serial* classes below.
// Deserialize() reads the next value; the Load* methods read the next value as a vector, a mesh, a
// transform or a reference to an object loaded earlier. Only primitives, strings, arrays and the
// nested [Serializable] classes of FileStreamer are created: any other type is refused.
public class FileStreamer
{
    public delegate string FixPathCB(FileStreamer io, string path, List<string> errors);

    // The first version that refers to objects by the order they were created in, instead of by path
    const int xObjectRefVersion = 23;

    public int version = -1;
    public bool debug;
    public string url;
    public Stream stream { get; private set; }

    BinaryReader reader;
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

    public bool StartLoad(Stream _stream, string _url)
    {
        url = _url;
        stream = _stream;
        objectRefs.Clear();
        version = -1;
        if (stream == null)
            return false;
        reader = new BinaryReader(stream, Encoding.UTF8, true);
        return true;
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
            return version > 0;
        }
        catch (Exception e)
        {
            Utils.LogError("Failed to read MDL version of " + url + ": " + e.Message);
            return false;
        }
    }

    public object Deserialize()
    {
        if (reader == null)
            throw new SerializationException("FileStreamer: no stream to load from");
        object value = new NrbfMessage(reader).Read();
        if (debug)
            Utils.Log("   read " + Describe(value));
        return value;
    }

    public string LoadString()
    {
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
        Vector3[] vertices = LoadVector3Array() ?? new Vector3[0];
        int[] triangles = (int[])Deserialize() ?? new int[0];
        Vector3[] normals = LoadVector3Array();
        float[] uvs = (float[])Deserialize();

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        if (uvs != null && uvs.Length == vertices.Length * 2)
        {
            Vector2[] uv = new Vector2[vertices.Length];
            for (int i = 0; i < uv.Length; i++)
                uv[i] = new Vector2(uvs[2 * i], uvs[2 * i + 1]);
            mesh.uv = uv;
        }
        if (normals != null && normals.Length == vertices.Length)
            mesh.normals = normals;
        else
            mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    public void Load(Transform t)
    {
        SerialTransform trans = (SerialTransform)Deserialize();
        if (trans != null)
            trans.AsTransform(t);
    }

    // Objects are numbered in the order they are created while loading, for later references to them
    public void CreateNewObjectRef(GameObject obj)
    {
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
            if (index < 0)
                return true;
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
        return value.GetType().Name + " " + value;
    }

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
            result[i] = sv != null ? sv.AsVector3() : Vector3.zero;
        }
        return result;
    }

    // One BinaryFormatter message: a header, the records of the value's object graph, an end record
    class NrbfMessage
    {
        enum RecordType : byte
        {
            SerializedStreamHeader = 0, ClassWithId = 1, SystemClassWithMembers = 2, ClassWithMembers = 3,
            SystemClassWithMembersAndTypes = 4, ClassWithMembersAndTypes = 5, BinaryObjectString = 6,
            BinaryArray = 7, MemberPrimitiveTyped = 8, MemberReference = 9, ObjectNull = 10, MessageEnd = 11,
            BinaryLibrary = 12, ObjectNullMultiple256 = 13, ObjectNullMultiple = 14, ArraySinglePrimitive = 15,
            ArraySingleObject = 16, ArraySingleString = 17,
        }

        enum BinaryType : byte { Primitive, String, Object, SystemClass, Class, ObjectArray, StringArray, PrimitiveArray }

        class ClassMetadata
        {
            public string name;
            public string[] memberNames;
            public BinaryType[] memberTypes;
            public object[] extraInfo;
        }

        class ClassRecord
        {
            public ClassMetadata meta;
            public object[] values;
        }

        class ArrayRecord
        {
            public Type elementType;
            public object[] values;
        }

        class Reference
        {
            public int id;
        }

        class Nulls
        {
            public int count;
        }

        readonly BinaryReader r;
        readonly Dictionary<int, object> records = new Dictionary<int, object>();
        readonly Dictionary<int, ClassMetadata> metadata = new Dictionary<int, ClassMetadata>();
        readonly Dictionary<int, object> built = new Dictionary<int, object>();

        public NrbfMessage(BinaryReader reader)
        {
            r = reader;
        }

        public object Read()
        {
            if ((RecordType)r.ReadByte() != RecordType.SerializedStreamHeader)
                throw new SerializationException("Not a serialized value");
            int rootId = r.ReadInt32();
            r.ReadInt32();  // header id
            int major = r.ReadInt32();
            r.ReadInt32();  // minor version
            if (major != 1)
                throw new SerializationException("Unsupported serialization version " + major);

            object first = null;
            bool hasFirst = false;
            while (true)
            {
                object value = ReadRecord();
                if (value is RecordType && (RecordType)value == RecordType.MessageEnd)
                    break;
                if (!hasFirst)
                {
                    first = value;
                    hasFirst = true;
                }
            }

            object root;
            if (records.TryGetValue(rootId, out root))
                return Build(root);
            return Build(first);
        }

        // Reads one record; returns its value (or a Reference, Nulls, or the MessageEnd marker)
        object ReadRecord()
        {
            RecordType type = (RecordType)r.ReadByte();
            switch (type)
            {
                case RecordType.BinaryLibrary:
                    r.ReadInt32();
                    r.ReadString();
                    return ReadRecord();
                case RecordType.MessageEnd:
                    return RecordType.MessageEnd;
                case RecordType.ObjectNull:
                    return null;
                case RecordType.ObjectNullMultiple256:
                    return new Nulls { count = r.ReadByte() };
                case RecordType.ObjectNullMultiple:
                    return new Nulls { count = r.ReadInt32() };
                case RecordType.MemberReference:
                    return new Reference { id = r.ReadInt32() };
                case RecordType.MemberPrimitiveTyped:
                    return ReadPrimitive(r.ReadByte());
                case RecordType.BinaryObjectString:
                {
                    int id = r.ReadInt32();
                    string s = r.ReadString();
                    records[id] = s;
                    return s;
                }
                case RecordType.ClassWithId:
                {
                    int id = r.ReadInt32();
                    int metadataId = r.ReadInt32();
                    ClassMetadata meta;
                    if (!metadata.TryGetValue(metadataId, out meta))
                        throw new SerializationException("Unknown class metadata " + metadataId);
                    return ReadClassValues(id, meta);
                }
                case RecordType.SystemClassWithMembersAndTypes:
                case RecordType.ClassWithMembersAndTypes:
                {
                    int id = r.ReadInt32();
                    ClassMetadata meta = new ClassMetadata();
                    meta.name = r.ReadString();
                    int count = r.ReadInt32();
                    meta.memberNames = new string[count];
                    for (int i = 0; i < count; i++)
                        meta.memberNames[i] = r.ReadString();
                    meta.memberTypes = new BinaryType[count];
                    for (int i = 0; i < count; i++)
                        meta.memberTypes[i] = (BinaryType)r.ReadByte();
                    meta.extraInfo = new object[count];
                    for (int i = 0; i < count; i++)
                        meta.extraInfo[i] = ReadAdditionalInfo(meta.memberTypes[i]);
                    if (type == RecordType.ClassWithMembersAndTypes)
                        r.ReadInt32();  // library id
                    metadata[id] = meta;
                    return ReadClassValues(id, meta);
                }
                case RecordType.ArraySinglePrimitive:
                {
                    int id = r.ReadInt32();
                    int length = r.ReadInt32();
                    byte primitive = r.ReadByte();
                    Array array = Array.CreateInstance(PrimitiveClrType(primitive), length);
                    for (int i = 0; i < length; i++)
                        array.SetValue(ReadPrimitive(primitive), i);
                    records[id] = array;
                    return array;
                }
                case RecordType.ArraySingleObject:
                case RecordType.ArraySingleString:
                {
                    int id = r.ReadInt32();
                    int length = r.ReadInt32();
                    ArrayRecord array = new ArrayRecord();
                    array.elementType = type == RecordType.ArraySingleString ? typeof(string) : typeof(object);
                    array.values = ReadElementRecords(length);
                    records[id] = array;
                    return array;
                }
                case RecordType.BinaryArray:
                    return ReadBinaryArray();
                default:
                    throw new SerializationException("Unsupported record " + type);
            }
        }

        object ReadAdditionalInfo(BinaryType type)
        {
            switch (type)
            {
                case BinaryType.Primitive:
                case BinaryType.PrimitiveArray:
                    return r.ReadByte();
                case BinaryType.SystemClass:
                    return r.ReadString();
                case BinaryType.Class:
                {
                    string name = r.ReadString();
                    r.ReadInt32();  // library id
                    return name;
                }
                default:
                    return null;
            }
        }

        ClassRecord ReadClassValues(int id, ClassMetadata meta)
        {
            ClassRecord record = new ClassRecord { meta = meta, values = new object[meta.memberNames.Length] };
            records[id] = record;
            for (int i = 0; i < record.values.Length; i++)
            {
                if (meta.memberTypes[i] == BinaryType.Primitive)
                    record.values[i] = ReadPrimitive((byte)meta.extraInfo[i]);
                else
                    record.values[i] = ReadRecord();
            }
            return record;
        }

        object ReadBinaryArray()
        {
            int id = r.ReadInt32();
            byte arrayType = r.ReadByte();
            int rank = r.ReadInt32();
            int[] lengths = new int[rank];
            for (int i = 0; i < rank; i++)
                lengths[i] = r.ReadInt32();
            if (arrayType >= 3)
            {
                for (int i = 0; i < rank; i++)
                    r.ReadInt32();  // lower bounds
            }
            if (rank != 1)
                throw new SerializationException("Multi-dimensional arrays are not supported");
            BinaryType elementType = (BinaryType)r.ReadByte();
            object info = ReadAdditionalInfo(elementType);
            int length = lengths[0];

            if (elementType == BinaryType.Primitive)
            {
                byte primitive = (byte)info;
                Array array = Array.CreateInstance(PrimitiveClrType(primitive), length);
                for (int i = 0; i < length; i++)
                    array.SetValue(ReadPrimitive(primitive), i);
                records[id] = array;
                return array;
            }

            ArrayRecord record = new ArrayRecord();
            switch (elementType)
            {
                case BinaryType.String:
                    record.elementType = typeof(string);
                    break;
                case BinaryType.PrimitiveArray:
                    record.elementType = PrimitiveClrType((byte)info).MakeArrayType();
                    break;
                case BinaryType.Class:
                case BinaryType.SystemClass:
                    record.elementType = ResolveType((string)info) ?? typeof(object);
                    break;
                default:
                    record.elementType = typeof(object);
                    break;
            }
            record.values = ReadElementRecords(length);
            records[id] = record;
            return record;
        }

        object[] ReadElementRecords(int length)
        {
            object[] values = new object[length];
            int i = 0;
            while (i < length)
            {
                object value = ReadRecord();
                Nulls nulls = value as Nulls;
                if (nulls != null)
                    i += nulls.count;
                else
                    values[i++] = value;
            }
            return values;
        }

        object ReadPrimitive(byte primitive)
        {
            switch (primitive)
            {
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadChar();
                case 5: return decimal.Parse(r.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                case 6: return r.ReadDouble();
                case 7: return r.ReadInt16();
                case 8: return r.ReadInt32();
                case 9: return r.ReadInt64();
                case 10: return r.ReadSByte();
                case 11: return r.ReadSingle();
                case 12: return new TimeSpan(r.ReadInt64());
                case 13: return DateTime.FromBinary(r.ReadInt64());
                case 14: return r.ReadUInt16();
                case 15: return r.ReadUInt32();
                case 16: return r.ReadUInt64();
                case 17: return null;
                case 18: return r.ReadString();
                default: throw new SerializationException("Unknown primitive type " + primitive);
            }
        }

        static Type PrimitiveClrType(byte primitive)
        {
            switch (primitive)
            {
                case 1: return typeof(bool);
                case 2: return typeof(byte);
                case 3: return typeof(char);
                case 5: return typeof(decimal);
                case 6: return typeof(double);
                case 7: return typeof(short);
                case 8: return typeof(int);
                case 9: return typeof(long);
                case 10: return typeof(sbyte);
                case 11: return typeof(float);
                case 12: return typeof(TimeSpan);
                case 13: return typeof(DateTime);
                case 14: return typeof(ushort);
                case 15: return typeof(uint);
                case 16: return typeof(ulong);
                case 18: return typeof(string);
                default: throw new SerializationException("Unknown primitive type " + primitive);
            }
        }

        // The Serial* classes of FileStreamer, by their serialized name ("FileStreamer+SerialVector3")
        static Type ResolveType(string name)
        {
            int sep = Math.Max(name.LastIndexOf('+'), name.LastIndexOf('.'));
            string shortName = name.Substring(sep + 1);
            Type type = typeof(FileStreamer).GetNestedType(shortName, BindingFlags.Public | BindingFlags.NonPublic);
            if (type != null && type.IsDefined(typeof(SerializableAttribute), false))
                return type;
            return null;
        }

        object Build(object value)
        {
            Reference reference = value as Reference;
            if (reference != null)
            {
                object done;
                if (built.TryGetValue(reference.id, out done))
                    return done;
                object record;
                if (!records.TryGetValue(reference.id, out record))
                    throw new SerializationException("Reference to a missing object " + reference.id);
                return BuildRecord(reference.id, record);
            }
            ClassRecord classRecord = value as ClassRecord;
            ArrayRecord arrayRecord = value as ArrayRecord;
            if (classRecord != null || arrayRecord != null)
            {
                foreach (KeyValuePair<int, object> pair in records)
                {
                    if (pair.Value == value)
                        return BuildRecord(pair.Key, value);
                }
            }
            return value;
        }

        object BuildRecord(int id, object record)
        {
            object done;
            if (built.TryGetValue(id, out done))
                return done;

            ArrayRecord arrayRecord = record as ArrayRecord;
            if (arrayRecord != null)
            {
                Array array = Array.CreateInstance(arrayRecord.elementType, arrayRecord.values.Length);
                built[id] = array;
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(ConvertTo(Build(arrayRecord.values[i]), arrayRecord.elementType), i);
                return array;
            }

            ClassRecord classRecord = record as ClassRecord;
            if (classRecord == null)
            {
                built[id] = record;
                return record;
            }

            ClassMetadata meta = classRecord.meta;
            // A boxed number or bool is written as its System type with the value in m_value, an enum
            // value as its type with the number in value__: both are read as the number
            if (meta.memberNames.Length == 1 && ((meta.name.StartsWith("System.") && meta.memberNames[0] == "m_value") || meta.memberNames[0] == "value__"))
            {
                object boxed = Build(classRecord.values[0]);
                built[id] = boxed;
                return boxed;
            }

            Type type = ResolveType(meta.name);
            if (type == null)
                throw new SerializationException("Unexpected type in MDL file: " + meta.name);
            object obj = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            built[id] = obj;
            for (int i = 0; i < meta.memberNames.Length; i++)
            {
                FieldInfo field = type.GetField(meta.memberNames[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    field.SetValue(obj, ConvertTo(Build(classRecord.values[i]), field.FieldType));
            }
            return obj;
        }

        static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsArray && value is Array)
            {
                Array source = (Array)value;
                Type elementType = type.GetElementType();
                Array result = Array.CreateInstance(elementType, source.Length);
                for (int i = 0; i < source.Length; i++)
                    result.SetValue(ConvertTo(source.GetValue(i), elementType), i);
                return result;
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            throw new SerializationException("Cannot read " + value.GetType().Name + " as " + type.Name);
        }
    }
}
