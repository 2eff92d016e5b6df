// Stand-in for the game Valheim: the console, chat and menu, the input, the local player and its
// guardian power, the world, the object database, the boss stones and their effects, and the HUD.
// Only the members that the plugin and the stand-in game use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Valheim.UI;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every run, unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string text)
    {
        // This formula is not the game's own stable hash, so a name hashes to a different value
        // here than in Valheim. Lookups such as ObjectDB.GetStatusEffect still agree, because both
        // sides hash with this same method.
        unchecked
        {
            int hash = 23;
            foreach (char character in text) hash = hash * 31 + character;
            return hash;
        }
    }
}

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string[] Args;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        internal static readonly Dictionary<string, ConsoleCommand> Commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);
        private readonly ConsoleEvent _action;

        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            _action = action;
            Commands[command] = this;
        }

        internal void RunAction(ConsoleEventArgs args) { _action(args); }
    }

    /// <summary>
    /// In this stub the text goes only to the Unity log, while the game's terminal adds the line to
    /// its own on-screen output.
    /// </summary>
    public void AddString(string text) { Debug.Log(text); }

    /// <summary>Runs a typed line: its first word names the command.</summary>
    internal void TryRunCommand(string line)
    {
        string[] args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (ConsoleCommand.Commands.TryGetValue(args[0], out ConsoleCommand command))
            command.RunAction(new ConsoleEventArgs { Args = args, Context = this });
        else
            AddString("Unknown command: " + args[0]);
    }
}

public class Console : Terminal
{
    public static Console instance { get; private set; }
    private bool m_visible;

    public static bool IsVisible() => instance && instance.m_visible;

    private void Awake() { instance = this; }

    private void Update()
    {
        if (ZInput.GetButtonDown("F5")) m_visible = !m_visible;
    }
}

public class Chat : Terminal
{
    public static Chat instance { get; private set; }
    private bool m_focused;

    public bool HasFocus() => m_focused;

    private void Awake() { instance = this; }

    private void Update()
    {
        if (ZInput.GetButtonDown("Return") && !Console.IsVisible()) m_focused = !m_focused;
    }
}

public class Menu : MonoBehaviour
{
    private static Menu s_instance;
    private bool m_visible;

    public static bool IsVisible() => s_instance && s_instance.m_visible;

    private void Awake() { s_instance = this; }

    private void Update()
    {
        if (ZInput.GetButtonDown("Escape") && !Hud.InRadial() && !Console.IsVisible()) m_visible = !m_visible;
    }
}

public enum InputLayout { Classic, Extended, Enhanced, None }

/// <summary>The game's input: buttons and keys by name, the pointer and the gamepad's left stick.</summary>
public static class ZInput
{
    /// <summary>Each button or key held, with the frame on which it went down.</summary>
    private static readonly Dictionary<string, int> s_held = new Dictionary<string, int>();
    private static bool s_gamepad;
    private static Vector2 s_stick;

    public static InputLayout InputLayout { get; set; }
    public static Vector3 pointerPosition { get; private set; }
    public static Vector2 ScreenCentre => new Vector2(960f, 540f);

    /// <summary>On the Extended and Enhanced layouts, JoyGP is both sticks pressed together.</summary>
    public static bool GetButton(string name) =>
        name == "JoyGP" && IsNonClassicFunctionality() ? Held("JoyLStick") && Held("JoyRStick") : Held(name);

    public static bool GetButtonDown(string name) =>
        name == "JoyGP" && IsNonClassicFunctionality() ? GetButton(name) && (Down("JoyLStick") || Down("JoyRStick")) : Down(name);
    public static bool IsNonClassicFunctionality() => InputLayout != InputLayout.Classic;
    public static bool IsGamepadActive() => s_gamepad;
    public static bool IsExclusiveGamepadActive() => s_gamepad;
    public static void SetMousePosition(Vector2 position) { pointerPosition = position; }
    public static float GetJoyLeftStickX() => s_stick.x;
    public static float GetJoyLeftStickY() => s_stick.y;

    internal static bool Held(string name) => s_held.ContainsKey(name);
    internal static bool Down(string name) => s_held.TryGetValue(name, out int frame) && frame == Time.frameCount;

    /// <summary>A press counts as down on the next frame. A Joy button makes the gamepad the active
    /// input, a key or mouse button the keyboard.</summary>
    internal static void Press(string name)
    {
        if (!s_held.ContainsKey(name)) s_held[name] = Time.frameCount + 1;
        s_gamepad = name.StartsWith("Joy", StringComparison.Ordinal);
    }

    internal static void Release(string name) { s_held.Remove(name); }

