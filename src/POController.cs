/*
 * Drives the place-objects panel and the dropping of openings such as doors and windows onto
 * walls. Intialize builds or rebuilds the POFurniture view and its POUIHandler, keeping the open
 * tab and whether the panel was showing. Show and Hide toggle the view and attach or detach the
 * callback that rebuilds the furniture UI. A drop runs in stages: a tap request (3D or sketch)
 * stores an OpeningDropRequest with the wall, side and world point, and opens the panel on a tab.
 * InformOpeningType then fills in the chosen opening path, and HandleInsertDropRequest builds the
 * opening, fits it with TryMoveInsertedOpening and selects the result.
 */
using System;
using UnityEngine;

using Walkthrough2D;

public class POController : MonoBehaviour
{
    /// <summary>
    /// Added as a component on the parent passed to Intialize, then handed to POFurniture and read
    /// back after its Initialize.
    /// </summary>
    public POUIHandler pouiHandler { get; private set; }
    /// <summary>
    /// The pending drop is set by RequestTapOpeningDrop and cleared by Hide, RemoveDropRequest or a
    /// successful insert.
    /// </summary>
    private OpeningDropRequest dropRequest;

    private POFurniture _poFurniture;
    /// <summary>
    /// Guards Show and Hide so each does its work only when the visible state actually changes.
    /// </summary>
    private bool _isShowing;

    /// <summary>
    /// Can be called more than once; later calls reuse the existing handler and furniture objects
    /// but rebuild the panel inside POFurniture.Initialize.
    /// </summary>
    public void Intialize(Transform parent)
    {
        //Keep the current Tab type.
        POType curOpenedPOType = POType.NONE;
        if (_poFurniture != null)
        {
            curOpenedPOType = _poFurniture.GetCurrentTabType();
        }

        //Keep the current status.
        bool isShowing = _isShowing;

        //Hide the current UI.
        Hide();

        //Create the pouiHandler if it's null.
        if (pouiHandler == null)
        {
            pouiHandler = parent.gameObject.AddComponent<POUIHandler>();
        }

        if (_poFurniture == null)
        {
            _poFurniture = new POFurniture();
        }
        // The handler must be assigned before Initialize, because POFurniture.Initialize registers
        // its content and thumbnail callbacks on it and calls Hide, which resets the handler's
        // content.
        _poFurniture.pouiHandler = pouiHandler;
        _poFurniture.Initialize();

        pouiHandler = _poFurniture.pouiHandler;
        // The callback is set before InitializeDownloadData so that GenerateFurnitureUI runs once
        // the tab items arrive.
        pouiHandler.OnFinishedDownloadTabItem = GenerateFurnitureUI;
        pouiHandler.InitializeDownloadData();

        // Show comes first so the panel is active; POFurniture.SetCurrentTab then toggles the tab
        // directly instead of only storing it for later.
        if (isShowing)
        {
            Show();
            SetCurrentTab(curOpenedPOType);
        }
    }

    /// <summary>
    /// Hide cleared the download callback, so Show sets it again and also builds the UI at once
    /// from the tab items already loaded.
    /// </summary>
    public void Show()
    {
        if (!_isShowing)
        {
            _poFurniture.Show();
            pouiHandler.OnFinishedDownloadTabItem = GenerateFurnitureUI;
            GenerateFurnitureUI();
            _isShowing = true;
        }
    }

    /// <summary>
    /// Clearing the callback stops downloads that finish later from rebuilding a hidden panel. Any
    /// pending drop request is discarded here too.
    /// </summary>
    public void Hide()
    {
        if (_isShowing)
        {
            _poFurniture.Hide();
            pouiHandler.OnFinishedDownloadTabItem = null;
            _isShowing = false;
            dropRequest = null;
        }
    }

    public void SetCurrentTab(POType type)
    {
        _poFurniture.SetCurrentTab(type);
    }

    /// <summary>
    /// An index outside the handler's tab items maps to POType.NONE.
    /// </summary>
    public void SetCurrentTab(int index)
    {
        POType tabType = _poFurniture.IndexToType(index);
        _poFurniture.SetCurrentTab(tabType);
    }

    /// <summary>
    /// The path is recorded only while a drop is pending; otherwise the call does nothing.
    /// </summary>
    public void InformOpeningType(string path)
    {
        if (dropRequest == null) return;
        dropRequest.openingPath = path;
    }
    
    /// <summary>
    /// The wall side comes from the camera controller's selected object, and the drop point comes
    /// from its startHitPt.
    /// </summary>
    public void Request3DTapOpeningDrop(POType type)
    {
        CameraController indx = CameraController.self;
        WallSide targetSide = indx.selectedObj.GetComponent<WallSide>(); //get target wallSide
        RequestTapOpeningDrop(type, targetSide, indx.startHitPt);
    }

