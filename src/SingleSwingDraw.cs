/*
 * Draws a single swing door symbol for a minimap as two Vectrosity lines: a straight leaf and an
 * arc for its swing. Create instantiates the prefab, scales its canvas to the size and reads its
 * x/z bounds. DrawNow then builds both lines relative to holder and moves the object to the target
 * position. Mirroring flips the result by setting holder's local scale to -1 on x or z.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class SingleSwingDraw : MonoBehaviour
{
	/// <summary>
	/// The leaf is drawn opened 60 degrees; its offsets are cos 60 = 0.5 and sin 60 ≈ 0.866 of the
	/// door width.
	/// </summary>
	private static readonly float targetAngle = 60;
	private static readonly float verticalOffset = Mathf.Cos(targetAngle * Mathf.Deg2Rad);
	private static readonly float horizontalOffset = Mathf.Sin(targetAngle * Mathf.Deg2Rad);

	private Vector3 min;
	private Vector3 max;

	private VectorLine doorLine;
	private VectorLine curveLine;

	private static Material sharedDoorMaterial;
	private static Material sharedArcMaterial;
	private static GameObject singleSwingPrefab;

	[SerializeField] private Transform holder;
	[SerializeField] private Transform canvas3D;

	[SerializeField] private Texture2D _curveLineTexture;
	[SerializeField] private Texture2D _doorLineTexture;

	[SerializeField] private Vector2 _size = Vector2.one;
	[SerializeField] private bool _mirrorHorizontal;
	[SerializeField] private bool _mirrorVertical;

	private Vector3 _position = Vector3.zero;

	public float bottom { get; private set; }
	public float top { get; private set; }
	public float left { get; private set; }
	public float right { get; private set; }

	private bool showBackground;

	private void Awake()
	{
		// Materials are static and loaded once for all instances. Copies are made so the loaded
		// asset is not changed, and the arc gets its own copy.
		if (sharedDoorMaterial == null)
		{
			sharedDoorMaterial = Resources.Load<Material>("Minimap/LineMat");
			sharedDoorMaterial = new Material(sharedDoorMaterial);
			sharedArcMaterial = new Material(sharedDoorMaterial);
		}

		doorLine = new VectorLine("DoorLine", new List<Vector3>(2), 8);
		doorLine.color = Color.black;
		doorLine.joins = Joins.Weld;

		curveLine = new VectorLine("CurveLine", new List<Vector3>(36), 2);
		curveLine.color = Color.black;
		curveLine.smoothWidth = true;
		curveLine.joins = Joins.Weld;

		doorLine.material = sharedDoorMaterial;
		curveLine.material = sharedArcMaterial;
	}

	private void Start()
	{
		GetComponentInChildren<MeshRenderer>().enabled = showBackground;
	}

	public void AssignLayer(string layerName)
	{
		// Includes this object's own transform as well as all its children.
		var parts = GetComponentsInChildren<Transform>();

		var layer = LayerMask.NameToLayer(layerName);

		foreach (var subpart in parts)
		{
			subpart.gameObject.layer = layer;
		}

		doorLine.layer = layer;
		curveLine.layer = layer;
	}

	public static SingleSwingDraw Create(
		Vector3 worldPosition,
		Vector2 size,
		bool mirrorHorizontal = false,
		bool mirrorVertical = false)
	{
		if (singleSwingPrefab == null)
		{
			singleSwingPrefab = Resources.Load<GameObject>("Minimap/SingleSwing");
		}

		SingleSwingDraw swingDoor = Instantiate(singleSwingPrefab).GetComponent<SingleSwingDraw>();
		swingDoor._size = size;
		swingDoor._mirrorHorizontal = mirrorHorizontal;
		swingDoor._mirrorVertical = mirrorVertical;

		// The door is placed on y = 0; SetSize must run before DrawNow because GenerateLines uses
		// the bounds it sets.
		worldPosition.y = 0;
		swingDoor._position = worldPosition;
		swingDoor.SetSize(size);
		swingDoor.DrawNow();

		return swingDoor;
	}

	public void SetMirror(bool mirrorHorizontal, bool mirrorVertical)
	{
		_mirrorHorizontal = mirrorHorizontal;
		_mirrorVertical = mirrorVertical;
		SetupMirror();
	}

	private void GenerateLines()
	{
		var l1 = new Vector3(left, holder.position.y + 0.1f, bottom);
		var distance = Mathf.Abs(right - left);

		// For a width of 2, the leaf runs from l1 to l1 plus (1, 0, 1.732), slightly above the
		// holder.
		var l2 = new Vector3(l1.x + verticalOffset * distance, holder.position.y + 0.1f, l1.z + horizontalOffset * distance);
		doorLine.points3 = new List<Vector3>(2) { l1, l2 };
		doorLine.Draw3D();

		var size = distance;

		float angle = Mathf.Abs(targetAngle);
		// With 60 degrees, the arc runs from 30 to 90 degrees, with a radius equal to the door
		// width, centred on the hinge point l1.
		float startAngle = 90 - angle;
		float endAngle = targetAngle + (90 - angle);

		curveLine.MakeArc(l1, Vector3.up, size, size, startAngle, endAngle);
		curveLine.Draw3D();
	}

	private void DrawNow()
	{
		doorLine.drawTransform = curveLine.drawTransform = holder;

		transform.position = Vector3.up * 0.2f;
		holder.localScale = Vector3.one;
		GenerateLines();
		transform.position = _position;
		SetupMirror();

		curveLine.texture = _curveLineTexture;
		doorLine.texture = _doorLineTexture;
	}

	private void SetSize(Vector2 size)
	{
		_size = size;
		// Size (2, 3) gives scale (2, 3, 1); z stays 1.
		canvas3D.localScale = Vector3.forward + (Vector3)size;
		SetBounds();
	}

	private void SetupMirror()
	{
		Vector3 scale = Vector3.one;

		scale.x = _mirrorHorizontal ? -1 : 1;
		scale.z = _mirrorVertical ? -1 : 1;
		holder.localScale = scale;
	}

	private void SetBounds()
	{
		Vector3 min;
		Vector3 max;
		Utils.GetTotalBounds(out min, out max, this.transform);
		// Bounds map world z to bottom and top, and world x to left and right.
		bottom = min.z;
		top = max.z;
		left = min.x;
		right = max.x;
	}
	
	private void OnDestroy()
	{
		VectorLine.Destroy(ref doorLine);
		VectorLine.Destroy(ref curveLine);
	}
}
