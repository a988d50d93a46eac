/*
 * Tracks which area meshes carry a selection highlight and keeps the group controller and the
 * module's selected and deselected sets in step with it. Selecting adds the mesh to a group,
 * builds an AreaElement with its highlight, applies the group's material and records the element
 * in hasSelected. Deselecting hides and drops the highlight, removes the mesh from its group and
 * records the element in hasDeselected. The dictionary is what IsMeshHighlighted checks.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D.AreaModule
{
	public sealed class Area2DElements
	{
		/// <summary>
		/// A key here means the mesh is highlighted; the value is the element holding its
		/// highlight.
		/// </summary>
		Dictionary<AreaMesh, AreaElement> highlightedMesh;
		AreaGroupController areaGroups;
		AreaModuleStructure areaModeData;
		HighlightGenerator highlighter;


		public Area2DElements(AreaModuleStructure data, HighlightGenerator highlighter)
		{
			areaGroups = MainSystem.areaGroups;
			highlightedMesh = new Dictionary<AreaMesh, AreaElement>();
			this.highlighter = highlighter;
			areaModeData = data;
		}

		public void OnClickSelectMesh(AreaMesh areaMesh, AreaGroup group)
		{
			// An already highlighted mesh is left alone, so it is not added to the group twice and
			// the Dictionary.Add in AddMeshHighlight cannot throw on a duplicate key.
			if (highlightedMesh.ContainsKey(areaMesh))
			{
				return;
			}

			areaGroups.AddAreaMesh(areaMesh, group);
			AddMeshHighlight(areaMesh, group);
		}

		public void OnClickDeselect(AreaMesh areaMesh, AreaGroup group)
		{
			// A null group falls back to the group currently selected in the controller.
			group = group ?? areaGroups.selected;
			if (!IsMeshHighlighted(areaMesh))
			{
				return;
			}

			// The highlight is removed first; the element it returns is what gets queued in
			// hasDeselected.
			var areaElement = RemoveMeshHighlight(areaMesh, group);
			areaGroups.RemoveAreaMesh(areaMesh, group);
			areaModeData.hasDeselected.Add(areaElement);
		}

		public void OnClickArea(AreaMesh areaMesh, bool doSelect, AreaGroup group)
		{
			if (doSelect) {
				OnClickSelectMesh(areaMesh, group);
			}else OnClickDeselect(areaMesh, group);

		}

		/// <summary>
		/// Area mesh don't have group. Every highlight must have group.
		/// If group is not provided, its assumed that area mesh is a task referenced mesh and its group 
		/// has already been created on task load.
		/// </summary>
		public AreaElement AddMeshHighlight(AreaMesh areaMesh, AreaGroup group)
		{
			// The mesh is generated before the check; if that yields no geometry, nothing is
			// highlighted and null is returned.
			areaMesh.GenerateMesh();
			if (areaMesh.mesh == null)
			{
				return null;
			}

			var areaElement = new AreaElement();
			areaElement.Init(areaMesh.gameObject, areaMesh);
			var highlight = new AreaMeshHighlight(areaMesh, highlighter, areaElement.mesh.name);
			areaElement.SetHighlight(highlight);
			// A null group falls back to the mesh's own selected group, as the summary describes.
			group = group ?? areaMesh.GetSelectedGroup();
			highlightedMesh.Add(areaMesh, areaElement);
			var mat = group.GetMaterial();
			areaMesh.SetMaterial(mat);
			highlight.Show();
			areaModeData.hasSelected.Add(areaElement);
			return areaElement;
		}

		public AreaElement RemoveMeshHighlight(AreaMesh areaMesh, AreaGroup group)
		{
			group = group ?? areaGroups.selected;
			if (!IsMeshHighlighted(areaMesh))
			{
				return null;
			}

			// The element is read before removal so it can still be hidden and returned.
			var areaElement = highlightedMesh[areaMesh];
			highlightedMesh.Remove(areaMesh);
			areaElement.highlight.Hide();
			return areaElement;
		}


		public bool HasNoMeshHighlight(AreaMesh mesh)
		{
			return !IsMeshHighlighted(mesh);
		}

		public bool IsMeshHighlighted(AreaMesh mesh)
		{
			// A null mesh counts as not highlighted, which also keeps ContainsKey from throwing on
			// a null key.
			if (mesh == null)
			{
				return false;
			}

			return highlightedMesh.ContainsKey(mesh);
		}
	}
}
