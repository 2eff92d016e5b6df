/*
 * Reports whether input is going to something other than gameplay: focused chat, the visible
 * console or menu, or a focused text field. The checks run in that order and stop at the first
 * match. PowerInput cancels a tracked press whenever this returns true.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ForsakenPowerWheel;

internal static class InputContext
{
    internal static bool IsInputBlocked()
    {
        return
            (Chat.instance && Chat.instance.HasFocus()) ||
            Console.IsVisible() ||
            Menu.IsVisible() ||
            IsTypingInInputField();
    }

    private static bool IsTypingInInputField()
    {
        EventSystem eventSystem = EventSystem.current;
        if (!eventSystem || !eventSystem.currentSelectedGameObject)
            return false;
        GameObject selected = eventSystem.currentSelectedGameObject;
        // GetComponentInParent checks the selected object and its ancestors, so a selected child
        // of a field also counts; TextMeshPro fields are checked before legacy uGUI fields.
        TMP_InputField tmpInput = selected.GetComponentInParent<TMP_InputField>();
        if (tmpInput && tmpInput.isFocused)
            return true;
        InputField legacyInput = selected.GetComponentInParent<InputField>();
        return legacyInput && legacyInput.isFocused;
    }
}
