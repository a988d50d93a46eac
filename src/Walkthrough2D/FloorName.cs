/*
 * Shows a floor's name as flat text under its plan in the 2D preview. Create makes an entity with
 * this component, stores it in the entity's cache as its floor name reference, and makes a styled
 * TextMeshPro object the entity's core. The other methods work on that label, so Create must come
 * first. The caller then parents the label under a holder from CreateFloorNameHolder, places it,
 * and sets its text, width and font size.
 */
using TMPro;
using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// The name of a floor, written under its plan in the 2D preview layout.
    /// </summary>
    public class FloorName : BaseComponent
    {
        const string HOLDER_NAME = "FloorNameHolder";
        const string GAMEOBJECT_NAME = "FloorName";

        public Storey storey { get; private set; }

        private TextMeshPro label;

        public static GameObject CreateFloorNameHolder()
        {
            GameObject floorNameHolder = new GameObject(HOLDER_NAME);
            var transform = floorNameHolder.transform;
            // Turned 90° about X so the text lies flat and faces a camera looking straight down,
            // 0.05 above the floor so it is drawn over the plan.
            transform.localEulerAngles = new Vector3(90f, 0f, 0f);
            transform.localPosition = new Vector3(0f, 0f + 0.05f, 0f);
            return floorNameHolder;
        }

        public static FloorName Create(Storey storey)
        {
            BaseEntity entity = BaseEntity.Create();
            FloorName floorName = entity.cached.floorNameReference = entity.AddComponent<FloorName>();
            floorName.storey = storey;

            GameObject go = new GameObject(GAMEOBJECT_NAME);
            TextMeshPro textMesh = go.AddComponent<TextMeshPro>();
            textMesh.alignment = TextAlignmentOptions.Center;
            textMesh.color = UITheme.text_color.color;
            textMesh.fontStyle = FontStyles.Bold;
            textMesh.enableWordWrapping = false;
            textMesh.isOrthographic = true;
            textMesh.overflowMode = TextOverflowModes.Overflow;
            floorName.label = textMesh;

            entity.core.SetCore(go);
            return floorName;
        }

        public void SetTransform(Transform parent)
        {
            // With worldPositionStays false, the label takes the holder's rotation, and
            // SetPosition's value is relative to the holder.
            label.transform.SetParent(parent, false);
        }

        public void SetPosition(Vector3 localPosition)
        {
            label.transform.localPosition = localPosition;
        }

        public void SetName(string name)
        {
            label.text = name;
        }

        /// <summary>
        /// Keeps the name the same size on screen, whatever the zoom of the camera.
        /// </summary>
        public void SetFontScaleFactor(MmCamera camera)
        {
            // Orthographic size over half the pixel height gives world units per pixel: a size of
            // 10 at 1000 pixels gives 0.02. With a canvas scale of 1 and an h2 size of 24, the
            // font size is 0.48.
            float cameraSize = camera.orthographicSize / (camera.unityCamera.pixelHeight / 2f);
            cameraSize *= UIHelper.canvasScaleFactor;
            label.fontSize = UITheme.text_h2.size * cameraSize;
        }

        /// <summary>
        /// Makes the name as wide as the plan it is written under.
        /// </summary>
        public void SetRectSize(Vector3 size)
        {
            RectTransform rect = label.rectTransform;
            // Only the width changes; the label keeps its height.
            rect.sizeDelta = new Vector2(size.x, rect.sizeDelta.y);
        }
    }
}
