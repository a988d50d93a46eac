/*
 * Classifies each edge of a rectangle against the matching edge of another rectangle. An edge is
 * ON when the two edges are almost equal, IN when it lies on the inner side of the other
 * rectangle's edge, and OUT otherwise. GetResizableSide turns the four states into flags that are
 * true for every side that is not OUT.
 */
using UnityEngine;

public class RectSide {
	private Rect rect;

	public class SideResult {
		public bool left, right, top, bottom;
	}

	/// <summary>
	/// For example, with child.xMin 2 and container.xMin 1 the left edge is IN, and with child.xMin
	/// 0.5 it is OUT, so left is false.
	/// </summary>
	public static SideResult GetResizableSide(Rect child, Rect container) {
		var childContainer = new RectSide(child);
		var result = new SideResult ();
		result.left = childContainer.GetLeftContainState (container) != State.OUT;
		result.right = childContainer.GetRightContainState (container) != State.OUT;
		result.top = childContainer.GetTopContainState (container) != State.OUT;
		result.bottom = childContainer.GetBottomContainState (container) != State.OUT;
		return result;
	}

	public RectSide(Rect _rect) {
		rect = _rect;
	}

	public enum State {
		IN, ON, OUT
	}

	public State GetLeftContainState(Rect other) {
		float otherLeft = other.xMin;
		float rectLeft = this.rect.xMin;
        // Equality is tested first, so an edge within tolerance counts as ON even if it lies
        // slightly outside.
        if (!Utils.AlmostEqual(otherLeft, rectLeft)) { // only check outs if not on
            if (rectLeft >= otherLeft)
                return State.IN;
            return State.OUT;
        }
        return State.ON;
	}

	public State GetRightContainState(Rect other) {
		float otherRight = other.xMax;
		float rectRight = this.rect.xMax;
        
        if (!Utils.AlmostEqual(otherRight, rectRight)) { // only check outs if not on
            if (rectRight <= otherRight)
                return State.IN;
            return State.OUT;
        }
        return State.ON;
	}

	public State GetTopContainState(Rect other) {
		float otherTop = other.yMax;
		float rectTop = this.rect.yMax;
        
        if (!Utils.AlmostEqual(otherTop, rectTop)) { // only check outs if not on
            if (rectTop <= otherTop)
                return State.IN;
            return State.OUT;
        }
        return State.ON;
	}

	public State GetBottomContainState(Rect other) {
		float otherBottom = other.yMin;
		float rectBottom = this.rect.yMin;
        if (!Utils.AlmostEqual(otherBottom, rectBottom)) { // only check outs if not on
            if (rectBottom >= otherBottom)
                return State.IN;
            return State.OUT;
        }
        return State.ON;
	}
	
	/// <summary>
	/// Rect is a struct, so this changes only this object's copy of the rectangle.
	/// </summary>
	public void MoveRight(float delta) {
		rect.xMax += delta;
	}
}
