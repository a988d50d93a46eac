/*
 * Styles UI Text objects from a theme sheet downloaded as CSV. Awake builds a YES/NO button popup,
 * indexes the numbered Text children of the header and content panels, hides both panels and
 * starts the download coroutine. Once the rows are parsed into the static TextThemeData,
 * OnExtractedData applies header and content sizes and the quick-tag styles to the popup texts.
 * Sizes must be extracted before quick tags, because a quick tag's size is resolved by looking up
 * a size key. The GUI buttons switch which panel is visible and rerun the download to reload the
 * theme.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;

public class TextGuidelineTest : MonoBehaviour
{
    /// <summary>
    /// One parsed quick-tag style; size stays -1 until ExtractTextData sets it, and an unmatched
    /// size becomes 0.
    /// </summary>
    class TextData
    {
        public int size = -1;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public string fontName;
    }
    class TextThemeData
    {
        public Dictionary<string, int> headerSizes = new Dictionary<string, int>();
        public Dictionary<string, int> contentSizes = new Dictionary<string, int>();
        public Dictionary<string, TextData> quickTags = new Dictionary<string, TextData>();
    }

    Dictionary<string, Text> headerTexts;
    Dictionary<string, Text> contentTexts;

    [SerializeField] ButtonOptionView popupButtons;
    [SerializeField] Text popupHeaderText;
    [SerializeField] Text popupBodyText;

    [SerializeField] RectTransform headerPanel;
    [SerializeField] RectTransform contentPanel;
    /// <summary>
    /// Static, so it is shared by all instances and replaced whole on each download; it is null
    /// until the first download finishes.
    /// </summary>
    static TextThemeData textThemeData;

    void Awake()
    {
        //Setting up popup
        {
            List<ButtonOptionView.OptionData> options = new List<ButtonOptionView.OptionData>();
            ButtonOptionView.OptionData data = new ButtonOptionView.OptionData();
            data.label = "YES";
            options.Add(data);
            data = new ButtonOptionView.OptionData();
            data.label = "NO";
            options.Add(data);
            popupButtons.AddOptions(options);
            popupButtons.Show();
        }

        // Indexing runs before the panels are deactivated below, because GetComponentsInChildren
        // without includeInactive skips inactive objects.
        ExtractTextObjects(headerPanel, out headerTexts, "h");
        ExtractTextObjects(contentPanel, out contentTexts, "c");

        headerPanel.gameObject.SetActive(false);
        contentPanel.gameObject.SetActive(false);
        StartCoroutine(ApplyTextAttributes(OnExtractedData));
    }

    void OnExtractedData()
    {
        // Needs textThemeData filled; the quick-tag indexers below throw KeyNotFoundException if
        // the sheet lacks popup-header, popup-body or popup-buttons.
        ApplySizes(textThemeData.headerSizes, headerTexts);
        ApplySizes(textThemeData.contentSizes, contentTexts);

        popupHeaderText.text = "Lorem ipsum";
        ApplyTextDataOnTextObject(textThemeData.quickTags["popup-header"], popupHeaderText);

        popupBodyText.text = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent accumsan egestas mi, non ultricies tortor";
        ApplyTextDataOnTextObject(textThemeData.quickTags["popup-body"], popupBodyText);

        foreach(ButtonOptionView.ButtonItemInstance m in popupButtons.createdItems)
        {
            ApplyTextDataOnTextObject(textThemeData.quickTags["popup-buttons"], m.text);
        }
    }

    static IEnumerator ApplyTextAttributes(Action onFinish)
    {
        Debug.Log("Downloading Sheet!");
        string sheetDownloadLink = "https://docs.google.com/spreadsheets/u/0/d/SPREADSHEET_ID/export?format=csv&id=SPREADSHEET_ID&gid=0";
        WWW downloaderWWW = new WWW(sheetDownloadLink);
        yield return downloaderWWW;

        // On a failed download onFinish is not called, so the texts keep whatever styling they
        // had.
        if (!string.IsNullOrEmpty(downloaderWWW.error))
        {
            Debug.LogError("Sheet download failed: " + downloaderWWW.error);
            yield break;
        }

        string textValue = System.Text.Encoding.UTF8.GetString(downloaderWWW.bytes);
        Debug.Log(textValue);

        // Each row is a dictionary keyed by column header; the code below relies on the ID and
        // VALUE columns.
        List<Dictionary<string, object>> data = CSVReader.Read(textValue);

        textThemeData = new TextThemeData();

        // Header and content sizes come first because ExtractQuickTags resolves each tag's size
        // from them.
        ExtractSizes(out textThemeData.headerSizes, data, "h", 6);
        ExtractSizes(out textThemeData.contentSizes, data, "c", 6);
        ExtractQuickTags(out textThemeData.quickTags, data);
        onFinish();
    }

    static void ApplyPrimaryTextData(Text textObject)
    {
        if (textThemeData.quickTags.ContainsKey("primary-font"))
            FontHelper.ApplyFont(textThemeData.quickTags["primary-font"].fontName, textObject);
    }

    /// <summary>
    /// The font comes from the primary-font quick tag when present, not from textData.fontName;
    /// size, style and alignment come from textData.
    /// </summary>
    static void ApplyTextDataOnTextObject(TextData textData, Text textUI)
    {
        ApplyPrimaryTextData(textUI);
        textUI.fontSize = textData.size;
        textUI.fontStyle = textData.fontStyle;
        textUI.alignment = textData.alignment;
    }

    /// <summary>
    /// Only keys that have a matching Text are applied, and each such Text also shows its own key,
    /// for example h3, so the sample reads as its size label.
    /// </summary>
    static void ApplySizes(Dictionary<string, int> sizes, Dictionary<string, Text> texts)
    {
        foreach (KeyValuePair<string, int> pair in sizes)
        {
            if (texts.ContainsKey(pair.Key))
            {
                Debug.Log("Applied Sizes: " + pair.Key);
                texts[pair.Key].fontSize = pair.Value;
                texts[pair.Key].text = pair.Key;
            }
        }
    }

    static void ExtractQuickTags(out Dictionary<string, TextData> textDataset, List<Dictionary<string, object>> csvData)
    {
        textDataset = new Dictionary<string, TextData>();
        // Rows whose ID contains # are section markers: a marker containing QUICK_TAG turns
        // tagging on, any other marker turns it off, and only non-marker rows read while it is on
        // become styles. Dictionary.Add throws on a repeated ID.
        bool isTagging = false;

        foreach (Dictionary<string, object> data in csvData)
        {
            if (data["ID"] != null)
            {
                string dataIDString = data["ID"] as string;

                if (dataIDString.Contains("#"))
                {
                    isTagging = dataIDString.Contains("QUICK_TAG");
                }
                else
                {
                    if (isTagging)
                    {
                        ExtractTextData(out TextData textData, data["VALUE"] as string);
                        textDataset.Add(dataIDString, textData);
                        Debug.Log("TEXT_DATA: " + dataIDString + " : " + textData.fontName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: VALUE h2-b-i-ac-fn(Body) splits into h2, b, i, ac and fn(Body), giving the size
    /// stored for h2, font name Body, MiddleCenter and BoldAndItalic.
    /// </summary>
    static void ExtractTextData(out TextData textData, string csvString)
    {
        textData = new TextData();
        string[] tagStrings = csvString.Split('-');

        textData.size = FindInitialSize(tagStrings);
        textData.fontName = FindFontName(tagStrings);
        textData.alignment = FindAlignment(tagStrings);

        bool isBold = HasTag("b", tagStrings);
        bool isItalic = HasTag("i", tagStrings);
        textData.fontStyle = (isItalic && isBold) ? FontStyle.BoldAndItalic : (isBold ? FontStyle.Bold : (isItalic ? FontStyle.Italic : FontStyle.Normal));
    }

    /// <summary>
    /// Tags must match exactly, so b does not match bold.
    /// </summary>
    static bool HasTag(string tag, string[] tags)
    {
        foreach (string t in tags)
            if (tag == t)
                return true;

        return false;
    }

    /// <summary>
    /// When several alignment tags appear, ac wins over ar and ar wins over al; with none,
    /// MiddleLeft is used.
    /// </summary>
    static TextAnchor FindAlignment(string[] tagStrings)
    {
        if (HasTag("ac", tagStrings))
            return TextAnchor.MiddleCenter;
        else if (HasTag("ar", tagStrings))
            return TextAnchor.MiddleRight;
        else if (HasTag("al", tagStrings))
            return TextAnchor.MiddleLeft;

        return TextAnchor.MiddleLeft;
    }

    /// <summary>
    /// Takes the text between the first ( and the next ) of the first tag containing fn(; returns
    /// an empty name when no tag has one.
    /// </summary>
    static string FindFontName(string[] tags)
    {
        foreach (string tag in tags)
            if (tag.Contains("fn("))
                return tag.Split(new char[] { '(', ')' })[1];
        return "";
    }

    /// <summary>
    /// Tags are checked in order, and each is tried against header sizes before content sizes, so
    /// the first tag naming any size key decides; the result is 0 when none does.
    /// </summary>
    static int FindInitialSize(string[] tags)
    {
        foreach (string tag in tags)
        {
            foreach (KeyValuePair<string, int> sizePair in textThemeData.headerSizes)
                if (sizePair.Key == tag)
                    return sizePair.Value;
            foreach (KeyValuePair<string, int> sizePair in textThemeData.contentSizes)
                if (sizePair.Key == tag)
                    return sizePair.Value;
        }

        return 0;
    }

    /// <summary>
    /// Size 1 is the base and the others are percentages of it. Example: with h1 at 40 and h4 at
    /// 75, h4 becomes (int)(40 * 0.75) = 30. The unboxing casts need each VALUE to be a boxed int.
    /// </summary>
    static void ExtractSizes(out Dictionary<string, int> sizes, List<Dictionary<string, object>> data, string prefix, int count)
    {
        int initialValue = (int)GetValue(data, prefix + 1.ToString());
        sizes = new Dictionary<string, int>();
        for (int a = 0; a < count; a++)
        {
            string sizeKeyRef = prefix + (a + 1).ToString();
            int sizeValue = (int)GetValue(data, sizeKeyRef);
            sizes[sizeKeyRef] = a == 0 ? initialValue : (int)(initialValue * (sizeValue / 100f));
        }
    }

    /// <summary>
    /// Matches by substring and returns the first row found, so an ID such as h10 also matches key
    /// h1 and row order decides which wins; returns null when nothing matches.
    /// </summary>
    static object GetValue(List<Dictionary<string, object>> source, string key)
    {
        foreach (Dictionary<string, object> data in source)
            if(data["ID"] != null)
                if ((data["ID"] as string).Contains(key))
                    return data["VALUE"];
        return null;
    }

    /// <summary>
    /// The a-th Text found gets key prefix plus a+1 and is kept only if its name contains that key,
    /// so hierarchy order must follow the numbering; for example, the second Text is kept only if
    /// its name contains h2.
    /// </summary>
    static void ExtractTextObjects(RectTransform rectHeader, out Dictionary<string, Text> textDic, string prefix)
    {
        textDic = new Dictionary<string, Text>();
        var texts = rectHeader.GetComponentsInChildren<Text>();
        for (int a = 0; a < texts.Length; a++)
        {
            Text text = texts[a];
            string key = prefix + (a + 1).ToString();
            if (text.name.Contains(key))
                textDic.Add(key, text);
        }

    }

    private void OnGUI()
    {
        if (GUILayout.Button("Header Texts"))
        {
            headerPanel.gameObject.SetActive(true);
            contentPanel.gameObject.SetActive(false);
        }

        if (GUILayout.Button("Content Texts"))
        {
            headerPanel.gameObject.SetActive(false);
            contentPanel.gameObject.SetActive(true);
        }
        if (GUILayout.Button("Refresh"))
        {
            // Restarting the coroutine downloads the sheet again and replaces textThemeData before
            // the styles are reapplied.
            StartCoroutine(ApplyTextAttributes(OnExtractedData));
        }
    }
}
