/*
 * Moves items dropped in from a menu with the pointer until release. Each frame it first links
 * each droppable's 3D source to the matching 2D entity among the structure's stairs and objects.
 * While the click is held outside the UI, it moves each linked view. On a release outside the UI,
 * it stops the move, ends move tracking and adds the item to the selection. The droppables list is
 * cleared on release, so each droppable is dropped once.
 */
using UnityEngine;
using Walkthrough2D;
using Walkthrough2D.Sketch;
using System;

namespace Walkthrough2D.Sketch
{
        public class DragDroppables : IUpdateWalkthrough2D
        {
                SketchStructure sketcher;
                InputState inputState;

                public void Update(W2DStructure structure) {
                        sketcher = structure as SketchStructure;
                        if (sketcher == null) {
                                // Only a SketchStructure has the droppables, stairs and object2D
                                // lists used here, so any other structure type throws.
                                throw new Exception("Invalid Use of System");
                        }
                        inputState = sketcher.input;
                        // Linking runs every frame before the drag and drop steps, so a droppable
                        // whose 2D entity appears on a later frame is picked up on that frame.
                        RelateDroppableElements();
                        bool isClickDownOverUI = inputState.wasClickDownOverUI;
                        if (inputState.clickDown && !isClickDownOverUI) {
                                DragElements();
                        }

                        bool isClickUpOverUI = inputState.wasClickUpOverUI;
                        if (inputState.clickEnd && !isClickUpOverUI) {
                                DropElements();
                        }
                }

                void RelateDroppableElements() {
                        foreach (MenuDroppable menuDroppable in sketcher.droppables) {
                                foreach (var stair2D in sketcher.stairs) {
                                        // Matching is by identity of the 3D game object; a
                                        // droppable with no matching stairs or object keeps a null
                                        // view2D and is skipped below.
                                        if (stair2D.stairs3D.gameObject == menuDroppable.source3D) {
                                                menuDroppable.RelateEntityWithSource(stair2D.entity);
                                        }
                                }
                                foreach (var object2D in sketcher.object2D) {
                                        if (object2D.objectInfo.gameObject == menuDroppable.source3D) {
                                                menuDroppable.RelateEntityWithSource(object2D.entity);
                                        }
                                }
                        }
                }

                void DragElements() {
                        foreach (MenuDroppable menuDroppable in sketcher.droppables) {
                                if (menuDroppable.view2D != null) {
                                        Selectable dropElem = menuDroppable.GetViewSelectable();
                                        Vector3 towPosition = sketcher.GetWorldClickPosition(inputState.clickCurrentScreenPosition);
                                        // On the first held frame the move starts from the
                                        // element's own center with a zero offset, then moves to
                                        // the pointer in the same frame, and scene tracking
                                        // begins. Later frames only call Move.
                                        if (menuDroppable.isDragging) {
                                                dropElem.move.Move(towPosition, sketcher);
                                        } else {
                                                menuDroppable.isDragging = true;
                                                dropElem.move.initialWorldClickPosition = dropElem.move.center;
                                                dropElem.move.OnInitialMove(Vector3.zero, sketcher);
                                                dropElem.move.Move(towPosition, sketcher);
                                                SceneTrackers.StartMove(dropElem.sceneElement);
                                        }
                                }
                        }
                }

                void DropElements() {
                        foreach (MenuDroppable menuDroppable in sketcher.droppables) {
                                if (menuDroppable.view2D != null) {
                                        Selectable dropElem = menuDroppable.GetViewSelectable();
                                        Vector3 towPosition = sketcher.GetWorldClickPosition(inputState.clickCurrentScreenPosition);
                                        // The release position is passed to OnStop so the element
                                        // settles at the pointer before tracking ends.
                                        dropElem.move.OnStop(towPosition, sketcher);
                                        SceneTrackers.EndMove(dropElem.sceneElement);
                                        sketcher.selectedObjects.Add(dropElem);
                                }
                        }
                        // Droppables that never got a view are also discarded here.
                        sketcher.droppables.Clear();
                }
        }
}
