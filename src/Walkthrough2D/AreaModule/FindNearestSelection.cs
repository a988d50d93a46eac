/*
 * Turns a finished, non-drag click in the 2D area view into a highlight toggle of one area mesh
 * for the currently selected area group. Update leaves early unless the click ended off the UI, a
 * storey is current, the view is not transitioning and a side bar entry is selected. A physics ray
 * against the area layer is tried first, mapping the hit collider to a room's unusable area, a
 * column or a raycastable mesh. Only when it hits none of these does it search for the nearest
 * wall on the storey and resolve the click to an opening side or a wall side. Before any toggle,
 * HasPreviousSelection blocks meshes already held by another group and shows a warning.
 */
using UnityEngine;

namespace Walkthrough2D.AreaModule
{
    public class FindNearestSelection : IUpdateWalkthrough2D
    {
        void IUpdateWalkthrough2D.Update(W2DStructure structure)
        {
            var input = structure.input;
            if (!input.clickEnd)
            {
                return;
            }

            if (input.clickCycleOverUI)
            {
                return;
            }

            var cameraController = MainSystem.shared;

            var storey = cameraController.currentStorey;
            if (storey == null)
            {
                return;
            }

            // Requires the structure to be an AreaModuleStructure, whose transition state, side
            // bar, element highlights and collider maps the rest of the method reads.
            var structure2D = structure as AreaModuleStructure;
            if (structure2D.isTransitioning)
            {
                return;
            }

            if (structure2D.sideBar.selectedEntry == null)
            {
                return;
            }

            if (input.didDrag)
            {
                return;
            }

            // Holds the nearest wall found by the search below. It stays null when the ray hit a
            // known collider, since the search is then skipped.
            var alteredRoom = (Wall) null;
            var wallHit = (Wall) null;
            var wallRayDistance = Mathf.Infinity;
            var unityRay = structure.camera.unityCamera.ScreenPointToRay(input.clickCurrentScreenPosition);
            // A single-element array, so the loop below inspects only the one hit that
            // Physics.Raycast reports.
            var raycastHit = new RaycastHit[1];

            ObjectInfo column = null;
            
            ArchRoom archRoom = null;

            var elements = structure2D.elements;

            var physicsCast = false;

            AreaMesh areaMesh = null;
            AreaMesh hitAreaMesh = null;

            if (Physics.Raycast(unityRay, out raycastHit[0], Mathf.Infinity, cameraController.AreaLayerMask))
            {
                // The collider maps are checked in a fixed order: unusable area, column,
                // raycastable mesh. TryGetValue resets its out value on a miss and the loop breaks
                // on the first match, so at most one of archRoom, column and areaMesh ends up
                // non-null.
                foreach (var hit in raycastHit)
                {
                    if (structure2D.unusableAreaCollider.TryGetValue(hit.collider, out archRoom))
                    {
                        hitAreaMesh = archRoom.unusableAreaMesh;
                        physicsCast = true;
                        break;
                    }
                    else if (structure2D.columnColliders.TryGetValue(hit.collider, out column))
                    {
                        hitAreaMesh = column.GetColumn().areaMesh;
                        physicsCast = true;
                        break;
                    }
                    else if (structure2D.raycastableMeshColliders.TryGetValue(hit.collider, out areaMesh))
                    {
                        hitAreaMesh = areaMesh;
                        physicsCast = true;
                        break;
                    }
                }
            }
            
            var selectingGroup = MainSystem.areaGroups.selected;
            // This conflict check covers every physics hit, including a room's floor mesh, before
            // anything is toggled.
            if (hitAreaMesh != null && HasPreviousSelection(hitAreaMesh, selectingGroup))
            {
                return;
            }

            if (!physicsCast)
            {
                // Only walls closer to the click than this threshold can be picked. The threshold
                // is the value ScalarConversion.CentimeterToUnityDistance gives for 0.5 with the
                // current camera.
                var minDist = ScalarConversion.CentimeterToUnityDistance(structure2D.camera, 0.5f);
                while (true)
                {
                    // Each call is fed the previous wall and the loop ends when it returns null.
                    // Every wall it returns is compared, and the closest one under the threshold
                    // is kept.
                    wallHit = CameraController.self.ForEachWall(wallHit);

                    if (wallHit == null)
                    {
                        break;
                    }

                    if (wallHit.storey != storey)
                    {
                        continue;
                    }

                    if (wallHit.isVoid)
                    {
                        continue;
                    }

                    var distance = wallHit.GetDistanceFromWall(input.clickCurrentWorldPosition, true);
                    // Example: with a threshold of 5 and walls at 8, 3 and 4, the first is
                    // rejected by the threshold, 3 becomes the best, and 4 is rejected as not
                    // closer.
                    if (distance >= wallRayDistance || distance >= minDist)
                    {
                        continue;
                    }

                    alteredRoom = wallHit;
                    wallRayDistance = distance;
                }
            }

            if (column != null)
            {
                var mesh = column.GetColumn().areaMesh;
                // Toggles the mesh: a highlighted mesh is passed false and an unhighlighted one
                // true, along with the group being assigned.
                var value = !elements.IsMeshHighlighted(mesh);
                elements.OnClickArea(mesh, value, selectingGroup);
                return;
            }

            // There is no return here, but after an unusable-area hit the column, mesh and wall
            // variables are all null, so nothing below runs.
            if (archRoom != null)
            {
                var mesh = archRoom.unusableAreaMesh;
                var value = !elements.IsMeshHighlighted(mesh);
                elements.OnClickArea(mesh, value, selectingGroup);
            }

            if (areaMesh != null)
            {
                // A mesh belonging to a room hands selection to its floor's SelectRelatedAreas
                // instead of toggling that mesh alone.
                if (areaMesh.sceneElement != null && areaMesh.sceneElement.IsRoom)
                {
                    areaMesh.sceneElement.floor.SelectRelatedAreas(selectingGroup, false, true, false);
                    return;
                }
                
                var mesh = areaMesh;
                var value = !elements.IsMeshHighlighted(mesh);
                elements.OnClickArea(mesh, value, selectingGroup);
                return;
            }

            if (alteredRoom != null)
            {
                var worldPos = input.clickCurrentWorldPosition;
                // Measures how far along the wall the click lies, then converts that point back to
                // storey space so GetSide can compare it with the click to tell which face was
                // hit.
                var touchPosX = alteredRoom.GetDistanceFromWorldPt(worldPos, true);
                var parametricPosition = alteredRoom.ParametricToStoreySpace(new Vector3(touchPosX, 0f, 0f));

                var side = alteredRoom.GetSide(worldPos, parametricPosition);

                // The click converted into the wall's parametric space. Its x is compared with
                // each opening's start and end distances.
                var storeySpacePosition = alteredRoom.StoreySpaceToParametric(worldPos);

                //1. Position to Opening
                Opening opening = null;
                foreach (var op in alteredRoom.openings)
                {
                    // Both ends of the range count, and the first matching opening in list order
                    // wins.
                    if (storeySpacePosition.x >= op.startDist &&
                        storeySpacePosition.x <= op.endDist)
                    {
                        opening = op;
                        break;
                    }
                }

                //2. Opening to side
                OpeningSide openingSide = null;
                if (opening != null && side != null)
                {
                    openingSide = opening.GetOpeningSide(side);
                }

                //3. Side to area mesh
                AreaMesh areaMesh2;
                // An opening side takes precedence over the wall side it sits in, so a click
                // inside a door's span picks the door's face rather than the wall's.
                if (openingSide != null)
                {
                    areaMesh2 = openingSide.areaMesh;
                }
                else if (side != null)
                {
                    areaMesh2 = side.areaMesh;
                }
                else
                {
                    areaMesh2 = null;
                }

                if (areaMesh2 != null && HasPreviousSelection(areaMesh2, selectingGroup))
                {
                    return;
                }

                var value = !elements.IsMeshHighlighted(areaMesh2);
                elements.OnClickArea(areaMesh2, value, selectingGroup);
            }
        }

        private bool HasPreviousSelection(AreaMesh areaMesh, AreaGroup selectedGroup)
        {
            // A non-null conflict group means the mesh is already assigned elsewhere. The warning
            // names that group and the caller drops the click.
            var conflictGroup = areaMesh.GetConfictGroup(selectedGroup);
            if (conflictGroup != null)
            {
                ShowSelectionOverride(conflictGroup.areaName);

                return true;
            }

            return false;
        }

        private void ShowSelectionOverride(string groupName)
        {
            NotificationController.ShowNonPersistent(
                "Element is already assigned on " + groupName,
                "warning",
                Color.red);
        }
    }
}
