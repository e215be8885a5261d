/*
 * Lists failure reports, which are work-order header rows whose work type is one of the
 * failure-reporting types. The unfiltered list is cached, and filtered lists are always fetched.
 * BuildSQLText always builds a "FREP" query with the work-type filter, even when no filters are
 * given, and DataPortal_Fetch runs that text as it is. BuildDOLInfoTableAsync separately reads the
 * documents linked to one report into a five-column string table for printing.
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
using JALRATO.Helper.Extension;
using static JALRATO.ServicesContainer;

namespace JALRATO.BO.EAM
{
    /// <summary>
    /// The failure reports: the work orders (pbs_EAM_WO&lt;entity&gt;, headers only) of the failure-reporting work-order types;
    /// all of them (cached), or those the filters pick as well (QD "FREP").
    /// </summary>
    [Serializable]
    public class FREPInfoList : RBOInfoList<FREPInfoList, FREPInfo>
    {
        /// <summary>
        /// An empty local create, so that DataPortal.Create can make an empty list without touching
        /// the database.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        { }

        public static async Task<FREPInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Only an empty or null filter set uses the cached list. It is fetched with null
            // filters, so the cache entry never depends on a caller's dictionary.
            if (pFilters == null || pFilters.Count == 0)
                return await ShortCut.Cache.GetAsync(GetCacheKeyInfoList(), () => FetchInfoListAsync(null));
            return await FetchInfoListAsync(pFilters);
        }

        private static Task<FREPInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // The entity is always FREP.GetDTB(), whatever "$Entity" the filters carry.
            return DataPortal.FetchAsync<FREPInfoList>(new Criteria { DB = FREP.GetDTB(), SqlText = BuildSQLText(pFilters) });
        }

        internal static void InvalidateCache()
        {
            ShortCut.Cache.Remove(GetCacheKeyInfoList());
            ShortCut.Cache.Remove(GetCacheKeyInfoDictionary());
        }

        private static string BuildSQLText(Dictionary<string, string> pFilters)
        {
            var qd = QD.QD.GetSystemQD("FREP_QUERY");
            qd.Descriptn = "System query";
            qd.AnalQ0 = "FREP";
            // A "ReportNo" filter is copied into the caller's dictionary as "WO_NUM", so the query
            // filters the work-order number. The dictionary then keeps that added key.
            if (pFilters != null && pFilters.ContainsKey("ReportNo")) pFilters.InsertUpdate("WO_NUM", pFilters["ReportNo"]);
            qd.InsertUpdateFilterDictionary(pFilters);
            // A null filter set gives an empty entity here.
            qd.XL_DTB = (pFilters ?? new Dictionary<string, string>()).GetSystemKey("$Entity", string.Empty);
            // The work types are joined with "|" after "<<" into a single filter value. For
            // example, types A and B give "<<A|B".
            qd.AddFilter("FREP\\WORK_TYPE", string.Empty, "<<" + string.Join("|", WOTInfoList.GetFailureReportingTypes()), string.Empty);
            qd.AddSelectedField("*");
            // The header condition FREP.TASK_NUM = '' is passed to BuildSQL together with
            // FREP.WO_NUM.
            return qd.BuildSQL("FREP.TASK_NUM = ''", "FREP.WO_NUM");
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            _DTB = criteria.DB;
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // There is no fallback query: BuildSQLText always returns text for this list.
                cm.CommandText = criteria.SqlText;
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read()) Add(FREPInfo.GetFREPInfo(dr));
                }
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        /// <summary>
        /// The photos (documents) linked to a failure report, as a table for its print: ReportNo, LinkId, DocId, Url, Descriptn.
        /// <paramref name="pReference"/> is the report's document-link reference ("WOR#R001"); <paramref name="pEntity"/> null: the current entity.
        /// </summary>
        internal static Task<DataTable> BuildDOLInfoTableAsync(string pReference, string pEntity)
        {
            var table = new DataTable("DOLInfo");
            foreach (var column in new[] { "ReportNo", "LinkId", "DocId", "Url", "Descriptn" }) table.Columns.Add(column, typeof(string));
            // The report number is the text after the first '#'. "WOR#R001" gives "R001", and a
            // reference without '#' gives the whole reference, since IndexOf returns -1 and 0 is
            // used.
            var reportNo = pReference.Substring(pReference.IndexOf('#') + 1);
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = "SELECT l.ID AS LINK_ID, d.ID, d.URL, d.DESCRIPTN FROM pbs_DOCLINK l JOIN pbs_DOC d ON l.DOC_ID = d.ID WHERE l.DTB = @DTB AND l.REFERENCE = @REFERENCE ORDER BY l.ID";
                // A null entity falls back to the current FREP entity.
                cm.Parameters.AddWithValue("@DTB", pEntity ?? FREP.GetDTB());
                cm.Parameters.AddWithValue("@REFERENCE", pReference);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // The integer ids are turned into strings, because every column of the table
                    // is typed string.
                    while (dr.Read())
                        table.Rows.Add(reportNo, dr.GetInt32("LINK_ID").ToString(), dr.GetInt32("ID").ToString(), dr.GetString("URL"), dr.GetString("DESCRIPTN"));
                }
            }
            // The read is synchronous, and the finished table is wrapped in a completed task.
            return Task.FromResult(table);
        }
    }
}
