using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.Storage;

namespace JALRATO.BO.PS
{
    /// <summary>
    /// An entity (business unit) of the connected database: its code ends the names of its tables (pbs_..._DEMO).
    /// Table pbs_DB (DB_ID, DESCRIPTN, STATUS, UPDATED), on the server and in the local SQLite copy.
    /// </summary>
    [Serializable]
    public class DB : BusinessBase<DB>, ISupportLocalStorage
    {
        internal const string Table = "pbs_DB";

        /// <summary>The user's last entity, which the sign-in offers first (the user repository's key).</summary>
        public const string WorkingEntity = "WorkingEntity";

        public static readonly PropertyInfo<string> DbIdProperty = RegisterProperty<string>(c => c.DbId, "Entity", string.Empty);
        public string DbId
        {
            get => GetProperty(DbIdProperty);
            set => SetProperty(DbIdProperty, value);
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description, "Description", string.Empty);
        public string Description
        {
            get => GetProperty(DescriptionProperty);
            set => SetProperty(DescriptionProperty, value);
        }

        public override string ToString() => DbId;

        /// <summary>A new entity object (not saved anywhere).</summary>
        public static Task<DB> NewDBAsync(string pDbId)
        {
            return DataPortal.CreateAsync<DB>(pDbId ?? string.Empty);
        }

        /// <summary>The entity <paramref name="pDbId"/> of the connected database (of the local copy when offline).</summary>
        public static Task<DB> GetDBAsync(string pDbId)
        {
            return DataPortal.FetchAsync<DB>(pDbId ?? string.Empty);
        }

        /// <summary>
        /// Makes <paramref name="pDbId"/> the current entity (<see cref="Ctx.EntityInfo.CurrentBECode"/>, with its description
        /// as the entity information "Description") and remembers it as the user's working entity.
        /// </summary>
        public static async Task SwitchToAsync(string pDbId)
        {
            var db = await GetDBAsync(pDbId);
            Ctx.EntityInfo.Clear();
            Ctx.EntityInfo.CurrentBECode = db.DbId;
            Ctx.EntityInfo.SetInfo("Description", db.Description);
            await UserRepositoryService.SaveToRepositoryAsync(WorkingEntity, db.DbId);
        }

        [RunLocal]
        private void DataPortal_Create(string pDbId)
        {
            using (BypassPropertyChecks)
            {
                DbId = pDbId;
            }
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(string pDbId)
        {
            using (var cn = SystemTables.Open())
            {
                if (!Read(cn, pDbId)) ExceptionThower.BusinessRuleStop($"Entity {pDbId} does not exist");
            }
        }

        private bool Read(IDbConnection cn, string pDbId)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"SELECT DB_ID, DESCRIPTN FROM {Table} WHERE DB_ID = @DB_ID";
                cm.AddWithValue("@DB_ID", pDbId);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (!dr.Read()) return false;
                    LoadProperty(DbIdProperty, dr.GetString("DB_ID").TrimEnd());
                    LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTN").TrimEnd());
                    return true;
                }
            }
        }

        #region Local storage

        /// <summary>Writes the entity into the local SQLite copy (its table is made there if it is not yet).</summary>
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                SystemTables.Run(cn, $"CREATE TABLE IF NOT EXISTS {Table} (DB_ID TEXT NOT NULL PRIMARY KEY, DESCRIPTN TEXT NOT NULL DEFAULT '', STATUS TEXT NOT NULL DEFAULT '', UPDATED INTEGER NOT NULL DEFAULT 0)");
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = $"INSERT OR REPLACE INTO {Table} (DB_ID, DESCRIPTN, UPDATED) VALUES (@DB_ID, @DESCRIPTN, @UPDATED)";
                    cm.AddWithValue("@DB_ID", DbId);
                    cm.AddWithValue("@DESCRIPTN", Description);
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
                        cm.CommandText = $"DELETE FROM {Table} WHERE DB_ID = @DB_ID";
                        cm.AddWithValue("@DB_ID", pObjectId);
                        cm.ExecuteNonQuery();
                    }
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The entity <paramref name="pObjectId"/> as the local SQLite copy holds it; when the copy does not hold it, a new one
        /// with the code and no description (the local database page reads "no local entity" from the empty description).
        /// For the current entity, the entity information "IsLocalEntityExists" tells which ("Y"/"N").
        /// </summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            DB found = null;
            using (var cn = SqliteProvider.GetConnection())
            {
                if (SystemTables.LocalTableExists(cn, Table))
                {
                    var db = DataPortal.Create<DB>(pObjectId ?? string.Empty);
                    if (db.Read(cn, pObjectId)) found = db;
                }
            }
            if (found != null) found.MarkOld();
            if (string.Equals(pObjectId, Ctx.EntityInfo.CurrentBECode, StringComparison.OrdinalIgnoreCase))
                Ctx.EntityInfo.SetInfo("IsLocalEntityExists", found != null ? "Y" : "N");
            return Task.FromResult<ISupportLocalStorage>(found ?? DataPortal.Create<DB>(pObjectId ?? string.Empty));
        }

        #endregion
    }

    /// <summary>An entity as the lists (and the entity choice at sign-in) show it: its code and description.</summary>
    [Serializable]
    public class DBInfo : RBOInfo<DBInfo>, IInfo
    {
        public static readonly PropertyInfo<string> DbIdProperty = RegisterProperty<string>(c => c.DbId);
        public string DbId { get => ReadProperty(DbIdProperty); private set => LoadProperty(DbIdProperty, value); }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public string Description { get => ReadProperty(DescriptionProperty); private set => LoadProperty(DescriptionProperty, value); }

        string IInfo.Code => DbId;
        string IInfo.Description => Description;
        string IInfo.Lookup => string.Empty;
        string IInfo.Status => string.Empty;

        public override string ToString() => DbId;

        protected override void FetchObject(SafeDataReader dr)
        {
            DbId = dr.GetString("DB_ID").TrimEnd();
            Description = dr.GetString("DESCRIPTN").TrimEnd();
        }
    }

    /// <summary>The entities of the connected database (of the local copy when offline), by code. Read anew each time: a new connection has others.</summary>
    [Serializable]
    public class DBInfoList : ReadOnlyListBase<DBInfoList, DBInfo>
    {
        /// <summary>All the entities; <paramref name="pFilters"/> (may be null) narrows nothing yet.</summary>
        public static Task<DBInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return DataPortal.FetchAsync<DBInfoList>(pFilters ?? new Dictionary<string, string>());
        }

        private void DataPortal_Fetch(Dictionary<string, string> pFilters)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = SystemTables.Open())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"SELECT DB_ID, DESCRIPTN FROM {DB.Table} ORDER BY DB_ID";
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read()) Add(DBInfo.GetInfo(dr));
                }
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }
    }
}
