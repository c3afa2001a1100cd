// Stand-ins for the game's own types (and Zorro.Core's Singleton) that the plugin names or
// resolves by name. Not the game: plain components holding just the fields and members the plugin
// reads, with the types it casts to; no game logic. The host or a test fills them in.
using System.Collections.Generic;
using UnityEngine;

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake() => Instance = (T)this;
    }
}

public class CharacterData
{
    public bool isReaching;
}

public class Character : MonoBehaviour
{
    public static Character localCharacter;
    public CharacterData data = new CharacterData();
    public Vector3 Center => transform.position;
}

public class Biome : MonoBehaviour
{
    public enum BiomeType { Tropics, Roots, Alpine, Mesa }

    public BiomeType biomeType;
}

public class MapHandler : Zorro.Core.Singleton<MapHandler>
{
    public class MapSegment
    {
        public GameObject segmentParent;
        public Biome.BiomeType _biome;
    }

    public MapSegment currentSegment;

    public static MapSegment CurrentMapSegment => Instance != null ? Instance.currentSegment : null;

    public Biome.BiomeType GetCurrentBiome() => currentSegment != null ? currentSegment._biome : (Biome.BiomeType)(-1);
}

namespace Peak
{
    public class GhostBallSpawner : MonoBehaviour
    {
        public float currentSpawnTime;
        public float tick;
        public float timeBetweenSpawns;
        public GhostBall currentGhostBall;
    }

    public class GhostBall : MonoBehaviour
    {
        public Character target { get; set; }
    }
}

public class TornadoSpawner : MonoBehaviour
{
    public float untilNext;
}

public class Tornado : MonoBehaviour { }

public class BreakableBridge : MonoBehaviour
{
    public int holdsPeople;
    public int peopleOnBridge;
    public Dictionary<Character, float> peopleOnBridgeDict = new Dictionary<Character, float>();
    public bool isShaking;
    public bool isBreaking;
    public bool isFallen;
}

public class JungleVine : MonoBehaviour { }

public class WindChillZone : MonoBehaviour
{
    public bool windActive;
    public float untilSwitch;
    public bool localCharacterInsideBounds;
    public int disableIfSettingDisabled;
    public Bounds windZoneBounds;
}

public class StormVisual : MonoBehaviour
{
    /// <summary>0 rain, 1 snow, 2 wind.</summary>
    public int stormType;
}

public class Item : MonoBehaviour
{
    public float destroyTick;
    public int itemID;
    public Component mainRenderer;
}
