/*
 * Defines an editable CSLA business object for one news post and its child collection of media
 * rows. Table and stored-procedure names are built from the DTB code, so each entity's data lives
 * in its own suffixed tables. The static methods wrap DataPortal create, fetch and delete calls in
 * a Criteria that carries the line number and the master entity code. Each DataPortal hook copies
 * that code into DTB before it runs any SQL. Fetch, insert and update share one connection between
 * the news row and the media rows tied to it by PARENT_ID. Dates and times are stored as integers
 * and exposed as text, and Body is compressed when written and decompressed when read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using Csla;
using Csla.Core;
using Csla.Data;
using Csla.Rules;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.SmartData;
using static JALRATO.Helper.Extension.jalratoExtensions;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// NEWS (editable root business object).
    /// This is a generated <see cref="NEWS"/> business object.
    /// </summary>
    /// <remarks>
    /// This class contains one child collection:
    /// <list type="bullet">
    /// <item>
    /// <term>Medias</term>
    /// <description>An editable child collection of <see cref="MEDIAs"/> objects named <see cref="Medias"/>, which is of
    /// type <see cref="MEDIAs"/>.</description>
    /// </item>
    /// </list>
    /// </remarks>
    [Serializable]
    [LanletecCommand(Desc = "News")]
    [DB(TableName = "pbs_CRM_NEWS_XXX")]
    public class NEWS : EBO<NEWS>, IEditable, ISupportQueryInfoList
    { 
        #region Init

        /// <summary>
        /// CSLA's FieldManager stores each value under one of these registered properties. LineNo
        /// is kept as an int here, but its public property exposes it as a string.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public static readonly PropertyInfo<string> CategoryProperty = RegisterProperty<string>(c => c.Category);
        public static readonly PropertyInfo<SmartDate> PostDateProperty = RegisterProperty<SmartDate>(c => c.PostDate);
        public static readonly PropertyInfo<SmartTime> PostTimeProperty = RegisterProperty<SmartTime>(c => c.PostTime);
        public static readonly PropertyInfo<string> PostedByProperty = RegisterProperty<string>(c => c.PostedBy);
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
        public static readonly PropertyInfo<string> ShortDescProperty = RegisterProperty<string>(c => c.ShortDesc);
        public static readonly PropertyInfo<string> BodyProperty = RegisterProperty<string>(c => c.Body);
        public static readonly PropertyInfo<string> SourceLinkProperty = RegisterProperty<string>(c => c.SourceLink);
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        /// <summary>
        /// Updated gets an explicit empty SmartDate as its default, so it reads as an empty date
        /// until it is loaded or set.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        /// <summary>
        /// Medias is registered as a child relationship, so CSLA treats the collection as part of
        /// this object graph rather than as a plain value.
        /// </summary>
        public static readonly PropertyInfo<MEDIAs> MediasProperty = RegisterProperty<MEDIAs>(c => c.Medias, RelationshipTypes.Child);
        public const string APICommand = "pbs_bo_crm_news";

        /// <summary>
        /// DTB reads EntityCode and writes through SetEntity. Its value is spliced into every table
        /// and stored-procedure name below, so each DataPortal hook must assign it before issuing
        /// SQL.
        /// </summary>
        internal string DTB {
          get => EntityCode;
          set => SetEntity(value);
        }
        /// <summary>
        /// Maintains metadata about <see cref="LineNo"/> property.
        /// </summary>
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo { get => GetPropertyConvert<int, string>(LineNoProperty); private set => LoadProperty(LineNoProperty, value.ToInteger()); }

        /// <summary>
        /// Category is marked required through the Rule attribute. Create sets it to an empty
        /// string and then runs the rules, so a new post needs a category before the rules are
        /// satisfied.
        /// </summary>
        [CellInfo(refType: "pbs.BO.CRM.NewsCategory", GroupName = "Post info", Tips = "Category of this post")]
        [Rule(Required = true)]
        public string Category { get => GetProperty(CategoryProperty); set => SetProperty(CategoryProperty, value); }

        /// <summary>
        /// PostDate is exposed as text. The setter converts the string into a SmartDate, and an
        /// empty string yields an empty date. FetchObject and AddInsertParameters move the value to
        /// and from an integer column.
        /// </summary>
        [CellInfo("Calendar", GroupName = "Post info")]
        public string PostDate { get => GetProperty<SmartDate>(PostDateProperty).Text; set => SetPropertyConvert(PostDateProperty, value); }
            
        /// <summary>
        /// PostTime works like PostDate but with SmartTime, and it is also stored as an integer
        /// column.
        /// </summary>
        [CellInfo(GroupName = "Post info")]
        public string PostTime { get => GetProperty<SmartTime>(PostTimeProperty).Text; set => SetPropertyConvert(PostTimeProperty, value); }
            
        [CellInfo(GroupName = "Post info")]
        public string PostedBy { get => GetProperty(PostedByProperty); set => SetProperty(PostedByProperty, value); }

        [CellInfo(GroupName = "Post content")]
        public string Title { get => GetProperty(TitleProperty); set => SetProperty(TitleProperty, value); }

        [CellInfo(ControlType = CtrlType.TextEditor, GroupName = "Post content")]
        public string ShortDesc { get => GetProperty(ShortDescProperty); set => SetProperty(ShortDescProperty, value); }

        /// <summary>
        /// Body is kept uncompressed in memory. It is compressed only as the insert and update
        /// parameter is built, and decompressed right after it is read.
        /// </summary>
        [CellInfo(ControlType = CtrlType.TextEditor, GroupName = "Post content")]
        public string Body { get => GetProperty(BodyProperty); set => SetProperty(BodyProperty, value); }
            
        [CellInfo(GroupName = "Other")]
        public string SourceLink { get => GetProperty(SourceLinkProperty); set => SetProperty(SourceLinkProperty, value); }
            
        /// <summary>
        /// The five ExtDesc fields are free-text slots. They are stored as-is, apart from trailing
        /// whitespace being trimmed on load.
        /// </summary>
        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc0 { get => GetProperty(ExtDesc0Property); set => SetProperty(ExtDesc0Property, value); }

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc1 { get => GetProperty(ExtDesc1Property); set => SetProperty(ExtDesc1Property, value); }

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc2 { get => GetProperty(ExtDesc2Property); set => SetProperty(ExtDesc2Property, value); }

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc3 { get => GetProperty(ExtDesc3Property); set => SetProperty(ExtDesc3Property, value); }

        [CellInfo(GroupName = "Extended Description")]
        public string ExtDesc4 { get => GetProperty(ExtDesc4Property); set => SetProperty(ExtDesc4Property, value); }

        /// <summary>
        /// The five ExtDate fields follow the same text-to-SmartDate conversion as PostDate.
        /// </summary>
        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate0 { get => GetProperty<SmartDate>(ExtDate0Property).Text; set => SetPropertyConvert(ExtDate0Property, value); }

        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate1 { get => GetProperty<SmartDate>(ExtDate1Property).Text; set => SetPropertyConvert(ExtDate1Property, value); }

        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate2 { get => GetProperty<SmartDate>(ExtDate2Property).Text; set => SetPropertyConvert(ExtDate2Property, value); }

        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate3 { get => GetProperty<SmartDate>(ExtDate3Property).Text; set => SetPropertyConvert(ExtDate3Property, value); }

        [CellInfo(GroupName = "Extended Date")]
        public string ExtDate4 { get => GetProperty<SmartDate>(ExtDate4Property).Text; set => SetPropertyConvert(ExtDate4Property, value); }

        /// <summary>
        /// Updated and UpdatedBy have private setters that use LoadProperty, so they do not mark
        /// the object dirty. The values actually written come from today's date and the current
        /// user in AddInsertParameters, not from these properties.
        /// </summary>
        public string Updated { get => GetProperty<SmartDate>(UpdatedProperty).Text; private set => LoadPropertyConvert(UpdatedProperty, value); }
            
        public string UpdatedBy { get => GetProperty(UpdatedByProperty); private set => LoadProperty(UpdatedByProperty, value); }
        #endregion

        #region Overrides

        /// <summary>
        /// Returns the line number text, so a fetched or created post displays as its LineNo.
        /// </summary>
        public override string ToString() => LineNo.TrimEnd();

        #endregion

        /// <summary>
        /// Create a new <see cref="NEWS"/> object.
        /// </summary>
        /// <returns>A new object containing default values.</returns>

        public static async Task<NEWS> NewNEWSAsync(string pLineNo)
        {
            // ExistsAsync returns false for a null or empty line number, so such a value always
            // passes this check and goes on to creation.
            var exisiting = await ExistsAsync(pLineNo);
            if (exisiting)
              ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(NEWS).ToString(), pLineNo));
            // DataPortal_Create is marked RunLocal, so this call builds the object without
            // touching the database.
            return await DataPortal.CreateAsync<NEWS>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Load a <see cref="NEWS"/> object from a identity value "LineNo".
        /// </summary>
        /// <returns>A object that contains the requested data.</returns>
        public static async Task<NEWS> GetNEWSAsync(string pLineNo)
        { 
            // If no row matches, FetchObject never runs, so the returned object keeps its default
            // values; its media rows are still queried.
            return await DataPortal.FetchAsync<NEWS>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Delete a <see cref="NEWS"/> object from a identity value "LineNo".
        /// </summary>
        /// <returns>The identity value of the deleted object.</returns>
        public static async Task<string> DeleteNEWSAsync(string pLineNo)
        {
            // The returned value is the input line number echoed back; it does not report whether
            // any row was removed.
            await DataPortal.DeleteAsync<NEWS>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// A Task<Boolean> determines whether the member of the item exists in the <see cref="NEWS"/> collection.
        /// </summary>
        /// <returns>true if the item contains by the collection; otherwise, false.</returns>
        public static async Task<Boolean> ExistsAsync(String pLineNo)
        {
            // An empty key short-circuits to false, so no query runs.
            if (String.IsNullOrEmpty(pLineNo))
                return false;
            // The key passes through ToInteger before it is placed in the query. The table suffix
            // comes from GetDTB() here, not from an instance's DTB.
            String sqlExists = $"SELECT COUNT(*) FROM pbs_CRM_NEWS_{GetDTB()} WHERE  LINE_NO = '{pLineNo.ToInteger()}'";
            // Any count above zero counts as existing, so duplicate rows still return true.
            return await SQLCommander.GetScalarIntegerAsync(sqlExists, "") > 0;
        }

        #region DataPortal hooks

        public async Task<IEditable> SaveBOAsync() {
            // IsDirty is overridden below to include Medias, so a change made only to the media
            // collection is enough to pass this guard.
            if (!IsDirty)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            // ApplyEdit commits any open edit level first, because CSLA refuses to save a root
            // object that is still being edited.
            ApplyEdit();
            // The caller should use the returned object, which is the result of the save.
            var resp = await SaveAsync();
            // In batch-saving mode the list cache is left alone here.
            if(!Ctx.IsBatchSavingMode)
              NEWSInfoList.InvalidateCache();
            return resp;
        }

        /// <summary>
        /// The clone becomes a new record under the current DTB. MarkNew makes the next save call
        /// DataPortal_Insert. On insert, the LineNo set here is sent as the output parameter's
        /// initial value and then replaced by the value the procedure returns.
        /// </summary>
        public Task<NEWS> CopyBOAsync(string pLineNo){
            NEWS result = this.Clone();
            result.DTB = GetDTB();
            result.LineNo = pLineNo;
            result.MarkNew();
            // Rules are rerun on the clone so its validity reflects the copied values before
            // ApplyEdit.
            result.BusinessRules.CheckRules();
            result.ApplyEdit(); //All validation is complete, so apply changes   
            return Task.FromResult(result);
        }
        [RunLocal]
        [Create]
        void DataPortal_Create(Criteria criteria)
        {
            // BypassPropertyChecks lets the setters below skip per-property rule and authorization
            // checks. The rules then run once, after all the defaults are in place.
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                // DTB is assigned before any other field, in line with every other hook that sets
                // the entity code from the criteria.
                DTB = criteria.DB;
                LineNo = criteria.LineNo.ToString();
                Category = string.Empty;
                PostDate = string.Empty;
                PostTime = string.Empty;
                PostedBy = string.Empty;
                Title = string.Empty;
                ShortDesc = string.Empty;
                Body = string.Empty;
                SourceLink = string.Empty;
                ExtDesc0 = string.Empty;
                ExtDesc1 = string.Empty;
                ExtDesc2 = string.Empty;
                ExtDesc3 = string.Empty;
                ExtDesc4 = string.Empty;
                ExtDate0 = string.Empty;
                ExtDate1 = string.Empty;
                ExtDate2 = string.Empty;
                ExtDate3 = string.Empty;
                ExtDate4 = string.Empty;
                // Updated is cleared through its private converting setter, so a new object starts
                // with an empty date.
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        void DataPortal_Fetch(Criteria criteria)
        { 
            // DTB is set inside the using block but before ExecuteFetch, because both queries
            // build their table names from it.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
              DTB = criteria.DB;
              ExecuteFetch(cn, criteria);
            }
        }
        void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                // The first command reads the news row by LINE_NO.
                cm.SetDBCommand(CommandType.Text, $"SELECT * FROM pbs_CRM_NEWS_{DTB} WHERE LINE_NO = '{criteria.LineNo}'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Only the first matching row is loaded; any further rows are ignored.
                    if (dr.Read())
                    {
                      FetchObject(dr);
                    };
                }
            }
            using (var cm = cn.CreateSQLCommand())
            {
                // The second command loads media rows whose PARENT_ID equals this line number, and
                // passes this object as their parent.
                cm.SetDBCommand(CommandType.Text, $"SELECT * FROM pbs_CRM_MEDIA_{DTB} WHERE PARENT_ID = '{criteria.LineNo}'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    Medias = MEDIAs.GetChildMEDIAs(dr, this);
            }
        }
        private void FetchObject(SafeDataReader dr)
        {
            // Fields are loaded with LoadProperty, so fetching leaves the object not dirty. Text
            // columns are trimmed of trailing whitespace, except Body, which is decompressed
            // instead.
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(CategoryProperty, dr.GetString("CATEGORY").TrimEnd());
                // Integer date and time columns are converted into SmartDate and SmartTime on
                // load.
                LoadPropertyConvert<SmartDate, int>(PostDateProperty, dr.GetInt32("POST_DATE"));
                LoadPropertyConvert<SmartTime, int>(PostTimeProperty, dr.GetInt32("POST_TIME"));
                LoadProperty(PostedByProperty, dr.GetString("POSTED_BY").TrimEnd());
                LoadProperty(TitleProperty, dr.GetString("TITLE").TrimEnd());
                LoadProperty(ShortDescProperty, dr.GetString("SHORT_DESC").TrimEnd());
                LoadProperty(BodyProperty, dr.GetString("BODY").Decompress());
                LoadProperty(SourceLinkProperty, dr.GetString("SOURCE_LINK").TrimEnd());
                LoadProperty(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
                LoadProperty(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
                LoadProperty(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
                LoadProperty(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
                LoadProperty(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
                LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
                LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
                LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
                LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        protected override void DataPortal_Insert()
        {
            // Both the parent and the children use one connection. The children are written after
            // ExecuteInsert has replaced LineNo with the database value, so their parent link can
            // use it.
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
                Medias.Update(cn, this);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand())
            {
                cm.SetDBCommand(CommandType.StoredProcedure, $"pbs_CRM_NEWS_{DTB}_Insert");
                // @LINE_NO is an output parameter; its initial value is the current LineNo
                // converted to an integer.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                // After execution, LineNo takes the identity value the stored procedure returned.
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }
        /// <summary>
        /// Insert and update share this parameter list, so any new column must be added both here
        /// and in both stored procedures.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@CATEGORY", ReadProperty(CategoryProperty));
            // SmartDate and SmartTime values are converted back to integers for the stored
            // procedure.
            cm.Parameters.AddWithValue("@POST_DATE", ReadPropertyConvert<SmartDate, int>(PostDateProperty));
            cm.Parameters.AddWithValue("@POST_TIME", ReadPropertyConvert<SmartTime, int>(PostTimeProperty));
            cm.Parameters.AddWithValue("@POSTED_BY", ReadProperty(PostedByProperty));
            cm.Parameters.AddWithValue("@TITLE", ReadProperty(TitleProperty));
            cm.Parameters.AddWithValue("@SHORT_DESC", ReadProperty(ShortDescProperty));
            cm.Parameters.AddWithValue("@BODY", ReadProperty(BodyProperty).Compress());
            cm.Parameters.AddWithValue("@SOURCE_LINK", ReadProperty(SourceLinkProperty));
            cm.Parameters.AddWithValue("@EXT_DESC0", ReadProperty(ExtDesc0Property));
            cm.Parameters.AddWithValue("@EXT_DESC1", ReadProperty(ExtDesc1Property));
            cm.Parameters.AddWithValue("@EXT_DESC2", ReadProperty(ExtDesc2Property));
            cm.Parameters.AddWithValue("@EXT_DESC3", ReadProperty(ExtDesc3Property));
            cm.Parameters.AddWithValue("@EXT_DESC4", ReadProperty(ExtDesc4Property));
            cm.Parameters.AddWithValue("@EXT_DATE0", ReadPropertyConvert<SmartDate, int>(ExtDate0Property));
            cm.Parameters.AddWithValue("@EXT_DATE1", ReadPropertyConvert<SmartDate, int>(ExtDate1Property));
            cm.Parameters.AddWithValue("@EXT_DATE2", ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
            cm.Parameters.AddWithValue("@EXT_DATE3", ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
            cm.Parameters.AddWithValue("@EXT_DATE4", ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
            // UPDATED is always today's date converted with ToSunDate, and UPDATED_BY is the
            // current user code, whatever the properties hold.
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // Unlike insert, update passes @LINE_NO as a plain input parameter and never
                    // changes LineNo.
                    cm.SetDBCommand(CommandType.StoredProcedure, $"pbs_CRM_NEWS_{DTB}_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
                // Media changes are saved on the same connection right after the news row.
                Medias.Update(cn, this);
            }
        }

        void DataPortal_Delete(Criteria criteria)
        { 
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                using (var cm = cn.CreateSQLCommand())
                {
                    // Both DELETE statements are sent in one command text separated by a
                    // semicolon, removing the news row and its media rows together.
                    cm.CommandText = $"DELETE FROM pbs_CRM_NEWS_{DTB} WHERE LINE_NO = {criteria.LineNo};";
                    cm.CommandText += $"DELETE FROM pbs_CRM_MEDIA_{DTB} WHERE PARENT_ID= {criteria.LineNo}";
                    cm.ExecuteNonQuery();
                }
            }
        }
            
        [TableRangeInfo("Links")]
        public MEDIAs Medias {
            get {
                // A new or copied object may never have had Medias loaded. In that case an empty
                // child collection is created on first access, through the setter, which raises a
                // property-changed event.
                if (!FieldManager.FieldExists(MediasProperty))
                {
                    Medias = MEDIAs.NewChildMEDIAs(this);
                }
                return GetProperty(MediasProperty); }
            // LoadProperty stores the collection without marking this object dirty, and
            // OnPropertyChanged notifies bound views of the replacement.
            private set { LoadProperty(MediasProperty, value); OnPropertyChanged(MediasProperty); }
        }

        /// <summary>
        /// Validity also requires the media collection to be valid. Browsable(false) keeps these
        /// overrides out of bound property grids.
        /// </summary>
        [Browsable(false)]
        public override bool IsValid => base.IsValid && Medias.IsValid;

        /// <summary>
        /// Dirtiness also counts changes in the media collection, which lets SaveBOAsync save a
        /// post when only its media changed.
        /// </summary>
        [Browsable(false)]
        public override bool IsDirty => base.IsDirty || Medias.IsDirty;
        /// <summary>
        /// Retrieve a list of info
        /// </summary>
        /// <returns></returns>
        public async Task<System.Collections.IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            // Delegates to NEWSInfoList, whose cache SaveBOAsync invalidates after saves.
            return await NEWSInfoList.GetInfoListAsync(pFilters);
        }
        #endregion

        #region Criteria
        /// <summary>
        /// Criteria of <see cref="NEWS"/> object.
        /// </summary>
      [Serializable]
      private class Criteria : CRB<Criteria>
      {
        /// <summary>
        /// Criteria stores LineNo as an int but exposes it as a string, so the value the hooks put
        /// into SQL has passed through ToInteger.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        public string LineNo { get => ReadProperty(LineNoProperty).ToString(); private set => LoadProperty(LineNoProperty, value.ToInteger()); }
        internal Criteria(String pLineNo)
        {
          // DB holds the master entity code for the NEWS type. Each DataPortal hook copies it into
          // DTB.
          DB = Ctx.EntityInfo.GetMasterEntityCode(typeof(NEWS));
          LineNo = pLineNo;
        }
        /// <summary>
        /// Returns the line number text, matching NEWS.ToString.
        /// </summary>
        public override string ToString() => LineNo.TrimEnd();
      }
      #endregion
    }
}
