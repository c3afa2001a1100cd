using Prophecy.UI;

namespace Prophecy
{
    /// <summary>
    /// 把配置里「面板配色」的十四个颜色同步进 PanelTheme；挂在 PanelTheme.PaletteSync 上，
    /// 每次 EnsureBuilt 都会轮询一次。
    /// </summary>
    internal static class ProphecyPalette
    {
        /// <summary>返回 true 表示配色已变、需要重建皮肤。</summary>
        public static bool Sync()
        {
            // Non-short-circuit |= so every colour is copied even after one has changed; a string
            // that is not a colour leaves its colour as it is.
            bool changed = false;
            changed |= PanelTheme.SetColor(ref PanelTheme.ColWindow, ModConfig.ColorWindowBg.Value, PanelTheme.AlphaWindow);
            changed |= PanelTheme.SetColor(ref PanelTheme.ColTitleBar, ModConfig.ColorTitleBar.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.ColNavBg, ModConfig.ColorNavBg.Value, PanelTheme.AlphaNav);
            changed |= PanelTheme.SetColor(ref PanelTheme.ColCard, ModConfig.ColorCardBg.Value, PanelTheme.AlphaCard);
            changed |= PanelTheme.SetColor(ref PanelTheme.ColCardEdge, ModConfig.ColorCardEdge.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.ColBtn, ModConfig.ColorButtonBg.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.ColField, ModConfig.ColorFieldBg.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.ColPrimary, ModConfig.ColorAccent.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.TxtAccent, ModConfig.ColorAccent.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.TxtMain, ModConfig.ColorTextMain.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.TxtSub, ModConfig.ColorTextSub.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.TxtWeak, ModConfig.ColorTextHint.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.TxtOk, ModConfig.ColorOk.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.TxtWarn, ModConfig.ColorWarn.Value, 1f);
            changed |= PanelTheme.SetColor(ref PanelTheme.TxtBad, ModConfig.ColorBad.Value, 1f);
            // Hover, pressed and edge colours follow their base colours.
            if (changed) PanelTheme.DeriveTokens();
            return changed;
        }
    }
}
