/*
 * Adjusts a target point inside an ArchRoom and chooses a facing and a door to open there.
 * EvaluatePosition runs three lazily created SphereDetector objects in order: a wall overlap
 * detector pushes the point off nearby wall sides and sets finalPosition, a door detector at that
 * point picks the nearest qualifying door and turns finalRotation toward it, and a wall facing
 * detector, skipped once a door is picked, sets finalRotation from the camera when a wall side
 * lies ahead. Each detector is activated for its check and deactivated after. Callers then read
 * the results and may call OpenDoors.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script to adjust final position and rotation to correctly fit within the if the bounds of the room using spherecast and overlapshere detector
/// <para> This handles wall side collision, avatar position, camera position og walk mode and tween view</para>
/// <para> Also handles the feature of opening doors that intersects with the avatar </para>
/// <para> Wallside collision adjustment is still experimental </para>
/// </summary>
public class HotspotHandler : MonoBehaviour
{
    /// <summary>
    /// Degrees; a wall side counts as faced when the angle between the flattened forward and its
    /// inverted normal is below this.
    /// </summary>
    const float WALL_FACING_ANGLE_THRESHOLD = 60f; //temporary hardcode
    /// <summary>
    /// Passed to the wall overlap detector only when it is created, so changing it later does not
    /// reach an existing detector.
    /// </summary>
    float defaultRadius = .35f;

    /// <summary>
    /// Each detector is built on first use, reused on every later evaluation and left inactive
    /// between checks.
    /// </summary>
    SphereDetector wallOverlapDetector;
    SphereDetector wallFacingDetector;
    SphereDetector doorDetector;

    /// <summary>
    /// Set by HandleWallCollides to the adjusted point, or to the requested point when no wall side
    /// was hit.
    /// </summary>
    public Vector3 finalPosition { get; private set; }

    /// <summary>
    /// Euler angles of which the handlers only ever set y; zero means no facing was chosen in this
    /// evaluation.
    /// </summary>
    public Vector3 finalRotation { get; private set; }

    bool _willFaceWall;
    public bool willFaceWall { get { return _willFaceWall; } }

    /// <summary>
    /// Holds at most one door per evaluation, since it is cleared first and HandleDoorsToOpen adds
    /// only its single best candidate.
    /// </summary>
    List<Door> _doorsToOpen = new List<Door>();
    public List<Door> doorsToOpen { get { return _doorsToOpen; } }

    bool _willOpenDoors;
    public bool willOpenDoors { get { return _willOpenDoors; } }


    #region Global
    /// <summary>
    /// Opens doors that will collide with the avatar on the position given
    /// </summary>
    /// <param name="autoResetDoorValues">automatically resets the <see cref="doorsToOpen"/> and <see cref="willOpenDoors"/></param>
    public void OpenDoors(bool autoResetDoorValues = true)
    {
        // With no doors it returns before the reset, so finalRotation and the flags are left as
        // they are.
        if (_doorsToOpen.Count == 0)
            return;

        int count = _doorsToOpen.Count;
        for (int i = 0; i < count; i++)
        {
            _doorsToOpen[i].Open();
        }

        // The reset also zeroes finalRotation, so read the door facing before calling with the
        // default argument.
        if (autoResetDoorValues)
            ResetDoorsToOpenValues();
    }

    public void ResetDoorsToOpenValues()
    {
        _doorsToOpen.Clear();
        _willOpenDoors = false;
        finalRotation = Vector3.zero;
    }
    /// <summary>
    /// Like ResetDoorsToOpenValues it zeroes finalRotation, so either one clears a facing set by
    /// the other handler.
    /// </summary>
    public void ResetWillFaceWallValues()
    {
        _willFaceWall = false;
        finalRotation = Vector3.zero;
    }

    /// <summary>
    ///  evaluates the intended position towards any adjustments if it's out of bounds or intersects with other objects inside the room
    ///  (currently only does wall side offset adjustment and door opening)
    /// </summary>
    /// <param name="toPosition">position of hotspot/point tween view</param>
    /// <param name="eulerAngles">rotation</param>
    /// <param name="obj">gameobject to verify</param>
    public void EvaluatePosition(Vector3 toPosition, Vector3 eulerAngles, GameObject obj)
    {
        // On either early return nothing is reset, so finalPosition, finalRotation and the flags
        // still hold the previous evaluation.
        if (!CameraController.CanStandOn(obj))
            return;

        ArchRoom selectedRoom = obj.GetComponent<ArchRoom>();
        if (selectedRoom == null)
            return;

        // Results are cleared first because the handlers only set them on a positive finding.
        ResetDoorsToOpenValues();
        ResetWillFaceWallValues();

        // This zero is always overwritten by HandleWallCollides before the next two steps read it.
        finalPosition = Vector3.zero;
        EvaluateWallOverlapDetector(toPosition, eulerAngles, selectedRoom);
        // The door and wall facing checks use the adjusted finalPosition, so they must run after
        // the overlap step; the wall facing step also depends on _willOpenDoors set by the door
        // step.
        EvaluateDoorDetector(finalPosition, eulerAngles, selectedRoom);
        EvaluateWallFacingDetector(finalPosition, eulerAngles, selectedRoom);
    }

    #endregion

    #region DetectorEvaluation

    void EvaluateWallOverlapDetector(Vector3 toPosition, Vector3 eulerAngles, ArchRoom selectedRoom)
    {
        // Initialize sets the 0.35 radius and deactivates the new object; StartCollisionCheck
        // activates it again for each check.
        if (wallOverlapDetector == null)
        {
            GameObject obj = new GameObject("WallOverlapDetector");
            wallOverlapDetector = obj.AddComponent<SphereDetector>();
            wallOverlapDetector.Initialize(defaultRadius);
            // Only wall sides are recorded, and the overlap sphere has no forward offset because
            // Initialize left it at 0.
            wallOverlapDetector.detectorCoverage = SphereDetector.DetectorCoverage.WallsideOnly;
            wallOverlapDetector.detectorType = SphereDetector.DetectorType.OverlapSphere;
        }

        wallOverlapDetector.StartCollisionCheck(selectedRoom, toPosition, eulerAngles);
        HandleWallCollides();
        wallOverlapDetector.gameObject.SetActive(false);
    }

    void EvaluateDoorDetector(Vector3 toPosition, Vector3 eulerAngles, ArchRoom selectedRoom)
    {
        // Configured directly without Initialize, so the new object stays active until its first
        // check ends.
        if (doorDetector == null)
        {
            GameObject obj = new GameObject("DoorDetector");
            doorDetector = obj.AddComponent<SphereDetector>();
            // Coverage 6 lets EvaluateCollisionDoor record doors and makes the currentRoom setter
            // collect the room's openings; wall sides are not recorded.
            doorDetector.detectorCoverage = SphereDetector.DetectorCoverage.DoorOnly | SphereDetector.DetectorCoverage.OpeningOnly; //ensure is on door and opening
            doorDetector.detectorType = SphereDetector.DetectorType.SphereCast;
            // A 1.25 radius with a cast distance of 0 tests the sphere where it stands instead of
            // sweeping it forward.
            doorDetector.radius = 1.25f;
            doorDetector.sphereCastMaxDist = 0f;
        }

        doorDetector.StartCollisionCheck(selectedRoom, toPosition, eulerAngles);
        HandleDoorsToOpen();
        doorDetector.gameObject.SetActive(false);
    }

    void EvaluateWallFacingDetector(Vector3 toPosition, Vector3 eulerAngles, ArchRoom selectedRoom)
    {
        // A door facing already chosen takes precedence, so the wall facing check is skipped
        // entirely.
        if (_willOpenDoors)
            return;

        if (wallFacingDetector == null)
        {
            GameObject obj = new GameObject("WallFaceDetector");
            wallFacingDetector = obj.AddComponent<SphereDetector>();
            wallFacingDetector.detectorCoverage = SphereDetector.DetectorCoverage.WallsideOnly;
            wallFacingDetector.detectorType = SphereDetector.DetectorType.SphereCast;
            // The sweep moves the 0.25 sphere 0.75 forward, so its front reaches 1 unit from the
            // start point.
            float radius = 0.25f;
            wallFacingDetector.radius = radius;
            wallFacingDetector.sphereCastMaxDist = 1f - radius;
        }

        wallFacingDetector.StartCollisionCheck(selectedRoom, toPosition, eulerAngles);
        HandleWillFaceWall();
        wallFacingDetector.gameObject.SetActive(false);
    }


    #endregion
    #region Wallside Overlaps

    void HandleWallCollides()
    {
        foreach (var item in wallOverlapDetector.collidedWallSide)
        {
            Utils.Log("HotSpot Hit:" + item.name);
        }

        float radius = wallOverlapDetector.radius;

        // Still the requested point, since StartCollisionCheck placed the detector there.
        Vector3 bottomSpherePos = wallOverlapDetector.transform.position;
        Vector3 planeNormal = Vector3.zero;
        Vector3 targetPos = Vector3.zero;

        List<WallSide> collidedWallSides = wallOverlapDetector.collidedWallSide;
        int wallSideCount = collidedWallSides.Count;


        // With no wall side hit the detector is not moved and finalPosition equals the requested
        // point.
        if (wallSideCount > 0)
        {
            planeNormal = Vector3.zero;
            // Cross(up, direction) is horizontal and perpendicular to each side's direction; the
            // sum is averaged and normalized into one push direction.
            foreach (WallSide side in collidedWallSides)
            {
                Vector3 direction = side.GetDirection(bottomSpherePos);
                planeNormal += Vector3.Cross(Vector3.up, direction);
            }
            planeNormal /= wallSideCount;
            planeNormal.Normalize();

            // With radius 0.35 the origin sits 0.35 × 0.35 = 0.1225 out along the push direction.
            Vector3 raycastOrigin = bottomSpherePos + planeNormal * radius * radius;

            // Perform a raycast from the position with the inverted plane normal
            float distance = wallSideCount == 1 ? radius : Mathf.Sqrt(radius * radius * 2); //Pitagorean theorem
            float raycastRadius = 0.05f;
            // A thin 0.05 sphere is cast back toward the walls with no distance limit or layer
            // mask, so any collider can be hit; on a miss the original point is kept.
            bool hasHit = Physics.SphereCast(raycastOrigin, raycastRadius, -planeNormal, out RaycastHit hitInfo);
            targetPos = hasHit ? hitInfo.point : bottomSpherePos;

            bool isIntersecting = false;
            float addedLenght = 0;
            // Only with two or more sides: steps the point outward by 0.035 (a tenth of 0.35)
            // while a sphere there still overlaps a collider tagged Skirting or WallSide, stopping
            // once the added length reaches the radius, about ten steps.
            if (wallSideCount > 1)
            {
                WallSide firstSide = collidedWallSides[0];

                WhichEnd whichEnd = (Vector3.Distance(firstSide.start, bottomSpherePos) < Vector3.Distance(firstSide.end, bottomSpherePos)) ?
                                WhichEnd.Start : WhichEnd.End;
                Vector3 end = whichEnd == WhichEnd.Start ? firstSide.start : firstSide.end;

                Vector3 testPosition = targetPos + (planeNormal * distance);
                Vector3 direction = (end - testPosition).normalized;

                do
                {
                    testPosition = targetPos + planeNormal * (distance + addedLenght);
                    Collider[] colliders = Physics.OverlapSphere(testPosition, radius);

                    isIntersecting = false;
                    foreach (Collider col in colliders)
                    {
                        if (col.CompareTag("Skirting") || col.CompareTag("WallSide"))
                        {
                            isIntersecting = true;
                            break;
                        }
                    }
                    // Length grows only while overlapping; the first clear test ends the loop at
                    // the current value.
                    if (isIntersecting)
                        addedLenght += radius * 0.1f;

                    Debug.DrawRay(testPosition, direction * radius * 2, Color.green, 10f);
                    Debug.Log(string.Format("IsIntersecting: {0} AddedLenght: {1} Position: {2} WallSide: {3} Direction: {4}",
                            isIntersecting, addedLenght, testPosition, firstSide.name, direction));

                } while (isIntersecting && addedLenght < radius);
            }

            // Final point = hit point + push direction × (0.35 or 0.495, plus any added length).
            Vector3 offsetDistance = planeNormal * (distance + addedLenght);
            wallOverlapDetector.transform.position = targetPos + offsetDistance;
        }

        // Read from the detector transform, so the no-hit case yields the requested point
        // unchanged.
        finalPosition = wallOverlapDetector.transform.position;
        wallOverlapDetector.gameObject.SetActive(false);
    }

    #endregion

    void HandleDoorsToOpen()
    {
        Vector3 forward = doorDetector.transform.forward;
        forward.y = 0;
        forward.Normalize();

        // Holds the distance returned by CheckDoorToOpen for the best door so far; a later
        // candidate must be strictly closer to replace it.
        float nearestDistanceSqr = float.MaxValue;
        DoorToOpenRef doorToOpenRef = null;

        // First pass: doors behind the openings on the room's walls, gathered when currentRoom was
        // set, whether or not the sphere touched them.
        List<Opening> doorPoints = doorDetector.roomOpenings;
        int doorDetecErrorPointsCount = doorPoints.Count;
        for (int i = 0; i < doorDetecErrorPointsCount; i++)
        {
            Opening opening = doorPoints[i];

            DoorToOpenRef result = CheckDoorToOpen(opening, nearestDistanceSqr);
            if (result != null)
            {
                doorToOpenRef = result;
                nearestDistanceSqr = result.distance;
            }
        }

        // Second pass: doors whose colliders the cast itself hit, skipping the one already chosen.
        List<Door> collidedDoors = doorDetector.collidedDoors;
        int doorDetecErrorCount = collidedDoors.Count;
        for (int i = 0; i < doorDetecErrorCount; i++)
        {
            Door collidedDoor = collidedDoors[i];
            if (doorToOpenRef != null && doorToOpenRef.door == collidedDoor)
                continue;

            DoorToOpenRef result = CheckDoorToOpen(collidedDoor, nearestDistanceSqr);
            if (result != null)
            {
                doorToOpenRef = result;
                nearestDistanceSqr = result.distance;
            }
        }


        // Only the single nearest candidate is queued.
        if (doorToOpenRef != null)
        {
            _doorsToOpen.Add(doorToOpenRef.door);

            // Turns the detector toward a point 0.5 past the opening centre along the chosen
            // normal and keeps only the yaw as finalRotation.
            doorDetector.transform.LookAt(doorToOpenRef.openingCenter + doorToOpenRef.openingRelativeNormal * 0.5f);
            Vector3 euler = doorDetector.eulerAngles;
            euler.x = 0;
            euler.z = 0;
            finalRotation = euler;

            _willOpenDoors = true;
        }
    }

    DoorToOpenRef CheckDoorToOpen(Door door, float nearestDist)
    {
        // Openings farther than 2 units from the detector are rejected.
        float maxDistance = 2;

        Opening opening = door.opening;

        GameObject obj = opening.GetGameObject();
        if (obj == null)
            return null;

        // The door is read again from the opening's own GameObject; a missing object or Door
        // component rejects the candidate.
        door = obj.GetComponent<Door>();
        if (door == null)
            return null;

        opening.GetWorldEndPoints(out Vector3 worldStartPoint, out Vector3 worldEndPoint);

        Vector3 openingCenter = (worldStartPoint + worldEndPoint) / 2;
        // The centre's height is replaced by the room storey's elevation before distances are
        // measured.
        openingCenter.y = doorDetector.currentRoom.storey.GetElevation();

        float distance = Vector3.Distance(doorDetector.position, openingCenter);
        if (distance > maxDistance)
            return null;

        int wallWhichSide = opening.wall.WhichSideIsPointOn(doorDetector.position, openingCenter);
        // A side result of 1 gives polarity -1 and any other result gives 1, choosing which way
        // the wall normal is taken.
        float polarity = wallWhichSide == 1 ? -1 : 1;

        //vectors relative to detector and wall
        Vector3 openingDirection = worldEndPoint - worldStartPoint;
        float magnitude = openingDirection.magnitude;
        Vector3 openDirNormalized = openingDirection.normalized;
        // Cross(direction, up) gives the horizontal normal of the opening.
        Vector3 normal = Vector3.Cross(openDirNormalized, Vector3.up);

        float doorToDetectorDist = .45f;
        // Shifts the centre 0.45 along the normal opposite to the returned normal; offsetVector
        // then spans half the opening width either way.
        Vector3 offsetPosition = openingCenter + (normal * -polarity * doorToDetectorDist);
        Vector3 offsetVector = openDirNormalized * magnitude * 0.5f;

        // Both ends of that shifted span must lie within opening width + 0.1 of the detector; for
        // a 0.9 wide opening each must be closer than 1.0.
        float detectorToStart = Vector3.Distance(doorDetector.position, offsetPosition + offsetVector);
        float detectorToEnd = Vector3.Distance(doorDetector.position, offsetPosition - offsetVector);

        float addOffSet = 0.1f;

        // normal × polarity becomes openingRelativeNormal, which HandleDoorsToOpen looks along.
        if (detectorToStart < magnitude + addOffSet && detectorToEnd < magnitude + addOffSet && distance < nearestDist)
            return new DoorToOpenRef(opening, door, distance, (normal * polarity), openingCenter);

        return null;
    }

    /// <summary>
    /// Openings without a door are skipped; otherwise the door overload does all the checks.
    /// </summary>
    DoorToOpenRef CheckDoorToOpen(Opening opening, float nearestDist)
    {
        Door door = opening.door;
        if (door == null)
            return null;

        return CheckDoorToOpen(door, nearestDist);
    }

    /// <summary>
    /// Read-only record of a candidate: the opening, its door, its distance, the signed normal and
    /// the floor-level centre.
    /// </summary>
    class DoorToOpenRef
    {
        Opening _opening;
        Door _door;
        float _distance;

        Vector3 _openingRelativeNormal;
        Vector3 _openingCenter;
        public Opening opening { get { return _opening; } }
        public Door door { get { return _door; } }
        public float distance { get { return _distance; } }
        public Vector3 openingRelativeNormal { get { return _openingRelativeNormal; } }
        public Vector3 openingCenter { get { return _openingCenter; } }

        /// <summary>
        /// Private, so instances come only from the full constructor.
        /// </summary>
        DoorToOpenRef() { }

        public DoorToOpenRef(Opening opening, Door door, float distance, Vector3 openingRelativeNormal, Vector3 openingCenter)
        {
            _opening = opening;
            _door = door;
            _distance = distance;
            _openingRelativeNormal = openingRelativeNormal;
            _openingCenter = openingCenter;
        }
    }
    #region Evaluate Wall Face Angle

    void HandleWillFaceWall()
    {
        if (_willOpenDoors)
            return;

        // Relies on CameraController.self being set; its position and touchPosition give the new
        // facing.
        CameraController camController = CameraController.self;

        float maxAngle = WALL_FACING_ANGLE_THRESHOLD;

        List<WallSide> wallPoints = wallFacingDetector.collidedWallSide;
        int errorCount = wallPoints.Count;
        // Forward is flattened so only the horizontal angle to each wall counts.
        Vector3 forward = wallFacingDetector.forward;
        forward.y = 0;
        forward.Normalize();
        for (int i = 0; i < errorCount; i++)
        {
            // Entries without a stored point are skipped; this detector is of the SphereCast type,
            // so points are reported.
            if (!wallFacingDetector.HasCollidedWallSidePoint(i))
                continue;

            WallSide side = wallPoints[i];
            Debug.Log(wallFacingDetector.GetCollidedWallSidePoint(i) + " " + side);
            // The side's normal at the stored hit point is inverted before comparing with forward.
            Vector3 sideNormal = -side.GetNormal(wallFacingDetector.GetCollidedWallSidePoint(i));
            float angle = Vector3.Angle(forward, sideNormal);

            // Below 60 degrees the wall counts as faced: the yaw points along the direction from
            // touchPosition to the camera, and the first such wall ends the loop.
            if (Vector3.Angle(forward, sideNormal) < maxAngle)
            {
                Quaternion q = Quaternion.LookRotation(camController.transform.position - camController.touchPosition);
                finalRotation = new Vector3(0, q.eulerAngles.y, 0);
                _willFaceWall = true;
                break;
            }
        }
    }

    /// <summary>
    /// Returns true if the angle of wall for obtuse
    /// </summary>
    /// <returns><see langword="true"/> or <see langword="false"/></returns>
    static bool AreWallSidesObtuse(WallSide side1, WallSide side2, Vector3 position)
    {
        // Takes each side's end nearer the position and compares the sides' directions from those
        // ends; true only for angles strictly between 95 and 180 degrees, so 90 or 180 give false.
        WhichEnd whichEndSide1 = (Vector3.Distance(side1.start, position) < Vector3.Distance(side1.end, position)) ?
                        WhichEnd.Start : WhichEnd.End;

        WhichEnd whichEndSide2 = (Vector3.Distance(side2.start, position) < Vector3.Distance(side2.end, position)) ?
                        WhichEnd.Start : WhichEnd.End;

        Vector3 directionSide1 = side1.GetDirection(whichEndSide1);
        Vector3 directionSide2 = side2.GetDirection(whichEndSide2);

        float angle = Vector3.Angle(directionSide1, directionSide2);

        return angle > 95 && angle < 180;
    }
    #endregion

    /// <summary>
    /// Object that can be placed in specific areas (wallsides, doors/ openings) inside a room <br/>
    /// it uses a sphere detection to detect specific areas inside the room and return the result
    /// </summary>
    class SphereDetector : MonoBehaviour
    {
        /// <summary>
        /// filters which type of room collision this detector will track
        /// </summary>
        public enum DetectorCoverage
        {
            /// <summary>
            /// Bit flags combined with |; All is a separate bit, not the union of the others.
            /// </summary>
            WallsideOnly = 1 << 0, //wall side only
            DoorOnly = 1 << 1, //door only
            OpeningOnly = 1 << 2,

            All = 1 << 3,
        }
        ;

        /// <summary>
        /// define the detection type
        /// </summary>
        public enum DetectorType
        { None, SphereCast, OverlapSphere }

        /// <summary>
        /// Defaults to None, for which CollideCheck records nothing.
        /// </summary>
        internal DetectorType detectorType;

        internal DetectorCoverage detectorCoverage = DetectorCoverage.All;

        /// <summary>
        /// True when every bit of the query is set, or when the query is All; for the door detector
        /// (2 | 4 = 6), OpeningOnly gives 6 &amp; 4 = 4, true, while WallsideOnly gives 6 &amp; 1 =
        /// 0, false.
        /// </summary>
        internal bool IsDetectorCoverageInclude(DetectorCoverage coverage) { return ((detectorCoverage & coverage) == coverage || coverage == DetectorCoverage.All); }

        ArchRoom _currentRoom;

        /// <summary>
        /// Filled by CollideCheck; the point lists receive hit points only in the SphereCast path.
        /// </summary>
        internal List<WallSide> collidedWallSide = new List<WallSide>();
        internal List<Door> collidedDoors = new List<Door>();


        internal List<Vector3> collidedWallSidePoints = new List<Vector3>();
        internal List<Vector3> collidedDoorsPoints = new List<Vector3>();

        /// <summary>
        /// Counts are cached at the end of CollideCheck; the properties below report 0 for any type
        /// other than SphereCast.
        /// </summary>
        int _wallSideCount;
        public int _wallSidePointsCount
        {
            get
            {
                if (detectorType != DetectorType.SphereCast)
                    return 0;
                return _wallSideCount;
            }
        }

        int _doorCount;
        public int _doorPointsCount
        {
            get
            {
                if (detectorType != DetectorType.SphereCast)
                    return 0;
                return _doorCount;
            }
        }

        internal bool HasCollidedWallSidePoint(int index)
        {
            int length = _wallSidePointsCount;
            // Valid indices run from 0 to count - 1; anything else, or a count of 0, returns
            // false.
            if (length == 0 || index < 0 || index > length - 1)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the zero vector when the index is rejected.
        /// </summary>
        internal Vector3 GetCollidedWallSidePoint(int index)
        {
            if (!HasCollidedWallSidePoint(index))
                return Vector3.zero;

            return collidedWallSidePoints[index];
        }

        internal bool HasCollidedDoorPoint(int index)
        {
            int length = _doorPointsCount;
            if (length == 0 || index < 0 || index > length)
                return false;
            return true;
        }

        internal Vector3 GetCollidedDoorPoints(int index)
        {
            if (!HasCollidedDoorPoint(index))
                return Vector3.zero;

            return collidedDoorsPoints[index];
        }

        /// <summary>
        /// Setup some detector configs
        /// </summary>
        /// <param name="objectRadius">Size of radius, for sphere cast the result will be += from this</param>
        /// <param name="forwardMultOffset">Positive would move the detector point in forward direction, negative offset for backwards
        /// <para>Note: This is using <see cref="Physics.OverlapSphere(Vector3, float, int)"/>, where overlapSphereForwardOffset is a direction multiplier</para> </param>
        internal void Initialize(float objectRadius, float forwardMultOffset = 0)
        {
            // The object is left inactive until StartCollisionCheck switches it on.
            this.radius = objectRadius;
            this.overlapSphereForwardOffset = forwardMultOffset;
            gameObject.SetActive(false);
        }


        /// <summary>
        /// Setting the room also rebuilds roomOpenings, but only when opening coverage is included;
        /// otherwise the list stays empty.
        /// </summary>
        internal ArchRoom currentRoom
        {
            get { return _currentRoom; }
            set
            {
                _currentRoom = value;

                roomOpenings.Clear();
                _roomOpeningCount = 0;
                if (_currentRoom != null && IsDetectorCoverageInclude(DetectorCoverage.OpeningOnly))
                {
                    WallSide _seg = null;
                    // Walks the room's wall sides by passing back the previous one, starting from
                    // null, until null comes back.
                    while ((_seg = _currentRoom.ForEachWallSide(_seg)) != null)
                    {
                        List<Opening> _wallOpenings = _seg.wall.openings;
                        int wallOpeningMaxCount = _wallOpenings.Count;
                        for (int i = 0; i < wallOpeningMaxCount; i++)
                        {
                            if (!roomOpenings.Contains(_wallOpenings[i]))
                                roomOpenings.Add(_wallOpenings[i]); //only add once 
                        }
                    }
                    _roomOpeningCount = roomOpenings.Count;
                }
            }
        }


        int _roomOpeningCount;
        internal List<Opening> roomOpenings = new List<Opening>();

        internal Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        internal Vector3 eulerAngles
        {
            get { return transform.eulerAngles; }
            set { transform.eulerAngles = value; }
        }

        internal Vector3 forward
        {
            get { return transform.forward; }
        }

        /// <summary>
        /// radius sizes the sphere in both modes, overlapSphereForwardOffset moves the overlap
        /// centre along forward, and sphereCastMaxDist is the sweep length.
        /// </summary>
        internal float radius;
        internal float overlapSphereForwardOffset;
        internal float sphereCastMaxDist;

        /// <summary>
        /// Start the sphere cast hit detection
        /// </summary>
        /// <param name="room">Detector position will be constrained inside this room</param>
        internal void StartCollisionCheck(ArchRoom room, Vector3 pos, Vector3 eAngle)
        {
            // Activated first, then the room is set before CollideCheck because the collision
            // filters compare against _currentRoom.
            gameObject.SetActive(true);

            currentRoom = room;
            position = pos;
            // Pitch and roll are dropped so forward, and with it the cast or offset, stays
            // horizontal.
            eAngle.x = 0;
            eAngle.z = 0;
            eulerAngles = eAngle;
            CollideCheck();
        }

        #region Detection
        void CollideCheck()
        {
            // Results from the previous check are cleared every time.
            ClearCollidedObjects();

            switch (detectorType)
            {
                case DetectorType.SphereCast:
                    // Sweeps along forward with no layer mask; every hit is offered to both the
                    // door and wall side filters, which check coverage themselves.
                    RaycastHit[] hits = Physics.SphereCastAll(position, radius, forward, sphereCastMaxDist);
                    foreach (var hit in hits)
                    {
                        EvaluateCollisionDoor(hit);
                        EvaluateCollisionWallSide(hit);
                    }
                    break;
                case DetectorType.OverlapSphere:
                    // The overlap variant has no hit points, so only the wall side and door lists
                    // fill, and both filters apply whatever the coverage.
                    Collider[] colliders = Physics.OverlapSphere(position + forward * overlapSphereForwardOffset, radius);
                    foreach (Collider col in colliders)
                    {
                        EvaluateCollisionDoor(col);
                        EvaluateCollisionWallSide(col);
                    }
                    break;
            }

            // Cached so the point accessors can bound their indices.
            _wallSideCount = collidedWallSide.Count;
            _doorCount = collidedDoors.Count;
        }

        void ClearCollidedObjects()
        {
            collidedWallSide.Clear();
            collidedWallSidePoints.Clear();
            collidedDoors.Clear();
            collidedDoorsPoints.Clear();

            _wallSideCount = 0;
            _doorCount = 0;
        }

        void EvaluateCollisionDoor(RaycastHit hit)
        {
            if (!IsDetectorCoverageInclude(DetectorCoverage.DoorOnly))
                return;
            Collider other = hit.collider;
            // A hit point is stored only when the door was newly accepted.
            if (EvaluateCollisionDoor(other))
            {
                collidedDoorsPoints.Add(hit.point);
            }
        }

        bool EvaluateCollisionDoor(Collider collider)
        {
            // Doors are recognised by the Door tag plus a Door component; a door already listed is
            // rejected.
            if (collider.gameObject.CompareTag("Door"))
            {
                Door door = collider.GetComponent<Door>();

                if (door == null || collidedDoors.Contains(door))
                    return false;

                WallSide _seg = null;
                // Every side of the opening's wall must be interior and belong to the current
                // room, otherwise the door is rejected.
                while ((_seg = door.opening.wall.ForEachWallSide(_seg)) != null)
                {
                    if (!_seg.IsInterior() || _seg.room != _currentRoom)
                        return false;
                }

                collidedDoors.Add(door);
                return true;
            }
            return false;
        }

        void EvaluateCollisionWallSide(RaycastHit hit)
        {
            if (!IsDetectorCoverageInclude(DetectorCoverage.WallsideOnly))
                return;
            Collider other = hit.collider;
            if (EvaluateCollisionWallSide(other))
            {
                Debug.Log(other + " " + hit.point);
                collidedWallSidePoints.Add(hit.point);
            }
        }

        bool EvaluateCollisionWallSide(Collider collider)
        {
            // A door collider stands in for its wall: each interior side of that wall in the
            // current room not yet listed is added, and true means at least one was.
            if (collider.gameObject.CompareTag("Door"))
            {
                Door door = collider.GetComponent<Door>();
                if (door == null || door.opening == null || door.opening.wall == null)
                    return false;

                bool result = false;

                Wall wall = door.opening.wall;
                WallSide _seg = null;
                while ((_seg = wall.ForEachWallSide(_seg)) != null)
                {
                    if (_seg == null || _seg.gameObject == null)
                        continue;

                    if (_seg.IsInterior() && _seg.room == _currentRoom && !collidedWallSide.Contains(_seg))
                    {
                        collidedWallSide.Add(_seg);
                        result = true;
                    }
                }
                return result;
            }
            else if (collider.gameObject.CompareTag("WallSide"))
            {
                // Otherwise a WallSide-tagged collider counts if its side is interior, in the
                // current room and not already listed.
                WallSide wallSide = collider.gameObject.GetComponent<WallSide>();
                if (collidedWallSide.Contains(wallSide))
                    return false;

                if (wallSide.IsInterior() && wallSide.room == _currentRoom)
                {
                    collidedWallSide.Add(wallSide);
                    return true;
                }
            }

            return false;
        }

        #endregion


    }

}
