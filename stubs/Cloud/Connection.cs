// Stand-in for the product's cloud connection service (JALRATO.Cloud.Connection): a connection code names a back-end
// database; the cloud's data file (CloudStore) says which setting holds its connection string, so no address is in the data.
using System;
using System.Threading.Tasks;
using JALRATO.Helper.Exceptions;
using MySqlConnector;

namespace JALRATO.Cloud
{
    public static class Connection
    {
        /// <summary>
        /// The connection string of the connection <paramref name="pCode"/>: the value of its setting (HANDOVER_DB), else
        /// this machine's default (JALRATO.Database.ConnectionFactory). Stops when the code is unknown, or when the signed-in
        /// subscriber has not been given it.
        /// </summary>
        public static Task<string> GetSystemConnectionAsync(string pCode)
        {
            // "Local": the device's own SQLite copy (offline), which the cloud is not asked about
            if (pCode == "Local") return Task.FromResult("Data Source=" + JALRATO.Database.SqliteProvider.DatabasePath);
            var result = CloudStore.Read(d =>
            {
                var connection = d.FindConnection(pCode);
                if (connection == null) ExceptionThower.BusinessRuleStop($"The connection {pCode} is not known to the cloud");
                var subscriberId = Ctx.UserInfo.GetInfo("SubscriberId");
                var subscriber = d.FindSubscriber(subscriberId);
                if (subscriber != null && !subscriber.Connections.Exists(c => string.Equals(c, connection.Code, StringComparison.OrdinalIgnoreCase)))
                    ExceptionThower.BusinessRuleStop($"The connection {pCode} is not given to {subscriberId}");
                return connection;
            });
            var value = string.IsNullOrEmpty(result.Setting) ? null : Environment.GetEnvironmentVariable(result.Setting);
            return Task.FromResult(string.IsNullOrEmpty(value) ? JALRATO.Database.ConnectionFactory.DefaultConnectionString : value);
        }

        /// <summary>"OK" when the database of <paramref name="pConnectionString"/> answers, else the error's text.</summary>
        public static async Task<string> TestConnectionCodeAsync(string pCode, string pConnectionString)
        {
            if (string.IsNullOrEmpty(pConnectionString)) return $"The connection {pCode} has no connection string";
            if (pCode == "Local")
            {
                try { using (JALRATO.Database.SqliteProvider.GetConnection()) return "OK"; }
                catch (Exception ex) { return $"The local database does not open: {ex.Message}"; }
            }
            try
            {
                using (var cn = new MySqlConnection(pConnectionString))
                {
                    await cn.OpenAsync();
                    using (var cm = cn.CreateCommand())
                    {
                        cm.CommandText = "SELECT 1";
                        await cm.ExecuteScalarAsync();
                    }
                }
                return "OK";
            }
            catch (Exception ex)
            {
                return $"The connection {pCode} does not answer: {ex.Message}";
            }
        }
    }
}
