// Stand-in for the Unity engine: time, input, logging, files and JSON, assets, renderers, animator,
// audio and 2D physics, as far as the game's scripts use them. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        static void Write(string level, object message) => Console.WriteLine($"[{level}] {message}");
        public static void Log(object message) => Write("Log", message);
        /// <summary>
        /// The context argument is ignored here; Unity uses it to highlight that object in the
        /// editor when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception e)
        {
            MethodBase at = new System.Diagnostics.StackTrace(e, false).GetFrame(0)?.GetMethod();
            Write("Error", $"{e.GetType().Name}: {e.Message} (at {at?.DeclaringType?.Name}.{at?.Name})");
        }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at true in this stub, whereas Unity returns false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    /// <summary>Public and [SerializeField] fields, through System.Text.Json.</summary>
    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (Engine.Serialized(f)) yield return f;
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        static JsonNode Write(object v)
        {
            if (v == null || v is Object) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return JsonSerializer.SerializeToNode(v, t);
            if (v is IList list)
            {
                var arr = new JsonArray();
                foreach (object e in list) arr.Add(Write(e));
                return arr;
            }
            var o = new JsonObject();
            foreach (FieldInfo f in Fields(t)) o[f.Name] = Write(f.GetValue(v));
            return o;
        }

        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));

        static object Read(JsonNode n, Type t)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return n.Deserialize(t);
            if (t.IsArray)
            {
                var a = n.AsArray();
                var arr = Array.CreateInstance(t.GetElementType(), a.Count);
                for (int i = 0; i < a.Count; i++) arr.SetValue(Read(a[i], t.GetElementType()), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonNode e in n.AsArray()) list.Add(Read(e, t.GetGenericArguments()[0]));
                return list;
            }
            object inst = Activator.CreateInstance(t, true);
            JsonObject o = n.AsObject();
            foreach (FieldInfo f in Fields(t))
                if (o.TryGetPropertyValue(f.Name, out JsonNode v)) f.SetValue(inst, Read(v, f.FieldType));
            return inst;
        }
    }

    public static class Resources
    {
        /// <summary>Every object of the loaded scenes, active or not.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Engine.Loaded().SelectMany(g => new Object[] { g }.Concat(g.components.Where(c => !c.destroyed))).OfType<T>().ToArray();
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly bool[] down = new bool[3];
        internal static readonly List<Touch> current = new List<Touch>();
        /// <summary>
        /// An axis name that was never set gives 0 here; Unity throws an ArgumentException for an
        /// axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < down.Length && down[button];
        public static Touch[] touches => current.ToArray();
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Empty bodies, so nothing is drawn, unlike Unity, which draws these in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public sealed class SerializeField : Attribute { }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute { public Type m_Type0; public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; } }

    // ---------- assets (blank placeholders) ----------
    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public static TextAsset FromFile(string path) => new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(path) };
    }
    public class Sprite : Object { }
    public class AudioClip : Object { }

    // ---------- renderers, animation, audio ----------
    public class Renderer : Component
    {
        /// <summary>
        /// Size comes from the transform's absolute scale alone, not from the sprite or mesh as in
        /// Unity: a scale of (2, -1, 1) gives a 2×1×1 box centred on the position.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, new Vector3(Mathf.Abs(transform.localScale.x), Mathf.Abs(transform.localScale.y), Mathf.Abs(transform.localScale.z)));
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public bool flipX;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public IReadOnlyDictionary<string, object> Parameters => values;
        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out object v) && v is bool b && b;
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => values.TryGetValue(name, out object v) && v is int i ? i : 0;
        /// <summary>
        /// Stores true and nothing here clears it, and any name is accepted; Unity resets a trigger
        /// once a transition consumes it and warns about parameters the controller lacks.
        /// </summary>
        public void SetTrigger(string name) => values[name] = true;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>What it was last asked to play (Play or PlayOneShot).</summary>
        public AudioClip lastPlayed { get; private set; }
        public void Play() { isPlaying = clip != null; lastPlayed = clip; }
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip c) { if (c != null) lastPlayed = c; }
    }

    public class Camera : Behaviour { }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // Returns true and keeps the screen point's x and y while ignoring the camera; Unity
            // casts a ray through the camera onto the rect's plane and returns false when it
            // misses.
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }

    // ---------- 2D physics ----------
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>
        /// Physics2D.Step only adds velocity times dt to the position, so gravityScale and
        /// constraints never take effect, unlike Unity's physics.
        /// </summary>
        public float gravityScale = 1f;
        public RigidbodyConstraints2D constraints;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal abstract float WorldRadius { get; }
        internal Vector2 Center => (Vector2)transform.position + offset;
        internal bool Overlaps(Collider2D o) => Vector2.Distance(Center, o.Center) <= WorldRadius + o.WorldRadius;
        public int OverlapCollider(ContactFilter2D filter, Collider2D[] results)
        {
            int n = 0;
            foreach (Collider2D c in Engine.Colliders())
                if (n < results.Length && c != this && c.gameObject != gameObject && Overlaps(c)
                    && (filter.useTriggers || !c.isTrigger) && (!filter.useLayerMask || (filter.layerMask & (1 << c.gameObject.layer)) != 0))
                    results[n++] = c;
            return n;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float WorldRadius => radius * Mathf.Abs(transform.localScale.x);
    }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        public ContactFilter2D NoFilter() { useTriggers = true; useLayerMask = false; return this; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// The default mask of -1 takes every layer, whereas Unity's default leaves out Ignore
        /// Raycast.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
            Engine.Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && Vector2.Distance(point, c.Center) <= radius + c.WorldRadius).ToArray();

        /// <summary>After FixedUpdate: bodies move by their velocity, agents walk, triggers enter and exit.</summary>
        internal static void Step(float dt)
        {
            foreach (GameObject g in Engine.Loaded().Where(g => g.activeInHierarchy).ToArray())
            {
                foreach (Rigidbody2D rb in g.GetComponents<Rigidbody2D>())
                    if (rb.velocity != Vector2.zero) g.transform.position += (Vector3)(rb.velocity * dt);
                foreach (AI.NavMeshAgent agent in g.GetComponents<AI.NavMeshAgent>())
                    if (agent.enabled) agent.Step(dt);
            }
            Engine.Triggers();
        }
    }
}
