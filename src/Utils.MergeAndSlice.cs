using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

public static partial class Utils {
	// Mesh Merging //
	// merge multiple meshes into a single mesh
	public static Mesh MergeMeshes(Mesh[] meshes) {
		// A single mesh is returned as is, not copied, so destroying the result destroys the
		// input.
		if(meshes == null || meshes.Length < 1) return null;
		//if array is length 1, just return that mesh
		if(meshes.Length == 1) return meshes[0];

		int i, j, k;
		// get the vert count and indices (UV sizes) of all meshes combined
		int vertCtTotal = 0;
		int trisIndCtTotal = 0;
		for(i=0; i<meshes.Length; i++){
			vertCtTotal += meshes[i].vertexCount;
			trisIndCtTotal += meshes[i].triangles.Length;
		}
		// create large arrays to store vertex, index, etc data
		Mesh exampleMesh = meshes[0];
		Vector3[] verts = new Vector3[vertCtTotal];
		// only create uv arrays that the first mesh has
		// ONLY WORKS IF ALL MESHES HAVE THE SAME ARRAYS EXISTING
		Vector2[] uvs = null;
		Vector2[] uvs2 = null;
		Vector2[] uvs3 = null;
		Vector2[] uvs4 = null;
		Color[] cos = null;
		Vector3[] norms = null;
		// Attribute arrays are chosen from the first mesh alone. Arrays it lacks are dropped for
		// every mesh, and any later mesh without one it has throws IndexOutOfRangeException in the
		// copy loop.
		if(exampleMesh.uv != null && exampleMesh.uv.Length >= exampleMesh.vertexCount)
			uvs = new Vector2[vertCtTotal];
		if(exampleMesh.uv2 != null && exampleMesh.uv2.Length >= exampleMesh.vertexCount)
			uvs2 = new Vector2[vertCtTotal];
		if(exampleMesh.uv3 != null && exampleMesh.uv3.Length >= exampleMesh.vertexCount)
			uvs3 = new Vector2[vertCtTotal];
		if(exampleMesh.uv4 != null && exampleMesh.uv4.Length >= exampleMesh.vertexCount)
			uvs4 = new Vector2[vertCtTotal];
		if(exampleMesh.colors != null && exampleMesh.colors.Length >= exampleMesh.vertexCount)
			cos = new Color[vertCtTotal];
		if(exampleMesh.normals != null && exampleMesh.normals.Length >= exampleMesh.vertexCount)
			norms = new Vector3[vertCtTotal];
		int[] triInds = new int[trisIndCtTotal];

		// combine the meshes (copy data into new mesh)
		int vertCt = 0;
		int triIndCt = 0;
		int tmpVertCt;
		for(i=0; i<meshes.Length; i++) {
			Mesh mesh = meshes[i];
			tmpVertCt = vertCt;
			for(j=0; j<mesh.vertexCount; j++) {
				verts[vertCt] = mesh.vertices[j];
				if(uvs != null)
					uvs[vertCt] = mesh.uv[j];
				if(uvs2 != null)
					uvs2[vertCt] = mesh.uv2[j];
				if(uvs3 != null)
					uvs3[vertCt] = mesh.uv3[j];
				if(uvs4 != null)
					uvs4[vertCt] = mesh.uv4[j];
				if(cos != null)
					cos[vertCt] = mesh.colors[j];
				if(norms != null)
					norms[vertCt] = mesh.normals[j];
				vertCt++;
			}
			for(j=0; j<mesh.triangles.Length; j++) {
				// Each mesh's indices are shifted by the number of vertices copied before it:
				// after meshes of 4 and 6 vertices, index 0 of the third mesh becomes 10.
				triInds[triIndCt] = tmpVertCt + mesh.triangles[j];
				triIndCt++;
			}
		}
		Mesh combined = new Mesh();
		combined.name = meshes[0].name + "_merged";
		// Vertices are set before triangles because Unity rejects indices beyond the current
		// vertex count.
		combined.vertices = verts;
		combined.uv = uvs;
		combined.uv2 = uvs2;
		combined.uv3 = uvs3;
		combined.uv4 = uvs4;
		combined.colors = cos;
		combined.normals = norms;
		combined.triangles = triInds;
		// combine all the meshes' subsets
		int totalSubsets = 0;
		for(i=0; i<meshes.Length; i++)
			totalSubsets += meshes[i].subMeshCount;
		// Resetting subMeshCount and filling each submesh replaces the flat triangle list set
		// above. Submeshes keep input order, so material arrays must be concatenated in the same
		// order.
		combined.subMeshCount = totalSubsets;
		int subsetInd = 0;
		int addVal = 0;
		for(i=0; i<meshes.Length; i++) {
			Mesh mesh = meshes[i];
			for(j=0; j<mesh.subMeshCount; j++) {
				int[] subsetsTriList = mesh.GetTriangles(j);
				for(k=0; k<subsetsTriList.Length; k++) {
					subsetsTriList[k] += addVal;
				}
				combined.SetTriangles(subsetsTriList, subsetInd++);
			}
			addVal += mesh.vertexCount;
		}
		combined.RecalculateBounds();
		return combined;
	}
	
