/*
 * Chooses between paired Chinese and English strings by working out the display language on every
 * call. The configured language mode decides first; otherwise the UI culture is checked, then
 * Unity's system language. The class also offers case-insensitive keyword matching.
 */
using System;
using System.Globalization;

namespace Prophecy
{
    public static class L10n
    {
        public static bool IsChinese()
        {
            switch (ModConfig.Language.Value)
            {
                case LangMode.Zh: return true;
                case LangMode.En: return false;
                // Any mode other than Zh or En falls through here. A UI culture name starting with
                // "zh" decides first. An empty name or an exception moves on to Unity's system
                // language, and if that throws as well the result is English.
                default:
                    try
                    {
                        var name = CultureInfo.CurrentUICulture?.Name;
                        if (!string.IsNullOrEmpty(name)) return name.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
                    }
                    catch { }
                    try
                    {
                        var lang = UnityEngine.Application.systemLanguage;
                        return lang == UnityEngine.SystemLanguage.ChineseSimplified || lang == UnityEngine.SystemLanguage.ChineseTraditional;
                    }
                    catch { return false; }
            }
        }

        /// <summary>
        /// IsChinese is evaluated again on each call, so a language change in the config applies to
        /// the next lookup without any cache.
        /// </summary>
        public static string T(string zh, string en) => IsChinese() ? zh : en;

        public static string F(string zh, string en, params object[] args)
        {
            // The arguments are applied to whichever template is picked, so both templates must
            // use the same placeholder indices.
            return string.Format(IsChinese() ? zh : en, args);
        }

        // 任一关键词在 text 中出现（不区分大小写）则返回 true
        public static bool ContainsAny(string text, params string[] keywords)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (var k in keywords)
            {
                // A null or empty keyword is skipped; without this check an empty keyword would
                // match every text, because IndexOf of "" returns 0.
                if (string.IsNullOrEmpty(k)) continue;
                if (text.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the params overload, for exactly two keywords, without allocating an
        /// array.
        /// </summary>
        public static bool ContainsAny(string text, string k0, string k1)
        {
            if (string.IsNullOrEmpty(text)) return false;
            if (!string.IsNullOrEmpty(k0) && text.IndexOf(k0, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (!string.IsNullOrEmpty(k1) && text.IndexOf(k1, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }
    }
}