    /// <summary>
    /// If the sketch selection gives no drop parameters, an error is logged and no request is made.
    /// On success, the request is linked to the first sketch WallReference whose wall is the origin
    /// wall.
    /// </summary>
    public void RequestSketchTapOpeningDrop(POType type, Walkthrough2D.Sketch.SketchStructure sketch)
    {
        WallSide targetSide;
        Vector3 worldPoint;
        Wall originWall;
        if (!Walkthrough2D.Sketch.MoveCreatedOpeningObject.GetSelectedDropParameter(sketch, out worldPoint, out originWall, out targetSide))
        {
            Utils.LogError("Unable to Drop due to request parameter error ");
            return;
        }
        RequestTapOpeningDrop(type, targetSide, worldPoint);

        //Update 2D wall reference. 
        foreach(WallReference walls in sketch.walls)
        {
            if (walls.wall == originWall)
            {
                dropRequest.wall2D = walls;
                break;
            }
        }
    }

    /// <summary>
    /// Replaces any previous request. The tab is set before Show: if the panel is hidden, the tab
    /// index is stored and used when Show builds the UI; if it is already showing, Show does
    /// nothing and the tab toggles directly.
    /// </summary>
    private void RequestTapOpeningDrop(POType type, WallSide side, Vector3 worldPoint)
    {
        dropRequest = new OpeningDropRequest();
        dropRequest.wallSide = side;
        dropRequest.wall = side.wall;
        dropRequest.worldPoint = worldPoint;
        SetCurrentTab(type);
        Show();
    }

