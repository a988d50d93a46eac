/*
 * Points at one variant of a BasicMaterial and keeps its id, color, emission and custom property
 * beside it, so the variant can be looked up again from those values. Each Set path and
 * UpdateReference keep variant reference counts in step: when the variant changes, the old one
 * loses a ref and the new one gains one. ApplyMaterial then writes the variant's Material into a
 * renderer.
 */
using System;
using UnityEngine;

// This class holds a reference to a single variant of a BasicMaterial.
// Each reference remembers the variant's id, color, and emission
[Serializable]
public class MaterialReference {
	public string id;
	public Color32 color = Color.white;
	public Color32 emission = Color.black;
	public MaterialVariant material;
public float customProperty;

public bool isHighlighted => emission != Color.black; 

public static MaterialReference[] CreateArray(int count) {
	// With no materials loaded this is null and Set returns false. Each element then keeps a null
	// id, white color, black emission and no variant.
	MaterialVariant dm = BasicMaterial.GetDefault();
	MaterialReference[] refs = new MaterialReference[count];
	for (int i = 0; i < count; ++i) {
		refs[i] = new MaterialReference();
		refs[i].Set(dm, null);
	}
	return refs;
}

public string description => (id != null ? id : "null") + " " + color + (emission != Color.black ? ", emit " + emission : "");

public bool Equals(string _id, Color32 _color) {
	return _id == id && _color.Equals(color);
}

public bool Set(string _id, Color32 _color, Color32 _emission, float _customProperty = 0, GameObject obj = null) {
	id = _id;
	color = _color;
	emission = _emission;
	customProperty = _customProperty;
	// BasicMaterial.Find adds a missing color/emission variant to a known material, so this binds
	// unless the id itself is unknown.
	return UpdateReference(obj);
}

public bool Set(string _id, Color32 _color, GameObject obj = null) {
	return Set(_id, _color, Color.black, 0, obj);
}

public bool Set(MaterialVariant mat, GameObject obj = null) {
	if (mat == null)
		return false;
	id = mat.id;
	color = mat.color;
	emission = mat.emission;
	customProperty = mat.customProperty;
	if (material != mat) {
		if (material != null)
			material.RemoveRef();
		mat.AddRef();
	}
	material = mat;
	if (obj != null) {
		ApplyMaterial(obj);
	}
	return true;
}

public bool Set(MaterialReference matRef, GameObject obj = null) {
	if (matRef == null)
		return false;
	return Set(matRef.material, obj);
}

public bool Set(Material mat, GameObject obj = null) {
	if (mat == null)
		return false;

	// This is null when no loaded material's first variant matches mat's properties. Set then
	// returns false and nothing changes.
	MaterialVariant newV = BasicMaterial.Find(mat);

	return Set(newV, obj);
}

public void SetEmission(Color32 _emission, GameObject obj = null) {
	if (_emission.Equals(emission))
		return;

	emission = _emission;
	UpdateReference(obj);
}

public void RemoveRef() {
	if (material != null) {
		material.RemoveRef();
		material = null;
	}
}
    
public bool UpdateReference(GameObject obj = null) {
	// If it already points at a variant matching every stored value, it keeps that variant and
	// leaves the ref count alone.
	if (material != null && material.id == id && material.Matches(color, emission, customProperty)) {
		return true;
	}
		
	MaterialVariant v = Find();
			
	if (v == null || v == material) {
		return false;
	}

	if (material != null) {
		material.RemoveRef();
	}
	material = v;
	v.AddRef();

	if (obj != null) {
		ApplyMaterial(obj);
	}
			
	return true;
}

public MaterialVariant Find() {
	return BasicMaterial.Find(id, color, emission, customProperty);
}

public Material GetMaterial()
{
	if (material == null) return null;

	return material.material;
}

public void ApplyMaterial (Renderer renderer, int materialIndex = 0) {
	if (renderer == null)
		return;
		
	// sharedMaterials returns a copy of the array, so the change takes effect only when the array
	// is assigned back.
	Material[] mats = renderer.sharedMaterials;
	if (materialIndex < 0 || materialIndex >= mats.Length)
		return;
	
	Material newMat = GetMaterial();
	if (newMat != null && mats[materialIndex] != newMat) {
		mats[materialIndex] = newMat;
		renderer.sharedMaterials = mats;
	}
}

public void ApplyMaterial (GameObject obj, int materialIndex = 0) {
	if (obj == null)
		return;
	Renderer r = obj.GetComponent<Renderer>();
	ApplyMaterial(r, materialIndex);
}
}
