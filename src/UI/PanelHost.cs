/*
 * Connects Unity's MonoBehaviour callbacks to a ModPanelBase. Update polls the injected toggle key
 * and ticks the panel, OnGUI draws it, and OnDestroy closes it so a forced cursor is restored.
 * Exceptions from key handling and drawing go to the injected LogError instead of escaping.
 */
using System;
using UnityEngine;

namespace Prophecy.UI
{
    /// <summary>
    /// 面板的 IMGUI 宿主组件，挂在单独的 GameObject 上。
    /// 宿主对面板一无所知：开关键从哪来、报错写到哪儿，都由调用方注入。
    /// </summary>
    internal sealed class PanelHost : MonoBehaviour
    {
        public ModPanelBase Panel { get; set; }
        public Func<KeyCode> ToggleKey { get; set; } = () => KeyCode.F2;
        public Action<string> LogError { get; set; } = msg => Debug.LogError("[面板] " + msg);

        private void Update()
        {
            if (Panel == null) return;
            try
            {
                KeyCode key = ToggleKey != null ? ToggleKey() : KeyCode.None;
                if (key != KeyCode.None && Input.GetKeyDown(key)) Panel.Toggle();
            }
            catch (Exception e) { if (LogError != null) LogError("按键处理异常：" + e.Message); }
            // Tick is outside the try block, so the cursor keeps following the panel's visibility
            // even when key handling throws.
            Panel.Tick();
        }

        private void OnGUI()
        {
            try { if (Panel != null) Panel.Draw(); }
            catch (Exception e) { if (LogError != null) LogError("绘制面板异常：" + e); }
        }

        private void OnDestroy()
        {
            if (Panel != null) Panel.Close();
        }
    }
}
