/*
 * Implements a scalable IMGUI window shell. A host calls Toggle on a key, Tick every frame and
 * Draw from OnGUI. Draw applies a uniform scale matrix, clamps size and position in unscaled
 * units, then lays out the title bar, tab column, status strip, scrolling tab body and footer.
 * Subclasses supply the title, labels and DrawTab, and may override sizes, localisation and scale
 * persistence. Cursor visibility is forced on while the window is shown and restored when it is
 * hidden. Key capture is started from KeyBindRow and handled at the top of Draw, which routes the
 * next key press to a setter.
 */
using System;
using UnityEngine;

namespace Prophecy.UI
{
    /// <summary>
    /// IMGUI 窗口外壳：标题栏、侧栏页签、按模块切换的正文区、可拖拽改尺寸、缩放。
    /// 每个模块的面板继承它，只负责 DrawTab / 它自己那几个配置项。
    /// </summary>
    internal abstract class ModPanelBase
    {
        protected const float TitleBarHeight = 32f;
        /// <summary>
        /// These bounds clamp both the loaded scale and every SetScale call.
        /// </summary>
        private const float MinScale = 0.6f;
        private const float MaxScale = 2.5f;
        /// <summary>
        /// Each zoom button moves the scale by this step. SetScale rounds to two decimals, so three
        /// presses from 1.0 give exactly 1.3 rather than accumulating float drift.
        /// </summary>
        protected const float ScaleStep = 0.1f;

        private bool _visible;
        private int _tab;
        /// <summary>
        /// Window rect in unscaled GUI units. Only WindowRectPixels multiplies it by the scale.
        /// </summary>
        private Rect _rect;
        private float _scale = 1f;
        /// <summary>
        /// LoadScale is deferred to the first visible Draw. Until then WindowRectPixels treats the
        /// scale as 1.
        /// </summary>
        private bool _scaleLoaded;
        /// <summary>
        /// True from a mouse-down on the resize corner until the next mouse-up.
        /// </summary>
        private bool _resizing;
        private Vector2 _scroll;
        private string _toast;
        /// <summary>
        /// Compared against unscaled time, so toasts still expire while the game's time scale is
        /// changed or zero.
        /// </summary>
        private float _toastUntil;
        /// <summary>
        /// _savedCursorVisible holds the cursor state from before the panel forced it visible.
        /// _cursorForced ensures that state is captured once and not overwritten every frame.
        /// </summary>
        private bool _savedCursorVisible;
        private bool _cursorForced;

        // 正在录入的按键绑定：按下的键直接交给 setter，然后结束录入。
        private Action<KeyCode> _captureSetter;
        /// <summary>
        /// A non-null token is the only flag for capture mode. It is compared by reference to tell
        /// which KeyBindRow is waiting.
        /// </summary>
        private object _captureToken;

        /// <summary>
        /// DefaultWidth and DefaultHeight are virtual and are read in the base constructor, so
        /// overrides run before the subclass constructor body and must not rely on its fields.
        /// </summary>
        protected ModPanelBase() { _rect = new Rect(28f, 28f, DefaultWidth, DefaultHeight); }

        // ----- 子类扩展点 -----

        protected abstract string Title { get; }
        protected abstract string[] TabLabels { get; }
        /// <summary>
        /// Called inside the scroll view with the selected tab index, which starts at 0.
        /// </summary>
        protected abstract void DrawTab(int index);

        /// <summary>
        /// Id passed to GUI.Window. Windows drawn in the same frame need distinct ids.
        /// </summary>
        protected virtual int WindowId => 61851;
        protected virtual string TitleNote => null;
        protected virtual void DrawStatusStrip() { }
        protected virtual void OnOpen() { }
        protected virtual void OnTabChanged(int index) { }
        protected virtual float MinWidth => 560f;
        protected virtual float MaxWidth => 1100f;
        protected virtual float MinHeight => 320f;
        protected virtual float MaxHeight => 1000f;
        protected virtual float NavWidth => 104f;
        protected virtual float DefaultWidth => 700f;
        protected virtual float DefaultHeight => 560f;
        protected virtual float LoadScale() => 1f;
        protected virtual void SaveScale(float value) { }
        protected virtual void DrawNavFooter() { }
        protected virtual void DrawFooterHint() { }
        protected virtual void DrawFooterExtras() { }
        /// <summary>
        /// The default always returns the Chinese text. Every built-in label goes through this, so
        /// an override switches the whole shell's language.
        /// </summary>
        protected virtual string Loc(string chinese, string english) => chinese;

