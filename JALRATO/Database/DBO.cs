using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;
using Microsoft.Data.Sqlite;

namespace JALRATO.Database
{
    /// <summary>
    /// The database objects of an entity as the scripts (<see cref="RepairDB.GetOnlineScripts"/>) define them, checked and
    /// repaired on the device's local database: a missing table is made, a table that lacks columns gets them (its rows stay),
    /// views are made anew, and each procedure's statements are kept in pbs_SQLITE_PROC, where the local commands find them.
    /// </summary>
    public class DBO
    {
        private readonly string _entity;
        private readonly List<DBScript> _scripts;
        private readonly bool _repair;

        /// <param name="pEntity">The entity code "{DTB}" stands for.</param>
        /// <param name="pScripts">The objects to check.</param>
        /// <param name="pRepair">Repair what is missing (else only report it).</param>
        public DBO(string pEntity, List<DBScript> pScripts, bool pRepair)
        {
            _entity = pEntity;
            _scripts = pScripts ?? new List<DBScript>();
            _repair = pRepair;
        }

        /// <summary>Checks (and repairs) every object on the local database; the report, one line per object changed or missing ("" when all were in order).</summary>
        public Task<string> VerifyingAndRepair_All_DBOsAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                return Task.FromResult(Run((SqliteConnection)cn));
            }
        }

        /// <summary>Makes a new local database from all the scripts, for <paramref name="pEntity"/>.</summary>
        internal static void Build(IDbConnection cn, string pEntity)
        {
            new DBO(pEntity, RepairDB.GetOnlineScripts(null).Result, true).Run((SqliteConnection)cn);
        }

        private string Run(SqliteConnection cn)
        {
            var report = new StringBuilder();
            // tables first (the procedures' table among them), then views, then procedures
            foreach (var script in _scripts.OrderBy(s => s.Kind == "TABLE" ? 0 : s.Kind == "VIEW" ? 1 : 2))
            {
                var name = Decorate(script.Name);
                var text = Decorate(script.Text);
                var done = script.Kind switch
                {
                    "TABLE" => Table(cn, name, text),
                    "VIEW" => View(cn, name, text),
                    _ => Procedure(cn, name, text),
                };
                if (!string.IsNullOrEmpty(done)) report.AppendLine($"{script.Kind} {name}: {done}");
            }
            return report.ToString().TrimEnd();
        }

        private string Decorate(string pText) => (pText ?? string.Empty).Replace("{DTB}", _entity);

        private string Table(SqliteConnection cn, string pName, string pText)
        {
            var existing = Columns(cn, pName);
            if (existing.Count == 0)
            {
                if (_repair) Execute(cn, pText);
                return _repair ? "created" : "missing";
            }
            // the columns the script defines, as a scratch database made from it says
            List<(string Name, string Type, bool NotNull, string Default)> defined;
            using (var scratch = new SqliteConnection("Data Source=:memory:"))
            {
                scratch.Open();
                Execute(scratch, pText);
                defined = ColumnDefinitions(scratch, pName);
            }
            var missing = defined.Where(c => !existing.Contains(c.Name)).ToList();
            if (missing.Count == 0) return string.Empty;
            if (_repair)
            {
                foreach (var c in missing)
                {
                    var notNull = c.NotNull && c.Default != null ? " NOT NULL" : string.Empty;
                    var dflt = c.Default != null ? " DEFAULT " + c.Default : string.Empty;
                    Execute(cn, $"ALTER TABLE {pName} ADD COLUMN {c.Name} {c.Type}{notNull}{dflt}");
                }
            }
            return (_repair ? "columns added " : "columns missing ") + string.Join(", ", missing.Select(c => c.Name));
        }

        private string View(SqliteConnection cn, string pName, string pText)
        {
            if (!_repair) return Exists(cn, "view", pName) ? string.Empty : "missing";
            Execute(cn, $"DROP VIEW IF EXISTS {pName}");
            Execute(cn, pText);
            return string.Empty;
        }

        private string Procedure(SqliteConnection cn, string pName, string pText)
        {
            using (var cm = new SqliteCommand("SELECT SQL_TEXT FROM pbs_SQLITE_PROC WHERE NAME = @NAME", cn))
            {
                cm.Parameters.AddWithValue("@NAME", pName);
                var kept = cm.ExecuteScalar() as string;
                if (kept == pText) return string.Empty;
                if (_repair)
                {
                    using (var save = new SqliteCommand("INSERT OR REPLACE INTO pbs_SQLITE_PROC (NAME, SQL_TEXT, UPDATED) VALUES (@NAME, @SQL_TEXT, @UPDATED)", cn))
                    {
                        save.Parameters.AddWithValue("@NAME", pName);
                        save.Parameters.AddWithValue("@SQL_TEXT", pText);
                        save.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                        save.ExecuteNonQuery();
                    }
                }
                return kept == null ? (_repair ? "created" : "missing") : (_repair ? "updated" : "differs");
            }
        }

        private static bool Exists(SqliteConnection cn, string pType, string pName)
        {
            using (var cm = new SqliteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = @TYPE AND name = @NAME COLLATE NOCASE", cn))
            {
                cm.Parameters.AddWithValue("@TYPE", pType);
                cm.Parameters.AddWithValue("@NAME", pName);
                return Convert.ToInt64(cm.ExecuteScalar()) > 0;
            }
        }

        private static HashSet<string> Columns(SqliteConnection cn, string pTable)
        {
            return new HashSet<string>(ColumnDefinitions(cn, pTable).Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
        }

        private static List<(string Name, string Type, bool NotNull, string Default)> ColumnDefinitions(SqliteConnection cn, string pTable)
        {
            var list = new List<(string, string, bool, string)>();
            using (var cm = new SqliteCommand($"PRAGMA table_info({pTable})", cn))
            using (var dr = cm.ExecuteReader())
            {
                while (dr.Read())
                    list.Add((dr.GetString(1), dr.GetString(2), dr.GetInt64(3) != 0, dr.IsDBNull(4) ? null : dr.GetString(4)));
            }
            return list;
        }

        private static void Execute(SqliteConnection cn, string pSql)
        {
            using (var cm = new SqliteCommand(pSql, cn)) cm.ExecuteNonQuery();
        }
    }
}
