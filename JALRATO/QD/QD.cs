using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.QD
{
    /// <summary>
    /// A query definition: the list classes build their SQL with it. Fields are paths from the query's alias
    /// (<see cref="AnalQ0"/>): "CRMNOTI\LINE_NO" is a column of the alias's table, "CRMNOTI\NRSTATUS\DEVICE_NO" a column of a
    /// table joined to it. Filter values are written in a small language: "" or "&lt;ALL&gt;" no filter, "!" not empty,
    /// "&lt;&gt;!" not empty too (as the lists' callers use it: a unit with a purchaser, an item with a work order), "&lt;&gt;x" not x, "&lt;&lt;a|b" one of, "&lt;&lt;from..to" a range, "*" or "%" a pattern, else equal.
    /// With no filter the query gives "" and the list falls back to its plain SELECT.
    /// </summary>
    [Serializable]
    public class QD
    {
        private readonly List<KeyValuePair<string, string>> _filters = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> _selected = new List<KeyValuePair<string, string>>();

        public string Code { get; set; }
        public string Descriptn { get; set; }
        /// <summary>The alias the query starts from.</summary>
        public string AnalQ0 { get; set; }
        /// <summary>The entity whose tables are read (empty: the current one).</summary>
        public string XL_DTB { get; set; }

        public static QD GetSystemQD(string pCode)
        {
            return new QD { Code = pCode };
        }

        /// <summary>Adds the filters of a dictionary: keys are property or column names of the query's table; "$" keys are skipped.</summary>
        public void AddFilterDictionary(Dictionary<string, string> pFilters)
        {
            if (pFilters == null) return;
            foreach (var filter in pFilters.Where(f => !f.Key.StartsWith("$")))
                AddFilter(filter.Key, string.Empty, filter.Value, string.Empty);
        }

        /// <summary>Like <see cref="AddFilterDictionary"/>, a filter on a field already given is replaced.</summary>
        public void InsertUpdateFilterDictionary(Dictionary<string, string> pFilters)
        {
            if (pFilters == null) return;
            foreach (var filter in pFilters.Where(f => !f.Key.StartsWith("$")))
            {
                _filters.RemoveAll(f => f.Key.Equals(filter.Key, StringComparison.OrdinalIgnoreCase));
                AddFilter(filter.Key, string.Empty, filter.Value, string.Empty);
            }
        }

        public void AddFilter(string pField, string pFrom, string pValue, string pTo)
        {
            _filters.Add(new KeyValuePair<string, string>(pField, pValue ?? string.Empty));
        }

        /// <summary>The filters given so far: field path and filter value.</summary>
        public IReadOnlyList<KeyValuePair<string, string>> Filters => _filters;

        /// <summary>Adds the filter of a field.</summary>
        public void AddFilter(Field pField)
        {
            AddFilter(pField.FieldPath, string.Empty, pField.FilterFrom, string.Empty);
        }

        public void AddSelectedField(string pField)
        {
            _selected.Add(new KeyValuePair<string, string>(pField, string.Empty));
        }

        public void AddSelectedAgregatedField(string pAggregate, string pField)
        {
            _selected.Add(new KeyValuePair<string, string>(pField, pAggregate));
        }

        public string BuildSQL() => BuildSQL(string.Empty, string.Empty);

        public string BuildSQL(string pExtraWhere, string pOrderBy)
        {
            var dtb = string.IsNullOrEmpty(XL_DTB) ? Ctx.EntityInfo.CurrentBECode : XL_DTB;
            var from = new From(AnalQ0, dtb);
            var where = new List<string>();
            foreach (var filter in _filters)
            {
                var column = from.Resolve(filter.Key, true);
                if (column == null) continue;
                var condition = Condition(column.Value.Sql, filter.Value);
                if (condition == null) continue;
                if (column.Value.Alias == from.Alias || from.FiltersRows(column.Value.Alias)) where.Add(condition);
                else from.AddJoinCondition(column.Value.Alias, condition);
            }
            if (where.Count == 0 && !from.HasJoinConditions) return string.Empty;
            if (!string.IsNullOrEmpty(pExtraWhere)) where.Add(pExtraWhere);
            if (QDAliases.Conditions.TryGetValue(from.Alias, out var aliasCondition)) where.Add(aliasCondition);
            var entity = from.EntityCondition(from.Alias);
            if (entity != null) where.Add(entity);

            var fields = new List<string>();
            var groupBy = new List<string>();
            bool aggregated = _selected.Any(s => s.Value.Length > 0);
            foreach (var selected in _selected.DefaultIfEmpty(new KeyValuePair<string, string>("*", string.Empty)))
            {
                if (selected.Key == "*" || selected.Key.EndsWith("\\*"))
                {
                    fields.Add(from.Alias + ".*");
                    continue;
                }
                var column = from.Resolve(selected.Key, false).Value;
                if (selected.Value.Length == 0)
                {
                    fields.Add($"{column.Sql} AS {column.Name}");
                    groupBy.Add(column.Sql);
                }
                else
                {
                    var parts = selected.Value.Trim().Split(' ');
                    var function = parts.Last();
                    var distinct = parts.Length > 1 ? parts[0] + " " : string.Empty;
                    fields.Add($"{function}({distinct}{column.Sql}) AS {column.Name}");
                }
            }
            var sql = $"SELECT {string.Join(", ", fields)} FROM {from.Sql()}";
            if (where.Count > 0) sql += " WHERE " + string.Join(" AND ", where);
            if (aggregated && groupBy.Count > 0) sql += " GROUP BY " + string.Join(", ", groupBy);
            if (!string.IsNullOrEmpty(pOrderBy)) sql += " ORDER BY " + pOrderBy;
            return sql;
        }

        /// <summary>The SQL condition a filter value stands for on a column; null for no filter.</summary>
        internal static string Condition(string pColumn, string pValue)
        {
            var value = (pValue ?? string.Empty).Trim();
            if (value.Length == 0 || value.Equals("<ALL>", StringComparison.OrdinalIgnoreCase)) return null;
            if (value == "!") return $"({pColumn} IS NOT NULL AND {pColumn} <> '')";
            if (value == "<>!") return $"({pColumn} IS NOT NULL AND {pColumn} <> '')";
            if (value.StartsWith("<>")) return $"{pColumn} <> {Quote(value.Substring(2))}";
            if (value.StartsWith("<<"))
            {
                var list = value.Substring(2);
                var range = list.IndexOf("..", StringComparison.Ordinal);
                if (range >= 0) return $"{pColumn} BETWEEN {Quote(list.Substring(0, range))} AND {Quote(list.Substring(range + 2))}";
                return $"{pColumn} IN ({string.Join(", ", list.Split('|').Select(Quote))})";
            }
            if (value.Contains("*") || value.Contains("%")) return $"{pColumn} LIKE {Quote(value.Replace('*', '%'))}";
            return $"{pColumn} = {Quote(value)}";
        }

        private static string Quote(string pValue) => "'" + pValue.Trim().Replace("'", "''") + "'";

        /// <summary>The query's FROM: the alias's table and the tables joined to it as fields name them.</summary>
        private class From
        {
            private readonly string _dtb;
            private readonly List<string> _joined = new List<string>();   // the joins made, as "PARENT\CHILD"
            private readonly Dictionary<string, List<string>> _joinConditions = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            public From(string pAlias, string pDtb)
            {
                Alias = pAlias;
                _dtb = pDtb;
                if (!QDAliases.Tables.ContainsKey(pAlias)) throw new InvalidOperationException("QD alias " + pAlias + " is not known");
            }

            public string Alias { get; }
            public bool HasJoinConditions => _joinConditions.Count > 0;

            private string Table(string pAlias) => string.Format(QDAliases.Tables[pAlias], _dtb);

            /// <summary>A field path as alias and column; with <paramref name="pOnlyExisting"/>, null for a column the table lacks.</summary>
            public (string Alias, string Name, string Sql)? Resolve(string pPath, bool pOnlyExisting)
            {
                var parts = pPath.Split('\\', '/');
                if (parts.Length > 1 && parts[0].Equals(Alias, StringComparison.OrdinalIgnoreCase)) parts = parts.Skip(1).ToArray();
                var alias = Alias;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    var child = parts[i];
                    if (!QDAliases.Joins.ContainsKey(alias + "\\" + child)) throw new InvalidOperationException($"QD join {alias}\\{child} is not known");
                    if (!_joined.Contains(alias + "\\" + child)) _joined.Add(alias + "\\" + child);
                    alias = child;
                }
                var name = parts.Last().GuessFieldName();
                if (pOnlyExisting && !Columns(Table(alias)).Contains(name)) return null;
                return (alias, name, alias + "." + name);
            }

            /// <summary>Whether a filter on the joined alias restricts the query's rows (<see cref="QDAliases.RowFilterJoins"/>) rather than the join.</summary>
            public bool FiltersRows(string pAlias) => _joined.Any(k => k.EndsWith("\\" + pAlias, StringComparison.OrdinalIgnoreCase) && QDAliases.RowFilterJoins.Contains(k));

            public void AddJoinCondition(string pAlias, string pCondition)
            {
                if (!_joinConditions.TryGetValue(pAlias, out var list)) _joinConditions[pAlias] = list = new List<string>();
                list.Add(pCondition);
            }

            /// <summary>A table that all entities share (no entity code in its name) keeps the entity in its DTB column: the condition for it, else null.</summary>
            public string EntityCondition(string pAlias)
            {
                var table = QDAliases.Tables[pAlias];
                return !table.Contains("{0}") && Columns(table).Contains("DTB") ? $"{pAlias}.DTB = {Quote(_dtb)}" : null;
            }

            public string Sql()
            {
                var sql = Table(Alias) + " " + Alias;
                var parent = Alias;
                foreach (var key in _joined)
                {
                    var alias = key.Substring(key.IndexOf('\\') + 1);
                    var on = new List<string> { QDAliases.Joins[key] };
                    if (_joinConditions.TryGetValue(alias, out var conditions)) on.AddRange(conditions);
                    var entity = EntityCondition(alias);
                    if (entity != null) on.Add(entity);
                    sql += $" LEFT JOIN {Table(alias)} {alias} ON {string.Join(" AND ", on)}";
                }
                return sql;
            }
        }

        private static readonly ConcurrentDictionary<string, HashSet<string>> _columns = new ConcurrentDictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The columns of a table, read once from the database.</summary>
        internal static HashSet<string> Columns(string pTable)
        {
            return _columns.GetOrAdd(pTable, t =>
            {
                using (var cn = ConnectionFactory.GetDBConnection(true))
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = $"SELECT * FROM {t} WHERE 1 = 0";
                    using (var dr = cm.ExecuteReader())
                    {
                        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < dr.FieldCount; i++) names.Add(dr.GetName(i));
                        return names;
                    }
                }
            });
        }
    }
}
