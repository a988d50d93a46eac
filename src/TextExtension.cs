/*
 * A Text component that can shorten its string with "..." to fit a holder RectTransform. SetText
 * records the full string in originalText and, given a holder, shows the result of TruncateText.
 * The text setter records the new string the same way but never truncates.
 */
using UnityEngine.UI;
using UnityEngine;

public class TextExtension : Text
{
    public string truncatedText = string.Empty;
    public string originalText = string.Empty;

    public string TruncateText(RectTransform holder)
    {
        if (holder == null)
        {
            return null;
        }

        // LayoutElement is for SEED column layout control only thus should never be null
        LayoutElement le = holder.GetComponent<LayoutElement>();

        truncatedText = originalText;
        float width = holder.rect.width;

        // A width of zero or less falls back to the LayoutElement's preferred width.
        if (width <= 0) width = le.preferredWidth;

        // Longer prefixes are measured one char at a time. The first prefix within 60 units of the
        // width is cut by 3 chars and "..." is added. With width 200 and a 12-char prefix
        // measuring 145, the gap is 55, so 9 chars plus "..." remain. If no prefix gets that
        // close, the full text is returned.
        for (int i = 1; i < originalText.Length; i++)
        {
            base.text = truncatedText.Substring(0, i);
            if (width - preferredWidth <= 60)
            {
                int subLength = Mathf.Max(i - 3, 0);
                truncatedText = truncatedText.Substring(0, subLength) + "...";
                break;
            }
        }

        return truncatedText;
    }

    public void SetText(string name, RectTransform nameHolder = null)
    {
        base.text = name;
        // originalText is read back from base.text, so it holds whatever the component now shows
        // for the new name.
        originalText = base.text;   // new name may come anytime

        if (nameHolder == null) return;
        base.text = TruncateText(nameHolder);
    }

    public override string text
    {
        get
        {
            return base.text;
        }

        set
        {
            // SetText is called without a holder, so assigning text only stores originalText and
            // shows the full string.
            base.text = value;
            SetText(value);
        }
    }

    void start()
    {
        originalText = text;
        truncatedText = text;
    }

    void Update()
    {
    }

}
