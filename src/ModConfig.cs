/*
 * Binds the mod's BepInEx configuration into static fields: feature switches, language, panel key
 * and scale, tracker text colors, display settings and panel palette. Init must run before any
 * entry or derived color property is read, because the fields stay null until then. The tracker
 * color properties parse their stored strings on every read and fall back to a built-in color when
 * a string is malformed. Save writes out the config file kept from Init.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Prophecy
{
    internal static class ModConfig
    {
        // --- 功能开关 ---
        public static ConfigEntry<bool> Enabled_BigGhostTracker;
        public static ConfigEntry<bool> Enabled_TornadoTracker;
        public static ConfigEntry<bool> Enabled_BridgeCapacity;
        public static ConfigEntry<bool> Enabled_SnowStormTimer;
        public static ConfigEntry<bool> Enabled_FungusWindTimer;
        public static ConfigEntry<bool> Enabled_RainTimer;

        // --- 通用 ---
        public static ConfigEntry<LangMode> Language;
        public static ConfigEntry<KeyCode> PanelKey;
        public static ConfigEntry<float> PanelScale;
        public static ConfigEntry<string> Color_BigGhost_Str;
        public static ConfigEntry<string> Color_Tornado_Str;
        public static ConfigEntry<string> Color_Bridge_Str;
        public static ConfigEntry<string> Color_StormWind_Str;
        public static ConfigEntry<string> Color_Rain_Str;

        // --- 显示设置 ---
        public static ConfigEntry<float> TextSize_World;
        public static ConfigEntry<float> TextSize_UI;
        public static ConfigEntry<bool> ShowBackground;
        public static ConfigEntry<float> UI_PosX;
        public static ConfigEntry<float> UI_PosY;

        // === 面板配色（默认值，格式 #RRGGBB）===

        // —— [表面与描边] ——
        // 窗口背景
        public const string DefWindowBg  = "#15171C";
        // 标题栏底色
        public const string DefTitleBar  = "#21252E";
        // 侧导航栏底色
        public const string DefNavBg     = "#1A1D24";
        // 内容卡片
        public const string DefCardBg    = "#1E222A";
        // 卡片 / 分隔线描边
        public const string DefCardEdge  = "#39404E";
        // 普通按钮底色
        public const string DefButtonBg  = "#272C36";
        // 输入框 / 滑条轨道
        public const string DefFieldBg   = "#101318";

        // —— [强调色] ——
        // 数值、选中项、页签高亮、滑条滑块与主按钮
        public const string DefAccent    = "#FFC94D";

        // —— [文字阶梯] ——
        public const string DefTextMain  = "#E8EAEF";
        public const string DefTextSub   = "#C3CAD6";
        public const string DefTextHint  = "#A6AFBE";

        // —— [语义状态] ——
        public const string DefOk        = "#74D69A";
        public const string DefWarn      = "#F2A65A";
        public const string DefBad       = "#EB6B6B";
        /// <summary>
        /// Palette entries store raw hex text. The Def constants above are the defaults passed to
        /// Bind for each one, and this class does not parse these entries.
        /// </summary>
        public static ConfigEntry<string> ColorWindowBg;
        public static ConfigEntry<string> ColorTitleBar;
        public static ConfigEntry<string> ColorNavBg;
        public static ConfigEntry<string> ColorCardBg;
        public static ConfigEntry<string> ColorCardEdge;
        public static ConfigEntry<string> ColorButtonBg;
        public static ConfigEntry<string> ColorFieldBg;
        public static ConfigEntry<string> ColorAccent;
        public static ConfigEntry<string> ColorTextMain;
        public static ConfigEntry<string> ColorTextSub;
        public static ConfigEntry<string> ColorTextHint;
        public static ConfigEntry<string> ColorOk;
        public static ConfigEntry<string> ColorWarn;
        public static ConfigEntry<string> ColorBad;

        // --- 自动计算属性 ---
        public static Color Color_BigGhost  => ParseColor(Color_BigGhost_Str.Value,  Color.red);
        public static Color Color_Tornado   => ParseColor(Color_Tornado_Str.Value,   Color.yellow);
        public static Color Color_Bridge    => ParseColor(Color_Bridge_Str.Value,    Color.cyan);
        public static Color Color_StormWind => ParseColor(Color_StormWind_Str.Value, new Color(1f, 0.5f, 0f));
        public static Color Color_Rain      => ParseColor(Color_Rain_Str.Value,      new Color(0.3f, 0.6f, 0.9f));

        /// <summary>
        /// Set by Init. While it is null, Save does nothing.
        /// </summary>
        private static ConfigFile _file;

        public static void Init(ConfigFile config)
        {
            _file = config;
            Enabled_BigGhostTracker = config.Bind("功能开关", "大幽灵追踪器",    true, "雾沼地图显示大幽灵生成倒计时与目标玩家");
            Enabled_TornadoTracker  = config.Bind("功能开关", "龙卷风追踪器",    true, "方山地图显示龙卷风生成倒计时");
            Enabled_BridgeCapacity  = config.Bind("功能开关", "木桥承载显示",    true, "准星对准木桥时显示承载人数");
            Enabled_SnowStormTimer  = config.Bind("功能开关", "雪山风暴倒计时",  true, "雪山地图显示风暴刮起/结束倒计时");
            Enabled_FungusWindTimer = config.Bind("功能开关", "森蕈风倒计时",    true, "森蕈地图显示狂风刮起/结束倒计时");
            Enabled_RainTimer       = config.Bind("功能开关", "雨林下雨计时",    true, "雨林地图显示下雨开始/结束倒计时");

            // The Auto default lets L10n.IsChinese consult the system culture and language.
            Language   = config.Bind("通用", "界面语言", LangMode.Auto, "Auto=跟随系统，也可强制中文或英文");
            PanelKey   = config.Bind("通用", "面板按键",    KeyCode.F2, "打开/关闭设置面板的按键");
            // The stored value is not clamped here; the 0.6 to 2.5 range is enforced only when it
            // is read through SafePanelScale.
            PanelScale = config.Bind("通用", "面板缩放",    1.0f,       "设置面板整体缩放倍率（0.6 - 2.5）");

            // Defaults are written through ColorToString, for example Color.red becomes "#FF0000".
            // The descriptions show the bare RRGGBB form, and ParseColor accepts both forms.
            Color_BigGhost_Str  = config.Bind("颜色设置", "大幽灵追踪颜色",  ColorToString(Color.red),    "大幽灵文字颜色（RRGGBB）");
            Color_Tornado_Str   = config.Bind("颜色设置", "龙卷风追踪颜色",  ColorToString(Color.yellow), "龙卷风文字颜色（RRGGBB）");
            Color_Bridge_Str    = config.Bind("颜色设置", "木桥承载颜色",    ColorToString(Color.cyan),   "木桥承载文字颜色（RRGGBB）");
            Color_StormWind_Str = config.Bind("颜色设置", "风暴/狂风颜色",    ColorToString(new Color(1f, 0.5f, 0f)), "风暴、狂风文字颜色（RRGGBB）");
            Color_Rain_Str      = config.Bind("颜色设置", "雨林下雨颜色",    ColorToString(new Color(0.3f, 0.6f, 0.9f)), "雨林下雨文字颜色（RRGGBB）");

            TextSize_World = config.Bind("显示设置", "世界空间文字大小",   24f, "头顶、物体上方文字的大小");
            TextSize_UI    = config.Bind("显示设置", "UI文字大小",          18f, "屏幕 UI 文字的大小");
            ShowBackground = config.Bind("显示设置", "显示背景",           true, "在文字后绘制半透明背景");
            UI_PosX        = config.Bind("显示设置", "倒计时文字横向位置",  10f, "左侧倒计时文字列的起点 X（屏幕像素）");
            UI_PosY        = config.Bind("显示设置", "倒计时文字纵向位置",  10f, "左侧倒计时文字的起点 Y（屏幕像素，从上往下）");

            // The palette entries are bound last, after all the other sections.
            BindPanelColors(config);
        }

        private static void BindPanelColors(ConfigFile config)
        {
            ColorWindowBg = config.Bind("面板配色", "窗口背景色", DefWindowBg,
                "控制面板窗口的底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorTitleBar = config.Bind("面板配色", "标题栏背景色", DefTitleBar,
                "标题栏底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorNavBg = config.Bind("面板配色", "导航栏背景色", DefNavBg,
                "左侧页签栏底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorCardBg = config.Bind("面板配色", "卡片背景色", DefCardBg,
                "内容卡片底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorCardEdge = config.Bind("面板配色", "卡片描边色", DefCardEdge,
                "卡片与分隔线的描边色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorButtonBg = config.Bind("面板配色", "按钮背景色", DefButtonBg,
                "普通按钮底色（悬停/按下会自动变亮），格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorFieldBg = config.Bind("面板配色", "输入框背景色", DefFieldBg,
                "输入框与滑条轨道底色，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorAccent = config.Bind("面板配色", "强调色", DefAccent,
                "关键功能色：数值、选中项、页签高亮、滑条滑块与主按钮，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorTextMain = config.Bind("面板配色", "主文字色", DefTextMain,
                "标题、卡片标题、按钮等主要文字，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorTextSub = config.Bind("面板配色", "正文文字色", DefTextSub,
                "说明文字与表单标签，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorTextHint = config.Bind("面板配色", "小字文字色", DefTextHint,
                "脚注与提示小字，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorOk = config.Bind("面板配色", "正常状态色", DefOk,
                "「已开启」等正常状态，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorWarn = config.Bind("面板配色", "警告状态色", DefWarn,
                "需要注意的提醒，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
            ColorBad = config.Bind("面板配色", "错误状态色", DefBad,
                "异常与危险操作的文字，格式 #RRGGBB。面板「配色」页可直接调整，点「恢复默认」还原。");
        }

        // 统一缩放系数（clamp 防止误配置）
        public static float SafePanelScale()
        {
            // Before Init, PanelScale is null and 1 is used. Otherwise the stored value is
            // clamped, so 3.0 becomes 2.5 and 0.2 becomes 0.6.
            return Mathf.Clamp(PanelScale != null ? PanelScale.Value : 1f, 0.6f, 2.5f);
        }

        // 供外部调用以立即落盘配置
        public static void Save()
        {
            // Without a Bind call made through Init, _file is null and nothing is written.
            if (_file != null) _file.Save();
        }

        /// <summary>
        /// ToHtmlStringRGB leaves out alpha, so the result is always '#' plus six hex digits.
        /// </summary>
        private static string ColorToString(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);

        /// <summary>
        /// Only two shapes are accepted: "#RRGGBB" (7 characters) or bare "RRGGBB" (6 characters).
        /// Other lengths such as "#RGB" or "#RRGGBBAA" return the fallback even though Unity could
        /// parse them. A null string throws on StartsWith, is caught, and also yields the fallback.
        /// </summary>
        public static Color ParseColor(string str, Color fallback)
        {
            try
            {
                if (str.StartsWith("#") && str.Length == 7 && ColorUtility.TryParseHtmlString(str, out Color c)) return c;
                // A bare value gets its '#' added before parsing, so "FF8000" is parsed as
                // "#FF8000".
                if (str.Length == 6 && ColorUtility.TryParseHtmlString("#" + str, out Color c2))                    return c2;
            }
            catch { }
            return fallback;
        }
    }
}
