/*
 * Starts the mod when BepInEx loads the plugin. It stores a static instance, initializes
 * configuration, then creates two GameObjects that survive scene loads: one carries the overlay
 * renderer and one carries a PanelHost wired to a ProphecyPanel. Every frame, Update drives
 * ExtraInfoOverlay.UpdateOverlay while the overlay object's OnGUI draws. On destruction both
 * objects are destroyed and the overlay is cleaned up. Log reads Instance, so it only works after
 * Awake has set it.
 */
using System;
using BepInEx;
using UnityEngine;
using Prophecy.UI;

namespace Prophecy
{
    [BepInPlugin("com.peak.prophecy", "Prophecy", "1.0.3")]
    public class Plugin : BaseUnityPlugin
    {
        private GameObject _overlayObject;
        private GameObject _panelObject;

        public static Plugin Instance { get; private set; }

        public static BepInEx.Logging.ManualLogSource Log => Instance.Logger;

        private void Awake()
        {
            // Instance must be set first because Log goes through it. Config must be initialized
            // before the toggle-key delegate or the status lines below read ModConfig values.
            Instance = this;
            ModConfig.Init(Config);

            _overlayObject = new GameObject("Prophecy_Overlay");
            _overlayObject.AddComponent<OverlayRenderer>();
            DontDestroyOnLoad(_overlayObject);

            // Theme hooks are assigned before the panel host exists, so they are already in place
            // when its first Draw calls PanelTheme.EnsureBuilt.
            PanelTheme.Log = msg => Logger.LogInfo(msg);
            PanelTheme.PaletteSync = ProphecyPalette.Sync;

            _panelObject = new GameObject("Prophecy_Panel");
            DontDestroyOnLoad(_panelObject);
            PanelHost host = _panelObject.AddComponent<PanelHost>();
            host.Panel = new ProphecyPanel();
            // PanelHost calls this delegate every frame, so a new key value in config takes effect
            // without reloading.
            host.ToggleKey = () => ModConfig.PanelKey.Value;
            host.LogError = msg => Logger.LogError(msg);

            Logger.LogInfo("[Prophecy] v1.0.3 已加载");
            Logger.LogInfo(string.Format("  大幽灵追踪: {0}", ModConfig.Enabled_BigGhostTracker.Value));
            Logger.LogInfo(string.Format("  龙卷风追踪: {0}", ModConfig.Enabled_TornadoTracker.Value));
            Logger.LogInfo(string.Format("  木桥承载: {0}", ModConfig.Enabled_BridgeCapacity.Value));
            Logger.LogInfo(string.Format("  雪山风暴倒计时: {0}", ModConfig.Enabled_SnowStormTimer.Value));
            Logger.LogInfo(string.Format("  森蕈风倒计时: {0}", ModConfig.Enabled_FungusWindTimer.Value));
            Logger.LogInfo(string.Format("  雨林下雨计时: {0}", ModConfig.Enabled_RainTimer.Value));
        }

        private void Update()
        {
            try { ExtraInfoOverlay.UpdateOverlay(); }
            catch (Exception e) { Logger.LogWarning("主循环异常: " + e); }
        }

        private void OnDestroy()
        {
            if (_panelObject != null) Destroy(_panelObject);
            if (_overlayObject != null) Destroy(_overlayObject);
            ExtraInfoOverlay.Cleanup();
        }
    }
}
