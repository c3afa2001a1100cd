// Stand-in for UnityEngine's runtime statics (Time, Input, Screen, Cursor, Application, Debug) and
// Physics queries against BoxColliders. Not Unity: values come from StandIn.Host.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English, French, German, Japanese, Unknown }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Time
    {
        public static float time => StandIn.Host.time;
        /// <summary>
        /// Both read the same host clock, as if timeScale were always 1.
        /// </summary>
        public static float unscaledTime => StandIn.Host.time;
    }

    public static class Input
    {
        /// <summary>True during the frame whose queued event is this key going down.</summary>
        public static bool GetKeyDown(KeyCode key) =>
            key != KeyCode.None && StandIn.Host.frameEvent != null
            && StandIn.Host.frameEvent.type == EventType.KeyDown && StandIn.Host.frameEvent.keyCode == key;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920x1080 that callers can overwrite, while Unity reports the real window size
        /// through read-only properties.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Application
    {
        /// <summary>Host side: settable here, read-only in Unity.</summary>
        public static SystemLanguage systemLanguage = SystemLanguage.English;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.WriteLine("[Error  : Unity] " + message);
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        /// <summary>
        /// All three casts ignore layerMask and the trigger option, and only BoxColliders are ever
        /// tested.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Cast(ray, 0f, results, maxDistance);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Cast(new Ray(origin, direction), 0f, results, maxDistance);

        /// <summary>A sphere cast is a ray against each box grown by the radius.</summary>
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Cast(ray, radius, results, maxDistance);

        private static int Cast(Ray ray, float grow, RaycastHit[] results, float maxDistance)
        {
            int n = 0;
            foreach (BoxCollider box in StandIn.Host.AllComponents(typeof(BoxCollider), false).Cast<BoxCollider>())
            {
                if (n >= results.Length) break;
                if (!box.enabled) continue;
                Vector3 c = box.transform.position + box.center;
                Vector3 half = box.size * 0.5f + new Vector3(grow, grow, grow);
                if (!Slab(ray, c - half, c + half, out float d) || d > maxDistance) continue;
                results[n++] = new RaycastHit { collider = box, distance = d };
            }
            return n;
        }

        /// <summary>Ray against an axis-aligned box; an origin inside the box hits at 0.</summary>
        private static bool Slab(Ray ray, Vector3 min, Vector3 max, out float dist)
        {
            float tMin = 0f, tMax = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            dist = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            // Unity's raycasts, by contrast, do not report a collider the ray starts inside.
            dist = tMin;
            return true;
        }
    }
}
