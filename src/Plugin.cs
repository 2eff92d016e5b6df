/*
 * BepInEx entry point that builds the configuration and the shared Runtime, installs the Harmony
 * patches that reach Runtime through its static property, and registers a console command that
 * reloads settings. Each frame it forwards Update to Runtime. A failed startup runs the same
 * Cleanup as OnDestroy.
 */
using System;
using BepInEx;
using HarmonyLib;

namespace ForsakenPowerWheel;

[BepInPlugin(PluginId, "Forsaken Power Wheel", "1.0.0")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginId = "caldevio.forsakenpowerwheel";
    /// <summary>
    /// Static so the Harmony patch classes can reach it. It is null until Awake assigns it, after a
    /// failed construction, and after Cleanup; the patch code then falls back or does nothing.
    /// </summary>
    internal static Runtime Runtime { get; private set; }
    private Harmony _harmony;

    private void Awake()
    {
        try
        {
            ModConfig modConfig = new ModConfig(Config);
            Runtime = new Runtime(modConfig, Logger);
            _harmony = new Harmony(PluginId);
            _harmony.PatchAll(typeof(Plugin).Assembly);
            _ = new Terminal.ConsoleCommand(
                "forsakenpowerwheel",
                "reload - reload settings from disk",
                ReloadSettings);
            Logger.LogInfo("Forsaken Power Wheel loaded.");
        }
        catch (Exception exception)
        {
            Logger.LogError("Forsaken Power Wheel could not initialize; shutting down the plugin. " + exception);
            Cleanup();
        }
    }

    private void ReloadSettings(Terminal.ConsoleEventArgs args)
    {
        // Args includes the command word itself, so only exactly one further argument equal to
        // reload, in any letter case, is accepted.
        if (args.Args.Length != 2 ||
            !string.Equals(args.Args[1], "reload", StringComparison.OrdinalIgnoreCase))
        {
            args.Context.AddString("Usage: forsakenpowerwheel reload");
        }
        else if (!enabled || Runtime == null)
        {
            args.Context.AddString("Forsaken Power Wheel is not active.");
        }
        else
        {
            try
            {
                Config.Reload();
                args.Context.AddString("Forsaken Power Wheel settings reloaded.");
            }
            catch (Exception exception)
            {
                Logger.LogError("Could not reload settings. " + exception);
                args.Context.AddString("Could not reload settings. See the BepInEx log.");
            }
        }
    }

    private void Update()
    {
        try
        {
            Runtime?.Update();
        }
        catch (Exception exception)
        {
            Logger.LogError(exception);
        }
    }

    private void OnDestroy()
    {
        Cleanup();
    }

    private void Cleanup()
    {
        // Runtime is cleared and the component disabled before disposal, so the console command
        // and the patches see the plugin as inactive even if Dispose throws.
        Runtime runtime = Runtime;
        Runtime = null;
        enabled = false;
        try
        {
            runtime?.Dispose();
        }
        catch (Exception exception)
        {
            Logger.LogError(exception);
        }
        finally
        {
            // The nested finally blocks make unpatching run even when disposal fails. UnpatchAll
            // with this Id removes only the patches registered under PluginId.
            try
            {
                _harmony?.UnpatchAll(_harmony.Id);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception);
            }
            finally
            {
                _harmony = null;
            }
        }
    }
}
