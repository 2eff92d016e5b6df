// The stand-in game program: it loads the plugins from its BepInEx/plugins folder as the game does,
// builds a world with the local player, the seven boss stones and the HUD, runs frames and plays the
// player's actions, typed one a line, until the input ends. Nothing is rendered: `show` prints what
// the HUD shows of the power wheel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;
using Valheim.UI;

public sealed class Game : IDisposable
{
    public const float FrameSeconds = 0.02f;
    private const string Usage =
        "Usage: press NAME | release NAME | wait SECONDS | point DX DY | stick DX DY | console TEXT | stone POWER | show";
    private static readonly (string Power, string Trophy)[] Bosses =
    {
        ("GP_Eikthyr", "TrophyEikthyr"), ("GP_TheElder", "TrophyTheElder"), ("GP_Bonemass", "TrophyBonemass"),
        ("GP_Moder", "TrophyDragonQueen"), ("GP_Yagluth", "TrophyGoblinKing"), ("GP_Queen", "TrophySeekerQueen"),
        ("GP_Fader", "TrophyFader")
    };
    private readonly TextWriter _output;
    private readonly GameObject _plugins;

    /// <summary>Starts the game in the folder that holds BepInEx/plugins.</summary>
    public Game(string gameRoot, TextWriter output)
    {
        _output = output;
        foreach (UnityEngine.Object item in UnityEngine.Object.Live.ToList()) UnityEngine.Object.Destroy(item);
        Terminal.ConsoleCommand.Commands.Clear();
        ZInput.Reset();
        PlayerController.s_takeInputAfter = 0f;
        Player.m_localPlayer = null;
        Time.time = Time.unscaledTime = Time.deltaTime = 0f;
        Time.frameCount = 0;
        Debug.UnityLog = line => _output.WriteLine(line);
        _plugins = Chainloader.Start(gameRoot);
        new GameObject("_GameMain", typeof(ZNetScene), typeof(ObjectDB), typeof(Menu), typeof(Console), typeof(Chat));
        Hud.Create();
        foreach ((string power, string trophy) in Bosses) AddStone(power, trophy);
        StartWorld(1);
        new Terminal.ConsoleCommand("die", "the local player dies", args => Player.m_localPlayer.m_dead = true);
        new Terminal.ConsoleCommand("world", "[uid] - join the world with this uid as a new player", args =>
            StartWorld(args.Args.Length > 1 && long.TryParse(args.Args[1], out long uid) ? uid : 1));
    }

    public static int Main(string[] args)
    {
        using Game game = new Game(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory(), System.Console.Out);
        for (string line; (line = System.Console.In.ReadLine()) != null;) game.Execute(line);
        return 0;
    }

    public IEnumerable<BepInEx.BaseUnityPlugin> Plugins => _plugins.GetComponents<BepInEx.BaseUnityPlugin>();

    /// <summary>One player action: a button, a wait, the pointer, the stick, the console, a stone or
    /// a look at the HUD.</summary>
    public void Execute(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        switch (words.FirstOrDefault())
        {
            case "press" when argument != "":
                ZInput.Press(argument);
                Frame();
                break;
            case "release" when argument != "":
                ZInput.Release(argument);
                Frame();
                break;
            case "wait" when float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                for (int frame = 0; frame < Math.Round(seconds / FrameSeconds); ++frame) Frame();
                break;
            case "point" when TryVector(argument, out Vector2 offset):
                ZInput.Point(offset);
                Frame();
                break;
            case "stick" when TryVector(argument, out Vector2 direction):
                ZInput.Stick(direction);
                Frame();
                break;
            case "console" when argument != "":
                Console.instance.TryRunCommand(argument);
                Frame();
                break;
            case "stone" when argument != "":
                ItemStand stone = Resources.FindObjectsOfTypeAll<ItemStand>().FirstOrDefault(stand => stand.m_guardianPower.name == argument);
                if (stone) stone.UseStone(Player.m_localPlayer);
                else _output.WriteLine("No boss stone gives " + argument + ".");
                Frame();
                break;
            case "show":
                Show();
                break;
            default:
                _output.WriteLine(Usage);
                break;
        }
    }

    /// <summary>The input has ended: the plugins' object is destroyed, so their OnDestroy runs.</summary>
    public void Dispose() { UnityEngine.Object.Destroy(_plugins); }

