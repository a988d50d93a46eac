/*
 * Draws one door in the 2D view. Create makes an entity, stores the component in
 * cached.doorReference so DoorDataExtension can find it, and sets its core to a new "Door2D"
 * object. It then installs a DoorView refresher that redraws the door with the structure's initial
 * camera. Every line registered through AddLines is destroyed together by DestroyLines, which also
 * clears the line fields. DrawDoorJams then rebuilds its line the next time it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D
{
    /// <summary>
    /// The 2D view of a door: its opening line, architraves, jambs and panels, drawn under the "Door2D" object.
    /// </summary>
    public class DoorReference : BaseComponent
    {
        public Door door;

        public VectorLine openingView2D;
        public VectorLine architraveView2D;
        public VectorLine doorJams2D;
        /// <summary>The special line of garage and cavity sliding doors.</summary>
        public VectorLine line;

        public PanelDraw[] panels;
        public GameObject panelHolder;

        private readonly List<VectorLine> lines = new List<VectorLine>();

        /// <summary>
        /// This property and the two below read through door, so door must be set before they are
        /// used; otherwise they throw a NullReferenceException.
        /// </summary>
        public Door.Type doorType
        {
            get { return door.type; }
        }

        public Opening opening
        {
            get { return door.opening; }
        }

        public Wall wall
        {
            get { return door.opening.wall; }
        }

        public static DoorReference Create(Door door, W2DStructure structure)
        {
            var entity = BaseEntity.Create();
            var doorReference = entity.cached.doorReference = entity.AddComponent<DoorReference>();
            entity.core.SetCore(new GameObject("Door2D"));
            doorReference.door = door;

            // The door is parented only when the structure already has a door holder.
            if (structure.doorHolder != null)
            {
                doorReference.GetTransform().SetParentAndFollow(structure.doorHolder.transform);
            }

            ProceduralView.AddorGetDefaultProceduralView(entity).SetRefresher(new DoorView(doorReference, structure.initialCam));

            return doorReference;
        }

        public static GameObject CreateDoorHolder(ICollection<DoorReference> doors)
        {
            var holder = new GameObject("DoorHolder");
            holder.transform.position = Vector3.zero;
            var holderTransform = holder.transform;
            foreach (var doorReference in doors)
            {
                doorReference.GetTransform().SetParentAndFollow(holderTransform);
            }
            return holder;
        }

        /// <summary>
        /// Keeps <paramref name="vectorLine"/> with the door's lines, to be destroyed with them.
        /// </summary>
        public void AddLines(VectorLine vectorLine)
        {
            // The Contains check keeps a line from being registered, and so destroyed, twice.
            if (vectorLine != null && !lines.Contains(vectorLine))
            {
                lines.Add(vectorLine);
            }
        }

        public void DestroyLines()
        {
            VectorLine.Destroy(lines);
            lines.Clear();

            // Clearing the fields makes DrawDoorJams build a new jamb line rather than reuse one
            // that has been destroyed.
            openingView2D = null;
            architraveView2D = null;
            doorJams2D = null;
            line = null;
        }

        /// <summary>
        /// Draws the jambs: a line across the wall at each end of the door's opening.
        /// </summary>
        public void DrawDoorJams(Transform holder, Camera cam)
        {
            // Draw3D projects with Vectrosity's VectorLine.Camera3D, so the camera is swapped only
            // when a different one is given. A null cam keeps the current camera.
            if (cam != null && VectorLine.Camera3D != cam)
            {
                VectorLine.SetCamera3D(cam);
            }

            Vector3 start, end;
            opening.GetWorldEndPoints(out start, out end);
            start.y = end.y = 0f;

            var along = (end - start).normalized;
            // across is along turned 90° in the XZ plane and scaled to half the wall thickness.
            // For an opening from (0,0,0) to (2,0,0) in a wall 0.2 thick, across is (0,0,0.1). The
            // points are then (0,0,-0.1), (0,0,0.1), (2,0,-0.1) and (2,0,0.1), which a Discrete
            // line draws as two separate segments.
            var across = new Vector3(-along.z, 0f, along.x) * (wall.thickness / 2f);
            var points = new List<Vector3>
            {
                start - across, start + across,
                end - across, end + across
            };

            // The jambs go with the holder they were drawn into (a highlight's holder is destroyed when it hides).
            if (doorJams2D == null || doorJams2D.rectTransform == null)
            {
                // A null rectTransform means the line's object is gone, so a new line is made and
                // registered.
                doorJams2D = new VectorLine("DoorJams", points, 1f, LineType.Discrete);
                doorJams2D.color = Color.black;
                AddLines(doorJams2D);
            }
            else
            {
                doorJams2D.points3 = points;
            }

            // The width is set on every draw, so the jambs follow the current w2dScaleFactor.
            doorJams2D.SetWidth((PanelDraw.THICKNESS * CameraController.self.w2dScaleFactor) / 1.5f);
            doorJams2D.Draw3D();
            W2DUtils.SetParentAndFollow(doorJams2D.rectTransform, holder);
        }

        private sealed class DoorView : ViewRefresher
        {
            private readonly DoorReference doorReference;
            private readonly MmCamera camera;

            public DoorView(DoorReference doorReference, MmCamera camera)
            {
                this.doorReference = doorReference;
                this.camera = camera;
            }

            public void Refresh()
            {
                // If no camera was given at creation, null is passed on.
                CreateDoorRepresentations.UpdateDoorReference(doorReference, camera != null ? camera.unityCamera : null);
            }
        }
    }
}