    internal static void Point(Vector2 offset)
    {
        pointerPosition = ScreenCentre + offset;
        s_gamepad = false;
    }

    internal static void Stick(Vector2 direction)
    {
        s_stick = direction;
        s_gamepad = true;
    }

    internal static void Reset()
    {
        s_held.Clear();
        s_gamepad = false;
        s_stick = Vector2.zero;
        InputLayout = InputLayout.Classic;
        pointerPosition = ScreenCentre;
    }
}

public class PlayerController : MonoBehaviour
{
    internal static float s_takeInputAfter;

    public static void SetTakeInputDelay(float delay) { s_takeInputAfter = Time.time + delay; }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance { get; private set; }
    internal long m_worldUid;

    public long GetWorldUID() => m_worldUid;

    private void Awake() { instance = this; }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; private set; }

    public void Destroy(GameObject go) { UnityEngine.Object.Destroy(go); }

    private void Awake() { instance = this; }
}

public class StatusEffect : ScriptableObject
{
    public Sprite m_icon;
    public float m_cooldown = 60f;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(effect => effect.name.GetStableHashCode() == nameHash);

    private void Awake() { instance = this; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public Sprite m_icon;

        public Sprite GetIcon() => m_icon;
    }
}

/// <summary>Removes an effect object after its time.</summary>
public class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 4f;
    private float m_destroyAt;

    private void Awake() { m_destroyAt = Time.time + m_timeout; }

    private void Update()
    {
        if (Time.time >= m_destroyAt) ZNetScene.instance.Destroy(gameObject);
    }
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    /// <summary>
    /// In this stub, scale and variant are ignored and every enabled prefab is spawned at scale
    /// one. The game's EffectList scales its instances and skips prefabs whose variant doesn't
    /// match the one asked for.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        List<GameObject> created = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs.Where(effect => effect.m_enabled))
        {
            GameObject instance = UnityEngine.Object.Instantiate(effect.m_prefab);
            instance.transform.position = basePos;
            instance.transform.rotation = baseRot;
            if (baseParent) instance.transform.SetParent(baseParent);
            created.Add(instance);
        }
        return created.ToArray();
    }
}

/// <summary>A boss stone: using it plays its effects and, after its delay, gives the local player
/// its guardian power.</summary>
public class ItemStand : MonoBehaviour
{
    public StatusEffect m_guardianPower;
    public List<ItemDrop> m_supportedItems = new List<ItemDrop>();
    public float m_powerActivationDelay = 2f;
    public EffectList m_activatePowerEffects = new EffectList();
    public EffectList m_activatePowerEffectsPlayer = new EffectList();

