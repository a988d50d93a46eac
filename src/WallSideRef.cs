/*
 * Keeps a reference to one side of a wall as the wall vector that owns it plus a kind: the
 * vector's own side, or the cap side just before or after it in the room loop. Set(WallSide)
 * derives this pair from a side, and Get resolves it back, returning null once the links no longer
 * match. The pair packs into one index within the wall, which Write and Read store as an object
 * reference and a byte.
 */
using UnityEngine;

public class WallSideRef
{
    public WallVec wallVec;
    public SideRefType type;

    public WallSideRef(WallVec _wallVec = null, SideRefType _type = SideRefType.Side)
    {
        Set(_wallVec, _type);
    }

    public WallSideRef(WallSide wallSide)
    {
        Set(wallSide);
    }

    public void Set(WallVec _wallVec, SideRefType _type)
    {
        wallVec = _wallVec;
        type = _type;
    }

    public bool Set(WallSide wallSide)
    {
        // Cleared first, so a failed lookup leaves the reference empty rather than stale.
        wallVec = null;
        type = SideRefType.Side;

        if (wallSide == null) {
            return false;
        }

        WallVec _wallVec = wallSide.GetWallVec();
        if (_wallVec == null) {
            return false;
        }

        // A cap is accepted only when one of its room neighbours is the vector's own side.
        if (wallSide.isCap)
        {
            //end cap
            if (wallSide.prevInRoom == _wallVec.wallSide) {
                type = SideRefType.EndCap;
            }
            //start cap
            else if (wallSide.nextInRoom == _wallVec.wallSide) {
                type = SideRefType.StartCap;
            }
            //unknown
            else {
                return false;
            }
        }
        else
        {
            //normal side
            if (wallSide == _wallVec.wallSide) {
                type = SideRefType.Side;
            }
            //unknown
            else {
                return false;
            }
        }

        wallVec = _wallVec;
        return true;
    }

    public WallSide Get()
    {
        if (wallVec == null || wallVec.wallSide == null) {
            return null;
        }

        if (type == SideRefType.Side)
        {
            return wallVec.wallSide;
        }
        else if (type == SideRefType.StartCap)
        {
            WallSide ws = wallVec.wallSide.prevInRoom;
            // Besides being a cap of the same wall, a start cap must follow nothing or a side of
            // another wall.
            if (ws != null && ws.isCap && ws.wall == wallVec.wall && (ws.prevInRoom == null || ws.prevInRoom.wall != wallVec.wall)) {
                return ws;
            }
        }
        else if (type == SideRefType.EndCap)
        {
            WallSide ws = wallVec.wallSide.nextInRoom;
            if (ws != null && ws.isCap && ws.wall == wallVec.wall) {
                return ws;
            }
        }

        return null;
    }

    public int GetIndexWithinWall()
    {
        if (wallVec == null) {
            return -1;
        }

        // The kind's value, plus 3 for the vector whose sideIndex is 1; kind value 1 on that
        // vector gives 4.
        int index = (int)type;
        if (wallVec.sideIndex == 1) {
            index += 3;
        }
        return index;
    }

    public bool SetByIndexWithinWall(Wall wall, int index)
    {
        if (wall == null || index < 0) {
            wallVec = null;
            return false;
        }

        wallVec = wall.wallVecs[0];
        // Reverses GetIndexWithinWall: index 4 selects wallVecs[1] and kind value 1.
        if (index >= 3) {
            wallVec = wall.wallVecs[1];
            index -= 3;
        }

        type = (SideRefType)index;
        return true;
    }

    public void Write(ApexFormat io)
    {
        GameObject go = null;
        if (wallVec != null && wallVec.wall != null) {
            go = wallVec.wall.gameObject;
        }

        io.WriteObjectRef(go);
        if (go != null) {
            // Read takes this byte only when ReadObjectRef reports an object, so it is written
            // only alongside one.
            io.WriteByte((byte)GetIndexWithinWall());
        }
    }

    public void Read(ApexFormat io)
    {
        GameObject go;
        Wall wall = null;

        // Stays -1 when no reference is read; then, or when the object has no Wall,
        // SetByIndexWithinWall clears wallVec.
        int sideIndex = -1;
        if (io.ReadObjectRef(out go, null, null, false)) {
            sideIndex = io.ReadByte("Index of WallSide within Wall");
        }

        if (go != null) {
            wall = go.GetComponent<Wall>();
        }

        SetByIndexWithinWall(wall, sideIndex);
    }
}
