using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace JALRATO.Helper.Extension
{
    /// <summary>The text forms the app's bindings, URLs and resources use: "[Variable]" placeholders, 'quoted' values, key=value lists, file names.</summary>
    public static class BindingTextExtensions
    {
        /// <summary>The names of the "[Name]" placeholders in the text.</summary>
        public static List<string> GetBoxedVariables(this string pText)
        {
            return Regex.Matches(pText ?? string.Empty, @"\[([^\[\]]+)\]").Select(m => m.Groups[1].Value).Distinct().ToList();
        }

        public static bool InsideBoxBracket(this string pText) => pText != null && pText.Length > 1 && pText.StartsWith("[") && pText.EndsWith("]");

        public static string RemoveBoxBracket(this string pText) => pText.InsideBoxBracket() ? pText.Substring(1, pText.Length - 2) : pText;

        public static bool InsideApostrophe(this string pText) => pText != null && pText.Length > 1 && pText.StartsWith("'") && pText.EndsWith("'");

        public static string RemoveApostrophe(this string pText) => pText.InsideApostrophe() ? pText.Substring(1, pText.Length - 2) : pText;

        /// <summary>"a=1&amp;b=2" (or with ";" or "|") as a dictionary.</summary>
        public static Dictionary<string, string> SplitToParaDic(this string pText)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (pText ?? string.Empty).Split(new[] { '&', ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                if (eq > 0) dic[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            return dic;
        }

        /// <summary>The dictionary as "a=1&amp;b=2"; <paramref name="pWithSystemKeys"/> false leaves out the "$" keys.</summary>
        public static string ToParametersString(this Dictionary<string, string> pDic, bool pWithSystemKeys)
        {
            return string.Join("&", (pDic ?? new Dictionary<string, string>()).Where(p => pWithSystemKeys || !p.Key.StartsWith("$")).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>The command as a URL; <paramref name="pWithSystemKeys"/> false leaves out the "$" keys but its action.</summary>
        public static string ToUrlCommandString(this CmdArg pArg, bool pWithSystemKeys)
        {
            if (pWithSystemKeys) return pArg.Url;
            var parameters = pArg.GetDictionary().ToParametersString(false);
            if (pArg.Action.Length > 0) parameters += (parameters.Length == 0 ? "" : "&") + "$Action=" + pArg.Action;
            return parameters.Length == 0 ? pArg.ShortCut : pArg.ShortCut + "?" + parameters;
        }

        /// <summary>The command's parameters that have a value.</summary>
        public static Dictionary<string, string> GetNonEmptyDictionary(this CmdArg pArg)
        {
            return pArg.GetDictionary().Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
        }

        public static string GetFileWithouExtension(this string pPath) => Path.GetFileNameWithoutExtension(pPath ?? string.Empty);

        public static string GetFileExtension(this string pPath) => Path.GetExtension(pPath ?? string.Empty);

        /// <summary>The file name without its extension.</summary>
        public static string ShortFileName(this string pPath) => Path.GetFileNameWithoutExtension(pPath ?? string.Empty);

        /// <summary>"SignIn" -> "Sign In".</summary>
        public static string PascalConv(this string pText) => Regex.Replace(pText ?? string.Empty, "(?<=[a-z0-9])(?=[A-Z])", " ");
    }
}
