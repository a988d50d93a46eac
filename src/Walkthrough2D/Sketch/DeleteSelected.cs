/*
 * Deletes the current selection when the Delete key is pressed or when other code has set
 * isDeleteSelectedObjectDirty. It does not run on a frame where the input dragged. It first
 * removes all joint and rotation widgets. It then builds the delete list from every selected wall,
 * plus every other selected item except openings that sit on one of those walls. Walls go through
 * Wall.DeleteWall with undo, and everything else through the camera controller's RemoveObject.
 * Afterwards it marks dimensions and joint widgets dirty and empties the selection.
 */
using UnityEngine;
using Walkthrough2D;
using System.Collections.Generic;

namespace Walkthrough2D.Sketch{
 
    public class DeleteSelected : IUpdateWalkthrough2D{

        SketchStructure sketcher;

        public void Update(W2DStructure structure) {
            sketcher = structure as SketchStructure;
            if (sketcher == null) {
                return;
            }

            // Returning here leaves a pending delete request set, so it runs on a later frame
            // without a drag.
            if(sketcher.input.didDrag) {
                return;
            }

            bool deleteKeyPressed = InputExtension.AreKeycodesAllowed() && Input.GetKeyDown(KeyCode.Delete);
            // The key press is OR-ed into the flag so a request set elsewhere survives frames
            // without a key press; the flag is cleared only after a delete has run.
            sketcher.isDeleteSelectedObjectDirty |= deleteKeyPressed;
            if (!sketcher.isDeleteSelectedObjectDirty) {
                return;
            }

            DeleteAllCornerWidgets();
            Rotation2DWidget.RemoveAllRotation2DWidget(sketcher.widgets);
            var deletedObjects = GenerateDeletedObjects();
            DestroyDeletables(deletedObjects);
            sketcher.isDimensionsDirty = true;
            sketcher.isJointWidgetDirty = true;
            sketcher.selectedObjects.Clear();
            sketcher.isDeleteSelectedObjectDirty = false;
        }

        void DeleteAllCornerWidgets() {
            foreach (Transform child in sketcher.widgetHolder.transform) {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        List<BaseEntity> GenerateDeletedObjects() {
            var deletedObjects = new List<BaseEntity>();
            var deletedWalls = new List<WallReference>();

            foreach (var selected in sketcher.selectedObjects) {
                // Every selected item is removed from the selection tracker, whether or not it is
                // a wall.
                sketcher.selectedTracker.RemovedComponent(selected);
                WallReference wallReference = selected.entity.cached.wallReference;
                if (wallReference != null) {
                    deletedObjects.Add(selected.entity);
                    deletedWalls.Add(wallReference);
                }
            }
            
            // Non-wall items are checked only after every selected wall has been collected, so an
            // opening is tested against all deleted walls whatever the selection order.
            foreach (var selected in sketcher.selectedObjects) {
                if (W2DUtils.IsValid(selected.entity.cached.wallReference) == false) {
                    if (!IsOpeningOnDeletedWall(selected, deletedWalls)) {
                        deletedObjects.Add(selected.entity);
                    }
                }
            }
            return deletedObjects;
        }

        bool IsOpeningOnDeletedWall(Selectable selected, List<WallReference> deletedWalls) {
            BaseEntity entity = selected.entity;
            foreach (WallReference deletedWall in deletedWalls) {
                DoorReference doorRef;
                // Doors, windows and empty openings are each compared against the same wall. For
                // example, a door whose opening.wall is a selected wall makes this return true,
                // and the door is left out of the list.
                if (entity.TryGetDoor(out doorRef)) {
                    if (doorRef.door.opening.wall == deletedWall.wall) {
                        return true;
                    }
                }
                WindowReference win;
                if (entity.TryGetWindow(out win)) {
                    if (win.window.opening.wall == deletedWall.wall) {
                        return true;
                    }
                }
                EmptyOpeningReference empty;
                if (entity.TryGetEmptyOpening(out empty)) {
                    if (empty.opening.wall == deletedWall.wall) {
                        return true;
                    }
                }
            }
            return false;
        }

        void DestroyDeletables(List<BaseEntity> deletedObjects) {
            var cc = CameraController.self;

            // The first match in this order decides: wall, door, empty opening, window, stairs,
            // generic 2D object. An entity that matches none of them is not removed.
            foreach (var entity in deletedObjects) {
                var wallReference = entity.cached.wallReference;
                if (wallReference != null) {
                    Wall.DeleteWall(wallReference.wall, updateUndo: true);
                } else {
                    DoorReference doorRef;
                    if (entity.TryGetDoor(out doorRef)) {
                        cc.RemoveObject(doorRef.door.gameObject, true);
                    } else {
                        EmptyOpeningReference openingRef;
                        if (entity.TryGetEmptyOpening(out openingRef)) {
                            cc.RemoveObject(openingRef.opening.GetGameObject(), true);
                        } else {
                            WindowReference winRef;
                            if (entity.TryGetWindow(out winRef)) {
                                cc.RemoveObject(winRef.window.gameObject, true);
                            } else { // check for object without window
                                var stairRef = entity.GetComponent<Stairs2D>();
                                if (stairRef != null) {
                                    // For stairs, the game object of the 3D stairs' object info is
                                    // removed, not the 2D entity.
                                    cc.RemoveObject(stairRef.stairs3D.GetObjectInfo().gameObject, true);
                                } else {
                                    var objectRef = entity.GetComponent<Object2D>();
                                    if (objectRef != null ) {
                                        cc.RemoveObject(objectRef.objectInfo.gameObject, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    } 
}
