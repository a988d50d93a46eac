/*
 * Wraps a pooled instance of a UI prefab loaded from Resources and exposes its image and text
 * children, found by name. Create takes an object from a lazily created static pool holder and
 * builds a fresh wrapper. SetReferences looks up the named children, including inactive ones.
 * Destroy returns the object to the pool.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed partial class SelectElementInfoView {
	/// <summary>
	/// These are the child object names that SetReferences searches for.
	/// </summary>
	private const string TEXT_TITLE = "TxtTitle";
	private const string TEXT_NAME = "TxtName";
	private const string TEXT_PRICE = "TxtPrice";
	private const string TEXT_ID = "TxtID";
	private const string TEXT_SIZE = "TxtSize";
	private const string TEXT_DESCRIPTION = "TxtDescription";
	private const string IMG_INFO_THUMBNAIL = "ImgThumbnail";
	private const string IMG_INFO_BRAND = "ImgBrand";

	public GameObject go { get; private set; }
	public Image thumbnail { get; private set; }
	public Image brand { get; private set; }
	public Text name { get; private set; }
	public Text price { get; private set; }
	public Text id { get; private set; }
	public Text size { get; private set; }
	public Text description { get; private set; }

	#region Main Handler Pool
	/// <summary>
	/// Created on first access, and again if the holder object has been destroyed.
	/// </summary>
	private static InfoPoolHandler m_Container;
	private static InfoPoolHandler container {
		get {
			if(m_Container == null) {
				var go = new GameObject("SelectElementInfoContainer");
				m_Container = go.AddComponent<InfoPoolHandler>();
			}
			return m_Container;
		}
	}
	#endregion

	public struct InfoData {
	}

	public static SelectElementInfoView Create(InfoData infodata) {
		return container.CreateInfo();
	}

	private void SetReferences( GameObject info ) {
		go = info;
		// Passing true includes inactive children in the search.
		Transform[] children = info.GetComponentsInChildren<Transform>( true );
		brand = UIHelper.GetObject<Image>( children, IMG_INFO_BRAND );
		thumbnail = UIHelper.GetObject<Image>( children, IMG_INFO_THUMBNAIL );

		name = UIHelper.GetObject<Text>( children, TEXT_NAME );
		price = UIHelper.GetObject<Text>( children, TEXT_PRICE );
		id = UIHelper.GetObject<Text>( children, TEXT_ID );
		size = UIHelper.GetObject<Text>( children, TEXT_SIZE );
		description = UIHelper.GetObject<Text>( children, TEXT_DESCRIPTION );
	}

	public void Destroy() {
		container.DestroyInfo( this );
	}

	private class InfoPoolHandler : MonoBehaviour {
		private GameObjectSimPool infoPool;

		private void Awake() {
			// The template is loaded once in Awake, and each new pool object is an instantiated
			// copy.
			GameObject infoTemplate = Resources.Load<GameObject>( "UI_v2/SelectionObject/InfoMenuWindow" );
			infoPool = new GameObjectSimPool( () => {
				return Instantiate( infoTemplate );
			}, null, null, "SelectElementInfoView - Info Pool" );
		}

		/// <summary>
		/// A new wrapper is made on every call, even when the pool hands back a reused GameObject,
		/// so the references are looked up again each time.
		/// </summary>
		public SelectElementInfoView CreateInfo() {
			var go = infoPool.Create();
			var info = new SelectElementInfoView();
			info.SetReferences(go);
			return info;
		}

		public void DestroyInfo(SelectElementInfoView info) {
			// Only the GameObject goes back to the pool. The wrapper keeps its references to it.
			infoPool.Destroy(info.go);
		}
	}
}
