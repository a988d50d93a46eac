using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Math = UnityEngine.Mathf;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;
using UnityEngine.Rendering;
using TMPro;

public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
    public void AttachObjectToMouse()
    {        
        if (touchingObj == null)
            return;
        Ray ray;
        Vector3 pos;
        Vector3 mouse;
        bool res;
        bool active;
        Opening opening;
        RaycastHit hit;
        Wall wall;
        SkirtingObj skirtingObj;
        Opening op;
        WallSide side;
        ObjectInfo objInfo;
        mouse = Input.mousePosition + touchingObjPixelOffset;
        ray = cam.ScreenPointToRay(mouse);

        if (isTapDroppingPlaceObject && !IsOverUI())
        {
            touchingObj.SetActive(true);
        }

        // Hide the object while we're trying to get the hit...otherwise it casts a ray against itself
        active = touchingObj.activeSelf;
        opening = GetOpening(touchingObj, true);
        
        if (opening == null)
            touchingObj.SetActive(false);

        // Hide widget root while we are getting the hit, otherwise raycast hits the movement widget when dragging it to move objects.
        bool widgetRootActive = widgetRoot.activeSelf;
        widgetRoot.SetActive(false);
        res = Physics.Raycast(ray, out hit, float.PositiveInfinity, SceneLayerMask);
        attachObjectToMouseHit = hit;
        
        touchingObj.SetActive(active);

        widgetRoot.SetActive(widgetRootActive);


        // On a miss, only a non-empty opening being dragged is flagged out of bounds. Everything
        // else keeps its previous position and flag.
        if (!res)
        {
            if (opening != null && !opening.isEmpty)
                isObjectOutOfBounds = true;
            return;
        }

        pos = hit.point;
        // Keep the flag from before this update so a change can be detected further down.
        bool isObjectOutOfBoundsOriginal = isObjectOutOfBounds;
        UpdateObjectOutOfBoundsValue();

        // Check for any collisions
        var selectedObjInfo = touchingObj.GetComponent<ObjectInfo>();
        DebugCollisions(GetMainHitObject(hit).name, selectedObjInfo);
        if (selectedObjInfo != null)
        {
            if (touchingCanSitOnParent || touchingCanSnapToParent)
            {
                EvaluateSnapToWall(selectedObjInfo);
            }

            if (selectedObjInfo.snapShape != null)
            {
                // If we were snapped previously and now there is no collision, unsnap, so pass in canUnsnap as true
                if (selectedObjInfo.snapShape.SnapToOtherObjects(objectCollisions, true, true))
                {
                    pos = touchingObj.transform.position;
                }
            }

            // Any collision not joined to the object by a joiner makes the placement out of
            // bounds. The first one found is enough.
            for (int i = 0; i < objectCollisions.Count; i++)
            {
                if (!selectedObjInfo.IsConnectedViaJoiner(objectCollisions[i]))
                {
                    isObjectOutOfBounds = true;
                    break;
                }
            }
        }

        if (aerialMode && IsAllowedOnCeiling(touchingObj))
        {
            if (currentStorey == null || !currentStorey.ContainsPoint(touchingObj.transform.position))
                isObjectOutOfBounds = true;
        }

        // If out of bounds status has changed and not dragging an opening, update highlighted wall
        if (isObjectOutOfBounds != isObjectOutOfBoundsOriginal && opening == null)
        {
            highlighter.UpdateHighlight(null, false);
        }

        if (!isObjectOutOfBounds)
            SetLastGoodPos(null);

        touchingNormal = hit.normal; // by default use the hit normal
        touchingParent = GetMainHitObject(hit);

        // touchingCanSitOnParent and touchingCanSnapToParent are reset only here, after
        // EvaluateSnapToWall has read them at 72, so that call sees the values from the previous
        // call of this method.
        touchingCanSitOnParent = CanSitOn(touchingObj, hit);
        touchingCanSnapToParent = false;

        if (aerialMode && IsAllowedOnCeiling(touchingObj) && touchingParent.GetComponent<Ceiling>() == null && wallSideCollision1 == null)
        {
            // If we don't hit a ceiling, plane project our point to show an outline for where the ceiling will be.
            Plane p = new Plane(Vector3.up, new Vector3(0, GetCeilingWorldHeight(), 0));
            float distance;
            p.Raycast(ray, out distance);
            pos = ray.GetPoint(distance);

            touchingNormal = -Vector3.up;
            touchingCanSitOnParent = true;

            // Find room under us to assign as parent to check bb
            ArchRoom room = null;
            if (currentStorey != null)
            {
                room = currentStorey.FindRoom(pos, false, false);
            }

            // If there is a room under us, use its ceiling as the parent.
            if (room != null)
            {
                touchingParent = room.ceilingObj;

                // Now check this point for room that way.
                Mesh mesh = Utils.GetObjectMesh(room.ceilingObj);
                float projectionHeight;
                // projectionHeight is relative to the storey, so it is added to the storey
                // elevation.
                if (mesh != null && Utils.PtInMeshXZ(pos, mesh, out projectionHeight, out touchingNormal))
                {
                    pos.y = currentStorey.GetElevation() + projectionHeight;
                }
            }            

            // If we are hovering over any wall, then we should assign that parent anyway, even if we don't snap on it, because it still seems like it's on our wall
            if (wallSideCollision1 != null)
            {
                touchingParent = wallSideCollision1.gameObject;
            }

            // If there's no valid parent, quit so that we are not aerial
            else if (room == null)
            {
                isObjectOutOfBounds = true;
                return;
            }
        }
        

        if (aerialMode)
        {
            ShowCeilingFixtures(true);
        }

        if (selectedObjInfo != null)
        {
            // Moving onto another storey's parent re-registers the object with that storey and
            // asks any attached stairs to recompute their heights.
            Storey s = GetStorey(touchingParent);
            if (s != selectedObjInfo.storey)
            {
                selectedObjInfo.AddToStoreyList(s);
                Stairs stairs = selectedObjInfo.GetStairs();
                if (stairs != null)
                    stairs.RequestUpdateHeights();
            }
            // smallStep is the world length that moveHandleSnapDistCM screen centimetres cover at
            // pos.
            float smallStep = ScreenCMToWorld(moveHandleSnapDistCM, pos);
            selectedObjInfo.OnMoved(ref pos, smallStep);
        }


        // Need it on to check for any object which we are over or on
        EnableCollisionDetection(touchingObj, true);
        skirtingObj = touchingParent.GetComponent<SkirtingObj>();
        wall = touchingParent.GetComponent<Wall>();
        op = GetOpening(touchingParent, true);
        side = touchingParent.GetComponent<WallSide>();
        objInfo = touchingParent.GetComponent<ObjectInfo>();

        // If we are touching a skirting...
        if (skirtingObj != null)
        {
            // The skirting's own wall side is used instead of the one the hit gives.
            if (!Utils.HasAnyBit((int)GetObjectPlacement(touchingObj), 20))
            {
                // Use the skirting board's wall side (since skirting's mesh collider sometimes sticks out below the floor.
                side = skirtingObj.skirting.GetWallSide();
            }
        }
        // If we are touching an opening (door/window without an object in it)...
        else if (op != null && op.wall != null && !IsAllowedOnWall(touchingObj) && !IsAllowedOnWallBottom(touchingObj))
        {
            // The side is chosen from where the camera is relative to the wall, so the result
            // depends on the view as well as the hit point.
            Transform camXf = GetCameraTransform();
            int camSide = op.wall.WhichSideIsPointOn(camXf.position, pos);
            side = op.GetWallSide(camSide);
        }
        // If we are touching any wall...
        else if (wall != null && !IsAllowedOnWall(touchingObj) && !IsAllowedOnWallBottom(touchingObj))
        {
            // ...get the wall side intented based on the camera position and pos.                                                                                                       
            Transform camXf = GetCameraTransform();
            side = wall.GetSide(camXf.position, pos);

            // If we want to sit on the wall but it's an exterior side, reject it and just use pos instead.
            if (selectedObjInfo != null)
            {
                // A missing or exterior side stops the object from sitting on the wall.
                if (side == null || !side.IsInterior())
                {
                    touchingCanSitOnParent = false;
                }
            }

            // If the raycast is hitting the wallsides for a storey that is not the same as m.selectedObj's storey, make side null
            if (GetStorey(touchingParent) != GetStorey(selectedObj))
            {
                side = null;
            }
        }
        // If we are touching any other item and allow for siding, like the surface of a coffer table, use that for normal.
        else if (objInfo != null && touchingCanSitOnParent && IsAllowedOnObjectSide(touchingObj) && Utils.GetMajorAxis(touchingNormal) != 1)
        {
            Utils.FaceHorizontalNormal(touchingObj.transform, touchingNormal);

            // Push the object out along the normal by the depth of its sink anchor, if it has one.
            GameObject sinkAnchor = Utils.FindChildWithTag(GetGeometryObject(touchingObj), "SinkAnchor");
            if (sinkAnchor)
            {
                // The anchor offset is taken in the object's local space, and its z is used as the
                // push depth along the normal. An anchor 0.1 along local z moves pos 0.1 along the
                // normal.
                Vector3 anchorOffset = sinkAnchor.transform.position - selectedObjInfo.transform.position;
                anchorOffset = selectedObjInfo.transform.InverseTransformVector(anchorOffset);
                pos += anchorOffset.z * touchingNormal;
            }
        }
        // If we are touching an object's side, make can sit false so that we don't try to sit on the side of objects that have 3 snap components.
        else if (selectedObjInfo != null && IsAllowedOnObjectSide(selectedObjInfo.gameObject) && Utils.GetMajorAxis(self.touchingNormal) == 1 && touchingParent.CompareTag("Swapped"))
        {
            touchingCanSitOnParent = false;
        }

        // op is fetched again for the dragged object itself. Openings return early below and never
        // reach the final position assignment.
        op = GetOpening(touchingObj, true);
        if (op != null)
        {
            if (CanMoveOpening(op, side, pos))
            {
                bool movingOpening = MoveOpening(op, side, pos);
                touchPosition = pos;
                if (movingOpening)
                {
                    var camXf = GetCameraTransform();
                    int camSide = op.wall.WhichSideIsPointOn(camXf.position, pos);
                    op.ShowDistanceLinesFromWall(true, camSide);
                    prevDraggedOpening = op;
                }
            }
            else
            {
                isObjectOutOfBounds = false;
                SetLastGoodPos(op.GetGameObject());
            }

            SelectionMenuDelegate3D.Instance.UpdateResizeData();
            scaleWidget.UpdateWidget();
            return;
        }
        // Otherwise adjust our pos to be the center of only where we are touching on a wall and cap our limits
        else if (side != null)
        {
            touchingNormal = side.GetNormal(pos);
            if (IsAllowedOnWall(touchingObj))
            {
                // If it's on a curved wall, then add an arch height
                if (side != null && side.IsCurved() && !side.IsCurvedConvex())
                {
                    // Calc arch height from side length
                    Vector3 localXf;
                    Vector3 localMax;
                    Utils.GetRelativeColliderBBox(GetGeometryObject(touchingObj),
                        touchingObj.transform,
                        out localXf,
                        out localMax);
                    float normalOffset = Utils.ChordToArcHeight(localMax.x - localXf.x, side.radius, false);
                    pos += normalOffset * touchingNormal;
                }
                Utils.FaceHorizontalNormal(touchingObj.transform, touchingNormal);
            }
            else if (selectedObjInfo != null && side.IsInterior())
            {
                Storey storey = side.GetStorey();
                if (storey != null)
                {
                    // Height starts at the storey elevation. Ceiling objects add the side's
                    // ceiling height, and floor objects in interior rooms add the room's floor
                    // offset.
                    pos.y = storey.GetElevation();

                    if (IsAllowedOnCeiling(touchingObj))
                    {                     
                        pos.y += side.GetCeilingHeight(pos);
                        touchingCanSnapToParent = true;
                    }
                    else if (side.room != null && side.room.isInterior)
                    {
                        pos.y += side.room.floorHeightOffset;
                    }
                }

                if (selectedObjInfo.CanSinkIntoWalls())
                {
                    // Move along the horizontal plane at the chosen height where the cursor ray
                    // meets it, then project onto the side with the ratio clamped to 0..1 so the
                    // object never runs past the side's ends.
                    Plane p = new Plane(Vector3.up, new Vector3(0, pos.y, 0));
                    float distance;
                    float oldY = pos.y;
                    p.Raycast(ray, out distance);
                    pos = ray.GetPoint(distance);

                    distance = side.DistFromWall(pos);
                    float arcRatio = side.ArcRatio(pos);
                    float ratio = Mathf.Clamp(arcRatio, 0.0f, 1.0f);
                    pos = side.GetPtAtRatio(ratio, false);
                    // The normal is recomputed only when the ratio was clamped, because the point
                    // then sits at an end of the side.
                    if (arcRatio != ratio)
                        touchingNormal = side.GetNormal(pos);
                    // The object may sink at most half the wall thickness behind the side. A 0.2
                    // thick wall limits distance to -0.1.
                    if (distance < -side.wall.thickness / 2)
                    {
                        distance = -side.wall.thickness / 2;
                    }

                    pos += distance * touchingNormal;
                    // Only the horizontal position comes from the projection. The height set above
                    // is restored.
                    pos.y = oldY;
                }

                if (IsAllowedOnFloor(touchingObj))
                    touchingCanSnapToParent = true;

                // Always snap to the wall side
                if (side != selectedObjInfo.snappedWall)
                {
                    if (side == selectedObjInfo.snappedWall2 || side == selectedObjInfo.snappedWall3)
                        selectedObjInfo.SnapToWall(side, selectedObjInfo.snappedWall, null);
                    else
                        selectedObjInfo.SnapToWall(side, null, null);
                }
                selectedObjInfo.SetBit(ObjectFlags.AutoSink);
            }
            else if (IsAllowedOnWallBottom(touchingObj) && !side.IsInterior())
            {
                isObjectOutOfBounds = true;
                touchingCanSitOnParent = false;
                Utils.FaceHorizontalNormal(touchingObj.transform, touchingNormal);
            }
        }

        // Finally check if we are trying to snap to an object's snap component
        if (selectedObjInfo != null && selectedObjInfo.snapShape != null && objInfo != null && objInfo.snapShape != null)
        {
            // Unfortunately, the normal could be touching a sub-object, so we want to always reset this as the parent to account for those cases
            touchingParent = touchingParent.transform.parent.gameObject;

            touchingCanSnapToParent = IsAllowedOnFloor(touchingObj);

            // Snapping happens only to an object that is not already connected. The pixel offset
            // is then recomputed from the snapped base so the cursor keeps the same grip on the
            // next call, where it is added at 30.
            if (!selectedObjInfo.IsConnected(objInfo))
            {                
                if (selectedObjInfo.SnapToObject(objInfo, true, true))
                {                   
                    touchingObjPixelOffset = selectedObjInfo.GetPixelOffsetToBase(Input.mousePosition);                

                    // Since we snapped to another object, then let's grab its position now.
                    pos = touchingObj.transform.position;
                }
            }
        }

        // Final position assignment
        touchingObj.transform.position = pos;

        // If there is a snap component and we are colliding with something that does not have the same snap component, disable.
        if (selectedObjInfo != null)
        {
            selectedObjInfo.UpdateSnap(true, true, true);
        }

        scaleWidget.UpdateOrigTransform(null);
        scaleWidget.UpdateWidget();
    }

    public void EvaluateSnapToWall(ObjectInfo objInfo)
    {
        if (objInfo == null)
            return;

        // Fill only the empty collision slots from the object's snapped walls, keeping slots that
        // are already set and adding the snapped walls not yet present.
        if (wallSideCollision1 == null)
        {
            wallSideCollision1 = objInfo.snappedWall;
            wallSideCollision2 = objInfo.snappedWall2;
            wallSideCollision3 = objInfo.snappedWall3;
        }
        else if (wallSideCollision2 == null)
        {
            if (wallSideCollision1 == objInfo.snappedWall)
            {
                wallSideCollision2 = objInfo.snappedWall2;
                wallSideCollision3 = objInfo.snappedWall3;
            }
            else if (wallSideCollision1 == objInfo.snappedWall2)
            {
                wallSideCollision2 = objInfo.snappedWall;
                wallSideCollision3 = objInfo.snappedWall3;
            }
            else if (wallSideCollision1 == objInfo.snappedWall3)
            {
                wallSideCollision2 = objInfo.snappedWall;
                wallSideCollision3 = objInfo.snappedWall2;
            }
        }
        else if (wallSideCollision3 == null)
        {
            if ((wallSideCollision1 == objInfo.snappedWall && wallSideCollision2 == objInfo.snappedWall2)
                || (wallSideCollision1 == objInfo.snappedWall2 && wallSideCollision2 == objInfo.snappedWall))
            {
                wallSideCollision3 = objInfo.snappedWall3;
            }
            else if ((wallSideCollision1 == objInfo.snappedWall && wallSideCollision2 == objInfo.snappedWall3)
                || (wallSideCollision1 == objInfo.snappedWall3 && wallSideCollision2 == objInfo.snappedWall))
            {
                wallSideCollision3 = objInfo.snappedWall2;
            }
            else if ((wallSideCollision1 == objInfo.snappedWall2 && wallSideCollision2 == objInfo.snappedWall3)
                || (wallSideCollision1 == objInfo.snappedWall3 && wallSideCollision2 == objInfo.snappedWall2))
            {
                wallSideCollision3 = objInfo.snappedWall;
            }
        }

        // Double-check so that the snappedWall is always first.
        if (wallSideCollision2 != null && wallSideCollision2 == objInfo.snappedWall)
        {
            Utils.Swap(ref wallSideCollision1, ref wallSideCollision2);
        }

        if (wallSideCollision3 != null && wallSideCollision3 == objInfo.snappedWall)
        {
            Utils.Swap(ref wallSideCollision1, ref wallSideCollision3);
        }

        if (wallSideCollision3 != null && wallSideCollision3 == objInfo.snappedWall2)
        {
            Utils.Swap(ref wallSideCollision2, ref wallSideCollision3);
        }


        if (wallSideCollision1 != null)
        {
            // If we only have two walls we can place on, and one of them is not the last place object, then we want to only use the last placed for AutoSink to apply.
            if (!tooManyWallSideCollisions || wallSideCollision1 == objInfo.snappedWall)
            {
                objInfo.SnapToWall(wallSideCollision1, wallSideCollision2, wallSideCollision3);
                objInfo.SetBit(ObjectFlags.AutoSink);
            }
        }
    }

    // Assign the opening itself.
    public bool CanMoveOpening(Opening opening, WallSide side, Vector3 point, bool exceptYAxis = false, bool wasShrunk = false)
    {
        if (opening == null || side == null)
            return false;

        Wall wall = side.wall;
        bool isWindow = opening.isWindow;

        float distX = 0;
        float distY = 0;
        float startSideDist = 0;
        float endSideDist = 0;
        bool swap = false;
        int whichSide = 0;
        float wallHeight = 0;
        GetDistXY(
            opening,
            wall,
            side,
            point,
            out startSideDist,
            out endSideDist,
            out distX,
            out distY,
            out swap,
            out whichSide,
            out wallHeight,
            exceptYAxis
        );

        // The rect list excludes the opening being moved, so it never collides with itself.
        Rect[] combinedRect = CombinedOpeningRect(wall.openings.ToArray(), opening, side);
        Rect dragRect = opening.GetOpeningParametricRect(side, true);

        // Order the drag rect's x range the same way as the side's start and end, and do the same
        // to each rect in the loop.
        Vector2 dragX = new Vector2(dragRect.xMin, dragRect.xMax);
        if (swap)
            WallStartEndSwap(ref dragX.x, ref dragX.y);
        dragRect = Rect.MinMaxRect(dragX.x, dragRect.yMin, dragX.y, dragRect.yMax);

        float topDist = 0;
        float bottomDist = 0;

        float lengthLeft = dragRect.xMin;
        float lengthRight = dragRect.xMax;
        float height = dragRect.yMin;
        float heightEnd = dragRect.yMax;
        float lengthDist = lengthRight - lengthLeft;
        float heightDist = heightEnd - height;

        // Unless the opening was shrunk, its rect is recentred on the target. Windows move on both
        // axes, while other openings keep their vertical extent.
        if (!wasShrunk)
        {
            if (isWindow)
            {
                heightEnd = (distY + heightDist / 2);
                height = (distY - heightDist / 2);
            }

            lengthLeft = distX - (lengthDist / 2 + topDist);
            lengthRight = distX + (lengthDist / 2 + bottomDist);
        }

        // A bay floor or bay ceiling extends the vertical range without limit, so any horizontal
        // overlap with another opening blocks the move.
        if (opening.HasBayFloor)
        {
            height = float.MinValue;
        }
        if (opening.HasBayCeiling)
        {
            heightEnd = float.MaxValue;
        }

        for (int i = 0; i < combinedRect.Length; i++)
        {

            Rect r = combinedRect[i];

            Vector2 x = new Vector2(r.xMin, r.xMax);
            if (swap)
                WallStartEndSwap(ref x.x, ref x.y);
            r = Rect.MinMaxRect(x.x, r.yMin, x.y, r.yMax);

            // The comparisons are strict, so openings whose edges just touch are not treated as
            // overlapping.
            if (lengthLeft < r.xMax && lengthRight > r.xMin && height < r.yMax && heightEnd > r.yMin)
            {
                return false;
            }
        }

        // If we don't have a bay ceiling and are trying to move above the wall when exceptYAxis is specified
        if(!opening.HasBayCeiling && heightEnd > wallHeight + wall.storey.GetElevation() && exceptYAxis)
        {            
            return false;
        }

        if (opening.ArcWidth() <= Opening.MINIMUM_WIDTH)
        {
            return false;
        }
        return true;
    }

    //! move the opening and update it's position correctly
    public bool MoveOpening(Opening opening, WallSide side, Vector3 point, bool exceptYAxis = false)
    {
        if (opening == null || side == null)
            return false;

        Wall wall = side.wall;
        bool isWindow = opening.window != null;
        bool isEmptyOpening = opening.emptyOpening != null;

        // Update the new wall we are on. don't forget to update UI to do snapping if necessary.
        Vector3 midPoint = wall.IsCurved() ? wall.arcCentre : (side.start + side.end) / 2;
        float wallSide = wall.WhichSideIsPointOn(point, midPoint);
        // Moving the opening to another wall transfers it between the walls' lists, and both walls
        // rebuild.
        if (wall != opening.wall)
        {
            Wall previousWall = opening.wall;
            Wall newWall = wall;
            previousWall.RemoveOpening(opening);
            newWall.AddOpening(opening);
            opening.wall = newWall;
            newWall.NeedUpdate();
            previousWall.NeedUpdate();
        }


        wall = opening.wall;

        float lengthDist = opening.ArcWidth();
        float heightDist = opening.Height();

        float distX = 0;
        float distY = 0;
        float startSideDist = 0;
        float endSideDist = 0;
        bool swap = false;
        int whichSide = 0;
        float wallHeight = 0;
        GetDistXY(
            opening,
            wall,
            side,
            point,
            out startSideDist,
            out endSideDist,
            out distX,
            out distY,
            out swap,
            out whichSide,
            out wallHeight,
            false
        );

        // A bay floor window spans from 0 up to its height, and a bay ceiling window hangs from
        // the wall's internal height.
        if (isWindow)
        {
            float wallHeightLocal = opening.wall.internalHeight;

            if (opening.HasBayFloor)
            {
                opening.top = heightDist;
                opening.bottom = 0.0f;
            }
            else if (opening.HasBayCeiling)
            {
                opening.top = wallHeightLocal;
                opening.bottom = opening.top - heightDist;
            }
            else if (opening.HasBayCeiling && opening.HasBayFloor)
            {
                opening.top = wallHeightLocal;
                opening.bottom = 0.0f;
            }

            else if (!exceptYAxis)
            {
                opening.top = distY + heightDist / 2;
                opening.bottom = distY - heightDist / 2;
            }
        }

        // Door openings always stand on the floor. Other empty openings follow distY unless the y
        // axis is excepted.
        if (isEmptyOpening && !opening.HasBayFloor && !opening.HasBayCeiling)
        {
            if (opening.emptyOpening.isDoorOpening == true)
            {
                opening.top = heightDist;
                opening.bottom = 0.0f;
            }
            else if (!exceptYAxis)
            {
                opening.top = distY + heightDist / 2;
                opening.bottom = distY - heightDist / 2;
            }
            opening.emptyOpening.UpdateTransform();
        }

        if (!exceptYAxis)
        {
            snapOpening.InitializeSnap(opening, null);
        }

        if (!exceptYAxis)
        {
            if (!opening.isDoor && !sketchMode)
            {
                snapOpening.TryHorizontalMoveSnap();
            }
        }

        // The opening is centred on distX. For example, distX 2.0 and width 0.9 give 1.55 to 2.45.
        opening.startDist = distX - lengthDist / 2;
        opening.endDist = distX + lengthDist / 2;

        if (!exceptYAxis)
        {
            snapOpening.TryVerticalMoveSnap();
            snapOpening.DrawLines();
            opening.wall.NeedUpdate();
        }

        if (!isObjectOutOfBounds)
            SetLastGoodPos(opening.GetGameObject());

        // Snapping may have resulted in non-ok placement. Inform the caller.
        return !isObjectOutOfBounds;
    }

    // The main calc function that actually gives us the x and y distances so that we know where exactly we are allowed to move the door along the wall
    void GetDistXY(Opening opening, Wall wall, WallSide side, Vector3 point, out float startSideDist, out float endSideDist, out float distX, out float distY, out bool swap, out int whichSide, out float wallHeight, bool exceptYAxis = false)
    {
        bool isWindow = opening.isWindow;
        // The side's start and end are measured along the wall and put in ascending order. swap
        // records whether the side runs against the wall's direction.
        startSideDist = wall.GetDistanceFromWorldPt(side.start, true);
        endSideDist = wall.GetDistanceFromWorldPt(side.end, true);
        swap = WallStartEndSwap(ref startSideDist, ref endSideDist); // swap as objects do not warp around 0.0
        whichSide = side.GetSideIndex();

        distX = wall.GetDistanceFromWorldPt(point, true);
        distY = wall.GetDistanceFromWorldPt(point, false);

        float lengthDist = opening.ArcWidth();
        float heightDist = opening.Height();

        float sillHeight = isWindow ? opening.sill[whichSide].GetHeight() : 0;
        float apronHeight = isWindow ? opening.apron[whichSide].GetHeight() : 0;
        float archHeight = opening.arch[whichSide].GetHeight();
        float corniceHeight = side.cornice.GetHeight();
        float skirtingHeight = side.GetSkirtingHeight();
        float sillDepth = isWindow ? opening.sill[0].isEnabled ? opening.sill[whichSide].GetDepth() : 0 : 0;
        float wallArcLength = side.ArcLength();

        float distance = side.ArcDist(point);

        // The horizontal extent on each side of the centre includes the arch height and the sill
        // depth.
        float topDist = lengthDist / 2 + archHeight + sillDepth;
        float startDist = distance - topDist;
        float endDist = distance + topDist;

        // Some object on wall may be baked in with a local offset, and the mesh shifts to the right based on this offset, so subtract it out when we calculate the top/bottom.
        if (wall)
        {
            var originOffsetDist = wall.GetDistanceFromWorldPt(side.transform.position, false);
            distY -= originOffsetDist;
        }

        // Get point at center of arch
        var centreOfOpeningPoint = side.ArcDist(opening.GetCenter());
        Vector3 pointFloor = side.GetPtAtDist(centreOfOpeningPoint, true);
        wallHeight = pointFloor.y;

        // If side is angled, apply a y offset to push them up.
        float extraHeightOffset = 0.0f;
        // On a sloped side, ratio is 1 minus the lower end height over the higher. For example,
        // heights 2.4 and 3.0, width 1.0 and arch 0.1 give 0.2 * (0.5 + 0.1) = 0.12 of extra top
        // clearance.
        bool isAngled = side.startHeight != side.endHeight;
        float ratioStartEnd = Mathf.Max(side.startHeight, side.endHeight);
        float ratioEndStart = Mathf.Min(side.startHeight, side.endHeight);
        float ratio = 1.0f - ratioEndStart/ratioStartEnd;
        extraHeightOffset = isAngled? (ratio) * (lengthDist / 2 + archHeight):0; 

        float heightOffset = heightDist / 2 + sillHeight + apronHeight + skirtingHeight;
        float bottomDist = distY - heightOffset;
        float topHeightDist = heightDist / 2 + archHeight + corniceHeight;
        float endHeightDist = distY + topHeightDist;

        float padding = 0.05f;
        // Out of bounds is first judged on the raw extents, but any clamp below clears the flag
        // for the whole opening, including an overflow on the other axis, and pulls distX or distY
        // back inside the side.
        isObjectOutOfBounds = startDist < 0.0f || bottomDist < 0 || endDist > wallArcLength || endHeightDist > wallHeight;
        if (startDist < padding)
        {
            distX = swap ? endSideDist - topDist : startSideDist + topDist;
            isObjectOutOfBounds = false;
        }
        else if (endDist > wallArcLength - padding)
        {
            distX = swap ? startSideDist + topDist : endSideDist - topDist;
            isObjectOutOfBounds = false;
        }

        if (bottomDist < padding)
        {
            distY = heightDist / 2 + sillHeight + apronHeight + skirtingHeight;
            isObjectOutOfBounds = false;
        }
        else if (endHeightDist > wallHeight - (padding + extraHeightOffset))
        {
            // When a sloped side is pasted with the y axis excepted, the wall height stored at
            // copy time is used.
            float wallHeightTemp = (isAngled && exceptYAxis) ? copyPasteController.copiedWallHeight : wallHeight; // if isAngled AND exceptYAxis then use the wall height stored when copying
            distY = wallHeightTemp - (heightDist / 2 + archHeight + corniceHeight + extraHeightOffset);
            isObjectOutOfBounds = false;
        }
    }

    // returns whether we have to swap or not
    public bool WallStartEndSwap(ref float start, ref float end)
    {
        bool swap = false;
        float tollerance = 0.001f;

        // Values within 0.001 of zero are set to exactly 0 first. For example, start 5 and end
        // 0.0004 become (0, 5) and return true.
        if (Utils.AlmostZero(end, tollerance)) { end = 0; }
        if (Utils.AlmostZero(start, tollerance)) { start = 0; }

        if (start > end)
        {
            Utils.Swap(ref start, ref end);
            swap = true;
        }

        return swap;
    }

    // need to get the total rect space covered by these (with minor allowance/uncertainty)
    public Rect[] CombinedOpeningRect(Opening[] openings, Opening current, WallSide side)
    {
        List<Rect> combinedRect = new List<Rect>();
        for (int i = 0; i < openings.Length; i++)
        {
            Opening op = openings[i];
            Rect r = op.GetOpeningParametricRect(side, true);

            if (op != current)
            {
                // Edges within 0.001 of zero are snapped to 0, and Distinct then drops rects that
                // become identical.
                float tollerance = 0.001f;

                if (Utils.AlmostZero(r.xMin, tollerance)) { r.xMin = 0; }
                if (Utils.AlmostZero(r.yMin, tollerance)) { r.yMin = 0; }
                if (Utils.AlmostZero(r.xMax, tollerance)) { r.xMax = 0; }
                if (Utils.AlmostZero(r.yMax, tollerance)) { r.yMax = 0; }

                combinedRect.Add(r);
            }
        }

        return combinedRect.Distinct().ToArray();
    }

    public float GetCeilingWorldHeight(Storey storey = null)
    {
        if (storey == null)
        {
            storey = currentStorey;
        }

        if (storey == null)
        {
            return 0;
        }

        // Add the ceiling height to the storey's elevation after converting parent space to world space.
        return GetStoreyElevation(null) + GetCeilingHeight(null);
    }

    /// <summary>
    /// Offset the object so that the top of its collider bounds sits at the origin for ceiling placement, and the back for wall placement
    /// </summary>
    public void AdjustObjectBasedOnPlacement(GameObject root, GameObject obj)
    {
        if (IsAllowedOnCeiling(root))
        {
            // The bounds are measured in the scale node when the object sits under one, and in the
            // root otherwise.
            Transform thisParent = obj.transform.parent;
            if (thisParent == null || !thisParent.CompareTag("ScaleNode"))
            {
                thisParent = root.transform;
            }

            Utils.GetRelativeColliderBBox(obj, thisParent, out Vector3 localXf, out Vector3 localMax);

            Vector3 pos = obj.transform.localPosition;
            // Ceiling objects are lowered by their top so the top sits at the origin. A top at 0.3
            // moves localPosition.y down by 0.3.
            pos.y -= localMax.y;
            obj.transform.localPosition = pos;
        }

        if (IsAllowedOnWall(root))
        {
            Transform thisParent = obj.transform.parent;
            if (thisParent == null || !thisParent.CompareTag("ScaleNode"))
            {
                thisParent = root.transform;
            }
            Utils.GetRelativeColliderBBox(obj, thisParent, out Vector3 localXf, out Vector3 localMax);

            Vector3 pos = obj.transform.localPosition;
            // Wall objects are moved back by their max z so the back face sits at the origin. Both
            // adjustments can apply to one object.
            pos.z -= localMax.z;
            obj.transform.localPosition = pos;
        }
    }

    public GameObject InstantiateObject(string name, GameObject prefab, GameObject placeHolder = null, bool isDuplicating = false)
    {
        if (prefab == null)
            return null;
        GameObject root;
        GameObject scaleLocationNode = null;
        // A placeholder is reused with its scale node emptied. Otherwise a new root is created
        // through Multiplayer.
        if (placeHolder != null)
        {
            root = placeHolder;
            scaleLocationNode = Utils.FindChildWithTag(root, "ScaleNode");

            // If there's a scale location node, then clear it in case we are duplicating an object, since we want to place one at a time.
            if (scaleLocationNode != null)
            {
                Utils.DestroyChildren(scaleLocationNode);
            }
        }
        else
        {
            root = Multiplayer.Instantiate(ReadIFC.self.swappedPrefab);
        }
        root.name = name;
        if (scaleLocationNode == null)
        {
            scaleLocationNode = (GameObject)Instantiate(ReadIFC.self.scaleNodePrefab, root.transform, false);
        }

        // If we are duplicating, flag for whether we have holes, and then remove them here, and then readd them after placing a duplicate copy.
        bool hasHoles = false;
        ObjectInfo duplicateRoot = null;
        if (isDuplicating)
        {
            GameObject origRoot = GetMainObject(prefab);
            if (origRoot != null)
            {
                duplicateRoot = origRoot.GetComponent<ObjectInfo>();
                if (duplicateRoot != null)
                {
                    hasHoles = duplicateRoot.HasHoles();
                    // Holes are removed from the source before cloning so the clone does not copy
                    // them, then restored on the source right after.
                    if (hasHoles)
                    {
                        duplicateRoot.RemoveHoles();
                    }
                }
            }
        }

        GameObject obj = (GameObject)Instantiate(prefab, scaleLocationNode.transform, false);
        obj.name = prefab.name;
        if (hasHoles && duplicateRoot != null)
        {
            duplicateRoot.UpdateHoles();
        }

        if (!Application.isEditor)
        {
            highlighter.RemoveHighlight(obj);
        }

        var info2 = obj.GetComponent<ObjectInfo>();
        var info = root.GetComponent<ObjectInfo>();
        if (info != null)
        {
            info.RequestGeometryUpdate(false);
        }

        if (info != null && info2 != null)
        {
            info.InheritFrom(info2);

            // When we apply a variant, we need to change the size of the root or else it will get scaled to the original placeholder.
            // Be sure to multiply the scale node's local scale with the extents
            SharedObjectInfo link = ObjectIdMap.Find(root);
            if (link != null)
            {
                // Size is the extents doubled and scaled by the scale node. Extents (0.5, 1, 0.25)
                // with scale (2, 1, 1) give (2, 2, 0.5).
                Vector3 size = link.extents * 2;
                if (scaleLocationNode != null)
                {
                    size.x *= scaleLocationNode.transform.localScale.x;
                    size.y *= scaleLocationNode.transform.localScale.y;
                    size.z *= scaleLocationNode.transform.localScale.z;
                }
                info.SetSize(size);
            }
        }

        if (!isDuplicating)
        {
            // Adjust pivot point to center of bottom face of collider bounding box so that when we place it in the scene, it snaps exactly to the desired location.
            Utils.GetRelativeColliderBBox(obj, scaleLocationNode.transform, out Vector3 transformedMin, out Vector3 transformedMax);
            Vector3 offset = (transformedMin + transformedMax) / 2;
            offset.y = 0.0f;
            obj.transform.localPosition -= offset;

            // Adjust root placeholder if it is attached to a ceiling or a wall  
            AdjustObjectBasedOnPlacement(root, obj);
        }

        ObjectIdMap.AddInstance(obj);

        // Init runs only for a newly created root.
        if (placeHolder == null)
        {
            info.Init();
        }

        // Reapply variant if necessary
        if (info.currentVariant >= 0)
        {
            info.ApplyVariant(info.currentVariant, false, null);
        }

        return root;
    }
}
