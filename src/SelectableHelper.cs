/*
 * Shared color helpers for selectables: pick a color from a ColorBlock by APEXSelectState, and
 * apply it to a graphic.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class SelectableHelper {
    public static void ApplyGraphicColor(Color? color, Graphic graphic, float duration) {
        // A missing graphic or color is ignored.
        if(graphic == null || color == null) { return; }

        if (graphic is Text) {
            (graphic as Text).color = color.Value;
            return;
        }

        if(graphic is TextMeshProUGUI) {
            (graphic as TextMeshProUGUI).color = color.Value;
            return;
        }

        // Other graphics cross-fade their renderer color, alpha included, ignoring time scale;
        // Text and TextMeshPro above take the color at once.
        graphic.CrossFadeColor(color.Value, duration, true, true);
    }

    /// <summary>
    /// Both arguments must hold values; a state outside the five cases returns null.
    /// </summary>
    public static Color? GetColorFromState(APEXSelectState? state, ColorBlock? colorblock) {
        Color? nullColor = null;
        switch (state.Value) {
            case (APEXSelectState.Normal): {nullColor = colorblock.Value.normalColor;break;}
            case (APEXSelectState.Highlighted): { nullColor = colorblock.Value.highlightedColor; break; }
            case (APEXSelectState.Pressed): { nullColor = colorblock.Value.pressedColor; break; }
            case (APEXSelectState.Selected): { nullColor = colorblock.Value.selectedColor; break; }
            case (APEXSelectState.Disabled): { nullColor = colorblock.Value.disabledColor; break; }
        }

        return nullColor;
    }
}
