/*
 * Builds a colour-tuning section for one module from caller-supplied items, presets and contrast
 * pairs. Colours are read and written only through each item's Read and Write delegates, as hex
 * strings. Each row keeps a text buffer that follows the live value unless the user's typed text
 * already means the same colour, so typing isn't overwritten by its own echo. Typing, sliders and
 * presets write immediately; the save delegate runs when a preset is applied or when the open tune
 * row is closed or switched. Contrast ratios are computed fresh on every draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prophecy.UI
{
    /// <summary>
    /// 一个可微调的颜色项。Read 为空或读不出颜色时退回 Fallback；颜色用十六进制字符串表示。
    /// </summary>
    internal sealed class PanelColorItem
    {
        public string Name;
        public string NameEn;
        public string Note;
        public string NoteEn;
        public string Fallback;
        public Func<string> Read;
        public Action<string> Write;
    }

    internal sealed class PanelColorPreset
    {
        public string Name;
        public string NameEn;
        /// <summary>
        /// Applied to items by position. Extra entries are ignored, and a shorter array leaves the
        /// remaining items unchanged.
        /// </summary>
        public string[] Hex;
    }

    /// <summary>
    /// 某一对前景/背景的现用对比度；Recommend 为建议的下限。
    /// </summary>
    internal sealed class PanelContrastPair
    {
        public string Name;
        public string NameEn;
        public Func<Color> Fore;
        public Func<Color> Back;
        /// <summary>
        /// A ratio at or above this shows the ok colour, at least 75% of it shows the warning
        /// colour, and anything lower shows the bad colour.
        /// </summary>
        public float Recommend;
    }

    /// <summary>
    /// 单个模块的颜色微调区，三块：预设、逐项调色、对比度检查。
    /// 它自己不渲染任何画布——它展示的就是各个模块正在真正使用的那套颜色。
    /// </summary>
    internal sealed class PanelColorPicker
    {
        private readonly IList<PanelColorItem> _items;
        private readonly IList<PanelColorPreset> _presets;
        private readonly IList<PanelContrastPair> _contrast;
        private readonly Func<string, string, string> _loc;
        private readonly Action _save;            // 写入配置文件
        private readonly Action<string> _notify;  // 给调用方报一句话
        /// <summary>
        /// Text shown in each row's box, indexed like _items. Each entry stays null until the first
        /// SyncBuffer for that row.
        /// </summary>
        private readonly string[] _buffer;
        private readonly string[] _synced;        // 上一次从颜色源读到的值，区分“用户在改”与“跟随外部”
        /// <summary>
        /// Index of the one row whose sliders are open, or -1 when none is.
        /// </summary>
        private int _editing = -1;

        public PanelColorPicker(IList<PanelColorItem> items, IList<PanelColorPreset> presets,
                                IList<PanelContrastPair> contrast, Func<string, string, string> loc,
                                Action save, Action<string> notify)
        {
            _items = items; _presets = presets; _contrast = contrast;
            _loc = loc; _save = save; _notify = notify;
            // Buffers are sized once here, so the items list must keep the count it had at
            // construction.
            int n = items != null ? items.Count : 0;
            _buffer = new string[n]; _synced = new string[n];
        }

        /// <summary>依次画出预设、颜色与对比度检查三张卡。</summary>
        public void Draw()
        {
            if (_items == null || _items.Count == 0) return;
            DrawPresets();
            DrawColorCard();
            DrawContrastCard();
        }

        // ----- 预设 -----

        private void DrawPresets()
        {
            PanelWidgets.BeginCard(_loc("配色预设", "Presets"));
            GUILayout.BeginHorizontal();
            if (PanelWidgets.Btn(_loc("恢复默认", "Defaults"), 96f, null, 21f))
            {
                // Defaults writes each item's Fallback. An empty Fallback is skipped by WriteItem.
                for (int i = 0; i < _items.Count; i++) WriteItem(_items[i], _items[i].Fallback);
                AfterPreset(_loc("已恢复默认配色。", "Default colours restored."));
            }
            if (_presets != null)
                for (int p = 0; p < _presets.Count; p++)
                {
                    PanelColorPreset preset = _presets[p];
                    if (PanelWidgets.Btn(_loc(preset.Name, preset.NameEn), 96f, null, 21f))
                    {
                        for (int i = 0; i < _items.Count && i < preset.Hex.Length; i++) WriteItem(_items[i], preset.Hex[i]);
                        AfterPreset(_loc("已改用", "Applied ") + _loc(preset.Name, preset.NameEn) + _loc("。", "."));
                    }
                }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            PanelWidgets.Hint(_loc("想让小字更清楚就调亮「小字文字色」；下面的对比度检查可以量化这件事。",
                "To make small text easier to read, brighten the hint colour; the contrast check below quantifies it."));
            PanelWidgets.EndCard();
        }

        /// <summary>
        /// Clearing both arrays makes every row reload its text from Read on the next draw. It also
        /// closes any tune row, so a new preset is not mixed with stale typed text.
        /// </summary>
        private void AfterPreset(string toast)
        {
            if (_save != null) _save();
            _editing = -1;
            for (int i = 0; i < _buffer.Length; i++) { _buffer[i] = null; _synced[i] = null; }
            if (_notify != null) _notify(toast);
        }

        // ----- 单色调色 -----

        private void DrawColorCard()
        {
            PanelWidgets.BeginCard(_loc("颜色", "Colors"));
            for (int i = 0; i < _items.Count; i++) DrawColorRow(i);
            PanelWidgets.Hint(_loc("颜色即时生效并写入配置文件；填错格式的那一项会被忽略，面板保持上一次的有效颜色。",
                "Changes apply immediately and are saved to the config file. A malformed entry is ignored and the previous colour stays."));
            PanelWidgets.EndCard();
        }

        private void DrawColorRow(int index)
        {
            PanelColorItem item = _items[index];
            // The colour is read before SyncBuffer runs, so the swatch and sliders reflect the
            // stored value even while the text box holds invalid input.
            Color current = Current(index);
            SyncBuffer(index);

            GUILayout.BeginHorizontal();
            GUILayout.Label(_loc(item.Name, item.NameEn), PanelTheme.Sub, GUILayout.Width(132f));
            PanelTheme.FillRect(GUILayoutUtility.GetRect(24f, 18f, GUILayout.Width(24f), GUILayout.Height(18f)), current);
            string typed = PanelWidgets.TextBox(_buffer[index], 88f);
            // Only an actual edit to the text box triggers ApplyTyped. Unparsable text stays in
            // the buffer but writes nothing.
            if (typed != _buffer[index]) { _buffer[index] = typed; ApplyTyped(index, typed); }
            bool editing = _editing == index;
            // Opening a row replaces its buffer with the current colour's hex, discarding any
            // half-typed text there.
            if (GUILayout.Button(_loc("微调", "Tune"), editing ? PanelTheme.ChipOn : PanelTheme.Mini,
                GUILayout.Width(50f), GUILayout.Height(20f)))
            {
                // Closing the tune row, or moving to another row, is when _save runs for colours
                // changed by typing or sliders.
                if (editing) { _editing = -1; if (_save != null) _save(); if (_notify != null) _notify(_loc("配色已保存。", "Colours saved.")); }
                else { if (_editing >= 0 && _save != null) _save(); _editing = index; _buffer[index] = PanelTheme.ToHex(current); }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            // This check uses the buffer, not the stored colour, so the notice appears while the
            // typed text doesn't parse and the last valid colour stays in use.
            if (!PanelTheme.TryParse(_buffer[index], out _))
            {
                var note = new GUIStyle(PanelTheme.Sub) { normal = { textColor = PanelTheme.TxtBad } };
                GUILayout.Label(_loc("格式应为 #RRGGBB，例如 #1E222A；当前输入已忽略。", "Expected #RRGGBB such as #1E222A; this input is ignored."), note);
            }
            if (!editing) return;

            GUILayout.Label(_loc(item.Note, item.NoteEn), PanelTheme.Hint);
            DrawSliders(index, current);
        }

        private void DrawSliders(int index, Color current)
        {
            GUILayout.BeginHorizontal();
            // Sliders start from the current colour, scaled to 0–255 and rounded, on every draw,
            // so they track changes made by typing or presets.
            float r = GUILayout.HorizontalSlider(Screen255(current.r), 0f, 255f, PanelTheme.SliderTrack, PanelTheme.SliderThumb, GUILayout.Width(150f));
            GUILayout.Label("R " + Mathf.RoundToInt(r), PanelTheme.Sub, GUILayout.Width(44f));
            float g = GUILayout.HorizontalSlider(Screen255(current.g), 0f, 255f, PanelTheme.SliderTrack, PanelTheme.SliderThumb, GUILayout.Width(150f));
            GUILayout.Label("G " + Mathf.RoundToInt(g), PanelTheme.Sub, GUILayout.Width(44f));
            float b = GUILayout.HorizontalSlider(Screen255(current.b), 0f, 255f, PanelTheme.SliderTrack, PanelTheme.SliderThumb, GUILayout.Width(150f));
            GUILayout.Label("B " + Mathf.RoundToInt(b), PanelTheme.Sub, GUILayout.Width(44f));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            // Alpha is kept from the current colour. A difference below 0.002 per channel, about
            // half of one 1/255 step, counts as unchanged, so the per-frame rounding round trip
            // does not rewrite the same colour.
            Color next = new Color(r / 255f, g / 255f, b / 255f, current.a);
            if (Same(next, current)) return;
            WriteItem(_items[index], PanelTheme.ToHex(next));
            // The buffer is set to the exact hex written, so SyncBuffer's TryMatch treats the next
            // live value as matching and leaves the text alone.
            _buffer[index] = PanelTheme.ToHex(next);
        }

        private static float Screen255(float v) => Mathf.Round(v * 255f);

        private static bool Same(Color a, Color b) =>
            Mathf.Abs(a.r - b.r) < 0.002f && Mathf.Abs(a.g - b.g) < 0.002f && Mathf.Abs(a.b - b.b) < 0.002f;

        /// <summary>
        /// Tries the live value first, then Fallback. If neither parses, it returns magenta.
        /// </summary>
        private Color Current(int index)
        {
            PanelColorItem item = _items[index];
            if (item.Read != null && PanelTheme.TryParse(item.Read(), out Color c)) return c;
            if (PanelTheme.TryParse(item.Fallback, out c)) return c;
            return Color.magenta; // 退无可退时一眼可见
        }

        /// <summary>
        /// Only acts when the live value differs, ignoring case, from the last synced value. For
        /// example, typing a valid colour makes ApplyTyped write its ToHex form; on the next draw
        /// the live value has changed, but TryMatch finds that the typed text parses to that same
        /// hex, so the user's text is kept.
        /// </summary>
        private void SyncBuffer(int index)
        {
            // A missing Read is treated as an empty string, which then fills the buffer and
            // triggers the format notice.
            string live = _items[index].Read != null ? _items[index].Read() : string.Empty;
            if (string.Equals(_synced[index], live, StringComparison.OrdinalIgnoreCase)) return;
            _synced[index] = live;
            if (TryMatch(_buffer[index], live)) return; // 用户正在编辑文本，别被自己的回读打断
            _buffer[index] = live;
        }

        /// <summary>
        /// Normalises the typed text through TryParse and ToHex before comparing, so spelling
        /// differences that denote the same colour still match.
        /// </summary>
        private static bool TryMatch(string typed, string live)
        {
            if (!PanelTheme.TryParse(typed, out Color c)) return false;
            return string.Equals(PanelTheme.ToHex(c), live, StringComparison.OrdinalIgnoreCase);
        }

        private void ApplyTyped(int index, string typed)
        {
            if (!PanelTheme.TryParse(typed, out Color parsed)) return;
            WriteItem(_items[index], PanelTheme.ToHex(parsed));
        }

        /// <summary>
        /// Does nothing when Write is null or the hex string is empty.
        /// </summary>
        private static void WriteItem(PanelColorItem item, string hex)
        {
            if (item.Write != null && !string.IsNullOrEmpty(hex)) item.Write(hex);
        }

        // ----- 对比度检查 -----

        private void DrawContrastCard()
        {
            if (_contrast == null || _contrast.Count == 0) return;
            PanelWidgets.BeginCard(_loc("对比度检查", "Contrast check"));
            for (int i = 0; i < _contrast.Count; i++)
            {
                PanelContrastPair pair = _contrast[i];
                // Fore and Back are called with no null check, so every pair must supply both
                // delegates.
                float ratio = PanelTheme.Contrast(pair.Fore(), pair.Back());
                // With Recommend 4.5, a ratio of 4.5 or higher is ok, 3.375 up to 4.5 is a
                // warning, and anything below 3.375 is bad.
                Color c = ratio >= pair.Recommend ? PanelTheme.TxtOk : ratio >= pair.Recommend * 0.75f ? PanelTheme.TxtWarn : PanelTheme.TxtBad;
                PanelWidgets.KVColored(_loc(pair.Name, pair.NameEn),
                    PanelWidgets.Fmt(ratio, "0.0") + ":1" + _loc("（建议 ", " (aim ") + PanelWidgets.Fmt(pair.Recommend, "0.#") + _loc("+）", "+)"), c, 132f);
            }
            PanelWidgets.Hint(_loc("数值越高越清楚。正文建议 4.5 以上、小字建议 7 以上；低于建议值的会标红。面板是半透明的，实际观感还会受背后游戏画面影响。",
                "Higher is clearer. Aim for 4.5+ for body text and 7+ for small text; anything below is flagged red. The panel is translucent, so the game behind it also affects how it looks."));
            PanelWidgets.EndCard();
        }
    }
}
