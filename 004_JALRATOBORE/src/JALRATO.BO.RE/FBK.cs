/*
 * Loads, creates, saves and deletes one feedback record, keyed by an integer line number, in a
 * table whose name is the "pbs_RE_FBK_" prefix plus the entity code held in DTB; its detail lines
 * live in a matching "pbs_RE_FBKD_" table. The static factory methods wrap the line number in a
 * Criteria, which also carries the master entity code, and pass it to the CSLA data portal, which
 * calls DataPortal_Create, DataPortal_Fetch or DataPortal_Delete. Saving goes through SaveBOAsync
 * to the base SaveAsync, which CSLA routes to DataPortal_Insert for new objects and
 * DataPortal_Update for existing ones. Dates are held as SmartDate, exposed to callers as text and
 * stored in the database as integers. IsValid and IsDirty include the Details child list, and
 * header and details are written on one shared connection, header first.
 */
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;

namespace JALRATO.BO.RE
{
    [Serializable]
    [LanletecCommand(Desc = "Feedback")]
    [DB(TableName = "pbs_RE_FBK_XXX")]
    public class FBK : EBO<FBK>, IEditable, IDocLink
    {
        public const string APICommand = "pbs_bo_re_fbk";

        #region Business Properties

        /// <summary>
        /// Entity code that every table and procedure name below is built from, so it must be set
        /// before any fetch, insert, update or delete runs. Create and CopyBOAsync take it from
        /// GetDTB(), and DataPortal_Create, DataPortal_Fetch and DataPortal_Delete take it from
        /// criteria.DB.
        /// </summary>
        internal string DTB
        {
            get { return EntityCode; }
            set { SetEntity(value); }
        }

