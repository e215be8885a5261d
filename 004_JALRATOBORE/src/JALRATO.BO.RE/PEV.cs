/*
 * Defines an editable CSLA business object for one row of table pbs_REM_EVENT, keyed by the entity
 * code DTB plus an integer LINE_NO. Static async factories build a Criteria and pass it through
 * the CSLA DataPortal to the private create, fetch and delete handlers. SaveBOAsync sends a dirty
 * object to DataPortal_Insert or DataPortal_Update, and both write through the stored procedure
 * pbs_PEV_InsertUpdate. On insert the line number is reassigned inside a serializable transaction
 * as the current maximum for the entity plus one. EventType drives the rest of the class: through
 * EVTInfoList it picks the subform used for editing, and it supplies captions for the generic
 * value, date, description and analysis fields.
 */
using System;
using Csla;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Collections;
using JALRATO.Services.UI;
using JALRATO.BO.LA;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Serializable is required because the object moves through the CSLA data portal and is
    /// deep-copied by Clone() in CopyBOAsync. The DB attribute and every SQL text in this class
    /// name the same table.
    /// </summary>
    [Serializable]
    [LanletecCommand(Desc = "Property Event")]
    [DB(TableName = "pbs_REM_EVENT")]
    public class PEV : EBO<PEV>, IRequireDataType, ISupportDynamicCaption, IEditable
    {


        //prm:api=pbs_bo_re_pev
        public const string APICommand = "pbs_bo_re_pev";

        #region Properties

        /// <summary>
        /// Key object handed to DataPortal_Create, DataPortal_Fetch and DataPortal_Delete. The line
        /// number is stored as an int but read and written as text. The setter parses the text with
        /// ToInteger, and the getter formats the stored int, so callers get back the parsed number
        /// rather than the exact text they supplied.
        /// </summary>
        [Serializable]
        class Criteria : CRB<PEV.Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                // Parsing happens here, once, so every handler that later calls LineNo.ToInteger()
                // works from an already normalised number.
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            /// <summary>
            /// Only the line number appears in the text form. The DB value set by the factories is
            /// not part of it.
            /// </summary>
            public override string ToString()
            {
                return LineNo.ToString();
            }
        }

        // --------------------- PROPERTIES Definitions ------------------------
        private string DTB { get { return EntityCode; } set { SetEntity(value); } }
        /// <summary>
        /// Row key within one entity. DataObjectField marks it as primary key and identity for
        /// data-bound consumers. The private setter uses LoadProperty, so assignments from
        /// DataPortal_Create, CopyBOAsync and GetLineNo do not run business rules.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [System.ComponentModel.DataObjectField(true, true)]
        public int LineNo
        { get { return GetProperty(LineNoProperty); } private set { LoadProperty(LineNoProperty, value); } }


        /// <summary>
        /// Marked required. Its value selects the EVTInfo entry that GetCaption, GetSubform and
        /// AskForDataTypeAsync read. Changing it therefore changes field captions and the subform
        /// chosen for the record.
        /// </summary>
        public static readonly PropertyInfo<string> EventTypeProperty = RegisterProperty<string>(c => c.EventType);
        [JALRATO.Helper.Rule(Required = true)]
        public string EventType
        {
            get { return GetProperty(EventTypeProperty); }
            set { SetProperty(EventTypeProperty, value); }
        }


        /// <summary>
        /// Stored as a SmartDate but exposed as text. FetchObject loads it from an integer column,
        /// and AddInsertParameters sends ReadPropertyConvert of it back. The UI works with the date
        /// text, while the database holds the integer form.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> EventDateProperty = RegisterProperty<SmartDate>(c => c.EventDate);
        [JALRATO.Helper.Rule(Required = true)]
        [CellInfo("Calendar", GroupName = "DateTime")]
        public string EventDate
        {
            get { return GetProperty(EventDateProperty).Text; }
            set { SetPropertyConvert(EventDateProperty, value); }
        }


        /// <summary>
        /// ClientId, PropertyId, ContractId, Location, AssetCode and AccntCode are plain strings.
        /// CellInfo names the type used to look each one up, and this class applies no validation
        /// rule to any of them.
        /// </summary>
        public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);
        [CellInfo("JALRATO.BO.LA.CL", GroupName = "Reference")]
        public string ClientId
        {
            get { return GetProperty(ClientIdProperty); }
            set { SetProperty(ClientIdProperty, value); }
        }


        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        [CellInfo("JALRATO.BO.RE.PRO", GroupName = "Reference")]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }


        public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
        [CellInfo("JALRATO.BO.RE.CTR", GroupName = "Reference")]
        public string ContractId
        {
            get { return GetProperty(ContractIdProperty); }
            set { SetProperty(ContractIdProperty, value); }
        }


        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        /// <summary>
        /// Location uses the same lookup type as PropertyId.
        /// </summary>
        [CellInfo("JALRATO.BO.RE.PRO", GroupName = "Reference")]
        public string Location
        {
            get { return GetProperty(LocationProperty); }
            set { SetProperty(LocationProperty, value); }
        }


        public static readonly PropertyInfo<string> AssetCodeProperty = RegisterProperty<string>(c => c.AssetCode);
        [CellInfo("JALRATO.BO.FA.AR", GroupName = "Reference")]
        public string AssetCode
        {
            get { return GetProperty(AssetCodeProperty); }
            set { SetProperty(AssetCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> AccntCodeProperty = RegisterProperty<string>(c => c.AccntCode);
        [CellInfo("JALRATO.BO.LA.CA", GroupName = "Reference")]
        public string AccntCode
        {
            get { return GetProperty(AccntCodeProperty); }
            set { SetProperty(AccntCodeProperty, value); }
        }

        /// <summary>
        /// Required, like EventType and EventDate. These three are the only properties here
        /// carrying a Required rule.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        [Rule(Required = true)]
        [CellInfo(GroupName = "Details", Tips = "Event Description")]
        public string Descriptn
        {
            get { return GetProperty(DescriptnProperty); }
            set { SetProperty(DescriptnProperty, value); }
        }

        /// <summary>
        /// Rendered as a text area. It is otherwise a plain string that is trimmed on fetch like
        /// the other text columns.
        /// </summary>
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(GroupName = "Details", ControlType = CtrlType.TextArea)]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }


        /// <summary>
        /// EvValue0 through EvValue9 are generic numeric slots stored as SmartFloat and exchanged
        /// as text. GetCaption takes their labels from the event type's NameEvValueN. They appear
        /// in the order 0,1,3,2,4… in every section, which has no effect because each one is
        /// matched by property or parameter name.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> EvValue0Property = RegisterProperty<SmartFloat>(c => c.EvValue0);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue0
        {
            get { return GetPropertyConvert(EvValue0Property); }
            set { SetPropertyConvert(EvValue0Property, value); }
        }


        /// <summary>
        /// Same pattern as EvValue0: the decimal column EV_VALUE1 is converted into a SmartFloat on
        /// load and converted back on save.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> EvValue1Property = RegisterProperty<SmartFloat>(c => c.EvValue1);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue1
        {
            get { return GetPropertyConvert(EvValue1Property); }
            set { SetPropertyConvert(EvValue1Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue3Property = RegisterProperty<SmartFloat>(c => c.EvValue3);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue3
        {
            get { return GetPropertyConvert(EvValue3Property); }
            set { SetPropertyConvert(EvValue3Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue2Property = RegisterProperty<SmartFloat>(c => c.EvValue2);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue2
        {
            get { return GetPropertyConvert(EvValue2Property); }
            set { SetPropertyConvert(EvValue2Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue4Property = RegisterProperty<SmartFloat>(c => c.EvValue4);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue4
        {
            get { return GetPropertyConvert(EvValue4Property); }
            set { SetPropertyConvert(EvValue4Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue5Property = RegisterProperty<SmartFloat>(c => c.EvValue5);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue5
        {
            get { return GetPropertyConvert(EvValue5Property); }
            set { SetPropertyConvert(EvValue5Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue6Property = RegisterProperty<SmartFloat>(c => c.EvValue6);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue6
        {
            get { return GetPropertyConvert(EvValue6Property); }
            set { SetPropertyConvert(EvValue6Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue7Property = RegisterProperty<SmartFloat>(c => c.EvValue7);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue7
        {
            get { return GetPropertyConvert(EvValue7Property); }
            set { SetPropertyConvert(EvValue7Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue8Property = RegisterProperty<SmartFloat>(c => c.EvValue8);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue8
        {
            get { return GetPropertyConvert(EvValue8Property); }
            set { SetPropertyConvert(EvValue8Property, value); }
        }


        public static readonly PropertyInfo<SmartFloat> EvValue9Property = RegisterProperty<SmartFloat>(c => c.EvValue9);
        [CellInfo(GroupName = "Values", DataType = CORE.Annotation.CellDataType.FLOAT)]
        public string EvValue9
        {
            get { return GetPropertyConvert(EvValue9Property); }
            set { SetPropertyConvert(EvValue9Property, value); }
        }

        /// <summary>
        /// EvDate1 through EvDate5 are generic dates handled like EventDate. They are stored as
        /// integers, shown as text, and get their captions from the event type's NameEvDateN.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> EvDate1Property = RegisterProperty<SmartDate>(c => c.EvDate1);
        [CellInfo("Calendar", GroupName = "DateTime")]
        public string EvDate1
        {
            get { return GetProperty(EvDate1Property).Text; }
            set { SetPropertyConvert(EvDate1Property, value); }
        }


        public static readonly PropertyInfo<SmartDate> EvDate2Property = RegisterProperty<SmartDate>(c => c.EvDate2);
        [CellInfo("Calendar", GroupName = "DateTime")]
        public string EvDate2
        {
            get { return GetProperty(EvDate2Property).Text; }
            set { SetPropertyConvert(EvDate2Property, value); }
        }


        public static readonly PropertyInfo<SmartDate> EvDate3Property = RegisterProperty<SmartDate>(c => c.EvDate3);
        [CellInfo("Calendar", GroupName = "DateTime")]
        public string EvDate3
        {
            get { return GetProperty(EvDate3Property).Text; }
            set { SetPropertyConvert(EvDate3Property, value); }
        }


        public static readonly PropertyInfo<SmartDate> EvDate4Property = RegisterProperty<SmartDate>(c => c.EvDate4);
        [CellInfo("Calendar", GroupName = "DateTime")]
        public string EvDate4
        {
            get { return GetProperty(EvDate4Property).Text; }
            set { SetPropertyConvert(EvDate4Property, value); }
        }


        public static readonly PropertyInfo<SmartDate> EvDate5Property = RegisterProperty<SmartDate>(c => c.EvDate5);
        [CellInfo("Calendar", GroupName = "DateTime")]
        public string EvDate5
        {
            get { return GetProperty(EvDate5Property).Text; }
            set { SetPropertyConvert(EvDate5Property, value); }
        }

        /// <summary>
        /// NcRe0 through NcRe9 are hidden string slots that hold analysis values. Their captions
        /// come from the EvAnalysisN code of the event type, resolved by the lookup chain in
        /// GetCaption.
        /// </summary>
        public static readonly PropertyInfo<string> NcRe0Property = RegisterProperty<string>(c => c.NcRe0);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe0
        {
            get { return GetProperty(NcRe0Property); }
            set { SetProperty(NcRe0Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe1Property = RegisterProperty<string>(c => c.NcRe1);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe1
        {
            get { return GetProperty(NcRe1Property); }
            set { SetProperty(NcRe1Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe2Property = RegisterProperty<string>(c => c.NcRe2);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe2
        {
            get { return GetProperty(NcRe2Property); }
            set { SetProperty(NcRe2Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe3Property = RegisterProperty<string>(c => c.NcRe3);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe3
        {
            get { return GetProperty(NcRe3Property); }
            set { SetProperty(NcRe3Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe4Property = RegisterProperty<string>(c => c.NcRe4);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe4
        {
            get { return GetProperty(NcRe4Property); }
            set { SetProperty(NcRe4Property, value); }
        }

        /// <summary>
        /// Same as NcRe0 to NcRe4. The column name follows the pattern NC_REn in FetchObject and
        /// AddInsertParameters.
        /// </summary>
        public static readonly PropertyInfo<string> NcRe5Property = RegisterProperty<string>(c => c.NcRe5);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe5
        {
            get { return GetProperty(NcRe5Property); }
            set { SetProperty(NcRe5Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe6Property = RegisterProperty<string>(c => c.NcRe6);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe6
        {
            get { return GetProperty(NcRe6Property); }
            set { SetProperty(NcRe6Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe7Property = RegisterProperty<string>(c => c.NcRe7);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe7
        {
            get { return GetProperty(NcRe7Property); }
            set { SetProperty(NcRe7Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe8Property = RegisterProperty<string>(c => c.NcRe8);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe8
        {
            get { return GetProperty(NcRe8Property); }
            set { SetProperty(NcRe8Property, value); }
        }


        public static readonly PropertyInfo<string> NcRe9Property = RegisterProperty<string>(c => c.NcRe9);
        [CellInfo("!", ControlType = CtrlType.Hidden)]
        public string NcRe9
        {
            get { return GetProperty(NcRe9Property); }
            set { SetProperty(NcRe9Property, value); }
        }

        /// <summary>
        /// EvDesc1 through EvDesc5 have no CellInfo attribute. They are free text whose captions
        /// come from the event type's NameEvDescN.
        /// </summary>
        public static readonly PropertyInfo<string> EvDesc1Property = RegisterProperty<string>(c => c.EvDesc1);
        public string EvDesc1
        {
            get { return GetProperty(EvDesc1Property); }
            set { SetProperty(EvDesc1Property, value); }
        }


        public static readonly PropertyInfo<string> EvDesc2Property = RegisterProperty<string>(c => c.EvDesc2);
        public string EvDesc2
        {
            get { return GetProperty(EvDesc2Property); }
            set { SetProperty(EvDesc2Property, value); }
        }


        public static readonly PropertyInfo<string> EvDesc3Property = RegisterProperty<string>(c => c.EvDesc3);
        public string EvDesc3
        {
            get { return GetProperty(EvDesc3Property); }
            set { SetProperty(EvDesc3Property, value); }
        }


        public static readonly PropertyInfo<string> EvDesc4Property = RegisterProperty<string>(c => c.EvDesc4);
        public string EvDesc4
        {
            get { return GetProperty(EvDesc4Property); }
            set { SetProperty(EvDesc4Property, value); }
        }


        public static readonly PropertyInfo<string> EvDesc5Property = RegisterProperty<string>(c => c.EvDesc5);
        public string EvDesc5
        {
            get { return GetProperty(EvDesc5Property); }
            set { SetProperty(EvDesc5Property, value); }
        }

        /// <summary>
        /// Locked and LockedBy can only be set inside this class, through LoadProperty. They are
        /// loaded from the row and sent back unchanged on every save.
        /// </summary>
        public static readonly PropertyInfo<string> LockedProperty = RegisterProperty<string>(c => c.Locked);
        [CellInfo(GroupName = "System")]
        public string Locked
        {
            get { return GetProperty(LockedProperty); }
            private set { LoadProperty(LockedProperty, value); }
        }



        public static readonly PropertyInfo<string> LockedByProperty = RegisterProperty<string>(c => c.LockedBy);
        [CellInfo(GroupName = "System")]
        public string LockedBy
        {
            get { return GetProperty(LockedByProperty); }
            private set { LoadProperty(LockedByProperty, value); }
        }


        /// <summary>
        /// Defaults to an empty SmartDate. The value held here is only what was fetched, because
        /// AddInsertParameters always sends today's date and the current user code instead of
        /// Updated and UpdatedBy.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, defaultValue: new SmartDate());
        [CellInfo(GroupName = "System")]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { SetPropertyConvert(UpdatedProperty, value); }
        }


        /// <summary>
        /// The private setter is only reached from DataPortal_Create. After a save the database
        /// value comes from Ctx.UserInfo.CurrentUserCode, not from this property.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(GroupName = "System")]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { SetProperty(UpdatedByProperty, value); }
        }

        #endregion

        #region Obsoleted and Virtuals

        /// <summary>
        /// Identifies the object by its line number alone, matching Criteria.ToString.
        /// </summary>
        public override string ToString()
        {
            return LineNo.ToString();
        }
        /// <summary>
        /// Returns a property name as a string, so renaming PropertyId requires changing this
        /// literal as well.
        /// </summary>
        protected override string DocLinkField()
        {
            return "PropertyId";
        }

        #endregion

        #region Factory Methods

        /* https://docs.microsoft.com/en-us/archive/msdn-magazine/2016/may/asynchronous-programming-async-factory-methods-for-csla-net-business-objects */
        public static async Task<PEV> NewPEVAsync(string pLineNo)
        {
            // DB comes from GetDTB(), and the Create handler is RunLocal, so no database call is
            // made here. The line number passed in is kept only until the first save, when
            // GetLineNo replaces it.
            return await DataPortal.CreateAsync<PEV>(new Criteria
            { DB = GetDTB(), LineNo = pLineNo });
        }

        public static async Task<PEV> GetPEVAsync(string pLineNo)
        {
            // If no row matches, ExecuteFetch reads nothing, so the returned object keeps its
            // initial values rather than raising an error.
            return await DataPortal.FetchAsync<PEV>(new Criteria
            { DB = GetDTB(), LineNo = pLineNo });
        }

        public static async Task<string> DeletePEVAsync(string pLineNo)
        {
            // Deletes by DB and line number. pLineNo is echoed back so the caller can tell which
            // record was removed.
            await DataPortal.DeleteAsync<PEV>(new Criteria
            { DB = GetDTB(), LineNo = pLineNo });
            return pLineNo;
        }

        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // Anything that parses to zero or less returns false without touching the database,
            // since inserted line numbers start at 1.
            int l = pLineNo.ToInteger();
            if (l <= 0) return false;

            // Counts rows for the master entity code of the PEV type and this line number. Any
            // count above zero means the record exists.
            return await SQLCommander.GetScalarIntegerAsync(
                $"SELECT COUNT(*) FROM pbs_REM_EVENT WHERE DTB='{Ctx.EntityInfo.GetMasterEntityCode(typeof(PEV))}' AND LINE_NO = {l}"
                ) > 0;
        }


        /// <summary>
        /// Save entry point used through IEditable. It returns the object produced by the data
        /// portal, and callers must continue with that returned instance, not the original.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // The dirty check runs before the savable check, so an unchanged object reports
            // NotDirty even if it would also fail validation.
            if (!IsDirty) JALRATO.Helper.Exceptions.ExceptionThower.WarningAndStop(ResStrConst.NotDirty(this));
            if (!IsSavable) JALRATO.Helper.Exceptions.ExceptionThower.WarningAndStop(ResStrConst.NotSavable(this));

            // CSLA will not save a root object with an open edit level, so pending BeginEdit calls
            // are committed first.
            ApplyEdit();
            // New objects go to DataPortal_Insert and existing ones to DataPortal_Update.
            var x = await SaveAsync();
            // Cached PEVInfoList data is dropped after each single save so lists re-read the
            // table. In batch saving mode this is left to whoever runs the batch.
            if (!Ctx.IsBatchSavingMode) PEVInfoList.InvalidateCache();
            return x;
        }

        /// <summary>
        /// Produces an unsaved copy under the current entity. The line number given here is
        /// replaced by GetLineNo when the copy is inserted.
        /// </summary>
        public Task<PEV> CopyBOAsync(string pLineNo)
        {
            // Clone() is a deep copy, so edits to the copy do not touch the source object.
            var x = Clone();
            x.DTB = GetDTB();
            x.LineNo = pLineNo.ToInteger();
            // Without MarkNew the copy would still look like an existing row and would be saved
            // through DataPortal_Update.
            x.MarkNew();
            // Rules are re-run so the copy's validity reflects its own values, including the new
            // DTB and line number.
            x.BusinessRules.CheckRules();
            x.ApplyEdit();
            // All the work is synchronous, so the copy is wrapped in an already completed task.
            return Task.FromResult(x);
        }


        #endregion

        #region Data Access

        // prm:pbs_bo_sa_pev_create
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Inside BypassPropertyChecks the setters skip authorization and rule checks while the
            // blank values are loaded.
            using (BypassPropertyChecks)
            {
                // Runs first, so every assignment below overrides whatever SetDefaultValues put
                // into these fields.
                SetDefaultValues();

                // The key comes from the criteria. DTB goes through SetEntity, and LineNo is the
                // parsed criteria text.
                DTB = criteria.DB;
                LineNo = criteria.LineNo.ToInteger();
                EventType = string.Empty;
                // An empty string converts to an empty SmartDate, and the same applies to
                // EvDate1–EvDate5 and Updated below.
                EventDate = string.Empty;
                ClientId = string.Empty;
                PropertyId = string.Empty;
                ContractId = string.Empty;
                Location = string.Empty;
                AssetCode = string.Empty;
                AccntCode = string.Empty;
                Descriptn = string.Empty;
                Notes = string.Empty;
                // An empty string converts to an empty SmartFloat for each value slot.
                EvValue0 = string.Empty;
                EvValue1 = string.Empty;
                EvValue3 = string.Empty;
                EvValue2 = string.Empty;
                EvValue4 = string.Empty;
                EvValue5 = string.Empty;
                EvValue6 = string.Empty;
                EvValue7 = string.Empty;
                EvValue8 = string.Empty;
                EvValue9 = string.Empty;
                EvDate1 = string.Empty;
                EvDate2 = string.Empty;
                EvDate3 = string.Empty;
                EvDate4 = string.Empty;
                EvDate5 = string.Empty;
                NcRe0 = string.Empty;
                NcRe1 = string.Empty;
                NcRe2 = string.Empty;
                NcRe3 = string.Empty;
                NcRe4 = string.Empty;
                NcRe5 = string.Empty;
                NcRe6 = string.Empty;
                NcRe7 = string.Empty;
                NcRe8 = string.Empty;
                NcRe9 = string.Empty;
                EvDesc1 = string.Empty;
                EvDesc2 = string.Empty;
                EvDesc3 = string.Empty;
                EvDesc4 = string.Empty;
                EvDesc5 = string.Empty;
                Locked = string.Empty;
                LockedBy = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            // Runs after the bypass block ends, so the Required rules on EventType, EventDate and
            // Descriptn see the blank values and the broken rules are recorded.
            BusinessRules.CheckRules();
        }

        // prm:pbs_bo_sa_pev_read
        private void DataPortal_Fetch(Criteria criteria)
        {
            // Must be set before ExecuteFetch, because the @DTB parameter reads this property
            // rather than the criteria.
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Parameterised lookup by entity and line number. At most one row is expected.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_REM_EVENT WHERE DTB=@DTB AND LINE_NO = @LINE_NO");
                cm.Parameters.AddWithValue("@DTB", DTB);
                cm.Parameters.AddWithValue("@LINE_NO", criteria.LineNo.ToInteger());
                using (var dr = new Csla.Data.SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. With no row, FetchObject is never called and no
                    // exception is raised.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// The CSLA SafeDataReader returns an empty string or zero for database nulls, so TrimEnd
        /// never sees null. String columns lose trailing spaces, and integer date columns are
        /// converted into SmartDate values.
        /// </summary>
        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                // LoadProperty is used throughout, so a freshly fetched object is neither dirty
                // nor rule-checked field by field.
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(EventTypeProperty, dr.GetString("EVENT_TYPE").TrimEnd());
                LoadPropertyConvert(EventDateProperty, dr.GetInt32("EVENT_DATE"));
                LoadProperty(ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
                LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                LoadProperty(ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
                LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                LoadProperty(AssetCodeProperty, dr.GetString("ASSET_CODE").TrimEnd());
                LoadProperty(AccntCodeProperty, dr.GetString("ACCNT_CODE").TrimEnd());
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadPropertyConvert(EvValue0Property, dr.GetDecimal("EV_VALUE0"));
                LoadPropertyConvert(EvValue1Property, dr.GetDecimal("EV_VALUE1"));
                LoadPropertyConvert(EvValue3Property, dr.GetDecimal("EV_VALUE3"));
                LoadPropertyConvert(EvValue2Property, dr.GetDecimal("EV_VALUE2"));
                LoadPropertyConvert(EvValue4Property, dr.GetDecimal("EV_VALUE4"));
                LoadPropertyConvert(EvValue5Property, dr.GetDecimal("EV_VALUE5"));
                LoadPropertyConvert(EvValue6Property, dr.GetDecimal("EV_VALUE6"));
                LoadPropertyConvert(EvValue7Property, dr.GetDecimal("EV_VALUE7"));
                LoadPropertyConvert(EvValue8Property, dr.GetDecimal("EV_VALUE8"));
                LoadPropertyConvert(EvValue9Property, dr.GetDecimal("EV_VALUE9"));
                LoadPropertyConvert(EvDate1Property, dr.GetInt32("EV_DATE1"));
                LoadPropertyConvert(EvDate2Property, dr.GetInt32("EV_DATE2"));
                LoadPropertyConvert(EvDate3Property, dr.GetInt32("EV_DATE3"));
                LoadPropertyConvert(EvDate4Property, dr.GetInt32("EV_DATE4"));
                LoadPropertyConvert(EvDate5Property, dr.GetInt32("EV_DATE5"));
                LoadProperty(NcRe0Property, dr.GetString("NC_RE0").TrimEnd());
                LoadProperty(NcRe1Property, dr.GetString("NC_RE1").TrimEnd());
                LoadProperty(NcRe2Property, dr.GetString("NC_RE2").TrimEnd());
                LoadProperty(NcRe3Property, dr.GetString("NC_RE3").TrimEnd());
                LoadProperty(NcRe4Property, dr.GetString("NC_RE4").TrimEnd());
                LoadProperty(NcRe5Property, dr.GetString("NC_RE5").TrimEnd());
                LoadProperty(NcRe6Property, dr.GetString("NC_RE6").TrimEnd());
                LoadProperty(NcRe7Property, dr.GetString("NC_RE7").TrimEnd());
                LoadProperty(NcRe8Property, dr.GetString("NC_RE8").TrimEnd());
                LoadProperty(NcRe9Property, dr.GetString("NC_RE9").TrimEnd());
                LoadProperty(EvDesc1Property, dr.GetString("EV_DESC1").TrimEnd());
                LoadProperty(EvDesc2Property, dr.GetString("EV_DESC2").TrimEnd());
                LoadProperty(EvDesc3Property, dr.GetString("EV_DESC3").TrimEnd());
                LoadProperty(EvDesc4Property, dr.GetString("EV_DESC4").TrimEnd());
                LoadProperty(EvDesc5Property, dr.GetString("EV_DESC5").TrimEnd());
                LoadProperty(LockedProperty, dr.GetString("LOCKED").TrimEnd());
                LoadProperty(LockedByProperty, dr.GetString("LOCKED_BY").TrimEnd());
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        // prm:pbs_bo_sa_pev_insert
        protected override void DataPortal_Insert()
        {
            // The line number is read and the row written inside one serializable transaction, so
            // both commit together. If either step throws, Commit is skipped and disposing the
            // transaction rolls it back.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var tran = cn.BeginTransaction(IsolationLevel.Serializable))
                {
                    // Must run before ExecuteInsert, because AddInsertParameters sends the LineNo
                    // that this call sets.
                    GetLineNo(cn, tran);
                    ExecuteInsert(cn, tran);
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Assigns the next line number for the current DTB: the highest existing LINE_NO plus one.
        /// For example, rows 1, 2 and 7 give 8, so gaps are never reused.
        /// </summary>
        private void GetLineNo(IDbConnection cn, IDbTransaction pTran)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.Transaction = pTran;
                // FOR UPDATE, run on the serializable transaction, holds the rows read by MAX
                // until the insert commits.
                cm.CommandText = "SELECT MAX(LINE_NO) FROM pbs_REM_EVENT WHERE DTB=@DTB FOR UPDATE";
                cm.Parameters.AddWithValue("@DTB", DTB);
                // MAX over no rows yields NULL. DNz("0") turns that into 0, so the first event of
                // an entity gets line number 1.
                int q = cm.ExecuteScalar().DNz("0").ToInteger();
                LineNo = q + 1;
            }
        }

        /// <summary>
        /// Shared by insert and update. DataPortal_Update calls it without a transaction, so pTran
        /// is then null.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn, IDbTransaction pTran = null)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The command is created as Text, and SetDBCommand switches it to the stored
                // procedure. Both insert and update therefore go through the same procedure.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_PEV_InsertUpdate");
                // The transaction is attached after SetDBCommand and before execution, so the
                // insert runs inside the transaction that GetLineNo used.
                cm.Transaction = pTran;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every parameter name matches a column read in FetchObject. Adding a field means adding
        /// it to FetchObject, DataPortal_Create and this list together.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@DTB", DTB);
            // ReadProperty and ReadPropertyConvert read the field values without authorization
            // checks.
            cm.Parameters.AddWithValue("@LINE_NO", ReadProperty(LineNoProperty));
            cm.Parameters.AddWithValue("@EVENT_TYPE", ReadProperty(EventTypeProperty));
            // ReadPropertyConvert turns the SmartDate back into the form stored in the integer
            // EVENT_DATE column, which FetchObject converts back again.
            cm.Parameters.AddWithValue("@EVENT_DATE", ReadPropertyConvert(EventDateProperty));
            cm.Parameters.AddWithValue("@CLIENT_ID", ReadProperty(ClientIdProperty));
            cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@CONTRACT_ID", ReadProperty(ContractIdProperty));
            cm.Parameters.AddWithValue("@LOCATION", ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@ASSET_CODE", ReadProperty(AssetCodeProperty));
            cm.Parameters.AddWithValue("@ACCNT_CODE", ReadProperty(AccntCodeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@EV_VALUE0", ReadPropertyConvert(EvValue0Property));
            cm.Parameters.AddWithValue("@EV_VALUE1", ReadPropertyConvert(EvValue1Property));
            cm.Parameters.AddWithValue("@EV_VALUE3", ReadPropertyConvert(EvValue3Property));
            cm.Parameters.AddWithValue("@EV_VALUE2", ReadPropertyConvert(EvValue2Property));
            cm.Parameters.AddWithValue("@EV_VALUE4", ReadPropertyConvert(EvValue4Property));
            cm.Parameters.AddWithValue("@EV_VALUE5", ReadPropertyConvert(EvValue5Property));
            cm.Parameters.AddWithValue("@EV_VALUE6", ReadPropertyConvert(EvValue6Property));
            cm.Parameters.AddWithValue("@EV_VALUE7", ReadPropertyConvert(EvValue7Property));
            cm.Parameters.AddWithValue("@EV_VALUE8", ReadPropertyConvert(EvValue8Property));
            cm.Parameters.AddWithValue("@EV_VALUE9", ReadPropertyConvert(EvValue9Property));
            cm.Parameters.AddWithValue("@EV_DATE1", ReadPropertyConvert(EvDate1Property));
            cm.Parameters.AddWithValue("@EV_DATE2", ReadPropertyConvert(EvDate2Property));
            cm.Parameters.AddWithValue("@EV_DATE3", ReadPropertyConvert(EvDate3Property));
            cm.Parameters.AddWithValue("@EV_DATE4", ReadPropertyConvert(EvDate4Property));
            cm.Parameters.AddWithValue("@EV_DATE5", ReadPropertyConvert(EvDate5Property));
            cm.Parameters.AddWithValue("@NC_RE0", ReadProperty(NcRe0Property));
            cm.Parameters.AddWithValue("@NC_RE1", ReadProperty(NcRe1Property));
            cm.Parameters.AddWithValue("@NC_RE2", ReadProperty(NcRe2Property));
            cm.Parameters.AddWithValue("@NC_RE3", ReadProperty(NcRe3Property));
            cm.Parameters.AddWithValue("@NC_RE4", ReadProperty(NcRe4Property));
            cm.Parameters.AddWithValue("@NC_RE5", ReadProperty(NcRe5Property));
            cm.Parameters.AddWithValue("@NC_RE6", ReadProperty(NcRe6Property));
            cm.Parameters.AddWithValue("@NC_RE7", ReadProperty(NcRe7Property));
            cm.Parameters.AddWithValue("@NC_RE8", ReadProperty(NcRe8Property));
            cm.Parameters.AddWithValue("@NC_RE9", ReadProperty(NcRe9Property));
            cm.Parameters.AddWithValue("@EV_DESC1", ReadProperty(EvDesc1Property));
            cm.Parameters.AddWithValue("@EV_DESC2", ReadProperty(EvDesc2Property));
            cm.Parameters.AddWithValue("@EV_DESC3", ReadProperty(EvDesc3Property));
            cm.Parameters.AddWithValue("@EV_DESC4", ReadProperty(EvDesc4Property));
            cm.Parameters.AddWithValue("@EV_DESC5", ReadProperty(EvDesc5Property));
            // The lock fields are passed through exactly as fetched, because nothing in this class
            // changes them.
            cm.Parameters.AddWithValue("@LOCKED", ReadProperty(LockedProperty));
            cm.Parameters.AddWithValue("@LOCKED_BY", ReadProperty(LockedByProperty));
            // The audit fields are stamped here on every insert and update from today's date and
            // the signed-in user. The Updated and UpdatedBy property values are ignored.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        // prm:pbs_bo_sa_pev_update
        protected override void DataPortal_Update()
        {
            // Updates reuse the insert procedure with the existing LineNo. No new number is drawn
            // and no transaction is opened.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        // prm:pbs_bo_sa_pev_delelte
        private void DataPortal_Delete(Criteria criteria)
        {
            // The key comes from the criteria's DB and line number, not from an object instance.
            // Deleting a row that does not exist affects nothing and raises no error.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_REM_EVENT WHERE DTB =@DTB AND LINE_NO = @LINE_NO";
                    cm.Parameters.AddWithValue("@DTB", criteria.DB);
                    cm.Parameters.AddWithValue("@LINE_NO", criteria.LineNo.ToInteger());
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Required Data Type Interfaces -------------------------------

        // Confirmation dialog to confirm the event and ask event subform
        async Task<string> IRequireDataType.AskForDataTypeAsync(string pType)
        {
            // A pType that is a known event type resolves straight to its subform. Nz falls back
            // to pType itself when the subform is empty.
            EVTInfo et = EVTInfoList.GetEVTInfo(pType);
            if (et != null) return et.GetSubForm().Nz(pType);

            IList l;
            // the info list, RED.CreateNewEventUrl
            string url = RED.GetRED().CreateNewEventUrl.DecorateWithDictionary();

            if (!string.IsNullOrEmpty(url))
                l = await BOFactory.GetInfoListAsync(url) as IList;
            else
                l = EVTInfoList.GetInfoList(null);

            string SelectDT = string.Empty;

            // With no event types defined, the user is told to create one. SelectDT stays empty,
            // so pType is returned unchanged.
            if (l.Count() == 0)
            {
                await ConfirmService.ConfirmAsync(Voca.Translate("Please define at least one event type with function pbs.BO.RE.EVT"));
            }
            else if (l.Count() == 1)
            {
                // With exactly one candidate the choice is taken without asking the user.
                foreach (var it in l) { SelectDT = it.ToString(); break; }
            }
            else
            {
                // With several candidates the user picks one. An empty result from the selector
                // also leads to pType being returned.
                SelectDT = await ValueSelector.SelectAsync(l, ResStrConst.SelectItemText("Event Type"));
            }

            // A chosen type is resolved to its subform, falling back to the type code itself when
            // it has none.
            if (!string.IsNullOrEmpty(SelectDT))
                return EVTInfoList.GetEVTInfo(SelectDT).GetSubForm().Nz(SelectDT);
            else
                return pType;
        }
        /// <summary>
        /// Must match the EventType property name, because it names the field that carries the data
        /// type.
        /// </summary>
        string IRequireDataType.DataTypeFieldName()
        {
            return "EventType";
        }
        /// <summary>
        /// The subform is derived from the current EventType, falling back to the EventType text
        /// when no subform is set.
        /// </summary>
        string IRequireDataType.GetSubform()
        {
            return EVTInfoList.GetEVTInfo(EventType, true).GetSubForm().Nz(EventType);
        }

        #endregion

        #region Dynamic Captions and Dynamic ToolTips of Properties

        /// <summary>
        /// Gives a field caption that depends on the record's event type. It returns an empty
        /// string when EventType is empty, when the type is not found in EVTInfoList, or when the
        /// key is not handled.
        /// </summary>
        public string GetCaption(string key)
        {
            if (!string.IsNullOrEmpty(EventType))
            {
                EVTInfo et = EVTInfoList.GetEVTInfo(EventType);
                if (et is not null)
                {
                    switch (key)
                    {
                        // Value, date and description slots take their labels straight from the
                        // event type, even when a label is empty.
                        case "EvValue0": return et.NameEvValue0;
                        case "EvValue1": return et.NameEvValue1;
                        case "EvValue2": return et.NameEvValue2;
                        case "EvValue3": return et.NameEvValue3;
                        case "EvValue4": return et.NameEvValue4;
                        case "EvValue5": return et.NameEvValue5;
                        case "EvValue6": return et.NameEvValue6;
                        case "EvValue7": return et.NameEvValue7;
                        case "EvValue8": return et.NameEvValue8;
                        case "EvValue9": return et.NameEvValue9;
                        case "EvDate1": return et.NameEvDate1;
                        case "EvDate2": return et.NameEvDate2;
                        case "EvDate3": return et.NameEvDate3;
                        case "EvDate4": return et.NameEvDate4;
                        case "EvDate5": return et.NameEvDate5;
                        case "EvDesc1": return et.NameEvDesc1;
                        case "EvDesc2": return et.NameEvDesc2;
                        case "EvDesc3": return et.NameEvDesc3;
                        case "EvDesc4": return et.NameEvDesc4;
                        case "EvDesc5": return et.NameEvDesc5;

                        // if it is a category use it as caption, otherwise, decorate with voca.translate
                        // categories are always stard with ! do identify if the property is category or not
                        case "NcRe0":
                            // The checks run in a fixed order. "!" is returned as is. A category
                            // code gives the category description. A letter-plus-digit code also
                            // found in NDInfoList gives its description. A code starting with
                            // JALRATO. or pbs. gives Voca.Translate of its Leaf(). Any other code
                            // is returned raw. A code found in both lists therefore uses the
                            // category description.
                            if (!string.IsNullOrEmpty(et.EvAnalysis0))
                            {
                                if (et.EvAnalysis0 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis0))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis0).Descriptn;
                                else if (et.EvAnalysis0.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis0))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis0).Description;
                                else if (et.EvAnalysis0.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis0.Leaf());
                                else
                                    return et.EvAnalysis0;
                            }
                            // An empty analysis code breaks out of the switch and ends at the
                            // final return of an empty caption.
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis1.
                        case "NcRe1":
                            if (!string.IsNullOrEmpty(et.EvAnalysis1))
                            {
                                if (et.EvAnalysis1 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis1))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis1).Descriptn;
                                else if (et.EvAnalysis1.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis1))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis1).Description;
                                else if (et.EvAnalysis1.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis1.Leaf());
                                else
                                    return et.EvAnalysis1;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis2.
                        case "NcRe2":
                            if (!string.IsNullOrEmpty(et.EvAnalysis2))
                            {
                                if (et.EvAnalysis2 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis2))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis2).Descriptn;
                                else if (et.EvAnalysis2.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis2))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis2).Description;
                                else if (et.EvAnalysis2.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis2.Leaf());
                                else
                                    return et.EvAnalysis2;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis3.
                        case "NcRe3":
                            if (!string.IsNullOrEmpty(et.EvAnalysis3))
                            {
                                if (et.EvAnalysis3 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis3))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis3).Descriptn;
                                else if (et.EvAnalysis3.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis3))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis3).Description;
                                else if (et.EvAnalysis3.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis3.Leaf());
                                else
                                    return et.EvAnalysis3;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis4.
                        case "NcRe4":
                            if (!string.IsNullOrEmpty(et.EvAnalysis4))
                            {
                                if (et.EvAnalysis4 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis4))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis4).Descriptn;
                                else if (et.EvAnalysis4.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis4))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis4).Description;
                                else if (et.EvAnalysis4.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis4.Leaf());
                                else
                                    return et.EvAnalysis4;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis5.
                        case "NcRe5":
                            if (!string.IsNullOrEmpty(et.EvAnalysis5))
                            {
                                if (et.EvAnalysis5 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis5))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis5).Descriptn;
                                else if (et.EvAnalysis5.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis5))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis5).Description;
                                else if (et.EvAnalysis5.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis5.Leaf());
                                else
                                    return et.EvAnalysis5;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis6.
                        case "NcRe6":
                            if (!string.IsNullOrEmpty(et.EvAnalysis6))
                            {
                                if (et.EvAnalysis6 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis6))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis6).Descriptn;
                                else if (et.EvAnalysis6.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis6))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis6).Description;
                                else if (et.EvAnalysis6.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis6.Leaf());
                                else
                                    return et.EvAnalysis6;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis7.
                        case "NcRe7":
                            if (!string.IsNullOrEmpty(et.EvAnalysis7))
                            {
                                if (et.EvAnalysis7 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis7))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis7).Descriptn;
                                else if (et.EvAnalysis7.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis7))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis7).Description;
                                else if (et.EvAnalysis7.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis7.Leaf());
                                else
                                    return et.EvAnalysis7;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis8.
                        case "NcRe8":
                            if (!string.IsNullOrEmpty(et.EvAnalysis8))
                            {
                                if (et.EvAnalysis8 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis8))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis8).Descriptn;
                                else if (et.EvAnalysis8.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis8))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis8).Description;
                                else if (et.EvAnalysis8.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis8.Leaf());
                                else
                                    return et.EvAnalysis8;
                            }
                            break;
                        // Same lookup chain as NcRe0, applied to EvAnalysis9.
                        case "NcRe9":
                            if (!string.IsNullOrEmpty(et.EvAnalysis9))
                            {
                                if (et.EvAnalysis9 == "!") return "!";
                                if (CATEGORYInfoList.ContainsCode(et.EvAnalysis9))
                                    return CATEGORYInfoList.GetCATEGORYInfo(et.EvAnalysis9).Descriptn;
                                else if (et.EvAnalysis9.MatchesRegExp("^[A-Z][0-9]$", true)
                                     && NDInfoList.ContainsCode(et.EvAnalysis9))
                                    return NDInfoList.GetNDInfo(et.EvAnalysis9).Description;
                                else if (et.EvAnalysis9.MatchesRegExp(@"^JALRATO\.|^pbs\.", true))
                                    return Voca.Translate(et.EvAnalysis9.Leaf());
                                else
                                    return et.EvAnalysis9;
                            }
                            break;
                        // Any property not listed above, such as Notes or ClientId, gets no
                        // dynamic caption.
                        default:
                            return string.Empty;
                    }

                }
            }
            // Reached when EventType is empty, when the event type is unknown, or when an analysis
            // slot's code is empty.
            return "";
        }

        /// <summary>
        /// No dynamic tooltips are supplied. Every key yields an empty string.
        /// </summary>
        public string GetToolTips(string key)
        {
            return string.Empty;

        }

        /// <summary>
        /// No property is ever highlighted.
        /// </summary>
        public bool HighLight(string key)
        {
            return false;
        }
        #endregion

    }
}
