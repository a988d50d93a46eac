/*
 * Shows the net internal, gross internal and gross external areas of the building, each summed
 * over every storey from the lowest upward, on a preview canvas and on a second panel under the
 * aspect-ratio handler. Generate builds the canvas from a Resources prefab the first time, when no
 * handler instance exists yet. Later calls reuse that canvas, re-point its camera, rewrite all
 * values and leave it hidden. Show and Hide then switch the canvas, its layout group and the
 * disclaimer capture state together, and Clean only hides.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Walkthrough2D.Preview
{
    public class SetupPropertyAreaValues : IGenerateWalkthrough2D, ICleanWalkthrough2D
    {
        /// <summary>
        /// MonoBehaviour on the instantiated canvas prefab. It caches the value text fields and
        /// exposes a static instance so the layout code can read the canvas and its height.
        /// </summary>
        public class MonoPropertyAreaUIHandler : MonoBehaviour
        {
            private static MonoPropertyAreaUIHandler _instance;

            private Canvas _previewCanvas;

            private TextMeshProUGUI _netInternalAreaText;
            private TextMeshProUGUI _grossInternalAreaText;
            private TextMeshProUGUI _grossExternalAreaText;

            private float _netInternalArea;
            private float _grossInternalArea;
            private float _grossExternalArea;

            /// <summary>
            /// Area panel height in canvas units. The preview layout adds its own spacing to it and
            /// shrinks the camera's usable screen height by the result.
            /// </summary>
            public float layoutHeight;

            public static MonoPropertyAreaUIHandler instance { get { return _instance; } }

            public Canvas previewCanvas { get { return _previewCanvas; } set { _previewCanvas = value; } }

            /// <summary>
            /// Looked up lazily under the NetInternalArea child, then its ValueText child. The
            /// theme is applied only on the first lookup, and the component is cached after that.
            /// </summary>
            private TextMeshProUGUI netInternalAreaText
            {
                get
                {
                    if (_netInternalAreaText == null)
                    {
                        _netInternalAreaText = Utils.GetComponentInChildren<TextMeshProUGUI>(Utils.GetComponentInChildren<Transform>(transform, "NetInternalArea"), "ValueText");
                        ApplyTextTheme.ApplyArialH2(_netInternalAreaText);
                    }

                    return _netInternalAreaText;
                }
            }

            private TextMeshProUGUI grossInternalAreaText
            {
                get
                {
                    if (_grossInternalAreaText == null)
                    {
                        _grossInternalAreaText = Utils.GetComponentInChildren<TextMeshProUGUI>(Utils.GetComponentInChildren<Transform>(transform, "GrossInternalArea"), "ValueText");
                        ApplyTextTheme.ApplyArialH2(_grossInternalAreaText);
                    }

                    return _grossInternalAreaText;
                }
            }

            private TextMeshProUGUI grossExternalAreaText
            {
                get
                {
                    if (_grossExternalAreaText == null)
                    {
                        _grossExternalAreaText = Utils.GetComponentInChildren<TextMeshProUGUI>(Utils.GetComponentInChildren<Transform>(transform, "GrossExternalArea"), "ValueText");
                        ApplyTextTheme.ApplyArialH2(grossExternalAreaText);
                    }

                    return _grossExternalAreaText;
                }
            }

            /// <summary>
            /// Write-only. Each set stores the value and reformats the cached text at once, so the
            /// first set also triggers the text lookup.
            /// </summary>
            public float netInternalArea
            {
                set
                {
                    this._netInternalArea = value;

                    netInternalAreaText.text = ScalarConversion.ShowAsUnitSq(value);
                }
            }

            public float grossInternalArea
            {
                set
                {
                    this._grossInternalArea = value;

                    grossInternalAreaText.text = ScalarConversion.ShowAsUnitSq(value);
                }
            }

            public float grossExternalArea
            {
                set
                {
                    this._grossExternalArea = value;

                    grossExternalAreaText.text = ScalarConversion.ShowAsUnitSq(value);
                }
            }

            /// <summary>
            /// Searched from the canvas transform on every access rather than cached, so it needs
            /// previewCanvas to be assigned first.
            /// </summary>
            public RectTransform previewLayOutGroup
            {
                get
                {
                    return UIHelper.FindObject<RectTransform>(_previewCanvas.transform, "LayoutGroup");
                }
            }

            public RectTransform disclaimerPanelRect
            {
                get
                {
                    return UIHelper.FindObject<RectTransform>(_previewCanvas.transform, "DisclaimerPanel");
                }
            }

            /// <summary>
            /// Each access repeats the search and reapplies the theme.
            /// </summary>
            public TextMeshProUGUI disclaimerText
            {
                get
                {
                    var dt = UIHelper.FindObject<TextMeshProUGUI>(_previewCanvas.transform, "DisclaimerText");
                    ApplyTextTheme.ApplyArialH2(dt);
                    return dt;
                }
            }

            /// <summary>
            /// Sets the static instance. Generate also calls it directly right after AddComponent,
            /// so instance points at the new handler before anything else reads it.
            /// </summary>
            internal void Awake()
            {
                _instance = this;
            }

            /// <summary>
            /// Each value text's parent is the group that holds its TitleText, so this restyles the
            /// three titles.
            /// </summary>
            private void Start()
            {
                SetupPropertyAreaValues.ChangeStyleOfTitleText(netInternalAreaText.transform.parent);
                SetupPropertyAreaValues.ChangeStyleOfTitleText(grossInternalAreaText.transform.parent);
                SetupPropertyAreaValues.ChangeStyleOfTitleText(grossExternalAreaText.transform.parent);
            }

            /// <summary>
            /// Shows the Area UI
            /// </summary>
            public void Show(bool capturePreview = false)
            {
                this.gameObject.SetActive(true);

                // The layout group stays active only in capture preview. Anywhere else it is
                // hidden even while the canvas is shown.
                previewLayOutGroup.gameObject.SetActive(capturePreview);
                SetAreaUIPosition(AspectRatioHandler.screenShotUIAreaPosition);

                // Disclaimer capture follows the same flag, so a plain Show also clears any
                // capture state left over from before.
                if (capturePreview)
                    CameraController.self.disclaimerController.Capture(true);
                else
                    CameraController.self.disclaimerController.Capture(false);
            }

            /// <summary>
            /// Hides the Area UI
            /// </summary>
            public void Hide(bool capturePreview = false)
            {
                // Hide always turns disclaimer capture off, whatever the flag.
                this.gameObject.SetActive(false);

                previewLayOutGroup.gameObject.SetActive(capturePreview);

                CameraController.self.disclaimerController.Capture(false);
            }

            private void SetAreaUIPosition(Vector2 position)
            {
                previewLayOutGroup.anchoredPosition = position;
            }
        }

        /// <summary>
        /// Resources path of the canvas prefab, used unless the constructor is given another.
        /// </summary>
        const string UI_PREFAB_PATH = "UI_v2/PropertyAreaCanvas";
        string _prefabPath = UI_PREFAB_PATH;

        public SetupPropertyAreaValues() { }
        public SetupPropertyAreaValues(string prefabPath)
        {
            this._prefabPath = prefabPath;
        }

        public void Generate(W2DStructure structure)
        {
            var instance = MonoPropertyAreaUIHandler.instance;

            if (MonoPropertyAreaUIHandler.instance == null)
            {
                // Runs only while no handler exists, so a single canvas is shared by later
                // Generate calls.
                GameObject go = (GameObject)GameObject.Instantiate(Resources.Load(_prefabPath));

                go.name = "PreviewCanvas";

                var trans = go.GetComponentsInChildren<Transform>(true);

                // Set layer to Preview
                int layer = LayerMask.NameToLayer("Preview");
                // Moves every transform, inactive ones included, onto the Preview layer.
                for (int i = 0, count = trans.Length; i < count; i++)
                {
                    trans[i].gameObject.layer = layer;
                }

                instance = go.AddComponent<MonoPropertyAreaUIHandler>();
                instance.previewCanvas = go.GetComponent<Canvas>();
                // Screen Space Camera lets the canvas render through the structure's own camera.
                instance.previewCanvas.renderMode = RenderMode.ScreenSpaceCamera;
                instance.previewCanvas.worldCamera = structure.camera.unityCamera;

                UIHelper.previewCanvasScaler = go.GetComponent<CanvasScaler>();
                UIHelper.Init();


                instance.Awake();

                // Stretches the canvas rect on all sides with a centred pivot and resets its
                // scale.
                UIHelper.ChangeAnchor(instance.transform as RectTransform, UIAnchor.ALLSTRETCH, new Vector2(0.5f, 0.5f));
                instance.transform.localScale = Vector3.one;

                instance.layoutHeight = 132.62f;
            }

            ShowAspectAreaView();

            // Runs on every call, so a reused canvas follows the current structure's camera.
            instance.previewCanvas.worldCamera = structure.camera.unityCamera;

            // Set Values
            instance.netInternalArea = GetNetInternalArea();
            instance.grossInternalArea = GetGrossInternalArea();
            instance.grossExternalArea = GetGrossExternalArea();

            // Forces the layout group's rect transforms to update after the value texts change.
            instance.previewLayOutGroup.ForceUpdateRectTransforms();

            // Generate leaves the canvas hidden. Show must be called to display it.
            instance.Hide();
        }

        /// <summary>
        /// Writes the same three sums into legacy Text fields under the aspect-ratio handler and
        /// restyles their titles. The LayoutGroup there is then scaled uniformly, e.g. a scale
        /// factor of 1.5 gives a local scale of (1.5, 1.5, 1.5).
        /// </summary>
        public void ShowAspectAreaView()
        {
            var transform = CameraController.self.aspectRationHandler.transform;

            var netParent = UIHelper.FindObject<Transform>(transform, "NetInternalArea");
            var grossParent = UIHelper.FindObject<Transform>(transform, "GrossInternalArea");
            var gearParent = UIHelper.FindObject<Transform>(transform, "GrossExternalArea");
            var rebuildLayout = UIHelper.FindObject<RectTransform>(transform, "LayoutGroup");

            var netInterbalAreaText = netParent.Find("ValueText").GetComponent<Text>();
            ApplyTextTheme.ApplyArialH2(netInterbalAreaText);
            ChangeStyleOfTitleText(netParent);

            var grossInternalAreaText = grossParent.Find("ValueText").GetComponent<Text>();
            ApplyTextTheme.ApplyArialH2(grossInternalAreaText);
            ChangeStyleOfTitleText(grossParent);

            var grossExternalAreaText = gearParent.Find("ValueText").GetComponent<Text>();
            ApplyTextTheme.ApplyArialH2(grossExternalAreaText);
            ChangeStyleOfTitleText(gearParent);

            netInterbalAreaText.text = ScalarConversion.ShowAsUnitSq(GetNetInternalArea());
            grossInternalAreaText.text = ScalarConversion.ShowAsUnitSq(GetGrossInternalArea());
            grossExternalAreaText.text = ScalarConversion.ShowAsUnitSq(GetGrossExternalArea());

            rebuildLayout.localScale = Vector3.one * UIHelper.canvasScaleFactor;
        }

        /// <summary>
        /// Change Title Font Style
        /// </summary>
        /// <param name="target"></param>
        public static void ChangeStyleOfTitleText(Transform target)
        {
            // Find Text
            Text titleText = target.Find("TitleText").GetComponent<Text>();
            // Looks up both text types on TitleText. The legacy Text is styled when it exists, and
            // the TextMeshPro one otherwise.
            TextMeshProUGUI titleTMPText = target.Find("TitleText").GetComponent<TextMeshProUGUI>();

            // Check if text has not null
            if (titleText != null)
            {
                // Change to normal
                titleText.fontStyle = FontStyle.Normal;

                ApplyTextTheme.ApplyArialH2(titleText, true);

                // Change color
                titleText.color = UITheme.text_color.color;
            }
            else
            {
                // Change to new font
                ApplyTextTheme.ApplyArialH2(titleTMPText, true);

                // Change color
                titleTMPText.color = UITheme.text_color.color;
            }
        }

        /// <summary>
        /// Only hides the shared canvas and keeps it for the next Generate.
        /// </summary>
        public void Clean(W2DStructure structure)
        {
            if (MonoPropertyAreaUIHandler.instance != null)
                MonoPropertyAreaUIHandler.instance.Hide();
        }

        public float GetGrossExternalArea()
        {
            return GetPropertyArea(delegate (Storey storey) {
                return storey.GetGEA();
            });
        }

        public float GetGrossInternalArea()
        {
            return GetPropertyArea(delegate (Storey storey) {
                return storey.GetGIA();
            });
        }

        public float GetNetInternalArea()
        {
            return GetPropertyArea(delegate (Storey storey) {
                return storey.GetNIA();
            });
        }

        /// <summary>
        /// Walks the storey chain from Storey.lowest through nextAbove until it reaches null,
        /// adding the selector's result for each storey. For example, storeys giving 60 and 40
        /// return 100. With no lowest storey the loop never runs, and the result is 0.
        /// </summary>
        private float GetPropertyArea(Func<Storey, float> method)
        {
            float value = 0f;

            for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
            {
                value += method.Invoke(storey);
            }

            return value;
        }
    }
}
