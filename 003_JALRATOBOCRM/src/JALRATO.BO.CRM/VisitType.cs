/*
 * Edits one visit type record stored as a row of the shared pbs_RFMSC table, keyed by database
 * code (DTB), table code "CVT" and the trimmed Code in KEY_FIELDS, with every other field packed
 * into compressed XML in PSM_DATA. The static factories wrap a code in Criteria and pass it to the
 * CSLA DataPortal, which runs DataPortal_Create, DataPortal_Fetch or DataPortal_Delete. Saving
 * runs DataPortal_Insert or DataPortal_Update, and both build the same parameter set. SaveBOAsync
 * adds pre-save checks and clears the VisitTypeInfoList cache. CopyBOAsync produces an unsaved new
 * object that the caller must still save.
 */
namespace JALRATO.BO.CRM
{
  using JALRATO.BO.Serializer;
  using JALRATO.CORE;
  using JALRATO.CORE.Annotation;
  using JALRATO.Database;
  using JALRATO.Helper;
  using JALRATO.Helper.Exceptions;
  using JALRATO.Helper.Extension;
  using JALRATO.Interfaces;
  using JALRATO.SmartData;
  using Csla;
  using Csla.Data;
  using Csla.Rules;
  using Csla.Rules.CommonRules;
  using JALRATO.Services;
  using Extension;
  using Collections;
  using System;
  using System.Xml.Linq;
  using System.ComponentModel;
  using System.Data;
  using System.Text;
  using System.Threading.Tasks;
    
    [Serializable]
    [DB(TableName = "pbs_RFMSC/CVT")]
    [LanletecCommand(Desc = "Visit Type(CRM)")]
  public class VisitType : EBO<VisitType>, JALRATO.Interfaces.IEditable, JALRATO.Interfaces.IDocLink {
    #region Name of database table

    public const string PBS_TB = "CVT";
    private string DTB {
      get { return EntityCode; }
      set { SetEntity(value); }
    }

    #endregion

    #region Property

    public static readonly PropertyInfo<string> CodeProperty =
      RegisterProperty<string>(c => c.Code);

    [DataObjectField(true, false)]
    [CellInfo("pbs.BO.CRM.VisitType")]
    public string Code {
      get { return GetProperty(CodeProperty); }
      private set { LoadProperty(CodeProperty, value); }
    }

    public static readonly PropertyInfo<string> DescriptnProperty =
      RegisterProperty<string>(c => c.Descriptn);

    [JALRATO.Helper.Rule(Required=true)]
    public string Descriptn {
      get { return GetProperty(DescriptnProperty); }
      set { SetProperty(DescriptnProperty, value); }
    }

    public static readonly PropertyInfo<string> SuspendProperty =
      RegisterProperty<string>(c => c.Suspend);

    [CellInfo("Suspend")]
    public string Suspend {
      get { return GetProperty(SuspendProperty); }
      set { SetProperty(SuspendProperty, value); }
    }

    /// <summary>
    /// Backed by a SmartDuration but read and written as a string through the convert accessors;
    /// the insert stores its DBValue text in the XML.
    /// </summary>
    public static readonly PropertyInfo<SmartDuration> EstDurationProperty =
      RegisterProperty<SmartDuration>(c => c.EstDuration);

    [CellInfo("Hour", GroupName = "Preset")]
    public string EstDuration {
      get { return GetPropertyConvert<SmartDuration, string>(EstDurationProperty); }
      set { SetPropertyConvert<SmartDuration, string>(EstDurationProperty, value); }
    }

    public static readonly PropertyInfo<string> LocationsProperty =
      RegisterProperty<string>(c => c.Locations);

    [CellInfo(GroupName = "Preset")]
    public string Locations {
      get { return GetProperty(LocationsProperty); }
      set { SetProperty(LocationsProperty, value); }
    }

