// Stand-in for the game engine's core (UnityEngine), which can't be had here: objects and their
// components, transforms with the engine's rect geometry (no rotation, every scale 1, so world units
// are screen pixels on the overlay canvas), input, time and the Update loop. Only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>Destroys at once; a GameObject takes its components and children with it.</summary>
        public static void Destroy(Object obj)
        {
            // Unlike Unity, which removes a destroyed object only at the end of the current frame,
            // this stub takes the object, its children and its components out at once, so later
            // code in the same frame already sees them gone.
            if (obj is null) return;
            obj.destroyed = true;
            if (obj is Component c) c.gameObject.components.Remove(c);
            if (obj is not GameObject go) return;
            go.transform.parent?.children.Remove(go.transform);
            foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
            foreach (var comp in go.components.ToArray()) Destroy(comp);
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        private bool _active = true;

        /// <summary>Made with a Transform, or a RectTransform in its place when one is listed.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeInHierarchy => _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here, while Unity also runs OnEnable or OnDisable on the object's
        /// behaviours when its active state changes.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component and runs its Awake, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                MonoBehaviour.Live.Add(mb);
                // Only Awake runs, even on an inactive object. Unity runs Awake only once the
                // object is active, follows it with OnEnable, and runs Start before the first
                // Update; this stub does none of that.
                mb.Call("Awake");
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then its children depth first; inactive ones only when asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T GetComponentInParent<T>()
        {
            // Inactive objects are searched too, unlike Unity, whose GetComponentInParent without
            // arguments skips components on inactive objects.
            for (var t = transform; t is not null; t = t.parent)
            {
                var found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> Live = new();

        /// <summary>Runs Update on each enabled behaviour whose object is active; destroyed ones are dropped.</summary>
        internal static void RunUpdates()
        {
            Live.RemoveAll(mb => mb.destroyed);
            foreach (var mb in Live.ToArray())
            {
                if (mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                mb.Call("Update");
            }
        }

        /// <summary>Runs the behaviour's own method of that name, if it has one, as the engine does.</summary>
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Vector3 _local;

        public Transform parent { get; private set; }
        /// <summary>
        /// Always one here, unlike Unity, which multiplies the scales of the transform and all its
        /// parents.
        /// </summary>
        public Vector3 lossyScale => new Vector3(1f, 1f, 1f);

        /// <summary>Where this transform's origin (a rect's pivot) lies from its parent's origin.</summary>
        internal virtual Vector3 LocalPosition { get => _local; set => _local = value; }

        public Vector3 position
        {
            get => (parent is null ? new Vector3() : parent.position) + LocalPosition;
            set => LocalPosition = value - (parent is null ? new Vector3() : parent.position);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        /// <summary>Earlier siblings draw first, under later ones.</summary>
        public void SetAsFirstSibling()
        {
            parent?.children.Remove(this);
            parent?.children.Insert(0, this);
        }
    }

    public sealed class RectTransform : Transform
    {
        private float _z;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>The rect around the pivot: sizeDelta grown by the anchors' share of the parent.</summary>
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * pr.width;
                float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * pr.height;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        // Corners relative to the anchors; both follow from anchoredPosition, sizeDelta and pivot.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(sizeDelta, pivot);
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Mul(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Mul(sizeDelta, pivot);
            }
        }

        /// <summary>The anchors' point in the parent, taken at the pivot between them.</summary>
        private Vector2 AnchorPoint
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = anchorMin + Mul(anchorMax - anchorMin, pivot);
                return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
            }
        }

        internal override Vector3 LocalPosition
        {
            get { Vector2 p = AnchorPoint + anchoredPosition; return new Vector3(p.x, p.y, _z); }
            set { anchoredPosition = (Vector2)value - AnchorPoint; _z = value.z; }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 p = position;
            corners[0] = p + new Vector3(r.x, r.y, 0f);
            corners[1] = p + new Vector3(r.x, r.y + r.height, 0f);
            corners[2] = p + new Vector3(r.x + r.width, r.y + r.height, 0f);
            corners[3] = p + new Vector3(r.x + r.width, r.y, 0f);
        }

        private static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.000}, {1:0.000}, {2:0.000}, {3:0.000})", r, g, b, a);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Input
    {
        /// <summary>Set by the host for the one frame in which the left button is released.</summary>
        internal static bool leftReleased;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only the left button is ever reported; Unity also reports the right (1) and middle (2)
        /// buttons, which are always false here.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => button == 0 && leftReleased;
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Any path gives a new object carrying that name, unlike Unity, which loads a built-in
        /// asset and gives null with an error for a path it does not know.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public sealed class Font : Object
    {
    }

    /// <summary>Nothing is drawn here, so a sprite is only its name: a blank placeholder.</summary>
    public sealed class Sprite : Object
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace,
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>Whether the point lies within the rect's world corners; no camera projects here.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var c = new Vector3[4];
            rect.GetWorldCorners(c);
            return screenPoint.x >= c[0].x && screenPoint.x <= c[2].x && screenPoint.y >= c[0].y && screenPoint.y <= c[2].y;
        }
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleCenter,
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow,
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow,
    }
}
