/*
 * Provides the entity's employees as read-only Csla infos, loaded in one query from
 * pbs_HR_EMP_<entity> and cached under a key that includes the entity code. Every lookup by code
 * searches the cached list, so changes to the table show only once that cache entry is replaced.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Interfaces;
using static JALRATO.ServicesContainer.ShortCut;

namespace JALRATO.BO.HR
{
    /// <summary>An employee (the staff who hand over): code, name and cell phone. Table pbs_HR_EMP_&lt;entity&gt;.</summary>
    [Serializable]
    public class EMPInfo : RBOInfo<EMPInfo>, IInfo
    {
        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        public string EmplCode { get => ReadProperty(EmplCodeProperty); private set => LoadProperty(EmplCodeProperty, value); }
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public string Description { get => ReadProperty(DescriptionProperty); private set => LoadProperty(DescriptionProperty, value); }
        public static readonly PropertyInfo<string> CellPhoneProperty = RegisterProperty<string>(c => c.CellPhone);
        public string CellPhone { get => ReadProperty(CellPhoneProperty); private set => LoadProperty(CellPhoneProperty, value); }

        /// <summary>
        /// Through IInfo, the cell phone serves as the lookup text and the status is always empty.
        /// </summary>
        string IInfo.Code => EmplCode;
        string IInfo.Description => Description;
        string IInfo.Lookup => CellPhone;
        string IInfo.Status => string.Empty;

        public override string ToString() => EmplCode;

        /// <summary>
        /// Builds an info with only the code set, for callers that asked for a placeholder instead
        /// of null.
        /// </summary>
        internal static EMPInfo Empty(string pCode) => new EMPInfo { EmplCode = pCode };

        protected override void FetchObject(SafeDataReader dr)
        {
            EmplCode = dr.GetString("EMPL_CODE");
            Description = dr.GetString("DESCRIPTN");
            CellPhone = dr.GetString("CELL_PHONE");
        }
    }

    /// <summary>The employees of the entity, cached.</summary>
    [Serializable]
    public class EMPInfoList : ReadOnlyListBase<EMPInfoList, EMPInfo>
    {
        /// <summary>
        /// Including the current entity code gives each entity its own cached list.
        /// </summary>
        private static string CacheKey => $"{typeof(EMPInfoList)}_{Ctx.EntityInfo.CurrentBECode}";

        public static Task<EMPInfoList> GetInfoListAsync() => Cache.GetAsync(CacheKey, () => Task.FromResult(DataPortal.Fetch<EMPInfoList>()));

        /// <summary>An employee by code; when there is none, null, or an empty info with the code when <paramref name="pEmptyInfo"/>.</summary>
        public static async Task<EMPInfo> GetEMPInfoAsync(string pEmplCode, bool pEmptyInfo = false)
        {
            // A linear scan with an exact, case-sensitive comparison; the first match wins.
            var info = (await GetInfoListAsync()).FirstOrDefault(e => e.EmplCode == pEmplCode);
            return info ?? (pEmptyInfo ? EMPInfo.Empty(pEmplCode) : null);
        }

        private void DataPortal_Fetch()
        {
            // The list is opened for writing only while it is filled, because a read-only Csla
            // list rejects Add; list-changed events are paused until it is closed again.
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                // No WHERE or ORDER BY is used, so the list holds every employee in the order the
                // database returns them.
                cm.CommandText = "SELECT * FROM pbs_HR_EMP_" + Ctx.EntityInfo.CurrentBECode;
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read()) Add(EMPInfo.GetInfo(dr));
                }
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }
    }
}
