/*
 * Resizes wall openings and placed objects from numeric slider or text input. Every call shares
 * static state, so each flow runs as an initialize, update, end sequence. For openings,
 * SetSizeProperty computes each dimension's current value and range, and InitializeOpeningResize
 * snapshots the edges. UpdateOpeningResize then turns each new value into a delta from that
 * snapshot, checks it with OpeningHandler.CanResize and resizes, and EndResizeOpening clears the
 * snapshot and refreshes the UI. For objects, InitializeObjectResize records undo, temporarily
 * selects and picks up the object and decides which axes may change. UpdateObjectResize rewrites
 * dimensions by scale type, and EndObjectResize puts the object down or returns it, then restores
 * the selection.
 */
using System;
using System.Linq;
using UnityEngine;

public class ResizeHandler : MonoBehaviour
{
		/// <summary>
		/// Captured once when the class is first used; most methods instead read
		/// CameraController.self at each call.
		/// </summary>
		private static CameraController cameraController = CameraController.self;
		private static bool isSlider = false;
		/// <summary>
		/// Per-axis flags, index 0 for X/width, 1 for Y/height and 2 for Z/depth;
		/// InitializeObjectResize sets them and UpdateObjectResize ignores a key whose axis is
		/// false.
		/// </summary>
		private static bool[] isResizeAllowed = new bool[3];
		/// <summary>
		/// Set by InitializeOpeningResize so later calls during the same drag keep the first
		/// snapshot; cleared again by EndResizeOpening.
		/// </summary>
		private static bool initializeResizeOpening = false;
		public static bool IsResizingWithSlider { get { return isSlider; } }
		/// <summary>
		/// Snapshot of the opening's edges at the start of a resize; every update is computed from
		/// these rather than the live opening, so repeated updates don't compound their deltas.
		/// </summary>
		private static float startOpening;
		private static float endOpening;
		private static float topOpening;
		private static float bottomOpening;
		/// <summary>
		/// Last result of SetSizeProperty; UpdateOpeningResize reads each entry's value as the
		/// baseline for its delta, so SetSizeProperty must run before updates.
		/// </summary>
		private static SizeEvaluator.SizeProperty sizeProperty;

		//ensures proper Undo behaviors
		private static GameObject backupParent = null;
		/// <summary>
		/// Selection that was active before SelectObjectTemporary, restored by EndObjectResize.
		/// </summary>
		private static GameObject origSelectedObject;
		private static Vector3 scaleOffset;

		private SimpleTransform origTransform = new SimpleTransform();
		
		private static SizeEvaluator.SIZE _currentResizeKey;
		/// <summary>
		/// Collapses the key to an axis: HEIGHT, TOPDISTANCE and BOTTOMDISTANCE give HEIGHT; WIDTH
		/// and both side distances give WIDTH; anything else, such as DEPTH or PLASTERDIMENSION,
		/// gives NONE. The getter writes the result back to the field, so reading it after a
		/// LEFTSIDEDISTANCE update leaves the field at WIDTH.
		/// </summary>
		public static SizeEvaluator.SIZE currentResizeKey
		{
				get
				{
						if (_currentResizeKey == SizeEvaluator.SIZE.HEIGHT || _currentResizeKey == SizeEvaluator.SIZE.BOTTOMDISTANCE || _currentResizeKey == SizeEvaluator.SIZE.TOPDISTANCE)
								_currentResizeKey = SizeEvaluator.SIZE.HEIGHT;
						else if (_currentResizeKey == SizeEvaluator.SIZE.WIDTH || _currentResizeKey == SizeEvaluator.SIZE.LEFTSIDEDISTANCE || _currentResizeKey == SizeEvaluator.SIZE.RIGHTSIDEDISTANCE)
								_currentResizeKey = SizeEvaluator.SIZE.WIDTH;
						else
								_currentResizeKey = SizeEvaluator.SIZE.NONE;
						
						return _currentResizeKey;
				}
		}

