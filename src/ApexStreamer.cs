/*
 * Writes and reads typed values over a BinaryWriter or BinaryReader, putting a one-byte DataType
 * tag before each value so a reader can check what comes next and step over values it does not
 * need. A session opens with StartSave (a file or a memory stream), the Load coroutine, or one of
 * the StartLoad overloads, and ends with Close, which releases writer, reader and WWW, resets
 * state and, for a memory save, returns the written bytes. Reads go through PeekDataType, which
 * keeps one tag byte in peekedDataType; ReadDataType checks and consumes it, and position, Skip
 * and JumpTo allow for it. Loading sessions join the static streamers list so CancelAll and
 * LogActiveStreams can reach them, and object ids can be remapped through MapId.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System;
using System.Collections.Generic;

/*
  ApexStreamer is a low-level serializer with a vaguely
  protobuf-inspired token design, intended to provide a
  standard way for I/O modules to get in/out data at a low
  level.

  Also enables logging of all I/O activity for debugging.
*/

public class ApexStreamer
{
	/// <summary>
	/// Holds the streamers that started loading; the Load and StartLoad overloads add themselves
	/// and Close removes them, so an entry stays only while a load session is open.
	/// </summary>
	public static List<ApexStreamer> streamers = new List<ApexStreamer>();

    /// <summary>
    /// Values start at 5 and are stored as a single byte; Start and End are bounds, not data, and
    /// ReadDataType rejects any tag at or outside them. Members after Start are numbered implicitly
    /// (Token 6 through End 30), so inserting or reordering a member changes the bytes of every
    /// later type and makes existing data unreadable.
    /// </summary>
    public enum DataType
    {
        Start = 5,
        Token,
        Bool,
        Byte,
        Short,
        Int,
        Long,
        Float,
        Double,
        String,
        Vector2,
        Vector3,
        ByteArray,
        ShortArray,
        IntArray,
        FloatArray,
        Vector2Array,
        Vector3Array,
        Quaternion,
        Transform,
        PosRot,
        Color,
        Mesh,
        ObjectId,
        ObjectRef,
        End,        
	}

    /// <summary>
    /// Bits of a token short that carry flags; ReadToken splits the stored short with this mask,
    /// and with 0 no flags are split off.
    /// </summary>
    public short flagMask = 0;
    public string url = null; // path/URL which steam was loaded/saved new
    /// <summary>
    /// Stays -1 unless a version was written by StartSave or read by ReadVersion; Close sets it
    /// back to -1.
    /// </summary>
    public int version = -1;    // file version
    /// <summary>
    /// Prefers the writer's base stream, so during a save this is the output stream and during a
    /// load the input stream; null when neither is open.
    /// </summary>
    public Stream stream { get { if (writer!=null) return writer.BaseStream; if (reader!=null) return reader.BaseStream; return null; } }
    public BinaryWriter writer = null;
    public BinaryReader reader = null;
    /// <summary>
    /// Set only for web loads; IsFinished and GetProgress look at it, and Close disposes it.
    /// </summary>
    public WWW www = null;
    /// <summary>
    /// True when the data lives in a memory stream; for a save this makes Close copy the stream out
    /// and return its bytes.
    /// </summary>
    public bool isMemory = false;
    /// <summary>
    /// Marks that the reader is ready; IsFinished uses it so it reports completion only once, and
    /// Close clears it.
    /// </summary>
    public bool wasSuccessful = false;

    public Vector3 readOffset = Vector3.zero;     // used by ReadPosRot and ReadTransform when applyReadOffset is true

    /// <summary>
    /// Used only to print readable names in Full-level logging of ReadToken; a null callback leaves
    /// just the number.
    /// </summary>
    public delegate string TokenNameCB(short token);
    public TokenNameCB tokenNameCB = null;
    public delegate string FlagNamesCB(short flags);
    public FlagNamesCB flagNamesCB = null;

    /// <summary>
    /// When true, MapId replaces every non-negative id read by ObjectId and ObjectRef with a newly
    /// allocated local id.
    /// </summary>
    public bool allocateNewIds = false;

    public ApexDebugLevel debug = ApexDebugLevel.None;

    /// <summary>
    /// -1 means no tag is buffered; any other value is a tag byte already taken from the stream but
    /// not yet consumed by a read.
    /// </summary>
    private int peekedDataType = -1;
    /// <summary>
    /// Created on first use by MapId and dropped by Close, so old-to-new id pairs are kept only
    /// within one session.
    /// </summary>
    private Dictionary<int, int> idMap = null;

    /// <summary>
    /// Prefixed by Log to every message; Close resets it to empty.
    /// </summary>
    protected string indent= "";
    protected string indentStep = "  ";

    public ApexStreamer( Vector3 offset=default, ApexDebugLevel _debug=ApexDebugLevel.None )
    {
        readOffset = offset;
        // The global level from CameraController can only raise the requested level, never lower
        // it: the greater of the two enum values wins.
        if (CameraController.self.ioDebugLevel > _debug)
            _debug = CameraController.self.ioDebugLevel;
        debug = _debug;
        isMemory = false;
        wasSuccessful = false;
    }
    
    /// <summary>
    /// Ensures writer, reader and WWW are released if the object is collected without an explicit
    /// Close.
    /// </summary>
    ~ApexStreamer()
    {
        Close();
    }

    public static void CancelAll()
    {
        // Iterates over a copy because each Close removes the streamer from the list, which would
        // break enumeration of the list itself.
        foreach( ApexStreamer streamer in streamers.ToArray() )
        {
            streamer.Close();
        }
    }