	// merge meshes in childs (from other gameobjects) into a single gameobject
	public static GameObject MergeMeshes(GameObject[] objs) {
		// A single object is returned itself, with no new object and no collider.
		if(objs == null || objs.Length < 1) return null;
		// if only one object, return it
		if(objs.Length == 1) return objs[0];

		int i, j;
		// get the meshes that will be merged together
		Mesh[] meshes = new Mesh[objs.Length];
		for(i=0; i<objs.Length; i++) {
			MeshFilter filter = objs[i].GetComponent<MeshFilter>();
			// Objects without a MeshFilter or a mesh are left out of the merge.
			if(filter == null) continue;
			Mesh mesh = filter.sharedMesh;
			if(mesh != null)
				meshes[i] = mesh;
		}
		
		// create merged mesh
		meshes = meshes.Where(m => m != null).ToArray();
		Mesh combined = MergeMeshes(meshes);
		if(combined == null) return null;
		// create new gameobject and populate it with the mesh
		GameObject obj = new GameObject();
		obj.name = objs[0].name + "_merged";
		// Only the first object's local transform is copied. Every mesh's vertices are used as
		// they are in their own local space, so the objects' own transforms are not applied.
		obj.transform.localPosition = objs[0].transform.localPosition;
		obj.transform.localRotation = objs[0].transform.localRotation;
		obj.transform.localScale = objs[0].transform.localScale;
		MeshFilter exampleFilter = obj.AddComponent<MeshFilter>();
		// combine all the meshrenderers materials
		MeshRenderer comRend = obj.AddComponent<MeshRenderer>();
		List<Material> meshMats = new List<Material>();
		// Materials are appended in object order to match the submesh order MergeMeshes produces.
		for(i=0; i<objs.Length; i++) {
			MeshRenderer rend = objs[i].GetComponent<MeshRenderer>();
			if(rend == null) continue;
			for(j=0; j<rend.sharedMaterials.Length; j++)
				meshMats.Add(rend.sharedMaterials[j]);
		}
		comRend.sharedMaterials = meshMats.ToArray();
		// set the mesh and mesh collider to new mesh
		exampleFilter.mesh = combined;
		MeshCollider coll = obj.AddComponent<MeshCollider>();
		coll.sharedMesh = combined;

		return obj;
	}

