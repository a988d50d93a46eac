/*
 * Keeps the environment list as a DataNode tree built by Parse from a text list that is cached in
 * PlayerPrefs, so SkyboxData can be rebuilt without a download. Materials taken from the asset
 * bundle go into a static cache shared by every handler. RequestSkybox downloads the list and
 * replaces both the cache and the tree. PreloadSkyboxBundle or RequestMaterialDownload fetch the
 * bundle for ids that are not cached yet. AssignSkybox applies an id, preferring a downloaded
 * material, then one in Resources, then the scene's original skybox, which is captured from
 * RenderSettings on the first AssignDefault or AssignSkybox call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The environments (skyboxes) the user picks from in the settings. Their list comes from the download
// site (and is kept for offline use); an environment with a material name ("MAT") has its material in
// the skybox asset bundle, the others are found in Resources by name. Environment 0 is the scene's own.
public class SkyboxHandler
{
    /// <summary>
    /// Key of the tree root that Parse builds; ID_KEY and MATERIAL_KEY name each environment's
    /// children.
    /// </summary>
    public const string ROOT_KEY = "SKYBOX_CONFIG";
    public const string ID_KEY = "ID";
    public const string MATERIAL_KEY = "MAT";

    const string DEFAULT_NAME = "Default";
    const string LIST_FILE = "Skyboxes.txt";
    const string BUNDLE_NAME = "skyboxes";
    const string CACHE_KEY = "SKYBOX_LIST";
    const string RESOURCES_FOLDER = "Skyboxes/";

    /// <summary>
    /// Built lazily from the cached text and replaced on every successful list download.
    /// </summary>
    static DataNode skyboxData;
    /// <summary>
    /// The skybox in RenderSettings at the first AssignDefault or AssignSkybox call; later calls
    /// keep this first value.
    /// </summary>
    static Material defaultSkybox;
    /// <summary>
    /// Static, so materials stay across handler instances; an id found here is not loaded from the
    /// bundle again.
    /// </summary>
    static readonly Dictionary<int, Material> downloadedMaterials = new Dictionary<int, Material>();

    /// <summary>
    /// Runs the material downloads of this instance.
    /// </summary>
    readonly MonoBehaviour owner;

    public SkyboxHandler(MonoBehaviour owner)
    {
        this.owner = owner;
    }

    // One child per environment, keyed by its name, with an IntNode "ID" and, when downloaded, a StringNode "MAT"
    public static DataNode SkyboxData
    {
        get
        {
            // With no cached text, Parse("") gives a root that holds only the Default entry with
            // id 0.
            if (skyboxData == null)
                skyboxData = Parse(PlayerPrefs.GetString(CACHE_KEY, ""));
            return skyboxData;
        }
    }

    // Downloads the list of environments; calls back whether it came
    public static void RequestSkybox(Action<bool> onFinished, MonoBehaviour owner)
    {
        // Runs on the MonoBehaviour passed in, not on an instance's owner.
        owner.StartCoroutine(DownloadList(onFinished));
    }

    public static void AssignDefault()
    {
        if (defaultSkybox == null)
            defaultSkybox = RenderSettings.skybox;
        RenderSettings.skybox = defaultSkybox;
    }

    // Calls back whether there are environments to download
    public void Initialize(Action<bool> onFinished)
    {
        // Counts entries that carry a material name; a list without them, or no list at all, gives
        // false.
        bool hasDownloads = GetDownloadIds().Count > 0;
        if (onFinished != null)
            onFinished(hasDownloads);
    }

    // Downloads the materials of all environments; calls back whether all came
    public void PreloadSkyboxBundle(Action<bool> onFinished)
    {
        owner.StartCoroutine(DownloadMaterials(GetDownloadIds(), onFinished));
    }

    public void RequestMaterialDownload(Action<bool> onFinished, int id)
    {
        owner.StartCoroutine(DownloadMaterials(new List<int> { id }, onFinished));
    }

    public void AssignSkybox(int id)
    {
        if (defaultSkybox == null)
            defaultSkybox = RenderSettings.skybox;

        DataNode skybox = Find(id);
        Material material = null;
        // Id 0 always ends on the scene's own skybox, even when the list gives it a material.
        if (skybox != null && id != 0)
        {
            // Without a downloaded material it tries Resources, for example "Skyboxes/Sunset" for
            // the line "3,Sunset".
            if (!downloadedMaterials.TryGetValue(id, out material))
                material = Resources.Load<Material>(RESOURCES_FOLDER + GetMaterialName(skybox));
        }
        // An id missing from the list falls back without a log; a listed one that could not be
        // loaded logs an error first.
        if (material == null)
        {
            if (skybox != null && id != 0)
                Utils.LogError("Skybox " + skybox.key + " unavailable, using the default");
            material = defaultSkybox;
        }
        RenderSettings.skybox = material;
        Utils.Log("Environment: " + (skybox != null ? skybox.key : DEFAULT_NAME));
    }

    static IEnumerator DownloadList(Action<bool> onFinished)
    {
        bool ok;
        // The list URL is the shared assets folder followed by the list file name, escaped by
        // Utils.EscapeForWWW.
        using (WWW www = new WWW(Utils.EscapeForWWW(CameraController.SharedAssetsFolder() + LIST_FILE)))
        {
            yield return www;
            // An empty reply counts as a failure, which keeps the previous cache and tree.
            ok = string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text);
            if (ok)
            {
                PlayerPrefs.SetString(CACHE_KEY, www.text);
                skyboxData = Parse(www.text);
            }
            else
            {
                Utils.Log("Skybox list not downloaded: " + www.error);
            }
        }
        if (onFinished != null)
            onFinished(ok);
    }

    static IEnumerator DownloadMaterials(List<int> ids, Action<bool> onFinished)
    {
        // Only ids that are not cached are fetched; when every id is cached, no download happens
        // and the callback gets true.
        List<int> missing = ids.FindAll(id => !downloadedMaterials.ContainsKey(id));
        bool ok = true;
        if (missing.Count > 0)
        {
            using (WWW www = new WWW(Utils.EscapeForWWW(CameraController.GetBundleFolderName() + "/" + BUNDLE_NAME)))
            {
                yield return www;
                // On an error or a missing bundle nothing is cached and the result is false.
                if (!string.IsNullOrEmpty(www.error) || www.assetBundle == null)
                {
                    Utils.Log("Skybox bundle not downloaded: " + www.error);
                    ok = false;
                }
                else
                {
                    AssetBundle bundle = www.assetBundle;
                    foreach (int id in missing)
                    {
                        DataNode skybox = Find(id);
                        Material material = skybox != null ? bundle.LoadAsset<Material>(GetMaterialName(skybox)) : null;
                        // An id that is missing from the list or from the bundle makes the result
                        // false but does not stop the others.
                        if (material != null)
                            downloadedMaterials[id] = material;
                        else
                            ok = false;
                    }
                    // Unload(false) releases the bundle but keeps the materials already loaded
                    // from it, so the cache stays usable and a later download can load the bundle
                    // again.
                    bundle.Unload(false);
                }
            }
        }
        if (onFinished != null)
            onFinished(ok);
    }

    static List<int> GetDownloadIds()
    {
        List<int> ids = new List<int>();
        foreach (DataNode skybox in SkyboxData.ChildrenEnumberable())
        {
            // Only entries with a material name can be downloaded; the others come from Resources.
            if (skybox.HasChild<StringNode>(MATERIAL_KEY))
                ids.Add(skybox.FindChild<IntNode>(ID_KEY).IntValue);
        }
        return ids;
    }

    static DataNode Find(int id)
    {
        foreach (DataNode skybox in SkyboxData.ChildrenEnumberable())
        {
            // Parse gives every child an ID node; with duplicate ids the first entry in list order
            // is returned.
            if (skybox.FindChild<IntNode>(ID_KEY).IntValue == id)
                return skybox;
        }
        return null;
    }

    static string GetMaterialName(DataNode skybox)
    {
        StringNode mat = skybox.FindChild<StringNode>(MATERIAL_KEY);
        // Falls back to the entry's name, which is the key Parse gives the node.
        return mat != null ? mat.StrValue : skybox.key;
    }

    // The list has a line per environment: "ID,Name" or "ID,Name,Material"; lines starting with # are comments
    static DataNode Parse(string text)
    {
        DataNode root = DataNode.Create(ROOT_KEY);
        bool hasDefault = false;
        List<DataNode> skyboxes = new List<DataNode>();
        // Trimming each piece after splitting on '\n' also removes the '\r' of Windows line ends.
        string[] lines = (text ?? "").Split('\n');
        foreach (string rawLine in lines)
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line[0] == '#')
                continue;
            // Fields after the third are ignored: "5, Beach ,beach_mat" gives id 5, name Beach and
            // material beach_mat.
            string[] parts = line.Split(',');
            int id;
            if (parts.Length < 2 || !int.TryParse(parts[0].Trim(), out id) || parts[1].Trim().Length == 0)
            {
                Utils.LogError("Skybox list: bad line '" + line + "'");
                continue;
            }
            // "5,Beach," gives an empty material, which CreateSkybox drops, so that entry is
            // looked up in Resources.
            string material = parts.Length > 2 ? parts[2].Trim() : null;
            skyboxes.Add(CreateSkybox(id, parts[1].Trim(), material));
            if (id == 0)
                hasDefault = true;
        }
        // A Default entry with id 0 is added first only when no line gave id 0; otherwise that
        // line's entry keeps its place in the list.
        if (!hasDefault)
            root.AddChild(CreateSkybox(0, DEFAULT_NAME, null));
        foreach (DataNode skybox in skyboxes)
            root.AddChild(skybox);
        return root;
    }

    static DataNode CreateSkybox(int id, string name, string material)
    {
        DataNode node = DataNode.Create(name);
        node.AddChild(IntNode.CreateIntNode(ID_KEY, id));
        if (!string.IsNullOrEmpty(material))
            node.AddChild(StringNode.CreateStringNode(MATERIAL_KEY, material));
        return node;
    }
}
