/*
 * Wraps its own copy of a template Material with a given color and emission, and counts how many
 * MaterialReferences point at it. Its id, color and emission are read back from that copy, so they
 * reflect the Material itself rather than stored fields.
 */
using UnityEngine;

public class MaterialVariant {
	public Material material;
	private int numRefs;
public float customProperty;

public string id => material != null ? material.name : "null"; 

public Color32 color => material != null ? material.color : Color.white;

public Color32 emission => Utils.GetEmission(material);
public bool isHighlighted => emission != Color.black;

public string description => (id != null ? id : "null") + " " + color + (emission != Color.black ? ", emit " + emission : "");			

	// This creates the first variant of a BasicMaterial.
	public MaterialVariant(Material templateMaterial) {
		// customProperty stays 0 for this variant, and Matches compares it exactly.
		material = new Material(templateMaterial);
	}

	public MaterialVariant(Material templateMaterial, Color32 _color, Color32 _emission) {
		Init(templateMaterial, _color, _emission);
	}

	public MaterialVariant(Material templateMaterial, Color32 _color) {
			Init(templateMaterial, _color, Color.black);
	}
	
	private void Init(Material templateMaterial, Color32 _color, Color32 _emission) {
		material = new Material(templateMaterial);
		material.color = _color;
		Utils.SetEmission(material, _emission);
	}
	
	public int NumRefs() {
		return numRefs;
	}
	
	public void AddRef() {
		++numRefs;
	}
	
	public void RemoveRef() {
		--numRefs;
	}

	/// <summary>
	/// All three values must be equal. For example, a variant with black emission does not match a
	/// request with any other emission, so BasicMaterial.Find adds a new variant instead.
	/// </summary>
	public bool Matches(Color32 _color, Color32 _emission, float _customProperty = 0) {
		if (!color.Equals(_color)) {
			return false;
		}
		if (!emission.Equals(_emission)) {
			return false;
		}
		return customProperty == _customProperty;
	}
}
