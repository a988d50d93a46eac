/*
 * Keeps one scene-wide loading canvas behind static calls, with its LoadingCircleHandler child
 * doing the drawing. Initialize instantiates the canvas from Resources under a parent and
 * stretches it to fill that parent, but only when no instance exists. Every static method does
 * nothing until an instance exists. Show and Hide toggle the canvas together with the circle, and
 * when determinate progress completes, the circle's auto-hide event deactivates the canvas too.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// class to handle every loading status in non-ngui scene
/// </summary>
public class LoadingUtility : MonoBehaviour
{
    public enum LoadType
    {
        Indeterminate,
        Determinate
    }
    static LoadingUtility _instance;

    [SerializeField] LoadingCircleHandler _loadingCircleHandler;

    /// <summary>
    /// Registers unconditionally, so a canvas already placed in a scene also becomes the instance,
    /// and a later one replaces an earlier one.
    /// </summary>
    void Awake(){
        _instance = this;
        _loadingCircleHandler.onAutoHide += OnDeterminateAutomaticHide;
    }

    void OnDestroy()
    {
        _instance = null;
        _loadingCircleHandler.onAutoHide -= OnDeterminateAutomaticHide;
    }

    void OnDeterminateAutomaticHide(){
        // Hides the whole canvas, not only the circle, once determinate progress finishes.
        gameObject.SetActive(false);
    }

    public static void Initialize(Transform parent){
        if(_instance == null){
            _instance = Instantiate(Resources.Load<GameObject>("UI_v2/LoadingCanvas"), parent)
                .GetComponent<LoadingUtility>();
            _instance.transform.localScale = Vector3.one;

            RectTransform rt = _instance.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // With anchors at 0 and 1 and zero offsets, the canvas covers its parent exactly.
            rt.offsetMin =
            rt.offsetMax = Vector2.zero;
        }
    }

    public static void ShowIndeterminate(){
        if(_instance != null){
            _instance._ShowIndeterminate();
        }
    }
    void _ShowIndeterminate(){
        gameObject.SetActive(true);
        _loadingCircleHandler.ShowIndeterminate();
    }

    public static void ShowDeterminate(LoadingCircleHandler.LoadProgressValue loadProgressValueRef = null){
        if(_instance != null){
            _instance._ShowDeterminate(loadProgressValueRef);
        }
    }
    void _ShowDeterminate(LoadingCircleHandler.LoadProgressValue loadProgressValueRef){
        gameObject.SetActive(true);
        // With a null delegate, the circle only moves on values pushed through UpdateDeterminate.
        _loadingCircleHandler.ShowDeterminate(loadProgressValueRef);
    }
    public static void Hide(){
        if(_instance != null){
            _instance._Hide();
        }
    }
    // for scene with lots of query, we need to make sure the LoadingCircle is always on top of everything in order to avoid user to touch a scene that has not loaded smh
    public static void ResetToFront(){
        if(_instance == null) return;
        _instance.transform.SetAsLastSibling();
    }
    void _Hide(){
        // Deactivates the canvas and the circle; the circle's Hide also drops its progress
        // delegate.
        gameObject.SetActive(false);
        _loadingCircleHandler.Hide();
    }
    /// <summary>
    /// will clean up call back.
    /// </summary>
    public static void UpdateDeterminate(float loadProgress, bool cleanLoadProgressValueRef = true){
        if(_instance != null){
            _instance._UpdateDeterminate(loadProgress, cleanLoadProgressValueRef);
        }
    }
    void _UpdateDeterminate(float loadProgress, bool cleanLoadProgressValueRef = true){
        _loadingCircleHandler.UpdateDeterminate(loadProgress, cleanLoadProgressValueRef);
    }

    /// <summary>
    /// Name of the live instance, or null when none exists.
    /// </summary>
    public static string SingletonName {get { return _instance == null ? null : _instance.name; }}

    [ContextMenu("Force Validate")]
    void ForceValidate(){
        // Searches inactive children too; if none is found, a new circle is created under this
        // transform.
        _loadingCircleHandler = GetComponentInChildren<LoadingCircleHandler>(true);
        if(_loadingCircleHandler == null){
            _loadingCircleHandler = LoadingCircleHandler.Create(transform);
        }
    }
}
