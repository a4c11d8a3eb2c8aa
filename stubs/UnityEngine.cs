// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): the members that the mod calls, written
// from its calls. The value types compute for real; objects live in a plain list. No physics, rendering
// or sound. Engine, at the bottom, is the host's side: it steps frames as the engine does, holds keys and
// records what each OnGUI pass draws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static System.FormattableString;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);
        public float magnitude => Mathf.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => Invariant($"({x:F2}, {y:F2})");
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        internal static Vector3 RotateBy(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }
        public override string ToString() => Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Turns z degrees about z, then x about x, then y about y, as the engine does.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(0f, 1f, 0f, y) * Axis(1f, 0f, 0f, x) * Axis(0f, 0f, 1f, z);
        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            var h = degrees * Mathf.Deg2Rad / 2f;
            var s = (float)Math.Sin(h);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
        }

        public Vector3 eulerAngles
        {
            get
            {
                float r02 = 2f * (x * z + w * y), r22 = 1f - 2f * (x * x + y * y);
                float r12 = 2f * (y * z - w * x), r10 = 2f * (x * y + w * z), r11 = 1f - 2f * (x * x + z * z);
                return new Vector3(Deg((float)Math.Asin(Math.Clamp(-r12, -1f, 1f))), Deg(Mathf.Atan2(r02, r22)), Deg(Mathf.Atan2(r10, r11)));
            }
        }
        /// <summary>
        /// Angles are rounded to three decimals and then wrapped into 0..360, so a roll of 359.9999
        /// comes out as 0; Unity returns them unrounded.
        /// </summary>
        static float Deg(float radians) => Mathf.Repeat((float)Math.Round(radians * Mathf.Rad2Deg, 3), 360f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.RotateBy(q, v);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color operator *(Color p, Color q) => new Color(p.r * q.r, p.g * q.g, p.b * q.b, p.a * q.a);

        public static Color HSVToRGB(float h, float s, float v)
        {
            var f = Mathf.Repeat(h, 1f) * 6f;
            var i = (int)Mathf.Floor(f) % 6;
            f -= Mathf.Floor(f);
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }
        public override string ToString() => Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() => Invariant($"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})");
    }

    /// <summary>Only the 2D affine part that GUI drawing uses: (x, y) -> (m00 x + m01 y + m03, m10 x + m11 y + m13).</summary>
    public struct Matrix4x4
    {
        public float m00, m01, m03, m10, m11, m13;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f };
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4
        {
            m00 = a.m00 * b.m00 + a.m01 * b.m10, m01 = a.m00 * b.m01 + a.m01 * b.m11, m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m03,
            m10 = a.m10 * b.m00 + a.m11 * b.m10, m11 = a.m10 * b.m01 + a.m11 * b.m11, m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m13,
        };
        public Vector3 MultiplyPoint(Vector3 p) => new Vector3(m00 * p.x + m01 * p.y + m03, m10 * p.x + m11 * p.y + m13, p.z);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static float Abs(float f) => Math.Abs(f);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
        public static float PingPong(float t, float length) => length - Abs(Repeat(t, length * 2f) - length);

        static readonly float[] gradX = { 1f, -1f, 1f, -1f, 1f, -1f, 0f, 0f }, gradY = { 1f, 1f, -1f, -1f, 0f, 0f, 1f, -1f };
        static readonly int[] perm = Shuffled();
        static int[] Shuffled()
        {
            var rng = new System.Random(1);
            var p = Enumerable.Range(0, 256).ToArray();
            for (var i = 255; i > 0; i--) { var j = rng.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
            return p;
        }

        /// <summary>Gradient noise: a gradient on each whole-number corner, smoothly blended; 0..1.</summary>
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
            float xf = x - xi, yf = y - yi;
            float u = xf * xf * xf * (xf * (xf * 6f - 15f) + 10f), v = yf * yf * yf * (yf * (yf * 6f - 15f) + 10f);
            float Corner(int cx, int cy)
            {
                var h = perm[(perm[(xi + cx) & 255] + ((yi + cy) & 255)) & 255] & 7;
                return gradX[h] * (xf - cx) + gradY[h] * (yf - cy);
            }
            float bottom = Corner(0, 0) + (Corner(1, 0) - Corner(0, 0)) * u;
            float top = Corner(0, 1) + (Corner(1, 1) - Corner(0, 1)) * u;
            return Clamp((bottom + (top - bottom) * v + 1f) / 2f, 0f, 1f);
        }
    }

    public static class Random
    {
        internal static System.Random rng = new System.Random();
        /// <summary>
        /// Always in [0, 1) because NextDouble is, so Range below never returns max; Unity's
        /// Random.value and float Range both include their upper end.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * 2f * Mathf.PI;
                var r = Mathf.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Only Engine.Frame moves these clocks, and there is no time scale, so scaled and unscaled
        /// time are always equal, unlike in Unity, where Time.timeScale sets them apart.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920x1080 and settable here; in Unity these are read-only and follow the real
        /// window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>
    /// Only the keys in use, numbered in order; these numbers are not Unity's KeyCode values.
    /// </summary>
    public enum KeyCode { None, Space, A, D, S, W, F7, Mouse0, Mouse1 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.down.Contains(key);
        public static bool GetKey(KeyCode key) => Engine.held.Contains(key);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public class Object
    {
        internal bool destroyed;
        public string name;

        static Object Alive(Object o) => o is null || o.destroyed ? null : o;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o) is object;

        /// <summary>
        /// Takes effect at once, while Unity destroys at the end of the current frame; a destroyed
        /// GameObject also leaves Engine.objects straight away.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go) go.Kill();
            else if (o is object) o.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object o) => ((o as Component)?.gameObject ?? (GameObject)o).kept = true;
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Components().OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, kept;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Of the listed component types only RectTransform is honoured, and it only picks the
            // transform's type; Unity would add every type listed.
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes: this stub never calls OnEnable or OnDisable, which Unity does
        /// here.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        /// <summary>As in the engine, Awake runs as soon as the component is added.</summary>
        public T AddComponent<T>() where T : Component
        {
            // Awake runs even on an inactive object, and OnEnable never runs; Unity calls both
            // only once the object is active.
            var c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            Engine.Call(c, "Awake");
            return c;
        }
        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        internal void Kill()
        {
            foreach (var child in transform.children.ToList()) child.gameObject.Kill();
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            transform.SetParent(null);
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>This object and every active one below it.</summary>
        public T[] GetComponentsInChildren<T>() => transform.Tree().Where(t => t.gameObject.activeInHierarchy)
            .SelectMany(t => t.gameObject.components.Where(c => !c.destroyed).OfType<T>()).ToArray();
    }

    public class Transform : Component
    {
        /// <summary>
        /// Plain fields: a child's position and rotation do not follow its parent's, unlike Unity's
        /// world-space values.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored; because positions are not relative to the parent here,
        /// reparenting never moves anything.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal bool started;
        public bool isActiveAndEnabled => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            c.Step();
            if (!c.Finished) Engine.routines.Add(c);
            return c;
        }
        public void StopAllCoroutines() => Engine.routines.RemoveAll(r => r.owner == this);
    }

    /// <summary>A running coroutine; nested IEnumerators run in place of their parent until they end.</summary>
    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        float until;
        public bool Finished => stack.Count == 0;

        internal void Step()
        {
            if (Time.unscaledTime < until) return;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator inner: stack.Push(inner); continue;
                    case WaitForSecondsRealtime wait: until = Time.unscaledTime + wait.seconds; return;
                    default: return;
                }
            }
        }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// The first enabled camera, with no tag check; Unity's Camera.main looks for a camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
        float HalfWidth => orthographicSize * Screen.width / Screen.height;

        /// <summary>Orthographic: viewport (0..1, 0..1, depth) to the world around the camera's position.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var p = transform.position;
            // The camera's rotation is ignored, so a rolled camera gives the same points; Unity
            // would turn the result with the camera's rotation.
            return new Vector3(p.x + (v.x - 0.5f) * 2f * HalfWidth, p.y + (v.y - 0.5f) * 2f * orthographicSize, p.z + v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var p = transform.position;
            return new Vector3((w.x - p.x) / (2f * HalfWidth) + 0.5f, (w.y - p.y) / (2f * orthographicSize) + 0.5f, w.z - p.z);
        }
    }

    public class SpriteRenderer : Behaviour { }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
    public class Material : Object { }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public class Texture : Object
    {
        public int width, height;
    }
    public class Texture2D : Texture
    {
        public FilterMode filterMode;
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Empty, with nothing to upload the pixels to; Unity sends them to the GPU here.
        /// </summary>
        public void Apply() { }
        public static Texture2D whiteTexture { get; } = White();
        static Texture2D White()
        {
            var t = new Texture2D(4, 4);
            t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
            return t;
        }
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }
    public class GUIStyleState { public Color textColor; }
    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public TextClipping clipping;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle;
            wordWrap = other.wordWrap; clipping = other.clipping;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }
    public class GUISkin { public GUIStyle label = new GUIStyle(); }

    /// <summary>One thing an OnGUI pass drew: a label's text or a texture, with the GUI state at the time.</summary>
    public struct GUIDraw
    {
        public Rect rect;
        public string text;
        public Texture texture;
        public Color color;
        public Matrix4x4 matrix;
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();
        /// <summary>
        /// Nothing is rendered: the call is only recorded in Engine.Drawn, and the style, with its
        /// font size and alignment, is ignored.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) =>
            Engine.Drawn.Add(new GUIDraw { rect = position, text = text, color = color, matrix = matrix });
        public static void DrawTexture(Rect position, Texture image) =>
            Engine.Drawn.Add(new GUIDraw { rect = position, texture = image, color = color, matrix = matrix });
    }

    public static class GUIUtility
    {
        /// <summary>Turns GUI.matrix by angle degrees about pivot (screen y runs down, so positive is clockwise).</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            float c = (float)Math.Cos(angle * Mathf.Deg2Rad), s = Mathf.Sin(angle * Mathf.Deg2Rad);
            var turn = new Matrix4x4 { m00 = c, m01 = -s, m10 = s, m11 = c, m03 = pivot.x - c * pivot.x + s * pivot.y, m13 = pivot.y - s * pivot.x - c * pivot.y };
            GUI.matrix = turn * GUI.matrix;
        }
    }

    /// <summary>
    /// The host's side of the engine. Frame runs one frame as the engine does: Start once before a
    /// component's first Update, then Update, coroutines, LateUpdate and OnGUI on every enabled component
    /// of an active object, each found by name.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>What the OnGUI pass of the last frame drew, in order.</summary>
        public static readonly List<GUIDraw> Drawn = new List<GUIDraw>();

        /// <summary>A key goes down; GetKeyDown is true for it in the next frame only.</summary>
        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) => held.Remove(key);

        internal static IEnumerable<Component> Components() =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).Where(c => !c.destroyed).ToList();

        internal static void Call(Component c, string name)
        {
            var type = c.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            var live = Components().OfType<Behaviour>().Where(b => b.enabled).ToList();
            foreach (var b in live.Where(b => !b.started)) { b.started = true; Call(b, "Start"); }
            foreach (var b in live.Where(b => b.isActiveAndEnabled)) Call(b, "Update");
            // Coroutines stop only when their owner is destroyed; Unity also stops them when the
            // owner's object is deactivated.
            routines.RemoveAll(r => r.owner.destroyed);
            foreach (var r in routines.ToList()) r.Step();
            routines.RemoveAll(r => r.Finished);
            foreach (var b in live.Where(b => b.isActiveAndEnabled)) Call(b, "LateUpdate");
            Drawn.Clear();
            foreach (var b in live.Where(b => b.isActiveAndEnabled))
            {
                GUI.color = Color.white;
                GUI.matrix = Matrix4x4.identity;
                // OnGUI runs once per frame here; Unity calls it several times per frame, for
                // layout, repaint and each input event.
                Call(b, "OnGUI");
            }
            down.Clear();
        }

        /// <summary>As a new scene loads: every object not kept by DontDestroyOnLoad goes, and no key is held.</summary>
        public static void Reset()
        {
            foreach (var o in objects.Where(o => !o.kept && o.transform.parent is null).ToList()) o.Kill();
            routines.RemoveAll(r => r.owner.destroyed);
            held.Clear();
            down.Clear();
            Drawn.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    /// <summary>Setting value calls the callback that the menu gave it.</summary>
    public class Slider : Behaviour
    {
        public float minValue, maxValue = 1f;
        internal Action<float> changed;
        float current;
        /// <summary>
        /// The callback runs on every set, even when the clamped value is unchanged; Unity's Slider
        /// skips onValueChanged in that case.
        /// </summary>
        public float value { get => current; set { current = Mathf.Clamp(value, minValue, maxValue); changed?.Invoke(current); } }
    }

    public class Toggle : Behaviour
    {
        internal Action<bool> changed;
        bool on;
        /// <summary>
        /// As with Slider, the callback fires even when the value is unchanged, which Unity's
        /// Toggle skips.
        /// </summary>
        public bool isOn { get => on; set { on = value; changed?.Invoke(on); } }
    }
}
