/*
 * Collects timers and status readings for the big ghost, tornadoes, breakable bridges, snow storm
 * or fungus wind zones, and rain zones, then draws them as IMGUI labels. Game types and fields are
 * found by name through reflection once, in Initialize, and a feature whose type or field is
 * missing produces no text. UpdateOverlay runs each enabled feature on its own interval; the
 * collector stores its latest string with a timestamp, and that string is queued into _uiTexts
 * while it is younger than HOLD_TIME. OnGUI draws the queue. GetCurrentBiome gates the
 * biome-specific collectors, and when the biome changes it clears the once-per-map diagnostics and
 * the spawn-tracking state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

namespace Prophecy
{
    /// <summary>
    /// 额外信息覆盖层。
    /// 采集: 大幽灵、龙卷风、木桥承载、雪风暴/森蕈风、雨林下雨。
    /// 绘制: 世界文字、UI 文字。
    ///
    /// 每项功能独立:用反射拿到对应类与字段,找不到就静默跳过,不影响其它功能与游戏。
    /// 采集到的内容先进队列,由 OnGUI 统一绘制,字体大小与背景均可自定义。
    /// </summary>
    public static partial class ExtraInfoOverlay
    {
        // === 队列 ===
        private static readonly List<WorldText> _worldTexts = new List<WorldText>();
        /// <summary>
        /// UpdateOverlay removes each feature's previous entry by keyword before queuing its
        /// current one, so this list does not grow from frame to frame.
        /// </summary>
        private static readonly List<UIText> _uiTexts = new List<UIText>();

        // === GUIStyle(随字体大小重建) ===
        private static int _lastWorldFontSize = -1;
        /// <summary>
        /// These hold the font sizes the cached styles were built with. Starting at -1 makes the
        /// first RebuildStyles build the styles even when the configured size equals the previous
        /// one.
        /// </summary>
        private static int _lastUIFontSize = -1;

        // === 摄像机缓存 ===
        private static Camera _mainCamera;

        // === 背景纹理 ===
        private static Texture2D _bgTexture;

        // === 采集间隔 ===
        private const float COLLECT_INTERVAL = 1.0f;                    // 通用:1秒采集
        /// <summary>
        /// Each interval is checked against the matching _last...CollectTime using Time.time. The
        /// bridge interval applies only while the local character is reaching.
        /// </summary>
        private const float BIG_GHOST_INTERVAL = 0.3f;                  // 大幽灵:0.3秒采集
        private const float TORNADO_INTERVAL = 0.2f;                    // 龙卷风:0.2秒采集
        private const float BRIDGE_CHECK_INTERVAL = 0.2f;               // 木桥:0.2秒采集
        private const float BRIDGE_RAY_MAX_DIST = 20f;                  // 准星射线检测距离
        private const float BRIDGE_SPHERE_RADIUS = 0.25f;               // 射线未命中时的球体容错
        private const float BRIDGE_UNDER_MAX_DIST = 3f;                 // 脚下桥判定距离
        private const float BRIDGE_MISS_DIAG_INTERVAL = 2f;             // 取不到桥时的诊断日志节流
        private const float STORMWIND_INTERVAL = 0.5f;                  // 雪风暴/森蕈风:0.5秒采集
        private const float RAIN_INTERVAL = 0.5f;                       // 雨林下雨:0.5秒采集

        /// <summary>
        /// These are the last collection times. A feature collects again once now minus this value
        /// reaches its interval; for example, the big ghost collects at 10.0, skips at 10.2, and
        /// collects again at 10.3.
        /// </summary>
        private static float _lastBigGhostCollectTime = 0f;
        private static float _lastTornadoCollectTime = 0f;
        private static float _lastSnowStormCollectTime = 0f;
        private static float _lastFungusWindCollectTime = 0f;
        private static float _lastRainCollectTime = 0f;

        // === UI 采集结果悬置 ===
        // 雪风暴
        private static string _heldSnowStormText = null;
        /// <summary>
        /// Every held text/time pair works the same way: a collector writes both fields, and
        /// UpdateOverlay shows the text only while now - time &lt; HOLD_TIME. The -999 start keeps
        /// the check false until the first write.
        /// </summary>
        private static float _heldSnowStormTime = -999f;

        // 雨林下雨
        private static string _heldRainText = null;
        /// <summary>
        /// A CollectRainInfo call that finds no zone leaves this text untouched, so the last
        /// reading expires on its own after HOLD_TIME.
        /// </summary>
        private static float _heldRainTime = -999f;

        // 森蕈风
        private static string _heldFungusWindText = null;
        /// <summary>
        /// This text is set to null whenever the biome gate in UpdateOverlay blocks fungus wind
        /// collection.
        /// </summary>
        private static float _heldFungusWindTime = -999f;

        // 龙卷风
        private static string _heldTornadoText = null;
        /// <summary>
        /// CollectTornadoInfo sets this to null outside Mesa and when the master client finds no
        /// spawner.
        /// </summary>
        private static float _heldTornadoTime = -999f;

        // 大幽灵
        private static string _heldBigGhostText = null;
        private static float _heldBigGhostTime = -999f;

        // UI采集结果统一悬置1.5秒
        private const float HOLD_TIME = 1.5f;

        // === 木桥采集 ===
        private static float _lastBridgeCheckTime = 0f;
        /// <summary>
        /// CollectBridgeInfo writes this text and _lastBridgeShowTime. If no bridge is found, both
        /// are left as they were, so the text disappears once HOLD_TIME has passed since the last
        /// hit.
        /// </summary>
        private static string _lastBridgeText = null;
        private static float _lastBridgeShowTime = -999f;
        private const float BRIDGE_HOLD_TIME = 1.5f; // 准星不再对准桥后文字悬置 1.5 秒
        // 木桥诊断(节流:最多 30 次,只在取不到桥时记录场景概况)
        private static readonly RaycastHit[] _bridgeRayHits = new RaycastHit[32];
        /// <summary>
        /// The miss-diagnostic count and time are reset on a biome change. _bridgeUnderMismatchDiag
        /// is not, so it caps mismatch logs at 5 for the life of the type.
        /// </summary>
        private static int _bridgeMissDiagCount = 0;
        private static float _lastBridgeMissDiagTime = -999f;
        private static int _bridgeUnderMismatchDiag = 0;

        // === 诊断:当前 biome 变化日志(排查坐标/地图误判) ===
        private static Biome.BiomeType _lastLoggedBiome = (Biome.BiomeType)(-2);

        // === 反射 ===
        private static Type _itemType;
        private static FieldInfo _itemDestroyTickField;
        private static FieldInfo _itemItemIdField;
        private static FieldInfo _itemMainRendererField;

        private static Type _ghostBallSpawnerType;
        private static FieldInfo _ghostCurrentSpawnTimeField;
        private static FieldInfo _ghostTickField;
        private static FieldInfo _ghostCurrentBallField;
        private static FieldInfo _ghostTimeBetweenSpawnsField;

        private static Type _ghostBallType;
        private static PropertyInfo _ghostBallTargetProperty;

        /// <summary>
        /// GetCurrentBiome resets these two fields, along with the tornado pair, whenever the biome
        /// changes.
        /// </summary>
        private static bool _ghostWasPresent = false;
        private static float _lastGhostSpawnTime = -999f;

        private static Type _tornadoSpawnerType;
        private static FieldInfo _tornadoUntilNextField;

        private static Type _tornadoType;
        /// <summary>
        /// This is the rising-edge flag for tornado presence. _lastTornadoSpawnTime is stamped only
        /// on a false-to-true transition, so a tornado that persists keeps its original start time.
        /// </summary>
        private static bool _tornadoWasPresent = false;
        // 非房主只能观测龙卷风实例是否存在,据此估算生成时间
        private static float _lastTornadoSpawnTime = -999f;

        private static Type _breakableBridgeType;
        private static Type _jungleVineType;
        private static FieldInfo _bridgeHoldsPeopleField;
        private static FieldInfo _bridgePeopleOnBridgeField;
        private static FieldInfo _bridgePeopleDictField;
        private static FieldInfo _bridgeIsShakingField;
        private static FieldInfo _bridgeIsBreakingField;
        private static FieldInfo _bridgeIsFallenField;

        private static Type _windChillZoneType;
        private static FieldInfo _windActiveField;
        private static FieldInfo _windUntilSwitchField;
        private static FieldInfo _windInsideBoundsField;
        private static FieldInfo _windDisableSettingField;
        private static FieldInfo _windBoundsField;

        // 风区归属校验:按距离判断风区是否属于当前群系。
        // 区分雪风暴/森蕈风看子物体 StormVisual.stormType(0 雨 / 1 雪 / 2 风)。
        private const float BIOME_ZONE_MAX_DISTANCE = 300f;             // 风区中心点距离阈值
        private const float BIOME_ZONE_BOUNDS_MARGIN = 100f;            // Bounds 最近点距离阈值

        /// <summary>
        /// The stormType values read from StormVisual are compared with 0, 1 and 2 in
        /// ReadStormType.
        /// </summary>
        private static Type _stormVisualType;
        private static FieldInfo _stormTypeField;
        private static Type _biomeType;
        private static FieldInfo _biomeTypeField;
        /// <summary>
        /// This reads the current MapSegment's _biome, used as a second biome check in
        /// ZoneMatchesCurrentBiome.
        /// </summary>
        private static FieldInfo _mapSegmentBiomeField;

        // 优先 FindObjectsByType(Type, FindObjectsSortMode),没有时退回 FindObjectsOfType(Type)。
        private static MethodInfo _findObjectsByTypeMethod;
        private static MethodInfo _findObjectByTypeMethod;
        private static bool _findMethodTakesSortMode; // true = FindObjectsByType(Type, FindObjectsSortMode)

        /// <summary>
        /// This invokes the cached single-object finder through the shared one-slot argument array.
        /// It returns null when the type or method is missing, or when the call throws.
        /// </summary>
        private static object FindObjectByTypeCached(Type type)
        {
            if (type == null || _findObjectByTypeMethod == null) return null;
            try
            {
                _findByTypeSingleArgs[0] = type;
                return _findObjectByTypeMethod.Invoke(null, _findByTypeSingleArgs);
            }
            catch { return null; }
        }

        /// <summary>
        /// Returning this shared empty array instead of null lets callers loop over the result
        /// without a null check.
        /// </summary>
        private static readonly object[] EmptyObjects = new object[0];

        // 反射调用共用的参数数组(避免每次调用都分配)
        private static readonly object[] _findByTypeArgs = new object[2];  // Type + FindObjectsSortMode
        private static readonly object[] _findByTypeSingleArgs = new object[1]; // FindFirstObjectByType(Type)

        /// <summary>
        /// This fills the shared two-slot argument array and invokes the cached multi-object
        /// finder. The sort mode is written only when the resolved method takes one. Any exception
        /// returns EmptyObjects. The cast works because UnityEngine.Object[] converts to object[].
        /// </summary>
        private static object[] FindObjectsByTypeCached(Type type)
        {
            if (type == null || _findObjectsByTypeMethod == null) return EmptyObjects;
            try
            {
                _findByTypeArgs[0] = type;
                if (_findMethodTakesSortMode) _findByTypeArgs[1] = FindObjectsSortMode.None;
                return (object[])_findObjectsByTypeMethod.Invoke(null, _findByTypeArgs);
            }
            catch { return EmptyObjects; }
        }

        /// <summary>清空所有文本队列(离开/暂停时调用,避免已销毁的采集目标残留)。</summary>
        public static void ClearAllTexts()
        {
            // Both queues are emptied, so OnGUI draws nothing until UpdateOverlay queues again.
            _uiTexts.Clear();
            _worldTexts.Clear();
        }

        /// <summary>获取当前地图 biome,取不到时返回 -1。</summary>
        private static Biome.BiomeType GetCurrentBiome()
        {
            Biome.BiomeType biome;
            // A missing MapHandler singleton, or any exception from it, yields -1. The gates in
            // UpdateOverlay treat -1 as unknown and let collection go ahead.
            try { biome = Singleton<MapHandler>.Instance != null ? Singleton<MapHandler>.Instance.GetCurrentBiome() : (Biome.BiomeType)(-1); }
            catch { biome = (Biome.BiomeType)(-1); }

            // Only a change of value triggers the reset below. Repeated calls within one map
            // return the biome without side effects, even though many collectors call this several
            // times per frame.
            if (biome != _lastLoggedBiome)
            {
                _lastLoggedBiome = biome;
                // biome 变化(进本/换图)时清空一次性诊断状态,便于下一图重新排查
                _diagLoggedTags.Clear();
                _bridgeMissDiagCount = 0;
                _lastBridgeMissDiagTime = -999f;
                _tornadoWasPresent = false;
                _lastTornadoSpawnTime = -999f;
                _ghostWasPresent = false;
                _lastGhostSpawnTime = -999f;
                // This writes one log line per biome change.
                Plugin.Log.LogInfo("[Prophecy] 当前地图 biome: " + biome + "(" + (int)biome + ")");
            }
            return biome;
        }

        public static void Initialize()
        {
            // Camera.main may still be null at this point; UpdateOverlay looks it up again on
            // every call until it finds one.
            _mainCamera = Camera.main;
            // This is a single 70%-alpha black pixel. GUI.DrawTexture stretches it over each
            // label's rectangle to form the optional background.
            _bgTexture = new Texture2D(1, 1);
            _bgTexture.SetPixel(0, 0, new Color(0, 0, 0, 0.7f));
            _bgTexture.Apply();
            // Fields are cached before methods, and _initialized is set last, so a failure inside
            // caching leaves the flag false and Initialize runs again on the next call.
            CacheReflectionFields();
            CacheReflectionMethods();
            _initialized = true;
        }

        private static bool _initialized = false;

        private static void RebuildStyles()
        {
            // The float config sizes are rounded; for example, 14.6 becomes 15. Styles are rebuilt
            // only when either rounded size differs from the last build or no style exists yet.
            // This runs from OnGUI, where GUI.skin can be read.
            int worldSize = Mathf.RoundToInt(ModConfig.TextSize_World.Value);
            int uiSize = Mathf.RoundToInt(ModConfig.TextSize_UI.Value);
            if (worldSize == _lastWorldFontSize && uiSize == _lastUIFontSize && _worldStyle != null) return;
            _lastWorldFontSize = worldSize;
            _lastUIFontSize = uiSize;
            _worldStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = worldSize,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                richText = true
            };
            _uiStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = uiSize,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.UpperLeft,
                richText = true
            };
        }

        private static GUIStyle _worldStyle;
        private static GUIStyle _uiStyle;

        /// <summary>
        /// This is the collection step. OnGUI draws whatever it has queued. Each feature block
        /// removes its old entry, collects if its interval has passed, and re-queues the held text
        /// while it is still fresh.
        /// </summary>
        public static void UpdateOverlay()
        {
            if (!_initialized) Initialize();
            if (_mainCamera == null) _mainCamera = Camera.main;
            // With no camera, the queues are cleared so nothing stale stays on screen, and all
            // collection is skipped.
            if (_mainCamera == null) { ClearAllTexts(); return; }

            float now = Time.time;

            // 采集(独立 try/catch,单功能异常不影响其它功能)
            RemoveTexts("大幽灵", "Big Ghost");
            if (ModConfig.Enabled_BigGhostTracker.Value)
            {
                if (now - _lastBigGhostCollectTime >= BIG_GHOST_INTERVAL)
                {
                    _lastBigGhostCollectTime = now;
                    try { CollectBigGhostInfo(); } catch (Exception ex) { Plugin.Log.LogWarning("大幽灵采集异常: " + ex.Message); }
                }
                // The held text is queued again every call, not only on the call that collected
                // it. This keeps it on screen between collections.
                if (_heldBigGhostText != null && (now - _heldBigGhostTime) < HOLD_TIME)
                    _uiTexts.Add(new UIText { Position = new Vector2(ModConfig.UI_PosX.Value, ModConfig.UI_PosY.Value), Text = _heldBigGhostText, Color = ModConfig.Color_BigGhost });
            }

            RemoveTexts("龙卷风", "Tornado");
            if (ModConfig.Enabled_TornadoTracker.Value)
            {
                if (now - _lastTornadoCollectTime >= TORNADO_INTERVAL) { _lastTornadoCollectTime = now; try { CollectTornadoInfo(); } catch (Exception ex) { Plugin.Log.LogWarning("龙卷风采集异常: " + ex.Message); } }
                // The UI texts stack downward from UI_Pos: big ghost at +0, tornado at +50, snow
                // storm at +80, fungus wind at +110, rain at +140 pixels.
                if (_heldTornadoText != null && (now - _heldTornadoTime) < HOLD_TIME)
                    _uiTexts.Add(new UIText { Position = new Vector2(ModConfig.UI_PosX.Value, ModConfig.UI_PosY.Value + 50), Text = _heldTornadoText, Color = ModConfig.Color_Tornado });
            }

            RemoveTexts("木桥", "Bridge");
            if (ModConfig.Enabled_BridgeCapacity.Value)
            {
                // Bridge probing runs only while the local character's data reports isReaching.
                // Any exception while reading that state counts as not reaching.
                bool needBridgeCheck = false;
                try
                {
                    var lc = Character.localCharacter;
                    needBridgeCheck = lc != null && lc.data != null && lc.data.isReaching;
                }
                catch { needBridgeCheck = false; }

                if (needBridgeCheck && (now - _lastBridgeCheckTime) >= BRIDGE_CHECK_INTERVAL)
                {
                    _lastBridgeCheckTime = now;
                    try { CollectBridgeInfo(); } catch (Exception ex) { Plugin.Log.LogWarning("木桥采集异常: " + ex.Message); }

                    // 取不到桥时记录准星射线命中与场景概况(节流)
                    if (_lastBridgeText == null && _bridgeMissDiagCount < 30
                        && _breakableBridgeType != null
                        && _mainCamera != null && Character.localCharacter != null
                        && (int)GetCurrentBiome() >= 0
                        && (now - _lastBridgeMissDiagTime) >= BRIDGE_MISS_DIAG_INTERVAL)
                    {
                        // This diagnostic runs only when _lastBridgeText is null, fewer than 30
                        // logs have been written, the bridge type resolved, a camera and a
                        // character exist, the biome is known, and at least 2 s have passed since
                        // the last log.
                        _lastBridgeMissDiagTime = now;
                        try
                        {
                            Vector3 camPos = _mainCamera.transform.position;
                            Ray ray = _mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
                            // A ray from the viewport centre out to 20 m tests all layers and
                            // includes triggers, matching the settings of ProbeBridgeAt.
                            int hits = Physics.RaycastNonAlloc(ray, _bridgeRayHits, BRIDGE_RAY_MAX_DIST, ~0, QueryTriggerInteraction.Collide);
                            var sb = new System.Text.StringBuilder();
                            Transform firstHitTransform = null;
                            for (int k = 0; k < hits; k++)
                            {
                                Collider col = _bridgeRayHits[k].collider;
                                if (col == null) continue;
                                if (firstHitTransform == null) firstHitTransform = col.transform;
                                if (sb.Length > 0) sb.Append(" | ");
                                // Each hit is formatted as the hierarchy path, then "@" and the
                                // distance to one decimal, then "m/layer" and the layer number,
                                // with " | " between hits.
                                sb.AppendFormat("{0}@{1:F1}m/layer{2}", HierarchyPath(col.transform), _bridgeRayHits[k].distance, col.gameObject.layer);
                            }
                            if (sb.Length == 0) sb.Append("无命中");
                            _bridgeMissDiagCount++;
                            // The component chain is taken from the first non-null collider in
                            // buffer order. RaycastNonAlloc does not sort its results, so this is
                            // not necessarily the nearest hit.
                            string hitChain = firstHitTransform != null ? "；首命中链组件：" + HierarchyComponents(firstHitTransform) : "";
                            Plugin.Log.LogWarning("[Prophecy] 木桥诊断：相机=" + _mainCamera.name + " 原点=" + ray.origin + " 方向=" + ray.direction + " 命中" + hits + "个（" + sb + "）；场景：" + BridgeSceneSummary(camPos) + hitChain);
                        }
                        catch { }
                    }
                }
                // The bridge text is placed at the horizontal screen centre, 80 pixels below the
                // vertical centre, rather than at the UI_Pos anchor.
                if (_lastBridgeText != null && (now - _lastBridgeShowTime) < HOLD_TIME)
                    _uiTexts.Add(new UIText { Position = new Vector2(Screen.width / 2f, Screen.height / 2f + 80f), Text = _lastBridgeText, Color = ModConfig.Color_Bridge });
            }

            RemoveTexts("风暴", "Snow Storm");
            if (ModConfig.Enabled_SnowStormTimer.Value)
            {
                Biome.BiomeType snowBiome = GetCurrentBiome();
                // biome 未知(-1)时照常采集,确知不是高山群系才拦截
                if (snowBiome != Biome.BiomeType.Alpine && snowBiome != (Biome.BiomeType)(-1))
                {
                    _heldSnowStormText = null; // 非对应群系清空,避免残值
                    // Logged once per tag until the next biome change, through _diagLoggedTags.
                    LogBiomeGateBlocked("雪风暴", snowBiome);
                }
                else if (now - _lastSnowStormCollectTime >= STORMWIND_INTERVAL)
                {
                    _lastSnowStormCollectTime = now;
                    try { CollectStormWindInfo(false); } catch (Exception ex) { Plugin.Log.LogWarning("风暴采集异常: " + ex.Message); }
                }
                if (_heldSnowStormText != null && (now - _heldSnowStormTime) < HOLD_TIME)
                    _uiTexts.Add(new UIText { Position = new Vector2(ModConfig.UI_PosX.Value, ModConfig.UI_PosY.Value + 80), Text = _heldSnowStormText, Color = ModConfig.Color_StormWind });
            }

            RemoveTexts("森蕈风", "Fungus Wind");
            if (ModConfig.Enabled_FungusWindTimer.Value)
            {
                Biome.BiomeType fungusBiome = GetCurrentBiome();
                // Fungus wind uses the same pattern as snow storm, gated on Roots; an unknown
                // biome (-1) is still allowed through.
                if (fungusBiome != Biome.BiomeType.Roots && fungusBiome != (Biome.BiomeType)(-1))
                {
                    _heldFungusWindText = null;
                    LogBiomeGateBlocked("森蕈风", fungusBiome);
                }
                else if (now - _lastFungusWindCollectTime >= STORMWIND_INTERVAL)
                {
                    _lastFungusWindCollectTime = now;
                    try { CollectStormWindInfo(true); } catch (Exception ex) { Plugin.Log.LogWarning("森蕈风采集异常: " + ex.Message); }
                }
                if (_heldFungusWindText != null && (now - _heldFungusWindTime) < HOLD_TIME)
                    _uiTexts.Add(new UIText { Position = new Vector2(ModConfig.UI_PosX.Value, ModConfig.UI_PosY.Value + 110), Text = _heldFungusWindText, Color = ModConfig.Color_StormWind });
            }

            RemoveTexts("雨林下雨", "Rain");
            if (ModConfig.Enabled_RainTimer.Value)
            {
                // Rain has no biome gate here, because CollectRainInfo checks for Tropics or Roots
                // itself.
                if (now - _lastRainCollectTime >= RAIN_INTERVAL)
                {
                    _lastRainCollectTime = now;
                    try { CollectRainInfo(); } catch (Exception ex) { Plugin.Log.LogWarning("雨林下雨采集异常: " + ex.Message); }
                }
                if (_heldRainText != null && (now - _heldRainTime) < HOLD_TIME)
                    _uiTexts.Add(new UIText { Position = new Vector2(ModConfig.UI_PosX.Value, ModConfig.UI_PosY.Value + 140), Text = _heldRainText, Color = ModConfig.Color_Rain });
            }

        }

        /// <summary>
        /// This destroys the background texture and clears _initialized. The next UpdateOverlay or
        /// OnGUI call therefore runs Initialize again, which rebuilds the texture and the
        /// reflection caches.
        /// </summary>
        public static void Cleanup()
        {
            if (_bgTexture != null)
            {
                UnityEngine.Object.DestroyImmediate(_bgTexture);
                _bgTexture = null;
            }
            _initialized = false;
        }

        private static void RemoveTexts(string k0, string k1)
        {
            // The loop runs backwards so that RemoveAt does not shift an unvisited entry into the
            // slot just checked. Any entry whose text contains either keyword is removed.
            for (int i = _uiTexts.Count - 1; i >= 0; i--)
            {
                if (L10n.ContainsAny(_uiTexts[i].Text, k0, k1))
                    _uiTexts.RemoveAt(i);
            }
        }

        // ==================== 群系门控诊断(排查「当前地图不参与采集」) ====================

        // 诊断类:每个类别一次性诊断,换图/进新本时清空(biome 变化处一并清)
        private static readonly HashSet<string> _diagLoggedTags = new HashSet<string>();

        /// <summary>群系门控拦截时记录一次诊断日志(功能开着但当前 biome 不在目标群系)。</summary>
        private static void LogBiomeGateBlocked(string tag, Biome.BiomeType current)
        {
            // HashSet.Add returns false for a tag already logged, so each tag logs once until
            // GetCurrentBiome clears the set on a biome change.
            if (!_diagLoggedTags.Add(tag)) return;
            Plugin.Log.LogWarning("[Prophecy] " + tag + "：当前地图判定为 " + current + "(" + (int)current + ")，"
                + "未进入该功能的采集流程，倒计时不会显示");
        }

        // ==================== 木桥诊断辅助 ====================

        /// <summary>从命中物体向上最多 6 层的名称链,附带是否属于桥/藤。</summary>
        private static string HierarchyPath(Transform t)
        {
            // This walks up from t through at most 6 transforms, the object itself included, and
            // joins their names leaf-first with "/". The bridge suffix takes precedence over the
            // vine suffix when both components appear in the chain.
            var names = new List<string>();
            bool hasBridge = false;
            bool hasVine = false;
            Transform cur = t;
            for (int depth = 0; cur != null && depth < 6; cur = cur.parent, depth++)
            {
                names.Add(cur.name);
                if (!hasBridge && _breakableBridgeType != null && cur.GetComponent(_breakableBridgeType) != null)
                    hasBridge = true;
                if (!hasVine && _jungleVineType != null && cur.GetComponent(_jungleVineType) != null)
                    hasVine = true;
            }
            string suffix = hasBridge ? "<桥>" : hasVine ? "<藤>" : "";
            return string.Join("/", names) + suffix;
        }

        /// <summary>
        /// The bridge and vine summaries are joined with a full-width semicolon. Each summary
        /// reports the count of active instances against all instances.
        /// </summary>
        private static string BridgeSceneSummary(Vector3 camPos)
        {
            return BridgeTypeSummary(_breakableBridgeType, camPos, "桥") + "；" + BridgeTypeSummary(_jungleVineType, camPos, "藤");
        }

        private static string BridgeTypeSummary(Type t, Vector3 camPos, string label)
        {
            if (t == null) return label + "=类型未找到";

            // The first search finds active instances only; the second also includes inactive
            // ones. The difference shows whether bridges exist but are disabled.
            UnityEngine.Object[] active = UnityEngine.Object.FindObjectsByType(t, FindObjectsSortMode.None);
            UnityEngine.Object[] all = UnityEngine.Object.FindObjectsByType(t, FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (all == null || all.Length == 0) return label + "=0";

            int activeCount = active != null ? active.Length : 0;
            float nearestDist = float.MaxValue;
            string nearestName = "";
            var inactivePaths = new List<string>();
            foreach (UnityEngine.Object obj in all)
            {
                Component comp = obj as Component;
                if (comp == null) continue;
                float dist = Vector3.Distance(camPos, comp.transform.position);
                if (dist < nearestDist)
                {
                    nearestDist = dist;
                    nearestName = comp.name;
                }
                // Up to 3 inactive paths are gathered, and only when no instance is active. In
                // that case the nearest-instance information is omitted from the result.
                if (activeCount == 0 && inactivePaths.Count < 3)
                    inactivePaths.Add(ScenePath(comp.transform));
            }

            if (activeCount == 0)
                return label + "=0激活/" + all.Length + "总(未激活: " + string.Join(" , ", inactivePaths) + ")";
            return label + "=" + activeCount + "激活/" + all.Length + "总，最近" + nearestName + "@" + nearestDist.ToString("F1") + "m";
        }

        /// <summary>从根到物体的场景路径(最多 8 层)。</summary>
        private static string ScenePath(Transform t)
        {
            // Names are inserted at the front, so the path reads root-first. For objects more than
            // 8 levels deep, the path begins at the eighth ancestor instead of the scene root.
            var names = new List<string>();
            Transform cur = t;
            for (int depth = 0; cur != null && depth < 8; cur = cur.parent, depth++)
                names.Insert(0, cur.name);
            return string.Join("/", names);
        }

        /// <summary>从物体向上最多 5 层,列出每层的组件(每层最多 6 个)。</summary>
        private static string HierarchyComponents(Transform t)
        {
            // For each of up to 5 levels upward, this lists the component type names. Once 6 names
            // are listed, "..." is appended and that level stops, even if it has no further
            // components.
            var sb = new System.Text.StringBuilder();
            Transform cur = t;
            for (int depth = 0; cur != null && depth < 5; cur = cur.parent, depth++)
            {
                if (sb.Length > 0) sb.Append(" | ");
                Component[] components = cur.GetComponents<Component>();
                var names = new List<string>();
                foreach (Component comp in components)
                {
                    if (comp == null) continue;
                    Behaviour behaviour = comp as Behaviour;
                    // Behaviours that are disabled are tagged so the log shows inactive scripts.
                    names.Add(comp.GetType().Name + (behaviour != null && !behaviour.enabled ? "(禁用)" : ""));
                    if (names.Count >= 6)
                    {
                        names.Add("...");
                        break;
                    }
                }
                sb.Append(cur.name).Append('[').Append(string.Join(",", names)).Append(']');
            }
            return sb.ToString();
        }

        // ==================== 木桥采集 ====================

        /// <summary>从视口坐标发射线找最近的桥;射线未命中时再用球体检测。</summary>
        private static Component ProbeBridgeAt(Camera cam, Vector2 viewport)
        {
            // The viewport point is turned into a ray. Each hit collider is mapped to a bridge
            // component on itself or a parent, and the nearest such hit wins. A failed
            // GetComponentInParent skips that hit.
            Ray ray = cam.ViewportPointToRay(new Vector3(viewport.x, viewport.y, 0f));
            Component best = null;
            float bestDist = float.MaxValue;

            int hits;
            try { hits = Physics.RaycastNonAlloc(ray, _bridgeRayHits, BRIDGE_RAY_MAX_DIST, ~0, QueryTriggerInteraction.Collide); }
            catch { return null; }
            for (int i = 0; i < hits; i++)
            {
                Collider col = _bridgeRayHits[i].collider;
                if (col == null) continue;
                Component bridge;
                try { bridge = col.GetComponentInParent(_breakableBridgeType); }
                catch { continue; }
                if (bridge != null && _bridgeRayHits[i].distance < bestDist)
                {
                    bestDist = _bridgeRayHits[i].distance;
                    best = bridge;
                }
            }
            // The sphere cast runs only when the plain ray found no bridge. This catches thin
            // planks the ray slips past. bestDist is still MaxValue at this point.
            if (best != null) return best;

            // This reuses and overwrites _bridgeRayHits with a 0.25 m radius sweep over the same
            // 20 m range.
            try { hits = Physics.SphereCastNonAlloc(ray, BRIDGE_SPHERE_RADIUS, _bridgeRayHits, BRIDGE_RAY_MAX_DIST, ~0, QueryTriggerInteraction.Collide); }
            catch { return null; }
            for (int i = 0; i < hits; i++)
            {
                Collider col = _bridgeRayHits[i].collider;
                if (col == null) continue;
                Component bridge;
                try { bridge = col.GetComponentInParent(_breakableBridgeType); }
                catch { continue; }
                if (bridge != null && _bridgeRayHits[i].distance < bestDist)
                {
                    bestDist = _bridgeRayHits[i].distance;
                    best = bridge;
                }
            }
            return best;
        }

        /// <summary>从玩家中心向下找脚下最近的桥。</summary>
        private static Component ProbeBridgeUnderPlayer()
        {
            if (_breakableBridgeType == null) return null;

            Character lc;
            try { lc = Character.localCharacter; }
            catch { return null; }
            if (lc == null) return null;

            int hits;
            // The ray starts at the character's Center and points straight down, reaching at most
            // 3 m. The nearest hit that has a bridge parent is chosen.
            try { hits = Physics.RaycastNonAlloc(lc.Center, Vector3.down, _bridgeRayHits, BRIDGE_UNDER_MAX_DIST, ~0, QueryTriggerInteraction.Collide); }
            catch { return null; }

            Component best = null;
            float bestDist = float.MaxValue;
            for (int i = 0; i < hits; i++)
            {
                Collider col = _bridgeRayHits[i].collider;
                if (col == null) continue;
                Component bridge;
                try { bridge = col.GetComponentInParent(_breakableBridgeType); }
                catch { continue; }
                if (bridge != null && _bridgeRayHits[i].distance < bestDist)
                {
                    bestDist = _bridgeRayHits[i].distance;
                    best = bridge;
                }
            }
            return best;
        }

        private static void CollectBridgeInfo()
        {
            // The bridge under the player is tried first. The crosshair and its four offset points
            // are tried only when none is found underfoot. The result is formatted as capacity,
            // occupancy and state.
            if (_breakableBridgeType == null) return;
            Camera cam = _mainCamera;
            if (cam == null) return;

            // 优先脚下的桥;与准星所指不一致时记录诊断(最多 5 次)
            Component bridge = ProbeBridgeUnderPlayer();
            // The crosshair bridge is probed here only for the mismatch log, up to 5 times. The
            // bridge underfoot is still the one displayed.
            if (bridge != null && _bridgeUnderMismatchDiag < 5)
            {
                Component aimed = ProbeBridgeAt(cam, new Vector2(0.5f, 0.5f));
                if (aimed != null && aimed != bridge)
                {
                    _bridgeUnderMismatchDiag++;
                    // These unboxing reads lie outside the try below. An exception from them ends
                    // CollectBridgeInfo and is caught and logged by UpdateOverlay.
                    int underCap = _bridgeHoldsPeopleField != null ? (int)_bridgeHoldsPeopleField.GetValue(bridge) : 0;
                    int aimedCap = _bridgeHoldsPeopleField != null ? (int)_bridgeHoldsPeopleField.GetValue(aimed) : 0;
                    try
                    {
                        Plugin.Log.LogWarning("[Prophecy] 木桥目标不一致：脚下=" + HierarchyPath(bridge.transform) + "(上限" + underCap + ")，准星="
                            + HierarchyPath(aimed.transform) + "(上限" + aimedCap + ")；已改为显示脚下桥");
                    }
                    catch { }
                }
            }

            // 准星及其上下左右小偏移依次探测
            if (bridge == null) bridge = ProbeBridgeAt(cam, new Vector2(0.5f, 0.5f));
            // Each fallback offset is 0.02 of the viewport. On a 1920×1080 screen that is about 38
            // px sideways or 22 px vertically from the crosshair.
            if (bridge == null) bridge = ProbeBridgeAt(cam, new Vector2(0.48f, 0.5f));
            if (bridge == null) bridge = ProbeBridgeAt(cam, new Vector2(0.52f, 0.5f));
            if (bridge == null) bridge = ProbeBridgeAt(cam, new Vector2(0.5f, 0.48f));
            if (bridge == null) bridge = ProbeBridgeAt(cam, new Vector2(0.5f, 0.52f));
            // When no bridge is found, the previous _lastBridgeText is left in place and expires
            // through the hold check in UpdateOverlay.
            if (bridge == null) return;

            // Capacity falls back to 0 when the holdsPeople field is missing.
            int capacity = _bridgeHoldsPeopleField != null ? (int)_bridgeHoldsPeopleField.GetValue(bridge) : 0;

            // 人数只在本机持有该桥时可信
            bool isMine = true;
            // A bridge with no PhotonView, or one whose check throws, is treated as owned locally.
            // Only a PhotonView whose IsMine is false switches the output to capacity only.
            try
            {
                PhotonView view = bridge.GetComponent<PhotonView>();
                if (view != null) isMine = view.IsMine;
            }
            catch { isMine = true; }

            int onBridge = 0;
            if (isMine)
            {
                // The integer count field is preferred. The dictionary's Count is used only when
                // that field is absent. A read failure leaves onBridge at 0.
                if (_bridgePeopleOnBridgeField != null)
                {
                    try { onBridge = (int)_bridgePeopleOnBridgeField.GetValue(bridge); }
                    catch { onBridge = 0; }
                }
                else if (_bridgePeopleDictField != null)
                {
                    try
                    {
                        IDictionary dict = _bridgePeopleDictField.GetValue(bridge) as IDictionary;
                        if (dict != null) onBridge = dict.Count;
                    }
                    catch { onBridge = 0; }
                }
            }

            // A missing field counts as false. A field that is present but not a bool throws to
            // UpdateOverlay.
            bool shaking = _bridgeIsShakingField != null && (bool)_bridgeIsShakingField.GetValue(bridge);
            bool breaking = _bridgeIsBreakingField != null && (bool)_bridgeIsBreakingField.GetValue(bridge);
            bool fallen = _bridgeIsFallenField != null && (bool)_bridgeIsFallenField.GetValue(bridge);

            string text;
            // A collapsed bridge takes priority over every other state. Next, a bridge not owned
            // locally shows capacity only. Otherwise occupancy is shown with the remaining room.
            if (fallen)
            {
                text = L10n.T("木桥: 已坍塌", "Bridge: collapsed");
            }
            else if (!isMine)
            {
                text = shaking || breaking
                    ? L10n.F("木桥承载上限: {0} 人（⚠正在断裂）", "Bridge capacity: {0} (⚠ breaking)", capacity)
                    : L10n.F("木桥承载上限: {0} 人", "Bridge capacity: {0}", capacity);
            }
            else
            {
                // Remaining room is clamped at zero. For example, with capacity 3 and 1 person,
                // remaining is 2 and the text reads "1/3 (2 more)". With 4 people, 3 - 4 = -1
                // becomes 0 and the "full" text is chosen.
                int remaining = Math.Max(0, capacity - onBridge);
                if (shaking || breaking)
                    text = L10n.F("木桥承载: {0}/{1}（⚠正在断裂）", "Bridge: {0}/{1} (⚠ breaking)", onBridge, capacity);
                else if (remaining > 0)
                    text = L10n.F("木桥承载: {0}/{1}（还能站{2}人）", "Bridge: {0}/{1} ({2} more)", onBridge, capacity, remaining);
                else
                    text = L10n.F("木桥承载: {0}/{1}（已满，再上即断）", "Bridge: {0}/{1} (full, next breaks)", onBridge, capacity);
            }

            // The text is wrapped in a rich-text colour tag. The UI style sets richText, so the
            // tag is applied rather than shown.
            _lastBridgeText = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_Bridge) + ">" + text + "</color>";
            _lastBridgeShowTime = Time.time;
        }

        // ==================== 龙卷风采集 ====================

        private static void CollectTornadoInfo()
        {
            // Outside Mesa the held text is cleared immediately instead of being left to expire.
            if (GetCurrentBiome() != Biome.BiomeType.Mesa)
            {
                _heldTornadoText = null;
                return;
            }

            // 房主:直接读最近生成器的倒计时
            if (PhotonNetwork.IsMasterClient)
            {
                // The master client reads untilNext straight from the spawner nearest the local
                // character. An empty search clears the text.
                object[] spawners = FindObjectsByTypeCached(_tornadoSpawnerType);
                if (spawners == null || spawners.Length == 0)
                {
                    _heldTornadoText = null;
                    return;
                }

                Character lc = Character.localCharacter;
                object nearest = null;
                float nearestDist = float.MaxValue;
                // A candidate replaces the current nearest unless it is strictly farther, so on a
                // tie the later spawner wins. With no local character or no transform, the
                // distance is not compared, and the last non-null spawner wins.
                foreach (object spawner in spawners)
                {
                    if (spawner == null) continue;
                    if (lc != null)
                    {
                        Transform spawnerTransform = (spawner as Component)?.transform;
                        if (spawnerTransform != null)
                        {
                            float dist = Vector3.Distance(lc.transform.position, spawnerTransform.position);
                            if (dist > nearestDist) continue;
                            nearestDist = dist;
                        }
                    }
                    nearest = spawner;
                }
                if (nearest == null)
                {
                    _heldTornadoText = null;
                    return;
                }

                // Negative countdowns are clamped to zero before formatting; for example, -0.3
                // becomes "0.0s".
                float untilNext = _tornadoUntilNextField != null ? (float)_tornadoUntilNextField.GetValue(nearest) : 0f;
                _heldTornadoText = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_Tornado) + ">"
                    + L10n.F("龙卷风: {0:F1}s 后生成", "Tornado: spawns in {0:F1}s", Math.Max(0f, untilNext)) + "</color>";
                _heldTornadoTime = Time.time;
                return;
            }

            // 非房主:按龙卷风实例出现/消失估算
            object[] tornados = FindObjectsByTypeCached(_tornadoType);
            // A client that is not the master cannot read the spawner. It tracks Tornado instances
            // instead: a tornado appearing stamps the spawn time, and its uptime is shown while
            // any instance exists.
            if (tornados != null && tornados.Length != 0)
            {
                if (!_tornadoWasPresent) _lastTornadoSpawnTime = Time.time;
                _tornadoWasPresent = true;
                float activeFor = Math.Max(0f, Time.time - _lastTornadoSpawnTime);
                _heldTornadoText = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_Tornado) + ">"
                    + L10n.F("龙卷风: 生成中（已持续 {0:F0}s）", "Tornado: active ({0:F0}s)", activeFor) + "</color>";
            }
            else
            {
                _tornadoWasPresent = false;
                // The spawn time is positive only after a spawn has been seen since the last reset
                // to -999. For example, 45 s after a tornado vanished, the first message is shown;
                // after 400 s (more than 330), the second one is shown.
                if (_lastTornadoSpawnTime > 0f)
                {
                    float since = Time.time - _lastTornadoSpawnTime;
                    string text = since <= 330f
                        ? L10n.F("龙卷风: 距上次生成已过 {0:F0}s（预计 30~300s 内再次生成）", "Tornado: {0:F0}s since last (next in 30-300s)", since)
                        : L10n.F("龙卷风: 距上次生成已过 {0:F0}s（可能本局未启用龙卷风）", "Tornado: {0:F0}s since last (may be disabled)", since);
                    _heldTornadoText = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_Tornado) + ">" + text + "</color>";
                }
                else
                {
                    _heldTornadoText = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_Tornado) + ">"
                        + L10n.T("龙卷风: 房主计时中", "Tornado: host counting") + "</color>";
                }
            }
            // The time is refreshed on every client path that is not the master, so the text stays
            // within HOLD_TIME as long as collection keeps running.
            _heldTornadoTime = Time.time;
        }

        // ==================== 反射缓存 ====================

        private static void CacheReflectionFields()
        {
            // Public and non-public instance members are both searched, because most of these game
            // fields are private.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            _itemType = ResolveType("Item");
            if (_itemType != null)
            {
                _itemDestroyTickField = _itemType.GetField("destroyTick", flags);
                _itemItemIdField = _itemType.GetField("itemID", flags);
                _itemMainRendererField = _itemType.GetField("mainRenderer", flags);
            }

            // Assembly.GetType needs the namespace-qualified name, hence the "Peak." prefix on
            // these two types.
            _ghostBallSpawnerType = ResolveType("Peak.GhostBallSpawner");
            if (_ghostBallSpawnerType != null)
            {
                _ghostCurrentSpawnTimeField = _ghostBallSpawnerType.GetField("currentSpawnTime", flags);
                _ghostTickField = _ghostBallSpawnerType.GetField("tick", flags);
                _ghostCurrentBallField = _ghostBallSpawnerType.GetField("currentGhostBall", flags);
                _ghostTimeBetweenSpawnsField = _ghostBallSpawnerType.GetField("timeBetweenSpawns", flags);
            }

            _ghostBallType = ResolveType("Peak.GhostBall");
            if (_ghostBallType != null)
                _ghostBallTargetProperty = _ghostBallType.GetProperty("target", flags);

            _tornadoSpawnerType = ResolveType("TornadoSpawner");
            if (_tornadoSpawnerType != null)
                _tornadoUntilNextField = _tornadoSpawnerType.GetField("untilNext", flags);

            _tornadoType = ResolveType("Tornado");

            _breakableBridgeType = ResolveType("BreakableBridge");
            if (_breakableBridgeType != null)
            {
                _bridgeHoldsPeopleField = _breakableBridgeType.GetField("holdsPeople", flags);
                _bridgePeopleOnBridgeField = _breakableBridgeType.GetField("peopleOnBridge", flags);
                _bridgePeopleDictField = _breakableBridgeType.GetField("peopleOnBridgeDict", flags);
                _bridgeIsShakingField = _breakableBridgeType.GetField("isShaking", flags);
                _bridgeIsBreakingField = _breakableBridgeType.GetField("isBreaking", flags);
                _bridgeIsFallenField = _breakableBridgeType.GetField("isFallen", flags);
            }

            _jungleVineType = ResolveType("JungleVine");

            _windChillZoneType = ResolveType("WindChillZone");
            if (_windChillZoneType != null)
            {
                _windActiveField = _windChillZoneType.GetField("windActive", flags);
                _windUntilSwitchField = _windChillZoneType.GetField("untilSwitch", flags);
                _windInsideBoundsField = _windChillZoneType.GetField("localCharacterInsideBounds", flags);
                _windDisableSettingField = _windChillZoneType.GetField("disableIfSettingDisabled", flags);
                _windBoundsField = _windChillZoneType.GetField("windZoneBounds", flags);
            }

            _stormVisualType = ResolveType("StormVisual");
            if (_stormVisualType != null)
                _stormTypeField = _stormVisualType.GetField("stormType", flags);

            _biomeType = ResolveType("Biome");
            if (_biomeType != null)
                _biomeTypeField = _biomeType.GetField("biomeType", flags);

            // MapSegment is looked up as a nested type of MapHandler. It is null if either type is
            // missing.
            Type mapSegmentType = ResolveType("MapHandler")?.GetNestedType("MapSegment", BindingFlags.Public | BindingFlags.NonPublic);
            if (mapSegmentType != null)
                _mapSegmentBiomeField = mapSegmentType.GetField("_biome", flags);

            // The status log lists one representative field per type as OK or FAIL, so a missing
            // feature can be traced to the member that was not found.
            LogReflectionStatus();
        }

        /// <summary>
        /// Loaded assemblies are searched in order, and the first one with an exact full-name match
        /// wins. Assemblies that throw during lookup are skipped. The result is null when no
        /// assembly defines the name.
        /// </summary>
        private static Type ResolveType(string typeName)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    Type type = asm.GetType(typeName, false);
                    if (type != null) return type;
                }
                catch { }
            }
            return null;
        }

        private static void LogReflectionStatus()
        {
            Plugin.Log.LogInfo("[反射] GhostBallSpawner: " + (_ghostCurrentSpawnTimeField != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] GhostBall.timeBetweenSpawns: " + (_ghostTimeBetweenSpawnsField != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] GhostBall.target: " + (_ghostBallTargetProperty != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] TornadoSpawner: " + (_tornadoUntilNextField != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] Tornado: " + (_tornadoType != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] BreakableBridge: " + (_bridgeHoldsPeopleField != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] Item: " + (_itemDestroyTickField != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] WindChillZone: " + (_windUntilSwitchField != null ? "OK" : "FAIL")
                + " / disableIfSettingDisabled: " + (_windDisableSettingField != null ? "OK" : "FAIL")
                + " / localCharacterInsideBounds: " + (_windInsideBoundsField != null ? "OK" : "FAIL")
                + " / windZoneBounds: " + (_windBoundsField != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] StormVisual.stormType: " + (_stormTypeField != null ? "OK" : "FAIL"));
            Plugin.Log.LogInfo("[反射] Biome.biomeType: " + (_biomeTypeField != null ? "OK" : "FAIL")
                + " / MapSegment._biome: " + (_mapSegmentBiomeField != null ? "OK" : "FAIL"));
        }

        private static void CacheReflectionMethods()
        {
            // FindObjectsByType with a sort-mode parameter is preferred. FindObjectsOfType(Type)
            // is used only when that overload is absent.
            _findObjectsByTypeMethod = typeof(UnityEngine.Object).GetMethod("FindObjectsByType", new Type[] { typeof(Type), typeof(FindObjectsSortMode) });
            if (_findObjectsByTypeMethod == null)
                _findObjectsByTypeMethod = typeof(UnityEngine.Object).GetMethod("FindObjectsOfType", new Type[] { typeof(Type) });

            // The single-object finder follows the same scheme: FindFirstObjectByType first, then
            // FindObjectOfType.
            _findObjectByTypeMethod = typeof(UnityEngine.Object).GetMethod("FindFirstObjectByType", new Type[] { typeof(Type) });
            if (_findObjectByTypeMethod == null)
                _findObjectByTypeMethod = typeof(UnityEngine.Object).GetMethod("FindObjectOfType", new Type[] { typeof(Type) });

            // This is true only for the two-parameter overload, which tells
            // FindObjectsByTypeCached to pass the sort mode.
            _findMethodTakesSortMode = _findObjectsByTypeMethod != null && _findObjectsByTypeMethod.GetParameters().Length == 2;
        }

        // ==================== 雪风暴/森蕈风采集 ====================

        private static void CollectStormWindInfo(bool showFungus)
        {
            // When no zones are found, the held text is left to expire, and a diagnostic is logged
            // once per tag per biome.
            object[] zones = FindObjectsByTypeCached(_windChillZoneType);
            if (zones == null || zones.Length == 0)
            {
                LogStormDiagnostic(showFungus, null, 0, "场景内未找到任何 WindChillZone 实例");
                return;
            }

            // Fungus wind looks for kind 2 and snow storm for kind 1, using the codes from
            // ResolveStormKind.
            int wantedKind = showFungus ? 2 : 1;
            object firstZone = null;
            int passCount = 0;
            float best = float.MaxValue;
            bool bestActive = false;
            bool found = false;
            foreach (object zone in zones)
            {
                if (zone == null) continue;
                // The first non-null zone is kept whether or not it matches, and is used only as
                // the subject of the diagnostic.
                if (firstZone == null) firstZone = zone;
                if (!ZoneMatchesCurrentBiome(zone)) continue;
                passCount++;
                if (ResolveStormKind(zone) != wantedKind) continue;

                // A missing untilSwitch field reads as -1, which the >= 0 test then excludes. The
                // zone with the smallest countdown wins and supplies its active flag. For example,
                // an inactive zone at 12.0 and an active one at 5.5 give "ends in 5.5s".
                float untilSwitch = _windUntilSwitchField != null ? (float)_windUntilSwitchField.GetValue(zone) : -1f;
                bool active = _windActiveField != null && (bool)_windActiveField.GetValue(zone);
                if (untilSwitch >= 0f && untilSwitch < best)
                {
                    best = untilSwitch;
                    bestActive = active;
                    found = true;
                }
            }

            // No matching zone with a non-negative countdown means no text this round; the
            // previous one is left to expire.
            if (!found || best == float.MaxValue)
            {
                LogStormDiagnostic(showFungus, firstZone, passCount,
                    "共 " + zones.Length + " 个风区，归属校验通过的 " + passCount + " 个，无一命中期望类型 " + wantedKind);
                return;
            }

            string name = showFungus ? L10n.T("森蕈风", "Fungus Wind") : L10n.T("风暴", "Snow Storm");
            // An active zone counts down to its end, and an inactive one counts down to its start.
            string text = bestActive
                ? L10n.F("{0}刮完: {1:F1}s", "{0} ends in {1:F1}s", name, Math.Max(0f, best))
                : L10n.F("{0}: {1:F1}s 后刮起", "{0}: starts in {1:F1}s", name, Math.Max(0f, best));
            string colored = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_StormWind) + ">" + text + "</color>";

            // The same formatting feeds either the fungus or the snow held pair, chosen by
            // showFungus.
            if (showFungus)
            {
                _heldFungusWindText = colored;
                _heldFungusWindTime = Time.time;
                return;
            }
            _heldSnowStormText = colored;
            _heldSnowStormTime = Time.time;
        }

        /// <summary>风暴取不到倒计时时记录一次诊断(每类每图一次)。</summary>
        private static void LogStormDiagnostic(bool showFungus, object zone, int passCount, string reason)
        {
            // This shares _diagLoggedTags with LogBiomeGateBlocked under the same tags. Whichever
            // logs first for a map suppresses the other.
            string tag = showFungus ? "森蕈风" : "雪风暴";
            if (!_diagLoggedTags.Add(tag)) return;

            Biome.BiomeType biome = GetCurrentBiome();
            string biomeText = biome + "(" + (int)biome + ")";
            if (zone == null)
            {
                Plugin.Log.LogWarning("[Prophecy] " + tag + "：当前 biome=" + biomeText + "，" + reason + "，倒计时不会显示");
                return;
            }

            // Each of these three values is read in its own try block, so a failure in one leaves
            // its placeholder without blocking the others.
            string distText = "未知";
            string insideText = "?";
            string kindText = "?";
            try
            {
                Transform zoneTransform = (zone as Component)?.transform;
                Character lc = Character.localCharacter;
                if (zoneTransform != null && lc != null && lc.transform != null)
                    distText = Vector3.Distance(lc.transform.position, zoneTransform.position).ToString("F1") + "m";
            }
            catch { }
            try
            {
                if (_windInsideBoundsField != null)
                {
                    object inside = _windInsideBoundsField.GetValue(zone);
                    if (inside is bool) insideText = ((bool)inside).ToString();
                }
            }
            catch { }
            try { kindText = ResolveStormKind(zone).ToString(); }
            catch { }

            Plugin.Log.LogWarning("[Prophecy] " + tag + "：当前 biome=" + biomeText + "，" + reason + "；"
                + "首个风区诊断——类型判定=" + kindText + "，归属校验通过数=" + passCount + "，"
                + "距玩家 " + distText + "，localCharacterInsideBounds=" + insideText + "，距离阈值 " + BIOME_ZONE_MAX_DISTANCE + "m");
        }

        /// <summary>风区类型:0 雨 / 1 雪 / 2 风 / -1 未知。</summary>
        private static int ResolveStormKind(object zone)
        {
            // The boxed disableIfSettingDisabled value is converted through Convert.ToInt64, which
            // accepts an enum or an integer. Three specific values map straight to kinds, and any
            // other value falls through to the StormVisual check.
            if (_windDisableSettingField != null)
            {
                try
                {
                    object setting = _windDisableSettingField.GetValue(zone);
                    if (setting != null)
                    {
                        int value = (int)Convert.ToInt64(setting);
                        if (value == 1250) return 0;
                        if (value == 1800) return 2;
                        if (value == 1900) return 1;
                    }
                }
                catch { }
            }

            bool isSnow, isWind, isRain;
            ReadStormType(zone, out isSnow, out isWind, out isRain);
            // When several visuals are present, snow is checked before wind, and wind before rain.
            if (isSnow) return 1;
            if (isWind) return 2;
            if (isRain) return 0;
            return -1;
        }

        /// <summary>读风区子物体上 StormVisual.stormType;激活的子物体里找不到时再查未激活的。</summary>
        private static void ReadStormType(object zone, out bool isSnow, out bool isWind, out bool isRain)
        {
            isSnow = false;
            isWind = false;
            isRain = false;
            try
            {
                Transform zoneTransform = (zone as Component)?.transform;
                if (zoneTransform == null || _stormVisualType == null || _stormTypeField == null) return;

                // Only active children are scanned first, and inactive ones are scanned only if
                // none gave a known type. A visual that is merely disabled is therefore still
                // counted.
                foreach (Component visual in zoneTransform.GetComponentsInChildren(_stormVisualType, false))
                {
                    if (visual == null) continue;
                    int stormType = (int)_stormTypeField.GetValue(visual);
                    if (stormType == 0) isRain = true;
                    else if (stormType == 1) isSnow = true;
                    else if (stormType == 2) isWind = true;
                }
                if (isSnow || isWind || isRain) return;

                foreach (Component visual in zoneTransform.GetComponentsInChildren(_stormVisualType, true))
                {
                    if (visual == null) continue;
                    int stormType = (int)_stormTypeField.GetValue(visual);
                    if (stormType == 0) isRain = true;
                    else if (stormType == 1) isSnow = true;
                    else if (stormType == 2) isWind = true;
                }
            }
            catch { }
        }

        /// <summary>判断风区是否属于当前群系(地图段、包围盒、Biome 组件、距离依次校验)。</summary>
        private static bool ZoneMatchesCurrentBiome(object zone)
        {
            Transform zoneTransform = (zone as Component)?.transform;
            // A zone with no transform is counted as a match, since none of the checks below can
            // run on it.
            if (zoneTransform == null) return true;

            try
            {
                // The checks run from cheapest to broadest, and any one of them passing accepts
                // the zone. First, the zone is tested for being under the current map segment's
                // parent, then for having localCharacterInsideBounds set.
                GameObject segmentParent = MapHandler.CurrentMapSegment?.segmentParent;
                if (segmentParent != null && zoneTransform.IsChildOf(segmentParent.transform)) return true;
            }
            catch { }

            try
            {
                if (_windInsideBoundsField != null)
                {
                    object inside = _windInsideBoundsField.GetValue(zone);
                    if (inside is bool && (bool)inside) return true;
                }
            }
            catch { }

            try
            {
                if (_biomeType != null && _biomeTypeField != null)
                {
                    Component biomeComp = zoneTransform.GetComponentInParent(_biomeType, true);
                    if (biomeComp != null)
                    {
                        object rawBiome = _biomeTypeField.GetValue(biomeComp);
                        if (rawBiome != null)
                        {
                            Biome.BiomeType zoneBiome = (Biome.BiomeType)(int)Convert.ToInt64(rawBiome);
                            // Calling GetCurrentBiome here can also trigger the biome-change reset
                            // and its log line.
                            if (zoneBiome == GetCurrentBiome()) return true;
                            try
                            {
                                MapHandler.MapSegment segment = MapHandler.CurrentMapSegment;
                                if (segment != null && _mapSegmentBiomeField != null)
                                {
                                    object segmentBiome = _mapSegmentBiomeField.GetValue(segment);
                                    // When the scene biome differs, a zone whose Biome component
                                    // matches the current segment's own _biome value is still
                                    // accepted.
                                    if (segmentBiome != null && (int)Convert.ToInt64(segmentBiome) == (int)zoneBiome) return true;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }

            try
            {
                Character lc = Character.localCharacter;
                // With no local character, both distance checks fail, so a zone that reached this
                // point is rejected.
                if (lc == null) return false;
                Vector3 center = lc.Center;
                if (_windBoundsField != null)
                {
                    object rawBounds = _windBoundsField.GetValue(zone);
                    if (rawBounds is Bounds)
                    {
                        Bounds bounds = (Bounds)rawBounds;
                        // Default bounds with zero extents are skipped. Otherwise the zone passes
                        // if its nearest bounds point is within 100 m of the player's centre; for
                        // example, 80 m from the bounds edge passes.
                        if (bounds.extents.sqrMagnitude > 0f && Vector3.Distance(bounds.ClosestPoint(center), center) <= BIOME_ZONE_BOUNDS_MARGIN)
                            return true;
                    }
                }
                Transform lcTransform = lc.transform;
                // This is the last check: the zone's origin within 300 m of the player. A zone 150
                // m from its bounds but 250 m from its origin still passes here.
                if (lcTransform != null && Vector3.Distance(lcTransform.position, zoneTransform.position) <= BIOME_ZONE_MAX_DISTANCE)
                    return true;
            }
            catch { }
            return false;
        }

        // ==================== 雨林下雨采集 ====================

        private static void CollectRainInfo()
        {
            Biome.BiomeType biome = GetCurrentBiome();
            // Rain is collected in both Tropics and Roots. Unlike the UpdateOverlay gates, this
            // check does not let an unknown biome (-1) through.
            if (biome != Biome.BiomeType.Tropics && biome != Biome.BiomeType.Roots) return;

            object[] zones = FindObjectsByTypeCached(_windChillZoneType);
            if (zones == null || zones.Length == 0) return;

            float best = float.MaxValue;
            bool bestActive = false;
            bool found = false;
            foreach (object zone in zones)
            {
                // Only zones of kind 0, which are rain, that pass the biome check are considered.
                // The countdown selection then works as in CollectStormWindInfo.
                if (zone == null || !ZoneMatchesCurrentBiome(zone) || ResolveStormKind(zone) != 0) continue;
                float untilSwitch = _windUntilSwitchField != null ? (float)_windUntilSwitchField.GetValue(zone) : -1f;
                bool active = _windActiveField != null && (bool)_windActiveField.GetValue(zone);
                if (untilSwitch >= 0f && untilSwitch < best)
                {
                    best = untilSwitch;
                    bestActive = active;
                    found = true;
                }
            }
            if (!found || best == float.MaxValue) return;

            string text = bestActive
                ? L10n.F("雨林下雨结束: {0:F1}s", "Rain ends in {0:F1}s", Math.Max(0f, best))
                : L10n.F("雨林下雨: {0:F1}s 后开始", "Rain starts in {0:F1}s", Math.Max(0f, best));
            _heldRainText = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_Rain) + ">" + text + "</color>";
            _heldRainTime = Time.time;
        }

        // ==================== GUI 绘制 ====================

        public static void OnGUI()
        {
            try
            {
                // Initialize is also run from here, so drawing works even if OnGUI is called
                // before UpdateOverlay.
                if (!_initialized) Initialize();
                RebuildStyles();
                // A null style after rebuilding means there is nothing safe to draw this frame.
                if (_worldStyle == null) return;

                // 世界文字
                foreach (var world in _worldTexts)
                {
                    Vector2 screenPos = world.ScreenPosition;
                    Vector2 textSize = _worldStyle.CalcSize(new GUIContent(world.Text));
                    // World labels are centred on their screen position. For example, a 120×20
                    // text at (500, 300) gets the rectangle (440, 290, 120, 20).
                    Rect bgRect = new Rect(screenPos.x - textSize.x / 2, screenPos.y - textSize.y / 2, textSize.x, textSize.y);

                    if (ModConfig.ShowBackground.Value)
                        GUI.DrawTexture(bgRect, _bgTexture);

                    GUI.contentColor = world.Color;
                    GUI.Label(bgRect, world.Text, _worldStyle);
                    // contentColor is reset after each label so later IMGUI drawing is not tinted.
                    GUI.contentColor = Color.white;
                }

                // UI 文字
                foreach (var ui in _uiTexts)
                {
                    Vector2 textSize = _uiStyle.CalcSize(new GUIContent(ui.Text));
                    // UI labels are anchored at their top-left corner, with 10 px added to the
                    // width and 5 px to the height for the background.
                    Rect bgRect = new Rect(ui.Position.x, ui.Position.y, textSize.x + 10, textSize.y + 5);

                    if (ModConfig.ShowBackground.Value)
                        GUI.DrawTexture(bgRect, _bgTexture);

                    GUI.contentColor = ui.Color;
                    GUI.Label(bgRect, ui.Text, _uiStyle);
                    GUI.contentColor = Color.white;
                }
            }
            catch (Exception ex) { Plugin.Log.LogError("覆盖层绘制异常: " + ex); }
        }

        // ==================== 自定义数据结构 ====================

        private struct UIText
        {
            /// <summary>
            /// The position is in IMGUI screen pixels measured from the top-left corner. The UIText
            /// value is copied into the list, and each update queues a new entry rather than
            /// changing an old one.
            /// </summary>
            public Vector2 Position;
            public string Text;
            public Color Color;
        }

        private struct WorldText
        {
            /// <summary>
            /// This is the screen pixel at which OnGUI centres the label and its background.
            /// </summary>
            public Vector2 ScreenPosition;
            public string Text;
            public Color Color;
            public object Source; // 源物体
        }
    }
}
