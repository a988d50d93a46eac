using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Preview
{
    /// <summary>
    /// Lays out every storey's 2D plan in a grid of up to five columns. It places floor-name labels
    /// under the grid, then sizes and positions the preview camera so the grid fits above the
    /// property-area panel.
    /// </summary>
    public class SetupPreviewLayout : IGenerateWalkthrough2D
    {

        /// <summary>
        /// Storeys per row. For example, 7 storeys give 5 columns and 7 / 5 + 1 = 2 rows.
        /// </summary>
        const int maxColumn = 5;
        /// <summary>
        /// Gaps in world units, added to each column step and each row step.
        /// </summary>
        const float spaceX = 1f;
        const float spaceY = 2f;


        private PreviewStructure _previewStructure;
        private PreviewController pcontroller;

        // Total storey max bounds
        private Vector3 max3DBounds = Vector3.zero;

        // Max bounds
        private Vector3 maxBounds = Vector3.zero;

        // Max sizes
        private Vector3 maxSize = Vector3.zero;

        // Max center
        private Vector3 maxCenter = Vector3.zero;

        // Floor name list
        private List<FloorName> floorNames = new List<FloorName>();

        // Storey list
        private List<W2DStructure> storeyStructures = new List<W2DStructure>();

        // Bound transform
        private Transform boundTransform;

        private Vector3 originalCameraPosition = Vector3.zero;
        private float originalOrthographicSize = 0f;

        // Preview Canvas Height
        private float previewCanvasHeight = 0f;

        // Preview Area Main Height
        private float previewCanvasAreaHeight = 0f;

        // Storey Child detection
        private bool hasStorey = false;

        /// <summary>
        /// Extra gap added to the panel height in both the size and the position calculation.
        /// </summary>
        private float spacing = 40f;

        public void Generate(W2DStructure structure)
        {
            _previewStructure = structure as PreviewStructure;
            boundTransform = structure.globalHolder.transform;

            storeyStructures = _previewStructure.storeyStructures;

            // Get Preview Canvas Height
            Transform previewCanvas = SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.previewCanvas.transform;
            // Reads the handler singleton, so SetupPropertyAreaValues must already have created
            // it, or this line throws.
            previewCanvasHeight = (previewCanvas as RectTransform).rect.size.y;

            // Get Preview Canvas Area Main Height
            previewCanvasAreaHeight = SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.layoutHeight;

            // Detect Storeys
            Wall[] walls = structure.target.GetComponentsInChildren<Wall>(true);
            // Walls are searched including inactive objects. With none, nothing is laid out, and
            // neither the capture callback nor the aspect-ratio handlers are attached.
            hasStorey = walls.Length > 0;

            if (hasStorey)
            {
                // Refresh objects
                ObjectRefresh();

                // Order matters. InitializeStoreys fills maxBounds, maxSize and maxCenter, which
                // the grid spacing and the label placement read. The camera bounds are taken only
                // after the storeys have moved.
                InitializeStoreys();
                SetStoreyPosition();
                SetFloorNameBounds();

                // Set Camera Size and Position
                Bounds totalBounds = GetTotalBounds(boundTransform);
                SetCameraSizeAndPosition(totalBounds);
                SetFloorNameFontSize();

                pcontroller = _previewStructure.controller as PreviewController;
                // Assigned with =, so this replaces any earlier capture callback. The events below
                // use +=, which does not check for duplicates, so each Generate call with storeys
                // adds one more subscription.
                pcontroller.OnCaptureFinished = OnCaptureFinished;

                // Add Events
                AspectRatioHandler.OnChangeAspectRatioUpdate += UpdateCamera;
                AspectRatioHandler.OnChangeAspectRatio += UpdateRoomName;
            }
        }

        /// <summary>
        /// Disable Storey Highlight.
        /// This function is used to remove Item Highlight
        /// </summary>
        private void DisableHighlight()
        {
            // Selections stay only for items in selectedObjects, while every highlight is cleared.
            List<Selectable> selectables = _previewStructure.selectables;
            List<Selectable> selectedObjects = _previewStructure.selectedObjects;

            // Loop through each Wall elemebt
            for (int loop = 0, count = selectables.Count; loop < count; loop++)
            {
                Selectable element = selectables[loop];

                // Check if element is selected and not present in selectedObjects
                if (element.select.isSelected && !selectedObjects.Contains(element))
                {
                    // Hide element as this is not selected item
                    element.select.Hide();
                }

                // Check if element is highlighted
                if (element.highlight.isHighlighted)
                {
                    // Hide highlight
                    element.highlight.Hide();
                }
            }

        }

        /// <summary>
        /// The size must be set before GetCameraPosition, which reads both originalOrthographicSize
        /// and camera.orthographicSize.
        /// </summary>
        private void UpdateCamera()
        {
            // Set Ortographic Size
            originalOrthographicSize = GetCameraOrtograhicSize();
            _previewStructure.camera.orthographicSize = originalOrthographicSize;

            // 3D Orthograhic Size
            AspectRatioHandler.preview3DOrthographicSize = GetCameraOrtograhicSize(true);

            // Set Camera
            Bounds totalBounds = GetTotalBounds(boundTransform);
            _previewStructure.camera.position = GetCameraPosition(totalBounds);

            SetFloorNameFontSize();
        }

        private void UpdateRoomName()
        {
            // The camera is updated first so the labels refresh against the new size.
            UpdateCamera();

            // Loop foreach storey
            foreach (W2DStructure struc in _previewStructure.storeyStructures)
            {
                // Get Room Labels
                List<RoomLabel> labels = struc.roomLabels;

                // Refresh each room
                foreach (RoomLabel label in labels)
                {
                    label.Refresh();
                }
            }
        }

        /// <summary>
        /// Callback function which triggers when image capture finished
        /// </summary>
        private void OnCaptureFinished()
        {
            // Disable Storey Highlight
            DisableHighlight();

            // Update Camera
            UpdateCamera();

            // Trigger Event
            // Check if delegate is assigned
            if (pcontroller.OnCapture3DPreview != null)
            {
                // call method
                pcontroller.OnCapture3DPreview.Invoke();
            }

            // Setup Area Values
            // calling here when user not in Capture mode so it toggling with capture mode
            SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.Hide(_previewStructure.isCapturePreviewMode);
            // Hide then Show run with the capture flag still set. The flag is cleared only after
            // CapturePreviewMode has run.
            SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.Show(_previewStructure.isCapturePreviewMode);

            _previewStructure.CapturePreviewMode();
            // From here on, the size and position calculations use the modified width and height
            // instead of the capture ones.
            _previewStructure.isCapturePreviewMode = false;

            // Repeats the camera update and the event one frame later with the flag cleared, then
            // shows the panel in its non-capture state.
            Utils.CallMethodNextFrame(() =>
            {
                // Update Camera
                UpdateCamera();

                // Trigger Event
                // Check if delegate is assigned
                if (pcontroller.OnCapture3DPreview != null)
                {
                    // call method
                    pcontroller.OnCapture3DPreview.Invoke();
                }

                // Setup Area Values
                SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.Show(false);
            });
        }
        /// <summary>
        /// Detect storey levels and do some adjustments
        /// </summary>
        private void InitializeStoreys()
        {
            // The maxima restart from zero, so they are never negative, and an empty storey list
            // leaves them all at zero.
            floorNames.Clear();

            maxBounds = Vector3.zero;
            maxSize = Vector3.zero;

            maxCenter = Vector3.zero;

            // Initialize Storeys for Preview
            for (int i = 0; i < storeyStructures.Count; i++)
            {
                W2DStructure structure = storeyStructures[i];

                // Returns Storey
                Storey storey = structure.target.GetComponent<Storey>();

                // Main Storey Holder
                Transform storeyTransform = structure.storey.storey2D.transform;

                // Get storey 2d holder bound
                Bounds totalBounds = GetTotalBounds(storeyTransform);
                // Wall mesh bounds drive the spacing and centring, while collider bounds of the
                // whole 2D holder drive the label size.
                Bounds meshBounds = TotalMeshBounds(structure.wallHolder.transform);

                // Returns Bounds that already stored as same dataType
                maxBounds = Vector3.Max(maxBounds, meshBounds.extents);

                // Returns Storey Size
                maxSize = Vector3.Max(maxSize, totalBounds.size);

                // Set Max Center
                maxCenter = GetMaxCenter(meshBounds.center);

                // Get note FloorName
                FloorName floorName = FloorName.Create(storey);

                // Set FloorName 2D Transform
                floorName.SetTransform(structure.floorNameHolder.transform);

                // Set Position
                floorName.SetPosition(ConvertXZIntoXY(meshBounds.center));

                // Set Name
                floorName.SetName(storey.name);

                // Returns Shorting value only
                float max = Mathf.Max(totalBounds.extents.x, totalBounds.extents.z);

                // Square footprint: x and z both take the larger horizontal extent, so extents (3,
                // 1, 5) become (5, 1, 5).
                Vector3 shortExtents = new Vector3(max, totalBounds.extents.y, max);

                // Sets 3D Storey Max Bounds
                max3DBounds = Vector3.Max(maxBounds, shortExtents);

                // Add as Unorder floor name
                floorNames.Add(floorName);
            }
        }

        /// <summary>
        /// Set Storey positions
        /// </summary>
        private void SetStoreyPosition()
        {
            // Reverse storeyStructures
            storeyStructures.Reverse();

            // The Reverse above works in place on the list shared with _previewStructure, so each
            // Generate call flips the order again. floorNames keeps the order from
            // InitializeStoreys.
            int columnCount = Mathf.Min(storeyStructures.Count, maxColumn);
            // Integer division: 4 storeys give 1 row, 7 give 2, and exactly 5 also give 2, in
            // which case the counter check below leaves the second row's cells unused.
            int rowCount = storeyStructures.Count / maxColumn + 1;

            // Calculate position
            float x = ((maxBounds.x + spaceX) * columnCount) / 2;
            // Half the grid extent, subtracted from every cell. With maxBounds.x 3 and 3 columns,
            // x = (3 + 1) * 3 / 2 = 6, and the column step is 8, giving x3d of -6, 2 and 10.
            float z = ((maxBounds.z + spaceY) * rowCount) / 2;

            int storeyCounter = 0;
            // The grid layout is used as soon as any storey still has a zero stored position.
            // Otherwise every storey returns to its saved position.
            bool hasPosition = false;

            // Find zero
            if (storeyStructures.Find(s => s.target.GetComponent<Storey>().storey2Dposition == Vector3.zero) != null)
            {
                // Do custom layout
                hasPosition = true;
            }

            for (int row = 0; row < rowCount; row++)
            {
                // Rows are placed at -z3d, so later rows move toward negative world z.
                float z3d = row * ((maxBounds.z + spaceY) * 2) - z;
                for (int column = 0; column < columnCount; column++)
                {
                    float x3d = column * ((maxBounds.x + spaceX) * 2) - x;

                    if (storeyCounter < storeyStructures.Count)
                    {
                        // Get Storey
                        Transform target = storeyStructures[storeyCounter].storey.storey2D.transform;
                        Storey storey = storeyStructures[storeyCounter].target.GetComponent<Storey>();

                        // Check if has position
                        if (!hasPosition)
                        {
                            // Set Position
                            target.transform.position = storey.storey2Dposition;
                        }

                        // If not
                        else
                        {
                            // Set position
                            Vector3 pos = new Vector3(x3d, 0f, -z3d);
                            // The computed cell is saved on the Storey, so the next call can
                            // restore it.
                            storey.storey2Dposition = pos;

                            // Set Position
                            target.transform.position = pos;
                        }

                        // Add counter
                        storeyCounter++;
                    }
                }
            }
        }

        /// <summary>
        /// Automatically determine and calculate floor name bounds to get storey around space location
        /// </summary>
        private void SetFloorNameBounds()
        {
            float floorPaddingY = 1f;

            for (int i = 0; i < floorNames.Count; i++)
            {
                // Get floor name
                FloorName floorName = floorNames[i];

                // Get FloorName Transform
                Transform target = W2DUtils.GetTransform(floorName);
                Vector3 localPosition = target.localPosition;
                // Every label gets the same y: below maxCenter.z by the largest half-depth plus
                // one unit. For example, maxCenter.z 2 and maxBounds.z 4 give y = -3. maxCenter.z
                // depends on storey order: centres 2 then -3 give -3, while -3 then 2 give 2.
                localPosition.y = maxCenter.z - (maxBounds.z + floorPaddingY);

                // Set Position
                floorName.SetPosition(localPosition);

                // Set Floor Font Size
                floorName.SetFontScaleFactor(_previewStructure.camera);

                // Set floor name bounds
                floorName.SetRectSize(maxSize);
            }
        }

        /// <summary>
        /// Set Floor Name Font Font Size
        /// </summary>
        private void SetFloorNameFontSize()
        {
            // Loop through each floor names
            for (int i = 0; i < floorNames.Count; i++)
            {
                // Get floorName
                FloorName floorName = floorNames[i];

                // Set Font size
                floorName.SetFontScaleFactor(_previewStructure.camera);
            }
        }

        /// <summary>
        /// Gets max center for all storey
        /// </summary>
        private Vector3 GetMaxCenter(Vector3 center)
        {
            // Calculate min center
            if (center.z > 0)
            {
                // Check if returns value is grater than previous center
                if (center.z > maxCenter.z)
                {
                    // Update center to assign center value
                    maxCenter.z = center.z;
                }
            }
            else
            {
                // Check if returns value is less than previous center
                if (center.z < maxCenter.z)
                {
                    // Update center to assign center value
                    maxCenter.z = center.z;
                }
            }

            // Return center
            return maxCenter;
        }

        /// <summary>
        /// Calculate combine bounds for all floors 
        /// </summary>
        private Bounds TotalMeshBounds(Transform parent)
        {
            // Find all renderers and calculate bound
            return MmCamera.GetStructureBounds(parent);
        }

        /// <summary>
        /// Calculate combine bounds for all gameobjects
        /// </summary>
        private Bounds GetTotalBounds(Transform parent)
        {
            // Find all colliders
            Collider[] colliders = parent.GetComponentsInChildren<Collider>(true);

            // Find bounds
            Bounds totalBounds = new Bounds(Vector3.zero, Vector3.zero); // make empty bounds at the starting point

            // add each collider bounds
            foreach (Collider collider in colliders)
            {
                // The starting bounds sit at the origin with zero size, so the result always
                // contains the origin. The name test is case-sensitive.
                if (!collider.gameObject.name.Contains("handle"))
                {
                    // By default it encapsulates the internal walls of rooms which isn't what's been asked for. So instead we exclude colliders with a name containing 'handle' and these then get excluded from the preview.
                    totalBounds.Encapsulate(collider.bounds);
                }
            }

            // Return calculated bounds
            return totalBounds;
        }

        /// <summary>
        /// Get camera ortograhic size
        /// </summary>
        /// <returns></returns>
        private float GetCameraOrtograhicSize(bool is3D = false)
        {
            float size = 0f;

            // Get Screen width and height
            float height = _previewStructure.isCapturePreviewMode ?
                AspectRatioHandler.height :
                AspectRatioHandler.modifiedHeight;

            float width = _previewStructure.isCapturePreviewMode ?
                AspectRatioHandler.width :
                AspectRatioHandler.modifiedWidth;

            // Get Bounds
            Bounds totalBounds = GetTotalBounds(boundTransform);

            // Convert Vector X:0 Y:0 Z:0 into X:0, Y:0
            Vector2 extents = Utils.To2D(is3D ? GetMaxExtents3D() : totalBounds.extents);
            Vector2 screenSize = new Vector2(width, height);

            // Calculate preview area offset
            float offset = previewCanvasAreaHeight + spacing;
            // Converts the panel height from screen pixels into the units of the chosen height.
            float systemFactor = height / (float)Screen.height;

            // Subtract preview area height from screen height
            screenSize.y -= ((offset * systemFactor) / 2);

            // Half the scaled panel is removed from the usable height. With layoutHeight 132.62
            // the offset is 172.62, so when height equals Screen.height, 86.31 is subtracted.
            float totalArea = screenSize.x / screenSize.y;
            // This is float division: a zero extents.y gives infinity or NaN rather than an
            // exception, and a NaN ratio falls through to the width-fit branch.
            float boundArea = extents.x / extents.y;

            // Work with bound & screen size
            if (totalArea > boundArea)
            {
                // When the screen is wider than the bounds, the size fits by height. extents.y 10,
                // a usable height of 1000 and a Screen.height of 1080 give 10.8, or 12 after the /
                // 0.9 padding.
                size = (extents.y / screenSize.y) * Screen.height;
            }

            // Work with camera orthographic size
            else
            {
                // Fitting by width uses the full width, because the panel only reduces height.
                size = (extents.x / width) * Screen.height;
            }

            // Adjust padding
            return size = size / 0.9f;
        }

        /// <summary>
        /// Calculate bounds for all storey
        /// </summary>
        private Vector3 GetMaxExtents3D()
        {
            int columnCount = Mathf.Min(storeyStructures.Count, maxColumn);
            int rowCount = storeyStructures.Count / maxColumn + 1;

            // Multiply Space
            float x1 = (columnCount - 1) * spaceX;
            // Gaps between cells: 3 columns and 1 row give x1 = 2 and z1 = 0.
            float z1 = (rowCount - 1) * spaceY;

            // Padding
            float padding = 1.5f;

            // Max
            bool isWidthMax = maxBounds.x > maxBounds.z;

            // Calculate position
            float x = ((max3DBounds.x + padding) * columnCount) + x1;
            float z = ((max3DBounds.z) * rowCount) + z1;

            // Adjust extents
            if (!isWidthMax)
            {
                // When depth is at least the width, x is divided by depth/width capped at 2, so x
                // is at most halved. The padding shrinks by the same ratio before it is added, so
                // maxBounds x 2 and z 4 give s = 2 and a padding of 0.75.
                float s = maxBounds.z / maxBounds.x;
                s = Mathf.Clamp(s, 0f, 2f);
                x = x / s;

                // update padding factor
                padding = padding / s;
                x += padding;
            }
            else
            {
                // Otherwise z is divided by width/depth, also capped at 2.
                float s = maxBounds.x / maxBounds.z;
                s = Mathf.Clamp(s, 0f, 2f);

                z = z / s;
            }

            // Add padding
            z = z + padding * columnCount;

            // z carries the padding once per column, using the padding as adjusted above.
            return new Vector3(x, max3DBounds.y, z);
        }

        /// <summary>
        /// Calculate Camera position
        /// </summary>
        private Vector3 GetCameraPosition(Bounds bound)
        {
            float height = _previewStructure.isCapturePreviewMode ?
                AspectRatioHandler.height :
                AspectRatioHandler.modifiedHeight;

            // Calculate area offset
            float offset = previewCanvasAreaHeight + spacing;
            // The scaled panel height, as a fraction of the canvas height and multiplied by the
            // orthographic size, is the panel height in world units. The camera moves half of it
            // toward -z. This reads camera.orthographicSize, so that size must already be set.
            float systemFactor = height / (float)Screen.height;

            // factor
            float useableSpace = (offset * systemFactor) / (previewCanvasHeight);

            // Multiply camera position
            useableSpace *= _previewStructure.camera.orthographicSize;

            // Calculate camera position
            Vector3 position = bound.center;

            // Check if 2D preview mode is enabled
            // set y position
            float y = _previewStructure.isOn2DViewMode ?
                15f :
                originalOrthographicSize * AspectRatioHandler.orthoPespectiveRatio.y;

            // Update y
            position.y = y;

            // Offset position by dividing two
            position.z -= (useableSpace / 2);

            // return position
            return position;
        }

        /// <summary>
        /// Calculate camera position and bounds
        /// </summary>
        private void SetCameraSizeAndPosition(Bounds bound)
        {
            // Calculate ortographic size
            originalOrthographicSize = GetCameraOrtograhicSize();

            // Update size
            _previewStructure.camera.orthographicSize = originalOrthographicSize;

            // 3D Orthograhic Size
            AspectRatioHandler.preview3DOrthographicSize = GetCameraOrtograhicSize(true);

            // Calculate position
            _previewStructure.camera.position = GetCameraPosition(bound);

            // Update position
            originalCameraPosition = _previewStructure.camera.position;

            // Refresh objects
            ObjectRefresh();
        }

        /// <summary>
        /// Refresh objects such as fixtures
        /// </summary>
        private void ObjectRefresh()
        {
            // Loop foreach storey
            foreach (W2DStructure struc in _previewStructure.storeyStructures)
            {
                // Refresh stairs
                foreach (Stairs2D stair in struc.stairs)
                {
                    // Refresh
                    stair.view.refresher.Refresh();
                }

                // Refresh object2d
                foreach (Object2D obj in struc.object2D)
                {
                    // Refresh
                    obj.view.refresher.Refresh();
                }
            }
        }

        /// <summary>
        /// Maps world z onto label y for the floor-name plane. For example, (3, 7, 5) becomes (3,
        /// 5, 0), and the original y is dropped.
        /// </summary>
        private Vector3 ConvertXZIntoXY(Vector3 vector)
        {
            vector.y = vector.z;
            vector.z = 0;
            return vector;
        }
    }
}
