using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ForsakenPowerWheel.Tests;

/// <summary>
/// One run of the stand-in game, with the built plugin in BepInEx/plugins and, when given, a settings
/// file written before the start. As in a game, the plugin is loaded once in the process: every run
/// uses the same folder, so Harmony sees one plugin assembly.
/// </summary>
internal sealed class Session : IDisposable
{
    internal const string Unlocked = "stone GP_Eikthyr\nwait 2.5\nstone GP_Moder\nwait 2.5";
    internal const string Hold = "press GP\nwait 0.5\nrelease GP";
    private readonly StringWriter _output = new StringWriter();

    internal Session(string settings = null)
    {
        Directory.CreateDirectory(Path.Combine(Root, "BepInEx", "plugins"));
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ForsakenPowerWheel.dll"), Path.Combine(Root, "BepInEx", "plugins", "ForsakenPowerWheel.dll"), true);
        File.Delete(ConfigPath);
        if (settings != null) File.WriteAllText(ConfigPath, settings);
        Game = new Game(Root, _output);
    }

    internal static string Root { get; } = Path.Combine(Path.GetTempPath(), "fpw-tests-" + Environment.ProcessId);
    internal Game Game { get; }
    internal static string ConfigPath => Path.Combine(Root, "BepInEx", "config", "caldevio.forsakenpowerwheel.cfg");
    internal string Output => _output.ToString();

    /// <summary>Plays the lines and answers what the game printed meanwhile.</summary>
    internal string Play(string lines)
    {
        int start = _output.GetStringBuilder().Length;
        foreach (string line in lines.Split('\n')) Game.Execute(line);
        return _output.ToString().Substring(start);
    }

    /// <summary>What `show` prints now.</summary>
    internal string Show() => Play("show");

    internal static string Slots(string shown) =>
        string.Join(" ", shown.Split('\n').Where(line => line.StartsWith("slot ")).Select(line => line.Contains("empty") ? "-" : "I"));

    public void Dispose() { Game.Dispose(); }
}
