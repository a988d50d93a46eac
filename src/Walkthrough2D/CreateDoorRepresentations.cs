/*
 * Builds the 2D plan view of each door in a W2DStructure as Vectrosity lines: the opening gap,
 * optional architraves, panel drawings with swing lines, door jambs, and separate outlines for
 * garage and cavity sliding doors. Generate loads the shared dash texture, points Vectrosity at
 * the initial camera and rebuilds every door through UpdateDoorReference. UpdateDoorReference
 * clears old lines and children, creates new lines, runs a set-up helper chosen by door type, then
 * calls Redraw. Redraw sizes each line from wall thickness times the camera's 2D scale factor and
 * parents it under the door's transform. The static dash texture is only assigned in Generate, and
 * GenerateGarageDoorRepresentation reads it.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using Debug = UnityEngine.Debug;

namespace Walkthrough2D 
{

	internal class CreateDoorRepresentations : IGenerateWalkthrough2D
	{
        /// <summary>
        /// Passed as the yOffset of the opening and architrave lines; on curved walls it becomes
        /// the height of the arc centre.
        /// </summary>
        public const float DOOR_OFFSET = 0.05f;

        /// <summary>
        /// Used by RedrawGarageDoor as a multiplier on the outline width.
        /// </summary>
        public const float HIGHLIGHT_OFFSET = 0.1f;

        /// <summary>
        /// Angle that single and double doors are opened to while their panels are captured for
        /// drawing.
        /// </summary>
        public const float DOOR_ANGLE = 40;

        /// <summary>
        /// Set only for the duration of Generate and cleared when it ends.
        /// </summary>
        private W2DStructure _structure;


		/// <summary>
		/// Static so the static garage builder can use it; it stays null until Generate has run
		/// once.
		/// </summary>
		static Texture2D texture;


		public void Generate (W2DStructure structure)
		{
			_structure = structure;

			texture = Resources.Load("Minimap/dash") as Texture2D;

			// The camera is set before any line is built, so that every Draw3D call in the loop
			// projects through the initial camera.
			VectorLine.SetCamera3D(structure.initialCam.unityCamera);

			List<DoorReference> doors = structure.doors;

			int cachedCount = doors.Count;
			for (int i = 0; i < cachedCount; i++)
			{
				DoorReference doorRef = doors[i];

                // The index in structure.doors becomes part of the object name, so the names
                // follow list order.
                doorRef.entity.core.gameObject.name = "DoorRef_" + i;

				UpdateDoorReference (doorRef, structure.initialCam.unityCamera);
			}

			_structure = null;
		}

        /// <summary>
        /// Shared scratch list, cleared on each GenerateDoorPanelsRepresentation call and copied to
        /// a new array, so each door gets its own panel array.
        /// </summary>
        static List<PanelDraw> createdPanels = new List<PanelDraw> ();
		/// <summary>
		/// Logs an error and returns null when the opening or its door is missing. Otherwise it
		/// creates the reference and appends it to structure.doors; its lines are built later by
		/// UpdateDoorReference.
		/// </summary>
		public static DoorReference AddDoorReference (Opening opening, W2DStructure structure)
		{
			if (opening == null || opening.door == null)
			{
				Debug.LogError ("Either opening or door is null, cannot add reference");
				return null;
			}

			DoorReference doorRef = DoorReference.Create(opening.door, structure);

			structure.doors.Add (doorRef);

			return doorRef;
		}

        public static void UpdateDoorReference (DoorReference doorRef, Camera cam)
        {
            // Old lines and child objects are removed first, so repeated updates never stack
            // duplicate drawings.
            doorRef.DestroyLines();
            Utils.DestroyChildren (doorRef.GetGameObject ());
            Transform holder = doorRef.GetTransform ();

            // Returns null for bay openings, in which case the door has no opening line and later
            // steps that need openingView2D skip their work.
            VectorLine openingLine = CreateEmptyOpeningRepresentation.CreateOpeningLine(doorRef.door.opening, DOOR_OFFSET);
            if (openingLine != null) {
                openingLine.name = "DoorOpening";
                doorRef.openingView2D = openingLine;
                
                doorRef.AddLines (openingLine);

                openingLine.rectTransform.SetParent (holder);
            }

            // An architrave line is made only when at least one of the two architrave objects
            // exists.
            if (doorRef.door.opening.archObj[0] != null || doorRef.door.opening.archObj[1] != null) {
                VectorLine architraveLine = CreateEmptyOpeningRepresentation.CreateArchitraveLine(doorRef.door.opening, DOOR_OFFSET);
                architraveLine.name = "Architraves";
                doorRef.architraveView2D = architraveLine;

                doorRef.AddLines(architraveLine);

                architraveLine.rectTransform.SetParent(holder);
            }

            // This call also fills doorRef.panels, which the switch below reads.
            GameObject holderGameObject = GenerateDoorPanelsRepresentation(doorRef);
            holderGameObject.transform.SetParent(holder);
            PanelDraw[] panels = doorRef.panels;
            switch (doorRef.doorType) {
                case Door.Type.Garage:
                    SetUpGarageDoor(doorRef);
                    break;
                case Door.Type.Single:
                case Door.Type.Double:
                    // Single and double doors get one swing line per panel; double doors then get
                    // a second line on their last panel.
                    foreach (PanelDraw panel in panels) {
                        panel.AddSwingLine (false);
                    }
                    if (doorRef.doorType == Door.Type.Double) {
                        SetUpDoubleSwings(doorRef);
                    }
                    doorRef.DrawDoorJams(holder, cam);
                    break;
                case Door.Type.Bifold:
                    doorRef.DrawDoorJams(holder, cam);
                    break;
                case Door.Type.BifoldCentral:
                    SetUpCentralBifolds (doorRef);
                    break;
                case Door.Type.SlideCavity:
                    SetUpSlideCavity (doorRef);
                    break;
                default:
                    break;
            }

            // doorRef.line is only set by the garage and cavity set-ups, so other types register
            // no extra line here.
            if (doorRef.line != null) {
                doorRef.AddLines(doorRef.line);
            }

            Redraw (doorRef, cam);

            // Placed after Redraw, which only repositions the individual panel holders, so this
            // lift of 0.5 on y applies to the whole DoorPanels object.
            holderGameObject.transform.localPosition = new Vector3 (0, 0.5f, 0);
        }

		/// <summary>
		/// Expects at least one panel; with two panels the call goes to panels[1]. An empty array
		/// would give index -1.
		/// </summary>
		static void SetUpDoubleSwings (DoorReference doorRef)
		{
			int length = doorRef.panels.Length;
			doorRef.panels [length - 1].AddSwingLine(true);
		}

		/// <summary>
		/// Central bifolds draw no jambs; they swap the opening line's texture for the opening
		/// texture at scale 1. Nothing changes when the opening line is missing.
		/// </summary>
		static void SetUpCentralBifolds (DoorReference doorRef)
		{
			if (doorRef.openingView2D == null) {
				return;
			}

			Texture2D texture = Resources.Load("Minimap/Opening") as Texture2D;
			doorRef.openingView2D.texture = texture;
			doorRef.openingView2D.textureScale = 1;
		}

        /// <summary>
        /// The cavity line is stored in doorRef.line so that Redraw later sizes it through
        /// RedrawCavity. Nothing is made without an opening line, because GenerateCavity reads that
        /// line's width.
        /// </summary>
        static void SetUpSlideCavity (DoorReference doorRef)
        {
            if (doorRef.openingView2D == null) {
                return;
            }

            VectorLine line = GenerateCavity(doorRef);
            line.rectTransform.SetParent (doorRef.entity.GetTransform ());
            line.rectTransform.localScale = Vector3.one;

            doorRef.line = line;
        }

		/// <summary>
		/// Every panel object is hidden and a dashed rectangle replaces them. CameraController.door
		/// is a single static slot, so the last garage door processed is the one it holds.
		/// </summary>
		static void SetUpGarageDoor (DoorReference doorRef)
		{
            foreach (PanelDraw panel in doorRef.panels) {
                panel.gameObject.SetActive (false);
            }

            VectorLine line = GenerateGarageDoorRepresentation (doorRef.door);
			line.rectTransform.SetParent (doorRef.entity.GetTransform ());
			line.rectTransform.localScale = Vector3.one;
			CameraController.door = doorRef.door;

			doorRef.line = line;
		}

		/// <summary>
		/// Redraws a door at the current scale. The camera is switched only when a different one is
		/// given, the door body is redrawn by type, and the opening, architrave and jamb lines are
		/// resized if they exist.
		/// </summary>
		static void Redraw (DoorReference doorRef, Camera cam)
		{
			Door.Type doorType = doorRef.doorType;
			VectorLine lineView = doorRef.openingView2D;
            VectorLine architraveLine = doorRef.architraveView2D;
            VectorLine doorJamLine = doorRef.doorJams2D;

			if (cam != null && VectorLine.Camera3D != cam)
			{
				VectorLine.SetCamera3D(cam);
			}

			switch (doorType) {
				case Door.Type.Garage:
					RedrawGarageDoor (doorRef);
					break;
                case Door.Type.SlideCavity:
                    RedrawCavity (doorRef);
                    break;
				default:
					RedrawDoorPanels (doorRef, cam);
					break;
			}

            if (lineView != null) {
                // Width is wall thickness times scale: a wall 0.2 thick at scale factor 10 gives a
                // line width of 2.
                lineView.SetWidth(doorRef.wall.thickness * CameraController.self.w2dScaleFactor);
                lineView.Draw3D();
                lineView.rectTransform.SetParent(doorRef.GetTransform());
                // The opening and architrave lines are kept at child positions 0 and 1 under the
                // door's transform.
                lineView.rectTransform.SetSiblingIndex(0);
                lineView.rectTransform.localPosition = Vector3.zero;
			}

            if (architraveLine != null) {
                // Reads the depth of the first architrave only and doubles it, one depth for each
                // side of the wall. With thickness 0.2, depth 0.05 and scale 10 the width is 2 + 1
                // = 3.
                float depth = doorRef.opening.arch[0].GetDepth() * CameraController.self.w2dScaleFactor * 2;

                architraveLine.SetWidth(doorRef.wall.thickness * CameraController.self.w2dScaleFactor + depth);
                architraveLine.Draw3D();
                architraveLine.rectTransform.SetParent(doorRef.GetTransform());
                architraveLine.rectTransform.SetSiblingIndex(1);
                architraveLine.rectTransform.localPosition = Vector3.zero;
            }

            // Jambs are redrawn only if they were created, which happens for single, double and
            // bifold doors.
            if (doorJamLine != null) {
                doorRef.DrawDoorJams(doorRef.GetTransform(), cam);
            }
		}

		static void RedrawDoorPanels (DoorReference doorRef, Camera cam)
		{
			foreach (PanelDraw panel in doorRef.panels) {
				// Each panel is moved back under the door's panel holder before drawing, then
				// returned to the holder's origin.
				panel.holder.transform.SetParent(doorRef.panelHolder.transform);

				panel.RedrawLines(cam);

				panel.holder.transform.localPosition = Vector3.zero;
			}
		}

		static void RedrawCavity(DoorReference doorRef)
		{
            if (doorRef.line != null && doorRef.openingView2D != null) {
                float height = 0.8f;
                float width = (doorRef.openingView2D.lineWidth * height);
                Transform holder = doorRef.entity.core.transform;
                VectorLine line = doorRef.line;
                line.SetWidth(width);
                line.Draw3D();
                line.rectTransform.SetParent(holder);
                line.rectTransform.localPosition = Vector3.zero;
            }
		}

		static void RedrawGarageDoor (DoorReference doorRef)
		{
			if (doorRef.line != null) {
				const float width = 1.3f;
				const float lineOffset = HIGHLIGHT_OFFSET;
				Transform holder = doorRef.entity.core.transform;
				// Thickness is at least 1.3. With a door 0.05 thick and scale 10, the width is 1.3
				// × 10 × 0.1 = 1.3.
				float lineThickness = Mathf.Max (width, doorRef.door.thickness);
				VectorLine line = doorRef.line;
				line.SetWidth (lineThickness * CameraController.self.w2dScaleFactor * lineOffset);
				line.Draw3D ();
				line.rectTransform.SetParent (holder);
				line.rectTransform.localPosition = Vector3.zero;
			}
		}

        /// <summary>
        /// Mirrors the far end point through point0, which gives a segment of the same length on
        /// the other side of the opening. Points (0,0,0) and (1,0,0) give a line from (0,0,0) to
        /// (-1,0,0), flattened to y 0. The line is also stored in doorRef.line.
        /// </summary>
        public static VectorLine GenerateCavity (DoorReference doorRef)
        {
            Vector3 point0, point1;
            doorRef.opening.GetWorldEndPoints(out point0, out point1);

            List<Vector3> linePoints = new List<Vector3> ();

            float lineWidth = doorRef.openingView2D.lineWidth;

            Vector3 dir = point1 - point0;
            float length = dir.magnitude;
            dir.Normalize ();
            point1 = (-dir * length) + point0;

            linePoints.Add(new Vector3(point0.x, 0, point0.z));
            linePoints.Add(new Vector3(point1.x, 0, point1.z));

            VectorLine line = new VectorLine("CavityLine", linePoints, lineWidth * 0.8f);

            line.color = Color.white;
            line.Draw3D();
            line.rectTransform.SetParent(doorRef.entity.core.transform);
            doorRef.line = line;

            return line;
        }

		/// <summary>
		/// Draws a closed rectangle: the opening edge plus the same edge moved sideways by the
		/// opening's length. secondaryDir is dir turned 90° about y; for point0 (0,0,0) and point1
		/// (2,0,0) it is (0,0,1), giving corners (2,0,2) and (0,0,2). It flips to the other side
		/// when swingLeft differs from hingeAtStart. The fifth point repeats point0 to close the
		/// continuous line.
		/// </summary>
		public static VectorLine GenerateGarageDoorRepresentation (Door door, float lineWidth = 1.3f)
		{
            Vector3 point0, point1;
            List<Vector3> linePoints = new List<Vector3> ();

            door.opening.GetWorldEndPoints(out point0, out point1);

            Vector3 dir = point1 - point0;
            float magnitude = dir.magnitude;
            dir.Normalize ();

            Vector3 secondaryDir = new Vector3 (-dir.z, 0, dir.x);
            if (door.swingLeft != door.hingeAtStart) {
                secondaryDir = new Vector3 (dir.z, 0, -dir.x);
            }

            Vector3 p2 = (secondaryDir * magnitude) + point1;
            Vector3 p3 = (secondaryDir * magnitude) + point0;

            linePoints.Add(point0);
            linePoints.Add(point1);
            linePoints.Add(p2);
            linePoints.Add(p3);
            linePoints.Add(point0);

            VectorLine line = new VectorLine("Garage", linePoints, lineWidth, LineType.Continuous);

            // Uses the static texture loaded in Generate, repeated at scale 3 along the line.
            line.texture = texture;
            line.textureScale = 3f;
			line.color = Color.black;

			return line;
		}


        /// <summary>
        /// Opens the door to a type-specific angle (40 for single and double, 75 for bifold,
        /// openSlideRatio otherwise), builds a PanelDraw for each Panel found under it at that
        /// pose, then sets the angle back to 0. The walls' windows and doors are recreated first,
        /// so the panels found belong to the rebuilt door.
        /// </summary>
        public static GameObject GenerateDoorPanelsRepresentation (DoorReference doorRef)
        {
            CameraController camController = CameraController.self;

            GameObject result = new GameObject ("DoorPanels");
            doorRef.wall.CreateWindowsAndDoors ();

            Door door = doorRef.door;
            switch (doorRef.door.type) {
                case Door.Type.Single:
                case Door.Type.Double:
                    door.SetAngleCB (DOOR_ANGLE, true);
                    break;
                case Door.Type.Bifold:
                case Door.Type.BifoldCentral:
                    door.SetAngleCB (75, true);
                    break;
                default:
                    door.SetAngleCB (door.openSlideRatio, true);
                    break;
            }

            Panel[] panels = doorRef.door.gameObject.GetComponentsInChildren<Panel> ();
            createdPanels.Clear ();
            foreach (Panel panel in panels) {
                PanelDraw panelDraw = PanelDraw.Create(panel);

                panelDraw.holder.transform.SetParent(result.transform);

                createdPanels.Add(panelDraw);
            }

            doorRef.panels = createdPanels.ToArray ();
            doorRef.door.SetAngleCB (0, true);
            doorRef.panelHolder = result;

            return result;
        }
    }
}
