/*
 * Shows one layer as a row with a name, a total area label and a selection toggle, and holds the
 * area rows placed under it. Its toggle's change event is exposed so the owner can react to a
 * layer being selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Walkthrough2D.AreaModule;

/// <summary>
/// View for handling Area Group buildings (i.e. Building)
/// Stores AreaEntryViews which are bunch of buildings belonging to a group
/// </summary>
public class LayerEntryView : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI label;
    [SerializeField] TextMeshProUGUI area;
    public Toggle toggle;
    [SerializeField] Transform contentHolder;

    public LayerGroup layer { get; private set; }

    /// <summary>
    /// Passing false keeps the area row's local layout values instead of keeping its world position
    /// under the new parent.
    /// </summary>
    public void AddChildArea(AreaEntryView areaView)
    {
        areaView.transform.SetParent(contentHolder, false);
    }

    public void RemoveChildArea(AreaEntryView view)
    {
        Destroy(view.gameObject);
    }

    /// <summary>
    /// Exposes the toggle's own event, so listeners added here fire on every toggle change.
    /// </summary>
    public Toggle.ToggleEvent onToggled
    {
        get
        {
            return toggle.onValueChanged;
        }
    }

    public void SetToggleGroup(ToggleGroup group)
    {
        toggle.group = group;
    }

    public void SetLayer(LayerGroup group)
    {
        layer = group;
    }

    public void SetShownName(string name)
    {
        label.text = name;
    }

    /// <summary>
    /// For example, 3.5 becomes "3.50m²".
    /// </summary>
    public void SetArea(float area, string unit = "m²")
    {
        this.area.text = area.ToString("0.00") + unit;
    }
}
