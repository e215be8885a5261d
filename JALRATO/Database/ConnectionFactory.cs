using System.Data;
using MySqlConnector;

namespace JALRATO.Database
{
    /// <summary>Connections to the program's database: MariaDB, from the setting HANDOVER_DB (a connection string).</summary>
    public static class ConnectionFactory
    {
        public const string DefaultConnectionString = "Server=127.0.0.1;Port=3306;Database=handover;User ID=handover;Password=handover;";

        /// <summary>The connection string in use: the signed-in connection's, else the setting, else this machine's default.</summary>
        public static string ConnectionString { get; set; }

        /// <summary>The program's database; when the app works offline (<see cref="Ctx.AppConfig.UseSqlite"/>), the device's local copy.</summary>
        public static IDbConnection GetDBConnection(bool bYieldConnection = true)
        {
            if (Ctx.AppConfig.UseSqlite) return SqliteProvider.GetConnection();
            var cn = new MySqlConnection(string.IsNullOrEmpty(ConnectionString) ? Ctx.Setting("HANDOVER_DB", DefaultConnectionString) : ConnectionString);
            if (bYieldConnection) cn.Open();
            return cn;
        }
    }
}