        public bool Visible => _visible;

        /// <summary>供覆盖层计算屏幕坐标。</summary>
        public Rect WindowRectPixels() => new Rect(
            _rect.x * (_scaleLoaded ? _scale : 1f), _rect.y * (_scaleLoaded ? _scale : 1f),
            _rect.width * (_scaleLoaded ? _scale : 1f), _rect.height * (_scaleLoaded ? _scale : 1f));

        /// <summary>
        /// Opening calls OnOpen. Closing drops any pending key capture so its setter can't fire
        /// while the window is hidden. The cursor is updated immediately rather than on the next
        /// Tick.
        /// </summary>
        public void Toggle()
        {
            _visible = !_visible;
            if (_visible) OnOpen(); else CancelCapture();
            UpdateCursor();
        }

        /// <summary>
        /// Used by the × button and by the host's OnDestroy. Repeated calls are harmless, and each
        /// one restores the cursor if it was forced.
        /// </summary>
        public void Close()
        {
            _visible = false;
            CancelCapture();
            UpdateCursor();
        }

        /// <summary>每帧调用一次，让光标跟随面板显示状态。</summary>
        public void Tick() => UpdateCursor();

        /// <summary>在底栏显示一条短提示。</summary>
        public void Toast(string text, float seconds = 2.5f) => Notify(text, seconds);

        protected int CurrentTab => _tab;

        /// <summary>当前是否正在等用户按下某个键；正在等时别把它还给游戏。</summary>
        public bool IsCapturingKey => _captureToken != null;

        /// <summary>
        /// The toast replaces the footer hint until the given number of seconds of real time has
        /// passed.
        /// </summary>
        protected void Notify(string text, float seconds = 2.5f)
        {
            _toast = text;
            _toastUntil = Time.unscaledTime + seconds;
        }

        #region 标题栏（扩展点）
        // 标题栏里的 “×” 永远在最右；扩展点让子类在它左边往里塞额外的小按钮。
        // 返回值是下一个控件的横坐标。
        protected virtual float DrawTitleBarExtras(float x) => x;
        #endregion

        /// <summary>
        /// While visible, this saves the original cursor state only on the first call, then
        /// re-asserts visibility each frame in case something else hides it. After hiding, it
        /// restores the saved state exactly once.
        /// </summary>
        private void UpdateCursor()
        {
            if (_visible)
            {
                if (!_cursorForced) { _savedCursorVisible = Cursor.visible; _cursorForced = true; }
                if (!Cursor.visible) Cursor.visible = true;
            }
            else if (_cursorForced)
            {
                _cursorForced = false;
                Cursor.visible = _savedCursorVisible;
            }
        }

        // ----- 绘制入口 -----

        public void Draw()
        {
            if (!_visible) return;

            // The scale is loaded lazily and clamped, so a stored 3.0 becomes 2.5.
            if (!_scaleLoaded) { _scaleLoaded = true; _scale = Mathf.Clamp(LoadScale(), MinScale, MaxScale); }
            PanelTheme.EnsureBuilt();
            // Capture runs before the window is laid out, so the key event is used up before any
            // control inside the window sees it.
            HandleKeyCapture();

            var saved = GUI.matrix;
            // Under this matrix every rect below is in unscaled units, so the screen size is
            // divided by the scale to match.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(_scale, _scale, 1f));
            _rect.width = Mathf.Clamp(_rect.width, MinWidth, MaxWidth);
            _rect.height = Mathf.Clamp(_rect.height, MinHeight, MaxHeight);
            float sw = Screen.width / _scale, sh = Screen.height / _scale;
            // Keeps at least 120 units of the window horizontally on screen and the top edge at
            // least 40 units above the bottom. For example, at width 1920 and scale 2, sw is 960,
            // so x is at most 840. Max(0, …) keeps the upper bound valid on very small screens.
            _rect.x = Mathf.Clamp(_rect.x, -_rect.width + 120f, Mathf.Max(0f, sw - 120f));
            _rect.y = Mathf.Clamp(_rect.y, 0f, Mathf.Max(0f, sh - 40f));

            // GUI.Window returns the rect after dragging, so assigning it back keeps the move.
            _rect = GUI.Window(WindowId, _rect, DrawWindowInternal, GUIContent.none, PanelTheme.Window);
            GUI.matrix = saved;
        }