		/// <summary>
		/// Builds one entry per dimension, each holding a current value and a min/max, from the
		/// opening, its wall and the side the camera sees. The variables named width hold
		/// opening.Height() and feed CreateHeight, and the ones named height hold ArcWidth() and
		/// feed CreateWidth.
		/// </summary>
		public static SizeEvaluator.SizeProperty SetSizeProperty(Opening opening)
		{
				sizeProperty = new SizeEvaluator.SizeProperty();

				CameraController cc = CameraController.self;
				Wall wall = opening.wall;
				
				// Which wall side the camera is on relative to the opening; it selects the
				// WallSide and decides whether left and right are swapped.
				int clickSide = wall.WhichSideIsPointOn(cc.GetCameraTransform().position, opening.GetTransform().position);
				WallSide wallSide = opening.GetWallSide(clickSide);
				bool isWindow = opening.isWindow;
				bool isDoor = opening.isDoor;
				Rect openingRect = Rect.MinMaxRect(opening.startDist, opening.bottom, opening.endDist, opening.top);
				openingRect = opening.GetOpeningRectWithBorder(openingRect, clickSide);
				float heightOffset = opening.GetHeightOffset();//in window case it takes in consideration bay window case

				// The visible side's ends as distances along the wall; WallStartEndSwap takes them
				// by ref and can reorder them.
				float start = wall.GetDistanceFromWorldPt(wallSide.start);
				float end = wall.GetDistanceFromWorldPt(wallSide.end);
				float internalHeight = wall.internalHeight;
				float floorOffset = wall.GetFloorOffset(clickSide);
				cc.WallStartEndSwap(ref start, ref end);
				
				float widthOpeningSizeValue = opening.Height();
				float widthMinValue = opening.minimumSize;
				float widthMaxValue = wall.internalHeight;
				
				float heightOpeningSizeValue = opening.ArcWidth();
				float heightMinValue = opening.minimumSize;
				float heightMaxValue = end - start;
				
				float depthPlasterOpeningSizeValueDimension = opening.DimensionPlaster();
				float depthPlasterMinValueDimension = opening.minimumSize;
				float depthPlasterMaxValueDimension = 8f;//8cm is max

				// Gap from the side's start to the opening, and from the opening to the side's
				// end. With start 0, end 400 and opening 100..190, left is 100 and right 210; seen
				// from the other side they swap to 210 and 100.
				float leftSideDistanceOpeningValue = opening.startDist - start;
				float rightSideDistanceOpeningValue = end - opening.endDist;
				if (clickSide != 0)
					Utils.Swap(ref leftSideDistanceOpeningValue, ref rightSideDistanceOpeningValue);
				
				float rightSideDistanceMinValue = 0f;
				// Either side gap can grow to the sum of both, 310 in that example, which puts the
				// opening against the far end.
				float rightSideDistanceMaxValue = rightSideDistanceOpeningValue + leftSideDistanceOpeningValue;
				
				float leftSideDistanceMinValue = 0f;
				float leftSideDistanceMaxValue = leftSideDistanceOpeningValue + rightSideDistanceOpeningValue;
				
				// Top gap runs from the opening top (plus heightOffset) to the wall's internal
				// height; bottom gap runs from the floor offset to the opening bottom and is
				// forced to 0 for a bay floor.
				float topOpeningSizeValue = internalHeight - (opening.top + heightOffset);
				float bottomOpeningSizeValue = opening.bottom + heightOffset - floorOffset;
				bottomOpeningSizeValue = opening.HasBayFloor ? 0f : bottomOpeningSizeValue;

				float topOpeningSizeMinValue = opening.bottom - openingRect.yMin;
				float topOpeningSizeMaxValue = bottomOpeningSizeValue + topOpeningSizeValue;

				// A bay ceiling opening replaces the top range with 0 up to wall height minus the
				// minimum size.
				if (opening.HasBayCeiling)
				{
					topOpeningSizeMinValue = 0f;
					topOpeningSizeMaxValue = widthMaxValue - opening.minimumSize;
				}
				
				float bottomOpeningSizeMinValue = 0f;
				// Non-door openings without a bay floor can sit at most one opening height below
				// the wall top; others get the full wall height.
				float bottomOpeningSizeMaxValue = !isDoor && !opening.HasBayFloor	? widthMaxValue - widthOpeningSizeValue : widthMaxValue;

				sizeProperty.CreateLeft(SizeEvaluator.SIZE.LEFTSIDEDISTANCE, Mathf.Abs(leftSideDistanceOpeningValue),leftSideDistanceMinValue, leftSideDistanceMaxValue);
				sizeProperty.CreateRight(SizeEvaluator.SIZE.RIGHTSIDEDISTANCE, Mathf.Abs(rightSideDistanceOpeningValue), rightSideDistanceMinValue, rightSideDistanceMaxValue);
				sizeProperty.CreateTop(SizeEvaluator.SIZE.TOPDISTANCE, Mathf.Abs(topOpeningSizeValue), bottomOpeningSizeMinValue, bottomOpeningSizeMaxValue);
				sizeProperty.CreateBottom(SizeEvaluator.SIZE.BOTTOMDISTANCE, Mathf.Abs(bottomOpeningSizeValue), topOpeningSizeMinValue, topOpeningSizeMaxValue);
				sizeProperty.CreateHeight(SizeEvaluator.SIZE.HEIGHT, Mathf.Abs(widthOpeningSizeValue), widthMinValue, widthMaxValue);
				sizeProperty.CreateWidth(SizeEvaluator.SIZE.WIDTH, Mathf.Abs(heightOpeningSizeValue),heightMinValue, heightMaxValue);
				sizeProperty.CreatePlasterDimension(SizeEvaluator.SIZE.PLASTERDIMENSION, Mathf.Abs(depthPlasterOpeningSizeValueDimension), depthPlasterMinValueDimension, depthPlasterMaxValueDimension);

				return sizeProperty;
		}

