/*
 * Switches the preview between an orthographic 2D plan and a 3D view in which each storey is drawn
 * by its own camera onto a textured quad. Update returns early unless a mode switch has started
 * and no transition is running. It uses callOnce so that Show3DView runs once on entering 3D and
 * Show2DView runs once when leaving a built 3D setup. Show3DView saves each storey's local
 * position, shifts the storey aside, builds one camera under "Parent Camera" and one quad under
 * "Parent Quad" per storey, and subscribes UpdateCameras so the whole setup is rebuilt. Show2DView
 * restores the positions and destroys the cameras, quads, textures and materials.
 */
using static Walkthrough2D.Preview.SetupPropertyAreaValues;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D.Preview
{
	public class ChangeViewMode : IUpdateWalkthrough2D, IGenerateWalkthrough2D
	{
		private PreviewStructure _previewStructure;

		private PreviewController pcontroller;
		/// <summary>
		/// Screen positions of each storey's bounds centre, one per storey in storeyStructures
		/// order, recorded by Show3DView before the storeys are shifted;
		/// CreateRenederTextureAndQuad reads them by the same index to place the quads.
		/// </summary>
		private List<Vector3> screenPointPosition = new List<Vector3>();
		private List<Camera> cameras = new List<Camera>();

		/// <summary>
		/// Set true once Show3DView has built the cameras and quads, and false by Show2DView or
		/// whenever Update finds no active switch.
		/// </summary>
		private bool callOnce;
		private CameraController cameraController;
		/// <summary>
		/// Created lazily by Update and parented to globalHolder; DestroyCameras pairs its camera
		/// children with parentQuad's renderer children by index.
		/// </summary>
		private GameObject parentCameras;
		private GameObject parentQuad;

		public void Generate(W2DStructure structure)
		{
			_previewStructure = structure as PreviewStructure;
			cameraController = CameraController.self;
			pcontroller = _previewStructure.controller as PreviewController;
			screenPointPosition.Clear();
			// The start angle is 70 degrees about the X axis.
			_previewStructure.startAngle = new Vector3(70, 0, 0);
		}

		public void Update(W2DStructure structure)
		{
			_previewStructure = structure as PreviewStructure;
			cameraController = CameraController.self;

			if (pcontroller == null)
			{
				pcontroller = _previewStructure.controller as PreviewController;
			}

			// Resetting callOnce here means the next switch starts fresh: entering 3D rebuilds the
			// setup, while a switch that is already in 2D does nothing.
			if (_previewStructure.startModeSwitch == false || _previewStructure.isTransitioning == true)
			{
				callOnce = false;
				return;
			}

			// Both parents are created together on the first active switch, because
			// CreateMultipleCamera, CreateRenederTextureAndQuad and DestroyCameras all use them.
			if (parentCameras == null)
			{
				parentCameras = new GameObject("Parent Camera");
				parentQuad = new GameObject("Parent Quad");
				parentCameras.transform.SetParent(_previewStructure.globalHolder.transform);
				parentQuad.transform.SetParent(_previewStructure.globalHolder.transform);
			}

			if (_previewStructure.isOn2DViewMode == false && callOnce == false)
			{
				Show3DView();
				UpdateRoomName(false);
			}

			if (_previewStructure.isOn2DViewMode == true && callOnce == true)
			{
				Show2DView();
				UpdateRoomName(true);
			}
		}

		void Show2DView()
		{
			// Removing the capture callback takes capture away from the multi-camera
			// CapturePreviewModeOn3D path while in 2D.
			if (_previewStructure.OnCapturePreviewMode != null)
			{
				_previewStructure.OnCapturePreviewMode = null;
			}

			Camera camera = _previewStructure.camera.unityCamera;
			Vector3 pos = camera.transform.position;
			// Places the main camera at height 15 in orthographic mode, with the building and
			// ceiling fixtures hidden.
			pos.y = 15;
			camera.transform.position = pos;
			camera.orthographic = true;
			cameraController.building.SetActive(false);
			cameraController.ShowCeilingFixtures(false);
			camera.cullingMask = 65536;

			for (int i = 0; i < _previewStructure.storeyCount; i++)
			{
				W2DStructure storeyStructure = _previewStructure.storeyStructures[i];
				Storey storey = storeyStructure.target.GetComponent<Storey>();
				Transform t = storey.transform;

				// storey3DPosition holds the positions saved by Show3DView, in storey order. When
				// it is empty, no 3D view has been built since the last clear, and the storeys
				// keep their current positions.
				if (_previewStructure.storey3DPosition.Count > 0)
				{
					t.localPosition = _previewStructure.storey3DPosition[i];
					t.localRotation = Quaternion.Euler(Vector3.zero);
				}

				// Show3DView parented the label holder to the storey. Moving it back to
				// globalHolder keeps the same local position values, not its world position.
				Vector3 oldPos = storeyStructure.roomLabel3DHolder.transform.localPosition;
				storeyStructure.roomLabel3DHolder.transform.SetParent(storeyStructure.globalHolder.transform);
				storeyStructure.roomLabel3DHolder.transform.localPosition = oldPos;

				storeyStructure.storey.storey2D.transform.localPosition = storey.storey2Dposition;

				for (int k = 0; k < storeyStructure.holders.Count; k++)
				{
					GameObject holder = storeyStructure.holders[k];
					if (holder.name.Equals("FloorNameHolder"))
					{
						ChangeLayer(holder, "Preview");
					}
				}
			}

			ChangeLayer(MonoPropertyAreaUIHandler.instance.previewCanvas.gameObject, "Preview");
			// Cleared after the loop so that the next Show3DView adds exactly one entry per
			// storey, with indices that match storeyStructures.
			_previewStructure.storey3DPosition.Clear();

			foreach (var item in _previewStructure.imgReference)
			{
				ChangeLayer(item.Value.GetGameObject(), "Preview");
			}

			ShowRoomNames3D(false);
			DestroyCameras();
			callOnce = false;
		}

		/// <summary>
		/// Calling DestroyCameras first lets repeated calls through UpdateCameras replace the setup
		/// instead of adding to it. The -= inside it followed by the += here keeps a single
		/// subscription.
		/// </summary>
		void Show3DView()
		{
			DestroyCameras();

			AspectRatioHandler.OnChangeAspectRatioUpdate += UpdateCameras;
			pcontroller.OnCapture3DPreview = UpdateCameras;

			if (_previewStructure.OnCapturePreviewMode == null)
			{
				_previewStructure.OnCapturePreviewMode = CapturePreviewModeOn3D;
			}

			screenPointPosition.Clear();
			Camera camera = _previewStructure.camera.unityCamera;
			Vector3 pos = camera.transform.position;
			// The camera height is preview3DOrthographicSize multiplied by the y component of
			// orthoPespectiveRatio.
			pos.y = AspectRatioHandler.preview3DOrthographicSize * AspectRatioHandler.orthoPespectiveRatio.y;
			camera.transform.position = pos;
			camera.cullingMask = 32773;
			cameraController.building.SetActive(true);
			cameraController.ShowCeilingFixtures(false);

			for (int i = 0; i < _previewStructure.storeyCount; i++)
			{
				W2DStructure storeyStructure = _previewStructure.storeyStructures[i];
				Storey storey = storeyStructure.target.GetComponent<Storey>();
				Transform t = storey.transform;
				// Inactive storeys are switched on so that their bounds and rendering are
				// included.
				if (t.gameObject.activeSelf == false)
				{
					t.gameObject.SetActive(true);
				}

				// The current position is saved for Show2DView to restore. The storey is then
				// moved to its plan position, so the screen point below is measured in the plan
				// layout.
				storey.previewElevation = t.localPosition.y;
				_previewStructure.storey3DPosition.Add(t.localPosition);
				t.localPosition = storey.storey2Dposition;

				Bounds totalBounds = Utils.GetTotalBounds(t);
				screenPointPosition.Add(camera.WorldToScreenPoint(totalBounds.center));

				// Each storey is shifted along x by 1000 times (i + 2) from its plan position.
				// Storey 0 moves 2000 and storey 1 moves 3000, which keeps the storeys apart from
				// each other and from the plan. For example, a storey2Dposition.x of 5 becomes
				// 2005 for i = 0.
				int IMax = i + 2;
				float x = 1000, rotX = 0f;

				Vector3 pos3 = storey.storey2Dposition;
				pos3.x += x * IMax;
				t.localPosition = pos3;

				Vector3 labelOldPos = storeyStructure.roomLabel3DHolder.transform.localPosition;
				// The label holder is reparented under the storey with its local position kept, so
				// the labels travel with the shifted storey.
				storeyStructure.roomLabel3DHolder.transform.SetParent(t);
				storeyStructure.roomLabel3DHolder.transform.localPosition = labelOldPos;
				t.localEulerAngles = Vector3.right * rotX;

				for (int k = 0; k < storeyStructure.holders.Count; k++)
				{
					GameObject holder = storeyStructure.holders[k];
					if (holder.name.Equals("FloorNameHolder"))
					{
						ChangeLayer(holder, "Architectural");
					}
				}
			}

			foreach (var item in _previewStructure.imgReference)
			{
				ChangeLayer(item.Value.GetGameObject(), "Architectural");
			}

			// The light is turned on a frame later through Utils.CallMethodNextFrame.
			Utils.CallMethodNextFrame(() => cameraController.TurnOnLight(true));
			ChangeLayer(MonoPropertyAreaUIHandler.instance.previewCanvas.gameObject, "Architectural");
			ShowRoomNames3D(true);
			// The cameras must exist before CreateRenederTextureAndQuad runs, because it reads
			// them from parentCameras. Setting callOnce stops Update from rebuilding them every
			// frame.
			CreateMultipleCamera();
			CreateRenederTextureAndQuad();
			callOnce = true;
		}

		void ChangeLayer(GameObject parent, string layername)
		{
			// Passing true includes inactive children. The parent itself is also in the array, so
			// it gets the layer as well.
			Transform[] trans = parent.GetComponentsInChildren<Transform>(true);

			trans.ForEach(t =>
			{
				t.gameObject.layer = LayerMask.NameToLayer(layername);
			});
		}
		/// <summary>
		/// Shown labels go on the "Architectural" layer and hidden labels on "Preview". The preview
		/// toggle is always set to the opposite of show.
		/// </summary>
		void ShowRoomNames3D(bool show)
		{
			string layername = show == false ? "Preview" : "Architectural";

			for (int i = 0; i < _previewStructure.storeyStructures.Count; i++)
			{
				W2DStructure storeyStructure = _previewStructure.storeyStructures[i];
				storeyStructure.roomLabel3DHolder.SetActive(show);
				ChangeLayer(storeyStructure.roomLabel3DHolder, layername);
			}
			_previewStructure.SetPreviewToggle(!show);
		}
		/// <summary>
		/// Builds one camera per storey, named after the storey's short name, with the settings
		/// copied from the main camera. Each camera sits over its storey's bounds centre at height
		/// 120 (2 times heightPadding), which replaces the aspect-based y set just before.
		/// </summary>
		void CreateMultipleCamera()
		{
			int stories = _previewStructure.storeyStructures.Count;

			for (int i = 0; i < stories; i++)
			{
				Storey storey = _previewStructure.storeyStructures[i].target.GetComponent<Storey>();
				GameObject go = new GameObject(storey.ShortName() + " Camera");
				Camera camera = go.AddComponent<Camera>();

				CopyCameraProperty(camera);
				go.transform.SetParent(_previewStructure.globalHolder.transform);

				Bounds totalBounds = Utils.GetTotalBounds(storey.transform);
				Vector3 pos = totalBounds.center;
				pos.y = AspectRatioHandler.preview3DOrthographicSize * AspectRatioHandler.orthoPespectiveRatio.y;

				float heightPadding = 60f;
				float orthSize = (_previewStructure.camera.unityCamera.orthographicSize * 1.1f);
				float rectY = Mathf.Abs(camera.rect.y);
				// A new camera's viewport rect starts at y = 0, so this gives 1.1 times the main
				// orthographic size. For example, an orthographic size of 20 gives a field of view
				// of 22.
				float fieldOfView = orthSize - (orthSize * rectY);
				camera.fieldOfView = fieldOfView;
				pos.y = heightPadding * 2;

				go.transform.position = pos;

				Transform trans = camera.transform;

				CameraRotate cameraRotate = go.AddComponent<CameraRotate>();
				cameraRotate.center = totalBounds.center;
				// The distance is taken from the camera's local position under globalHolder to the
				// world-space bounds centre.
				cameraRotate.distance = Vector3.Distance(trans.localPosition, totalBounds.center);
				cameraRotate.Init(_previewStructure);

				// The far clip plane is twice the rounded distance. A distance of 130.4 gives 260.
				camera.farClipPlane = Mathf.Round(cameraRotate.distance) * 2;

				trans.SetParent(parentCameras.transform);
			}
		}

		/// <summary>
		/// Clearing to white with zero alpha leaves the render texture transparent wherever nothing
		/// is drawn. The depth is one above the main camera. The main camera's background is also
		/// given the transparent colour.
		/// </summary>
		void CopyCameraProperty(Camera camera)
		{
			Camera mainCamera = _previewStructure.camera.unityCamera;
			camera.clearFlags = CameraClearFlags.SolidColor;
			camera.backgroundColor = Color.white;
			Color c = camera.backgroundColor;
			c.a = 0;
			camera.backgroundColor = c;
			camera.cullingMask = mainCamera.cullingMask;
			camera.depth = mainCamera.depth + 1;
			camera.transform.localPosition = mainCamera.transform.localPosition;
			camera.transform.localRotation = mainCamera.transform.localRotation;
			mainCamera.backgroundColor = c;
		}

		/// <summary>
		/// The aspect-ratio handler is unsubscribed and the capture callback cleared before
		/// anything is destroyed. Cameras and quads are paired by child index, so both parents must
		/// hold the same count in the same order. DestroyImmediate removes the objects at once, so
		/// a Show3DView in the same frame does not find the old cameras through
		/// GetComponentsInChildren.
		/// </summary>
		void DestroyCameras()
		{
			AspectRatioHandler.OnChangeAspectRatioUpdate -= UpdateCameras;
			pcontroller.OnCapture3DPreview = null;

			if (parentCameras != null)
			{
				Camera[] cameras = parentCameras.GetComponentsInChildren<Camera>();
				Renderer[] quads = parentQuad.GetComponentsInChildren<Renderer>();

				for (int i = 0; i < cameras.Length; i++)
				{
					// The target texture is detached from the camera before it is released and
					// destroyed.
					RenderTexture rt = cameras[i].targetTexture;
					cameras[i].targetTexture = null;
					if (rt != null)
					{
						rt.Release();
						Object.DestroyImmediate(rt);
					}
					Material quadMaterial = quads[i].sharedMaterial;
					if (quadMaterial != null)
					{
						Object.DestroyImmediate(quadMaterial);
					}
					Object.DestroyImmediate(cameras[i].gameObject);
					Object.DestroyImmediate(quads[i].gameObject);
				}
			}
		}

		Vector2 ViewPortRectPosition(Vector3 screenPosition)
		{
			float halfScreenWidth = Screen.width / 2;
			float halfScreenHeight = Screen.height / 2;
			// between -1 to 1
			float x = (screenPosition.x - halfScreenWidth) / halfScreenWidth;
			float y = (screenPosition.y - halfScreenHeight) / halfScreenHeight;

			return new Vector2(x, y);
		}


		/// <summary>
		/// Captures every per-storey camera together with the main camera as a JPG at screen size.
		/// The file goes in the scenes folder and is named after the scene. Nothing happens if the
		/// cameras were never created.
		/// </summary>
		void CapturePreviewModeOn3D()
		{
			var path = string.Format(CameraController.GetScenesFolder() + "/");
			string filename = CameraController.self.sceneName;
			Camera mainCamera = _previewStructure.camera.unityCamera;

			if (parentCameras != null)
			{
				ScreenshotHandler.MultipleCapture(parentCameras.GetComponentsInChildren<Camera>().ToList(),
					mainCamera, path, filename,
					ScreenshotHandler.ImageFormat.JPG, Screen.width, Screen.height
				);
			}
		}

		/// <summary>
		/// Rebuilds the whole 3D setup and refreshes the 3D labels. In 2D mode it does nothing.
		/// </summary>
		void UpdateCameras()
		{
			if (_previewStructure.isOn2DViewMode == false)
			{
				Show3DView();
				UpdateRoomName(false);
			}
		}

		void CreateRenederTextureAndQuad()
		{
			Camera mainCamera = _previewStructure.camera.unityCamera;
			float mainOrtho = mainCamera.orthographicSize;
			float quadSize = mainOrtho * 2;
			// Camera i is paired with storeyStructures[i] and screenPointPosition[i], so the order
			// of the children must match the order in which they were created.
			Camera[] cameras = parentCameras.GetComponentsInChildren<Camera>();

			for (int i = 0; i < cameras.Length; i++)
			{
				Storey storey = _previewStructure.storeyStructures[i].target.GetComponent<Storey>();
				var bound = Utils.GetTotalBounds(storey.transform);
				// Each camera gets its own 1024 by 1024 render texture with no depth buffer.
				RenderTexture rt = new RenderTexture(1024, 1024, 0);
				cameras[i].targetTexture = rt;

				Shader diffuse = Shader.Find("Unlit/Transparent Cutout");
				Material quadMaterial = new Material(diffuse);

				GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
				// Disabling the collider keeps physics raycasts from hitting the quad.
				go.GetComponent<Collider>().enabled = false;
				go.transform.SetParent(parentQuad.transform);
				int layer = LayerMask.NameToLayer("Architectural");
				go.layer = layer;
				go.name = "Quad " + storey.ShortName();
				quadMaterial.SetTexture("_MainTex", rt);
				go.GetComponent<Renderer>().material = quadMaterial;
				// The quad is turned 90 degrees about X so it faces upward. Its side is twice the
				// main orthographic size, so an orthographic size of 10 gives a 20 by 20 quad.
				go.transform.rotation = Quaternion.Euler(Vector3.right * 90);
				go.transform.localScale = new Vector3(quadSize, quadSize, 1);
				// The saved screen point is converted back to the world through the main camera
				// and assigned as the local position under parentQuad.
				Vector3 worldPos = mainCamera.ScreenToWorldPoint(screenPointPosition[i]);
				go.transform.localPosition = worldPos;


			}
		}

		void UpdateRoomName(bool is2D)
		{
			if (is2D == true)
			{
				foreach (var storeyStructure in _previewStructure.storeyStructures)
				{
					foreach (var r in storeyStructure.roomLabels)
					{
						r.Refresh();
					}
				}
			}
			else
			{
				foreach (var storeyStructure in _previewStructure.storeyStructures)
				{
					foreach (var r in storeyStructure.roomLabels3D)
					{
						// Refresh may move a 3D label, so its local position is saved first and
						// restored afterwards.
						Vector3 oldPos = r.GetGameObject().transform.localPosition;

						r.Refresh();
						r.GetGameObject().transform.localPosition = oldPos;
					}
				}
			}
		}
	}
}
