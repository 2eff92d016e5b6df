// Stand-in for the Unity engine and TextMeshPro's input field: only the types and members that the
// plugin and the stand-in game use. Objects test false once destroyed; behaviours get Awake when
// added, Update each frame while enabled and active, and OnDestroy when destroyed. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public Object() { Live.Add(this); }

        public string name { get; set; } = "";

        public static implicit operator bool(Object value) => value is not null && !value._destroyed;

        public static void Destroy(Object value)
        {
            if (!value) return;
            // The object is destroyed at once, so it tests false and gets OnDestroy within this
            // call, unlike Unity, which delays destruction to the end of the frame.
            value._destroyed = true;
            Live.Remove(value);
            value.OnDestroyed();
        }

        private protected virtual void OnDestroyed() { }

        /// <summary>A copy of the object with children and components of its own; references inside
        /// the copied hierarchy point at the copies. Prefabs here are inactive objects, and their
        /// copies start active.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = source.CopyInto(copies, null);
            // The copy is always made active here, unlike Unity, where copying an inactive object
            // gives an inactive copy.
            copy.activeSelf = true;
            foreach (Component component in copies.Values.OfType<Component>())
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object mapped))
                            field.SetValue(component, mapped);
            foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true)) behaviour.Wake();
            return (T)copies[original];
        }
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        /// <summary>
        /// An unnamed object gets an empty name here, where Unity names it "New Game Object".
        /// </summary>
        public GameObject(string name = "", params Type[] components)
        {
            this.name = name;
            Components.Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Components[0].gameObject = this;
            foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type))) AddComponent(type);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        /// <summary>A behaviour added while its object was inactive gets Awake when it first becomes
        /// active.</summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            // Only Awake is run on activation; Unity's OnEnable and OnDisable are never called in
            // this stub.
            if (value) foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>()) behaviour.Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            (component as MonoBehaviour)?.Wake();
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return Components.OfType<T>()
                .Concat(transform.Children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current; current = current.parent)
                if (current.gameObject.GetComponent<T>() is T found && (found as Object)) return found;
            return default;
        }

        internal GameObject CopyInto(Dictionary<Object, Object> copies, Transform parent)
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            Live.Remove(copy.Components[0]);
            copy.Components.Clear();
            foreach (Component component in Components)
            {
                Component clone = component.Copy();
                clone.gameObject = copy;
                copy.Components.Add(clone);
                copies[component] = clone;
            }
            copies[this] = copy;
            copy.transform.SetParent(parent, false);
            foreach (Transform child in transform.Children) child.gameObject.CopyInto(copies, copy.transform);
            return copy;
        }

        private protected override void OnDestroyed()
        {
            foreach (Transform child in transform.Children.ToList()) Destroy(child.gameObject);
            foreach (Component component in Components.ToList()) Destroy(component);
            transform.SetParent(null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        internal virtual Component Copy()
        {
            // Every field, private or not, is copied here, unlike Unity, which copies only
            // serialized fields into a clone.
            Component copy = (Component)MemberwiseClone();
            Live.Add(copy);
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private bool _awake;
        private List<(float At, string Method)> _invokes = new List<(float, string)>();

        internal override Component Copy()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy._awake = false;
            copy._invokes = new List<(float, string)>();
            return copy;
        }

        /// <summary>Calls the named method of this behaviour after the given game time.</summary>
        public void Invoke(string methodName, float time) { _invokes.Add((Time.time + time, methodName)); }

        internal void Wake()
        {
            if (_awake || !gameObject.activeInHierarchy) return;
            _awake = true;
            Call("Awake");
        }

        /// <summary>One frame of this behaviour: its due invokes, then Update.</summary>
        internal void Tick()
        {
            if (!this || !enabled || !gameObject.activeInHierarchy) return;
            Wake();
            foreach ((float At, string Method) invoke in _invokes.Where(invoke => invoke.At <= Time.time).ToList())
            {
                _invokes.Remove(invoke);
                Call(invoke.Method);
            }
            // Start is never called before the first Update in this stub, unlike Unity.
            Call("Update");
        }

        private protected override void OnDestroyed()
        {
            if (_awake) Call("OnDestroy");
        }

        private void Call(string methodName)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(this, null); }
                catch (TargetInvocationException exception) { Debug.LogError(exception.InnerException); }
                return;
            }
        }
    }

    public class Transform : Component
    {
        internal List<Transform> Children = new List<Transform>();
        public Transform parent { get; internal set; }

        internal override Component Copy()
        {
            Transform copy = (Transform)base.Copy();
            copy.Children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 lossyScale => parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale;

        public Vector3 position
        {
            get => parent ? parent.position + parent.TransformVector(localPosition) : localPosition;
            set => localPosition = parent ? parent.InverseTransformVector(value - parent.position) : value;
        }

        public Vector3 TransformVector(Vector3 vector) => rotation * Vector3.Scale(vector, lossyScale);

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 scale = lossyScale;
            Vector3 unrotated = Quaternion.Inverse(rotation) * vector;
            return new Vector3(unrotated.x / scale.x, unrotated.y / scale.y, unrotated.z / scale.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            // The second argument is ignored: local position, rotation and scale are kept, so the
            // world position can change, unlike Unity with worldPositionStays true.
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta { get; set; }
        /// <summary>
        /// The rect is always centred on the pivot here, whatever the pivot and anchors, unlike
        /// Unity, where the pivot sets its offset.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { UnityLog?.Invoke(message?.ToString()); }
        public static void LogError(object message) { UnityLog?.Invoke("Error: " + message); }
        /// <summary>Where the game's log lines go; the stand-in game points it at its output.</summary>
        internal static Action<string> UnityLog;
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(item => item).ToArray();
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>Takes the size of a PNG; false for data that is not a PNG.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Only the width and height are taken from the header; no pixels are decoded, and JPG
            // data gives false, unlike Unity, which also accepts JPG.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored in this stub.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float x, y, width, height;
        public Vector2 size => new Vector2(width, height);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public float sqrMagnitude => x * x + y * y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Rotations about z, then x, then y, in degrees, as Unity applies them.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>Only the rotation about z is worked out; the wheel turns about no other axis.</summary>
        public Vector3 eulerAngles => new Vector3(0f, 0f, Mathf.Repeat((float)(Math.Atan2(2.0 * (w * z + x * y), 1.0 - 2.0 * (y * y + z * z)) * 180.0 / Math.PI), 360f));

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }

        private static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            float half = degrees * (float)Math.PI / 360f;
            float sin = (float)Math.Sin(half);
            return new Quaternion(ax * sin, ay * sin, az * sin, (float)Math.Cos(half));
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180f / PI;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class InputField : MonoBehaviour
    {
        /// <summary>
        /// isFocused can be set here; in Unity it is read-only and follows the input field's
        /// selection.
        /// </summary>
        public bool isFocused { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; set; }
    }
}

namespace TMPro
{
    // Stand-in for TextMeshPro's input field.
    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// isFocused can be set here; in TextMeshPro it is read-only.
        /// </summary>
        public bool isFocused { get; set; }
    }
}
