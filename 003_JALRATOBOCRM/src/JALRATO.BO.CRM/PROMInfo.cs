/*
 * Read-only promotion records, with a process-wide cache for the full list. PROMInfo holds one
 * promotion row: FetchObject fills it from a SafeDataReader, right-trimming strings and converting
 * integer columns into SmartDate, SmartTime and SmartPeriod values that the getters expose as
 * formatted strings. PROMInfoList.DataPortal_Fetch reads rows under a shared lock, using either a
 * default SELECT on a table name built from the criteria's DB value, or SQL that the nested Query
 * class builds from a filter dictionary. Only unfiltered lists go through ShortCut.Cache, and code
 * lookups use the dictionary returned by GetInfoDicAsync. InvalidateCache drops both cache
 * entries, so the next unfiltered call reloads from the database.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Csla;
using Csla.Configuration;
using Csla.Core;
using Csla.Data;
using Csla.Rules;
using Csla.Rules.CommonRules;
using Csla.Serialization;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Datas;
using JALRATO.ERR;
using JALRATO.ERR.RuleException;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Rule;
using JALRATO.Interfaces;
using JALRATO.QD;
using static JALRATO.ServicesContainer;
using JALRATO.SmartData;
using JALRATO.SmartData.Convert;
using JALRATO.Cachings;

#endregion

namespace JALRATO.BO.CRM
{
    [Serializable]
    public partial class PROMInfo : RBOInfo<PROMInfo>, IInfo
    {
        #region Business Properties and Methods

        #region Object Business Properties

        public static readonly PropertyInfo<string> PromotionCodeProperty = RegisterProperty<string>(c => c.PromotionCode);

        /// <summary>
        /// DataObjectField(true, false) marks PromotionCode as the primary key and not an identity
        /// column, for data-binding tools that read this attribute.
        /// </summary>
        [DataObjectField(true, false)]
        public string PromotionCode => ReadProperty(PromotionCodeProperty);

        public static readonly PropertyInfo<string> PromotionNameProperty = RegisterProperty<string>(c => c.PromotionName);

        public string PromotionName => ReadProperty(PromotionNameProperty);

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);

        public string Descriptn => ReadProperty(DescriptnProperty);

        public static readonly PropertyInfo<string> PromContentProperty = RegisterProperty<string>(c => c.PromContent);

        public string PromContent => ReadProperty(PromContentProperty);

        public static readonly PropertyInfo<string> PromTypeProperty = RegisterProperty<string>(c => c.PromType);

        public string PromType => ReadProperty(PromTypeProperty);

        public static readonly PropertyInfo<SmartDate> StartDateProperty = RegisterProperty<SmartDate>(c => c.StartDate);

        /// <summary>
        /// The SmartDate stays in the field and only its DateViewFormat string is exposed, so
        /// callers never see the raw date value; IInfo.Status reuses this string.
        /// </summary>
        public string StartDate => GetProperty(StartDateProperty).DateViewFormat();

        public static readonly PropertyInfo<SmartTime> StartTimeProperty = RegisterProperty<SmartTime>(c => c.StartTime);

        /// <summary>
        /// ReadPropertyConvert turns the stored SmartTime into a string on each read instead of
        /// returning the SmartTime itself.
        /// </summary>
        public string StartTime => ReadPropertyConvert<SmartTime, String>(StartTimeProperty);

        public static readonly PropertyInfo<SmartDate> EndDateProperty = RegisterProperty<SmartDate>(c => c.EndDate);

        public string EndDate => GetProperty(EndDateProperty).DateViewFormat();

        public static readonly PropertyInfo<SmartTime> EndTimeProperty = RegisterProperty<SmartTime>(c => c.EndTime);

        public string EndTime => ReadPropertyConvert<SmartTime, String>(EndTimeProperty);

        public static readonly PropertyInfo<SmartPeriod> StartPeriodProperty = RegisterProperty<SmartPeriod>(c => c.StartPeriod);

        /// <summary>
        /// Periods follow the same pattern as dates: the field holds a SmartPeriod and the getter
        /// returns PeriodViewFormat text.
        /// </summary>
        public string StartPeriod => GetProperty(StartPeriodProperty).PeriodViewFormat();

        public static readonly PropertyInfo<SmartPeriod> EndPeriodProperty = RegisterProperty<SmartPeriod>(c => c.EndPeriod);

        public string EndPeriod => GetProperty(EndPeriodProperty).PeriodViewFormat();

        /// <summary>
        /// This field lacks the usual Property suffix; code that looks fields up by that naming
        /// pattern will not find it under IsExpiredSoonProperty.
        /// </summary>
        public static readonly PropertyInfo<bool> isExpiredSoon = RegisterProperty<bool>(c => c.IsExpiredSoon);
        public bool IsExpiredSoon
        {
            get { return GetProperty(isExpiredSoon); }
            // The setter discards the assigned value, so setting IsExpiredSoon has no effect; the
            // value comes only from the registered field.
            set { ;}
        }

        public static readonly PropertyInfo<string> ApplyForProperty = RegisterProperty<string>(c => c.ApplyFor);

        public string ApplyFor => ReadProperty(ApplyForProperty);

        public static readonly PropertyInfo<string> TermsProperty = RegisterProperty<string>(c => c.Terms);

        public string Terms => ReadProperty(TermsProperty);

        public static readonly PropertyInfo<string> PriorityProperty = RegisterProperty<string>(c => c.Priority);

        public string Priority => ReadProperty(PriorityProperty);

        public static readonly PropertyInfo<string> AppliedLocationProperty = RegisterProperty<string>(c => c.AppliedLocation);

        public string AppliedLocation => ReadProperty(AppliedLocationProperty);

        public static readonly PropertyInfo<string> AllowMutipleProperty = RegisterProperty<string>(c => c.AllowMutiple);

        public string AllowMutiple => ReadProperty(AllowMutipleProperty);

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

        public string Notes => ReadProperty(NotesProperty);

        public static readonly PropertyInfo<string> NcPm0Property = RegisterProperty<string>(c => c.NcPm0);

        public string NcPm0 => ReadProperty(NcPm0Property);

        public static readonly PropertyInfo<string> NcPm1Property = RegisterProperty<string>(c => c.NcPm1);

        public string NcPm1 => ReadProperty(NcPm1Property);

        public static readonly PropertyInfo<string> NcPm2Property = RegisterProperty<string>(c => c.NcPm2);

        public string NcPm2 => ReadProperty(NcPm2Property);

        public static readonly PropertyInfo<string> NcPm3Property = RegisterProperty<string>(c => c.NcPm3);

        public string NcPm3 => ReadProperty(NcPm3Property);

        public static readonly PropertyInfo<string> NcPm4Property = RegisterProperty<string>(c => c.NcPm4);

        public string NcPm4 => ReadProperty(NcPm4Property);

        public static readonly PropertyInfo<string> NcPm5Property = RegisterProperty<string>(c => c.NcPm5);

        public string NcPm5 => ReadProperty(NcPm5Property);

        public static readonly PropertyInfo<string> NcPm6Property = RegisterProperty<string>(c => c.NcPm6);

        public string NcPm6 => ReadProperty(NcPm6Property);

        public static readonly PropertyInfo<string> NcPm7Property = RegisterProperty<string>(c => c.NcPm7);

        public string NcPm7 => ReadProperty(NcPm7Property);

        public static readonly PropertyInfo<string> NcPm8Property = RegisterProperty<string>(c => c.NcPm8);

        public string NcPm8 => ReadProperty(NcPm8Property);

        public static readonly PropertyInfo<string> NcPm9Property = RegisterProperty<string>(c => c.NcPm9);

        public string NcPm9 => ReadProperty(NcPm9Property);

        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);

        public string ExtDesc0 => ReadProperty(ExtDesc0Property);

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);

        public string ExtDesc1 => ReadProperty(ExtDesc1Property);

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);

        public string ExtDesc2 => ReadProperty(ExtDesc2Property);

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);

        public string ExtDesc3 => ReadProperty(ExtDesc3Property);

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);

        public string ExtDesc4 => ReadProperty(ExtDesc4Property);

        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);

        public string ExtDate0 => GetProperty(ExtDate0Property).DateViewFormat();

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);

        public string ExtDate1 => GetProperty(ExtDate1Property).DateViewFormat();

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);

        public string ExtDate2 => GetProperty(ExtDate2Property).DateViewFormat();

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);

        public string ExtDate3 => GetProperty(ExtDate3Property).DateViewFormat();

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);

        public string ExtDate4 => GetProperty(ExtDate4Property).DateViewFormat();

        /// <summary>
        /// Unlike the other dates, Updated is registered with an explicit new SmartDate() default,
        /// which it holds until FetchObject loads the UPDATED column.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

        public string Updated => GetProperty(UpdatedProperty).DateViewFormat();

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        public string UpdatedBy => ReadProperty(UpdatedByProperty);



        #endregion

        public override string ToString()
        {
            // Codes loaded by FetchObject are already trimmed, but EmptyPROMInfo stores the code
            // exactly as passed in, so this TrimEnd still matters for placeholder objects.
            return PromotionCode.TrimEnd();
        }

        /// <summary>
        /// The generic IInfo view maps Code to the promotion code, Description to the name, Lookup
        /// to the type and Status to the formatted start date.
        /// </summary>
        string IInfo.Code => PromotionCode;
        string IInfo.Description => PromotionName;
        string IInfo.Lookup => PromType;
        string IInfo.Status => StartDate;

        #endregion

        #region Factory Methods


        /// <summary>
        /// Builds a placeholder through DataPortal.Create that carries only the requested code; all
        /// other properties keep their registered defaults. GetPROMInfoAsync returns it when a code
        /// is not found and EmptyInfo is true.
        /// </summary>
        internal static PROMInfo EmptyPROMInfo(string pPromotionCode = "")
        {
            var loInfo = DataPortal.Create<PROMInfo>();
            loInfo.LoadPropertyConvert(PromotionCodeProperty, pPromotionCode);
            return loInfo;
        }

        #endregion

        #region Data Access



        /// <summary>
        /// Each string column is right-trimmed so that fixed-width padding does not reach the
        /// getters or the dictionary keys. Csla's SafeDataReader returns an empty string for a null
        /// text column and 0 for a null integer, so a null column never throws here. Integer date,
        /// time and period columns go through LoadPropertyConvert to become smart values.
        /// </summary>
        protected override void FetchObject(SafeDataReader dr)
        {
            LoadProperty(PromotionCodeProperty, dr.GetString("PROMOTION_CODE").TrimEnd());
            LoadProperty(PromotionNameProperty, dr.GetString("PROM_NAME").TrimEnd());
            LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTION").TrimEnd());
            LoadProperty(PromContentProperty, dr.GetString("PROM_CONTENT").TrimEnd());
            LoadProperty(PromTypeProperty, dr.GetString("PROM_TYPE").TrimEnd());
            LoadPropertyConvert(StartDateProperty, dr.GetInt32("START_DATE"));
            LoadPropertyConvert(StartTimeProperty, dr.GetInt32("START_TIME"));
            LoadPropertyConvert(EndDateProperty, dr.GetInt32("END_DATE"));
            LoadPropertyConvert(EndTimeProperty, dr.GetInt32("END_TIME"));
            LoadPropertyConvert(StartPeriodProperty, dr.GetInt32("START_PERIOD"));
            LoadPropertyConvert(EndPeriodProperty, dr.GetInt32("END_PERIOD"));
            LoadProperty(ApplyForProperty, dr.GetString("APPLY_FOR").TrimEnd());
            LoadProperty(TermsProperty, dr.GetString("TERMS").TrimEnd());
            LoadProperty(PriorityProperty, dr.GetString("PRIORITY").TrimEnd());
            LoadProperty(AppliedLocationProperty, dr.GetString("APPLIED_LOCATION").TrimEnd());
            LoadProperty(AllowMutipleProperty, dr.GetString("ALLOW_MUTIPLE").TrimEnd());
            LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
            LoadProperty(NcPm0Property, dr.GetString("NC_PM0").TrimEnd());
            LoadProperty(NcPm1Property, dr.GetString("NC_PM1").TrimEnd());
            LoadProperty(NcPm2Property, dr.GetString("NC_PM2").TrimEnd());
            LoadProperty(NcPm3Property, dr.GetString("NC_PM3").TrimEnd());
            LoadProperty(NcPm4Property, dr.GetString("NC_PM4").TrimEnd());
            LoadProperty(NcPm5Property, dr.GetString("NC_PM5").TrimEnd());
            LoadProperty(NcPm6Property, dr.GetString("NC_PM6").TrimEnd());
            LoadProperty(NcPm7Property, dr.GetString("NC_PM7").TrimEnd());
            LoadProperty(NcPm8Property, dr.GetString("NC_PM8").TrimEnd());
            LoadProperty(NcPm9Property, dr.GetString("NC_PM9").TrimEnd());
            LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
            LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
            LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
            LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
            LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
            LoadPropertyConvert(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
            LoadPropertyConvert(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
            LoadPropertyConvert(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
            LoadPropertyConvert(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
            LoadPropertyConvert(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
            LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }


        #endregion
    }

    [Serializable]
    public partial class PROMInfoList : RBOInfoList<PROMInfoList, PROMInfo>
    {
        /// <summary>
        /// The lock object is static, so every DataPortal_Fetch for this list type in the process
        /// runs one at a time, whatever filters each call uses.
        /// </summary>
        [NotUndoable]
        [NonSerialized]
        private static Object _lockObj = new Object();

        #region Get Info
        /// <summary>
        /// Only null or empty filter sets are cached, under the GetCacheKeyInfoList key. For
        /// example, an empty dictionary is served from the cache after the first load, while
        /// {"$Entity": "X"} hits the database on every call.
        /// </summary>
        public static async Task<PROMInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            if (pFilters is null || pFilters.Count == 0)
            {
                // The factory passes on the null or empty filters, so BuildSQLText returns an
                // empty string and DataPortal_Fetch falls back to its default SELECT.
                return await ShortCut.Cache.GetAsync(GetCacheKeyInfoList(), () => FetchInfoListAsync(pFilters));
            }

            return await FetchInfoListAsync(pFilters);
        }

        private static async Task<PROMInfoList> FetchInfoListAsync(Dictionary<string, string> pFilters)
        {
            // An empty SqlText is a valid result and tells DataPortal_Fetch to use its default
            // table query.
            var lcSqlText = Query.BuildSQLText(pFilters);
            return await DataPortal.FetchAsync<PROMInfoList>(new Criteria() { SqlText = lcSqlText });
        }


        /// <summary>
        /// Synchronous counterpart of FetchInfoListAsync: it builds the same SQL and criteria but
        /// uses the blocking DataPortal.Fetch.
        /// </summary>
        private static PROMInfoList FetchInfoList(Dictionary<string, string> pFilters)
        {
            var lcSqlText = Query.BuildSQLText(pFilters);
            return DataPortal.Fetch<PROMInfoList>(new Criteria() { SqlText = lcSqlText });
        }

        /// <summary>
        /// The lookup is an exact key match in the dictionary from GetInfoDicAsync. A missing code
        /// returns null unless EmptyInfo is true; in that case the caller gets a placeholder that
        /// carries the requested code and default values everywhere else.
        /// </summary>
        public static async Task<PROMInfo> GetPROMInfoAsync(string pPromotionCode,bool EmptyInfo = false)
        {
            var loInfoDic = await GetInfoDicAsync();
            return loInfoDic.TryGetValue(pPromotionCode, out PROMInfo v) ? v : (EmptyInfo ? PROMInfo.EmptyPROMInfo(pPromotionCode) : null);
        }
        #endregion

        /// <summary>
        /// Uses the same dictionary as GetPROMInfoAsync, so it answers true exactly when that
        /// method would find a stored record rather than a placeholder.
        /// </summary>
        public static async Task<bool> ContainsCodeAsync(string pPromotionCode)
        {
            var loInfoDic = await GetInfoDicAsync();
            return loInfoDic.ContainsKey(pPromotionCode);
        }

        #region caching

        internal static void InvalidateCache()
        {
            // Both the list entry and the dictionary entry are removed, so neither can serve stale
            // rows after the other is rebuilt. Filtered lists are never cached, so nothing else
            // needs clearing.
            ShortCut.Cache.Remove(GetCacheKeyInfoList());
            ShortCut.Cache.Remove(GetCacheKeyInfoDictionary());

        }

        #endregion

        #region Data Access

        /// <summary>
        /// The list is normally read-only with change notifications on. Both are switched off so
        /// that Add can append rows without raising an event for each one, and both are switched
        /// back on once the reader is drained.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            lock (_lockObj)
            {
                RaiseListChangedEvents = false;
                IsReadOnly = false;

                // The DB value from the criteria becomes the suffix of the table name in the
                // default query.
                _DTB = criteria.DB;
                using (var cm = ConnectionFactory.GetDBConnection(true))
                {
                    using var cn = cm.CreateSQLCommand(CommandType.Text);

                    cn.CommandType = CommandType.Text;
                    // A blank SqlText selects the whole table. For example, with _DTB "ABC" the
                    // command is "SELECT * FROM pbs_CRM_PROM_ABC ". Any non-blank SqlText is run
                    // exactly as given.
                    cn.CommandText = String.IsNullOrWhiteSpace(criteria.SqlText) ? "SELECT * FROM pbs_CRM_PROM_" + _DTB + " " : criteria.SqlText;

                    // Wrapping the reader in SafeDataReader gives the null-to-default reads that
                    // PROMInfo's FetchObject relies on.
                    using var dr = new SafeDataReader(cn.ExecuteReader());
                    while (dr.Read())
                    {
                        // Each row becomes one item through GetInfo, and items are added in the
                        // order the reader returns them; no sorting or de-duplication happens
                        // here.
                        var loInfo = GetInfo(dr);
                        Add(loInfo);
                    }
                }
                // Read-only is restored only after the last row is added, so callers receive a
                // list they cannot modify.
                IsReadOnly = true;
                RaiseListChangedEvents = true;
            }
        }


        #endregion

        #region Nested class

        /// <summary>
        /// Translates a filter dictionary into a SELECT statement by filling in the system query
        /// definition named PROM_QUERY.
        /// </summary>
        [Serializable]
        class Query
        {
            internal static string BuildSQLText(Dictionary<string, string> pFilters)
            {
                // No filters means no SQL, which the fetch turns into the default whole-table
                // query.
                if (pFilters == null || pFilters.Count == 0)
                    return String.Empty;

                // The definition is labelled, tagged with "PROM" in AnalQ0 and merged with the
                // caller's filters before its SQL is built.
                var lcQD = JALRATO.QD.QD.GetSystemQD("PROM_QUERY");
                lcQD.Descriptn = "System query";
                lcQD.AnalQ0 = "PROM";
                lcQD.InsertUpdateFilterDictionary(pFilters);
                // The "$Entity" entry of the filters supplies the database code for the query;
                // when it is absent, an empty string is used.
                lcQD.XL_DTB = pFilters.GetSystemKey("$Entity", String.Empty);
                // Selecting "*" returns every column, which FetchObject needs because it reads
                // each promotion column by name.
                lcQD.AddSelectedField("*");
                return lcQD.BuildSQL("","");
            }
        }
        #endregion
    }
}
