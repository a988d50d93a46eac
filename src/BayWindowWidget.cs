/*
 * Shows a sphere handle at a bay window's middle panel and turns screen points passed to
 * ApplyDepthOffset into bay depth changes. The single instance is made on first access. ShowOn and
 * Hide switch it between windows, and LateUpdate keeps the handle placed after each frame's
 * updates.
 */
using UnityEngine;

/// <summary>
/// Widgets for Bay Window to adjust sizes
/// </summary>
public class BayWindowWidget : MonoBehaviour
{
    #region Singleton
    static BayWindowWidget _instance = null;
    public static BayWindowWidget instance
    {
        get
        {
            if (_instance == null)
            {
                var bw = new GameObject("BayWidget");
                _instance = bw.AddComponent<BayWindowWidget>();
            }

            return _instance;
        }
    }
    #endregion

    public GameObject depthWidget { get; private set; }

    public Window window { get; private set; }
    public BayWindow3DBuilder bayWindow => window.bayWindow;

    Vector3? prevPos = null; // cache previous position
    Vector3 newPos;

    void Update()
    {

    }

    void EvaluateSelection()
    {
        var cam = CameraController.self;
        // Selecting the handle itself keeps the current window, so dragging the handle does not
        // hide it.
        if (IsDepthWidget(cam.selectedObj))
            return;

        var newWindow = GetWindow(CameraController.GetMainObject(cam.selectedObj));
        if (newWindow != null)
        {
            instance.ShowOn(newWindow);
        }

        // A window without a bay is first shown and then hidden, which leaves no window attached.
        if (newWindow == null || newWindow.bayWindow == null)
        {
            instance.Hide();
        }
    }

    public void ApplyDepthOffset(Vector3 pixel)
    {
        if (window == null || bayWindow == null)
            return;

        var ray = CameraController.self.cam.ScreenPointToRay(pixel);
        if (Utils.PlaneIsectLine(out newPos, Vector3.up, 0, ray.origin, ray.direction))
        {
            // The first hit only records a start point. Depth changes begin with the next call and
            // stay relative to the last point until Hide clears it.
            if (!prevPos.HasValue)
            {
                prevPos = newPos;
                return;
            }

            var diffVec = newPos - prevPos.Value;
            var normal = bayWindow.normal;
            // Only horizontal motion counts: the drag is projected onto the bay normal and signed
            // by its direction. For example, normal (1,0,0) with drag (0.3,0,0.4) adds 0.3 to
            // depth, and a drag of (-0.3,0,0) subtracts 0.3.
            normal.y = diffVec.y = 0;
            var signPositive = Vector3.Dot(normal, diffVec);
            diffVec = Vector3.Project(diffVec, normal);
            bayWindow.depth += diffVec.magnitude * Mathf.Sign(signPositive);

            window.Create();
            UpdateWidgetPosition();

            prevPos = newPos;
        }
    }

    void ShowOn(Window window)
    {
        if (depthWidget == null)
        {
            var parent = GameObject.Find("Widgets");
            depthWidget = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            depthWidget.transform.SetParent(parent.transform);
        }

        depthWidget.gameObject.SetActive(true);
        this.window = window;
    }

    /// <summary>
    /// hide current widget
    /// </summary>
    void Hide()
    {
        if (depthWidget == null)
            return;

        prevPos = null; // clear depth data cache
        window = null;
        depthWidget.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (window == null || bayWindow == null)
            return;

        UpdateWidgetPosition();
    }

    void UpdateWidgetPosition()
    {
        var pos = bayWindow.midPanel.line.GetPoint(0.5f);
        // The handle sits at the middle panel's midpoint but at the window's own height.
        pos.y = window.transform.position.y;
        depthWidget.transform.position = pos;
    }

    public bool IsDepthWidget(GameObject go)
    {
        return go != null && go == depthWidget;
    }

    Window GetWindow(GameObject obj)
    {
        if (obj == null)
            return null;

        return obj.GetComponent<Window>();
    }
}