    public static void LogActiveStreams( string title=null )
    {
        // A null title prints just the count; each line after it shows index, readiness and url.
        Utils.Log((title!=null ? title+": " : "") + streamers.Count + " active streams");
        int n = 0;
        foreach( ApexStreamer streamer in streamers )
        {
            Utils.Log("  "+n+": successful "+streamer.wasSuccessful+", "+streamer.url);
            n++;
        }
    }

    // Start save to stream or file (path can be null or "" to save to memory stream)
    public bool StartSave( string path=null, int fileVersion=-1 )
    {
        // Closing first resets everything left from an earlier session, so one instance can be
        // reused for several saves or loads.
        Close();
        if (path==null)
            path = "";
        if (debug!=0) Log("ApexStreamer.StartSave " + path);
        url = path;
        try
        {
            Stream stream;
            // An empty path or a web path writes to memory; the caller gets those bytes back as
            // the return value of Close.
            if (path=="" || Utils.IsWeb(path))
            {
                stream = new MemoryStream();
                isMemory = true;
            }
            else
            {
                stream = File.Create(path);
            }
            if (stream != null)
            {
                writer = new BinaryWriter(stream);
                // record version
                if (fileVersion>=0)
                    WriteInt(fileVersion);
            }
        }
        catch (Exception e)
        {
            LogError("Failed to save: " + e);
            Close();
            return false;
        }
        // Only reached when setup did not throw; on failure Close has already set the version to
        // -1.
        version = fileVersion;
        return true;
    }

    /// <summary>
    /// Coroutine form of loading: the caller runs it to completion and then checks WasSuccessful. A
    /// missing local file ends it silently with wasSuccessful still false.
    /// </summary>
    public IEnumerator Load( string path, int cacheVersion=-1 )
    {
        Close();
        if (debug!=0) Log("ApexStreamer.Load " + path);
        url = path;
        streamers.Add(this);
        if (Utils.IsWeb(path))
        {
            // use stream because iOS is buggy and dies if you use Application.LoadLevel while any UnityWebRequest is open
            string _url = Utils.EscapeForWWW(path);
            // A non-negative cacheVersion goes through Unity's asset cache, which must be ready
            // first, so the loop yields one frame at a time until it is.
            if (cacheVersion>=0)
            {
                while (!Caching.ready)  // make sure cache has been initialized
                    yield return null;
                www = WWW.LoadFromCacheOrDownload(_url, cacheVersion);
            }
            else
                www = new WWW(_url);
            isMemory = true;
            yield return www;
        }
        else if (!File.Exists(path))
        {
            yield break;
        }
        try
        {
            Stream stream;
            // For web paths the downloaded bytes are wrapped in a memory stream; local files are
            // opened read-only.
            if (Utils.IsWeb(path))
            {
                MemoryStream mem = new MemoryStream(www.bytes);
                stream = mem;
            }
            else
                stream = File.Open(path, FileMode.Open, FileAccess.Read);
            if (stream != null)
            {
                reader = new BinaryReader(stream);

                {                
                    // Setting this here makes the stream ready as soon as the coroutine finishes,
                    // without polling IsFinished.
                    wasSuccessful = true;
                }
            }
        }
        catch (Exception e)
        {
            LogError("Failed to load: " + e);
            Close();
            yield break;
        }
    }

    // Start loading from existing stream
    // _url is for debug purposes only
    public bool StartLoad( Stream _stream, string _url=null )
    {
        // The prior session is closed even when the new stream is null, in which case nothing is
        // opened and false is returned.
        Close();
        if (_stream==null)
            return false;
        if (debug!=0) Utils.Log("Load stream, url " + (_url!=null ? _url : "null"));
        url = _url;
        streamers.Add(this);
        reader = new BinaryReader( _stream );
        // An existing stream needs no waiting, so it is marked ready at once.
        wasSuccessful = true;
        return wasSuccessful;
    }

    // Start loading a file or WWW (async)
    public bool StartLoad( string path )
    {
        // Starts a load that is finished by polling IsFinished: for a web path the reader is
        // created only after the download completes, while a local file gets its reader now but is
        // marked ready only on the first IsFinished call.
        Close();
        if (debug!=0) Log("ApexStreamer.StartLoad " + path);
        url = path;
        try
        {
            streamers.Add(this);
            if (Utils.IsWeb(path))
            {
                www = new WWW( Utils.EscapeForWWW(path) );
                isMemory = true;
            }
            else
            {
                // A missing file is reported and returns false without calling Close, so the
                // streamer stays registered in streamers.
                if (!File.Exists(path))
                {
                    LogError("File missing: " + path);
                    return false;
                }
                Stream stream = File.Open( path, FileMode.Open, FileAccess.Read );
                if (stream==null)
                {
                    LogError("Couldn't open " + path);
                    return false;
                }
                reader = new BinaryReader(stream);
            }
        }
        catch (Exception e)
        {
            LogError("Failed to start loading: " + e);
            Close();
            return false;
        }
        return true;
    }    
    
