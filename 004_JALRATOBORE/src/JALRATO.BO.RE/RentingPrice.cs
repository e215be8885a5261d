/*
 * Holds one rent price row for a contract and reads and writes it as a child business object. The
 * row has a unit price, eleven further numeric values, ten analysis codes, an effective date, a
 * suspend flag and notes. A parent builds it in one of two ways: NewChildRentingPrice for a new
 * row, or GetChildRentingPrice, which fills it from a SafeDataReader through FetchObject. It is
 * then saved with Insert or Update, or removed with DeleteSelf, each on a connection the caller
 * supplies. Insert and Update send the same parameter set from AddInsertParameters. All three
 * build table or procedure names from DTB, which nothing here assigns, so the caller must set it
 * before persisting.
 */
using System;
using Csla;
using Csla.Data;
using System.Data;
using JALRATO.Helper.Extension;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using JALRATO.SmartData;
using JALRATO.Helper;
using JALRATO.CORE.Services;
using JALRATO.Database;

namespace JALRATO.BO.RE
{
  /// <summary>
  /// Serializable lets the CSLA data portal move the object between tiers. Every registered
  /// property below is kept in the CSLA field manager, not in plain fields, so LoadProperty,
  /// ReadProperty and SetProperty all act on that one store.
  /// </summary>
  [Serializable]
  [LanletecCommandAttribute(Hide = true, Desc = "Wrapper for pbs.BO.LKUDV")]
  public class RentingPrice : EBO<RentingPrice>
  {
    #region Properties

    #region DB <fields>

    /// <summary>
    /// Forms part of the table and stored procedure names used in DeleteSelf, Insert and Update,
    /// for example "pbs_LKUDV1_" + DTB + "_Insert". FetchObject and both factory methods leave it
    /// at its empty default.
    /// </summary>
    public static readonly PropertyInfo<string> DTBProperty = RegisterProperty<string>(c => c.DTB, "");
    internal string DTB
    {
      get { return GetProperty(DTBProperty); }
      set { SetProperty(DTBProperty, value); }
    }

    /// <summary>
    /// Written to and read from the CODE column; it ties this price row to its contract. The
    /// factory method for new children assigns it.
    /// </summary>
    public static readonly PropertyInfo<string> RentContractProperty = RegisterProperty<string>(c => c.RentContract, "");
    internal string RentContract
    {
      get { return GetProperty(RentContractProperty); }
      set { SetProperty(RentContractProperty, value); }
    }

    /// <summary>
    /// Maps to LINE_NO. It has no registered default, so it is 0 until FetchObject loads it or
    /// Insert reads back the output parameter. DeleteSelf and Update use it to find the row.
    /// </summary>
    public static readonly PropertyInfo<int> PriceNoProperty = RegisterProperty<int>(c => c.PriceNo);
    /// <summary>
    /// Gets or sets the PriceNo value
    /// </summary>
    /// <value>An int value</value>
    public int PriceNo
    {
      get { return GetProperty(PriceNoProperty); }
      set { SetProperty(PriceNoProperty, value); }
    }

    /// <summary>
    /// Kept as a SmartFloat but shown as a string through GetPropertyConvert and
    /// SetPropertyConvert. It is stored in the VALUE01 column, not a column named after the
    /// property.
    /// </summary>
    public static readonly PropertyInfo<SmartFloat> UnitPriceProperty = RegisterProperty<SmartFloat>(c => c.UnitPrice);
    /// <summary>
    /// Gets or sets the UnitPrice value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The Unit price of the Rent")]
    public string UnitPrice
    {
      get { return GetPropertyConvert<SmartFloat, String>(UnitPriceProperty); }
      set { SetPropertyConvert<SmartFloat, String>(UnitPriceProperty, value); }
    }

