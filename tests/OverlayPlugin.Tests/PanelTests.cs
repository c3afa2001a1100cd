/*
 * Drives the settings panel as a player would. Press queues one key and runs a frame, Click
 * presses a control found by its text, and Host.Slide and Host.TypeInto set the control at an
 * index. Game.Panel holds the texts the panel draws and is empty when the panel is closed. Each
 * test then checks the panel text, the overlay lines from Game.Line and Game.Lines, and
 * game.ConfigText, which must hold every change as soon as it is made.
 */
using System.Linq;
using Prophecy;
using Prophecy.UI;
using StandIn;
using UnityEngine;
using Xunit;

namespace OverlayPlugin.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// One frame is enough because Input.GetKeyDown reports the key only during the frame its
        /// event is queued for.
        /// </summary>
        private static void Press(KeyCode key) { Host.PressKey(key); Host.Frame(); }

        /// <summary>Clicks, then runs a second frame so the screen shows the result.</summary>
        private static void Click(string text) { Host.Click(text); Host.Frame(); Host.Frame(); }

        [Fact]
        public void Panel_key_opens_and_closes_the_panel_and_the_cursor_follows()
        {
            using (new Game())
            {
                // The cursor is hidden first, so the test can see the panel show it and then
                // restore it.
                Cursor.visible = false;
                Press(KeyCode.F2);
                Assert.Contains("Overlay Settings", Game.Panel);
                Assert.True(Cursor.visible);
                Press(KeyCode.F2);
                Assert.Empty(Game.Panel);
                Assert.False(Cursor.visible);

                Press(KeyCode.F2);
                // The × button closes the panel and hides the cursor just as the key does.
                Click("×");
                Assert.Empty(Game.Panel);
                Assert.False(Cursor.visible);
            }
        }

        [Fact]
        public void A_switch_or_a_display_setting_changes_the_overlay_at_once_and_is_saved()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Alpine).Zone(false, 42f, 1);
                Game.Add<Peak.GhostBallSpawner>("GhostBallSpawner");
                Game.Run();
                Assert.Equal(2, Game.Lines.Count);

                Press(KeyCode.F2);
                // Turning the ghost switch off removes its line at once, leaving only the snow
                // storm line.
                Click("Big ghost tracker");
                Assert.Equal(new[] { "Snow Storm: starts in 42.0s" }, Game.Lines);
                Assert.Contains("大幽灵追踪器 = false", game.ConfigText);

                Click("Display");
                // Slider 2 on the Display tab is set to 400.4, which is shown and saved as the
                // whole number 400.
                Host.Slide(2, 400.4f);
                Host.Frame();
                Host.Frame();
                // Single works because the ghost line is still switched off.
                Assert.Equal(400f, Game.Overlay.Single().Rect.Value.x);
                Assert.Contains("倒计时文字横向位置 = 400", game.ConfigText);
            }
        }

        [Fact]
        public void Language_switches_panel_and_overlay_texts_at_once()
        {
            using (var game = new Game())
            {
                game.Map(Biome.BiomeType.Alpine).Zone(false, 42f, 1);
                Press(KeyCode.F2);
                Click("General");
                Click("中文");
                // 0.6 s lets the overlay redraw in the new language, and the Chinese snow storm
                // line is found by 风暴.
                Game.Run(0.6f);
                Assert.Contains("功能", Game.Panel);
                Assert.Equal("风暴: 42.0s 后刮起", Game.Line("风暴"));
                Assert.Contains("界面语言 = Zh", game.ConfigText);
                Click("功能");
                // The Features tab descriptions follow the language too, and the English run below
                // checks that the Chinese text is gone.
                Assert.Contains("雾沼地图显示大幽灵生成倒计时与目标玩家", Game.Panel);

                Click("通用");
                Click("English");
                Game.Run(0.6f);
                Assert.Contains("Features", Game.Panel);
                Assert.Equal("Snow Storm: starts in 42.0s", Game.Line("Snow Storm"));
                Click("Features");
                Assert.Contains("Big ghost spawn countdown and target player on the swamp map", Game.Panel);
                Assert.DoesNotContain("雾沼地图显示大幽灵生成倒计时与目标玩家", Game.Panel);
                Click("General");

                // Auto follows the system language when the culture gives no name.
                Application.systemLanguage = SystemLanguage.ChineseSimplified;
                Click("Auto");
                Game.Run(0.6f);
                Assert.Contains("功能", Game.Panel);
                Assert.Equal("风暴: 42.0s 后刮起", Game.Line("风暴"));
                // With Auto still chosen, changing the system language back switches the panel on
                // the very next frame.
                Application.systemLanguage = SystemLanguage.English;
                Host.Frame();
                Assert.Contains("Features", Game.Panel);
            }
        }

        [Fact]
        public void The_panel_key_can_be_rebound_cancelled_and_cleared()
        {
            using (var game = new Game())
            {
                Press(KeyCode.F2);
                Click("General");
                // The key button is labelled with the current key, F2, and clicking it makes the
                // panel wait for the next key.
                Click("F2");
                Assert.Contains("Press any key...", Game.Panel);
                Press(KeyCode.F5);
                Assert.Contains("面板按键 = F5", game.ConfigText);
                // F2 is no longer the panel key, so the open panel stays open. F5 then closes it
                // and opens it again.
                Press(KeyCode.F2);
                Assert.NotEmpty(Game.Panel);
                Press(KeyCode.F5);
                Assert.Empty(Game.Panel);
                Press(KeyCode.F5);

                Click("F5");
                // Escape cancels the capture and keeps F5, and the extra frame lets the message
                // show.
                Press(KeyCode.Escape);
                Host.Frame();
                Assert.Contains("Key binding cancelled.", Game.Panel);
                Assert.Contains("F5", Game.Panel);

                Click("Clear");
                Assert.Contains("Not bound", Game.Panel);
                Assert.Contains("面板按键 = None", game.ConfigText);
                // With no key bound, F5 no longer closes the open panel.
                Press(KeyCode.F5);
                Assert.NotEmpty(Game.Panel);
            }
        }

        [Fact]
        public void Zoom_steps_resets_clamps_and_is_saved()
        {
            using (var game = new Game())
            {
                Press(KeyCode.F2);
                // Zoom moves in steps of 0.1 from 1, so one ＋ gives 1.1 and two － give 0.9.
                Click("＋");
                Assert.Contains("1.1x", Game.Panel);
                Assert.Contains("面板缩放 = 1.1", game.ConfigText);
                Click("－");
                Click("－");
                Assert.Contains("0.9x", Game.Panel);
                Click("Reset");
                Assert.Contains("面板缩放 = 1", game.ConfigText);
                // Twenty steps up would reach 3.0 but stop at 2.5, and twenty-five steps down
                // would pass 0 but stop at 0.6.
                for (int i = 0; i < 20; i++) Click("＋");
                Assert.Contains("2.5x", Game.Panel);
                for (int i = 0; i < 25; i++) Click("－");
                Assert.Contains("0.6x", Game.Panel);
                Assert.Contains("面板缩放 = 0.6", game.ConfigText);
            }
        }

        [Fact]
        public void Panel_colours_follow_typed_hex_ignore_malformed_and_restore_defaults()
        {
            using (var game = new Game())
            {
                Press(KeyCode.F2);
                Click("Colours");
                // Field 0 sets the window background. Hex 10, 20 and 30 are 16, 32 and 48, and the
                // theme keeps its own alpha.
                Host.TypeInto(0, "#102030");
                Host.Frame();
                Host.Frame();
                Assert.Equal("#102030", ModConfig.ColorWindowBg.Value);
                Assert.Contains("窗口背景色 = #102030", game.ConfigText);
                Assert.Equal(new Color(16 / 255f, 32 / 255f, 48 / 255f, PanelTheme.AlphaWindow), PanelTheme.ColWindow);

                // Five hex digits are rejected: the saved value stays, and the panel shows the
                // expected form.
                Host.TypeInto(0, "#12345");
                Host.Frame();
                Assert.Equal("#102030", ModConfig.ColorWindowBg.Value);
                Assert.Contains("Expected #RRGGBB such as #1E222A; this input is ignored.", Game.Panel);

                // A second field is changed too, so Defaults must restore more than one colour.
                Host.TypeInto(10, "#FFFFFF");
                Host.Frame();
                Click("Defaults");
                Assert.Equal(ModConfig.DefWindowBg, ModConfig.ColorWindowBg.Value);
                Assert.Equal(ModConfig.DefTextHint, ModConfig.ColorTextHint.Value);
                // 0x15171C is the window default, the same #15171C the config starts with.
                Assert.Equal(PanelTheme.Hex(0x15171C, PanelTheme.AlphaWindow), PanelTheme.ColWindow);
                Assert.Contains("Default colours restored.", Game.Panel);

                int body = Game.Panel.LastIndexOf("Body text"), hint = Game.Panel.LastIndexOf("Hint text");
                // The text right after each label is a contrast ratio with one decimal, against
                // 4.5 for body text and 7 for hints.
                Assert.Matches(@"^\d+\.\d:1 \(aim 4\.5\+\)$", Game.Panel[body + 1]);
                Assert.Matches(@"^\d+\.\d:1 \(aim 7\+\)$", Game.Panel[hint + 1]);
            }
        }

        [Fact]
        public void Unloading_the_plugin_closes_the_panel_and_gives_the_cursor_back()
        {
            using (new Game())
            {
                Cursor.visible = false;
                Press(KeyCode.F2);
                Assert.True(Cursor.visible);
                // Quitting closes the open panel and hides the cursor again, as it was before the
                // panel opened.
                Host.Quit();
                Assert.False(Cursor.visible);
            }
        }
    }
}
