/*
 * Builds the add-floor dialog: one row per existing storey from the highest down, a dropdown
 * holding the same storey names, and a "new floor" row placed at the top whose label follows the
 * text typed into the name field. ShowAddFloor must run first, because it binds the input field
 * that CreateNewFloor and LateUpdate use. After the user drags rows, GetStoreyOrder reads the
 * order back from the list's child order, and GetSelectedStorey returns the name picked in the
 * dropdown.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI.Extensions;

public class AddFloorBrowseView : MonoBehaviour
{
  public static float NEW_FLOOR_ELEMENT_WIDTH  = 245f;
  public static float NEW_FLOOR_ELEMENT_HEIGTH = 43f;

  [SerializeField] private GameObject floorView;
  [SerializeField] private ScrollRect floorContent;
  [SerializeField] private Dropdown floorDropDown;
  private InputField addFloorText;
  /// <summary>
  /// Set true at the end of ShowAddFloor. LateUpdate clears it once it has refocused the name
  /// field, so focus is forced only once per opening.
  /// </summary>
  public bool intitialize = false;
  public FloorView newFloorView;

  public Toggle toggleCopyExisting;
  public Toggle toggleOutdoorWalls;
  public Toggle toggleIndoorWalls;
  public Toggle toggleDoors;
  public Toggle toggleWindows;
  public Toggle toggleWallHeight;

  public ReorderableList reorderableList { get { return floorContent.GetComponent<ReorderableList> (); } }
  public string targetFilename { get { return addFloorText.text; } }
  public List<FloorView> Views { get { return views; } }

  private List<FloorView> views = new List<FloorView> ();
  private List<Dropdown.OptionData> dropDownItems = new List<Dropdown.OptionData> ();

  private APEXInputField apexInputField;

  public FloorNameController floorNameController;


  public void ShowAddFloor ()
  {
    // Destroys the rows from any earlier opening and empties the option list, so reopening shows
    // only the current storeys and never duplicates them.
    ClearFloorView ();
    dropDownItems.Clear ();
    newFloorView = null;

    floorNameController = MainSystem.shared.floorNameController;

    // Bound lazily on first show and reused later. The dialog must contain a child named
    // InputFieldAddFloor that carries an APEXInputField.
    if ( addFloorText == null ) {
      // note this looks for a specific dialog element and binds it
      addFloorText     = UIHelper.FindObject<InputField> (transform, "InputFieldAddFloor");
      apexInputField   = addFloorText.GetComponent<APEXInputField> ();
    }

    apexInputField.ActivateInputField();
    
    for( var s=Storey.highest ; s != null ; s=s.nextBelow )
    {
      var floorView = CreatenewFloorView (false);
      var floorObj  = floorView.gameobject.GetComponent<FloorViewObj> ();

      floorView.SetText(s.transform.name);
      floorView.ShowIcon(false);
      floorView.storey = s;

      Dropdown.OptionData option = CreateSortOption(s.transform.name);
      dropDownItems.Add (option);
      
      views.Add (floorView);
      // This back-link lets GetStoreyOrder recover each Storey from its row transform.
      floorObj.floorView = floorView;
    }
    CreateDropDown ();
    var newFloorName = floorNameController.GetFloorName();
    // Falls back to "New Floor" when the controller supplies no name.
    string fName = newFloorName != null ? newFloorName.name : "New Floor";
    newFloorView = CreateNewFloor(fName);
    intitialize = true;
  }

  public FloorView CreatenewFloorView (  bool isNew = false)
  {
    FloorView floorView = new FloorView ();
    // The row is cloned from the floorView template. Scale is reset to one after reparenting so
    // the parent's scale does not distort it.
    GameObject newFloor = Instantiate (this.floorView);
    newFloor.transform.SetParent (floorContent.content);
    newFloor.transform.localScale = Vector3.one;
    floorView.gameobject = newFloor;

    floorView.dragIcon  = UIHelper.FindObject<Transform> (newFloor.transform, "Icon").gameObject;
    floorView.mainText  = UIHelper.FindObject<Text> (newFloor.transform, "MainName");
    floorView.border    = UIHelper.FindObject<Transform> (newFloor.transform, "Border").gameObject;
    floorView.outline   = UIHelper.FindObject<Transform> (newFloor.transform, "OutlineImage").gameObject;

    var buttonImage     = UIHelper.FindObject<Image> (newFloor.transform, "MainFrameButton");
    
    ApplyTextTheme.ApplyH2 (floorView.mainText);
    // New-floor rows use selection colours, and existing storeys use toolbar colours, so the two
    // can be told apart.
    floorView.mainText.color = isNew ? UIThemeBindExtension.Get_SELECTION_TextNormal() : UIThemeBindExtension.Get_TOOLBAR_BGNormal();
    buttonImage.color        = isNew ? UIThemeBindExtension.Get_SELECTION_BackgroundNormal() : UIThemeBindExtension.Get_SELECTION_TextNormal();

    newFloor.AddComponent<FloorViewObj> ().floorView = floorView;
    // The toggles are looked up again by name each time a row is created.
    GetToggles();
    return floorView;
  }

  public FloorView CreateNewFloor ( string name )
  {
    FloorView floorView = CreatenewFloorView (true);
    // Created after all storey rows but moved to the first sibling, so it appears above the
    // highest storey until it is dragged.
    floorView.gameobject.transform.SetAsFirstSibling ();
    floorView.SetText (name);
    floorView.ShowIcon(true);
    addFloorText.text = name;
    // Keeps the new row's label in step with the typed name through OnValidateInput.
    addFloorText.onValueChanged.AddListener (OnValidateInput);
    views.Add (floorView);
    return floorView;
  }

  public void DeactivateInputField() {
    apexInputField.DeactivateInputField();
  }

  void LateUpdate ()
  {
    // While the field stays focused, the flag stays set. Once it is unfocused, the field is
    // reactivated a single time.
    if ( addFloorText != null && !addFloorText.isFocused && intitialize )
    {
      apexInputField.ActivateInputField ();
      intitialize = false;
    }
  }

  void OnValidateInput ( string name )
  {
    // newFloorView is null from the start of ShowAddFloor until CreateNewFloor returns.
    if ( newFloorView != null )
    {
      newFloorView.SetText (name);
    }
  }

  public void CreateDropDown ()
  {
    if ( floorDropDown == null )
    {
      floorDropDown = UIHelper.FindObject<Dropdown> (transform, "DropdownFloor");
    }

    floorDropDown.ClearOptions ();
    floorDropDown.value = 0;
    floorDropDown.AddOptions (dropDownItems);
    floorDropDown.captionText.fontSize = 18;
    floorDropDown.itemText.fontSize    = 18;
  }

  private Dropdown.OptionData CreateSortOption ( string name )
  {
    return new Dropdown.OptionData () { text = name };
  }

  void ClearFloorView ()
  {
    foreach ( var floorView in views )
    {
      // Rows can already have been destroyed elsewhere, so Unity's null check skips them.
      if ( floorView.gameobject != null )
      {
        Destroy (floorView.gameobject);
      }
    }

    views.Clear ();
  }

  public List<Storey> GetStoreyOrder()
  {
    var orderList = new List<Storey>();
    // Children are read in their current sibling order, so the result follows the drag order. The
    // new-floor row has no storey assigned here.
    foreach (Transform view in floorContent.content)
    {
      var floorView = view.GetComponent<FloorViewObj>();
      if (floorView != null && floorView.floorView != null) {
        orderList.Add(floorView.floorView.storey);
      }
    }

    return orderList;
  }

  public string GetSelectedStorey()
  {
    // Returns the caption text, which is the storey name, not the Storey object.
    return floorDropDown.captionText.text;
  }

  void GetToggles ()
  {
    // Only active toggles are found. Any field whose name has no match keeps its previous value.
    Toggle[] childBtn = transform.GetComponentsInChildren<Toggle> ();
    foreach ( var btn in childBtn )
    {
      if ( btn.name.Equals ("ToggleCopyExisting") )
      {
        toggleCopyExisting = btn;
      }
      else if ( btn.name.Equals ("ToggleOutdoorWalls") )
      {
        toggleOutdoorWalls = btn;
      }
      else if ( btn.name.Equals ("ToggleIndoorWalls") )
      {
        toggleIndoorWalls = btn;
      }
      else if ( btn.name.Equals ("ToggleDoors") )
      {
        toggleDoors = btn;
      }
      else if ( btn.name.Equals ("ToggleWindows") )
      {
        toggleWindows = btn;
      }
      else if ( btn.name.Equals ("ToggleWallHeight") )
      {
        toggleWallHeight = btn;
      }
    }
  }
}
