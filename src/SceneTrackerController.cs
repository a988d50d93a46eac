using System.Collections.Generic;

/// <summary>
/// Handles what <see cref="SceneTrackers"/> recorded during the frame, before the late update clears it.
/// </summary>
public sealed class SceneTrackerController
{
    private readonly List<SceneElement> destroyedElements = new List<SceneElement>();

    /// <summary>
    /// Destroys the scene elements of the objects that were destroyed this frame, once every system had its
    /// update to see them.
    /// </summary>
    public void OnPreLate()
    {
        if (SceneTrackers.destroyed.Count == 0)
            return;

        // The loop runs over a copy, so SceneTrackers.destroyed can change during element.Destroy
        // without breaking the enumeration. The list is reused, then cleared so it keeps no
        // references.
        destroyedElements.Clear();
        destroyedElements.AddRange(SceneTrackers.destroyed);
        foreach (var element in destroyedElements)
        {
            if (element != null)
            {
                element.Destroy();
            }
        }
        destroyedElements.Clear();
    }
}
