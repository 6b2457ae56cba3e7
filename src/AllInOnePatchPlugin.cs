/*
 * Replaces English UI strings with entries from a translation table while a Unity game runs. Awake
 * loads the table, builds a second table keyed by an uppercase letters-and-digits form of each
 * key, and installs Harmony hooks: postfixes on the TMP_Text and UI.Text text setters and on
 * TMP_Text.SetText, plus prefixes on GUI and GUILayout Label and Button. The hooks, and a
 * coroutine that rescans TMP_Text and Text components every 20 seconds, run the same lookup steps.
 * That lookup skips text that already holds CJK characters or has no ASCII letters, and it records
 * misses in a shared cache. A static flag marks the plugin's own text writes so the patched
 * setters do not process them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CN_AllInOne
{
    /// <summary>
    /// CN 全模组汉化补丁 (BepInEx)
    /// </summary>
    /// <remarks>
    /// 翻译注入点:
    ///   1. Harmony 后缀补丁: TMP_Text.text setter, TMP_Text.SetText, UnityEngine.UI.Text.text setter
    ///   2. IMGUI: GUI / GUILayout 的 Label/Button
    ///   3. 周期性扫描(每 20 秒) 补漏
    /// 翻译匹配: 精确匹配优先, 其次为忽略空白/标点的匹配
    /// </remarks>
    [BepInPlugin("com.chinese.patch.allinone", "CN 全模组汉化补丁", "1.7.4")]
    public class AllInOnePatchPlugin : BaseUnityPlugin
    {
        private static ManualLogSource Log;
        /// <summary>
        /// Exact-match table. Lookups compare it with the input after rich-text tags have been
        /// removed.
        /// </summary>
        internal static Dictionary<string, string> Translations;
        /// <summary>
        /// For example, a key "Start Game!" is stored here as "STARTGAME". When several keys
        /// collapse to the same form, the first one enumerated wins (see the ContainsKey check in
        /// Awake).
        /// </summary>
        private static Dictionary<string, string> NormDict; // 空白/标点无关的 O(1)查找
        /// <summary>
        /// True only while the plugin itself assigns text. TranslateAndSet returns early while it
        /// is set, so the setter postfix fired by the plugin's own write does not translate the
        /// value a second time.
        /// </summary>
        private static bool Applying;                        // 防止覆盖器递归

        void Awake()
        {
            Log = Logger;
            // Must be filled before NormDict is built and before any hook can run, since every
            // lookup reads it.
            Translations = TranslationData.GetTranslations();

            NormDict = new Dictionary<string, string>();
            foreach (var kv in Translations)
            {
                var k = Norm(kv.Key);
                if (!NormDict.ContainsKey(k)) NormDict[k] = kv.Value;
            }

            harmony = new Harmony("com.chinese.patch.allinone");

            // Each patch group has its own try, so one failing group is logged and the remaining
            // groups are still installed.
            try { PatchTMPText(); } catch (Exception e) { Log.LogWarning("PatchTMPText 失败: " + e.Message); }
            try { PatchTMPTextSetText(); } catch (Exception e) { Log.LogWarning("PatchTMPTextSetText 失败: " + e.Message); }
            try { PatchUnityText(); } catch (Exception e) { Log.LogWarning("PatchUnityText 失败: " + e.Message); }
            try { PatchImGui(); } catch (Exception e) { Log.LogWarning("PatchImGui 失败: " + e.Message); }

            Log.LogInfo("CN 全模组汉化补丁已加载，共 " + Translations.Count + " 条翻译");
        }

        /// <summary>启动周期翻译扫描（20 秒/轮）</summary>
        void Start()
        {
            // Start runs after Awake, so the first rescan happens once the hooks are already in
            // place.
            StartCoroutine(ScanAndTranslate());
        }

        // ================================================================
        // Harmony 补丁
        // ================================================================

        private Harmony harmony;

        private void PatchTMPText()
        {
            // 覆盖: TMPro.TMP_Text.text setter (后缀)
            var setter = typeof(TMP_Text).GetProperty("text").GetSetMethod();
            // The name string must match the private static postfix declared below, because the
            // lookup is by name.
            var postfix = typeof(AllInOnePatchPlugin).GetMethod("PatchTMPTextPostfix",
                BindingFlags.Static | BindingFlags.NonPublic);
            harmony.Patch(setter, postfix: new HarmonyMethod(postfix));
        }

        /// <summary>
        /// 补丁: 首参数为 string 且最多两个参数的 TMP_Text.SetText 重载。
        /// </summary>
        private void PatchTMPTextSetText()
        {
            var postfix = typeof(AllInOnePatchPlugin).GetMethod("PatchTMPSetTextPostfix",
                BindingFlags.Static | BindingFlags.NonPublic);
            var methods = typeof(TMP_Text).GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var m in methods)
            {
                // Keeps SetText overloads whose first parameter is a string and that take at most
                // one more argument. For example, an overload taking a string plus three numbers
                // is skipped.
                if (m.Name != "SetText") continue;
                var ps = m.GetParameters();
                if (ps.Length < 1 || ps[0].ParameterType != typeof(string)) continue;
                if (ps.Length > 2) continue;
                // Each overload is patched on its own, so a failure on one leaves the others
                // patched.
                try { harmony.Patch(m, postfix: new HarmonyMethod(postfix)); }
                catch { }
            }
        }

        private void PatchUnityText()
        {
            // 覆盖: UnityEngine.UI.Text.text setter
            var setter = typeof(Text).GetProperty("text").GetSetMethod();
            var postfix = typeof(AllInOnePatchPlugin).GetMethod("PatchUnityTextPostfix",
                BindingFlags.Static | BindingFlags.NonPublic);
            harmony.Patch(setter, postfix: new HarmonyMethod(postfix));
        }

        /// <summary>补丁 UnityEngine.GUI / GUILayout 中的 Label/Button 以覆盖 IMGUI 文本</summary>
        private void PatchImGui()
        {
            var patchText = typeof(AllInOnePatchPlugin).GetMethod("PatchGUITextPrefix",
                BindingFlags.Static | BindingFlags.NonPublic);
            var patchContent = typeof(AllInOnePatchPlugin).GetMethod("PatchGUIContentPrefix",
                BindingFlags.Static | BindingFlags.NonPublic);

            // Both classes are searched the same way. Only public static Label and Button methods
            // are considered.
            Type[] types = { typeof(GUI), typeof(GUILayout) };
            foreach (var type in types)
            {
                var methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
                foreach (var m in methods)
                {
                    if (m.Name != "Label" && m.Name != "Button") continue;
                    var ps = m.GetParameters();
                    bool hasStr = false, hasContent = false;
                    foreach (var p in ps)
                    {
                        // Harmony binds the prefix's "ref string text" by name, so only overloads
                        // whose string parameter is called "text" get the string prefix.
                        if (p.ParameterType == typeof(string) && p.Name == "text") hasStr = true;
                        if (p.ParameterType == typeof(GUIContent)) hasContent = true;
                    }
                    try
                    {
                        // Prefixes, so the original draws the translated text. An overload with both
                        // a "text" string and a GUIContent gets only the string prefix.
                        if (hasStr) harmony.Patch(m, prefix: new HarmonyMethod(patchText));
                        else if (hasContent) harmony.Patch(m, prefix: new HarmonyMethod(patchContent));
                    }
                    catch { }
                }
            }
        }

        // ================================================================
        // 补丁实现
        // ================================================================

        /// <summary>TMP Text.text setter 后缀 (TMP_Text 基类, 覆盖所有 TMP 文本类型)</summary>
        private static void PatchTMPTextPostfix(TMP_Text __instance)
        {
            // A postfix runs after the setter has stored the value, so the getter returns the
            // just-assigned text. Writing the translation re-enters this postfix, and the Applying
            // flag stops that second pass.
            TranslateAndSet(() => __instance.text, v => __instance.text = v);
        }

        /// <summary>TMP Text.SetText 重载后缀</summary>
        private static void PatchTMPSetTextPostfix(TMP_Text __instance)
        {
            // Reads the component's resulting text back rather than the SetText arguments, and
            // writes any translation through the text property.
            TranslateAndSet(() => __instance.text, v => __instance.text = v);
        }

        /// <summary>UnityEngine.UI.Text.text setter 后缀 (覆盖标准原版 UI 文本)</summary>
        private static void PatchUnityTextPostfix(Text __instance)
        {
            TranslateAndSet(() => __instance.text, v => __instance.text = v);
        }

        /// <summary>GUI / GUILayout 的 Label/Button string 前缀</summary>
        private static void PatchGUITextPrefix(ref string text)
        {
            // Because text is passed by ref, replacing it here changes the argument the original
            // Label or Button then draws. IMGUI makes these calls every time it draws, so the miss
            // cache keeps repeated misses cheap.
            if (string.IsNullOrEmpty(text)) return;
            var translated = TranslateText(text);
            if (translated != null) text = translated;
        }

        /// <summary>GUI / GUILayout 的 Label/Button GUIContent 前缀</summary>
        private static void PatchGUIContentPrefix(GUIContent content)
        {
            if (content == null || string.IsNullOrEmpty(content.text)) return;
            var translated = TranslateText(content.text);
            // GUIContent is a reference type, so this assignment changes the caller's object and
            // the translated text stays in it after the call.
            if (translated != null) content.text = translated;
        }

        /// <summary>统一的 Get → Translate → Set 流程, 带递归防护</summary>
        private static void TranslateAndSet(Func<string> getter, Action<string> setter)
        {
            if (Applying) return;
            var val = getter();
            if (string.IsNullOrEmpty(val)) return;
            var translated = TranslateText(val);
            if (translated == null) return;
            // The finally block clears the flag even if the setter throws, so later hook calls are
            // not blocked.
            Applying = true;
            try { setter(translated); }
            finally { Applying = false; }
        }

        // ================================================================
        // 翻译引擎
        // ================================================================

        /// <summary>未命中文本缓存, 避免重复查找</summary>
        private static readonly HashSet<string> MissCache = new HashSet<string>();

        /// <summary>核心翻译方法: O(1) 精确哈希查找 -> 返回译文 或 null</summary>
        private static string TranslateText(string text)
        {
            // The cheap character checks run first, so most strings are rejected before any tag
            // stripping or hashing.
            if (ContainsCjk(text)) return null;    // 已含中文
            if (!HasLetter(text)) return null;      // 不含英文字母, 跳过
            if (MissCache.Contains(text)) return null;

            // For example, "<b>Play</b>" becomes "Play". The value returned is the table entry
            // itself, so the original formatting tags are not carried over to the replacement.
            text = StripRichText(text);
            if (string.IsNullOrEmpty(text)) return null;

            string tr;
            // 精确匹配优先
            if (Translations.TryGetValue(text, out tr)) return tr;
            // 空白/标点无关匹配
            if (NormDict.TryGetValue(Norm(text), out tr)) return tr;

            // 未匹配, 记入缓存
            MissCache.Add(text);
            return null;
        }

        /// <summary>静默翻译 (扫描器专用, 无日志输出)</summary>
        private static string TranslateSilent(string text)
        {
            // Uses the same steps as TranslateText but adds its own null/empty check, since it is
            // called directly from the scanner.
            if (string.IsNullOrEmpty(text)) return null;
            if (ContainsCjk(text)) return null;
            if (!HasLetter(text)) return null;
            if (MissCache.Contains(text)) return null;
            text = StripRichText(text);
            if (string.IsNullOrEmpty(text)) return null;
            string tr;
            if (Translations.TryGetValue(text, out tr)) return tr;
            if (NormDict.TryGetValue(Norm(text), out tr)) return tr;
            MissCache.Add(text);
            return null;
        }

        /// <summary>去除富文本标签</summary>
        private static string StripRichText(string s)
        {
            // Skips the regex when there is no '<' at all.
            if (s.IndexOf('<') < 0) return s;
            // Removes every span from '<' to the next '>', tag or not. For example, "HP < 5 > 3"
            // becomes "HP  3".
            return Regex.Replace(s, "<[^>]*>", "");
        }

        /// <summary>检测 CJK 字符</summary>
        private static bool ContainsCjk(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                // A single character from 0x2E80 to 0x9FFF is enough. This span also covers
                // Japanese kana, so kana text is treated as already translated.
                if (ch >= 0x2E80 && ch <= 0x9FFF) return true;
            }
            return false;
        }

        /// <summary>检测是否含英文字母 (翻译文本一定含英语字符)</summary>
        private static bool HasLetter(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                // Only ASCII letters count. A string whose letters are all accented or non-Latin
                // is never looked up.
                if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z')) return true;
            }
            return false;
        }

        /// <summary>去除空白和标点, 仅保留字母数字并转为大写</summary>
        private static string Norm(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                // char.IsLetterOrDigit also keeps non-ASCII letters. ToUpperInvariant makes the
                // result independent of the current culture.
                if (char.IsLetterOrDigit(ch)) sb.Append(char.ToUpperInvariant(ch));
            }
            return sb.ToString();
        }

        // ================================================================
        // 周期性翻译扫描 (捕获动态内容)
        // ================================================================

        private static IEnumerator ScanAndTranslate()
        {
            while (true)
            {
                // The wait comes first, so the first pass runs about 20 seconds after Start.
                // WaitForSeconds uses scaled time, so a time scale of 0 holds off scans.
                yield return new WaitForSeconds(20f);
                try
                {
                    // TMP_Text 组件
                    var allTmp = FindObjectsOfType<TMP_Text>();
                    for (int i = 0; i < allTmp.Length; i++)
                    {
                        var comp = allTmp[i];
                        // Unity's overloaded null check also catches components destroyed since
                        // the array was built.
                        if (comp == null) continue;
                        var text = comp.text;
                        if (string.IsNullOrEmpty(text)) continue;
                        var tr = TranslateSilent(text);
                        if (tr == null) continue;
                        // Setting the flag makes the text setter postfix return immediately during
                        // this write.
                        Applying = true;
                        try { comp.text = tr; }
                        finally { Applying = false; }
                    }

                    // UGUI Text 组件
                    var allUi = FindObjectsOfType<Text>();
                    for (int i = 0; i < allUi.Length; i++)
                    {
                        var comp = allUi[i];
                        if (comp == null) continue;
                        var text = comp.text;
                        if (string.IsNullOrEmpty(text)) continue;
                        var tr = TranslateSilent(text);
                        if (tr == null) continue;
                        Applying = true;
                        try { comp.text = tr; }
                        finally { Applying = false; }
                    }
                }
                catch { }
            }
        }
    }
}