	// return a deep copy of a mesh, and (optionally) an array of materials belonging to that mesh
	// primarily used by other code, but can also be used standalone
	// assumes materials are passed ordered based on submesh
	// example of a typical usage of this function (param newMats unused):
	//    Material[] newMats;
	//    Mesh newMesh = Utils.MergeSubmeshes(mesh, mats, out newMats);
	// copies materials iff they are passed and we're not merging submeshes materials
	public static Mesh MergeSubmeshes(Mesh mesh, Material[] materials, out Material[] newMaterials, bool mergeMaterials=false, bool alwaysDuplicate=false) {
		// Early returns hand back the input mesh itself, not a copy, with newMaterials left null.
		// This happens with no mesh, with no materials while they are being kept, with at most one
		// submesh unless alwaysDuplicate is set, or when the material count differs from the
		// submesh count.
		newMaterials = null;
		// check for null or bad mesh submeshes
		if(mesh == null) return mesh;
		if(!mergeMaterials && materials == null) return mesh;
		// check for meshes without submeshes and null or unordered companion materials
		if(!alwaysDuplicate && mesh.subMeshCount <= 1) return mesh;
		if(!mergeMaterials && mesh.subMeshCount != materials.Length) return mesh;
		// select the top-level material as the material we care about (for standard shader population)
		Material curMat = null;
		List<Material> newMats = null;
		if(!mergeMaterials) {
			// The first group uses the first material that passes the shader-name test, or
			// materials[0] if none does.
			curMat = materials[0];
			for(int i = 0; i < mesh.subMeshCount; ++i) {
				if(StrNSame(materials[i].shader.name, "Standard")) {
					curMat = materials[i];
					break;
				}
			}
			newMats = new List<Material>();
		}

		// make a new mesh with all the vertex data
		int j, k;
		Mesh mergedMesh = new Mesh();
		mergedMesh.name = mesh.name + "_merged2";
		mergedMesh.vertices = mesh.vertices;
		mergedMesh.uv = mesh.uv;
		mergedMesh.uv2 = mesh.uv2;
		mergedMesh.uv3 = mesh.uv3;
		mergedMesh.uv4 = mesh.uv4;
		mergedMesh.colors = mesh.colors;
		mergedMesh.normals = mesh.normals;
		mergedMesh.triangles = mesh.triangles;
		// create bool list to track which submeshes have been merged (based on material)
		// and create the list to hold the new triangle sets
		bool[] breaks = new bool[mesh.subMeshCount];
		for(int i = 0; i < mesh.subMeshCount; ++i) breaks[i] = false;
		List<List<int>> tris = new List<List<int>>();
		// Each pass gathers every submesh whose material is the same reference as curMat, then
		// takes the material of the first submesh not yet gathered. With materials [A, B, A] and A
		// chosen first, the result has submeshes {0, 2} and {1} with newMaterials [A, B].
		while(mergeMaterials || curMat != null) {
			// create list for this material (merged submeshes)
			List<int> subList = new List<int>();
			// go through submeshes, joining all that match the material
			for(int i = 0; i < mesh.subMeshCount; ++i) {
				// With mergeMaterials the loop runs once and puts all submeshes into one.
				if(mergeMaterials || materials[i] == curMat) {
					breaks[i] = true;
					int[] curSubmeshTris = mesh.GetTriangles(i);
					for(j = 0; j < curSubmeshTris.Length; ++j)
						subList.Add(curSubmeshTris[j]);
				}
			}
			// merged submeshes for this material, store tris
			tris.Add(subList);
			// if we're merging materials, we're done
			if(mergeMaterials) break;
			// we're not merging, so add this material to list and move on
			newMats.Add(curMat);
			curMat = null;
			// find a material for the next group of merged submeshes, if needed
			for(int i = 0; i < mesh.subMeshCount; ++i) {
				if(!breaks[i]) {
					curMat = materials[i];
					break;
				}
			}
		}
		// if not merging materials, out all of the used materials
		if(!mergeMaterials)
			newMaterials = newMats.ToArray();
		// store the triangles in the new merged mesh
		mergedMesh.subMeshCount = tris.Count;
		for(int i = 0; i < mergedMesh.subMeshCount; ++i) {
			mergedMesh.SetTriangles(tris[i].ToArray(), i);
		}
		mergedMesh.RecalculateBounds();
		return mergedMesh;
	}

