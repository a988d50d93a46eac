using System;
using UnityEngine;

/// <summary>
/// Base of the views that show 360 degree photos: the camera and the inside-out sphere that shows them,
/// and the full screen viewer.
/// </summary>
public class PanoramicUIViewModel : MonoBehaviour
{
    [Serializable]
    public class UIElements
    {
        public Camera panoramicCamera;
        public Renderer panoramicRenderer;
        /// <summary>
        /// Not saved by Unity serialization, so it has to be assigned at runtime.
        /// </summary>
        [NonSerialized] public ScenePhotoReader photoDownloader;
    }

    public UIElements panoramicElements = new UIElements();

    [SerializeField] protected FullPanoUIViewModel fullPanoView;

    protected void OpenPanorama(PhotoNode photoNode)
    {
        if (fullPanoView == null)
        {
            Debug.LogWarning("No panorama viewer to show " + photoNode.key);
            return;
        }
        // The elements go to the viewer before Open so that it has the camera and the sphere
        // renderer when it opens.
        fullPanoView.SetPanoramicElements(panoramicElements);
        fullPanoView.Open(photoNode);
    }
}
