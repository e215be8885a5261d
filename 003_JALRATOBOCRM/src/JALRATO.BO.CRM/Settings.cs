/*
 * Holds the CRM module's one settings record. Its six editable values are stored as a single
 * compressed XML blob in a generic table row, keyed by the master entity code, the table code
 * "PRT" and the name "CRM_Settings". FetchSettings loads it through the REST API portal or the
 * CSLA data portal, as AppConfig decides. GetSettings keeps the result in a static cache until
 * SaveBOAsync or InvalidateCache clears it. Saving serializes the values to XML, compresses them
 * and writes them with one insert-or-update command, so inserts and updates follow the same path.
 */
#define BO

using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using Csla;
using Csla.Core;
using Csla.Data;
using Csla.Rules;
using Csla.Rules.CommonRules;
using System.Xml.Linq;


using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using static JALRATO.Ctx;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using JALRATO.Services;
using JALRATO.API;
using JALRATO.CORE.Services;
using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{
    [Serializable]
    [LanletecCommand(Desc ="CRM Settings")]
    [DB(TableName = "pbs_RFMSC/PRT")]
    public class Settings : CORE.EBO<Settings>, ISingleton
    {

        #region Local classes
        /// <summary>
        /// Criteria carries the master entity code in DB, and its ToString supplies the row key
        /// used by fetch and delete.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            internal Criteria()
            {
                DB = Settings.GetDTB();
            }
            internal System.Collections.Generic.Dictionary<string, string> GetFilter()
            {
                // Returns an empty, case-insensitive dictionary, so this criteria never narrows a
                // lookup.
                return new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            public override string ToString()
            {
                return  Settings.STR_Settings;
            }
        }
        #endregion

        #region Member variables

        public const string STR_Settings = "CRM_Settings";
        public const string  APICommand = "pbs_bo_crm_settings";
        public const string PBS_TB = "PRT";

        /// <summary>
        /// Static cache filled lazily by GetSettings and set back to null by InvalidateCache.
        /// </summary>
        [NonSerialized]
        private static Settings _settings = null;

        #endregion

        #region Properties

        /// <summary>
        /// Entity code of the row; it is loaded without rule checks, and the fetch, save and delete
        /// commands all use it as part of the key.
        /// </summary>
        private string DTB
        {
            get { return ReadProperty(DTBProperty); }
            set { LoadProperty(DTBProperty, value); }
        }

        public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, string.Empty);


        [CellInfo(GroupName = "Promotion", Tips ="Promotion will expire in the next n days.")]
        public string ExpiredIn
        {
            get { return GetProperty(ExpiredInProperty); }
            set { SetProperty(ExpiredInProperty, value); }
        }

        public static readonly PropertyInfo<string> ExpiredInProperty = RegisterProperty<string>(c => c.ExpiredIn);


        [CellInfo(ControlType = CtrlType.LookUpEdit, GroupName = "Service", Tips ="Select the connection from the list. Create new connection with pbs.BO.DB.DBC")]
        public string ConnectionID
        {
            get { return GetProperty(ConnectionIDProperty); }
            set { SetProperty(ConnectionIDProperty, value); }
        }

        public static readonly PropertyInfo<string> ConnectionIDProperty = RegisterProperty<string>(c => c.ConnectionID);


        [CellInfo("CLS", default(CellDataType), "", default(CtrlType), GroupName = "Scheduling", Tips = "Select the URL for selecting the visit location. Default is pbs.BO.CRM.CUS")]
        public string VisitorURL
        {
            get { return GetProperty(VisitorURLProperty); }
            set { SetProperty(VisitorURLProperty, value); }
        }

        public static readonly PropertyInfo<string> VisitorURLProperty = RegisterProperty<string>(c => c.VisitorURL);


        [CellInfo(ControlType = CtrlType.ToggleSwitch, GroupName = "Notification", Tips ="Send notification when a new appointment has been saved to database")]
        public bool SendAppointmentNotification
        {
            // The value is stored as text: the setter writes "Y" or "N", and the getter turns the
            // stored text back into a bool with ToBoolean.
            get { return GetProperty(SendAppointmentNotificationProperty).ToBoolean(); }
            set { SetProperty(SendAppointmentNotificationProperty, value ? "Y" : "N"); }
        }

        /// <summary>
        /// Registered as string, not bool, so the stored form stays "Y"/"N" while callers see a
        /// bool.
        /// </summary>
        public static readonly PropertyInfo<string> SendAppointmentNotificationProperty = RegisterProperty<string>(c => c.SendAppointmentNotification);


        [CellInfo(Tips = "Enter the number of days, which an appointment this of this type needs a confirmation with the visitor")]
        public string ConfirmInAdvance
        {
            get { return GetProperty(ConfirmInAdvanceProperty); }
            set { SetProperty(ConfirmInAdvanceProperty, value); }
        }

        public static readonly PropertyInfo<string> ConfirmInAdvanceProperty = RegisterProperty<string>(c => c.ConfirmInAdvance);


        [CellInfo(Tips = "Enter the number of minutes, which an appointment this of this type will remind the visitor")]
        public string RemindInAdvance
        {
            get { return GetProperty(RemindInAdvanceProperty); }
            set { SetProperty(RemindInAdvanceProperty, value); }
        }

        public static readonly PropertyInfo<string> RemindInAdvanceProperty = RegisterProperty<string>(c => c.RemindInAdvance);


        /// <summary>
        /// Exposes a SmartDate as text. The private setter converts the text on load, and create
        /// sets it to an empty string. It is not part of the XML blob.
        /// </summary>
        public string Updated
        {
            get { return this.GetProperty(UpdatedProperty).Text; }
            private set { this.LoadPropertyConvert(UpdatedProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated);

        #endregion

        #region Implementation of INotifyPropertyChanged and IDataErrorInfo

        public override string ToString()
        {
            return STR_Settings;
        }

        #endregion

        private void AddSharedCommonRules()
        {
        }

        /// <summary>
        /// For each field in the class schema, adds a Required rule when the field is marked
        /// required and a RegExMatch rule when it has a pattern, so these checks come from metadata
        /// rather than code.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.AddBusinessRules();

            foreach (Field field in ClassSchema<Settings>._fieldList.Values)
            {

                if (field.Required)
                {
                    BusinessRules.AddRule(new Required(FieldManager.GetRegisteredProperty(field.PropertyName)));
                }
                if (!string.IsNullOrEmpty(field.RegexPattern))
                {
                    BusinessRules.AddRule(new RegExMatch(FieldManager.GetRegisteredProperty(field.PropertyName), field.RegexPattern));
                }
            }

            AddSharedCommonRules();
        }

        #region Factory Methods

        /// <summary>
        /// Factory method. Creates a new <see cref="Settings"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="Settings"/> object.</returns>
        public static Settings NewSettings()
        {
            // DataPortal_Create is marked RunLocal, so a new object is built on the client without
            // a server round trip.
            return DataPortal.Create<Settings>(new Criteria());
        }

        /// <summary>
        /// Factory method. Loads a <see cref="Settings"/> object from the database.
        /// </summary>
        /// <returns></returns>
        public static Settings FetchSettings()
        {
            // The configuration chooses the transport per type: the REST API with APICommand, or
            // the CSLA data portal with the database fetch below.
            if (AppConfig.UseAPIDataPortal(typeof(Settings)))
                return APIDataPortalFetch(new Criteria());
            else
                return DataPortal.Fetch<Settings>(new Criteria());
        }

        /// <summary>
        /// Factory method. Deletes a <see cref="Settings"/> object, based on given parameters.
        /// </summary>
        /// <returns>Message of the result</returns>
        public static string DeleteSettings()
        {
            return string.Empty;
        }

        /// <summary>
        /// Check if the specific instance exists.
        /// </summary>
        /// <returns></returns>
        public static bool Exists()
        {
            return true;
        }

        #endregion
        #region Factory Methods
        /// <summary>
        /// Stops with a business-rule error when nothing changed or rules are broken. It then
        /// commits the edit level, saves through the chosen transport and clears the static cache
        /// so the next GetSettings refetches. Callers should use the returned object, since the
        /// save may hand back a different instance.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.BusinessRuleStop(JALRATO.Helper.ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(JALRATO.Helper.ResStrConst.NotSavable(this));

            // ApplyEdit commits any open edit level before saving; pending BeginEdit changes would
            // otherwise be part of an uncommitted state.
            ApplyEdit();

            var rtValue = this as Settings;

            if (AppConfig.UseAPIDataPortal(typeof(Settings)))
                rtValue = await APIDataPortalPostAsync(this);
            else
                rtValue = await SaveAsync();

            InvalidateCache();
            return rtValue;
        }

        /// <summary>
        /// Returns the same instance rather than a copy.
        /// </summary>
        public Task<Settings> CopyBOAsync()
        {
            return Task.FromResult(this);
        }

        #endregion

        #region Common Methods
        private static string GetDTB()
        {
            // The master entity code for this type becomes the DTB part of the row key.
            return EntityInfo.GetMasterEntityCode(typeof(Settings));
        }

        #endregion


        #region APIDataPortal
        private static Settings APIDataPortalCreate(Criteria criteria)
        {
            return DataPortal.Create<Settings>(criteria);
        }

        /// <summary>
        /// Fetches through REST by APICommand. When data comes back, it is mapped into a fresh
        /// object and marked old, so the next save counts as an update. With no data, it falls back
        /// to a new object with blank defaults.
        /// </summary>
        private static Settings APIDataPortalFetch(Criteria criteria)
        {

            var rtApi = RESTDataPortal.Fetch<APIBOReader>(APICommand);
            if (rtApi != null && rtApi.Data != null)
            {
                var rt = Fetch(rtApi.Data);
                rt.MarkOld();
                return rt;
            }
            else
            {
                return NewSettings();
            }
        }

        private static Settings Fetch(System.Collections.Generic.Dictionary<string, object> pDic)
        {
            // Creates an instance and copies the matching dictionary entries onto its properties
            // with DataMapper.
            Settings rt = DataPortal.Create<Settings>();
            DataMapper.Map(pDic, rt);
            return rt;
        }

        /// <summary>
        /// Posts the object to the REST command. When the response carries data, it returns a fresh
        /// mapped object marked old and shows the server message. Otherwise it returns the object
        /// that was sent, unchanged.
        /// </summary>
        private static async Task<Settings> APIDataPortalPostAsync(Csla.Core.BusinessBase pBO)
        {
            var rtApi = await RESTDataPortal.SaveAsync(APICommand, pBO);
            if (rtApi != null && rtApi.Data != null)
            {
                var rt = Fetch(rtApi.Data);
                rt.MarkOld();

                AlertService.Alert(rtApi.Message);

                return rt;
            }
            else
            {
                return pBO as Settings;
            }
        }

        private static System.Threading.Tasks.Task<string> APIDataPortalDeleteAsync(Criteria criteria)
        {
            return System.Threading.Tasks.Task.FromResult(string.Empty);
        }

        #endregion

        #region Data Access

        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // DTB is set before the blanking so the object already holds its key.
            DTB = criteria.DB;
            // Blanking inside BypassPropertyChecks skips per-property rules and change
            // notifications. CheckRules then runs all rules once, so a new object shows any
            // Required failures from the schema straight away.
            using (BypassPropertyChecks)
            {
                ExpiredIn = string.Empty;
                ConnectionID = string.Empty;
                VisitorURL = string.Empty;
                // Through the setter, false is stored as "N".
                SendAppointmentNotification = false;
                ConfirmInAdvance = string.Empty;
                RemindInAdvance = string.Empty;
                Updated = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                // The connection lives only for this one fetch.
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(System.Data.IDbConnection cn, Criteria criteria)
        {
            // The row is addressed by the entity code, the table code "PRT" and "CRM_Settings"
            // from the criteria.
            using (var cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            {
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. If there is no row, no property is assigned.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                // The blob is trimmed of trailing padding. An empty blob loads nothing.
                string data = dr.GetString("PSM_DATA").TrimEnd();
                if (!string.IsNullOrEmpty(data))
                {
                    try
                    {
                        // The blob is decompressed before parsing. Each element name comes from
                        // GuessFieldName of the property name, the same keys AddInsertParameters
                        // writes, so reading and writing must use matching names.
                        XElement xml = XElement.Parse(Compressor.Decompress(data));
                        ExpiredIn = xml.GetString("ExpiredIn".GuessFieldName()).TrimEnd();
                        ConnectionID = xml.GetString("ConnectionID".GuessFieldName()).TrimEnd();
                        VisitorURL = xml.GetString("VisitorURL".GuessFieldName()).TrimEnd();
                        // The stored "Y"/"N" text is turned into a bool and then written back as
                        // "Y"/"N" by the setter.
                        SendAppointmentNotification = xml.GetString("SendAppointmentNotification".GuessFieldName()).ToBoolean();
                        ConfirmInAdvance = xml.GetString("ConfirmInAdvance".GuessFieldName()).TrimEnd();
                        RemindInAdvance = xml.GetString("RemindInAdvance".GuessFieldName()).TrimEnd();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A fresh connection is opened per save and disposed once the command has run.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(System.Data.IDbConnection cn)
        {
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds an XML element named "ss" with one child per setting, trims each value,
        /// compresses the XML and passes it with the entity code, "PRT" and "CRM_Settings" as the
        /// row key.
        /// </summary>
        private void AddInsertParameters(System.Data.IDbCommand cm)
        {
            XElement xml = new XElement("ss");
            xml.AddWithValue("ExpiredIn".GuessFieldName(), ReadProperty(ExpiredInProperty).TrimEnd());
            xml.AddWithValue("ConnectionID".GuessFieldName(), ReadProperty(ConnectionIDProperty).TrimEnd());
            xml.AddWithValue("VisitorURL".GuessFieldName(), ReadProperty(VisitorURLProperty).TrimEnd());
            // The raw stored text is written, not the bool, so the blob keeps "Y"/"N".
            xml.AddWithValue("SendAppointmentNotification".GuessFieldName(), ReadProperty(SendAppointmentNotificationProperty).TrimEnd());
            xml.AddWithValue("ConfirmInAdvance".GuessFieldName(), ReadProperty(ConfirmInAdvanceProperty).TrimEnd());
            xml.AddWithValue("RemindInAdvance".GuessFieldName(), ReadProperty(RemindInAdvanceProperty).TrimEnd());
            cm.AddRFMSCParameters(DTB, PBS_TB, ToString(), Compressor.Compress(xml.ToString()), "");
        }

        /// <summary>
        /// The command inserts or updates the row, so an update simply runs the insert path.
        /// </summary>
        protected override void DataPortal_Update()
        {
            DataPortal_Insert();
        }

        /// <summary>
        /// Deletes by the same entity code, table code and name key that the fetch uses.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.Get_RFMSC_DeleteCommand(DTB, PBS_TB, criteria.ToString()))
                {
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Cache

        /// <summary>
        /// Fetches once on first use and returns the same object until InvalidateCache sets the
        /// field back to null; SaveBOAsync does this after each save.
        /// </summary>
        internal static Settings GetSettings()
        {
            if (_settings == null)
            {
                _settings = FetchSettings();
            }
            return _settings;
        }

        public static void InvalidateCache()
        {
            _settings = null;
        }

        #endregion
    }
}
