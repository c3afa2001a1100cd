/*
 * Forwards each IMGUI pass to ExtraInfoOverlay.OnGUI and logs any exception instead of letting it
 * escape.
 */
using System;
using UnityEngine;

namespace Prophecy
{
    public class OverlayRenderer : MonoBehaviour
    {
        private void OnGUI()
        {
            try { ExtraInfoOverlay.OnGUI(); }
            catch (Exception e) { Plugin.Log.LogError("覆盖层渲染异常: " + e); }
        }
    }
}
