/*
 * Runs a power-choosing wheel on the HUD's single shared radial menu and keeps it apart from every
 * other menu that radial can show. Toggle opens the radial with the HUD's own config. OpenPatch
 * then sends that native init into InitializeFromNativeOpen, which reopens the radial with
 * RadialConfig, and RadialConfig calls Construct to build the elements and wrap the input
 * delegates. Each frame, UpdatePatch calls AfterRadialUpdate to handle selection, the centre icon
 * and confirm, while Update restores hints and orientation and closes the wheel when the player or
 * world changes. Ownership is tested by reference identity of the radial's config, so the patches
 * leave any other radial to run as vanilla.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Valheim.UI;

namespace ForsakenPowerWheel
{
    /// <summary>
    /// Owns one native radial session and keeps our wheel isolated from every
    /// other RadialBase open in Valheim.
    /// </summary>
    internal sealed class Controller : IDisposable
    {
        private readonly PowerSelection _powerSelection;
        private readonly IconProvider _iconProvider;
        private readonly RadialConfig _radialConfig;
        private readonly Action<string> _logError;
        /// <summary>
        /// Maps each element that currently shows an unlocked power to that power. Locked elements
        /// are absent, which lets selection and the centre icon skip them.
        /// </summary>
        private readonly Dictionary<RadialMenuElement, PowerDefinition> _powersByElement = new Dictionary<RadialMenuElement, PowerDefinition>();
        /// <summary>
        /// Holds one element per catalog power, built in Construct. RefreshUnlockedPowers runs
        /// UpdateElement over every entry again.
        /// </summary>
        private readonly Dictionary<PowerDefinition, EmoteElement> _elementsByPower = new Dictionary<PowerDefinition, EmoteElement>();
        /// <summary>
        /// Stores each hint object's activeSelf from before it was first hidden, so RestoreHints
        /// brings back its earlier state rather than just turning it on.
        /// </summary>
        private readonly Dictionary<GameObject, bool> _hiddenHints = new Dictionary<GameObject, bool>();
        private RadialBase _radialBase;
        private Player _player;
        /// <summary>
        /// World identity taken at open. HasOriginalContext compares against it so the wheel closes
        /// if the world changes.
        /// </summary>
        private long _worldUid;
        /// <summary>
        /// Frame on which the wheel opened. Close and confirm are ignored until a later frame, so
        /// the press that opened the wheel can't also close or confirm it.
        /// </summary>
        private int _openFrame;
        /// <summary>
        /// Set once a close is requested. From then on IsOpen is false, and AfterRadialUpdate,
        /// Confirm and RefreshUnlockedPowers stop acting.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// The radial's native confirm input, saved before Construct replaces GetConfirm with a
        /// stub that returns false, so that only AfterRadialUpdate acts on confirm.
        /// </summary>
        private Func<bool> _getConfirm;
        private Orientation _orientation;
        private IconLayout _iconLayout;

        internal Controller(PowerSelection powerSelection, IconProvider iconProvider, Action<string> logError)
        {
            _iconProvider = iconProvider;
            _powerSelection = powerSelection;
            _radialConfig = new RadialConfig(this);
            _logError = logError;
        }

        internal bool IsOpening { get; private set; }
        internal bool IsOpen { get => Owns(_radialBase) && _radialBase.Active && !_closing; }
        internal bool IsOpeningFor(RadialBase radial) { return IsOpening && radial == _radialBase; }
        /// <summary>
        /// Requires both the same HUD radial instance and this controller's config object as its
        /// current config. When the HUD radial shows another menu this is false and the patches
        /// fall through.
        /// </summary>
        internal bool Owns(RadialBase radial) { return radial && radial == _radialBase && ReferenceEquals(radial.CurrentConfig, _radialConfig); }
        /// <summary>
        /// Also true while closing if the radial's config has become null, so hints stay hidden and
        /// orientation stays in place until the radial goes inactive.
        /// </summary>
        internal bool IsDisplaying(RadialBase radial) { return radial && radial == _radialBase && radial.Active && (Owns(radial) || (_closing && radial.CurrentConfig == null)); }

        internal void Update()
        {
            // Both restores do nothing when nothing is recorded, so running them every frame while
            // the wheel is hidden costs only the checks.
            if (!IsDisplaying(_radialBase))
            {
                RestoreHints();
                RestoreOrientation();
            }

            // Closes the wheel if the local player changed or died, or the world UID differs from
            // the one taken at open.
            if (Owns(_radialBase) && !HasOriginalContext()) Close();
        }

        internal void Toggle()
        {
            // Toggling while the wheel is ours closes it instead of reopening it.
            if (Owns(_radialBase))
            {
                Close();
                return;
            }

            Player player = Player.m_localPlayer;
            // Refuses to open while the player can't act, while the HUD radial is missing, or
            // while Hud.InRadial reports a radial in use.
            if (!player || player.IsDead() || player.IsTeleporting() || player.IsSleeping()
                || player.InCutscene() || !Hud.instance || !Hud.instance.m_radialMenu
                || Hud.InRadial() || InputContext.IsInputBlocked())
                return;
            // Construct reads the element prefab and spacing from RadialData.SO, so opening stops
            // here if those settings can't be found.
            if (!RadialAccess.EnsureRadialData(Hud.instance))
            {
                _logError("Power wheel cannot open: native radial settings are unavailable.");
                return;
            }

            // Session state is set before Open because InitializeFromNativeOpen compares against
            // _radialBase and Construct reads _player. IsOpening is true only inside the try
            // below, so only a call made during that Open is accepted.
            _radialBase = Hud.instance.m_radialMenu;
            _player = player;
            _worldUid = ZNet.instance.GetWorldUID();
            _openFrame = Time.frameCount;
            _closing = false;

            IsOpening = true;
            try
            {
                _radialBase.gameObject.SetActive(true);
                _radialBase.CanOpen = true;
                // OpenPatch intercepts the native config's InitRadialConfig for this radial and
                // reopens it with RadialConfig. The Owns check below tells whether that switch
                // happened.
                _radialBase.Open(Hud.instance.m_config);
                if (Owns(_radialBase))
                {
                    // Puts the mouse on the wheel centre and clears selection, so nothing starts
                    // preselected and the pointer begins in the centre zone, where confirm closes
                    // the wheel.
                    ZInput.SetMousePosition(_radialBase.InfoPosition);
                    RadialAccess.Deselect.Invoke(_radialBase, null);
                    UpdateCenter(_radialBase);
                    _orientation.KeepIconsUpright();
                }
            }
            catch (Exception ex)
            {
                Dispose();
                _logError("Could not open the power wheel: " + ex);
            }
            finally
            {
                IsOpening = false;
            }
        }

        internal bool InitializeFromNativeOpen(RadialBase radial)
        {
            // Returning false makes OpenPatch let the native InitRadialConfig run unchanged.
            if (!IsOpening || radial != _radialBase)
                return false;
            // This second Open runs inside the first one with RadialConfig, whose InitRadialConfig
            // calls Construct.
            radial.OnInteractionDelay = PlayerController.SetTakeInputDelay;
            radial.ShouldAnimateIn = true;
            radial.Open(_radialConfig);
            return true;
        }

        internal void Construct(RadialBase radial)
        {
            // Restores any earlier orientation and layout first, so the new Orientation records
            // the stock rotation and scale rather than values it already changed.
            RestoreOrientation();
            // Vanilla trophy icons shrink the wheel to 0.6 scale. Packaged icons keep 1.
            _orientation = new Orientation(radial, _iconProvider.UsesVanillaIcons ? 0.6f : 1f);
            _iconLayout = new IconLayout();
            _powersByElement.Clear();
            _elementsByPower.Clear();

            List<RadialMenuElement> elements = new List<RadialMenuElement>();
            foreach (PowerDefinition power in PowerCatalog.Powers)
            {
                // Every catalog power gets its own copy of the native emote element, locked ones
                // included, so the segment count always equals the catalog size.
                EmoteElement element = UnityEngine.Object.Instantiate(RadialData.SO.EmoteElement);
                _orientation.TrackIcon(element.Icon.transform);
                _elementsByPower.Add(power, element);
                UpdateElement(element, power);
                elements.Add(element);
            }

            RadialConfigHelper.SetXYControls(radial);
            // The native direction functions are captured and then wrapped, so selection reads
            // directions rotated by the start angle. This matches the counter-rotation Orientation
            // applies to the wheel transform.
            Func<Vector2> nativeMouseDirection = radial.GetMouseDirection;
            Func<Vector2> nativeControllerDirection = radial.GetControllerDirection;
            radial.GetMouseDirection = delegate { return Orientation.ToNativeDirection(nativeMouseDirection()); };
            radial.GetControllerDirection = delegate { return Orientation.ToNativeDirection(nativeControllerDirection()); };
            RadialConfigHelper.SetItemInteractionControls(radial);
            Func<bool> nativeClose = radial.GetClose;
            _getConfirm = radial.GetConfirm;
            // Close is accepted only after the opening frame, and then only when the native close
            // input fires or input is blocked. Setting _closing here stops the per-frame hooks at
            // once.
            radial.GetClose = delegate
            {
                if (Time.frameCount <= _openFrame || (!nativeClose() && !InputContext.IsInputBlocked())) return false;
                _closing = true;
                return true;
            };
            // Confirm and the other native actions report false. Confirm is read through
            // _getConfirm in AfterRadialUpdate instead, after the selection has been limited to
            // unlocked powers.
            radial.GetConfirm = delegate { return false; };
            radial.GetBack = delegate { return false; };
            radial.GetThrow = delegate { return false; };
            radial.GetOpenThrowMenu = delegate { return false; };
            radial.GetReleaseToUse = delegate { return false; };
            radial.GetFlick = delegate { return false; };
            radial.GetDoubleTap = delegate { return false; };

            radial.ConstructRadial(elements);
            // After the native build, each element's rotation, position and segment are overridden
            // to form an even circle with a radius of ElementsDistance.
            for (int index = 0; index < elements.Count; ++index)
            {
                elements[index].transform.localRotation = Quaternion.identity;
                // Index 0 sits at the top and the rest follow clockwise (x = sin, y = cos). With the
                // seven powers, index 1 is at about 51.4°.
                float angle = index * (Mathf.PI * 2f / elements.Count);
                elements[index].LocalPosition = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * RadialData.SO.ElementsDistance;
                elements[index].SetSegment(index, elements.Count);
            }
        }

        internal void RefreshUnlockedPowers()
        {
            // Skipped while closing or once the context is lost, so elements are never rebuilt for
            // a player who is no longer valid.
            if (!Owns(_radialBase) || _closing || !HasOriginalContext()) return;
            foreach (KeyValuePair<PowerDefinition, EmoteElement> item in _elementsByPower)
                UpdateElement(item.Value, item.Key);
            UpdateCenter(_radialBase);
            _orientation.KeepIconsUpright();
        }

        private void UpdateElement(EmoteElement emoteElement, PowerDefinition powerDefinition)
        {
            // A power counts as unlocked only if the catalog says so and it has a status effect.
            // Otherwise its element gets no sprite and leaves _powersByElement.
            bool unlocked = PowerCatalog.IsUnlocked(_player, powerDefinition.Id) && powerDefinition.StatusEffect;
            // Only the sprite in this mapping is used by this code. Choosing a power goes through
            // _powersByElement and Confirm, not through the emote.
            emoteElement.Init(new EmoteDataMapping { Emote = Emotes.Sleep, Sprite = unlocked ? _iconProvider.GetIcon(powerDefinition) : null });
            if (unlocked)
            {
                _iconLayout.Apply(emoteElement.Icon, _iconProvider.UsesVanillaIcons, _orientation.Scale);
                _powersByElement[emoteElement] = powerDefinition;
            }
            else
            {
                _powersByElement.Remove(emoteElement);
            }
            // Activated is 1 only for the unlocked power that PowerSelection reports as currently
            // selected.
            emoteElement.Activated = unlocked && _powerSelection.GetSelectedPowerId(_player) == powerDefinition.Id ? 1f : 0f;
        }

        internal void AfterRadialUpdate(RadialBase radial)
        {
            if (!Owns(radial) || _closing) return;
            // A pointer in the centre clears the selection. Otherwise the native selection runs,
            // and a locked element it picks is deselected again.
            if (IsPointerInCenter(radial)) RadialAccess.Deselect.Invoke(radial, null);
            else
            {
                RadialAccess.UpdateSelection.Invoke(radial, null);
                if (radial.Selected && !_powersByElement.ContainsKey(radial.Selected))
                    RadialAccess.Deselect.Invoke(radial, null);
            }
            UpdateCenter(radial);
            _orientation.KeepIconsUpright();
            // Confirm runs after this frame's selection is settled, and never on the opening
            // frame.
            if (Time.frameCount > _openFrame && _getConfirm()) Confirm(radial);
        }

        public void Dispose()
        {
            // Each cleanup step runs even if an earlier one throws. Errors are collected and
            // thrown together only after the state is cleared.
            List<Exception> errors = new List<Exception>();
            Action<Action> run = delegate(Action cleanup)
            {
                try { cleanup(); }
                catch (Exception ex) { errors.Add(ex); }
            };
            run(delegate
            {
                // Calls the native Close with true only if the wheel is showing or still opening,
                // so a radial now used by another menu is left alone.
                if (_radialBase && (IsDisplaying(_radialBase) || IsOpening))
                    RadialAccess.Close.Invoke(_radialBase, new object[] { true });
            });
            run(RestoreHints);
            run(RestoreOrientation);
            _powersByElement.Clear();
            _elementsByPower.Clear();
            _radialBase = null;
            _player = null;
            // _radialBase is already null here, so even a failed Dispose leaves Owns false for
            // every radial.
            if (errors.Count > 0) throw new AggregateException("Could not completely clean up the power wheel.", errors);
        }

        private void Confirm(RadialBase radial)
        {
            if (_closing || !HasOriginalContext()) return;
            if (IsPointerInCenter(radial))
            {
                Close();
                return;
            }

            PowerDefinition selectedPower = null;
            // A gamepad uses the native selection, which only ever holds unlocked powers. The
            // mouse works out the segment straight from the pointer angle.
            if (ZInput.IsExclusiveGamepadActive())
            {
                if (radial.Selected) _powersByElement.TryGetValue(radial.Selected, out selectedPower);
            }
            else
            {
                float angle = UIMath.DirectionToAngleDegrees(radial.GetMouseDirection(), true);
                // With seven powers each segment spans 360/7 ≈ 51.4°. The modulo keeps the segment
                // index inside the catalog, so an index equal to the count wraps to 0.
                int selected = UIMath.AngleToRadialPoint(angle, 360f / PowerCatalog.Powers.Count);
                selectedPower = PowerCatalog.Powers[selected % PowerCatalog.Powers.Count];
            }
            // The wheel closes only when Begin accepts the power. Otherwise it stays open.
            if (selectedPower != null && _powerSelection.Begin(_player, selectedPower))
            {
                // Uses the same input delay the native radial uses through OnInteractionDelay,
                // taken from RadialData's interaction delay.
                PlayerController.SetTakeInputDelay(RadialData.SO.InteractionDelay);
                Close();
            }
        }

        private void Close()
        {
            _closing = true;
            // _closing is set before the queued native close, so the per-frame hooks stop acting
            // on the frame the close is requested.
            _radialBase.QueuedClose();
        }

        private bool HasOriginalContext()
        {
            // The context holds only while the same local player is alive and the network instance
            // still reports the world UID taken at open.
            return _player && _player == Player.m_localPlayer
                && !_player.IsDead() && ZNet.instance && ZNet.instance.GetWorldUID() == _worldUid;
        }

        private static bool IsPointerInCenter(RadialBase radial)
        {
            // A gamepad has no pointer, so the centre never counts as hovered.
            if (ZInput.IsExclusiveGamepadActive()) return false;

            RectTransform info = RadialAccess.ElementInfo(radial).InfoTransform;
            // The radius is half the info rect's width, converted through TransformVector so the
            // wheel's scale counts. For example, a width of 200 at a scale of 0.6 gives 60, which
            // is then compared squared against the pointer's offset.
            float radius = info.TransformVector(Vector3.right * info.rect.width * 0.5f).magnitude;
            return ((Vector2)ZInput.pointerPosition - radial.InfoPosition).sqrMagnitude <= radius * radius;
        }

        internal void HideHints(KeyHintsRadial keyHintsRadial)
        {
            GameObject[] hints =
            {
                keyHintsRadial.m_gamepadInteract?.gameObject,
                keyHintsRadial.m_gamepadBack?.gameObject,
                keyHintsRadial.m_gamepadDrop?.gameObject,
                keyHintsRadial.m_gamepadDropMulti?.gameObject,
                keyHintsRadial.m_gamepadClose?.gameObject,
                keyHintsRadial.m_gamepadCloseTopLevel?.gameObject,
                keyHintsRadial.m_kbInteract,
                keyHintsRadial.m_kbBack,
                keyHintsRadial.m_kbDrop,
                keyHintsRadial.m_kbDropMulti,
                keyHintsRadial.m_kbClose,
                keyHintsRadial.m_kbCloseTopLevel
            };
            foreach (GameObject hint in hints)
            {
                if (!hint) continue;
                // Only the first hide records the state. This postfix runs on every hint update,
                // and recording again would store false.
                if (!_hiddenHints.ContainsKey(hint)) _hiddenHints.Add(hint, hint.activeSelf);
                hint.SetActive(false);
            }
        }

        private void RestoreHints()
        {
            foreach (KeyValuePair<GameObject, bool> item in _hiddenHints)
                if (item.Key) item.Key.SetActive(item.Value);
            _hiddenHints.Clear();
        }

        private void RestoreOrientation()
        {
            if (_iconLayout != null) _iconLayout.Dispose();
            _iconLayout = null;
            if (_orientation != null) _orientation.Dispose();
            _orientation = null;
        }

        private void UpdateCenter(RadialBase radial)
        {
            // The centre shows the hovered unlocked power, otherwise the power PowerSelection
            // reports, otherwise nothing.
            PowerDefinition selectedPower = radial.Selected && _powersByElement.TryGetValue(radial.Selected, out PowerDefinition selected)
                ? selected
                : PowerCatalog.GetPower(_powerSelection.GetSelectedPowerId(_player));
            UnityEngine.UI.Image centerIcon = RadialAccess.CenterIcon(RadialAccess.ElementInfo(radial));
            centerIcon.sprite = selectedPower == null ? null : _iconProvider.GetIcon(selectedPower);
            _iconLayout.Apply(centerIcon, _iconProvider.UsesVanillaIcons, _orientation.Scale, 1.5f);
            // The centre icon is hidden whenever no sprite was found.
            centerIcon.gameObject.SetActive(centerIcon.sprite);
        }
    }

    /// <summary>
    /// Harmony reflection accessors for non-public members of RadialBase and ElementInfo, resolved
    /// once when this class is first used.
    /// </summary>
    internal static class RadialAccess
    {
        internal static readonly AccessTools.FieldRef<RadialBase, int> MaxElements = AccessTools.FieldRefAccess<RadialBase, int>("<MaxElementsPerLayer>k__BackingField");
        internal static readonly AccessTools.FieldRef<RadialBase, float> SegmentSize = AccessTools.FieldRefAccess<RadialBase, float>("m_segmentSize");
        internal static readonly AccessTools.FieldRef<RadialBase, float> CursorThreshold = AccessTools.FieldRefAccess<RadialBase, float>("m_cursorThreshold");
        internal static readonly AccessTools.FieldRef<RadialBase, float> LayerFadeThreshold = AccessTools.FieldRefAccess<RadialBase, float>("m_layerFadeThreshold");
        internal static readonly AccessTools.FieldRef<RadialBase, int> LayerShowCount = AccessTools.FieldRefAccess<RadialBase, int>("m_layerShowCount");
        internal static readonly AccessTools.FieldRef<RadialBase, int> LayerFadeCount = AccessTools.FieldRefAccess<RadialBase, int>("m_layerFadeCount");
        internal static readonly AccessTools.FieldRef<RadialBase, ElementInfo> ElementInfo = AccessTools.FieldRefAccess<RadialBase, ElementInfo>("m_elementInfo");
        internal static readonly AccessTools.FieldRef<ElementInfo, UnityEngine.UI.Image> CenterIcon = AccessTools.FieldRefAccess<ElementInfo, UnityEngine.UI.Image>("m_icon");
        internal static readonly System.Reflection.MethodInfo UpdateSegmentInfo = AccessTools.Method(typeof(RadialBase), "UpdateSegmentInfo");
        internal static readonly System.Reflection.MethodInfo UpdateSelection = AccessTools.Method(typeof(RadialBase), "UpdateSelection");
        internal static readonly System.Reflection.MethodInfo Deselect = AccessTools.Method(typeof(RadialBase), "Deselect");
        internal static readonly System.Reflection.MethodInfo Close = AccessTools.Method(typeof(RadialBase), "Close");

        /// <summary>
        /// If RadialData.SO is unset, finds the initializer among the HUD's children, inactive ones
        /// included, and initialises from its data object. Returns false when the initializer or
        /// its data is missing.
        /// </summary>
        internal static bool EnsureRadialData(Hud hud)
        {
            if (RadialData.SO) return true;
            RadialDataInitializer initializer = hud.GetComponentInChildren<RadialDataInitializer>(true);
            if (!initializer) return false;
            RadialDataSO settings = AccessTools.Field(typeof(RadialDataInitializer), "_dataObject").GetValue(initializer) as RadialDataSO;
            if (!settings) return false;
            RadialData.Init(settings);
            return true;
        }
    }

    /// <summary>Native radial configuration for one dedicated modal menu.</summary>
    internal sealed class RadialConfig : IRadialConfig
    {
        private readonly Controller _controller;

        internal RadialConfig(Controller controller) { _controller = controller; }
        /// <summary>
        /// An empty name and a null sprite, since this config is opened directly and never listed
        /// as an entry.
        /// </summary>
        public string LocalizedName { get => string.Empty; }
        public Sprite Sprite { get => null; }
        public void InitRadialConfig(RadialBase radial) { _controller.Construct(radial); }
    }

    [HarmonyPatch(typeof(OpenRadialConfig), nameof(OpenRadialConfig.InitRadialConfig))]
    internal static class OpenPatch
    {
        /// <summary>
        /// Skips the native init only when the controller took it over. With no runtime, the
        /// null-coalescing gives true and vanilla runs.
        /// </summary>
        private static bool Prefix(RadialBase radial) { return !Plugin.Runtime?.Controller.InitializeFromNativeOpen(radial) ?? true; }
    }

    [HarmonyPatch(typeof(RadialBase), "Update")]
    internal static class UpdatePatch
    {
        /// <summary>Selection, the centre icon and confirming run after the radial's own update.</summary>
        private static void Postfix(RadialBase __instance) { Plugin.Runtime?.Controller.AfterRadialUpdate(__instance); }
    }

    [HarmonyPatch(typeof(KeyHintsRadial), "UpdateRadialHints")]
    internal static class HintPatch
    {
        private static void Postfix(KeyHintsRadial __instance, RadialBase radial)
        {
            Controller controller = Plugin.Runtime?.Controller;
            if (controller != null && controller.IsDisplaying(radial)) controller.HideHints(__instance);
        }
    }

    [HarmonyPatch(typeof(RadialBase), nameof(RadialBase.UseHoverSelect), MethodType.Getter)]
    internal static class HoverPatch
    {
        private static bool Prefix(RadialBase __instance, ref bool __result)
        {
            // `!= true` treats both a missing runtime and a radial that isn't ours as
            // pass-through. For the wheel, hover-select is off, so selection comes from
            // AfterRadialUpdate.
            if (Plugin.Runtime?.Controller.Owns(__instance) != true) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(RadialBase), "SetElementsPerLayer")]
    internal static class LayoutPatch
    {
        private static bool Prefix(RadialBase __instance)
        {
            if (Plugin.Runtime?.Controller.Owns(__instance) != true) return true;
            // Places every power in one layer rather than the native count per layer, then
            // recomputes segment info to match.
            RadialAccess.MaxElements(__instance) = PowerCatalog.Powers.Count;
            RadialAccess.UpdateSegmentInfo.Invoke(__instance, null);
            return false;
        }
    }

    [HarmonyPatch(typeof(RadialBase), nameof(RadialBase.InRadialBlockingPlaceMode), MethodType.Getter)]
    internal static class PlaceModePatch
    {
        private static bool Prefix(RadialBase __instance, ref bool __result)
        {
            Controller controller = Plugin.Runtime?.Controller;
            // Also applies during opening, before Owns holds, because at that point the radial's
            // config isn't RadialConfig yet.
            if (controller == null || (!controller.IsOpeningFor(__instance) && !controller.Owns(__instance))) return true;
            __result = false;
            return false;
        }
    }
}
