/*
 * In SeparateKey and Both modes, toggles the wheel on the frame the configured key goes down with
 * all its modifiers held. It does this only while a local player, networking and the item database
 * exist.
 */
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using static BepInEx.UnityInput;

namespace ForsakenPowerWheel;

internal sealed class WheelInput
{
    private readonly ModConfig _modConfig;
    private readonly Controller _controller;

    internal WheelInput(ModConfig modConfig, Controller controller)
    {
        _modConfig = modConfig;
        _controller = controller;
    }

    internal void Update()
    {
        Player player = Player.m_localPlayer;
        if (!_modConfig.UsesWheelKey || !player || !ZNet.instance || !ObjectDB.instance)
            return;
        KeyboardShortcut shortcut = _modConfig.WheelKey.Value;
        // Keys held beyond the listed modifiers are not checked, so holding Ctrl still triggers a
        // plain F8 shortcut.
        if (shortcut.MainKey == KeyCode.None ||
            !Current.GetKeyDown(shortcut.MainKey) ||
            !shortcut.Modifiers.All(modifier => Current.GetKey(modifier)))
        {
            return;
        }
        _controller.Toggle();
    }
}