        /// <summary>
        /// Key of the record, held as an int but exposed as text; for a new record the insert
        /// procedure's output parameter replaces it with the stored number.
        /// </summary>
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            // Converts the stored int to text on read, so the key is always seen as a string by
            // callers and by ToString.
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            // Private and loaded with LoadProperty, so only this class changes the key and no
            // rules run; text is turned into an int on the way in, e.g. "42" is stored as 42.
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }
        }

        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

        [CellInfo("pbs.BO.RE.PRJ", GroupName = "General Info")]
        public string ProjectCode
        {
            get { return GetProperty(ProjectCodeProperty); }
            set { SetProperty(ProjectCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);

        [CellInfo("pbs.BO.RE.PRO", GroupName = "Feedback From")]
        public string PropertyId
        {
            get { return GetProperty(PropertyIdProperty); }
            set { SetProperty(PropertyIdProperty, value); }
        }

        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);

        [CellInfo("pbs.BO.CRM.CUS", GroupName = "Feedback From")]
        public string CusCode
        {
            get { return GetProperty(CusCodeProperty); }
            set { SetProperty(CusCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> CusCodeProperty = RegisterProperty<string>(c => c.CusCode);

        [CellInfo("pbs.BO.RE.RESI", GroupName = "Feedback From")]
        public string ResidentId
        {
            get { return GetProperty(ResidentIdProperty); }
            set { SetProperty(ResidentIdProperty, value); }
        }

        public static readonly PropertyInfo<string> ResidentIdProperty = RegisterProperty<string>(c => c.ResidentId);

        [CellInfo(GroupName = "Feedback From")]
        public string Name
        {
            get { return GetProperty(NameProperty); }
            set { SetProperty(NameProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

        [CellInfo(GroupName = "Feedback Info")]
        public string Classify
        {
            get { return GetProperty(ClassifyProperty); }
            set { SetProperty(ClassifyProperty, value); }
        }

        public static readonly PropertyInfo<string> ClassifyProperty = RegisterProperty<string>(c => c.Classify);

        [CellInfo(GroupName = "Feedback Info")]
        public string FeedbackType
        {
            get { return GetProperty(FeedbackTypeProperty); }
            set { SetProperty(FeedbackTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> FeedbackTypeProperty = RegisterProperty<string>(c => c.FeedbackType);

        /// <summary>
        /// The only property carrying Rule(Required = true). Both create paths blank it and then
        /// call CheckRules, so whatever rule that attribute yields is evaluated against an empty
        /// value from the start.
        /// </summary>
        [CellInfo(GroupName = "Feedback Info", ControlType = CtrlType.MemoEdit)]
        [Rule(Required = true)]
        public string FeedbackContent
        {
            get { return GetProperty(FeedbackContentProperty); }
            set { SetProperty(FeedbackContentProperty, value); }
        }

        public static readonly PropertyInfo<string> FeedbackContentProperty = RegisterProperty<string>(c => c.FeedbackContent);

        /// <summary>
        /// Date held as SmartDate; the getter returns its Text and the setter converts the incoming
        /// string, and the create paths hand it an empty string. The other date properties below
        /// follow the same pattern.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Feedback Info")]
        public string FeedbackDate
        {
            // Reads the SmartDate's Text, so callers never see the underlying date value directly.
            get { return GetProperty(FeedbackDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(FeedbackDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> FeedbackDateProperty = RegisterProperty<SmartDate>(c => c.FeedbackDate);

        [CellInfo("Calendar", GroupName = "Feedback Info")]
        public string SubmitDate
        {
            get { return GetProperty(SubmitDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(SubmitDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> SubmitDateProperty = RegisterProperty<SmartDate>(c => c.SubmitDate);

        [CellInfo(GroupName = "Feedback Info")]
        public string Via
        {
            get { return GetProperty(ViaProperty); }
            set { SetProperty(ViaProperty, value); }
        }

        public static readonly PropertyInfo<string> ViaProperty = RegisterProperty<string>(c => c.Via);

        [CellInfo("Calendar", GroupName = "Solution Info")]
        public string ProcessDate
        {
            get { return GetProperty(ProcessDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(ProcessDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> ProcessDateProperty = RegisterProperty<SmartDate>(c => c.ProcessDate);

        [CellInfo(GroupName = "Solution Info")]
        public string Status
        {
            get { return GetProperty(StatusProperty); }
            set { SetProperty(StatusProperty, value); }
        }

        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);

        [CellInfo(GroupName = "Solution Info")]
        public string Solution
        {
            get { return GetProperty(SolutionProperty); }
            set { SetProperty(SolutionProperty, value); }
        }

        public static readonly PropertyInfo<string> SolutionProperty = RegisterProperty<string>(c => c.Solution);

        [CellInfo(GroupName = "Solution Info")]
        public string AssignTo
        {
            get { return GetProperty(AssignToProperty); }
            set { SetProperty(AssignToProperty, value); }
        }

        public static readonly PropertyInfo<string> AssignToProperty = RegisterProperty<string>(c => c.AssignTo);

        [CellInfo("Calendar", GroupName = "Solution Info")]
        public string DueDate
        {
            get { return GetProperty(DueDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(DueDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> DueDateProperty = RegisterProperty<SmartDate>(c => c.DueDate);

        [CellInfo("Calendar", GroupName = "Solution Info")]
        public string CompletionDate
        {
            get { return GetProperty(CompletionDateProperty).Text; }
            set { SetPropertyConvert<SmartDate, string>(CompletionDateProperty, value); }
        }

        public static readonly PropertyInfo<SmartDate> CompletionDateProperty = RegisterProperty<SmartDate>(c => c.CompletionDate);

        [CellInfo(ControlType = CtrlType.MemoEdit, GroupName = "Solution Info")]
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }
        }

        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

        #region Analysis Code

        /// <summary>
        /// The ten NcFb properties are plain text fields, each mapped one to one to a column NC_FB0
        /// through NC_FB9 in FetchObject and AddInsertParameters.
        /// </summary>
        [CellInfo(GroupName = "Analysis")]
        public string NcFb0
        {
            get { return GetProperty(NcFb0Property); }
            set { SetProperty(NcFb0Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb0Property = RegisterProperty<string>(c => c.NcFb0);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb1
        {
            get { return GetProperty(NcFb1Property); }
            set { SetProperty(NcFb1Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb1Property = RegisterProperty<string>(c => c.NcFb1);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb2
        {
            get { return GetProperty(NcFb2Property); }
            set { SetProperty(NcFb2Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb2Property = RegisterProperty<string>(c => c.NcFb2);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb3
        {
            get { return GetProperty(NcFb3Property); }
            set { SetProperty(NcFb3Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb3Property = RegisterProperty<string>(c => c.NcFb3);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb4
        {
            get { return GetProperty(NcFb4Property); }
            set { SetProperty(NcFb4Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb4Property = RegisterProperty<string>(c => c.NcFb4);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb5
        {
            get { return GetProperty(NcFb5Property); }
            set { SetProperty(NcFb5Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb5Property = RegisterProperty<string>(c => c.NcFb5);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb6
        {
            get { return GetProperty(NcFb6Property); }
            set { SetProperty(NcFb6Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb6Property = RegisterProperty<string>(c => c.NcFb6);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb7
        {
            get { return GetProperty(NcFb7Property); }
            set { SetProperty(NcFb7Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb7Property = RegisterProperty<string>(c => c.NcFb7);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb8
        {
            get { return GetProperty(NcFb8Property); }
            set { SetProperty(NcFb8Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb8Property = RegisterProperty<string>(c => c.NcFb8);

        [CellInfo(GroupName = "Analysis")]
        public string NcFb9
        {
            get { return GetProperty(NcFb9Property); }
            set { SetProperty(NcFb9Property, value); }
        }

        public static readonly PropertyInfo<string> NcFb9Property = RegisterProperty<string>(c => c.NcFb9);

        #endregion Analysis Code

        #region ExtDate

        /// <summary>
        /// The five ExtDate properties follow the same SmartDate-as-text pattern as FeedbackDate
        /// and map to columns EXT_DATE0 through EXT_DATE4.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate0
        {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate0Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);

        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate1Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);

        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate2Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);

        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate3Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);

        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert<SmartDate, string>(ExtDate4Property, value); }
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);

        #endregion ExtDate

        #region ExtDesc

        /// <summary>
        /// The five ExtDesc properties are plain text mapped to columns EXT_DESC0 through
        /// EXT_DESC4.
        /// </summary>
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc0
        {
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc1
        {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc2
        {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc3
        {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc4
        {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }
        }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);

        #endregion ExtDesc

        /// <summary>
        /// Audit value that is only loaded from the reader and passed back as a parameter; nothing
        /// in this class stamps a new value on it.
        /// </summary>
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            // Private and set through LoadPropertyConvert, so outside code cannot change it and no
            // rules run when it is assigned.
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        /// <summary>
        /// Registered with an empty friendly name and an explicit new SmartDate() default, unlike
        /// the other date properties.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());

        /// <summary>
        /// Like Updated, it is only loaded and written back; no code here fills it with the current
        /// user.
        /// </summary>
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        /// <summary>
        /// Child list of detail lines. It is created on first access if it was never loaded, so the
        /// later calls to Details.IsValid, Details.IsDirty and Details.Update never see a missing
        /// list.
        /// </summary>
        [TableRangeInfo("Details")]
        public FBKDs Details
        {
            get
            {
                // With lazy loading the field may not exist yet; FieldExists avoids reading a
                // field that was never registered with a value.
                if (!FieldManager.FieldExists(DetailsProperty))
                {
                    // Goes through the private setter, so the new empty list is loaded and a
                    // property change is raised before it is returned.
                    Details = FBKDs.NewChildFBKDs();
                }

                return GetProperty(DetailsProperty);
            }
            private set
            {
                // LoadProperty does not run rules, so the following OnPropertyChanged is what
                // notifies bindings that the whole list was swapped.
                LoadProperty(DetailsProperty, value);
                OnPropertyChanged(DetailsProperty);
            }
        }

        /// <summary>
        /// LazyLoad lets the field stay absent until the getter or ExecuteFetch fills it, which is
        /// what the FieldExists check above depends on.
        /// </summary>
        public static readonly PropertyInfo<FBKDs> DetailsProperty = RegisterProperty<FBKDs>(c => c.Details, RelationshipTypes.LazyLoad);

        #endregion Business Properties

        /// <summary>
        /// A record counts as valid only if its own rules pass and every detail line is valid too;
        /// reading Details here creates an empty list if none was loaded.
        /// </summary>
        [Browsable(false)]
        public override bool IsValid
        {
            get { return base.IsValid && Details.IsValid; }
        }

        /// <summary>
        /// Includes the detail list, so a change made only to a detail line still gets past the
        /// not-dirty check in SaveBOAsync.
        /// </summary>
        [Browsable(false)]
        public override bool IsDirty
        {
            get { return base.IsDirty || Details.IsDirty; }
        }

        /// <summary>
        /// Shows the record by its key text with trailing whitespace removed.
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        /// <summary>
        /// Names PropertyId as the field the base class uses for document links of this record.
        /// </summary>
        protected override string DocLinkField()
        {
            return "PropertyId";
        }

        /// <summary>
        /// Parameterless create that runs locally and takes the entity code from GetDTB() rather
        /// than from a Criteria.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            DTB = GetDTB();

            // BypassPropertyChecks lets the setters below assign values without per-property rule
            // or authorization checks; the rules are run once at the end instead.
            using (BypassPropertyChecks)
            {
                // Runs before the explicit assignments, so every property set afterwards overrides
                // whatever default it applied.
                SetDefaultValues();
                LineNo = string.Empty;
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                CusCode = string.Empty;
                ResidentId = string.Empty;
                Name = string.Empty;
                Classify = string.Empty;
                FeedbackType = string.Empty;
                FeedbackContent = string.Empty;
                // FeedbackDate and SubmitDate receive the text "T" through the same
                // string-to-SmartDate conversion, while every other date starts from an empty
                // string.
                FeedbackDate = "T";
                SubmitDate = "T";
                Via = string.Empty;
                ProcessDate = string.Empty;
                Status = string.Empty;
                Solution = string.Empty;
                AssignTo = string.Empty;
                DueDate = string.Empty;
                CompletionDate = string.Empty;
                Notes = string.Empty;
                NcFb0 = string.Empty;
                NcFb1 = string.Empty;
                NcFb2 = string.Empty;
                NcFb3 = string.Empty;
                NcFb4 = string.Empty;
                NcFb5 = string.Empty;
                NcFb6 = string.Empty;
                NcFb7 = string.Empty;
                NcFb8 = string.Empty;
                NcFb9 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtDesc0 = string.Empty;
                ExtDesc1 = string.Empty;
                ExtDesc2 = string.Empty;
                ExtDesc3 = string.Empty;
                ExtDesc4 = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }

            // Called after leaving the bypass block, so the broken rules reflect the final
            // starting values, including the empty FeedbackContent.
            BusinessRules.CheckRules();
        }

        #region Factory Methods

        /// <summary>
        /// Refuses to create a record whose line number is already stored, stopping with a business
        /// rule error before the data portal is called.
        /// </summary>
        public static async Task<FBK> NewFBKAsync(string pLineNo)
        {
            // A null or empty line number makes ExistsAsync return false, so creation then goes
            // ahead with an empty key.
            if (await ExistsAsync(pLineNo))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(FBK).ToString(), pLineNo));
            }

            // The Criteria takes its entity code from Ctx.EntityInfo.GetMasterEntityCode, while
            // ExistsAsync above builds its table name from GetDTB().
            return await DataPortal.CreateAsync<FBK>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Fetches through the data portal. If no header row matches, ExecuteFetch leaves the
        /// header properties untouched, but the detail query still runs.
        /// </summary>
        public static async Task<FBK> GetFBKAsync(string pLineNo)
        {
            return await DataPortal.FetchAsync<FBK>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Deletes the header and its detail rows through DataPortal_Delete and returns the line
        /// number it was given, not a value read from the database.
        /// </summary>
        public static async Task<string> DeleteFBKAsync(string pLineNo)
        {
            await DataPortal.DeleteAsync<FBK>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Reports whether a header row with this line number exists, by counting matching rows in
        /// the current entity's table.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // Empty or null input is treated as not existing, and no query is sent.
            if (string.IsNullOrEmpty(pLineNo))
            {
                return false;
            }

            // The key is converted to an int before it goes into the SQL text, e.g. "17" gives
            // WHERE LINE_NO = 17, and any count above zero means it exists.
            return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_RE_FBK_" + GetDTB() + " WHERE LINE_NO = " + pLineNo.ToInteger()) > 0;
        }

        #endregion Factory Methods

        /// <summary>
        /// Saves the record and its detail lines, returning the object that SaveAsync hands back;
        /// callers should keep using that returned instance.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            // Saving an unchanged record is stopped as a business rule error, not silently
            // skipped.
            if (!IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }

            // IsSavable covers validity and busy state, so a broken rule such as an empty required
            // field stops the save here.
            if (!IsSavable)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }

            // ApplyEdit commits any open edit level before saving.
            ApplyEdit();

            var x = await SaveAsync();

            // In batch saving mode the list cache is not cleared after each save.
            if (!Ctx.IsBatchSavingMode)
            {
                // Clears the cached FBKInfoList, so lists read after this save pick up the change.
                FBKInfoList.InvalidateCache();
            }

            return x;
        }

        /// <summary>
        /// Produces an unsaved copy under a new line number, in the current entity; nothing is
        /// written until the copy is saved.
        /// </summary>
        public Task<FBK> CopyBOAsync(string pLineNo)
        {
            // Clone gives a separate copy of this record, and the changes below apply only to that
            // copy.
            var x = Clone();
            // Reset to the current entity code, so a copy of a record loaded under another code is
            // saved into the current entity's tables.
            x.DTB = GetDTB();
            x.LineNo = pLineNo;
            // MarkNew makes the next save of the copy go to DataPortal_Insert instead of
            // DataPortal_Update.
            x.MarkNew();
            x.BusinessRules.CheckRules();
            x.ApplyEdit();
            // Nothing here is awaited; the copy is returned as an already completed task.
            return Task.FromResult(x);
        }

        #region Data Access

        /// <summary>
        /// Key passed to the data portal: the line number held as an int, plus the entity code in
        /// DB.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

            public string LineNo
            {
                // Text comes from the stored int, so the value is normalized; input that ToInteger
                // turns into 7, such as "007", reads back as "7".
                get { return ReadProperty(LineNoProperty).ToString(); }
                set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            internal Criteria(string pLineNo)
            {
                // The entity code is fixed at construction from the master entity code for FBK,
                // not from GetDTB().
                DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(FBK));

                LineNo = pLineNo;
            }

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        /// <summary>
        /// Data portal create that runs locally; it matches the parameterless Create except that
        /// the entity code and line number come from the criteria.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                // Set inside the bypass block after SetDefaultValues, so DTB is already in place
                // once the rules run.
                DTB = criteria.DB;
                // criteria.LineNo is already the normalized text of the int key.
                LineNo = criteria.LineNo.ToString();
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                CusCode = string.Empty;
                ResidentId = string.Empty;
                Name = string.Empty;
                Classify = string.Empty;
                FeedbackType = string.Empty;
                FeedbackContent = string.Empty;
                FeedbackDate = "T";
                SubmitDate = "T";
                Via = string.Empty;
                ProcessDate = string.Empty;
                Status = string.Empty;
                Solution = string.Empty;
                AssignTo = string.Empty;
                DueDate = string.Empty;
                CompletionDate = string.Empty;
                Notes = string.Empty;
                NcFb0 = string.Empty;
                NcFb1 = string.Empty;
                NcFb2 = string.Empty;
                NcFb3 = string.Empty;
                NcFb4 = string.Empty;
                NcFb5 = string.Empty;
                NcFb6 = string.Empty;
                NcFb7 = string.Empty;
                NcFb8 = string.Empty;
                NcFb9 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                ExtDesc0 = string.Empty;
                ExtDesc1 = string.Empty;
                ExtDesc2 = string.Empty;
                ExtDesc3 = string.Empty;
                ExtDesc4 = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }

            // Rules run after all values are in place, just as in the parameterless Create.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be set before ExecuteFetch, because both of its queries build their table names
        /// from it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            DTB = criteria.DB;

            using (var dbConnection = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(dbConnection, criteria);
            }
        }

        /// <summary>
        /// Runs two queries on the same open connection, the header row first and then the detail
        /// rows for the same key.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The key is compared as quoted text, e.g. criteria "12" gives WHERE LINE_NO =
                // '12'.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_FBK_" + DTB + " WHERE LINE_NO = '" + criteria.LineNo + "'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first matching row is read; when there is none, the header
                    // properties keep the values they had.
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }

            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Detail rows are linked to the header by FBK_ID, using the same quoted key.
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_RE_FBKD_" + DTB + " WHERE FBK_ID = '" + criteria.LineNo + "'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // The list built from the reader replaces any existing one through the private
                    // setter, which also raises a property change.
                    Details = FBKDs.GetFBKDs(dr);
                }
            }
        }

        /// <summary>
        /// Copies one header row into the properties by column name; column names must match the
        /// ones AddInsertParameters sends.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // LoadProperty and the bypass block keep rules and authorization from running while
            // the row is loaded.
            using (BypassPropertyChecks)
            {
                // SafeDataReader turns database nulls into default values, so a null column loads
                // as an empty string or zero instead of failing.
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                // Text columns are trimmed of trailing whitespace, so any padding on fixed-width
                // columns does not reach the properties.
                LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                LoadProperty(CusCodeProperty, dr.GetString("CUS_CODE").TrimEnd());
                LoadProperty(ResidentIdProperty, dr.GetString("RESIDENT_ID").TrimEnd());
                LoadProperty(NameProperty, dr.GetString("NAME").TrimEnd());
                LoadProperty(ClassifyProperty, dr.GetString("CLASSIFY").TrimEnd());
                LoadProperty(FeedbackTypeProperty, dr.GetString("FEEDBACK_TYPE").TrimEnd());
                LoadProperty(FeedbackContentProperty, dr.GetString("FEEDBACK_CONTENT").TrimEnd());
                // Date columns are stored as integers and converted to SmartDate on the way in,
                // the reverse of ReadPropertyConvert in AddInsertParameters.
                LoadPropertyConvert<SmartDate, int>(FeedbackDateProperty, dr.GetInt32("FEEDBACK_DATE"));
                LoadPropertyConvert<SmartDate, int>(SubmitDateProperty, dr.GetInt32("SUBMIT_DATE"));
                LoadProperty(ViaProperty, dr.GetString("VIA").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ProcessDateProperty, dr.GetInt32("PROCESS_DATE"));
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(SolutionProperty, dr.GetString("SOLUTION").TrimEnd());
                LoadProperty(AssignToProperty, dr.GetString("ASSIGN_TO").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(DueDateProperty, dr.GetInt32("DUE_DATE"));
                LoadPropertyConvert<SmartDate, int>(CompletionDateProperty, dr.GetInt32("COMPLETION_DATE"));
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(NcFb0Property, dr.GetString("NC_FB0").TrimEnd());
                LoadProperty(NcFb1Property, dr.GetString("NC_FB1").TrimEnd());
                LoadProperty(NcFb2Property, dr.GetString("NC_FB2").TrimEnd());
                LoadProperty(NcFb3Property, dr.GetString("NC_FB3").TrimEnd());
                LoadProperty(NcFb4Property, dr.GetString("NC_FB4").TrimEnd());
                LoadProperty(NcFb5Property, dr.GetString("NC_FB5").TrimEnd());
                LoadProperty(NcFb6Property, dr.GetString("NC_FB6").TrimEnd());
                LoadProperty(NcFb7Property, dr.GetString("NC_FB7").TrimEnd());
                LoadProperty(NcFb8Property, dr.GetString("NC_FB8").TrimEnd());
                LoadProperty(NcFb9Property, dr.GetString("NC_FB9").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
                LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
                LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// Inserts the header first and then hands the same connection and this object to the
        /// detail list, so by then LineNo already holds the number the procedure returned.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var dbConnection = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(dbConnection);
                Details.Update(dbConnection, this);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The procedure name is built from DTB, so each entity code needs its own
                // pbs_RE_FBK_ insert procedure.
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_FBK_" + DTB + "_Insert");
                // Output parameter seeded with the current key; the procedure writes the assigned
                // line number back into it.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);

                cm.ExecuteNonQuery();
                // Reads the returned key back into LineNo as text, replacing whatever value the
                // new record had before.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@PROJECT_CODE", ReadProperty(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@CUS_CODE", ReadProperty(CusCodeProperty));
            cm.Parameters.AddWithValue("@RESIDENT_ID", ReadProperty(ResidentIdProperty));
            cm.Parameters.AddWithValue("@NAME", ReadProperty(NameProperty));
            cm.Parameters.AddWithValue("@CLASSIFY", ReadProperty(ClassifyProperty));
            cm.Parameters.AddWithValue("@FEEDBACK_TYPE", ReadProperty(FeedbackTypeProperty));
            cm.Parameters.AddWithValue("@FEEDBACK_CONTENT", ReadProperty(FeedbackContentProperty));
            // Dates are sent as integers converted from SmartDate, matching how FetchObject reads
            // them back.
            cm.Parameters.AddWithValue("@FEEDBACK_DATE", ReadPropertyConvert<SmartDate, int>(FeedbackDateProperty));
            cm.Parameters.AddWithValue("@SUBMIT_DATE", ReadPropertyConvert<SmartDate, int>(SubmitDateProperty));
            cm.Parameters.AddWithValue("@VIA", ReadProperty(ViaProperty));
            cm.Parameters.AddWithValue("@PROCESS_DATE", ReadPropertyConvert<SmartDate, int>(ProcessDateProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@SOLUTION", ReadProperty(SolutionProperty));
            cm.Parameters.AddWithValue("@ASSIGN_TO", ReadProperty(AssignToProperty));
            cm.Parameters.AddWithValue("@DUE_DATE", ReadPropertyConvert<SmartDate, int>(DueDateProperty));
            cm.Parameters.AddWithValue("@COMPLETION_DATE", ReadPropertyConvert<SmartDate, int>(CompletionDateProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@NC_FB0", ReadProperty(NcFb0Property));
            cm.Parameters.AddWithValue("@NC_FB1", ReadProperty(NcFb1Property));
            cm.Parameters.AddWithValue("@NC_FB2", ReadProperty(NcFb2Property));
            cm.Parameters.AddWithValue("@NC_FB3", ReadProperty(NcFb3Property));
            cm.Parameters.AddWithValue("@NC_FB4", ReadProperty(NcFb4Property));
            cm.Parameters.AddWithValue("@NC_FB5", ReadProperty(NcFb5Property));
            cm.Parameters.AddWithValue("@NC_FB6", ReadProperty(NcFb6Property));
            cm.Parameters.AddWithValue("@NC_FB7", ReadProperty(NcFb7Property));
            cm.Parameters.AddWithValue("@NC_FB8", ReadProperty(NcFb8Property));
            cm.Parameters.AddWithValue("@NC_FB9", ReadProperty(NcFb9Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartDate, int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            // Updated and UpdatedBy are sent exactly as loaded; adding a column means changing
            // FetchObject, this method and both stored procedures.
            cm.Parameters.AddWithValue("@UPDATED", ReadPropertyConvert<SmartDate, int>(UpdatedProperty));
            cm.Parameters.AddWithValue("@UPDATED_BY", ReadProperty(UpdatedByProperty));
        }

        /// <summary>
        /// Updates the header through the entity's update procedure and then saves the detail lines
        /// on the same connection.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var dbConnection = ConnectionFactory.GetDBConnection(true))
            {
                using (var ccm = dbConnection.CreateSQLCommand(CommandType.Text))
                {
                    ccm.SetDBCommand(CommandType.StoredProcedure, "pbs_RE_FBK_" + DTB + "_Update");
                    // Here @LINE_NO is an input that picks the row to update, unlike the output
                    // parameter used on insert.
                    ccm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(ccm);
                    ccm.ExecuteNonQuery();
                }

                // Called after the header update, so detail changes are written even when only the
                // detail lines changed.
                Details.Update(dbConnection, this);
            }
        }

        /// <summary>
        /// Deletes by criteria; DTB is taken from criteria.DB first, because both statements build
        /// their table names from it.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var dbConnection = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;

                using (var cm = dbConnection.CreateSQLCommand(CommandType.Text))
                {
                    // Two statements run in one command, separated by a semicolon: the header row
                    // first, matched on the quoted key.
                    cm.CommandText = "DELETE FROM pbs_RE_FBK_" + DTB + " WHERE LINE_NO = '" + criteria.LineNo + "'; ";
                    // Detail rows are matched on FBK_ID with the key unquoted, e.g. criteria "5"
                    // gives WHERE FBK_ID= 5.
                    cm.CommandText += "DELETE FROM pbs_RE_FBKD_" + DTB + " WHERE FBK_ID= " + criteria.LineNo;
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion Data Access
    }
}
