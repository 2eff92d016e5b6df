// Stand-in for Valheim's radial menu (Valheim.UI): the radial, its elements, its configs, input
// functions and data, and the angle math of its selection. Only the members that the plugin and the
// stand-in game use, and the private ones that the plugin reaches by name.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Valheim.UI
{
    public interface IRadialConfig
    {
        string LocalizedName { get; }
        Sprite Sprite { get; }
        void InitRadialConfig(RadialBase radial);
    }

    /// <summary>The game's own top-level radial: the emotes.</summary>
    public class OpenRadialConfig : IRadialConfig
    {
        public string LocalizedName => "Emotes";
        public Sprite Sprite => null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitRadialConfig(RadialBase radial)
        {
            RadialConfigHelper.SetXYControls(radial);
            RadialConfigHelper.SetItemInteractionControls(radial);
            List<RadialMenuElement> elements = new List<RadialMenuElement>();
            foreach (Emotes emote in Enum.GetValues(typeof(Emotes)))
            {
                EmoteElement element = UnityEngine.Object.Instantiate(RadialData.SO.EmoteElement);
                element.Init(new EmoteDataMapping { Emote = emote });
                elements.Add(element);
            }
            radial.ConstructRadial(elements);
        }
    }

    public static class RadialConfigHelper
    {
        /// <summary>Directions come from the pointer's offset from the wheel's centre, or from the
        /// gamepad's left stick.</summary>
        public static void SetXYControls(RadialBase radial)
        {
            radial.GetMouseDirection = () => (Vector2)ZInput.pointerPosition - radial.InfoPosition;
            radial.GetControllerDirection = () => new Vector2(ZInput.GetJoyLeftStickX(), ZInput.GetJoyLeftStickY());
        }

        public static void SetItemInteractionControls(RadialBase radial)
        {
            radial.GetConfirm = () => ZInput.GetButtonDown("Mouse0") || ZInput.GetButtonDown("JoyButtonA");
            radial.GetClose = () => ZInput.GetButtonDown("Escape") || ZInput.GetButtonDown("JoyButtonB");
            radial.GetBack = () => ZInput.GetButtonDown("Mouse1");
            radial.GetThrow = radial.GetOpenThrowMenu = radial.GetReleaseToUse = radial.GetFlick = radial.GetDoubleTap = () => false;
        }
    }

    public static class UIMath
    {
        /// <summary>0 at the top, growing clockwise when asked, in 0–360.</summary>
        public static float DirectionToAngleDegrees(Vector2 direction, bool clockwise) =>
            Mathf.Repeat(Mathf.Atan2(clockwise ? direction.x : -direction.x, direction.y) * Mathf.Rad2Deg, 360f);

        /// <summary>The nearest slot; the top answers the slot count when the angle is near 360.</summary>
        public static int AngleToRadialPoint(float angle, float segmentSize) => Mathf.RoundToInt(angle / segmentSize);
    }

    public static class RadialData
    {
        public static RadialDataSO SO { get; private set; }

        public static void Init(RadialDataSO data) { SO = data; }
    }

    public class RadialDataSO : ScriptableObject
    {
        public EmoteElement EmoteElement;
        public float ElementsDistance;
        public float InteractionDelay;
    }

    public class RadialDataInitializer : MonoBehaviour
    {
        private RadialDataSO _dataObject;

        internal void Set(RadialDataSO data) { _dataObject = data; }

        private void Awake() { RadialData.Init(_dataObject); }
    }

    public enum Emotes { Wave, Sit, Cheer, Point, Sleep }

    public class EmoteDataMapping
    {
        public Emotes Emote;
        public Sprite Sprite;
    }

    public class RadialMenuElement : MonoBehaviour
    {
        public Image Icon;
        /// <summary>Above 0 the element is highlighted.</summary>
        public float Activated { get; set; }
        public int Segment { get; private set; }

        public Vector2 LocalPosition { get => transform.localPosition; set => transform.localPosition = value; }

        public void SetSegment(int index, int count) { Segment = index; }
    }

    public class EmoteElement : RadialMenuElement
    {
        public void Init(EmoteDataMapping mapping)
        {
            name = mapping.Emote.ToString();
            Icon.sprite = mapping.Sprite;
        }
    }

    /// <summary>The wheel's centre panel and its icon.</summary>
    public class ElementInfo : MonoBehaviour
    {
        public RectTransform InfoTransform;
        private Image m_icon;

        internal Image CentreIcon => m_icon;

        internal static ElementInfo Create(Transform wheel)
        {
            ElementInfo info = new GameObject("ElementInfo", typeof(RectTransform)).AddComponent<ElementInfo>();
            info.transform.SetParent(wheel);
            info.InfoTransform = (RectTransform)info.transform;
            info.InfoTransform.sizeDelta = new Vector2(160f, 160f);
            info.m_icon = Hud.Image(info.transform, "Icon", 64f);
            return info;
        }
    }

    public class RadialBase : MonoBehaviour
    {
        public Func<Vector2> GetMouseDirection, GetControllerDirection;
        public Func<bool> GetConfirm, GetClose, GetBack, GetThrow, GetOpenThrowMenu, GetReleaseToUse, GetFlick, GetDoubleTap;
        private float m_segmentSize, m_cursorThreshold = 0.3f, m_layerFadeThreshold = 0.5f;
        private int m_layerShowCount = 1, m_layerFadeCount;
        private ElementInfo m_elementInfo;
        private KeyHintsRadial m_hints;
        private bool m_queuedClose;

        public IRadialConfig CurrentConfig { get; private set; }
        public bool Active { get; private set; }
        public bool CanOpen { get; set; } = true;
        public bool ShouldAnimateIn { get; set; }
        public Action<float> OnInteractionDelay { get; set; }
        public RadialMenuElement Selected { get; private set; }
        public Vector2 InfoPosition => transform.position;
        private int MaxElementsPerLayer { get; set; } = 8;
        internal List<RadialMenuElement> Elements { get; private set; } = new List<RadialMenuElement>();
        internal ElementInfo Info => m_elementInfo;

        public bool UseHoverSelect { [MethodImpl(MethodImplOptions.NoInlining)] get => true; }

        /// <summary>The game's own radials don't open while the player places a piece.</summary>
        public bool InRadialBlockingPlaceMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Player.m_localPlayer && Player.m_localPlayer.InPlaceMode();
        }

        internal void Build(ElementInfo info, KeyHintsRadial hints)
        {
            m_elementInfo = info;
            m_hints = hints;
        }

        /// <summary>The config builds the radial's elements, then the radial shows.</summary>
        public void Open(IRadialConfig config)
        {
            if (!CanOpen || InRadialBlockingPlaceMode) return;
            CurrentConfig = config;
            Selected = null;
            m_queuedClose = false;
            config.InitRadialConfig(this);
            Active = true;
            gameObject.SetActive(true);
        }

        /// <summary>Places the elements in rings of MaxElementsPerLayer around the centre.</summary>
        public void ConstructRadial(List<RadialMenuElement> elements)
        {
            foreach (RadialMenuElement old in Elements) if (old) Destroy(old.gameObject);
            Elements = elements;
            SetElementsPerLayer();
            for (int index = 0; index < elements.Count; ++index)
            {
                elements[index].transform.SetParent(transform);
                float angle = index % MaxElementsPerLayer * m_segmentSize * Mathf.PI / 180f;
                float distance = RadialData.SO.ElementsDistance * (1 + index / MaxElementsPerLayer);
                elements[index].LocalPosition = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * distance;
                elements[index].SetSegment(index % MaxElementsPerLayer, MaxElementsPerLayer);
            }
        }

        public void QueuedClose() { m_queuedClose = true; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetElementsPerLayer()
        {
            MaxElementsPerLayer = 8;
            UpdateSegmentInfo();
        }

        private void UpdateSegmentInfo()
        {
            m_segmentSize = 360f / MaxElementsPerLayer;
            m_layerFadeCount = (Elements.Count - 1) / MaxElementsPerLayer;
        }

        /// <summary>Selects the element in the direction of the stick, or of the pointer, outside a
        /// small dead zone.</summary>
        private void UpdateSelection()
        {
            Vector2 direction = ZInput.IsExclusiveGamepadActive() ? GetControllerDirection() : GetMouseDirection();
            if (direction.magnitude < m_cursorThreshold || Elements.Count == 0) return;
            int index = UIMath.AngleToRadialPoint(UIMath.DirectionToAngleDegrees(direction, true), m_segmentSize) % MaxElementsPerLayer;
            Selected = index < Elements.Count ? Elements[index] : null;
        }

        private void Deselect() { Selected = null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Close(bool immediate)
        {
            Active = false;
            CurrentConfig = null;
            Selected = null;
            m_queuedClose = false;
            gameObject.SetActive(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update()
        {
            if (!Active) return;
            if (GetClose != null && GetClose())
            {
                Close(false);
                return;
            }
            if (UseHoverSelect) UpdateSelection();
            if (m_hints) m_hints.UpdateRadialHints(this);
            if (m_queuedClose) Close(false);
        }
    }
}
