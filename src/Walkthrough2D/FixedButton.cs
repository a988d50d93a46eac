/*
 * Cancels the click on its button when the pointer moves more than 0.5 cm between press and
 * release. The pixel distance is converted with ScalarConversion.PixelsToCentimeters, so drags do
 * not count as clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Walkthrough2D
{
	[RequireComponent (typeof(APEXButton))]
	public sealed class FixedButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
		const float CM_SENSITIVITY = 0.5f;

		Vector2 _initialPointerPosition;

		void IPointerDownHandler.OnPointerDown (PointerEventData eventData)
		{
			_initialPointerPosition = eventData.position;
		}

		void IPointerUpHandler.OnPointerUp (PointerEventData eventData)
		{
			if (ScalarConversion.PixelsToCentimeters (Vector2.Distance (_initialPointerPosition, eventData.position)) > CM_SENSITIVITY) {
				eventData.eligibleForClick = false;
			}
		}
	}
}
