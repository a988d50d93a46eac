namespace Walkthrough2D.Sketch {
using UnityEngine;
using System;
using Vectrosity;
using Walkthrough2D;

// Have our own state rather than scattering them across the different classes.
public class DrawWalls : IUpdateWalkthrough2D {
  /// <summary>
  /// Hold time that arms wall drawing. It is also the splash duration of the draw indicator.
  /// </summary>
  internal const float LONG_HOLD_TIME = 0.25f;

  internal const float WALL_HEIGHT = 2.4f;
  /// <summary>
  /// Given in centimetres and converted through the sketch camera before use.
  /// </summary>
  internal const float UNSNAP_THRESHOLD = 1.5f;

  SketchStructure sketcher;

  Vector3 wallStartPt;
  Vector3 inputEndPt;
  float pointerLineDistance;
  bool hasCreatedWall;

  WallDirectionOptions snappedDirections;
  NewWallGuide wallGuide;
  MultipleWallDraw cornerWallEvaluator;
  FromWalls fromWallFinder;
  Wall fromWall;


  Directable newWallDirection;
  readonly DrawThresholds threshold = new DrawThresholds();

  MmCamera sketchCam { get { return sketcher.camera; } }
  CreateWallState createState { get { return sketcher.createWallState; } set { sketcher.createWallState = value; } }
  InputState input { get { return sketcher.input; } }
  Wall wall3D { get { return createState.wall3D; } }
  WallReference wall2D { get { return createState.wall2DReference; } }
  bool isDragging { get { return input.clickDown && input.isDeltaFromStartDrag; } }
  bool hasDrawnWall { get { return createState != CreateWallState.emptyWall; } }

  public DrawWalls() {
    fromWallFinder = new FromWalls(threshold);

    snappedDirections = new WallDirectionOptions(fromWallFinder);
    wallGuide = new NewWallGuide(threshold, snappedDirections, LayerMask.NameToLayer("Sketch"));

    cornerWallEvaluator = new MultipleWallDraw(threshold, wallGuide, snappedDirections);
  }

  /// <summary>
  /// Order matters. sketcher and the thresholds must be refreshed before anything reads them, and
  /// hasCreatedWall is reset so only a wall created in this frame hides the guide.
  /// </summary>
  public void Update(W2DStructure structure) {
    sketcher = structure as SketchStructure;
    cornerWallEvaluator.inputState = input;
    threshold.Update(sketcher.camera);
    hasCreatedWall = false;

    // Disallow drawing walls if a room or openings are clicked first.
    var startSelectable = sketcher.inputClickStartSelectable;
    // True only when the press started on a selected selectable that has a wall reference, and the
    // current action is not room drawing.
    sketcher.canSelectionAllowDraw =
        startSelectable != null &&
        sketcher.currentSelection != CurrentAction.DrawRoom &&
        startSelectable.entity.cached.wallReference != null &&
        sketcher.selectedObjects.Contains(startSelectable);

    // The start and end points are refreshed even on frames where drawing is not allowed.
    GetWorldStartAndEnd();

    if (!sketcher.CanDrawWall()) return;

    // Readiness is set before drawing because DrawWallIfPossible requires isReady. The guide is
    // handled last so it sees a wall created by OnNewWall this frame and the state cleared on
    // release.
    HandleDrawModeIndicator();
    SetWallCreateReadiness();
    DrawWallIfPossible();
    EndWallCreation();
    HandleWallGuide();

    if (hasDrawnWall && Wall.IsValid(wall3D)) {
      WallReference.UpdateWallReference(wall2D);
    }
  }

  /// <summary>
  /// Runs while ready or while the guide is still visible, so a shown guide can still be hidden
  /// once readiness drops.
  /// </summary>
  void HandleWallGuide() {
    if (!createState.isReady && !wallGuide.isVisible) return;
    var preThreshold = threshold.preCreate.inWorld;
    var cornered = cornerWallEvaluator.hasPrevWall;

    // When continuing from a previous wall, wall3D is needed below for the distance from its line.
    if (cornered && !Wall.IsValid(wall3D))
      return;

    fromWall = null;
    fromWallFinder.Search(wallStartPt, sketcher, wall3D);

    var refPoint = fromWallFinder.pointerPosition;
    var rawDirection = (inputEndPt - refPoint);
    // Directions are compared in the XZ plane only. If the pointer sits on refPoint, Normalize
    // leaves a zero vector.
    rawDirection.y = 0f;
    rawDirection.Normalize();

    // A first wall snaps to 45-degree steps and may also use world directions. A continuing wall
    // uses 90-degree steps, relative to walls only.
    var subdivisions = cornered ? 90 : 45;
    snappedDirections.allowRelative = true;
    snappedDirections.allowWorld = !cornered;
    snappedDirections.PopulateDirectables(subdivisions, fromWallFinder.relativeWalls, refPoint, rawDirection, fromWallFinder.nearestJoint != null);

    var posDisFromWall = true;
    // With no previous wall the distance is negative infinity, and posDisFromWall is forced to
    // true.
    pointerLineDistance = cornered ?
      Mathf.Abs(W2DUtils.GetXZDistanceFromLine(wall3D.startPt, wall3D.endPt, inputEndPt)) : 
      Mathf.NegativeInfinity;
    posDisFromWall = cornered ? pointerLineDistance > preThreshold : true;

    // Because isOutOfRange equals cornered, the guide is only shown while drawing the first wall.
    var isOutOfRange = cornered;
    if (createState.isReady && posDisFromWall && !isOutOfRange) {
      // The Vectrosity 3D camera is reassigned only when it differs from the sketch camera.
      if (VectorLine.Camera3D != sketchCam.unityCamera) {
        VectorLine.SetCamera3D(sketchCam.unityCamera);
      }
      wallGuide.Show();

      var dir = new VectorDirectable(refPoint, inputEndPt);

      if (isDragging) {
        newWallDirection = snappedDirections.GetClosestDirection(dir);
      } else {
        // Before a drag starts, the guide gets a zero direction.
        newWallDirection = new VectorDirectable(Vector3.zero);
      }

      if (newWallDirection != null) {
        wallGuide.SetLine(refPoint, newWallDirection.direction);
      }
    }

    // Hide once a wall was created this frame, on release, or when the pointer is within the
    // pre-create distance of the previous wall's line.
    if (hasCreatedWall || input.clickEnd || !posDisFromWall) {
      wallGuide.Hide();
    }
  }

  /// <summary>
  /// Opens an undo action that spans the whole drawing gesture. The callback is set before
  /// starting, so every wall the evaluator creates goes through OnNewWall.
  /// </summary>
  void CreateInitialWall() {
    UndoAction.StartLongAction();
    UndoAction.Open(UndoType.CreateWall);

    cornerWallEvaluator.onNewWall = OnNewWall;
    // Also sets cancelSelection, so GetSelectedObjects skips its selection handling for this
    // click.
    GetSelectedObjects.CancelMultiSelection(sketcher);
    HandleWallGuide(); // the directions to snap to from where the pointer is now, not from the frame before
    cornerWallEvaluator.StartWithInitialWall(wallStartPt, inputEndPt, fromWall);
  }

  /// <summary>
  /// Acts only on release with a wall in progress. The wall still following the pointer is
  /// discarded, and the state returns to the shared empty state.
  /// </summary>
  void EndWallCreation() {
    if (!input.clickEnd || !hasDrawnWall) return;
    DropCurrentDrawnWall();
    cornerWallEvaluator.End();
    createState = CreateWallState.emptyWall;
    createState.isReady = false;
    sketcher.isDimensionsDirty = true;
  }

  /// <summary>
  /// Destroys the reference entity, then the 2D view's game object and entity, and finally ends any
  /// joint move.
  /// </summary>
  void DropCurrentDrawnWall() {
    if (wall2D != null) {
      BaseEntity.DestroyEntity(wall2D.entity);
      Utils.DestroyObject(wall2D.wall2D.GetGameObject(), true);
      BaseEntity.DestroyEntity(wall2D.wall2D.entity);
    }

    WallJoint.EndMove(true);
  }

  /// <summary>
  /// The first valid frame only creates the initial wall. Positioning starts on the following
  /// frame.
  /// </summary>
  void DrawWallIfPossible() {
    if (input.clickEnd) return;
    if (IsInvalidDrawInput()) return;

    // This needs to be in front of "HasDrawnWall"
    // Creating a new wall is implicitly creating the initial wall.
    if( createState.IsEmpty() ) {
      CreateInitialWall();
      return;
    } else if (Wall.IsValid(wall3D)) {
      PositionCreatedWall();
    }
  }

  // Handle Cursor Change for drawing walls 
  void HandleDrawModeIndicator() {
    // Skipped when the press started on something other than a wall, room or handle widget.
    if (HasInvalidSelection()) {
      return;
    }
    
    var indicator = DrawModeIndicator.sharedInstance;

    // handling Add Wall Scenario
    if ((input.isNonUIClickStart || input.clickStart && input.clickStartRaycastResults != null && input.clickStartRaycastResults.HasComponent<Dimension2D>())
        && !sketcher.canSelectionAllowDraw) {
      indicator.ShowSplash(LONG_HOLD_TIME);
    } else if (input.clickDown) {
      indicator.SetScreenPosition(Input.mousePosition);
    }

    if (input.clickEnd || input.didDrag || sketcher.zoomPanState.onPinch) {
      indicator.ReturnToDefaultCursor();
      indicator.HideSplash();
    }

    if (hasDrawnWall) {
      indicator.ChangeToDrawCursor();
    }
  }

  /// <summary>
  /// Once set, readiness stays latched until release. It needs a long hold with no drag.
  /// </summary>
  void SetWallCreateReadiness() {
    if (input.clickEnd) {
      createState.isReady = false;
      return;
    }
    if (createState.isReady) return;

    var isReady = !input.didDrag && input.IsLongHold(LONG_HOLD_TIME);
    createState.isReady = isReady;
  }

  bool IsInvalidDrawInput() {
    if( sketcher.zoomPanState.panState == ZoomPanState.PAN.INPUT ) return true;
    if (!createState.isReady) return true;

    var clickCycleOverButton = false; // Any UI Element while dragging the mouse is invalid.
    if( input.clickCycleOverUI && clickCycleOverButton ) return true;
    if (!isDragging) return true;
    if (HasInvalidSelection()) return true;
    var minDistance = threshold.create.inWorld;
    // Drags shorter than the create threshold, measured in world units, do not draw.
    if(Vector3.Distance(wallStartPt, inputEndPt) < minDistance) return true;
    return false;
  }

  /// <summary>
  /// Invalid when the press hit a selectable that has no wall reference, no room reference and no
  /// HandleWidget.
  /// </summary>
  bool HasInvalidSelection() {
    var startSelectable = sketcher.inputClickStartSelectable;
    var isInvalid =
        startSelectable.HasSelectable() &&
        startSelectable.entity.cached.wallReference == null &&
        startSelectable.entity.cached.roomReference == null &&
        startSelectable.entity.GetComponent<HandleWidget>() == null;

    return isInvalid;
  }

  /// <summary>
  /// Outside a click cycle, the last start and end points are kept.
  /// </summary>
  void GetWorldStartAndEnd() {
    if (!input.clickCycleActive) return;
    if (hasDrawnWall && !Wall.IsValid(wall3D)) return;
    var yValue = CameraController.self.GetStoreyElevation(null);

    // After the first wall exists, the start follows that wall's start point rather than the
    // original click.
    wallStartPt = hasDrawnWall
        ? wall3D.startPt
        : sketcher.GetWorldClickPosition(input.clickStartScreenPosition);

    // When starting from an existing wall, the start moves to where the drag line crosses that
    // wall in XZ. Its y is overwritten below.
    if (hasDrawnWall && fromWall != null) {
      var intersectionPoint = Utils.GetLineIntersectionPoint(
        wallStartPt.To2D(), inputEndPt.To2D(), fromWall.startPt.To2D(), fromWall.endPt.To2D());
      if (intersectionPoint != null) {
        wallStartPt = intersectionPoint.Value.To3D(0);
      }
    }

    inputEndPt = sketcher.GetWorldClickPosition(input.clickCurrentScreenPosition);

    // Both points are flattened onto the current storey's elevation.
    wallStartPt.y = inputEndPt.y = yValue;
  }

  // Set new wallStartPt to current endPt (becomes joint)
  // Set line-end to [Line from New wallStartPt and inputEndPt]
  void OnNewWall(WallCreateMetadata w) {
    // The wall that was following the pointer is dropped before its replacement is built. The new
    // end joint then starts moving so it tracks the pointer.
    if (hasDrawnWall) {
      DropCurrentDrawnWall();
    }
    createState = new CreateWallState();
    createState.isReady = true;
    hasCreatedWall = true;
    CreateWallAndReference(w.startingPoint, w.endingPoint);
    wall3D.endJoint.StartMove(false);
    sketcher.isDimensionsDirty = true;
  }

  /// <summary>
  /// Creates the 3D wall, its 2D reference and the full 2D views, in that order. The views need the
  /// reference.
  /// </summary>
  void CreateWallAndReference(Vector3 start, Vector3 end) {
    var wallThreshold = threshold.snap.inWorld;

    // the wall object
    var wall = Wall.CreateWall(start, end, -1f, WALL_HEIGHT, null, 5, wallThreshold);

    // 2D view in editor (+ related meshes like room-floor, base of wall, etc.)
    createState.wall2DReference = WallReference.Create(wall.GetComponent<MeshRenderer>());
    
    // pass in WallReference Now we have the info needed about the wall to create
    // its 2d views and related meshes.
    WallReference.CreateFullWallViews(createState.wall2DReference, sketcher.wallHolder.transform);

    // Settles the start joint on the wall start using the snap threshold.
    createState.wall3D.startJoint.Move(createState.wall3D.startPt, true, null, false, wallThreshold);
    wall.InheritMaterialsAtStart();
    MainSystem.recentUpdatedArea.AddWall(wall);
  }

  /// <summary>
  /// With a connected end joint, the end is released only when four things hold. The pointer must
  /// be farther than the unsnap distance from the end and close to the wall's line, the snapped
  /// point must lie on that line, and the pointer must be behind the end.
  /// </summary>
  void PositionCreatedWall() {
    // Check if other point is close to the line, which we'll mark as at the lerp point:
    // This nearEndPos is here to check if we're connection to a wall being drawn.
    Vector3? nearEndPos = null;
    var startPos = wall3D.offsetStartPt;
    var endPos = wall3D.offsetEndPt;
    // to represent another wall. If we're trying to lerp.
    if (wall3D.IsEndJointConnected()) {
      float ipWallEnd = Vector3.Distance(inputEndPt, wall3D.endPt);
      // This reference here is inputEndPt
      Vector3 snappedPosition = W2DUtils.GetXZAngleSnapPosition(startPos, inputEndPt, snappedDirections);

      float withSnapPosDist = W2DUtils.GetXZDistanceFromLine(startPos, endPos, snappedPosition);
      withSnapPosDist = Mathf.Abs(withSnapPosDist);

      float withinputEndPtDist = W2DUtils.GetXZDistanceFromLine(startPos, endPos, inputEndPt);
      withinputEndPtDist = Mathf.Abs(withinputEndPtDist);

      // A negative dot means the pointer lies behind the end point, back along the wall's own
      // direction.
      var pointingAtWall = Vector3.Dot((inputEndPt - endPos).normalized, wall3D.GetDirection()) < 0;

      // These centimetre distances are converted through the sketch camera, so their world size
      // depends on it.
      var clampedUnsnapThreshold = ScalarConversion.CentimeterToUnityDistance(sketchCam, UNSNAP_THRESHOLD);
      var isDirectionTarget = ScalarConversion.CentimeterToUnityDistance(sketchCam, .5f);
      var isNearPosThreshold = ScalarConversion.CentimeterToUnityDistance(sketchCam, .2f); // Distance Dependant
      if (ipWallEnd > clampedUnsnapThreshold && // Don't mess with points near the original line
          withinputEndPtDist < isDirectionTarget && // Don't check angles of parallel walls.
          withSnapPosDist <= isNearPosThreshold &&// Don't check angles if line is going the other way.
          pointingAtWall)
      {
        nearEndPos = snappedPosition;
        cornerWallEvaluator.ResetBranching();
      }
    }

    // if not going to a place where there's already a snap, try setting the snap angle
    if (!wall3D.IsEndJointConnected()) {
      nearEndPos = cornerWallEvaluator.UpdateCurrentWall(startPos, endPos, inputEndPt, pointerLineDistance);
      if (nearEndPos != null && wall3D.endJoint != null) {
        wall3D.endJoint.Move(nearEndPos.Value, true, wall3D, false, threshold.snap.inWorld);
      }
    }
  }
}

// Have our own state rather than scattering them across the different classes.
public class DropCreatedOpeningFromPlaceObjects : IUpdateWalkthrough2D {
  private SketchStructure _sketchStructure;
  private OpeningHandler _openingHandler;

  /// <summary>
  /// Finishes when the opening is on a good placement or the press is released. Only a good
  /// placement creates and selects the dropped opening.
  /// </summary>
  public void Update(W2DStructure structure) {
    _sketchStructure = structure as SketchStructure;
    _openingHandler = CameraController.self.openingHandler;

    bool isOpeningOnGoodPlacement = _openingHandler.IsOpeningOnGoodPlacement;
    bool clickEnd = _sketchStructure.input.clickEnd;
    _sketchStructure.createOpeningFinishedFlag = isOpeningOnGoodPlacement || clickEnd;

    if(isOpeningOnGoodPlacement) {
      Selectable selectable = null;
      GenerateDropOpening(_sketchStructure, _openingHandler.createdOpening, out selectable);
      ForceDropSelectable(_sketchStructure, selectable); // try force dropping onto the selectable.
    }

    if (_sketchStructure.createOpeningFinishedFlag) {
      _openingHandler.DropOpening();
    }

    // End
    _sketchStructure = null;
    _openingHandler = null;
  }

  /// <summary>
  /// With callUpdate, the views of the walls that hold the opening are rebuilt, and the opening
  /// view is refreshed after the meshes are built.
  /// </summary>
  public static void GenerateDropOpening(SketchStructure _sketchStructure, Opening createdOpening, out Selectable selectable, bool callUpdate = false) {
    var rawOpening = RawOpening.Create(createdOpening, _sketchStructure, true);
    createdOpening.wall.CreateWindowsAndDoors();
    // Drop opening.
    selectable = rawOpening.GetSelectable();
    
    // Cause the dragged opening to have wallview (the house shape render) to update seamlessly.
    if (callUpdate) {
      // Wall geometry recalcluation caused by crudely changing their lengths, when the new wall replaced one with extreme angles,
      // Causing its wallvecs angle to be off if I don't call this.
      foreach (var wall in _sketchStructure.walls) {
        if (wall.wall == rawOpening.opening.wall) {
          WallReference.UpdateWallReference(wall);
        }
      }

      MainSystem.shared.postRenderController.AddPostMeshCallbacks(() => {
        rawOpening.view.refresher.Refresh();
      });
    }

    if (rawOpening == null) {
      Utils.LogError("Unhandled Droppable Opening");
      selectable = null;
    }
  }

  /// <summary>
  /// selectable must not be null. It becomes the press-start selectable and is added to the
  /// selection.
  /// </summary>
  public static void ForceDropSelectable(SketchStructure sketch, Selectable selectable) {
    sketch.inputClickStartSelectable = selectable;
    selectable.IsSelected = true;
    sketch.selectedObjects.Add(selectable);
  }
}

/// <summary>
/// Fakes a non-UI click start at the current mouse position.
/// </summary>
public class ForceStartInputState : IGenerateWalkthrough2D {
  private SketchStructure _sketchStructure;

  public void Generate(W2DStructure structure) {
    _sketchStructure = structure as SketchStructure;
    InputState input = _sketchStructure.input;
    input.clickStart = true;
    input.wasClickStartOverUI = false;
    input.clickStartScreenPosition = Input.mousePosition;
  }
}
}
