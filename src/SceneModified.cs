/// <summary>
/// Holds two global change flags: Set raises both, while Clear and ClearAutoSave each reset only
/// their own, so the two are cleared independently.
/// </summary>
public static class SceneModified
{
  public static bool isModified { get; private set; }

  public static bool isModifiedAutoSave { get; private set; }

  public static void Set()
  {
    SceneModified.isModified = true;
    SceneModified.isModifiedAutoSave = true;
  }

  public static void Clear() => SceneModified.isModified = false;

  public static void ClearAutoSave()
  {
    SceneModified.isModifiedAutoSave = false;
  }
}