    /// <summary>
    /// This property and Value03 to Value12 follow the UnitPrice pattern and map one to one onto
    /// columns VALUE02 to VALUE12.
    /// </summary>
    public static readonly PropertyInfo<SmartFloat> Value02Property = RegisterProperty<SmartFloat>(c => c.Value02);
    /// <summary>
    /// Gets or sets the Value02 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value02 of the rent price schema")]
    public string Value02
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value02Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value02Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value03Property = RegisterProperty<SmartFloat>(c => c.Value03);
    /// <summary>
    /// Gets or sets the Value03 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value03 of the rent price schema")]
    public string Value03
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value03Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value03Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value04Property = RegisterProperty<SmartFloat>(c => c.Value04);
    /// <summary>
    /// Gets or sets the Value04 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value04 of the rent price schema")]
    public string Value04
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value04Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value04Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value05Property = RegisterProperty<SmartFloat>(c => c.Value05);
    /// <summary>
    /// Gets or sets the Value05 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value05 of the rent price schema")]
    public string Value05
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value05Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value05Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value06Property = RegisterProperty<SmartFloat>(c => c.Value06);
    /// <summary>
    /// Gets or sets the Value06 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value06 of the rent price schema")]
    public string Value06
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value06Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value06Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value07Property = RegisterProperty<SmartFloat>(c => c.Value07);
    /// <summary>
    /// Gets or sets the Value07 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value07 of the rent price schema")]
    public string Value07
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value07Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value07Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value08Property = RegisterProperty<SmartFloat>(c => c.Value08);
    /// <summary>
    /// Gets or sets the Value08 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value08 of the rent price schema")]
    public string Value08
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value08Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value08Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value09Property = RegisterProperty<SmartFloat>(c => c.Value09);
    /// <summary>
    /// Gets or sets the Value09 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value09 of the rent price schema")]
    public string Value09
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value09Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value09Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value10Property = RegisterProperty<SmartFloat>(c => c.Value10);
    /// <summary>
    /// Gets or sets the Value10 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value10 of the rent price schema")]
    public string Value10
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value10Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value10Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value11Property = RegisterProperty<SmartFloat>(c => c.Value11);
    /// <summary>
    /// Gets or sets the Value11 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value11 of the rent price schema")]
    public string Value11
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value11Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value11Property, value); }
    }

    public static readonly PropertyInfo<SmartFloat> Value12Property = RegisterProperty<SmartFloat>(c => c.Value12);
    /// <summary>
    /// Gets or sets the Value12 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Pricing", Tips = "The value12 of the rent price schema")]
    public string Value12
    {
      get { return GetPropertyConvert<SmartFloat, String>(Value12Property); }
      set { SetPropertyConvert<SmartFloat, String>(Value12Property, value); }
    }

    /// <summary>
    /// This property and NcDv1 to NcDv9 map onto columns NC_DV0 to NC_DV9. Each defaults to an
    /// empty string, so the Trim calls in AddInsertParameters work unless a caller assigns null.
    /// </summary>
    public static readonly PropertyInfo<String> NcDv0Property = RegisterProperty<String>(c => c.NcDv0, "");
    /// <summary>
    /// Gets or sets the NcDv0 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 0")]
    public String NcDv0
    {
      get { return GetProperty(NcDv0Property); }
      set { SetProperty(NcDv0Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv1Property = RegisterProperty<String>(c => c.NcDv1, "");
    /// <summary>
    /// Gets or sets the NcDv1 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 1")]
    public String NcDv1
    {
      get { return GetProperty(NcDv1Property); }
      set { SetProperty(NcDv1Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv2Property = RegisterProperty<String>(c => c.NcDv2, "");
    /// <summary>
    /// Gets or sets the NcDv2 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 2")]
    public String NcDv2
    {
      get { return GetProperty(NcDv2Property); }
      set { SetProperty(NcDv2Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv3Property = RegisterProperty<String>(c => c.NcDv3, "");
    /// <summary>
    /// Gets or sets the NcDv3 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 3")]
    public String NcDv3
    {
      get { return GetProperty(NcDv3Property); }
      set { SetProperty(NcDv3Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv4Property = RegisterProperty<String>(c => c.NcDv4, "");
    /// <summary>
    /// Gets or sets the NcDv4 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 4")]
    public String NcDv4
    {
      get { return GetProperty(NcDv4Property); }
      set { SetProperty(NcDv4Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv5Property = RegisterProperty<String>(c => c.NcDv5, "");
    /// <summary>
    /// Gets or sets the NcDv5 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 5")]
    public String NcDv5
    {
      get { return GetProperty(NcDv5Property); }
      set { SetProperty(NcDv5Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv6Property = RegisterProperty<String>(c => c.NcDv6, "");
    /// <summary>
    /// Gets or sets the NcDv6 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 6")]
    public String NcDv6
    {
      get { return GetProperty(NcDv6Property); }
      set { SetProperty(NcDv6Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv7Property = RegisterProperty<String>(c => c.NcDv7, "");
    /// <summary>
    /// Gets or sets the NcDv7 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 7")]
    public String NcDv7
    {
      get { return GetProperty(NcDv7Property); }
      set { SetProperty(NcDv7Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv8Property = RegisterProperty<String>(c => c.NcDv8, "");
    /// <summary>
    /// Gets or sets the NcDv8 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 8")]
    public String NcDv8
    {
      get { return GetProperty(NcDv8Property); }
      set { SetProperty(NcDv8Property, value); }
    }

    public static readonly PropertyInfo<String> NcDv9Property = RegisterProperty<String>(c => c.NcDv9, "");
    /// <summary>
    /// Gets or sets the NcDv9 value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "Analysis", Tips = "Analysis 9")]
    public String NcDv9
    {
      get { return GetProperty(NcDv9Property); }
      set { SetProperty(NcDv9Property, value); }
    }

    /// <summary>
    /// Held as a SmartDate but stored in an integer column. FetchObject converts from int, and
    /// AddInsertParameters writes DBValueInt back.
    /// </summary>
    public static readonly PropertyInfo<SmartDate> EffectiveDateProperty = RegisterProperty<SmartDate>(c => c.EffectiveDate, "");
    /// <summary>
    /// Gets or sets the EffectiveDate value
    /// </summary>
    /// <value>A SmartDate value</value>
    [CellInfo(GroupName = "Date", Tips = "the Date, when this date is applied")]
    public SmartDate EffectiveDate
    {
      get { return GetProperty(EffectiveDateProperty); }
      set { SetProperty(EffectiveDateProperty, value); }
    }

    /// <summary>
    /// Read with TrimEnd and written with Trim, so any leading or trailing spaces a caller enters
    /// are not saved.
    /// </summary>
    public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend, "");
    /// <summary>
    /// Gets or sets the Suspend value
    /// </summary>
    /// <value>A string value</value>
    [CellInfo(GroupName = "General", Tips = "Suspend Status")]
    public String Suspend
    {
      get { return GetProperty(SuspendProperty); }
      set { SetProperty(SuspendProperty, value); }
    }
    #endregion

    #endregion

    /// <summary>
    /// RunLocal makes DataPortal.Create run this in the calling process. The body is empty, so a
    /// new object starts with the defaults passed to RegisterProperty.
    /// </summary>
    [RunLocal]
    [Create]
    private void Create()
    {
      // nothing..
    }

    /// <summary>
    /// Fixes the CATEGORY value of every row this class writes or deletes, keeping these price rows
    /// apart from other categories in the same table.
    /// </summary>
    internal const string Category = "RENT_PRICE";

    /// <summary>
    /// Returns a new child (IsNew true) for contract pCtr. RentContract goes through the normal
    /// setter, so the object is dirty. MarkAsChild means it is saved through its parent, not on its
    /// own.
    /// </summary>
    internal static RentingPrice NewChildRentingPrice(string pCtr)
    {
      RentingPrice item = DataPortal.Create<RentingPrice>();
      item.RentContract = pCtr;
      item.MarkAsChild();
      return item;
    }

    /// <summary>
    /// Rebuilds an existing row. FetchObject uses LoadProperty, which skips rules and dirty
    /// tracking. MarkOld then sets IsNew to false and clears the dirty flag, so the object counts
    /// as unchanged until edited.
    /// </summary>
    internal static RentingPrice GetChildRentingPrice(SafeDataReader dr)
    {
      RentingPrice item = DataPortal.Create<RentingPrice>();
      item.FetchObject(dr);
      item.MarkAsChild();
      item.MarkOld();
      return item;
    }

    /// <summary>
    /// Stored in the NOTES column. It is trimmed on both sides before it is saved.
    /// </summary>
    public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes, "");
    [CellInfo(GroupName = "General", Tips = "")]
    public string Notes
    {
      get { return GetProperty(NotesProperty); }
      set { SetProperty(NotesProperty, value); }
    }

    /// <summary>
    /// Expects the reader on a current row with columns LINE_NO, CODE, SUSPEND, EFFECTIVE_DATE,
    /// VALUE01 to VALUE12, NC_DV0 to NC_DV9 and NOTES. String columns lose trailing whitespace
    /// before loading.
    /// </summary>
    private void FetchObject(SafeDataReader dr)
    {
      #region FetchEscape ValueType
      // LoadProperty sets the value without running business rules or marking the object dirty,
      // which suits loading persisted data.
      LoadProperty(PriceNoProperty, dr.GetInt32("LINE_NO"));
      LoadProperty(RentContractProperty, dr.GetString("CODE").TrimEnd());
      LoadProperty(SuspendProperty, dr.GetString("SUSPEND").TrimEnd());

      // The integer column is converted into the SmartDate property, the reverse of the DBValueInt
      // used when saving.
      LoadPropertyConvert<SmartDate, int>(EffectiveDateProperty, dr.GetInt32("EFFECTIVE_DATE"));
      #region FetchEscape SmartType
      // VALUE01 feeds UnitPrice. The other eleven value columns follow in numeric order.
      LoadPropertyConvert<SmartFloat, decimal>(UnitPriceProperty, dr.GetDecimal("VALUE01"));
      LoadPropertyConvert<SmartFloat, decimal>(Value02Property, dr.GetDecimal("VALUE02"));
      LoadPropertyConvert<SmartFloat, decimal>(Value03Property, dr.GetDecimal("VALUE03"));
      LoadPropertyConvert<SmartFloat, decimal>(Value04Property, dr.GetDecimal("VALUE04"));
      LoadPropertyConvert<SmartFloat, decimal>(Value05Property, dr.GetDecimal("VALUE05"));
      LoadPropertyConvert<SmartFloat, decimal>(Value06Property, dr.GetDecimal("VALUE06"));
      LoadPropertyConvert<SmartFloat, decimal>(Value07Property, dr.GetDecimal("VALUE07"));
      LoadPropertyConvert<SmartFloat, decimal>(Value08Property, dr.GetDecimal("VALUE08"));
      LoadPropertyConvert<SmartFloat, decimal>(Value09Property, dr.GetDecimal("VALUE09"));
      LoadPropertyConvert<SmartFloat, decimal>(Value10Property, dr.GetDecimal("VALUE10"));
      LoadPropertyConvert<SmartFloat, decimal>(Value11Property, dr.GetDecimal("VALUE11"));
      LoadPropertyConvert<SmartFloat, decimal>(Value12Property, dr.GetDecimal("VALUE12"));
      #endregion

      LoadProperty(NcDv0Property, dr.GetString("NC_DV0").TrimEnd());
      LoadProperty(NcDv1Property, dr.GetString("NC_DV1").TrimEnd());
      LoadProperty(NcDv2Property, dr.GetString("NC_DV2").TrimEnd());
      LoadProperty(NcDv3Property, dr.GetString("NC_DV3").TrimEnd());
      LoadProperty(NcDv4Property, dr.GetString("NC_DV4").TrimEnd());
      LoadProperty(NcDv5Property, dr.GetString("NC_DV5").TrimEnd());
      LoadProperty(NcDv6Property, dr.GetString("NC_DV6").TrimEnd());
      LoadProperty(NcDv7Property, dr.GetString("NC_DV7").TrimEnd());
      LoadProperty(NcDv8Property, dr.GetString("NC_DV8").TrimEnd());
      LoadProperty(NcDv9Property, dr.GetString("NC_DV9").TrimEnd());
      LoadProperty(NotesProperty, dr.GetString("NOTES").TrimEnd());
      #endregion
    }

    /// <summary>
    /// Removes the row by line number and category alone, not by contract code. Because the
    /// statement text is built from the property values, with DTB "X" and PriceNo 7 it reads DELETE
    /// FROM pbs_LKU_DV_X WHERE LINE_NO= 7 AND CATEGORY = 'RENT_PRICE'.
    /// </summary>
    internal void DeleteSelf(IDbConnection cn)
    {
      // The command is disposed when the block ends. The connection stays open and belongs to the
      // caller.
      using (IDbCommand command = cn.CreateSQLCommand(CommandType.Text))
      {
        command.CommandType = CommandType.Text;
        command.CommandText = $"DELETE FROM pbs_LKU_DV_{DTB} WHERE LINE_NO= {PriceNo} AND CATEGORY = '{Category}'";
        command.ExecuteNonQuery();
      }
    }

    #region Data Access

    /// <summary>
    /// Calls the DTB-specific insert procedure. LINE_NO is sent as an output parameter, and the key
    /// it returns replaces PriceNo.
    /// </summary>
    internal void Insert(IDbConnection cn)
    {
      using (IDbCommand command = cn.CreateSQLCommand(CommandType.Text))
      {
        // The command is created as text, then switched to a stored procedure here. The name is
        // "pbs_LKUDV1_" plus DTB plus "_Insert".
        command.SetDBCommand(CommandType.StoredProcedure, @"pbs_LKUDV1_" + DTB + "_Insert");
        this.AddInsertParameters(command);
        // The current PriceNo, 0 for a new child, goes in as the starting value of the output
        // parameter.
        command.Parameters.AddWithValue("@LINE_NO", PriceNo, ParameterDirection.Output);

        command.ExecuteNonQuery();
        // Assigning through the PriceNo setter marks the object dirty. The MarkOld that follows
        // must stay after this line so the saved object ends up neither new nor dirty.
        PriceNo = command.GetReturnIdAsInteger("@LINE_NO");
        MarkOld();
      }
    }

    /// <summary>
    /// Builds the parameter set shared by Insert and Update, covering every column except LINE_NO,
    /// which each caller adds in its own direction.
    /// </summary>
    private void AddInsertParameters(IDbCommand cm)
    {
      // Category is a constant, so this always sends RENT_PRICE.
      cm.Parameters.AddWithValue("@CATEGORY", Category.Trim());
      cm.Parameters.AddWithValue("@CODE", RentContract.Trim());
      // The description is the template after Voca.Translate, with {0} filled by the untrimmed
      // RentContract. For contract "C01" and an unchanged template it gives "Renting Unit price
      // for C01".
      cm.Parameters.AddWithValue("@DESCRIPTN", string.Format(Voca.Translate("Renting Unit price for {0}"), RentContract));

      cm.Parameters.AddWithValue("@SUSPEND", Suspend.Trim());

      // DBValueInt turns the SmartDate into the integer form that FetchObject reads back.
      cm.Parameters.AddWithValue("@EFFECTIVE_DATE", ReadProperty(EffectiveDateProperty).DBValueInt);

      // Each SmartFloat goes out as its DBValue, in the same VALUE01 to VALUE12 order used when
      // loading.
      cm.Parameters.AddWithValue("@VALUE01", ReadProperty(UnitPriceProperty).DBValue);
      cm.Parameters.AddWithValue("@VALUE02", ReadProperty(Value02Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE03", ReadProperty(Value03Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE04", ReadProperty(Value04Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE05", ReadProperty(Value05Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE06", ReadProperty(Value06Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE07", ReadProperty(Value07Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE08", ReadProperty(Value08Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE09", ReadProperty(Value09Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE10", ReadProperty(Value10Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE11", ReadProperty(Value11Property).DBValue);
      cm.Parameters.AddWithValue("@VALUE12", ReadProperty(Value12Property).DBValue);

      // ReadProperty reads the stored value directly, bypassing any authorization check on the
      // property getter.
      cm.Parameters.AddWithValue("@NOTES", ReadProperty(NotesProperty).Trim());

      // BPH_NO and PFD_ID are always sent as 0, on update as well as insert.
      cm.Parameters.AddWithValue("@BPH_NO", 0);
      cm.Parameters.AddWithValue("@PFD_ID", 0);

      // UPDATED gets today's date through ToSunDate, so each Insert or Update restamps the row
      // with the current day and user.
      cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
      cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);

      // Analysis codes lose only trailing whitespace, unlike CATEGORY, CODE, SUSPEND and NOTES,
      // which are fully trimmed.
      cm.Parameters.AddWithValue("@NC_DV0", ReadProperty(NcDv0Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV1", ReadProperty(NcDv1Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV2", ReadProperty(NcDv2Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV3", ReadProperty(NcDv3Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV4", ReadProperty(NcDv4Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV5", ReadProperty(NcDv5Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV6", ReadProperty(NcDv6Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV7", ReadProperty(NcDv7Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV8", ReadProperty(NcDv8Property).TrimEnd());
      cm.Parameters.AddWithValue("@NC_DV9", ReadProperty(NcDv9Property).TrimEnd());
    }

    /// <summary>
    /// Rewrites the row with the same parameters as Insert through the DTB-specific update
    /// procedure. LINE_NO is an input here, so PriceNo must already hold the key returned by Insert
    /// or loaded by FetchObject.
    /// </summary>
    internal void Update(IDbConnection cn)
    {
      using (IDbCommand command = cn.CreateSQLCommand(CommandType.Text))
      {
        command.SetDBCommand(CommandType.StoredProcedure, $"pbs_LKUDV1_{DTB}_Update");
        this.AddInsertParameters(command);
        // Without Output, the parameter defaults to input, so the procedure receives PriceNo to
        // find the row.
        command.Parameters.AddWithValue("@LINE_NO", PriceNo);

        command.ExecuteNonQuery();
        // Clears the new and dirty state once the procedure has run without throwing. If
        // ExecuteNonQuery throws, the object keeps its earlier state.
        MarkOld();
      }
    }

    /// <summary>
    /// Lets code in the same assembly rerun every business rule on the object, for example before
    /// its parent saves.
    /// </summary>
    internal void CheckRules()
    {
      BusinessRules.CheckRules();
    }

    /// <summary>
    /// Wraps the protected MarkNew so assembly code can flag the object as unsaved again. IsNew
    /// becomes true and the object is marked dirty, while PriceNo keeps its current value.
    /// </summary>
    internal void MarkAsNew()
    {
      MarkNew();
    }

    #endregion

    /// <summary>
    /// Shows the line number, so an unsaved new child shows "0" until Insert assigns the real key.
    /// </summary>
    public override string ToString()
    {
      return PriceNo.ToString();
    }
  }
}
