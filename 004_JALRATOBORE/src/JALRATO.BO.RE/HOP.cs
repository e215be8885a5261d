/*
 * Edits a handover profile as a CSLA business object that is stored as a single row of pbs_RFMSC.
 * The row is keyed by entity (DTB), table tag "HOP" and trimmed Code, and all other fields sit in
 * one XML payload. The static factories go through DataPortal to the private Create, Fetch and
 * Delete handlers. SaveBOAsync validates the object, then saves it through Insert, which is also
 * used for updates, and invalidates the profile list cache. Check items are a child list that is
 * serialized inside the same XML. A "Reset" script renumbers them.
 */
using Csla;
using Csla.Core;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.SmartData;
using JALRATO.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace JALRATO.BO.RE {
    [Serializable()]
    [LanletecCommand(Desc = "HandOver Profile")]
    [DB(TableName = "pbs_RFMSC/HOP")]
    public class HOP : EBO<HOP>, IEditable, ISupportScripts {

        #region Constant

        public const string APICommand = "pbs_bo_re_hop";
        public const string PBS_TB = "HOP";
        /// <summary>
        /// DTB is the entity code that the fetch, insert and delete commands use as the row's
        /// PBS_DB part of the key.
        /// </summary>
        private string DTB { get { return base.EntityCode; } set { SetEntity(value); } }

        #endregion

        /// <summary>
        /// The trimmed Code is also the KEY_FIELDS value written on insert, matching
        /// Criteria.ToString used by fetch and delete.
        /// </summary>
        public override string ToString() {
            return this.Code.TrimEnd();
        }

        #region Business Logic: NEW, FETCH

        public static async Task<HOP> NewHOPAsync(string pCode) {
            return await DataPortal.CreateAsync<HOP>(new Criteria() { DB = GetDTB(), Code = pCode });
        }

        public static async Task<HOP> GetHOPAsync(string pCode) {
            return await DataPortal.FetchAsync<HOP>(new Criteria() { DB = GetDTB(), Code = pCode });
        }

        public static async Task<string> DeleteHOPAsync(string pCode) {
            await DataPortal.DeleteAsync<HOP>(new Criteria() { DB = GetDTB(), Code = pCode });
            // The code passed in is returned whether or not a row was removed.
            return pCode;
        }

        /// <summary>
        /// A null or empty code returns false without querying.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pCode) {

            if (string.IsNullOrEmpty(pCode)) {
                return false;
            }

            // Only cr.ToString(), the trimmed Code, enters the query, with single quotes doubled;
            // e.g. "O'NEIL " becomes 'O''NEIL'. The entity comes from the master entity code of
            // HOP.
            Criteria cr = new Criteria() { DB = GetDTB(), Code = pCode };
            return await SQLCommander.GetScalarIntegerAsync(@"SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB='" + Ctx.EntityInfo.GetMasterEntityCode(typeof(HOP)) + @"' AND PBS_TB = 'HOP' AND KEY_FIELDS='" + cr.ToString().Replace("'", "''") + "'", "") > 0;
        }

        #endregion

        #region Business Logif: Save

        /// <summary>
        /// Declared with `new`, so it runs only when called through a HOP reference. The checks run
        /// in order: dirty, savable, and for new records a duplicate-code test, each stopping with
        /// a business-rule error.
        /// </summary>
        public new async Task<IEditable> SaveBOAsync() {

            if (this.IsDirty == false) {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }

            if (this.IsSavable == false) {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }

            if (this.IsNew) {
                if (await ExistsAsync(this.Code)) {
                    ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
                }
            }

            // ApplyEdit commits pending edit levels before the save.
            base.ApplyEdit();
            var theRet = await base.SaveAsync();
            //reset all cache
            if (Ctx.IsBatchSavingMode == false) {
                HOPInfoList.InvalidateCache();
            }
            return theRet;
        }

        #endregion

        #region Business Logic: Copy, Rename

        /// <summary>
        /// The copy is not saved here: it is a new object with code pCode that the caller must save
        /// with SaveBOAsync.
        /// </summary>
        public async Task<HOP> CopyBOAsync(string pCode) {

            //check if the s/c is exists?
            if (await ExistsAsync(pCode)) {
                ExceptionThower.BusinessRuleStop(String.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));
            }

            // The clone gets the current entity, and MarkNew makes its save insert a row rather
            // than update the source's row.
            HOP theCopy = base.Clone();
            theCopy.DTB = GetDTB();
            theCopy.Code = pCode;

            theCopy.MarkNew();
            theCopy.BusinessRules.CheckRules();
            theCopy.ApplyEdit();

            //ret.
            return theCopy;
        }
        #endregion

        #region Exposed Property

        /// <summary>
        /// Code has a private LoadProperty setter, so it bypasses rules and dirty tracking. It is
        /// set only by create, fetch and copy, and DataObjectField marks it as the key.
        /// </summary>
        public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
        [DataObjectField(true, false)]
        [CellInfo(GroupName = "Info")]
        public string Code {
            get { return GetProperty(CodeProperty); }
            private set { LoadProperty(CodeProperty, value); }
        }
        
        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
        [CellInfo(GroupName = "Info")]
        public string Description {
            get { return GetProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }
       

        public static readonly PropertyInfo<string> SequenceProperty = RegisterProperty<string>(c => c.Sequence);
        [CellInfo("JALRATO.BO.SEQ", GroupName = "Info", Tips = "Sequence number rule for HandOver Lists")]
        public string Sequence {
            get { return GetProperty(SequenceProperty); }
            set { SetProperty(SequenceProperty, value); }
        }

        public static readonly PropertyInfo<string> PersonInChargeFormulaProperty = RegisterProperty<string>(c => c.PersonInChargeFormula);
        [CellInfo("FormulaEditor?id=JALRATO.BO.RE.PRO", GroupName = "People", ControlType = CtrlType.memo, Tips = "Formula for determining who is represent company to handover the unit to client")]
        public string PersonInChargeFormula {
            get { return GetProperty(PersonInChargeFormulaProperty); }
            set { SetProperty(PersonInChargeFormulaProperty, value); }
        }

        public static readonly PropertyInfo<string> PurchaserFormulaProperty = RegisterProperty<string>(c => c.PurchaserFormula);
        [CellInfo("FormulaEditor?id=pbs.BO.RE.PRO", GroupName = "People", ControlType = CtrlType.memo,  Tips = "Formula for determining the purchaser, who will involve in handover")]
        public string PurchaserFormula {
            get { return GetProperty(PurchaserFormulaProperty); }
            set { SetProperty(PurchaserFormulaProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(ControlType = CtrlType.memo, GroupName = "Info")]
        public string Notes {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);
        [CellInfo("Suspend", GroupName = "Info")]
        public string Suspend {
            get { return GetProperty(SuspendProperty); }
            set { SetProperty(SuspendProperty, value); }
        }

        /// <summary>
        /// Stored as a SmartDuration but read and written as a string through conversion.
        /// </summary>
        public static readonly PropertyInfo<SmartDuration> DurationProperty = RegisterProperty<SmartDuration>(c => c.Duration);
        [CellInfo("Hour", GroupName = "Info", Tips = "How long it takes for the handover?")]
        public string Duration {
            get { return GetPropertyConvert<SmartDuration, String>(DurationProperty); }
            set { SetPropertyConvert<SmartDuration, String>(DurationProperty, value); }
        }

        /// <summary>
        /// The default is an empty SmartDate, and the getter returns its Text; DataPortal_Create
        /// sets it to an empty string.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, String.Empty, new SmartDate());
        [CellInfo(GroupName = "System", Hidden = true)]
        public string Updated {
            get {
                return GetProperty(UpdatedProperty).Text;
            }
            set { SetPropertyConvert<SmartDate, String>(UpdatedProperty, value); }
        }

        #endregion

        #region List: CheckItems
        /// <summary>
        /// Lazily loaded: the first read of CheckItems creates an empty list, so the getter never
        /// returns null.
        /// </summary>
        public static readonly PropertyInfo<ObservableBindingList<HOP.CheckItem>> CheckItemsProperty = RegisterProperty<ObservableBindingList<HOP.CheckItem>>(c => c.CheckItems, RelationshipTypes.LazyLoad);
        [TableRangeInfo("Details")]
        public ObservableBindingList<HOP.CheckItem> CheckItems {
            get {
                if (!FieldManager.FieldExists(CheckItemsProperty)) {
                    CheckItems = new ObservableBindingList<HOP.CheckItem>();
                }

                return GetProperty(CheckItemsProperty);
            }
            // LoadProperty avoids rule checks, and OnPropertyChanged still notifies bindings of
            // the new list.
            private set {
                LoadProperty(CheckItemsProperty, value);
                OnPropertyChanged(CheckItemsProperty);
            }
        }

        #region Sub Class
        [Serializable()]
        [LanletecCommand(Hide = true, Desc = "HandOver Preset Item Rule")]
        public class CheckItem : BusinessBase<CheckItem> {

            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            /// <summary>
            /// Held as an int and shown as three zero-padded digits, e.g. 7 becomes "007"; the
            /// setter parses the text with ToInteger.
            /// </summary>
            public string LineNo {
                get { return @"{0:000}".FormatWith(GetProperty(LineNoProperty)); }
                set { SetProperty(LineNoProperty, value.ToInteger()); }
            }

            public static readonly PropertyInfo<string> SortingProperty = RegisterProperty<string>(c => c.Sorting, @"");
            public string Sorting {
                get { return GetProperty(SortingProperty); }
                set { SetProperty(SortingProperty, value); }
            }

            public static readonly PropertyInfo<string> GroupProperty = RegisterProperty<string>(c => c.Group, @"");
            public string Group {
                get { return GetProperty(GroupProperty); }
                set { SetProperty(GroupProperty, value); }
            }

            public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description, @"");
            public string Description {
                get { return GetProperty(DescriptionProperty); }
                set { SetProperty(DescriptionProperty, value); }
            }

            public static readonly PropertyInfo<string> PersonInChargeProperty = RegisterProperty<string>(c => c.PersonInCharge, @"");
            [CellInfo("JALRATO.BO.HR.EMP", Tips = "Employee, responsible to check with customer")]
            public string PersonInCharge {
                get { return GetProperty(PersonInChargeProperty); }
                set { SetProperty(PersonInChargeProperty, value); }
            }

            public static readonly PropertyInfo<string> ContractorProperty = RegisterProperty<string>(c => c.Contractor, @"");
            [CellInfo("JALRATO.BO.RE.CTR", Tips = "Contractor, who is responsible for building the checking item")]
            public string Contractor {
                get { return GetProperty(ContractorProperty); }
                set { SetProperty(ContractorProperty, value); }
            }

            [Csla.RunLocal()]
            [Csla.Create()]
            void Create() {
                //nothing for now.
            }

            public override string ToString() {
                return this.LineNo.ToString();
            }

            internal void MarkAsOld() {
                base.MarkOld();
            }

            /// <summary>
            /// A null element gives null. Otherwise a new item takes its fields from the XML
            /// preset, and LineNo is then taken from the LineNo attribute.
            /// </summary>
            internal static CheckItem GetCheckItem(XElement ele) {

                if (ele == null) { return null; }

                CheckItem obj = DataPortal.Create<CheckItem>();
                obj.ApplyPresetFormXml(ele, true);
                obj.LineNo = ele.GetStringAttribute(@"LineNo");

                return obj;
            }
        }

        #endregion
        #endregion

        #region Business Rules

        [Browsable(false)]
        public override bool IsValid {
            get {
                return base.IsValid && CheckItems.IsValid();
            }
        }
        [Browsable(false)]
        public override bool IsDirty {
            get {
                return base.IsDirty || CheckItems.IsDirty();
            }
        }

        #endregion

        #region Criteria

        [Serializable()]
        private class Criteria : CRB<Criteria> {

            public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);
            public string Code {
                get { return ReadProperty(CodeProperty); }
                internal set { LoadProperty(CodeProperty, value); }
            }

            public override string ToString() {
                return Code.TrimEnd();
            }
        }

        #endregion

        #region Data Access

        [RunLocal()]
        [Create()]
        private void DataPortal_Create(Criteria criteria) {

            // Inside BypassPropertyChecks the defaults are set without firing rules, and the rules
            // are run once after the block.
            using (BypassPropertyChecks) {
                SetDefaultValues();

                this.DTB = criteria.DB;
                this.Code = criteria.Code;
                this.Description = string.Empty;
                this.Sequence = string.Empty;
                this.PersonInChargeFormula = string.Empty;
                this.PurchaserFormula = string.Empty;
                this.Notes = string.Empty;
                this.Suspend = string.Empty;
                this.Duration = string.Empty;
                this.Updated = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria) {
            // DTB is set before the fetch because ExecuteFetch builds its command from it.
            this.DTB = criteria.DB;
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true)) {
                this.ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria) {
            using (IDbCommand cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString())) {
                using (SafeDataReader r = new SafeDataReader(cm.ExecuteReader())) {
                    // When no row matches, the object keeps its unloaded state with no Code.
                    if (r.Read()) {
                        this.FetchObject(r);
                    }
                }
            }
        }

        /// <summary>
        /// Code comes from KEY_FIELDS, and the rest comes from PSM_DATA, which is decompressed and
        /// parsed as XML, with element names mapped through GuessFieldName.
        /// </summary>
        private void FetchObject(SafeDataReader dr) {

            using (this.BypassPropertyChecks) {
                this.LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
                string data = dr.GetString("PSM_DATA").TrimEnd();
                if (!string.IsNullOrEmpty(data)) {
                    try {
                        XElement root1 = XElement.Parse(Compressor.Decompress(data));

                        Description = root1.GetString(@"Description".GuessFieldName()).TrimEnd();
                        Sequence = root1.GetString(@"Sequence".GuessFieldName()).TrimEnd();
                        PersonInChargeFormula = root1.GetString(@"PersonInChargeFormula".GuessFieldName()).TrimEnd();
                        PurchaserFormula = root1.GetString(@"PurchaserFormula".GuessFieldName()).TrimEnd();
                        Notes = root1.GetString(@"Notes".GuessFieldName()).TrimEnd();
                        Suspend = root1.GetString(@"Suspend".GuessFieldName()).TrimEnd();
                        Duration = root1.GetString(@"Duration".GuessFieldName()).TrimEnd();
                        // Each CheckItems/bo element becomes a child marked old, so it is treated
                        // as an existing record rather than a new one.
                        foreach (var br in root1.Descendants("CheckItems").Descendants("bo")) { var item = CheckItem.GetCheckItem(br); item.MarkAsOld(); CheckItems.Add(item); }
                    }
                    catch (Exception) {
                        return;
                    }
                }
            } //end bypass
        }

        protected override void DataPortal_Insert() {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true)) {
                this.ExecuteInsert(cn);
            }
        }

        /// <summary>
        /// The same insert-or-update command serves both new and changed records.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn) {
            using (IDbCommand cm = cn.Get_pbs_RFMSC_InsertUpdateCommand()) {
                this.AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the XML element "d" with the names that FetchObject reads back, plus a CheckItems
        /// element holding one "bo" child per item. Duration is written through SafeTextValue
        /// rather than TrimEnd.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm) {

            var ele = new XElement("d");
            ele.AddWithValue(@"Code".GuessFieldName(), (string)ReadProperty(CodeProperty).TrimEnd());
            ele.AddWithValue(@"Description".GuessFieldName(), (string)ReadProperty(DescriptionProperty).TrimEnd());
            ele.AddWithValue(@"Sequence".GuessFieldName(), (string)ReadProperty(SequenceProperty).TrimEnd());
            ele.AddWithValue(@"PersonInChargeFormula".GuessFieldName(), (string)ReadProperty(PersonInChargeFormulaProperty).TrimEnd());
            ele.AddWithValue(@"PurchaserFormula".GuessFieldName(), (string)ReadProperty(PurchaserFormulaProperty).TrimEnd());
            ele.AddWithValue(@"Notes".GuessFieldName(), (string)ReadProperty(NotesProperty).TrimEnd());
            ele.AddWithValue(@"Suspend".GuessFieldName(), (string)ReadProperty(SuspendProperty).TrimEnd());
            ele.AddWithValue(@"Duration".GuessFieldName(), (string)ReadProperty(DurationProperty).SafeTextValue());
            ele.Add(new XElement("CheckItems", CheckItems.Select(i => i.ToXml("bo", false, true))));
            cm.AddRFMSCParameters(DTB, PBS_TB, ToString(), ele.ToString());
        }

        protected override void DataPortal_Update() {
            // Update goes through the same insert path, so a save of an existing record rewrites
            // its whole row.
            this.DataPortal_Insert();
        }

        private void DataPortal_Delete(Criteria criteria) {
            using (IDbConnection cn = ConnectionFactory.GetDBConnection(true)) {
                // The row is addressed by the criteria's DB, the HOP tag and the trimmed code.
                using (IDbCommand cm = cn.Get_RFMSC_DeleteCommand(criteria.DB, PBS_TB, criteria.ToString())) {
                    cm.ExecuteNonQuery();
                }
            }
        } 

        #endregion

        #region Script

        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary() {
            // Script names are matched case-insensitively, so "reset" finds the same task.
            Dictionary<string, UITasks> TheTaskDict = new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase);
            TheTaskDict.Add("Reset", Reset_Imp());

            return TheTaskDict;
        }

        /// <summary>
        /// Renumbers check items from 1 in order of Sorting, then LineNo. For example, items
        /// (A,005), (B,001) and (A,002) become 1 for A/002, 2 for A/005 and 3 for B/001. ToList
        /// fixes the order before any LineNo is changed.
        /// </summary>
        private Task Reset() {//sorting

            int x = 1;
            foreach (var itm in CheckItems.OrderBy(i => i.Sorting).ThenBy(i => i.LineNo).ToList()) {
                itm.LineNo = x.ToString();
                x++;
            }


            return Task.CompletedTask;
        }

        /// <summary>
        /// The task calls the Reset method by name as a custom action, with its button placed in
        /// the grid area.
        /// </summary>
        private UITasks Reset_Imp() {
            UITasks t = new UITasks(this);
            t.AddCallMethod(CRUDAction.Custom, @"Reset");
            t.ButtonLocation = ScriptButtonLocation.GridArea;
            return t;
        }
        #endregion
    }

}
