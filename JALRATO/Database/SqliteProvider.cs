using System.Data;
using System.IO;
using JALRATO.Services;
using Microsoft.Data.Sqlite;

namespace JALRATO.Database
{
    /// <summary>The device's local SQLite database (the offline copy): the file "handover.db" in the app's data folder.</summary>
    public static class SqliteProvider
    {
        static SqliteProvider()
        {
            DbExtensions.CreateOtherParameter = c => c is SqliteParameterCollection ? new SqliteParameter() : throw new System.NotSupportedException(c.GetType().ToString());
        }

        public static string DatabasePath => Path.Combine(FileRepository.GetAppFolder(), "handover.db");

        /// <summary>An open connection to the local database.</summary>
        public static IDbConnection GetConnection()
        {
            var cn = new SqliteConnection("Data Source=" + DatabasePath);
            cn.Open();
            return cn;
        }
    }
}
