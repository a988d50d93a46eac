/*
 * Snaps an opening to the lines of other openings while it is moved or resized, and draws the
 * guide lines for it. InitializeSnap must run first: it gathers the opening's wall and the walls
 * at both of its joints, then collects candidate lines from the other openings on those walls. The
 * Try*Snap methods compare the opening's own lines with those candidates and, when a pair is close
 * and aligned, move the opening and keep the pair in the four snap properties. DrawLines then
 * reads those properties to pick highlight colours, and EndTouchDraw releases the drawn lines.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Vectrosity;

public class SnapOpening {
	public ParametricSnapLine horizontalSnap{ get{return _horizontalSnap;} }
	public ParametricSnapLine horizontalSide{ get{return _horizontalSide;} }
	public ParametricSnapLine verticalSnap{ get{return _verticalSnap;} }
	public ParametricSnapLine verticalSide{ get{return _verticalSide;} }

	/// <summary>
	/// The opening's wall plus every wall at its start and end joints. It is built from a set, so
	/// each wall appears once.
	/// </summary>
	private Wall[] walls;
	/// <summary>
	/// key is the horizontal_y_key, and all the drawn lines have the same key
	/// </summary>
	private Dictionary<Wall, HashSet<float>> alignedHorizontals;

	/// <summary>
	/// X keys of vertical lines already queued in the current DrawLines pass. A later vertical line
	/// with the same key is skipped.
	/// </summary>
	private HashSet<float> alignedVerticals;

	private ParametricSnapLine _horizontalSnap;
	private ParametricSnapLine _horizontalSide;
	private ParametricSnapLine _verticalSnap;
	private ParametricSnapLine _verticalSide;
	
	public Opening opening{private set; get;}

	/// <summary>
	/// Horizontal candidates come from every other opening on the collected walls; vertical
	/// candidates come only from openings on this opening's own wall.
	/// </summary>
	private HashSet<ParametricSnapLine> otherHorizontals;
	private HashSet<ParametricSnapLine> otherVerticals;

	private List<ParametricSnapLine> otherWalls = new List<ParametricSnapLine>();
	private List<ParametricSnapLine> drawableLines = new List<ParametricSnapLine>();

	private LinePool linePool;
	private List<Vector3> tmpPts = new List<Vector3>();

	public SnapOpening () {
		alignedHorizontals = new Dictionary<Wall, HashSet<float>> ();
		alignedVerticals = new HashSet<float> ();
		otherVerticals = new HashSet<ParametricSnapLine> ();
		otherHorizontals = new HashSet<ParametricSnapLine> ();
		linePool = new LinePool ();
	}

	/// <summary>
	/// The stored scale direction is needed by TryScaleSnap. The four snap properties are reset to
	/// Null so that a pair from an earlier session cannot be highlighted.
	/// </summary>
	public void InitializeSnap(Opening opening, Vector2? scaleDirection = null){
		this.scaleDirection = scaleDirection;
		_horizontalSide = _horizontalSnap = _verticalSnap = _verticalSide = ParametricSnapLine.Null;
		this.opening = opening;
		var newWalls = new HashSet<Wall> ();
		opening.wall.startJoint.OnEachWallVec((vec)=>{
			newWalls.Add(vec.wall);
		});
		opening.wall.endJoint.OnEachWallVec((vec)=>{
			newWalls.Add(vec.wall);
		});
		newWalls.Add (opening.wall);
		walls = CollectionExtensions.ToArray (newWalls);
		// This must follow the assignment of walls, because PopulateComparableLines iterates over
		// them.
		PopulateComparableLines ();
	}

	public void EndTouchDraw() {
		linePool.Clear ();
	}

	static Dictionary<float, HashSet<Wall>> horizontalAlignment = new Dictionary<float, HashSet<Wall>>();

	/// <summary>
	/// vertial is drawn on all the walls
	/// horizontal is only drawn when not all walls are vertically aligned
	/// </summary>
	public void DrawLines () {
		// Every call rebuilds the pool, the lists and the key sets from scratch, so no line from
		// the previous frame survives.
		linePool.Clear ();
		otherWalls.Clear ();
		drawableLines.Clear ();

		alignedVerticals.Clear ();
		alignedHorizontals.Clear ();

		//以底线为例，先把下层wall的底线投影到这个墙面上，无论底线与其他高度相等与否，都要排除重合的底线
		//再看这个墙面上的开口中的底线，这个底线没被排除掉，而且与上面被排除的wall底线重合，那么内外就是完全对齐的状态
		//非对齐状态，只显示墙内外的开口线；对齐状态，只显像开口(左右上下外面)线的方案。
		var projectedLines = SnapLineDrawHelper.ProjectHorizontals (opening.wall, walls);
		// Projected lines go first, so they claim their keys before the walls' own lines. A later
		// line with the same key is then dropped.
		PopulateDrawableLines (projectedLines);
        //位于不同墙的开口线不需要投影
		foreach (var w in walls) {
			bool wallIsMine = (w == this.opening.wall);
			var snaplines = SnapLineDrawHelper.AssignDrawData(w);
			foreach (var line in snaplines) {
				// Horizontal lines on the opening's own wall are left out here. Vertical lines
				// from every wall, and horizontal lines from the other walls, are kept.
				if (!line.isHorizontal || !wallIsMine)
					otherWalls.Add (line);
			}
		}
		PopulateDrawableLines (otherWalls);

		foreach (var line in drawableLines) {
			DrawLine (line);
		}
	}

	//所有线要绘制，避开最近点已经计算过的线
	private void PopulateDrawableLines(IEnumerable<ParametricSnapLine> allLines){
		//每一条线进行两次判断，第一次优先条件
		//对齐的横线优先绘制，或者有竖线重合，一定要绘制
		foreach (var line in allLines) {
			// The first pass only admits lines that match the current snap pair or one of the
			// opening's own keys. These lines get the selected colour and record their keys.
			if (DontDrawLine(line))
				continue;
			bool isFree = IsFreeHorizontalLine (line);
			bool canShow = CanShowAsSnap (line);
			bool shouldDraw = false;
			if (line.isHorizontal && isFree && canShow) {
				shouldDraw = true;
				RecordHorizontalLine (line);
			}	
			if (line.isVertical && canShow) {
				shouldDraw = true;
				alignedVerticals.Add(line.verticalXKey);
			}	
			if (shouldDraw) {
				line.drawColor = UITheme.element_selected.color;
				drawableLines.Add (line);		
			}	
		}

		//第二次优先条件，管他是不是最近的，只要没有优先的竖线重合，或者优先的横线，那就绘制
		foreach (var line in allLines) {
			if (DontDrawLine(line))
				continue;
			bool needDraw = false;
			bool isHorizontalFree = IsFreeHorizontalLine (line);
			if (line.isHorizontal && isHorizontalFree) {
				needDraw = true;
				RecordHorizontalLine (line);
			}	
			// Keys recorded in the first pass block the second pass. A vertical line drawn as
			// selected at x = 3 is therefore not added again in the help colour.
			bool isVerticalFree = !alignedVerticals.Contains (line.verticalXKey);
			if (line.isVertical && isVerticalFree) {
				needDraw = true;
				alignedVerticals.Add(line.verticalXKey);
			}	
			if (needDraw) {
				line.drawColor = UITheme.help_lines.color;
				drawableLines.Add (line);	
			}	
		}
	}

	//只有对齐的线条才能show出来
	private bool CanShowAsSnap(ParametricSnapLine snapLine){
		// The check compares keys with AlmostEqual, so the line only needs to be near one of the
		// opening's own lines, not be the same line.
		var mySnap = opening.snapLines;
		if (snapLine.isHorizontal){
			if (snapLine == horizontalSnap){
				return true;
			}
			foreach (var h in mySnap.horizontals){
				if (h.horizontalYKey.AlmostEqual(snapLine.horizontalYKey)){
					return true;
				}
			}
		}
		if (snapLine.isVertical){
			if (snapLine == verticalSnap){
				return true;
			}
			foreach (var v in mySnap.verticals){
				if (v.verticalXKey.AlmostEqual(snapLine.verticalXKey)){
					return true;
				}
			}
		}
		return false;
	}

	bool IsFreeHorizontalLine(ParametricSnapLine line){
		// Keys are tracked per projected wall, so the same y key on two walls counts as two free
		// lines. The lookup is an exact float match in a HashSet.
		return ! alignedHorizontals.ContainsKey (line.projectedWall) || 
			! alignedHorizontals [line.projectedWall].Contains (line.horizontalYKey);
	}

	void RecordHorizontalLine(ParametricSnapLine line){
		// Only horizontal lines have a y key, so nothing is recorded for other lines.
		if (!line.isHorizontal) {
			Debug.LogError ("Invalid line is being recorded"); return;
		}	
		float yKey = line.horizontalYKey;
		Wall wall = line.projectedWall;

		HashSet<float> set = null;
		if (!alignedHorizontals.ContainsKey (wall)) {
			set = new HashSet<float> ();
			alignedHorizontals.Add (wall, set);
		} else {
			set = alignedHorizontals [wall];
		}

		set.Add (yKey);
	}

	/// <summary>
	/// The dictionary is static and shared by all instances. The method returns true only the first
	/// time a wall is recorded under a given y key.
	/// </summary>
	private static bool TryAddHorizontalAlignment(ParametricSnapLine line){
		float yKey = line.horizontalYKey;
		Wall wall = line.projectedWall;

		HashSet<Wall> set = null;
		if (!horizontalAlignment.ContainsKey (yKey)) {
			set = new HashSet<Wall> ();
			horizontalAlignment.Add (yKey, set);
		} else {
			set = horizontalAlignment [yKey];
		}
		if (!set.Contains (wall)) {
			set.Add (wall);
			return true;
		} else {
			return false;
		}
	}

	private bool DontDrawLine(ParametricSnapLine snapLine) {
		// Lines of the opening itself are never drawn. Lines whose nearest distance is above 1 are
		// dropped, which is the same limit GetSnappableLines uses.
		if (snapLine.opening == this.opening || snapLine.distanceToNearest > 1) {
			return true;
		}
		if (snapLine == ParametricSnapLine.Null){
			Debug.LogError("Trying to draw a null line, something could have went wrong at this point");
			return true;
		}
		return false;
	}

	static ParametricSnapLine[] scaleSnap = new ParametricSnapLine[1];

	private void DrawLine(ParametricSnapLine snapLine) {
		tmpPts.Clear ();//method reused, so clean the points
		tmpPts.Add (snapLine.drawStart);
		tmpPts.Add (snapLine.drawEnd);
		// Lines come from the pool, which is emptied by DrawLines and EndTouchDraw, so repeated
		// draws do not pile up.
		VectorLine vLine = linePool.Create ();
		vLine.layer = LayerMask.NameToLayer("Dimension");
		vLine.texture = Resources.Load<Texture2D>("Dimensions/glow");
		vLine.points3 = tmpPts;
		vLine.SetWidth (4f);
		vLine.SetColor (snapLine.drawColor);
		vLine.Draw3D ();
	}

	private void PopulateComparableLines() {
		otherVerticals.Clear ();
		otherHorizontals.Clear ();
		// no master-slave relation, better limit to selecting on the same wall
		foreach (var wall in walls){
			foreach (var opening in wall.openings){
				// Snap lines are refreshed for every opening, including this one, before the self
				// check. The opening's own lines are therefore current as well.
				opening.snapLines.PopulateBothAxis();
				if (opening == this.opening) {
					continue;
				}
				foreach (var v in opening.snapLines.verticals){
					if (v.IsOnSameWall(this.opening.wall)){
						otherVerticals.Add(v);
					}
				}
				foreach (var h in opening.snapLines.horizontals){
					otherHorizontals.Add(h);
				}
			}
		}
	}

	public void TryHorizontalMoveSnap(){
		// The opening's horizontals are rebuilt first so the comparison uses its current position.
		opening.snapLines.PopulateHorizontals();
		GetSnappableLines(out _horizontalSnap, out _horizontalSide, 
			otherHorizontals, opening.snapLines.horizontals);
		
		// Axis 1 compares the y of the two start points. After snapping, the lines are rebuilt to
		// match the opening's new position.
		if (CanLinesSnapInAxis(1, _horizontalSide, _horizontalSnap)){
			opening.SnapToHorizontalLine(_horizontalSnap, horizontalSide);
			opening.snapLines.PopulateHorizontals();
		}else{
			// On failure the pair is cleared, so DrawLines no longer treats a stale pair as the
			// active snap.
			_horizontalSnap = _horizontalSide = ParametricSnapLine.Null;
		}	
	}

	public void TryVerticalMoveSnap() {
		_verticalSnap = _verticalSide = ParametricSnapLine.Null;
		opening.snapLines.PopulateVerticals();
		GetSnappableLines(out _verticalSnap, out _verticalSide, 
			otherVerticals, opening.snapLines.verticals);
		
		if (CanLinesSnapInAxis(0, _verticalSide, _verticalSnap)){
			opening.SnapToVerticalLine(_verticalSnap, _verticalSide);
			opening.snapLines.PopulateVerticals();
		}else{
			_verticalSnap = _verticalSide = ParametricSnapLine.Null;
		}
	}

	//scale方向输入
	Vector2? scaleDirection;

	public void TryScaleSnap(){
		OpeningSnapLineGroup snapLines = opening.snapLines;
		_verticalSide = _verticalSnap = _horizontalSide = _horizontalSnap = ParametricSnapLine.Null;
		snapLines.PopulateBothAxis();
		// The pair is cleared and the lines are refreshed even when the method returns early here.
		if (scaleDirection == null) {
			Debug.LogError ("No scale direction means we don't know where the lines are being adjusted");
			return;
		}
		
		// A diagonal direction has both components non-zero, so both axes can snap in one call.
		if (Mathf.Abs (scaleDirection.Value.y) > 0) {
			// A positive y uses horizontals[1] and any other value uses horizontals[0]. At least
			// two horizontal lines must exist.
			scaleSnap [0] = scaleDirection.Value.y > 0 ? snapLines.horizontals[1] : snapLines.horizontals[0];
			GetSnappableLines (out _horizontalSnap, out _horizontalSide, otherHorizontals, scaleSnap);
			if (CanLinesSnapInAxis (1, horizontalSide, horizontalSnap)) {
				// Only the side line is moved onto the candidate at this point. The opening is
				// aligned to its lines once, after both axes are handled.
				horizontalSide.FollowEnds (horizontalSnap);
			} else {
				_horizontalSide = _horizontalSnap = ParametricSnapLine.Null;
			}
		}

		if (Mathf.Abs (scaleDirection.Value.x) > 0) {
			scaleSnap [0] = scaleDirection.Value.x > 0 ? snapLines.verticals[1] : snapLines.verticals[0];
			GetSnappableLines (out _verticalSnap, out _verticalSide, otherVerticals, scaleSnap);
			if (CanLinesSnapInAxis (0, verticalSide, verticalSnap)) {
				verticalSide.FollowEnds (verticalSnap);
			} else {
				_verticalSide = _verticalSnap = ParametricSnapLine.Null;
			}
		}

		snapLines.AlignOpeningWithLines();
	}

	//返回的这两组线，一定是依照最大吸附距离的限制，通过这个函数所有有效的值都已经设置了距离最近点。
	private static void GetSnappableLines(out ParametricSnapLine nearestOther, out ParametricSnapLine myLineSideSnapped,
		IEnumerable<ParametricSnapLine> otherLines, IEnumerable<ParametricSnapLine> myLines){
		// The distance starts at MaxValue, so the first pair within 1 wins. A tie keeps the
		// earlier pair because the test is strict. For distances 1.2, 0.5 and 0.3, the 1.2 pair is
		// skipped and the 0.3 pair is chosen.
		myLineSideSnapped = nearestOther = ParametricSnapLine.Null;
		float tmpDistance = float.MaxValue;
		foreach (var o in otherLines){
			foreach (var m in myLines){
				float d = m.GetLineDistance(o);
				if (d > 1f){
					continue;
				}
				// Every in-range candidate records its nearest distance, even when it is not the
				// winning pair.
				o.TrySetNearest(m, d);
				if (d < tmpDistance){
					nearestOther = o;
					tmpDistance = d;
					myLineSideSnapped = m;
				}
			}
		}
	}

	//当距离在一定范围内，那么返回是可以自动吸附的。
	//axis 0 vertical to horizontal
	//axis 1 horizontal
	//判断的是与snapSide是对齐的: 几何距离小于 0.2
	//前提是两个点都不是null
	private bool CanLinesSnapInAxis(int axis, ParametricSnapLine line, ParametricSnapLine other){
		// Only the start point is compared, on one axis. Start y values of 2.0 and 2.15 differ by
		// 0.15, which is less than 0.2, so they count as aligned.
		bool valid = line != ParametricSnapLine.Null && other != ParametricSnapLine.Null;
		bool aligned = Mathf.Abs(line.start[axis] - other.start[axis]) < 0.2f;
		return valid && aligned;
	}
	/// <summary>
	/// Gets the side snapped opening rect. The bordered rect of wallSide is compared with resultRect, the caculated opening rect
	/// </summary>
	/// <param name="opening">Opening.</param>
	/// <param name="wallSide">Wall side.</param>
	/// <param name="distance">Distance.</param>
	/// <param name="resizeState">Resize state.</param>
	/// <param name="resultRect">Result rect.</param>
	public void GetSideSnappedOpeningRect(Opening opening, WallSide wallSide, float distance, RectSide.SideResult resizeState, ref Rect resultRect){
		Camera mainCamera = MainSystem.shared.mCamera;
		// The bordered wall side, shrunk by the opening's borders on each edge, gives the limit
		// rect the result is snapped to.
		Rect parentResRect = OpeningHandler.GetBorderedWallside (wallSide);
		// A null wall side gives an index of -1.
		int index = wallSide != null ? wallSide.GetSideIndex () : -1;
		float left, right, bottom, top;
		opening.GetOpeningBorders (out left, out right, out bottom, out top, index);
		parentResRect.xMin += left;
		parentResRect.yMin += bottom;
		parentResRect.xMax -= right;
		parentResRect.yMax -= top;
		// Each gap between the result and the limit is scaled by the pixel factor for the given
		// distance, then converted to centimetres.
		float pixelCoe = ScalarConversion.WorldToPixel (mainCamera, distance);
		float moveLeft = (resultRect.xMin - parentResRect.xMin) * pixelCoe;
		moveLeft = ScalarConversion.PixelsToCentimeters(moveLeft);
		float moveBottom = (resultRect.yMin - parentResRect.yMin) * pixelCoe;
		moveBottom = ScalarConversion.PixelsToCentimeters(moveBottom);
		float moveRight = (parentResRect.xMax - resultRect.xMax) * pixelCoe;
		moveRight = ScalarConversion.PixelsToCentimeters(moveRight);
		float moveTop = (parentResRect.yMax - resultRect.yMax) * pixelCoe;
		moveTop = ScalarConversion.PixelsToCentimeters(moveTop);
		//limit 0.3 cm
		if (resizeState.left && moveLeft < 0.3f){
			resultRect.xMin = parentResRect.xMin;
		}if (resizeState.right && moveRight < 0.3f){
			resultRect.xMax = parentResRect.xMax;
		}if (resizeState.bottom && moveBottom < 0.3f){
			resultRect.yMin = parentResRect.yMin;
		}if (resizeState.top && moveTop < 0.3f){
			resultRect.yMax = parentResRect.yMax;
		}
	}

	public void OnDrawGizmos(Storey currentStorey){
	}
}