    /// <summary>
    /// Needs a request with wall, side, point and an opening path from InformOpeningType, since the
    /// attribute data is built from that path.
    /// </summary>
    public void HandleInsertDropRequest()
    {
        if (dropRequest == null)
        {
            Debug.LogError("Something might have been wrong on flow");
            return;
        }

        Opening opening = new Opening(dropRequest.wall);
        CameraController cc = CameraController.self;
        OpeningCreateData attributeData= OpeningHandler.CreateOpeningDataFromPath(dropRequest.openingPath);
        // Windows and empty window openings are centred by the data's default window centre; every
        // other opening uses 1.0.
        float center = attributeData.IsWindow || attributeData.IsEmptyWindow ? attributeData.GetDefaultWindowCenter(opening) : 1.0f;
        OpeningHandler.SetOpeningPlacement(opening, attributeData, 1.0f, center );
        OpeningHandler.GenerateOpening(opening, attributeData);
        //Generate Opening And Move to best position, Have Cases：
        //1. Opening Width is not too long, it moves to best position and success, or move partially and fail
        //2. Opening Width is too wide, it fails
        bool isSuccess = TryMoveInsertedOpening(opening, dropRequest.worldPoint);
        GameObject selectedObj = null;
        bool sucessSketchMatcher = true;
        if (isSuccess)
        {

            // Hide clears dropRequest, so the success path below must not read it.
            Hide();
            selectedObj = opening.GetAttachment();
            opening.OnCreationComplete();
            
        }
        else
        {
            // On failure the wall side becomes the selection and the request is kept, so the user
            // can pick another item for the same spot.
            NotificationController.ShowWithInfoIcon("The item cannot fit into the selected wall", -1);
           
            selectedObj = (dropRequest.wallSide).gameObject;
            sucessSketchMatcher = false;
        }
        // Both outcomes are mapped through GetMainObject; if that gives null, no selection change
        // happens.
        selectedObj = CameraController.GetMainObject (selectedObj);

        if (selectedObj != null)
        {
            if (cc.is2DMode)
            {
                Walkthrough2D.Sketch.SketchStructure sketch = CameraController.self.sketch.structure;
                Selectable selectable;
                Walkthrough2D.Sketch.DropCreatedOpeningFromPlaceObjects.GenerateDropOpening(sketch, opening, out selectable, true);
                // A failed 2D insert returns before RemoveDropRequest, so the request survives. It
                // highlights the 2D wall through wall2D, which only the sketch request path sets.
                if (!isSuccess)
                { 
                    RuntimeValues.Watch("SelectCount", sketch.selectedObjects.Count);
                    dropRequest.wall2D.entity.cached.selectable.highlight.Show();

                    return; //return here to keep invalid object selected
                }
                else
                {
                    SceneTrackers.Select (selectable.sceneElement);
                    // Forcing the drop and showing the highlight are deferred to the controller's
                    // post-mesh callbacks.
                    cc.postRenderController.AddPostMeshCallbacks(() =>
                    {
                        Walkthrough2D.Sketch.DropCreatedOpeningFromPlaceObjects.ForceDropSelectable(sketch, selectable);
                        selectable.highlight.Show();
                    });
                }
            }
            else
            {
                // Deselects now and selects the new target on the next frame.
                cc.Deselect();
                Utils.CallMethodNextFrame(() =>
                {
                    cc.SelectTarget(selectedObj);
                });
            }
        }

        // Also false for a failed 3D insert, so any failure keeps the request alive.
        if (sucessSketchMatcher)
        {
            RemoveDropRequest();
        }
    }

     
    /// <summary>
    /// Moves the opening to the camera-facing side at pos and shrinks it if it doesn't fit. It
    /// returns false, after removing the opening's object, when the opening still can't fit or
    /// collides with another opening.
    /// </summary>
    private bool TryMoveInsertedOpening(Opening opening, Vector3 pos)
    {
        if (opening == null) return false;

        bool isWindow = opening.window != null || (opening.emptyOpening != null && opening.emptyOpening.isWindowOpening);
        CameraController cc = MainSystem.shared;
        Wall wall = opening.wall;
        Transform cameraTr = cc.GetCameraTransform();
        // The side is chosen from the camera position and the drop point.
        WallSide side = wall.GetSide(cameraTr.position, pos);


        //set to default best position 
        MainSystem.shared.MoveOpening(opening, side, pos, isWindow);
        bool isShrunk = false;     //isShrunk flag is flase on default status, meaning that best position and sucess
        bool isOpeningFitToWall = cc.CanMoveOpening(opening, side, pos, false);
        // The centre is taken before shrinking so a window keeps its vertical centre. For example,
        // top 2.0 and bottom 1.0 give centre 1.5; a shrunk height of 0.8 then gives top 1.9 and
        // bottom 1.1.
        float objCenter = (opening.top + opening.bottom) / 2;
        Vector3 fitToWallAndMoveUp = Vector3.zero;

        if (!isOpeningFitToWall || side.IsShorterThanOpening(opening)) // try to fit
        {
            try
            {   //best position fit is impossible, move the opening partially. (fail case)
                // Passes the two values GetDistanceFromWorldPt gives for pos, with the flag true
                // and then false. An exception is logged and counted as not shrunk.
                isShrunk = wall.ShrinkOpeningToBestFit(ref opening, new Vector2(wall.GetDistanceFromWorldPt(pos, true), wall.GetDistanceFromWorldPt(pos, false)), side);
                
            }
            catch(Exception exception)
            {
                Debug.LogError("Something Went Wrong with the BestFitShrinking of the Window: " + exception.Message);
                isShrunk = false;
            }
            float objHalfHeight = (opening.Height()) / 2.0f;
            if (isWindow)
            {
                opening.top = objCenter + objHalfHeight;
                opening.bottom = objCenter - objHalfHeight;
            }
                
        }
        

        //If it's out of the wall, then the pos will be updated just above the wall by its half height. 
        fitToWallAndMoveUp  = pos;
        // When the opening fit unshrunk, the check point's Y is replaced by the opening's distance
        // value plus half its height.
        if (!isShrunk && isOpeningFitToWall)
        {
            float dist = wall.GetDistanceFromWorldPt(opening.GetTransform().position, false) + opening.Height()/2;
            fitToWallAndMoveUp = new Vector3(pos.x, dist, pos.z);
        }
        // The second check ignores the Y axis and is told whether shrinking happened.
        isOpeningFitToWall = cc.CanMoveOpening(opening, side, fitToWallAndMoveUp, exceptYAxis:true, wasShrunk: isShrunk);
        GameObject gameObject = opening.GetAttachment();
       
        //Shrinking Fails,  and it could not fit into  wall vertically. Then considering only horizontal if it's default status, without isShrunk
        if (!isOpeningFitToWall && !isShrunk)
        {
            MainSystem.shared.MoveOpening(opening, side, pos, opening.isDoor);
            isOpeningFitToWall = cc.CanMoveOpening(opening, side, pos, exceptYAxis: true, wasShrunk: isShrunk);
        }

        // A failure removes the attachment before returning, so the caller doesn't have to clean
        // up.
        if (!isOpeningFitToWall && gameObject != null)     //even shrunk window or delegated(halfway) window cannot be fit into 
        {
            cc.RemoveObject(gameObject, false);
            
            return false;
        }
        //if it's in wall boundary and shrunk, then just drop it.
        //set opening just above/below the wall, otherwise the empty one would still be instance on the wall, because it's in wall boundary.
        if (isOpeningFitToWall && isShrunk)
        {
            // A shrunk opening that fits is moved to pos again.
            MainSystem.shared.MoveOpening(opening, side, pos, exceptYAxis: opening.isDoor);
        }

        // The opening is clamped horizontally to the wall before the collision test, so the test
        // sees its final position.
        OpeningHandler.HorizontalWallClamp(opening);

        //Hitting opening fail case
        if (OpeningHandler.IsOpeningCollidingWithOther(opening) && gameObject != null)
        {
            cc.RemoveObject(gameObject, false);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true only if a request was pending.
    /// </summary>
    public bool RemoveDropRequest()
    {
        bool result = dropRequest != null;
        dropRequest = null;
        return result;
    }

    /// <summary>
    /// Target of the handler's tab-download callback, registered by Intialize and Show.
    /// </summary>
    private void GenerateFurnitureUI()
    {
        _poFurniture.CreateUI();
    }
}
