/*
 * Keeps a static, id-sorted table of shared objects (id, url, version and live instances) and
 * resolves scene objects, legacy names and URLs back to entries in it. Init rebuilds the two
 * legacy name tables and, when the table is still empty, loads ids from the local cache file or a
 * bundled resource through CameraController and then requests a fresh copy with Download. Add puts
 * entries into the table and registers their url with ObjectBrowserNode, and Clear empties both.
 * Lookups by GameObject go through tags and ObjectInfo components, then fall back to name lookups
 * that try the renamed table, the old-name table and finally the file names of the URLs.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class ObjectIdMap
{
    /// <summary>
    /// Null until Init or Download creates it; Log, Clear, Add, FindByURL, RemoveAllInstances and
    /// Find by name read it without a null check, so one of those two must run first.
    /// </summary>
    static SortedDictionary<int, SharedObjectInfo> map;
    /// <summary>
    /// Hands out the same dictionary instance, so callers that change it change the table every
    /// lookup uses.
    /// </summary>
    public static SortedDictionary<int, SharedObjectInfo> objectIDMap { get { return map; } }
    public static readonly string objectIdFile = "Objects.ids";            // Inside shared_assets
    public static readonly string objectIdResource = "ObjectIds";           // Resource directory
    /// <summary>
    /// Uses the same file name as the download, so the cached copy and the shared_assets copy share
    /// one name.
    /// </summary>
    public static readonly string objectIdCacheFile = Application.persistentDataPath + "/" + objectIdFile;

    public static void Init ()
    {
        // A table that already has entries only gets its name tables rebuilt, with no reload and
        // no new download; an empty but non-null table counts as not loaded and is replaced below.
        if (HasDownloaded()) {
            BuildOldNameMap();
            return;
        }

        // Starts from an empty table so the loaders below fill it from scratch.
        map = new SortedDictionary<int, SharedObjectInfo>();
        BuildOldNameMap();

        //  Load cached ids, or the local copy as resource if that fails.
        if (! File.Exists(objectIdCacheFile) || ! CameraController.self.LoadObjectIds(objectIdCacheFile) || ! HasDownloaded())
            CameraController.self.LoadObjectIdsFromResource(objectIdResource);

        // The condition above tries the cache file first and falls back to the resource when the
        // file is missing, when LoadObjectIds returns false, or when loading left the table empty.
        // A download is requested whichever local source supplied the ids.
        Download();
    }

    /// <summary>
    /// activeOnly defaults to true, so only entries with at least one tracked instance are printed
    /// unless false is passed.
    /// </summary>
    public static void Log (bool activeOnly=true)
    {
        Utils.Log("");
        Utils.Log(map.Count + " object IDs");
        foreach( KeyValuePair<int,SharedObjectInfo> item in map) {
            // For example, an entry with an empty instances list is skipped when activeOnly is
            // true and printed with "0 instances" when it is false.
            if (activeOnly && item.Value.instances.Count == 0)
                continue;
            Utils.Log(" ID " + item.Key + ": " + item.Value.url + ", " + item.Value.instances.Count + " instances, placement " + item.Value.placement +
                    ", snapSides " + item.Value.snapSides);
            // Null category and sit-on lists print no line; each listed string is followed by a
            // comma, the last one included.
            if (item.Value.categories != null) {
                string cat = "  Categories:";
                foreach(string s in item.Value.categories)
                    cat += " " + s + ",";
                Utils.Log(cat);
            }
            if (item.Value.canSitOn != null) {
                string cat = "  Can sit on:";
                foreach(string s in item.Value.canSitOn)
                    cat += " " + s + ",";
                Utils.Log(cat);
            }
        }
        // After the table, the browser tree is logged as well.
        ObjectBrowserNode.LogAll();
    }

    public static bool HasDownloaded ()
    {
        // A created but empty table reports false, which is what makes Init rebuild it.
        return map != null && map.Count > 0;
    }

    public static void Clear ()
    {
        // Table and browser tree are cleared together so the browser does not keep paths whose
        // entries are gone.
        map.Clear();
        ObjectBrowserNode.ClearAll();
    }

    /// <summary>
    /// Returns null for an id already in the table, leaving the existing entry and the browser tree
    /// untouched; only a new entry gets its url added to the browser.
    /// </summary>
    public static SharedObjectInfo Add (int id, string url, int version)
    {
        if (map.ContainsKey(id))
            return null;

        SharedObjectInfo sharedObject = new SharedObjectInfo();
        sharedObject.uniqueId = id;
        sharedObject.url = url;
        sharedObject.version = version;
        map.Add(id, sharedObject);
        ObjectBrowserNode.AddPath(url);
        return sharedObject;
    }

    /// <summary>
    /// Returns true when obj carries the Swapped tag or its grandparent does; the direct parent is
    /// never checked. A null or destroyed object returns false through Unity's object truth test.
    /// </summary>
    public static bool HasSharedData (GameObject obj)
    {
        if (! obj)
            return false;

        //  Is obj the shared object itself?
        if (obj.CompareTag("Swapped"))
            return true;

        //  Is obj an instance of the shared object?
        if (obj.transform.parent != null && obj.transform.parent.parent != null && obj.transform.parent.parent.CompareTag("Swapped"))
            return true;
        return false;
    }

    /// <summary>
    /// Consulted before oldNameMap and only for version 25 or later, so its ids win for shared
    /// names: "Table 3" resolves to 121 at version 25 and to 62 below it.
    /// </summary>
    static Dictionary<string, int> renamedAfterV25Map;  // Renamed objects valid only on version >= 25
    static Dictionary<string, int> oldNameMap;          // Used for objects brought in before we had valid IDs

    /// <summary>
    /// Both tables are rebuilt from scratch on each call. Several names point at the same id, so
    /// "Armchair 3" and "Armchair1" both resolve to 123.
    /// </summary>
    public static void BuildOldNameMap ()
    {
        renamedAfterV25Map = new Dictionary<string, int>() {
            { "Books 4", 152 },
            { "Chair 2", 144 },
            { "Hanging Light 1", 57 },
            { "Hanging Light 2", 67 },
            { "Hanging Light 3", 68 },
            { "Hanging Light 4", 69 },
            { "Lamp 2", 197 },
            { "Stove 2", 48 },
            { "Table 3", 121 },
            { "Table 4", 62 },
            { "Vase 3", 174 }
        };
        //  These objects were originally brought in as-is without renaming.
        oldNameMap = new Dictionary<string, int>() {
            { "Airliner-Blue", 91 },
            { "Airliner777", 92 },
            { "Anton", 79 },
            { "Armchair 1", 22 },
            { "Armchair 2", 23 },
            { "Armchair 3", 123 },
            { "Armchair1",  123 },
            { "Armchair Footrest", 122 },
            { "Armchair Footrest 1", 122 },
            { "Aula Cofee Table White", 93 },
            { "Aula Coffee Table", 93 },
            { "Aula Side Table White", 94 },
            { "Aula Side Table",   94 },
            { "Austin Floor Lamp Copper", 95 },
            { "Austin Floor Lamp",        95 },
            { "Ball Vase", 49 },
            { "Basin 1", 1 },
            { "Basin 2", 2 },
            { "Bath 1", 3 },
            { "Bath 2", 4 },
            { "Bedside table 1", 8 },
            { "Bedside Table 2", 9 },
            { "Bench", 85 },
            { "Books 1", 50 },
            { "Books 2", 150 },
            { "Books 3", 151 },
            { "Books 4", 50 },
            { "Books 5", 153 },
            { "Books 6", 154 },
            { "Books 7", 155 },
            { "Books 8", 156 },
            { "Books 9", 157 },
            { "Books 10", 155 },
            { "Books 11", 156 },
            { "Books 12", 157 },
            { "Cabinets 1", 24 },
            { "Cabinets 2", 25 },
            { "Carpet", 158 },
            { "Ceiling fan", 15 },
            { "Chair 1", 26 },
            { "Chair 2", 51 },
            { "Chair 3", 51 },
            { "Chair",   26 },
            { "Chest of Drawers", 27 },
            { "Chicago", 80 },
            { "Clock", 66 },
            { "Coffee Table 1", 28 },
            { "Coffee Table 2", 29 },
            { "Column - Elliptical", 114 },
            { "Column - Greek", 103 },
            { "Column - Marble 1", 106 },
            { "Column - Marble 2", 109 },
            { "Column - Old Concrete", 108 },
            { "Column - Old Wood", 113 },
            { "Column - Round", 104 },
            { "Column - Square", 105 },
            { "Column - Stage", 111 },
            { "Column - Wired", 112 },
            { "Console - Round", 146 },
            { "Console", 145 },
            { "Couch 1", 52 },
            { "Couch 2", 53 },
            { "Cupboard 1", 30 },
            { "Cupboard 2", 54 },
            { "Cupboard", 30 },
            { "Curtain", 183 },
            { "Curved Stairs", 87 },
            { "Double Bed 1", 10 },
            { "Double Bed 2", 11 },
            { "Entertainment Unit", 55 },
            { "Fireplace 1", 101 },
            { "Fireplace 2", 147 },
            { "Fireplace", 101 },
            { "Frame 1", 191 },
            { "Frame 2", 194 },
            { "Frame 3", 193 },
            { "Frame 4", 195 },
            { "Frame 5", 182 },
            { "Frame 6", 189 },
            { "Frame 7", 200 },
            { "Frame 8", 167 },
            { "Fridge", 43 },
            { "Furniture 1", 54 },
            { "Furniture 2", 55 },
            { "Hanging Lamp", 57 },
            { "Hanging Light 1", 67 },
            { "Hanging Light 2", 68 },
            { "Hanging Light 3", 69 },
            { "Hanging Light 4", 70 },
            { "Hanging Light 5", 70 },
            { "Hanging Light 6", 143 },
            { "Heater", 148 },
            { "Hob", 47 },
            { "Jenson Sideboard Solid Oak", 96 },
            { "Jenson Sideboard Solid", 96 },
            { "Joiner", 102 },
            { "Jonah 3 Seater", 81 },
            { "King Bed", 12 },
            { "Kolton Chair Yolk Yellow", 97 },
            { "Kolton Chair Yolk", 97 },
            { "Kubrick Wing Back Chair", 82 },
            { "Lamp 1", 16 },
            { "Lamp 2", 56 },
            { "Lamp 3", 199 },
            { "Lamp",   16 },
            { "Landing", 88 },
            { "Large Bow Lamp", 83 },
            { "Medino 3 Seater Sofa Anthracite Grey", 98 },
            { "Medino 3 Sofa", 98 },
            { "Mirror 1", 71 },
            { "Mirror 2", 72 },
            { "Mirror 3", 73 },
            { "Office Chair 1", 32 },
            { "Office Chair 2", 31 },
            { "Office Chair", 32 },
            { "Oven", 45 },
            { "Paloma Large Wool Rug", 99 },
            { "Plant 1", 58 },
            { "Plant 2", 59 },
            { "Plant 3", 60 },
            { "Plant 4", 61 },
            { "Queen Bed", 13 },
            { "Shower", 5 },
            { "Shrub", 0 },
            { "Single Bed", 14 },
            { "Sink 1", 46 },
            { "Sink",   46 },
            { "Sofa 1", 33 },
            { "Sofa 2", 34 },
            { "Sofa 3", 35 },
            { "Sofa 4", 36 },
            { "Sofa 5", 190 },
            { "Sofa 6", 37 },
            { "Sofa 7", 52 },
            { "Sofa 8", 53 },
            { "Sofa",   37 },
            { "Spiral Staircase", 89 },
            { "Spiral Stairs", 89 },
            { "Stairs", 86 },
            { "Stove 1", 47 },
            { "Stove 2", 47 },
            { "Stove 4", 48 },
            { "Table 1", 38 },
            { "Table 2", 39 },
            { "Table 3", 62 },
            { "Table 4", 63 },
            { "Table 5", 63 },
            { "Table 6", 170 },
            { "Table 7", 171 },
            { "Table 8", 172 },
            { "Table Lamp", 17 },
            { "tablecloth", 64 },
            { "Toilet",  6 },
            { "Tris Table Lamp White and Copper", 100 },
            { "Tris Table Lamp", 100 },
            { "TV 1", 18 },
            { "TV 2", 19 },
            { "TV 3", 77 },
            { "TV Stand 1", 20 },
            { "TV Stand 2", 21 },
            { "Vase 1", 65 },
            { "Vase 2", 173 },
            { "Vase 3", 65 },
            { "Vase 4", 175 },
            { "Vase 5", 176 },
            { "Vernay Console Desk", 84 },
            { "Wall Art 1", 74 },
            { "Wall Light 1", 75 },
            { "Wall Light 2", 76 },
            { "Wardrobe 1", 40 },
            { "Wardrobe 2", 41 },
            { "Washing Machine",  7 },
            { "Winder Square", 102 },
            { "Winder", 90 },
            { "Work Surface", 42 },
            { "Yoko Sofa Bed", 78 }
        };
    }

    /// <summary>
    /// Returns null both when the table has not been created and when the id is missing.
    /// </summary>
    public static SharedObjectInfo Find (int id)
    {
        if (map == null)
            return null;

        SharedObjectInfo info;
        if (map.TryGetValue(id, out info))
            return info;
        return null;
    }

    /// <summary>
    /// Tries, in order, the object's own ObjectInfo id, the ObjectInfo on the first child of its
    /// ScaleNode child, and the object's name; objects that fail HasSharedData stop at once with
    /// null.
    /// </summary>
    public static SharedObjectInfo Find (GameObject obj)
    {
        if (! obj)
            return null;

        //  ScaleNode controller can cause conflicts because it sits between ID holder
        //  and shared item itself, so it needs special handling.
        if (! HasSharedData(obj))
            return null;

        //  Instances have ObjectInfo.
        ObjectInfo io = obj.GetComponent<ObjectInfo>();
        // A negative id counts as no id and falls through to the ScaleNode search.
        if (io && io.uniqueId >= 0)
            return Find(io.uniqueId);

        //  Check if obj is ScaleNode controller, and see if it has a child. If so,
        //  it may be a shared item with version < 29.
        GameObject scaleNode = Utils.FindChildWithTag(obj, "ScaleNode");
        // Without a ScaleNode child the search ends here, so the name lookup below is never
        // reached for such objects.
        if (!scaleNode)
            return null;
        Transform node = scaleNode.transform;
        if (node.childCount > 0) {
            node = node.GetChild(0);
            io = node.GetComponent<ObjectInfo>();
            // Once that child has an ObjectInfo, the result of its id lookup is returned as is,
            // even when it is null, and the name lookup is skipped.
            if (io)
                return Find(io.uniqueId);
        }

        //  Objects brought in before IDs can be identified by their name.
        return Find(obj.name);
    }

    /// <summary>
    /// ioVersion defaults to 0, which skips the renamed table. A name match in either table returns
    /// the lookup for its id at once, even when that lookup is null, without trying the later
    /// stages. For example, "Chair 2" gives id 144 at version 25 and id 51 otherwise.
    /// </summary>
    public static SharedObjectInfo Find (string name, int ioVersion=0)
    {
        //  Check objects renamed after V25 only when ioVersion >= 25.
        if (ioVersion >= 25) {
            foreach( KeyValuePair<string,int> item in renamedAfterV25Map) {
                if (Utils.StrSame(name, item.Key))
                    return Find(item.Value);
            }
        }

        // Each stage is a linear scan comparing with Utils.StrSame, and the first matching key
        // decides.
        foreach( KeyValuePair<string,int> item in oldNameMap) {
            if (Utils.StrSame(name, item.Key))
                return Find(item.Value);
        }

        //  Lookup by the file name of the URL.
        foreach( KeyValuePair<int,SharedObjectInfo> item in map) {
            string url = item.Value.url;
            // Path.GetFileName keeps only the part after the last separator, so a url ending in
            // "/Chair" matches the name "Chair".
            if (Utils.StrSame(name, Path.GetFileName(url)))
                return item.Value;
        }

        return null;
    }

    /// <summary>
    /// A linear scan that returns the first match in ascending id order, since SortedDictionary
    /// enumerates by key; a null url returns null before the table is touched.
    /// </summary>
    public static SharedObjectInfo FindByURL (string url)
    {
        if (url == null)
            return null;
        foreach( KeyValuePair<int,SharedObjectInfo> item in map) {
            if (Utils.StrSame(url, item.Value.url))
                return item.Value;
        }
        return null;
    }

    /// <summary>
    /// Returns null when the id is unknown or the table has not been created.
    /// </summary>
    public static string FindURL (int id)
    {
        SharedObjectInfo info = Find(id);
        if (info == null)
            return null;
        return info.url;
    }

    /// <summary>
    /// Follows the same name lookup order and version rule as Find by name.
    /// </summary>
    public static string FindURL (string name, int ioVersion=0)
    {
        SharedObjectInfo info = Find(name, ioVersion);
        if (info == null)
            return null;
        return info.url;
    }

    /// <summary>
    /// Returns null when no entry has this id; otherwise SharedObjectInfo.GetInstance gives the
    /// result.
    /// </summary>
    public static GameObject FindInstance (int id)
    {
        SharedObjectInfo info = Find(id);
        if (info == null)
            return null;
        return info.GetInstance();
    }

    /// <summary>
    /// Resolves through FindByURL, so among entries sharing a url the lowest id is used.
    /// </summary>
    public static GameObject FindInstanceByURL (string url)
    {
        SharedObjectInfo info = FindByURL(url);
        if (info == null)
            return null;
        return info.GetInstance();
    }

    /// <summary>
    /// Objects that resolve to no entry are ignored.
    /// </summary>
    public static void AddInstance (GameObject obj)
    {
        //  Instances are only tracked while playing.
        if (! Application.isPlaying)
            return;

        SharedObjectInfo info = Find(obj);
        if (info != null)
            info.AddInstance(obj);
    }

    /// <summary>
    /// Unlike AddInstance this runs outside play mode too, resolving obj the same way through Find.
    /// </summary>
    public static void RemoveInstance (GameObject obj)
    {
        SharedObjectInfo info = Find(obj);
        if (info != null)
            info.RemoveInstance(obj);
    }

    /// <summary>
    /// Empties every instance list but keeps all entries and the browser tree.
    /// </summary>
    public static void RemoveAllInstances ()
    {
        foreach( KeyValuePair<int,SharedObjectInfo> item in map) {
            item.Value.instances.Clear();
        }
    }

    /// <summary>
    /// Creates the table when it is missing so the downloaded ids have somewhere to go, then asks
    /// CameraController for the id file from the shared assets folder, the same file name used for
    /// the cache.
    /// </summary>
    public static void Download ()
    {
        CameraController cam = CameraController.self;

        //  Create the map if Init has not run yet.
        if (map == null)
            map = new SortedDictionary<int, SharedObjectInfo>();

        cam.DownloadFile(CameraController.SharedAssetsFolder(false) + objectIdFile, -1, false, CameraController.self.objectIdsDownloadLatency);
    }
}
