/*
 * Builds the fixed English-to-Chinese table that the plug-in matches against, and its entry count
 * is the number the load message reports.
 */
using System.Collections.Generic;

namespace CN_AllInOne
{
    /// <summary>英文 → 中文 翻译表</summary>
    internal static class TranslationData
    {
        public static Dictionary<string, string> GetTranslations()
        {
            // A new dictionary is returned on every call, and a duplicated key in this initializer
            // would throw ArgumentException.
            return new Dictionary<string, string>
            {
                { "Start Game", "开始游戏" },
                { "Continue", "继续" },
                { "Continue?", "是否继续？" },
                { "New Game", "新游戏" },
                { "Load Game", "读取游戏" },
                { "Save Game", "保存游戏" },
                { "Settings", "设置" },
                { "Options", "选项" },
                { "Quit", "退出" },
                { "Back", "返回" },
                { "Apply", "应用" },
                { "Cancel", "取消" },
                { "Confirm", "确认" },
                { "Resume", "继续游戏" },
                { "Main Menu", "主菜单" },
                { "Mods", "模组" },
            };
        }
    }
}