		/// <summary>
		/// Forces a fresh snapshot from the opening's current edges.
		/// </summary>
		public static void ResetOpeningResizeInitialization(Opening opening)
		{	
				initializeResizeOpening = false;
				InitializeOpeningResize(opening);
		}
		
		/// <summary>
		/// Snapshots only once until reset, and clears the current key.
		/// </summary>
		public static void InitializeOpeningResize(Opening opening)
		{
			if (!initializeResizeOpening)
			{
					startOpening = opening.startDist;
					endOpening = opening.endDist;
					topOpening = opening.top;
					bottomOpening = opening.bottom;
					_currentResizeKey = SizeEvaluator.SIZE.NONE;
					initializeResizeOpening = true;
			}
		}

		public static void StartSliderInput()
		{
			isSlider = true;
		}

		public static void EndSliderInput()
		{
				isSlider = false;
		}

		//you need to call InitializeOpeningResize before using this method
		//also you need to call EndResizeOpening when finish using this method
		public static void UpdateOpeningResize(Opening opening, string key, float value)
		{
				// Expects InitializeOpeningResize and SetSizeProperty first. For most keys the
				// delta is the stored value minus the requested one, applied to the snapshot
				// edges; the rectangle is checked by CanResize and only applied when not driven by
				// the scale widget.
				bool isWindow = opening.window != null;
				bool isDoor = opening.door != null;
				bool isSketch = !isWindow && !isDoor;
				float start = startOpening;
				float end = endOpening;
				float bottom = bottomOpening;
				float top = topOpening;
				// Enum.Parse throws if key is not a SIZE name.
				_currentResizeKey = (SizeEvaluator.SIZE) Enum.Parse(typeof(SizeEvaluator.SIZE), key); 
				// True only for a floor-only or ceiling-only bay; an opening with both or neither
				// gets false for each.
				bool isOpeningBayFloor = opening.HasBayFloor && !opening.HasBayCeiling;
				bool isOpeningBayCeiling = opening.HasBayCeiling && !opening.HasBayFloor;
				//StartSliderInput()/EndSliderInput() should only be used for scale widget in this case we modify width/height/depth values
				
				CameraController cc = CameraController.self;
				cc.scaleWidget.isScaling = true;
				Wall wall = opening.wall;
				int clickSide = wall.WhichSideIsPointOn(cc.GetCameraTransform().position, opening.GetTransform().position);
				Vector3 offset = Vector3.zero;
				// A plain window splits the change between top and bottom so it resizes around its
				// middle; others move only the top, and a bay ceiling moves only the bottom.
				// Height 120 set to 100 on a plain window gives 10, so top drops 10 and bottom
				// rises 10; on a door top drops 20.
				if (_currentResizeKey == SizeEvaluator.SIZE.HEIGHT)
				{
						bool isWindowFloor = opening.window && !isOpeningBayFloor && !isOpeningBayCeiling;
						float height = sizeProperty.height.value;
						float offsetValue = isWindowFloor ? (height - value) / 2f : height - value;
						
						//your top is going to be smaller
						if (!isOpeningBayCeiling)
								top = topOpening - offsetValue;

						//both top and bottom is going to be smaller
						if (isOpeningBayCeiling || isWindowFloor)
								bottom = bottomOpening + offsetValue;
				}
				else if (_currentResizeKey == SizeEvaluator.SIZE.WIDTH)
				{
						// Width changes around the centre: 90 set to 80 gives delta 5, start +5
						// and end -5.
						float delta = (sizeProperty.width.value - value)/ 2f;
						start = startOpening+ delta;
						end = endOpening - delta;
				}
				else if (_currentResizeKey == SizeEvaluator.SIZE.LEFTSIDEDISTANCE)
				{
						// Both edges move by the same amount, keeping the width; the sign flips on
						// side 1 because SetSizeProperty swapped left and right there. Left 100
						// set to 120 on side 0 gives delta -20, so start and end each grow by 20.
						float delta = sizeProperty.left.value - value;
						delta = (clickSide == 0) ? delta : -delta;
						start = startOpening - delta;
						end = endOpening - delta;//in this case we are moving left
						offset.x = delta * -1f;
				}
				else if (_currentResizeKey == SizeEvaluator.SIZE.RIGHTSIDEDISTANCE)
				{
						// Right 210 set to 200 on side 0 gives delta 10, moving both edges +10
						// towards the right end.
						float delta = sizeProperty.right.value - value;
						delta = (clickSide == 0) ? delta : -delta;
						start = startOpening + delta;
						end = endOpening + delta;//in this case we are moving right
						offset.x = delta * 1f;
				}
				else if (_currentResizeKey == SizeEvaluator.SIZE.TOPDISTANCE)
				{
						// A smaller top gap raises the top. Windows and window-type empty openings
						// move as a whole (bottom too, unless floor-only bay); doors only stretch
						// upward. Top never goes below minimumSize.
						float delta = sizeProperty.top.value - value;
						bool isOpeningOpeningBayCeiling = isWindow || isSketch && opening.emptyOpening.isWindowOpening;
						if (isOpeningOpeningBayCeiling && !isDoor)
						{
								top = topOpening + delta;
								if(!isOpeningBayFloor)
										bottom = bottomOpening + delta;
						}
						else
						{
								top = topOpening + delta;
						}
						
						if (top < opening.minimumSize)
								top = opening.minimumSize;

						offset.y = delta * 1f;
				}
				else if (_currentResizeKey == SizeEvaluator.SIZE.BOTTOMDISTANCE)
				{
						// A larger bottom gap lifts both edges, except a ceiling-only bay keeps
						// its top and a floor-only bay keeps its bottom. Bottom 90 set to 100
						// gives delta -10, so both rise 10; a bottom under minimumSize drops to 0.
						float delta = sizeProperty.bottom.value - value;
						if (!isOpeningBayCeiling)
								top = topOpening - delta;
						
						if (!isOpeningBayFloor)
								bottom = bottomOpening - delta;
						
						if(bottom < opening.minimumSize)
								bottom = 0f;

						offset.y = delta * -1f;

				}

				// Border is added the same way as in SetSizeProperty so the checked rectangle
				// matches the one the ranges came from.
				Rect rect = Rect.MinMaxRect(start, bottom, end, top);
				rect = opening.GetOpeningRectWithBorder(rect, clickSide);
				// With the scale widget, an axis collapsed to minimumSize or less falls back to
				// the opening's current edges.
				if (cc.scaleWidget.isUsingScaleWidget)
				{
						if (end - start <= opening.minimumSize)
						{
								start = opening.startDist;
								end = opening.endDist;
						}
						if (top - bottom <= opening.minimumSize)
						{
								top = opening.top;
								bottom = opening.bottom;
						}
				}

				// During scale widget use CanResize only validates; the opening is not resized
				// here.
				bool selectionAllowed = !cc.scaleWidget.isUsingScaleWidget;
				RectSide.SideResult result = OpeningHandler.CanResize(rect, opening, wall, opening.GetWallSide(clickSide), offset, selectionAllowed);
				bool isSuccess = result != null;
				if (isSuccess && selectionAllowed)
				{
						// Undo is opened only when an edge moved and outside slider mode; slider
						// sessions open it in StartResizeOpening.
						if (start != startOpening || end != endOpening || top != topOpening || bottom != bottomOpening)
								if(!isSlider) opening.StartChanging(UndoType.ResizeOpening);
						
						opening.Resize(start, end, top, bottom, result, selectionAllowed);
				}
				
				cc.scaleWidget.UpdateWidget();
				// Reading currentResizeKey maps side and top/bottom keys onto WIDTH or HEIGHT, so
				// the matching measurement lines appear.
				if (currentResizeKey == SizeEvaluator.SIZE.WIDTH)
						opening.ShowHorizontalMeasurmentLines(true, clickSide);
				else if(currentResizeKey == SizeEvaluator.SIZE.HEIGHT)
						opening.ShowVerticalMeasurmentLines(true, clickSide);
				
				CameraController.self.InformOpeningRefresh(opening );
		}

