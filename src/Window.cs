/*
 * Ties a wall opening to the builder that draws it. RequestViewUpdate with new metadata replaces
 * the builder through the type's factory. Create then refreshes the panes from the opening,
 * rebuilds the view, parents it here and asks for a 2D refresh. Write and Read store the opening,
 * type id, pane count and, for a bay, five bay settings in one fixed order. Read rebuilds the view
 * from those settings.
 */
using System.Collections.Generic;
using UnityEngine;

// A window fitted in an opening of a wall. Its look is built by the builder that its window type's factory
// makes (an in-wall window, a bay window or a single pane), from the type and the number of panes.
public class Window : EmptyOpening
{
	public int mNumPanesX = 2;					// panes across the opening

	Window3DBuilder builder;
	ArchWindowMetadata metadata;

	public ArchWindowPrototype type { get { return metadata != null ? metadata.type : null; } }

	/// <summary>
	/// Before any metadata is set this is mNumPanesX, which is 2 unless changed; RequestViewUpdate
	/// keeps the two in step.
	/// </summary>
	public int panelCount { get { return metadata != null ? metadata.panelCount : mNumPanesX; } }

	public BayWindow3DBuilder bayWindow { get { return builder as BayWindow3DBuilder; } }

	public List<Panel2D> panels
	{
		get { return builder != null && builder.panels != null ? builder.panels : new List<Panel2D>(); }
	}

