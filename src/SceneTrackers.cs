/*
 * Keeps a one-to-one map from each tracked scene object (walls, openings, doors, windows, stairs,
 * benches, columns, beams, placed objects and rooms) to a SceneElement, plus sets that record
 * changes. Create makes and registers an element only for an unseen object, Get looks one up and
 * Destroy drops the mapping. All three go through shared helpers that report to elementList, whose
 * added and removed sets appear as created and destroyed. Selection, moves and renamed rooms are
 * tracked separately. ClearState or OnSceneDeleted resets all four trackers together.
 */
using System;
using System.Collections.Generic;
using Walkthrough2D;

public static class SceneTrackers
{
  /// <summary>
  /// elementList receives every element added or removed through the shared helpers. Its addedItems
  /// and removeItem sets back created and destroyed.
  /// </summary>
  private static ComponentTracker<SceneElement> elementList = new ComponentTracker<SceneElement>();
  private static Dictionary<Wall, SceneElement> walls = new Dictionary<Wall, SceneElement>();
  private static Dictionary<Opening, SceneElement> openings = new Dictionary<Opening, SceneElement>();
  private static Dictionary<Door, SceneElement> doors = new Dictionary<Door, SceneElement>();
  private static Dictionary<Window, SceneElement> windows = new Dictionary<Window, SceneElement>();
  private static Dictionary<Stairs, SceneElement> stairs = new Dictionary<Stairs, SceneElement>();
  private static Dictionary<KitchenBench, SceneElement> kitchenBenches = new Dictionary<KitchenBench, SceneElement>();
  private static Dictionary<Column, SceneElement> columns = new Dictionary<Column, SceneElement>();
  private static Dictionary<Beam, SceneElement> beams = new Dictionary<Beam, SceneElement>();
  private static Dictionary<ObjectInfo, SceneElement> objects = new Dictionary<ObjectInfo, SceneElement>();
  private static Dictionary<ArchRoom, SceneElement> rooms = new Dictionary<ArchRoom, SceneElement>();
  /// <summary>
  /// selected and movable track SceneElements by membership only. They are independent of the
  /// per-kind dictionaries.
  /// </summary>
  private static ComponentTracker<SceneElement> selected = new ComponentTracker<SceneElement>();
  private static ComponentTracker<SceneElement> movable = new ComponentTracker<SceneElement>();
  /// <summary>
  /// A set, so renaming the same room several times records it once.
  /// </summary>
  private static HashSet<SceneElement> renamedRooms = new HashSet<SceneElement>();
  private static readonly SceneElement[] EMPTY = new SceneElement[0];

  public static HashSet<SceneElement> created => SceneTrackers.elementList.addedItems;

  public static HashSet<SceneElement> destroyed => SceneTrackers.elementList.removeItem;

  public static SceneElement GetWall(Wall source)
  {
    return SceneTrackers.TryGetElement<Wall>(SceneTrackers.walls, source);
  }

