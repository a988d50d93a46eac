/*
 * Drives a radial-fill UI image as a loading spinner in one of two modes, chosen by the Show
 * methods. In indeterminate mode, each frame rotates the image and eases its fill between a low
 * and a high amount, stepping through four phases that alternate fill direction and origin. In
 * determinate mode, each frame reads a progress target, either from a polled delegate or from a
 * value pushed by UpdateDeterminate. It then eases the shown progress toward that target, and once
 * progress reaches 1 it hides the object and raises onAutoHide. Create builds an instance from a
 * Resources prefab; Hide deactivates it and drops the delegate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class LoadingCircleHandler : MonoBehaviour
{
    public enum LoadType
    {
        Indeterminate,
        Determinate
    }
    public delegate float LoadProgressValue();
    public delegate void OnAutoHide();
    /// <summary>
    /// Raised right after the circle hides itself because determinate progress reached 1; OnDestroy
    /// clears all subscribers.
    /// </summary>
    public event OnAutoHide onAutoHide;
    [SerializeField] LoadingAnimationFields indeterminateAnimationFields;
    int _fillStatus;
    /// <summary>
    /// Degrees the outer rect turns at the start of each even phase, so each grow phase starts at a
    /// new angle.
    /// </summary>
    float _nextEvenRotateJump = -45;
    float _fillCurrentTime;
    /// <summary>
    /// Fill bounds for the indeterminate phases: even phases grow from min to max, and odd phases
    /// shrink back.
    /// </summary>
    float _minFillAmount = 0.1f;
    float _maxFillAmount = 0.75f;
    /// <summary>
    /// Phase count, which is also the range 0 to 3 of fill origins that SetFillValues assigns.
    /// </summary>
    int _maxFillStatus = 4;
    /// <summary>
    /// Start and end fill of the current phase; both stay -1 until SetFillValues runs.
    /// </summary>
    float _fillFr = -1f, _fillTo = -1f;

    [SerializeField] LoadingAnimationFields determinateAnimationFields;
    LoadProgressValue loadProgressValueRef;
    float _targetLoadProgress;
    /// <summary>
    /// Progress actually shown, kept within 0 to 1; it rises toward _targetLoadProgress but never
    /// past it.
    /// </summary>
    float _currentLoadprogress;
    float _speedMultiplier = 1;

    private LoadType _loadType;

    [SerializeField] Image _loadingCircleImage;
    [SerializeField] RectTransform _loadingCircleImageRT;
    [SerializeField] RectTransform _rectTransform;

    [SerializeField] Text _txtLoader;

    float loadingCircleFillAmount {
        get { return _loadingCircleImage.fillAmount; }
        set { _loadingCircleImage.fillAmount = value; }
    }
    int loadingCircleFillOrigin {
        get { return _loadingCircleImage.fillOrigin; }
        set { _loadingCircleImage.fillOrigin = value; }
    }
    public float loadingCircleRotateValue {
        get { return _loadingCircleImageRT.localEulerAngles.z; }
        set { _loadingCircleImageRT.localEulerAngles = new Vector3(0, 0, value); }
    }

    public LoadType loadType {
        get { return _loadType; }
    }
    void OnDestroy()
    {
        onAutoHide = null;
    }
    /// <summary>
    /// Unity does not call Update on an inactive object, so hiding also halts both animations.
    /// </summary>
    void Update()
    {
        switch(_loadType){
            case LoadType.Indeterminate:
                UpdateIndeterminate();
                break;
            case LoadType.Determinate:
                UpdateDeterminate();
                break;
        }
    }

    void UpdateIndeterminate()
    {
        var dt = Time.deltaTime;
        loadingCircleRotateValue -= indeterminateAnimationFields.rotateSpeed * dt;
        // Fill is sampled before the clock advances, so the first frame of a phase shows exactly
        // _fillFr.
        _loadingCircleImage.fillAmount = easeOutQuart(_fillFr, _fillTo, _fillCurrentTime / indeterminateAnimationFields.fillDuration);
        _fillCurrentTime += dt;
        if (_fillCurrentTime > indeterminateAnimationFields.fillDuration)
        {
            // Snapping to the end value means the next phase, which starts from this value, begins
            // without a jump even after a long frame.
            _loadingCircleImage.fillAmount = _fillTo;
            _fillCurrentTime = 0;
            NextFillValues();
        }
    }
    void NextFillValues()
    {
        _fillStatus = (_fillStatus + 1) % _maxFillStatus;
        SetFillValues(_fillStatus);
    }

    void ResetValues()
    {
        // SetFillValues(0) turns the outer rect by -45 degrees, so the identity reset below must
        // come after it for a restart to begin unrotated.
        SetFillValues(0);
        _fillCurrentTime = 0;
        _loadingCircleImage.fillAmount = 0f;
        _loadingCircleImageRT.localRotation = Quaternion.identity;
        _rectTransform.localRotation = Quaternion.identity;
        if(_txtLoader != null){
            _txtLoader.text = string.Empty;
            _txtLoader.gameObject.SetActive(false);
        }
    }
    void UpdateLoadProgress(float loadProgress) {
        _currentLoadprogress = Mathf.Clamp01(loadProgress);
        // At progress 0.5 the fill is 1 - 0.5^4 = 0.9375, so the ring fills quickly at first and
        // slowly near the end.
        loadingCircleFillAmount = easeOutQuart(0, 1, _currentLoadprogress / 1);
        const float rotateAngle = 360f;
        // Spins in step with the fill: at progress 0.5 the end angle is -180, and the eased result
        // is -180 × 0.9375 = -168.75 degrees.
        loadingCircleRotateValue = easeOutQuart(0, -_currentLoadprogress * rotateAngle, _currentLoadprogress / 1);
    }

    void UpdateDeterminate()
    {

        // A polled delegate overwrites any value pushed through the public UpdateDeterminate,
        // unless that call cleared the delegate.
        if(loadProgressValueRef != null){
            SetTargetProgress(loadProgressValueRef());
        }
        if(_currentLoadprogress < _targetLoadProgress) {
            // Advances by fillSpeed × multiplier per second but is capped at the target, so
            // progress only moves forward.
            UpdateLoadProgress(Mathf.Min(_targetLoadProgress, _currentLoadprogress + Time.deltaTime * determinateAnimationFields.fillSpeed * _speedMultiplier));
        }
        // Reached only once the target is at least 1; Hide deactivates the object before
        // subscribers run.
        if(_currentLoadprogress >= 1){
            Hide();
            if(onAutoHide != null){
                onAutoHide();
            }
        }
    }

    void SetTargetProgress(float val){
        _targetLoadProgress = val;
        // Mathf.Lerp clamps its factor, so the multiplier stays between 0.5 and 3.5: a gap of 0.5
        // gives 2.0, and a target behind the shown progress gives 0.5.
        _speedMultiplier = Mathf.Lerp(0.5f, 3.5f, (_targetLoadProgress - _currentLoadprogress) / 1);
    }
    /// <summary>
    /// Quartic ease-out over value 0 to 1: shifting value by -1 makes 0 return start and 1 return
    /// end; for example, start 0.1, end 0.75 and value 0.5 give 0.1 + 0.65 × 0.9375 ≈ 0.709.
    /// </summary>
    float easeOutQuart(float start, float end, float value)
    {
        value--;
        end -= start;
        return -end * (value * value * value * value - 1) + start;
    }

    void SetFillValues(int value)
    {
        _fillStatus = value;
        var isEven = _fillStatus % 2 == 0;
        _fillFr = isEven ? _minFillAmount : _maxFillAmount;
        _fillTo = isEven ? _maxFillAmount : _minFillAmount;
        // Even phases grow clockwise and odd ones shrink counter-clockwise, each from the origin
        // equal to its phase number, so the arc moves around the ring.
        _loadingCircleImage.fillClockwise = isEven;
        _loadingCircleImage.fillOrigin = _fillStatus;
        if (isEven)
        {
            _rectTransform.Rotate(0, 0, _nextEvenRotateJump, Space.Self);
            if(_txtLoader != null && _txtLoader.gameObject.activeSelf){
                // Counter-rotates the visible label by the same amount so its text keeps its
                // orientation while the ring turns.
                _txtLoader.rectTransform.Rotate(0, 0, -_nextEvenRotateJump, Space.Self);
            }                
        }
    }
    public void Hide()
    {
        gameObject.SetActive(false);
        loadProgressValueRef = null;
    }
    public void ShowDeterminate(LoadProgressValue loadProgressValueRef, float scaleFactor = 1f)
    {
        _loadType = LoadType.Determinate;
        ResetValues();
        // Determinate mode starts at phase 2: fill grows clockwise from origin 2, and the outer
        // rect takes one -45 degree turn after the reset.
        SetFillValues(2);
        gameObject.SetActive(true);
        this.loadProgressValueRef = loadProgressValueRef;
        _targetLoadProgress = 0f;
        _currentLoadprogress = 0f;
        _rectTransform.localScale = Vector3.one * scaleFactor;
    }
    public void ShowIndeterminate(float scaleFactor = 1)
    {
        _loadType = LoadType.Indeterminate;
        ResetValues();
        _rectTransform.localScale = Vector3.one  * scaleFactor;
        gameObject.SetActive(true);
    }
    public static LoadingCircleHandler Create(Transform parent)
    {
        Vector2 circleSizeDelta = new Vector2(86, 86);
        // Loads the prefab from Resources under the parent; the fixed 86×86 size replaces the
        // prefab's own size.
        var gob = UnityEngine.Object.Instantiate(Resources.Load("UI_v2/LoadingCircle") as GameObject, parent);
        var circle = gob.GetComponent<LoadingCircleHandler>();
        circle._rectTransform.sizeDelta = circleSizeDelta;
        circle.transform.localScale = Vector3.one;
        // Falls back to the first child Text when the field is unset; the label stays hidden until
        // SetProgressPercentage.
        if(circle._txtLoader == null){
            circle._txtLoader = circle.GetComponentInChildren<Text>();
        }
        ApplyTextTheme.ApplyB2(circle._txtLoader);
        circle._txtLoader.gameObject.SetActive(false);
        return circle;
    }

    /// <summary>
    /// will clean up call back.
    /// </summary>
    public void UpdateDeterminate(float loadProgress, bool cleanLoadProgressValueRef = true){
        // By default the delegate is dropped so the next Update does not overwrite this pushed
        // value with a polled one.
        if(cleanLoadProgressValueRef) {
            loadProgressValueRef = null;
        }
        SetTargetProgress(loadProgress);
    }

    public void SetAnchoredPosition(Vector2 pos) {
        _rectTransform.anchoredPosition = pos;
    }
    public void SetScaleFactor(float val){
        _rectTransform.localScale = Vector3.one * val;
    }

    public void SetProgressPercentage(float progress){
        _txtLoader.gameObject.SetActive(true);
        // Expects a percentage rather than a fraction: 42.6 is shown as 43%.
        _txtLoader.text = $"{progress:N0}%";
    }

    [ContextMenu("Force Validate")]
    void ForceValidate(){
        // Editor context-menu action that rebinds references from a child named LoadingCircleImage
        // and loads the animation assets from Resources.
        _rectTransform = GetComponent<RectTransform>();
        _loadingCircleImageRT = transform.Find("LoadingCircleImage").GetComponent<RectTransform>();
        _loadingCircleImage = _loadingCircleImageRT.GetComponent<Image>();
        indeterminateAnimationFields = Resources.Load<LoadingAnimationFields>("IndeterminateLoadingAnimationFields");
        determinateAnimationFields = Resources.Load<LoadingAnimationFields>("DeterminateLoadingAnimationFields");
    }
}
