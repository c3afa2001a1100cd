/*
 * Draws the mod's settings panel on top of ModPanelBase, which calls DrawTab with the chosen page
 * index on each GUI pass and stores the window scale through LoadScale and SaveScale. Every row is
 * immediate-mode: it is drawn with the current entry value, and the widget's result is compared
 * with that value and written straight into the ModConfig entry only if it differs. The colour
 * boxes on the Display page keep their own text per row, so a half-typed value that doesn't parse
 * survives between passes. The Colours page hands everything to one PanelColorPicker, which is
 * built on first use and kept.
 */
using BepInEx.Configuration;
using Prophecy.UI;
using UnityEngine;

namespace Prophecy
{
    /// <summary>
    /// 本模组的设置面板：功能、显示、通用、配色四页。
    /// 每个控件改动即写回对应的配置项（配置项自己落盘），所以改动立刻生效。
    /// </summary>
    internal sealed class ProphecyPanel : ModPanelBase
    {
        /// <summary>
        /// Handed to KeyBindRow along with the panel-key row; a bare object carries no data, so
        /// only its reference can mean anything there.
        /// </summary>
        private readonly object _keyToken = new object();

        // Per-row text of the five overlay colour boxes, and the entry value each box last synced
        // from; a half-typed string stays in the box until the entry changes elsewhere.
        private readonly string[] _colourText = new string[5];
        /// <summary>
        /// Both arrays are indexed by the slot numbers DrawDisplay passes to ColourRow, 0 to 4, so
        /// a sixth colour row needs larger arrays.
        /// </summary>
        private readonly string[] _colourSynced = new string[5];

        /// <summary>
        /// Built on the first draw of the colours page.
        /// </summary>
        private PanelColorPicker _picker;

        /// <summary>
        /// Evaluated on every read, so the title and tab labels follow a language change without
        /// rebuilding the panel.
        /// </summary>
        protected override string Title => L10n.T("信息覆盖层设置", "Overlay Settings");

        /// <summary>
        /// The label order must line up with the cases in DrawTab: position 3, Colours, is the one
        /// that draws the picker.
        /// </summary>
        protected override string[] TabLabels => new[]
        {
            L10n.T("功能", "Features"), L10n.T("显示", "Display"), L10n.T("通用", "General"), L10n.T("配色", "Colours"),
        };

        protected override string Loc(string chinese, string english) => L10n.T(chinese, english);

        protected override float LoadScale() => ModConfig.SafePanelScale();

        protected override void SaveScale(float value)
        {
            ModConfig.PanelScale.Value = value;
            ModConfig.Save();
        }

        protected override void DrawTab(int index)
        {
            // An index outside 0 to 3 draws an empty page.
            switch (index)
            {
                case 0: DrawFeatures(); break;
                case 1: DrawDisplay(); break;
                case 2: DrawGeneral(); break;
                case 3: DrawColours(); break;
            }
        }

        // ----- 功能 -----

        private static void DrawFeatures()
        {
            PanelWidgets.BeginCard(L10n.T("功能开关", "Features"));
            ToggleEntry(ModConfig.Enabled_BigGhostTracker, "大幽灵追踪器", "Big ghost tracker",
                "Big ghost spawn countdown and target player on the swamp map");
            ToggleEntry(ModConfig.Enabled_TornadoTracker, "龙卷风追踪器", "Tornado tracker",
                "Tornado spawn countdown on the mesa map");
            ToggleEntry(ModConfig.Enabled_BridgeCapacity, "木桥承载显示", "Bridge capacity",
                "Players a wooden bridge holds, when the crosshair is on it");
            ToggleEntry(ModConfig.Enabled_SnowStormTimer, "雪山风暴倒计时", "Snow storm timer",
                "Countdown to the storm starting/ending on the snow map");
            ToggleEntry(ModConfig.Enabled_FungusWindTimer, "森蕈风倒计时", "Fungus wind timer",
                "Countdown to the gale starting/ending on the fungus map");
            ToggleEntry(ModConfig.Enabled_RainTimer, "雨林下雨计时", "Rain timer",
                "Countdown to the rain starting/ending on the jungle map");
            PanelWidgets.EndCard();
        }

        // ----- 显示 -----

