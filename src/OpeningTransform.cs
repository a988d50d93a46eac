/*
 * Snapshots an opening's wall and four edges so a later snapshot can classify the change as a
 * resize, a move or none, and report per-edge differences. Width, height and centres are derived
 * from the stored edges, and comparisons use a 1 mm tolerance.
 */
using UnityEngine;

public class OpeningTransform {
    private const float METER_PRECISION = 0.001f;

    public float horizontalCenter {
        get => this.start + this.width / 2;
    }
    private float width {
        get => this.end - this.start;
    }
    public float start {
        get => this.GetSide(Opening.SIDES.START);
    }
    public float end {
        get => this.GetSide(Opening.SIDES.END);
    }
    public float verticalCenter {
        get => this.bottom + this.height / 2;
    }
    private float height {
        get => this.top - this.bottom;
    }
    public float top {
        get => this.GetSide(Opening.SIDES.TOP);
    }
    public float bottom {
        get => this.GetSide(Opening.SIDES.BOTTOM);
    }

    private Wall wall;
    private float[] sides = new float[4];

    public OpeningTransform(Opening opening) {
        this.UpdateData(opening);
    }

    public void UpdateData(Opening opening) {
        this.wall = opening.wall;
        this.SetSide(Opening.SIDES.TOP, opening.top);
        this.SetSide(Opening.SIDES.END, opening.endDist);
        this.SetSide(Opening.SIDES.BOTTOM, opening.bottom);
        this.SetSide(Opening.SIDES.START, opening.startDist);
    }

    private float GetSide(Opening.SIDES sideIndex) {
        return this.sides[(int)sideIndex];
    }

    private void SetSide(Opening.SIDES sideIndex, float value) {
        this.sides[(int)sideIndex] = value;
    }

    /// <summary>
    /// A snapshot without a wall makes every comparison report no change.
    /// </summary>
    private bool IsInvalidComparison(OpeningTransform a, OpeningTransform b) {
        return a.HasMissingWall() || b.HasMissingWall();
    }
    private bool HasMissingWall() {
        return this.wall == null;
    }

    /// <summary>
    /// A resize needs both snapshots on the same non-null wall and a width or height change beyond
    /// 1 mm.
    /// </summary>
    private bool HasResize(OpeningTransform previous) {
        if (this.IsInvalidComparison(previous, this)) return false;
        if (previous.wall != this.wall) return false;
        if (!Utils.AlmostEqual(previous.width, this.width, METER_PRECISION)) {
            return true;
        }
        if (!Utils.AlmostEqual(previous.height, this.height, METER_PRECISION)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Changing walls always counts as a move, and on the same wall a resize is never also a move.
    /// For example, start/end 1 to 2 becoming 1.5 to 2.5 keeps width 1 but shifts the centre from
    /// 1.5 to 2, so it is a move.
    /// </summary>
    private bool HasMove(OpeningTransform previous) {
        if (this.IsInvalidComparison(previous, this)) return false;
        if (previous.wall != this.wall) return true;
        if (this.HasResize(previous)) return false;
        //  should be faster to compare height/width 
        //  instead of just relocate
        if (!Utils.AlmostEqual(previous.verticalCenter, this.verticalCenter, METER_PRECISION) ||
            !Utils.AlmostEqual(previous.horizontalCenter, this.horizontalCenter, METER_PRECISION)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resize takes precedence over move.
    /// </summary>
    public OpeningTransform.RESULT GetTransformState(OpeningTransform previous) {
        if (this.HasResize(previous)) return OpeningTransform.RESULT.RESIZE;
        if (this.HasMove(previous)) return OpeningTransform.RESULT.MOVED;

        return OpeningTransform.RESULT.NO_CHANGE;
    }

    /// <summary>
    /// Current minus previous for each edge, computed whatever the walls.
    /// </summary>
    public OpeningTransform.SideChanges GetSideDiffs(OpeningTransform previous) {
        return new OpeningTransform.SideChanges {
            top = this.top - previous.top,
            bottom = this.bottom - previous.bottom,
            start = this.start - previous.start,
            end = this.end - previous.end,
        };
    }

    public enum RESULT : int {
        NO_CHANGE,
        MOVED,
        RESIZE,
    }

    public struct SideChanges {
        public float top;
        public float bottom;
        public float start;
        public float end;
    }
}