    /// <summary>
    /// Registered as a string rather than a bool, so the stored value is the "Y" or "N" text the
    /// setter writes, and that text goes into the XML unchanged.
    /// </summary>
    public static readonly PropertyInfo<string> ProcessBookingAfterSavingProperty =
      RegisterProperty<string>(c => c.ProcessBookingAfterSaving);


    [CellInfo(ControlType = CtrlType.BooleanCheckBox, GroupName = "Scheduling", Tips= "After a booking record has been save. System will try to allocate ")]
    public bool ProcessBookingAfterSaving {
      get { return GetProperty(ProcessBookingAfterSavingProperty).ToBoolean(); }
      set { SetProperty(ProcessBookingAfterSavingProperty, value ? "Y" : "N"); }
    }

    public static readonly PropertyInfo<string> SubFormFormulaProperty =
      RegisterProperty<string>(c => c.SubFormFormula);

    [CellInfo("FormulaEditor")]
    public string SubFormFormula {
      get { return GetProperty(SubFormFormulaProperty); }
      set { SetProperty(SubFormFormulaProperty, value); }
    }

    public static readonly PropertyInfo<string> ConfirmInAdvanceProperty =
      RegisterProperty<string>(c => c.ConfirmInAdvance);

    [CellInfo(Tips = "Enter the number of days, which an appointment this of this type needs a confirmation with the visitor")]
    public string ConfirmInAdvance {
      get { return GetProperty(ConfirmInAdvanceProperty); }
      set { SetProperty(ConfirmInAdvanceProperty, value); }
    }

    public static readonly PropertyInfo<string> RemindInAdvanceProperty =
      RegisterProperty<string>(c => c.RemindInAdvance);

    [CellInfo(Tips = "Enter the number of minutes, which an appointment this of this type will remind the visitor")]
    public string RemindInAdvance {
      get { return GetProperty(RemindInAdvanceProperty); }
      set { SetProperty(RemindInAdvanceProperty, value); }
    }
    #endregion

    #region Prebuilt Methods


    public override string ToString() {
      return Code.TrimEnd();
    }

    #endregion

    #region Factory Methods

    public static async Task<VisitType> NewVisitTypeAsync(string pCode) {
      return await DataPortal.CreateAsync<VisitType>(new Criteria(pCode));
    }

    public static async Task<VisitType> GetVisitTypeAsync(string pCode) {
      return await DataPortal.FetchAsync<VisitType>(new Criteria(pCode));
    }

    /// <summary>
    /// Returns the code it was given, not anything read back from the database.
    /// </summary>
    public static async Task<string> DeleteVisitTypeAsync(string pCode) {
      await DataPortal.DeleteAsync<VisitType>(new Criteria(pCode));
      return pCode;
    }

    /// <summary>
    /// A null or empty code answers false without a query; otherwise it counts rows for the current
    /// database, table 'CVT' and the trimmed key, doubling single quotes so "A'B" appears in the
    /// SQL literal as "A''B".
    /// </summary>
    public static async Task<Boolean> ExistsAsync(string pCode) {
      if (string.IsNullOrEmpty(pCode))
        return false;
      var crn = new Criteria(pCode);
      return await SQLCommander.GetScalarIntegerAsync("SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB='" + GetDTB() + "' AND PBS_TB = 'CVT' AND KEY_FIELDS='" + crn.ToString().Replace("'", "''") + "'") > 0;
    }

