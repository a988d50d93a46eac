/*
 * A component that links one scene entity to the architectural object it stands for. Each kind
 * (wall, door, room, placed object and so on) has its own slot, filled by an Add overload, and the
 * matching Is or Has property reports whether that slot is set. SceneTrackers creates these
 * through Create and fills one slot per element. Has2D and IsGhosted are separate flags that
 * callers set. Destroy deselects the element before destroying its entity.
 */
using Walkthrough2D;

public sealed class SceneElement : BaseComponent
{
  public Wall wall { get; private set; }

  /// <summary>
  /// Each Add overload only overwrites its own slot and never clears the others, so one element can
  /// hold several kinds at once. The overloads that return this allow calls to be chained.
  /// </summary>
  public SceneElement Add(Wall wall)
  {
    this.wall = wall;
    return this;
  }

  /// <summary>
  /// Casting to UnityEngine.Object makes the check use Unity's equality. A wall that has been
  /// destroyed on the Unity side therefore counts as absent, even while the reference is still
  /// stored.
  /// </summary>
  public bool IsWall => (UnityEngine.Object) this.wall != (UnityEngine.Object) null;

  public WallSide wallside { get; private set; }

  public void Add(WallSide wallSide) => this.wallside = wallSide;

  public bool IsWallSide => (UnityEngine.Object) this.wallside != (UnityEngine.Object) null;

  public Storey storey { get; private set; }

  public void Add(Storey storey) => this.storey = storey;

  public bool IsStorey => (UnityEngine.Object) this.storey != (UnityEngine.Object) null;

  public ArchRoom floor { get; private set; }

  public void Add(ArchRoom floor) => this.floor = floor;

  public bool IsRoom => (UnityEngine.Object) this.floor != (UnityEngine.Object) null;

  public Opening opening { get; private set; }

  public SceneElement Add(Opening opening)
  {
    this.opening = opening;
    return this;
  }

  public bool IsOpening => this.opening != null;

  public Window window { get; private set; }

  public SceneElement Add(Window window)
  {
    this.window = window;
    return this;
  }

  public bool IsWindow => (UnityEngine.Object) this.window != (UnityEngine.Object) null;

  public Door door { get; private set; }

  public SceneElement Add(Door door)
  {
    this.door = door;
    return this;
  }

  public bool IsDoor => (UnityEngine.Object) this.door != (UnityEngine.Object) null;

  public Stairs stairs { get; private set; }

  public SceneElement Add(Stairs stairs)
  {
    this.stairs = stairs;
    return this;
  }

  public bool IsStairs => (UnityEngine.Object) this.stairs != (UnityEngine.Object) null;

  public KitchenBench bench { get; private set; }

  public SceneElement Add(KitchenBench bench)
  {
    this.bench = bench;
    return this;
  }

  public bool IsBench => (UnityEngine.Object) this.bench != (UnityEngine.Object) null;

  public Column column { get; private set; }

  public SceneElement Add(Column column)
  {
    this.column = column;
    return this;
  }

  public bool IsColumn => (UnityEngine.Object) this.column != (UnityEngine.Object) null;

  public Beam beam { get; private set; }

  public SceneElement Add(Beam beam)
  {
    this.beam = beam;
    return this;
  }

  public bool IsBeam => (UnityEngine.Object) this.beam != (UnityEngine.Object) null;

  public RawOpening opening2D { get; private set; }

  public bool HasOpening2D => this.opening2D != null;

  public SceneElement Add(RawOpening rawOpening)
  {
    this.opening2D = rawOpening;
    return this;
  }

  public ObjectInfo placeobject { get; private set; }

  public SceneElement Add(ObjectInfo placeobject)
  {
    this.placeobject = placeobject;
    return this;
  }

  public bool IsPlaceobject => (UnityEngine.Object) this.placeobject != (UnityEngine.Object) null;

  public bool Has2D { get; private set; }

  public void SetHas2D(bool state) => this.Has2D = state;

  public bool IsGhosted { get; private set; }

  public void SetIsGhosted(bool state) => this.IsGhosted = state;

  /// <summary>
  /// Builds a fresh entity and attaches a new SceneElement to it. The element starts with every
  /// slot null and both flags false.
  /// </summary>
  public static SceneElement Create() => BaseEntity.Create().AddComponent<SceneElement>();

  public void Destroy()
  {
    // Deselecting first removes the element from the selection tracker, and clears lastSelection
    // if it points here, before the entity is destroyed.
    SceneTrackers.Deselect(this);
    BaseEntity.DestroyEntity(this.entity);
  }
}
