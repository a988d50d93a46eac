/*
 * A pooled UI grid. A lazily created static container object holds two GameObject pools, one for
 * grid roots and one for cells. CreateGrid takes a root from the pool and attaches this component
 * and a GridLayoutGroup. AddContent takes a cleaned cell, parents the given content under it,
 * appends the cell last and raises onItemAdded. DestroyGrid returns every cell and then the root
 * to their pools, and clears the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class SelectElementGrid : MonoBehaviour {

	public GridLayoutGroup layout { get; private set; }
	public IEnumerable<GridItemInstance> itemInstances {
		get { return items; }
	}

	/// <summary>
	/// Returns null rather than throwing when the index is outside 0 to Count-1.
	/// </summary>
	public GridItemInstance this[int index] {
		get {
			int len = items.Count;
			if(index < 0 || index >= len) { return null; }

			return items[index];
		}
	}

	public int Count { get { return items.Count;} }

	public class GridItemInstance {
		public GameObject go { get; private set; }
		public RectTransform content { get; private set; }

		public delegate void OnItemSelected();

		internal void SetReferences(GameObject item) {
			go = item;
		}

		/// <summary>
		/// Null content keeps any previous content. Content that is the cell's own RectTransform is
		/// not reparented.
		/// </summary>
		internal void SetContent(RectTransform c) {
			if(c == null) { Debug.Log("NOTE: New Content is null. Will not delete the previous content if there's any"); return; }

			content = c;
			if(content != go.GetComponent<RectTransform>()) {
				content.SetParent(go.transform, false);
			}
			content.anchoredPosition = Vector2.zero;
		}

		internal void Clean() {
			Utils.DestroyChildren(go);
		}
	}

	private List<GridItemInstance> items = new List<GridItemInstance>();

	#region Main Handler Pool
	/// <summary>
	/// Created on first access. Unity's == null is also true after the object is destroyed, so a
	/// new container is made in that case.
	/// </summary>
	private static GridPoolHandler m_Container;
	private static GridPoolHandler container {
		get {
			if(m_Container == null) {
				var go = new GameObject("SelectElementContainer");
				m_Container = go.AddComponent<GridPoolHandler>();
			}
			return m_Container;
		}
	}
	#endregion

	public static SelectElementGrid CreateGrid() {
		return container.CreateGrid();
	}

	private void SetReferences(GameObject go) {
		layout = UIHelper.AddOrGet<GridLayoutGroup>(go);
	}

	public void DestroyGrid() {
		container.DestroyGrid(this);
		items.Clear();
	}

	public void AddContents(RectTransform[] contents) {
		foreach(var content in contents) { AddContent(content); }
	}

	public void AddContent(RectTransform content) {
		var itemInstance = container.CreateItem();
		itemInstance.SetContent(content);

		// Parenting with false keeps local values. The scale is then reset to one.
		itemInstance.go.transform.SetParent(transform, false);
		itemInstance.go.transform.SetAsLastSibling();
		itemInstance.go.transform.localScale = Vector3.one;

		items.Add(itemInstance);

		onItemAdded?.Invoke(itemInstance, content);
	}

	public void AddContents(int len = 1) {
		for(var index = 0; index < len; index++) {
			// Each new content is an empty RectTransform stretched to fill its cell.
			var newContent = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
			UIHelper.ChangeAnchor(newContent, UIAnchor.ALLSTRETCH, new Vector2(0.5f, 0.5f));
			UIHelper.SetRectOffsetMax(newContent, Vector2.zero);
			UIHelper.SetRectOffsetMin(newContent, Vector2.zero);
			AddContent(newContent);
		}
	}

	private class GridPoolHandler : MonoBehaviour{
		private GameObjectSimPool gridContainerPool;
		private GameObjectSimPool gridItemPool;

		private void Awake() {
			gridContainerPool = new GameObjectSimPool(()=> {
				var container = new GameObject("Grid", typeof(RectTransform), typeof(Image));
				return container;
			}, null , null, "GridPoolHandler - Container Pool");

			gridItemPool = new GameObjectSimPool(()=> {
				var go = new GameObject("GridItemPoolCell", typeof(RectTransform));
				return go;
			}, null , null, "GridPoolHandler - Item Pool");
		}


		public void DestroyGrid(SelectElementGrid grid) {
			// Cells go back to the item pool before the root goes back to the container pool.
			foreach(var item in grid.items) { DestroyItem(item); }
			gridContainerPool.Destroy(grid.gameObject);
		}

		public SelectElementGrid CreateGrid() {
			var go = container.gridContainerPool.Create();
			var grid = UIHelper.AddOrGet<SelectElementGrid>(go);
			grid.SetReferences(go);
			return grid;
		}

		private void DestroyItem(GridItemInstance instance) {
			gridItemPool.Destroy(instance.go);
		}

		public GridItemInstance CreateItem() {
			GridItemInstance instance = new GridItemInstance();
			GameObject itemGo = container.gridItemPool.Create();
			instance.SetReferences(itemGo);
			// Clean destroys any children left on a reused pooled cell.
			instance.Clean();
			return instance;
		}
	}

	/// <summary>
	/// Invoked after the cell is added to the list, with the content that was placed in it.
	/// </summary>
	public System.Action<GridItemInstance, RectTransform> onItemAdded;
}
