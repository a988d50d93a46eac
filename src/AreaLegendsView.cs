using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manager for handling the legends by the 2D walkthrough drawing
/// </summary>
public class AreaLegendsView : MonoBehaviour
{
    /// <summary>
    /// Both entries are assigned in the inspector, and each setter below uses its entry without a
    /// null check.
    /// </summary>
    [SerializeField] private EntryView lowCeiling;
    [SerializeField] private EntryView unusableSpace;

    public void EnableLowCeiling(bool state)
    {
        lowCeiling.SetActive(state);
    }

    public void SetLowCeilingColor(Color color)
    {
        lowCeiling.SetColor(color);
    }

    public void EnableUnusableSpace(bool state)
    {
        unusableSpace.SetActive(state);
    }

    public void SetUnusableColor(Color color)
    {
        unusableSpace.SetColor(color);
    }

    /// <summary>
    /// A Single Entry manager for handling individual legend entries
    /// </summary>
    [System.Serializable]
    private class EntryView
    {
        public GameObject entry;
        public Image legendColor;

        /// <summary>
        /// Toggles the whole legend row, so the swatch and its text appear and hide together.
        /// </summary>
        internal void SetActive(bool state)
        {
            entry.SetActive(state);
        }

        /// <summary>
        /// Only recolours the swatch image; the row's active state is unchanged.
        /// </summary>
        internal void SetColor(Color color)
        {
            legendColor.color = color;
        }
    }    
}
