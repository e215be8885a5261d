using System;
using System.Collections.Generic;
using System.Linq;

namespace JALRATO
{
    /// <summary>
    /// A command in URL form: <c>ShortCut?Key=Value&amp;Key2=Value2</c>. The short cut names a class, a page or a link;
    /// keys starting with "$" are system keys (such as <c>$Action</c>); a value without a key is the default parameter.
    /// </summary>
    [Serializable]
    public class CmdArg
    {
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _defaultParameter = string.Empty;

        /// <summary>Any object handed on with the command (a business object, a caller id, a text).</summary>
        public object _bo;

        public CmdArg(string pUrl)
        {
            pUrl = pUrl ?? string.Empty;
            var q = pUrl.IndexOf('?');
            ShortCut = (q < 0 ? pUrl : pUrl.Substring(0, q)).Trim();
            if (q >= 0)
            {
                foreach (var pair in pUrl.Substring(q + 1).Split('&'))
                {
                    var eq = pair.IndexOf('=');
                    if (eq < 0)
                    {
                        if (pair.Trim().Length > 0) _defaultParameter = Uri.UnescapeDataString(pair.Trim());
                    }
                    else
                    {
                        var key = pair.Substring(0, eq).Trim();
                        if (key.Length > 0) _params[key] = Uri.UnescapeDataString(pair.Substring(eq + 1).Trim());
                    }
                }
            }
        }

        /// <summary>The part before "?": a class name, a page or a link.</summary>
        public string ShortCut { get; set; }

        /// <summary>The command as a URL, with its parameters.</summary>
        public string Url
        {
            get
            {
                var pairs = _params.Select(p => p.Key + "=" + p.Value).ToList();
                if (!string.IsNullOrEmpty(_defaultParameter)) pairs.Insert(0, _defaultParameter);
                return pairs.Count == 0 ? ShortCut : ShortCut + "?" + string.Join("&", pairs);
            }
        }

        public string Action
        {
            get => GetValueBySystemKey("$Action", string.Empty);
            set => Merge("$Action", value, true);
        }

        /// <summary>The text a menu shows for the command.</summary>
        public string Caption { get; set; }

        /// <summary>The sub form (layout) the command's page uses: the system key "$Subform".</summary>
        public string GetSubform() => GetValueBySystemKey("$Subform", string.Empty);

        public void SetSubform(string pSubform) => Merge("$Subform", pSubform, true);

        /// <summary>The message a command leaves for the one who ran it.</summary>
        public string AlertText { get; set; }

        /// <summary>The result code a command leaves for an API caller ("100. OK" ...).</summary>
        public string APIReturnCode { get; set; }

        /// <summary>What the command produced.</summary>
        public object Output { get; private set; }

        /// <summary>Sub-commands run after this one.</summary>
        public List<CmdArg> MySubCmdArgs { get; } = new List<CmdArg>();

        public void SetOutput(object pOutput)
        {
            Output = pOutput;
        }

        public string GetDefaultParameter()
        {
            return _defaultParameter;
        }

        public string GetValueByKey(string pKey, string pDefault = "")
        {
            return pKey != null && _params.TryGetValue(pKey, out var v) ? v : pDefault;
        }

        public string GetValueBySystemKey(string pKey, string pDefault = "")
        {
            if (pKey == null) return pDefault;
            var key = pKey.StartsWith("$") ? pKey : "$" + pKey;
            return _params.TryGetValue(key, out var v) ? v : pDefault;
        }

        /// <summary>Sets a parameter; an existing one is replaced only when <paramref name="pOverwrite"/> is true.</summary>
        public void Merge(string pKey, string pValue, bool pOverwrite = true)
        {
            if (string.IsNullOrEmpty(pKey)) return;
            if (pOverwrite || !_params.ContainsKey(pKey)) _params[pKey] = pValue ?? string.Empty;
        }

        /// <summary>Sets the parameters of a dictionary (<see cref="Merge(string, string, bool)"/> for each).</summary>
        public void Merge(Dictionary<string, string> pValues, bool pOverwrite = true)
        {
            if (pValues == null) return;
            foreach (var value in pValues) Merge(value.Key, value.Value, pOverwrite);
        }

        /// <summary>The parameters that are not system keys.</summary>
        public Dictionary<string, string> GetDictionary()
        {
            return _params.Where(p => !p.Key.StartsWith("$")).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The parameters that are not system keys and have a value.</summary>
        public Dictionary<string, string> GetNonEmptyDictionary()
        {
            return GetDictionary().Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Segment <paramref name="pIndex"/> of the short cut, split at "/".</summary>
        public string GetShortCutSegment(int pIndex)
        {
            var segments = ShortCut.Split('/');
            return pIndex < segments.Length ? segments[pIndex] : string.Empty;
        }

        public override string ToString()
        {
            return Url;
        }
    }
}