        private void DrawWindowInternal(int id)
        {
            DrawTitleBar();
            // The title bar uses absolute rects that layout doesn't know about, so 38 units are
            // reserved beneath it: 32 for the bar and 6 for spacing.
            GUILayout.Space(38f);
            GUILayout.BeginHorizontal();
            DrawNav();
            GUILayout.BeginVertical();
            GUILayout.Space(2f);
            DrawStatusStrip();
            _scroll = GUILayout.BeginScrollView(_scroll, false, false, GUIStyle.none, GUI.skin.verticalScrollbar,
                PanelTheme.Scroll, GUILayout.ExpandHeight(true));
            DrawTab(_tab);
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
            GUILayout.Space(8f);
            GUILayout.EndHorizontal();
            DrawFooter();
            DrawResizeHandle();
            // Called last so controls drawn earlier get mouse events first. The drag strip stops
            // 120 units short of the right edge, leaving the × button and title extras clickable.
            GUI.DragWindow(new Rect(0f, 0f, _rect.width - 120f, TitleBarHeight));
        }

        private void DrawTitleBar()
        {
            GUI.Box(new Rect(0f, 0f, _rect.width, TitleBarHeight), GUIContent.none, PanelTheme.TitleBar);
            float tw = PanelTheme.TitleText.CalcSize(new GUIContent(Title)).x;
            GUI.Label(new Rect(12f, 0f, tw + 6f, TitleBarHeight), Title, PanelTheme.TitleText);
            if (!string.IsNullOrEmpty(TitleNote))
                GUI.Label(new Rect(12f + tw + 8f, 0f, 320f, TitleBarHeight), TitleNote, PanelTheme.TitleNote);
            // The × button is 26 units wide with an 8-unit right margin. Its left edge is passed
            // to DrawTitleBarExtras so extras are placed leftward from it.
            float right = _rect.width - 8f - 26f;
            if (GUI.Button(new Rect(right, 6f, 26f, 20f), "×", PanelTheme.Button)) Close();
            DrawTitleBarExtras(right);
        }

        private void DrawNav()
        {
            GUILayout.BeginVertical(PanelTheme.NavBg, GUILayout.Width(NavWidth), GUILayout.ExpandHeight(true));
            var labels = TabLabels;
            for (int i = 0; i < labels.Length; i++)
            {
                bool on = _tab == i;
                // Clicking the tab that is already selected does nothing, so OnTabChanged only
                // fires on a real change.
                if (GUILayout.Button(labels[i], on ? PanelTheme.NavItemOn : PanelTheme.NavItem, GUILayout.Height(26f))
                    && !on) { _tab = i; OnTabChanged(i); }
            }
            GUILayout.FlexibleSpace();
            DrawNavFooter();
            GUILayout.EndVertical();
        }

        private void DrawFooter()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(8f);
            GUILayout.Label(Loc("缩放", "Zoom"), PanelTheme.Hint, GUILayout.Width(30f));
            if (GUILayout.Button("－", PanelTheme.Mini, GUILayout.Width(24f), GUILayout.Height(18f))) SetScale(_scale - ScaleStep);
            GUILayout.Label(PanelWidgets.Fmt(_scale, "0.0") + "x", PanelTheme.Sub, GUILayout.Width(32f));
            if (GUILayout.Button("＋", PanelTheme.Mini, GUILayout.Width(24f), GUILayout.Height(18f))) SetScale(_scale + ScaleStep);
            if (GUILayout.Button(Loc("重置", "Reset"), PanelTheme.Mini, GUILayout.Width(38f), GUILayout.Height(18f))) SetScale(1f);
            DrawFooterExtras();
            GUILayout.Space(10f);
            if (!string.IsNullOrEmpty(_toast) && Time.unscaledTime < _toastUntil)
            {
                var s = new GUIStyle(PanelTheme.Sub) { normal = { textColor = PanelTheme.TxtOk } };
                GUILayout.Label(_toast, s);
            }
            else DrawFooterHint();
            GUILayout.FlexibleSpace();
            GUILayout.Space(18f);
            GUILayout.EndHorizontal();
            GUILayout.Space(4f);
        }

