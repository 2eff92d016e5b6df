/*
 * Checks the plugin's life in the game. Loading writes the default settings file, registers the
 * console command and adds a Harmony patch to RadialBase.Update. Disposing the Game removes that
 * patch again. The console command rereads the file on "reload", answers with usage on a wrong
 * argument count and refuses when the plugin component is disabled.
 */
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Valheim.UI;
using Xunit;

namespace ForsakenPowerWheel.Tests;

public class PluginTests
{
    [Fact]
    public void TheGameLoadsThePluginWithItsSettingsCommandAndPatches()
    {
        using Session session = new Session();
        Assert.Contains("Forsaken Power Wheel loaded.", session.Output);
        string settings = File.ReadAllText(Session.ConfigPath);
        // Each default setting must be written to the file on first load.
        foreach (string line in new[] { "[Controls]", "OpenMode = HoldPower", "PowerHoldSeconds = 0.33", "WheelKey = F8", "[Appearance]", "IconPack = Rendered" })
            Assert.Contains(line, settings);
        Assert.True(Terminal.ConsoleCommand.Commands.ContainsKey("forsakenpowerwheel"));
        // The patch is found by the Harmony id among the owners of RadialBase.Update.
        Assert.Contains("caldevio.forsakenpowerwheel", Harmony.GetPatchInfo(AccessTools.Method(typeof(RadialBase), "Update")).Owners);
        // Disposing only the Game, before the Session, must already unpatch the method.
        session.Game.Dispose();
        Assert.DoesNotContain("caldevio.forsakenpowerwheel", Harmony.GetPatchInfo(AccessTools.Method(typeof(RadialBase), "Update")).Owners);
    }

    [Fact]
    public void TheConsoleCommandReloadsAnswersUsageAndKnowsWhenItIsNotActive()
    {
        using Session session = new Session();
        // Switching to SeparateKey and reloading makes F8 open the wheel, which proves the file
        // was reread.
        File.WriteAllText(Session.ConfigPath, File.ReadAllText(Session.ConfigPath).Replace("OpenMode = HoldPower", "OpenMode = SeparateKey"));
        Assert.Contains("Forsaken Power Wheel settings reloaded.", session.Play("console forsakenpowerwheel reload"));
        Assert.Contains("wheel: open", session.Play("press F8\nshow"));
        // Both a missing argument and an extra one get the usage text.
        Assert.Contains("Usage: forsakenpowerwheel reload", session.Play("console forsakenpowerwheel"));
        Assert.Contains("Usage: forsakenpowerwheel reload", session.Play("console forsakenpowerwheel reload now"));
        // With the plugin component disabled the command replies that it is not active.
        session.Game.Plugins.Single().enabled = false;
        Assert.Contains("Forsaken Power Wheel is not active.", session.Play("console forsakenpowerwheel RELOAD"));
    }
}
