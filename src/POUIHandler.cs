/*
 * Builds the place-object menu: it makes tabs from the folder tree and two fixed Doors and Windows
 * tabs, fills each tab with object or opening items, and loads thumbnail sprites from asset
 * bundles. Item and icon lists are cached per POType, so a revisited tab reuses them instead of
 * reloading. Coroutines started here share the downloadCoroutine field and the static
 * currentFolder, and late thumbnail results for another folder are thrown away. The menu view
 * reads tabItems, contentItems and contentIcons after the finish callbacks and calls
 * AddButtonListener per button. CachedAssetBundles preloads all thumbnails and object bundles
 * under an error-catching wrapper.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class POUIHandler : MonoBehaviour
{
    /// <summary>
    /// Raised once contentItems holds the entries for the tab being shown.
    /// </summary>
    public System.Action OnFinishedDownloadTabItem;
    public System.Action OnFinishedDownloadContentItem;
    /// <summary>
    /// Raised once contentIcons matches the current tab, so the view can call SetContentButtonIcon.
    /// </summary>
    public System.Action OnFinishedDownloadThumbnail;

    /// <summary>
    /// Raised when the bulk cache download ends, whether it succeeds or stops on an error.
    /// </summary>
    public System.Action OnFinishedDownloadCache;

    [HideInInspector] public List<FolderMenuItem> tabItems = new List<FolderMenuItem>();
    [HideInInspector] public List<ObjectMenuItem> contentItems = new List<ObjectMenuItem>();
    [HideInInspector] public List<Sprite> contentIcons = new List<Sprite>();
    /// <summary>
    /// Filled in the same order as contentItems and contentIcons, so index i of each list refers to
    /// the same entry.
    /// </summary>
    private List<DragAndDropUI> contentButtons = new List<DragAndDropUI>();

    /// <summary>
    /// Shared by every coroutine this class starts, so starting a new one overwrites the handle of
    /// the previous one.
    /// </summary>
    IEnumerator downloadCoroutine;
    private POType currentContentType;
    private POType currentContentIconType;

    /// <summary>
    /// Per-type caches filled on the first load of a type; a later load never replaces an existing
    /// entry.
    /// </summary>
    private Dictionary<POType, List<ObjectMenuItem>> contentItemDictionary = new Dictionary<POType, List<ObjectMenuItem>>();
    private Dictionary<POType, List<Sprite>> contentIconDictionary = new Dictionary<POType, List<Sprite>>();
    private string previousItemName = String.Empty;
    /// <summary>
    /// Lowercase folder plus a trailing slash for the tab being shown; DownloadThumbnailBundle
    /// compares against it to drop results that arrive after a tab switch.
    /// </summary>
    private static string currentFolder = "";

    [HideInInspector] public bool hasErrorDownloadingObjects = false;
    /// <summary>
    /// The object spawned by the last menu click, kept so that a later plain click can remove it
    /// first.
    /// </summary>
    private GameObject _lastInstantiatedItem;

    private float downloadObjectCount;
    private float progress;
    private float maxDownloadCount;

    private void Log(string str)
    {
    }
    
    /* ==================== Start ==================== */
    public void InitializeDownloadData()
    {
        // The coroutine rebuilds the tabs and fills every tab's content cache; it has no yields,
        // so it runs to the end in its first step.
        downloadCoroutine = DownloadAllObjectData();
        if (downloadCoroutine != null) StopCoroutine(downloadCoroutine);
        StartCoroutine(downloadCoroutine);
    }

    public bool IsPlaceObjectTypeLoaded()
    {
        return tabItems.Count > 0;
    }

    private IEnumerator DownloadAllObjectData(string folderName = null, bool hasSubItem = false)
    {
        // Wipes the current lists and both caches, so every content list is rebuilt from the
        // folder tree.
        Clear();
        contentItemDictionary.Clear();
        contentIconDictionary.Clear();
        tabItems.Clear();

        // A null folder name is passed to FindPath, and only folder children of the node it
        // returns become tabs.
        var currNode = ObjectBrowserNode.FindPath(folderName);
        if (currNode != null && currNode.children != null)
        {
            for (int i = 0; i < currNode.children.Count; ++i)
            {
                var child = currNode.children[i];
                if (child.IsFolder())
                {
                    var type = POMenuHelper.FolderNameToType(child.name);
                    AddTabItem(child.name, "", type);
                    Log(child.name + " added");
                }
            }
        }

        // Always appended after the tree folders, which is why DownloadAllThumbnails skips the
        // last two tabs.
        AddTabItem("Doors", "!res-doors/", POType.DOOR);
        AddTabItem("Windows", "!res-windows/", POType.WINDOW);

        DownloadAllContentData();

        yield break;
    }

    private void FillTabContent(string folderName)
    {
        // Only non-folder children become Object items; the list is then cached under
        // currentContentType, which the caller must set first.
        Clear();

        var currNode = ObjectBrowserNode.FindPath(folderName);
        if (currNode != null && currNode.children != null)
        {
            for (int i = 0; i < currNode.children.Count; ++i)
            {
                var child = currNode.children[i];
                if (!child.IsFolder())
                {
                    AddContentItem(ObjectMenuItem.Type.Object, child.name);
                }
            }
        }

        AddContentItemsToDictionary();
    }

    private void DownloadAllContentData()
    {
        for(int i = 0; i < tabItems.Count; ++i)
        {
            // FillTabContent caches under currentContentType, so it is set to each tab's type
            // before that tab is filled.
            currentContentType = tabItems[i].type;
            string folderName = tabItems[i].name;
            FillTabContent(folderName);
        }
    }

    /// <summary>
    /// Shows the tab at index and picks one of three paths: openings built from prototypes, cached
    /// lists reused, or a fresh coroutine load.
    /// </summary>
    public void DownloadObjects(int index)
    {
        var item = tabItems[index];
        string folderPath = item.path;
        string folderName = item.name;
        currentContentIconType = currentContentType = item.type;


        if (OpeningHandler.IsRelatedPath(folderPath))
        {
            // Opening tabs build items and icons in one step and use no per-type cache.
            Clear();
            currentFolder = folderPath;

            // Add all Door Openings
            if (OpeningHandler.IsDoorPath(folderPath))
            {
                var doorTypes = ArchDoorTypes.basicDoors.all;

                AddOpeningOnMenu(ArchEmptyOpeningTypes.emptyOpenings.doorOpening);
                AddOpeningOnMenu(doorTypes);
            }
            // Add all Window Openings
            else if (OpeningHandler.IsWindowPath(folderPath))
            {
                var windowTypes = ArchWindowTypes.basicWindows.allTypes;

                AddOpeningOnMenu(ArchEmptyOpeningTypes.emptyOpenings.windowOpening);
                AddOpeningOnMenu(windowTypes);
            }

            // Both callbacks are deferred one frame, not raised in the same call.
            Utils.CallMethodNextFrame(() =>
            {
                if (OnFinishedDownloadContentItem != null) OnFinishedDownloadContentItem();
                if (OnFinishedDownloadThumbnail != null) OnFinishedDownloadThumbnail();
            });
        }
        else
        {
            // Tree tabs are keyed by the lowercase tab name, e.g. a tab named Chairs gives
            // currentFolder "chairs/".
            folderPath = folderName.ToLower();
            currentFolder = folderPath + "/";

            if (contentItemDictionary.ContainsKey(currentContentType) && contentItemDictionary[currentContentType].Count > 0)
            {
                Clear();
                // A copy is taken so that Clear on contentItems later leaves the cached list
                // untouched.
                contentItems = new List<ObjectMenuItem>(contentItemDictionary[currentContentType]);
                if (OnFinishedDownloadContentItem != null) OnFinishedDownloadContentItem();
                if (downloadCoroutine != null) StopCoroutine(downloadCoroutine);

                if (contentIconDictionary.ContainsKey(currentContentIconType) && contentIconDictionary[currentContentIconType].Count > 0)
                {
                    contentIcons = new List<Sprite>(contentIconDictionary[currentContentIconType]);
                    if (OnFinishedDownloadThumbnail != null) OnFinishedDownloadThumbnail();
                    if (downloadCoroutine != null) StopCoroutine(downloadCoroutine);
                }
                else
                {
                    // Items were cached with no icons for this type, so only the thumbnail bundle
                    // is loaded.
                    DownloadThumbnails(folderPath);
                }
            }
            else
            {
                downloadCoroutine = DownloadObjectsCoroutine(folderPath);
                if (downloadCoroutine != null) StopCoroutine(downloadCoroutine);
                StartCoroutine(downloadCoroutine);
            }
        }

        CameraController.self.DropCurrentObjectIfNotSelected();
    }

    private IEnumerator DownloadObjectsCoroutine(string folderName)
    {
        // Fills and caches the items, notifies the view, then starts the thumbnail load.
        FillTabContent(folderName);
        if (OnFinishedDownloadContentItem != null) OnFinishedDownloadContentItem();

        // Download thumbnails
        DownloadThumbnails(folderName);
        yield break;
    }

    public void DownloadThumbnails(string name)
    {
        // A version of 0 or more makes DownloadThumbnailBundle use the versioned cache instead of
        // a plain request.
        int version = 0;
        downloadCoroutine = DownloadThumbnailBundle(name, version);
        if (downloadCoroutine != null) StopCoroutine(downloadCoroutine);
        StartCoroutine(downloadCoroutine);
    }

    /// <summary>
    /// Loads one folder's thumbnail bundle, turns every Texture2D into a sprite appended to
    /// contentIcons, and caches them under currentContentIconType. A negative version downloads
    /// without the cache. isDownloadAll suppresses the thumbnail callback and the end-of-frame wait
    /// for bulk preloading. Errors are thrown, so a caller that must survive them wraps the routine
    /// in RunCatchingErrors.
    /// </summary>
    public IEnumerator DownloadThumbnailBundle(string bundleName, int version = -1, bool isDownloadAll = false)
    {
        var cc = CameraController.self;

        // Keeps the caller's casing for the currentFolder comparison further down; only the URL
        // uses the lowercased name.
        string origFolder = bundleName;
        bundleName = bundleName.ToLower();

        //forcing a delay because not all thumbnails load
        if (cc.thumbnailDownloadLatency > 0)
        {
            yield return new WaitForSeconds(cc.thumbnailDownloadLatency);
        }

        string webPrefix = CameraController.GetBundleFolderName(false) + "/";

        // Versioned cache lookups need the caching system ready, so this waits frame by frame.
        while (!Caching.ready)
        {
            yield return null;
        }

        // Thumbnail image of the folder
        bundleName = CameraController.ToThumbnailAssetName(bundleName);

        var url = Utils.EscapeForWWW(webPrefix + bundleName);

        WWW www;
        if (version >= 0)
        {
            www = WWW.LoadFromCacheOrDownload(url, version);
        }
        else
        {
            www = new WWW(url);
        }

        using (www)
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Utils.LogError("WWW download error: " + www.error);
                Utils.LogError("  URL: " + url);

                // Throwing ends the coroutine; RunCatchingErrors turns this into a flag and a
                // notification.
                throw new System.Exception("WWW download error: " + www.error);
            }

            if (Caching.IsVersionCached(url, version))
            {
                yield return null; //fix for caching bug
            }

            // Adds the same trailing slash as currentFolder, e.g. "chairs" becomes "chairs/"; an
            // empty name stays empty.
            if (origFolder != "") origFolder += "/";

            // The user has moved to another tab, so the icons are not added to that tab's list.
            if (origFolder != currentFolder)
            {
                yield break;
            }

            var bundle = www.assetBundle;

            if (bundle == null)
            {
                throw new System.Exception("Failed to download bundle, but WWW gave no error");
            }

            // Create thumbnail icon
            var allTextures = bundle.LoadAllAssets<Texture2D>();

            foreach (var textureObj in allTextures)
            {
                Texture2D texture = textureObj as Texture2D;
                if (texture != null)
                {
                    Sprite menuIcon = CreateIcon(texture.name, texture);
                    contentIcons.Add(menuIcon);
                }
            }

            // Cleanup thumbnail data
            Resources.UnloadUnusedAssets();

            // Unload(false) keeps the loaded textures, which the new sprites still use, while
            // releasing the bundle itself.
            bundle.Unload(false);
            bundle = null;

            // Only the first icon list stored for a type is kept.
            AddContentIconsToDictionary();
            if (!isDownloadAll && OnFinishedDownloadThumbnail != null) OnFinishedDownloadThumbnail();
        }

        if (!isDownloadAll) yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Wraps the whole texture in a sprite with a centered pivot, e.g. a 128x96 texture gives a
    /// rect of 0,0,128,96; a null texture gives null and menuName is not used.
    /// </summary>
    public Sprite CreateIcon(string menuName, Texture2D texture)
    {
        if (texture == null)
        {
            Log("SetItemImage: texture is null");
            return null;
        }

        Rect rect = new Rect(0f, 0f, texture.width, texture.height);
        return Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
    }

    private void AddTabItem(string name, string path, POType type)
    {
        FolderMenuItem item = new FolderMenuItem(name, path, type);
        // Duplicate checks use List.Contains, so they follow FolderMenuItem's own equality.
        if (!tabItems.Contains(item))
        {
            tabItems.Add(item);
        }
    }

    private void AddContentItem(ObjectMenuItem.Type type, string id, string name = "")
    {
        ObjectMenuItem newObject = new ObjectMenuItem(type, id, name);

        if (!contentItems.Contains(newObject))
        {
            contentItems.Add(newObject);
        }
    }

    private void AddContentItemsToDictionary()
    {
        if (!contentItemDictionary.ContainsKey(currentContentType))
        {
            // Stores a copy, so a later Clear of contentItems leaves the cached list intact.
            contentItemDictionary.Add(currentContentType, new List<ObjectMenuItem>(contentItems));
        }
    }

    private void AddContentIconsToDictionary()
    {
        if (!contentIconDictionary.ContainsKey(currentContentIconType))
        {
            contentIconDictionary.Add(currentContentIconType, new List<Sprite>(contentIcons));
        }
    }

    /// <summary>
    /// Adds each prototype in array order, keeping items and icons at matching indices.
    /// </summary>
    private void AddOpeningOnMenu<T>(T[] types)
      where T : ArchOpeningPrototype
    {
        foreach (T type in types)
        {
            AddOpeningOnMenu(type);
        }
    }

    private void AddOpeningOnMenu<T>(T type)
      where T : ArchOpeningPrototype
    {
        string itemID = type.id;
        Texture2D thumbnail = type.texture2D;
        // Item and icon are appended together so that index i in contentItems matches index i in
        // contentIcons.
        AddContentItem(ObjectMenuItem.Type.Opening, itemID, type.labelName);
        var icon = CreateIcon(itemID, thumbnail);
        contentIcons.Add(icon);
    }
    /* =========================================== */

    private void OnEnable()
    {
        // A reference left from before the menu was hidden must not be removed by the next click.
        RemoveLastInstantiatedItemRef();
    }

    public void RemoveLastInstantiatedItemRef()
    {
        _lastInstantiatedItem = null;
    }

    public void ResetSelectedObject()
    {
        // An empty name matches no button, so every button is shown as deselected.
        SetButtonSelected(String.Empty);
        RemoveLastInstantiatedItemRef();
        previousItemName = String.Empty;
    }

    public void Clear()
    {
        contentItems.Clear();
        contentIcons.Clear();
        contentButtons.Clear();
        RemoveLastInstantiatedItemRef();
    }

    /// <summary>
    /// Attaches a DragAndDropUI to the button that holds the item's asset path and wires its
    /// pointer-up and drag handlers for this item.
    /// </summary>
    public void AddButtonListener(GameObject button, int tabIndex, int contentIndex)
    {
        // OutOfRange - tab/content index might change if download is unfinished
        if (tabIndex < 0 || tabIndex >= tabItems.Count || contentIndex < 0 || contentIndex >= contentItems.Count)
        {
            return;
        }

        CameraController controller = CameraController.self;
        ObjectMenuItem item = contentItems[contentIndex];
        ObjectMenuItem.Type type = item.type;
        string name = item.id;
        string path = String.Empty;
        if (type == ObjectMenuItem.Type.Opening)
        {
            // Openings use the tab's path prefix, e.g. "!res-doors/" plus the lowercase id.
            path = tabItems[tabIndex].path + item.id.ToLower();
        }
        else
        {
            // Objects use the lowercase tab name and id, e.g. tab Chairs and id Arm01 give
            // "chairs/arm01".
            path = tabItems[tabIndex].name.ToLower() + "/" + item.id.ToLower();
        }

        var dragAndDropUI = button.AddComponent<DragAndDropUI>();
        dragAndDropUI.path = path;
        contentButtons.Add(dragAndDropUI);

        // Looked up once here and captured by both handlers below.
        var sharedInfo = ObjectIdMap.FindByURL(dragAndDropUI.path);

        dragAndDropUI.onPointerUp = () =>
        {
            // A pointer-up that ended a scroll of the menu drops no opening.
            if (type == ObjectMenuItem.Type.Opening && !dragAndDropUI.didUIScroll)
            {
                if (!controller.sketch.isActive)
                {
                    controller.openingHandler.DropOpening();
                }
                else
                {
                    controller.poController.HandleInsertDropRequest();
                }
                
                // Refresh Opening Menu on Bottom Bar
                var listener = Toolbar.placeObjectsMenu.dropdownListener;
                // Setting the listener to null and back refreshes the menu.
                Toolbar.placeObjectsMenu.SetListener(null);
                Toolbar.placeObjectsMenu.SetListener(listener);
            }

            if (type == ObjectMenuItem.Type.Object)
            {
                // Set only when the click should spawn the item; a click on the selected button
                // deselects it instead.
                bool nextStepToInstantiateObj = false;
                if (controller.aerialMode)
                {
                    controller.ShowCeilingFixtures(sharedInfo.IsCeilingObject());
                }

                if (controller.isDragAndDroppingObject)
                {
                    // Ending a drag marks this button selected; otherwise the dragged object is
                    // dropped and the click toggles selection.
                    if (dragAndDropUI.isDragging)
                    {
                        SetButtonSelected(name);
                        previousItemName = name;
                    }
                    else
                    {
                        controller.DropCurrentObjectIfNotSelected();
                        if (dragAndDropUI.isSeleceted)
                        {
                            ResetSelectedObject();
                        }
                        else
                        {
                            nextStepToInstantiateObj = true;
                        }
                    }
                }
                else if (!dragAndDropUI.isDragging)
                {

                    controller.DropCurrentObjectIfNotSelected();

                    // A plain click replaces the object spawned by the previous click instead of
                    // leaving both.
                    if (_lastInstantiatedItem != null)
                    {
                        CameraController.self.RemoveObject(_lastInstantiatedItem, true);
                    }

                    if (dragAndDropUI.isSeleceted)
                    {
                        ResetSelectedObject();
                    }
                    else
                    {
                        nextStepToInstantiateObj = true;
                    }
                }

                if (nextStepToInstantiateObj)
                {
                    SetButtonSelected(name);
                    // The new object is parented to the current storey.
                    GameObject go = controller.StartImportingObject(path, null, sharedInfo, controller.currentStorey.transform);
                    _lastInstantiatedItem = go;
                    previousItemName = item.id;

                }
            }
        };

        dragAndDropUI.onDrag = () =>
        {
            if (type == ObjectMenuItem.Type.Opening)
            {
                var handler = controller.openingHandler;
                // Remembers the opening created by the drag so a later click can remove it.
                if (_lastInstantiatedItem == null
                  && handler.createdOpening.GetGameObject() != null)
                {

                    _lastInstantiatedItem = handler.createdOpening.GetGameObject();
                }
            }
        };
    }

    public void SetContentButtonIcon()
    {
        // Pairs buttons and icons by index up to the shorter list, so buttons beyond the loaded
        // icons keep their current image.
        for (int i = 0; i < contentButtons.Count && i < contentIcons.Count; ++i)
        {
            Image iconImage = contentButtons[i].transform.Find("Icon").GetComponent<Image>();
            iconImage.sprite = contentIcons[i];
            iconImage.color = Color.white;
        }
    }

    private void SetButtonSelected(string name)
    {
        for (int i = 0; i < contentButtons.Count; ++i)
        {
            // Compares the button GameObject name with the item id, so selection works only when
            // buttons are named after their ids.
            bool nameIsMatch = contentButtons[i].name.Equals(name);
            contentButtons[i].isSeleceted = nameIsMatch;
            // The matching button is forced into SelectDisabled and the others into Deselected.
            contentButtons[i].gameObject.GetComponent<APEXButton>().ForceStateUpdate(nameIsMatch ? APEXSelectState.SelectDisabled : APEXSelectState.Deselected);
        }
    }

    public void ResetContent()
    {
        contentButtons.Clear();
    }


    /// <summary>
    /// Clears the error flag and preloads every thumbnail and object bundle; a null callback keeps
    /// any previously set OnFinishedDownloadCache.
    /// </summary>
    public void CachedAssetBundles(Action OnCacheComplete = null)
    {
        hasErrorDownloadingObjects = false;

        if (OnCacheComplete != null)
        {
            OnFinishedDownloadCache = OnCacheComplete;
        }

        try
        {
            StartCoroutine(RunCatchingErrors(DownloadAllThumbnails()));
        }
        catch (System.Exception)
        {

            NotificationController.ShowWithInfoIcon("Error Download!", 4f);
        }
    }

    /// <summary>
    /// Steps nested enumerators by hand on a stack so that an exception thrown anywhere inside them
    /// is caught here. Yielded IEnumerators are pushed and run in place, and any other yield value
    /// is passed on to Unity. On the first exception it sets hasErrorDownloadingObjects, shows a
    /// notice, raises the cache callback and stops.
    /// </summary>
    private IEnumerator RunCatchingErrors(IEnumerator routine)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            object current = null;
            bool failed = false;
            bool finished = false;
            try
            {
                if (!stack.Peek().MoveNext()) finished = true;
                else current = stack.Peek().Current;
            }
            catch (System.Exception)
            {
                failed = true;
            }

            if (failed)
            {
                hasErrorDownloadingObjects = true;
                NotificationController.ShowWithInfoIcon("Error Download!", 4f);
                if (OnFinishedDownloadCache != null) OnFinishedDownloadCache();
                yield break;
            }

            if (finished) stack.Pop();
            else if (current is IEnumerator) stack.Push((IEnumerator)current);
            else yield return current;
        }
    }

    private IEnumerator DonwloadObjectsCache()
    {
        var cc = CameraController.self;

        // Downloads run one at a time, each waited on before the next starts.
        var sortedDictionary = ObjectIdMap.objectIDMap;
        int version = 7;

        foreach (var data in sortedDictionary)
        {
            AssetDownloadData dlData = new AssetDownloadData(data.Value.url);
            var sharedInfo = ObjectIdMap.FindByURL(dlData.url);

            // An entry already queued on the controller only costs one extra frame of waiting
            // here.
            if (cc.downloadQueue.Any(x => x.url == dlData.url))
            {
                yield return null;
            }

            // Without shared info, version keeps the previous entry's value; a negative version
            // falls back to 7.
            if (sharedInfo != null) version = sharedInfo.version;
            if (version < 0) version = 7;

            yield return StartCoroutine(cc.DownloadAssetBundle<UnityEngine.Object>(dlData, version));

        }

        if (OnFinishedDownloadCache != null) OnFinishedDownloadCache();

        // Progress counters are reset after each bulk run.
        downloadObjectCount = 0;
        progress = 0f;
        maxDownloadCount = 0f;
    }

    private IEnumerator DownloadAllThumbnails()
    {
        var cc = CameraController.self;
        // Waits until the controller reports that object IDs have loaded, since the map sizes the
        // progress total.
        while (!cc.isFinishLoadinObjectIDs)
        {
            yield return null;
        }
        int version = 0;

        var dictionary = tabItems;

        // The two fixed opening tabs are last and have no thumbnail bundle, e.g. 5 tabs give 3
        // folders and with 40 mapped objects maxDownloadCount is 43; fewer than two tabs runs no
        // iterations.
        int tabItemCount = tabItems.Count - (2); //remove default two folders
        maxDownloadCount = ObjectIdMap.objectIDMap.Count + (tabItemCount);

        for (int i = 0; i < tabItemCount; i++)
        {
            var item = dictionary[i];
            currentContentIconType = item.type;
            // Each folder's icons start from an empty list so they are cached under their own
            // type.
            contentIcons.Clear();

            string folderName = item.name.ToLower();
            // Yielding the enumerator lets RunCatchingErrors step into it and catch its
            // exceptions.
            yield return (DownloadThumbnailBundle(folderName, version, true));

        }

        try
        {
            StartCoroutine(DonwloadObjectsCache());
        }
        catch (System.Exception)
        {
            NotificationController.ShowWithInfoIcon("Error Download!", 4f);
        }
    }

    private void ShowProgress()
    {
        downloadObjectCount++;
        // Percent of maxDownloadCount done, e.g. 10 of 43 gives about 23.3.
        progress = (downloadObjectCount / maxDownloadCount) * 100f;
        PopupUtility.ShowProgressLoader(progress);
    }
}
