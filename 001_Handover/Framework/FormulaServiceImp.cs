using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Report.Tags;

namespace JALRATO.Services
{
    /// <summary>
    /// The app's formulas (behind <see cref="FormulaService"/>): arithmetic, comparisons and the functions of
    /// <see cref="GetLanletecSupportedFunctionsInfoList"/>, such as <c>SLookup('JALRATO.BO.PS.SystemSettings','KeepCaches','')</c> or
    /// <c>IIF(2 &gt; 1, 'yes', 'no')</c>, with or without a leading "=". "[Field]" tags are filled from the context object (a text
    /// field quoted), and a formula that is only a property name gives the context's property. A formula that cannot be evaluated
    /// gives "#ERR: " and the reason.
    /// </summary>
    public class FormulaServiceImp : IFormulaService
    {
        /// <summary>A function the formulas support: its name (Code) and how it is written (Description).</summary>
        [Serializable]
        public class FunctionInfo : IInfo
        {
            internal FunctionInfo(string pCode, string pDescription)
            {
                Code = pCode;
                Description = pDescription;
            }

            public string Code { get; }
            public string Description { get; }
            string IInfo.Lookup => string.Empty;
            string IInfo.Status => string.Empty;
            public override string ToString() => Code;
        }

        /// <summary>The functions the formulas support.</summary>
        public static IList GetLanletecSupportedFunctionsInfoList()
        {
            return new List<FunctionInfo>
            {
                new FunctionInfo("SLookup", "SLookup('list', 'key', 'field or default'): the field (else the description) of the list's item with the key"),
                new FunctionInfo("IIF", "IIF(condition, 'value if true', 'value if false')"),
                new FunctionInfo("ISNULL", "ISNULL(value, 'replacement')"),
                new FunctionInfo("LEN", "LEN('text'): the number of characters"),
                new FunctionInfo("SUBSTRING", "SUBSTRING('text', start, length): start counts from 1"),
                new FunctionInfo("TRIM", "TRIM('text'): without leading and trailing blanks"),
                new FunctionInfo("CONVERT", "CONVERT(value, 'System.Int32'): the value as another type"),
            };
        }

        private static readonly Regex SLookupCall = new Regex(@"SLookup\s*\(((?:'[^']*'|[^()'])*)\)", RegexOptions.IgnoreCase);

        object IFormulaService.Evaluate(string pFormula, object pContext)
        {
            var formula = (pFormula ?? string.Empty).Trim().TrimStart('=').Trim();
            if (formula.Length == 0) return null;
            try
            {
                if (pContext != null)
                {
                    if (Regex.IsMatch(formula, "^[A-Za-z_][A-Za-z0-9_]*$"))
                    {
                        var property = pContext.GetType().GetProperty(formula, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                        if (property != null) return property.GetValue(pContext);
                    }
                    var texts = pContext.GetType().GetProperties().Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToList();
                    formula = formula.DecorateWithDictionary(JALRATO.Helper.Transform.Convert.Obj2Dictionary(pContext).ToDictionary(v => v.Key, v => texts.Contains(v.Key) ? Quote(v.Value) : v.Value));
                }

                var whole = SLookupCall.Match(formula);
                if (whole.Success && whole.Index == 0 && whole.Length == formula.Length)
                    return new SLookup_Imp().Evaluate(Arguments(whole.Groups[1].Value));

                formula = SLookupCall.Replace(formula, m => Quote(new SLookup_Imp().Evaluate(Arguments(m.Groups[1].Value)).DNz("")));
                var value = new DataTable { Locale = CultureInfo.InvariantCulture }.Compute(formula, null);
                return value is DBNull ? null : value;
            }
            catch (Exception ex)
            {
                return "#ERR: " + (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>The arguments of a call: split at the commas outside quotes, each without its quotes.</summary>
        private static object[] Arguments(string pText)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in pText)
            {
                if (c == '\'') quoted = !quoted;
                if (c == ',' && !quoted) { args.Add(current.ToString()); current.Clear(); }
                else current.Append(c);
            }
            args.Add(current.ToString());
            return args.Select(a => (object)Unquote(a.Trim())).ToArray();
        }

        private static string Unquote(string pText)
        {
            if (pText.Length >= 2 && (pText[0] == '\'' || pText[0] == '"') && pText[pText.Length - 1] == pText[0])
                return pText.Substring(1, pText.Length - 2).Replace("''", "'");
            return pText;
        }

        private static string Quote(string pText) => "'" + pText.Replace("'", "''") + "'";
    }
}