	// merge all submeshes in a gameobject into a single submesh
	// also merges the shared materials
	public static GameObject MergeSubmeshes(GameObject obj, bool mergeMaterials = false, bool alwaysDuplicate = false) {
		if(obj == null) return null;
		MeshFilter filter = obj.GetComponent<MeshFilter>();
		if(filter == null) return null;
		MeshRenderer rend = obj.GetComponent<MeshRenderer>();
		if(rend == null) return null;

		Material[] mats;
		Mesh origMesh = filter.sharedMesh;
		Mesh mergedMesh = Utils.MergeSubmeshes(origMesh, rend.sharedMaterials, out mats, mergeMaterials, alwaysDuplicate);
		if(mergedMesh == null) return null;

		GameObject mergedObj = new GameObject() {
			name = obj.name + "_merged2",
			transform = {
				localPosition = obj.transform.localPosition,
				localRotation = obj.transform.localRotation,
				localScale = obj.transform.localScale
			}
		};
		mergedObj.AddComponent<MeshFilter>().mesh = mergedMesh;
		MeshRenderer mergedRend = mergedObj.AddComponent<MeshRenderer>();
		// mats is null when merging materials, so the single submesh takes the first shared
		// material. It is also null when the input mesh came back unchanged, and then the original
		// materials are reused.
		mergedRend.sharedMaterials = mats ?? (mergeMaterials ? new Material[] { rend.sharedMaterial } : rend.sharedMaterials);

		return mergedObj;
	}

	// merge all submeshes of a mesh into a single submesh
	// assumes that the object has only one material
	public static Mesh MergeAllSubmeshes(Mesh mesh, bool alwaysDuplicate = false) {
		Material[] mats = null, newMats;
		// materials may be null here because mergeMaterials is true.
		return MergeSubmeshes(mesh, mats, out newMats, true, alwaysDuplicate);
	}

	// merge all submeshes of a gameobject into a single submesh
	// assumes that the object has only one material
	public static Mesh MergeAllSubmeshes(GameObject obj, bool alwaysDuplicate = false) {
		Mesh mesh = GetObjectMesh(obj);
		if(mesh == null) return null;
		return MergeAllSubmeshes(mesh, alwaysDuplicate);
	}

	// simple check to return weather a position is on the same side as a camera given a direction the position is facing
	public static bool IsFacingCamera(Vector3 pos, Vector3 direction) {
		// True when the camera lies in the half-space that direction points into; a camera exactly
		// on the plane counts as not facing.
		return Vector3.Dot(CameraController.self.GetCameraTransform().position - pos, direction) > 0;
	}

	// HELPER FUNCTIONS //
	// perform the correctional transform modifications inherent in a local transform
	public static Vector3 LocalTransformPt(Transform xform, Vector3 pt) {
		// Scale, then rotation, then translation, which is the order Unity applies a transform's
		// local values; the parent is not involved.
		pt.x *= xform.localScale.x;
		pt.y *= xform.localScale.y;
		pt.z *= xform.localScale.z;
		pt = xform.localRotation * pt;
		pt += xform.localPosition;
		return pt;
	}
	// inverse of the above function
	public static Vector3 InverseLocalTransformPt(Transform xform, Vector3 pt) {
		// Undoes the steps in reverse order; a zero scale component divides by zero.
		pt -= xform.localPosition;
		pt = Quaternion.Inverse(xform.localRotation) * pt;
		Vector3 xformScale = xform.localScale;
		pt.x /= xformScale.x;
		pt.y /= xformScale.y;
		pt.z /= xformScale.z;
		return pt;
	}
	public static Vector3 LocalTransformVec(Transform xform, Vector3 vec) {
		// Rotation only: scale is ignored and the result is not renormalized.
		return xform.localRotation * vec;
	}
	public static Vector3 InverseLocalTransformVec(Transform xform, Vector3 vec) {
		return Quaternion.Inverse(xform.localRotation) * vec;
	}

