/*
 * Builds small scenes in a Game, with spawners, zones and bridges in a chosen biome, then runs
 * them and reads the overlay back through Game.Line, which gives the drawn line holding a keyword
 * or null when none is drawn. A default Game plays as host and reads the spawners' own timers.
 * With master: false it plays as a guest, which only sees objects come and go and so reports
 * elapsed times. Game.Run with a number lets that much time pass, so the expected seconds follow
 * from the arguments. ModConfig values set before a run change the drawn colours, positions and
 * backgrounds.
 */
using System.Linq;
using Peak;
using Photon.Pun;
using Prophecy;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace OverlayPlugin.Tests
{
    public class OverlayTests
    {
        [Fact]
        public void Big_ghost_host_shows_the_countdown_then_the_chased_player()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Roots);
                GhostBallSpawner spawner = Game.Add<GhostBallSpawner>("GhostBallSpawner");
                spawner.currentSpawnTime = 30f;
                spawner.tick = 17.5f;
                Game.Run();
                // 12.5 is the spawn time less the elapsed tick: 30 - 17.5.
                Assert.Equal("Big Ghost: spawns in 12.5s", Game.Line("Big Ghost"));

                GhostBall ghost = Game.Add<GhostBall>("GhostBall");
                ghost.target = game.Player;
                spawner.currentGhostBall = ghost;
                Game.Run();
                // Once the spawner holds a live ghost, the countdown gives way to the target's
                // name, here the player Climber.
                Assert.Equal("Big Ghost: chasing Climber", Game.Line("Big Ghost"));

                // A destroyed ghost is gone by Unity's null rule; an overdue countdown shows 0.
                Object.Destroy(ghost.gameObject);
                // Tick 31 passes the 30 s spawn time, so 30 - 31 = -1 is shown as 0.0s.
                spawner.tick = 31f;
                Game.Run();
                Assert.Equal("Big Ghost: spawns in 0.0s", Game.Line("Big Ghost"));

                // No spawner left: the line goes at the next poll, not after the hold time.
                Object.Destroy(spawner.gameObject);
                // 0.4 s must cover at least one poll after the spawner is destroyed.
                Game.Run(0.4f);
                Assert.Null(Game.Line("Big Ghost"));
            }
        }

        [Fact]
        public void Big_ghost_guest_watches_ghosts_come_and_go()
        {
            using (var game = new Game(master: false))
            {
                game.Map(Biome.BiomeType.Roots);
                Game.Add<GhostBallSpawner>("GhostBallSpawner");
                Game.Run();
                // A guest sees the spawner but not its timer.
                Assert.Equal("Big Ghost: host counting", Game.Line("Big Ghost"));

                GhostBall ghost = Game.Add<GhostBall>("GhostBall");
                Game.Run(0.35f);
                // After 0.35 s the ghost shows 0 whole seconds out, and with no target yet it
                // shows unknown.
                Assert.Equal("Big Ghost: out for 0s, chasing unknown", Game.Line("Big Ghost"));
                ghost.target = game.Player;
                Game.Run(3f);
                Assert.Equal("Big Ghost: out for 3s, chasing Climber", Game.Line("Big Ghost"));

                Object.Destroy(ghost.gameObject);
                Game.Run(2f);
                // 5s is not the 2 s since the ghost was destroyed. It fits the 0.35 + 3 + 2 = 5.35
                // s since the ghost appeared, in whole seconds.
                Assert.Equal("Big Ghost: 5s since last", Game.Line("Big Ghost"));
            }
        }

        [Fact]
        public void Tornado_host_reads_the_nearest_spawner_only_on_Mesa()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Mesa);
                Game.Add<TornadoSpawner>("Far", new Vector3(100f, 0f, 0f)).untilNext = 5f;
                TornadoSpawner near = Game.Add<TornadoSpawner>("Near", new Vector3(10f, 0f, 0f));
                near.untilNext = 40f;
                Game.Run();
                // Far's 5 s would be sooner, so seeing 40.0s shows that the nearer spawner is
                // read, not the one with less time left.
                Assert.Equal("Tornado: spawns in 40.0s", Game.Line("Tornado"));

                MapHandler.CurrentMapSegment._biome = Biome.BiomeType.Alpine;
                // Moving off Mesa must drop the line within 0.3 s, even though both spawners
                // remain.
                Game.Run(0.3f);
                Assert.Null(Game.Line("Tornado"));
            }
        }

        [Fact]
        public void Tornado_guest_shows_active_then_time_since_last()
        {
            using (var game = new Game(master: false))
            {
                game.Map(Biome.BiomeType.Mesa);
                Game.Run();
                Assert.Equal("Tornado: host counting", Game.Line("Tornado"));
                Tornado tornado = Game.Add<Tornado>("Tornado");
                Game.Run(4f);
                // The guest times the tornado from its appearance: 4 s.
                Assert.Equal("Tornado: active (4s)", Game.Line("Tornado"));
                Object.Destroy(tornado.gameObject);
                Game.Run(3f);
                // 7s fits the 4 s the tornado was active plus the 3 s since it was destroyed, so
                // this count also runs from its appearance.
                Assert.Equal("Tornado: 7s since last (next in 30-300s)", Game.Line("Tornado"));
            }
        }

        /// <summary>
        /// Columns are people on the bridge, capacity, shaking, fallen, whether the local
        /// PhotonView owns it, and the expected line. With 1 of 3 on the bridge, 3 - 1 = 2 more can
        /// step on. Shaking and fallen replace the count, and a bridge not owned locally shows only
        /// its capacity.
        /// </summary>
        [Theory]
        [InlineData(1, 3, false, false, true, "Bridge: 1/3 (2 more)")]
        [InlineData(3, 3, false, false, true, "Bridge: 3/3 (full, next breaks)")]
        [InlineData(2, 3, true, false, true, "Bridge: 2/3 (⚠ breaking)")]
        [InlineData(2, 3, false, true, true, "Bridge: collapsed")]
        [InlineData(2, 4, false, false, false, "Bridge capacity: 4")]
        public void Bridge_underfoot_shows_its_load_while_reaching(int people, int capacity, bool shaking, bool fallen, bool mine, string expected)
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Alpine);
                BreakableBridge bridge = Bridge(Vector3.zero, capacity);
                bridge.peopleOnBridge = people;
                bridge.isShaking = shaking;
                bridge.isFallen = fallen;
                bridge.gameObject.AddComponent<PhotonView>().IsMine = mine;
                // Every row sets reaching, since the next test shows that the line needs it.
                game.Player.data.isReaching = true;
                Game.Run();
                Assert.Equal(expected, Game.Line("Bridge"));
            }
        }

        [Fact]
        public void Bridge_line_needs_reaching_and_falls_back_to_the_aimed_bridge()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Alpine);
                // This bridge is away from the origin, 10 units along z at height 1.6, unlike the
                // bridge at the origin in the theory above.
                Bridge(new Vector3(0f, 1.6f, 10f), 5);
                Game.Run();
                Assert.Null(Game.Line("Bridge"));
                game.Player.data.isReaching = true;
                Game.Run();
                // No one is on it, so all 5 places remain.
                Assert.Equal("Bridge: 0/5 (5 more)", Game.Line("Bridge"));
            }
        }

        private static BreakableBridge Bridge(Vector3 position, int capacity)
        {
            BreakableBridge bridge = Game.Add<BreakableBridge>("Bridge", position);
            bridge.holdsPeople = capacity;
            // Physics in this scene only ever hits BoxColliders, so the bridge needs one to be
            // found. This one is 2 wide, 0.2 high and 6 long.
            bridge.gameObject.AddComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 6f);
            return bridge;
        }

        [Theory]
        [InlineData(false, 42f, "Snow Storm: starts in 42.0s")]
        [InlineData(true, 18.5f, "Snow Storm ends in 18.5s")]
        public void Snow_storm_counts_down_on_Alpine(bool active, float untilSwitch, string expected)
        {
            using (var game = new Game())
            {
                // The last Zone argument picks the zone kind, and 1 is the kind read as the snow
                // storm. The active flag chooses between the start and end wording.
                game.Map(Biome.BiomeType.Alpine).Zone(active, untilSwitch, 1);
                Game.Run();
                Assert.Equal(expected, Game.Line("Snow Storm"));
            }
        }

        [Fact]
        public void Snow_storm_shows_nothing_on_Mesa_and_logs_one_diagnostic()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Mesa).Zone(false, 42f, 1);
                Game.Run(2f);
                Assert.Null(Game.Line("Snow Storm"));
                // Two seconds of polling on the wrong map still log the diagnostic only once.
                Assert.Single(Game.Log, l => l.Contains("雪风暴：当前地图判定为 Mesa"));
            }
        }

        [Theory]
        [InlineData(Biome.BiomeType.Roots, "Fungus Wind", "Fungus Wind: starts in 30.0s")]
        [InlineData(Biome.BiomeType.Tropics, "Rain", "Rain starts in 20.0s")]
        public void Fungus_wind_and_rain_read_their_own_zone_kind(Biome.BiomeType biome, string keyword, string expected)
        {
            using (var game = new Game())
            {
                game.Map(biome);
                // The three zones have different timers: kind 1 at 5 s, kind 0 at 20 s and kind 2
                // at 30 s. Roots reads kind 2 (30.0s), Tropics reads kind 0 (20.0s), and kind 1
                // shows nothing off Alpine.
                game.Zone(false, 5f, 1);
                game.Zone(false, 20f, 0);
                game.Zone(false, 30f, 2);
                Game.Run();
                Assert.Equal(expected, Game.Line(keyword));
                Assert.Null(Game.Line("Snow Storm"));
            }
        }

        [Fact]
        public void Display_settings_place_colour_and_back_the_column()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Alpine).Zone(false, 42f, 1);
                Game.Add<GhostBallSpawner>("GhostBallSpawner").currentSpawnTime = 9f;
                // Moves the column to 200, 300, and the second line lands 80 below, at 380.
                ModConfig.UI_PosX.Value = 200f;
                ModConfig.UI_PosY.Value = 300f;
                // A hex colour without # is accepted, while the malformed ghost colour falls back
                // to its default FF0000.
                ModConfig.Color_StormWind_Str.Value = "00FF00";
                ModConfig.Color_BigGhost_Str.Value = "not a colour";
                Game.Run();
                DrawnControl ghost = Game.Overlay.Single(c => c.Plain.Contains("Big Ghost"));
                DrawnControl snow = Game.Overlay.Single(c => c.Plain.Contains("Snow Storm"));
                Assert.Equal((200f, 300f), (ghost.Rect.Value.x, ghost.Rect.Value.y));
                Assert.Equal((200f, 380f), (snow.Rect.Value.x, snow.Rect.Value.y));
                Assert.Equal("00FF00", ColorUtility.ToHtmlStringRGB(snow.Color));
                Assert.Equal("FF0000", ColorUtility.ToHtmlStringRGB(ghost.Color));
                // One background texture is drawn per line, both at the column's x.
                Assert.Equal(2, Host.Controls("Texture").Count(t => t.Rect.Value.x == 200f));

                // Turning the background off removes the textures on the next frame but keeps both
                // lines.
                ModConfig.ShowBackground.Value = false;
                Host.Frame();
                Assert.Empty(Host.Controls("Texture"));
                Assert.Equal(2, Game.Lines.Count);
            }
        }

        [Fact]
        public void Leaving_the_map_leaves_no_overlay_line()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Alpine).Zone(false, 42f, 1);
                Game.Run();
                Assert.NotNull(Game.Line("Snow Storm"));
                // Unloading the scene and drawing one frame must clear every line.
                Host.UnloadScene();
                Host.Frame();
                Assert.Empty(Game.Lines);
            }
        }
    }
}