		//Using this methods indicates that this script is going to be the one managing the widget ScaleWidget
		public static void StartResizeOpening(Opening opening, UndoType undoType, bool _isSlider = false)
		{
				// Opens the undo change for the whole session and sets slider mode for later
				// updates.
				opening.StartChanging(undoType);
				isSlider = _isSlider;
				
		}

		public static void EndResizeOpening(Opening opening)
		{
				// Re-snapshots, then clears the flag at the end, so the next
				// InitializeOpeningResize takes a new snapshot; EndChanging follows the UI
				// refresh.
				ResetOpeningResizeInitialization(opening);
				
				CameraController cc = CameraController.self;
				SelectionMenuDelegate3D smd = SelectionMenuDelegate3D.Instance;
				smd.UpdateResizeData();
				cc.scaleWidget.UpdateWidget();
				smd.UpdateObjectBBox();
				_currentResizeKey = SizeEvaluator.SIZE.NONE;
				opening.ShowHorizontalMeasurmentLines(false, 0);
				opening.ShowVerticalMeasurmentLines(false, 0);
				int clickSide  = opening.wall.WhichSideIsPointOn(cc.GetCameraTransform().position, opening.GetTransform().position);
				opening.ShowSizeOfOpening(true, clickSide);
				isSlider = false;
				cc.isObjectOutOfBounds = false;
				cc.scaleWidget.isScaling = false;
				opening.EndChanging();
				CameraController.self.InformOpeningRefresh(opening );
				if(initializeResizeOpening)
						initializeResizeOpening = false;
		}

