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

    public class ColorPicker : MonoBehaviour
    {
        [SerializeField]
        Color color = Color.red;

        /// <summary>Raised with the new colour each time the picked colour changes.</summary>
        public ColorChangedEvent OnColorChanged = new ColorChangedEvent();

        public Color CurrentColor
        {
            get { return color; }
            set
            {
                if (color == value) return;
                color = value;
                OnColorChanged.Invoke(color);
            }
        }
    }
}
