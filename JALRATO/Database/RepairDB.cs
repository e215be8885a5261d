using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Database
{
    /// <summary>
    /// One object of a database script: a table, a view or a procedure (its statements), with the script's category
    /// ("SQLITE.SYSTEM" ...). "{DTB}" in its name and text stands for the entity code.
    /// </summary>
    [Serializable]
    public class DBScript
    {
        public string Category { get; set; }
        /// <summary>TABLE, VIEW or PROCEDURE.</summary>
        public string Kind { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }

        public override string ToString() => $"{Category} {Kind} {Name}";
    }

    /// <summary>The database scripts the program ships.</summary>
    public static class RepairDB
    {
        private const string Prefix = "SQLITE.";
        private static readonly Regex Header = new Regex(@"^--\s*(TABLE|VIEW|PROCEDURE)\s+(\S+)\s*$", RegexOptions.Multiline);

        /// <summary>
        /// The scripts whose category meets the filter "Category" (the lists' filter language: "SQLITE.RE", "&lt;&lt;SQLITE..SQLITEz" ...;
        /// none: all). They are the program's own: db/sqlite/*.sql, embedded in the framework as "SQLITE.&lt;file&gt;" (category the same).
        /// </summary>
        public static Task<List<DBScript>> GetOnlineScripts(Dictionary<string, string> pFilters)
        {
            var criteria = pFilters.GetValueByKey("Category", "");
            var assembly = typeof(RepairDB).Assembly;
            var scripts = new List<DBScript>();
            foreach (var resource in assembly.GetManifestResourceNames().Where(n => n.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.Ordinal))
            {
                if (!resource.FallsIn(criteria, true)) continue;
                string text;
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource))) text = reader.ReadToEnd();
                var headers = Header.Matches(text);
                for (int i = 0; i < headers.Count; i++)
                {
                    var end = i + 1 < headers.Count ? headers[i + 1].Index : text.Length;
                    var start = headers[i].Index + headers[i].Length;
                    scripts.Add(new DBScript
                    {
                        Category = resource,
                        Kind = headers[i].Groups[1].Value.ToUpperInvariant(),
                        Name = headers[i].Groups[2].Value,
                        Text = text.Substring(start, end - start).Trim(),
                    });
                }
            }
            return Task.FromResult(scripts);
        }
    }
}