    private static void Frame()
    {
        Time.frameCount++;
        Time.deltaTime = FrameSeconds;
        Time.time += FrameSeconds;
        Time.unscaledTime += FrameSeconds;
        foreach (MonoBehaviour behaviour in UnityEngine.Object.Live.OfType<MonoBehaviour>().ToList()) behaviour.Tick();
    }

    private static bool TryVector(string text, out Vector2 vector)
    {
        string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        float x = 0f, y = 0f;
        bool parsed = parts.Length == 2 && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
        vector = new Vector2(x, y);
        return parsed;
    }

    /// <summary>A new world, or the same one joined again: a new local player with the same profile's
    /// custom data.</summary>
    private static void StartWorld(long worldUid)
    {
        Player old = Player.m_localPlayer;
        if (ZNet.instance) UnityEngine.Object.Destroy(ZNet.instance.gameObject);
        new GameObject("_ZNet").AddComponent<ZNet>().m_worldUid = worldUid;
        Player player = new GameObject("Player").AddComponent<Player>();
        if (old)
        {
            player.m_customData = old.m_customData;
            UnityEngine.Object.Destroy(old.gameObject);
        }
        Player.m_localPlayer = player;
    }

    private static void AddStone(string power, string trophyName)
    {
        StatusEffect effect = new StatusEffect { name = power, m_icon = Icon(power) };
        ObjectDB.instance.m_StatusEffects.Add(effect);
        GameObject trophyObject = new GameObject(trophyName);
        trophyObject.SetActive(false);
        ItemDrop trophy = trophyObject.AddComponent<ItemDrop>();
        trophy.m_itemData.m_icon = Icon(trophyName);
        ItemStand stand = new GameObject("BossStone_" + power).AddComponent<ItemStand>();
        stand.m_guardianPower = effect;
        stand.m_supportedItems.Add(trophy);
        stand.m_activatePowerEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = EffectPrefab("vfx_GP_Activation") } };
        stand.m_activatePowerEffectsPlayer.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = EffectPrefab("fx_GP_Player") } };
    }

    private static Sprite Icon(string name)
    {
        Sprite icon = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), Vector2.zero);
        icon.name = name;
        return icon;
    }

    private static GameObject EffectPrefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        prefab.AddComponent<TimedDestruction>();
        return prefab;
    }

    /// <summary>The wheel, open or closed, with its scale and turn; each slot's icon, its size on
    /// screen and whether it is highlighted or hovered; the centre icon; the visible radial key hints;
    /// the effects playing and the player's guardian power.</summary>
    private void Show()
    {
        RadialBase radial = Hud.instance.m_radialMenu;
        _output.WriteLine(FormattableString.Invariant(
            $"wheel: {(radial.Active ? "open" : "closed")}, scale {radial.transform.localScale.x:0.##}, rotation {radial.transform.localRotation.eulerAngles.z:0.#}"));
        if (radial.Active)
        {
            for (int index = 0; index < radial.Elements.Count; ++index)
            {
                RadialMenuElement element = radial.Elements[index];
                _output.WriteLine("slot " + index + ": " + Describe(element.Icon) + (element.Activated > 0f ? ", highlighted" : "") +
                                  (radial.Selected == element ? ", hovered" : ""));
            }
            _output.WriteLine("hovered: " + (radial.Selected ? "slot " + radial.Elements.IndexOf(radial.Selected) : "none"));
            _output.WriteLine("centre: " + Describe(radial.Info.CentreIcon));
        }
        string[] hints = Hud.instance.m_radialHints.Hints.Where(hint => hint.activeInHierarchy).Select(hint => hint.name).ToArray();
        _output.WriteLine("hints: " + (hints.Length == 0 ? "none" : string.Join(" ", hints)));
        _output.WriteLine("effects: " + Resources.FindObjectsOfTypeAll<TimedDestruction>().Count(effect => effect.gameObject.activeInHierarchy));
        string power = Player.m_localPlayer.GetGuardianPowerName();
        _output.WriteLine("power: " + (power == "" ? "none" : power));
    }

    private static string Describe(UnityEngine.UI.Image image)
    {
        if (!image.gameObject.activeInHierarchy || !image.sprite) return "empty";
        Vector2 size = Vector3.Scale(image.rectTransform.sizeDelta, image.transform.lossyScale);
        return FormattableString.Invariant($"{(image.sprite.name == "" ? "icon" : image.sprite.name)} {size.x:0}x{size.y:0}");
    }
}
