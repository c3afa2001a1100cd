// Host side of the stand-ins, not part of any real API: plays Unity's player loop for the example
// and the tests. It keeps the scene, runs frames (Update, then OnGUI, then the queued destroys),
// unloads the scene or quits, queues input for the next frame and records what OnGUI drew.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    /// <summary>One control drawn during the last frame's OnGUI pass.</summary>
    public sealed class DrawnControl
    {
        public string Kind;
        public string Text;
        /// <summary>Null for GUILayout controls, which have no rect without a layout engine.</summary>
        public Rect? Rect;
        /// <summary>GUI.color times GUI.contentColor when the control was drawn.</summary>
        public Color Color;
        public bool On;
        /// <summary>Id of the GUI.Window the control was drawn in, -1 outside any window.</summary>
        public int Window = -1;

        public string Plain => Regex.Replace(Text, "<[^>]*>", "");

        internal bool Clicked() => Host.TakeClick(Text);
    }

    public static class Host
    {
        internal static float time;
        internal static Event frameEvent;
        internal static Event guiEvent;

        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly Queue<Event> Events = new Queue<Event>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static List<string> _clicks = new List<string>(), _pendingClicks = new List<string>();
        private static Dictionary<int, string> _typed = new Dictionary<int, string>(), _pendingTyped = new Dictionary<int, string>();
        private static Dictionary<int, float> _slides = new Dictionary<int, float>(), _pendingSlides = new Dictionary<int, float>();
        private static readonly List<(int id, Rect rect, GUI.WindowFunction func, Matrix4x4 matrix)> Windows =
            new List<(int, Rect, GUI.WindowFunction, Matrix4x4)>();
        private static readonly Dictionary<int, Vector2> WindowMoves = new Dictionary<int, Vector2>();
        private static int _fieldIndex, _sliderIndex, _currentWindow = -1, _dragWindow = -1;
        private static Vector2 _lastMouse;

        /// <summary>What the last frame's OnGUI pass drew, in drawing order.</summary>
        public static readonly List<DrawnControl> Drawn = new List<DrawnControl>();
        /// <summary>Exceptions that escaped a message (Awake, Update, OnGUI, OnDestroy).</summary>
        public static readonly List<string> Errors = new List<string>();

        // ----- frames -----

        /// <summary>Advances the clock, runs Update then OnGUI on live behaviours, then the queued destroys.</summary>
        public static void Frame(float dt = 0.05f)
        {
            time += dt;
            frameEvent = Events.Count > 0 ? Events.Dequeue() : null;
            if (frameEvent != null && frameEvent.type != EventType.KeyDown)
            {
                frameEvent.delta = frameEvent.mousePosition - _lastMouse;
                _lastMouse = frameEvent.mousePosition;
            }
            (_clicks, _pendingClicks) = (_pendingClicks, _clicks);
            (_typed, _pendingTyped) = (_pendingTyped, _typed);
            (_slides, _pendingSlides) = (_pendingSlides, _slides);

            foreach (MonoBehaviour b in LiveBehaviours()) if (b != null) Invoke(b, "Update");

            Drawn.Clear();
            GUI.color = Color.white;
            GUI.contentColor = Color.white;
            GUI.matrix = Matrix4x4.identity;
            _fieldIndex = _sliderIndex = 0;
            guiEvent = frameEvent ?? new Event { type = EventType.Repaint };
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                if (b == null) continue;
                Invoke(b, "OnGUI");
                RunWindows();
            }
            guiEvent = frameEvent = null;
            _clicks.Clear(); _typed.Clear(); _slides.Clear();
            FlushDestroys();
        }

        public static void RunSeconds(float seconds, float dt = 0.05f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        /// <summary>Destroys every root object not marked by DontDestroyOnLoad.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject go in Objects.ToArray())
                if (go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            FlushDestroys();
        }

        /// <summary>Destroys everything, as quitting the game does.</summary>
        public static void Quit()
        {
            foreach (GameObject go in Objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            FlushDestroys();
        }

        /// <summary>Quits, then clears the queues and puts the host settings back to their defaults.</summary>
        public static void Reset()
        {
            Quit();
            Events.Clear(); _pendingClicks.Clear(); _pendingTyped.Clear(); _pendingSlides.Clear();
            Drawn.Clear(); Errors.Clear();
            // The clock only moves forward, as Time.time does for the plugin's lifetime.
            time += 100f;
            _dragWindow = -1;
            WindowMoves.Clear();
            _lastMouse = default(Vector2);
            Cursor.visible = true;
            Screen.width = 1920;
            Screen.height = 1080;
            Application.systemLanguage = SystemLanguage.English;
            Font.InstalledNames = new string[0];
            GUIUtility.keyboardControl = 0;
            Photon.Pun.PhotonNetwork.IsMasterClient = true;
            BepInEx.Logging.Logger.Lines.Clear();
        }

        // ----- input for the next frame -----

        /// <summary>Input.GetKeyDown and a KeyDown event for OnGUI.</summary>
        public static void PressKey(KeyCode key) => Events.Enqueue(new Event { type = EventType.KeyDown, keyCode = key });

        /// <summary>A mouse event at a screen position in GUI pixels (y down); one event per frame.</summary>
        public static void Mouse(EventType type, Vector2 position) => Events.Enqueue(new Event { type = type, mousePosition = position });

        /// <summary>A click on the first Button or Toggle whose text (trimmed) is this.</summary>
        public static void Click(string text) => _pendingClicks.Add(text);

        /// <summary>Text typed into the n-th text field drawn (from 0).</summary>
        public static void TypeInto(int field, string text) => _pendingTyped[field] = text;

        /// <summary>A value for the n-th slider drawn (from 0).</summary>
        public static void Slide(int slider, float value) => _pendingSlides[slider] = value;

        // ----- the recorded screen -----

        public static IEnumerable<DrawnControl> Controls(string kind) => Drawn.Where(c => c.Kind == kind);

        /// <summary>The recorded frame as text: overlay lines with position and colour, then windows.</summary>
        public static string ScreenText()
        {
            var sb = new StringBuilder();
            foreach (DrawnControl c in Drawn)
            {
                string t = c.Plain, indent = c.Window >= 0 ? "  " : "";
                switch (c.Kind)
                {
                    case "Window": sb.AppendLine("== window: " + t + " " + c.Rect + " =="); break;
                    case "Label":
                        if (t.Length == 0) break;
                        sb.Append(indent).Append(t);
                        if (c.Window < 0 && c.Rect.HasValue)
                            sb.Append("   @(" + c.Rect.Value.x.ToString("0") + ", " + c.Rect.Value.y.ToString("0") + ") #" + ColorUtility.ToHtmlStringRGB(c.Color));
                        sb.AppendLine();
                        break;
                    case "Button": sb.Append(indent).AppendLine("[" + t + "]"); break;
                    case "Toggle": sb.Append(indent).AppendLine((c.On ? "[x] " : "[ ] ") + t.Trim()); break;
                    case "TextField": sb.Append(indent).AppendLine("|" + t + "|"); break;
                    case "Slider": sb.Append(indent).AppendLine("<-> " + t); break;
                }
            }
            return sb.ToString();
        }

        // ----- used by the UnityEngine stand-in -----

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static IEnumerable<Component> AllComponents(Type type, bool includeInactive) =>
            Objects.Where(go => !go.destroyed && (includeInactive || go.activeInHierarchy))
                .SelectMany(go => go.components)
                .Where(c => !c.destroyed && type.IsInstanceOfType(c))
                .ToList();

        private static List<MonoBehaviour> LiveBehaviours() =>
            AllComponents(typeof(MonoBehaviour), false).Cast<MonoBehaviour>().Where(b => b.enabled).ToList();

        /// <summary>Calls a message method (public or not, declared anywhere up the hierarchy) if it exists.</summary>
        internal static void Invoke(Component c, string message)
        {
            Type type = c.GetType();
            if (!Methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                Methods[(type, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException.ToString());
                Console.WriteLine("[Error  : Unity] " + e.InnerException);
            }
        }

        internal static void QueueDestroy(Object obj) { if (!DestroyQueue.Contains(obj)) DestroyQueue.Add(obj); }

        private static void FlushDestroys()
        {
            while (DestroyQueue.Count > 0)
            {
                Object[] batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
        }

        /// <summary>Runs OnDestroy, then marks the object destroyed so it compares equal to null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour) Invoke(c, "OnDestroy");
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
                Objects.Remove(go);
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) return;
                if (comp is MonoBehaviour) Invoke(comp, "OnDestroy");
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        internal static DrawnControl Record(string kind, string text, Rect? rect)
        {
            var c = new DrawnControl { Kind = kind, Text = text ?? "", Rect = rect, Color = GUI.color * GUI.contentColor, Window = _currentWindow };
            Drawn.Add(c);
            return c;
        }

        internal static bool TakeClick(string text)
        {
            int i = _clicks.FindIndex(t => t == text || t == text.Trim());
            if (i < 0) return false;
            _clicks.RemoveAt(i);
            return true;
        }

        internal static string TakeTyped() => _typed.TryGetValue(_fieldIndex++, out string s) ? s : null;

        internal static float? TakeSlider() => _slides.TryGetValue(_sliderIndex++, out float v) ? v : (float?)null;

        /// <summary>
        /// As in Unity, the window function runs after the OnGUI that called GUI.Window, so changes
        /// it makes to the caller's rect last; a drag moves the rect returned on the next call.
        /// </summary>
        internal static Rect Window(int id, Rect rect, GUI.WindowFunction func, string title)
        {
            if (WindowMoves.TryGetValue(id, out Vector2 move))
            {
                WindowMoves.Remove(id);
                rect = new Rect(rect.x + move.x, rect.y + move.y, rect.width, rect.height);
            }
            Record("Window", title, rect);
            Windows.Add((id, rect, func, GUI.matrix));
            return rect;
        }

        /// <summary>Runs the windows queued by one OnGUI; mouse positions inside are window-local.</summary>
        private static void RunWindows()
        {
            Matrix4x4 saved = GUI.matrix;
            Vector2 pos = guiEvent.mousePosition, delta = guiEvent.delta;
            foreach (var w in Windows.ToArray())
            {
                float scale = w.matrix.scale.x > 0f ? w.matrix.scale.x : 1f;
                GUI.matrix = w.matrix;
                _currentWindow = w.id;
                guiEvent.mousePosition = new Vector2(pos.x / scale - w.rect.x, pos.y / scale - w.rect.y);
                guiEvent.delta = new Vector2(delta.x / scale, delta.y / scale);
                try { w.func(w.id); }
                catch (Exception e) { Errors.Add(e.ToString()); Console.WriteLine("[Error  : Unity] " + e); }
            }
            Windows.Clear();
            _currentWindow = -1;
            guiEvent.mousePosition = pos;
            guiEvent.delta = delta;
            GUI.matrix = saved;
        }

        internal static void DragWindow(Rect area)
        {
            Event e = guiEvent;
            if (e == null || _currentWindow < 0) return;
            if (e.type == EventType.MouseDown && area.Contains(e.mousePosition)) { _dragWindow = _currentWindow; e.Use(); }
            else if (e.type == EventType.MouseDrag && _dragWindow == _currentWindow) { WindowMoves[_currentWindow] = e.delta; e.Use(); }
            else if (e.type == EventType.MouseUp && _dragWindow == _currentWindow) { _dragWindow = -1; e.Use(); }
        }
    }
}
