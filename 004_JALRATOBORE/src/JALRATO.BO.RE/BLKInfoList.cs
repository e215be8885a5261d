/*
 * Holds read-only block records and a cached list of them, loaded either from a SQL table or from
 * a REST data portal. A single record can be built from a data reader row, from a name/value
 * dictionary returned by the REST portal, or as an empty placeholder that holds only a code. The
 * list keeps its unfiltered contents, and a code-to-record dictionary built from them, in static
 * fields tied to the current master entity code held in _DTB. When that code changes, or the cache
 * has been cleared, the next unfiltered request reloads. Filtered requests never touch the cache.
 * Payment term and projection start date fall back to the owning project's values when the block's
 * own value is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.API;
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class BLKInfo : ReadOnlyBase<BLKInfo>, IDocLink, IInfo
    {

        #region Properties

        public static readonly PropertyInfo<string> BlockCodeProperty = RegisterProperty<string>(c => c.BlockCode);
        /// <summary>
        /// BlockCode is marked as the key field. Its trimmed form, produced by ToString, is also
        /// the key in the static lookup dictionary.
        /// </summary>
        [DataObjectField(true, false)]
        public string BlockCode
        {
            get { return ReadProperty(BlockCodeProperty); }
            private set { LoadProperty(BlockCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
            private set { LoadProperty(DescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> BlockTypeProperty = RegisterProperty<string>(c => c.BlockType);
        public string BlockType
        {
            get { return ReadProperty(BlockTypeProperty); }
            private set { LoadProperty(BlockTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        public string ProjectCode
        {
            get { return ReadProperty(ProjectCodeProperty); }
            private set { LoadProperty(ProjectCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        public string Location
        {
            get { return ReadProperty(LocationProperty); }
            private set { LoadProperty(LocationProperty, value); }
        }

        public static readonly PropertyInfo<string> GeoLocationProperty = RegisterProperty<string>(c => c.GeoLocation);
        public string GeoLocation
        {
            get { return ReadProperty(GeoLocationProperty); }
            private set { LoadProperty(GeoLocationProperty, value); }
        }

        public static readonly PropertyInfo<string> Address1Property = RegisterProperty<string>(c => c.Address1);
        public string Address1
        {
            get { return ReadProperty(Address1Property); }
            private set { LoadProperty(Address1Property, value); }
        }

        public static readonly PropertyInfo<string> Address2Property = RegisterProperty<string>(c => c.Address2);
        public string Address2
        {
            get { return ReadProperty(Address2Property); }
            private set { LoadProperty(Address2Property, value); }
        }

        public static readonly PropertyInfo<string> PaymentTermProperty = RegisterProperty<string>(c => c.PaymentTerm);
        public string PaymentTerm
        {
            get { return ReadProperty(PaymentTermProperty); }
            private set { LoadProperty(PaymentTermProperty, value); }
        }

        /// <summary>
        /// Stored as a SmartDate but exposed as a string. FetchObject fills it from column
        /// EXT_DATE1, while ExtDate2 to ExtDate5 come from EXT_DATE2 to EXT_DATE5.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ProjectionStartDateProperty = RegisterProperty<SmartDate>(c => c.ProjectionStartDate);
        public string ProjectionStartDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(ProjectionStartDateProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(ProjectionStartDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public string ExtDate2
        {
            get { return ReadPropertyConvert<SmartDate, string>(ExtDate2Property); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public string ExtDate3
        {
            get { return ReadPropertyConvert<SmartDate, string>(ExtDate3Property); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        public string ExtDate4
        {
            get { return ReadPropertyConvert<SmartDate, string>(ExtDate4Property); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate5Property = RegisterProperty<SmartDate>(c => c.ExtDate5);
        public string ExtDate5
        {
            get { return ReadPropertyConvert<SmartDate, string>(ExtDate5Property); }
            private set { LoadPropertyConvert<SmartDate, string>(ExtDate5Property, value); }
        }

        /// <summary>
        /// Value1 to Value5 are stored as SmartFloat and exposed as strings. They are loaded from
        /// the decimal columns VALUE_1 to VALUE_5.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> Value1Property = RegisterProperty<SmartFloat>(c => c.Value1);
        public string Value1
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Value1Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Value1Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value2Property = RegisterProperty<SmartFloat>(c => c.Value2);
        public string Value2
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Value2Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Value2Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value3Property = RegisterProperty<SmartFloat>(c => c.Value3);
        public string Value3
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Value3Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Value3Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value4Property = RegisterProperty<SmartFloat>(c => c.Value4);
        public string Value4
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Value4Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Value4Property, value); }
        }

        public static readonly PropertyInfo<SmartFloat> Value5Property = RegisterProperty<SmartFloat>(c => c.Value5);
        public string Value5
        {
            get { return ReadPropertyConvert<SmartFloat, string>(Value5Property); }
            private set { LoadPropertyConvert<SmartFloat, string>(Value5Property, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Registered with an empty friendly name and a freshly constructed SmartDate as its
        /// default. A record that is never fetched, such as an empty placeholder, still has a date
        /// value here.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public string Updated
        {
            get { return ReadPropertyConvert<SmartDate, string>(UpdatedProperty); }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        #endregion

        /// <summary>
        /// GetInfoDic uses this trimmed code as its dictionary key, so changing this method changes
        /// how GetBLKInfo and ContainsCode match codes. For example, "B01  " becomes "B01".
        /// </summary>
        public override string ToString()
        {

            return this.BlockCode.TrimEnd();

        }
        #region InfoInterface

        /// <summary>
        /// IInfo maps Code to BlockCode and Lookup to BlockType. Status is always an empty string.
        /// </summary>
        string IInfo.Code { get { return BlockCode; } }

        string IInfo.Lookup { get { return BlockType; } }

        string IInfo.Status { get { return ""; } }

        /// <summary>
        /// Joins the doc type and the block code with "#". A doc type T and code B01 give "T#B01".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            return String.Format("{0}#{1}", ((IDocLink)this).GetDocType(), BlockCode);
        }

        /// <summary>
        /// The doc type is derived from the runtime type through the ToEditableClassName and Leaf
        /// extension helpers.
        /// </summary>
        string IDocLink.GetDocType()
        {
            return GetType().ToEditableClassName().Leaf();
        }
        #endregion

        /// <summary>
        /// RunLocal keeps DataPortal.Create on the caller's side, so every factory below can build
        /// an instance without a server call.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        { }

        /// <summary>
        /// Not serialized, so it does not travel through the data portal. GetMyProjectInfo fetches
        /// it again on demand.
        /// </summary>
        [NonSerialized()]
        private PRJInfo _myProjectInfo;

        #region Factory Methods

        /// <summary>
        /// Sets only BlockCode; every other property keeps its registered default. GetBLKInfo(code,
        /// true) returns this when a code is not in the cache.
        /// </summary>
        internal static BLKInfo EmptyBLKInfo(string pBlockCode = "")
        {
            BLKInfo pBLKInfo = Csla.DataPortal.Create<BLKInfo>();
            pBLKInfo.LoadProperty(BlockCodeProperty, pBlockCode);
            return pBLKInfo;
        }
        /// <summary>
        /// Reads only the reader's current row. The caller advances the reader.
        /// </summary>
        internal static BLKInfo GetBLKInfo(SafeDataReader dr)
        {
            BLKInfo returnValue = Csla.DataPortal.Create<BLKInfo>();
            returnValue.FetchObject(dr);
            return returnValue;
        }
        internal static BLKInfo GetBLKInfo(Dictionary<string, object> pDic)
        {
            BLKInfo pt = Csla.DataPortal.Create<BLKInfo>();
            // Copies dictionary entries onto properties by matching names. Passing true suppresses
            // mapping exceptions, so an unmatched or unconvertible entry does not abort the load.
            DataMapper.Map(pDic, pt, true);
            return pt;
        }
        /// <summary>
        /// String columns are trimmed of trailing padding. Integer date columns are converted to
        /// SmartDate, and decimal columns to SmartFloat.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // Value properties
            LoadProperty(BlockCodeProperty, dr.GetString("BLOCK_CODE").TrimEnd());
            LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
            LoadProperty(BlockTypeProperty, dr.GetString("BLOCK_TYPE").TrimEnd());
            LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
            LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
            LoadProperty(GeoLocationProperty, dr.GetString("GEO_LOCATION").TrimEnd());
            LoadProperty(Address1Property, dr.GetString("ADDRESS1").TrimEnd());
            LoadProperty(Address2Property, dr.GetString("ADDRESS2").TrimEnd());
            LoadProperty(PaymentTermProperty, dr.GetString("PAYMENT_TERM").TrimEnd());
            
            // EXT_DATE1 feeds ProjectionStartDate, which is why no ExtDate1 property exists.
            LoadPropertyConvert<SmartDate, int>(ProjectionStartDateProperty, dr.GetInt32("EXT_DATE1"));
            LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
            LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
            LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
            LoadPropertyConvert<SmartDate, int>(ExtDate5Property, dr.GetInt32("EXT_DATE5"));

            LoadPropertyConvert<SmartFloat, decimal>(Value1Property, dr.GetDecimal("VALUE_1"));
            LoadPropertyConvert<SmartFloat, decimal>(Value2Property, dr.GetDecimal("VALUE_2"));
            LoadPropertyConvert<SmartFloat, decimal>(Value3Property, dr.GetDecimal("VALUE_3"));
            LoadPropertyConvert<SmartFloat, decimal>(Value4Property, dr.GetDecimal("VALUE_4"));
            LoadPropertyConvert<SmartFloat, decimal>(Value5Property, dr.GetDecimal("VALUE_5"));

            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
        }
        /// <summary>
        /// Reuses the cached project only while its code still equals ProjectCode. If the block's
        /// ProjectCode changes, the next call fetches the matching project instead of returning the
        /// old one.
        /// </summary>
        private PRJInfo GetMyProjectInfo()
        {
            if (_myProjectInfo == null || !_myProjectInfo.ProjectCode.Equals(ProjectCode))
            {
                _myProjectInfo = PRJInfoList.GetPRJInfo(ProjectCode, false);
            }
            return _myProjectInfo;
        }
        /// <summary>
        /// Resolves in order: the block's own PaymentTerm, then the project's term, then an empty
        /// string. For example, PaymentTerm "" with ProjectCode "P1" returns P1's term.
        /// </summary>
        public string GetPaymentTerm()
        {
            if (!String.IsNullOrEmpty(PaymentTerm))
                return PaymentTerm;
            
            if (!String.IsNullOrEmpty(ProjectCode))
                return GetMyProjectInfo().GetPaymentTerm();
            
            return String.Empty;
        }

        /// <summary>
        /// Uses the same order as GetPaymentTerm: the block's own date, then the project's date
        /// when ProjectCode is set, otherwise an empty string.
        /// </summary>
        public string GetProjectionStartDate()
        {
            if (!String.IsNullOrEmpty(ProjectionStartDate))
                return ProjectionStartDate;

            if (!String.IsNullOrEmpty(ProjectCode))
                return GetMyProjectInfo().GetProjectionStartDate();

            return String.Empty;
        }
        #endregion
    }
    [Serializable]
    public class BLKInfoList : ReadOnlyListBase<BLKInfoList, BLKInfo>
    {
        /// <summary>
        /// The master entity code that the cache was built for. Criteria also uses it as its DB
        /// value, so GetInfoList, GetInfoListAsync and GetInfoDic assign it before any fetch.
        /// </summary>
        private static string _DTB = string.Empty;
        [NonSerialized()]
        private static BLKInfoList _list = null;
        [NonSerialized()]
        [NotUndoable()]
        private static object _lockObj = new object();
        [NonSerialized()]
        private static Dictionary<string, BLKInfo> _dic;

        #region Factory Methods
        [RunLocal]
        [Create]
        private void Create()
        { }

        #region Main
        /// <summary>
        /// With no filters, returns the cached list, reloading first if it is missing or was built
        /// for a different entity code. Any non-empty filter set bypasses the cache and always
        /// fetches.
        /// </summary>
        public static async Task<BLKInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                // use cached version if no filter is specified
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(BLK)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(BLK));
                    // Clearing the dictionary here stops code lookups from returning records from
                    // the previous entity.
                    _dic = null;
                    _list = await FetchInfoListAsync(pFilters);
                }
                return _list;
            }
            else
            {
                return await FetchInfoListAsync(pFilters);
            }
        }
        /// <summary>
        /// Synchronous twin of GetInfoListAsync, with the same caching rules.
        /// </summary>
        public static BLKInfoList GetInfoList(Dictionary<string, string> pFilters)
        {
            if (pFilters == null || pFilters.Count == 0)
            {
                // use cached version if no filter is specified
                if (_list == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(BLK)))
                {
                    _DTB = EntityInfo.GetMasterEntityCode(typeof(BLK));
                    _dic = null;
                    _list = FetchInfoList(pFilters);
                }
                return _list;
            }
            else
            {
                return FetchInfoList(pFilters);
            }
        }
        /// <summary>
        /// Uses the REST portal when configuration enables it for the BLK type. Otherwise it sends
        /// SQL built from the filters. Empty filters give empty SqlText, which DataPortal_Fetch
        /// turns into a full-table select.
        /// </summary>
        private static async Task<BLKInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(BLK).ToString()))
                return await APIDataPortalFetchAsync(pFilters);

            Criteria criteria = new Criteria { DB = _DTB, SqlText = Query.BuildSQLText(pFilters) };
            return await DataPortal.FetchAsync<BLKInfoList>(criteria);
        }
        private static BLKInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            if (AppConfig.UseAPIDataPortal(typeof(BLK).ToString()))
                return APIDataPortalFetch(pFilters);

            Criteria criteria = new Criteria { DB = _DTB, SqlText = Query.BuildSQLText(pFilters) };
            return DataPortal.Fetch<BLKInfoList>(criteria);
        }
        /// <summary>
        /// Looks the code up in the cached dictionary. On a miss it returns null, or a placeholder
        /// when EmptyInfo is true; for example, "ZZ" missing with EmptyInfo true returns a record
        /// whose only value is BlockCode "ZZ". Matching uses the default case-sensitive comparer
        /// against trimmed codes, and a null code makes TryGetValue throw.
        /// </summary>
        public static BLKInfo GetBLKInfo(string pBlockCode, bool EmptyInfo = false)
        {
            if (!GetInfoDic().TryGetValue(pBlockCode, out BLKInfo returnValue))
            {
                if (EmptyInfo)
                {
                    return BLKInfo.EmptyBLKInfo(pBlockCode);
                }
                else
                {
                    return null;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Uses the same dictionary as GetBLKInfo, so a first call may trigger a full load.
        /// </summary>
        public static bool ContainsCode(string pBlockCode)
        {
            return GetInfoDic().ContainsKey(pBlockCode);
        }
        /// <summary>
        /// Clears the list and the dictionary but keeps _DTB. The next unfiltered request or lookup
        /// reloads from the store.
        /// </summary>
        internal static void InvalidateCache()
        {
            _list = null;
            _dic = null;
        }

        private static async Task<BLKInfoList> APIDataPortalFetchAsync(Dictionary<string, string> pFilters)
        {
            // Asks the REST portal for the resource "pbs_bo_re_blk", passing the filters
            // unchanged.
            var reader = await RESTDataPortal.FetchAsync<APIListReader>("pbs_bo_re_blk", pFilters);
            return ReadJSON(reader);
        }

        private static BLKInfoList APIDataPortalFetch(Dictionary<string, string> pFilters)
        {
            var reader =RESTDataPortal.Fetch<APIListReader>("pbs_bo_re_blk", pFilters);
            return ReadJSON(reader);
        }

        /// <summary>
        /// A null reader or null Data gives an empty list. While adding, the list is briefly made
        /// writable and change events are paused, and both are restored afterward.
        /// </summary>
        private static BLKInfoList ReadJSON(APIListReader reader)
        {
            BLKInfoList returnValue = Csla.DataPortal.Create<BLKInfoList>();
            if (reader != null && reader.Data != null)
            {
                returnValue.IsReadOnly = false;
                returnValue.RaiseListChangedEvents = false;
                foreach (var dic in reader.Data)
                {
                    var item = BLKInfo.GetBLKInfo(dic);
                    returnValue.Add(item);
                }
                returnValue.IsReadOnly = true;
                returnValue.RaiseListChangedEvents = true;
            }
            return returnValue;
        }
        #endregion

        #region DataAccess
        /// <summary>
        /// Adds SqlText to the base criteria. Its default is an empty string, which selects the
        /// full-table query.
        /// </summary>
        [Serializable()]
        private class Criteria : JALRATO.CORE.CRB<Criteria>
        {
            public Criteria() : base() { }
            public static readonly PropertyInfo<string> SqlTextProperty = RegisterProperty<string>(c => c.SqlText, "");
            public string SqlText
            {
                get { return ReadProperty(SqlTextProperty); }
                set { LoadProperty(SqlTextProperty, value); }
            }
        }

        /// <summary>
        /// The lock is held for the whole load. Read-only mode and change events are switched off
        /// while rows are added and restored afterward.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                // this runs on server code
                RaiseListChangedEvents = false;
                IsReadOnly = false;
                using (IDbConnection cn = ConnectionFactory.GetDBConnection(true))
                {
                    using (IDbCommand cm = cn.CreateSQLCommand(CommandType.Text))
                    {
                        cm.CommandType = CommandType.Text;

                        // Blank SqlText falls back to the whole table for the current entity. For
                        // example, DB "X" gives "SELECT * FROM pbs_RE_BLOCK_X".
                        cm.CommandText = (String.IsNullOrWhiteSpace(criteria.SqlText)) ? "SELECT * FROM pbs_RE_BLOCK_" + criteria.DB : criteria.SqlText;

                        using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                        {
                            while (dr.Read())
                            {

                                var item = BLKInfo.GetBLKInfo(dr);
                                this.Add(item);
                            }
                        }
                    }
                }
                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }
        /// <summary>
        /// Rebuilds when the dictionary is missing or the entity code has changed. It calls
        /// FetchInfoList(null) directly, so a rebuild always loads fresh data and also replaces
        /// _list, keeping the list and dictionary in step.
        /// </summary>
        private static Dictionary<string, BLKInfo> GetInfoDic()
        {
            if (_dic == null || _DTB != EntityInfo.GetMasterEntityCode(typeof(BLK)))
            {
                _DTB = EntityInfo.GetMasterEntityCode(typeof(BLK));
                var pList = FetchInfoList(null);
                _list = pList;
                var dic = new Dictionary<string, BLKInfo>();
                foreach (var pr in pList)
                {
                    // For duplicate codes the first row wins and later ones are dropped silently.
                    if (!dic.ContainsKey(pr.ToString()))
                    {
                        dic.Add(pr.ToString(), pr);
                    }
                }
                _dic = dic;
                return dic;
            }
            return _dic;
        }
        #endregion

        [Serializable()]
        private class Query
        {
            /// <summary>
            /// Empty or null filters return an empty string, which DataPortal_Fetch treats as a
            /// full-table select. Otherwise the "BLK_QUERY" system query is filled with the
            /// filters, its entity comes from the "$Entity" key (default ""), and all fields are
            /// selected.
            /// </summary>
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                if (pFilters == null || pFilters.Count == 0) return String.Empty;
                QD.QD qd = QD.QD.GetSystemQD("BLK_QUERY");
                qd.Descriptn = "System query";
                qd.AnalQ0 = "BLK";
                qd.InsertUpdateFilterDictionary(pFilters);
                qd.XL_DTB = pFilters.GetSystemKey("$Entity", "");
                qd.AddSelectedField("*");
                return qd.BuildSQL();
            }
        }
        #endregion
    }
}
