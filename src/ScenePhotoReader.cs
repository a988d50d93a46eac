/*
 * Scans the scene's photo folder once, in a coroutine, into a map from each room folder's name to
 * its sorted image files, and answers two kinds of reads from that map. Initialize must run first:
 * it records the MonoBehaviour that runs every coroutine and starts the scan. RequestIconPhotoNode
 * cancels all pending requests and then loads every image of the room chosen with SetRoom into a
 * PhotoNode that carries a sprite and the file path. Request360Texture later reads one node's file
 * again by that path, in chunks. Each started coroutine is stored with its runner so that
 * CancelAllRequest can stop it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads the photos taken in the rooms of the open scene: Scenes/Photos/&lt;scene&gt;/&lt;room name&gt;/*.jpg|*.jpeg|*.png.
/// A file whose name contains "360" is a 360 degree panorama.
/// The metadata is the list of rooms that have photos; the reads run as coroutines on a MonoBehaviour.
/// </summary>
public class ScenePhotoReader
{
    /// <summary>
    /// NoMetadata means no scan result matches the current folder, NoRoom means the room has no
    /// entry, and NoPhotos means none of its files loaded as an image.
    /// </summary>
    public enum ResultCode
    {
        Success,
        NoMetadata,
        NoRoom,
        NoPhotos,
        Failed
    }

    /// <summary>
    /// The one value passed to the room-read callback; photoNode is null unless resultCode is
    /// Success.
    /// </summary>
    public class SceneRoomPhotoResult
    {
        public ResultCode resultCode;
        public string resultString;
        public PhotoNode[] photoNode;

        public SceneRoomPhotoResult(ResultCode resultCode, string resultString, PhotoNode[] photoNode)
        {
            this.resultCode = resultCode;
            this.resultString = resultString;
            this.photoNode = photoNode;
        }
    }

    /// <summary>
    /// Key of the StringNode child that ReadRoomIcons adds to each node with the full file path;
    /// ReadTexture finds the file again only through this child.
    /// </summary>
    public const string PATH_CHILD = "path";
    /// <summary>
    /// Bytes read per frame by ReadTexture: 256 KiB, so a 1 MiB panorama takes 4 frames and gives 4
    /// progress reports.
    /// </summary>
    private const int READ_CHUNK_SIZE = 256 * 1024;

    /// <summary>
    /// Kept from Initialize so that StartRequest and RevertToDefaultMonoHandler can fall back to it
    /// when monoHandler is changed or destroyed.
    /// </summary>
    private MonoBehaviour defaultMonoHandler;
    private MonoBehaviour monoHandler;
    /// <summary>
    /// StopCoroutine has to be called on the MonoBehaviour that started the coroutine, so the
    /// runner is stored with it; entries leave only through CancelAllRequest, not when a coroutine
    /// ends.
    /// </summary>
    private readonly List<KeyValuePair<MonoBehaviour, Coroutine>> requests = new List<KeyValuePair<MonoBehaviour, Coroutine>>();

    /// <summary>
    /// The folder the last scan looked at, which may be null; HasMetadata compares it on every
    /// check, so a scene change invalidates the map without a rescan.
    /// </summary>
    private string metadataFolder;
    /// <summary>
    /// Image paths by room folder name, sorted without case; null when the scan found no room with
    /// images.
    /// </summary>
    private Dictionary<string, string[]> roomPhotos;
    private string currentRoom;

    public bool HasMetadata
    {
        // For example, when a map exists but CameraController now reports another scene's folder,
        // this is false until Initialize scans again.
        get { return roomPhotos != null && metadataFolder == GetSceneFolder(); }
    }

    public void Initialize(MonoBehaviour mono, Action<bool> onFinished)
    {
        defaultMonoHandler = mono;
        monoHandler = mono;
        // ReadMetadata yields once first, so onFinished is called on a later frame, never inside
        // this call.
        StartRequest(ReadMetadata(onFinished));
    }

    public void SetRoom(string roomName)
    {
        // Only stored; an unknown or null name shows up later as NoRoom when the read runs.
        currentRoom = roomName;
    }

    public bool HasRoom(string roomName)
    {
        // The null test comes before ContainsKey because a Dictionary throws on a null key.
        return HasMetadata && roomName != null && roomPhotos.ContainsKey(roomName);
    }

    public void ChangeMonohandler(MonoBehaviour mono)
    {
        monoHandler = mono;
    }

    public void RevertToDefaultMonoHandler()
    {
        monoHandler = defaultMonoHandler;
    }

    public void CancelAllRequest()
    {
        foreach (var request in requests)
        {
            // A destroyed runner compares equal to null in Unity, so its coroutines are skipped
            // rather than stopped.
            if (request.Key != null && request.Value != null)
                request.Key.StopCoroutine(request.Value);
        }
        requests.Clear();
    }

    /// <summary>
    /// Reads the photos of the current room; each node holds its picture as the sprite child.
    /// </summary>
    public void RequestIconPhotoNode(Action<SceneRoomPhotoResult> onResult)
    {
        // Cancelling first means an earlier room read, or a texture read still in progress, does
        // not call back after a new room has been asked for.
        CancelAllRequest();
        StartRequest(ReadRoomIcons(currentRoom, onResult));
    }

    /// <summary>
    /// Reads the whole picture of a photo as a texture, reporting the part read so far (0 to 1).
    /// </summary>
    public void Request360Texture(PhotoNode photoNode, Action<bool, Texture2D> onFinished, Action<float> onProgress)
    {
        // Nothing is cancelled here, so texture reads can run alongside each other and alongside a
        // room read.
        StartRequest(ReadTexture(photoNode, onFinished, onProgress));
    }

    private static string GetSceneFolder()
    {
        return CameraController.self != null ? CameraController.self.GetPhotoFolder() : null;
    }

    private void StartRequest(IEnumerator routine)
    {
        // Falls back to the default runner when the changed one has been destroyed or was never
        // set.
        MonoBehaviour mono = monoHandler != null ? monoHandler : defaultMonoHandler;
        if (mono == null)
        {
            Debug.LogError("ScenePhotoReader: no MonoBehaviour to run the request, call Initialize first");
            return;
        }
        // StartCoroutine runs the routine at once up to its first yield, so ReadTexture reports a
        // missing file before this call returns.
        requests.Add(new KeyValuePair<MonoBehaviour, Coroutine>(mono, mono.StartCoroutine(routine)));
    }

    private IEnumerator ReadMetadata(Action<bool> onFinished)
    {
        // Waits one frame, so that the scan and its callback happen after Initialize has returned.
        yield return null;

        string folder = GetSceneFolder();
        // Room keys ignore case, so HasRoom("kitchen") finds a folder named "Kitchen".
        var rooms = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        if (folder != null && Directory.Exists(folder))
        {
            foreach (string roomFolder in Directory.GetDirectories(folder))
            {
                var photos = new List<string>();
                // Files that Utils.IsImageFile rejects are left out, and subfolders of a room are
                // not searched because GetFiles is not recursive.
                foreach (string file in Directory.GetFiles(roomFolder))
                {
                    if (Utils.IsImageFile(file))
                        photos.Add(file);
                }
                // A room folder without images gets no entry, so HasRoom treats it the same as a
                // missing folder.
                if (photos.Count > 0)
                {
                    photos.Sort(StringComparer.OrdinalIgnoreCase);
                    rooms[Path.GetFileName(roomFolder)] = photos.ToArray();
                }
            }
        }

        // Stored even when it is null, so that HasMetadata compares against exactly what was
        // scanned.
        metadataFolder = folder;
        // An empty map is stored as null, which makes HasMetadata false and passes false to the
        // callback.
        roomPhotos = rooms.Count > 0 ? rooms : null;

        if (onFinished != null)
            onFinished(roomPhotos != null);
    }

    private IEnumerator ReadRoomIcons(string roomName, Action<SceneRoomPhotoResult> onResult)
    {
        yield return null;

        if (!HasMetadata)
        {
            onResult(new SceneRoomPhotoResult(ResultCode.NoMetadata, "No photos for this scene", null));
            yield break;
        }
        if (!HasRoom(roomName))
        {
            onResult(new SceneRoomPhotoResult(ResultCode.NoRoom, "No photos for room " + roomName, null));
            yield break;
        }

        var nodes = new List<PhotoNode>();
        // One image loads per frame because of the yield at the end of each pass, so a room of 10
        // images finishes about 11 frames after the request.
        foreach (string file in roomPhotos[roomName])
        {
            // A file that does not load is skipped after LoadTexture logs it, and the remaining
            // files still load.
            Texture2D texture = LoadTexture(file);
            if (texture != null)
            {
                // The photo type comes from the file name only; the format is given as RGBA32 for
                // every file.
                PhotoNode node = PhotoNode.CreatePhotoNode(Path.GetFileName(file), GetPhotoType(file), texture.width, texture.height, TextureFormat.RGBA32);
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                node.AddChild(SpriteNode.CreateSpriteNode(PhotoNode.SPRITE_CHILD, sprite));
                node.AddChild(StringNode.CreateStringNode(PATH_CHILD, file));
                nodes.Add(node);
            }
            yield return null;
        }

        // NoPhotos comes only when every file of the room failed to load.
        if (nodes.Count == 0)
            onResult(new SceneRoomPhotoResult(ResultCode.NoPhotos, "Unable to read the photos of room " + roomName, null));
        else
            onResult(new SceneRoomPhotoResult(ResultCode.Success, "Read " + nodes.Count + " photos of room " + roomName, nodes.ToArray()));
    }

    private IEnumerator ReadTexture(PhotoNode photoNode, Action<bool, Texture2D> onFinished, Action<float> onProgress)
    {
        string file = null;
        // A node without the path child, such as one that ReadRoomIcons did not build, ends in
        // failure.
        if (photoNode != null && photoNode.HasChild<StringNode>(PATH_CHILD))
            file = photoNode.FindChild<StringNode>(PATH_CHILD).StrValue;

        if (file == null || !File.Exists(file))
        {
            if (onFinished != null)
                onFinished(false, null);
            yield break;
        }

        byte[] bytes;
        using (FileStream stream = File.OpenRead(file))
        {
            // The whole file is buffered at its current length; an empty file skips the loop, and
            // LoadImage then fails on the empty array.
            bytes = new byte[stream.Length];
            int read = 0;
            while (read < bytes.Length)
            {
                // Reads at most one chunk per pass; a zero count ends the loop early and leaves
                // the rest of the buffer at zero.
                int count = stream.Read(bytes, read, Math.Min(READ_CHUNK_SIZE, bytes.Length - read));
                if (count <= 0)
                    break;
                read += count;
                // For a 600 KiB file the reports are 256/600 ≈ 0.43, then 512/600 ≈ 0.85, then
                // 1.0.
                if (onProgress != null)
                    onProgress((float)read / bytes.Length);
                yield return null;
            }
        }

        // The 2x2 size is a placeholder, because LoadImage resizes the texture to the image it
        // decodes.
        Texture2D texture = new Texture2D(2, 2);
        bool loaded = texture.LoadImage(bytes);
        if (onFinished != null)
            onFinished(loaded, loaded ? texture : null);
    }

    private static Texture2D LoadTexture(string file)
    {
        // A missing or unreadable file throws inside the try and is logged; both that case and a
        // LoadImage failure return null.
        try
        {
            Texture2D texture = new Texture2D(2, 2);
            if (texture.LoadImage(File.ReadAllBytes(file)))
                return texture;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Unable to read photo " + file + ": " + e.Message);
        }
        return null;
    }

    private static PhotoNode.TYPE GetPhotoType(string file)
    {
        // "360" anywhere in the name wins over the extension: "hall360.png" and "3600.jpg" are
        // both JPG_360.
        if (Path.GetFileNameWithoutExtension(file).Contains("360"))
            return PhotoNode.TYPE.JPG_360;
        // Every other file becomes JPG_NORMAL, including .jpeg.
        return Utils.StrSame(Path.GetExtension(file), ".png") ? PhotoNode.TYPE.PNG : PhotoNode.TYPE.JPG_NORMAL;
    }
}
