/*
 * Decides what a press of the game's power input does for the local player. In HoldPower and Both
 * modes, the patched Player.Update routes a press to Begin, which records the device, gamepad
 * layout, world and start time. Each later Update toggles the wheel once the hold reaches
 * PowerHoldSeconds, starts the current power on an earlier release, or drops the press when the
 * context changes. Tracking ends only on full release. While the wheel is open, a fresh press
 * closes it and is consumed so it does nothing else.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace ForsakenPowerWheel;

internal sealed class PowerInput
{
    private static readonly Func<Player, bool> TakeInput = AccessTools.MethodDelegate<Func<Player, bool>>(
        AccessTools.Method(typeof(Player), "TakeInput"));
    private readonly ModConfig _modConfig;
    private readonly Controller _controller;
    private readonly PowerSelection _powerSelection;
    /// <summary>
    /// Non-null means a press is being tracked, from Begin until Reset.
    /// </summary>
    private Player _player;
    private PowerInputSource _source;
    private InputLayout _inputLayout;
    private long _worldUid;
    private float _pressedAt;
    /// <summary>
    /// Set once the press has had its effect (wheel, activation or cancel), so the rest of the hold
    /// does nothing until release resets it.
    /// </summary>
    private bool _consumed;
    private bool _activationBlocked;
    /// <summary>
    /// Becomes true only after the power input is seen fully released while the wheel is open, so
    /// the press that opened the wheel cannot also close it.
    /// </summary>
    private bool _wheelCloseArmed;

    internal PowerInput(ModConfig modConfig, Controller controller, PowerSelection powerSelection)
    {
        _modConfig = modConfig;
        _controller = controller;
        _powerSelection = powerSelection;
    }

    internal bool HandlePowerInput(Player player)
    {
        if (player != Player.m_localPlayer)
            return player.StartGuardianPower();
        // While a press is already tracked or the wheel is open, no power is started here.
        if (_player || _controller.IsOpen)
            return false;
        // In SeparateKey mode the press activates at once, except while PowerSelection still has a
        // change queued.
        if (!_modConfig.UsesPowerHold)
            return !_powerSelection.IsPending && player.StartGuardianPower();
        Begin(player);
        return false;
    }

    internal void Begin(Player player)
    {
        if (_player || player != Player.m_localPlayer || !ZNet.instance)
            return;
        _player = player;
        // A press that is not GP on this frame is taken as a gamepad press: both sticks when
        // IsNonClassicFunctionality is true, otherwise JoyGP. This matches the layouts in
        // IsGamepadPowerPressed.
        _source = ZInput.GetButtonDown("GP")
            ? PowerInputSource.Keyboard
            : ZInput.IsNonClassicFunctionality()
                ? PowerInputSource.GamepadSticks
                : PowerInputSource.GamepadButton;
        _inputLayout = ZInput.InputLayout;
        _worldUid = ZNet.instance.GetWorldUID();
        _pressedAt = Time.unscaledTime;
        // A press begun while a change is pending can still open the wheel but never activates a
        // power; Update also sets this flag if a change starts mid-hold.
        _activationBlocked = _powerSelection.IsPending;
        _consumed = false;
    }

    internal void Update(Player player)
    {
        if (TryCloseWheel(player))
            return;
        if (!_player || player != _player)
            return;
        _activationBlocked |= _powerSelection.IsPending;
        bool held = IsHeld();
        bool released = IsFullyReleased();
        if (ShouldCancel(player))
            _consumed = true;
        if (!_consumed)
        {
            // With PowerHoldSeconds at 0.33, holding for 0.4 s toggles the wheel while the input
            // is still down, and releasing at 0.2 s starts the current power instead. Unscaled
            // time ignores Time.timeScale.
            if (Time.unscaledTime - _pressedAt >= _modConfig.PowerHoldSeconds.Value)
            {
                _consumed = true;
                _controller.Toggle();
            }
            else if (!held)
            {
                _consumed = true;
                if (!_activationBlocked)
                    player.StartGuardianPower();
            }
        }
        // For the sticks, held needs both down but released needs both up. Letting go of one stick
        // therefore counts as a short press, and tracking lasts until the other is let go.
        if (released)
            Reset();
    }

    internal void Reset()
    {
        _player = null;
        _consumed = false;
    }

    internal void ResetIfContextChanged()
    {
        if (!_player || _player != Player.m_localPlayer || !ZNet.instance ||
            ZNet.instance.GetWorldUID() != _worldUid)
        {
            Reset();
        }
    }

    private bool TryCloseWheel(Player player)
    {
        if (!_controller.IsOpen)
        {
            _wheelCloseArmed = false;
            return false;
        }
        if (!_wheelCloseArmed)
        {
            _wheelCloseArmed = IsPowerInputReleased();
            return false;
        }
        if (!ZInput.GetButtonDown("GP") && !IsGamepadPowerPressed())
            return false;
        // The closing press is tracked as an already-consumed press, so releasing it neither
        // activates a power nor toggles the wheel again.
        Reset();
        Begin(player);
        _consumed = true;
        _wheelCloseArmed = false;
        _controller.Toggle();
        return true;
    }

    private static bool IsGamepadPowerPressed() =>
        ZInput.IsGamepadActive() && !ZInput.GetButton("JoyAltKeys") &&
        ZInput.InputLayout switch
        {
            InputLayout.Classic => ZInput.GetButtonDown("JoyGP"),
            InputLayout.Extended or InputLayout.Enhanced =>
                ZInput.GetButton("JoyLStick") && ZInput.GetButton("JoyRStick"),
            InputLayout.None => false,
            _ => false
        };

    private static bool IsPowerInputReleased() =>
        !ZInput.GetButton("GP") &&
        ZInput.InputLayout switch
        {
            InputLayout.Classic => !ZInput.GetButton("JoyGP"),
            InputLayout.Extended or InputLayout.Enhanced =>
                !ZInput.GetButton("JoyLStick") && !ZInput.GetButton("JoyRStick"),
            InputLayout.None => true,
            _ => true
        };

    private bool ShouldCancel(Player player) =>
        player != Player.m_localPlayer || !ZNet.instance || ZNet.instance.GetWorldUID() != _worldUid ||
        !TakeInput(player) || player.IsSleeping() || InputContext.IsInputBlocked() ||
        Hud.InRadial() || Hud.IsPieceSelectionVisible() ||
        (_source != PowerInputSource.Keyboard && ZInput.InputLayout != _inputLayout);

    private bool IsHeld() => _source switch
    {
        PowerInputSource.Keyboard => ZInput.GetButton("GP"),
        PowerInputSource.GamepadButton => ZInput.GetButton("JoyGP"),
        PowerInputSource.GamepadSticks => ZInput.GetButton("JoyLStick") && ZInput.GetButton("JoyRStick"),
        _ => false
    };

    private bool IsFullyReleased() => _source == PowerInputSource.GamepadSticks
        ? !ZInput.GetButton("JoyLStick") && !ZInput.GetButton("JoyRStick")
        : !IsHeld();
}

/// <summary>
/// The player's update calls HandlePowerInput where the game calls StartGuardianPower, and
/// PowerInput.Update after it.
/// </summary>
[HarmonyPatch(typeof(Player), "Update")]
internal static class PowerInputPatch
{
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) =>
        instructions.MethodReplacer(
            AccessTools.Method(typeof(Player), nameof(Player.StartGuardianPower)),
            AccessTools.Method(typeof(PowerInputPatch), nameof(HandlePowerInput)));

    private static bool HandlePowerInput(Player player) =>
        Plugin.Runtime?.PowerInput.HandlePowerInput(player) ?? player.StartGuardianPower();

    private static void Postfix(Player __instance)
    {
        Plugin.Runtime?.PowerInput.Update(__instance);
    }
}
