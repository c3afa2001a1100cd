/*
 * Tests the plugin's rules for when a wind zone's storm line appears, judged by the overlay lines
 * it draws. The rules cover which kind a zone counts as, whether a zone outside the current
 * segment belongs to it, and whether two weather lines drawn in the same frame stay separate. Each
 * case builds a fresh Game, adds a map and zones, runs frames, then looks for a line containing a
 * keyword.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace OverlayPlugin.Tests
{
    /// <summary>The rules the weather lines rest on: zone kind, zone ownership, keyword removal.</summary>
    public class OverlayRuleTests
    {
        // Kinds: 0 rain, 1 snow, 2 wind. Alpine shows snow, Roots wind, Tropics rain.
        [Theory]
        [InlineData(Biome.BiomeType.Alpine, 1900, new[] { 2 }, new int[0], true)]   // the setting decides before any visual
        [InlineData(Biome.BiomeType.Roots, 1800, new[] { 1 }, new int[0], true)]
        [InlineData(Biome.BiomeType.Tropics, 1250, new[] { 1 }, new int[0], true)]
        [InlineData(Biome.BiomeType.Alpine, 7, new[] { 1 }, new int[0], true)]      // an unknown setting falls through
        [InlineData(Biome.BiomeType.Alpine, 0, new[] { 2, 1 }, new int[0], true)]   // snow over wind
        [InlineData(Biome.BiomeType.Roots, 0, new[] { 2, 1 }, new int[0], false)]
        [InlineData(Biome.BiomeType.Roots, 0, new[] { 0, 2 }, new int[0], true)]    // wind over rain
        [InlineData(Biome.BiomeType.Tropics, 0, new[] { 0, 2 }, new int[0], false)]
        [InlineData(Biome.BiomeType.Alpine, 0, new[] { 2 }, new[] { 1 }, false)]    // inactive visuals only without active ones
        [InlineData(Biome.BiomeType.Alpine, 0, new int[0], new[] { 1 }, true)]
        public void Zone_kind_comes_from_the_setting_then_the_visuals(Biome.BiomeType biome, int setting, int[] active, int[] inactive, bool shown)
        {
            // Disposing the Game quits the host and deletes its config folder, so no case shares a
            // scene or settings with another.
            using (var game = new Game())
            {
                // The zone sits under the segment with wind off and 12 s until switch, and it gets
                // one active visual for each kind in active.
                WindChillZone zone = game.Map(biome).Zone(false, 12f, active);
                zone.disableIfSettingDisabled = setting;
                // Inactive visuals are children whose GameObject is disabled.
                foreach (int kind in inactive) Game.Visual(zone, kind, false);
                Game.Run();
                // Alpine looks for "Snow Storm", Roots for "Fungus Wind", and any other biome
                // (here only Tropics) for "Rain".
                string keyword = biome == Biome.BiomeType.Alpine ? "Snow Storm" : biome == Biome.BiomeType.Roots ? "Fungus Wind" : "Rain";
                // Game.Line uses SingleOrDefault, so two matching lines throw instead of counting
                // as shown.
                Assert.Equal(shown, Game.Line(keyword) != null);
            }
        }

        [Theory]
        [InlineData("inside bounds", true)]
        [InlineData("under an Alpine biome", true)]
        [InlineData("under a Mesa biome", false)]
        [InlineData("bounds 80 m away", true)]
        [InlineData("origin 250 m away", true)]
        [InlineData("origin 350 m away", false)]
        public void A_zone_outside_the_segment_needs_another_proof_of_ownership(string where, bool shown)
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Alpine);
                // A null parent leaves the zone at the scene root, outside the segment.
                Transform parent = null;
                if (where.StartsWith("under"))
                {
                    Biome biome = Game.Add<Biome>("OtherBiome");
                    biome.biomeType = where.Contains("Alpine") ? Biome.BiomeType.Alpine : Biome.BiomeType.Mesa;
                    parent = biome.transform;
                }
                // Cases that name no distance put the origin 1000 m out. For "bounds 80 m away",
                // bounds centred at x 180 with width 200 span x 80 to 280, so the nearest edge is
                // 80 m from the player at x 0.
                float distance = where.Contains("250") ? 250f : where.Contains("350") ? 350f : 1000f;
                WindChillZone zone = game.Zone(parent, new Vector3(distance, 0f, 0f), false, 12f, 1);
                zone.localCharacterInsideBounds = where == "inside bounds";
                if (where.StartsWith("bounds"))
                    zone.windZoneBounds = new Bounds(new Vector3(180f, 1f, 0f), new Vector3(200f, 10f, 10f));
                Game.Run();
                Assert.Equal(shown, Game.Line("Snow Storm") != null);
            }
        }

        [Fact]
        public void Keyword_removal_keeps_the_storm_and_fungus_wind_lines_apart()
        {
            // On an unknown map both gates let their collector run, so both lines are drawn in one
            // frame; each must survive the other's removal and never pile up.
            using (var game = new Game())
            {
                // No map is built here, and both zones sit at the scene root.
                game.Zone(null, Vector3.zero, false, 42f, 1);
                game.Zone(null, Vector3.zero, true, 8f, 2);
                Game.Run(2f);
                Assert.Equal(new[] { "Snow Storm: starts in 42.0s", "Fungus Wind ends in 8.0s" }, Game.Lines);
                // Two distinct y values show that each line has its own row.
                Assert.Equal(2, Game.Overlay.Select(c => c.Rect.Value.y).Distinct().Count());
            }
        }
    }
}
