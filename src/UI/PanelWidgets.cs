/*
 * Draws the panel's IMGUI layout controls (cards, labels, buttons, text fields, toggles, sliders,
 * steppers and chip rows) using the styles cached in PanelTheme. Every function issues GUILayout
 * calls, so it must run during OnGUI after PanelTheme.EnsureBuilt has filled the styles. Each
 * input control takes the current value and returns the new one, and the caller stores it back for
 * the next frame. Begin/End pairs and horizontal groups must stay balanced within each call.
 */
using System.Globalization;
using UnityEngine;

namespace Prophecy.UI
{
    /// <summary>
    /// 面板构件。全部走 PanelTheme 的皮肤：卡片 / 行 / 胶囊都复用同一份预建样式。
    /// </summary>
    internal static class PanelWidgets
    {
        // ---------------- 卡片 ----------------

        public static void BeginCard(string title = null)
        {
            // The vertical group opened here stays open even on the untitled early return, so
            // every BeginCard needs a matching EndCard.
            GUILayout.BeginVertical(PanelTheme.Card);
            if (string.IsNullOrEmpty(title)) return;
            // A titled card gets a heading followed by a divider line; an untitled card starts
            // directly with its content.
            GUILayout.Label(title, PanelTheme.CardTitle);
            Divider();
        }

        public static void EndCard()
        {
            GUILayout.EndVertical();
        }

        public static void Divider()
        {
            // Reserves a 1 px high strip across the full width, then adds 4 px of space so the
            // next row does not touch the line.
            var rect = GUILayoutUtility.GetRect(1f, 1f, GUILayout.ExpandWidth(true));
            GUI.Box(rect, GUIContent.none, PanelTheme.Divider);
            GUILayout.Space(4f);
        }

        public static void Info(string text)
        {
            GUILayout.Label(text, PanelTheme.Sub);
        }

        public static void Hint(string text)
        {
            GUILayout.Label(text, PanelTheme.Hint);
        }

        /// <summary>槽位说明用的小标签（固定宽度，与紧随其后的下拉框/滑块配对）。</summary>
        public static void Caption(string text, float width)
        {
            // A fixed width lines up the controls that follow across several rows.
            GUILayout.Label(text, PanelTheme.Sub, GUILayout.Width(width));
        }

        /// <summary>
        /// 「键：值」一行。值用强调色，键用弱化色。
        /// </summary>
        public static void KV(string label, string value, float labelWidth = 96f)
        {
            GUILayout.BeginHorizontal();
            // The key column has a fixed width, so values in stacked rows start at the same x.
            GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
            GUILayout.Label(value, PanelTheme.Value);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// 「键：值」一行，值按语义染色（ok / warn / bad）。
        /// </summary>
        public static void KVColored(string label, string value, Color color, float labelWidth = 96f)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
            // Works on a copy so the shared PanelTheme.Value style keeps its accent color for
            // other rows.
            var s = new GUIStyle(PanelTheme.Value);
            s.normal.textColor = color;
            GUILayout.Label(value, s);
            GUILayout.EndHorizontal();
        }

        // ---------------- 按钮 ----------------

        /// <summary>胶囊按钮。返回本帧是否被点击。</summary>
        public static bool Btn(string label, float width, GUIStyle style = null, float height = 21f)
        {
            // A null style falls back to the standard theme button.
            return GUILayout.Button(label, style ?? PanelTheme.Button,
                GUILayout.Width(width), GUILayout.Height(height));
        }

        /// <summary>铺满横向的主要操作按钮。</summary>
        public static bool BtnWide(string label, GUIStyle style = null, float height = 23f)
        {
            return GUILayout.Button(label, style ?? PanelTheme.Button,
                GUILayout.ExpandWidth(true), GUILayout.Height(height));
        }

        // ---------------- 文本框 / 开关 ----------------

        /// <summary>单行文本框。返回编辑后的文本。</summary>
        public static string TextBox(string value, float width)
        {
            // A null value is shown as empty text and comes back as an empty string.
            return GUILayout.TextField(value ?? string.Empty, PanelTheme.Field,
                GUILayout.Width(width), GUILayout.Height(20f));
        }

        /// <summary>复选项（一行一条，下面可跟灰色说明）。返回新值。</summary>
        public static bool ToggleRow(bool value, string label, string hint = null)
        {
            // The two leading spaces add extra gap between the checkbox and its label. The hint is
            // drawn under the toggle even when the toggle is off.
            var state = GUILayout.Toggle(value, "  " + label, PanelTheme.Toggle);
            if (!string.IsNullOrEmpty(hint)) Hint(hint);
            return state;
        }

        // ---------------- 滑块 / 数值 ----------------

        /// <summary>带当前值显示的滑块行。返回新值。</summary>
        public static float SliderRow(string label, float value, float min, float max,
            string format = "0.##", float labelWidth = 118f, float valueWidth = 56f)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
            // The value label to the right shows v, the value from this frame, so it tracks the
            // thumb while dragging.
            var v = GUILayout.HorizontalSlider(value, min, max,
                PanelTheme.SliderTrack, PanelTheme.SliderThumb,
                GUILayout.Height(18f));
            GUILayout.Label(Fmt(v, format), PanelTheme.Value, GUILayout.Width(valueWidth));
            GUILayout.EndHorizontal();
            return v;
        }

        /// <summary>整数步进行（用于离散量）。返回新值。</summary>
        public static float NumberRow(string label, float value, float step, float min, float max,
            string format = "0", float labelWidth = 118f, float valueWidth = 60f)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(labelWidth));
            if (GUILayout.Button("－", PanelTheme.Mini, GUILayout.Width(26f), GUILayout.Height(18f)))
            {
                // The result is rounded to a whole number and then clamped. For example, value 3
                // with step 1 and max 3 stays at 3 after pressing plus.
                value = Mathf.Clamp(Mathf.Round(value - step), min, max);
            }
            // The label is drawn between the two buttons and already shows the value changed by
            // minus in this same call.
            GUILayout.Label(Fmt(value, format), PanelTheme.Value, GUILayout.Width(valueWidth));
            if (GUILayout.Button("＋", PanelTheme.Mini, GUILayout.Width(26f), GUILayout.Height(18f)))
            {
                value = Mathf.Clamp(Mathf.Round(value + step), min, max);
            }
            // The flexible space pushes the stepper to the left instead of spreading it across the
            // row.
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            return value;
        }

        // ---------------- 单选芯片 ----------------

        /// <summary>横向一排单选芯片。返回被点中的索引；没点中返回 -1。</summary>
        public static int ChipRow(string[] labels, int selected, float width = 62f)
        {
            // Stays -1 unless a chip is clicked. Clicking the chip that is already selected still
            // returns its index.
            var clicked = -1;
            GUILayout.BeginHorizontal();
            for (var i = 0; i < labels.Length; i++)
            {
                // Only the chip whose index equals selected gets the highlighted style; a selected
                // value out of range highlights none.
                var on = selected == i;
                if (GUILayout.Button(labels[i], on ? PanelTheme.ChipOn : PanelTheme.Chip,
                    GUILayout.Width(width), GUILayout.Height(20f)))
                {
                    clicked = i;
                }
            }
            // The flexible space keeps the chips packed at their fixed widths on the left.
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            return clicked;
        }

        // ---------------- 数字格式 ----------------

        public static string Fmt(float value, string format)
        {
            // InvariantCulture always uses '.' as the decimal point; with "0.##", 1.5 shows as
            // "1.5" and 2 as "2".
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