		/// <summary>
		/// Refuses to start while another object resize is flagged; the flag is set before any
		/// other work and cleared by EndObjectResize.
		/// </summary>
		public static void InitializeObjectResize(string key, bool _isSlider = true, ObjectInfo objectInfo = null)
		{
				if (ObjectInfo.isResizingByResizeHandler)
				{
						Utils.LogError("InitializeObjectResize: missing call to EndObjectResize()?");
						return;
				}
				ObjectInfo.isResizingByResizeHandler = true;

				if (objectInfo == null)
				{
						// Without an explicit object, uses the currently selected one.
						objectInfo = CameraController.self.selected2Dor3DObj.GetComponent<ObjectInfo>();
				}
				if (objectInfo == null)
				{
						Utils.LogError("InitializeObjectResize: objectInfo null");
						return;
				}
				if (backupParent != null)
				{
						backupParent = null;
				}
				// Undo is recorded before the object changes.
				UndoAction.Add(UndoType.ResizeObject, objectInfo.gameObject);
				CameraController.EnableCollisionDetection(objectInfo.gameObject, true);

				isSlider = _isSlider;
				CameraController cc = CameraController.self;
				cc.scaleWidget.PreScale(objectInfo.gameObject);

				// Prepares the touching state EndObjectResize uses for PutDown; the normal stays
				// up unless the parent, or in 2D mode the referenced wall side, supplies one.
				cc.touchingParent = objectInfo.transform.parent.gameObject;
				cc.touchingNormal = Vector3.up;//in case there is not parentWallSide
				backupParent = cc.touchingParent;
				
				WallSide parentWallSide = cc.touchingParent.GetComponent<WallSide>();
				if (parentWallSide == null && CameraController.self.is2DMode)
						parentWallSide = objectInfo.parentWallRef.Get();
				
				if (parentWallSide != null)
				{
						cc.touchingNormal = parentWallSide.GetNormal(objectInfo.transform.position);
				}

				cc.touchingCanSitOnParent = true;//this is because we are doing an operation, so it is safe to assume that
																				 //we still have the original object, but is still good to check

				//we need to select it because scaleWidget recognizes only one object
				//at a time
				origSelectedObject = cc.SelectObjectTemporary(objectInfo.gameObject);

				//we need to PickUp to cause the ScaleWidget to move, so when parentMask it is going
				//to cause the scale widget to keep the resize area
				objectInfo.PickUp(true, true, false, true);

				//detect which dimension cannot be resized
				ScaleWidget sw = cc.scaleWidget;
				// Starts with every face allowed; each face direction that IsDirectionAllowed
				// rejects clears the flag for that half-axis.
				bool isResizeZPositive = true, isResizeZNegative = true, isResizeYPositive = true, isResizeYNegative = true,
						 isResizeXPositive = true, isResizeXNegative = true;
				GameObject[] faces = sw.faces;
				
				SharedObjectInfo sharedObjectInfo = ObjectIdMap.Find(objectInfo.gameObject);
				
				for (int i = 0; i < faces.Length; i++)
				{
						Vector3 direction;
						Vector3 ignoreScale;
						int originalIndex;
						cc.scaleWidget.GetFaceWidgetInfo(i, out direction, out ignoreScale, out originalIndex, objectInfo.gameObject);
						//true means: this direction is possible
						if (!sw.IsDirectionAllowed(objectInfo, sharedObjectInfo, ignoreScale))
						{
								if(direction == Vector3.up)
										isResizeYPositive = false;
								else if(direction == Vector3.down)
										isResizeYNegative = false;
								else if(direction == Vector3.forward)
										isResizeZPositive = false;
								else if(direction == Vector3.back)
										isResizeZNegative= false;
								else if(direction == Vector3.right)
										isResizeXPositive = false;
								else if(direction == Vector3.left)
										isResizeXNegative = false;
						}
				}

				// Per axis, 0.5 when both faces may move, 0 when only the positive face may, 1
				// when only the negative face may; with neither, the axis is disabled in
				// isResizeAllowed. An object that can only grow upward gets y = 0.
				Vector3 centerScaleAxis = new Vector3(0.5f, 0.5f, 0.5f);
				_currentResizeKey = (SizeEvaluator.SIZE) Enum.Parse(typeof(SizeEvaluator.SIZE), key);
				isResizeAllowed[0] = isResizeAllowed[1] = isResizeAllowed[2] = true;
				if (isResizeXNegative && !isResizeXPositive)
				{
						centerScaleAxis.x = 1;
				}
				else if (isResizeXPositive && !isResizeXNegative)
				{
						centerScaleAxis.x = 0;
				}
				else if (!isResizeXNegative && !isResizeXPositive)
				{
						isResizeAllowed[0] = false;
				}
				
				if (isResizeYPositive && !isResizeYNegative)
				{
						centerScaleAxis.y = 0;
				}
				else if (isResizeYNegative && !isResizeYPositive)
				{
						centerScaleAxis.y = 1;
				}
				else if (!isResizeYPositive && !isResizeYNegative)
				{
						isResizeAllowed[1] = false;
				}
				
				if (isResizeZPositive && !isResizeZNegative)
				{
						centerScaleAxis.z = 0;
				}
				else if (isResizeZNegative && !isResizeZPositive)
				{
						centerScaleAxis.z = 1;
				}
				else if (!isResizeZPositive && !isResizeZNegative)
				{
						isResizeAllowed[2] = false;
				}

				//we need to make it relative in transform, because if we don't we need to wait a frame
				//to get the original position
				sw.StoreChildPositions(objectInfo.transform, centerScaleAxis);
		}
		

