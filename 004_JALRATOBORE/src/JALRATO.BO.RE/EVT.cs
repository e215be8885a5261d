using System;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Helper.Extension;
using System.ComponentModel;
using System.Data;
using JALRATO.Helper;
using JALRATO.Services;
using JALRATO.Interfaces;
using System.Xml.Linq;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// EVT type (read-write) and is stored in pbs_RFMSC (Local).
	/// This class stores the definitions of Event Type
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Event Type (RE)")]
    [DB(TableName = "pbs_RFMSC/PEV")]
    public class EVT : EBO<EVT>
    {
        #region Constants

        /// <summary>
        /// The command name of API (Application Programming Interface)
        /// </summary>
        public const string APICommand = "pbs_bo_re_evt";

        /// <summary>
        /// The table type in table pbs_RFMSC
        /// </summary>
        public const string PBS_TB = "PEV";
        #endregion

        #region Properties

        private string DTB
        {
            // DTB maps onto the base entity code, which scopes every fetch, insert and delete in
            // pbs_RFMSC.
            get => base.EntityCode;
            set => base.SetEntity(value);
        }

        /// <summary>
        /// Event Type (required)
        /// </summary>
        public static readonly PropertyInfo<string> EventTypeProperty = RegisterProperty<string>(c => c.EventType);
        /// <summary>
        /// Event Type (required)
        /// </summary>
        [DataObjectField(true, false)]
        [Rule(Required = true)]
        public string EventType
        {
            get => GetProperty(EventTypeProperty);
            // LoadProperty bypasses rules, authorization and dirty tracking. The key is only set
            // from inside this class, during create, copy and fetch.
            private set => LoadProperty(EventTypeProperty, value);
        }

        /// <summary>
        /// Event Description (required)
        /// </summary>
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        /// <summary>
        /// Event Description (required)
        /// </summary>
        [Rule(Required = true)]
        public string Descriptn
        {
            get => GetProperty(DescriptnProperty);
            set => SetProperty(DescriptnProperty, value);
        }

        /// <summary>
        /// Event type suspend switch(Y or N)  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);
        /// <summary>
        /// Event type suspend switch(Y or N)  (no rule specified)
        /// </summary>
        public string Suspend
        {
            get => GetProperty(SuspendProperty);
            set => SetProperty(SuspendProperty, value);
        }

        /// <summary>
        /// Label for event value 0 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue0Property = RegisterProperty<string>(c => c.NameEvValue0);
        /// <summary>
        /// Label for event value 0 (no rule specified)
        /// </summary>
        public string NameEvValue0
        {
            get => GetProperty(NameEvValue0Property);
            set => SetProperty(NameEvValue0Property, value);
        }
/// <summary>
        /// Label for event value 1 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue1Property = RegisterProperty<string>(c => c.NameEvValue1);
        /// <summary>
        /// Label for event value 1 (no rule specified)
        /// </summary>
        public string NameEvValue1
        {
            get => GetProperty(NameEvValue1Property);
            set => SetProperty(NameEvValue1Property, value);
        }
/// <summary>
        /// Label for event value 2 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue2Property = RegisterProperty<string>(c => c.NameEvValue2);
        /// <summary>
        /// Label for event value 2 (no rule specified)
        /// </summary>
        public string NameEvValue2
        {
            get => GetProperty(NameEvValue2Property);
            set => SetProperty(NameEvValue2Property, value);
        }
/// <summary>
        /// Label for event value 3 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue3Property = RegisterProperty<string>(c => c.NameEvValue3);
        /// <summary>
        /// Label for event value 3 (no rule specified)
        /// </summary>
        public string NameEvValue3
        {
            get => GetProperty(NameEvValue3Property);
            set => SetProperty(NameEvValue3Property, value);
        }
/// <summary>
        /// Label for event value 4 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue4Property = RegisterProperty<string>(c => c.NameEvValue4);
        /// <summary>
        /// Label for event value 4 (no rule specified)
        /// </summary>
        public string NameEvValue4
        {
            get => GetProperty(NameEvValue4Property);
            set => SetProperty(NameEvValue4Property, value);
        }
/// <summary>
        /// Label for event value 5 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue5Property = RegisterProperty<string>(c => c.NameEvValue5);
        /// <summary>
        /// Label for event value 5 (no rule specified)
        /// </summary>
        public string NameEvValue5
        {
            get => GetProperty(NameEvValue5Property);
            set => SetProperty(NameEvValue5Property, value);
        }
/// <summary>
        /// Label for event value 6 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue6Property = RegisterProperty<string>(c => c.NameEvValue6);
        /// <summary>
        /// Label for event value 6 (no rule specified)
        /// </summary>
        public string NameEvValue6
        {
            get => GetProperty(NameEvValue6Property);
            set => SetProperty(NameEvValue6Property, value);
        }
/// <summary>
        /// Label for event value 7 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue7Property = RegisterProperty<string>(c => c.NameEvValue7);
        /// <summary>
        /// Label for event value 7 (no rule specified)
        /// </summary>
        public string NameEvValue7
        {
            get => GetProperty(NameEvValue7Property);
            set => SetProperty(NameEvValue7Property, value);
        }
/// <summary>
        /// Label for event value 8 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue8Property = RegisterProperty<string>(c => c.NameEvValue8);
        /// <summary>
        /// Label for event value 8 (no rule specified)
        /// </summary>
        public string NameEvValue8
        {
            get => GetProperty(NameEvValue8Property);
            set => SetProperty(NameEvValue8Property, value);
        }
/// <summary>
        /// Label for event value 9 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue9Property = RegisterProperty<string>(c => c.NameEvValue9);
        /// <summary>
        /// Label for event value 9 (no rule specified)
        /// </summary>
        public string NameEvValue9
        {
            get => GetProperty(NameEvValue9Property);
            set => SetProperty(NameEvValue9Property, value);
        }
/// <summary>
        /// Label for event date1 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDate1Property = RegisterProperty<string>(c => c.NameEvDate1);
        /// <summary>
        /// Label for event date1 (no rule specified)
        /// </summary>
        public string NameEvDate1
        {
            get => GetProperty(NameEvDate1Property);
            set => SetProperty(NameEvDate1Property, value);
        }
/// <summary>
        /// Label for event date2 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDate2Property = RegisterProperty<string>(c => c.NameEvDate2);
        /// <summary>
        /// Label for event date2 (no rule specified)
        /// </summary>
        public string NameEvDate2
        {
            get => GetProperty(NameEvDate2Property);
            set => SetProperty(NameEvDate2Property, value);
        }
/// <summary>
        /// Label for event date3 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDate3Property = RegisterProperty<string>(c => c.NameEvDate3);
        /// <summary>
        /// Label for event date3 (no rule specified)
        /// </summary>
        public string NameEvDate3
        {
            get => GetProperty(NameEvDate3Property);
            set => SetProperty(NameEvDate3Property, value);
        }
/// <summary>
        /// Label for event date4 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDate4Property = RegisterProperty<string>(c => c.NameEvDate4);
        /// <summary>
        /// Label for event date4 (no rule specified)
        /// </summary>
        public string NameEvDate4
        {
            get => GetProperty(NameEvDate4Property);
            set => SetProperty(NameEvDate4Property, value);
        }
/// <summary>
        /// Label for event date5 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDate5Property = RegisterProperty<string>(c => c.NameEvDate5);
        /// <summary>
        /// Label for event date5 (no rule specified)
        /// </summary>
        public string NameEvDate5
        {
            get => GetProperty(NameEvDate5Property);
            set => SetProperty(NameEvDate5Property, value);
        }
/// <summary>
        /// Label for event description1 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDesc1Property = RegisterProperty<string>(c => c.NameEvDesc1);
        /// <summary>
        /// Label for event description1 (no rule specified)
        /// </summary>
        public string NameEvDesc1
        {
            get => GetProperty(NameEvDesc1Property);
            set => SetProperty(NameEvDesc1Property, value);
        }
/// <summary>
        /// Label for event description2 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDesc2Property = RegisterProperty<string>(c => c.NameEvDesc2);
        /// <summary>
        /// Label for event description2 (no rule specified)
        /// </summary>
        public string NameEvDesc2
        {
            get => GetProperty(NameEvDesc2Property);
            set => SetProperty(NameEvDesc2Property, value);
        }
/// <summary>
        /// Label for event description3 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDesc3Property = RegisterProperty<string>(c => c.NameEvDesc3);
        /// <summary>
        /// Label for event description3 (no rule specified)
        /// </summary>
        public string NameEvDesc3
        {
            get => GetProperty(NameEvDesc3Property);
            set => SetProperty(NameEvDesc3Property, value);
        }
/// <summary>
        /// Label for event description4 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDesc4Property = RegisterProperty<string>(c => c.NameEvDesc4);
        /// <summary>
        /// Label for event description4 (no rule specified)
        /// </summary>
        public string NameEvDesc4
        {
            get => GetProperty(NameEvDesc4Property);
            set => SetProperty(NameEvDesc4Property, value);
        }
/// <summary>
        /// Label for event description5 (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> NameEvDesc5Property = RegisterProperty<string>(c => c.NameEvDesc5);
        /// <summary>
        /// Label for event description5 (no rule specified)
        /// </summary>
        public string NameEvDesc5
        {
            get => GetProperty(NameEvDesc5Property);
            set => SetProperty(NameEvDesc5Property, value);
        }
/// <summary>
        /// Whether Asset code is required during entry  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> AssetEntryProperty = RegisterProperty<string>(c => c.AssetEntry);
        /// <summary>
        /// Whether Asset code is required during entry  (no rule specified)
        /// </summary>
        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Asset code is mandatory when entering this event type")]
        public bool AssetEntry
        {
            // Stored as a Y or N string. The getter converts it with ToBoolean and the setter
            // writes Y or N, so the stored value stays a string.
            get => GetProperty(AssetEntryProperty).ToBoolean();
            set => SetProperty(AssetEntryProperty, value ? "Y" : "N");
        }
/// <summary>
        /// Whether Contract code is required during entry  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> ContractEntryProperty = RegisterProperty<string>(c => c.ContractEntry);
        /// <summary>
        /// Whether Contract code is required during entry  (no rule specified)
        /// </summary>
        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Contract code is mandatory when entering this event type")]
        public bool ContractEntry
        {
            get => GetProperty(ContractEntryProperty).ToBoolean();
            set => SetProperty(ContractEntryProperty, value ? "Y" : "N");
        }
/// <summary>
        /// Whether Property code is required during entry  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> PropertyEntryProperty = RegisterProperty<string>(c => c.PropertyEntry);
        /// <summary>
        /// Whether Property code is required during entry  (no rule specified)
        /// </summary>
        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Property code is mandatory when entering this event type")]
        public bool PropertyEntry
        {
            get => GetProperty(PropertyEntryProperty).ToBoolean();
            set => SetProperty(PropertyEntryProperty, value ? "Y" : "N");
        }
/// <summary>
        /// Whether Client code is required during entry  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> ClientEntryProperty = RegisterProperty<string>(c => c.ClientEntry);
        /// <summary>
        /// Whether Client code is required during entry  (no rule specified)
        /// </summary>
        [CellInfo(ControlType = CtrlType.CheckBox, Tips = "Client code is mandatory when entering this event type")]
        public bool ClientEntry
        {
            get => GetProperty(ClientEntryProperty).ToBoolean();
            set => SetProperty(ClientEntryProperty, value ? "Y" : "N");
        }
/// <summary>
        /// Event analysis 0 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis0Property = RegisterProperty<string>(c => c.EvAnalysis0);
        /// <summary>
        /// Event analysis 0 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis0")]
        public string EvAnalysis0
        {
            get => GetProperty(EvAnalysis0Property);
            set => SetProperty(EvAnalysis0Property, value);
        }
/// <summary>
        /// Event analysis 1 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis1Property = RegisterProperty<string>(c => c.EvAnalysis1);
        /// <summary>
        /// Event analysis 1 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis1")]
        public string EvAnalysis1
        {
            get => GetProperty(EvAnalysis1Property);
            set => SetProperty(EvAnalysis1Property, value);
        }
/// <summary>
        /// Event analysis 2 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis2Property = RegisterProperty<string>(c => c.EvAnalysis2);
        /// <summary>
        /// Event analysis 2 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis2")]
        public string EvAnalysis2
        {
            get => GetProperty(EvAnalysis2Property);
            set => SetProperty(EvAnalysis2Property, value);
        }
/// <summary>
        /// Event analysis 3 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis3Property = RegisterProperty<string>(c => c.EvAnalysis3);
        /// <summary>
        /// Event analysis 3 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis3")]
        public string EvAnalysis3
        {
            get => GetProperty(EvAnalysis3Property);
            set => SetProperty(EvAnalysis3Property, value);
        }
/// <summary>
        /// Event analysis 4 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis4Property = RegisterProperty<string>(c => c.EvAnalysis4);
        /// <summary>
        /// Event analysis 4 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis4")]
        public string EvAnalysis4
        {
            get => GetProperty(EvAnalysis4Property);
            set => SetProperty(EvAnalysis4Property, value);
        }
/// <summary>
        /// Event analysis 5 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis5Property = RegisterProperty<string>(c => c.EvAnalysis5);
        /// <summary>
        /// Event analysis 5 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis5")]
        public string EvAnalysis5
        {
            get => GetProperty(EvAnalysis5Property);
            set => SetProperty(EvAnalysis5Property, value);
        }
/// <summary>
        /// Event analysis 6 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis6Property = RegisterProperty<string>(c => c.EvAnalysis6);
        /// <summary>
        /// Event analysis 6 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis6")]
        public string EvAnalysis6
        {
            get => GetProperty(EvAnalysis6Property);
            set => SetProperty(EvAnalysis6Property, value);
        }
/// <summary>
        /// Event analysis 7 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis7Property = RegisterProperty<string>(c => c.EvAnalysis7);
        /// <summary>
        /// Event analysis 7 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis7")]
        public string EvAnalysis7
        {
            get => GetProperty(EvAnalysis7Property);
            set => SetProperty(EvAnalysis7Property, value);
        }
/// <summary>
        /// Event analysis 8 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis8Property = RegisterProperty<string>(c => c.EvAnalysis8);
        /// <summary>
        /// Event analysis 8 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis8")]
        public string EvAnalysis8
        {
            get => GetProperty(EvAnalysis8Property);
            set => SetProperty(EvAnalysis8Property, value);
        }
/// <summary>
        /// Event analysis 9 for statistical description  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis9Property = RegisterProperty<string>(c => c.EvAnalysis9);
        /// <summary>
        /// Event analysis 9 for statistical description  (no rule specified)
        /// </summary>
        [CellInfo(Tips = "This is description of the meaning of Event Analysis9")]
        public string EvAnalysis9
        {
            get => GetProperty(EvAnalysis9Property);
            set => SetProperty(EvAnalysis9Property, value);
        }
/// <summary>
        /// Data access group which is allowed to access this EVT  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> DataAccessGroupProperty = RegisterProperty<string>(c => c.DataAccessGroup);
        /// <summary>
        /// Data access group which is allowed to access this EVT  (no rule specified)
        /// </summary>
        [CellInfo("DA")]
        public string DataAccessGroup
        {
            get => GetProperty(DataAccessGroupProperty);
            set => SetProperty(DataAccessGroupProperty, value);
        }
/// <summary>
        /// Formula for calculating Sub-Form of this Event Type  (no rule specified)
        /// </summary>
        public static readonly PropertyInfo<string> SubFormFormulaProperty = RegisterProperty<string>(c => c.SubFormFormula);
        /// <summary>
        /// Formula for calculating Sub-Form of this Event Type  (no rule specified)
        /// </summary>
        [CellInfo("FormulaEditor?id=pbs.BO.RE.EVTInfo", Tips="This formula is using for calculating the subform, which is used for editing a concret event")]
        public string SubFormFormula
        {
            get => GetProperty(SubFormFormulaProperty);
            set => SetProperty(SubFormFormulaProperty, value);
        }

        #endregion
        #region ToString

        /// <summary>
        /// Override to {EventType}
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This is also the record key. Because of TrimEnd, a null EventType throws
            // NullReferenceException.
            return EventType.TrimEnd();
        }

        #endregion
        #region Factory methods 

        /// <summary>
        /// Create new instance of EVT specified by its new EventType
        /// </summary>
        /// <param name="pEventType">New EventType</param>
        /// <returns></returns>
        public static async Task<EVT> NewEVTAsync(string pEventType)
        {
            // The duplicate check runs here and again in SaveBOAsync for new objects, because
            // another save under the same type can happen in between.
            if (await ExistsAsync(pEventType))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(EVT).ToString(), pEventType));
            }
            return await DataPortal.CreateAsync<EVT>(new Criteria() { DB = GetDTB(),EventType = pEventType});
        }

        /// <summary>
        /// Retrieve EVT by competent criteria
        /// </summary>
        /// <param name="pEventType">Event type </param>
        /// <returns></returns>
        public static async Task<EVT> GetEVTAsync(string pEventType)
        {
            // There is no existence check. A missing type yields an object with no loaded data;
            // see ExecuteFetch.
            return await DataPortal.FetchAsync<EVT>(new Criteria() { DB = GetDTB(),EventType = pEventType});
        }

        /// <summary>
        /// Delete EVT by competent criteria
        /// </summary>
        /// <param name="pEventType">EventType</param>
        /// <returns></returns>
        public static async Task<string> DeleteEVTAsync(string pEventType)
        {
            await DataPortal.DeleteAsync<EVT>(new Criteria() { DB = GetDTB(),EventType = pEventType});
            // Returns the key that was passed in, not a value read back from the database.
            return pEventType;
        }

        /// <summary>
        /// Checks by competent criteria whether EVT exists in the local database at all or not.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pEventType)
        {
            if (string.IsNullOrEmpty(pEventType)) return false;
            var criteria = new Criteria() { DB = GetDTB(),EventType = pEventType};
            // KEY_FIELDS is matched against Criteria.ToString, the trimmed EventType, so "A1  "
            // and "A1" count as the same type. The entity code is the master entity code for EVT,
            // not GetDTB(). Single quotes are doubled before concatenation, so O'K is sent as
            // O''K.
            var sql = "SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB='" + JALRATO.Ctx.EntityInfo.GetMasterEntityCode(typeof(EVT)).Replace("'", "''") + "' AND PBS_TB = 'PEV' AND KEY_FIELDS='" + criteria.ToString().Replace("'", "''") + "'";
            var n = await SQLCommander.GetScalarIntegerAsync(sql);
            return (n > 0);
        }

        #endregion

        #region Save Business Object

        /// <summary>
        /// Implementation of interface IEditable. Saves the current object and refreshes the cached list.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Order matters: the dirty and savable checks come first, then the duplicate check for
            // new objects only. An existing object keeps its key because the EventType setter is
            // private.
            if (!this.IsDirty)
            {
                ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            }
            if (!this.IsSavable)
            {
                ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));
            }
            if (this.IsNew)
            {
                if (await ExistsAsync(this.EventType))
                {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }
            // ApplyEdit commits any open edit level first, because CSLA refuses to save a root
            // object that is still being edited.
            this.ApplyEdit();
            // SaveAsync returns the saved object, which can be a different instance from this one,
            // so callers must use the returned value.
            var p = await base.SaveAsync();
            // In batch saving mode the cached EVTInfoList is left as it is and can show stale data
            // until it is invalidated.
            if (!Ctx.IsBatchSavingMode)
            {
                EVTInfoList.InvalidateCache();
            }
            return p;
        }

        #endregion

        #region Copy Business Object

        /// <summary>
        /// Copy the current object with a new competent Event,
        /// which should be identical with the name of newly created object in database.
        /// </summary>
        public async Task<EVT> CopyBOAsync(string pEventType)
        {
            if (await ExistsAsync(pEventType))
            {
                ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));
            }
            // The clone is a separate object. The new key plus MarkNew make a later save insert a
            // new record instead of updating the source.
            EVT p = this.Clone();
            // The copy takes the current entity code, not the source's.
            p.DTB = GetDTB();
            p.EventType = pEventType;
            p.MarkNew();
            // Rules run again because the key changed. The copy is returned unsaved and has to go
            // through SaveBOAsync.
            p.BusinessRules.CheckRules();
            p.ApplyEdit();
            return p;
        }

        #endregion
        #region Data Access

        /// <summary>
        /// RunLocal makes the create run where it is called, without a trip to the data portal
        /// server. It only sets defaults and touches no database.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                base.SetDefaultValues();
                this.DTB = criteria.DB;
                this.EventType = criteria.EventType;
                // Every string starts as empty rather than null, because AddInsertParameters calls
                // TrimEnd on each value and would throw on null.
                this.Descriptn = string.Empty;
                this.Suspend = string.Empty;
                this.NameEvValue0 = string.Empty;
                this.NameEvValue1 = string.Empty;
                this.NameEvValue2 = string.Empty;
                this.NameEvValue3 = string.Empty;
                this.NameEvValue4 = string.Empty;
                this.NameEvValue5 = string.Empty;
                this.NameEvValue6 = string.Empty;
                this.NameEvValue7 = string.Empty;
                this.NameEvValue8 = string.Empty;
                this.NameEvValue9 = string.Empty;
                this.NameEvDate1 = string.Empty;
                this.NameEvDate2 = string.Empty;
                this.NameEvDate3 = string.Empty;
                this.NameEvDate4 = string.Empty;
                this.NameEvDate5 = string.Empty;
                this.NameEvDesc1 = string.Empty;
                this.NameEvDesc2 = string.Empty;
                this.NameEvDesc3 = string.Empty;
                this.NameEvDesc4 = string.Empty;
                this.NameEvDesc5 = string.Empty;
                this.AssetEntry = false;
                this.ContractEntry = false;
                this.PropertyEntry = false;
                this.ClientEntry = false;
                this.EvAnalysis0 = string.Empty;
                this.EvAnalysis1 = string.Empty;
                this.EvAnalysis2 = string.Empty;
                this.EvAnalysis3 = string.Empty;
                this.EvAnalysis4 = string.Empty;
                this.EvAnalysis5 = string.Empty;
                this.EvAnalysis6 = string.Empty;
                this.EvAnalysis7 = string.Empty;
                this.EvAnalysis8 = string.Empty;
                this.EvAnalysis9 = string.Empty;
                this.DataAccessGroup = string.Empty;
                this.SubFormFormula = string.Empty;
            }
            // Rules run only after the defaults because BypassPropertyChecks suppresses them. With
            // Descriptn still empty the required rule is broken, so the object is not savable
            // until it is set.
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before the fetch, because the fetch command is built from it.
            this.DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            // The command selects by entity code DTB, table type PEV and the trimmed key.
            using (var cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
            {
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. If none matches, nothing is loaded: the object
                    // carries only DTB and EventType stays null, so ToString on it throws.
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
                // EventType comes from the KEY_FIELDS column, not from the XML, even though the
                // XML also carries it.
                LoadProperty(EventTypeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
                var psmData = dr.GetString("PSM_DATA").TrimEnd();
                if (!string.IsNullOrEmpty(psmData))
                {
                    // Any failure while decompressing, parsing or reading is swallowed. Fields
                    // read before the failure keep their new values, the rest keep what they had,
                    // and the caller gets no error.
                    try
                    {
                        // PSM_DATA holds the remaining fields as compressed XML. Each element name
                        // goes through GuessFieldName, the same mapping AddInsertParameters uses
                        // when writing.
                        var xe = XElement.Parse(Compressor.Decompress(psmData));
                        Descriptn = xe.GetString("Descriptn".GuessFieldName()).TrimEnd();
                        Suspend = xe.GetString("Suspend".GuessFieldName()).TrimEnd();
                        NameEvValue0 = xe.GetString("NameEvValue0".GuessFieldName()).TrimEnd();
                        NameEvValue1 = xe.GetString("NameEvValue1".GuessFieldName()).TrimEnd();
                        NameEvValue2 = xe.GetString("NameEvValue2".GuessFieldName()).TrimEnd();
                        NameEvValue3 = xe.GetString("NameEvValue3".GuessFieldName()).TrimEnd();
                        NameEvValue4 = xe.GetString("NameEvValue4".GuessFieldName()).TrimEnd();
                        NameEvValue5 = xe.GetString("NameEvValue5".GuessFieldName()).TrimEnd();
                        NameEvValue6 = xe.GetString("NameEvValue6".GuessFieldName()).TrimEnd();
                        NameEvValue7 = xe.GetString("NameEvValue7".GuessFieldName()).TrimEnd();
                        NameEvValue8 = xe.GetString("NameEvValue8".GuessFieldName()).TrimEnd();
                        NameEvValue9 = xe.GetString("NameEvValue9".GuessFieldName()).TrimEnd();
                        NameEvDate1 = xe.GetString("NameEvDate1".GuessFieldName()).TrimEnd();
                        NameEvDate2 = xe.GetString("NameEvDate2".GuessFieldName()).TrimEnd();
                        NameEvDate3 = xe.GetString("NameEvDate3".GuessFieldName()).TrimEnd();
                        NameEvDate4 = xe.GetString("NameEvDate4".GuessFieldName()).TrimEnd();
                        NameEvDate5 = xe.GetString("NameEvDate5".GuessFieldName()).TrimEnd();
                        NameEvDesc1 = xe.GetString("NameEvDesc1".GuessFieldName()).TrimEnd();
                        NameEvDesc2 = xe.GetString("NameEvDesc2".GuessFieldName()).TrimEnd();
                        NameEvDesc3 = xe.GetString("NameEvDesc3".GuessFieldName()).TrimEnd();
                        NameEvDesc4 = xe.GetString("NameEvDesc4".GuessFieldName()).TrimEnd();
                        NameEvDesc5 = xe.GetString("NameEvDesc5".GuessFieldName()).TrimEnd();
                        // The flags go through the bool setters, which store them back as Y or N.
                        AssetEntry = xe.GetString("AssetEntry".GuessFieldName()).ToBoolean();
                        ContractEntry = xe.GetString("ContractEntry".GuessFieldName()).ToBoolean();
                        PropertyEntry = xe.GetString("PropertyEntry".GuessFieldName()).ToBoolean();
                        ClientEntry = xe.GetString("ClientEntry".GuessFieldName()).ToBoolean();
                        EvAnalysis0 = xe.GetString("EvAnalysis0".GuessFieldName()).TrimEnd();
                        EvAnalysis1 = xe.GetString("EvAnalysis1".GuessFieldName()).TrimEnd();
                        EvAnalysis2 = xe.GetString("EvAnalysis2".GuessFieldName()).TrimEnd();
                        EvAnalysis3 = xe.GetString("EvAnalysis3".GuessFieldName()).TrimEnd();
                        EvAnalysis4 = xe.GetString("EvAnalysis4".GuessFieldName()).TrimEnd();
                        EvAnalysis5 = xe.GetString("EvAnalysis5".GuessFieldName()).TrimEnd();
                        EvAnalysis6 = xe.GetString("EvAnalysis6".GuessFieldName()).TrimEnd();
                        EvAnalysis7 = xe.GetString("EvAnalysis7".GuessFieldName()).TrimEnd();
                        EvAnalysis8 = xe.GetString("EvAnalysis8".GuessFieldName()).TrimEnd();
                        EvAnalysis9 = xe.GetString("EvAnalysis9".GuessFieldName()).TrimEnd();
                        DataAccessGroup = xe.GetString("DataAccessGroup".GuessFieldName()).TrimEnd();
                        SubFormFormula = xe.GetString("SubFormFormula".GuessFieldName()).TrimEnd();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Insert current instance to database.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            // Field names must match what FetchObject looks up, and both sides apply
            // GuessFieldName to the same property names.
            XElement psmData = new XElement("d");
psmData.AddWithValue("EventType".GuessFieldName(), this.ReadProperty<string>(EventTypeProperty).TrimEnd());
psmData.AddWithValue("Descriptn".GuessFieldName(), this.ReadProperty<string>(DescriptnProperty).TrimEnd());
psmData.AddWithValue("Suspend".GuessFieldName(), this.ReadProperty<string>(SuspendProperty).TrimEnd());
psmData.AddWithValue("NameEvValue0".GuessFieldName(), this.ReadProperty<string>(NameEvValue0Property).TrimEnd());
psmData.AddWithValue("NameEvValue1".GuessFieldName(), this.ReadProperty<string>(NameEvValue1Property).TrimEnd());
psmData.AddWithValue("NameEvValue2".GuessFieldName(), this.ReadProperty<string>(NameEvValue2Property).TrimEnd());
psmData.AddWithValue("NameEvValue3".GuessFieldName(), this.ReadProperty<string>(NameEvValue3Property).TrimEnd());
psmData.AddWithValue("NameEvValue4".GuessFieldName(), this.ReadProperty<string>(NameEvValue4Property).TrimEnd());
psmData.AddWithValue("NameEvValue5".GuessFieldName(), this.ReadProperty<string>(NameEvValue5Property).TrimEnd());
psmData.AddWithValue("NameEvValue6".GuessFieldName(), this.ReadProperty<string>(NameEvValue6Property).TrimEnd());
psmData.AddWithValue("NameEvValue7".GuessFieldName(), this.ReadProperty<string>(NameEvValue7Property).TrimEnd());
psmData.AddWithValue("NameEvValue8".GuessFieldName(), this.ReadProperty<string>(NameEvValue8Property).TrimEnd());
psmData.AddWithValue("NameEvValue9".GuessFieldName(), this.ReadProperty<string>(NameEvValue9Property).TrimEnd());
psmData.AddWithValue("NameEvDate1".GuessFieldName(), this.ReadProperty<string>(NameEvDate1Property).TrimEnd());
psmData.AddWithValue("NameEvDate2".GuessFieldName(), this.ReadProperty<string>(NameEvDate2Property).TrimEnd());
psmData.AddWithValue("NameEvDate3".GuessFieldName(), this.ReadProperty<string>(NameEvDate3Property).TrimEnd());
psmData.AddWithValue("NameEvDate4".GuessFieldName(), this.ReadProperty<string>(NameEvDate4Property).TrimEnd());
psmData.AddWithValue("NameEvDate5".GuessFieldName(), this.ReadProperty<string>(NameEvDate5Property).TrimEnd());
psmData.AddWithValue("NameEvDesc1".GuessFieldName(), this.ReadProperty<string>(NameEvDesc1Property).TrimEnd());
psmData.AddWithValue("NameEvDesc2".GuessFieldName(), this.ReadProperty<string>(NameEvDesc2Property).TrimEnd());
psmData.AddWithValue("NameEvDesc3".GuessFieldName(), this.ReadProperty<string>(NameEvDesc3Property).TrimEnd());
psmData.AddWithValue("NameEvDesc4".GuessFieldName(), this.ReadProperty<string>(NameEvDesc4Property).TrimEnd());
psmData.AddWithValue("NameEvDesc5".GuessFieldName(), this.ReadProperty<string>(NameEvDesc5Property).TrimEnd());
// ReadProperty<string> reads the stored Y or N string, not the bool surface, so flags are written
// as Y or N. Every value must be non-null here because TrimEnd is called on each.
psmData.AddWithValue("AssetEntry".GuessFieldName(), this.ReadProperty<string>(AssetEntryProperty).TrimEnd());
psmData.AddWithValue("ContractEntry".GuessFieldName(), this.ReadProperty<string>(ContractEntryProperty).TrimEnd());
psmData.AddWithValue("PropertyEntry".GuessFieldName(), this.ReadProperty<string>(PropertyEntryProperty).TrimEnd());
psmData.AddWithValue("ClientEntry".GuessFieldName(), this.ReadProperty<string>(ClientEntryProperty).TrimEnd());
psmData.AddWithValue("EvAnalysis0".GuessFieldName(), this.ReadProperty<string>(EvAnalysis0Property).TrimEnd());
psmData.AddWithValue("EvAnalysis1".GuessFieldName(), this.ReadProperty<string>(EvAnalysis1Property).TrimEnd());
psmData.AddWithValue("EvAnalysis2".GuessFieldName(), this.ReadProperty<string>(EvAnalysis2Property).TrimEnd());
psmData.AddWithValue("EvAnalysis3".GuessFieldName(), this.ReadProperty<string>(EvAnalysis3Property).TrimEnd());
psmData.AddWithValue("EvAnalysis4".GuessFieldName(), this.ReadProperty<string>(EvAnalysis4Property).TrimEnd());
psmData.AddWithValue("EvAnalysis5".GuessFieldName(), this.ReadProperty<string>(EvAnalysis5Property).TrimEnd());
psmData.AddWithValue("EvAnalysis6".GuessFieldName(), this.ReadProperty<string>(EvAnalysis6Property).TrimEnd());
psmData.AddWithValue("EvAnalysis7".GuessFieldName(), this.ReadProperty<string>(EvAnalysis7Property).TrimEnd());
psmData.AddWithValue("EvAnalysis8".GuessFieldName(), this.ReadProperty<string>(EvAnalysis8Property).TrimEnd());
psmData.AddWithValue("EvAnalysis9".GuessFieldName(), this.ReadProperty<string>(EvAnalysis9Property).TrimEnd());
psmData.AddWithValue("DataAccessGroup".GuessFieldName(), this.ReadProperty<string>(DataAccessGroupProperty).TrimEnd());
psmData.AddWithValue("SubFormFormula".GuessFieldName(), this.ReadProperty<string>(SubFormFormulaProperty).TrimEnd());
            // The record key is ToString(), the trimmed EventType. Criteria.ToString yields the
            // same text for fetch, delete and the existence check, so all of them address the same
            // row.
            cm.AddRFMSCParameters(this.DTB, PBS_TB, this.ToString(), psmData.ToString());
        }

        /// <summary>
        /// Update current instance in database.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Insert and update share one path, the combined insert-update command for pbs_RFMSC
            // keyed by DTB, PBS_TB and the event type.
            DataPortal_Insert();
        }

        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                // The entity code comes from the criteria, not from DTB, since no instance is
                // loaded here.
                using (var cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString()))
                {
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion
        #region Criteria

        /// <summary>
        /// Serializable so it can cross the data portal. It carries the entity code in DB and the
        /// event type as the key.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<string> EventTypeProperty = RegisterProperty<string>(c => c.EventType);
            public string EventType
            {
                get => ReadProperty(EventTypeProperty);
                // LoadProperty, so setting the key on the criteria triggers no rules.
                set => LoadProperty(EventTypeProperty, value);
            }
            public override string ToString()
            {
                // This is the KEY_FIELDS value for fetch, delete and the existence check, so it
                // must stay equal to EVT.ToString.
                return EventType.TrimEnd();
            }
        }

        #endregion
    }
}
