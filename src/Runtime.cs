/*
 * Owns the mod's runtime objects and shares one PowerSelection and one Controller between the hold
 * and key input paths. It runs their per-frame updates in a fixed order.
 */
using System;
using BepInEx.Logging;

namespace ForsakenPowerWheel;

internal sealed class Runtime : IDisposable
{
    private readonly WheelInput _wheelInput;
    private readonly IconProvider _iconProvider;
    private readonly PowerSelection _powerSelection;

    internal Runtime(ModConfig modConfig, ManualLogSource manualLogSource)
    {
        _iconProvider = new IconProvider(modConfig, message => manualLogSource.LogError(message));
        _powerSelection = new PowerSelection(message => manualLogSource.LogError(message));
        Controller = new Controller(
            _powerSelection,
            _iconProvider,
            message => manualLogSource.LogError(message));
        _wheelInput = new WheelInput(modConfig, Controller);
        PowerInput = new PowerInput(modConfig, Controller, _powerSelection);
    }

    internal Controller Controller { get; }
    internal PowerInput PowerInput { get; }

    internal void Update()
    {
        // A press left over from another player or world is dropped before due power changes are
        // applied, the controller updates, and the wheel key is checked last.
        PowerInput.ResetIfContextChanged();
        _powerSelection.Update();
        Controller.Update();
        _wheelInput.Update();
    }

    public void Dispose()
    {
        // The nested finally blocks dispose each later part even if an earlier one throws, with
        // queued selections and effects cleared first.
        PowerInput.Reset();
        try
        {
            _powerSelection.Dispose();
        }
        finally
        {
            try
            {
                Controller.Dispose();
            }
            finally
            {
                _iconProvider.Dispose();
            }
        }
    }
}