    /// <summary>
    /// Checks run in order: dirty, savable, and for a new object no existing row with the same
    /// Code, each passing its message to ExceptionThower.BusinessRuleStop before anything is
    /// written.
    /// </summary>
    public async Task<IEditable> SaveBOAsync() {
      if (!IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
      if (!IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
      if (IsNew) {
        if (await ExistsAsync(Code)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
      }

      // Commits open edit levels first, since CSLA will not save a root object that is still being
      // edited.
      ApplyEdit();

      var result = (VisitType)(await SaveAsync());
      // Outside batch saving, the cached info list is dropped so later reads see the saved row; in
      // batch mode the cache is left as it is.
      if(!Ctx.IsBatchSavingMode) {
        VisitTypeInfoList.InvalidateCache();
      }
      return result;
    }

    /// <summary>
    /// The existence check uses the target code, not the current one; the clone is re-pointed to
    /// the current database, given the new code and marked new so its save inserts a row.
    /// </summary>
    public async Task<VisitType> CopyBOAsync(string pCode) {
      if (await ExistsAsync(pCode)) ExceptionThower.BusinessRuleStop(string.Format(Voca.Translate("CreateAlreadyExists"), this.GetType().LanletecCommandDesc()));

      var newBO = (VisitType)Clone();
      newBO.DTB = GetDTB();
      newBO.Code = pCode;
      newBO.MarkNew();
      // Rules are rechecked because the clone carries the broken-rule state of the source, and
      // ApplyEdit leaves it at edit level zero, ready for SaveBOAsync.
      newBO.BusinessRules.CheckRules();
      newBO.ApplyEdit();
      return newBO;
    }

    /// <summary>
    /// Runs locally without touching the database; all fields start empty and the flag starts
    /// false.
    /// </summary>
    [RunLocal]
    [Create]
    private void DataPortal_Create(Criteria criteria) {
      // Property checks are bypassed during setup, so the rules only run in the CheckRules call
      // below; with Descriptn empty its Required rule breaks and IsSavable stays false until a
      // description is entered.
      using (BypassPropertyChecks) {
        DTB = criteria.DB;
        Code = criteria.Code;
        Descriptn = string.Empty;
        Suspend = string.Empty;
        EstDuration = string.Empty;
        Locations = string.Empty;
        ProcessBookingAfterSaving = false;
        SubFormFormula = string.Empty;
				ConfirmInAdvance = string.Empty;
				RemindInAdvance = string.Empty;
      }
      BusinessRules.CheckRules();
    }

    /// <summary>
    /// DTB is taken from the criteria before the fetch so the query targets the database the
    /// criteria captured.
    /// </summary>
    private void DataPortal_Fetch(Criteria criteria) {
      using (var cn = ConnectionFactory.GetDBConnection())
      {
        DTB = criteria.DB;
        ExecuteFetch(cn, criteria);
      }
    }

    private void ExecuteFetch(IDbConnection cn, Criteria criteria) {
      using (var cm = cn.Get_RFMSCFetchCommand(DTB, PBS_TB, criteria.ToString()))
      {
        using (var dr = new SafeDataReader(cm.ExecuteReader()))
        {
          // When no row matches, nothing is loaded and the object keeps its default values.
          if (dr.Read()) FetchObject(dr);
        }
      }
    }

    /// <summary>
    /// Code comes from KEY_FIELDS and the rest from the decompressed XML attributes. An empty
    /// PSM_DATA leaves those fields unset, and a parse or read failure is swallowed, so fields
    /// assigned before the failure keep their values and later ones stay unset.
    /// </summary>
    private void FetchObject(SafeDataReader dr) {
      using (BypassPropertyChecks) {
        LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());
        var data = dr.GetString("PSM_DATA").TrimEnd();
        if (!string.IsNullOrEmpty(data)) {
          try {
            var x = XElement.Parse(data.Decompress());
            Descriptn = x.GetStringAttribute("Descriptn".GuessFieldName()).TrimEnd();
            Suspend = x.GetStringAttribute("Suspend".GuessFieldName()).TrimEnd();
            EstDuration = x.GetStringAttribute("EstDuration".GuessFieldName()).TrimEnd();
            Locations = x.GetStringAttribute("Locations".GuessFieldName()).TrimEnd();
            ProcessBookingAfterSaving = x.GetStringAttribute("ProcessBookingAfterSaving".GuessFieldName()).ToBoolean();
            SubFormFormula = x.GetStringAttribute("SubFormFormula".GuessFieldName()).TrimEnd();
						ConfirmInAdvance = x.GetStringAttribute("ConfirmInAdvance".GuessFieldName()).TrimEnd();
						RemindInAdvance = x.GetStringAttribute("RemindInAdvance".GuessFieldName()).TrimEnd();
					}
          catch (Exception) {
            /* bypass invalid xml*/
          }
        }
      }
    }

    /// <summary>
    /// Opens a connection only for the duration of the single write.
    /// </summary>
    protected override void DataPortal_Insert() {
      using (var cn = ConnectionFactory.GetDBConnection())
      {
        ExecuteInsert(cn);
      }
    }

    private void ExecuteInsert(IDbConnection cn) {
      using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
      {
        AddInsertParameters(cm);
        cm.ExecuteNonQuery();
      }
    }

    private void AddInsertParameters(IDbCommand cm) {
      var data = new XElement("dt");

      data.AddAttribute("VisitType".GuessFieldName(), ReadProperty(CodeProperty).TrimEnd());
      data.AddAttribute("Descriptn".GuessFieldName(), ReadProperty(DescriptnProperty).TrimEnd());
      data.AddAttribute("Suspend".GuessFieldName(), ReadProperty(SuspendProperty).TrimEnd());
      data.AddAttribute("EstDuration".GuessFieldName(), ReadProperty(EstDurationProperty).DBValue.ToString());
      data.AddAttribute("Locations".GuessFieldName(), ReadProperty(LocationsProperty).TrimEnd());
      data.AddAttribute("ProcessBookingAfterSaving".GuessFieldName(), ReadProperty(ProcessBookingAfterSavingProperty).TrimEnd());
      data.AddAttribute("SubFormFormula".GuessFieldName(), ReadProperty(SubFormFormulaProperty).TrimEnd());
			data.AddAttribute("ConfirmInAdvance".GuessFieldName(), ReadProperty(ConfirmInAdvanceProperty).TrimEnd());
			data.AddAttribute("RemindInAdvance".GuessFieldName(), ReadProperty(RemindInAdvanceProperty).TrimEnd());
			cm.Parameters.AddWithValue("@PBS_DB", DTB);
      cm.Parameters.AddWithValue("@PBS_TB", PBS_TB);
      cm.Parameters.AddWithValue("@KEY_FIELDS", ToString());
      cm.Parameters.AddWithValue("@LOOKUP", string.Empty);
      // The update stamp is the local time converted with ToSunDate.
      cm.Parameters.AddWithValue("@UPDATED", DateTime.Now.ToSunDate());
      cm.Parameters.AddWithValue("@PSM_DATA", data.ToString().Compress());
    }

    /// <summary>
    /// Goes through the same insert/update command as DataPortal_Insert, so new and existing
    /// objects are written with identical parameters.
    /// </summary>
    protected override void DataPortal_Update() {
      DataPortal_Insert();
    }

    /// <summary>
    /// The row is addressed by the criteria's database, the "CVT" table code and the trimmed key,
    /// matching what the insert wrote.
    /// </summary>
    private void DataPortal_Delete(Criteria criteria) {
      using (var cn = ConnectionFactory.GetDBConnection()) {
        DTB = criteria.DB;
        using (var cm = cn.Get_RFMSC_DeleteCommand(DTB, PBS_TB, criteria.ToString())) {
          cm.ExecuteNonQuery();
        }
      }
    }
    #endregion

    #region Criteria

    /// <summary>
    /// Captures the current database code at construction, so later changes to that setting do not
    /// affect a criteria already built.
    /// </summary>
    [Serializable]
    private class Criteria : CRB<Criteria> {
      public static readonly PropertyInfo<string> VisittTypeProperty = RegisterProperty(c => c.Code);

      public string Code {
        get { return ReadProperty(VisittTypeProperty); }
        private set { LoadProperty(VisittTypeProperty, value); }
      }

      internal Criteria(string pCode) {
        DB = GetDTB();
        Code = pCode;
      }

      /// <summary>
      /// The trimmed code is the KEY_FIELDS value used by fetch and delete.
      /// </summary>
      public override string ToString() {
        return Code.TrimEnd();
      }
    }

    #endregion
  }
}
