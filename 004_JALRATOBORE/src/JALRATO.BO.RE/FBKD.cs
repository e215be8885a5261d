/*
 * Keeps one feedback detail row as an editable CSLA business object and moves it to and from a
 * table named by a fixed prefix plus the current database code. Static factories for new, get,
 * delete and exists build a private Criteria that carries the line number and that database code
 * through the CSLA DataPortal to the private create, fetch and delete handlers. SaveBOAsync hands
 * saving to the framework, which runs the insert or update path. Both paths share one parameter
 * builder and call stored procedures whose names also embed the database code. DTB is the shared
 * state: every query and procedure name is built from it, so it must be set before any data
 * access. The public Insert, Update and DeleteSelf methods, plus GetChildFBKD, let a parent list
 * read and write rows over a connection it supplies.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;

using Csla;
using Csla.Data;

using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Feedback Detail (editable root object).<br/>
    /// </summary>
    /// <remark>
    /// TableName: pbs_RE_FBKD_XXX<br />
    /// API Access via: <br />
    ///                 HTTP[POST]  ==>> api/pbs_bo_re_fbkd <br />
    ///                 HTTP[GET]   ==>> api/pbs_bo_re_fbkd/{LineNo} <br />
    ///                 HTTP[PUT]   ==>> api/pbs_bo_re_fbkd <br />
    ///                 HTTP[PATCH] ==>> api/pbs_bo_re_fbkd/{LineNo} <br />
    ///                 HTTP[DEL]   ==>> api/pbs_bo_re_fbkd/{LineNo}
    /// </remark>
    [Serializable]
    [LanletecCommand(Desc = "Feedback Detail")]
    [DB(TableName = "pbs_RE_FBKD_XXX")]
    public class FBKD : EBO<FBKD>, IEditable, IDocLink
    {
        /// <summary>
        /// Holds the same text as the route segment given in the class remarks, so other code can
        /// refer to this object's command by a constant.
        /// </summary>
        public const string APICommand = "pbs_bo_re_fbkd";

        #region Business Properties

        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        /// <summary>
        /// DataObjectField(true, true) marks LineNo as the primary key and an identity value. The
        /// value is stored as an int and only shown as text. Insert replaces it with the value the
        /// insert procedure returns.
        /// </summary>
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
        {
            // The getter turns the stored int into text, so 42 reads as "42". The internal setter
            // uses LoadProperty, so changing the key runs no rules and does not mark the object
            // dirty. Only code in this assembly can set it.
            get => GetPropertyConvert<int, string>(LineNoProperty);
            internal set => LoadProperty(LineNoProperty, value.ToInteger());
        }

        /// <summary>
        /// FbkId links a detail row to its parent. It is held as a SmartInt32 and exposed as text.
        /// NewChildFBKD fills it from the parent id, and Insert and Update send it as a plain int.
        /// </summary>
        public static readonly PropertyInfo<SmartInt32> FbkIdProperty = RegisterProperty<SmartInt32>(c => c.FbkId);
        [CellInfo("pbs.BO.RE.FBK", GroupName = "General Info")]
        public string FbkId
        {
            get => GetPropertyConvert<SmartInt32, string>(FbkIdProperty);
            // The text is turned into an integer before storing, so only the numeric value
            // survives a round trip.
            set => SetProperty(FbkIdProperty, value.ToInteger());
        }

        /// <summary>
        /// Plain text code, trimmed of trailing spaces on fetch and written back unchanged on
        /// insert and update.
        /// </summary>
        public static readonly PropertyInfo<string> ProjectCodeProperty = RegisterProperty<string>(c => c.ProjectCode);
        [CellInfo("pbs.BO.RE.PRJ", GroupName = "General Info")]
        public string ProjectCode
        {
            get => GetProperty(ProjectCodeProperty);
            set => SetProperty(ProjectCodeProperty, value);
        }

        /// <summary>
        /// This is also the field that DocLinkField names for document links, so renaming the
        /// property would break that link lookup.
        /// </summary>
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        [CellInfo("pbs.BO.RE.PRO", GroupName = "General Info")]
        public string PropertyId
        {
            get => GetProperty(PropertyIdProperty);
            set => SetProperty(PropertyIdProperty, value);
        }

        /// <summary>
        /// The date is held as a SmartDate but read and written as text. The database column holds
        /// an int, and the conversion happens in FetchObject and AddInsertParameters. The required
        /// rule is evaluated against an empty value right after creation, because both create
        /// handlers blank the field and then call CheckRules.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> PerformanceDateProperty = RegisterProperty<SmartDate>(c => c.PerformanceDate);
        [CellInfo("Calendar", GroupName = "General Info")]
        [Rule(Required = true)]
        public string PerformanceDate
        {
            get => GetProperty(PerformanceDateProperty).Text;
            set => SetPropertyConvert<SmartDate, string>(PerformanceDateProperty, value);
        }

        /// <summary>
        /// Required like PerformanceDate, so a freshly created object starts with this rule
        /// evaluated against empty text.
        /// </summary>
        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        [CellInfo(GroupName = "General Info")]
        [Rule(Required = true)]
        public string Descriptn
        {
            get => GetProperty(DescriptnProperty);
            set => SetProperty(DescriptnProperty, value);
        }

        /// <summary>
        /// Status and NextAction are free text as far as this class goes. No rule limits their
        /// values.
        /// </summary>
        public static readonly PropertyInfo<string> StatusProperty = RegisterProperty<string>(c => c.Status);
        [CellInfo(GroupName = "General Info")]
        public string Status
        {
            get => GetProperty(StatusProperty);
            set => SetProperty(StatusProperty, value);
        }

        public static readonly PropertyInfo<string> NextActionProperty = RegisterProperty<string>(c => c.NextAction);
        [CellInfo(GroupName = "General Info")]
        public string NextAction
        {
            get => GetProperty(NextActionProperty);
            set => SetProperty(NextActionProperty, value);
        }

        /// <summary>
        /// Uses the same SmartDate-as-text pattern as PerformanceDate, but carries no required
        /// rule, so it may stay empty.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> NextActionDateProperty = RegisterProperty<SmartDate>(c => c.NextActionDate);
        [CellInfo("Calendar", GroupName = "General Info")]
        public string NextActionDate
        {
            get => GetProperty(NextActionDateProperty).Text;
            set => SetPropertyConvert<SmartDate, string>(NextActionDateProperty, value);
        }

        /// <summary>
        /// Free text with trailing spaces trimmed on fetch, like the other string fields.
        /// </summary>
        public static readonly PropertyInfo<string> PicProperty = RegisterProperty<string>(c => c.Pic);
        [CellInfo(GroupName = "General Info")]
        public string Pic
        {
            get => GetProperty(PicProperty);
            set => SetProperty(PicProperty, value);
        }

        /// <summary>
        /// Notes is written back exactly as held. Only the fetch trims it.
        /// </summary>
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(GroupName = "General Info")]
        public string Notes
        {
            get => GetProperty(NotesProperty);
            set => SetProperty(NotesProperty, value);
        }

        public static readonly PropertyInfo<string> NcFd0Property = RegisterProperty<string>(c => c.NcFd0);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd0
        {
            get => GetProperty(NcFd0Property);
            set => SetProperty(NcFd0Property, value);
        }

        public static readonly PropertyInfo<string> NcFd1Property = RegisterProperty<string>(c => c.NcFd1);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd1
        {
            get => GetProperty(NcFd1Property);
            set => SetProperty(NcFd1Property, value);
        }

        public static readonly PropertyInfo<string> NcFd2Property = RegisterProperty<string>(c => c.NcFd2);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd2
        {
            get => GetProperty(NcFd2Property);
            set => SetProperty(NcFd2Property, value);
        }

        /// <summary>
        /// The digit in each analysis property name must match the digit in its column and
        /// parameter names in FetchObject and AddInsertParameters.
        /// </summary>
        public static readonly PropertyInfo<string> NcFd3Property = RegisterProperty<string>(c => c.NcFd3);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd3
        {
            get => GetProperty(NcFd3Property);
            set => SetProperty(NcFd3Property, value);
        }

        public static readonly PropertyInfo<string> NcFd4Property = RegisterProperty<string>(c => c.NcFd4);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd4
        {
            get => GetProperty(NcFd4Property);
            set => SetProperty(NcFd4Property, value);
        }

        public static readonly PropertyInfo<string> NcFd5Property = RegisterProperty<string>(c => c.NcFd5);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd5
        {
            get => GetProperty(NcFd5Property);
            set => SetProperty(NcFd5Property, value);
        }

        public static readonly PropertyInfo<string> NcFd6Property = RegisterProperty<string>(c => c.NcFd6);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd6
        {
            get => GetProperty(NcFd6Property);
            set => SetProperty(NcFd6Property, value);
        }

        public static readonly PropertyInfo<string> NcFd7Property = RegisterProperty<string>(c => c.NcFd7);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd7
        {
            get => GetProperty(NcFd7Property);
            set => SetProperty(NcFd7Property, value);
        }

        public static readonly PropertyInfo<string> NcFd8Property = RegisterProperty<string>(c => c.NcFd8);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd8
        {
            get => GetProperty(NcFd8Property);
            set => SetProperty(NcFd8Property, value);
        }

        /// <summary>
        /// NcFd9 is the last analysis field. Adding an eleventh would need matching changes in
        /// Create, DataPortal_Create, FetchObject and AddInsertParameters.
        /// </summary>
        public static readonly PropertyInfo<string> NcFd9Property = RegisterProperty<string>(c => c.NcFd9);
        [CellInfo(GroupName = "Analysis")]
        public string NcFd9
        {
            get => GetProperty(NcFd9Property);
            set => SetProperty(NcFd9Property, value);
        }

        /// <summary>
        /// Five extended dates, ExtDate0 to ExtDate4, each held as a SmartDate and exposed as text.
        /// They are stored in int columns EXT_DATE0 to EXT_DATE4 through the same conversion as
        /// PerformanceDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate0
        {
            get => GetProperty(ExtDate0Property).Text;
            set => SetPropertyConvert<SmartDate, string>(ExtDate0Property, value);
        }

        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate1
        {
            get => GetProperty(ExtDate1Property).Text;
            set => SetPropertyConvert<SmartDate, string>(ExtDate1Property, value);
        }

        /// <summary>
        /// None of the extended dates carries a rule, so empty text is accepted for each of them.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate2
        {
            get => GetProperty(ExtDate2Property).Text;
            set => SetPropertyConvert<SmartDate, string>(ExtDate2Property, value);
        }

        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate3
        {
            get => GetProperty(ExtDate3Property).Text;
            set => SetPropertyConvert<SmartDate, string>(ExtDate3Property, value);
        }

        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo("Calendar", GroupName = "Extended Date")]
        public string ExtDate4
        {
            get => GetProperty(ExtDate4Property).Text;
            set => SetPropertyConvert<SmartDate, string>(ExtDate4Property, value);
        }

        /// <summary>
        /// Five extended description texts map to EXT_DESC0 to EXT_DESC4. They are trimmed on fetch
        /// and sent unchanged on save.
        /// </summary>
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc0
        {
            get => GetProperty(ExtDesc0Property);
            set => SetProperty(ExtDesc0Property, value);
        }

        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc1
        {
            get => GetProperty(ExtDesc1Property);
            set => SetProperty(ExtDesc1Property, value);
        }

        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc2
        {
            get => GetProperty(ExtDesc2Property);
            set => SetProperty(ExtDesc2Property, value);
        }

        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc3
        {
            get => GetProperty(ExtDesc3Property);
            set => SetProperty(ExtDesc3Property, value);
        }

        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc4
        {
            get => GetProperty(ExtDesc4Property);
            set => SetProperty(ExtDesc4Property, value);
        }

        /// <summary>
        /// Five extended values, ExtValue0 to ExtValue4, are held as SmartFloat and exposed through
        /// their Text. They load from decimal columns and are written back as decimal parameters.
        /// </summary>
        public static readonly PropertyInfo<SmartFloat> ExtValue0Property = RegisterProperty<SmartFloat>(c => c.ExtValue0);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue0
        {
            get => GetProperty(ExtValue0Property).Text;
            // Setting text converts it to a SmartFloat, so what the getter returns is the
            // SmartFloat's own text form, not necessarily the string that was set.
            set => SetPropertyConvert<SmartFloat, string>(ExtValue0Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue1Property = RegisterProperty<SmartFloat>(c => c.ExtValue1);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue1
        {
            get => GetProperty(ExtValue1Property).Text;
            set => SetPropertyConvert<SmartFloat, string>(ExtValue1Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue2Property = RegisterProperty<SmartFloat>(c => c.ExtValue2);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue2
        {
            get => GetProperty(ExtValue2Property).Text;
            set => SetPropertyConvert<SmartFloat, string>(ExtValue2Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue3Property = RegisterProperty<SmartFloat>(c => c.ExtValue3);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue3
        {
            get => GetProperty(ExtValue3Property).Text;
            set => SetPropertyConvert<SmartFloat, string>(ExtValue3Property, value);
        }

        public static readonly PropertyInfo<SmartFloat> ExtValue4Property = RegisterProperty<SmartFloat>(c => c.ExtValue4);
        [CellInfo(GroupName = "Extended Value")]
        public string ExtValue4
        {
            get => GetProperty(ExtValue4Property).Text;
            set => SetPropertyConvert<SmartFloat, string>(ExtValue4Property, value);
        }

        /// <summary>
        /// Updated is read only from outside, because its private setter uses LoadPropertyConvert.
        /// Insert and update never send this value. AddInsertParameters always sends today's date,
        /// so the property shows the stored date only after a fetch.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated);
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get => GetProperty(UpdatedProperty).Text;
            // Only this class assigns it: both create handlers set it empty and FetchObject loads
            // it from the row.
            private set => LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value);
        }

        /// <summary>
        /// Has a private setter like Updated. Within the class it is only blanked on create and
        /// loaded on fetch. Whatever it holds at save time is written to UPDATED_BY as is.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get => GetProperty(UpdatedByProperty);
            private set => LoadProperty(UpdatedByProperty, value);
        }

        /// <summary>
        /// Returns the line no.
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        /// <summary>
        /// Gets the name of the field used for document links.
        /// </summary>
        protected override string DocLinkField()
        {
            // Returns the name of the PropertyId property, so document links for this object key
            // on PropertyId rather than on LineNo.
            return "PropertyId";
        }
        #endregion

        #region Entity initializer & framework construct

        /// <summary>
        /// Sets the DTB.
        /// </summary>
        /// <value>The DTB.</value>
        internal string DTB { get => EntityCode; set => SetEntity(value); }

        /// <summary>
        /// Create FBKD from CSLA data portal.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
            // Set the database code first. The table and stored procedure names used by later
            // reads and saves are all built from DTB.
            DTB = GetDTB();
            // Inside BypassPropertyChecks the assignments below skip per-property rule and
            // authorization checks. The rules are run once at the end instead.
            using (BypassPropertyChecks)
            {
                // SetDefaultValues runs before the explicit blanks, so any default it gives a
                // property listed below is overwritten with an empty value.
                SetDefaultValues();
                LineNo = string.Empty;
                FbkId = string.Empty;
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                // Date and number properties also go through their text setters, so the empty text
                // is converted into the stored Smart type.
                PerformanceDate = string.Empty;
                Descriptn = string.Empty;
                Status = string.Empty;
                NextAction = string.Empty;
                NextActionDate = string.Empty;
                Pic = string.Empty;
                Notes = string.Empty;
                NcFd0 = string.Empty;
                NcFd1 = string.Empty;
                NcFd2 = string.Empty;
                NcFd3 = string.Empty;
                NcFd4 = string.Empty;
                NcFd5 = string.Empty;
                NcFd6 = string.Empty;
                NcFd7 = string.Empty;
                NcFd8 = string.Empty;
                NcFd9 = string.Empty;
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
                ExtValue0 = string.Empty;
                ExtValue1 = string.Empty;
                ExtValue2 = string.Empty;
                ExtValue3 = string.Empty;
                ExtValue4 = string.Empty;
                // Updated and UpdatedBy have private setters, which this class can still call.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }

            // Runs all rules once, after every value is in place. The required rules on
            // PerformanceDate and Descriptn then reflect the empty starting values.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Creates a new FBKD instance.<br/>
        /// If the instance already exists, an exception is raised.<br/>
        /// </summary>
        /// <returns>Task<FBKD></returns>
        public static async Task<FBKD> NewFBKDAsync(
              string pLineNo)
        {
            // The existence check comes before creation. ExistsAsync returns false for null or
            // empty input, so a blank line number always goes on to create. If "15" is passed and
            // a row with LINE_NO 15 exists, a business-rule stop is raised.
            if (await ExistsAsync(pLineNo))
            {
                ExceptionThower.BusinessRuleStop(
                    ResStrConst.AlreadyExists(typeof(FBKD).ToString(), pLineNo));
            }

            // Passing a Criteria makes the portal run DataPortal_Create, which copies the
            // criteria's database code and line number into the new object. Nothing is written to
            // the database here.
            return await DataPortal.CreateAsync<FBKD>(
                          new Criteria(pLineNo));
        }

        /// <summary>
        /// Gets the FBKD instance.
        /// </summary>
        /// <returns>Task<FBKD></returns>
        public static async Task<FBKD> GetFBKDAsync(
              string pLineNo)
        {
            // Runs DataPortal_Fetch. If no row matches, ExecuteFetch reads nothing, and the
            // returned object keeps its initial property values.
            return await DataPortal.FetchAsync<FBKD>(
                          new Criteria(pLineNo));
        }

        /// <summary>
        /// Delete the FBKD instance.
        /// </summary>
        /// <returns>Task<string></returns>
        public static async Task<string> DeleteFBKDAsync(string pLineNo)
        {
            // Runs DataPortal_Delete, then echoes the requested line number back. The result does
            // not indicate whether any row was removed.
            await DataPortal.DeleteAsync<FBKD>(new Criteria(pLineNo));
            return pLineNo;
        }
        /// <summary>
        /// Exists the FBKD instance
        /// </summary>
        /// <returns>Task<bool></returns>
        /// <param name="pLineNo">p LINE NO.</param>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            // Null or empty input returns false without touching the database.
            if (string.IsNullOrEmpty(pLineNo)) return false;
            // Counts the rows with this line number in the table for the current database code. A
            // count above zero means the row exists. The input is passed through ToInteger first,
            // so "7" becomes WHERE LINE_NO = 7.
            return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_RE_FBKD_" + GetDTB() + " WHERE  LINE_NO = " + pLineNo.ToInteger(), "") > 0;
        }

        /// <summary>
        /// Save an existing FBKD BO instance
        /// </summary>
        /// <returns>Task<IEditable></returns>
        public async Task<IEditable> SaveBOAsync()
        {
            // Two guards run in order. Saving an unchanged object is stopped first, then saving
            // one whose rules or state make it not savable.
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            // Commits any open edit level before the save, so pending changes are part of what is
            // saved.
            ApplyEdit();
            // The framework runs DataPortal_Insert for a new object and DataPortal_Update for an
            // existing one. CSLA returns the saved object, which callers should use in place of
            // this instance.
            var bo = await SaveAsync();
            // In batch-saving mode the FBKDInfoList cache is left alone. Outside it, the cache is
            // invalidated after every successful save.
            if (!Ctx.IsBatchSavingMode)
            {
                FBKDInfoList.InvalidateCache();
            }
            return bo;
        }

        /// <summary>
        /// Create a copy of the FBKD instance with a new keys.<br/>
        /// business rules are checked for new object<br/>
        /// the Create Copy is NOT saved<br/>
        /// (Cloning also copy also parent/childs)
        /// </summary>
        /// <param name="pLineNo"></param>
        /// <returns></returns>
        public Task<FBKD> CopyBOAsync(string pLineNo)
        {
            // Clone copies the whole object graph, including all field values. The copy is then
            // changed so it saves as a different row.
            FBKD clone = this.Clone();

            // The clone is pointed at the current database code, even if the source was loaded
            // under another one.
            clone.DTB = GetDTB();

            // The new key is only provisional. Insert replaces LineNo with the value the insert
            // procedure returns.
            clone.LineNo = pLineNo;
            // Marking the clone new makes a later save run the insert path instead of updating the
            // source's row.
            clone.MarkNew();
            // Rules are checked before ApplyEdit so the copy's valid state is known when it is
            // returned. The copy is not saved, and it is returned as an already completed task.
            clone.BusinessRules.CheckRules();
            clone.ApplyEdit();

            return Task.FromResult(clone);

        }
        #endregion

        #region Child object framework

        /// <summary>
        /// Creates a new child object of FBKD .<br />
        /// Intialize defaults in property defintions. (no BusinessRule.CheckRule required)
        /// </summary>
        /// <param name="pParentId"></param>
        /// <returns>BOS.RE.FBKD</returns>
        public static FBKD NewChildFBKD(string pParentId)
        {
            // Creates the child through the portal, then ties it to its parent by putting the
            // parent id into FbkId. That id passes through ToInteger in the setter.
            var ni = DataPortal.CreateChild<FBKD>();

            // Most properties are defined in the entity
            // only a few additional (none db related) require initialisation
            ni.FbkId = pParentId;
            return ni;
        }

        /// <summary>
        /// Get a childs instance of FBKD from a parent childs SafeDataReader
        /// </summary>
        /// <param name="dr"></param>
        /// <returns>BOS.RE.FBKD</returns>
        public static FBKD GetChildFBKD(SafeDataReader dr)
        {
            // Builds the child from the reader's current row, so the caller must already have
            // advanced the reader onto a row.
            var child = DataPortal.CreateChild<FBKD>();
            child.FetchObject(dr);
            child.MarkAsChild(); // This is required here as it's not called from RedaChild Method
            // MarkOld clears the new and dirty flags. A later save therefore updates this row
            // instead of inserting a duplicate.
            child.MarkOld();

            return child;
        }
        #endregion LifeCycle

        #region Factory Methods

        /// <summary>
        /// Sets the criteria.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            /// <summary>
            /// The criteria stores the line number as an int, the same way the business object
            /// does.
            /// </summary>
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            /// <summary>
            /// Gets or sets the line no.
            /// </summary>
            /// <value>The line no.</value>
            public string LineNo
            {
                // Text goes in through ToInteger and comes out as the int's text, so the handlers
                // always receive the integer form of the key.
                get => ReadProperty(LineNoProperty).ToString();
                set => LoadProperty(LineNoProperty, value.ToInteger());
            }
            internal Criteria(string pLineNo)
            {
                // Captures the current database code when the factory builds the criteria. The
                // portal handlers copy it into DTB.
                DB = GetDTB();
                LineNo = pLineNo;
            }

            public override string ToString()
            {
                // Returns the key text used for this criteria, for example "15".
                return LineNo.TrimEnd();
            }
        }

        /// <summary>
        /// Executes the create child.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            // Mirrors the parameterless Create. The differences are that DTB and LineNo come from
            // the criteria, and that DTB is set inside the bypass block after SetDefaultValues.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                DTB = criteria.DB;
                // The key round-trips through an integer twice, once in the criteria and once in
                // the LineNo setter. A criteria built from "15" yields LineNo "15".
                LineNo = criteria.LineNo.ToString();
                FbkId = string.Empty;
                ProjectCode = string.Empty;
                PropertyId = string.Empty;
                PerformanceDate = string.Empty;
                Descriptn = string.Empty;
                Status = string.Empty;
                NextAction = string.Empty;
                NextActionDate = string.Empty;
                Pic = string.Empty;
                Notes = string.Empty;
                NcFd0 = string.Empty;
                NcFd1 = string.Empty;
                NcFd2 = string.Empty;
                NcFd3 = string.Empty;
                NcFd4 = string.Empty;
                NcFd5 = string.Empty;
                NcFd6 = string.Empty;
                NcFd7 = string.Empty;
                NcFd8 = string.Empty;
                NcFd9 = string.Empty;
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
                ExtValue0 = string.Empty;
                ExtValue1 = string.Empty;
                ExtValue2 = string.Empty;
                ExtValue3 = string.Empty;
                ExtValue4 = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }

            // Evaluates all rules once against the new object's starting values.
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// Executes the fetch.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        private void DataPortal_Fetch(Criteria criteria)
        {
            // DTB must be set before ExecuteFetch, because the table name is built from it.
            DTB = criteria.DB;
            // The connection is disposed as soon as the fetch completes.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Executes the fetch.
        /// </summary>
        /// <param name="cn">The cn.</param>
        /// <param name="criteria">The criteria.</param>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            // Selects every column from this database's table. FetchObject then reads the columns
            // it needs by name.
            var qString = "SELECT * FROM pbs_RE_FBKD_" + DTB;
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // The criteria's LineNo is already integer text, so the filter compares against a
                // plain number.
                cm.SetDBCommand(CommandType.Text, qString + " WHERE LINE_NO = " + criteria.LineNo);
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first row is read. When nothing matches, FetchObject is skipped and
                    // no error is raised here.
                    if (dr.Read())
                        FetchObject(dr);
                }
            }
        }

        /// <summary>
        /// Fetches the object.
        /// </summary>
        /// <param name="dr">The dr.</param>
        private void FetchObject(SafeDataReader dr)
        {
            // Loads through LoadProperty inside the bypass, so no rules run and the object is not
            // marked dirty while columns are copied in.
            using (BypassPropertyChecks)

            {
                // Maps each column to its property. The reader gives empty strings and zeros for
                // database nulls, so TrimEnd on text columns always has a string to work on.
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadPropertyConvert<SmartInt32, int>(FbkIdProperty, dr.GetInt32("FBK_ID"));
                LoadProperty(ProjectCodeProperty, dr.GetString("PROJECT_CODE").TrimEnd());
                LoadProperty(PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
                // Dates are stored as int columns and converted into SmartDate, and that
                // conversion is reversed in AddInsertParameters.
                LoadPropertyConvert<SmartDate, int>(PerformanceDateProperty, dr.GetInt32("PERFORMANCE_DATE"));
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                LoadProperty(StatusProperty, dr.GetString("STATUS").TrimEnd());
                LoadProperty(NextActionProperty, dr.GetString("NEXT_ACTION").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(NextActionDateProperty, dr.GetInt32("NEXT_ACTION_DATE"));
                LoadProperty(PicProperty, dr.GetString("PIC").TrimEnd());
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadProperty(NcFd0Property, dr.GetString("NC_FD0").TrimEnd());
                LoadProperty(NcFd1Property, dr.GetString("NC_FD1").TrimEnd());
                LoadProperty(NcFd2Property, dr.GetString("NC_FD2").TrimEnd());
                LoadProperty(NcFd3Property, dr.GetString("NC_FD3").TrimEnd());
                LoadProperty(NcFd4Property, dr.GetString("NC_FD4").TrimEnd());
                LoadProperty(NcFd5Property, dr.GetString("NC_FD5").TrimEnd());
                LoadProperty(NcFd6Property, dr.GetString("NC_FD6").TrimEnd());
                LoadProperty(NcFd7Property, dr.GetString("NC_FD7").TrimEnd());
                LoadProperty(NcFd8Property, dr.GetString("NC_FD8").TrimEnd());
                LoadProperty(NcFd9Property, dr.GetString("NC_FD9").TrimEnd());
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
                // The extended values come from decimal columns and are converted into SmartFloat.
                // AddInsertParameters reads them back out as decimal.
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue0Property, dr.GetDecimal("EXT_VALUE0"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue1Property, dr.GetDecimal("EXT_VALUE1"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue2Property, dr.GetDecimal("EXT_VALUE2"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue3Property, dr.GetDecimal("EXT_VALUE3"));
                LoadPropertyConvert<SmartFloat, decimal>(ExtValue4Property, dr.GetDecimal("EXT_VALUE4"));
                // Loads the stored change date. This is the only place Updated gets a real value.
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// Executes the insert.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // Opens a connection and reuses the same Insert routine that a parent list calls for
            // child rows.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                Insert(cn);
            }
        }

        /// <summary>
        /// Adds the insert parameters.
        /// </summary>
        /// <param name="cm">The cm.</param>
        private void AddInsertParameters(IDbCommand cm)
        {
            // Builds the field parameters shared by Insert and Update, so both stored procedures
            // must accept the same names. Parameter names follow the column names. Dates go out as
            // int, extended values as decimal and the rest as text.
            cm.Parameters.AddWithValue("@FBK_ID", ReadPropertyConvert<SmartInt32, int>(FbkIdProperty));
            cm.Parameters.AddWithValue("@PROJECT_CODE", ReadProperty(ProjectCodeProperty));
            cm.Parameters.AddWithValue("@PROPERTY_ID", ReadProperty(PropertyIdProperty));
            cm.Parameters.AddWithValue("@PERFORMANCE_DATE", ReadPropertyConvert<SmartDate, int>(PerformanceDateProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@STATUS", ReadProperty(StatusProperty));
            cm.Parameters.AddWithValue("@NEXT_ACTION", ReadProperty(NextActionProperty));
            cm.Parameters.AddWithValue("@NEXT_ACTION_DATE", ReadPropertyConvert<SmartDate, int>(NextActionDateProperty));
            cm.Parameters.AddWithValue("@PIC", ReadProperty(PicProperty));
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@NC_FD0", ReadProperty(NcFd0Property));
            cm.Parameters.AddWithValue("@NC_FD1", ReadProperty(NcFd1Property));
            cm.Parameters.AddWithValue("@NC_FD2", ReadProperty(NcFd2Property));
            cm.Parameters.AddWithValue("@NC_FD3", ReadProperty(NcFd3Property));
            cm.Parameters.AddWithValue("@NC_FD4", ReadProperty(NcFd4Property));
            cm.Parameters.AddWithValue("@NC_FD5", ReadProperty(NcFd5Property));
            cm.Parameters.AddWithValue("@NC_FD6", ReadProperty(NcFd6Property));
            cm.Parameters.AddWithValue("@NC_FD7", ReadProperty(NcFd7Property));
            cm.Parameters.AddWithValue("@NC_FD8", ReadProperty(NcFd8Property));
            cm.Parameters.AddWithValue("@NC_FD9", ReadProperty(NcFd9Property));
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
            cm.Parameters.AddWithValue("@EXT_VALUE0", ReadPropertyConvert<SmartFloat, decimal>(ExtValue0Property));
            cm.Parameters.AddWithValue("@EXT_VALUE1", ReadPropertyConvert<SmartFloat, decimal>(ExtValue1Property));
            cm.Parameters.AddWithValue("@EXT_VALUE2", ReadPropertyConvert<SmartFloat, decimal>(ExtValue2Property));
            cm.Parameters.AddWithValue("@EXT_VALUE3", ReadPropertyConvert<SmartFloat, decimal>(ExtValue3Property));
            cm.Parameters.AddWithValue("@EXT_VALUE4", ReadPropertyConvert<SmartFloat, decimal>(ExtValue4Property));
            // The change date is always today's date converted through ToSunDate. The Updated
            // property is ignored here.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            // Sends whatever UpdatedBy currently holds. Within this class that is only the empty
            // value from create or the value loaded on fetch.
            cm.Parameters.AddWithValue("@UPDATED_BY", ReadProperty(UpdatedByProperty));
        }

        /// <summary>
        /// Executes the update.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Opens a connection and uses the same Update routine that child saves use.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                Update(cn);
            }
        }

        /// <summary>
        /// Executes the delete self.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        private void DataPortal_Delete(Criteria criteria)
        {
            // Sets DTB from the criteria, then deletes every row with that line number from this
            // database's table. No check is made that a row existed.
            DTB = criteria.DB;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_RE_FBKD_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "' ";
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the self from old child.
        /// </summary>
        /// <param name="cn">The cn.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void DeleteSelf(IDbConnection cn)
        {
            // Deletes the row matching this object's own DTB and LineNo over the caller's
            // connection. The object's new or old state is left unchanged.
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandType = CommandType.Text;
                cm.CommandText = string.Format("DELETE FROM pbs_RE_FBKD_{0} WHERE LINE_NO = {1}",
                                              DTB,
                                              LineNo.ToInteger());

                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts the new child.
        /// </summary>
        /// <param name="cn">The cn.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Insert(IDbConnection cn)
        {
            // Calls the insert stored procedure for this database code, named pbs_RE_FBKD_ plus
            // DTB plus _Insert.
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = string.Format("pbs_RE_FBKD_{0}_Insert", DTB);

                // LINE_NO is sent as an output parameter, so the procedure supplies the real key
                // for the new row.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);

                cm.ExecuteNonQuery();
                // Replaces the provisional key with the returned id. If the procedure returns 128,
                // LineNo becomes "128". MarkOld then makes the next save run the update path.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
                MarkOld();
            }
        }

        /// <summary>
        /// Updates the dirty child.
        /// </summary>
        /// <param name="cn">The cn.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Update(IDbConnection cn)
        {
            // Calls the update stored procedure for this database code, named pbs_RE_FBKD_ plus
            // DTB plus _Update. LINE_NO goes in as an input integer to pick the row, followed by
            // the shared field parameters.
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = string.Format("pbs_RE_FBKD_{0}_Update", DTB);

                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                AddInsertParameters(cm);

                cm.ExecuteNonQuery();
                // After a successful update the object is marked old, which clears its dirty
                // state.
                MarkOld();
            }
        }

        /// <summary>
        /// Marks as new child.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void MarkAsNewChild()
        {
            // Exposes the framework's MarkNew, so a parent can force the next save of this object
            // to insert rather than update.
            this.MarkNew();
        }

        /// <summary>
        /// Executes rule check(s) for the requested target.
        /// </summary>
        internal void CheckRules()
        {
            // Lets other code in this assembly re-run every rule, for example after loading values
            // with LoadProperty, which skips rules.
            BusinessRules.CheckRules();
        }
        #endregion
    }
}
