/*
 * Builds and refreshes the flat 2D plan view of one scene object, either as a flattened SVG sprite
 * or as Vectrosity line segments drawn in world space under a holder GameObject. Create must run
 * first: it parents the holder, obtains an SVG instance when the object has one, allocates the
 * point list for a bench or column, flags the element as having a 2D view and then calls Refresh.
 * Refresh takes exactly one branch, in this order of priority: SVG, kitchen bench, column, or a
 * generic box whose decoration is picked from substrings of the object's name. Every line variant
 * ends in GenerateVectorLine, which caches lines by name in the lines dictionary so later
 * refreshes replace points instead of adding lines. Destroy hands the SVG instance back through
 * DestroySVG, clears the flag and destroys every cached line and the holder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using APEX;

namespace Walkthrough2D
{
    /// <summary>
    /// Lifecycle is Create, then any number of Refresh calls, then Destroy; Refresh before Create
    /// fails for benches and columns because their point lists are allocated only in Create.
    /// </summary>
    public class Object2DBuilder : ViewCreator, ViewDestroyer, ViewRefresher
    {
        /// <summary>
        /// Null when no SVG instance was obtained; every SVG check goes through here, and a
        /// non-null value makes Refresh skip all line drawing.
        /// </summary>
        public GameObject svg
        {
            get
            {
                if (svgInstance == null) return null;
                return svgInstance.pooledObject;
            }
        }

        /// <summary>
        /// Keyed by the name passed to GenerateVectorLine, for example "Chair" or "Object2D"; a
        /// Table or Sink fills two entries, its own and "Object2D".
        /// </summary>
        public Dictionary<string, VectorLine> lines { get; private set; }

        /// <summary>
        /// Created in the constructor, so it exists before Create, but it is only parented in
        /// Create; Destroy destroys it.
        /// </summary>
        public GameObject createdView { get; private set; }

        private SVGObjectController.SVGInstance svgInstance;

        private KitchenBench kitchenBench;
        /// <summary>
        /// Allocated in Create only when a bench exists; the bench branch of Refresh clears and
        /// refills it on each call.
        /// </summary>
        private List<Vector3> benchLinePts;

        private Column column;
        /// <summary>
        /// Allocated in Create only when there is no bench and a column exists, which matches the
        /// branch order in Refresh.
        /// </summary>
        private List<Vector3> columnLinePts;

        private ObjectInfo objectinfo;
        private Transform parent;

        private List<Vector3> _lines = new List<Vector3>();
        /// <summary>
        /// World-space corners written by FillOtherOutline in a fixed order: [0] local (+x,+z), [1]
        /// (+x,-z), [2] (-x,+z), [3] (-x,-z), all at +y half height; every Draw method indexes them
        /// by these positions.
        /// </summary>
        private List<Vector3> vectorPoints;
        private List<Vector3> objectDimensionPoints;
        private MmCamera zoomingCamera;

        private Transform holder;

        /// <summary>
        /// Black with an alpha derived from the largest dimension; a Prepare method sets it before
        /// each draw, and GenerateVectorLine reads it.
        /// </summary>
        private Color appliedColor;

        private SceneElement element;

        /// <summary>
        /// Static scratch vector shared by all instances; RefreshSVG overwrites it just before each
        /// use.
        /// </summary>
        private static Vector3 svgMoveVector = Vector3.zero;

        /// <summary>
        /// Looks up the bench and column once, so a later change to objectinfo is not seen by
        /// Refresh.
        /// </summary>
        internal Object2DBuilder(ObjectInfo objectinfo, Transform parent, MmCamera zoomingCamera)
        {
            this.objectinfo = objectinfo;
            this.parent = parent;
            this.zoomingCamera = zoomingCamera;
            this.element = objectinfo.element;

            lines = new Dictionary<string, VectorLine>();

            vectorPoints = new List<Vector3>();
            objectDimensionPoints = new List<Vector3>();

            kitchenBench = objectinfo.GetKitchenBench();
            column = objectinfo.GetColumn();

            this.createdView = new GameObject("Object2DHolder");
        }

        public void Create()
        {
            if (parent == null)
                throw new System.Exception("Invalid Parent of object parent!");

            if (objectinfo == null)
                throw new Exception("Invalid stairs reference");

            GameObject root = createdView;
            this.holder = createdView.transform;

            // Attaches the holder under parent; lines use parent as their draw transform and layer
            // source, so parent must stay valid until Destroy.
            root.transform.SetParentAndFollow(parent);

            // Only one list is allocated; an object with both a bench and a column is treated as a
            // bench, which is the same priority Refresh uses.
            if (kitchenBench != null) benchLinePts = new List<Vector3>(8);
            else if (column != null) columnLinePts = new List<Vector3>();

            if (MainSystem.svgsObjects.HasSVG(objectinfo))
            {
                MainSystem.svgsObjects.CreateSVG(objectinfo, out svgInstance);
                // CreateSVG may still leave svgInstance without an object, so the collider and
                // placement only run when the svg property resolves.
                if (svg != null)
                {
                    // The material is set before the first placement; the BoxCollider is added
                    // only here, so later refreshes do not add duplicates.
                    this.svgInstance.spriteView.material = SVGObjectController.normal;

                    RefreshSVG();

                    svg.AddComponent<BoxCollider>();
                }
            }

            element.SetHas2D(true);

            // For SVG objects this runs RefreshSVG a second time; placement is recomputed from
            // scratch, so repeating it gives the same result.
            Refresh();
        }

        public void Refresh()
        {
            // VectorLine.Camera3D is global Vectrosity state; it is saved here and restored at the
            // end so other lines keep their camera, and the SVG branch leaves it untouched.
            Camera prevCamera = VectorLine.Camera3D;

            if (svg != null)
            {
                RefreshSVG();
            } 
            else if (kitchenBench != null)
            {
            	VectorLine.SetCamera3D(zoomingCamera.unityCamera);

                PrepareBenchData();

                // Only indices 0, 1, count-2 and count-1 of this outline are used, so the outline
                // needs at least two points and any middle vertices are ignored.
                Vector3[] points = objectinfo.snapShape.GetOutline2D().To3D(0);
                int count = points.Length;

                bool left = objectinfo.snapShape.GetLeftRegion().IsConnected();
                bool right =  objectinfo.snapShape.GetRightRegion().IsConnected();
                objectinfo.snapShape.GetAllConnected();

                // Points are stored in pairs, one segment per pair. With count 4 and nothing
                // connected, the segments are 0-1, 0-3, 1-2 and 3-2. A connected left region drops
                // edge 0-1, and a connected right region drops edge 3-2 (count-1 to count-2). When
                // both are connected, left wins, so only 0-1 is dropped.
                benchLinePts.Clear();
                if (left) {
                    benchLinePts.Add(points[0]);
                    benchLinePts.Add(points[count-1]);

                    benchLinePts.Add(points[1]);
                    benchLinePts.Add(points[count-2]);

                    benchLinePts.Add(points[count-1]);
                    benchLinePts.Add(points[count-2]);
                }
                else if (right) {
                    benchLinePts.Add(points[0]);
                    benchLinePts.Add(points[1]);

                    benchLinePts.Add(points[0]);
                    benchLinePts.Add(points[count-1]);

                    benchLinePts.Add(points[1]);
                    benchLinePts.Add(points[count-2]);
                }
                else {
                    benchLinePts.Add(points[0]);
                    benchLinePts.Add(points[1]);

                    benchLinePts.Add(points[0]);
                    benchLinePts.Add(points[count-1]);

                    benchLinePts.Add(points[1]);
                    benchLinePts.Add(points[count-2]);

                    benchLinePts.Add(points[count-1]);
                    benchLinePts.Add(points[count-2]);
                }

                // GenerateVectorLine sets y to 0 in this list in place, so benchLinePts holds
                // flattened points after the call.
                GenerateVectorLine("KitchenBench", benchLinePts);
            }
            else if (column != null)
            {
                VectorLine.SetCamera3D(zoomingCamera.unityCamera);

                PrepareColumnData();

                // Builds a closed polygon from consecutive pairs plus a closing pair; for count 4
                // that gives 0-1, 1-2, 2-3 and 0-3, which is eight points. An empty outline throws
                // at points[0].
                Vector3[] points = column.Get2DOutline();
                int count = points.Length;

                columnLinePts.Clear();
                for (int i = 1; i < count; i++) {
                    columnLinePts.Add(points[i-1]);
                    columnLinePts.Add(points[i]);
                }
                columnLinePts.Add(points[0]);
                columnLinePts.Add(points[count-1]);
                GenerateVectorLine("Column", columnLinePts);
            }
            else
            {
                // This fills vectorPoints, which GenerateLine and every Draw method index, so it
                // must run before GenerateLine.
                PrepareOtherData();
            	VectorLine.SetCamera3D(zoomingCamera.unityCamera);

                GenerateLine();
            }

            VectorLine.SetCamera3D(prevCamera);
        }

        private void PrepareBenchData()
        {
            // Alpha comes from the bench's own ObjectInfo dimensions, while the column and generic
            // branches use objectinfo directly.
            Vector3 dimensions = kitchenBench.GetObjectInfo().dimensions;
            // The returned value is used as a Vector3 component index, so it must be 0, 1 or 2.
            int bestSize = Utils.GetMajorAxis(dimensions);

            appliedColor = ComputeColorAlpha(Color.black, dimensions[bestSize]);
        }

        private void PrepareColumnData()
        {
            Vector3 dimensions = objectinfo.dimensions;
            int bestSize = Utils.GetMajorAxis(dimensions);

            appliedColor = ComputeColorAlpha(Color.black, dimensions[bestSize]);
        }

        /// <summary>
        /// Order matters. Rotation is reset and the sprite is scaled, then tipped 90 degrees about
        /// its own x axis to lie flat. Next it is yawed in world space to match the main object and
        /// lifted 0.1 upward, and finally it is shifted by the parent's x and z. Doing the yaw in
        /// local space after the tip would tilt the sprite instead of turning it.
        /// </summary>
        private void RefreshSVG()
        {
            if (svg == null)
                return;

            svg.transform.SetParentAndFollow(this.holder);
            svg.transform.rotation = Quaternion.identity;
            svg.transform.CopyWorldPosition(objectinfo.transform);
            // Drops the sprite to the holder's local height, which the world-space lift below then
            // raises slightly.
            svg.transform.SetLocalY(0);

            Vector3 svgScale = objectinfo.dimensions.To2D();

            // Only x and y come from the object's footprint; z is set to 1 before ComputeScale
            // adapts the scale to the SVG group.
            svgScale.z = 1F;
            svgScale = svgInstance.group.ComputeScale(svgScale);
            svg.transform.localScale = svgScale;
            svg.transform.Rotate(90, 0, 0);

            // The yaw is read from the main object returned by CameraController, not from
            // objectinfo.transform.
            Transform mainObject = CameraController.GetMainObject(objectinfo.gameObject).transform;
            svg.transform.Rotate(0, mainObject.rotation.eulerAngles.y, 0, Space.World);
            
            svg.transform.Translate(0, 0.1F, 0, Space.World);

            // Because y is zero, only a horizontal offset equal to the parent's position is
            // applied.
            svgMoveVector.Set(parent.position.x, 0, parent.position.z);
            svg.transform.Translate(svgMoveVector, Space.World);
        }

        private void PrepareOtherData()
        {
            Vector3 dimensions = objectinfo.dimensions;

            FillOtherOutline(objectinfo, parent.position.y);

            int bestSize = Utils.GetMajorAxis(dimensions);
            // The alpha is taken from the largest of the three dimensions, for example the 4 of
            // (2, 1, 4).
            appliedColor = ComputeColorAlpha(Color.black, dimensions[bestSize]);
        }

        /// <summary>
        /// Produces the four top corners of the object's box in world space. For dimensions (2, 1,
        /// 4) the half extents are (1, 0.5, 2), giving local corners (1,0.5,2), (1,0.5,-2),
        /// (-1,0.5,2) and (-1,0.5,-2). TransformPoint then applies the transform's position,
        /// rotation and scale.
        /// </summary>
        private void FillOtherOutline(ObjectInfo objInfo, float yOffset)
        {
            vectorPoints.Clear();
            Vector3 roomScale = Vector3.one;

            Transform t = objInfo.transform;

            Vector3 minBox, maxBox;
            objInfo.GetLocalBBox(out minBox, out maxBox);

            roomScale = objInfo.dimensions / 2f;

            Vector3[] verts =  new Vector3[4];
            verts[0] = new Vector3(roomScale.x, roomScale.y, roomScale.z);
            verts[0] = t.TransformPoint(verts[0]);
            vectorPoints.Add(verts[0]);

            verts[1] = new Vector3(roomScale.x, roomScale.y, -roomScale.z);
            verts[1] = t.TransformPoint(verts[1]);
            vectorPoints.Add(verts[1]);

            verts[2] = new Vector3(-roomScale.x, roomScale.y, roomScale.z);
            verts[2] = t.TransformPoint(verts[2]);
            vectorPoints.Add(verts[2]);
 
            verts[3] = new Vector3(-roomScale.x, roomScale.y, -roomScale.z);
            verts[3] = t.TransformPoint(verts[3]);
            vectorPoints.Add(verts[3]);
        }

        /// <summary>
        /// The min/max pairs trace the closed rectangle 0-1, 1-3, 3-2, 2-0. Name checks are case
        /// sensitive and run in order: "Bedside Table" must come before "Bed" and "Table", because
        /// it contains both. Chair, Armchair and Bed draw only their own figure, while Bedside,
        /// Table and Sink also draw this rectangle under "Object2D".
        /// </summary>
        private void GenerateLine()
        {
            List<Vector3> min = new List<Vector3>();
            List<Vector3> max = new List<Vector3>();

            min.Add(vectorPoints[0]);
            max.Add(vectorPoints[1]);
                
            min.Add(vectorPoints[1]);
            max.Add(vectorPoints[3]);
                
            min.Add(vectorPoints[3]);
            max.Add(vectorPoints[2]);
                
            min.Add(vectorPoints[2]);
            max.Add(vectorPoints[0]);

            if (objectinfo.name.Contains("Chair"))
            {
                DrawChair();
            }
            else if (objectinfo.name.Contains("Armchair") || objectinfo.name.Contains("Sofa") || objectinfo.name.Contains("Couch"))
            {
                DrawArmchair();
            }
            else if (objectinfo.name.Contains("Bedside Table") || objectinfo.name.Contains("Bedside table"))
            {
                DrawBedside();
                DrawObject2DLine(min, max);
            }
            else if (objectinfo.name.Contains("Bed"))
            {
                DrawBed();
            }
            else if (objectinfo.name.Contains("Table"))
            {
                DrawTable();
                DrawObject2DLine(min, max);
            }
            else if (objectinfo.name.Contains("Sink"))
            {
                DrawSink();
                DrawObject2DLine(min, max);
            }
            else
            {
                DrawObject2DLine(min, max);
            }
        }

        /// <summary>
        /// Lerp(a, b, 0.1) is the point 10% of the way from a to b. Min1 and Max1 are inset 10%
        /// from each end of edge 0-2, and Max4 and Max5 lie on a parallel line slightly toward edge
        /// 1-3. Together they close a thin strip along edge 0-2, and the last three pairs draw the
        /// remaining sides through corners 3 and 1.
        /// </summary>
        private void DrawChair()
        {  
             List<Vector3> min = new List<Vector3>();
             List<Vector3> max = new List<Vector3>();

             Vector3 chairArmMin1 = Vector3.Lerp(vectorPoints[0], vectorPoints[2], 0.1f);
             Vector3 chairArmMax1 = Vector3.Lerp(vectorPoints[2], vectorPoints[0], 0.1f);

             min.Add(chairArmMin1);
             max.Add(chairArmMax1);

             Vector3 chairArmMax2 = Vector3.Lerp(vectorPoints[2], vectorPoints[3], 0.1f);
             Vector3 chairArmMax3 = Vector3.Lerp(vectorPoints[0], vectorPoints[1], 0.1f);
             Vector3 chairArmMax4 = Vector3.Lerp(chairArmMax2, chairArmMax3, 0.1f);
             Vector3 chairArmMax5 = Vector3.Lerp(chairArmMax3, chairArmMax2, 0.1f);
            
             min.Add(chairArmMax4);
             max.Add(chairArmMax5);

             min.Add(chairArmMax4);
             max.Add(chairArmMax1);

             min.Add(chairArmMax5);
             max.Add(chairArmMin1);

             min.Add(vectorPoints[3]);
             max.Add(chairArmMax1);

             min.Add(vectorPoints[3]);
             max.Add(vectorPoints[1]);

             min.Add(vectorPoints[1]);
             max.Add(chairArmMax5);

             GenerateChairLine(min, max);   

        } 

        /// <summary>
        /// Interleaves the pairs as min[i], max[i] so that discrete drawing treats each pair as one
        /// segment; max must hold at least as many entries as min. The other Generate*Line helpers
        /// follow the same pattern under their own names.
        /// </summary>
        private void GenerateChairLine(List<Vector3> min, List<Vector3> max)
        {
             List<Vector3> lineChair = new List<Vector3>();
             for (int i = 0; i < min.Count; i++)
             {
                 lineChair.Add(min[i]);
                 lineChair.Add(max[i]);
             }

             GenerateVectorLine("Chair", lineChair);
        }

        /// <summary>
        /// Draws the full rectangle, then a cover fold and two pillows. For a -x edge running from
        /// z = -2 at corner 3 to z = 2 at corner 2, pillow1 sits at z = 0.6, since -2 + 0.65 * 4 =
        /// 0.6. The fold is a triangle between pillowCenter, mattress1 and mattress2, plus the
        /// segment from pillow1 to pillowCenter.
        /// </summary>
        private void DrawBed()
        {
             List<Vector3> min = new List<Vector3>();
             List<Vector3> max = new List<Vector3>();

             min.Add(vectorPoints[0]);
             max.Add(vectorPoints[1]);
                
             min.Add(vectorPoints[1]);
             max.Add(vectorPoints[3]);
                
             min.Add(vectorPoints[3]);
             max.Add(vectorPoints[2]);
                
             min.Add(vectorPoints[2]);
             max.Add(vectorPoints[0]);

             Vector3 pillow1 = Vector3.Lerp(vectorPoints[3],vectorPoints[2], 0.65f); 
             Vector3 pillow2 = Vector3.Lerp(vectorPoints[1], vectorPoints[0], 0.65f); 
             Vector3 pillowCenter = Vector3.Lerp(pillow1, pillow2, 0.65f);

             min.Add(pillow1);   
             max.Add(pillowCenter);

             Vector3 mattress1 = Vector3.Lerp(vectorPoints[1],vectorPoints[0], 0.45f);

             min.Add(pillowCenter);   
             max.Add(mattress1);

             Vector3 mattress2 = Vector3.Lerp(
                            Vector3.Lerp(vectorPoints[3],vectorPoints[2], 0.45f),
                                mattress1, 0.65f); 

             min.Add(pillowCenter);   
             max.Add(mattress2);

             min.Add(mattress2);   
             max.Add(mattress1);


             // The pillows fill the band from 70% to 93% of the way from corners 1 and 3 toward
             // corners 0 and 2.
             Vector3 leftMt = Vector3.Lerp(vectorPoints[1], vectorPoints[0], 0.7f);
             Vector3 rightMt = Vector3.Lerp(vectorPoints[1], vectorPoints[0], 0.93f);

             Vector3 leftMt_2 = Vector3.Lerp(vectorPoints[3],vectorPoints[2], 0.7f);
             Vector3 rightMt_2 = Vector3.Lerp(vectorPoints[3],vectorPoints[2], 0.93f);

             Vector3 leftMt_2_1 = Vector3.Lerp(rightMt_2,rightMt, 0.1f);
             Vector3 leftMt_2_2 = Vector3.Lerp(rightMt_2,rightMt, 0.45f);

             // Each pillow spans 10% to 45% of the width in from its side; the first four pairs
             // are its two long edges at each band line, and the last four pairs join the ends
             // into two rectangles.
             min.Add(leftMt_2_1);
             max.Add(leftMt_2_2);

             Vector3 rightMt_2_1 = Vector3.Lerp(rightMt, rightMt_2, 0.1f);
             Vector3 rightMt_2_2 = Vector3.Lerp( rightMt, rightMt_2, 0.45f);

             min.Add(rightMt_2_1);
             max.Add(rightMt_2_2);

             Vector3 leftMt_2_2_1 = Vector3.Lerp(leftMt_2, leftMt, 0.1f);
             Vector3 leftMt_2_2_2 = Vector3.Lerp(leftMt_2, leftMt, 0.45f);

             min.Add(leftMt_2_2_1);
             max.Add(leftMt_2_2_2);

             Vector3 leftMt_2_3 = Vector3.Lerp(leftMt, leftMt_2, 0.1f);
             Vector3 leftMt_2_4 = Vector3.Lerp(leftMt, leftMt_2,0.45f);

             min.Add(leftMt_2_3);
             max.Add(leftMt_2_4);

             min.Add(leftMt_2_1);
             max.Add(leftMt_2_2_1);

             min.Add(leftMt_2_2);
             max.Add(leftMt_2_2_2);

             min.Add(rightMt_2_1);
             max.Add(leftMt_2_3);

             min.Add(rightMt_2_2);
             max.Add(leftMt_2_4);

             GenerateBedLine(min, max);
        }

        private void GenerateBedLine(List<Vector3> min, List<Vector3> max)
        {
             List<Vector3> lineBed = new List<Vector3>();
             for (int i = 0; i < min.Count; i++)
             {
                   lineBed.Add(min[i]);
                   lineBed.Add(max[i]);
             }

             GenerateVectorLine("Bed", lineBed);
        }

        /// <summary>
        /// The back line lies 15% in from edge 0-2 and is inset 15% at both ends. Arm lines run
        /// from its ends to points 15% in from corners 1 and 3 on edge 1-3, which are joined as the
        /// seat front. Short stubs start 5% in from corners 1 and 3, and the outer sides and back
        /// edge 0-2 are drawn through corners 0 and 2.
        /// </summary>
        private void DrawArmchair()
        {
            List<Vector3> min = new List<Vector3>();
            List<Vector3> max = new List<Vector3>();

            Vector3 armchairArm_1 = Vector3.Lerp(vectorPoints[0], vectorPoints[1], 0.15f);
            Vector3 armchairArm_2 = Vector3.Lerp(vectorPoints[2], vectorPoints[3], 0.15f);

            Vector3 armchairArm_1_1 = Vector3.Lerp(armchairArm_2, armchairArm_1, 0.15f);
            Vector3 armchairArm_1_2 = Vector3.Lerp(armchairArm_1, armchairArm_2, 0.15f);

            min.Add(armchairArm_1_1);
            max.Add(armchairArm_1_2);


            Vector3 armchairArm_1_3 = Vector3.Lerp(vectorPoints[1], vectorPoints[0], 0.05f);
            Vector3 armchairArm_1_4 = Vector3.Lerp(vectorPoints[3], vectorPoints[2], 0.05f);

            Vector3 armchairArm_1_5 = Vector3.Lerp(armchairArm_1_3, armchairArm_1_4, 0.15f);
            Vector3 armchairArm_1_6 = Vector3.Lerp(armchairArm_1_4, armchairArm_1_3, 0.15f);

            min.Add(armchairArm_1_3);
            max.Add(armchairArm_1_5);

            min.Add(armchairArm_1_4);
            max.Add(armchairArm_1_6);

            Vector3 armchairArm_1_7 = Vector3.Lerp(vectorPoints[1], vectorPoints[3], 0.15f);
            Vector3 armchairArm_1_8 = Vector3.Lerp(vectorPoints[3], vectorPoints[1], 0.15f);

            min.Add(armchairArm_1_2);
            max.Add(armchairArm_1_7);

            min.Add(armchairArm_1_1);
            max.Add(armchairArm_1_8);

            min.Add(armchairArm_1_7);
            max.Add(armchairArm_1_8);

            min.Add(armchairArm_1_3);
            max.Add(vectorPoints[0]);

            min.Add(vectorPoints[0]);
            max.Add(vectorPoints[2]);

            min.Add(vectorPoints[2]);
            max.Add(armchairArm_1_4);

            GenerateArmchairLine(min, max);
        }

        private void GenerateArmchairLine(List<Vector3> min, List<Vector3> max)
        {
             List<Vector3> lineArmchair = new List<Vector3>();
             for (int i = 0; i < min.Count; i++)
             {
                 lineArmchair.Add(min[i]);
                 lineArmchair.Add(max[i]);
             }

             GenerateVectorLine("Armchair", lineArmchair);
        }

        /// <summary>
        /// Draws a rectangle inset about 5% from all four sides; GenerateLine adds the outer
        /// rectangle next to it.
        /// </summary>
        private void DrawBedside()
        {
            List<Vector3> min = new List<Vector3>();
            List<Vector3> max = new List<Vector3>();
             
            Vector3 bedsidSideA = Vector3.Lerp(vectorPoints[0], vectorPoints[1], 0.05f);
            Vector3 bedsidSideB = Vector3.Lerp(vectorPoints[1], vectorPoints[0], 0.05f);

            Vector3 bedsidSideC = Vector3.Lerp(vectorPoints[2], vectorPoints[3], 0.05f);
            Vector3 bedsidSideD = Vector3.Lerp(vectorPoints[3], vectorPoints[2], 0.05f);

            Vector3 bedsidSideC_1 = Vector3.Lerp(bedsidSideC, bedsidSideA, 0.05f);
            Vector3 bedsidSideC_2 = Vector3.Lerp(bedsidSideA, bedsidSideC, 0.05f);

            min.Add(bedsidSideC_1);
            max.Add(bedsidSideC_2);

            Vector3 bedsidSideD_1 = Vector3.Lerp(bedsidSideD, bedsidSideB, 0.05f);
            Vector3 bedsidSideD_2 = Vector3.Lerp(bedsidSideB, bedsidSideD, 0.05f);

            min.Add(bedsidSideC_2);
            max.Add(bedsidSideD_2);

            min.Add(bedsidSideD_1);
            max.Add(bedsidSideC_1);

            min.Add(bedsidSideD_1);
            max.Add(bedsidSideD_2);      

            GenerateBedsideLine(min, max);
        }

        private void GenerateBedsideLine(List<Vector3> min, List<Vector3> max)
        {
             List<Vector3> lineBedside = new List<Vector3>();
             for (int i = 0; i < min.Count; i++)
             {
                 lineBedside.Add(min[i]);
                 lineBedside.Add(max[i]);
             }

             GenerateVectorLine("Bedside", lineBedside);
        }

        /// <summary>
        /// Same inset rectangle as the bedside drawing, but the inset is 8% along the 0-1 and 2-3
        /// edges and 6% across them, and the pairs are listed in a different order.
        /// </summary>
        private void DrawTable()
        {
            List<Vector3> min = new List<Vector3>();
            List<Vector3> max = new List<Vector3>();
             
            Vector3 bedsidSideA = Vector3.Lerp(vectorPoints[0], vectorPoints[1], 0.08f);
            Vector3 bedsidSideB = Vector3.Lerp(vectorPoints[1], vectorPoints[0], 0.08f);

            Vector3 bedsidSideC = Vector3.Lerp(vectorPoints[2], vectorPoints[3], 0.08f);
            Vector3 bedsidSideD = Vector3.Lerp(vectorPoints[3], vectorPoints[2], 0.08f);

            Vector3 bedsidSideC_1 = Vector3.Lerp(bedsidSideC, bedsidSideA, 0.06f);
            Vector3 bedsidSideC_2 = Vector3.Lerp(bedsidSideA, bedsidSideC, 0.06f);

            min.Add(bedsidSideC_1);
            max.Add(bedsidSideC_2);

            Vector3 bedsidSideD_1 = Vector3.Lerp(bedsidSideD, bedsidSideB, 0.06f);
            Vector3 bedsidSideD_2 = Vector3.Lerp(bedsidSideB, bedsidSideD, 0.06f);

            min.Add(bedsidSideC_2);
            max.Add(bedsidSideD_2);

            min.Add(bedsidSideD_2);
            max.Add(bedsidSideD_1);

            min.Add(bedsidSideD_1);
            max.Add(bedsidSideC_1);      

            GenerateTableLine(min, max);
        }

        private void GenerateTableLine(List<Vector3> min, List<Vector3> max)
        {
             List<Vector3> lineTable = new List<Vector3>();
             for (int i = 0; i < min.Count; i++)
             {
                 lineTable.Add(min[i]);
                 lineTable.Add(max[i]);
             }

             GenerateVectorLine("Table", lineTable);
        }

        /// <summary>
        /// Line A-C runs 25% in from edge 0-2, and line B-D runs 10% in from edge 1-3. Along each
        /// line, points sit at 10% and 45% from one end and at 45% and 10% from the other. For a
        /// width of 1 this makes two basins spanning 0.1 to 0.45 and 0.55 to 0.9; the last four
        /// pairs join the two lines into rectangles.
        /// </summary>
        private void DrawSink()
        {
            List<Vector3> min = new List<Vector3>();
            List<Vector3> max = new List<Vector3>();
             
            Vector3 bedsidSideA = Vector3.Lerp(vectorPoints[0], vectorPoints[1], 0.25f);
            Vector3 bedsidSideB = Vector3.Lerp(vectorPoints[1], vectorPoints[0], 0.1f);
            
            Vector3 bedsidSideC = Vector3.Lerp(vectorPoints[2], vectorPoints[3], 0.25f);
            Vector3 bedsidSideD = Vector3.Lerp(vectorPoints[3], vectorPoints[2], 0.1f);
            

            Vector3 bedsidSideC_1 = Vector3.Lerp(bedsidSideA, bedsidSideC, 0.1f);
            Vector3 bedsidSideC_2 = Vector3.Lerp(bedsidSideA, bedsidSideC, 0.45f);

            min.Add(bedsidSideC_1);
            max.Add(bedsidSideC_2);

            Vector3 bedsidSideC_3 = Vector3.Lerp(bedsidSideC, bedsidSideA, 0.45f);
            Vector3 bedsidSideC_4 = Vector3.Lerp(bedsidSideC, bedsidSideA, 0.1f);

            min.Add(bedsidSideC_3);
            max.Add(bedsidSideC_4);

            Vector3 bedsidSideD_1 = Vector3.Lerp(bedsidSideB, bedsidSideD, 0.1f);
            Vector3 bedsidSideD_2 = Vector3.Lerp(bedsidSideB, bedsidSideD, 0.45f);

            min.Add(bedsidSideD_1);
            max.Add(bedsidSideD_2);

            Vector3 bedsidSideD_3 = Vector3.Lerp(bedsidSideD, bedsidSideB, 0.45f);
            Vector3 bedsidSideD_4 = Vector3.Lerp(bedsidSideD, bedsidSideB, 0.1f);

            min.Add(bedsidSideD_3);
            max.Add(bedsidSideD_4);    

            min.Add(bedsidSideC_1);
            max.Add(bedsidSideD_1);

            min.Add(bedsidSideC_2);
            max.Add(bedsidSideD_2);

            min.Add(bedsidSideC_3);
            max.Add(bedsidSideD_3);

            min.Add(bedsidSideC_4);
            max.Add(bedsidSideD_4);

            GenerateSinkLine(min, max);
        }

        private void GenerateSinkLine(List<Vector3> min, List<Vector3> max)
        {
             List<Vector3> lineSink = new List<Vector3>();
             for (int i = 0; i < min.Count; i++)
             {
                 lineSink.Add(min[i]);
                 lineSink.Add(max[i]);
             }

             GenerateVectorLine("Sink", lineSink);
        }

        /// <summary>
        /// Draws the generic outline rectangle passed in from GenerateLine under the key
        /// "Object2D".
        /// </summary>
        private void DrawObject2DLine(List<Vector3> min, List<Vector3> max)
        {
             List<Vector3> lineObject2D = new List<Vector3>();
             for (int i = 0; i < min.Count; i++)
             {
                 lineObject2D.Add(min[i]);
                 lineObject2D.Add(max[i]);
             }

             GenerateVectorLine("Object2D", lineObject2D);
        }

        /// <summary>
        /// The parameter shares its name with the field, and only the parameter is used here. The
        /// converted size is capped at 1, and Mathf.Lerp clamps its factor to 0..1, so the alpha
        /// always falls in 0..1: any size converting to 1 or more is opaque, and 0.3 gives alpha
        /// 0.3.
        /// </summary>
        private Color ComputeColorAlpha(Color appliedColor, float bestSize)
        {
            float alpha = ScalarConversion.UnityDistanceToCentimeter(zoomingCamera, bestSize); 
            alpha = Mathf.Min(alpha, 1f);
            float alphaLerped =  Mathf.Lerp ( 0f, 1f, alpha); 
            Color tmp = appliedColor;
            tmp.a = alphaLerped;
            return tmp;
        }

        private VectorLine GenerateVectorLine(string name, List<Vector3> linePts)
        {
            VectorLine line;

            // Flattens every point to y = 0 by writing into the caller's list.
            for (int i = 0; i < linePts.Count; i ++)
            {
                Vector3 newPt = linePts[i];
                newPt.y = 0f;
                linePts[i] = newPt;
            }

            bool isKitchenBench = name.Contains("KitchenBench");
            // Both branches give width 1.
            float lineWidth = isKitchenBench ? 1f : 1f;

            // The first call for a name creates and caches the line with parent as its draw
            // transform; later calls swap in the new point list.
            if (!lines.TryGetValue(name, out line))
            {
                line = new VectorLine(name, linePts, lineWidth);
                line.drawTransform = parent;

                lines.Add(name, line);
            }
            else {
                line.points3 = linePts;
            }
            
            line.Draw3D();

            // Bench lines use a different texture asset from Resources than every other line; the
            // texture is loaded again on every call.
            line.texture = isKitchenBench ? Resources.Load<Texture2D>("Minimap/ThinLine_whitev2") : Resources.Load<Texture2D>("Minimap/ThinLine_white");

            line.SetColor(appliedColor);
            line.lineType = LineType.Discrete;
            line.joins = Joins.Weld;

            line.SetWidth(lineWidth);
            // The line takes parent's layer so it renders together with the parent's hierarchy.
            line.layer = parent.gameObject.layer;

            return line;
        }

        public void Destroy()
        {
            // The SVG is detached first because destroying createdView below would otherwise
            // destroy it as a child.
            if (svg != null)
            {
                svg.transform.parent = null;
                MainSystem.svgsObjects.DestroySVG(svgInstance);
            }

            element.SetHas2D(false);

            // Copies the values into a new list before passing them to VectorLine.Destroy; the
            // dictionary entries themselves are left in place.
            VectorLine.Destroy(new List<VectorLine>(lines.Values));
            Utils.DestroyObject(createdView);
        }
    }
}