		//for sliders usage ...InitializeObjectResize so only update the values of the slider
		//but when you want to end it you need to call EndObjectResize()
		public static void UpdateObjectResize(ObjectInfo objectInfo, string key, float value)
		{
				// Slider callers must have called InitializeObjectResize. Otherwise, if no session
				// is flagged, the call starts one itself and ends it: at once when nothing
				// changes, or the next frame after scaling. If one is flagged, it returns.
				if (objectInfo == null)
						return;

				CameraController.self.CollisionCheck(objectInfo.gameObject, !cameraController.sketchMode);

				if (!isSlider)
				{
						//InitializeObjectResize() was not called properly
						if(ObjectInfo.isResizingByResizeHandler) 
								return;

						
						//InitializeObjectResize() was not called, returning isSlider
						InitializeObjectResize(key, false, objectInfo);
				}

				_currentResizeKey = (SizeEvaluator.SIZE) Enum.Parse(typeof(SizeEvaluator.SIZE), key);
				// Only the key's axis changes, and only if allowed; an unchanged result returns
				// early.
				Vector3 newDimension = objectInfo.dimensions;
				
				if ((int)_currentResizeKey == (int)SizeEvaluator.SIZE.WIDTH && isResizeAllowed[0])
				{
						newDimension.x = value;
				}
				else if (_currentResizeKey == SizeEvaluator.SIZE.HEIGHT && isResizeAllowed[1])
				{
						newDimension.y = value;
				}
				else if (_currentResizeKey == SizeEvaluator.SIZE.DEPTH && isResizeAllowed[2])
				{
						newDimension.z = value;
				}
				if (newDimension == objectInfo.dimensions)
				{
						if (!isSlider)
								EndObjectResize();

						return;
				}

				ScaleWidget sw = CameraController.self.scaleWidget;

				// Size of the widget's starting bounds, the reference for keeping proportions.
				Vector3 differenceOOB = sw.startMax - sw.startMin;
				
				// Objects without shared info count as Fixed and never scale.
				ScaleType scaleType = ScaleType.Fixed;
				SharedObjectInfo sharedObjectInfo = ObjectIdMap.Find(objectInfo.gameObject);
				if (sharedObjectInfo != null)
				{
						scaleType = sharedObjectInfo.scaleType;
				}

				if (scaleType == ScaleType.Fixed)
				{
						if (!isSlider)
								EndObjectResize();

						return;
				}
				// Scales the other axes by the same ratio: bounds 100x50x40 with width set to 200
				// gives ratio 2, height 100 and depth 80.
				if (scaleType == ScaleType.AspectOverall)
				{
						if ((int)_currentResizeKey == (int)SizeEvaluator.SIZE.WIDTH)
						{
								newDimension.y = (newDimension.x / differenceOOB.x) * differenceOOB.y;
								newDimension.z = (newDimension.x / differenceOOB.x) * differenceOOB.z;
						}
						else if (_currentResizeKey == SizeEvaluator.SIZE.HEIGHT)
						{
								newDimension.x = (newDimension.y / differenceOOB.y) * differenceOOB.x;
								newDimension.z = (newDimension.y / differenceOOB.y) * differenceOOB.z;
						}
						else if (_currentResizeKey == SizeEvaluator.SIZE.DEPTH)
						{
								newDimension.x = (newDimension.z / differenceOOB.z) * differenceOOB.x;
								newDimension.y = (newDimension.z / differenceOOB.z) * differenceOOB.y;
						}
				}
				else if (scaleType == ScaleType.AspectFlat)
				{
						if ((int)_currentResizeKey == (int)SizeEvaluator.SIZE.WIDTH)
						{
								newDimension.z = (newDimension.x / differenceOOB.x) * differenceOOB.z;
						}
						else if (_currentResizeKey == SizeEvaluator.SIZE.DEPTH)
						{
								newDimension.x = (newDimension.z / differenceOOB.z) * differenceOOB.x;
						}
				}
				
				CameraController.self.UpdateObjectOutOfBoundsValue();
				CameraController.self.EvaluateSnapToWall(objectInfo);
				sw.UpdateScale(newDimension, objectInfo.gameObject, true, true);
				
				if (!isSlider)
				{
						// A one-shot input ends the next frame, after a final collision check.
						Utils.CallMethodNextFrame(() =>
						{
								CameraController.self.CollisionCheck(objectInfo.gameObject, true);
								EndObjectResize();
						});
				}
		}
		
