/*
 * Builds the big-ghost line for the overlay and keeps it in _heldBigGhostText, stamped with
 * _heldBigGhostTime. The master client reads the spawner's fields through cached reflection
 * handles and shows either the player being chased or the seconds left before the next spawn.
 * Other clients can't read that timer, so they watch for ghost instances and time each appearance
 * themselves, carrying _ghostWasPresent and _lastGhostSpawnTime from one call to the next. Both
 * paths use GhostTargetName to name the player being chased.
 */
using System;
using Photon.Pun;
using UnityEngine;

namespace Prophecy
{
    public static partial class ExtraInfoOverlay
    {
        // ==================== 大幽灵采集 ====================

        private static void CollectBigGhostInfo()
        {
            // 场景里没有生成器:本图没有大幽灵
            object spawner = FindObjectByTypeCached(_ghostBallSpawnerType);
            // With no spawner the held text is cleared, while _heldBigGhostTime keeps its previous
            // value.
            if (spawner == null)
            {
                _heldBigGhostText = null;
                return;
            }

            string text;
            // 房主:直接读生成器的计时与当前幽灵
            if (PhotonNetwork.IsMasterClient)
            {
                // Read as a Unity object so a destroyed ghost counts as gone.
                UnityEngine.Object ghost = _ghostCurrentBallField != null ? _ghostCurrentBallField.GetValue(spawner) as UnityEngine.Object : null;
                if (ghost != null)
                {
                    text = L10n.F("大幽灵: 正在追踪 {0}", "Big Ghost: chasing {0}", GhostTargetName(ghost));
                }
                else
                {
                    // currentSpawnTime is preferred; timeBetweenSpawns stands in when it can't be
                    // read. A missing field shows 0, and the result is clamped at 0.
                    float tick = _ghostTickField != null ? (float)_ghostTickField.GetValue(spawner) : 0f;
                    float spawnTime = _ghostCurrentSpawnTimeField != null ? (float)_ghostCurrentSpawnTimeField.GetValue(spawner)
                        : _ghostTimeBetweenSpawnsField != null ? (float)_ghostTimeBetweenSpawnsField.GetValue(spawner) : tick;
                    // Example: a tick of 12.3 and a currentSpawnTime of 60 give "spawns in 47.7s".
                    // With neither spawn field present, spawnTime equals tick and the line reads
                    // 0.0s.
                    text = L10n.F("大幽灵: {0:F1}s 后生成", "Big Ghost: spawns in {0:F1}s", Math.Max(0f, spawnTime - tick));
                }
            }
            else
            {
                // 非房主:按幽灵实例出现/消失估算,同龙卷风
                object[] balls = FindObjectsByTypeCached(_ghostBallType);
                if (balls != null && balls.Length != 0)
                {
                    // The clock starts when this client first sees a ghost, not at its real spawn.
                    // A ghost first seen at Time.time 100 and read at 130 shows "out for 30s".
                    if (!_ghostWasPresent) _lastGhostSpawnTime = Time.time;
                    _ghostWasPresent = true;
                    float outFor = Math.Max(0f, Time.time - _lastGhostSpawnTime);
                    text = L10n.F("大幽灵: 已出现 {0:F0}s，正在追踪 {1}", "Big Ghost: out for {0:F0}s, chasing {1}", outFor, GhostTargetName(balls[0]));
                }
                else
                {
                    // Clearing the flag makes the next sighting reset _lastGhostSpawnTime.
                    _ghostWasPresent = false;
                    // Above 0 only after a ghost was seen since the last biome change.
                    text = _lastGhostSpawnTime > 0f
                        ? L10n.F("大幽灵: 距上次出现已过 {0:F0}s", "Big Ghost: {0:F0}s since last", Time.time - _lastGhostSpawnTime)
                        : L10n.T("大幽灵: 房主计时中", "Big Ghost: host counting");
                }
            }
            _heldBigGhostText = "<color=#" + ColorUtility.ToHtmlStringRGB(ModConfig.Color_BigGhost) + ">" + text + "</color>";
            _heldBigGhostTime = Time.time;
        }

        /// <summary>幽灵追踪目标的名字;没有目标或读不到时返回「未知」。</summary>
        private static string GhostTargetName(object ghost)
        {
            UnityEngine.Object target = null;
            // A getter that throws counts as no target, and so does a target with an empty name;
            // both give the unknown text.
            try { if (_ghostBallTargetProperty != null) target = _ghostBallTargetProperty.GetValue(ghost) as UnityEngine.Object; }
            catch { }
            return target != null && !string.IsNullOrEmpty(target.name) ? target.name : L10n.T("未知", "unknown");
        }
    }
}
