/*
 * Editable business object for one media-link row, keyed by an integer line number and stored in a
 * table named pbs_CRM_MEDIA_ plus an entity code. The static factory methods go through the CSLA
 * DataPortal to the private create, fetch and delete handlers, passing a nested Criteria that
 * carries the entity code and the line number. SaveBOAsync drives DataPortal_Insert or
 * DataPortal_Update, which call stored procedures named from the same entity code. A separate
 * child path (NewChildMEDIA, GetChildMEDIA, Insert, Update, DeleteSelf) persists rows on a
 * connection the caller supplies. Fetch and child loading share FetchObject, and insert and update
 * share AddInsertParameters, so a column change must be made in both places of each pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.ComponentModel;
using Csla;
using Csla.Data;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Exceptions;
using JALRATO.SmartData;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.CORE.Services;
using JALRATO.Database;
using JALRATO.Interfaces;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// Media Link
    /// </summary>	
	/// <remarks>
	/// The following entities are implemented by this object:
	/// <list type="bullet">
	///   <item>
	///     <description>Master edit (<see cref="MEDIA"/> class)</description>
	///   </item>
    /// </list>
	/// </remarks>
	[Serializable()]
    [LanletecCommand(Desc = "Media Link")]
    [DB(TableName = "pbs_CRM_MEDIA_XXX")]
    public class MEDIA : EBO<MEDIA>, IInfo
	{
        public const string APICommand = "pbs_bo_crm_media";

        /// <summary>
        /// The line number is stored as an int but exposed as a string. The internal setter
        /// converts the text with ToInteger, and the getter converts the int back to text.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(true, true)]
        [CellInfo(Hidden = true)]
        public string LineNo
		{
		    get { return GetPropertyConvert<int, string>(LineNoProperty); }
            internal set { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
		}

        public static readonly PropertyInfo<string> ParentIdProperty = RegisterProperty<string>(c => c.ParentId);
        [CellInfo(GroupName = "Media Info")]
        public string ParentId
        {
            get { return GetProperty<string>(ParentIdProperty); }
            set { SetProperty<string>(ParentIdProperty, value); }
        }

        public static readonly PropertyInfo<string> MediaNameProperty = RegisterProperty<string>(c => c.MediaName);
        [CellInfo(GroupName = "Media Info")]
        public string MediaName
        {
            get { return GetProperty<string>(MediaNameProperty); }
            set { SetProperty<string>(MediaNameProperty, value); }
        }

        public static readonly PropertyInfo<string> MediaTypeProperty = RegisterProperty<string>(c => c.MediaType);
        [CellInfo(GroupName = "Media Info")]
        public string MediaType
        {
            get { return GetProperty<string>(MediaTypeProperty); }
            set { SetProperty<string>(MediaTypeProperty, value); }
        }

        public static readonly PropertyInfo<string> DescriptnProperty = RegisterProperty<string>(c => c.Descriptn);
        [CellInfo(GroupName = "Media Info")]
        public string Descriptn
        {
            get { return GetProperty<string>(DescriptnProperty); }
            set { SetProperty<string>(DescriptnProperty, value); }
        }

        public static readonly PropertyInfo<string> UrlProperty = RegisterProperty<string>(c => c.Url);
        /// <summary>
        /// The Required rule makes a freshly created object invalid until Url is given a value,
        /// because DataPortal_Create sets it to an empty string.
        /// </summary>
        [Rule(Required = true)]
        [CellInfo(GroupName = "Media Info")]
        public string Url
        {
            get { return GetProperty<string>(UrlProperty); }
            set { SetProperty<string>(UrlProperty, value); }
        }

        /// <summary>
        /// Registered with an empty SmartDate as default and exposed through its Text. FetchObject
        /// loads it from an integer column, and every insert or update writes today's date
        /// converted with ToSunDate.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
        [CellInfo(Hidden = true)]
        public string Updated
        {
            get { return GetProperty<SmartDate>(UpdatedProperty).Text; }
            private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(Hidden = true)]
        public string UpdatedBy
        {
            get { return GetProperty<string>(UpdatedByProperty); }
            private set { LoadProperty<string>(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Reads EntityCode and writes through SetEntity. Its value becomes the table and
        /// stored-procedure suffix in ExecuteInsert, ExecuteUpdate and DeleteSelf, so it must be
        /// set before any of them run.
        /// </summary>
        internal string DTB
        {
		    get { return EntityCode; }
            set { SetEntity(value); }
        }
        #region SmartInfoCache

        public override string ToString()
		{
			return LineNo.TrimEnd();
		}

        string IInfo.Code
        {
            get { return LineNo; }
        }

        string IInfo.Description
        {
            get { return Descriptn; }
        }

        string IInfo.Lookup
        {
            // Type and name joined by a dot, for example type "VIDEO" and name "Intro" give
            // "VIDEO.Intro".
            get { return MediaType + "." + MediaName; }
        }

        string IInfo.Status
        {
            get { return string.Empty; }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// A line number that already exists stops with a business-rule error before anything is
        /// created. ExistsAsync answers false for null or empty input, so a blank line number
        /// always goes on to DataPortal.Create.
        /// </summary>
        public static async Task<MEDIA> NewMEDIAAsync(string pLineNo)
        {
            if (await ExistsAsync(pLineNo))
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(MEDIA).ToString(), pLineNo));
            }
            return DataPortal.Create<MEDIA>(new Criteria(pLineNo));
        }

        public static async Task<MEDIA> GetMEDIAAsync(string pLineNo)
        {
            return await DataPortal.FetchAsync<MEDIA>(new Criteria(pLineNo));
        }

        public static async Task<string> DeleteMEDIAAsync(string pLineNo)
        {
            await DataPortal.DeleteAsync<MEDIA>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Null or empty input returns false without touching the database. Otherwise it counts the
        /// rows whose LINE_NO equals the input converted to an integer, in the table suffixed by
        /// GetDTB(), and reports whether the count is above zero.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo))
            {
                return false;
            }
            return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_CRM_MEDIA_" + GetDTB() + " WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'", "") > 0;
        }

        /// <summary>
        /// Unchanged objects and objects that fail validation are rejected before ApplyEdit commits
        /// pending edits and SaveAsync persists the object. The value returned is the object
        /// SaveAsync gives back, not necessarily this instance.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            }
            if (!IsSavable)
            {
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            }

            ApplyEdit();
            var cm = await SaveAsync();

            // The cached MEDIAInfoList is invalidated after each save so later reads see the
            // change. In batch saving mode this step is skipped and the cache is left as it is.
            if (!Ctx.IsBatchSavingMode)
            {
                MEDIAInfoList.InvalidateCache();
            }

            return cm;
        }

        /// <summary>
        /// The clone is pointed at the master entity code and given the new line number. MarkNew
        /// makes its next save take the insert path instead of updating the source row. Rules are
        /// re-checked and edits applied before the copy is returned as an already completed task,
        /// since nothing is awaited.
        /// </summary>
        public Task<MEDIA> CopyBOAsync(string pLineNo)
        {
            var obj = Clone();
            obj.DTB = Ctx.EntityInfo.GetMasterEntityCode(typeof(MEDIA));
            obj.LineNo = pLineNo;
            obj.MarkNew();
            obj.BusinessRules.CheckRules();
            obj.ApplyEdit();
            return Task.FromResult(obj);
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Carries the entity code (taken from GetDTB() when constructed) and the line number held
        /// as an int. Because LineNo reads the int back with ToString, the text it returns may
        /// differ from the text passed in.
        /// </summary>
        [Serializable()]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty<int>(LineNoProperty).ToString(); }
                private set { LoadProperty<int>(LineNoProperty, value.ToInteger()); }
            }

            internal Criteria(string pLineNo)
            {
                DB = GetDTB();
                LineNo = pLineNo;
            }

            internal Dictionary<string, string> GetFilter()
            {
                // Single-entry filter keyed "LineNo", matched without regard to case.
                return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "LineNo", LineNo } };
            }

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        /// <summary>
        /// RunLocal keeps creation on the client without a data-portal round trip. All fields are
        /// set inside BypassPropertyChecks so no rule runs per assignment. CheckRules then runs
        /// once at the end, which leaves the object invalid because Url is empty.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                SetDefaultValues();
                DTB = criteria.DB;
                LineNo = criteria.LineNo;
                ParentId = string.Empty;
                MediaName = string.Empty;
                MediaType = string.Empty;
                Descriptn = string.Empty;
                Url = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB is copied from the criteria before reading, so a later update or delete targets the
        /// same table. When no row matches, dr.Read() is false and the object keeps its default
        /// values without raising an error.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_MEDIA_" + criteria.DB + " WHERE  LINE_NO = '" + criteria.LineNo + "'");

                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (dr.Read())
                    {
                        FetchObject(dr);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by DataPortal_Fetch and GetChildMEDIA. SafeDataReader turns database nulls into
        /// empty or zero values, and trailing whitespace is trimmed from every string column.
        /// Loading happens inside BypassPropertyChecks so no rules fire per field.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(ParentIdProperty, dr.GetString("PARENT_ID").TrimEnd());
                LoadProperty(MediaNameProperty, dr.GetString("MEDIA_NAME").TrimEnd());
                LoadProperty(MediaTypeProperty, dr.GetString("MEDIA_TYPE").TrimEnd());
                LoadProperty(DescriptnProperty, dr.GetString("DESCRIPTN").TrimEnd());
                LoadProperty(UrlProperty, dr.GetString("URL").TrimEnd());
                LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }

        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_MEDIA_" + DTB + "_Insert");

                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();

                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Used by both insert and update. Updated and UpdatedBy are not read from the properties:
        /// every save stamps today's date and the current user code instead.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@PARENT_ID", ReadProperty(ParentIdProperty));
            cm.Parameters.AddWithValue("@MEDIA_NAME", ReadProperty(MediaNameProperty));
            cm.Parameters.AddWithValue("@MEDIA_TYPE", ReadProperty(MediaTypeProperty));
            cm.Parameters.AddWithValue("@DESCRIPTN", ReadProperty(DescriptnProperty));
            cm.Parameters.AddWithValue("@URL", ReadProperty(UrlProperty));
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteUpdate(cn);
            }
        }

        private void ExecuteUpdate(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_MEDIA_" + DTB + "_Update");

                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes from the table named by the criteria's entity code, matching the line number
        /// carried in the criteria.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_MEDIA_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Child

        /// <summary>
        /// Exposes rule checking to the rest of the assembly, for example after GetChildMEDIA loads
        /// a row.
        /// </summary>
        internal void CheckRules()
        {
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// MarkAsChild makes the object persist through the connection-based Insert, Update and
        /// DeleteSelf methods rather than through its own data portal calls.
        /// </summary>
        internal static MEDIA NewChildMEDIA(string pParentId)
        {
            var obj = DataPortal.CreateChild<MEDIA>();
            obj.ParentId = pParentId;
            obj.MarkAsChild();
            return obj;
        }

        /// <summary>
        /// Reads the row the reader is currently positioned on. MarkOld makes a later save take the
        /// update path instead of inserting, and the rules are then checked against the loaded
        /// values.
        /// </summary>
        internal static MEDIA GetChildMEDIA(SafeDataReader dr, bool SuppressValidation)
        {
            var obj = DataPortal.CreateChild<MEDIA>();
            obj.FetchObject(dr);
            obj.MarkAsChild();
            obj.MarkOld();
            obj.CheckRules();
            return obj;
        }

        internal void DeleteSelf(IDbConnection cn)
        {
            // A new object was never stored, so there is nothing to delete.
            if (IsNew) return;

            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandText = "DELETE FROM pbs_CRM_MEDIA_" + DTB + " WHERE LINE_NO = " + LineNo + " ";
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Clean objects are skipped. After the insert, MarkOld makes the next change go through
        /// Update.
        /// </summary>
        internal void Insert(IDbConnection cn)
        {
            if (!IsDirty) return;

            ExecuteInsert(cn);
            MarkOld();
        }

        /// <summary>
        /// Clean objects are skipped, and MarkOld clears the dirty state once the update has been
        /// written.
        /// </summary>
        internal void Update(IDbConnection cn)
        {
            if (!IsDirty) return;

            ExecuteUpdate(cn);
            MarkOld();
        }

        #endregion
    }
}
