using System.Data;
using System.IO;
using JALRATO.Database.Sqlite;
using JALRATO.Services;
using JALRATO.Services.Database;
using Microsoft.Data.Sqlite;

namespace JALRATO.Database
{
    /// <summary>
    /// The device's local SQLite database (the offline copy): the file the app's local database service names
    /// (<see cref="ILocalDB"/>, the sample database "lava_EHO.db" of the file cache), else "handover.db" in the app's data folder.
    /// A file that is new is made from the scripts in db/sqlite (<see cref="DBO"/>) when it is first opened.
    /// </summary>
    public static class SqliteProvider
    {
        static SqliteProvider()
        {
            DbExtensions.CreateOtherParameter = c => c is SqliteParameterCollection ? new LocalParameter() : throw new System.NotSupportedException(c.GetType().ToString());
        }

        public static string DatabasePath => ServicesContainer.Get<ILocalDB>()?.CopySampleDBToDeviceIfNotExists("") ?? Path.Combine(FileRepository.GetAppFolder(), "handover.db");

        /// <summary>An open connection to the local database.</summary>
        public static IDbConnection GetConnection()
        {
            var path = DatabasePath;
            var isNew = !File.Exists(path) || new FileInfo(path).Length == 0;
            var cn = new LocalConnection("Data Source=" + path);
            cn.Open();
            if (isNew) DBO.Build(cn, Ctx.EntityInfo.CurrentBECode);
            return cn;
        }
    }
}
