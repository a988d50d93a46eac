/*
 * Draws 3D measurement lines with Vectrosity and adds screen-space text labels that show each
 * line's length in the current unit. Dimension3D keeps a list of LineData entries, each pairing a
 * VectorLine with its endpoints, cached midpoint and length, and an optional label object.
 * DrawDimensionLine creates a new entry, or, when updateOnly is set, first tries to reuse the
 * first entry with the same LinePosition. Labels are made separately by ShowDimensionLabels once
 * lines exist, and they are placed by projecting each midpoint through the dimension camera. The
 * destroy methods remove labels, lines and the root object, then hide the shared panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vectrosity;

public class Dimension3D
{
    #region Line3D

    /// <summary>
    /// One measured segment. Its line is null until DrawDimensionLine assigns it, and go and text
    /// stay null until CreateDimensionLabel runs, so the constructor's SetLinePoints call only
    /// computes values.
    /// </summary>
    public class LineData {
        public GameObject go;
        public TMPro.TextMeshProUGUI text;
        public Vector3 startPt;
        public Vector3 endPt;
        public Vector3 centerPt;
        public VectorLine line;
        public LinePosition linePos;
        public float length;
        static Vector3 DEFAULT_LABEL_SCALE = Vector3.one;

        /// <summary>
        /// Resolved once, when the object is created, and used only for unit conversion and the
        /// unit suffix in the label.
        /// </summary>
        private UnitConversionController _mcInstance = MonoSingleton<UnitConversionController>.Instance;

        public LineData(Vector3 _startPt, Vector3 _endPt, LinePosition _linePos) {
            SetLinePoints(_startPt, _endPt);
            linePos = _linePos;
        }
        /// <summary>
        /// Start (0,0,0) and end (2,0,0) give center (1,0,0) and length 2. This writes indices 0
        /// and 1 of the existing points3, so the line must already hold at least two points.
        /// </summary>
        public void SetLinePoints(Vector3 _startPt, Vector3 _endPt) {
            startPt = _startPt;
            endPt = _endPt;
            centerPt = (startPt + endPt) / 2.0f;
            length = (endPt - startPt).magnitude;
            if (line != null) {
                line.points3[0] = startPt;
                line.points3[1] = endPt;
                UpdateDimensionLabel();
            }
        }
        /// <summary>
        /// Center and length still come only from start and end, so a label on a multi-point line
        /// shows the straight distance between start and end. pts replaces the whole point list.
        /// </summary>
        public void SetLinePoints(Vector3 _startPt, Vector3 _endPt, List<Vector3> pts) {
            startPt = _startPt;
            endPt = _endPt;
            centerPt = (startPt + endPt) / 2.0f;
            length = (endPt - startPt).magnitude;
            if (line != null) {
                line.points3 = pts;
                UpdateDimensionLabel();
            }
        }
        /// <summary>
        /// Projects through camDimension, which is a different camera from the one passed to the
        /// Dimension3D constructor.
        /// </summary>
        public Vector3 GetCenterPtInScreenPt() {
            return CameraController.self.camDimension.WorldToScreenPoint(centerPt);
        }
        /// <summary>
        /// Searches inactive children too, because of the true argument. If no descendant name
        /// contains "TMPro", Find returns null and the next call throws.
        /// </summary>
        public void CreateDimensionLabel() {
            var mcInstance = CameraController.self;
            GameObject _go = MonoBehaviour.Instantiate(mcInstance.prefabDimensionLabel);
            _go.transform.SetParent(mcInstance.dimensionsPanel.transform);
            go = _go;
            go.layer = LayerMask.NameToLayer("Dimension");
            go.tag = "Dimension";

            List<Transform> allTransforms = new List<Transform>();

            allTransforms = go.GetComponentsInChildren<Transform>(true).ToList();
            text = allTransforms.Find(x => x.name.Contains("TMPro")).GetComponentInChildren<TMPro.TextMeshProUGUI>();
            text.gameObject.SetActive(true);
            var _image = go.GetComponentInChildren<UnityEngine.UI.Image>();
            if (_image != null)
            {
                // With raycastTarget off, the label image is ignored by UI raycasts and does not
                // take pointer input.
                _image.raycastTarget = false;
            }
            UpdateDimensionLabel();
        }
        public void UpdateDimensionLabel() {

            // Before a label exists, text is null, so point updates change only the line geometry.
            if (text != null)
            {
                go.transform.position = GetCenterPtInScreenPt();
                // Uses the same w3dScaleFactor that scales line thickness in DrawDimensionLine.
                go.transform.localScale = DEFAULT_LABEL_SCALE * CameraController.self.w3dScaleFactor;
                // The length is converted to the current unit, shown as a decimal, and followed by
                // the unit string.
                text.text = ScalarConversion.ShowAsDecimal(_mcInstance.GetConvertedValue(length)) + _mcInstance.GetCurrentUnit();
            }
        }
    }
    #endregion

    #region Const Definition

    public const string LINE_TEX_PATH = "Dimensions/DimensionMiddleLine_Glow";
    public const string FRONT_TEX_PATH = "Dimensions/DimensionStartLine_Glow";
    public const string BACK_TEX_PATH = "Dimensions/DimensionEndLine";
    public const string ARROW_LINE_TEX_PATH = "Dimensions/arrowMiddleLine2";
    public const string ARROW_FRONT_TEX_PATH = "Dimensions/arrowStart";
    public const string ARROW_BACK_TEX_PATH = "Dimensions/arrowStart";

    #endregion

    #region Public Variables

    public GameObject go;
    /// <summary>
    /// When true, DrawDimensionLine first tries to update an existing entry with the same
    /// LinePosition before creating a new one.
    /// </summary>
    public bool updateOnly = false;

    #endregion

    #region Private Variables

    Camera _camera = null;
    List<LineData> _lineMeasurements = null;
    public List<LineData> lineMeasurements {
        get { 
            return _lineMeasurements;
        }
    }

    /// <summary>
    /// Acts as the lookup key for updates. Only the first entry with a given position is ever
    /// updated, and duplicates can build up while updateOnly is false.
    /// </summary>
    public enum LinePosition {
        Left, Right, Top, Bottom, Horizontal, Vertical, Distance1, Distance2
    }

    #endregion

    #region Constructor

    /// <summary>
    /// With a camera, copies the main camera's field of view and makes it Vectrosity's 3D camera.
    /// Without one, Vectrosity's current camera is left alone and SetDimensionCamera3D does
    /// nothing.
    /// </summary>
    public Dimension3D(Camera cam = null) {
        this.go = new GameObject("DimensionLines");
        go.layer = LayerMask.NameToLayer("Dimension");
        this._lineMeasurements = new List<LineData>();
        if (cam != null) {
            this._camera = cam;
            this._camera.fieldOfView = CameraController.self.mCamera.fieldOfView;
            VectorLine.SetCamera3D(this._camera);
        }
        updateOnly = false;
    }

    #endregion

    #region Public Methods

    public void DrawDimensionLine(LinePosition linePos, Vector3 startPt, Vector3 endPt, Texture tex, string endCaps, float thickness = 20.0f)
    {
        // If no entry matches, control falls through and a new line is created even in update
        // mode.
        if (updateOnly) {
            if (UpdateLineMeasurement(linePos, startPt, endPt))
            {
                return;
            }
        }
        SetDimensionCamera3D();
        var lineData = new LineData(startPt, endPt, linePos);
        List<Vector3> pts = new List<Vector3>() { lineData.startPt, lineData.endPt };
        // Thickness is scaled by w3dScaleFactor, so the default 20 at a factor of 0.5 draws 10
        // wide.
        var vectrosityLine = new VectorLine("Line", pts, thickness * CameraController.self.w3dScaleFactor);
        lineData.line = vectrosityLine;
        if (endCaps != null) {
            vectrosityLine.endCap = endCaps;
        }
        if (tex != null) {
            vectrosityLine.texture = tex;
        }
        vectrosityLine.layer = LayerMask.NameToLayer("Dimension");
        vectrosityLine.color = Color.white;
        vectrosityLine.Draw3D();
        _lineMeasurements.Add(lineData);
    }
    public void DrawDimensionLine(LinePosition linePos, Vector3 startPt, Vector3 endPt, List<Vector3> pts, Texture tex, string endCaps, bool isWeld, float thickness = 20.0f) {
        if (updateOnly) {
            if (UpdateLineMeasurement(linePos, startPt, endPt, pts))
            {
                return;
            }
        }
        SetDimensionCamera3D();
        var lineData = new LineData(startPt, endPt, linePos);
        // Created as a continuous line with welded joins, using the caller's pts rather than just
        // start and end.
        var vectrosityLine = new VectorLine("Line", pts, thickness * CameraController.self.w3dScaleFactor, LineType.Continuous, Joins.Weld);
        lineData.line = vectrosityLine;
        if (endCaps != null) {
            vectrosityLine.endCap = endCaps;
        }
        if (tex != null) {
            vectrosityLine.texture = tex;
        }
        if (isWeld) {
            vectrosityLine.joins = Joins.Weld;
        }
        vectrosityLine.layer = LayerMask.NameToLayer("Dimension");
        vectrosityLine.color = Color.white;
        vectrosityLine.Draw3D();
        _lineMeasurements.Add(lineData);
    }
    /// <summary>
    /// Reparents every line's rectTransform. An entry whose line is null would throw here.
    /// </summary>
    public void SetLinesParent(Transform _transform) {
        foreach (var _line in _lineMeasurements) {
            _line.line.rectTransform.SetParent(_transform);
        }
    }

    /// <summary>
    /// Vectrosity's 3D camera is global, so it is reset before each draw. This keeps these lines on
    /// this instance's camera even if another caller set a different one.
    /// </summary>
    void SetDimensionCamera3D() {
        if (_camera != null) {
            if (VectorLine.Camera3D != _camera) {
                VectorLine.SetCamera3D(_camera);
            }
        }
    }

    /// <summary>
    /// Returns true after moving and redrawing the first matching entry, or false so the caller can
    /// create one.
    /// </summary>
    public bool UpdateLineMeasurement(LinePosition linePos, Vector3 startPt, Vector3 endPt) {
        SetDimensionCamera3D();
        foreach (var line in _lineMeasurements) {
            if (line != null && line.line != null) {
                if (line.linePos == linePos) {
                    line.SetLinePoints(startPt, endPt);
                    line.line.Draw3D();
                    return true;
                }
            }
        }
        return false;
    }

    public bool UpdateLineMeasurement(LinePosition linePos, Vector3 startPt, Vector3 endPt, List<Vector3> pts) 
    {
        SetDimensionCamera3D();
        foreach (var line in _lineMeasurements) {
            if (line != null && line.line != null) {
                if (line.linePos == linePos) {
                    line.SetLinePoints(startPt, endPt, pts);
                    line.line.Draw3D();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Redraws every line without changing its points, for example after the view changes.
    /// </summary>
    public void UpdateLineMeasurements() {
        SetDimensionCamera3D();
        foreach (var line in _lineMeasurements) {
            if (line != null && line.line != null) {
                line.line.Draw3D();
            }
        }
    }

    public void UpdateDimensionLabels() {
        if (_lineMeasurements != null) {
            foreach (var line in _lineMeasurements) {
                if (line != null && line.go != null) {
                    line.UpdateDimensionLabel();
                }
            }
        }
    }

    /// <summary>
    /// Each call makes new labels for every entry and replaces their go and text references.
    /// Earlier label objects stay under the panel until DestroyDimensions clears it.
    /// </summary>
    public void ShowDimensionLabels() {
        CameraController.self.dimensionsPanel.SetActive(true);
        foreach (var line in _lineMeasurements) {
            line.CreateDimensionLabel();
        }
    }

    public void DestroyDimensions() {
        var _cameraController = CameraController.self;
        // Destroys every panel child except the edit view, if one exists, so that view survives.
        foreach (var transform in _cameraController.dimensionsPanel.transform) {
            if (_cameraController.dimensionEditHandler.dimensionEditView == null) {
                MonoBehaviour.Destroy(((Transform)transform).gameObject);
            } else  if ((Transform)transform != _cameraController.dimensionEditHandler.dimensionEditView.transform) {
                MonoBehaviour.Destroy(((Transform)transform).gameObject);
            }
        }
        // Removes the root object and then each line and label, and after that hides the edit
        // handler and the panel.
        MonoBehaviour.Destroy(go);
        DestroyDimensionLines();

        _cameraController.dimensionEditHandler.Hide();
        CameraController.self.dimensionsPanel.SetActive(false);
    }
    /// <summary>
    /// Destroys each entry's line and label object but leaves the entries in the list.
    /// </summary>
    public void DestroyDimensionLines() {
        if (_lineMeasurements != null) {
            foreach (var line in _lineMeasurements) {
                VectorLine.Destroy(ref line.line);
                MonoBehaviour.Destroy(line.go);
            }
            CameraController.self.dimensionsPanel.SetActive(false);
        }
    }

    #endregion
}
