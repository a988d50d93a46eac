/*
 * Builds, shows and applies the user settings popup. The popup is created lazily from a resource
 * prefab. Initialize loads the "UserSetting" variable group, builds one view entry per setting
 * across five sections, hands them to the model view and wires its listeners. Edits from the UI go
 * through ApplyChange to a per-setting Apply method, and some keys are applied only when the
 * slider is released. Closing the popup refreshes the views, saves, applies every setting and the
 * skybox, then uploads the data, and quitting the application also saves and uploads.
 * variableGroup is assigned only in Initialize, so the Apply methods that read it depend on
 * Initialize having run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using TMPro;
using AccordionUI;

public class SettingsController : MonoBehaviour
{
    private SkyboxHandler skyboxHandler;

    private SettingsPopup m_settingsPopup;
    private SettingsModelView m_modelView;

    /// <summary>
    /// On first access this instantiates the "UI/SettingsCanvas" prefab, caches its SettingsPopup
    /// component and hides it; later accesses return the cached instance. Unity's overloaded ==
    /// also treats a destroyed popup as null, so a destroyed popup is rebuilt on the next access.
    /// </summary>
    private SettingsPopup settingsPopup
    {
        get
        {
            if (m_settingsPopup == null)
            {
                GameObject g = Instantiate(Resources.Load<GameObject>("UI/SettingsCanvas"));
                m_settingsPopup = g.GetComponent<SettingsPopup>();
                m_settingsPopup.gameObject.SetActive(false);
                // Asks Unity to free assets that nothing references any more; the prefab loaded
                // above was only held by the expression that instantiated it.
                Resources.UnloadUnusedAssets();
            }
            return m_settingsPopup;
        }
    }

    private SettingsModelView modelView
    {
        get
        {
            // Unity's bool conversion is false for a missing or destroyed component, so the
            // component is fetched again from the popup. Reading this property also forces the
            // popup to exist.
            m_modelView = (m_modelView) ? m_modelView : settingsPopup.GetComponent<SettingsModelView>();
            return m_modelView;
        }
    }

    public VariableGroup variableGroup { get; private set; }
    public Transform viewTransform { get { return modelView.transform; } }
    /// <summary>
    /// True only while the model view is active in the hierarchy and also reports its own focus
    /// flag.
    /// </summary>
    public bool isFocused { get { return modelView.gameObject.activeInHierarchy && modelView.isFocused; } }

    /// <summary>
    /// Every entry built by GenerateDrawableVariable is appended here in creation order. The list
    /// is handed to ShowVariables once, in Initialize.
    /// </summary>
    List<AccordionUI.VariableViewData> variables = new List<AccordionUI.VariableViewData>();

    /// <summary>
    /// Width passed to BottomUIController while the popup is open; Close sets the width back to
    /// zero.
    /// </summary>
    private const float SETTINGS_WIDTH_SIZE = 370f;

    /// <summary>
    /// Close does nothing unless this is set, so closing twice has no extra effect. isInitialize
    /// keeps Initialize from running its setup more than once.
    /// </summary>
    public bool isOpen = false;
    private bool isInitialize = false;

    public bool IsInitialize { get { return isInitialize; } }

    /// <summary>
    /// These hold references to nodes inside variableGroup. They are assigned in
    /// ApplyDataOnVariables and are null until then. ApplyAdvanceSettings reads cutWallHeight and
    /// minRoomArea, which is why ApplyAllFromClose runs ApplyDataOnVariables first.
    /// </summary>
    public FloatNode aerialCameraHeightScale;
    public FloatNode vrWalkSpeedForward;
    public FloatNode vrWalkGoTriggerTime, vrWalkStopTriggerTime, vrHeadHeight;
    public FloatNode walkSpdForward, walkSpdBackward, sidewardSpeed;
    public FloatNode defaultHeadHeight, cameraViewAngle;
    public FloatNode angleTurnSpeed, mouseWheelDist;
    public FloatNode cutWallHeight;
    public FloatNode minRoomArea;

    /// <summary>
    /// Set by ApplyQualityLevel to the anti-aliasing value Unity reports right after the quality
    /// level changes.
    /// </summary>
    public int recordedAASetting { get; private set; }

    /// <summary>
    /// These record the last applied option index. ApplySkybox compares currentEnvironmentIndex
    /// with the stored id to skip reloading an environment that is already applied. The
    /// Create*Option methods reset the index to 0.
    /// </summary>
    int currentEnvironmentIndex = 0;
    int currentAspectRatioIndex = 0;
    int currentMeasurementIndex = 0;
    int currentDecimalPlacesIndex = 0;

    /// <summary>
    /// Refreshes the unit-dependent slider ranges and resets the view before the popup is shown
    /// through the popup queue. It then moves the popup under the camera controller's canvas and
    /// widens the bottom area.
    /// </summary>
    public void Open()
    {
        isOpen = true;
        ResetMinSignificantRange();
        ResetConvertedViews();
        modelView.DoResetView();
        QueuedPopupViews.ShowTarget(settingsPopup, true);
        QueuedPopupViews.SetBackgroundActive(false);
        QueuedPopupViews.SetActive(false);

        // SetParent uses its default worldPositionStays, which rescales the popup to keep its
        // world scale. The offsets and scale are reset below for that reason.
        SetSettingsParent(settingsPopup.transform);

        RectTransform tranf = settingsPopup.transform as RectTransform;
        // Setting both offsets to zero makes the rect edges match its anchors. Vector3.zero
        // converts implicitly to Vector2 here.
        tranf.offsetMax = tranf.offsetMin = Vector3.zero;
        tranf.localScale = Vector3.one;

        BottomUIController.SetAreaHolderWidth(Vector2.right * SETTINGS_WIDTH_SIZE, true);
    }

    /// <summary>
    /// The top of the popup queue is closed only if it is the settings popup, matched by name, so a
    /// different popup shown on top stays open. The bottom area width and isOpen are reset in
    /// either case.
    /// </summary>
    public void Close()
    {
        if (isOpen)
        {
            PopupView current = QueuedPopupViews.Peak();
            if (current && current.name == settingsPopup.name)
            {
                QueuedPopupViews.CloseCurrent();
            }
            BottomUIController.SetAreaHolderWidth(Vector2.zero, true);
            isOpen = false;
        }
    }

    public void SetSettingsParent(Transform child)
    {
        child.SetParent(CameraController.self.newCanvas.transform);
    }

    /// <summary>
    /// The order matters. variableGroup must be loaded before InitializeDrawables, because
    /// AssignVariableData reads node values from it, and ShowVariables needs the finished list. The
    /// close button also closes the toolbar's settings menu.
    /// </summary>
    public void Initialize()
    {
        if (!isInitialize)
        {
            variableGroup = VariableGroup.CreateUserSettingInstance(true);
            variableGroup.LoadData("UserSetting");
            InitializeDrawables();
            modelView.ShowVariables(variables);
            modelView.CloseButton.onClick.AddListener(() =>
            {
                Close();
                Toolbar.settingMenu.Close();
            });

            // Delegates run in the order they were added, so saving and applying finish before the
            // data is sent to the server.
            modelView.onClosedPopup += this.ApplySettingsChanges;
            modelView.onClosedPopup += this.SendDataToServer;

            // The model view's reset action resets the stored values to their defaults through the
            // variable group.
            modelView.doResetDataValues = variableGroup.ResetValuesFromDefault;
            modelView.AddViewInstancesListener(OnViewInstanceValueChanged);
            modelView.AddSliderViewInstancesPointerUpListener(OnSliderViewInstancePointerUp);
            isInitialize = true;
        }
    }

    public BoolNode enableAutoLeveling { get; private set; }
    public FloatNode angleLevel { get; private set; }
    public FloatNode autoLevelJumpTime { get; private set; }
    public FloatNode innerWallThickness { get; private set; }
    public FloatNode outerWallThickness { get; private set; }
    public FloatNode downlightBrightness { get; private set; }

    public void ApplyAutoLevelUIStates()
    {
        OnAutoLevelValueChange();
    }

    /// <summary>
    /// Reads the toggle state from the view's drawable variable rather than the data node, then
    /// sets the time and angle controls to match. For example, turning Auto Level off makes both of
    /// those controls non-interactable.
    /// </summary>
    void OnAutoLevelValueChange()
    {
        bool enabled = modelView.GetViewInstance("ALLOW_CAM_AUTO_LVL").drawableVariable.boolValue;
        modelView.GetViewInstance("CAM_AUTO_LVL_TIME").SetInteractableState(enabled);
        modelView.GetViewInstance("CAM_ANGLE_LVL").SetInteractableState(enabled);
    }

    /// <summary>
    /// UpdateViews runs before SaveData, and ApplyAllFromClose then reads the saved nodes. The
    /// skybox is applied last.
    /// </summary>
    public void ApplySettingsChanges()
    {
        modelView.UpdateViews();
        variableGroup.SaveData("UserSetting");
        ApplyAllFromClose();
        ApplySkybox();
    }

    public void SendDataToServer()
    {
        variableGroup.SendDataToServer();
    }

    /// <summary>
    /// The current wall thickness is copied from the camera controller into the nodes and views
    /// before saving, so the saved data holds the values in use. The quitting flag on
    /// UnitConversionController is set only after the save and upload.
    /// </summary>
    void OnApplicationQuit()
    {
        CameraController camContrl = CameraController.self;
        SetInnerWallThickness(camContrl.innerWallThickness);
        SetOuterWallThickness(camContrl.outerWallThickness);

        variableGroup.SaveData("UserSetting");
        SendDataToServer();
        UnitConversionController.applicationIsQuitting = true;
    }

    /// <summary>
    /// Apply all the setting during the settingPopup's closing event
    /// </summary>
    private void ApplyAllFromClose()
    {
        // ApplyDataOnVariables has to come first, because the later calls read the node fields it
        // assigns, such as enableAutoLeveling and cutWallHeight.
        ApplyDataOnVariables();
        ApplyAutoLeveling();
        ApplyEnvironmentSetting();
        ApplyAdvanceSettings();
    }

    /// <summary>
    /// Finds the skybox entry whose "ID" child equals the stored ENVIRONMENT value. An entry with a
    /// "MAT" string child is loaded through a material download, and the entry's key is used as the
    /// display name. If no entry matches, the name stays empty, no download is requested and
    /// AssignSkybox is still called with the id.
    /// </summary>
    public void ApplySkybox()
    {
        SkyboxHandler skyboxHandler = new SkyboxHandler(this);
        bool downloadMaterial = false;
        int id = variableGroup.GetDataNode<IntNode>("ENVIRONMENT").IntValue;
        string skyName = string.Empty;
        foreach (DataNode skybox in SkyboxHandler.SkyboxData.ChildrenEnumberable())
        {
            int skyId = skybox.FindChild<IntNode>("ID").IntValue;
            if (skyId == id)
            {
                downloadMaterial = skybox.HasChild<StringNode>("MAT");
                skyName = skybox.key;
                break;
            }
        }

        // Work is done only when the environment changes. For example, a stored id of 3 after
        // CreateEnvironmentOption set the index to 0 loads skybox 3, and calling again with 3 does
        // nothing.
        if (currentEnvironmentIndex != id)
        {
            bool isActive = modelView.gameObject.activeInHierarchy;
            APEXNotificationUI.ItemData notificationdata = null;
            float delayClose = 0.5f;
            // The loading notification appears only while the settings view is visible in the
            // hierarchy.
            if (isActive)
            {
                notificationdata = NotificationController.ShowPersistent(string.Format("Loading Environment <i>{0}</i>", skyName));
            }

            if (downloadMaterial)
            {
                skyboxHandler.RequestMaterialDownload((bool state) =>
                {
                    delayClose = 1f;
                    skyboxHandler.AssignSkybox(id);
                }, id);
            }
            else
            {
                // With no download, the skybox is assigned at once and the notification closes
                // after 2 seconds.
                delayClose = 2f;
                skyboxHandler.AssignSkybox(id);
            }

            if (notificationdata != null)
            {
                StartCoroutine(DelayCloseNotification(notificationdata, delayTime: delayClose));
            }
            // The index is updated right away, before any download callback runs, so a repeated
            // call with the same id does not request the skybox again.
            currentEnvironmentIndex = id;
        }
    }

    /// <summary>
    /// Reads the stored aspect-ratio index, passes it to AspectRatioHandler and records it.
    /// </summary>
    public void ApplyAspectRatio()
    {
        int aspectIndex = variableGroup.GetDataNode<IntNode>("ASPECTRATIO").IntValue;
        AspectRatioHandler.AssignAspectRation(aspectIndex);
        currentAspectRatioIndex = aspectIndex;
    }

    public void ApplyUnitMeasurement()
    {
        int unitMeasurementIndex = variableGroup.GetDataNode<IntNode>("UNIT_OF_MEASUREMENT").IntValue;
        UnitConversionController.AssignUnitOFMeasurement(unitMeasurementIndex);
        currentMeasurementIndex = unitMeasurementIndex;
        // The minimum-room-area slider range depends on the current unit, so it is rebuilt after
        // the unit changes.
        ResetMinSignificantRange();
    }

    /// <summary>
    /// Reads the stored decimal-places index, passes it to UnitConversionController and records it.
    /// </summary>
    public void ApplyDecimalPlaces()
    {
        int decimalPlacesIndex = variableGroup.GetDataNode<IntNode>("DECIMAL_PLACES").IntValue;
        UnitConversionController.AssignDecimalPlaces(decimalPlacesIndex);
        currentDecimalPlacesIndex = decimalPlacesIndex;
    }

    /// <summary>
    /// WaitForSeconds uses scaled game time, so the close is delayed by delayTime seconds of scaled
    /// time.
    /// </summary>
    IEnumerator DelayCloseNotification(APEXNotificationUI.ItemData data, float delayTime = 0f)
    {
        yield return new WaitForSeconds(delayTime);
        NotificationController.ClosePersistent(data);
    }

    /// <summary>
    /// Fetches every node reference again by key. GetDataNode returns null for a key it does not
    /// hold, as TryGetVariableNode assumes. Each key string here must match the one used when its
    /// view entry is built, for example "WALKTHOUGH_WALK_SPD_BACKWARD" in
    /// InitializeMovementSection.
    /// </summary>
    public void ApplyDataOnVariables()
    {
        cutWallHeight = variableGroup.GetDataNode<FloatNode>("CUT_WALL_HEIGHT");
        minRoomArea = variableGroup.GetDataNode<FloatNode>("MIN_SIGNIFICANT_ROOM_AREA");
        aerialCameraHeightScale = variableGroup.GetDataNode<FloatNode>("AERIAL_CAMERA_HEIGHT_SCALE");

        vrWalkSpeedForward = variableGroup.GetDataNode<FloatNode>("VR_WALK_SPD_FWD");
        vrWalkGoTriggerTime = variableGroup.GetDataNode<FloatNode>("VR_WALK_GO_TRIGGER_TIME");
        vrWalkStopTriggerTime = variableGroup.GetDataNode<FloatNode>("VR_WALK_STOP_TRIGGER_TIME");
        vrHeadHeight = variableGroup.GetDataNode<FloatNode>("VR_CHAR_HEIGHT");

        walkSpdForward = variableGroup.GetDataNode<FloatNode>("WALKTHROUGH_WALK_SPD_FORWARD");
        walkSpdBackward = variableGroup.GetDataNode<FloatNode>("WALKTHOUGH_WALK_SPD_BACKWARD");
        sidewardSpeed = variableGroup.GetDataNode<FloatNode>("STRAFE_SPD");
        defaultHeadHeight = variableGroup.GetDataNode<FloatNode>("HEAD_HEIGHT");
        cameraViewAngle = variableGroup.GetDataNode<FloatNode>("CAMERA_DEFAULT_ANGLE");
        angleTurnSpeed = variableGroup.GetDataNode<FloatNode>("ANGLE_TURN_SPD");
        mouseWheelDist = variableGroup.GetDataNode<FloatNode>("MOUSE_WHEEL_SPD");

        angleLevel = variableGroup.GetDataNode<FloatNode>("CAM_ANGLE_LVL");
        autoLevelJumpTime = variableGroup.GetDataNode<FloatNode>("CAM_AUTO_LVL_TIME");
        enableAutoLeveling = variableGroup.GetDataNode<BoolNode>("ALLOW_CAM_AUTO_LVL");

        innerWallThickness = variableGroup.GetDataNode<FloatNode>("INDOOR_WALL_THICKNESS");
        outerWallThickness = variableGroup.GetDataNode<FloatNode>("OUTDOOR_WALL_THICKNESS");
    }

    public void ApplyAdvanceSettings()
    {
        // GetBaseUnitValue turns the stored value, which is in the current display unit, into the
        // base unit that Wall receives.
        Wall.SetCutHeight(cutWallHeight.GetBaseUnitValue());
        ApplyMinSignificantRoomSettings();
        ApplyWallThicknessSettings();
    }

    /// <summary>
    /// Sets the static minimum room area in base units. A room update is requested only when the
    /// toolbar's room menu exists.
    /// </summary>
    public void ApplyMinSignificantRoomSettings()
    {
        ArchRoom.minSignificantRoomArea = minRoomArea.GetBaseUnitValue();
        if (Toolbar.roomMenu != null)
        {
            Toolbar.NeedRoomUpdate();
        }
    }

    /// <summary>
    /// Fetches the scale node again. If the camera is already in aerial mode, it calls AerialMode
    /// again so the new scale is used.
    /// </summary>
    public void ApplyCameraAerialHeightScale()
    {
        CameraController camContrl = CameraController.self;
        aerialCameraHeightScale = variableGroup.GetDataNode<FloatNode>("AERIAL_CAMERA_HEIGHT_SCALE");
        if (camContrl.aerialMode)
        {
            camContrl.AerialMode();
        }
    }

    /// <summary>
    /// Acts only in walkthrough mode with auto-leveling enabled. StandAt receives the negated
    /// angle, so a setting of 10 is passed as -10, together with the jump time.
    /// </summary>
    public void ApplyAutoLeveling()
    {
        CameraController camContrl = CameraController.self;
        if (camContrl.walkThroughMode && enableAutoLeveling.BoolValue)
        {
            camContrl.StandAt(Vector3.zero, -angleLevel.FloatValue, true, autoLevelJumpTime.FloatValue);
        }
    }

    public void ApplyEnvironmentSetting()
    {
        ApplyAmbientLight();
        ApplySunlightBrightness();
        ApplyDownlightIntensity();
        ApplyQualityLevel();
    }

    /// <summary>
    /// The GRAPHICS_QUALITY value, from its 0–5 slider, is used directly as the quality level
    /// index. The true argument lets Unity apply expensive changes as well.
    /// </summary>
    public void ApplyQualityLevel()
    {
        QualitySettings.SetQualityLevel(variableGroup.GetDataNode<IntNode>("GRAPHICS_QUALITY").IntValue, true);
        recordedAASetting = QualitySettings.antiAliasing;
    }

    public void ApplyAmbientLight()
    {
        FloatNode ambientLightIntensity = variableGroup.GetDataNode<FloatNode>("AMBIENT_BRIGHTNESS");
        // The intensity is used as the lerp factor between black and white, and Color.Lerp clamps
        // it to 0–1. For example, 0.5 gives the grey (0.5, 0.5, 0.5).
        RenderSettings.ambientLight = Color.Lerp(Color.black, Color.white, ambientLightIntensity.FloatValue);
    }

    public void ApplySunlightBrightness()
    {
        FloatNode sunlightIntensity = variableGroup.GetDataNode<FloatNode>("SUNLIGHT_BRIGHTNESS");
        Light sunlight = CameraController.self.sunlight;
        sunlight.intensity = sunlightIntensity.FloatValue;
        // Shadows are set to hard every time the brightness is applied.
        sunlight.shadows = LightShadows.Hard;
    }

    /// <summary>
    /// Every spot light found gets the same intensity. FindObjectsOfType returns only active
    /// objects, so spot lights that are inactive at this moment keep their old intensity.
    /// </summary>
    public void ApplyDownlightIntensity()
    {
        downlightBrightness = variableGroup.GetDataNode<FloatNode>("DOWNLIGHT_BRIGHTNESS");
        Light[] allLights = Object.FindObjectsOfType<Light>();
        for (int i = 0; i < allLights.Length; i++)
        {
            Light light = allLights[i];
            if (light.type == LightType.Spot)
            {
                light.intensity = downlightBrightness.FloatValue;
            }
        }
    }

    /// <summary>
    /// Updates the cut height in base units, then passes Wall its own current render method back to
    /// it.
    /// </summary>
    public void ApplyWallCutHeightChanges()
    {
        Wall.SetCutHeight(cutWallHeight.GetBaseUnitValue());
        Wall.SetRenderMethod(Wall.GetRenderMethod());
    }

    public void ApplyCameraViewAngle()
    {
        FloatNode CamViewAngle = variableGroup.GetDataNode<FloatNode>("CAMERA_DEFAULT_ANGLE");
        // The value is a field of view in degrees, limited by its slider to 30–120.
        CameraController.self.mCamera.fieldOfView = CamViewAngle.FloatValue;
    }

    /// <summary>
    /// The node values are copied as stored, without base-unit conversion, into the camera
    /// controller's wall thickness fields.
    /// </summary>
    public void ApplyWallThicknessSettings()
    {
        innerWallThickness = variableGroup.GetDataNode<FloatNode>("INDOOR_WALL_THICKNESS");
        outerWallThickness = variableGroup.GetDataNode<FloatNode>("OUTDOOR_WALL_THICKNESS");

        CameraController camContrl = CameraController.self;
        camContrl.outerWallThickness = outerWallThickness.FloatValue;
        camContrl.innerWallThickness = innerWallThickness.FloatValue;
    }

    /// <summary>
    /// The node first takes the given value and is then overwritten with that value passed through
    /// GetConvertedUnitValue. The view, if it exists, receives the given thickness unchanged and is
    /// redrawn.
    /// </summary>
    public void SetInnerWallThickness(float thickness)
    {
        innerWallThickness.FloatValue = thickness;
        innerWallThickness.FloatValue = innerWallThickness.GetConvertedUnitValue();

        ViewInstance instanceView = modelView.GetViewInstance("INDOOR_WALL_THICKNESS");
        if (instanceView != null)
        {
            instanceView.drawableVariable.SetFloat(thickness);
            instanceView.UpdateView();
        }
    }
    /// <summary>
    /// Works like SetInnerWallThickness, but for the outdoor wall thickness node and view.
    /// </summary>
    public void SetOuterWallThickness(float thickness)
    {
        outerWallThickness.FloatValue = thickness;
        outerWallThickness.FloatValue = outerWallThickness.GetConvertedUnitValue();

        ViewInstance instanceView = modelView.GetViewInstance("OUTDOOR_WALL_THICKNESS");
        if (instanceView != null)
        {
            instanceView.drawableVariable.SetFloat(thickness);
            instanceView.UpdateView();
        }
    }

    #region General Tab
    /// <summary>
    /// Entries appear in the order they are built, starting with the Environment dropdown. Graphics
    /// quality is a 0–5 slider with 5 divisions and text labels at each end. The character height
    /// maximum is 3 base units converted to the current unit, and Open resets it through
    /// ResetConvertedViews.
    /// </summary>
    private void InitializeGeneralSection()
    {
        CreateEnvironmentOption();

        AccordionUI.VariableViewData graphicsQualityVariable = GenerateInt("GRAPHICS_QUALITY", "Graphics Quality", 0, 5, "slider_side_text").SetSection(SettingSectionHelper.General);
        SliderViewTemplate.SetViewsWithSideTexts(graphicsQualityVariable.viewNode, "Performance", "Quality");
        SliderViewTemplate.SetViewWithDivision(graphicsQualityVariable.viewNode, 5);
        InputFieldTemplate.SetTouchKeyboardType(graphicsQualityVariable.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData characterCameraHeight = GenerateFloat("HEAD_HEIGHT", "Character Height", 0, UnitConversionController.Instance.GetConvertedValue(3f), "slider_normal").SetSection(SettingSectionHelper.General);
        SliderViewTemplate.SetViewWithUnit(characterCameraHeight.viewNode, UnitConversionController.Instance.GetCurrentUnit()); ;
        InputFieldTemplate.SetTouchKeyboardType(characterCameraHeight.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData cameraViewAngle = GenerateFloat("CAMERA_DEFAULT_ANGLE", "Camera View Angle", 30, 120, "slider_normal").SetSection(SettingSectionHelper.General);
        SliderViewTemplate.SetViewWithUnit(cameraViewAngle.viewNode, "°");
        InputFieldTemplate.SetTouchKeyboardType(cameraViewAngle.viewNode, TouchScreenKeyboardType.NumberPad);

        // The two sprites are used as the end icons of the zoom-speed slider.
        Sprite turtle = Resources.Load<Sprite>("Images/Settings/turtle");
        Sprite rabbit = Resources.Load<Sprite>("Images/Settings/rabbit");
        SliderViewTemplate.SetViewWithSidePhoto(GenerateFloat("MOUSE_WHEEL_SPD", "Mouse Zoom Speed", 0.05f, 5f, "slider_side_icon").SetSection(SettingSectionHelper.General).viewNode, turtle, rabbit);

        // The Auto Level toggle comes before the angle and time sliders whose interactable state
        // it controls through OnAutoLevelValueChange.
        GenerateBool("ALLOW_CAM_AUTO_LVL", "Auto Level").SetSection(SettingSectionHelper.General);
        AccordionUI.VariableViewData autoLvl = GenerateFloat("CAM_ANGLE_LVL", "Angle", -45.0f, +45.0f, "slider_normal").SetSection(SettingSectionHelper.General);
        SliderViewTemplate.SetViewWithUnit(autoLvl.viewNode, "°");
        InputFieldTemplate.SetTouchKeyboardType(autoLvl.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData time = GenerateFloat("CAM_AUTO_LVL_TIME", "Time", 0.1f, 5.0f, "slider_normal").SetSection(SettingSectionHelper.General);
        SliderViewTemplate.SetViewWithUnit(time.viewNode, " sec");
        InputFieldTemplate.SetTouchKeyboardType(time.viewNode, TouchScreenKeyboardType.NumberPad);
    }
    #endregion

    #region Movement Tab
    /// <summary>
    /// All three walking speeds share the 0.25–20 range. Their " m/s" label is fixed text and does
    /// not follow the unit setting.
    /// </summary>
    private void InitializeMovementSection()
    {
        AccordionUI.VariableViewData walkthrough_walk_spd_forward = GenerateFloat("WALKTHROUGH_WALK_SPD_FORWARD", "Forward", 0.25f, 20.0f, "slider_normal").SetSection(SettingSectionHelper.Movement);
        SliderViewTemplate.SetViewWithUnit(walkthrough_walk_spd_forward.viewNode, " m/s");
        InputFieldTemplate.SetTouchKeyboardType(walkthrough_walk_spd_forward.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData walkthroughed_walk_spd_backward = GenerateFloat("WALKTHOUGH_WALK_SPD_BACKWARD", "Backward", 0.25f, 20.0f, "slider_normal").SetSection(SettingSectionHelper.Movement);
        SliderViewTemplate.SetViewWithUnit(walkthroughed_walk_spd_backward.viewNode, " m/s");
        InputFieldTemplate.SetTouchKeyboardType(walkthroughed_walk_spd_backward.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData strafe_spd = GenerateFloat("STRAFE_SPD", "Sideward", 0.25f, 20.0f, "slider_normal").SetSection(SettingSectionHelper.Movement);
        SliderViewTemplate.SetViewWithUnit(strafe_spd.viewNode, " m/s");
        InputFieldTemplate.SetTouchKeyboardType(strafe_spd.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData angleTurnSpeed = GenerateFloat("ANGLE_TURN_SPD", "Rotation", 0.5f, 100, "slider_normal").SetSection(SettingSectionHelper.Movement);
        SliderViewTemplate.SetViewWithUnit(angleTurnSpeed.viewNode, " °/s");
        InputFieldTemplate.SetTouchKeyboardType(angleTurnSpeed.viewNode, TouchScreenKeyboardType.NumberPad);
    }
    #endregion

    #region Lighting Tab
    /// <summary>
    /// The same pair of icons marks each end of all three sliders. Sunlight and downlight run from
    /// 0 to 2, while ambient stays within 0–1 because ApplyAmbientLight uses it as a lerp factor.
    /// </summary>
    private void InitializeLightingSection()
    {
        Sprite sunIconUp = Resources.Load<Sprite>("Images/Settings/Darker");
        Sprite sunIconDown = Resources.Load<Sprite>("Images/Settings/Lighter");

        SliderViewTemplate.SetViewWithSidePhoto(GenerateFloat("SUNLIGHT_BRIGHTNESS", "Sunlight", +0.0f, +2.0f, "slider_side_icon").SetSection(SettingSectionHelper.Lighting).viewNode, sunIconUp, sunIconDown);

        SliderViewTemplate.SetViewWithSidePhoto(GenerateFloat("DOWNLIGHT_BRIGHTNESS", "Downlight", +0.0f, +2.0f, "slider_side_icon").SetSection(SettingSectionHelper.Lighting).viewNode, sunIconUp, sunIconDown);

        SliderViewTemplate.SetViewWithSidePhoto(GenerateFloat("AMBIENT_BRIGHTNESS", "Ambient Light", +0.0f, +1.0f, "slider_side_icon").SetSection(SettingSectionHelper.Lighting).viewNode, sunIconUp, sunIconDown);
    }
    #endregion

    #region VR Tab
    /// <summary>
    /// The VR forward speed allows negative values, down to -4. The VR character height range
    /// follows the current unit, like the general head height.
    /// </summary>
    private void InitializeVRSection()
    {
        SliderViewTemplate.SetViewWithUnit(GenerateFloat("VR_WALK_SPD_FWD", "Forward", -4.0f, 4.0f, "slider_normal").SetSection(SettingSectionHelper.VR).viewNode, " m/s");
        SliderViewTemplate.SetViewWithUnit(GenerateFloat("VR_WALK_GO_TRIGGER_TIME", "'Go' Trigger Time", 0.1f, 5.0f, "slider_normal").SetSection(SettingSectionHelper.VR).viewNode, " sec");
        SliderViewTemplate.SetViewWithUnit(GenerateFloat("VR_WALK_STOP_TRIGGER_TIME", "'Stop' Trigger Time", 0.1f, 5.0f, "slider_normal").SetSection(SettingSectionHelper.VR).viewNode, " sec");
        SliderViewTemplate.SetViewWithUnit(GenerateFloat("VR_CHAR_HEIGHT", "Character Height", 0, UnitConversionController.Instance.GetConvertedValue(3f), "slider_normal").SetSection(SettingSectionHelper.VR).viewNode, UnitConversionController.Instance.GetCurrentUnit());
    }
    #endregion

    #region Advance Tab
    /// <summary>
    /// The cut height and both wall thickness ranges are base-unit bounds converted to the current
    /// unit. The room-area maximum of 10 is replaced whenever ResetMinSignificantRange runs, which
    /// happens on Open. The "m²" label is fixed text.
    /// </summary>
    private void InitializeAdvanceSection()
    {
        InputFieldTemplate.SetTouchKeyboardType(GenerateFloat("AERIAL_CAMERA_HEIGHT_SCALE", "Aerial View Height Scale", 0, 4, "slider_normal").SetSection(SettingSectionHelper.Advance).viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData cutWallHeight = GenerateFloat("CUT_WALL_HEIGHT", "Cut Wall Height", UnitConversionController.Instance.GetConvertedValue(0.2f), UnitConversionController.Instance.GetConvertedValue(1.5f), "slider_normal").SetSection(SettingSectionHelper.Advance);
        SliderViewTemplate.SetViewWithUnit(cutWallHeight.viewNode, UnitConversionController.Instance.GetCurrentUnit());
        InputFieldTemplate.SetTouchKeyboardType(cutWallHeight.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData minSignificantRoomArea = GenerateFloat("MIN_SIGNIFICANT_ROOM_AREA", "Min. Room Area", 0f, 10f, "slider_normal").SetSection(SettingSectionHelper.Advance);
        SliderViewTemplate.SetViewWithUnit(minSignificantRoomArea.viewNode, "m²");
        InputFieldTemplate.SetTouchKeyboardType(minSignificantRoomArea.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData indoor_wall_thickness = GenerateFloat("INDOOR_WALL_THICKNESS", "Indoor wall thickness", UnitConversionController.Instance.GetConvertedValue(0.1f), UnitConversionController.Instance.GetConvertedValue(10f), "slider_normal").SetSection(SettingSectionHelper.Advance);
        SliderViewTemplate.SetViewWithUnit(indoor_wall_thickness.viewNode, UnitConversionController.Instance.GetCurrentUnit());
        InputFieldTemplate.SetTouchKeyboardType(indoor_wall_thickness.viewNode, TouchScreenKeyboardType.NumberPad);

        AccordionUI.VariableViewData outdoor_wall_thickness = GenerateFloat("OUTDOOR_WALL_THICKNESS", "Outdoor wall thickness", UnitConversionController.Instance.GetConvertedValue(0.1f), UnitConversionController.Instance.GetConvertedValue(10f), "slider_normal").SetSection(SettingSectionHelper.Advance);
        SliderViewTemplate.SetViewWithUnit(outdoor_wall_thickness.viewNode, UnitConversionController.Instance.GetCurrentUnit());
        InputFieldTemplate.SetTouchKeyboardType(outdoor_wall_thickness.viewNode, TouchScreenKeyboardType.NumberPad);

        CreateUnitOfMeasurementOption();
        CreateDecimalPlacesOption();
    }
    #endregion

    #region Implementation
    /// <summary>
    /// The order of these calls sets the order of entries in the variables list handed to the model
    /// view.
    /// </summary>
    private void InitializeDrawables()
    {
        InitializeGeneralSection();

        InitializeMovementSection();

        InitializeLightingSection();

        InitializeVRSection();

        InitializeAdvanceSection();
    }

    // Generate a float view for the variable
    private AccordionUI.VariableViewData GenerateFloat(string varKey, string shownName, float min, float max, string viewerKey = "slider_normal")
    {
        // The entry is already in the variables list when its view node is replaced with slider
        // data for min–max.
        AccordionUI.VariableViewData data = GenerateDrawableVariable(varKey, viewerKey, VAR_TYPE.FLOAT, shownName);
        data.viewNode = AccordionUI.SliderViewTemplate.CreateViewData(min, max);
        return data;
    }

    // Generate a integer view for the variable
    private AccordionUI.VariableViewData GenerateInt(string varKey, string shownName, float min, float max, string viewerKey = "slider_normal")
    {
        // Uses the same slider template as floats. The INT variable type is what makes
        // AssignVariableData read an IntNode.
        AccordionUI.VariableViewData data = GenerateDrawableVariable(varKey, viewerKey, VAR_TYPE.INT, shownName);
        data.viewNode = AccordionUI.SliderViewTemplate.CreateViewData(min, max);
        return data;
    }

    // Generate a boolean view for the variable
    private AccordionUI.VariableViewData GenerateBool(string varKey, string shownName)
    {
        // Booleans use the toggle viewer and have no range.
        return GenerateDrawableVariable(varKey, "toggle_normal", VAR_TYPE.BOOL, shownName);
    }

    // Adding environment option view data
    private void CreateEnvironmentOption()
    {
        // The dropdown options come from SkyboxData. Resetting the index to 0 makes the next
        // ApplySkybox load any stored id other than 0.
        AccordionUI.VariableViewData editor = GenerateDrawableVariable("ENVIRONMENT", "dropdown_normal", VAR_TYPE.INT, "Environment").SetSection(SettingSectionHelper.General);
        editor.viewNode = AccordionUI.DropdownViewTemplate.CreateViewDataFromSkyboxData(SkyboxHandler.SkyboxData);
        currentEnvironmentIndex = 0;
    }

    // Adding aspect ratio option view data
    private void CreateAspectRationOption()
    {
        // Builds the aspect-ratio dropdown from AspectRatioHandler's data and resets the recorded
        // aspect index to 0.
        AccordionUI.VariableViewData aspectRatio = GenerateDrawableVariable("ASPECTRATIO", "dropdown_normal", VAR_TYPE.INT, "Aspect Ratio").SetSection(SettingSectionHelper.General);
        aspectRatio.viewNode = AccordionUI.DropdownViewTemplate.CreateViewDataFromSkyboxData(AspectRatioHandler.AspectRatioData);
        currentAspectRatioIndex = 0;
    }

    // Adding unit of measuremant option view data
    private void CreateUnitOfMeasurementOption()
    {
        AccordionUI.VariableViewData unitMeasure = GenerateDrawableVariable("UNIT_OF_MEASUREMENT", "dropdown_normal", VAR_TYPE.INT, "Unit of Measurement").SetSection(SettingSectionHelper.Advance);
        // The unit options come from UnitConversionController. The recorded index is reset to 0.
        unitMeasure.viewNode = AccordionUI.DropdownViewTemplate.CreateViewDataFromSkyboxData(UnitConversionController.UnitOfMeasurementData());
        currentMeasurementIndex = 0;
    }

    // Adding decimal places option view data
    private void CreateDecimalPlacesOption()
    {
        AccordionUI.VariableViewData decimalPlaces = GenerateDrawableVariable("DECIMAL_PLACES", "dropdown_normal", VAR_TYPE.INT, "Decimal Places").SetSection(SettingSectionHelper.Advance);
        decimalPlaces.viewNode = AccordionUI.DropdownViewTemplate.CreateViewDataFromSkyboxData(UnitConversionController.DecimalPlacesData());
        currentDecimalPlacesIndex = 0;
    }

    // Fetch Data and Assign data to the variable
    private void AssignVariableData(AccordionUI.VariableViewData variable)
    {
        // Looks up a node of the type the entry declares. When the key is missing, the entry is
        // not linked to a node and keeps its values. Unit-convertible floats are assigned to
        // numValue directly, other floats go through SetUnconvertedValue, and unsupported types
        // are only logged.
        var unitConversion = UnitConversionController.Instance;
        string key = variable.varData.key;
        switch (variable.varData.type)
        {
            case VAR_TYPE.FLOAT:
                FloatNode floatNode;
                if (TryGetVariableNode(key, out floatNode))
                {
                    variable.dataValueNode = floatNode;
                    if (IsUnitConvertable(key))
                    {
                        variable.numValue = floatNode.FloatValue;
                    }
                    else
                    {
                        variable.SetUnconvertedValue(floatNode.FloatValue);
                    }
                }
                break;
            case VAR_TYPE.BOOL:
                BoolNode boolNode;
                if (TryGetVariableNode(key, out boolNode))
                {
                    variable.dataValueNode = boolNode;
                    variable.boolValue = boolNode.BoolValue;
                }

                break;
            case VAR_TYPE.INT:
                IntNode intNode;
                if (TryGetVariableNode(key, out intNode))
                {
                    variable.dataValueNode = intNode;
                    variable.numValue = intNode.IntValue;
                }
                break;
            default:
                Utils.Log(string.Format("Unsupported Var Type, Var {0} will not be include on rendering", key));
                break;
        }
    }

    /// <summary>
    /// Reports false when the group returns null for the key, for example when the key is missing.
    /// </summary>
    private bool TryGetVariableNode<T>(string key, out T target) where T : DataNode
    {
        target = variableGroup.GetDataNode<T>(key);
        return target != null;
    }

    // Generate data view for a specific variable and adding it into the settings
    private AccordionUI.VariableViewData GenerateDrawableVariable(string varKey, string drawer, VAR_TYPE varType, string shownName)
    {
        // Each call appends a new entry, so generating the same key twice gives two entries in the
        // list.
        AccordionUI.VariableViewData data = new AccordionUI.VariableViewData();
        data.varData.key = varKey;
        data.varData.type = varType;
        data.SetShownName(shownName)
            .SetVariableViewer(drawer);
        AssignVariableData(data);
        variables.Add(data);
        return data;
    }

    // Listener to value change of our view
    private void OnViewInstanceValueChanged(Component uiElement, AccordionUI.VariableViewData variableViewData)
    {
        // Forwards the element that raised the change, which lets ApplyChange tell slider drags
        // apart from other input.
        ApplyChange(uiElement, variableViewData);
    }

    // Listener to pointer up on the view 
    private void OnSliderViewInstancePointerUp(AccordionUI.VariableViewData variableViewData)
    {
        // Acts only for keys that wait for release. It passes a null element so that the Slider
        // check in ApplyChange lets the change through.
        if (ShouldWaitTillRelease(variableViewData.varData.key))
        {
            ApplyChange(null, variableViewData);
        }
    }

    // Apply change to the right applying function
    private void ApplyChange(Component uiElement, AccordionUI.VariableViewData variableViewData)
    {
        // For the keys that wait for release, changes raised by a Slider are ignored here and
        // applied on pointer up instead, while other elements apply at once. For example, dragging
        // CUT_WALL_HEIGHT does nothing until release, then runs ApplyWallCutHeightChanges once.
        if (ShouldWaitTillRelease(variableViewData.varData.key) && uiElement != null && uiElement is UnityEngine.UI.Slider)
        {
            return;
        }
        // Keys not listed, such as the walking speeds, VR values, head height and graphics
        // quality, have no immediate effect. They are picked up only by ApplyAllFromClose when the
        // popup closes.
        switch (variableViewData.varData.key)
        {
            case "AERIAL_CAMERA_HEIGHT_SCALE":
                ApplyCameraAerialHeightScale();
                break;
            case "ALLOW_CAM_AUTO_LVL":
            case "CAM_AUTO_LVL_TIME":
            case "CAM_ANGLE_LVL":
                OnAutoLevelValueChange();
                ApplyAutoLeveling();
                break;
            case "MIN_SIGNIFICANT_ROOM_AREA":
                ApplyMinSignificantRoomSettings();
                break;
            case "ENVIRONMENT":
                ApplySkybox();
                break;
            case "ASPECTRATIO":
                ApplyAspectRatio();
                break;
            case "UNIT_OF_MEASUREMENT":
                ApplyUnitMeasurement();
                break;
            case "DECIMAL_PLACES":
                ApplyDecimalPlaces();
                break;
            case "CUT_WALL_HEIGHT":
                ApplyWallCutHeightChanges();
                break;
            case "AMBIENT_BRIGHTNESS":
                ApplyAmbientLight();
                break;
            case "SUNLIGHT_BRIGHTNESS":
                ApplySunlightBrightness();
                break;
            case "DOWNLIGHT_BRIGHTNESS":
                ApplyDownlightIntensity();
                break;
            case "CAMERA_DEFAULT_ANGLE":
                ApplyCameraViewAngle();
                break;
            case "INDOOR_WALL_THICKNESS":
            case "OUTDOOR_WALL_THICKNESS":
                ApplyWallThicknessSettings();
                break;
        }
    }

    // Check If a variable need to listen for pointer up event
    private bool ShouldWaitTillRelease(string key)
    {
        // These are the keys whose Apply methods trigger a room update, a wall re-render or a
        // return to aerial mode.
        return key == "MIN_SIGNIFICANT_ROOM_AREA" ||
          key == "CUT_WALL_HEIGHT" ||
          key == "AERIAL_CAMERA_HEIGHT_SCALE";
    }

    /// <summary>
    /// For both height sliders, sets the maximum stored under float_range/max to 3 base units
    /// converted to the current unit. It then reloads each entry's value from its node.
    /// </summary>
    public void ResetConvertedViews()
    {
        foreach (string key in new[] { "HEAD_HEIGHT", "VR_CHAR_HEIGHT" })
        {
            ViewInstance vi = modelView.GetViewInstance(key); // Get a viewInstance
            vi.drawableVariable.viewNode.FindChild<DataNode>("float_range").FindChild<FloatNode>("max").SetFloat(UnitConversionController.Instance.GetConvertedValue(3f)); // Reset the max values

            AssignVariableData(vi.drawableVariable); // Re-Assign variable data
        }
    }

    /// <summary>
    /// The maximum is the largest room dimension. Outside metres it is converted and rounded up to
    /// a whole number, so a converted 32.4 becomes 33, while in metres the raw value is kept. The
    /// entry is then reloaded and redrawn.
    /// </summary>
    public void ResetMinSignificantRange()
    {
        float roomMaxDimention = ArchRoom.RoomsMaxDimension();
        if (UnitConversionController.Instance.GetCurrentUnit() != "m")
        {
            roomMaxDimention = (int)System.Math.Ceiling(UnitConversionController.Instance.GetConvertedValue(roomMaxDimention));
        }
        ViewInstance viewInstance = modelView.GetViewInstance("MIN_SIGNIFICANT_ROOM_AREA");
        viewInstance.drawableVariable.viewNode.FindChild<DataNode>("float_range").FindChild<FloatNode>("max").SetFloat(roomMaxDimention);

        AssignVariableData(viewInstance.drawableVariable);
        viewInstance.UpdateView();
    }

    /// <summary>
    /// Lists the six keys whose float values AssignVariableData writes directly to numValue instead
    /// of through SetUnconvertedValue.
    /// </summary>
    public static bool IsUnitConvertable(string varKey)
    {
        return varKey.Equals("CUT_WALL_HEIGHT") || varKey.Equals("MIN_SIGNIFICANT_ROOM_AREA") || varKey.Equals("HEAD_HEIGHT") || varKey.Equals("VR_CHAR_HEIGHT") || varKey.Equals("INDOOR_WALL_THICKNESS") || varKey.Equals("OUTDOOR_WALL_THICKNESS");
    }
    #endregion
}
