using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

// This class tracks materials by their "Id", which is normally the material's name, e.g. "Bricks 1" 
// A BasicMaterial may have one or more variants, with different colors and emission.
// Each BasicMaterial has at least one variant, called the default/first variant.  The default material's name is also the Id
// There are two ways to get BasicMaterials and their variants, BasicMaterial.Find() and BasicMaterial.FindOrAdd() 
// BasicMaterial.BuildList() loads all materials listed in a file
public class BasicMaterial {
	private static List<BasicMaterial> materials = new List<BasicMaterial>();
	private static Dictionary<string, string> materialNameMap; // Ugh. Some materials changed names and create problems
	
	// Each BasicMaterial may have one or more variants
	private List<MaterialVariant> variants;

	public string id => variants[0].id;
	
	private BasicMaterial(Material material) {
		variants = new List<MaterialVariant>();
		variants.Add(new MaterialVariant(material));
		materials.Add(this);
	}
	
	public static MaterialVariant GetDefault() {
		if (materials.Count == 0)
			return null;
		return materials[0].variants[0];
	}
	
	public MaterialVariant GetFirstVariant() {
		return variants[0];
	}
	
	public static MaterialVariant FindOrAdd(Material material) {
		MaterialVariant mv = Find(material);
		if (mv != null) {
			return mv;
		}
		BasicMaterial newBM = new BasicMaterial(material);
		return newBM.Find(material.color, Utils.GetEmission(material));
	}
	
	public static MaterialVariant Find(Material material) {
		for (int i = 0; i < materials.Count; ++i) {
			if (Utils.CompareMaterialProperties(materials[i].variants[0].material, material, true)) {
				return materials[i].Find(material.color, Utils.GetEmission(material));
			}
		}
		return null;
	}
	
	public static BasicMaterial Find(string _id, bool recursing = false) {
		for (int i = 0; i < materials.Count; ++i) {
			if (materials[i].id == _id) {
				return materials[i];
			}
		}
		if (materialNameMap == null) {
			return null;
		}
		string newName;
		if (!recursing && materialNameMap.TryGetValue(_id, out newName) == true) {
			return Find(newName, true);
		}
		Utils.LogError("BasicMaterial.Find(): Couldn't find " + _id);

		return null;
	}
	
	public static MaterialVariant Find(string _id, Color32 color, Color32 emission, float customProperty = 0) {
		BasicMaterial bm = Find(_id);
		if (bm != null)
			return bm.Find(color, emission, customProperty);
		return null;
	}

	public static MaterialVariant Find(string _id, Color32 color) {
		return Find(_id, color, Color.black, 0);
	}

	public MaterialVariant Find(Color32 color, Color32 emission, float customProperty = 0) {
		for (int i = 0; i < variants.Count; ++i) {
			if (variants[i].Matches(color, emission, customProperty)) {
				return variants[i];
			}
		}

		MaterialVariant newV = new MaterialVariant(variants[0].material, color, emission);
		newV.customProperty = customProperty;
		variants.Add(newV);
		return newV;
	}
	
	public MaterialVariant Find(Color32 color) {
		return Find(color, Color.black);
	}
	
// FindBestMatch() determines the best variant for the given parameters.  
// As you go through the list of materials in sequence, appraise how well the material files match up with the target
// The score is a measure of the likelihood that this is the material we're looking for.  numeric larger numbers are better matches
// This also means that lower material IDs are preferred in case of ties.  In particular, "tag files" listing several different but similar
// material IDs will favor the first one listed, which might not be the one you want.
// If some materials are generally preferred over others, move them to earlier tag files or positions within the file
	public static MaterialVariant FindBestMatch(Color32 color, string texName, string bumpName, float metallic, float glossiness) {
		int bestMat = -1;
		int bestScore = -1;
		for (int i = 0; i < materials.Count; ++i) {
			BasicMaterial bm = materials[i];
			if (bm == null) {
				continue;
			}
			Material material = bm.variants[0].material;
			if (material == null) {
				continue;
			}
			int score = 0;
			string name = null;
			if (material.HasProperty("_MainTex") && material.mainTexture != null) {
				name = material.mainTexture.name;
			}
			if (string.IsNullOrEmpty(name) == string.IsNullOrEmpty(texName)) {
				if (string.IsNullOrEmpty(name) || name == texName) {
					score += 256;
				}
			}
			name = null;
			if (material.HasProperty("_BumpMap") && material.GetTexture("_BumpMap") != null) {
				name = material.GetTexture("_BumpMap").name;
			}
			if (string.IsNullOrEmpty(name) == string.IsNullOrEmpty(bumpName)) {
				if (string.IsNullOrEmpty(name) || name == bumpName) {
					score += 128;
				}
			}
			float f = 0;
			if (material.HasProperty("_Metallic")) {
				f = material.GetFloat("_Metallic");
			}
			if (f == metallic) {
				score += 32;
			}
			f = 0;
			if (material.HasProperty("_Glossiness")) {
				f = material.GetFloat("_Glossiness");
			}
			if (f == glossiness) {
				score += 16;
			}
			if (score > bestScore) {
				bestScore = score;
				bestMat = i;
			}
		}
		if (bestMat >= 0) {
			return materials[bestMat].Find(color);
		}
		return null;
	}
	