	public delegate Vector3 ToLocalCB(Transform xform, Vector3 pt);
	// transform world space pt into coordinates of transform respective to its parent
	public static Vector3 WorldToLocal(Transform transform, Vector3 pt, ToLocalCB toLocalCB = null) {
		if(transform == null) return pt;
		// A null transform leaves pt in world space. toLocalCB replaces InverseTransformPoint,
		// e.g. with InverseLocalTransformPt for coordinates relative to the parent.
		return (toLocalCB == null ? transform.InverseTransformPoint(pt) : toLocalCB(transform, pt));
	}
	// do the double conversions required to convert from local space of transform "from" to local space of transform "to"
	public static Vector3 RelativeTransformPt(Transform to, Transform from, Vector3 pt, ToLocalCB toLocalCB = null) {
		// transform local coordinates to the origin object's world space
		pt = from.TransformPoint(pt);
		// transform world space pt into targ's coordinate frame
        return WorldToLocal(to, pt, toLocalCB);
	}

	// apply the local transform of xform to every point of the polygon in place
	public static void LocalTransform(Transform xform, LinkedList<Vector3> poly) {
		for(LinkedListNode<Vector3> pt = poly.First; pt != null; pt = pt.Next)
			pt.Value = LocalTransformPt(xform, pt.Value);
	}
	public static void LocalTransformMesh(Mesh mesh, Transform transform) {
		// mesh.vertices and mesh.normals return copies, so the edited arrays must be assigned
		// back. Normals are only touched when there is one per vertex.
		Vector3[] verts = mesh.vertices;
		Vector3[] norms = mesh.normals;
		for(int i = 0; i < verts.Length; ++i) {
			verts[i] = LocalTransformPt(transform, verts[i]);
			if(norms != null && norms.Length == verts.Length) {
				norms[i] = LocalTransformVec(transform, norms[i]);
			}
		}
		mesh.vertices = verts;
		if(norms != null && norms.Length == verts.Length)
			mesh.normals = norms;
	}
	public static void InverseLocalTransformMesh(Mesh mesh, Transform transform) {
		Vector3[] verts = mesh.vertices;
		Vector3[] norms = mesh.normals;
		for(int i = 0; i < verts.Length; ++i) {
			verts[i] = InverseLocalTransformPt(transform, verts[i]);
			if(norms != null && norms.Length == verts.Length) {
				norms[i] = InverseLocalTransformVec(transform, norms[i]);
			}
		}
		mesh.vertices = verts;
		if(norms != null && norms.Length == verts.Length)
			mesh.normals = norms;
	}

	/// <summary>
	/// Bakes the object's local scale, rotation and position into a new mesh; the original mesh and
	/// the object's transform are left unchanged.
	/// </summary>
	public static Mesh AbsorbTransforms(GameObject obj) {
		if(obj == null) return null;
		MeshFilter filter = obj.GetComponent<MeshFilter>();
		if(filter == null) return null;
		Mesh origMesh = filter.sharedMesh;
		if(origMesh == null) return null;
		
		Vector3[] verts = new Vector3[origMesh.vertexCount];
		Vector3[] norms = (origMesh.normals != null && origMesh.normals.Length == origMesh.vertexCount) ? new Vector3[origMesh.vertexCount] : null;
		for(int i = 0; i < origMesh.vertexCount; ++i) {
			verts[i] = LocalTransformPt(obj.transform, origMesh.vertices[i]);
			if(origMesh.normals != null && origMesh.normals.Length == origMesh.vertexCount) {
				Vector3 norm = origMesh.normals[i];
				// Normals are rotated only, matching LocalTransformVec.
				norm = obj.transform.localRotation * norm;
				norms[i] = norm;
			}
		}

		Mesh newMesh = new Mesh();
		newMesh.name = origMesh.name + "_absorbed";
		// Vertices go in before triangles so the indices are in range when they are set.
		newMesh.vertices = verts;
		if(norms != null) newMesh.normals = norms;
		newMesh.uv = origMesh.uv;
		newMesh.uv2 = origMesh.uv2;
		newMesh.uv3 = origMesh.uv3;
		newMesh.uv4 = origMesh.uv4;
		newMesh.colors = origMesh.colors;
		newMesh.triangles = origMesh.triangles;
		newMesh.subMeshCount = origMesh.subMeshCount;
		for(int i = 0; i < origMesh.subMeshCount; ++i) {
			newMesh.SetTriangles(origMesh.GetTriangles(i), i);
		}

		newMesh.RecalculateBounds();
		// Normals are recomputed only when the source had none per vertex.
		if(newMesh.normals == null || newMesh.normals.Length != origMesh.vertexCount)
			newMesh.RecalculateNormals();

		return newMesh;
	}

