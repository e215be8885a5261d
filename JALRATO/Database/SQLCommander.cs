/*
 * Runs SQL text, each call opening and disposing its own connection and command. Most calls use
 * ConnectionFactory; only RunInsertUpdate, and RunInsertUpdateAsync through it, reads pDB and can
 * use the local SQLite file. GetScalarIntegerAsync and RunInsertUpdateAsync run synchronously and
 * return completed tasks, so they block the caller.
 */
using System.Data;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Database
{
    /// <summary>Runs plain SQL on the program's database.</summary>
    public static class SQLCommander
    {
        public static int GetScalarInteger(string pSql, string pDB = "")
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = pSql;
                // An integer result is kept as it is; a long COUNT(*) goes through
                // Convert.ToInt32; a decimal such as 12.9 is truncated to 12. A missing or NULL
                // scalar passes through DNz with "0".
                return cm.ExecuteScalar().DNz("0").ToInteger();
            }
        }

        public static Task<int> GetScalarIntegerAsync(string pSql, string pDB = "")
        {
            return Task.FromResult(GetScalarInteger(pSql, pDB));
        }

        /// <summary>Runs an INSERT, UPDATE or DELETE (<paramref name="pDB"/> "Local": on the device's local database); returns the rows affected.</summary>
        public static int RunInsertUpdate(string pSql, string pDB = "")
        {
            // Only the exact, case-sensitive "Local" picks the device's database.
            using (var cn = pDB == "Local" ? SqliteProvider.GetConnection() : ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = pSql;
                return cm.ExecuteNonQuery();
            }
        }

        /// <summary>The rows a SELECT gives, as a table.</summary>
        public static async Task<DataTable> ExtractAsync(string pSql, string pDB = "")
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = pSql;
                var table = new DataTable();
                // IDbCommand has no async reader, so the command must be a DbCommand or this cast
                // throws.
                using (var dr = await ((System.Data.Common.DbCommand)cm).ExecuteReaderAsync())
                {
                    // The columns are built first from the reader's names and types, so each row's
                    // values line up by position.
                    for (int i = 0; i < dr.FieldCount; i++) table.Columns.Add(dr.GetName(i), dr.GetFieldType(i));
                    while (await dr.ReadAsync())
                    {
                        var values = new object[dr.FieldCount];
                        dr.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                return table;
            }
        }

        /// <summary>Runs an INSERT, UPDATE or DELETE; <paramref name="pTimeout"/> in seconds (0: the default).</summary>
        public static Task<int> RunInsertUpdateAsync(string pSql, string pDB = "", int pTimeout = 0)
        {
            return Task.FromResult(RunInsertUpdate(pSql, pDB));
        }
    }
}
