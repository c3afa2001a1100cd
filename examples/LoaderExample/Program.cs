// The loader's part, and no more: loads the plugin as BepInEx does, builds a small stand-in scene
// for the biome named on the command line ("guest" as a second argument makes this client not the
// room's master), runs about two seconds of frames, presses the panel key and prints the screen.
// Usage: dotnet run --project examples/LoaderExample -- Alpine [guest]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

string biomeName = args.Length > 0 ? args[0] : "Alpine";
if (!Enum.TryParse(biomeName, true, out Biome.BiomeType biome))
{
    Console.WriteLine("Unknown biome " + biomeName + "; one of: " + string.Join(", ", Enum.GetNames(typeof(Biome.BiomeType))));
    return 1;
}
PhotonNetwork.IsMasterClient = !(args.Length > 1 && args[1] == "guest");
Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "overlay-example", "config");

// The loader: the class marked [BepInPlugin] in the plugin's assembly, on a new GameObject.
Assembly plugin = Assembly.Load("OverlayPlugin");
Type pluginType = plugin.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent(pluginType);

// The scene: one map segment of the biome, the local character on a bridge with the main camera.
var segment = new GameObject("Segment_" + biome);
segment.AddComponent<Biome>().biomeType = biome;
new GameObject("MapHandler").AddComponent<MapHandler>().currentSegment =
    new MapHandler.MapSegment { segmentParent = segment, _biome = biome };

var player = new GameObject("Climber");
Character character = player.AddComponent<Character>();
Character.localCharacter = character;
character.data.isReaching = true;
player.transform.position = new Vector3(0f, 1f, 0f);
var camera = new GameObject("MainCamera") { tag = "MainCamera" };
camera.AddComponent<Camera>();
camera.transform.parent = player.transform;
camera.transform.position = new Vector3(0f, 1.6f, 0f);
camera.transform.forward = new Vector3(0f, -0.3f, 1f).normalized;

var bridgeObject = new GameObject("RopeBridge");
bridgeObject.transform.parent = segment.transform;
bridgeObject.transform.position = new Vector3(0f, 0f, 3f);
BreakableBridge bridge = bridgeObject.AddComponent<BreakableBridge>();
bridge.holdsPeople = 3;
bridge.peopleOnBridge = 1;
bridgeObject.AddComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 10f);

// Zones: StormVisual.stormType 0 rain, 1 snow, 2 wind.
void Zone(string name, int kind, bool active, float untilSwitch)
{
    var zone = new GameObject(name);
    zone.transform.parent = segment.transform;
    WindChillZone wind = zone.AddComponent<WindChillZone>();
    wind.windActive = active;
    wind.untilSwitch = untilSwitch;
    var visual = new GameObject(name + "Visual");
    visual.transform.parent = zone.transform;
    visual.AddComponent<StormVisual>().stormType = kind;
}
Zone("SnowZone", 1, false, 42f);
Zone("WindZone", 2, true, 18f);
Zone("RainZone", 0, false, 65f);

var tornadoSpawner = new GameObject("TornadoSpawner").AddComponent<TornadoSpawner>();
tornadoSpawner.transform.position = new Vector3(40f, 0f, 40f);
tornadoSpawner.untilNext = 75f;
var ghostSpawner = new GameObject("GhostBallSpawner").AddComponent<Peak.GhostBallSpawner>();
ghostSpawner.currentSpawnTime = 1.5f;
ghostSpawner.timeBetweenSpawns = 1.5f;

// About two seconds of frames. The example plays the game's part too: the ghost spawner ticks, and
// its ghost comes out after 1.5 s to chase the local character.
for (int frame = 1; frame <= 40; frame++)
{
    ghostSpawner.tick += 0.05f;
    if (ghostSpawner.tick >= ghostSpawner.currentSpawnTime && ghostSpawner.currentGhostBall == null)
    {
        ghostSpawner.currentGhostBall = new GameObject("GhostBall").AddComponent<Peak.GhostBall>();
        ghostSpawner.currentGhostBall.target = character;
    }
    Host.Frame(0.05f);
    if (frame == 20) Console.WriteLine("---- screen at 1.0 s ----\n" + Host.ScreenText());
}

Host.PressKey(KeyCode.F2);
Host.Frame(0.05f);
Console.WriteLine("---- screen at 2.05 s, panel key pressed ----\n" + Host.ScreenText());
Host.Quit();
return Host.Errors.Count == 0 ? 0 : 1;
