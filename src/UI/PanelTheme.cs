/*
 * Keeps one shared palette of public Color fields and builds a fixed set of cached GUIStyle skins
 * from it, so IMGUI windows do not allocate styles every frame. Colors are written through
 * SetColor, usually from hex strings parsed by TryParse; DeriveTokens can then recompute hover,
 * pressed, danger and edge shades from a few base colors. EnsureBuilt is polled from drawing code
 * and rebuilds every style only when Invalidate was called, PaletteSync reports a change, or no
 * usable Window skin exists yet. Each rebuild destroys the previous set of rounded-corner textures
 * made by Nine before making new ones, and resolves the font once through ResolveFont.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prophecy.UI
{
    /// <summary>
    /// 面板皮肤：把散落在各窗体里的 Color / GUIStyle 集中到一处。
    ///
    /// 设计要点：
    /// ① 皮肤值（*Style）只在 EnsureBuilt 时建一次并缓存；直接摆在每帧 OnGUI 里
    ///    新建 GUIStyle 会持续分配托管对象。
    /// ② 配色改动通过 Invalidate / PaletteSync 视为样式失效并重建。
    /// ③ 中文字体：优先换成系统里装的中文字体，拿不到就沿用 Unity 内置字体。
    /// ④ 配色格式：填 #RRGGBB 或 #RRGGBBAA（# 可省略、大小写不限）；不合法则沿用当前颜色。
    /// </summary>
    internal static class PanelTheme
    {
        // ---------------- 可自定义配色 ----------------

        public static Color ColWindow = Hex(0x15171C, AlphaWindow);  // 面板底色
        /// <summary>
        /// Each color below is made by Hex from a 0xRRGGBB literal plus an alpha. Several of these
        /// are overwritten whenever DeriveTokens runs.
        /// </summary>
        public static Color ColWindowEdge = Hex(0x39404E, 1f);       // 面板描边
        public static Color ColTitleBar = Hex(0x21252E, 1f);         // 标题栏
        public static Color ColNavBg = Hex(0x1A1D24, AlphaNav);      // 左侧导航
        public static Color ColCard = Hex(0x1E222A, AlphaCard);      // 卡片底
        public static Color ColCardEdge = Hex(0x39404E, 1f);         // 卡片描边
        public static Color ColBtn = Hex(0x272C36, 1f);              // 按钮常态
        public static Color ColBtnHover = Hex(0x333A47, 1f);         // 按钮悬浮
        public static Color ColBtnActive = Hex(0x414A5A, 1f);        // 按钮按下
        public static Color ColBtnEdge = Hex(0x3D4453, 1f);          // 按钮描边
        public static Color ColPrimary = Hex(0xFFC94D, 1f);          // 主按钮底
        public static Color ColPrimaryHover = Hex(0xFFD877, 1f);
        public static Color ColDanger = Hex(0xA34444, 1f);           // 危险按钮底
        public static Color ColDangerHover = Hex(0xC25A5A, 1f);
        public static Color ColSelected = Hex(0x33405A, 1f);         // 选中（分组标签 / 单选芯片）
        public static Color ColSelectedEdge = Hex(0x6E8ABD, 1f);     // 选中描边
        public static Color ColField = Hex(0x101318, 1f);            // 文本框底
        public static Color ColFieldEdge = Hex(0x424A5B, 1f);        // 文本框描边

        /// <summary>
        /// Text colors are fully opaque and are not touched by DeriveTokens; TxtBad also seeds the
        /// two danger button fills there.
        /// </summary>
        public static Color TxtMain = Hex(0xE8EAEF, 1f);
        public static Color TxtSub = Hex(0xC3CAD6, 1f);
        public static Color TxtWeak = Hex(0xA6AFBE, 1f);
        public static Color TxtAccent = Hex(0xFFC94D, 1f);
        public static Color TxtOk = Hex(0x74D69A, 1f);
        public static Color TxtWarn = Hex(0xF2A65A, 1f);
        public static Color TxtBad = Hex(0xEB6B6B, 1f);

        // 面板各区域的默认不透明度。
        internal const float AlphaWindow = 0.97f;
        /// <summary>
        /// These are compile-time constants, so the static color initializers above can use them
        /// even though they are declared later.
        /// </summary>
        internal const float AlphaNav = 0.9f;
        internal const float AlphaCard = 0.92f;

        // ---------------- 字体 / 缓存状态 ----------------

        private static readonly string[] FontCandidates =
        {
            "Microsoft YaHei UI", "Microsoft YaHei", "微软雅黑", "Noto Sans SC", "Source Han Sans SC",
            "PingFang SC", "SimHei", "黑体", "SimSun", "宋体",
        };

        /// <summary>
        /// Holds the system font found by ResolveFont. It is kept across rebuilds and is not in
        /// Textures, so ReleaseTextures never destroys it.
        /// </summary>
        private static Font _cachedFont;
        private static bool _fontResolved;
        /// <summary>
        /// One white pixel used by FillRect. It is created lazily and is kept out of Textures, so
        /// it survives every skin rebuild.
        /// </summary>
        private static Texture2D _white;
        /// <summary>
        /// Starts true, so the first EnsureBuilt call always builds the styles.
        /// </summary>
        private static bool _dirty = true;
        /// <summary>
        /// Every texture made by Nine is registered here, so ReleaseTextures can destroy the full
        /// set from the previous build.
        /// </summary>
        private static readonly List<Texture2D> Textures = new List<Texture2D>();

        /// <summary>是否尝试使用系统字体。</summary>
        public static bool UseSystemFont { get; set; } = true;

        /// <summary>当前使用的字体名。</summary>
        public static string FontName { get; private set; } = "(Unity 内置)";

        /// <summary>日志输出。</summary>
        public static Action<string> Log { get; set; } = msg => { };

        /// <summary>
        /// Splits a packed 24-bit value into channels; for example, 0x336699 gives r = 0x33/255 =
        /// 0.2, g = 0.4 and b = 0.6. Bits above 24 are ignored.
        /// </summary>
        internal static Color Hex(int rgb, float a = 1f)
        {
            return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, a);
        }

        /// <summary>
        /// 解析 「#RRGGBB」/「#RRGGBBAA」（# 可省略、支持 3 位简写、大小写不限）。
        /// 设置页里正在半截输入时会经过非法中间态，解析失败就保持原色。
        /// </summary>
        public static bool TryParse(string hex, out Color color)
        {
            // Callers get default(Color) whenever false is returned, and SetColor discards it in
            // that case.
            color = default(Color);
            if (string.IsNullOrEmpty(hex)) return false;
            var s = hex.Trim();
            // Only one leading '#' is removed. "##fff" becomes "#fff", which has length 4 and is
            // rejected below.
            if (s.Length > 0 && s[0] == '#') s = s.Substring(1);
            if (s.Length == 3)
            {
                // Three-digit shorthand doubles each digit: "abc" becomes "aabbcc". A four-digit
                // form with alpha is not expanded and fails the length check.
                s = new string(new[] { s[0], s[0], s[1], s[1], s[2], s[2] });
            }
            // Only 6 or 8 digits can reach the byte parsing, so TryByte never reads past the end
            // of the string.
            if (s.Length != 6 && s.Length != 8) return false;

            int r, g, b;
            // For example, "FF8000" parses to r=255, g=128, b=0, and alpha stays 255 because there
            // is no fourth pair.
            if (!TryByte(s, 0, out r) || !TryByte(s, 2, out g) || !TryByte(s, 4, out b)) return false;
            var a = 255;
            // An invalid alpha pair rejects the whole string, even if the RGB part was valid.
            if (s.Length == 8 && !TryByte(s, 6, out a)) return false;
            color = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
            return true;
        }

        private static bool TryByte(string s, int start, out int value)
        {
            value = 0;
            // Reads two characters as one byte: "8C" gives hi=8, lo=12, so value = (8<<4)|12 =
            // 140.
            var hi = HexDigit(s[start]);
            var lo = HexDigit(s[start + 1]);
            if (hi < 0 || lo < 0) return false;
            value = (hi << 4) | lo;
            return true;
        }

        private static int HexDigit(char c)
        {
            // Accepts only ASCII hex digits in either case. Anything else returns -1, which makes
            // TryByte and then TryParse fail.
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        /// <summary>#RRGGBB（丢弃 alpha）。</summary>
        public static string ToHex(Color c)
        {
            // Each channel is clamped to 0..1 before scaling, so out-of-range values still give
            // two hex digits; r=0.2 becomes 51, written "33". Alpha is not written, so the result
            // goes back through TryParse as 6 digits.
            return "#"
                + Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255).ToString("X2")
                + Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255).ToString("X2")
                + Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255).ToString("X2");
        }

        /// <summary>WCAG 相对亮度（0 暗 → 1 亮）。用于判前景文字在底色上是否可读。</summary>
        public static float Luminance(Color c)
        {
            // Weights the linearized channels by how bright each one looks: pure white gives 1 and
            // pure black gives 0.
            return 0.2126f * Linear(c.r) + 0.7152f * Linear(c.g) + 0.0722f * Linear(c.b);
        }

        /// <summary>WCAG 对比度（1 ~ 21）。</summary>
        public static float Contrast(Color a, Color b)
        {
            var la = Luminance(a);
            var lb = Luminance(b);
            var hi = Mathf.Max(la, lb);
            var lo = Mathf.Min(la, lb);
            // The +0.05 keeps the ratio finite for black. White on black gives (1+0.05)/(0+0.05) =
            // 21, and any color against itself gives 1.
            return (hi + 0.05f) / (lo + 0.05f);
        }

        private static float Linear(float c)
        {
            // Undoes the sRGB gamma: small values are scaled linearly, larger ones follow the 2.4
            // power curve, so 1 maps to 1 and 0 maps to 0.
            return c <= 0.03928f ? c / 12.92f : Mathf.Pow((c + 0.055f) / 1.055f, 2.4f);
        }

        /// <summary>返回 true 表示配色已变、需要重建皮肤。</summary>
        public static Func<bool> PaletteSync { get; set; }

        /// <summary>标记皮肤失效，下次 EnsureBuilt 时重建。</summary>
        public static void Invalidate()
        {
            // Only sets the flag; nothing is rebuilt until the next EnsureBuilt call.
            _dirty = true;
        }

        /// <summary>
        /// 写入一个色柄；格式不合法时保持原色返回 false（设置页输入框正在半截时
        /// 会经过非法中间态，这一步必须安静）。写入前先比较，只有颜色真正变了才返回 true。
        /// </summary>
        public static bool SetColor(ref Color field, string hex, float alpha)
        {
            // A partly typed or invalid string leaves the field unchanged and reports no change.
            if (!TryParse(hex, out var c)) return false;
            // The alpha argument always replaces any alpha in the string, so the AA of an 8-digit
            // value is dropped here.
            c.a = alpha;
            // Differences below Same's tolerance count as no change, so retyping an equal value
            // does not trigger a rebuild.
            if (Same(field, c)) return false;
            field = c;
            return true;
        }

        /// <summary>由底色/强调色派生的悬浮/按下/危险色。</summary>
        public static void DeriveTokens()
        {
            // Lighten moves a color toward white; with ColBtn.r = 0.2, a 0.10 step gives 0.2 + (1
            // - 0.2) * 0.10 = 0.28. Any values set earlier for the fields below are replaced.
            ColBtnHover = Lighten(ColBtn, 0.10f);
            ColBtnActive = Lighten(ColBtn, 0.20f);
            ColBtnEdge = Lighten(ColBtn, 0.18f);
            ColPrimaryHover = Lighten(ColPrimary, 0.14f);
            // Both danger shades are TxtBad darkened toward black. They take black's alpha of 1
            // because Mix keeps the first color's alpha.
            ColDanger = Mix(Color.black, TxtBad, 0.62f);
            ColDangerHover = Mix(Color.black, TxtBad, 0.80f);
            ColSelected = Lighten(ColCard, 0.14f);
            // The selection outline and the window outline copy other tokens directly, so they
            // follow changes to ColPrimary and ColCardEdge.
            ColSelectedEdge = ColPrimary;
            ColWindowEdge = ColCardEdge;
            ColFieldEdge = Lighten(ColField, 0.26f);
        }

        private static bool Same(Color a, Color b)
        {
            // One 8-bit step is 1/255, about 0.0039, so 0.002 treats two colors as equal when they
            // would round to the same byte.
            const float eps = 0.002f;  // 约半个 8bit 步长，差不到就不必动
            return Mathf.Abs(a.r - b.r) < eps && Mathf.Abs(a.g - b.g) < eps
                && Mathf.Abs(a.b - b.b) < eps && Mathf.Abs(a.a - b.a) < eps;
        }

        private static Color Lighten(Color c, float amount)
        {
            // Because Mix keeps the first color's alpha, a lightened color stays as transparent as
            // the original.
            return Mix(c, Color.white, amount);
        }

        private static Color Mix(Color a, Color b, float t)
        {
            // Only RGB is blended; alpha is always taken from a, so t has no effect on
            // transparency.
            return new Color(
                Mathf.Lerp(a.r, b.r, t),
                Mathf.Lerp(a.g, b.g, t),
                Mathf.Lerp(a.b, b.b, t),
                a.a);
        }

        /// <summary>
        /// 优先使用操作系统里装的中文字体（按 FontCandidates 顺序匹配）。
        /// 拿不到就回退内置字体、照常显示，不影响面板功能。
        /// </summary>
        private static Font ResolveFont()
        {
            // When UseSystemFont is off, callers receive null and leave each style's default font
            // in place. The cached font is kept for later use.
            if (!UseSystemFont)
            {
                FontName = "(Unity 内置)";
                return null;
            }
            // Only a successful lookup is reused. After a miss _cachedFont stays null, so each
            // later call searches the installed fonts again.
            if (_fontResolved && _cachedFont != null)
            {
                FontName = _cachedFont.name;
                return _cachedFont;
            }
            // Set before the search so a font found below is returned from the cache on the next
            // call.
            _fontResolved = true;
            try
            {
                // The first candidate in FontCandidates order that is both installed and loadable
                // wins. The 14 passed to CreateDynamicFontFromOSFont is only a base size, since
                // each style sets its own fontSize.
                var installed = Font.GetOSInstalledFontNames();
                foreach (var name in FontCandidates)
                {
                    // Comparison uses exact, case-sensitive names through Array.IndexOf.
                    if (installed == null || Array.IndexOf(installed, name) < 0) continue;
                    var font = Font.CreateDynamicFontFromOSFont(name, 14);
                    if (font == null) continue;
                    // HideAndDontSave stops the font from being destroyed on scene load or saved
                    // with the scene, so the cached reference stays valid.
                    font.hideFlags = HideFlags.HideAndDontSave;
                    _cachedFont = font;
                    FontName = name;
                    Log?.Invoke("面板字体已切换为系统字体：" + name);
                    return font;
                }
                Log?.Invoke("未找到候选中文字体，沿用 Unity 内置字体。");
            }
            catch (Exception ex)
            {
                Log?.Invoke("加载系统字体失败，沿用内置字体：" + ex.Message);
            }
            // Reached when no candidate is installed or the lookup threw; returning null keeps the
            // styles on their default font.
            FontName = "(Unity 内置)";
            return null;
        }

        // ---------------- 预构建皮肤 ----------------

        public static GUIStyle Window { get; private set; }
        public static GUIStyle TitleBar { get; private set; }
        public static GUIStyle TitleText { get; private set; }
        public static GUIStyle TitleNote { get; private set; }
        public static GUIStyle NavBg { get; private set; }
        public static GUIStyle NavItem { get; private set; }
        public static GUIStyle NavItemOn { get; private set; }
        public static GUIStyle Card { get; private set; }
        public static GUIStyle CardTitle { get; private set; }
        public static GUIStyle Label { get; private set; }
        public static GUIStyle Sub { get; private set; }
        public static GUIStyle Hint { get; private set; }
        public static GUIStyle Value { get; private set; }
        public static GUIStyle Button { get; private set; }
        public static GUIStyle ButtonPrimary { get; private set; }
        public static GUIStyle ButtonDanger { get; private set; }
        public static GUIStyle Mini { get; private set; }
        public static GUIStyle Chip { get; private set; }
        public static GUIStyle ChipOn { get; private set; }
        public static GUIStyle Row { get; private set; }
        public static GUIStyle RowOn { get; private set; }
        public static GUIStyle Field { get; private set; }
        public static GUIStyle Toggle { get; private set; }
        public static GUIStyle Divider { get; private set; }
        public static GUIStyle Scroll { get; private set; }
        public static GUIStyle SliderTrack { get; private set; }
        public static GUIStyle SliderThumb { get; private set; }

        /// <summary>
        /// 重建全部皮肤样式。样式背景都是自建的 Texture2D，
        /// 重建前先释放旧贴图，否则配色一改就泄漏一份。
        /// </summary>
        public static void EnsureBuilt()
        {
            // PaletteSync is polled on every call, so an external palette change is picked up
            // without anyone calling Invalidate.
            if (PaletteSync != null && PaletteSync()) _dirty = true;
            // The background check also rebuilds when the Window texture has been destroyed,
            // because Unity's destroyed-object equality makes it compare equal to null.
            if (!_dirty && Window != null && Window.normal.background != null) return;

            // Old textures are destroyed before new ones are made; skipping this would leave one
            // set of textures behind on every palette change.
            ReleaseTextures();
            // Cleared before building, so a PaletteSync change seen during this call does not
            // cause a second rebuild.
            _dirty = false;

            // Every style built below reads GUI.skin, so EnsureBuilt has to run inside OnGUI.
            var font = ResolveFont();

            // The window uses a 10 px radius with a 1 px outline, which gives a border slice of
            // 12.
            Window = Solid(ColWindow, ColWindowEdge, 10, 1);
            Window.padding = new RectOffset(0, 0, 0, 0);
            Window.overflow = new RectOffset(0, 0, 0, 0);

            TitleBar = Solid(ColTitleBar, ColTitleBar, 10, 0);
            TitleBar.padding = new RectOffset(12, 12, 0, 0);

            TitleText = Text(font, 15, FontStyle.Bold, TxtMain, TextAnchor.MiddleLeft);
            TitleNote = Text(font, 11, FontStyle.Normal, TxtWeak, TextAnchor.MiddleLeft);
            // 下列标签带 wordWrap：说明/提示/弹窗正文不换行就会被窗口右缘裁掉。
            Label = Text(font, 13, FontStyle.Normal, TxtMain, TextAnchor.MiddleLeft, wrap: true);
            Sub = Text(font, 13, FontStyle.Normal, TxtSub, TextAnchor.MiddleLeft, wrap: true);
            Hint = Text(font, 12, FontStyle.Normal, TxtWeak, TextAnchor.UpperLeft, wrap: true);
            Value = Text(font, 13, FontStyle.Bold, TxtAccent, TextAnchor.MiddleLeft, wrap: true);
            CardTitle = Text(font, 14, FontStyle.Bold, TxtMain, TextAnchor.MiddleLeft);

            // 导航项常态透明，悬浮/选中才显色。
            NavBg = Solid(ColNavBg, ColNavBg, 0, 0);
            NavBg.padding = new RectOffset(6, 6, 8, 8);
            // The idle nav item is ColNavBg with alpha 0, so only hover and pressed states draw a
            // fill over the NavBg panel.
            NavItem = Clickable(font, 13,
                new Color(ColNavBg.r, ColNavBg.g, ColNavBg.b, 0f), ColBtnHover, ColSelected,
                TxtSub, TxtMain, radius: 6, border: 0, edge: default);
            NavItem.alignment = TextAnchor.MiddleLeft;
            NavItem.padding = new RectOffset(10, 6, 0, 0);
            NavItem.margin = new RectOffset(0, 0, 1, 1);
            // The selected nav item uses the same fill in all three states, so hovering or
            // pressing it does not change its look.
            NavItemOn = Clickable(font, 13,
                ColSelected, ColSelected, ColSelected,
                TxtAccent, TxtAccent, radius: 6, border: 1, edge: ColSelectedEdge);
            NavItemOn.fontStyle = FontStyle.Bold;
            NavItemOn.alignment = TextAnchor.MiddleLeft;
            NavItemOn.padding = new RectOffset(10, 6, 0, 0);
            NavItemOn.margin = new RectOffset(0, 0, 1, 1);

            Card = Solid(ColCard, ColCardEdge, 8, 1);
            Card.padding = new RectOffset(10, 10, 9, 10);
            Card.margin = new RectOffset(0, 0, 3, 5);

            Button = Clickable(font, 13, ColBtn, ColBtnHover, ColBtnActive,
                TxtMain, Color.white, radius: 6, border: 1, edge: ColBtnEdge);
            // Primary buttons reuse the hover shade for the pressed state and use a fixed dark
            // text color, so the label stays readable on the bright accent fill.
            ButtonPrimary = Clickable(font, 13, ColPrimary, ColPrimaryHover, ColPrimaryHover,
                Hex(0x1B1408), Color.white, radius: 6, border: 0, edge: default);
            ButtonPrimary.fontStyle = FontStyle.Bold;
            ButtonDanger = Clickable(font, 13, ColDanger, ColDangerHover, ColDangerHover,
                Hex(0xFFE9E9), Color.white, radius: 6, border: 0, edge: default);
            Mini = Clickable(font, 12, ColBtn, ColBtnHover, ColBtnActive,
                TxtSub, Color.white, radius: 5, border: 1, edge: ColBtnEdge);
            Mini.padding = new RectOffset(4, 4, 0, 0);
            Chip = Clickable(font, 12, ColBtn, ColBtnHover, ColBtnActive,
                TxtSub, Color.white, radius: 9, border: 1, edge: ColBtnEdge);
            Chip.padding = new RectOffset(6, 6, 2, 2);
            ChipOn = Clickable(font, 12, ColSelected, ColSelected, ColSelected,
                TxtAccent, TxtAccent, radius: 9, border: 1, edge: ColSelectedEdge);
            ChipOn.fontStyle = FontStyle.Bold;
            ChipOn.padding = new RectOffset(6, 6, 2, 2);

            // Idle list rows have a half-transparent fill, so the card behind shows through.
            Row = Clickable(font, 13, Hex(0x1B1F26, 0.55f), ColBtnHover, ColBtnActive,
                TxtMain, Color.white, radius: 5, border: 0, edge: default);
            Row.alignment = TextAnchor.MiddleLeft;
            Row.padding = new RectOffset(8, 8, 0, 0);
            Row.margin = new RectOffset(0, 0, 1, 1);
            RowOn = Clickable(font, 13, ColSelected, ColSelected, ColSelected,
                TxtAccent, TxtAccent, radius: 5, border: 1, edge: ColSelectedEdge);
            RowOn.fontStyle = FontStyle.Bold;
            RowOn.alignment = TextAnchor.MiddleLeft;
            RowOn.padding = new RectOffset(8, 8, 0, 0);
            RowOn.margin = new RectOffset(0, 0, 1, 1);

            // Text fields copy the built-in skin to keep its editing behavior, then get their own
            // background, colors and padding.
            Field = new GUIStyle(GUI.skin.textField);
            ApplyBg(Field, Nine(ColField, ColFieldEdge, 5, 1), 6);
            Field.normal.textColor = TxtMain;
            Field.focused.textColor = Color.white;
            Field.hover.textColor = TxtMain;
            Field.alignment = TextAnchor.MiddleLeft;
            Field.padding = new RectOffset(6, 6, 0, 0);
            Field.fontSize = 13;
            if (font != null) Field.font = font;

            Toggle = new GUIStyle(GUI.skin.toggle);
            Toggle.normal.textColor = TxtSub;
            Toggle.onNormal.textColor = TxtAccent;
            Toggle.hover.textColor = TxtMain;
            Toggle.onHover.textColor = TxtAccent;
            Toggle.fontSize = 13;
            Toggle.padding = new RectOffset(20, 0, 0, 0);
            if (font != null) Toggle.font = font;

            // The divider is a plain fill with no rounding or outline, stretched by
            // PanelWidgets.Divider to a 1 px line.
            Divider = Solid(ColCardEdge, ColCardEdge, 0, 0);

            Scroll = new GUIStyle(GUI.skin.scrollView) { padding = new RectOffset(0, 4, 0, 0) };

            // The track and thumb pair with GUILayout.HorizontalSlider; their fixed sizes set how
            // tall the slider row is.
            SliderTrack = new GUIStyle(GUI.skin.horizontalSlider);
            ApplyBg(SliderTrack, Nine(ColField, ColFieldEdge, 4, 1), 5);
            SliderTrack.fixedHeight = 12f;
            SliderThumb = new GUIStyle(GUI.skin.horizontalSliderThumb);
            // The thumb has no outline, so passing the same color twice gives a flat rounded knob.
            ApplyBg(SliderThumb, Nine(ColPrimaryHover, ColPrimaryHover, 5, 0), 6);
            SliderThumb.fixedWidth = 12f;
            SliderThumb.fixedHeight = 17f;
        }

        private static void ReleaseTextures()
        {
            for (var i = 0; i < Textures.Count; i++)
            {
                // Object.Destroy is deferred to the end of the frame, so styles still drawing in
                // the current frame can use the old textures.
                if (Textures[i] != null) UnityEngine.Object.Destroy(Textures[i]);
            }
            Textures.Clear();
        }

        /// <summary>用纯色直接填一块矩形；比新建 GUIStyle 再 Box 便宜得多。</summary>
        public static void FillRect(Rect rect, Color color)
        {
            // The texture is created on first use and reused afterward, so FillRect does not
            // allocate per call.
            if (_white == null)
            {
                _white = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
                _white.SetPixel(0, 0, Color.white);
                _white.Apply(false, false);
            }
            // The white pixel is tinted by GUI.color. The previous tint is restored afterward, so
            // controls drawn later are not colored by this fill.
            var c = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, _white);
            GUI.color = c;
        }

        // ---------------- 构件 ----------------

        private static GUIStyle Text(Font font, int size, FontStyle fs, Color color, TextAnchor anchor, bool wrap = false)
        {
            // Each label copies the skin's label style. The hover color below matches normal, so
            // labels do not change color when the pointer passes over them.
            var s = new GUIStyle(GUI.skin.label)
            {
                fontSize = size,
                fontStyle = fs,
                alignment = anchor,
                wordWrap = wrap,
                padding = new RectOffset(0, 0, 1, 1),
            };
            s.normal.textColor = color;
            s.hover.textColor = color;
            if (font != null) s.font = font;
            return s;
        }

        private static GUIStyle Solid(Color fill, Color edge, int radius, int border)
        {
            var s = new GUIStyle();
            // The nine-slice border equals radius + border + 1, which matches the slice that Nine
            // builds into the texture, so corners keep their shape at any size.
            ApplyBg(s, Nine(fill, edge, radius, border), radius + border + 1);
            return s;
        }

        private static GUIStyle Clickable(Font font, int size,
            Color normal, Color hover, Color active,
            Color textNormal, Color textHover, int radius, int border, Color edge = default)
        {
            var s = new GUIStyle(GUI.skin.button)
            {
                fontSize = size,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false,
                padding = new RectOffset(6, 6, 0, 0),
                margin = new RectOffset(2, 2, 2, 2),
            };
            if (font != null) s.font = font;
            // Without an outline, the fill color is also used as the edge color, so the edge
            // argument is ignored when border is 0.
            var slice = radius + border + 1;
            var nTex = Nine(normal, border > 0 ? edge : normal, radius, border);
            var hTex = Nine(hover, border > 0 ? edge : hover, radius, border);
            var aTex = Nine(active, border > 0 ? edge : active, radius, border);
            s.border = new RectOffset(slice, slice, slice, slice);
            s.normal.background = nTex;
            s.hover.background = hTex;
            s.active.background = aTex;
            // The focused state reuses the hover background, and every on* state (used when a
            // button acts as a toggle) reuses the pressed or hover texture.
            s.focused.background = hTex;
            s.onNormal.background = aTex;
            s.onHover.background = hTex;
            s.onActive.background = aTex;
            s.onFocused.background = aTex;
            s.normal.textColor = textNormal;
            s.hover.textColor = textHover;
            s.active.textColor = textHover;
            s.focused.textColor = textHover;
            s.onNormal.textColor = textHover;
            s.onHover.textColor = textHover;
            s.onActive.textColor = textHover;
            s.onFocused.textColor = textHover;
            return s;
        }

        /// <summary>
        /// The same texture goes into all eight states, so the element looks identical whether it
        /// is hovered, pressed or focused.
        /// </summary>
        private static void ApplyBg(GUIStyle s, Texture2D tex, int slice)
        {
            s.border = new RectOffset(slice, slice, slice, slice);
            s.normal.background = tex;
            s.hover.background = tex;
            s.active.background = tex;
            s.focused.background = tex;
            s.onNormal.background = tex;
            s.onHover.background = tex;
            s.onActive.background = tex;
            s.onFocused.background = tex;
        }

        /// <summary>
        /// 圆角矩形的 9-slice 贴图：四角带 1px 抗锯齿，四边 / 中心可拉伸。
        /// 圆角半径 radius，边框 border；border=0 即无描边。
        /// </summary>
        private static Texture2D Nine(Color fill, Color edge, int radius, int border)
        {
            // For example, radius 6 and border 1 give slice 8 and a texture size of 18. Each
            // corner covers 8 px, which leaves 2 px in the middle to stretch.
            var slice = radius + border + 1;
            var size = Mathf.Max(4, slice * 2 + 2);
            var tex = new Texture2D(size, size, TextureFormat.ARGB32, mipChain: false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                hideFlags = HideFlags.HideAndDontSave,
            };
            // Registered right away so the next ReleaseTextures call destroys it.
            Textures.Add(tex);
            var px = new Color[size * size];
            // rOuter is the outer corner radius, and rInner is where the outline ends and the fill
            // begins. The 0.001 floor keeps rOuter above zero when there is no rounding.
            var rOuter = Mathf.Max(0.001f, radius + border);
            var rInner = Mathf.Max(0f, rOuter - border);
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    // 距最近角的距离（按角中心坐标）
                    var dx = Mathf.Max(0f, Mathf.Max(rOuter - (x + 0.5f), (x + 0.5f) - (size - rOuter)));
                    var dy = Mathf.Max(0f, Mathf.Max(rOuter - (y + 0.5f), (y + 0.5f) - (size - rOuter)));
                    var d = Mathf.Sqrt(dx * dx + dy * dy);
                    // Coverage ramps over one pixel around the outer radius: with rOuter 7, d =
                    // 6.5 is fully opaque, d = 7.5 is transparent, and the corner pixel (d ≈ 9.19)
                    // is clear.
                    var a = Mathf.Clamp01(rOuter - d + 0.5f);          // 外缘抗锯齿
                    var inner = Mathf.Clamp01(rInner - d + 0.5f);      // 描边 / 底色分界
                    // Pixels inside rInner are fill, pixels outside it are edge color, and those
                    // within one pixel of it are blended between the two.
                    var col = border > 0 ? Color.Lerp(edge, fill, inner) : fill;
                    // Multiplying keeps any transparency the fill already has, such as the alpha-0
                    // idle nav item.
                    col.a *= a;
                    px[y * size + x] = col;
                }
            }
            tex.SetPixels(px);
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: false);
            return tex;
        }
    }
}
