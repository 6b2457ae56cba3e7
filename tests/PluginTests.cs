/*
 * Checks the translation plug-in through Unity Text, TextMeshPro and IMGUI calls, expecting each
 * English string from the table to be shown in Chinese. PluginHost loads the plug-in once for all
 * tests and keeps its load message. PluginHost.Output captures console writes, so IMGUI drawing
 * and the load log can be asserted as text. Two texts set before loading let the scan test show
 * that unseen texts change only after 20 seconds of player loop. The Matching rows fix the lookup
 * order and list the inputs that must stay unchanged.
 */
using System;
using System.IO;
using CN_AllInOne;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Loads the plug-in once for the whole run, as BepInEx's loader does; Harmony patches and the
    /// plug-in's tables are process-wide. Two texts are set before it loads, so no patched setter sees them.
    /// </summary>
    public class PluginHost
    {
        /// <summary>
        /// Only the periodic scan can translate these, and the scan test reads them after advancing
        /// the player loop.
        /// </summary>
        public readonly Text EarlyText;
        public readonly TMP_Text EarlyTmp;
        public readonly string LoadLog;

        public PluginHost()
        {
            var canvas = new GameObject();
            EarlyText = canvas.AddComponent<Text>();
            EarlyText.text = "Options";
            EarlyTmp = canvas.AddComponent<TMP_Text>();
            EarlyTmp.text = "Back";
            // The load message is captured here because this constructor runs only once, and tests
            // compare it through LoadLog rather than loading the plug-in again.
            LoadLog = Output(() => new GameObject().AddComponent<AllInOnePatchPlugin>());
        }

        public static string Output(Action action)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // The finally restores the earlier writer even when action throws, so a failing call
            // never leaves later output redirected.
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }

    public class PluginTests : IClassFixture<PluginHost>
    {
        private readonly PluginHost host;

        public PluginTests(PluginHost host)
        {
            this.host = host;
        }

        private static T Add<T>() where T : Component, new() => new GameObject().AddComponent<T>();

        [Fact]
        public void Loading_PatchesEveryGroupAndLogsTheTableSize()
        {
            // The expected count is read from the same table, so adding entries keeps this test in
            // step.
            Assert.Contains("CN 全模组汉化补丁已加载，共 " + TranslationData.GetTranslations().Count + " 条翻译", host.LoadLog);
            Assert.DoesNotContain("失败", host.LoadLog);
        }

        [Fact]
        public void UnityText_Setter_Translates()
        {
            var text = Add<Text>();
            text.text = "Start Game";
            Assert.Equal("开始游戏", text.text);
        }

        [Fact]
        public void TmpText_Setter_Translates()
        {
            var text = Add<TMP_Text>();
            text.text = "Settings";
            Assert.Equal("设置", text.text);
        }

        [Fact]
        public void TmpText_SetText_Translates()
        {
            var text = Add<TMP_Text>();
            text.SetText("Quit");
            Assert.Equal("退出", text.text);
        }

        [Fact]
        public void ImGui_String_DrawsTranslation()
        {
            var drawn = PluginHost.Output(() =>
            {
                GUI.Label(new Rect(0, 0, 100, 20), "Start Game");
                GUILayout.Button("Settings");
            });
            Assert.Contains("GUI.Label: 开始游戏", drawn);
            Assert.Contains("GUILayout.Button: 设置", drawn);
        }

        [Fact]
        public void ImGui_GUIContent_DrawsTranslationOnFirstCall()
        {
            var drawn = PluginHost.Output(() =>
            {
                GUI.Button(new Rect(0, 0, 100, 20), new GUIContent("Apply"));
                GUILayout.Label(new GUIContent("Settings"));
            });
            Assert.Contains("GUI.Button: 应用", drawn);
            Assert.Contains("GUILayout.Label: 设置", drawn);
        }

        [Fact]
        public void Scan_TranslatesUnseenTextsAfter20Seconds()
        {
            // 19.5 seconds stops just short of the 20-second scan, so the early texts are still
            // English; the next 0.5 seconds reaches 20 and must translate both.
            PlayerLoop.Run(19.5f);
            Assert.Equal("Options", host.EarlyText.text);
            Assert.Equal("Back", host.EarlyTmp.text);

            PlayerLoop.Run(0.5f);
            Assert.Equal("选项", host.EarlyText.text);
            Assert.Equal("返回", host.EarlyTmp.text);
        }

        [Theory]
        [InlineData("Continue?", "是否继续？")]     // exact match before the normalized one
        [InlineData("continue ?!", "继续")]        // white space, punctuation and case ignored
        [InlineData("<b>Quit</b>", "退出")]        // rich-text tags stripped
        [InlineData("Start Game。", "Start Game。")] // already holds CJK
        [InlineData("404", "404")]                 // no English letter
        [InlineData("Hello", "Hello")]             // not in the table
        public void Matching(string input, string shown)
        {
            // Both "Continue" and "Continue?" reduce to continue once punctuation is ignored, and
            // the row "continue ?!" expects 继续, so the loose lookup yields the plain key's text.
            var text = Add<Text>();
            text.text = input;
            Assert.Equal(shown, text.text);
        }
    }
}
