/*
 * Builds and maintains the floor-plan label for one room: a vertical layout holder carrying the
 * room name plus optional metric and imperial dimension labels. CreateRoomLabels destroys any
 * labels already attached to the room, creates an entity and fills in the room, camera, parent and
 * structure state. It then builds the holder and texts, wires a ProceduralView to this object as
 * creator, refresher and destroyer, and attaches a placement helper. Refresh finds a text area
 * inside the floor polygon, pulls the room's outline box in toward the label centre wherever walls
 * cross it, and positions and sizes the holder. SetFontSize fits the holder into that area,
 * rotated if needed, picks a font size from the camera zoom, and shows or hides the three texts
 * together.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

namespace Walkthrough2D {

    public class RoomLabel : RoomLabelBase, ViewCreator, ViewDestroyer, ViewRefresher {

		/// <summary>
		/// Invoked from SetFontSize with true after the texts are shown and false when they are
		/// hidden for being too small; it is not raised when the floor is hidden or empty.
		/// </summary>
		public static System.Action<bool> onTextHide;
		Transform parent;
		public override RoomLabel roomLabel => this;
		public MetricLabel metricLabel { get; private set; }
		public ImperialLabel imperialLabel { get; private set; }
		public ArchRoom _room { get; private set; }
		/// <summary>
		/// Room area captured once in CreateRoomLabels; nothing in this class updates it
		/// afterwards.
		/// </summary>
		public float recordedArea { get; private set; }
		public GameObject createdView { get; private set; }
		public ProceduralView view { get; private set; }
		public bool _is3D { get; private set; }
		public MmCamera viewingCamera { get; private set; }

		const string GAMEOBJECT_NAME = "RoomLabel";
		VerticalLayoutGroup holderLayout;
		public string Name { get { return _name; } }
		/// <summary>
		/// Unpadded size given by SetEnclosedRoomSize during Refresh. AvoidWallDimensionSpace
		/// shrinks only a copy, so repeated font updates always start from this baseline.
		/// </summary>
		private Vector2 assignedRectSize;
		string _name;
		/// <summary>
		/// Lower-cased copy of the name set by SetNameFromRoomName, which IsNameOutdated compares
		/// against the room; it is null until that method first runs.
		/// </summary>
		string _loweredName;
		public PlaceableRoomLabel placement { get; private set; }
		W2DStructure structure;
		public APEXInputField _editLabelInputField;
		public RoomLabelBase editedLabel;
		public string preEditName;
		const int CORNER_COUNT = 4;
		const int MAX_PASS = 10;

		/// <summary>
		/// Rotating 90° about X lays the holder's local XY plane flat on the floor plane, and it is
		/// lifted 0.05 units above it.
		/// </summary>
		public static GameObject CreateRoomNameHolder() {
			GameObject roomNameHolder = new GameObject("RoomNameHolder");
			var transform = roomNameHolder.transform;
			transform.localEulerAngles = new Vector3(90f, 0f, 0f);
			transform.localPosition = new Vector3(0f, 0f + 0.05f, 0f);
			return roomNameHolder;
		}

		/// <summary>
		/// Same flat orientation as the room name holder, but placed 2.4 units up.
		/// </summary>
		public static GameObject CreateRoomName3DHolder() {
			GameObject roomName3DHolder = new GameObject("RoomName3DHolder");
			var transform = roomName3DHolder.transform;
			transform.localEulerAngles = new Vector3(90f, 0f, 0f);
			transform.localPosition = new Vector3(0f, 2.4f, 0f);
			return roomName3DHolder;
		}

		/// <summary>
		/// Returns null for a null room. Any RoomLabel already in room.labels triggers
		/// DestroyEntity, which tears down every label entry in that list, and the list is cleared
		/// afterwards. A label built with is3D true is not added to room.labels, so a later call
		/// will not reach it through this path. The name and dimension labels are created only
		/// after Create has set the entity's core GameObject, and the view and placement are
		/// attached last.
		/// </summary>
		public static RoomLabel CreateRoomLabels(ArchRoom room,
			MmCamera viewingCamera, Transform parent,
			W2DStructure structure, 
			bool showRoomName = true, bool showMetricDimension = true, bool showImperialDimension = true, bool is3D = false) {

			if (room == null) {
				return null;
			}

			for (int i = 0; i < room.labels.Count; i++) {
				if (room.labels[i] != null && room.labels[i] is RoomLabel) {
					DestroyEntity((RoomLabel)room.labels[i]);
				}
			}
			room.labels.Clear();

			BaseEntity entity = BaseEntity.Create();
			RoomLabel roomLabel = entity.AddComponent<RoomLabel>();
			if(!is3D) {
				room.labels.Add(roomLabel);
			}
			entity.cached.roomLabelReference = roomLabel;
			entity.cached.labelReference = roomLabel;
			roomLabel._room = room;
			roomLabel.viewingCamera = viewingCamera;
			roomLabel.parent = parent;
			roomLabel._is3D = is3D;
			roomLabel.recordedArea = room.area;
			roomLabel.structure = structure;
			roomLabel.Create();					// Create Game Objects
			roomLabel.CreateNameAndDimensions(showRoomName, showMetricDimension, showImperialDimension);
			(roomLabel.view = entity.AddComponent<ProceduralView>()).SetCreator(roomLabel).SetRefresher(roomLabel).SetDestroyer(roomLabel);
			roomLabel.placement = PlaceableRoomLabel.Create(structure, roomLabel, parent);

			return roomLabel;
		}

		// Methods =================
		void CreateNameAndDimensions(bool showRoomName, bool showMetricDimension, bool showImperialDimension) {
			// Resetting both references means SetFontSize and RefreshRoomDimensions skip any
			// dimension label that was not requested.
			metricLabel = null;
			imperialLabel = null;
			if(showRoomName) {
				CreateRoomName();
			}
			if(showImperialDimension) {
				imperialLabel = ImperialLabel.CreateImperialLabel(this);
			}
			if(showMetricDimension) {
				metricLabel = MetricLabel.CreateMetricLabel(this);
			}
		}
		/// <summary>
		/// Reads the floor mesh on every call; a hidden floor or an empty mesh yields "Void" in
		/// place of the stored room name.
		/// </summary>
		public override string GetStoredText() {
			Vector3[] vertices = room.floorObj.GetComponent<MeshFilter>().mesh.vertices;
			if(room.IsFloorHidden() || vertices.Length == 0) {
				return "Void";
			}
			return room.roomName;
		}
		public override void EditLabel() {
			// Edits start from the displayed name, which may already contain a line break added by
			// UpdateRoomName. The extra menu button opens the room-type picker.
			EditLabel(this, _name, true);
			ShowMenuButton(true);
			AddMenuButtonListener(OnMenuButtonClicked);
		}
		public override void StopLabelEdit() {
			// Does nothing unless an edit is in progress.
			if(!isEditing) {
				return;
			}
			string value = _editLabelInputField.inputField.text;
			value = value.Trim();
			// The trimmed text goes through room.SetRoomName. If the room rejects it, both the
			// label text and the room name are put back to preEditName.
			if(room.SetRoomName(value, true, true)) {
				_name = value;
			} else {
				labelTMP.text = room.roomName = preEditName;	// Restore original name
			}
			preEditName = null;
			StopLabelEdit(this);
		}

		void CreateRoomName() {
			CreateLabel("Room_Name", false);
			SetNameFromRoomName();
		}

		/// <summary>
		/// Adding a VerticalLayoutGroup gives the new object a RectTransform. Children are stacked
		/// and centred without stretching their height. When the room's floor is hidden, the holder
		/// is pushed 3 units along its local z.
		/// </summary>
		public void Create() {
			GameObject gameObject = new GameObject(GAMEOBJECT_NAME);
			holderLayout = gameObject.AddComponent<VerticalLayoutGroup>();
			if (room.IsFloorHidden()) {
				RectTransform rect = gameObject.GetComponent<RectTransform>();
				rect.localPosition = new Vector3(0f, 0f, 3f);
			}
			holderLayout.childForceExpandHeight = false;
			holderLayout.childAlignment = TextAnchor.MiddleCenter;
			entity.core.SetCore(gameObject);
		}

		public bool IsNameOutdated() {
			// True before any name has been set, or once the room's lower-cased name differs from
			// the one last captured.
			return _loweredName == null || room.loweredRoomName != _loweredName;
		}
		void ArrangeLayout() {
			// The holder is sized first, then the layout is rebuilt immediately so the children's
			// positions match the new size in the same frame, before SetFontSize measures text
			// visibility.
			AvoidWallDimensionSpace();
			LayoutRebuilder.ForceRebuildLayoutImmediate(holderLayout.transform as RectTransform); // WARN 强制布局
			holderLayout.GetComponent<VerticalLayoutGroup>().enabled = true;
		}

		private void AvoidWallDimensionSpace() {
			// The padding is 40 canvas-scaled pixels in sketch or area mode, plus 0.4 cm in
			// pixels, converted to world units through the camera's units per pixel. It is
			// subtracted from each axis of the assigned size and clamped so neither axis goes
			// below zero.
			float additionalSpace = 0f;
			if (CameraController.self.sketchMode || CameraController.self.areaMode) {
				additionalSpace += 40f * UIHelper.canvasScaleFactor;
			}
			float dimensionSize = ScalarConversion.CentimeterToPixels(0.4f);
			additionalSpace += dimensionSize;
			RectTransform rect = holderLayout.transform as RectTransform;
			float padding = additionalSpace * ScalarConversion.UnitsPerPixel(viewingCamera.unityCamera);
			Vector2 size = this.assignedRectSize;
			size.x -= (padding < size.x ? padding : size.x);
			size.y -= (padding < size.y ? padding : size.y);
			// Label rotation, taken from the rect's negated local z angle and normalised by
			// Utils.StandardAngle.
			float roomRotation = Utils.StandardAngle(-rect.localEulerAngles.z);
			// An unrotated label, or one whose padded area collapsed, takes the padded size
			// directly. In preview mode its height is kept at 3 or more.
			if (roomRotation == 0f || size.x <= 0f || size.y <= 0f) {
				if(CameraController.self.previewMode) {
					size.y = Mathf.Max(size.y, 3f);
				}
				rect.sizeDelta = size;
				return;
			}

			// Folds the angle into 0..90 and then into 0..1. For example, 30° gives 0.33, 120°
			// becomes 60° and gives 0.67, and 200° becomes 20° and gives 0.22.
			float extendedRoomRotation = roomRotation;
			if(extendedRoomRotation >= 180f)
				extendedRoomRotation -= 180f;
			if(extendedRoomRotation >= 90f)
				extendedRoomRotation = 180f - extendedRoomRotation;
			extendedRoomRotation /= 90f;

			// Width and height swap progressively as the rotation nears 90°. For a 6×2 area at
			// 45°, t is 0.5 and both components become 4.
			float horizontalComponent = Mathf.Lerp(size.x, size.y, extendedRoomRotation);
			float verticalComponent = Mathf.Lerp(size.y, size.x, extendedRoomRotation);
			Quaternion negationRotation = Quaternion.Euler(0f, roomRotation, 0f);
			// Two corners of the rotated box are normalised by the first corner's length into
			// directions. Each direction is intersected with the line through (size.x,0,0) along
			// forward and the line through (0,0,size.y) along right, keeping the nearest hit.
			Vector3[] rectCorners = new Vector3[2] {
					negationRotation * new Vector3(+horizontalComponent, 0f, verticalComponent),
					negationRotation * new Vector3(-horizontalComponent, 0f, verticalComponent)
				};
			float magnitude = rectCorners[0].magnitude;
			rectCorners[0] /= magnitude;
			rectCorners[1] /= magnitude;
			float sqrMagnitude;
			float detectSqrMagnitude = float.MaxValue;
			for (int i = 0; i < 2; i++) {
				Vector3 intersection;
				if (Utils.IsectRaysXZ(out intersection, Vector3.zero,
					rectCorners[i], new Vector3(size.x, 0f, 0f), Vector3.forward)) {
					sqrMagnitude = intersection.sqrMagnitude;
					if (sqrMagnitude < detectSqrMagnitude) {
						detectSqrMagnitude = sqrMagnitude;
					}
				}
				if (Utils.IsectRaysXZ(out intersection, Vector3.zero,
					rectCorners[i], new Vector3(0f, 0f, size.y), Vector3.right)) {
					sqrMagnitude = intersection.sqrMagnitude;
					if (sqrMagnitude < detectSqrMagnitude) {
						detectSqrMagnitude = sqrMagnitude;
					}
				}
			}

			// Scale factor equals nearest hit distance over the original corner length, so the
			// rotated box shrinks uniformly until a corner meets a boundary. A corner length of 5
			// with a nearest hit at 4 scales both sides by 0.8.
			magnitude = Mathf.Sqrt(detectSqrMagnitude) / magnitude;
			horizontalComponent *= magnitude;
			verticalComponent *= magnitude;
			rect.sizeDelta = new Vector2(horizontalComponent, verticalComponent);

			// Debug outlines: blue for the assigned size, yellow for the padded size, and yellow
			// rotated for the final rect.
			if(CameraController.self.showRoomLabelBounds) {
				Bounds bounds = new Bounds();
				// Assigned
				bounds.center = W2DUtils.GetTransform(roomLabel).position;
				bounds.size = new Vector3(assignedRectSize.x, 0f, assignedRectSize.y);
				Utils.DebugDrawBounds(bounds, Color.blue, 0f, null, 0f, false);
				// Rebuild
				bounds.size = new Vector3(size.x, 0f, size.y);
				Utils.DebugDrawBounds(bounds, Color.yellow, 0f, null, 0f, false);
				// Rect
				bounds.size = new Vector3(rect.sizeDelta.x, 0f, rect.sizeDelta.y);
				Utils.DebugDrawBounds(bounds, Color.yellow, 0f, null, roomRotation, false);
			}
		}

		public void SetFontSize() {
			// Layout runs before the early return, so the holder is sized even when there is no
			// name text.
			ArrangeLayout();
			if (labelTMP == null) {
				return;
			}

			// Size constant factors
			float cameraSize = viewingCamera.orthographicSize / (viewingCamera.unityCamera.pixelHeight / 2f);
			cameraSize *= UIHelper.canvasScaleFactor;
			bool isPreview = CameraController.self.preview.isOnPreviewMode;

			// Compute the current font size
			// use some text metric from theme json
			float fontSizeMin = UITheme.text_b2.size;
			// In preview both bounds are the b2 theme size, so only visibility varies and the size
			// does not.
			float fontSizeMax = isPreview ? UITheme.text_b2.size : UITheme.text_b1.size;
			float ratio = 1f;
			float fontSize = GetFontSize(labelTMP, fontSizeMin, fontSizeMax, cameraSize, out ratio);

			// Apply that font size
			labelTMP.fontSize = fontSize;
			if (metricLabel != null) metricLabel.labelTMP.fontSize = fontSize;
			if (imperialLabel != null) imperialLabel.labelTMP.fontSize = fontSize;

			// A positive ratio means the text is visible; preview always takes this branch.
			if (ratio > 0f | isPreview) { // If visible, update the label
				Vector3[] vertices = room.floorObj.GetComponent<MeshFilter>().mesh.vertices;
				if(room.IsFloorHidden() || vertices.Length == 0) {
					//在sketch模式下的某个时间段labelTMP.gameObject.setActive(false)会失效
					//比如这个时候我们打开高度模块
					//理论上findByName的来的的对象应该是null, 但是显示依然激活了
					//暂时只能用推迟1帧的方法解决一下
					Utils.CallMethodNextFrame(() => {
						if (labelTMP != null && CameraController.self.sketchMode) {
							labelTMP.gameObject.SetActive(false);
						}
					});
					labelTMP.gameObject.SetActive(false);
					if (metricLabel != null) metricLabel.labelTMP.gameObject.SetActive(false);
					if (imperialLabel != null) imperialLabel.labelTMP.gameObject.SetActive(false);
				} else if(isPreview) {
					// In preview each text keeps whatever active state it already had.
					if (labelTMP.gameObject.activeSelf) {
						labelTMP.gameObject.SetActive(true);
					}
					if (metricLabel != null && metricLabel.labelTMP.gameObject.activeSelf) {
						metricLabel.labelTMP.gameObject.SetActive(true);
					}
					if (imperialLabel != null && imperialLabel.labelTMP.gameObject.activeSelf) {
						imperialLabel.labelTMP.gameObject.SetActive(true);
					}
					onTextHide?.Invoke(true);
				} else {
					labelTMP.gameObject.SetActive(true);
					if (metricLabel != null) metricLabel.labelTMP.gameObject.SetActive(true);
					if (imperialLabel != null) imperialLabel.labelTMP.gameObject.SetActive(true);
					onTextHide?.Invoke(true);
				}
				// With a hidden floor and modeStatus 4, the name text is switched back on after
				// the hide above and shows "Void".
				if (room.IsFloorHidden() && CameraController.self.modeStatus == 4) {
					labelTMP.gameObject.SetActive(true);
				}
			} else { // Label is too small, hide it
				labelTMP.gameObject.SetActive(false);
				if (metricLabel != null) metricLabel.labelTMP.gameObject.SetActive(false);
				if (imperialLabel != null) imperialLabel.labelTMP.gameObject.SetActive(false);
				onTextHide?.Invoke(false);
			}
			// Outside preview the name wraps onto two lines whenever ratio is below 1. For
			// example, ratio 0.5 wraps and ratio 1 stays on one line. In preview it wraps only
			// when ratio is 0 or less.
			UpdateRoomName(isPreview ? (ratio <= 0f) : ratio < 1f );
		}
		/// <summary>
		/// Compute the font size for a specific TextMeshPro label.
		/// </summary>
		float GetFontSize(TextMeshPro textMeshPro, float fontSizeMin, float fontSizeMax, float scaleFactor, out float ratio) {
			// The maximum is scaled by the room's label scale and kept at least 0.01 above the
			// minimum, so the range is never empty or inverted. For example, min 12, max 16 and
			// scale 0.5 give 8, which is raised to 12.01.
			fontSizeMax *= room.roomLabelScale;
			if (fontSizeMax < fontSizeMin + 0.01f) {
				fontSizeMax = fontSizeMin + 0.01f;
			}

			float zRot = W2DUtils.GetTransform(roomLabel).localEulerAngles.z;
			// The ratio comes from TMPVisibility for the label's current z rotation. Mathf.Lerp
			// clamps it to 0..1, so a negative ratio still yields the minimum size.
			ratio = TMPVisibility.Instance.ComputeTextSizeRatio(fontSizeMin, fontSizeMax, textMeshPro, viewingCamera.unityCamera, zRot);
			fontSizeMin *= scaleFactor;
			fontSizeMax *= scaleFactor;
			return Mathf.Lerp(fontSizeMin, fontSizeMax, ratio);
		}
		void SetFontSize(TextMeshPro textMeshPro, float fontSizeMin, float fontSizeMax, float scaleFactor) {
			// Same computation as GetFontSize, but it applies the size and the visibility to this
			// single text itself, which stays visible when ratio is positive or previewMode is on.
			fontSizeMax *= room.roomLabelScale;
			if (fontSizeMax < fontSizeMin + 0.01f) {
				fontSizeMax = fontSizeMin + 0.01f;
			}

			float zRot = W2DUtils.GetTransform(roomLabel).localEulerAngles.z;
			float ratio = TMPVisibility.Instance.ComputeTextSizeRatio(fontSizeMin, fontSizeMax, textMeshPro, viewingCamera.unityCamera, zRot);
			fontSizeMin *= scaleFactor;
			fontSizeMax *= scaleFactor;
			if (ratio > 0f || CameraController.self.previewMode) {	// If visible, update the label
				textMeshPro.fontSize = Mathf.Lerp(fontSizeMin, fontSizeMax, ratio);
				textMeshPro.gameObject.SetActive(true);
			} else {
				textMeshPro.gameObject.SetActive(false);
			}
		}
		void SetDimensionFontSize(TextMeshPro dimensionTMP, float scaleFactor, bool canShowDimension) {
			// Leaves the text untouched when it is null or not allowed; otherwise the range is the
			// b3 to h3 theme sizes.
			if (dimensionTMP == null) {
				return;
			}
			if(!canShowDimension) {
				return;
			}
			SetFontSize(dimensionTMP, UITheme.text_b3.size, UITheme.text_h3.size, scaleFactor);
		}

		void UpdateRoomName(bool nextLine = true) {
			// Only _name changes here, not _loweredName, so IsNameOutdated still compares against
			// the last SetNameFromRoomName.
			string roomName = GetStoredText();
			roomName = SetRoomNameToNextLine(roomName, nextLine);
			_name = labelTMP.text = roomName;
		}

		public static void DestroyEntity(RoomLabel roomName) {
			// Every entry in the room's labels list is removed from the structure's collection for
			// its type, its selectables are cleared, and its entity is destroyed. Only then is
			// this label's holder destroyed. The list itself is left for the caller to clear.
			W2DStructure structure = roomName.structure;
			for (int i = 0; i < roomName.room.labels.Count; i++) {
				RoomLabelBase rn = roomName.room.labels[i];
				if (rn is RoomLabel) {
					structure.roomLabels.Remove((RoomLabel)rn);
				} else if (rn is MetricLabel) {
					structure.metricLabels.Remove((MetricLabel)rn);
				} else if (rn is ImperialLabel) {
					structure.imperialLabels.Remove((ImperialLabel)rn);
				}
				rn.RemoveSelectables(structure);
				BaseEntity.DestroyEntity(rn.entity);
			}
			roomName.Destroy();
		}
		public void Destroy() {
			// Destroys the holder GameObject only when transform2D exists.
			if(transform2D != null) {
				Utils.DestroyObject(transform2D.gameObject, true, false);
			}
		}
		public void Refresh() { // Refresh RoomName when mesh regenerate
			// Bails out without a text object, a room or a mesh; a missing cached outline stops it
			// below too.
			if (labelGO == null || room == null || !room.IsMeshExisting()) {
				return;
			}

			// CreateTextBounds works in XY, so its y is world z. newPosition moves that value into
			// z and takes the room's height, giving the label centre in world XZ.
			Bounds textBounds = CreateTextBounds(room);
			Vector3 position = textBounds.center;
			Vector3 size = textBounds.size;
			Vector3 newPosition = position;
			newPosition.z = newPosition.y;
			newPosition.y = room.transform.position.y;
			float height = newPosition.y;

			Vector2[] outlines = room.cachedOutline;
			if(outlines == null || outlines.Length < 1) {
				return;
			}

			// Axis-aligned box of the room outline at label height.
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

			for (int n = 0; n < outlines.Length; n++) {
				Vector3 point = Utils.To3D(outlines[n], height);
				min = Vector3.Min(min, point);
				max = Vector3.Max(max, point);
			}

			float minX = min.x;
			float maxX = max.x;
			float maxZ = max.z;
			float minZ = min.z;

			var indexFloorCornerA = 0;
			var indexFloorCornerB = 1;
			var indexFloorCornerC = 2;
			var indexFloorCornerD = 3;
			// Arrays run A(minX,maxZ), C(maxX,maxZ), D(maxX,minZ), B(minX,minZ) around the box.
			// The index names do not match their array slots, and the reads below map them back
			// correctly.
			Vector3 cornerA = new Vector3(minX, height, maxZ);
			Vector3 cornerB = new Vector3(minX, height, minZ);
			Vector3 cornerC = new Vector3(maxX, height, maxZ);
			Vector3 cornerD = new Vector3(maxX, height, minZ);
			Vector3[] vectors = new[] { cornerA, cornerC, cornerD, cornerB };
			Vector3[] corners = new[] { cornerA, cornerC, cornerD, cornerB };


			// Walls come from the room and its direct child chain; only walls with both joints are
			// used. The segment from the centre to each corner is cut by the wall, and the corner
			// moves to any crossing nearer the centre.
			List<WallVec> docs = room.GetAllWallVecs();
			for(ArchRoom child=room.firstChild ; child != null ; child=child.nextChild ) {
				docs.AddRange(child.GetAllWallVecs());
			}
			foreach (WallVec w in docs) {
				if (w.startJoint != null && w.endJoint != null) {
					Vector3 wallVecStart = w.startPt;
					Vector3 wallVecEnd = w.endPt;
					wallVecStart.y = wallVecEnd.y = height;
					Vector3 wallVec = wallVecEnd - wallVecStart;
					for (int n = 0; n < 4; n++) {
						if (Utils.IsectLineSegmentsXZ(out Vector3 intersection, wallVecStart, wallVecEnd,
							newPosition, vectors[n]) != IsectType.Miss) {
							Vector3 sizeDiff = corners[n] - newPosition;
							if ((intersection - newPosition).sqrMagnitude < sizeDiff.sqrMagnitude) {
								corners[n] = intersection;
							}
						}
					}
				}
			}

			cornerA = corners[indexFloorCornerA];
			cornerC = corners[indexFloorCornerB];
			cornerB = corners[indexFloorCornerD];
			cornerD = corners[indexFloorCornerC];
			Vector3 gizmoPos = newPosition;

			// For each side, the coordinate nearer the centre is taken from its two corners, which
			// gives the tightest rectangle. For example, a left side with A.x at -3, B.x at -2 and
			// the centre at 0 uses -2.
			float minXVecA = CloserValue(cornerA.x, cornerB.x, gizmoPos.x);
			float minZVecB = CloserValue(cornerB.z, cornerD.z, gizmoPos.z);
			Vector3 minVecB = new Vector3(minXVecA, height, minZVecB);
			float maxXVecC = CloserValue(cornerC.x, cornerD.x, gizmoPos.x);
			float maxZVecA = CloserValue(cornerA.z, cornerC.z, gizmoPos.z);
			Vector3 maxVecA = new Vector3(maxXVecC, height, maxZVecA);

			Bounds sizeBounds = new Bounds();
			sizeBounds.SetMinMax(minVecB, maxVecA);
			// Width comes from x and depth from z, stored in y for the 2D rect.
			size.x = sizeBounds.size.x;
			size.y = sizeBounds.size.z;

			// Any recorded placement is applied after the default position. Sizing, name and
			// dimensions follow, and the font pass comes last because it depends on the size.
			SetTransform(parent, position);

			placement.ApplyRecordedPlacement();

			SetEnclosedRoomSize(size);
			SetNameFromRoomName();

			RefreshRoomDimensions();
			SetFontSize();
			_lastValidBounds = new Bounds();
		}
		float CloserValue(float one, float two, float reference) {
			// On a tie the second value is returned.
			return Mathf.Abs(one - reference) < Mathf.Abs(two - reference) ? one : two;
		}
		public void RefreshName() {
			SetNameFromRoomName();
			SetFontSize();
		}
		public void RefreshRoomDimensions() {
			if (metricLabel != null) {
				metricLabel.SetDimension();
			}
			if (imperialLabel != null) {
				imperialLabel.SetDimension();
			}
		}
		void SetNameFromRoomName() {
			// Called before the null check, so the floor mesh is read even when there is no text.
			string roomName = GetStoredText();
			if (labelTMP == null) {
				return;
			}
			if(room.IsFloorHidden()) {
				_name = labelTMP.text = "Void";
			} else {
				_name = labelTMP.text = roomName;
			}
			_loweredName = _name.ToLower();
			// The GameObject name uses the stored text, which can differ from the displayed text.
			W2DUtils.GetGameObject(entity).name = "RoomLabel-" + roomName;
		}

		void SetTransform(Transform parent, Vector3 localPosition) {
			transform2D.SetParent(parent);
			transform2D.localPosition = localPosition;
			transform2D.localEulerAngles = Vector3.zero;
		}

		void SetEnclosedRoomSize(Vector3 size) {
			// Labels outside the building get a fixed 4×4 assigned size and their rect is left
			// untouched.
			if (!room.isLabelInsideBuilding) {
				assignedRectSize = new Vector2(4, 4);
				return;
			}
			var rect = transform2D as RectTransform;
			if(CameraController.self.previewMode) {
				size.y = Mathf.Max(size.y, 3f);
			}
			// Assigning to sizeDelta drops z; a minimum height of 3 applies in preview.
			rect.sizeDelta = size;
			assignedRectSize = size;
		}
		string SetRoomNameToNextLine(string name = "", bool nextLine = true) {
			// Splits at the first space only. Wrapping happens only when both parts have four or
			// more characters: "Living Room" becomes "Living\nRoom", while "Bed Room" stays
			// unchanged.
			var names = name.Split(new[] { ' ' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
			if (names.Length > 1 && names[0].Length >= 4 && names[1].Length >= 4) {
				if (nextLine) {
					name = string.Format("{0}\n{1}", names[0], names[1]);
				} else {
					name = string.Format("{0} {1}", names[0], names[1]);
				}
			}
			return name;
		}

		static Vector3[] cachedCornerArray = new[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
		/// <summary>
		/// Returns bounds in XY, with world z stored in y. The rays reach twice the room's total
		/// size, so they pass beyond the floor polygon. Hidden or empty floors use the cached floor
		/// mesh for the interior start point and the outline.
		/// </summary>
		static Bounds CreateTextBounds(ArchRoom room) {
			Bounds bounds = new Bounds();
			Vector3 size = ConvertXZIntoXY(Utils.GetTotalBounds(room.transform).size * 2f);
			MeshFilter usedFloor;
			Vector3[] vertices = room.floorObj.GetComponent<MeshFilter>().mesh.vertices;
			if(room.IsFloorHidden() || vertices.Length == 0) {
				usedFloor = room.cachedRoomFloor.GetComponent<MeshFilter>();
			} else {
				usedFloor = room.floorObj.GetComponent<MeshFilter>();
			}
			Mesh floorMesh = usedFloor.sharedMesh;
			Vector3 gizmoPos = ConvertXZIntoXY(Utils.GetPtInFlatMesh(floorMesh));
			Vector3[] floorVertices = floorMesh.vertices;
			// mesh.vertices returns a copy, so converting it to world space in place leaves the
			// mesh unchanged.
			Utils.ToWorldNonAlloc(floorVertices, room.transform);
			Vector2[] floorWorldVertices = Utils.To2D(floorVertices);

			// The first pass measures the vertical extent through the interior point. The second
			// measures the horizontal extent through the middle of that span, which supplies the
			// width and the centre.
			Bounds innerBound = GetBoundValuesAtPlane(floorWorldVertices, gizmoPos, size, 1);
			bounds.size = new Vector3(0.0f, innerBound.size.y);

			Bounds outerBound = GetBoundValuesAtPlane(floorWorldVertices, innerBound.center, size, 0);
			bounds.size += new Vector3(outerBound.size.x, 0f);
			bounds.center = outerBound.center;
			return bounds;
		}
		private static Vector3 ConvertXZIntoXY(Vector3 vector) {
			vector.y = vector.z;
			vector.z = 0f;
			return vector;
		}

		private static Bounds GetBoundValuesAtPlane(Vector2[] polygon, Vector3 origin, Vector3 size, int plane = 0) {
			// Casts from origin forward and backward along the chosen axis, sharing one edge
			// index. The extent is the difference between the two hits on that axis, and the
			// centre is their midpoint. Callers read only that axis of the size.
			Bounds bounds = new Bounds();
			var index = 0;
			var count = 2;
			Vector3[] pointInPlane = new Vector3[2];
			for (int i = 0; i < count; i++) {
				var direction = i == 0 ? 1 : -1;
				Vector3 point = AddPointAtPlane(origin, direction * size, plane);
				Utils.IsectLineAndPoly(out Vector2 hitpoint, ref index, origin, point, polygon, false);
				pointInPlane[i] = hitpoint;
			}
			Vector3 boundsSize = AddPointAtPlane(pointInPlane[0], -pointInPlane[1], plane);
			boundsSize.x = Mathf.Abs(boundsSize.x);
			boundsSize.y = Mathf.Abs(boundsSize.y);
			bounds.size = boundsSize;
			bounds.center = (pointInPlane[0] + pointInPlane[1]) / 2f;
			return bounds;
		}
		/// <summary> Set the sum of the 2 vectors at the plane (0 = XZ, 1 = XY) </summary>
		private static Vector3 AddPointAtPlane(Vector3 pt1, Vector3 pt2, int plane = 0) {
			// Only one component changes; the other two stay as in pt1.
			if (plane == 0) {
				pt1.x += pt2.x;
			} else {
				pt1.y += pt2.y;
			}
			return pt1;
		}


		/// <summary>
		/// OnMenuButtonClicked 
		/// </summary>
		void OnMenuButtonClicked() {
			Debug.Log("OnMenuButtonClicked");
			// Opens the room-type picker for this label, then ends editing, which commits the
			// typed name through StopLabelEdit.
			SelectionMenuManager.Instance.SetAndShowViewHandler("RoomType");
			SelectRoomTypeDelegatesHandler.OnRoomTypeOpen(SelectionMenuManager.Instance.currentViewHandler, this);
			StopLabelEdit();
		}
	}
}
