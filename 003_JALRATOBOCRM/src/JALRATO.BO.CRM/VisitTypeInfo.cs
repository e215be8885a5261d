/*
 * Holds a read-only view of a visit type, filled from the same pbs_RFMSC row shape as the editable
 * object: Code from KEY_FIELDS and the other fields from compressed XML in PSM_DATA. Instances are
 * created locally through the DataPortal and then filled in one of three ways: from a data reader,
 * from a dictionary via JsonSerialization, or left empty apart from the Code. The fields are also
 * exposed through IInfo (Locations as Lookup, Suspend as Status) and IDocLink.
 */
namespace JALRATO.BO.CRM {
  using BO.Serializer;
  using Csla;
  using Csla.Data;
  using JALRATO.Database;
  using JALRATO.Helper.Extension;
  using JALRATO.Interfaces;
  using Services;
  using Extension;
  using Collections;
  using JALRATO.SmartData;
  using System;
  using System.Xml.Linq;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Data;
    
  [Serializable]
    public class VisitTypeInfo : ReadOnlyBase<VisitTypeInfo>, IInfo, IDocLink {

    #region Property

    /// <summary>
    /// Setters here are private and use LoadProperty, so loading skips business rules and change
    /// tracking.
    /// </summary>
    public static readonly PropertyInfo<string> CodeProperty =
      RegisterProperty<string>(c => c.Code);

    [DataObjectField(true, false)]
    public string Code {
      get { return ReadProperty(CodeProperty); }
      private set { LoadProperty(CodeProperty, value); }
    }

    public static readonly PropertyInfo<string> DescriptnProperty =
      RegisterProperty<string>(c => c.Descriptn);
    public string Descriptn {
      get { return ReadProperty(DescriptnProperty); }
      private set { LoadProperty(DescriptnProperty, value); }
    }

    public static readonly PropertyInfo<string> SuspendProperty =
      RegisterProperty<string>(c => c.Suspend);
    public string Suspend {
      get { return ReadProperty(SuspendProperty); }
      private set { LoadProperty(SuspendProperty, value); }
    }

    public static readonly PropertyInfo<SmartDuration> EstDurationProperty =
      RegisterProperty<SmartDuration>(c => c.EstDuration);
    public string EstDuration {
      get { return ReadPropertyConvert<SmartDuration, string>(EstDurationProperty); }
      private set { LoadPropertyConvert<SmartDuration, string>(EstDurationProperty, value); }
    }

    public static readonly PropertyInfo<string> LocationsProperty =
      RegisterProperty<string>(c => c.Locations);
    public string Locations {
      get { return ReadProperty(LocationsProperty); }
      private set { LoadProperty(LocationsProperty, value); }
    }

    /// <summary>
    /// Same "Y"/"N" string backing as in VisitType, converted to bool with ToBoolean when read.
    /// </summary>
    public static readonly PropertyInfo<string> ProcessBookingAfterSavingProperty =
      RegisterProperty<string>(c => c.ProcessBookingAfterSaving);
    public bool ProcessBookingAfterSaving {
      get { return ReadProperty(ProcessBookingAfterSavingProperty).ToBoolean(); }
      private set { LoadProperty(ProcessBookingAfterSavingProperty, value ? "Y" : "N"); }
    }

    public static readonly PropertyInfo<string> SubFormFormulaProperty =
      RegisterProperty<string>(c => c.SubFormFormula);
    public string SubFormFormula {
      get { return ReadProperty(SubFormFormulaProperty); }
      private set { LoadProperty(SubFormFormulaProperty, value); }
    }

    public static readonly PropertyInfo<string> ConfirmInAdvanceProperty =
      RegisterProperty<string>(c => c.ConfirmInAdvance);
    public string ConfirmInAdvance {
      get { return ReadProperty(ConfirmInAdvanceProperty); }
      private set { LoadProperty(ConfirmInAdvanceProperty, value); }
    }

    public static readonly PropertyInfo<string> RemindInAdvanceProperty =
      RegisterProperty<string>(c => c.RemindInAdvance);
    public string RemindInAdvance {
      get { return ReadProperty(RemindInAdvanceProperty); }
      private set { LoadProperty(RemindInAdvanceProperty, value); }
    }
    #endregion

    #region Prebuilt Methods


    public override string ToString() {
      return Code.TrimEnd();
    }
    string IInfo.Code { get { return this.Code; } }
    string IInfo.Description { get { return this.Descriptn; } }
    string IInfo.Lookup { get { return this.Locations; } }
    string IInfo.Status { get { return this.Suspend; } }
    /// <summary>
    /// Joins the document type and code with "#"; a code of "V01" gives "&lt;doc type&gt;#V01".
    /// </summary>
    string IDocLink.GetDocLinkRef()
    {
      return $"{((IDocLink)this).GetDocType()}#{Code}";
    }

    /// <summary>
    /// The document type is built from this object's type with ToEditableClassName and then Leaf.
    /// </summary>
    string IDocLink.GetDocType()
    {
      return this.GetType().ToEditableClassName().Leaf();
    }
    #endregion

    #region Factory Methods

    /// <summary>
    /// The empty handler lets DataPortal.Create build an instance locally, which every factory
    /// below relies on.
    /// </summary>
    [RunLocal]
    [Create]
    private void Create() { }

    /// <summary>
    /// Only Code is set, by default to an empty string; every other field stays unset.
    /// </summary>
    internal static VisitTypeInfo EmptyVisitTypeInfo(string pCode = "") {
      var result = DataPortal.Create<VisitTypeInfo>();
      result.LoadPropertyConvert(CodeProperty, pCode);
      return result;
    }

    internal static VisitTypeInfo GetVisitTypeInfo(SafeDataReader dr) {
      var result = DataPortal.Create<VisitTypeInfo>();
      result.FetchObject(dr);
      return result;
    }

    /// <summary>
    /// Fills the object from the dictionary through JsonSerialization instead of from the database
    /// row format.
    /// </summary>
    internal static VisitTypeInfo GetVisitTypeInfo(Dictionary<string, object> pDic) {
      var result = DataPortal.Create<VisitTypeInfo>();
      JsonSerialization.PopulateObjectData(result, pDic);
      return result;
    }

    /// <summary>
    /// Reads the same layout VisitType writes. An empty PSM_DATA leaves the fields unset, and a bad
    /// payload is swallowed, so fields read before the failure keep their values and later ones
    /// stay unset.
    /// </summary>
    private void FetchObject(SafeDataReader dr) {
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
    #endregion
  }
}
