/*
 * Lists work orders together with their task rows. An empty or null filter set gives the cached
 * full list, read with a plain SELECT ordered by WO_NUM then TASK_NUM. Any other filter set is
 * turned into a "WO" query built by QD and is always fetched fresh. InvalidateCache drops the
 * cached list and dictionary so that the next unfiltered read reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using static JALRATO.ServicesContainer;

namespace JALRATO.BO.EAM
{
    /// <summary>The work orders (pbs_EAM_WO&lt;entity&gt;, their tasks too): all of them (cached), or those the filters pick (QD "WO").</summary>
    [Serializable]
    public class WOInfoList : RBOInfoList<WOInfoList, WOInfo>
    {
        /// <summary>
        /// An empty local create, so that DataPortal.Create can make an empty list without a
        /// database call.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        { }

        public static async Task<WOInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
                return await ShortCut.Cache.GetAsync(GetCacheKeyInfoList(), () => FetchInfoListAsync(null));
            return await FetchInfoListAsync(pFilters);
        }

        private static async Task<WOInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // The entity always comes from WO.GetDTB(). A filtered query's own entity is set
            // separately, from "$Entity".
            return await DataPortal.FetchAsync<WOInfoList>(new Criteria { DB = WO.GetDTB(), SqlText = BuildSQLText(pFilters) });
        }

        internal static void InvalidateCache()
        {
            ShortCut.Cache.Remove(GetCacheKeyInfoList());
            ShortCut.Cache.Remove(GetCacheKeyInfoDictionary());
        }

        private static string BuildSQLText(Dictionary<string, string> pFilters)
        {
            // Empty text is the signal DataPortal_Fetch uses to run its default full-table query.
            if (pFilters == null || pFilters.Count == 0) return string.Empty;
            var qd = QD.QD.GetSystemQD("WO_QUERY");
            qd.Descriptn = "System query";
            qd.AnalQ0 = "WO";
            qd.InsertUpdateFilterDictionary(pFilters);
            qd.XL_DTB = pFilters.GetSystemKey("$Entity", string.Empty);
            qd.AddSelectedField("*");
            return qd.BuildSQL();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            _DTB = criteria.DB;
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // For example, _DTB "ABC" gives "SELECT * FROM pbs_EAM_WOABC ORDER BY WO_NUM,
                // TASK_NUM", with headers and tasks interleaved by work order.
                cm.CommandText = string.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_EAM_WO" + _DTB + " ORDER BY WO_NUM, TASK_NUM" : criteria.SqlText;
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read()) Add(WOInfo.GetWOInfo(dr));
                }
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }
    }
}
