/*
 * Drives the box colliders on a door's panels during opening and closing checks, latching whether
 * a panel overlaps another door, an object, a window, a wall side or curved-wall skirting.
 * PanelCollection finds the panels under a door root, gives each a side-dependent z direction, and
 * passes Open, Close, Reset and finish calls to all of them. Opening and closing shrink and shift
 * each box for swinging and folding doors, then make it a trigger. Both reset methods restore the
 * defaults captured in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class Panel : MonoBehaviour {

    /// <summary>
    /// This sign is set by PanelCollection and chooses which face of the panel the opening box
    /// moves toward; closing uses its negation.
    /// </summary>
    private float zCenterOffsetDirection;
    private Vector3 xyzSizeDefault;
    private Vector3 xyzCenterDefault;
    private Vector3 xyzExtentDefault;
    private Vector3 xyzMeshSizeDefault;
    private const string CLOSE_STATE = "CLOSE";
    private const string OPEN_STATE = "OPEN";
    private const string NONE_STATE = "NONE";
    private const float Z_OFFSET = 0.0025f;
    /// <summary>
    /// Resized boxes are 70% of the default width, 90% of the default height and a fixed 0.025
    /// deep.
    /// </summary>
    private const float Z_SIZE_TARGET = 0.025f;
    private const float X_SIZE_MULTIPLIER = 0.7f;
    private const float Y_SIZE_MULTIPLIER = 0.9f;
    
    public Door parentDoor;
    private GameObject parentWall; 
    private GameObject knownWallside;

    private BoxCollider _panelCollider;
    private Renderer _panelRenderer;

    void Awake()
    {
        // The defaults are read once here. The resets restore the collider centre and size from
        // them, and the mesh depth feeds OffsetZPos.
        xyzCenterDefault = panelCollider.center;
        xyzSizeDefault = panelCollider.size;
        xyzMeshSizeDefault = panelRenderer.bounds.size;
    }

    void Update()
    {
    }

    private Renderer panelRenderer
    {
        get
        {
            _panelRenderer = (_panelRenderer != null) ? _panelRenderer : GetComponent<Renderer>();
            return _panelRenderer;
        }
    }
    private BoxCollider panelCollider
    {
        get
        {
            _panelCollider = (_panelCollider != null) ? _panelCollider : GetComponent<BoxCollider>();
            return _panelCollider;
        }
    }
    private Vector2 XYOffset
    {
        get
        {
            // Always yields x 0.075 and y 0.04 (0.15 halved, 0.05 times 0.8); only x is read, and
            // it moves the box centre to -0.075.
            float x = 0.15f;
            float y = 0.050000012f;
            
            x = Mathf.Abs(x) * 0.5f;
            y = Mathf.Abs(y) * 0.8f;

            Vector2 offset = Vector2.zero;

            offset.x = x;
            offset.y = y;

            return offset;
        }
    }
    /// <summary>
    /// Sliding, cavity-sliding and garage doors keep their default box and skip wall-side and
    /// window hits; other kinds are resized and offset.
    /// </summary>
    private bool CanOffsetCollider {
        get{
            return parentDoor.type != Door.Type.Slide && parentDoor.type != Door.Type.SlideCavity && parentDoor.type != Door.Type.Garage;
        }
    }
    private bool IsWallCollidable {
        get{
            return CanOffsetCollider;
        }
    }
    private bool IsWindowCollidable {
        get{
            return CanOffsetCollider;
        }
    }

    /// <summary>
    /// A null argument keeps the current door, and with no door at all the method returns early.
    /// The door's parent is taken as the wall even when its tag is not Wall; only a warning is
    /// logged.
    /// </summary>
    public void SetPanelInfo(Door door)
    {
        parentDoor = (door != null) ? door : parentDoor;

        if (parentDoor == null) return;

        GameObject wallObj = parentDoor.transform.parent.gameObject;
        if(wallObj.tag != "Wall")
            Debug.LogWarning(
                string.Format("Invalid ParentWall:{0} on Panel:{1}",
                    wallObj.GetInstanceID(), 
                    this.gameObject.GetInstanceID()
                )
            );

        parentWall = wallObj;
        FindKnownWallside();
    }

    /// <summary>
    /// Half the box's diagonal, with height dropped, gives the half-length along the panel's right
    /// axis. For example, a 0.8 by 0.04 footprint puts each end about 0.4 from the centre.
    /// </summary>
    public void GetWorldEndPoints(out Vector3 startPt, out Vector3 endPt){
        Vector3 min, max;
        Utils.GetBBox(this.gameObject, out min, out max);
        max.y = min.y;

        float length = (max-min).magnitude/2f;
        var position = this.transform.position;
        startPt = position + this.transform.right * length;
        endPt = position +  -this.transform.right * length;
    }

    /// <summary>
    /// Keeps the wall side whose mesh-bounds centre is nearest the wall's origin. ForEachWallSide
    /// gets the previous side until it returns null, and ties keep the earlier side.
    /// </summary>
    private void FindKnownWallside() {

        float? minDistance = null;
        knownWallside = null;

        Wall wall = parentWall.GetComponent<Wall>();
        WallSide wallSide = null;

        while ((wallSide = wall.ForEachWallSide(wallSide)) != null) {
            if (wallSide.gameObject == null) continue;

            Bounds bounds = Utils.GetMeshBounds(wallSide.gameObject);

            var distance = Vector3.Distance(bounds.center, parentWall.transform.position);
            if (minDistance.HasValue && distance >= minDistance.Value) continue;

            knownWallside = wallSide.gameObject;
            minDistance = distance;
        }
    }


    public bool HasCollision { get; private set; }
    /// <summary>
    /// Latches on the first qualifying overlap; later entries are ignored until
    /// ResetForNewCollision.
    /// </summary>
    void OnTriggerEnter(Collider collision) {
        if (HasCollision) return;
        
        bool isDoor = collision.tag == "Door";
        bool isWindow = IsWindowCollidable && collision.tag == "Window";
        bool isObject = collision.GetComponent<ObjectInfo>() != null;
        bool isWallSide = IsWallCollidable && collision.tag == "WallSide";
        // Skirting counts only when its wall is curved; a collider tagged Skirting is expected to
        // carry a SkirtingObj.
        bool isSkirting = collision.CompareTag("Skirting") && collision.gameObject.GetComponent<SkirtingObj>().skirting.wallSide.wall.IsCurved();

        if (!isDoor && !isObject && !isWindow && !isWallSide && !isSkirting) return;

        GameObject other = collision.gameObject;
        // The panel's own nearest wall side and other panels of the same door never count.
        if (isWallSide && knownWallside == other.gameObject) return;

        if (isDoor) {
            Panel panel = collision.GetComponent<Panel>();
            if (panel && panel.parentDoor == parentDoor) return;
        }

        HasCollision = true;
    }

    /// <summary>
    /// The reset runs first, so the box starts from its defaults. It is then shrunk, moved to the
    /// opening side and made a trigger, and the door body switches to continuous dynamic detection.
    /// </summary>
    public void SetupForOpeningState() {

        ResetForNewCollision();

        if (CanOffsetCollider) {

            var mySize = xyzSizeDefault;
            mySize.x = xyzSizeDefault.x * X_SIZE_MULTIPLIER;
            mySize.y = xyzSizeDefault.y * Y_SIZE_MULTIPLIER;
            mySize.z = Z_SIZE_TARGET;
            panelCollider.size = mySize;

            float zOffsetDirection = zCenterOffsetDirection;
            BoxCenterZ = zOffsetDirection * OffsetZPos;

            Vector2 xyOffset = XYOffset;
            BoxCenterX = -xyOffset.x;

        }

        panelCollider.isTrigger = true;
        parentDoor.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        
        SetState(OPEN_STATE);
    }

    /// <summary>
    /// Mirrors opening with the z direction negated, so the box sits on the other face; the door
    /// body goes back to discrete detection.
    /// </summary>
    public void SetupForClosingState() {

        ResetForNewCollision();

        if (CanOffsetCollider) {

            var mySize = xyzSizeDefault;
            mySize.x = xyzSizeDefault.x * X_SIZE_MULTIPLIER;
            mySize.y = xyzSizeDefault.y * Y_SIZE_MULTIPLIER;
            mySize.z = Z_SIZE_TARGET;
            panelCollider.size = mySize;
            
            float zOffsetDirection = -1.0f * zCenterOffsetDirection;
            BoxCenterZ = zOffsetDirection * OffsetZPos;
            
            Vector2 xyOffset = XYOffset;
            BoxCenterX = -xyOffset.x;

        }

        panelCollider.isTrigger = true;
        parentDoor.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;

        SetState(CLOSE_STATE);
    }

    /// <summary>
    /// Clears the latch and restores the default box as a solid collider; ResetForFinishedState
    /// does the same but leaves HasCollision as it is.
    /// </summary>
    public void ResetForNewCollision() {
        panelCollider.isTrigger = false;

        HasCollision = false;

        panelCollider.center = xyzCenterDefault;
        panelCollider.size = xyzSizeDefault;
        
        SetState(NONE_STATE);
    }

    public void ResetForFinishedState() {
        panelCollider.isTrigger = false;

        panelCollider.center = xyzCenterDefault;
        panelCollider.size = xyzSizeDefault;
    }

   
    private void SetState(string state) {
    }

    public float ColliderOffsetDirection { 
        set{zCenterOffsetDirection = value;}
    }

    private float BoxCenterZ {
        get{ return panelCollider.center.z;}
        set{
            var centerPos = panelCollider.center;
            centerPos.z = value;
            panelCollider.center = centerPos;
        }
    }
    private float BoxCenterX {
        get{ return panelCollider.center.x;}
        set{
            var centerPos = panelCollider.center;
            centerPos.x = value;
            panelCollider.center = centerPos;
        }
    }

    /// <summary>
    /// Gives the distance from the default centre to the moved centre as centre z, plus mesh depth,
    /// plus the gap. For example, centre 0.02 and depth 0.04 give 0.0625.
    /// </summary>
    private float OffsetZPos {
        get{
            return Mathf.Abs(xyzCenterDefault.z) + Mathf.Abs(xyzMeshSizeDefault.z) + Z_OFFSET;
        }
    }

}

public class PanelCollection {

    public PanelCollection() {
        panels = new List<Panel>();
    }

    List<Panel> panels;
    private Door _doorData;
    /// <summary>
    /// Setting the door passes it to every listed panel. Panels found later by SetupPanels get it
    /// only when it is set again; Add passes it at once.
    /// </summary>
    public Door DoorData {
        get{
            return _doorData;
        }
        set{
            _doorData = value;
            foreach(Panel panel in panels){
                panel.SetPanelInfo(_doorData);
            }
        }
    }

    /// <summary>
    /// DoorData must be set first. The direction starts at +1 for side 0 and -1 otherwise, flips
    /// for left-swinging doors, and flips again for bifold panels at even indices. For example,
    /// side 1, swinging left, bifold, index 2 goes -1, then +1, then -1.
    /// </summary>
    private void EvaluatePanelDirection(Panel panel, int side, int panelIndex){

        float zCenterInverseOffsetDirection = 1.0f;
        if(side != 0){
            zCenterInverseOffsetDirection = -1.0f;
        }

        if(DoorData.swingLeft){
            zCenterInverseOffsetDirection = -zCenterInverseOffsetDirection;
        }

        bool isBiFold = (DoorData.type == Door.Type.Bifold || DoorData.type == Door.Type.BifoldCentral);
        bool isEvenKnob = (panelIndex != 0 && panelIndex%2 == 0);

        if(isBiFold && isEvenKnob){
            zCenterInverseOffsetDirection = -zCenterInverseOffsetDirection;
        }

        panel.ColliderOffsetDirection = zCenterInverseOffsetDirection;
    }

    public List<Panel> GetPanels(){
        return panels;
    }

    /// <summary>
    /// Each numbered pivot (prefix plus 1, 2, and so on) is looked up under the previous pivot, so
    /// they must nest, and the search stops at the first gap. The Panel must sit on the first child
    /// of the pivot's first child. The list is not cleared, so a second call adds duplicates.
    /// </summary>
    public void SetupPanels(Transform root){
        for(int side = 0; side < 2; side++){
            string sidePanelName = Door.GetPanelNamePrefix(side);

            int index = 1;
            Transform pivot = root;
            while((pivot = pivot.Find(sidePanelName + index)) != null){

                Panel panelFound = pivot.GetChild(0).GetChild(0).GetComponent<Panel>();
                if(panelFound == null){
                    Debug.LogError("NO PANEL ATTACHED!");
                    index++;
                    continue;
                }

                panels.Add(panelFound);
                EvaluatePanelDirection(panelFound, side, index);
                index++;
            }
        }
    }

    public void ClearPanels(){
        panels.Clear();
    }

    public void Add(Panel panel){
        panel.SetPanelInfo(_doorData);
        panels.Add(panel);
    }

    /// <summary>
    /// True if any panel has latched a collision; false when the list is empty.
    /// </summary>
    public bool HasCollision {
        get{
            foreach(Panel panel in panels){
                if(panel.HasCollision){
                    return true;
                }
            }
            return false;
        }
    }

    public void Open(){
        foreach(Panel panel in panels){
            panel.SetupForOpeningState();
        }
    }

    public void Reset() {
        foreach (Panel panel in panels) {
            panel.ResetForNewCollision();
        }
    }

    public void DoFinishedState(){
        foreach(Panel panel in panels){
            panel.ResetForFinishedState();
        }
    }

    public void Close() {
        foreach (Panel panel in panels) {
            panel.SetupForClosingState();
        }
    }

}