  /// <summary>
  /// A second CreateWall for the same wall does nothing, because TryAddItem finds the existing key
  /// and builds no new element. Every Create method behaves the same way.
  /// </summary>
  public static void CreateWall(Wall source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<Wall>(SceneTrackers.walls, source, out result))
      return;
    result.Add(source);
  }

  /// <summary>
  /// Drops only the mapping and reports the element to elementList. This path does not call
  /// SceneElement.Destroy.
  /// </summary>
  public static void DestroyWall(Wall source)
  {
    SceneTrackers.TryRemoveElement<Wall>(SceneTrackers.walls, source);
  }

  public static SceneElement GetOpening(Opening source)
  {
    return SceneTrackers.TryGetElement<Opening>(SceneTrackers.openings, source);
  }

  public static void CreateOpening(Opening source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<Opening>(SceneTrackers.openings, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyOpening(Opening source)
  {
    SceneTrackers.TryRemoveElement<Opening>(SceneTrackers.openings, source);
  }

  public static SceneElement GetDoor(Door source)
  {
    return SceneTrackers.TryGetElement<Door>(SceneTrackers.doors, source);
  }

  public static void CreateDoor(Door source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<Door>(SceneTrackers.doors, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyDoor(Door source)
  {
    SceneTrackers.TryRemoveElement<Door>(SceneTrackers.doors, source);
  }

  public static SceneElement GetWindow(Window source)
  {
    return SceneTrackers.TryGetElement<Window>(SceneTrackers.windows, source);
  }

  public static void CreateWindow(Window source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<Window>(SceneTrackers.windows, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyWindow(Window source)
  {
    SceneTrackers.TryRemoveElement<Window>(SceneTrackers.windows, source);
  }

  public static SceneElement GetStairs(Stairs source)
  {
    return SceneTrackers.TryGetElement<Stairs>(SceneTrackers.stairs, source);
  }

  public static void CreateStairs(Stairs source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<Stairs>(SceneTrackers.stairs, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyStair(Stairs source)
  {
    SceneTrackers.TryRemoveElement<Stairs>(SceneTrackers.stairs, source);
  }

  public static SceneElement GetKitchenBench(KitchenBench source)
  {
    return SceneTrackers.TryGetElement<KitchenBench>(SceneTrackers.kitchenBenches, source);
  }

  public static void CreateBench(KitchenBench source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<KitchenBench>(SceneTrackers.kitchenBenches, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyBench(KitchenBench source)
  {
    SceneTrackers.TryRemoveElement<KitchenBench>(SceneTrackers.kitchenBenches, source);
  }

  /// <summary>
  /// Returns the live key view of the column map. A column created or destroyed while a caller is
  /// enumerating makes that enumeration throw.
  /// </summary>
  public static IEnumerable<Column> GetAllColumns() => (IEnumerable<Column>) SceneTrackers.columns.Keys;

  public static SceneElement GetColumn(Column source)
  {
    return SceneTrackers.TryGetElement<Column>(SceneTrackers.columns, source);
  }

  public static void CreateColumn(Column source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<Column>(SceneTrackers.columns, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyColumn(Column source)
  {
    SceneTrackers.TryRemoveElement<Column>(SceneTrackers.columns, source);
  }

  public static SceneElement GetBeam(Beam source)
  {
    return SceneTrackers.TryGetElement<Beam>(SceneTrackers.beams, source);
  }

  public static void CreateBeam(Beam source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<Beam>(SceneTrackers.beams, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyBeam(Beam source)
  {
    SceneTrackers.TryRemoveElement<Beam>(SceneTrackers.beams, source);
  }

  public static SceneElement GetObject(ObjectInfo source)
  {
    return SceneTrackers.TryGetElement<ObjectInfo>(SceneTrackers.objects, source);
  }

  public static void CreateObject(ObjectInfo source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<ObjectInfo>(SceneTrackers.objects, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyObject(ObjectInfo source)
  {
    SceneTrackers.TryRemoveElement<ObjectInfo>(SceneTrackers.objects, source);
  }

  public static SceneElement GetRoom(ArchRoom source)
  {
    return SceneTrackers.TryGetElement<ArchRoom>(SceneTrackers.rooms, source);
  }

  public static void CreateRoom(ArchRoom source)
  {
    SceneElement result;
    if (!SceneTrackers.TryAddItem<ArchRoom>(SceneTrackers.rooms, source, out result))
      return;
    result.Add(source);
  }

  public static void DestroyRoom(ArchRoom source)
  {
    SceneTrackers.TryRemoveElement<ArchRoom>(SceneTrackers.rooms, source);
  }

  /// <summary>
  /// The source must not be null, since Dictionary.ContainsKey throws on a null key. The new
  /// element is registered in both the dictionary and elementList before the caller fills its slot
  /// through Add.
  /// </summary>
  private static bool TryAddItem<T>(this Dictionary<T, SceneElement> pairs, T source, out SceneElement result)
  {
    result = (SceneElement) null;
    if (pairs.ContainsKey(source))
      return false;
    SceneElement sceneElement = result = SceneElement.Create();
    pairs.Add(source, result);
    SceneTrackers.elementList.AddComponent(sceneElement);
    return true;
  }

  private static bool TryRemoveElement<T>(this Dictionary<T, SceneElement> pairs, T source)
  {
    // Unlike adding, removal tolerates a null source and returns false. An unknown source also
    // returns false and leaves elementList untouched.
    if ((object) source == null)
      return false;
    SceneElement sceneElement;
    if (!pairs.TryGetValue(source, out sceneElement))
      return false;
    pairs.Remove(source);
    SceneTrackers.elementList.RemovedComponent(sceneElement);
    return true;
  }

  /// <summary>
  /// Returns null for an unknown source instead of throwing. A null source still throws from
  /// TryGetValue.
  /// </summary>
  private static SceneElement TryGetElement<T>(this Dictionary<T, SceneElement> pairs, T source)
  {
    SceneElement sceneElement = (SceneElement) null;
    pairs.TryGetValue(source, out sceneElement);
    return sceneElement;
  }

  public static HashSet<SceneElement> deselected => SceneTrackers.selected.removeItem;

  /// <summary>
  /// Holds the most recent element passed to Select. Deselect clears it only when that same element
  /// is deselected.
  /// </summary>
  public static SceneElement lastSelection { get; private set; }

  public static HashSet<SceneElement> currentSelected => SceneTrackers.selected.alive;

  public static HashSet<SceneElement> hasSelected => SceneTrackers.selected.addedItems;

  public static bool IsSelected(this SceneElement element)
  {
    return element != null && SceneTrackers.selected.alive.Contains(element);
  }

  /// <summary>
  /// Null is ignored, so Select never sets lastSelection to null.
  /// </summary>
  public static void Select(SceneElement element)
  {
    if (element == null)
      return;
    SceneTrackers.selected.AddComponent(element);
    SceneTrackers.lastSelection = element;
  }

  public static void Deselect(SceneElement element)
  {
    if (element != null)
      SceneTrackers.selected.RemovedComponent(element);
    // A reference comparison: lastSelection is cleared only when it is this exact instance, and
    // deselecting any other element leaves it in place.
    if ((object) SceneTrackers.lastSelection != (object) element)
      return;
    SceneTrackers.lastSelection = (SceneElement) null;
  }

  public static bool IsMoving(SceneElement element)
  {
    return element != null && SceneTrackers.movable.alive.Contains(element);
  }

  /// <summary>
  /// StartMove and EndMove add the element to movable and remove it again. IsMoving checks
  /// movable's alive set.
  /// </summary>
  public static void StartMove(SceneElement element)
  {
    if (element == null)
      return;
    SceneTrackers.movable.AddComponent(element);
  }

  public static void EndMove(SceneElement element)
  {
    if (element == null)
      return;
    SceneTrackers.movable.RemovedComponent(element);
  }

  public static IEnumerable<SceneElement> changedRoomName
  {
    get => (IEnumerable<SceneElement>) SceneTrackers.renamedRooms;
  }

  /// <summary>
  /// Rooms with no tracked element are ignored, so CreateRoom must run before a rename can be
  /// recorded.
  /// </summary>
  public static void Rename(ArchRoom archRoom)
  {
    SceneElement sceneElement = SceneTrackers.GetRoom(archRoom);
    if (sceneElement == null)
      return;
    SceneTrackers.renamedRooms.Add(sceneElement);
  }

  /// <summary>
  /// Resets the movable, selected and element trackers and empties renamedRooms. It differs from
  /// OnSceneDeleted only in calling ClearState rather than Clean on each tracker. Neither method
  /// touches the per-kind dictionaries or lastSelection.
  /// </summary>
  public static void ClearState()
  {
    SceneTrackers.movable.ClearState();
    SceneTrackers.selected.ClearState();
    SceneTrackers.elementList.ClearState();
    SceneTrackers.renamedRooms.Clear();
  }

  public static void OnSceneDeleted()
  {
    SceneTrackers.movable.Clean();
    SceneTrackers.elementList.Clean();
    SceneTrackers.selected.Clean();
    SceneTrackers.renamedRooms.Clear();
  }
}