	// A pane filling the opening, in the window's own space.
	public Mesh fill
	{
		get
		{
			var mesh = new Mesh();
			mesh.name = "WindowFill";
			if (opening == null || opening.wall == null)
				return mesh;
			opening.GetWorldEndPoints(out Vector3 s, out Vector3 e);
			float height = opening.top - opening.bottom;
			// The corners run bottom start, bottom end, top end, top start, each taken into this
			// transform's space. The top edge is the bottom edge raised by the opening's height.
			Vector3[] corners =
			{
				transform.InverseTransformPoint(s),
				transform.InverseTransformPoint(e),
				transform.InverseTransformPoint(e + Vector3.up * height),
				transform.InverseTransformPoint(s + Vector3.up * height),
			};
			float width = Vector3.Distance(s, e);
			Vector3 normal = Vector3.Cross(corners[3] - corners[0], corners[1] - corners[0]).normalized;
			// Each corner appears twice, first facing along normal and then along -normal, so the
			// pane shows from both sides. Triangles 4,5,6 and 4,6,7 wind the opposite way from
			// 0,2,1 and 0,3,2.
			mesh.vertices = new Vector3[] { corners[0], corners[1], corners[2], corners[3], corners[0], corners[1], corners[2], corners[3] };
			mesh.normals = new Vector3[] { normal, normal, normal, normal, -normal, -normal, -normal, -normal };
			// UVs run in the opening's own units, not 0..1. An opening 1.2 wide and 1.5 high gets
			// (1.2, 1.5) at its top end, so a texture repeats by size.
			var uv = new Vector2[] { new Vector2(0, 0), new Vector2(width, 0), new Vector2(width, height), new Vector2(0, height) };
			mesh.uv = new Vector2[] { uv[0], uv[1], uv[2], uv[3], uv[0], uv[1], uv[2], uv[3] };
			mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7 };
			mesh.RecalculateBounds();
			return mesh;
		}
	}

	void Awake()
	{
		SceneTrackers.CreateWindow(this);
	}

	void OnDestroy()
	{
		if (builder != null)
			builder.Destroy();
		SceneTrackers.DestroyWindow(this);
	}

	// Changes the window's type or pane count: a new builder makes its look (a bay keeps its depth and extents).
	public void RequestViewUpdate(ArchWindowMetadata newMetadata)
	{
		if (newMetadata == null || newMetadata.type == null || newMetadata.type.factory == null)
			return;
		// Taken before the builder is destroyed and replaced, since bayWindow always reads the
		// current builder.
		BayWindow3DBuilder oldBay = bayWindow;
		if (builder != null)
			builder.Destroy();
		metadata = newMetadata;
		mNumPanesX = newMetadata.panelCount;
		builder = newMetadata.type.factory.New3DBuilder(newMetadata);
		BayWindow3DBuilder newBay = bayWindow;
		if (oldBay != null && newBay != null)
			newBay.Copy(oldBay);
		Create();
	}

	// Rebuilds the look after the opening or the builder's settings changed.
	public void RequestViewUpdate()
	{
		if (metadata == null || opening == null)
			return;
		if (builder == null)
		{
			RequestViewUpdate(ArchWindowMetadata.Create(opening, metadata.type, panelCount));
			return;
		}
		Create();
	}

	public void Create()
	{
		if (builder == null)
			return;
		// Panes are refreshed from the opening before Refresh so the view matches where the
		// opening is now. SetParent with true keeps the view's world placement.
		UpdatesPanelData();
		builder.Refresh();
		if (builder.createdView != null)
			builder.createdView.transform.SetParent(transform, true);
		MainSystem.shared.InformFor2DRefresh(gameObject);
	}

	// Works out the panes again for where the opening is now.
	public void UpdatesPanelData()
	{
		if (builder == null || metadata == null || opening == null)
			return;
		metadata = ArchWindowMetadata.Create(opening, metadata.type, metadata.panelCount);
		builder.SetData(metadata);
	}

	public Walkthrough2D.ViewBuilder Request2DBuilder(Walkthrough2D.WindowReference windowReference)
	{
		if (type == null || type.factory == null)
			return null;
		return type.factory.New2DBuilder(windowReference);
	}

	/// <summary>
	/// Hides the base Write. The field order must match Read exactly, and the five bay values
	/// follow only when the bool written before them is true.
	/// </summary>
	public new void Write(ApexFormat io, short flags = 2048)
	{
		if (opening == null)
		{
			Utils.LogError("Window.Write(): null opening");
			return;
		}

		io.WriteObjectHeader(Token.Window, flags, gameObject);
		opening.Write(io);
		io.WriteString(type != null ? type.id : null);
		io.WriteInt(panelCount);
		BayWindow3DBuilder bay = bayWindow;
		io.WriteBool(bay != null);
		if (bay != null)
		{
			io.WriteFloat(bay.depth);
			io.WriteInt(bay.sidePanelCount);
			io.WriteFloat(bay.widthRatio);
			io.WriteBool(bay.isOnFloor);
			io.WriteBool(bay.isOnCeiling);
		}
	}

	public static new GameObject Read(ApexFormat io, short flags = 2048)
	{
		if (Utils.HasBit(flags, 2048) && io.wall == null)
			Utils.LogError("Window.Read(): not called within a Token.CurrentWall group");

		string objName;
		int netId;
		GameObject go = io.ReadObjectHeader(flags, out objName, out netId);

		if (Utils.HasBit(flags, 2048) && io.wall != null)
		{
			go = Multiplayer.Instantiate(ReadIFC.self.windowPrefab, objName, io.wall.transform);
			Multiplayer.SetNetId(go, netId);
		}

		Window window = go != null ? go.GetComponent<Window>() : null;
		if (window == null)
			return null;

		Opening.Read(io, flags, window);
		string typeId = io.ReadString("windowType");
		int count = io.ReadInt("panelCount");
		bool isBay = io.ReadBool("isBay");
		float depth = 0f, widthRatio = 1f;
		int sidePanels = 0;
		bool onFloor = false, onCeiling = false;
		if (isBay)
		{
			depth = io.ReadFloat("bayDepth");
			sidePanels = io.ReadInt("baySidePanels");
			widthRatio = io.ReadFloat("bayWidthRatio");
			onFloor = io.ReadBool("bayOnFloor");
			onCeiling = io.ReadBool("bayOnCeiling");
		}

		// An empty or unknown id falls back to the window's current type, and without one to the
		// sash type.
		ArchWindowPrototype windowType = null;
		if (!string.IsNullOrEmpty(typeId))
			windowType = ArchWindowTypes.basicWindows.GetType(typeId);
		if (windowType == null)
			windowType = window.type ?? ArchWindowTypes.basicWindows.sash;
		if (window.opening != null && window.opening.wall != null)
		{
			// A stored count of 0 or less falls back to mNumPanesX. Without an opening on a wall,
			// nothing read after the opening is applied.
			window.RequestViewUpdate(ArchWindowMetadata.Create(window.opening, windowType, count > 0 ? count : window.mNumPanesX));
			BayWindow3DBuilder bay = window.bayWindow;
			// The read values go onto the builder made above, and the view is rebuilt through
			// Create. If the type makes no bay builder, these values are dropped.
			if (bay != null && isBay)
			{
				bay.depth = depth;
				bay.sidePanelCount = sidePanels;
				bay.widthRatio = widthRatio;
				bay.isOnFloor = onFloor;
				bay.isOnCeiling = onCeiling;
				window.RequestViewUpdate();
			}
		}
		return go;
	}
}
