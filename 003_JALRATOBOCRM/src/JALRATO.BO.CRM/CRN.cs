/*
 * Defines an editable CSLA business object for one numbered customer-concern record, stored in a
 * table named "pbs_CRM_CRN_" followed by an entity code. The static factory methods wrap a line
 * number in the private Criteria and hand it to DataPortal, which calls the matching
 * DataPortal_Create, DataPortal_Fetch or DataPortal_Delete method here; saving a new or dirty
 * object runs DataPortal_Insert or DataPortal_Update. The entity code held in DTB picks the table
 * and the stored procedure names, so it must be set before any SQL runs. Date fields are kept as
 * SmartDate, shown as text and stored as integers. A successful save clears the CRNInfoList cache
 * unless batch saving is on.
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
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JALRATO.BO.CRM
{
    [Serializable]
    [LanletecCommand(Desc = "Customer Concern")]
    [DB(TableName = "pbs_CRM_CRN_XXX")]
    public class CRN : EBO<CRN>, IEditable, ISupportQueryInfoList
    {
        #region 基本方法

        /// <summary>
        /// Holds the entity code through EntityCode and SetEntity. Every table and stored procedure
        /// name is "pbs_CRM_CRN_" followed by this value, so create and fetch copy it from
        /// criteria.DB and CopyBOAsync sets it from GetDTB() before any SQL is built.
        /// </summary>
        private string DTB
        {
            get { return EntityCode; }
            set { SetEntity(value); }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The line number is stored as an int but exposed as a string. The private setter converts
        /// with ToInteger, so only fetch, create, copy and the insert read-back can change it.
        /// DataObjectField(true, true) marks it as the key and identity column.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
        [DataObjectField(true, true)]
        [CellInfo(Hidden=true)]
        public string LineNo
        {
            get { return GetPropertyConvert<int, string>(LineNoProperty); }
            private set { LoadProperty(LineNoProperty, value.ToInteger()); }

        }
        public static readonly PropertyInfo<string> CusCodeProperty = RegisterProperty<string>(c => c.CusCode);
        [CellInfo("CUS", CellDataType.String, Tips="Customer Code",GroupName="Customer Info")]
        
        public string CusCode
        {
            get { return GetProperty(CusCodeProperty); }
            set { SetProperty(CusCodeProperty, value); }

        }
        public static readonly PropertyInfo<string> ProspectIdProperty = RegisterProperty<string>(c => c.ProspectId);
        [CellInfo("pbs.BO.CRM.PROS", CellDataType.String, Tips="Prospect ID",GroupName="Customer Info")]
        
        public string ProspectId
        {
            get { return GetProperty(ProspectIdProperty); }
            set { SetProperty(ProspectIdProperty, value); }

        }
        public static readonly PropertyInfo<string> ProductTypeProperty = RegisterProperty<string>(c => c.ProductType);
        [CellInfo(Tips="Product Type",GroupName="Concern")]
        
        public string ProductType
        {
            get { return GetProperty(ProductTypeProperty); }
            set { SetProperty(ProductTypeProperty, value); }

        }
        public static readonly PropertyInfo<string> PriceProperty = RegisterProperty<string>(c => c.Price);
        [CellInfo(Tips="Price range",GroupName="Concern")]
        
        public string Price
        {
            get { return GetProperty(PriceProperty); }
            set { SetProperty(PriceProperty, value); }

        }
        public static readonly PropertyInfo<string> LocationProperty = RegisterProperty<string>(c => c.Location);
        [CellInfo(GroupName="Concern")]
        
        public string Location
        {
            get { return GetProperty(LocationProperty); }
            set { SetProperty(LocationProperty, value); }

        }
        public static readonly PropertyInfo<string> Concern01Property = RegisterProperty<string>(c => c.Concern01);
        [CellInfo(GroupName="Concern")]
        
        public string Concern01
        {
            get { return GetProperty(Concern01Property); }
            set { SetProperty(Concern01Property, value); }

        }
        public static readonly PropertyInfo<string> Concern02Property = RegisterProperty<string>(c => c.Concern02);
        [CellInfo(GroupName="Concern")]
        
        public string Concern02
        {
            get { return GetProperty(Concern02Property); }
            set { SetProperty(Concern02Property, value); }

        }
        public static readonly PropertyInfo<string> Concern03Property = RegisterProperty<string>(c => c.Concern03);
        [CellInfo(GroupName="Concern")]
        
        public string Concern03
        {
            get { return GetProperty(Concern03Property); }
            set { SetProperty(Concern03Property, value); }

        }
        public static readonly PropertyInfo<string> Concern04Property = RegisterProperty<string>(c => c.Concern04);
        [CellInfo(GroupName="Concern")]
        
        public string Concern04
        {
            get { return GetProperty(Concern04Property); }
            set { SetProperty(Concern04Property, value); }

        }
        public static readonly PropertyInfo<string> Concern05Property = RegisterProperty<string>(c => c.Concern05);
        [CellInfo(GroupName="Concern")]
        
        public string Concern05
        {
            get { return GetProperty(Concern05Property); }
            set { SetProperty(Concern05Property, value); }

        }
        public static readonly PropertyInfo<string> Concern06Property = RegisterProperty<string>(c => c.Concern06);
        [CellInfo(GroupName="Concern")]
        
        public string Concern06
        {
            get { return GetProperty(Concern06Property); }
            set { SetProperty(Concern06Property, value); }

        }
        public static readonly PropertyInfo<string> Concern07Property = RegisterProperty<string>(c => c.Concern07);
        [CellInfo(GroupName="Concern")]
        
        public string Concern07
        {
            get { return GetProperty(Concern07Property); }
            set { SetProperty(Concern07Property, value); }

        }
        public static readonly PropertyInfo<string> Concern08Property = RegisterProperty<string>(c => c.Concern08);
        [CellInfo(GroupName="Concern")]
        
        public string Concern08
        {
            get { return GetProperty(Concern08Property); }
            set { SetProperty(Concern08Property, value); }

        }
        public static readonly PropertyInfo<string> Concern09Property = RegisterProperty<string>(c => c.Concern09);
        [CellInfo(GroupName="Concern")]
        
        public string Concern09
        {
            get { return GetProperty(Concern09Property); }
            set { SetProperty(Concern09Property, value); }

        }
        public static readonly PropertyInfo<string> Concern10Property = RegisterProperty<string>(c => c.Concern10);
        [CellInfo(GroupName="Concern")]
        
        public string Concern10
        {
            get { return GetProperty(Concern10Property); }
            set { SetProperty(Concern10Property, value); }

        }
        /// <summary>
        /// The value is held as a SmartDate and exposed through its Text. The setter converts the
        /// incoming string, and DataPortal_Create assigns string.Empty so the date starts out
        /// blank. The database column is an integer, converted when fetched and when insert or
        /// update parameters are built.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> RecordDateProperty = RegisterProperty<SmartDate>(c => c.RecordDate);
        [CellInfo("Calendar", CellDataType.String, GroupName="Record Info")]
        
        public string RecordDate
        {
            get { return GetProperty(RecordDateProperty).Text; }
            set { SetPropertyConvert(RecordDateProperty, value); }

        }
        public static readonly PropertyInfo<string> RecordSourceProperty = RegisterProperty<string>(c => c.RecordSource);
        [CellInfo(GroupName="Record Info")]
        
        public string RecordSource
        {
            get { return GetProperty(RecordSourceProperty); }
            set { SetProperty(RecordSourceProperty, value); }

        }
        public static readonly PropertyInfo<string> RecorderProperty = RegisterProperty<string>(c => c.Recorder);
        [CellInfo("JALRATO.BO.HR.EMP", CellDataType.String, Tips="Employee code of recorder",GroupName="Record Info")]
        
        public string Recorder
        {
            get { return GetProperty(RecorderProperty); }
            set { SetProperty(RecorderProperty, value); }

        }
        public static readonly PropertyInfo<string> ExtDesc0Property = RegisterProperty<string>(c => c.ExtDesc0);
        [CellInfo(GroupName="Extended Description")]
        
        public string ExtDesc0
        {
            get { return GetProperty(ExtDesc0Property); }
            set { SetProperty(ExtDesc0Property, value); }

        }
        public static readonly PropertyInfo<string> ExtDesc1Property = RegisterProperty<string>(c => c.ExtDesc1);
        [CellInfo(GroupName="Extended Description")]
        
        public string ExtDesc1
        {
            get { return GetProperty(ExtDesc1Property); }
            set { SetProperty(ExtDesc1Property, value); }

        }
        public static readonly PropertyInfo<string> ExtDesc2Property = RegisterProperty<string>(c => c.ExtDesc2);
        [CellInfo(GroupName="Extended Description")]
        
        public string ExtDesc2
        {
            get { return GetProperty(ExtDesc2Property); }
            set { SetProperty(ExtDesc2Property, value); }

        }
        public static readonly PropertyInfo<string> ExtDesc3Property = RegisterProperty<string>(c => c.ExtDesc3);
        [CellInfo(GroupName="Extended Description")]
        
        public string ExtDesc3
        {
            get { return GetProperty(ExtDesc3Property); }
            set { SetProperty(ExtDesc3Property, value); }

        }
        public static readonly PropertyInfo<string> ExtDesc4Property = RegisterProperty<string>(c => c.ExtDesc4);
        [CellInfo(GroupName="Extended Description")]
        
        public string ExtDesc4
        {
            get { return GetProperty(ExtDesc4Property); }
            set { SetProperty(ExtDesc4Property, value); }

        }
        public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
        [CellInfo("Calendar", CellDataType.String, GroupName="Extended Date")]
        
        public string ExtDate0
        {
            get { return GetProperty(ExtDate0Property).Text; }
            set { SetPropertyConvert(ExtDate0Property, value); }

        }
        public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
        [CellInfo("Calendar", CellDataType.String, GroupName="Extended Date")]
        
        public string ExtDate1
        {
            get { return GetProperty(ExtDate1Property).Text; }
            set { SetPropertyConvert(ExtDate1Property, value); }

        }
        public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
        [CellInfo("Calendar", CellDataType.String, GroupName="Extended Date")]
        
        public string ExtDate2
        {
            get { return GetProperty(ExtDate2Property).Text; }
            set { SetPropertyConvert(ExtDate2Property, value); }

        }
        public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
        [CellInfo("Calendar", CellDataType.String, GroupName="Extended Date")]
        
        public string ExtDate3
        {
            get { return GetProperty(ExtDate3Property).Text; }
            set { SetPropertyConvert(ExtDate3Property, value); }

        }
        public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
        [CellInfo("Calendar", CellDataType.String, GroupName="Extended Date")]
        
        public string ExtDate4
        {
            get { return GetProperty(ExtDate4Property).Text; }
            set { SetPropertyConvert(ExtDate4Property, value); }

        }
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        [CellInfo(ControlType=CtrlType.TextBox, GroupName="Customer Info")]
        
        public string Notes
        {
            get { return GetProperty(NotesProperty); }
            set { SetProperty(NotesProperty, value); }

        }
        /// <summary>
        /// Unlike the other dates, this one is registered with an explicit default of new
        /// SmartDate(). Its private setter uses LoadPropertyConvert, which sets the value without
        /// running rules or marking the object dirty. Saves never send this property:
        /// AddInsertParameters writes today's date instead.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty, new SmartDate());
        [CellInfo(Hidden=true)]
        public string Updated
        {
            get { return GetProperty(UpdatedProperty).Text; }
            private set { LoadPropertyConvert(UpdatedProperty, value); }

        }
        /// <summary>
        /// Loaded only from the database or by DataPortal_Create. Saves write the current user code
        /// to UPDATED_BY, not this value, so after a save the property still holds what was last
        /// fetched.
        /// </summary>
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        [CellInfo(Hidden=true)]
        public string UpdatedBy
        {
            get { return GetProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }

        }
        #endregion

        #region Overrides
        
        /// <summary>
        /// Uses the line number as the display text. TrimEnd removes any trailing blanks, although
        /// the int-backed getter does not add any.
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        /// <summary>
        /// Gives the base class the name of the property to use as the document link field, which
        /// is ProspectId.
        /// </summary>
        protected override string DocLinkField()
        {
            return "ProspectId";
        }
        #endregion

        #region Factory Methods

        public CRN() { }

        /// <summary>
        /// Stops with an AlreadyExists business-rule message when a row with this line number is
        /// already in the table. Otherwise it runs DataPortal_Create locally. The number given here
        /// is not final: on insert, the stored procedure's output parameter replaces LineNo.
        /// </summary>
        public static async Task<CRN> NewCRNAsync(string pLineNo)
        {
            if (await ExistsAsync(pLineNo)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(CRN).ToString(), pLineNo));
            return await DataPortal.CreateAsync<CRN>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Runs DataPortal_Fetch. When no row matches, FetchObject is skipped and the object comes
        /// back with its registered defaults rather than an error, so callers cannot tell a missing
        /// record from an empty one by the call alone.
        /// </summary>
        public static async Task<CRN> GetCRNAsync(string pLineNo)
        {
            return await DataPortal.FetchAsync<CRN>(new Criteria(pLineNo));
        }

        /// <summary>
        /// Runs DataPortal_Delete and returns the number it was given. The return value does not
        /// show whether a row was actually removed.
        /// </summary>
        public static async Task<string> DeleteCRNAsync(string pLineNo)
        {
            await DataPortal.DeleteAsync<CRN>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// Returns false for a null or empty number without touching the database. Otherwise it
        /// counts rows whose LINE_NO matches the number's integer form: a count of 1 gives true and
        /// a count of 0 gives false. The table suffix comes from the static GetDTB(), not from any
        /// instance's DTB.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo)) return false;
            return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_CRM_CRN_" + GetDTB() + " WHERE  LINE_NO = '" + pLineNo.ToInteger() + "'") > 0;
        }
        #endregion

        /// <summary>
        /// The checks run in a fixed order: stop if nothing changed, stop if rules make the object
        /// unsavable, then ApplyEdit to commit any open edit level before SaveAsync. SaveAsync
        /// returns the saved object, which callers should use from then on. The list cache is
        /// cleared only outside batch saving mode, so batch callers must refresh CRNInfoList
        /// themselves.
        /// </summary>
        public async Task<IEditable> SaveBOAsync()
        {
            if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
            ApplyEdit();
            var result = await base.SaveAsync();
            if (!Ctx.IsBatchSavingMode) CRNInfoList.InvalidateCache();
            return result;
        }

        /// <summary>
        /// Builds a new record from a clone of this one. The copy gets the current entity code and
        /// the requested line number, and MarkNew makes the next save an insert rather than an
        /// update. Rules are rechecked because the key changed, and ApplyEdit commits the state. No
        /// I/O happens here, so the method returns a completed task.
        /// </summary>
        public Task<CRN> CopyBOAsync(string pLineNo)
        {
            var result = Clone();
            result.DTB = GetDTB();
            result.LineNo = pLineNo;
            result.MarkNew();
            result.BusinessRules.CheckRules();
            result.ApplyEdit();
            return Task.FromResult(result);
        }

        #region Data Access Methods

        /// <summary>
        /// Carries the line number, as an int, into the data portal methods. The entity code is
        /// read from its DB member, which it inherits from CRB. Because the getter formats the
        /// stored int, LineNo gives the integer text, not the exact string passed in.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
        {
            public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
            public string LineNo
            {
                get { return ReadProperty(LineNoProperty).ToString(); }
                private set { LoadProperty(LineNoProperty, value.ToInteger()); }
            }

            internal Criteria(string pLineNo)
            {
                LineNo = pLineNo;
            }

            public override string ToString()
            {
                return LineNo.TrimEnd();
            }
        }

        /// <summary>
        /// RunLocal runs creation on the client without a data portal round trip. Every field is
        /// set to an empty string inside BypassPropertyChecks, so no rule runs and no change notice
        /// fires for each assignment. CheckRules then evaluates the whole blank object once, so a
        /// new record shows its broken rules right away.
        /// </summary>
        [RunLocal]
        [Create]
        private void DataPortal_Create(Criteria criteria)
        {
            using (BypassPropertyChecks)
            {
                DTB = criteria.DB;
                LineNo = criteria.LineNo.ToString();
                CusCode = string.Empty;
                ProspectId = string.Empty;
                ProductType = string.Empty;
                Price = string.Empty;
                Location = string.Empty;
                Concern01 = string.Empty;
                Concern02 = string.Empty;
                Concern03 = string.Empty;
                Concern04 = string.Empty;
                Concern05 = string.Empty;
                Concern06 = string.Empty;
                Concern07 = string.Empty;
                Concern08 = string.Empty;
                Concern09 = string.Empty;
                Concern10 = string.Empty;
                RecordDate = string.Empty;
                RecordSource = string.Empty;
                Recorder = string.Empty;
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
                Notes = string.Empty;
                Updated = string.Empty;
                UpdatedBy = string.Empty;
            }
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// DTB must be assigned before ExecuteFetch, because the SELECT builds its table name from
        /// it.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                DTB = criteria.DB;
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Reads at most one row: only the first row returned is loaded. SafeDataReader gives
        /// default values for database nulls, so a null text column becomes an empty string and a
        /// null date column becomes 0 before conversion.
        /// </summary>
        private void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.Text, "SELECT * FROM pbs_CRM_CRN_" + DTB + " WHERE  LINE_NO = '" + criteria.LineNo + "'");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    if (dr.Read()) FetchObject(dr);
                }
            }
        }

        /// <summary>
        /// LoadProperty does not run rules or mark the object dirty, so a fetched object starts
        /// clean and SaveBOAsync will refuse it until a property is edited. Text values are
        /// TrimEnd'ed, so trailing blanks stored in a column never reach the properties. Integer
        /// date columns become SmartDate values through LoadPropertyConvert.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            using (BypassPropertyChecks)
            {
                LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
                LoadProperty(CusCodeProperty, dr.GetString("CUS_CODE").TrimEnd());
                LoadProperty(ProspectIdProperty, dr.GetString("PROSPECT_ID").TrimEnd());
                LoadProperty(ProductTypeProperty, dr.GetString("PRODUCT_TYPE").TrimEnd());
                LoadProperty(PriceProperty, dr.GetString("PRICE").TrimEnd());
                LoadProperty(LocationProperty, dr.GetString("LOCATION").TrimEnd());
                LoadProperty(Concern01Property, dr.GetString("CONCERN01").TrimEnd());
                LoadProperty(Concern02Property, dr.GetString("CONCERN02").TrimEnd());
                LoadProperty(Concern03Property, dr.GetString("CONCERN03").TrimEnd());
                LoadProperty(Concern04Property, dr.GetString("CONCERN04").TrimEnd());
                LoadProperty(Concern05Property, dr.GetString("CONCERN05").TrimEnd());
                LoadProperty(Concern06Property, dr.GetString("CONCERN06").TrimEnd());
                LoadProperty(Concern07Property, dr.GetString("CONCERN07").TrimEnd());
                LoadProperty(Concern08Property, dr.GetString("CONCERN08").TrimEnd());
                LoadProperty(Concern09Property, dr.GetString("CONCERN09").TrimEnd());
                LoadProperty(Concern10Property, dr.GetString("CONCERN10").TrimEnd());
                LoadPropertyConvert(RecordDateProperty, dr.GetInt32("RECORD_DATE"));
                LoadProperty(RecordSourceProperty, dr.GetString("RECORD_SOURCE").TrimEnd());
                LoadProperty(RecorderProperty, dr.GetString("RECORDER").TrimEnd());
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
                LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
                LoadPropertyConvert(UpdatedProperty, dr.GetInt32("UPDATED"));
                LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            }
        }

        /// <summary>
        /// Called by the data portal when a new object is saved. It opens the connection and hands
        /// it to ExecuteInsert.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                ExecuteInsert(cn);
            }
        }
        /// <summary>
        /// The table's Insert stored procedure is chosen by DTB. LINE_NO is sent as an output
        /// parameter that starts with the current number. After the call, LineNo is replaced with
        /// the value the procedure returned, so the saved object carries the number the database
        /// gave it rather than the one passed to NewCRNAsync or CopyBOAsync.
        /// </summary>
        private void ExecuteInsert(IDbConnection cn)
        {
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_CRN_" + DTB + "_Insert");
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;
                AddInsertParameters(cm);
                cm.ExecuteNonQuery();
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Insert and update both use these parameters. Each date goes in as an integer through
        /// ReadPropertyConvert. UPDATED is today's date converted by ToSunDate, and UPDATED_BY is
        /// the current user code from Ctx. Neither comes from the object's own properties, and
        /// neither property is refreshed afterwards.
        /// </summary>
        private void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@CUS_CODE", ReadProperty(CusCodeProperty));
            cm.Parameters.AddWithValue("@PROSPECT_ID", ReadProperty(ProspectIdProperty));
            cm.Parameters.AddWithValue("@PRODUCT_TYPE", ReadProperty(ProductTypeProperty));
            cm.Parameters.AddWithValue("@PRICE", ReadProperty(PriceProperty));
            cm.Parameters.AddWithValue("@LOCATION", ReadProperty(LocationProperty));
            cm.Parameters.AddWithValue("@CONCERN01", ReadProperty(Concern01Property));
            cm.Parameters.AddWithValue("@CONCERN02", ReadProperty(Concern02Property));
            cm.Parameters.AddWithValue("@CONCERN03", ReadProperty(Concern03Property));
            cm.Parameters.AddWithValue("@CONCERN04", ReadProperty(Concern04Property));
            cm.Parameters.AddWithValue("@CONCERN05", ReadProperty(Concern05Property));
            cm.Parameters.AddWithValue("@CONCERN06", ReadProperty(Concern06Property));
            cm.Parameters.AddWithValue("@CONCERN07", ReadProperty(Concern07Property));
            cm.Parameters.AddWithValue("@CONCERN08", ReadProperty(Concern08Property));
            cm.Parameters.AddWithValue("@CONCERN09", ReadProperty(Concern09Property));
            cm.Parameters.AddWithValue("@CONCERN10", ReadProperty(Concern10Property));
            cm.Parameters.AddWithValue("@RECORD_DATE", ReadPropertyConvert<SmartDate, int>(RecordDateProperty));
            cm.Parameters.AddWithValue("@RECORD_SOURCE", ReadProperty(RecordSourceProperty));
            cm.Parameters.AddWithValue("@RECORDER", ReadProperty(RecorderProperty));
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
            cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty));
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
        }

        /// <summary>
        /// Calls the table's Update stored procedure with LINE_NO as a plain input that identifies
        /// the row, plus the same field parameters the insert uses. The line number does not change
        /// on update.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, "pbs_CRM_CRN_" + DTB + "_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Takes the table suffix from criteria.DB, not from DTB, because the data portal runs this
        /// on an instance that was never fetched. It removes every row with the given line number
        /// and gives no feedback when none match.
        /// </summary>
        private void DataPortal_Delete(Criteria criteria)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "DELETE FROM pbs_CRM_CRN_" + criteria.DB + " WHERE LINE_NO = '" + criteria.LineNo + "'";
                    cm.ExecuteNonQuery();
                }
            }
        }

        #endregion
        /// <summary>
        /// Passes the filters straight to CRNInfoList. Nothing from this instance is used, so any
        /// instance, even a blank one, can serve the query.
        /// </summary>
        public async Task<IEnumerable> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return await CRNInfoList.GetInfoListAsync(pFilters);
        }
    }
}
