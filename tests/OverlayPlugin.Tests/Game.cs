using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using Prophecy;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plugin and the stand-in host are static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OverlayPlugin.Tests
{
    /// <summary>
    /// The plugin loaded as the loader does (the [BepInPlugin] class on a new GameObject) with its
    /// own config folder, the local character and main camera, and one frame run on no map, so the
    /// map a test builds is a map change for the overlay.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "overlay-tests", Guid.NewGuid().ToString("N"));
        public readonly Character Player;
        public readonly Camera Camera;
        public GameObject Segment;

        public Game(bool master = true)
        {
            Host.Reset();
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            PhotonNetwork.IsMasterClient = master;
            Paths.ConfigPath = _dir;
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            manager.AddComponent(typeof(Plugin).Assembly.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null));

            Player = new GameObject("Climber").AddComponent<Character>();
            Player.transform.position = new Vector3(0f, 1f, 0f);
            Character.localCharacter = Player;
            Camera = new GameObject("MainCamera") { tag = "MainCamera" }.AddComponent<Camera>();
            Camera.transform.position = new Vector3(0f, 1.6f, 0f);
            Host.Frame();
        }

        public string ConfigFile => Path.Combine(_dir, "com.peak.prophecy.cfg");
        public string ConfigText => File.ReadAllText(ConfigFile);
        public static List<string> Log => BepInEx.Logging.Logger.Lines;

        /// <summary>A map segment of this biome, current in the MapHandler.</summary>
        public Game Map(Biome.BiomeType biome)
        {
            Segment = new GameObject("Segment");
            Segment.AddComponent<Biome>().biomeType = biome;
            new GameObject("MapHandler").AddComponent<MapHandler>().currentSegment =
                new MapHandler.MapSegment { segmentParent = Segment, _biome = biome };
            return this;
        }

        /// <summary>A wind zone under the segment (or at a position, outside it) with a visual of each kind given.</summary>
        public WindChillZone Zone(bool active, float untilSwitch, params int[] kinds) => Zone(Segment.transform, Vector3.zero, active, untilSwitch, kinds);

        public WindChillZone Zone(Transform parent, Vector3 position, bool active, float untilSwitch, params int[] kinds)
        {
            var go = new GameObject("Zone");
            go.transform.parent = parent;
            go.transform.position = position;
            WindChillZone zone = go.AddComponent<WindChillZone>();
            zone.windActive = active;
            zone.untilSwitch = untilSwitch;
            foreach (int kind in kinds) Visual(zone, kind, true);
            return zone;
        }

        public static StormVisual Visual(WindChillZone zone, int kind, bool active)
        {
            var go = new GameObject("Visual");
            go.transform.parent = zone.transform;
            go.SetActive(active);
            StormVisual visual = go.AddComponent<StormVisual>();
            visual.stormType = kind;
            return visual;
        }

        public static T Add<T>(string name, Vector3 position = default(Vector3)) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<T>();
        }

        public static void Run(float seconds = 1f) => Host.RunSeconds(seconds);

        /// <summary>The overlay's lines on the last frame (labels with a rect, outside any window).</summary>
        public static List<DrawnControl> Overlay =>
            Host.Drawn.Where(c => c.Kind == "Label" && c.Window < 0 && c.Rect.HasValue).ToList();

        public static List<string> Lines => Overlay.Select(c => c.Plain).ToList();

        /// <summary>The one overlay line holding the keyword, or null.</summary>
        public static string Line(string keyword) => Lines.SingleOrDefault(l => l.Contains(keyword));

        /// <summary>Texts drawn inside the panel's window on the last frame.</summary>
        public static List<string> Panel => Host.Drawn.Where(c => c.Window >= 0).Select(c => c.Plain.Trim()).ToList();

        public void Dispose()
        {
            Host.Quit();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }
}