	// Each line of a tag file names a material, e.g. "Bricks 1"
	// A "TAG: Brick" line means all following materials are loaded from "Materials/Bricks/"
		
public static void BuildList(StreamReader reader) {
	if (materialNameMap == null) {
		materialNameMap = new Dictionary<string, string>();
		materialNameMap.Add("2 - Pine", "Floor boards 2");
		materialNameMap.Add("3 - Oak", "Floor boards 1");
		materialNameMap.Add("Parquet 1", "Parquet");		
	}
	string line;
	string tag = "";
	while ((line = reader.ReadLine()) != null) {
		int i = Utils.SkipSpace(line);
		if (i >= line.Length) {
			continue;
		}
		if (i + 4 <= line.Length && line.Substring(i, 4).ToUpper() == "TAG:") {
			i = Utils.SkipSpace(line, i + 4);
			tag = line.Substring(i).Trim();
			continue;
		}
		string matName = line.Trim();
		matName = tag + "s/" + matName;
		matName = "Materials/" + matName;
		Material material = Resources.Load<Material>(matName).GetSafeMaterial();
		if (material != null) {
			FindOrAdd(material);
		} else {
			Utils.LogError("BuildList: Couldn't find material " + matName);
		}
	}
}

public static void BuildList(string fileContents) {
	using (StreamReader stream = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(fileContents)))) {
		BuildList(stream);
	}
}

public static void BuildListFromAsset(string assetPath) {
	TextAsset textAsset = Resources.Load(assetPath) as TextAsset;
	BuildList(textAsset.text);
}
	
public static bool CheckSharedMaterial(GameObject obj) {
	MaterialReference matRef = CameraController.GetMaterialReference(obj);
	if (matRef != null) {
		Door door = null;
		
		if (obj.CompareTag("Door")) {
			door = CameraController.GetMainObject(obj).GetComponent<Door>();
			if (door.IsPanelGeom(obj) == false) {
				return false;
			}
		}
		
		Renderer renderer = obj.GetComponent<Renderer>();
		
		if (renderer == null) {
			Utils.Log(Utils.GetObjectPath(obj) + ": No renderer");
			return false;
		}
		if (renderer.sharedMaterials.Length != 1 && door == null) {
			Utils.Log(Utils.GetObjectPath(obj) + ": renderer.materials[" + renderer.sharedMaterials.Length + "] != 1");
			return false;
		}

		for (int i = 0; i < materials.Count; ++i) {
			BasicMaterial mat = materials[i];
			for (int j = 0; j < mat.variants.Count; ++j) {
				if (mat.variants[j].material == renderer.sharedMaterials[0]) {
					return true;
				}
			}
		}
		Utils.Log(Utils.GetObjectPath(obj) + ": Not using a shared material, " + matRef.id + " " + matRef.color);
		return false;
	}
	return false;
}

public static void LogList(string title = null) {
	if (title == null) {
		title = "";
	} else {
		title += ": ";
	}
	Utils.Log(title + materials.Count + " basic materials:");
	for (int i = 0; i < materials.Count; ++i) {
		BasicMaterial bm = materials[i];
		string description = " Basic Material '" + bm.id + "', " + bm.variants.Count + " variants";
		if (bm.variants.Count > 0) {
			MaterialVariant mv = bm.variants[0];
			if (mv.material != null && mv.material.mainTexture != null) {
				description += ", " + mv.material.mainTexture.name;
			}
		}
		Utils.Log(description);
		for (int j = 0; j < bm.variants.Count; ++j) {
			MaterialVariant v = bm.variants[j];
			description = "  Variant " + v.color + ", " + v.NumRefs() + " refs";
			if (v.emission != Color.black) {
				description += ", Emission " + v.emission;
			}
			if (v.material == null) {
				description += ", NULL MATERIAL";
			} else if (v.material.mainTexture != null) {
				description += ", " + v.material.mainTexture.name;
			}
			Utils.Log(description);
		}
	}
	
// Now check all objects using the shared materials
	Transform building = CameraController.self.building.transform;
	Transform tr = null;
	while ((tr = Utils.NextInTree(tr, building, true)) != null) {
		CheckSharedMaterial(tr.gameObject);
	}
}
}
