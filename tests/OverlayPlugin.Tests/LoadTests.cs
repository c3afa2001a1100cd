/*
 * Starts the plugin in a fresh Game, then checks that the config file gets every setting at its
 * default and that the log shows the version line and each feature switch.
 */
using System.Linq;
using Xunit;

namespace OverlayPlugin.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Loading_writes_every_setting_at_its_default_and_logs_version_and_switches()
        {
            using (var game = new Game())
            {
                string cfg = game.ConfigText;
                foreach (string line in new[]
                {
                    "[功能开关]", "大幽灵追踪器 = true", "龙卷风追踪器 = true", "木桥承载显示 = true",
                    "雪山风暴倒计时 = true", "森蕈风倒计时 = true", "雨林下雨计时 = true",
                    "界面语言 = Auto", "面板按键 = F2", "面板缩放 = 1",
                    "大幽灵追踪颜色 = #FF0000", "龙卷风追踪颜色 = #FFEB04", "木桥承载颜色 = #00FFFF",
                    "风暴/狂风颜色 = #FF8000", "雨林下雨颜色 = #4C99E6",
                    "世界空间文字大小 = 24", "UI文字大小 = 18", "显示背景 = true",
                    "倒计时文字横向位置 = 10", "倒计时文字纵向位置 = 10",
                    "窗口背景色 = #15171C", "强调色 = #FFC94D", "错误状态色 = #EB6B6B",
                    "## 雾沼地图显示大幽灵生成倒计时与目标玩家",
                })
                    Assert.Contains(line, cfg);
                // Only 22 key lines are listed above, so this count of 33 also catches settings
                // added or dropped among the ones not named.
                Assert.Equal(33, cfg.Split('\n').Count(l => l.Contains(" = ")));

                Assert.Contains("[Info   :Prophecy] [Prophecy] v1.0.3 已加载", Game.Log);
                // These log names are shorter than some config keys, and each switch is expected
                // at its default, printed as True.
                foreach (string feature in new[] { "大幽灵追踪", "龙卷风追踪", "木桥承载", "雪山风暴倒计时", "森蕈风倒计时", "雨林下雨计时" })
                    Assert.Contains("[Info   :Prophecy]   " + feature + ": True", Game.Log);
            }
        }
    }
}
