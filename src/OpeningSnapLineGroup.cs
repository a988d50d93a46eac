/*
 * Keeps the four snap lines (top, bottom, start, end) that outline one opening, stored in a
 * dictionary keyed by side. PopulateHorizontals and PopulateVerticals build fresh lines from the
 * opening's current bounds and replace any lines already stored for those sides. The side
 * accessors index the dictionary directly, so reading a side before its axis is populated throws
 * KeyNotFoundException. AlignOpeningWithLines reads the lines back, resizes the opening to match
 * them, and then rebuilds both axes.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpeningSnapLineGroup {
    private Dictionary<Opening.SIDES, ParametricSnapLine> snapLines;

    public Opening opening { get; private set; }

    /// <summary>
    /// The same array is refilled on every read of horizontals, so a caller that keeps the array
    /// sees it change on the next read.
    /// </summary>
    ParametricSnapLine[] _horizontals = new ParametricSnapLine[2];
    public ParametricSnapLine top       { get { return snapLines[Opening.SIDES.TOP]; } }
    public ParametricSnapLine bottom    { get { return snapLines[Opening.SIDES.BOTTOM]; } }
    public ParametricSnapLine[] horizontals {
        get {
            _horizontals[0] = bottom;
            _horizontals[1] = top;
            return _horizontals;
        }
    }

    ParametricSnapLine[] _verticals = new ParametricSnapLine[2];
    public ParametricSnapLine start     { get { return snapLines[Opening.SIDES.START]; } }
    public ParametricSnapLine end       { get { return snapLines[Opening.SIDES.END]; } }
    public ParametricSnapLine[] verticals {
        get {
            _verticals[0] = start;
            _verticals[1] = end;
            return _verticals;
        }
    }

    ParametricSnapLine[] _allSnap = new ParametricSnapLine[4];
    public ParametricSnapLine[] allLines {
        get {
            _allSnap[0] = top;
            _allSnap[1] = bottom;
            _allSnap[2] = start;
            _allSnap[3] = end;
            return _allSnap;
        }
    }

    /// <summary>
    /// The group starts empty; PopulateBothAxis or the per-axis populate methods must run before
    /// any side accessor is used.
    /// </summary>
    public OpeningSnapLineGroup(Opening opening) {
        this.opening = opening;
        snapLines = new Dictionary<Opening.SIDES, ParametricSnapLine>();
    }

    /// <summary>
    /// ContainsValue uses default equality, and ParametricSnapLine overrides no Equals, so this
    /// matches only the exact line instances stored here, not copies made by Duplicate.
    /// </summary>
    public bool IsLineOnGroup(ParametricSnapLine line) {
        return snapLines.ContainsValue(line);
    }

    public void PopulateBothAxis() {
        PopulateVerticals();
        PopulateHorizontals();
    }

    public void PopulateHorizontals() {
        var lines = ParametricSnapLine.CreateHorizontalLines(opening);
        // CreateHorizontalLines puts bottom at index 0 and top at index 1, so the indices here are
        // swapped on purpose.
        AddLine(Opening.SIDES.TOP, lines[1]);
        AddLine(Opening.SIDES.BOTTOM, lines[0]);
    }

    public void PopulateVerticals() {
        var lines = ParametricSnapLine.CreateVerticalLines(opening);
        AddLine(Opening.SIDES.START, lines[0]);
        AddLine(Opening.SIDES.END, lines[1]);
    }

    public void AlignOpeningWithLines() {
        var startDist = snapLines[Opening.SIDES.START].start.x;
        var endDist = snapLines[Opening.SIDES.END].start.x;
        var topDist = snapLines[Opening.SIDES.TOP].start.y;
        var bottomDist = snapLines[Opening.SIDES.BOTTOM].start.y;

        // A pair of lines closer together than minimumSize is ignored and the opening keeps its
        // own bounds on that axis; for example, start 1.00 and end 1.05 with minimumSize 0.1 keep
        // startDist and endDist.
        if (Mathf.Abs(startDist - endDist) < opening.minimumSize) {
            startDist = opening.startDist;
            endDist = opening.endDist;
        }

        if (Mathf.Abs(topDist - bottomDist) < opening.minimumSize) {
            topDist = opening.top;
            bottomDist = opening.bottom;
        }
        
        OpeningHandler.ResizeOpening(opening, startDist, endDist, topDist, bottomDist, Vector3.zero, 0, false);
        // The lines are rebuilt so they match the bounds the opening has after the resize.
        PopulateBothAxis();
    }

    /// <summary>
    /// Adds the line, or overwrites the one already stored for that side.
    /// </summary>
    void AddLine(Opening.SIDES side, ParametricSnapLine line) {
        if (!snapLines.ContainsKey(side)) {
            snapLines.Add(side, line);
        }
        else {
            snapLines[side] = line;
        }
    }
}