        private void DrawDisplay()
        {
            PanelWidgets.BeginCard(L10n.T("显示设置", "Display"));
            // Text sizes keep fractions because whole is false, and they are shown with up to two
            // decimals, for example 14.25.
            SliderEntry(ModConfig.TextSize_World, L10n.T("世界文字大小", "World text size"), 10f, 48f, false);
            SliderEntry(ModConfig.TextSize_UI, L10n.T("UI 文字大小", "UI text size"), 10f, 40f, false);
            ToggleEntry(ModConfig.ShowBackground, "显示背景", "Show background",
                "Draws a translucent background behind the text");
            // The upper limits are read from the screen on every draw, so the range follows the
            // current resolution, and positions are rounded to whole pixels.
            SliderEntry(ModConfig.UI_PosX, L10n.T("倒计时横向位置", "Timer X (px)"), 0f, Screen.width, true);
            SliderEntry(ModConfig.UI_PosY, L10n.T("倒计时纵向位置", "Timer Y (px)"), 0f, Screen.height, true);
            PanelWidgets.EndCard();

            PanelWidgets.BeginCard(L10n.T("文字颜色", "Text colours"));
            ColourRow(0, ModConfig.Color_BigGhost_Str, "大幽灵追踪颜色", "Big ghost");
            ColourRow(1, ModConfig.Color_Tornado_Str, "龙卷风追踪颜色", "Tornado");
            ColourRow(2, ModConfig.Color_Bridge_Str, "木桥承载颜色", "Bridge capacity");
            ColourRow(3, ModConfig.Color_StormWind_Str, "风暴/狂风颜色", "Storm / wind");
            ColourRow(4, ModConfig.Color_Rain_Str, "雨林下雨颜色", "Rain");
            PanelWidgets.Hint(L10n.T("格式 #RRGGBB，例如 #FF8000；填错的不会保存。",
                "Format #RRGGBB, e.g. #FF8000; invalid input is not saved."));
            PanelWidgets.EndCard();
        }

        private void ColourRow(int slot, ConfigEntry<string> entry, string chinese, string english)
        {
            // Resync only when the entry changed since the last sync (e.g. the file was edited).
            if (_colourSynced[slot] != entry.Value) { _colourSynced[slot] = entry.Value; _colourText[slot] = entry.Value; }
            GUILayout.BeginHorizontal();
            PanelWidgets.Caption(L10n.T(chinese, english), 118f);
            string typed = PanelWidgets.TextBox(_colourText[slot], 88f);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // If the box is unchanged, nothing is parsed or stored. Text that ParseColor rejects
            // stays in the box and leaves the entry alone, because _colourSynced still equals the
            // entry. Text it accepts is written to the entry, and the next pass resyncs to that
            // same string, so the box doesn't jump.
            if (typed == _colourText[slot]) return;
            _colourText[slot] = typed;
            // Parsed colours always have alpha 1, so a clear result means the text did not parse.
            if (ModConfig.ParseColor(typed, Color.clear).a > 0f) entry.Value = typed;
        }

        // ----- 通用 -----

        private void DrawGeneral()
        {
            PanelWidgets.BeginCard(L10n.T("通用", "General"));
            GUILayout.BeginHorizontal();
            PanelWidgets.Caption(L10n.T("界面语言", "Language"), 132f);
            // The index is cast to and from LangMode, so chip i must be the LangMode whose value
            // is i, in the order Auto, Chinese, English.
            int lang = PanelWidgets.ChipRow(new[] { L10n.T("自动", "Auto"), "中文", "English" }, (int)ModConfig.Language.Value);
            GUILayout.EndHorizontal();
            // A negative return is never written, so the language stays as it was.
            if (lang >= 0) ModConfig.Language.Value = (LangMode)lang;

            // PanelHost reads PanelKey every frame, so a new key works at once.
            KeyBindRow(L10n.T("面板按键", "Panel key"), ModConfig.PanelKey.Value,
                k => ModConfig.PanelKey.Value = k, _keyToken,
                L10n.T("打开/关闭本面板的按键。", "Opens and closes this panel."));
            PanelWidgets.EndCard();
        }

        // ----- 配色 -----

        private void DrawColours()
        {
            // Built once per panel and kept, so the items aren't rebuilt each frame; they still
            // read and write the entries live through their delegates.
            if (_picker == null) _picker = BuildPicker();
            // The picker draws its own cards.
            _picker.Draw();
        }