    /// <summary>
    /// Reads from an in-memory byte array; the reader is ready at once, but wasSuccessful is left
    /// for IsFinished to set. The title is used only as the url shown in logs.
    /// </summary>
    public bool StartLoad( ref byte[] bytes, string title="" )
    {
        Close();
        if (debug!=0) Log(string.Format("ApexStreamer.StartLoad({0} bytes) {1}", bytes.Length, title));
        url = title;
        try
        {
            Stream stream = new MemoryStream(bytes);
            if (stream==null)
                return false;
            isMemory = true;
            reader = new BinaryReader(stream);
            streamers.Add(this);
        }
        catch (Exception e)
        {
            LogError("Failed to start loading bytes: " + e);
            Close();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Polling call for StartLoad: returns true exactly once, on the call where loading completes
    /// or fails, and false before and after. For example, polled during a download it gives false,
    /// false, then true when done, and false on any later call.
    /// </summary>
    public bool IsFinished()
    {
        if (wasSuccessful)
            return false;       // return false only once
        if (www!=null)
        {
            if (!www.isDone)
                return false;
            // A download error returns true without setting wasSuccessful, so the caller must
            // check WasSuccessful to tell failure from success.
            if (!string.IsNullOrEmpty(www.error))
            {
                LogError("Load failed: " + www.error);
                return true;        // error
            }
            {
                // Builds the reader over the downloaded bytes only once the download succeeded.
                MemoryStream stream = new MemoryStream(www.bytes);
                reader = new BinaryReader(stream);
            }
        }
        // Without a WWW, as for files and byte arrays, the first call completes immediately.
        wasSuccessful = true;
        return true;
    }

    public bool WasSuccessful()
    {
        return wasSuccessful;
    }

    public void Log( string str )
    {
        Utils.Log(indent+str);
    }

    public void LogError( string str )
    {
        Utils.LogError(str);
    }

    /// <summary>
    /// Expects the next value to be a tagged Int, matching what StartSave writes when given a
    /// version; any read error, such as a wrong tag or end of stream, closes the session and
    /// returns false.
    /// </summary>
    public bool ReadVersion()
    {
        try
        {
            version = ReadInt();
        }
        catch (Exception e)
        {
            LogError("ReadVersion: " + e );
            Close();
            return false;
        }
        if (debug!=0) Log(" File version " + version);
        return true;
    }

    /// <summary>
    /// Ends the session and returns the saved bytes only for a memory save; file saves and all
    /// loads return null.
    /// </summary>
    public byte[] Close()
    {        
        if (streamers.Contains(this))
            streamers.Remove(this);

        byte[] bytes = null;
        if (stream!=null)
        {
            if (debug==ApexDebugLevel.Full)
                Log("ApexStreamer.Close");
            if (isMemory)
            {
                if (writer!=null)
                {
                    // The bytes must be copied before writer.Close below, because closing a
                    // BinaryWriter also closes its MemoryStream and the data could no longer be
                    // read.
                    MemoryStream mem = (MemoryStream)stream;
                    bytes = new byte[mem.Length];
                    mem.Seek(0, SeekOrigin.Begin);
                    if (mem.Read(bytes, 0, (int)mem.Length) != mem.Length)
                    {
                        LogError("Couldn't access saved memory stream");
                        bytes = null;
                    }
                }
            }
        }

        if (writer!=null)
        {
            writer.Close();
            writer = null;
        }
        if (reader!=null)
        {
            reader.Close();
            reader = null;
        }
        if (www!=null)
        {
            www.Dispose();
            www = null;
        }
        // Resetting these, together with idMap, means a reused instance starts with no version, no
        // indentation and no id mappings.
        isMemory = false;
        wasSuccessful = false;
        version = -1;
        indent = "";
        idMap = null;
        return bytes;
    }

    /// <summary>
    /// Uses the reader's base stream, so it is only valid while loading, and it needs a stream that
    /// reports Length. A tag that has been peeked is already past Position, which is why
    /// PeekDataType checks its buffer before calling this.
    /// </summary>
    public bool IsEndOfStream()
    {
        Stream stream = reader.BaseStream;
        return stream.Position == stream.Length;
    }

	/// <summary>
	/// Logical offset of the next value in the stream; 0 when no stream is open.
	/// </summary>
	public int position
	{
		get
		{
			if (stream!=null)
			{
                int pos = (int)stream.Position;
                // A peeked tag has already been read, so one is subtracted to point back at the
                // tag itself. For example, after peeking the tag at offset 10 the stream is at 11,
                // and this reports 10.
                if (peekedDataType >= 0)
                    pos--;
                return pos;
			}
			return 0;
		}
	}

    /// <summary>
    /// Moves to an absolute byte offset, as given by position or tokenPos; when reading, the
    /// buffered tag is dropped because it belonged to the old location.
    /// </summary>
    public void JumpTo( int pos )
    {
        if (debug==ApexDebugLevel.Full)
            Log("   JumpTo " + pos + " from " + position);
        if (writer!=null)
        {
            writer.Seek(pos, SeekOrigin.Begin);
        }
        else if (reader!=null)
        {
            reader.BaseStream.Seek(pos, SeekOrigin.Begin);
            peekedDataType = -1;
        }
        else
            LogError("Attempting to use ApexStreamer.JumpTo() with no stream open");
    }

    public void Skip( int numBytes )
    {
        if (debug==ApexDebugLevel.Full)
            Log("   Skip by " + numBytes + " bytes to " + (position + numBytes) + " from " + position);
        if (writer!=null)
        {
            writer.Seek(numBytes, SeekOrigin.Current);
        }
        else if (reader!=null)
        {
            // The peeked tag byte is already past the stream position, so one byte less is skipped
            // to measure from the logical position. For example, at logical 10 with the stream at
            // 11, Skip(5) seeks by 4 and lands at 15.
            if (peekedDataType >= 0)
                numBytes--;
            peekedDataType = -1;
            reader.BaseStream.Seek(numBytes, SeekOrigin.Current);
        }
        else
            LogError("Attempting to use ApexStreamer.Skip() with no stream open");
    }

    public bool SkipUntil( ApexStreamer.DataType untilDataType )
    {
        short token, flags;
        int tokenPos;
        return SkipUntil(untilDataType, out token, out flags, out tokenPos);
    }

    /// <summary>
    /// Walks tagged values until the next tag equals untilDataType and stops without consuming it,
    /// so the caller can read that value next. Returns false at end of stream. Tokens passed on the
    /// way are read rather than skipped, and the outs report the last one and its flags; if none
    /// was passed, or untilDataType is Token, they keep -1, 0 and -1.
    /// </summary>
    public bool SkipUntil( ApexStreamer.DataType untilDataType, out short token, out short flags, out int tokenPos )
    {
        int dataType;
        bool logged = false;
        token = -1;
        flags = 0;
        tokenPos = -1;
        while ((dataType=PeekDataType()) >= 0)
        {
            if (dataType == (int)untilDataType)
                return true;
            if (debug==ApexDebugLevel.Full)
            {
                if (!logged)
                {
                    Log("    SkipUntil DataType."+untilDataType);
                    logged=true;
                }
            }
            // special handling for Token - we need token value and position to support JumpTo()
            if (dataType == (int)DataType.Token)
            {
                // position points at the peeked tag byte, so adding one gives the offset of the
                // token's two-byte value.
                tokenPos = position+1;
                token = ReadToken(out flags);
            }
            else
                SkipOneData();
        }
        return false;
    }

    public bool SkipUntilToken()
	{
		return SkipUntil(DataType.Token);
	}

    /// <summary>
    /// Consumes every value to end of stream; with Full debug each read logs its value, which is
    /// how LogData prints a whole buffer. An unknown tag throws from SkipOneData.
    /// </summary>
    public void SkipWholeStream()
    {
        int dataType;
        while ((dataType=PeekDataType()) >= 0)
        {
            SkipOneData(false);
        }
    }

    /// <summary>
    /// Steps over exactly one value by calling the matching reader, so the right number of bytes is
    /// consumed for each type. At end of stream the peeked type is -1, which falls into the default
    /// branch and throws.
    /// </summary>
    public void SkipOneData(bool logSkips=true)
    {
        int dataType = PeekDataType();
        if (debug==ApexDebugLevel.Full & logSkips)
            Log("    Skipping DataType."+(DataType)dataType);
        switch( dataType )
        {
        case (int)DataType.Token:
            ReadToken();
            break;
        case (int)DataType.Bool:
            ReadBool();
            break;
        case (int)DataType.Byte:
            ReadByte();
            break;
        case (int)DataType.Short:
            ReadShort();
            break;
        case (int)DataType.Int:
            ReadInt();
            break;
        case (int)DataType.Long:
            ReadLong();
            break;
        case (int)DataType.Float:
            ReadFloat();
            break;
        case (int)DataType.Double:
            ReadDouble();
            break;
        case (int)DataType.String:
            ReadString();
            break;
        case (int)DataType.Vector2:
            ReadVector2();
            break;
        case (int)DataType.Vector3:
            ReadVector3();
            break;
        case (int)DataType.ByteArray:
            ReadByteArray();
            break;
        case (int)DataType.ShortArray:
            ReadShortArray();
            break;
        case (int)DataType.IntArray:
            ReadIntArray();
            break;
        case (int)DataType.FloatArray:
            ReadFloatArray();
            break;
        case (int)DataType.Vector2Array:
            ReadVector2Array();
            break;
        case (int)DataType.Vector3Array:
            ReadVector3Array();
            break;
        case (int)DataType.Quaternion:
            ReadQuaternion();
            break;
        case (int)DataType.Transform:
            // A null transform makes the read discard the values instead of applying them.
            ReadTransform(null);
            break;
        case (int)DataType.PosRot:
            ReadPosRot(null);
            break;
        case (int)DataType.Color:
            ReadColor();
            break;
        case (int)DataType.Mesh:
            ReadMesh();
            break;
        case (int)DataType.ObjectId:
            // The id still goes through MapId, so with allocateNewIds skipped ids also get new
            // local ids allocated.
            ReadObjectId();
            break;
        case (int)DataType.ObjectRef:
            GameObject obj;
            // Skipping mode avoids the scene lookup and the not-found error for the reference.
            ReadObjectRef(out obj, null, null, true);
            break;
        default:
            // The size of an unknown value can't be known, so the stream can't be walked any
            // further and throwing is the only option.
            string err = "ApexStreamer.SkipOneData(): received unknown data type "+dataType+" at position "+position+", can't skip";
            Utils.LogError(err);
            throw new Exception(err);
        }
    }

    /// <summary>
    /// Repeated calls return the same buffered tag without advancing; the buffer is cleared only by
    /// ReadDataType, JumpTo and Skip. Returns -1 only at end of stream, and needs an open reader.
    /// </summary>
    private int PeekDataType()
    {
        if (peekedDataType >= 0)
            return peekedDataType;
        if (IsEndOfStream())
            return -1;
        peekedDataType = reader.ReadByte();
        return peekedDataType;
    }

    // Write a data type to the stream
    private void WriteDataType( DataType dataType )
    {
        writer.Write((byte)dataType);
    }

    // Read a data type from the stream.  Returns true if specified type is read.
    // Throws exception if next value in stream is not same as expected data type.
    private bool ReadDataType( DataType expectedType )
    {
        // Checks in order: end of stream, tag outside Start..End, then a different valid tag. Each
        // case throws, and the buffered tag is only cleared on a match, so it stays buffered after
        // a mismatch.
        int dataType = PeekDataType();
        if (dataType < 0)
        {
            string err = "ApexStreamer.ReadDataType(): reached end of stream at position "+position+", expected data type DataType."+expectedType+" ("+(byte)expectedType+")";
            Utils.LogError(err);
            throw new Exception(err);   // this is bad!
        }
        else if (dataType<=(byte)DataType.Start || dataType>=(byte)DataType.End)
        {
            string err = "ApexStreamer.ReadDataType(): received unknown data type "+dataType+" at position "+position+", expected DataType."+expectedType+" ("+(byte)expectedType+")";
            Utils.LogError(err);
            throw new Exception(err);   // this is bad!
        }
        else if (dataType != (int)expectedType)
        {
            string err = "ApexStreamer.ReadDataType(): received DataType."+((DataType)dataType)+" ("+dataType+") at position "+position+", but expected DataType."+expectedType+" ("+(byte)expectedType+")";
            Utils.LogError(err);
            throw new Exception(err);
        }
        peekedDataType = -1;
        return true;
    }
    
    /// <summary>
    /// Token and flags share one short, so flags must lie inside the reader's flagMask and token
    /// bits outside it. For example, with flagMask 0x7000, token 0x0012 and flags 0x1000 are stored
    /// as 0x1012 and read back as token 0x0012 and flags 0x1000.
    /// </summary>
    public void WriteToken( short token, short flags=0 )
    {
		WriteDataType(DataType.Token);
        token |= flags;
		writer.Write(token);
	}

	public short ReadToken( out short flags )
	{
        if (!ReadDataType(DataType.Token))
        {
            flags = 0;
            return 0;
        }
		short token = reader.ReadInt16();
        // With flagMask 0, flags are always 0 and the token comes back as stored.
        flags = (short)(token & flagMask);
        token &= (short)~flagMask;
        if (debug==ApexDebugLevel.Full)
        {
            string msg = "ReadToken ";
            if (tokenNameCB!=null)
                msg += tokenNameCB(token);
            msg += "("+token+")";
            if (flagMask!=0)
            {
                msg += ", flags " + flags.ToString("X");
                if (flagNamesCB != null)
                    msg += ": " + flagNamesCB(flags);
            }
            msg += ", [stream pos "+position+"]";
            Log(msg);
        }
		return token;
	}

    public short ReadToken()
    {
        short flags;
        return ReadToken( out flags );
    }

    public void WriteBool( bool value )
    {
        WriteDataType(DataType.Bool);
        writer.Write(value);
    }

    /// <summary>
    /// The label only names the value in Full-level logs; the other Read methods with a label use
    /// it the same way.
    /// </summary>
    public bool ReadBool( string label=null )
    {
        ReadDataType(DataType.Bool);
        bool val = reader.ReadBoolean();
        if (debug==ApexDebugLevel.Full)
            Log("   ReadBool " + label + " = " + val);
        return val;
    }

	public void WriteByte( byte value )
	{
		WriteDataType(DataType.Byte);
        writer.Write(value);
	}

    public byte ReadByte( string label=null )
    {
        ReadDataType(DataType.Byte);
        byte val = reader.ReadByte();
        if (debug==ApexDebugLevel.Full)
            Log("   ReadByte " + label + " = " + val);
        return val;
    }

	public void WriteShort( short value )
	{
		WriteDataType(DataType.Short);
        writer.Write(value);
	}
	
	public short ReadShort( string label=null )
	{
        ReadDataType(DataType.Short);
        short val = reader.ReadInt16();
        if (debug==ApexDebugLevel.Full)
            Log("   ReadShort " + label + " = " + val);
        return val;
    }

	public void WriteInt( int value )
	{
		WriteDataType(DataType.Int);
        writer.Write(value);
	}

	public int ReadInt( string label=null )
	{
        ReadDataType(DataType.Int);
        int val = reader.ReadInt32();
        if (debug==ApexDebugLevel.Full)
            Log("   ReadInt " + label + " = " + val);
        return val;
    }

	public void WriteLong( long value )
	{
		WriteDataType(DataType.Long);
        writer.Write(value);
	}

	/// <summary>
	/// Unlike most readers, this and ReadDouble take no label and do not log.
	/// </summary>
	public long ReadLong()
	{
        ReadDataType(DataType.Long);
        return reader.ReadInt64();
    }

	public void WriteFloat( float value )
	{
		WriteDataType(DataType.Float);
        writer.Write(value);
	}

	public float ReadFloat( string label=null )
	{
        ReadDataType(DataType.Float);
        float val = reader.ReadSingle();
        if (debug==ApexDebugLevel.Full)
            Log("   ReadFloat " + label + " = " + val);
        return val;
    }

	public void WriteDouble( double value )
	{
		WriteDataType(DataType.Double);
        writer.Write(value);
	}

	public double ReadDouble()
	{
        ReadDataType(DataType.Double);
        return reader.ReadDouble();
    }

	public void WriteString( string str )
	{
		WriteDataType(DataType.String);
        // A null string is written as empty, and ReadString turns empty back into null, so both
        // null and "" read back as null.
        if (str==null)
            str = "";
        writer.Write(str);
	}

	public string ReadString( string label=null )
	{
        ReadDataType(DataType.String);
        string str = reader.ReadString();
        if (str=="")
            str = null;
        if (debug==ApexDebugLevel.Full)
            Log("   ReadString " + label + " = " + (str==null ? "null" : str));
        return str;
    }
	
	/// <summary>
	/// Passing false writes only the raw floats; arrays and compound types use this because their
	/// own tag already covers the elements, and the reader must pass the matching flag.
	/// </summary>
	public void WriteVector2( Vector2 vec, bool writeDataType=true )
	{
        if (writeDataType)
    		WriteDataType(DataType.Vector2);
        writer.Write(vec.x);
        writer.Write(vec.y);
	}

	public Vector2 ReadVector2( string label=null, bool readDataType=true )
	{
        if (readDataType)
            ReadDataType(DataType.Vector2);
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
		Vector2 vec = new Vector2(x,y);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadVector2 " + label + " = " + vec.ToString("f3"));
        return vec;
    }

    public void WriteVector3( Vector3 vec, bool writeDataType=true )
    {
        if (writeDataType)
            WriteDataType(DataType.Vector3);
        writer.Write(vec.x);
        writer.Write(vec.y);
        writer.Write(vec.z);
    }

    public Vector3 ReadVector3( string label=null, bool readDataType=true )
    {
        if (readDataType)
            ReadDataType(DataType.Vector3);
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        Vector3 vec = new Vector3(x,y,z);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadVector3 " + label + " = " + vec.ToString("f3"));
        return vec;
    }

	public void WriteByteArray( byte[] array )
	{
		WriteDataType(DataType.ByteArray);
        // A null array is written as length 0 and reads back as an empty array, not null; the
        // length Int32 follows the array tag without a tag of its own.
        int len = array!=null ? array.Length : 0;
        writer.Write(len);
        if (len>0)
            writer.Write(array);
	}

    // Read an array length and make sure the stream still holds that many elements
    private int ReadArrayLength( int elementSize )
    {
        int len = reader.ReadInt32();
        Stream s = reader.BaseStream;
        long remaining = s.Length - s.Position;
        if (len < 0 || (long)len * elementSize > remaining)
        {
            string err = "ApexStreamer.ReadArrayLength(): invalid array length "+len+" at position "+position+", "+remaining+" bytes remaining";
            Utils.LogError(err);
            throw new Exception(err);
        }
        return len;
    }

	public byte[] ReadByteArray()
	{
        ReadDataType(DataType.ByteArray);
        int len = ReadArrayLength(1);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadByteArray len " + len);
        return reader.ReadBytes( len );
	}

	public void WriteShortArray( short[] array )
	{
		WriteDataType(DataType.ShortArray);
        int len = array!=null ? array.Length : 0;
        writer.Write(len);
        for( int n=0; n<len; n++ )
            writer.Write( array[n] );
	}

	public short[] ReadShortArray()
	{
        ReadDataType(DataType.ShortArray);
        int len = ReadArrayLength(2);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadShortArray len " + len);
        short[] array = new short[len];
        for( int n=0; n<len; n++ )
            array[n] = reader.ReadInt16();
        return array;
	}

	public void WriteIntArray( int[] array )
	{
		WriteDataType(DataType.IntArray);
        int len = array!=null ? array.Length : 0;
        writer.Write(len);
        for( int n=0; n<len; n++ )
            writer.Write( array[n] );
	}
	
	public int[] ReadIntArray()
	{
        ReadDataType(DataType.IntArray);
        int len = ReadArrayLength(4);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadIntArray len " + len);
        int[] array = new int[len];
        for( int n=0; n<len; n++ )
            array[n] = reader.ReadInt32();
        return array;
	}

	public void WriteFloatArray( float[] array )
	{
		WriteDataType(DataType.FloatArray);
        int len = array!=null ? array.Length : 0;
        writer.Write(len);
        for( int n=0; n<len; n++ )
            writer.Write( array[n] );
	}

    public float[] ReadFloatArray( string label=null )
    {
        ReadDataType(DataType.FloatArray);
        int len = ReadArrayLength(4);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadFloatArray " + label + ", len " + len);
        float[] array = new float[len];
        for( int n=0; n<len; n++ )
            array[n] = reader.ReadSingle();
        return array;
    }

    public void WriteVector2Array( Vector2[] array )
    {
        WriteDataType(DataType.Vector2Array);
        int len = array!=null ? array.Length : 0;
        writer.Write(len);
        for( int n=0; n<len; n++ )
            WriteVector2( array[n], false );
    }

    public Vector2[] ReadVector2Array()
    {
        ReadDataType(DataType.Vector2Array);
        // Each element is two untagged floats, hence 8 bytes, and Vector3 elements below are 12.
        int len = ReadArrayLength(8);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadVector2Array len " + len);
        Vector2[] array = new Vector2[len];
        for( int n=0; n<len; n++ )
            array[n] = ReadVector2(null, false);
        return array;
    }

    public void WriteVector3Array( Vector3[] array )
    {
        WriteDataType(DataType.Vector3Array);
        int len = array!=null ? array.Length : 0;
        writer.Write(len);
        for( int n=0; n<len; n++ )
            WriteVector3( array[n], false );
    }
    
    public Vector3[] ReadVector3Array()
    {
        ReadDataType(DataType.Vector3Array);
        int len = ReadArrayLength(12);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadVector3Array len " + len);
        Vector3[] array = new Vector3[len];
        for( int n=0; n<len; n++ )
            array[n] = ReadVector3(null, false);
        return array;
    }

    public void WriteQuaternion( Quaternion quat, bool writeDataType=true )
    {
        if (writeDataType)
            WriteDataType(DataType.Quaternion);
        // Components go out in x, y, z, w order, and ReadQuaternion reads them back in the same
        // order.
        writer.Write(quat.x);
        writer.Write(quat.y);
        writer.Write(quat.z);
        writer.Write(quat.w);
    }

    public Quaternion ReadQuaternion( bool readDataType=true )
    {
        if (readDataType)
            ReadDataType(DataType.Quaternion);
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        float w = reader.ReadSingle();
        Quaternion quat = new Quaternion(x,y,z,w);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadQuaternion " + quat + ", angles " + quat.eulerAngles );
        return quat;
    }

    // Write the relative position and rotation of xform in one token
    public void WritePosRot( Transform xform )
    {
        // One tag covers the whole record: 3 position floats then 4 rotation floats, 28 bytes
        // after the tag, all in local space.
        WriteDataType(DataType.PosRot);
        WriteVector3( xform.localPosition, false );
        WriteQuaternion( xform.localRotation, false );
    }

    // Read the relative position and rotation of xform in one token
    public void ReadPosRot( Transform xform, bool applyReadOffset=false )
    {
        ReadDataType(DataType.PosRot);
        Vector3 pos = ReadVector3(null, false);
        // The offset moves only the position, and only when the caller asks for it; the rotation
        // is left as read.
        if (applyReadOffset)
            pos += readOffset;
        Quaternion rot = ReadQuaternion(false);
        // A null transform reads and discards the values, which SkipOneData relies on.
        if (xform!=null)
        {
            xform.localPosition = pos;
            xform.localRotation = rot;
        }
        if (debug==ApexDebugLevel.Full)
            Log("   ReadPosRot " + xform);
    }

    // Write the local relative position, rotation and scale of xform to the stream
    public void WriteTransform( Transform xform )
    {
        // Same layout as PosRot followed by 3 scale floats, 40 bytes after the tag; scale is never
        // offset on reading.
        WriteDataType(DataType.Transform);
        WriteVector3( xform.localPosition, false );
        WriteQuaternion( xform.localRotation, false );
        WriteVector3( xform.localScale, false );
    }

    // Read the local relative position, rotation and scale of xform from the stream and apply to xform
    public void ReadTransform( Transform xform, bool applyReadOffset=false )
    {
        ReadDataType(DataType.Transform);
        Vector3 pos = ReadVector3(null, false);
        if (applyReadOffset)
            pos += readOffset;
        Quaternion rot = ReadQuaternion(false);
        Vector3 scale = ReadVector3(null, false);
        if (xform!=null)
        {
            xform.localPosition = pos;
            xform.localRotation = rot;
            xform.localScale = scale;
        }
        if (debug==ApexDebugLevel.Full)
            Log("   Read Transform " + xform);
    }

    public void WriteColor( Color32 col )
    {
        WriteDataType(DataType.Color);
        // Color32 is written as four bytes in r, g, b, a order.
        writer.Write(col.r);
        writer.Write(col.g);
        writer.Write(col.b);
        writer.Write(col.a);
    }

    public Color32 ReadColor()
    {
        ReadDataType(DataType.Color);
        byte r = reader.ReadByte();
        byte g = reader.ReadByte();
        byte b = reader.ReadByte();
        byte a = reader.ReadByte();
        Color32 col = new Color32(r,g,b,a);
        if (debug==ApexDebugLevel.Full)
            Log("   ReadColor " + col);
        return col;
    }

    public void WriteMesh( Mesh mesh )
    {
        // Unlike PosRot, each part after the Mesh tag carries its own tag, so the reader reads
        // them with the tagged readers in the same order.
        WriteDataType(DataType.Mesh);
        WriteString(mesh.name);
        WriteVector3Array(mesh.vertices);
        WriteVector3Array(mesh.normals);
        WriteVector2Array(mesh.uv);
        WriteIntArray(mesh.triangles);
    }

    public Mesh ReadMesh()
    {
        ReadDataType(DataType.Mesh);
        if (debug==ApexDebugLevel.Full)
            Log("  ReadMesh");
        // Object initializers assign in textual order, so the stream is read as name, vertices,
        // normals, uv, triangles; vertices are assigned before triangles, which Unity needs so
        // triangle indices can be checked against the vertex count. An empty name reads back as
        // null.
        return new Mesh {
            name = ReadString(),
            vertices = ReadVector3Array(),
            normals = ReadVector3Array(),
            uv = ReadVector2Array(),
            triangles = ReadIntArray()
            };
    }

    /// <summary>
    /// Without allocateNewIds, and for negative ids such as -1 for no object, the id is returned
    /// unchanged. Otherwise each distinct old id gets one new id from Multiplayer.AllocateLocalId
    /// and repeats reuse it: reading 7, 7, 9 allocates for the first 7, reuses it for the second,
    /// and allocates again for 9.
    /// </summary>
    private int MapId( int oldId )
    {
        if (!allocateNewIds)
            return oldId;
        if (oldId < 0)
            return oldId;
        if (idMap==null)
            idMap = new Dictionary<int,int>();
        int mappedId;
        if (!idMap.TryGetValue( oldId, out mappedId ))
        {
            mappedId = Multiplayer.AllocateLocalId();
            idMap.Add( oldId, mappedId );
        }
        return mappedId;
    }

    /// <summary>
    /// ObjectId and ObjectRef share a layout of tag plus Int32, so the tag is a parameter. A null
    /// object, or one without a PhotonView, is written as -1, and the latter also logs an error.
    /// </summary>
    public void WriteObjectId( GameObject obj, DataType dataType=DataType.ObjectId )
    {
        WriteDataType(dataType);
        int id = -1;
        if (obj!=null)
        {
            PhotonView photonView = obj.GetComponent<PhotonView>();
            if (photonView==null)
            {
                Utils.LogError("ApexStreamer.WriteObjectId(GameObject) failed: no PhotonView");
            }
            else
                id = photonView.viewID;
        }
        writer.Write(id);
    }

    public void WriteObjectRef( GameObject obj )
    {
        WriteObjectId(obj, DataType.ObjectRef);
    }

    // Read object id and write to the given GameObject - this object is value being read, not a reference to the object
    public int ReadObjectId( GameObject obj=null )
    {
        ReadDataType(DataType.ObjectId);
        int origId = reader.ReadInt32();
        int id = MapId(origId);
        if (debug==ApexDebugLevel.Full)
            Log("  ReadObjectId: id " + Multiplayer.NetIdToString(id) + ", mapped from " + Multiplayer.NetIdToString(origId));
        // Only positive ids are applied to obj, so 0 and negative ids are returned but not set.
        if (obj!=null && id>0)
            Multiplayer.SetNetId(obj, id);
        return id;
    }

    // Read reference to object and try to find the GameObject.  May return null if object with given id
    // doesn't exist in scene yet.  Returns false if id is -1; true otherwise.
    // obj is null if skipping or if id doesn't exist in scene.
    public bool ReadObjectRef( out GameObject obj, string context=null, List<string> errors=null, bool skipping=false )
    {
        ReadDataType(DataType.ObjectRef);
        obj = null;
        int origId = reader.ReadInt32();
        int id = MapId(origId);
        if (debug==ApexDebugLevel.Full)
            Log("  ReadObjectRef: id " + Multiplayer.NetIdToString(id) + ", mapped from " + Multiplayer.NetIdToString(origId));
        // -1 survives MapId unchanged, so "no object" is detected after mapping as well as before.
        if (id == -1)       // 0 is valid prefabId
            return false;
        if (!skipping)
        {
             // A failed lookup still returns true; the error is logged and, if given, added to
             // errors with the context as prefix.
             obj = Multiplayer.Find(id);
            if (obj==null)
            {
                string err = "ReadObjectRef: id "+id+" not found, mapped from "+origId;
                if (context!=null)
                    err = context + ": " + err;
                LogError("===> ERROR: " + err);
                if (errors!=null)
                    errors.Add(err);
            }
        }
        return true;
    }

    // Load progress 0 to 1
    public float GetProgress()
    {
        // Only web sessions report progress; file and memory sessions return 0.
        if (www!=null)
        {
            if (writer!=null)
                return www.uploadProgress;
            if (reader!=null)
                return www.progress;
        }
        return 0;
    }

    // Convert short to byte array size 2 (little endian)
    public static byte[] ShortToBytes(short val)
    {
        // BinaryWriter stores numbers little-endian, so the bytes are reversed on big-endian
        // machines to match the stream layout for patching with ReplaceShort and ReplaceInt.
        byte[] bytes = BitConverter.GetBytes(val);
        if (!BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    // Convert int to byte array size 4 (little endian)
    public static byte[] IntToBytes(int val)
    {
        byte[] bytes = BitConverter.GetBytes(val);
        if (!BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    // Replace bytes in data with bytes in newData starting at specified byte offset
    // in data.  Return false and do nothing if newData is too long to fit (or too close to end)
    public static bool ReplaceData( ref byte[] data, int pos, byte[] newData )
    {
        // Changes data in place. The end check rejects data that would run past the array: with a
        // 10-byte array, pos 8 and 4 new bytes, 12 exceeds 10 and false is returned with data
        // unchanged.
        int len = newData.Length;
        if (pos+len > data.Length)
            return false;
        for( int n=0; n<len; n++ )
            data[pos+n] = newData[n];
        return true;
    }

    /// <summary>
    /// Overwrites a two-byte value in saved bytes; a tokenPos from SkipUntil points at exactly such
    /// a value in a token.
    /// </summary>
    public static bool ReplaceShort( ref byte[] data, int pos, short newVal )
    {
        return ReplaceData( ref data, pos, ShortToBytes(newVal) );
    }

    public static bool ReplaceInt( ref byte[] data, int pos, int newVal )
    {
        return ReplaceData( ref data, pos, IntToBytes(newVal) );
    }

    // Log all data from byte array which contains output from an ApexStreamer.
    // flags and debug can be given to apply/override settings.
    public static void LogData( ref byte[] data, short _flagMask=0, TokenNameCB _tokenNameCB=null, FlagNamesCB _flagNamesCB=null,
        ApexDebugLevel _debug=ApexDebugLevel.Full, string title=null )
    {
        // Builds a temporary loader whose debug level defaults to Full, so walking the buffer with
        // SkipWholeStream logs every value; the flag mask and callbacks give readable token
        // output.
        if (title!=null)
            Utils.Log("LogData: " + title);
        ApexStreamer loader = new ApexStreamer(Vector3.zero, _debug);
        loader.flagMask = _flagMask;
        loader.tokenNameCB = _tokenNameCB;
        loader.flagNamesCB = _flagNamesCB;
        if (loader.StartLoad( ref data, "LogData: "+title ))
        {
            loader.SkipWholeStream();
        }
    }

}
