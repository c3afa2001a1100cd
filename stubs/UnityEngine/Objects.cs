// Stand-in for UnityEngine's object model: Object (with Unity's null rule), GameObject, Component,
// Transform, Behaviour, MonoBehaviour, Camera, colliders, Texture2D and Font. Not Unity: a plain
// in-memory scene that StandIn.Host drives frame by frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Both FindObjectsByType overloads ignore sortMode, so InstanceID gives no ordering here as it
    /// does in Unity.
    /// </summary>
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        internal bool destroyed;
        private string _name;

        /// <summary>
        /// An unset name reads as the type's name in this stub, while Unity gives a new Texture2D
        /// an empty name.
        /// </summary>
        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        /// <summary>Unity's null rule: a destroyed object equals null.</summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.destroyed;
            bool yNull = (object)y == null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>Takes effect at the end of the frame (StandIn.Host.Frame).</summary>
        public static void Destroy(Object obj) { if (obj != null) StandIn.Host.QueueDestroy(obj); }

        public static void DestroyImmediate(Object obj) { if (obj != null) StandIn.Host.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) =>
            FindObjectsByType(type, FindObjectsInactive.Exclude, sortMode);

        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode) =>
            StandIn.Host.AllComponents(type, inactive == FindObjectsInactive.Include).ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindObjectsByType(type, FindObjectsSortMode.None);

        public static Object FindFirstObjectByType(Type type) =>
            StandIn.Host.AllComponents(type, false).FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        private bool _active = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            StandIn.Host.Register(this);
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Unlike Unity, SetActive only flips the flag here, and no OnEnable or OnDisable runs.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component and runs its Awake, as Unity does for an active object.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Awake runs here even when the object or a parent is inactive, and this method runs
            // no OnEnable. Unity defers Awake until the object is active and follows it with
            // OnEnable.
            StandIn.Host.Invoke(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => c != null && type.IsInstanceOfType(c));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.components.Where(c => c != null).OfType<T>().ToArray();

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                Component c = t.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            Collect(transform, type, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect(Transform t, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.Where(c => c != null && type.IsInstanceOfType(c)));
            foreach (Transform child in t.children.ToArray()) Collect(child, type, includeInactive, found);
        }
    }

    /// <summary>World position only: moving a parent does not move its children.</summary>
    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Vector3 forward = Vector3.forward;

        public Transform parent
        {
            get => _parent;
            set
            {
                if ((object)_parent != null) _parent.children.Remove(this);
                _parent = value;
                if ((object)value != null) value.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == other) return true;
            return false;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Toggling enabled runs no OnEnable or OnDisable here, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first live, enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main =>
            StandIn.Host.AllComponents(typeof(Camera), false).Cast<Camera>()
                .FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>A ray from the camera's position through the viewport point (0..1, y up).</summary>
        public Ray ViewportPointToRay(Vector3 viewport)
        {
            Vector3 f = transform.forward.normalized;
            Vector3 right = Vector3.Cross(Vector3.up, f).normalized;
            Vector3 up = Vector3.Cross(f, right);
            float tanY = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float tanX = tanY * Screen.width / Screen.height;
            Vector3 dir = f + right * ((viewport.x * 2f - 1f) * tanX) + up * ((viewport.y * 2f - 1f) * tanY);
            // The ray starts at the camera's position, while Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, dir);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>Axis-aligned box around transform.position + center.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    /// <summary>No pixels are kept or uploaded anywhere.</summary>
    public class Texture2D : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;

        /// <summary>
        /// Both constructors drop their arguments, so there is no width, height or format to read
        /// back, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixel(int x, int y, Color c) { }
        public void SetPixels(Color[] colors) { }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Font : Object
    {
        /// <summary>Host side: the names the "OS" reports; none by default.</summary>
        public static string[] InstalledNames = new string[0];

        public static string[] GetOSInstalledFontNames() => InstalledNames;
        /// <summary>
        /// The size is ignored and only the name is set.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }
}
