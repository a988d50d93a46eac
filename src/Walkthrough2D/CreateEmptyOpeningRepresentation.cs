/*
 * Draws plan-view lines for openings that have neither door nor window, and provides the opening
 * and architrave line builders that door drawing also calls. Generate uses the structure's camera
 * and rebuilds every EmptyOpeningReference, then names each line by its index.
 * UpdateOpeningReference destroys old lines, builds a textured opening line plus an architrave
 * line when architraves exist, and Redraw sizes both from the reference's thickness and attaches
 * them with W2DUtils.SetParentAndFollow. Curved walls get an arc around the wall's arc centre and
 * straight walls get a two-point segment at y 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Scene = UnityEngine.SceneManagement.Scene;
using Vectrosity;

namespace Walkthrough2D
{
	public class CreateEmptyOpeningRepresentation : IGenerateWalkthrough2D
	{
		/// <summary>
		/// Loaded by the static initialiser, when the class is first used.
		/// </summary>
		static readonly Texture2D EMPTYOPENING_TEXTURE = Resources.Load("Minimap/Opening") as Texture2D;

		static readonly float TEXTURE_SCALE = 1;

        W2DStructure _structure;

        Camera _cam;

        public void Generate(W2DStructure structure)
        {
            _structure = structure;

            _cam = structure.camera.unityCamera;

            VectorLine.SetCamera3D(_cam);
            List<EmptyOpeningReference> refs = structure.openings;
            int count = refs.Count;
            for (int i = 0; i < count; i++)
            {
                EmptyOpeningReference openingReference = refs[i];

                UpdateOpeningReference(refs[i], _cam);

                if (openingReference.line != null)
                {
                    openingReference.line.name = "Opening_" + i;
                }
            }
        }

        /// <summary>
        /// Returns null for bay openings, and callers check for that. The width is wall thickness
        /// times the 2D scale factor.
        /// </summary>
        public static VectorLine CreateOpeningLine(Opening opening, float yOffset = 0.05f, Camera cam = null)
        {
            if (opening.isBay)
            {
                return null;
            }

            float scaleFactor = CameraController.self.w2dScaleFactor;
            float thickness = opening.wall.thickness * scaleFactor;

            // Curved walls get an arc line and straight walls a two-point line; AssignLinePoints
            // then fills in the points.
            VectorLine result = opening.wall.IsCurved() ?
                                                new VectorLine("ArcLine_", new List<Vector3>(36), thickness) :
                                                new VectorLine("Opening_", new List<Vector3>(2), thickness);

            AssignLinePoints(result, opening, yOffset);

            result.color = Color.white;

            return result;
        }

        /// <summary>
        /// Builds four points: the opening ends P0 and P3, plus P1 and P2, which are pushed outward
        /// past each end by the first architrave's height (or 1 if there is none). With
        /// Vectrosity's default discrete type these draw as the pairs P0–P1 and P2–P3. Ends (0,0,0)
        /// and (2,0,0) with height 0.1 give P1 (-0.1,0,0) and P2 (2.1,0,0).
        /// </summary>
        public static VectorLine CreateArchitraveLine(Opening opening, float yOffset = 0.05f, Camera cam = null)
        {
            float scaleFactor = CameraController.self.w2dScaleFactor;
            float thickness = opening.wall.thickness * scaleFactor;

            Vector3[] points = new Vector3[4];

            opening.GetWorldEndPoints(out points[0], out points[3]);
            Vector3 dir = points[0] - points[3];

            float archDepth = opening.arch[0].GetDepth();
            float depth = 1f;
            Skirting[] allArch = opening.GetAllArchitraves().ToArray();
            if (allArch.Length != 0)
            {
                depth = allArch[0].GetHeight();
            }

            points[1] = (dir.normalized * depth) + points[0];
            dir = points[3] - points[0];
            points[2] = (dir.normalized * depth) + points[3];

            // Width is wall thickness times scale times the depth of the first arch.
            VectorLine architraveLine = new VectorLine ("ArchitraveLine_", new List<Vector3> (points), thickness * archDepth);

            architraveLine.color = Color.black;
            return architraveLine;
        }

        private static void AssignLinePoints(VectorLine line, Opening opening, float yOffset)
        {
            Wall wall = opening.wall;
            Vector3 point0, point1 = Vector3.zero;

            opening.GetWorldEndPoints (out point0, out point1);

            if (wall.IsCurved())
            {
                Vector3 param_center;

                Vector3 relativeP0 = point0 - wall.arcCentre;
                Vector3 relativeP1 = point1 - wall.arcCentre;

                // Angles are taken relative to the arc centre. On walls that do not curve
                // clockwise, the two ends are swapped so the arc still spans the opening.
                float fromAngle = PointToAngle(relativeP0);
                float toAngle = PointToAngle(relativeP1);
                if (!wall.IsCurvedClockwise()) {
                    fromAngle = PointToAngle(relativeP1);
                    toAngle = PointToAngle(relativeP0);
                }

                param_center = new Vector3(wall.arcCentre.x, yOffset, wall.arcCentre.z);
                relativeP0.y = 0;
                // The radius is P0's horizontal distance from the centre, so the arc lies flat at
                // height yOffset.
                float param_radius = relativeP0.magnitude;

                line.joins = Joins.Weld;
                line.MakeArc(param_center, Vector3.up, param_radius, param_radius, fromAngle, toAngle);
            }
            else
            {
                List<Vector3> linePoints = new List<Vector3> ();

                linePoints.Add(new Vector3(point0.x, 0, point0.z));
                linePoints.Add(new Vector3(point1.x, 0, point1.z));

				line.points3 = linePoints;
            }
        }

        /// <summary>
        /// Atan2(x, z) measures from +z toward +x. The point (1,0,0) gives π/2 before
        /// Utils.RadToDeg converts it.
        /// </summary>
        static float PointToAngle(Vector3 pt)
        {
            return Utils.RadToDeg(Mathf.Atan2(pt.x, pt.z));
        }

        static void Redraw(EmptyOpeningReference openingReference, Camera cam = null)
        {
            VectorLine line = openingReference.line;
            VectorLine architraveLine = openingReference.architraveLine;
            Transform holder = openingReference.GetTransform ();

            if (cam != null && VectorLine.Camera3D != cam)
            {
                VectorLine.SetCamera3D(cam);
            }

            if (line != null) {
                // Widths differ from the door path: a thickness of 0.2 at scale 10 gives 2 for the
                // opening line and 2.6 for the architrave line.
                line.SetWidth(openingReference.thickness * CameraController.self.w2dScaleFactor);
                line.Draw3D();
                W2DUtils.SetParentAndFollow(line.rectTransform, holder);
            }

            if (architraveLine != null) {
                architraveLine.SetWidth(openingReference.thickness * CameraController.self.w2dScaleFactor * 1.3f);
                architraveLine.Draw3D();
                W2DUtils.SetParentAndFollow(architraveLine.rectTransform, holder);
            }
        }

        public static void UpdateOpeningReference(EmptyOpeningReference emptyOpeningReference, Camera cam)
        {
            // Old lines and children are cleared first, so that calling this again replaces the
            // drawing instead of adding to it.
            emptyOpeningReference.DestroyLines();
            Utils.DestroyChildren(emptyOpeningReference.GetGameObject ());
            Transform holder = emptyOpeningReference.GetTransform ();

            VectorLine line = CreateOpeningLine(emptyOpeningReference.opening, cam: cam);
            if (line != null) {
                line.name = "Opening_";
                line.texture = EMPTYOPENING_TEXTURE;
                line.textureScale = TEXTURE_SCALE;
                line.color = Color.white;
                emptyOpeningReference.line = line;
                line.rectTransform.SetParent(holder);
            }
            
            if (emptyOpeningReference.opening.archObj[0] != null || emptyOpeningReference.opening.archObj[1] != null)
            {
                VectorLine architraveLine = CreateArchitraveLine(emptyOpeningReference.opening);
                architraveLine.name = "Architraves";
                emptyOpeningReference.architraveLine = architraveLine;

                architraveLine.rectTransform.SetParent(holder);
            }

            Redraw(emptyOpeningReference, cam);
        }

		/// <summary>
		/// Only creates the reference and appends it to structure.openings; its lines come from
		/// UpdateOpeningReference.
		/// </summary>
		public static EmptyOpeningReference AddEmptyOpeningRefrenece (Opening opening, W2DStructure structure)
		{
			EmptyOpeningReference emptyOpening = EmptyOpeningReference.Create (opening, structure);
			structure.openings.Add (emptyOpening);

			return emptyOpening;
		}
	}
}