		//use this when you want to end methods after using methods from sliders
		public static void EndObjectResize()
		{
				// Acts on the current selection, which is still the temporarily selected object.
				// It applies a final UpdateScale before checking the session flag; when out of
				// bounds it returns the object to its last good position, using the start parent
				// as fallback unless that is a Storey, otherwise it puts it down.
				ObjectInfo objectInfo = cameraController.selected2Dor3DObj.GetComponent<ObjectInfo>();
				if (objectInfo == null)
						return;

				CameraController.self.CollisionCheck(objectInfo.gameObject, !cameraController.sketchMode);
				
				ScaleWidget sw = cameraController.scaleWidget;
				CameraController.self.UpdateObjectOutOfBoundsValue();
				CameraController.self.EvaluateSnapToWall(objectInfo);
				sw.UpdateScale(objectInfo.dimensions, objectInfo.gameObject, false, true);
				
				if (!ObjectInfo.isResizingByResizeHandler)
				{
						Utils.LogError("EndObjectResize: missing call to InitializeObjectResize()?");
						return;
				}

				bool isPutdown = true;
		
				if (cameraController.isObjectOutOfBounds)
				{
						if(cameraController.touchingLastGoodParent == null && cameraController.touchingParent == null &&
								backupParent != null && backupParent.GetComponent<Storey>() == null)
								cameraController.touchingLastGoodParent = backupParent;
						isPutdown = false;
						cameraController.ReturnToLastGoodPos(objectInfo.gameObject);
				}

				SelectionMenuDelegate3D.Instance.UpdateResizeData();
				ObjectInfo.isResizingByResizeHandler = false;
				isSlider = false;
				if (isPutdown)
						objectInfo.PutDown(cameraController.touchingParent, true, true, false);

				cameraController.SelectObjectTemporary(origSelectedObject);
				cameraController.isObjectOutOfBounds = false;

				CameraController.EnableCollisionDetection(objectInfo.gameObject, false);
				sw.UpdateWidget();
				_currentResizeKey = SizeEvaluator.SIZE.NONE;
				sw.PostScale(objectInfo.gameObject);

				MainSystem.shared.InformFor2DRefresh(objectInfo.gameObject);
				backupParent = null;
		}
}
