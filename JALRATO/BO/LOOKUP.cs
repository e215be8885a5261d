/*
 * Maintains coded lookup values grouped by category in a per-entity table named
 * pbs_LOOKUP_<entity>. The editable LOOKUP is created, fetched, saved and deleted through the Csla
 * data portal, and it can also copy itself to, remove itself from, or reload itself from the
 * device's SQLite database. LOOKUPInfoList reads a whole category in code order and caches it
 * under the master entity code for LOOKUP plus the category. Saving through SaveBOAsync (outside
 * batch mode) and deleting through DeleteLOOKUPAsync remove that category's cache entry, so the
 * next read goes back to the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using static JALRATO.ServicesContainer.ShortCut;

namespace JALRATO.BO
{
    /// <summary>
    /// A lookup value: a code with its descriptions in a category (property types "PRO_TYPE", hand-over statuses
    /// "HOSTATUS", hand-over persons "CRM_RESRC", news categories "CRM_NWSCAT" ...). Table pbs_LOOKUP_&lt;entity&gt;.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Lookup")]
    public class LOOKUP : EBO<LOOKUP>, IEditable, ISupportLocalStorage
    {
        /// <summary>
        /// Category and Code together identify the row; the update and delete statements match on
        /// both.
        /// </summary>
        public static readonly PropertyInfo<string> LookupCategoryProperty = RegisterProperty<string>(c => c.LookupCategory);
        public string LookupCategory
        {
            get => GetProperty(LookupCategoryProperty);
            set => SetProperty(LookupCategoryProperty, value);
        }

        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public string Code
        {
            get => GetProperty(CodeProperty);
            set => SetProperty(CodeProperty, value);
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public string Descriptn
        {
            get => GetProperty(DescriptnProperty);
            set => SetProperty(DescriptnProperty, value);
        }

        public static readonly PropertyInfo<string> Descriptn1Property = RegisterProperty<string>(c => c.Descriptn1);
        public string Descriptn1
        {
            get => GetProperty(Descriptn1Property);
            set => SetProperty(Descriptn1Property, value);
        }

        public static readonly PropertyInfo<string> LookupAltProperty = RegisterProperty<string>(c => c.LookupAlt);
        public string LookupAlt
        {
            get => GetProperty(LookupAltProperty);
            set => SetProperty(LookupAltProperty, value);
        }

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public string Status
        {
            get => GetProperty(StatusProperty);
            set => SetProperty(StatusProperty, value);
        }

        /// <summary>
        /// Prints as category/code, for example "HOSTATUS/OPEN".
        /// </summary>
        public override string ToString() => $"{LookupCategory}/{Code}";

        /// <summary>
        /// Builds the per-entity table name; for entity code X this gives pbs_LOOKUP_X.
        /// </summary>
        internal static string Table(string pDTB) => "pbs_LOOKUP_" + pDTB;

        /// <summary>
        /// Counts the rows with this category and code and reports true for any count above zero.
        /// The values are inlined into the SQL after passing through PreventSQLInjection, not sent
        /// as parameters.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLookupCategory, string pCode)
        {
            return await SQLCommander.GetScalarIntegerAsync($"SELECT COUNT(*) FROM {Table(GetDTB())} WHERE CATEGORY = '{pLookupCategory.PreventSQLInjection()}' AND CODE = '{pCode.PreventSQLInjection()}'") > 0;
        }

        public static async Task<LOOKUP> NewLOOKUPAsync(string pLookupCategory, string pCode)
        {
            // A code that already exists in the category is reported through BusinessRuleStop with
            // an already-exists message before any object is created.
            if (await ExistsAsync(pLookupCategory, pCode)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(LOOKUP).ToString(), pCode));
            // Create runs DataPortal_Create, which sets only the category and code on top of the
            // defaults.
            return await DataPortal.CreateAsync<LOOKUP>(new Criteria { Category = pLookupCategory, Code = pCode });
        }

        public static Task<LOOKUP> GetLOOKUPAsync(string pLookupCategory, string pCode)
        {
            // Fetching a pair that does not exist ends in BusinessRuleStop inside
            // DataPortal_Fetch, not in a null result.
            return DataPortal.FetchAsync<LOOKUP>(new Criteria { Category = pLookupCategory, Code = pCode });
        }

        public static async Task<string> DeleteLOOKUPAsync(string pLookupCategory, string pCode)
        {
            // Removes the row from the connected database only; any copy in the local database is
            // left alone.
            await DataPortal.DeleteAsync<LOOKUP>(new Criteria { Category = pLookupCategory, Code = pCode });
            // Drops the cached list of the category so the deleted code no longer appears in later
            // reads.
            LOOKUPInfoList.InvalidateCategoryCache(pLookupCategory);
            return pCode;
        }

        public async Task<IEditable> SaveBOAsync()
        {
            // A clean or invalid object is reported through ExceptionThower with a not-dirty or
            // not-savable message, and the save is not attempted.
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            // Commits any pending Csla edit level before saving.
            ApplyEdit();
            var saved = await SaveAsync();
            // In batch saving mode the cache is left alone; otherwise the category's cached list
            // is removed so the next read includes this save.
            if (!Ctx.IsBatchSavingMode) LOOKUPInfoList.InvalidateCategoryCache(LookupCategory);
            return saved;
        }

        /// <summary>
        /// Carries the category and code, plus DB from the CRB base, which the fetch and delete use
        /// to pick the entity's table.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> CategoryProperty = RegisterProperty<string>(c => c.Category);
            public string Category { get => ReadProperty(CategoryProperty); set => LoadProperty(CategoryProperty, value); }
            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            public string Code { get => ReadProperty(CodeProperty); set => LoadProperty(CodeProperty, value); }
        }

        [RunLocal]
        private void DataPortal_Create(Criteria criteria)
        {
            // Property checks are bypassed while the defaults and the key are set; the rules are
            // then checked once, at the end.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                LookupCategory = criteria.Category;
                Code = criteria.Code;
            }
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            SetEntity(criteria.DB);
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                // A missing row is turned into a business-rule stop naming the category and code.
                if (!Read(cn, criteria.DB, criteria.Category, criteria.Code)) ExceptionThower.BusinessRuleStop($"{criteria.Category} {criteria.Code} does not exist");
            }
        }

        /// <summary>
        /// Shared by the server fetch and the local fetch: it fills this object from the first row
        /// matching category and code, and returns false when there is none.
        /// </summary>
        private bool Read(System.Data.IDbConnection cn, string pDTB, string pCategory, string pCode)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // Only the table name is formatted into the text; the category and code are sent
                // as parameters.
                cm.CommandText = $"SELECT * FROM {Table(pDTB)} WHERE CATEGORY = @CATEGORY AND CODE = @CODE";
                cm.Parameters.AddWithValue("@CATEGORY", pCategory);
                cm.Parameters.AddWithValue("@CODE", pCode);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (!dr.Read()) return false;
                    LoadProperty(LookupCategoryProperty, dr.GetString("CATEGORY"));
                    LoadProperty(CodeProperty, dr.GetString("CODE"));
                    LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN"));
                    LoadProperty(Descriptn1Property, dr.GetString("DESCRIPTN1"));
                    LoadProperty(LookupAltProperty, dr.GetString("LOOKUP_ALT"));
                    LoadProperty(StatusProperty, dr.GetString("STATUS"));
                    return true;
                }
            }
        }

        /// <summary>
        /// The insert and update share one parameter set in Write; {0} is replaced by the table of
        /// this object's entity.
        /// </summary>
        protected override void DataPortal_Insert() => Write("INSERT INTO {0} (DESCRIPTN, DESCRIPTN1, LOOKUP_ALT, STATUS, UPDATED, UPDATED_BY, CATEGORY, CODE) VALUES (@DESCRIPTN, @DESCRIPTN1, @LOOKUP_ALT, @STATUS, @UPDATED, @UPDATED_BY, @CATEGORY, @CODE)");

        /// <summary>
        /// The WHERE clause uses the object's current category and code, so changing either one
        /// before saving targets the row with the new key.
        /// </summary>
        protected override void DataPortal_Update() => Write("UPDATE {0} SET DESCRIPTN = @DESCRIPTN, DESCRIPTN1 = @DESCRIPTN1, LOOKUP_ALT = @LOOKUP_ALT, STATUS = @STATUS, UPDATED = @UPDATED, UPDATED_BY = @UPDATED_BY WHERE CATEGORY = @CATEGORY AND CODE = @CODE");

        private void Write(string pSql)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                // For example, entity code X turns the {0} in the statement into pbs_LOOKUP_X.
                cm.CommandText = string.Format(pSql, Table(EntityCode));
                cm.Parameters.AddWithValue("@DESCRIPTN", Descriptn);
                cm.Parameters.AddWithValue("@DESCRIPTN1", Descriptn1);
                cm.Parameters.AddWithValue("@LOOKUP_ALT", LookupAlt);
                cm.Parameters.AddWithValue("@STATUS", Status);
                // Each write stamps today's date, converted with ToSunDate, and the current user's
                // code.
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
                cm.Parameters.AddWithValue("@CATEGORY", LookupCategory);
                cm.Parameters.AddWithValue("@CODE", Code);
                cm.ExecuteNonQuery();
            }
        }

        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                // The table comes from the criteria's DB, so the delete acts on that entity's
                // table.
                cm.CommandText = $"DELETE FROM {Table(criteria.DB)} WHERE CATEGORY = @CATEGORY AND CODE = @CODE";
                cm.Parameters.AddWithValue("@CATEGORY", criteria.Category);
                cm.Parameters.AddWithValue("@CODE", criteria.Code);
                cm.ExecuteNonQuery();
            }
        }

        #region Local storage

        /// <summary>Writes a lookup value, as given, into the device's local database.</summary>
        internal static void CopyToLocalStorage(string pDTB, string pCategory, IInfo pValue, string pDescriptn1)
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                // INSERT OR REPLACE is SQLite syntax: a row that conflicts on a unique key is
                // replaced instead of making the insert fail.
                cm.CommandText = $"INSERT OR REPLACE INTO {Table(pDTB)} (CATEGORY, CODE, DESCRIPTN, DESCRIPTN1, LOOKUP_ALT, STATUS, UPDATED, UPDATED_BY) VALUES (@CATEGORY, @CODE, @DESCRIPTN, @DESCRIPTN1, @LOOKUP_ALT, @STATUS, @UPDATED, @UPDATED_BY)";
                cm.Parameters.AddWithValue("@CATEGORY", pCategory ?? string.Empty);
                cm.Parameters.AddWithValue("@CODE", pValue.Code ?? string.Empty);
                cm.Parameters.AddWithValue("@DESCRIPTN", pValue.Description ?? string.Empty);
                // Descriptn1 is passed separately because IInfo carries only code, description,
                // lookup and status.
                cm.Parameters.AddWithValue("@DESCRIPTN1", pDescriptn1 ?? string.Empty);
                cm.Parameters.AddWithValue("@LOOKUP_ALT", pValue.Lookup ?? string.Empty);
                cm.Parameters.AddWithValue("@STATUS", pValue.Status ?? string.Empty);
                cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
                cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>Writes the value, as it is now, into the device's local database.</summary>
        Task ISupportLocalStorage.CopyToLocalStorageAsync()
        {
            // LocalValue lets this editable object pass through the same IInfo-based writer that
            // list infos use.
            CopyToLocalStorage(EntityCode, LookupCategory, new LocalValue(this), Descriptn1);
            return Task.CompletedTask;
        }

        /// <summary>Removes the value of this one's category with the code <paramref name="pObjectId"/> from the local database.</summary>
        Task ISupportLocalStorage.DeleteInLocalStorageAsync(string pObjectId)
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                // Deletes by this object's entity and category, with pObjectId as the code; any
                // other category is untouched.
                cm.CommandText = $"DELETE FROM {Table(EntityCode)} WHERE CATEGORY = @CATEGORY AND CODE = @CODE";
                cm.Parameters.AddWithValue("@CATEGORY", LookupCategory ?? string.Empty);
                cm.Parameters.AddWithValue("@CODE", pObjectId ?? string.Empty);
                cm.ExecuteNonQuery();
            }
            return Task.CompletedTask;
        }

        /// <summary>The value of this one's category with the code <paramref name="pObjectId"/> as the local database holds it, null when it holds none.</summary>
        Task<ISupportLocalStorage> ISupportLocalStorage.FetchFromLocalStorageAsync(string pObjectId)
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                // Create sets the category and code on a new object; Read then overwrites every
                // field from the SQLite row when one exists.
                var found = DataPortal.Create<LOOKUP>(new Criteria { DB = EntityCode, Category = LookupCategory, Code = pObjectId });
                // Returns null when SQLite has no such row, whereas the server fetch stops with a
                // business-rule error.
                return Task.FromResult<ISupportLocalStorage>(found.Read(cn, EntityCode, LookupCategory, pObjectId) ? found : null);
            }
        }

        /// <summary>
        /// Presents this object's current fields as IInfo without copying them.
        /// </summary>
        private class LocalValue : IInfo
        {
            private readonly LOOKUP _bo;
            public LocalValue(LOOKUP pBO) => _bo = pBO;
            public string Code => _bo.Code;
            public string Description => _bo.Descriptn;
            public string Lookup => _bo.LookupAlt;
            public string Status => _bo.Status;
        }

        #endregion
    }

    /// <summary>A lookup value as the lists show it.</summary>
    [Serializable]
    public class LOOKUPInfo : RBOInfo<LOOKUPInfo>, IInfo
    {
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        public string Code { get => ReadProperty(CodeProperty); private set => LoadProperty(CodeProperty, value); }
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        public string Descriptn { get => ReadProperty(DescriptnProperty); private set => LoadProperty(DescriptnProperty, value); }
        public static readonly PropertyInfo<string> Descriptn1Property = RegisterProperty<string>(c => c.Descriptn1);
        public string Descriptn1 { get => ReadProperty(Descriptn1Property); private set => LoadProperty(Descriptn1Property, value); }
        public static readonly PropertyInfo<string> LookupAltProperty = RegisterProperty<string>(c => c.LookupAlt);
        public string LookupAlt { get => ReadProperty(LookupAltProperty); private set => LoadProperty(LookupAltProperty, value); }
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        public string Status { get => ReadProperty(StatusProperty); private set => LoadProperty(StatusProperty, value); }

        string IInfo.Code => Code;
        string IInfo.Description => Descriptn;
        string IInfo.Lookup => LookupAlt;
        string IInfo.Status => Status;

        public override string ToString() => Code;

        /// <summary>
        /// Builds an info with only the code set, for callers that asked for a placeholder instead
        /// of null.
        /// </summary>
        internal static LOOKUPInfo Empty(string pCode) => new LOOKUPInfo { Code = pCode };

        protected override void FetchObject(SafeDataReader dr)
        {
            Code = dr.GetString("CODE");
            Descriptn = dr.GetString("DESCRIPTN");
            Descriptn1 = dr.GetString("DESCRIPTN1");
            LookupAlt = dr.GetString("LOOKUP_ALT");
            Status = dr.GetString("STATUS");
        }
    }

    /// <summary>The lookup values of one category, cached per category.</summary>
    [Serializable]
    public class LOOKUPInfoList : ReadOnlyListBase<LOOKUPInfoList, LOOKUPInfo>
    {
        /// <summary>
        /// The key uses the master entity code for LOOKUP, matching the table DataPortal_Fetch
        /// reads, plus the category, so each category is cached on its own.
        /// </summary>
        private static string CacheKey(string pCategory) => $"{typeof(LOOKUPInfoList)}_{Ctx.EntityInfo.GetMasterEntityCode(typeof(LOOKUP))}_{pCategory}";

        /// <summary>The values of a category in code order; <paramref name="pCached"/> false reads them anew.</summary>
        public static LOOKUPInfoList GetLOOKUPInfoList_ByCategory(string pCategory, bool pCached = true)
        {
            // With pCached false the table is read again and the new list is not stored in the
            // cache.
            return pCached ? Cache.Get(CacheKey(pCategory), () => Fetch(pCategory)) : Fetch(pCategory);
        }

        /// <summary>A value of a category; when it does not exist, null, or an empty info with the code when <paramref name="pEmptyInfo"/>.</summary>
        public static LOOKUPInfo GetLOOKUPInfo(string pCategory, string pCode, bool pEmptyInfo = false)
        {
            // Searches the cached category list with an exact, case-sensitive comparison of the
            // code.
            var info = GetLOOKUPInfoList_ByCategory(pCategory).FirstOrDefault(i => i.Code == pCode);
            return info ?? (pEmptyInfo ? LOOKUPInfo.Empty(pCode) : null);
        }

        public static Task<LOOKUPInfo> GetLOOKUPInfoAsync(string pCategory, string pCode, bool pEmptyInfo = false)
        {
            // Runs synchronously and wraps the result in a completed task.
            return Task.FromResult(GetLOOKUPInfo(pCategory, pCode, pEmptyInfo));
        }

        public static void InvalidateCategoryCache(string pCategory)
        {
            // Removes only the entry for the current master entity; other categories stay cached.
            Cache.Remove(CacheKey(pCategory));
        }

        private static LOOKUPInfoList Fetch(string pCategory)
        {
            return DataPortal.Fetch<LOOKUPInfoList>(pCategory);
        }

        private void DataPortal_Fetch(string pCategory)
        {
            // The list is opened for writing only while it is filled, because a read-only Csla
            // list rejects Add; list-changed events are paused until it is closed again.
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                // Reads the master entity's table rather than the current entity's, sorted by
                // CODE, which is the order the lists and searches see.
                cm.CommandText = $"SELECT * FROM {LOOKUP.Table(Ctx.EntityInfo.GetMasterEntityCode(typeof(LOOKUP)))} WHERE CATEGORY = @CATEGORY ORDER BY CODE";
                cm.Parameters.AddWithValue("@CATEGORY", pCategory);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read()) Add(LOOKUPInfo.GetInfo(dr));
                }
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }
    }
}
