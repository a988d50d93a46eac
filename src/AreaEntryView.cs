/*
 * Displays one area group as a row in the side bar, with a name label, an area label formatted to
 * two decimals, a selection toggle, an edit button and a colour swatch that holds its own copy of
 * the group's material.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Walkthrough2D.AreaModule;

//
// Custom View for individual entry in Area / Scroll content panel
//
public class AreaEntryView : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI nameLabel;
	[SerializeField]
	private TextMeshProUGUI areaLabel;
	public APEXButton editButton;
	public Toggle toggle;
	public Image swatch;

	public AreaGroup group { get; private set; }

	public string GetShownName()
	{
		return nameLabel.text;
	}

	public void SetToggleGroup(ToggleGroup group)
	{
		toggle.group = group;
	}

	public void SetAreaGroup(AreaGroup group)
	{
		this.group = group;
	}

	public void SetShownName(string name)
	{
		nameLabel.text = name;
	}

	public void SetArea(float area, string unit = "m²")
	{
		areaLabel.text = area.ToString("0.00") + unit;
	}

	/// <summary>
	/// Each entry owns a private copy of its material, so the old copy is destroyed first unless it
	/// is the shared UI default; passing null destroys the copy and leaves the swatch on the
	/// default.
	/// </summary>
	public void SetMaterial(Material material)
	{
		if (swatch.material != null && swatch.material != Graphic.defaultGraphicMaterial)
		{
			Destroy(swatch.material);
		}

		if (material != null)
		{
			material = Instantiate(material) as Material;
		}

		swatch.material = material;
	}
}
