/*
 * Wires and unwires the room-type picker. On open, each button in the handler's content views gets
 * a click listener that names the room. On close, those listeners are removed.
 */
using Walkthrough2D;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectRoomTypeDelegatesHandler 
{
    public static void OnRoomTypeOpen(SelectElementViewHandler viewHandler, RoomLabel rl)
    {
        viewHandler.SetMainObject(rl.labelGO);
        foreach (var contentView in viewHandler.preferenceContentView)
        {
            var buttonArray = contentView.GetComponentsInChildren<Button>();
            for (int i = 0; i < buttonArray.Length; i++)
            {
                var btn = buttonArray[i];
                // A click copies the button's label into the label edit field when one exists,
                // hides the picker, then renames the room with that text. Each open adds another
                // listener, so every open should be followed by OnRoomTypeClose.
                btn.onClick.AddListener(
                    () =>
                    {
                        var btnTxt = btn.GetComponentInChildren<TextMeshProUGUI>().text;
                        if (rl.editLabelInputField != null)
                        {
                            rl.editLabelInputField.inputField.text = btnTxt;
                        }
                        SelectionMenuManager.Instance.HideViewHandler(viewHandler);
                        rl.room.SetRoomName(btnTxt, true, true);
                    });   
            }
        }
    }
    
    public static void OnRoomTypeClose(SelectElementViewHandler viewHandler)
    {
        var preferenceView = viewHandler.preferenceContentView;
        foreach (var contentView in preferenceView)
        {
            var buttonArray = contentView.GetComponentsInChildren<Button>();
            foreach (var button in buttonArray)
            {
                button.onClick.RemoveAllListeners();
            }
        }
    }

}
