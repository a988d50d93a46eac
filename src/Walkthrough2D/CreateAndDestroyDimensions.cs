/*
 * Rebuilds the sketch's dimension labels each time Update is called. While a wall is being drawn,
 * only that wall's two side labels are kept, in a pool of two views that is refreshed in place.
 * Otherwise any added, modified or removed wall marks the dimensions dirty. Once no transition is
 * running, the old labels, tracked help lines and button listeners are torn down and rebuilt. The
 * rebuild runs in a fixed order: measurables write DimensionMetaData into the shared dimension
 * group, parallel neighbouring sides are merged, then Dimension2D views are created from that data
 * and given click listeners.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {

public class CreateAndDestroyDimensions : IUpdateWalkthrough2D
	{
		// State
		private SketchStructure _sketchStructure;
		private DimensionEditHandler _dimensionEditHandler;

		public void Update(W2DStructure structure)
		{
			// Update expects a SketchStructure; the cast gives null for any other structure type,
			// and the next lines use the result without checking it.
			_sketchStructure = structure as SketchStructure;
			_dimensionEditHandler = CameraController.self.dimensionEditHandler;
			// While a wall is being drawn, change tracking is skipped. If a rebuild is due, the
			// drawing pool is emptied first so ShowDrawnWall adds fresh views after the rebuild
			// instead of refreshing destroyed ones.
			if (_sketchStructure.createWallState.wall3D != null)
			{
				if(_sketchStructure.isDimensionsDirty){
					_sketchStructure.drawingWallDimensions.Clear();
					RecreateDimensions();
				}
				ShowDrawnWall();
				return;
			}
			
			// Change lists only raise the flag. The flag stays set across calls until
			// RecreateDimensions clears it, so a change seen during a transition is rebuilt once
			// the transition ends.
			if (HasChanges())
				_sketchStructure.isDimensionsDirty = true;

			if (_sketchStructure.isTransitioning) 
				return;

			if(!_sketchStructure.isDimensionsDirty)
				return;
			
			RecreateDimensions();
			_sketchStructure = null;

		}

		private void RecreateDimensions()
		{
			DestroyAllDimension();
			ShowDimensions();
			// The flag is cleared only after the rebuild, so later calls do nothing until the next
			// change.
			_sketchStructure.isDimensionsDirty = false;
		}
		
		void DestroyAllDimension()
		{
			// Help lines registered with the destroyer under measurementHolder are first taken out
			// of the shared help-line pool, then destroyed with the holder's children.
			var measurementDestroyer = MeasurementDestroyer.GetOrAdd(_sketchStructure.measurementHolder);
			_sketchStructure.helpLinesPool.RemoveLines(measurementDestroyer.GetChildLines());
			measurementDestroyer.DestroyChildren();
			foreach (var dimension2D in _sketchStructure.dimensionGroup.views)
			{
				if (dimension2D.metaData.measurable is OpeningMeasureable)
					continue;
				// Listeners are removed before each view is destroyed because ApplyButtonListener
				// adds a new pair on every rebuild.
				dimension2D.dimensionButton.GetComponent<APEXButton>().onClick.RemoveAllListeners();
				dimension2D.padlockButton.GetComponent<APEXButton>().onClick.RemoveAllListeners();
				dimension2D.DestroySelf();	
			}

			_sketchStructure.dimensionGroup.Clear();
		}

		void ShowDimensions()
		{
			// Order matters. Every measurable must have written its metadata into the group before
			// merging, and merging must finish before views are built from the data; otherwise
			// merged sides would show as separate labels.
			CreateDimensionDataForUnselectedObjs();
			CreateDimensionDataForSelectedObjs();
			MergeConnectedParallelSides();
			CreateLineWidgetDimensions();		
			CreateDimensionObjects();
			ApplyButtonListener();
		}

		bool HasChanges()
		{
			return _sketchStructure.addedWalls.Count > 0
				|| _sketchStructure.modifiedWalls.Count > 0
				|| _sketchStructure.removedWalls.Count > 0;
		}

		void CreateDimensionDataForUnselectedObjs()
		{
			// Walls that host a selected opening are collected so their unselected wall labels are
			// left out below.
			var selected = SceneTrackers.currentSelected;
			var selectedWallFromOpening = new List<Wall>();
			foreach (var sceneElement in selected)
			{
				if (!sceneElement.HasOpening2D) continue;
				RawOpening rawOpening = sceneElement.opening2D;
				selectedWallFromOpening.Add(rawOpening.opening.wall);
			}
			foreach (var unSelectedMeasurable in GetUnselectedMeasurbales())
			{
				if (unSelectedMeasurable.measurable is OpeningMeasureable)
					continue;
				bool checkRoomWall = false;
				var wallMeasurable = unSelectedMeasurable.measurable as WallMeasurable;
				if (wallMeasurable != null)
				{
					foreach (var wall in selectedWallFromOpening)
					{
						if (wall == wallMeasurable.wall)
							checkRoomWall = true;
					}
				}
				if(!checkRoomWall)
					unSelectedMeasurable.measurable.Create();
			}
		}

		void CreateDimensionDataForSelectedObjs()
		{
			foreach (var measureView in GetSelectedMeasureViews())
			{
				if (measureView == null)
					continue;
				var wallMeasurable = measureView.measurable as WallMeasurable;
				if (wallMeasurable != null)
				{
					if (Wall.IsValid(wallMeasurable.wall) == false)
						continue;
					// Curved walls get no straight side labels; their labels come from
					// ShowCurveMeasurments. CreateSelected gives straight walls their labels in
					// SELECTED state.
					if (wallMeasurable.wall.IsCurved() == false) 
					{
						wallMeasurable.CreateSelected();
					}
					wallMeasurable.ShowCurveMeasurments();
					wallMeasurable.ShowRiseAndRunMeasurements();
				}
			}

			// When exactly one object is selected and it is a curve handle, the curve labels of
			// the handle's attached wall are shown even though that wall is not itself selected.
			if(_sketchStructure.selectedObjects.Count == 1)
			{
				var selectedItem = _sketchStructure.selectedObjects[0];
				if (selectedItem.select is SelectHandleWidget)
				{
					var handleWidget = selectedItem.entity.GetComponent<HandleWidget>();
					if(handleWidget != null && handleWidget.type == WidgetType.CurveHandle){
						var wallMeasureable = handleWidget.attachedWall.entity.GetComponent<MeasureView>().measurable as WallMeasurable;
						if(wallMeasureable != null)
						{
							wallMeasureable.ShowCurveMeasurments();
						}
					}
				}
			}
		}

		void CreateConnectedWallsideDimensions()
		{
			List<WallSide> connectedSide = FindAllSelectedConnection();

			CreateSideDimensions(connectedSide, true);
		}

		/// <summary>
		/// Places each non-cap side's label at start plus half the side vector, converted to screen
		/// space. For example, start (1,0,0) and end (5,0,0) give a vector of length 4, a half of
		/// 2, and a midpoint of (3,0,0).
		/// </summary>
		private void ShowDrawnWall()
		{
			foreach(var side in _sketchStructure.createWallState.wall2DReference.wall.GetWallSides()) {
				if(side.isCap) continue;
				Vector3 sidePoint = side.start;
				Vector3 sideEndPoint = side.end;
				
				Vector3 direction = WallsideMeasurable.GetDirection(side);
				float magnitude = direction.magnitude / 2f;
				Camera camera = _sketchStructure.camera.unityCamera;
				direction.Normalize();
				Vector3 midPosition = (direction * magnitude) + sidePoint;
				midPosition = camera.WorldToScreenPoint(midPosition);
				float angle = Utils.Angle(Vector3.right, direction);
				var dimensionState = DimensionState.NORMAL;
				var wallsideData = new WallsideMeasurable(side, side.wall, camera, _sketchStructure);
				DimensionMetaData metaData = new DimensionMetaData(midPosition, sidePoint, sideEndPoint, angle, wallsideData, camera, dimensionState);
				// The first calls add views until the pool holds two; after that, the view at the
				// side's index is refreshed instead of a new one being created, so GetSideIndex
				// must then return 0 or 1.
				if(_sketchStructure.drawingWallDimensions.Count < 2)
				{
					_sketchStructure.drawingWallDimensions.Add(Dimension2D.Create(metaData, _sketchStructure.dimensionGroup));
					UnityEngine.Debug.Log("Requested for new dimensions in pool");
				} 
				else
				{
					_sketchStructure.drawingWallDimensions[side.GetSideIndex()].Refresh(metaData);
				}
			}
		}
		
		void ShowLockedDimensions()
		{
			var unselected = GetUnshownWallSide();
			var predicate = new List<WallSide>();
			foreach (var item in unselected)
			{
				if (item.IsLocked())
					predicate.Add(item);
			}
			CreateSideDimensions(predicate);
		}

		/// <summary>
		/// Each side writes its metadata into the dimension group through
		/// WallsideMeasurable.Create, which skips curved sides.
		/// </summary>
		void CreateSideDimensions(List<WallSide> sides, bool isShownByRelatedElement = false)
		{

			foreach (WallSide side in sides)
			{
				var wallSideData = new WallsideMeasurable(
					side,
					side.wall,
					_sketchStructure.camera.unityCamera,
					_sketchStructure,
					isShownByRelatedElement
				);
				wallSideData.Create();
			}
		}

		void CreateLineWidgetDimensions()
		{
			
			// Each room dimension whose entity carries a MeasureView writes its line-widget
			// metadata; entities without one are skipped.
			foreach (RoomDimensions roomDimension in _sketchStructure.roomDimensions)
			{
				var measure = BaseEntity.GetComponent<MeasureView>(roomDimension.entity);
				if (measure != null) 
				{
					measure.measurable.Create();
				}
			}
		}

		/// <summary>
		/// Returns the MeasureViews of all non-null selectables that are not among the selected
		/// views. Views are compared by reference.
		/// </summary>
		List<MeasureView> GetUnselectedMeasurbales()
		{
			List<MeasureView> selectedMeasurables = GetSelectedMeasureViews();
			var unSelected = new List<MeasureView>();
			foreach (var selectable in _sketchStructure.selectables)
			{
				if (selectable == null)
					continue;
				bool already_selected = false;
				var measureView = BaseEntity.GetComponent<MeasureView>(selectable.entity);
				if (measureView != null)
				{
					foreach (var selected in selectedMeasurables)
					{
						if (measureView == selected) 
						{
							already_selected = true;
						}
					}
					if (already_selected == false)
					{
						unSelected.Add(measureView);
					}
				}
			}
			return unSelected;
		}

		List<MeasureView> GetSelectedMeasureViews()
		{
			var selectedMeasureViews = new List<MeasureView>();
			foreach (var selectable in _sketchStructure.selectedObjects)
			{
				var measureView = BaseEntity.GetComponent<MeasureView>(selectable.entity);
				if (measureView != null)
				{
					selectedMeasureViews.Add(measureView);
				}
			}
			return selectedMeasureViews;
		}

		/// <summary>
		/// Returns every side of every wall measurable that is neither a side of a selected wall
		/// nor a room neighbour of one.
		/// </summary>
		List<WallSide> GetUnshownWallSide()
		{
			var unshownWallSide = new List<WallSide>();
			var wallsideFromWallSelection = GetWallsideFromWallSelection();
			wallsideFromWallSelection.AddRange(FindAllSelectedConnection());
			foreach (WallSide side in GetAllWallSides())
			{
				if (wallsideFromWallSelection.Contains(side) == false) 
				{
					unshownWallSide.Add(side);
				}
			}

			return unshownWallSide;
		}

		List<WallSide> GetWallsideFromWallSelection()
		{
			var wallDimensionDatas = new List<WallSide>();
			foreach (var selectable in _sketchStructure.selectedObjects)
			{
				var measureView = BaseEntity.GetComponent<MeasureView>(selectable.entity);
				if (measureView != null && measureView.measurable is WallMeasurable){
					wallDimensionDatas.AddRange((measureView.measurable as WallMeasurable).GetWallSides().AsEnumerable<WallSide>());
				}
			}
			return wallDimensionDatas;
		}

		List<WallSide> GetAllWallSides()
		{
			var wallSides = new List<WallSide>();
			foreach (var item in _sketchStructure.selectables)
			{
				if (item == null)
					continue;
				var view = BaseEntity.GetComponent<MeasureView>(item.entity);
				if (view == null)
					continue;
				if (view.measurable is WallMeasurable)
				{
					foreach (WallsideMeasurable data in (view.measurable as WallMeasurable).GetWallSideMeasurables())
					{
						wallSides.Add(data.wallSide);
					}
				}
			}
			return wallSides;
		}
		
		List<WallSide> FindAllSelectedConnection()
		{	
			// Rooms are passed as an empty list, so only sides next to selected walls are found
			// here.
			var selectedWalls = this.GetSelected<WallReference>();
			var selectedRooms = new List<RoomReference>();
			return FindConnectedWallside(selectedWalls, selectedRooms);
		}
		
		List<T> GetSelected<T>() where T : BaseComponent // Like WallReference, RoomReference
		{
			var selectedItems = new List<T>();
			foreach (var selectable in _sketchStructure.selectedObjects)
			{
				var item = selectable.entity.GetComponent<T>();
				if (item != null)
				{
					selectedItems.Add(item);
				}
			}
			return selectedItems;
		}

		List<WallSide> FindConnectedWallside(List<WallReference> selectedWalls, List<RoomReference> selectedRooms)
		{
			var foundSides = new List<WallSide>();
			foreach (var wallReference in selectedWalls)
			{
				var wall = wallReference.wall;
				WallSide side = null;
				// ForEachWallSide is used as an iterator here: it is given the previous side,
				// returns the next one, and returns null to end the loop.
				while ((side = wall.ForEachWallSide(side)) != null)
				{
					if(side.isCap) continue;
					// Sides that lack either room neighbour are skipped. Otherwise each neighbour
					// is added when it is not a cap and belongs to an unselected wall.
					if(side.nextInRoom == null || side.prevInRoom == null) continue;
					if (IsSideUnselected(selectedWalls, side.nextInRoom)) {
						foundSides.Add(side.nextInRoom);
					}
					if (IsSideUnselected(selectedWalls, side.prevInRoom)) {
						foundSides.Add(side.prevInRoom);
					}
				}
			}
			foreach (var roomReference in selectedRooms)
			{
				WallSide side = null;
				while ((side = roomReference.archRoom.ForEachWallSide(side)) != null)
				{
					if (foundSides.Contains(side) == false)
					{
						if (IsSideUnselected(selectedWalls, side))
						{
							foundSides.Add(side);
						}
						// For a room side, the side on the other face of the same wall is also
						// added, again only if it is not already found and not on a selected wall.
						WallSide otherSideOppositeWall = side.GetWallVec().otherWay.wallSide;
						if (foundSides.Contains(otherSideOppositeWall) == false && IsSideUnselected(selectedWalls, otherSideOppositeWall))
						{
							foundSides.Add(otherSideOppositeWall);
						}
					}
				}
			}
			return foundSides;

		}

		/// <summary>
		/// True when the side is not a cap and its wall is not the wall of any selected
		/// WallReference.
		/// </summary>
		bool IsSideUnselected(List<WallReference> selectedWalls, WallSide adjacentSide)
		{
			return adjacentSide.isCap == false 
			&& selectedWalls.FindIndex(e => {return e.wall == adjacentSide.wall;}) == -1;
		}
		
		void CreateDimensionObjects()
		{
			foreach(DimensionMetaData metaData in _sketchStructure.dimensionGroup.dimensions)
			{
				var wallsideData = metaData.measurable as WallsideMeasurable;
				// Wall-side data belonging to the wall being drawn is skipped because
				// ShowDrawnWall keeps its own views for that wall; every other entry gets a new
				// view.
				if(wallsideData == null
				|| _sketchStructure.createWallState == null 
				|| _sketchStructure.createWallState.wall2DReference == null 
				|| _sketchStructure.createWallState.wall2DReference.wall != wallsideData.wall)
					Dimension2D.Create(metaData, _sketchStructure.dimensionGroup);
			}
		}
		
		/// <summary>
		/// Merges each unselected side's label with the labels of the sides that follow it in the
		/// room while they stay parallel. The walk follows ParallelNextInRoom until it returns
		/// null, comes back to the starting side, or a step finds nothing to merge.
		/// </summary>
		void MergeConnectedParallelSides()
		{
			List<MeasureView> selectedMeasureViews = GetSelectedMeasureViews();
			var dimensions = _sketchStructure.dimensionGroup.dimensions;
			var merged = false;
			for (var dataIndex = 0; dataIndex < dimensions.Length; dataIndex++)
			{
				// A merge shortens the array and it is read again, so the scan restarts from index
				// 0.
				if(merged) {
					dataIndex = 0;
					merged = false;
				}
				var dimensionData = dimensions[dataIndex];
				
				if (dimensionData.measurable is WallsideMeasurable wallMeasurableSide)
				{
					// Labels of selected sides are never merged, in either position.
					if(wallMeasurableSide.IsInListOfWallsides(selectedMeasureViews))
						continue;

					WallSide wallSide = wallMeasurableSide.wallSide;
					WallSide related = wallSide.ParallelNextInRoom(false);
					bool shouldMerge = false;
					do
					{
						if (related == null)
							break;
						shouldMerge = false;
						for (var i = 0; i < dimensions.Length; i++)
						{
							if (dimensions[i].measurable is WallsideMeasurable wallMeasurableOther)
							{
								if (related == wallMeasurableOther.wallSide)
								{
									if (wallMeasurableSide.IsInListOfWallsides(selectedMeasureViews) || wallMeasurableOther.IsInListOfWallsides(selectedMeasureViews))
									{
										break;
									}

									// The merged data replaces the current entry and the other
									// entry is removed from the group. When the removed entry came
									// earlier, dataIndex moves down by one so it still points at
									// the merged entry; for example, dataIndex 3 merging entry 1
									// leaves the merged entry at index 2.
									var merge = DimensionMetaData.MergeDimensionData(dimensions[dataIndex], dimensions[i]);
									dimensions[dataIndex].Initialize(merge);
									dimensions[dataIndex].isMerged = true;
									dimensions[dataIndex].mergedDimensionData = merge.mergedDimensionData;
									_sketchStructure.dimensionGroup.Remove(dimensions[i]);
									dimensions = _sketchStructure.dimensionGroup.dimensions;
									if (i < dataIndex)
										dataIndex--;
									shouldMerge = true;
									merged = true;
									break;
								}
							}
						}
						related = related.ParallelNextInRoom(false);
					} while (related != null && related != wallSide && shouldMerge);
				}
			}
		}

		void ApplyButtonListener()
		{
			foreach (var view in _sketchStructure.dimensionGroup.views)
			{
				// View is for local capture of views
				view.dimensionButton.GetComponent<APEXButton>().onClick.AddListener(() => _dimensionEditHandler.CreateAndShowEditView(view));
				view.padlockButton.GetComponent<APEXButton>().onClick.AddListener(() => view.UnlockSideLength());
			}

		}
	}
}