	/// <summary>
	/// A non-empty attribute list was filled from the source mesh. Only those lists get a new
	/// entry, so every list stays in step with verts.
	/// </summary>
	static void AddInterpPt(Mesh mesh, int[] oldSubTris, int idx, int idx2, float ratio, List<Vector3> verts, List<Vector3> norms, List<Color> colors, List<Vector2> uvs, List<Vector2> uvs2, List<Vector2> uvs3, List<Vector2> uvs4) {
		verts.Add(Interp(mesh.vertices[oldSubTris[idx]], mesh.vertices[oldSubTris[idx2]], ratio));
		if(norms.Count > 0)
			norms.Add(Interp(mesh.normals[oldSubTris[idx]], mesh.normals[oldSubTris[idx2]], ratio).normalized);
		if(colors.Count > 0)
			colors.Add(Interp(mesh.colors[oldSubTris[idx]], mesh.colors[oldSubTris[idx2]], ratio));
		if(uvs.Count > 0)
			uvs.Add(Interp(mesh.uv[oldSubTris[idx]], mesh.uv[oldSubTris[idx2]], ratio));
		if(uvs2.Count > 0)
			uvs2.Add(Interp(mesh.uv2[oldSubTris[idx]], mesh.uv2[oldSubTris[idx2]], ratio));
		if(uvs3.Count > 0)
			uvs3.Add(Interp(mesh.uv3[oldSubTris[idx]], mesh.uv3[oldSubTris[idx2]], ratio));
		if(uvs4.Count > 0)
			uvs4.Add(Interp(mesh.uv4[oldSubTris[idx]], mesh.uv4[oldSubTris[idx2]], ratio));
	}

