/*
 * Tests pin down the settings rules. Theme hex parses three-, six- or eight-digit forms, and
 * overlay colours take only six digits. Panel scale is clamped to 0.6–2.5, and the language
 * setting picks which of two format templates L10n.F fills.
 */
using Prophecy;
using Prophecy.UI;
using UnityEngine;
using Xunit;

namespace OverlayPlugin.Tests
{
    /// <summary>The rules the panel and the settings rest on.</summary>
    public class SettingRuleTests
    {
        [Theory]
        [InlineData("#f80", "#FF8800", 1f)]
        [InlineData("#1E222A", "#1E222A", 1f)]
        [InlineData("1e222a", "#1E222A", 1f)]
        [InlineData(" #FFC94D80 ", "#FFC94D", 128 / 255f)]
        [InlineData("##fff", null, 0f)]
        [InlineData("#1234", null, 0f)]
        [InlineData("#12345", null, 0f)]
        [InlineData("#GG0000", null, 0f)]
        [InlineData("#１２３４５６", null, 0f)]
        [InlineData("", null, 0f)]
        public void Theme_parses_short_long_and_alpha_hex_only(string text, string hex, float alpha)
        {
            bool ok = PanelTheme.TryParse(text, out Color c);
            Assert.Equal(hex != null, ok);
            if (!ok) return;
            Assert.Equal(hex, PanelTheme.ToHex(c));
            // Alpha is compared to three decimals because 128/255 has no exact float.
            Assert.Equal(alpha, c.a, 3);
        }

        [Theory]
        [InlineData("#00FF80", "00FF80")]
        [InlineData("00ff80", "00FF80")]
        [InlineData("#0F8", "FF0000")]
        [InlineData("#00FF80FF", "FF0000")]
        [InlineData("red", "FF0000")]
        [InlineData(null, "FF0000")]
        public void Overlay_colours_take_only_RRGGBB_with_or_without_hash(string text, string expected)
        {
            Assert.Equal(expected, ColorUtility.ToHtmlStringRGB(ModConfig.ParseColor(text, Color.red)));
        }

        [Fact]
        public void Panel_scale_is_clamped_and_language_picks_its_template()
        {
            // The settings are changed inside a Game scope that the using disposes at the end.
            using (new Game())
            {
                ModConfig.PanelScale.Value = 3f;
                Assert.Equal(2.5f, ModConfig.SafePanelScale());
                ModConfig.PanelScale.Value = 0.2f;
                Assert.Equal(0.6f, ModConfig.SafePanelScale());
                ModConfig.PanelScale.Value = 1.3f;
                Assert.Equal(1.3f, ModConfig.SafePanelScale());

                ModConfig.Language.Value = LangMode.Zh;
                // The same arguments fill whichever template the current language selects.
                Assert.Equal("木桥: 2/3", L10n.F("木桥: {0}/{1}", "Bridge: {0}/{1}", 2, 3));
                ModConfig.Language.Value = LangMode.En;
                Assert.Equal("Bridge: 2/3", L10n.F("木桥: {0}/{1}", "Bridge: {0}/{1}", 2, 3));
            }
        }
    }
}
