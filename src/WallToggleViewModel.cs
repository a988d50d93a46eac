/*
 * Turns the three bottom-bar toggles into one view number. A toggle turning on calls ChangeView
 * with its constant, and turning off is ignored. ChangeView then stores the view and raises
 * OnChangeView.
 */
using System;
using UnityEngine;

/// <summary>
/// The wall cut-away choice of the bottom bar: 0 = walls up, 1 = walls down, 2 = front walls down.
/// </summary>
public class WallToggleViewModel : MonoBehaviour
{
    public const int WALLS_UP = 0;
    public const int WALLS_DOWN = 1;
    public const int FRONT_WALLS_DOWN = 2;

    [SerializeField] private APEXToggle wallsUpToggle, wallsDownToggle, frontWallsDownToggle;

    public event Action<int> OnChangeView;

    public int currentView { get; private set; }

    private void Awake()
    {
        Listen(wallsUpToggle, WALLS_UP);
        Listen(wallsDownToggle, WALLS_DOWN);
        Listen(frontWallsDownToggle, FRONT_WALLS_DOWN);
    }

    private void Listen(APEXToggle toggle, int view)
    {
        // A toggle left unassigned is skipped; its view can still be chosen by calling ChangeView
        // directly.
        if (toggle == null) return;
        toggle.onValueChanged.AddListener(state => {
            if (state) ChangeView(view);
        });
    }

    public void ChangeView(int view)
    {
        // A value outside 0..2, such as 3, changes nothing and raises no event.
        if (view < WALLS_UP || view > FRONT_WALLS_DOWN) return;
        currentView = view;
        if (OnChangeView != null) OnChangeView(view);
    }
}
