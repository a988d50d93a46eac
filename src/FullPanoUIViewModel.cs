/*
 * Shows a full-screen 360 photo. Open hides every other canvas and the main camera, animates a
 * holder in, enables the panoramic camera and requests the texture through the shared photo
 * downloader. A black texture and a progress loader are shown until OnFinishedRequest360 applies
 * the result. Dragging rotates the panoramic camera with clamped pitch. SetPanoramicElements must
 * come before Open, OnDrag and Close, and Open before Close, because Close uses the canvases and
 * camera that Open captured.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class FullPanoUIViewModel : MonoBehaviour, IDragHandler
{
    private PanoramicUIViewModel.UIElements elements;
    [SerializeField] private APEXButton exitButton;
    [SerializeField] private RectTransform holder;
    [SerializeField] private Image loader;

    /// <summary>
    /// Degrees of rotation per pixel of drag, so a 100-pixel drag turns the camera by 10 degrees.
    /// </summary>
    private const float ROT_SPD = 0.1f;
    private const float PITCH_EXTENT = 70;
    /// <summary>
    /// Running total of the pitch actually applied. It is never reset, so it carries over between
    /// openings.
    /// </summary>
    private float accumulatedPitch;

    private Text progressText;
    private RectTransform holderRectTF;
    private CanvasGroup holderCanvasGroup;

    private Camera mainCamera;

    private float speed = 5f;
    private const float ZOOM_OUT_EXTENT = 2f;
    private float accumulatedZoomOut;

    private Canvas[] availableCanvas;
    private Canvas myCanvas;

    /// <summary>
    /// Built once in Awake and shown while a 360 texture is loading.
    /// </summary>
    private Texture2D blackTexture;

    private void Awake()
    {
        exitButton.onClick.AddListener(Close);
        holderRectTF = holder.transform as RectTransform;
        holderCanvasGroup = holder.GetComponent<CanvasGroup>();
        myCanvas = GetComponent<Canvas>();

        exitButton.BindSelectableColor();
        ColorBlock cb = ColorBlock.defaultColorBlock;
        cb.BindOutlineColorBlock();
        var image = exitButton.transform.parent.GetComponent<Graphic>();
        APEXButton.ListenButtonStateForGraphics(exitButton, cb, image);

        progressText = loader.GetComponentInChildren<Text>();
        blackTexture = CreateColoredTexture(Color.black);
    }

    /// <summary>
    /// Vertical drag pitches the camera and horizontal drag yaws it in the opposite direction.
    /// Example: accumulated 69.5 plus y 1 gives 70.5, which is not below 70, so y becomes 0 and
    /// only the yaw applies. The Slerp then strips roll. Because Slerp clamps t, once Time.time
    /// passes 1 roll is removed completely.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        var panoramicCam = elements.panoramicCamera;

        var y = eventData.delta.y * ROT_SPD;
		var x = eventData.delta.x * -ROT_SPD;

        if (Mathf.Abs(accumulatedPitch + y) < PITCH_EXTENT) accumulatedPitch += y;
        else y = 0;

        panoramicCam.transform.Rotate(y, x, 0);

        var rot = panoramicCam.transform.rotation.eulerAngles;
        rot.z = 0;
        panoramicCam.transform.rotation = Quaternion.Slerp(panoramicCam.transform.rotation, Quaternion.Euler(rot), Time.time);
    }

    public void SetPanoramicElements(PanoramicUIViewModel.UIElements elements) {
        this.elements = elements;
        elements.panoramicRenderer.material.mainTexture = blackTexture;
    }

    /// <summary>
    /// Relies on availableCanvas captured by Open, and skips this viewer's own canvas.
    /// </summary>
    public void ActivatateCanvases(bool state) {
        foreach (var c in availableCanvas) {
            if(c != myCanvas) c.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// The holder stays non-interactable until its 0.25 s scale-in completes, so clicks during the
    /// animation are ignored. The downloader is switched to this component here and reverted in
    /// OnFinishedRequest360.
    /// </summary>
    public void Open(PhotoNode spriteNode)
    {
        availableCanvas = FindObjectsOfType<Canvas>();
        ActivatateCanvases(false);

        mainCamera = Camera.main;
        mainCamera.gameObject.SetActive(false);

        holderRectTF.gameObject.SetActive(true);
        holderCanvasGroup.interactable = false;
        holderCanvasGroup.alpha = 0;
        holderCanvasGroup.DOFade(1, 0.15f);

        holderRectTF.localScale = Vector3.zero;
        holderRectTF.DOScale(1, 0.25f).SetEase(Ease.InOutQuad).
            OnComplete(() => {
                holderCanvasGroup.interactable = true;
            });

        elements.panoramicCamera.gameObject.SetActive(true);

        elements.photoDownloader.ChangeMonohandler(this);
        elements.panoramicRenderer.material.mainTexture = blackTexture;
        elements.photoDownloader.Request360Texture(spriteNode, OnFinishedRequest360, OnProgressUpdate);
		ActivateLoader(true);
    }

    /// <summary>
    /// A 2x2 texture has 4 pixels, each filled with the color. Apply uploads them so the texture
    /// can be rendered.
    /// </summary>
    private static Texture2D CreateColoredTexture(Color32 color)
    {
        Texture2D texture = new Texture2D(2, 2);
        int size = texture.GetPixels().Length;
        Color[] colors = new Color[size];
        for (int i = 0; i < size; i++)
        {
			colors[i] = color;
        }
        texture.SetPixels(colors);
        texture.Apply();
        return texture;
    }

    private void ActivateLoader(bool state) {
        loader.gameObject.SetActive(state);
    }

    /// <summary>
    /// Progress runs from 0 to 1. For example, 0.37 shows "37" and sets the loader a little over a
    /// third full.
    /// </summary>
    private void OnProgressUpdate(float progress)
    {
        progressText.text = Mathf.RoundToInt(progress * 100).ToString();
        loader.fillAmount = progress;
    }

    private void OnFinishedRequest360(bool state, Texture2D texture)
    {
        ActivateLoader(false);
        elements.panoramicRenderer.material.mainTexture = texture;
        elements.photoDownloader.RevertToDefaultMonoHandler();
    }

    /// <summary>
    /// Interactivity is cut before the tweens start. Scaling reaches 0 after 0.15 s, and the holder
    /// is deactivated when the 0.25 s fade completes.
    /// </summary>
    private void Close()
    {
        ActivatateCanvases(true);

        mainCamera.gameObject.SetActive(true);
        holderCanvasGroup.interactable = false;

        holderCanvasGroup.DOFade(1, 0.25f).OnComplete(() => {
            holderRectTF.gameObject.SetActive(false);
        });
        holderRectTF.DOScale(0, 0.15f).SetEase(Ease.InOutQuad);
        elements.panoramicCamera.gameObject.SetActive(false);
    }

    private void MoveCamera(Vector3 direction)
    {
        elements.panoramicCamera.transform.localPosition += (direction * speed);
    }

    /// <summary>
    /// Unit vector from the camera toward its local origin. It returns zero at the origin, which
    /// avoids dividing by a zero length.
    /// </summary>
    private Vector3 ReturnDirection
    {
        get
        {
            var direction = Vector3.zero - elements.panoramicCamera.transform.localPosition;
            var length = direction.magnitude;
            return length > 0 ? direction / length : Vector3.zero;
        }
    }

    private Vector3 ExpandViewDirection => elements.panoramicCamera.transform.forward * -1;

    /// <summary>
    /// Keeps accumulatedZoomOut within -2 to 0. At -1.8, a scroll of -0.3 would reach -2.1, so it
    /// is ignored. A positive scroll moves the camera toward the origin by scroll times 5, while a
    /// negative one moves it backward along its view.
    /// </summary>
    private void HandleMouseScroll()
    {
        var scroll = Input.GetAxis("Mouse ScrollWheel");
        if (accumulatedZoomOut + scroll < -ZOOM_OUT_EXTENT) return;
        accumulatedZoomOut += scroll;
        accumulatedZoomOut = Mathf.Min(accumulatedZoomOut, 0);

        if (scroll > 0)
        {
            var dir = ReturnDirection * scroll;
            MoveCamera(dir);
        }
        else if (scroll < 0)
        {
            var posMagnitude = Mathf.Abs(scroll);
            var dir = ExpandViewDirection * posMagnitude;
            MoveCamera(dir);
        }
    }
}
