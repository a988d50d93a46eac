// Stand-in for the Advanced Color Picker (namespace AdvancedColorPicker): ColorPicker, its colour and OnColorChanged.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace AdvancedColorPicker
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color>
    {
    }

    /// <summary>
    /// Nothing in this stub ever raises OnColorChanged, unlike the real picker, which raises it as
    /// the user picks.
    /// </summary>
    public class ColorPicker : MonoBehaviour
    {
        /// <summary>Raised with the new colour each time the picked colour changes.</summary>
        public ColorChangedEvent OnColorChanged = new ColorChangedEvent();
    }
}
