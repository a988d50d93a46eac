/*
 * Builds and manages the 2D floor for an ArchRoom. Create picks the room's visible floor mesh, or
 * its cached floor when the real floor is hidden or has no vertices, and keeps the vertices lying
 * on the lowest level of the mesh bounds. Create2DRoom then builds a View2D and a MeshCollider for
 * rooms that kept at least one floor vertex. AddSelectable, which needs the view and collider from
 * Create2DRoom, makes the floor pickable and highlightable with the related walls found by
 * SetRelatedWalls. Other helpers compute dimension line positions from the room's wall sides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
    public sealed class RoomReference : BaseComponent
    {
        /// <summary>
        /// These positions are only meaningful once hasLastKnownGoodPoints is true, which
        /// SetDimensionLineLastKnownGoodPosition sets.
        /// </summary>
        public Vector3 hLineLastKnownGoodPos = Vector3.zero, vLineLastKnownGoodPos = Vector3.zero;
        public bool hasLastKnownGoodPoints = false;
        static Material mSharedMaterial;
        private static Material mHighlightMaterial = null;

        public VisibleComponent visible { get { return entity.cached.visible; } }

        public Vector3[] floorVertices { get; set; }
        public ArchRoom archRoom { get; set; }
        public List<WallReference> relatedWalls { get; set; }
        public float recordedArea { get; set; }
        /// <summary>
        /// recordedArea is captured in Create, so this becomes true once the room's area drifts
        /// more than an almost-zero amount from that value.
        /// </summary>
        public bool IsRoomAreaChanged { get { return !Utils.AlmostZero(archRoom.area - recordedArea); } }
        public View2D view2D { get; private set; }
        public Mesh mesh { get { return collider.sharedMesh; } }
        public MeshCollider collider { get; private set; }

        public static Material sharedMaterial { get { mSharedMaterial = mSharedMaterial ?? W2DUtils.CreateUnlitMaterial(Color.white); return mSharedMaterial; } }
        public static Material highlightMaterial
        {
            get
            {
                if (mHighlightMaterial == null)
                {
                    Color highlightBufferColor = UIThemeBindExtension.Get_SELECTION_BackgroundNormal();
                    // Mixes 70% white with 30% of the theme's selection colour, giving a pale
                    // tint; it is built once on first access and then shared.
                    highlightBufferColor = UnityEngine.Color.Lerp(Color.white, highlightBufferColor, 0.3f);
                    mHighlightMaterial = W2DUtils.CreateUnlitMaterial(highlightBufferColor);
                }
                return mHighlightMaterial;
            }
        }

        /// <param name="target">Object that room floor will be copied from.</param>
        public static bool IsValidFloor(GameObject target)
        {
            var archRoom = CameraController.GetMainObject(target).GetComponent<ArchRoom>();
            // A cache floor counts only when the room's real floor is hidden.
            bool isCacheFloor = archRoom != null && archRoom.IsFloorHidden()
                                && target.name.Equals("CacheFloor");

            // A target is valid when it is a visible, non-cache floor of an interior room, or the
            // cache floor of a room whose real floor is hidden.
            return (archRoom != null && archRoom.isInterior
                    && !archRoom.IsFloorHidden() && !target.name.Equals("CacheFloor"))
                   || isCacheFloor;
        }

        /// <summary>
        /// Creates a Floor using the current Floor of the <paramref name="renderer"/>.
        /// </summary>
        /// <param name="renderer">MeshRenderer whose main object contains an ArchRoom Component. Method will fail if no ArchRoom is found.</param>
        /// <returns>The created room reference.</returns>
        public static RoomReference Create(MeshRenderer renderer)
        {
            BaseEntity entity = BaseEntity.Create();
            var comp = entity.cached.roomReference = entity.AddComponent<RoomReference>();

            comp.archRoom = CameraController.GetMainObject(renderer.gameObject).GetComponent<ArchRoom>();
            comp.recordedArea = comp.archRoom.area;
            MeshFilter cachedMeshFilter = null;
            MeshRenderer cachedMeshRenderer = null;

            MeshFilter floor = comp.archRoom.floorObj.GetComponent<MeshFilter>();
            // An empty vertex array on the real floor is treated the same as a hidden floor, and
            // the cached floor is used.
            if (comp.archRoom.IsFloorHidden() || floor.mesh.vertices.Length == 0)
            {
                //original FLOOR is hidden. Get CachedFloor instead (MeshFilter and Renderer)
                cachedMeshFilter = comp.archRoom.cachedMeshFilter;
                cachedMeshRenderer = comp.archRoom.cachedRoomFloor.GetComponent<MeshRenderer>();
                entity.cached.visible = entity.AddComponent<VisibleComponent>();
                MeshRenderer thenRenderer = cachedMeshRenderer;
                // The entity's core becomes the renderer's GameObject, so later GetGameObject and
                // GetTransform calls refer to the floor object in use.
                entity.core.SetCore(thenRenderer.gameObject);
                VisibleExtension.SetVisible(entity.cached.visible, thenRenderer);
            }
            else
            {
                entity.cached.visible = entity.AddComponent<VisibleComponent>();
                MeshRenderer thenRenderer = renderer;
                entity.core.SetCore(thenRenderer.gameObject);
                VisibleExtension.SetVisible(entity.cached.visible, thenRenderer);
            }

            comp.relatedWalls = new List<WallReference>();
            if (comp.archRoom == null)
            {
                throw new System.Exception("Invalid Room Reference Component");
            }

            // The mesh bounds give the lowest floor level: center.y minus extents.y, for example
            // 1.5 - 1.5 = 0.
            Bounds roomBounds = comp.visible.meshRenderer.bounds;
            float boundCenterY = roomBounds.center.y;
            float boundHeight = roomBounds.extents.y;

            if (comp.visible.filter.sharedMesh == null)
            {
                // Create2DRoom skips rooms with no floor vertices, so such a room gets no View2D
                // or collider.
                comp.floorVertices = new Vector3[0]; // just to safeguard the floor vertices don't stay null, it's weird otherwise
                return comp;
            }

            // The cached floor's vertices are read when that floor was chosen; otherwise the
            // shared mesh of the visible filter is used.
            Vector3[] rawVerticies = cachedMeshFilter != null ? cachedMeshFilter.mesh.vertices : comp.visible.filter.sharedMesh.vertices;
            List<Vector3> floorPoints = new List<Vector3>();
            float floorLowestPointY = boundCenterY - boundHeight;
            int length = rawVerticies.Length;
            for (int i = 0; i < length; i++)
            {
                // Each vertex is compared in world space but stored in local space, so
                // floorVertices are in the floor object's own coordinates.
                Vector3 vertexPos = comp.GetTransform().TransformPoint(rawVerticies[i]);
                // Keeps only vertices at the bottom of the bounds; with a lowest level of 0, a
                // vertex at world y 0.0 is kept and one at y 3.0 is dropped.
                if (Utils.AlmostZero(floorLowestPointY - vertexPos.y))
                {
                    floorPoints.Add(rawVerticies[i]);
                }
            }
            comp.floorVertices = floorPoints.ToArray();

            return comp;
        }

        public static GameObject CreateHolderAndRooms(ICollection<RoomReference> rooms, bool createRooms = true)
        {
            GameObject roomHolder = new GameObject("RoomHolder");
            roomHolder.transform.position = Vector3.zero;
            // With createRooms false, an empty holder is returned, and rooms can be added later
            // through Create2DRooms.
            if (createRooms)
            {
                Create2DRooms(roomHolder.transform, rooms);
            }

            return roomHolder;
        }

        public static void Create2DRooms(Transform roomHolder, ICollection<RoomReference> rooms)
        {
            foreach (var floor in rooms)
            {
                Create2DRoom(roomHolder, floor);
            }
        }

        public static void Create2DRoom(Transform roomHolder, RoomReference room, Mesh mesh = null)
        {
            if (room.floorVertices.Length == 0) // stop, we wont be able to show this floor
                return;

            var view2D = room.view2D = View2D.CreateNew(roomHolder, room.entity, sharedMaterial);

            // An explicit mesh takes priority; otherwise the mesh of the floor object chosen in
            // Create is used for both the view and the collider.
            Mesh planeMesh = mesh != null ? mesh : room.GetGameObject().GetComponent<MeshFilter>().sharedMesh;

            var gameobject = view2D.GetGameObject();

            view2D.visible.filter.sharedMesh = planeMesh;
            var collider = gameobject.AddComponent<MeshCollider>();
            collider.sharedMesh = planeMesh;
            room.collider = collider;
            // Deferred by one frame. When the camera controller's modeStatus is 1, each child of
            // the holder named "CacheFloor" is deactivated and every other child is activated.
            Utils.CallMethodNextFrame(() =>
            {
                if (CameraController.self.modeStatus == 1)
                {
                    foreach (Transform t in roomHolder)
                    {
                        if (t.gameObject.name == "CacheFloor")
                        {
                            t.gameObject.SetActive(false);
                        }
                        else
                        {
                            t.gameObject.SetActive(true);
                        }
                    }
                }
            });
        }

        // forces an update of the collider
        public void Refresh()
        {
            if (collider != null)
            {
                collider.enabled = false;
                collider.enabled = true;
            }
        }

        public static void DestroyEntity(RoomReference reference)
        {
            // The View2D is a separate entity, so it has to be destroyed on its own before the
            // room's entity.
            if (reference.view2D != null)
            {
                BaseEntity.DestroyEntity(reference.view2D.entity);
            }
            BaseEntity.DestroyEntity(reference.entity);
        }

        public void AddSelectable(List<Selectable> selectableList, Camera viewingCamera, Material material)
        {
            // Needs the view and collider made by Create2DRoom, since the touch collider and the
            // highlight are built on them.
            var go = view2D.GetGameObject();
            if (go == null)
                return;

            HighlightRoom highlight = new HighlightRoom(go, relatedWalls, material);
            TouchCollider touchCollider = new TouchCollider(viewingCamera, collider);
            Selectable selectable = entity.AddSelectable(touchCollider, highlight as IHighlight);
            // A room selectable is never part of a multi-selection.
            selectable.AllowMultiselect(false);
            selectable.SetElement(SceneTrackers.GetRoom(archRoom));

            // The list is only appended to when the selectable is not already in it, so repeated
            // calls do not add duplicates.
            if (!selectableList.Contains(selectable))
            {
                selectableList.Add(selectable);
            }
        }

        public void SetHighlight(bool state)
        {
            // Expects a selectable already attached to this entity, as AddSelectable does, so that
            // its highlight can be toggled.
            var core = this.GetSelectable();
            var highlight = core.highlight;
            if (state)
            {
                highlight.Show();
            }
            else
            {
                highlight.Hide();
            }
        }

        public void SetRelatedWalls(List<WallReference> wallRefs)
        {
            //get all wallsides and their corresponding Walls
            List<Wall> roomWalls = new List<Wall>();
            relatedWalls.Clear();
            roomWalls.Clear();
            WallSide ws = null;
            // ForEachWallSide is walked as an iterator: it is passed the previous side, starting
            // from null, and the loop ends when it returns null.
            while ((ws = archRoom.ForEachWallSide(ws)) != null)
            {
                roomWalls.Add(ws.wall);
            }

            //Find matching WallReferences
            for (int i = 0; i < roomWalls.Count; i++)
            {
                Wall roomwall = roomWalls[i];
                for (int j = 0; j < wallRefs.Count; j++)
                {
                    // Walls are matched by Unity instance ID. The Contains check stops a wall that
                    // appears on several wall sides from being added twice.
                    if (roomwall.GetInstanceID() == wallRefs[j].wall.GetInstanceID())
                    {
                        if (relatedWalls.Contains(wallRefs[j]))
                        {
                            break;
                        }
                        relatedWalls.Add(wallRefs[j]);
                        break;
                    }
                }
            }
        }

        public Vector3 GetValidStartPtOfDimensions()
        {
            float intersectionPtWidth = 2f;

            // get longest WS along with the longer of its neighbouring WS
            Vector3 isecPt;
            var firstWS = archRoom.GetLongestWallSideInRoom();

            var secondWS = firstWS.nextInRoom;
            // Of the two wall sides next to the longest one, the longer is used; on a tie, the
            // next side wins.
            if (secondWS.Length() < firstWS.prevInRoom.Length())
            {
                secondWS = firstWS.prevInRoom;
            }
            Vector3 roomPt = archRoom.GetPtInRoom();

            if (firstWS.GetIntersectionPt(out isecPt, WhichEnd.Start, secondWS))
            {
                // Moves the corner point 2 units toward the interior point. For example, a corner
                // at (0,0,0) and an interior point at (3,0,4) give (1.2,0,1.6).
                Vector3 displacement = roomPt - isecPt;
                displacement.Normalize();
                isecPt = (displacement * intersectionPtWidth) + isecPt;

                // The shifted corner is used only if it lies inside the room's flat mesh;
                // otherwise the interior point from GetPtInRoom is the fallback.
                if (archRoom.IsPointInFlatMesh(isecPt))
                {
                    Debug.LogWarning("Valid point is from an intersection");
                    return isecPt;
                }
            }

            Debug.LogWarning("Valid point is from GetPtInRoom");
            return roomPt;
        }

        public void GetDimensionLineEndPoints(out List<Vector3> isecPts, out List<WallVec> isecWallVec, Vector3 pt, Vector3 direction)
        {
            Vector3 hPt = Vector3.zero;
            Vector3 vPt = Vector3.zero;
            isecPts = new List<Vector3>();
            isecWallVec = new List<WallVec>();
            // Two passes are made, the second along the reversed direction, so one hit is found on
            // each side of pt.
            for (int i = 0; i < 2; i++)
            {
                WallVec isecledWallVec = null;
                Vector3 isec = Vector3.zero;
                Vector3 endPt = pt + direction;
                SelfContainedCurve dimensionLine = new SelfContainedCurve();
                dimensionLine.DefineCurve(pt, endPt, 0);
                // Also tests the wall vectors of the room's first child, when it has one, so inner
                // boundaries can end the line.
                List<WallVec> wallVecs = archRoom.GetAllWallVecs();
                if (archRoom.firstChild != null)
                {
                    wallVecs.AddRange(archRoom.firstChild.GetAllWallVecs());
                }

                float shortestDist = float.MaxValue;
                float thisDist = 0;
                for (int j = 0; j < wallVecs.Count; j++)
                {
                    Vector3 thisIsec;
                    Curve thisWallCurve = wallVecs[j].curve;
                    float wallThickness = wallVecs[j].wall.thickness / 2;
                    // Half the wall thickness is passed as a tolerance, and among all hits the one
                    // nearest to pt is kept.
                    if (dimensionLine.curve.GetIntersectionPt(out thisIsec, WhichEnd.End, thisWallCurve, pt, MayExtend.Self, 0f, wallThickness))
                    {
                        thisDist = (thisIsec - pt).magnitude;
                        if (thisDist < shortestDist)
                        {
                            isec = thisIsec;
                            isecledWallVec = wallVecs[j];
                            shortestDist = thisDist;
                        }
                    }
                }

                // If nothing was hit on a side, a zero vector and a null wall vector are added for
                // it, so both lists always have two entries.
                isecPts.Add(isec);
                isecWallVec.Add(isecledWallVec);

                direction = -direction;
            }

            // Make the measurement line go straight if it is perpendicular to something
            hPt = isecPts[0];
            vPt = isecPts[1];
            // After two negations, direction is back to its value at entry. For +x, the first
            // point takes the second point's z, making the line horizontal; for example, (5,0,3.1)
            // and (-1,0,3) become (5,0,3) and (-1,0,3).
            if (direction == Vector3.right) // + x axis
            {
                hPt.z = vPt.z;
            }
            if (direction == Vector3.forward) // + z axis
            {
                hPt.x = vPt.x;
            }
            // A new list is assigned, so only the adjusted pair is returned and the raw
            // intersection list is dropped.
            isecPts = new List<Vector3>() { hPt, vPt };
        }

        // This method sets the hLine and vLine as a last known good position
        public void SetDimensionLineLastKnownGoodPosition(Vector3 hPt, Vector3 vPt)
        {
            hLineLastKnownGoodPos = hPt;
            vLineLastKnownGoodPos = vPt;
            hasLastKnownGoodPoints = true;
        }
    }
}
