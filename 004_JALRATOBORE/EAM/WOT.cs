/*
 * Loads one work-order type from pbs_RFMSC, where its row sits under table code EWT and is keyed
 * by the type, with most fields in compressed XML. It can also write that same row into the
 * device's SQLite database. GetWOTAsync checks that the key exists before fetching through the
 * data portal, which runs DataPortal_Fetch. Besides loading the properties, the fetch keeps the
 * raw lookup, UPDATED value and compressed data in private fields. CopyToLocalStorageAsync writes
 * those raw values out, so the copy carries whatever the last fetch loaded.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Linq;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Services;

namespace JALRATO.BO.EAM
{
    /// <summary>
    /// A work-order type (a row of pbs_RFMSC, kind EWT, keyed by the type; its data the compressed XML that <see cref="WOTInfo"/>
    /// reads): the sub form, the numbering sequence, whether it is for failure reports.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Work-Order Type (EAM)")]
    [DB(TableName = "pbs_RFMSC/EWT")]
    public class WOT : EBO<WOT>
    {
        /// <summary>
        /// Table code passed, with the entity code and the key, to the existence check, the fetch
        /// and the local delete.
        /// </summary>
        private const string PBS_TB = "EWT";

        /// <summary>
        /// Marks WoType as the key field; its setter is private, so only the fetch sets it, from
        /// KEY_FIELDS.
        /// </summary>
        [DataObjectField(true, false)]
        public string WoType
        {
            get { return GetProperty(WoTypeProperty); }
            private set { LoadProperty(WoTypeProperty, value); }
        }
        public static readonly PropertyInfo<string> WoTypeProperty = RegisterProperty<string>(c => c.WoType, "", "");

        public string Lookup
        {
            get { return GetProperty(LookupProperty); }
            set { SetProperty(LookupProperty, value); }
        }
        public static readonly PropertyInfo<string> LookupProperty = RegisterProperty<string>(c => c.Lookup, "", "");

        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn, "", "");

        public string SubFormFormula
        {
            get { return GetProperty(SubFormFormulaProperty); }
            set { SetProperty(SubFormFormulaProperty, value); }
        }
        public static readonly PropertyInfo<string> SubFormFormulaProperty = RegisterProperty<string>(c => c.SubFormFormula, "", "");

        public string DocTemplate
        {
            get { return GetProperty(DocTemplateProperty); }
            set { SetProperty(DocTemplateProperty, value); }
        }
        public static readonly PropertyInfo<string> DocTemplateProperty = RegisterProperty<string>(c => c.DocTemplate, "", "");

        public string SeqNumbering
        {
            get { return GetProperty(SeqNumberingProperty); }
            set { SetProperty(SeqNumberingProperty, value); }
        }
        public static readonly PropertyInfo<string> SeqNumberingProperty = RegisterProperty<string>(c => c.SeqNumbering, "", "");

        public string Dag
        {
            get { return GetProperty(DagProperty); }
            set { SetProperty(DagProperty, value); }
        }
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag, "", "");

        public bool IsFailureReporting
        {
            get { return GetProperty(IsFailureReportingProperty); }
            set { SetProperty(IsFailureReportingProperty, value); }
        }
        public static readonly PropertyInfo<bool> IsFailureReportingProperty = RegisterProperty<bool>(c => c.IsFailureReporting);

        // The row as it is kept, for the copy on the device.
        private string _lookup = string.Empty;
        /// <summary>
        /// UPDATED value as read, written unchanged into the local copy.
        /// </summary>
        private int _updated;
        private string _psmData = string.Empty;

        public override string ToString() => WoType;

        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> WoTypeProperty = RegisterProperty<string>(c => c.WoType);
            public string WoType { get => ReadProperty(WoTypeProperty); set => LoadProperty(WoTypeProperty, value); }
            public override string ToString() => WoType;
        }

        /// <summary>The work-order type kept under <paramref name="pWoType"/>; null when none is kept.</summary>
        public static async Task<WOT> GetWOTAsync(string pWoType)
        {
            // A null or empty key returns null without a query. The separate existence check makes
            // a missing key yield null rather than an object with empty properties.
            if (string.IsNullOrEmpty(pWoType) || !await RFMSCRepository.KeyDuplicatedAsync(GetDTB(), PBS_TB, pWoType)) return null;
            return await DataPortal.FetchAsync<WOT>(new Criteria { DB = GetDTB(), WoType = pWoType });
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            SetEntity(criteria.DB);
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSCFetchCommand(criteria.DB, PBS_TB, criteria.WoType))
            using (var dr = new SafeDataReader(cm.ExecuteReader()))
            {
                // With no row, the object keeps its defaults: empty strings and false.
                if (!dr.Read()) return;
                // Key and lookup lose trailing spaces; PSM_DATA is kept untouched because the
                // local copy writes it back exactly as read.
                LoadProperty(WoTypeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
                _lookup = dr.GetString("LOOKUP").TrimEnd();
                _updated = dr.GetInt32("UPDATED");
                _psmData = dr.GetString("PSM_DATA");
                LoadProperty(LookupProperty, _lookup);
                // Blank data leaves only key and lookup loaded; every XML-backed property stays
                // empty or false.
                if (string.IsNullOrWhiteSpace(_psmData)) return;
                var data = XElement.Parse(Compressor.Decompress(_psmData));
                // The XML element to read is derived from each property's name by GuessFieldName,
                // so renaming a property changes which element is looked up.
                LoadProperty(SubFormFormulaProperty, data.GetString(nameof(SubFormFormula).GuessFieldName()).TrimEnd());
                LoadProperty(DescriptnProperty, data.GetString(nameof(Descriptn).GuessFieldName()).TrimEnd());
                LoadProperty(DocTemplateProperty, data.GetString(nameof(DocTemplate).GuessFieldName()).TrimEnd());
                LoadProperty(SeqNumberingProperty, data.GetString(nameof(SeqNumbering).GuessFieldName()).TrimEnd());
                LoadProperty(DagProperty, data.GetString(nameof(Dag).GuessFieldName()).TrimEnd());
                // The flag goes through ToBoolean without trimming, unlike the string fields.
                LoadProperty(IsFailureReportingProperty, data.GetString(nameof(IsFailureReporting).GuessFieldName()).ToBoolean());
            }
        }

        /// <summary>Copies the type's row to the device's local database (as it is kept); true when done.</summary>
        public Task<bool> CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            {
                // Deleting any existing row for the same entity, table and key first means
                // repeated copies leave a single row rather than duplicates.
                using (var delete = cn.Get_RFMSC_DeleteCommand(EntityCode, PBS_TB, WoType))
                {
                    delete.ExecuteNonQuery();
                }
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = "INSERT INTO pbs_RFMSC (PBS_DB, PBS_TB, KEY_FIELDS, LOOKUP, UPDATED, PSM_DATA) VALUES (@PBS_DB, @PBS_TB, @KEY_FIELDS, @LOOKUP, @UPDATED, @PSM_DATA)";
                    // The helper binds the other parameters; @UPDATED is then set by name to the
                    // value read at fetch time.
                    cm.AddRFMSCParameters(EntityCode, PBS_TB, WoType, _psmData, _lookup);
                    ((IDataParameter)cm.Parameters["@UPDATED"]).Value = _updated;
                    cm.ExecuteNonQuery();
                }
            }
            // All work runs synchronously, so an exception from either command is thrown from the
            // call itself instead of being returned as a faulted task.
            return Task.FromResult(true);
        }
    }
}
