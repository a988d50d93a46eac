/*
 * Drives the preview mode. It lists the generators that build the preview and the per-frame
 * runners that handle input and selection in it, and it exposes its structure's preview flags
 * read-only. Show records whether the preview was already active and whether to animate, clears
 * capture mode and shows the target. A coroutine then waits until the camera transition ends
 * before showing or hiding the room label settings. Capture sets capture mode, which makes
 * AnimationTransitionPreview skip its camera move, and takes the capture one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.EventSystems;


namespace Walkthrough2D.Preview
{
    public class PreviewController : W2DController<PreviewStructure>
    {
        #region Public properties

        public bool isTransitioning
        {
            get { return structure.isTransitioning; }
        }

        public bool isCapturePreview
        {
            get { return structure.isCapturePreviewMode; }
        }

        public bool isOnPreviewMode
        {
            get {  return structure.isOnPreviewMode; }
        }

        public bool isOn2DViewMode
        {
            get {  return structure.isOn2DViewMode; }
        }

        public Action OnCaptureFinished;
        public Action OnCapture3DPreview;

        #endregion

        #region Controller overrides

        /// <summary>
        /// AnimationTransitionPreview sits last, after the storeys and their room labels are
        /// generated, since its arrival callback refreshes those labels.
        /// </summary>
        protected override IGenerateWalkthrough2D[] OnAdditionalGenerators()
        {
            return new IGenerateWalkthrough2D[]
            {
                //Initialize
                new InitialPreviewSetup(),
                new PreviewCleaner(),
                new CleanStructure(),
                new CreateHolders("Preview-Holder", true, true),
                new CreateCamera("Preview-Camera", "Preview"),
                new SetupGlobalHolderChildren(),
            
                //GenerateReferences
                new GenerateReference(),
            
                //Initialize Camera
                new SetupPreviewCamera(),
            
                //Properties
                new SetScaleFactor(),
            
                //Generate contents
                new GenerateMultipleStoreys(),
                new SetupPropertyAreaValues(),
                new SetupPreviewLayout(),
                new CreateLogosAndWatermark(),
                //Set Layers
                new SetAllLayers("Preview"),
                
                //ModeSwitch
                new ChangeViewMode(),
            
                //Transition
                new AnimationTransitionPreview(),
            };
        }
        
        /// <summary>
        /// SetInputState comes first, so the later runners read this frame's click flags.
        /// </summary>
        protected override IUpdateWalkthrough2D[] OnAdditionalRunners()
        {
            return new IUpdateWalkthrough2D[]
            {
                new SetInputState(),
                new Sketch.GetInputSelectableReferences(),
                new Sketch.GetSelectedObjects(), // We populate an object.
                new RemoveSelectionOnUIClicks(),
                new Sketch.CloseOpenedToolbarMenu(),
                new Sketch.SelectAndDeselectObjects(),
                new UpdatePreviewUI(),
                new Sketch.MoveSelectedObjects(), // We move objects.
                new ChangeViewMode(),
                new Sketch.UpdateSelectedRoomLabelEditInputField()
            };
        }

        #endregion

        protected override void InitializeStructure()
        {
            base.InitializeStructure();
        }

        #region Contorls

        public void Show(Transform target, bool flag, bool animated)
        {
            // True only when showing while the preview is already active; hiding always clears it.
            structure.isTransitioningWhileActive = flag ? structure.isActive : false;

            structure.isTransitionAnimated = animated;
            structure.isCapturePreviewMode = false;
            Show(target, flag);
            CameraController.self.Apply2DAA(flag);
            StopCoroutine(DelayShow(flag));
            // The room label button waits for the transition to finish before it changes.
            StartCoroutine(DelayShow(flag));
        }
        
        IEnumerator DelayShow(bool flag)
        {
            // Polls once per frame. isTransitioning is set by AnimationTransitionPreview when its
            // camera move starts and cleared in its arrival callback.
            while (isTransitioning)
            {
                yield return null;
            }
            ShowRoomLabelButton(flag);
        }

        RoomLabelSetting rlSetting;

        public void Capture(Transform target, bool flag, bool animated)
        {
            structure.isCapturePreviewMode = true;
            // Does nothing when the camera controller is already in preview mode.
            if (CameraController.self.modeStatus != CameraController.modePreview)
            {
                structure.isTransitioningWhileActive = flag ? structure.isActive : false;
                structure.isTransitionAnimated = animated;
                Show(target, flag);
                // Runs on a later frame, after Show has returned: it shows the property area UI,
                // takes the capture, then hides the UI again.
                Utils.CallMethodNextFrame(() =>
                {
                    SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.Show(structure.isCapturePreviewMode);
                    structure.CapturePreviewMode();
                    SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.Hide(false);
                });
            }
        }

        private void ShowRoomLabelButton(bool show)
        {
            if (show)
            {
                // Created and initialised on first show, then reused and shown again on later
                // calls; hiding before any show does nothing.
                if (rlSetting == null)
                {
                    rlSetting = RoomLabelSetting.Create();
                    rlSetting.Init(structure);
                }
                else
                {
                    rlSetting.Show(structure);
                }
            }
            else
            {
                if (rlSetting != null)
                    rlSetting.Hide();
            }
        }
            
        #endregion
    }
}
