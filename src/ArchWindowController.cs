/*
 * Cycles the selected window's type from the keyboard: while LeftControl is held (and
 * InputExtension allows key codes), a plus key steps forward and a minus key steps back through
 * the basic window type list. On a curved wall, types that cannot attach to it are skipped.
 * CreateOpeningOn reads the keys, picks the new type through FindAdjacentGoodIndex and builds
 * fresh metadata. It then adjusts any bay depth and asks the window to rebuild its view.
 */
using UnityEngine;

/// <summary>
/// Controller class for WindowPrototype, will be attached on this.gameObject
/// </summary>
public class ArchWindowController : MonoBehaviour
{
    /// <summary>
    /// Both keypad and main-row keys are accepted, and Equals counts as add alongside the two plus
    /// keys.
    /// </summary>
    const KeyCode _KEY_FLOORWINDOW = KeyCode.LeftControl;
    const KeyCode _KEY_ADD = KeyCode.KeypadPlus;
    const KeyCode _KEY_ADD_PAIR = KeyCode.Equals;
    const KeyCode _KEY_SUB = KeyCode.KeypadMinus;
    const KeyCode _KEY_ADD_NORMAL = KeyCode.Plus;
    const KeyCode _KEY_SUB_NORMAL = KeyCode.Minus;

    public static void CreateOpeningOn(GameObject selected)
    {
        if (selected == null)
            return;

        bool evalForChange = false;
        int change = 0;
        Window window = null;

        // window is assigned only inside this block, after a null check, so evalForChange can
        // become true only with a non-null window.
        if (InputExtension.AreKeycodesAllowed() && Input.GetKey(_KEY_FLOORWINDOW))
        {
            window = selected.GetComponent<Window>();
            if (window == null)
            {
                return;
            }

            if (Input.GetKeyDown(_KEY_ADD) || Input.GetKeyDown(_KEY_ADD_PAIR) || Input.GetKeyDown(_KEY_ADD_NORMAL))
            {
                evalForChange = true;
                change = 1;
            }
            else if (Input.GetKeyDown(_KEY_SUB) || Input.GetKeyDown(_KEY_SUB_NORMAL))
            {
                evalForChange = true;
                change = -1;
            }
        }

        if (evalForChange)
        {
            var windowType = window.type;
            // Sash is the fallback when the current window has no type.
            var newType = ArchWindowTypes.basicWindows.sash;
            if (windowType != null)
            {
                var allTypes = ArchWindowTypes.basicWindows.allTypes;
                var curIndex = FindAdjacentGoodIndex(windowType, change, allTypes, window.opening.wall.IsCurved());
                newType = ArchWindowTypes.basicWindows.allTypes[curIndex];
            }

            // The pane count is carried over unchanged; only the type changes.
            var metadata = ArchWindowMetadata.Create(window.opening, newType, window.mNumPanesX);
            var bayWindow = window.bayWindow;
            if (bayWindow != null)
            {
                // Depth moves by the same step and is then made positive, e.g. 2 with minus gives
                // 1, while 0.5 with minus gives -0.5 and ends as 0.5. The floor style request
                // passes the opposite of isOnFloor.
                bayWindow.depth += change;
                bayWindow.depth = Mathf.Abs(bayWindow.depth);
                bayWindow.RequestFloorStyleChange(!bayWindow.isOnFloor, bayWindow.isOnCeiling);
            }

            window.RequestViewUpdate(metadata);
            CameraController.sceneHighlighter.HighlightSimilarObjects(true);
        }
    }

    /// <summary>
    /// find the next index that is compatible with the wall curvature
    /// </summary>
    private static int FindAdjacentGoodIndex(ArchWindowPrototype currentType, int direction, ArchWindowPrototype[] types, bool isCurved)
    {
        if (types == null || types.Length == 0)
        {
            throw new System.ArgumentNullException();
        }

        // IndexOf gives -1 for a type not in the list, so +1 lands on 0 and -1 wraps to the last
        // index.
        var curIndex = System.Array.IndexOf(types, currentType);
        // With 11 types the loop may step 22 times before throwing, which can happen only on a
        // curved wall where no type allows curved attachment.
        var stackSafeGuard = types.Length * 2; // so it won't hit the top in any worse situation
        // The loop always steps at least once. On a curved wall, moving up from the fifth in-wall
        // type passes the five bay types, which ArchWindowTypes marks as not attachable, before
        // reaching the single pane or wrapping to 0.
        do
        {
            curIndex += direction;

            // The wrap bounds come from basicWindows.allTypes, which is the same list the caller
            // passes as types.
            var max = ArchWindowTypes.basicWindows.allTypes.Length - 1;
            var min = 0;
            if (curIndex > max)
                curIndex = min;
            else if (curIndex < min)
                curIndex = max;

            stackSafeGuard--;
            if (stackSafeGuard <= 0)
            {
                throw new System.StackOverflowException("WindowType choosing should not reach this number of cycle");
            }

        } while (isCurved && !types[curIndex].isAttachableOnCurveWall);

        // once the while loop exit, the index is already a valid one
        // so isCurved = false || isCurved = true and type.isAttachableOnCurveWall = true
        return curIndex;
    }
}
