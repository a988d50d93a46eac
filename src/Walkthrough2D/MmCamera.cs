using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// The camera entity of a 2D view: an orthographic Unity camera looking down on the plan.
    /// </summary>
    public sealed class MmCamera : BaseComponent
    {
        /// <summary>Room left around the plan when the camera is fitted to it.</summary>
        const float BOUNDS_PADDING = 1.1f;
        /// <summary>
        /// Lower bound so that a tiny or empty plan never gives a zero or near-zero orthographic
        /// size.
        /// </summary>
        const float MIN_ORTHOGRAPHIC_SIZE = 1f;

        public Camera unityCamera { get; private set; }

        public new Transform transform
        {
            get { return unityCamera.transform; }
        }

        public float orthographicSize
        {
            get { return unityCamera.orthographicSize; }
            set { unityCamera.orthographicSize = value; }
        }

        public Vector3 position
        {
            get { return unityCamera.transform.position; }
            set { unityCamera.transform.position = value; }
        }

        /// <summary>
        /// The Unity camera lives on its own GameObject, set as the entity's core, and is always
        /// orthographic.
        /// </summary>
        public static MmCamera Create(string name)
        {
            var entity = BaseEntity.Create();
            var mmCamera = entity.AddComponent<MmCamera>();

            var cameraObject = new GameObject(name);
            mmCamera.unityCamera = cameraObject.AddComponent<Camera>();
            mmCamera.unityCamera.orthographic = true;
            entity.core.SetCore(cameraObject);

            return mmCamera;
        }

        /// <summary>
        /// The bounds of everything drawn under <paramref name="root"/>.
        /// </summary>
        public static Bounds GetStructureBounds(Transform root)
        {
            // The default GetComponentsInChildren call leaves out renderers on inactive objects.
            var renderers = root.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                // With no renderers, returns zero-size bounds at the root's position.
                return new Bounds(root.position, Vector3.zero);
            }

            var bounds = renderers[0].bounds;
            for (var i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            return bounds;
        }

        /// <summary>
        /// The height above <paramref name="elevation"/> from which the camera, seeing in perspective, shows as much
        /// of the plan as it shows with its orthographic size.
        /// </summary>
        public static float GetCameraYPositionFromOrthographicSize(Camera camera, float elevation)
        {
            // Example: field of view 60 gives a 30° half angle with tan ≈ 0.577. An orthographic
            // size of 5 then gives 5 / 0.577 ≈ 8.66 above elevation.
            var halfFieldOfView = camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            return elevation + camera.orthographicSize / Mathf.Tan(halfFieldOfView);
        }

        /// <summary>
        /// Sets the orthographic size so that the plan area of <paramref name="bounds"/> fits in the view.
        /// </summary>
        public void SetOrthoCameraFromBounds(Bounds bounds)
        {
            // The camera looks down Y, so extents.z is the plan's half height. The width is
            // divided by aspect to turn it into a half height. Example: extents x 8 and z 3 at
            // aspect 2 give max(3, 4) * 1.1 = 4.4.
            var aspect = unityCamera.aspect;
            var halfHeight = bounds.extents.z;
            var halfWidth = aspect > 0f ? bounds.extents.x / aspect : bounds.extents.x;
            orthographicSize = Mathf.Max(Mathf.Max(halfHeight, halfWidth) * BOUNDS_PADDING, MIN_ORTHOGRAPHIC_SIZE);
        }

        public void RotateToTopDownView()
        {
            // A 90° turn about X points the camera's forward straight down -Y.
            transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        }

        public void SetRect(Rect rect)
        {
            unityCamera.rect = rect;
        }
    }
}
