using System.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.PS
{
    /// <summary>
    /// Where the system objects (entities, operators) are read: the server's database, or the local SQLite copy when the
    /// app works offline; and the tables of that local copy, which are made when the first row is copied there.
    /// </summary>
    internal static class SystemTables
    {
        public static IDbConnection Open() => Ctx.AppConfig.UseSqlite ? SqliteProvider.GetConnection() : ConnectionFactory.GetDBConnection(true);

        public static bool LocalTableExists(IDbConnection cn, string pTable)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @NAME";
                cm.AddWithValue("@NAME", pTable);
                return cm.ExecuteScalar().DNz("0").ToInteger() > 0;
            }
        }

        public static void Run(IDbConnection cn, string pSql)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = pSql;
                cm.ExecuteNonQuery();
            }
        }
    }
}