        private PanelColorPicker BuildPicker()
        {
            var items = new[]
            {
                Item(ModConfig.ColorWindowBg, ModConfig.DefWindowBg, "窗口背景色", "Window background", "Base colour of the panel window."),
                Item(ModConfig.ColorTitleBar, ModConfig.DefTitleBar, "标题栏背景色", "Title bar", "Background of the title bar."),
                Item(ModConfig.ColorNavBg, ModConfig.DefNavBg, "导航栏背景色", "Tab bar", "Background of the tab bar on the left."),
                Item(ModConfig.ColorCardBg, ModConfig.DefCardBg, "卡片背景色", "Card background", "Background of content cards."),
                Item(ModConfig.ColorCardEdge, ModConfig.DefCardEdge, "卡片描边色", "Card edge", "Outline of cards and divider lines."),
                Item(ModConfig.ColorButtonBg, ModConfig.DefButtonBg, "按钮背景色", "Button", "Normal buttons; hover and press brighten it."),
                Item(ModConfig.ColorFieldBg, ModConfig.DefFieldBg, "输入框背景色", "Field", "Text boxes and slider tracks."),
                Item(ModConfig.ColorAccent, ModConfig.DefAccent, "强调色", "Accent", "Values, selected items, tab highlight, slider thumb."),
                Item(ModConfig.ColorTextMain, ModConfig.DefTextMain, "主文字色", "Main text", "Titles, card titles and buttons."),
                Item(ModConfig.ColorTextSub, ModConfig.DefTextSub, "正文文字色", "Body text", "Descriptions and form labels."),
                Item(ModConfig.ColorTextHint, ModConfig.DefTextHint, "小字文字色", "Hint text", "Footnotes and small hints."),
                Item(ModConfig.ColorOk, ModConfig.DefOk, "正常状态色", "OK", "Normal states such as \"on\"."),
                Item(ModConfig.ColorWarn, ModConfig.DefWarn, "警告状态色", "Warning", "Things that need attention."),
                Item(ModConfig.ColorBad, ModConfig.DefBad, "错误状态色", "Error", "Errors and dangerous actions."),
            };
            // The colours are fetched through lambdas, so each call reads PanelTheme as it stands
            // then, not as it was when the picker was built.
            var contrast = new[]
            {
                new PanelContrastPair { Name = "正文", NameEn = "Body text", Fore = () => PanelTheme.TxtSub, Back = () => PanelTheme.ColCard, Recommend = 4.5f },
                new PanelContrastPair { Name = "小字", NameEn = "Hint text", Fore = () => PanelTheme.TxtWeak, Back = () => PanelTheme.ColCard, Recommend = 7f },
            };
            // L10n.T goes in as the picker's translator and ModConfig.Save as its save action, and
            // the message callback forwards to this panel's Toast.
            return new PanelColorPicker(items, null, contrast, L10n.T, ModConfig.Save, msg => Toast(msg));
        }

        private static PanelColorItem Item(ConfigEntry<string> entry, string fallback, string name, string nameEn, string noteEn)
        {
            return new PanelColorItem
            {
                Name = name, NameEn = nameEn, Note = entry.Description.Description, NoteEn = noteEn,
                Fallback = fallback, Read = () => entry.Value, Write = v => entry.Value = v,
            };
        }

        // ----- 行构件 -----

        private static void ToggleEntry(ConfigEntry<bool> entry, string chinese, string english, string hintEn)
        {
            // The Chinese hint is the entry's own description, so the text in the config file
            // doubles as the Chinese hint; the English hint is passed in.
            bool v = PanelWidgets.ToggleRow(entry.Value, L10n.T(chinese, english), L10n.T(entry.Description.Description, hintEn));
            // Writing only on change skips the entry's setter on passes where nothing was clicked.
            if (v != entry.Value) entry.Value = v;
        }

        private static void SliderEntry(ConfigEntry<float> entry, string label, float min, float max, bool whole)
        {
            float v = PanelWidgets.SliderRow(label, entry.Value, min, max, whole ? "0" : "0.##");
            // An untouched slider returns the value it was given, so nothing is written.
            if (v == entry.Value) return;
            // Whole-number sliders are rounded after the move: 123.6 becomes 124, and if the entry
            // already holds 124, the second check writes nothing.
            if (whole) v = Mathf.Round(v);
            if (v != entry.Value) entry.Value = v;
        }
    }
}
