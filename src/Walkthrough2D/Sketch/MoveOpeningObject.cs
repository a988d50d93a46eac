/*
 * Drags a door, window or empty opening along walls. The first move opens an undo change and fixes
 * a start point at the opening's centre plus the grab offset, raised to the opening's top edge. It
 * also tells the bay object system that a move has begun. Each move adds the horizontal drag since
 * the first click to that start point and picks the nearest wall, or keeps the current wall when
 * several items move together. It then chooses the wall side, flips a door's swing toward the
 * pointer, and lets the camera controller move the opening if it allows it. Stopping ends the bay
 * move, makes a last move, completes a newly created opening and closes the undo change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveOpeningObject : IMovable
    {
        private Opening _opening;
        private List<WallReference> _wallReferences;
        private Vector3 _initialMovePosition;
        private Selectable _selectable;
        public bool multi { get; set; }
        public Vector3 center { get { return _opening.GetCenter(); } }
        public Vector3 initialWorldClickPosition { get; set; }

        private MoveOpeningObject() { }
        
        public MoveOpeningObject(Selectable selectable, Opening opening, List<WallReference> wallReferences)
        {
            _selectable = selectable;
            _opening = opening;
            _wallReferences = wallReferences;

        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure structure)
        {
            SketchStructure sketcher = structure as SketchStructure;
            sketcher.selectedObjects.Find(selectable => selectable.HasDoor() || selectable.HasWindow() || selectable.HasEmptyOpening());
            
            if (_opening != null)
            {
                _opening.StartChanging(UndoType.MoveOpening);
            }
            
            _initialMovePosition = _opening.GetCenter() + offsetFromCenter;
            // The height becomes the wall's height plus the centre height plus half the opening
            // height, so the drag reference sits at the opening's top edge.
            _initialMovePosition.y = _opening.wall.transform.position.y + _opening.GetCenter().y + (_opening.Height() / 2f);
            MainSystem.inBayObjects.OnStartMove(_opening.bay);
        }

        public void Move(Vector3 worldClickPosition, W2DStructure structure)
        {
            // Only the horizontal drag is applied. For example, a start point of (2,1.5,3) and a
            // click that moves by (0.4,0.2,-0.1) give (2.4,1.5,2.9).
            Vector3 worldClickPositionDif = worldClickPosition - initialWorldClickPosition;
            worldClickPositionDif.y = 0f;
            worldClickPosition = _initialMovePosition + worldClickPositionDif;
            Wall oldParentWall = _opening.wall;
            Wall final = null;
            
            if (!multi)
            {
                // Walls further than 1000 are never chosen. Because the test uses <=, a tie goes
                // to the later wall in the list.
                float minDist = 1000f;
                int count = _wallReferences.Count;
                for (int i = 0; i < count; ++i)
                {
                    Wall wall = _wallReferences[i].entity.GetGameObject().GetComponent<Wall>();
                    float dist = wall.GetDistanceFromWall(worldClickPosition);
                    if (dist <= minDist)
                    {
                        minDist = dist;
                        final = wall;
                    }
                }
            }
            else
            {
                final = _opening.wall;
            }

            Vector3 mid = _opening.GetCenter();
            mid.y = worldClickPosition.y;
            // When the wall cannot tell which side the point is on, its first side is used.
            WallSide side = final.GetSide(worldClickPosition, mid) ?? final.firstSide;
            
            CheckForToggleDoorHinge(worldClickPosition);
            
            bool canMove = CameraController.self.CanMoveOpening(_opening, side, worldClickPosition);

            if (canMove)
            {
                CameraController.self.MoveOpening(_opening, side, worldClickPosition);
            }
            
            // The reference of the wall the opening sat on before this move is refreshed, so the
            // wall it left updates even when the opening switched walls.
            WallReference oldWallReference = null;

            foreach (WallReference wallReference in structure.walls)
            {
                if (wallReference.wall == oldParentWall)
                {
                    oldWallReference = wallReference;
                }
            }

            if (oldWallReference != null)
            {
               WallReference.UpdateWallReference(oldWallReference);
            }
            _opening.RequestWallRoomUpdates();
            CameraController.self.InformOpeningRefresh(_opening);
        }
        
        private void  CheckForToggleDoorHinge(Vector3 worldClickPosition)
        {
            // Only doors are affected. The swing side is taken from which side of the opening's
            // current wall the pointer is on, measured against the opening centre at the pointer's
            // height, and it is set only when it differs.
            Door door  = _opening.door;

            if (door == null)
            {
                return;
            }
            
            Wall wall = _opening.wall;
            Vector3 mid = _opening.GetCenter();
            mid.y = worldClickPosition.y;
            int swingSide = wall.WhichSideIsPointOn(worldClickPosition, mid);

            if (door.GetSwingSide() != swingSide)
            {
                door.SetSwingSide(swingSide);          
            }
        }
        
        public void OnStop(Vector3 position, W2DStructure structure)
        {
            MainSystem.inBayObjects.OnEndMove();
            SketchStructure sketcher = structure as SketchStructure;
            // A final Move at the release point runs before the selection check, so the opening's
            // last position is applied first.
            Move(position, structure);
            Selectable selected = sketcher.selectedObjects.Find(selectable => selectable.HasWindow() || selectable.HasDoor() || selectable.HasEmptyOpening());
            
            // Creation is completed only when this opening is the selected opening and the camera
            // controller reports a newly created item.
            if (_selectable == selected)
            {
                RawOpening rawOpening = _selectable.entity.cached.rawOpening2D;

                if (rawOpening != null && CameraController.self.createdNewItem)
                {
                    rawOpening.opening.OnCreationComplete();
                }
            }
            
            if (_opening != null)
            {
                _opening.EndChanging();
            }
        }

        public delegate void OnRecreateRepresentation();
    }
}
