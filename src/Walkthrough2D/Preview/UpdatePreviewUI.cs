/*
 * Each update reads the preview structure's click input to switch the on-screen disclaimer between
 * its static text and an editable, draggable input field. A click that starts inside the
 * disclaimer bounds opens the field with the disclaimer's position and text. A click elsewhere,
 * Enter or Escape writes the field back to the disclaimer and destroys the field. State lives on
 * the shared CameraController instance and its disclaimer controller, which are fetched again on
 * every call.
 */
using UnityEngine;

namespace Walkthrough2D.Preview
{
    public class UpdatePreviewUI : IUpdateWalkthrough2D
    {
        private PreviewStructure previewStructure;
        private CameraController cameraController;
        private DisclaimerController disclaimerController;

        public void Update(W2DStructure structure)
        {
            // The cast result is used without a null check, so Update expects a PreviewStructure.
            previewStructure = structure as PreviewStructure;

            cameraController = CameraController.self;
            disclaimerController = cameraController.disclaimerController;

            if (previewStructure.input.clickStart)
            {
                if (disclaimerController.IsOverDisclaimerBounds(previewStructure.input.clickCurrentScreenPosition))
                {
                    if (!disclaimerController.IsEditing)
                    {
                        disclaimerController.CreateDraggableInputField();
                        StartEditDisclaimer();
                    }
                }
                else
                {
                    var hasFlexibleDraggableObject = previewStructure.input.clickStartRaycastResults.HasComponent<FlexibleDraggableObject>();

                    // A click that starts over UI holding a FlexibleDraggableObject returns here,
                    // so it skips ending the edit and also skips the key and visibility checks
                    // below.
                    if (previewStructure.input.clickCycleOverUI && hasFlexibleDraggableObject)
                        return;

                    if (disclaimerController.IsEditing)
                    {
                        FinishEditDisclaimer();
                    }
                }
            }

            // Keys are checked even on frames without a click, and each editing step returns early
            // when no draggable field exists, so Enter or Escape while not editing changes
            // nothing.
            UpdateInputs();

            // Hiding the disclaimer during editing ends the edit, so the field is not left on
            // screen.
            if (!disclaimerController.IsShown && disclaimerController.IsEditing)
                CancelEditDisclaimer();
        }

        private void UpdatePosition(bool isEditing)
        {
            if (disclaimerController.draggableInputField == null) return;

            // Starting an edit moves the field onto the disclaimer, and finishing moves the
            // disclaimer to wherever the field was dragged.
            if (isEditing)
                disclaimerController.draggableInputField.draggableTransform.position = disclaimerController.disclaimerTransform.position;
            else
                disclaimerController.disclaimerTransform.position = disclaimerController.draggableInputField.draggableTransform.position;
        }

        private void CopyEditDisclaimer(bool isEditing)
        {
            if (disclaimerController.draggableInputField == null) return;

            if (isEditing)
                disclaimerController.draggableInputField.editInputField.inputField.text = disclaimerController.disclaimerText.text;
            else
            {
                disclaimerController.disclaimerText.text = disclaimerController.draggableInputField.editInputField.inputField.text;
                // The committed text is also stored on the camera controller.
                cameraController.disclaimerText = disclaimerController.disclaimerText.text;
            }
        }

        private void Show(bool isEditing)
        {
            if (disclaimerController.draggableInputField == null) return;

            if (isEditing)
            {
                disclaimerController.draggableInputField.draggableTransform.gameObject.SetActive(true);

                // The static disclaimer stays hidden while its editable copy is shown.
                disclaimerController.disclaimerTransform.gameObject.SetActive(false);

                disclaimerController.draggableInputField.editInputField.ActivateInputField();

                disclaimerController.UpdateDraggabeInputFieldPosition();
            }
            else
            {
                // The size is copied before the field is destroyed, so a resized field passes its
                // size on to the disclaimer text.
                disclaimerController.disclaimerText.rectTransform.sizeDelta = disclaimerController.draggableInputField.draggableInputFieldRect.sizeDelta;

                disclaimerController.draggableInputField.editInputField.DeactivateInputField();

                disclaimerController.disclaimerTransform.gameObject.SetActive(disclaimerController.IsShown);

                disclaimerController.DestroyDraggableInputField();

                disclaimerController.UpdateDisclaimerTextPosition();
            }
        }

        private void UpdateInputs()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelEditDisclaimer();
            }

            if (Utils.WasEnterHit())
            {
                FinishEditDisclaimer();
            }
        }

        private void StartEditDisclaimer()
        {
            UpdatePosition(true);
            CopyEditDisclaimer(true);

            Show(true);
        }

        /// <summary>
        /// Position and text are copied before Show(false), because Show destroys the field they
        /// read from.
        /// </summary>
        private void FinishEditDisclaimer()
        {
            UpdatePosition(false);
            CopyEditDisclaimer(false);

            Show(false);
        }

        private void CancelEditDisclaimer()
        {
            // Cancelling writes back the edited position and text, the same as finishing.
            FinishEditDisclaimer();
        }
    }
}
