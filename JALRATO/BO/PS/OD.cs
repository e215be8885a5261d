using System;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;

namespace JALRATO.BO.PS
{
    /// <summary>
    /// An operator: the back-end user a cloud subscriber works as (the user information "LanletecOd" names it), with the
    /// entity it starts in. Table pbs_OD (OD_CODE, NAME, DEFAULT_ENTITY, UPDATED), on the server and in the local SQLite copy,
    /// where the sign-in copies the signed-in operator.
    /// </summary>
    [Serializable]
    public class OD : BusinessBase<OD>, ISupportLocalStorage
    {
        internal const string Table = "pbs_OD";

        public static readonly PropertyInfo<string> OdCodeProperty = RegisterProperty<string>(c => c.OdCode, "Operator", string.Empty);
        public string OdCode
        {
            get => GetProperty(OdCodeProperty);
            private set => SetProperty(OdCodeProperty, value);
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name, "Name", string.Empty);
        public string Name
        {
            get => GetProperty(NameProperty);
            set => SetProperty(NameProperty, value);
        }

        public static readonly PropertyInfo<string> DefaultEntityProperty = RegisterProperty<string>(c => c.DefaultEntity, "Default Entity", string.Empty);
        public string DefaultEntity
        {
            get => GetProperty(DefaultEntityProperty);
            set => SetProperty(DefaultEntityProperty, value);
        }

        public override string ToString() => OdCode;

        /// <summary>The operator <paramref name="pOdCode"/> of the connected database (of the local copy when offline).</summary>
        public static Task<OD> GetODAsync(string pOdCode)
        {
            return DataPortal.FetchAsync<OD>(pOdCode ?? string.Empty);
        }

        private void DataPortal_Fetch(string pOdCode)
        {
            using (var cn = SystemTables.Open())
            {
                if (!Read(cn, pOdCode)) ExceptionThower.BusinessRuleStop($"Operator {pOdCode} does not exist in the connected database");
            }
        }

        private bool Read(IDbConnection cn, string pOdCode)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"SELECT OD_CODE, NAME, DEFAULT_ENTITY FROM {Table} WHERE OD_CODE = @OD_CODE";
                cm.AddWithValue("@OD_CODE", pOdCode);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (!dr.Read()) return false;
                    LoadProperty(OdCodeProperty, dr.GetString("OD_CODE").TrimEnd());
                    LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
                    LoadProperty(DefaultEntityProperty, dr.GetString("DEFAULT_ENTITY").TrimEnd());
                    return true;
                }
            }
        }

        #region Local storage

        /// <summary>
        /// Writes the operator, as it is now, into the local SQLite copy (its table is made there if it is not yet); the signed-in
        /// user's operator with the hash of the password the sign-in took (the user information "PasswordHash"), which the
        /// offline sign-in checks (<see cref="Security.Login.LoginToLocalSQlite"/>).
        /// </summary>
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                SystemTables.Run(cn, $"CREATE TABLE IF NOT EXISTS {Table} (OD_CODE TEXT NOT NULL PRIMARY KEY, NAME TEXT NOT NULL DEFAULT '', DEFAULT_ENTITY TEXT NOT NULL DEFAULT '', UPDATED INTEGER NOT NULL DEFAULT 0, PASSWORD_HASH TEXT NOT NULL DEFAULT '')");
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = $"INSERT OR REPLACE INTO {Table} (OD_CODE, NAME, DEFAULT_ENTITY, UPDATED, PASSWORD_HASH) VALUES (@OD_CODE, @NAME, @DEFAULT_ENTITY, @UPDATED, @PASSWORD_HASH)";
                    cm.AddWithValue("@PASSWORD_HASH", string.Equals(OdCode, Ctx.UserInfo.GetInfo("LanletecOd"), StringComparison.OrdinalIgnoreCase) ? Ctx.UserInfo.GetInfo("PasswordHash") : string.Empty);
                    cm.AddWithValue("@OD_CODE", OdCode);
                    cm.AddWithValue("@NAME", Name);
                    cm.AddWithValue("@DEFAULT_ENTITY", DefaultEntity);
                    cm.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                    cm.ExecuteNonQuery();
                }
            }
            return Task.CompletedTask;
        }

        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                if (SystemTables.LocalTableExists(cn, Table))
                {
                    using (var cm = cn.CreateSQLCommand())
                    {
                        cm.CommandText = $"DELETE FROM {Table} WHERE OD_CODE = @OD_CODE";
                        cm.AddWithValue("@OD_CODE", pObjectId);
                        cm.ExecuteNonQuery();
                    }
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>The operator as the local SQLite copy holds it, null when it holds none.</summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            OD found = null;
            using (var cn = SqliteProvider.GetConnection())
            {
                if (SystemTables.LocalTableExists(cn, Table))
                {
                    var od = (OD)Activator.CreateInstance(typeof(OD), true);
                    if (od.Read(cn, pObjectId)) found = od;
                }
            }
            if (found != null) found.MarkOld();
            return Task.FromResult<ISupportLocalStorage>(found);
        }

        #endregion
    }
}