        private void DrawResizeHandle()
        {
            // A 14-unit square placed 16 units in from the bottom-right corner of the window.
            Rect handle = new Rect(_rect.width - 16f, _rect.height - 16f, 14f, 14f);
            GUI.Label(handle, "◢", PanelTheme.Hint);
            Event e = Event.current;
            if (e == null) return;
            // Every branch calls Use on the event, so the window drag and other controls don't
            // also react to the resize gesture.
            if (e.type == EventType.MouseDown && handle.Contains(e.mousePosition)) { _resizing = true; e.Use(); }
            else if (_resizing && e.type == EventType.MouseDrag)
            {
                // Mouse positions inside the window function are window-local, so the new size is
                // the cursor position plus 8, clamped. Dragging to (650, 400) gives 658 × 408.
                _rect.width = Mathf.Clamp(e.mousePosition.x + 8f, MinWidth, MaxWidth);
                _rect.height = Mathf.Clamp(e.mousePosition.y + 8f, MinHeight, MaxHeight);
                e.Use();
            }
            else if (_resizing && e.type == EventType.MouseUp) { _resizing = false; e.Use(); }
        }

        // ----- 缩放 -----

        protected void SetScale(float value)
        {
            // Rounds to hundredths before clamping, then persists through SaveScale, so every path
            // (buttons, reset, subclass calls) stores the same value that is displayed.
            _scale = Mathf.Clamp(Mathf.Round(value * 100f) / 100f, MinScale, MaxScale);
            SaveScale(_scale);
        }

        protected float Scale => _scale;

        // ----- 按键绑定行（各模块共用一次） -----

        /// <summary>
        /// 一行“标签 + 当前按键 + 改键按钮”。录入时按下的键直接交给 setter；Esc 取消录入。
        /// </summary>
        protected void KeyBindRow(string label, KeyCode current, Action<KeyCode> setter, object token, string hint = null)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, PanelTheme.Sub, GUILayout.Width(132f));
            // Reference equality on the token decides which row shows the prompt, so each row
            // needs its own distinct token object.
            bool capturing = _captureToken != null && _captureToken == token;
            string shown = capturing ? Loc("请按下任意键…", "Press any key...")
                : current == KeyCode.None ? Loc("未绑定", "Not bound") : current.ToString();
            if (GUILayout.Button(shown, capturing ? PanelTheme.ChipOn : PanelTheme.Button, GUILayout.Width(140f), GUILayout.Height(21f)))
            {
                if (capturing) CancelCapture();
                else { _captureSetter = setter; _captureToken = token; GUIUtility.keyboardControl = 0;
                    Notify(Loc("按 Esc 可取消设置。", "Press Esc to cancel."), 4f); }
            }
            // Clear writes KeyCode.None, which the row then shows as not bound. It does not end a
            // capture already in progress.
            if (GUILayout.Button(Loc("清除", "Clear"), PanelTheme.Mini, GUILayout.Width(46f), GUILayout.Height(21f)) && setter != null) setter(KeyCode.None);
            GUILayout.EndHorizontal();
            if (!string.IsNullOrEmpty(hint)) GUILayout.Label(hint, PanelTheme.Hint);
        }

        /// <summary>
        /// Only a KeyDown with a real key code ends capture. Escape cancels without calling the
        /// setter, so Escape itself can never be bound. Using the event stops the same key press
        /// from reaching anything else.
        /// </summary>
        private void HandleKeyCapture()
        {
            if (_captureToken == null) return;
            Event e = Event.current;
            if (e == null || e.type != EventType.KeyDown) return;
            KeyCode key = e.keyCode;
            if (key == KeyCode.None) return;
            if (key == KeyCode.Escape) Notify(Loc("已取消按键设置。", "Key binding cancelled."), 2.5f);
            else { _captureSetter?.Invoke(key); Notify(Loc("已设置为 ", "Set to ") + key, 2.5f); }
            CancelCapture();
            e.Use();
        }

        private void CancelCapture()
        {
            _captureSetter = null;
            _captureToken = null;
        }
    }
}
