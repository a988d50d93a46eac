/*
 * Builds theme objects from CSV text taken from a bundled resource, a theme server or a
 * spreadsheet export, all through GenerateThemeFromCSV. CreateFromCSV turns the rows into a tree
 * of group nodes holding string entries, and OnInitialize attaches a parsed colour node to each
 * entry in eight named sections. The two network paths run as coroutines on a caller-supplied
 * MonoBehaviour, then fetch the images listed under the resources group before reporting a
 * Response through the caller's callback. The bundled path is synchronous and downloads no images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Utility class for generating and maintaining theme classes from CSV sheet. This CSV sheet can be either in Resource folder, on the theme server or grab from Google.
/// </summary>
public class CSVTheme : ThemeReference
{
    private DataNode rootNode;

    /// <summary>
    /// Returns at once; the coroutine reports success or failure later through request.isFinished.
    /// </summary>
    public static void RequestFromServer(Request request)
    {
        request.monodownloader.StartCoroutine(DownloadTheme(request));
    }

    /// <summary>
    /// Read 2 CSVs from URL (The Google spreadsheet URL that has the URL(s) to the 2 CSVs).
    /// URL1 is the CSV storing the key of the theme, and its associated URL. URL pairs are stored with key ("ID") and value ("URL") columns. 
    /// URL2 is the URL of the target (by ID) theme CSV. The URL2 will be filled with google sheet CSV URL.
    /// This method pull the data from URL1 -> extract URL2, then start going download the CSV from URL2 -> String CSV. GenerateThemeFromCSV will read the CSV string.
    /// </summary>
    public static void RequestFromGoogleSheet(MonoBehaviour downloader, Action<CSVTheme.Response> isFinished)
    {
        downloader.StartCoroutine(DownloadGoogleSheet(isFinished, downloader));
    }

    /// <summary>
    /// Return a CSVTheme class from csvString.
    /// csvString need to be in the form of ID, KEY, VALUE columns.
    /// </summary>
    private static CSVTheme GenerateThemeFromCSV(string csvStr) 
    {
        // rootNode is assigned before Init is called, because OnInitialize looks up each section
        // in rootNode.
        CSVTheme csv = new CSVTheme();
        csv.rootNode = CreateFromCSV(csvStr);
        csv.rootColorNode = csv.rootNode;
        csv.Init();

        return csv;
    }

    private static CSVTheme.Response GenerateFailedResponse(string message)
    {
        return new CSVTheme.Response
        {
            isSuccess = false,
            message = message,
            result = null
        };
    }

    /// <summary>
    /// Downloading Theme from Google Sheet
    /// </summary>
    private static IEnumerator DownloadGoogleSheet(Action<Response> isFinished, MonoBehaviour downloader)
    {
        // Lookup sheet: row 0's ID names the wanted theme, and later rows pair an ID with the URL
        // of that theme's CSV.
        string downloadThemeURL = "https://docs.google.com/spreadsheets/d/YOUR_SHEET_ID/export?format=csv&id=YOUR_SHEET_ID&gid=0";
        string themeURL = "";

        WWW downloaderWWW = new WWW(downloadThemeURL);
        yield return downloaderWWW;

        Response response = new Response();
        try
        {
            List<Dictionary<string, object>> googleSheetReader = CSVReader.Read(Encoding.UTF8.GetString(downloaderWWW.bytes));
            string checkThemeName = googleSheetReader[0]["ID"] as string;
            // Starts at row 1 because row 0 holds the name being searched for; if several rows
            // match, the last one wins.
            for (int i = 1; i < googleSheetReader.Count; i++)
            {
                if (googleSheetReader[i]["ID"] as string == checkThemeName)
                {
                    themeURL = googleSheetReader[i]["URL"] as string;
                }
            }
            Debug.Log($"{checkThemeName} : {themeURL}");
        }
        catch (Exception e)
        {
            // Any failure reading the lookup sheet ends the coroutine here, so the theme CSV is
            // never requested.
            isFinished(GenerateFailedResponse($"Error on Downloader Sheet: {e.Message}"));
            yield break;
        }
        
        if(themeURL.Length > 0)
        {
            WWW themeCSV = new WWW(themeURL);
            yield return themeCSV;

            string csvTheme = Encoding.UTF8.GetString(themeCSV.bytes);
            try
            {
                // Filled before the resource download, and the lambda captures this Response, so
                // the callback receives it once all images are handled.
                response.message = "Request Success!";
                response.isSuccess = true;
                response.result = GenerateThemeFromCSV(csvTheme);
                DownloadThemeResources(response.result, downloader, () => { isFinished(response); });
            }
            catch (Exception e)
            {
                isFinished(GenerateFailedResponse($"Error on Target Google Sheet: {e.Message}"));
            }
        }
        else
        {
            isFinished(GenerateFailedResponse("Error on Downloader Sheet: theme URL not found"));
        }
    }

    public static CSVTheme RequestFromResources()
    {
        // Synchronous, with no image download, so sprite children are not added on this path.
        CSVTheme defaultTheme = GenerateThemeFromCSV(Resources.Load<TextAsset>("default-theme").text);
        Debug.Log(DataNode.PrintTree(defaultTheme.rootNode));
        return defaultTheme;
    }

    /// <summary>
    /// Builds a two-level tree: rows whose ID contains '#' open a group named by the ID with '#'
    /// trimmed from both ends, and later rows become key/value StringNodes under the latest group.
    /// For example, ID "#main" then ID "1", KEY "bg", VALUE "#FFFFFF" gives root &gt; main &gt; bg.
    /// </summary>
    private static DataNode CreateFromCSV(string csv)
    {
        List<Dictionary<string, object>> csvReader = CSVReader.Read(csv);

        var root = DataNode.Create("root");
        DataNode currentParent = null;

        for (var i = 0; i < csvReader.Count; i++)
        {
            string id = csvReader[i]["ID"] as string;

            // Rows with an empty ID are skipped, so blank spacer rows do not break grouping.
            if(id.Length > 0)
            {
                if (id.Contains("#"))
                {
                    currentParent = DataNode.Create(id.Trim('#'));
                    root.AddChild(currentParent);
                }
                else
                {
                    var key = csvReader[i]["KEY"] as string;
                    var value = csvReader[i]["VALUE"] as string;

                    var stringNode = StringNode.CreateStringNode(key, value);
                    currentParent.AddChild(stringNode);
                }
            }
        }
        return root;
    }

    private static IEnumerator DownloadTheme(Request request)
    {
        string sceneUrl = GameConstants.GetThemeURL(request.clientName);

        WWW sceneWWW = new WWW(sceneUrl);
        yield return sceneWWW;

        Response response = new Response();
        try
        {
            // The Response is filled only inside the completion callback, after any resource
            // images are downloaded.
            CSVTheme serverTheme = GenerateThemeFromCSV(sceneWWW.text);
            DownloadThemeResources(serverTheme, request.monodownloader, () =>
            {
                response.message = "Request Success!";
                response.isSuccess = true;
                response.result = serverTheme;
                request.isFinished(response);
            });
        }
        catch(Exception e)
        {
            request.isFinished(GenerateFailedResponse(e.Message));
        }
    }

    /// <summary>
    /// Add a ColorNode to each StringNode in the DataNode.
    /// </summary>
    private static void GenerateColors(DataNode datanode)
    {
        // Every child is cast to StringNode, so each entry in the section must be a key/value
        // node.
        foreach (StringNode childNode in datanode.ChildrenEnumberable())
        {
            ColorNode colorNode = null;
            if (childNode.StrValue.Contains("#"))
            {
                // A value with '#' is read as hex with the '#' removed; any other value is read as
                // dash-separated bytes, for example "255-128-0-255" giving Color32(255, 128, 0,
                // 255).
                string strHexValue = childNode.StrValue.Trim('#');
                colorNode = ColorNode.CreateColorNode("color", ColorConverterUtils.HexToColor(strHexValue));
            }
            else
            {
                string[] rgbaSplit = childNode.StrValue.Split('-');

                byte red, green, blue, alpha;

                // A part that fails TryParse leaves its byte at 0, so "abc-0-0-255" yields opaque
                // black.
                byte.TryParse(rgbaSplit[0], out red);
                byte.TryParse(rgbaSplit[1], out green);
                byte.TryParse(rgbaSplit[2], out blue);
                byte.TryParse(rgbaSplit[3], out alpha);

                colorNode = ColorNode.CreateColorNode("color", new Color32(red, green, blue, alpha));
            }

            childNode.AddChild(colorNode);
        }
    }

    /// <summary>
    /// Pairs an image URL with the node that receives the resulting sprite.
    /// </summary>
    private struct ResDownloadRequest
    {
        internal DataNode relatedNode;
        internal string url;
    }

    public struct Request
    {
        public string clientName;
        public MonoBehaviour monodownloader;
        public Action<Response> isFinished;
    }

    public struct Response
    {
        public bool isSuccess;
        public CSVTheme result;
        public string message;
    }

    /// <summary>
    /// Each child of the resources group holds an image URL in its string value. Without that
    /// group, isFinished runs immediately and synchronously.
    /// </summary>
    private static void DownloadThemeResources(CSVTheme csvTheme, MonoBehaviour downloader, Action isFinished)
    {
        if(csvTheme.rootNode.HasChild<DataNode>(RESOURCES_KEY))
        {
            Debug.Log("Start Download!");
            csvTheme.resources = csvTheme.rootNode.FindChild<DataNode>(RESOURCES_KEY);

            // Sized from ChildCount, so it has one slot for each child the loop visits.
            ResDownloadRequest[] resDownloadRequests = new ResDownloadRequest[csvTheme.resources.ChildCount];
            int count = 0;
            foreach (DataNode node in csvTheme.resources.ChildrenEnumberable())
            {
                var request = new ResDownloadRequest();
                request.relatedNode = node;
                request.url = (node as StringNode).StrValue;
                resDownloadRequests[count] = request;
                count++;
            }
            downloader.StartCoroutine(DownloadResources(resDownloadRequests, isFinished));
        }
        else
        {
            isFinished();
        }
    }

    private static IEnumerator DownloadResources(ResDownloadRequest[] requests, Action isFinished)
    {
        // Downloads run one after another, each waiting on the previous request.
        foreach(ResDownloadRequest request in requests)
        {
            WWW res = new WWW(request.url);
            yield return res;
            Debug.Log("FinishDownload Request!");

            // A failed or non-image download is logged and skipped, and the rest of the list still
            // loads.
            if (res.texture != null)
            {
                var rect = new Rect(0, 0, res.texture.width, res.texture.height);
                // Sprite covers the whole texture, with a centred pivot and 1 pixel per unit.
                var sprite = Sprite.Create(res.texture, rect, new Vector2(0.5f, 0.5f), 1f);

                request.relatedNode.AddChild(SpriteNode.CreateSpriteNode("sprite", sprite));
            }
            else
            {
                Utils.Log($"Unable to Download URL: {request.url} from DataNode: {request.relatedNode.key}");
            }
        }

        Debug.Log($"Finished Download");
        // Called once, after every request has finished, whether or not each one succeeded.
        isFinished();
    }

    protected override void OnInitialize()
    {
        selection = rootNode.FindChild<DataNode>(SELECTION_KEY);
        main = rootNode.FindChild<DataNode>(MAIN_KEY);
        minimap = rootNode.FindChild<DataNode>(MINIMAP_KEY);
        roomPhoto = rootNode.FindChild<DataNode>(ROOM_PHOTO_KEY);
        placeObject = rootNode.FindChild<DataNode>(PLACEOBJECT_KEY);
        scrollbar = rootNode.FindChild<DataNode>(SCROLLBAR_KEY);
        selectObject = rootNode.FindChild<DataNode>(SELECT_OBJECT_KEY);
        toolbar = rootNode.FindChild<DataNode>(TOOLBAR_KEY);

        // Every entry in these eight sections gets a "color" child, so each value must be a hex
        // colour or four dash-separated bytes.
        DataNode[] nodes = new DataNode[] {selection, main, minimap, roomPhoto, placeObject, scrollbar, selectObject, toolbar };
        foreach(var n in nodes)
        {
            GenerateColors(n);
        }
    }
}