	// takes a mesh and slices it along an arbitrary plane, keeping triangles formed along the slice
	// new mesh shares props of the old mesh
	// this version is needed to support erosion of a mesh without deforming the mesh's texture irreparably
	public static Mesh SliceMesh(
		Mesh mesh, Vector4 planeEqn,
		GameObject origObj = null, GameObject cutObj = null,
		bool combineMeshes = false, float eps = 0.001f
	) {
		// check for null mesh
		if(mesh == null) return null;
		List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<Vector2> uvs = new List<Vector2>(), uvs2 = new List<Vector2>(), uvs3 = new List<Vector2>(), uvs4 = new List<Vector2>();
		// Starts with every original vertex, so existing indices stay valid; vertices no longer
		// used by any triangle stay in the mesh.
		for(int i = 0; i < mesh.vertexCount; ++i) {
			verts.Add(mesh.vertices[i]);
			// An attribute is carried over only when it has one entry per vertex; otherwise its
			// list stays empty and is skipped throughout.
			if(mesh.normals != null && mesh.normals.Length == mesh.vertexCount) norms.Add(mesh.normals[i]);
			if(mesh.colors != null && mesh.colors.Length == mesh.vertexCount) colors.Add(mesh.colors[i]);
			if(mesh.uv != null && mesh.uv.Length == mesh.vertexCount) uvs.Add(mesh.uv[i]);
			if(mesh.uv2 != null && mesh.uv2.Length == mesh.vertexCount) uvs2.Add(mesh.uv2[i]);
			if(mesh.uv3 != null && mesh.uv3.Length == mesh.vertexCount) uvs3.Add(mesh.uv3[i]);
			if(mesh.uv4 != null && mesh.uv4.Length == mesh.vertexCount) uvs4.Add(mesh.uv4[i]);
		}
		// create triangle structures for the new mesh
		List<int> tris = new List<int>();
		List<List<int>> triLists = new List<List<int>>();
		// create lists to store materials for the new mesh if needed
		List<Material> newMats = null;
		MeshRenderer cutRend = null;
		if(cutObj != null) {
			// create new material list
			newMats = new List<Material>();
			// grab the renderer for the origObj
			cutRend = origObj.GetComponent<MeshRenderer>();
		}
		List<int> subTris;
		// allocate memory for the array of the verticies of the triangle polygon - no manual memory moves
		Vector3[] triPolyVerts = new Vector3[3];
		// allocate memory for caching the results of the planeEqn point evaluation
		float[] vertSides = new float[3];
		// for each submesh
		for(int i = 0; i < mesh.subMeshCount; ++i) {
			// begin forming a whole new submesh
			int[] curTris = mesh.GetTriangles(i);
			subTris = new List<int>();
			// for each triangle in the submesh
			for(int j = 0; j < curTris.Length; j += 3) {
				// grab the 3 verticies of the triangle
				triPolyVerts[0] = mesh.vertices[curTris[j]];
				triPolyVerts[1] = mesh.vertices[curTris[j+1]];
				triPolyVerts[2] = mesh.vertices[curTris[j+2]];
				// check each vertex against the plane
				int onNeg = 0, onPos = 0;
				for(int k = 0; k < 3; ++k) {
					vertSides[k] = ApplyPlaneEqn(triPolyVerts[k], planeEqn);
					if(vertSides[k] > eps) ++onNeg;
					if(vertSides[k] < eps) ++onPos;
				}
				// if all verts are on or under the plane, keep all the verts
				if(onNeg == 0) {
					subTris.Add(curTris[j]);
					subTris.Add(curTris[j+1]);
					subTris.Add(curTris[j+2]);
				} else if(onPos == 0) {
					// drop the triangle
				} else {
					// triangle is bordering the plane
					// first vert is unique (idx changes if the vert ordering is rotated)
					// the other two have a factor ratio wrt it, and it is possible to compute the interpolated vertex with that ratio
					if(onPos == 1) {
						int idx = 0, idx2, idx3;
						// find the unique vert
						for(idx = 0; idx < 3; ++idx)
							if(vertSides[idx] < eps) break;
						idx2 = DecMod3(idx);
						idx3 = IncMod3(idx);
						// solve function for t: vert1 + t * (vert2 - vert1) = 0
						float ratio = -vertSides[idx] / (vertSides[idx2] - vertSides[idx]);
						// One vertex stays. The triangle (cut on the idx2 edge, idx, cut on the
						// idx3 edge) keeps the original winding, since idx3 follows idx and idx2
						// precedes it.
						subTris.Add(verts.Count);
						// Each cut gets its own new vertex, so neighbouring triangles that share
						// the edge do not share the cut point.
						AddInterpPt(mesh, curTris, j+idx, j+idx2, ratio, verts, norms, colors, uvs, uvs2, uvs3, uvs4);
						subTris.Add(curTris[j+idx]);
						ratio = -vertSides[idx] / (vertSides[idx3] - vertSides[idx]);
						subTris.Add(verts.Count);
						AddInterpPt(mesh, curTris, j+idx, j+idx3, ratio, verts, norms, colors, uvs, uvs2, uvs3, uvs4);
					} else {
						// onNeg == 1: we know that the active vertex is on pos side
						int idx = 0, idx2, idx3;
						// find the unique vert
						for(idx = 0; idx < 3; ++idx)
							if(vertSides[idx] > eps) break;
						idx2 = DecMod3(idx);
						idx3 = IncMod3(idx);
						// solve function for t: vert1 + t * (vert2 - vert1) = 0
						subTris.Add(curTris[j+idx2]);
						float ratio = -vertSides[idx] / (vertSides[idx2] - vertSides[idx]);
						subTris.Add(verts.Count);
						AddInterpPt(mesh, curTris, j+idx, j+idx2, ratio, verts, norms, colors, uvs, uvs2, uvs3, uvs4);
						ratio = -vertSides[idx] / (vertSides[idx3] - vertSides[idx]);
						subTris.Add(verts.Count);
						AddInterpPt(mesh, curTris, j+idx, j+idx3, ratio, verts, norms, colors, uvs, uvs2, uvs3, uvs4);
						// add one tri before, and one after on the other side
						subTris.Add(curTris[j+idx2]);
						// verts.Count - 1 is the cut point on the idx3 edge, added just above.
						subTris.Add(verts.Count - 1);
						subTris.Add(curTris[j+idx3]);
					}
				}
			}
			// put the new submesh in the list of submeshes
			if(subTris.Count > 0) {
				// Submeshes left empty are dropped together with their material, which keeps
				// newMats aligned with triLists.
				triLists.Add(subTris);
				if(cutObj != null) newMats.Add(cutRend.sharedMaterials[i]);
				// let me cheat by just adding it to the main list too, since the verticies will be the same
				for(int j = 0; j < subTris.Count; ++j) {
					tris.Add(subTris[j]);
				}
			}
		}
		// make the new sliced mesh
		Mesh slicedMesh = new Mesh();
		slicedMesh.name = mesh.name + "_cut";
		slicedMesh.vertices = verts.ToArray();
		if(norms.Count > 0) slicedMesh.normals = norms.ToArray();
		if(colors.Count > 0) slicedMesh.colors = colors.ToArray();
		if(uvs.Count > 0) slicedMesh.uv = uvs.ToArray();
		if(uvs2.Count > 0) slicedMesh.uv2 = uvs2.ToArray();
		if(uvs3.Count > 0) slicedMesh.uv3 = uvs3.ToArray();
		if(uvs4.Count > 0) slicedMesh.uv4 = uvs4.ToArray();
		slicedMesh.triangles = tris.ToArray();
		slicedMesh.subMeshCount = triLists.Count;
		for(int i = 0; i < triLists.Count; ++i)
			slicedMesh.SetTriangles(triLists[i].ToArray(), i);
		slicedMesh.RecalculateBounds();
		// Normals are recomputed only when the source had none per vertex.
		if(slicedMesh.normals == null || slicedMesh.normals.Length != slicedMesh.vertexCount)
			slicedMesh.RecalculateNormals();

		// if a new game object was asked for, store the mesh in it
		if(cutObj != null) {
			cutObj.name = slicedMesh.name;
				
			// check whether combining meshes
			Mesh cutMesh = GetObjectMesh(cutObj);
			cutRend = cutObj.GetComponent<MeshRenderer>();

			// The combined mesh lists the sliced submeshes first and the existing ones after, so
			// the existing materials are appended in that order.
			if(combineMeshes && cutMesh != null) {
				// combine meshes
				Mesh[] meshes = new Mesh[]{slicedMesh, cutMesh};
				Mesh combinedMesh = Utils.MergeMeshes(meshes);
				combinedMesh.name = cutObj.name;
				// add in the old materials (the materials are already combined for the new mesh)
				for(int i = 0; i < cutRend.sharedMaterials.Length; ++i)
					newMats.Add(cutRend.sharedMaterials[i]);
				Utils.SetObjectMesh(cutObj, combinedMesh, null, 0f, true);
				// destroy the temporary meshes
				for(int i = 0; i < meshes.Length; ++i)
					UnityEngine.Object.Destroy(meshes[i]);
			} else {
				Utils.DestroyObjectMesh(cutObj, false);
				Utils.SetObjectMesh(cutObj, slicedMesh, null, 0f, true);
			}

			// set the mesh materials (either from the old mesh, or the combined old + new mesh)
			cutRend.sharedMaterials = newMats.ToArray();
		}

		return slicedMesh;
	}
}