    internal void UseStone(Player player)
    {
        m_activatePowerEffects.Create(transform.position, transform.rotation);
        m_activatePowerEffectsPlayer.Create(player.transform.position, Quaternion.identity, player.transform);
        Invoke(nameof(DelayedPowerActivation), m_powerActivationDelay);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DelayedPowerActivation()
    {
        Player player = Player.m_localPlayer;
        if (player) player.SetGuardianPower(m_guardianPower.name);
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    internal bool m_dead;
    internal bool m_sleeping;
    internal bool m_teleporting;
    internal bool m_placeMode;
    private string m_guardianPower = "";
    private StatusEffect m_guardianSE;
    private float m_guardianPowerCooldown;

    public bool IsDead() => m_dead;
    public bool IsSleeping() => m_sleeping;
    public bool IsTeleporting() => m_teleporting;
    /// <summary>
    /// In this stub this is always false, while the game's player reports true during a cutscene,
    /// so that gate in TakeInput never blocks here.
    /// </summary>
    public bool InCutscene() => false;
    public bool InPlaceMode() => m_placeMode;
    public string GetGuardianPowerName() => m_guardianPower;

    public void SetGuardianPower(string name)
    {
        m_guardianPower = name;
        m_guardianSE = ObjectDB.instance.GetStatusEffect(name.GetStableHashCode());
        Debug.Log("Guardian power set to " + name + ".");
    }

    /// <summary>Uses the current guardian power unless there is none or it is on cooldown.</summary>
    public bool StartGuardianPower()
    {
        if (!m_guardianSE)
        {
            Debug.Log("No guardian power to use.");
            return false;
        }
        if (m_guardianPowerCooldown > 0f)
        {
            Debug.Log("The guardian power " + m_guardianPower + " is not ready.");
            return false;
        }
        // In this stub, using the power only starts the cooldown and logs a line. The game also
        // plays the player's animation, applies the power's status effect and shows a HUD message
        // when the power is not ready.
        m_guardianPowerCooldown = m_guardianSE.m_cooldown;
        Debug.Log("Used guardian power " + m_guardianPower + ".");
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() =>
        !IsDead() && !IsSleeping() && !IsTeleporting() && !InCutscene() && !Hud.InRadial() && !Console.IsVisible() &&
        !(Chat.instance && Chat.instance.HasFocus()) && !Menu.IsVisible() && Time.time >= PlayerController.s_takeInputAfter;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        m_guardianPowerCooldown -= Time.deltaTime;
        if (this != m_localPlayer || !TakeInput()) return;
        if (ZInput.GetButtonDown("GP") || ZInput.GetButtonDown("JoyGP")) StartGuardianPower();
    }
}

/// <summary>A gamepad button hint.</summary>
public class UIGamePad : MonoBehaviour { }

public class KeyHintsRadial : MonoBehaviour
{
    public UIGamePad m_gamepadInteract, m_gamepadBack, m_gamepadDrop, m_gamepadDropMulti, m_gamepadClose, m_gamepadCloseTopLevel;
    public GameObject m_kbInteract, m_kbBack, m_kbDrop, m_kbDropMulti, m_kbClose, m_kbCloseTopLevel;

    internal IEnumerable<GameObject> Hints =>
        GetType().GetFields().Select(hint => hint.GetValue(this) as GameObject ?? ((Component)hint.GetValue(this)).gameObject);

    /// <summary>Shows the gamepad's hints while the gamepad is active, else the keyboard's.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRadialHints(RadialBase radial)
    {
        foreach (GameObject hint in Hints) hint.SetActive((bool)hint.GetComponent<UIGamePad>() == ZInput.IsGamepadActive());
    }

    private void Awake()
    {
        foreach (FieldInfo field in GetType().GetFields())
        {
            GameObject hint = new GameObject(field.Name.Substring(2));
            hint.transform.SetParent(transform);
            hint.SetActive(false);
            field.SetValue(this, field.FieldType == typeof(GameObject) ? hint : hint.AddComponent<UIGamePad>());
        }
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance { get; private set; }
    public RadialBase m_radialMenu;
    public OpenRadialConfig m_config = new OpenRadialConfig();
    public GameObject m_pieceSelectionWindow;
    internal KeyHintsRadial m_radialHints;

    public static bool InRadial() => instance && instance.m_radialMenu && instance.m_radialMenu.Active;
    public static bool IsPieceSelectionVisible() => instance && instance.m_pieceSelectionWindow.activeSelf;

    /// <summary>The HUD with its radial menu in the screen's centre, the radial's key hints and its
    /// data: the emote element prefab with an icon, the elements' distance and the input delay.</summary>
    internal static Hud Create()
    {
        Hud hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
        hud.m_pieceSelectionWindow = new GameObject("PieceSelection");
        hud.m_pieceSelectionWindow.transform.SetParent(hud.transform);
        hud.m_pieceSelectionWindow.SetActive(false);
        GameObject radial = new GameObject("RadialMenu", typeof(RectTransform));
        radial.SetActive(false);
        radial.transform.SetParent(hud.transform);
        radial.transform.localPosition = ZInput.ScreenCentre;
        hud.m_radialMenu = radial.AddComponent<RadialBase>();
        hud.m_radialHints = new GameObject("KeyHintsRadial").AddComponent<KeyHintsRadial>();
        hud.m_radialHints.transform.SetParent(hud.transform);
        hud.m_radialMenu.Build(ElementInfo.Create(radial.transform), hud.m_radialHints);

        GameObject prefab = new GameObject("EmoteElement", typeof(RectTransform));
        prefab.SetActive(false);
        EmoteElement element = prefab.AddComponent<EmoteElement>();
        element.Icon = Image(prefab.transform, "Icon", 64f);
        RadialDataSO data = new RadialDataSO { EmoteElement = element, ElementsDistance = 200f, InteractionDelay = 0.2f };
        GameObject initializer = new GameObject("RadialDataInitializer");
        initializer.SetActive(false);
        initializer.transform.SetParent(hud.transform);
        initializer.AddComponent<RadialDataInitializer>().Set(data);
        initializer.SetActive(true);
        return hud;
    }

    internal static UnityEngine.UI.Image Image(Transform parent, string name, float size)
    {
        UnityEngine.UI.Image image = new GameObject(name, typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
        image.transform.SetParent(parent);
        image.rectTransform.sizeDelta = new Vector2(size, size);
        return image;
    }

    private void Awake() { instance = this; }

    /// <summary>The Radial button opens the game's own radial menu.</summary>
    private void Update()
    {
        if (ZInput.GetButtonDown("Radial") && !InRadial() && Player.m_localPlayer && !Player.m_localPlayer.IsDead())
            m_radialMenu.Open(m_config);
    }
}
