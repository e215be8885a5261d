/*
 * Holds one read-only event type definition as a CSLA object, keyed by EventType, with its
 * descriptive names, analysis codes, four entry flags and a sub-form formula. The factory methods
 * always create the object through DataPortal.Create and then fill it. Values come from a data
 * reader row, a dictionary, or just a key for an empty placeholder. For a reader row, FetchObject
 * takes the key from KEY_FIELDS and every other property from a compressed XML payload in
 * PSM_DATA. The object presents itself to other code through IInfo (code, description, status) and
 * IDocLink (document type and reference), and GetSubForm derives a sub-form name from the stored
 * formula.
 */
#region

using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Csla;
using Csla.Data;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;

#endregion

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Serializable lets the CSLA data portal copy the object between client and server; every
    /// value lives in registered properties, so the field manager carries all state across.
    /// </summary>
    [Serializable]
    public class EVTInfo : ReadOnlyBase<EVTInfo>, IDocLink, IInfo
    {
        #region Business Methods

        /// <summary>
        /// Registered property for the event type key; FetchObject and EmptyEVTInfo both load it
        /// directly through this field.
        /// </summary>
        public static readonly PropertyInfo<string> EventTypeProperty =
            RegisterProperty<string>(c => c.EventType);

        /// <summary>
        /// The true argument of DataObjectField marks EventType as the primary key for data-binding
        /// tools.
        /// </summary>
        [System.ComponentModel.DataObjectField(true)]
        public string EventType
        {
            // ReadProperty reads the stored value without the per-property authorization check
            // that GetProperty would apply.
            get => ReadProperty(EventTypeProperty);
            // The setter is private and uses LoadProperty, so only this class can assign values,
            // and loading skips rule checks and change tracking.
            private set => LoadProperty(EventTypeProperty, value);
        }

        public static readonly PropertyInfo<string> DescriptnProperty =
            RegisterProperty<string>(c => c.Descriptn);

        public string Descriptn
        {
            get => ReadProperty(DescriptnProperty);
            private set => LoadProperty(DescriptnProperty, value);
        }

        public static readonly PropertyInfo<string> SuspendProperty =
            RegisterProperty<string>(c => c.Suspend);

        public string Suspend
        {
            get => ReadProperty(SuspendProperty);
            private set => LoadProperty(SuspendProperty, value);
        }

        /// <summary>
        /// The value name slots run from 0 to 9 (ten of them), while the date and description slots
        /// below start at 1 and stop at 5.
        /// </summary>
        public static readonly PropertyInfo<string> NameEvValue0Property =
            RegisterProperty<string>(c => c.NameEvValue0);

        public string NameEvValue0
        {
            get => ReadProperty(NameEvValue0Property);
            private set => LoadProperty(NameEvValue0Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue1Property =
            RegisterProperty<string>(c => c.NameEvValue1);

        public string NameEvValue1
        {
            get => ReadProperty(NameEvValue1Property);
            private set => LoadProperty(NameEvValue1Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue2Property =
            RegisterProperty<string>(c => c.NameEvValue2);

        public string NameEvValue2
        {
            get => ReadProperty(NameEvValue2Property);
            private set => LoadProperty(NameEvValue2Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue3Property =
            RegisterProperty<string>(c => c.NameEvValue3);

        public string NameEvValue3
        {
            get => ReadProperty(NameEvValue3Property);
            private set => LoadProperty(NameEvValue3Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue4Property =
            RegisterProperty<string>(c => c.NameEvValue4);

        public string NameEvValue4
        {
            get => ReadProperty(NameEvValue4Property);
            private set => LoadProperty(NameEvValue4Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue5Property =
            RegisterProperty<string>(c => c.NameEvValue5);

        public string NameEvValue5
        {
            get => ReadProperty(NameEvValue5Property);
            private set => LoadProperty(NameEvValue5Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue6Property =
            RegisterProperty<string>(c => c.NameEvValue6);

        public string NameEvValue6
        {
            get => ReadProperty(NameEvValue6Property);
            private set => LoadProperty(NameEvValue6Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue7Property =
            RegisterProperty<string>(c => c.NameEvValue7);

        public string NameEvValue7
        {
            get => ReadProperty(NameEvValue7Property);
            private set => LoadProperty(NameEvValue7Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue8Property =
            RegisterProperty<string>(c => c.NameEvValue8);

        public string NameEvValue8
        {
            get => ReadProperty(NameEvValue8Property);
            private set => LoadProperty(NameEvValue8Property, value);
        }

        public static readonly PropertyInfo<string> NameEvValue9Property =
            RegisterProperty<string>(c => c.NameEvValue9);

        public string NameEvValue9
        {
            get => ReadProperty(NameEvValue9Property);
            private set => LoadProperty(NameEvValue9Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDate1Property =
            RegisterProperty<string>(c => c.NameEvDate1);

        public string NameEvDate1
        {
            get => ReadProperty(NameEvDate1Property);
            private set => LoadProperty(NameEvDate1Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDate2Property =
            RegisterProperty<string>(c => c.NameEvDate2);

        public string NameEvDate2
        {
            get => ReadProperty(NameEvDate2Property);
            private set => LoadProperty(NameEvDate2Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDate3Property =
            RegisterProperty<string>(c => c.NameEvDate3);

        public string NameEvDate3
        {
            get => ReadProperty(NameEvDate3Property);
            private set => LoadProperty(NameEvDate3Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDate4Property =
            RegisterProperty<string>(c => c.NameEvDate4);

        public string NameEvDate4
        {
            get => ReadProperty(NameEvDate4Property);
            private set => LoadProperty(NameEvDate4Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDate5Property =
            RegisterProperty<string>(c => c.NameEvDate5);

        public string NameEvDate5
        {
            get => ReadProperty(NameEvDate5Property);
            private set => LoadProperty(NameEvDate5Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDesc1Property =
            RegisterProperty<string>(c => c.NameEvDesc1);

        public string NameEvDesc1
        {
            get => ReadProperty(NameEvDesc1Property);
            private set => LoadProperty(NameEvDesc1Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDesc2Property =
            RegisterProperty<string>(c => c.NameEvDesc2);

        public string NameEvDesc2
        {
            get => ReadProperty(NameEvDesc2Property);
            private set => LoadProperty(NameEvDesc2Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDesc3Property =
            RegisterProperty<string>(c => c.NameEvDesc3);

        public string NameEvDesc3
        {
            get => ReadProperty(NameEvDesc3Property);
            private set => LoadProperty(NameEvDesc3Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDesc4Property =
            RegisterProperty<string>(c => c.NameEvDesc4);

        public string NameEvDesc4
        {
            get => ReadProperty(NameEvDesc4Property);
            private set => LoadProperty(NameEvDesc4Property, value);
        }

        public static readonly PropertyInfo<string> NameEvDesc5Property =
            RegisterProperty<string>(c => c.NameEvDesc5);

        public string NameEvDesc5
        {
            get => ReadProperty(NameEvDesc5Property);
            private set => LoadProperty(NameEvDesc5Property, value);
        }

        /// <summary>
        /// The backing field is registered as a string although AssetEntry is exposed as bool; the
        /// raw text is what gets stored and serialized.
        /// </summary>
        public static readonly PropertyInfo<string> AssetEntryProperty =
            RegisterProperty<string>(c => c.AssetEntry);

        public bool AssetEntry
        {
            // Each read converts the stored text through ToBoolean, so the flag is derived anew on
            // every access.
            get => ReadProperty(AssetEntryProperty).ToBoolean();
            // Writing true stores "Y" and false stores "N", so after a load the text is always one
            // of these two values.
            private set => LoadProperty(AssetEntryProperty, value ? "Y" : "N");
        }

        /// <summary>
        /// Same string-backed bool pattern as AssetEntry: the text is stored, and ToBoolean
        /// converts it on read.
        /// </summary>
        public static readonly PropertyInfo<string> ContractEntryProperty =
            RegisterProperty<string>(c => c.ContractEntry);

        public bool ContractEntry
        {
            get => ReadProperty(ContractEntryProperty).ToBoolean();
            private set => LoadProperty(ContractEntryProperty, value ? "Y" : "N");
        }

        /// <summary>
        /// Same string-backed bool pattern as AssetEntry.
        /// </summary>
        public static readonly PropertyInfo<string> PropertyEntryProperty =
            RegisterProperty<string>(c => c.PropertyEntry);

        public bool PropertyEntry
        {
            get => ReadProperty(PropertyEntryProperty).ToBoolean();
            private set => LoadProperty(PropertyEntryProperty, value ? "Y" : "N");
        }

        /// <summary>
        /// Same string-backed bool pattern as AssetEntry.
        /// </summary>
        public static readonly PropertyInfo<string> ClientEntryProperty =
            RegisterProperty<string>(c => c.ClientEntry);

        public bool ClientEntry
        {
            get => ReadProperty(ClientEntryProperty).ToBoolean();
            private set => LoadProperty(ClientEntryProperty, value ? "Y" : "N");
        }

        /// <summary>
        /// Ten analysis slots numbered 0 to 9 follow, each a plain trimmed string filled from the
        /// payload.
        /// </summary>
        public static readonly PropertyInfo<string> EvAnalysis0Property =
            RegisterProperty<string>(c => c.EvAnalysis0);

        public string EvAnalysis0
        {
            get => ReadProperty(EvAnalysis0Property);
            private set => LoadProperty(EvAnalysis0Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis1Property =
            RegisterProperty<string>(c => c.EvAnalysis1);

        public string EvAnalysis1
        {
            get => ReadProperty(EvAnalysis1Property);
            private set => LoadProperty(EvAnalysis1Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis2Property =
            RegisterProperty<string>(c => c.EvAnalysis2);

        public string EvAnalysis2
        {
            get => ReadProperty(EvAnalysis2Property);
            private set => LoadProperty(EvAnalysis2Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis3Property =
            RegisterProperty<string>(c => c.EvAnalysis3);

        public string EvAnalysis3
        {
            get => ReadProperty(EvAnalysis3Property);
            private set => LoadProperty(EvAnalysis3Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis4Property =
            RegisterProperty<string>(c => c.EvAnalysis4);

        public string EvAnalysis4
        {
            get => ReadProperty(EvAnalysis4Property);
            private set => LoadProperty(EvAnalysis4Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis5Property =
            RegisterProperty<string>(c => c.EvAnalysis5);

        public string EvAnalysis5
        {
            get => ReadProperty(EvAnalysis5Property);
            private set => LoadProperty(EvAnalysis5Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis6Property =
            RegisterProperty<string>(c => c.EvAnalysis6);

        public string EvAnalysis6
        {
            get => ReadProperty(EvAnalysis6Property);
            private set => LoadProperty(EvAnalysis6Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis7Property =
            RegisterProperty<string>(c => c.EvAnalysis7);

        public string EvAnalysis7
        {
            get => ReadProperty(EvAnalysis7Property);
            private set => LoadProperty(EvAnalysis7Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis8Property =
            RegisterProperty<string>(c => c.EvAnalysis8);

        public string EvAnalysis8
        {
            get => ReadProperty(EvAnalysis8Property);
            private set => LoadProperty(EvAnalysis8Property, value);
        }

        public static readonly PropertyInfo<string> EvAnalysis9Property =
            RegisterProperty<string>(c => c.EvAnalysis9);

        public string EvAnalysis9
        {
            get => ReadProperty(EvAnalysis9Property);
            private set => LoadProperty(EvAnalysis9Property, value);
        }

        /// <summary>
        /// Filled from the payload like the other strings; nothing in this class reads it.
        /// </summary>
        public static readonly PropertyInfo<string> DataAccessGroupProperty =
            RegisterProperty<string>(c => c.DataAccessGroup);

        public string DataAccessGroup
        {
            get => ReadProperty(DataAccessGroupProperty);
            private set => LoadProperty(DataAccessGroupProperty, value);
        }

        /// <summary>
        /// Drives GetSubForm: empty, the single character "-", or a formula for FormulaService.
        /// </summary>
        public static readonly PropertyInfo<string> SubFormFormulaProperty =
            RegisterProperty<string>(c => c.SubFormFormula);

        public string SubFormFormula
        {
            get => ReadProperty(SubFormFormulaProperty);
            private set => LoadProperty(SubFormFormulaProperty, value);
        }

        public override string ToString()
        {
            // Trailing spaces are removed, so an event type stored as "ABC  " displays as "ABC".
            return EventType.TrimEnd();
        }

        #region IInfo Interface embeded

        /// <summary>
        /// IInfo exposes the key as Code and the raw Suspend text as Status, without converting it.
        /// </summary>
        string IInfo.Code => EventType;
        string IInfo.Description => Descriptn;
        /// <summary>
        /// The object has no lookup value, so Lookup is always the empty string.
        /// </summary>
        string IInfo.Lookup => "";
        string IInfo.Status => Suspend;

        #endregion

        #region IDocLink Interface embeded

        /// <summary>
        /// Builds the reference as document type, a hash sign, then the key; for a type "T" and
        /// event type "ABC" the result is "T#ABC".
        /// </summary>
        string IDocLink.GetDocLinkRef()
        {
            // The cast to IDocLink is needed because GetDocType is an explicit interface member
            // and cannot be called on this directly.
            return $"{((IDocLink) this).GetDocType()}#{EventType}";
        }

        string IDocLink.GetDocType()
        {
            // GetType returns the runtime type, so a derived class would produce its own document
            // type.
            var t = GetType();
            // The type is passed to ToEditableClassName, and Leaf of that result becomes the
            // document type.
            var sEditableClass = t.ToEditableClassName();
            return sEditableClass.Leaf();
        }

        #endregion

        #endregion

        #region Factory Methods

        /// <summary>
        /// RunLocal keeps creation on the calling side with no trip to the server, and the body is
        /// empty because each factory fills the properties after creation.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        {
        }

        /// <summary>
        /// Produces a placeholder that has only its key set; every other property keeps its
        /// registered default, and the key defaults to the empty string.
        /// </summary>
        internal static EVTInfo EmptyEVTInfo(string pEventType = "")
        {
            var rtn = DataPortal.Create<EVTInfo>();
            rtn.LoadProperty(EventTypeProperty, pEventType);
            return rtn;
        }

        /// <summary>
        /// Builds the object from the reader's current row in the caller's context; it goes through
        /// Create rather than a data portal fetch.
        /// </summary>
        internal static EVTInfo GetEVTInfo(SafeDataReader dr)
        {
            var rtn = DataPortal.Create<EVTInfo>();
            rtn.FetchObject(dr);
            return rtn;
        }

        /// <summary>
        /// Fills the object by matching dictionary keys to properties through CSLA's DataMapper.
        /// </summary>
        internal static EVTInfo GetEVTInfo(Dictionary<string, object> pDic)
        {
            var rtn = DataPortal.Create<EVTInfo>();
            // The true argument tells DataMapper to suppress mapping exceptions, so one bad entry
            // does not abort the whole load.
            DataMapper.Map(pDic, rtn, true);
            return rtn;
        }

        /// <summary>
        /// Loads the key first, so a record with an empty or unreadable payload still carries its
        /// event type.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            LoadProperty(EventTypeProperty, dr.GetString("KEY_FIELDS").TrimEnd());

            // SafeDataReader returns an empty string for a database null, so a null PSM_DATA
            // column is handled the same as an empty one.
            var sSerialized = dr.GetString("PSM_DATA").TrimEnd();

            // With no payload, every property except EventType keeps its default.
            if (string.IsNullOrEmpty(sSerialized))
                return;
            // Any failure while decompressing, parsing or reading the XML is swallowed; properties
            // assigned before the failure keep their values and later ones stay at defaults, so
            // the order of the assignments below matters.
            try
            {
                // The payload is decompressed to XML text first, and that text is then parsed into
                // one element whose children hold the fields.
                var xe = XElement.Parse(Compressor.Decompress(sSerialized));
                // Each element name passes through GuessFieldName before the lookup; the string
                // results are trimmed at the end, like the key.
                Descriptn = xe.GetString("Descriptn".GuessFieldName()).TrimEnd();
                Suspend = xe.GetString("Suspend".GuessFieldName()).TrimEnd();
                NameEvValue0 = xe.GetString("NameEvValue0".GuessFieldName()).TrimEnd();
                NameEvValue1 = xe.GetString("NameEvValue1".GuessFieldName()).TrimEnd();
                NameEvValue2 = xe.GetString("NameEvValue2".GuessFieldName()).TrimEnd();
                NameEvValue3 = xe.GetString("NameEvValue3".GuessFieldName()).TrimEnd();
                NameEvValue4 = xe.GetString("NameEvValue4".GuessFieldName()).TrimEnd();
                NameEvValue5 = xe.GetString("NameEvValue5".GuessFieldName()).TrimEnd();
                NameEvValue6 = xe.GetString("NameEvValue6".GuessFieldName()).TrimEnd();
                NameEvValue7 = xe.GetString("NameEvValue7".GuessFieldName()).TrimEnd();
                NameEvValue8 = xe.GetString("NameEvValue8".GuessFieldName()).TrimEnd();
                NameEvValue9 = xe.GetString("NameEvValue9".GuessFieldName()).TrimEnd();
                NameEvDate1 = xe.GetString("NameEvDate1".GuessFieldName()).TrimEnd();
                NameEvDate2 = xe.GetString("NameEvDate2".GuessFieldName()).TrimEnd();
                NameEvDate3 = xe.GetString("NameEvDate3".GuessFieldName()).TrimEnd();
                NameEvDate4 = xe.GetString("NameEvDate4".GuessFieldName()).TrimEnd();
                NameEvDate5 = xe.GetString("NameEvDate5".GuessFieldName()).TrimEnd();
                NameEvDesc1 = xe.GetString("NameEvDesc1".GuessFieldName()).TrimEnd();
                NameEvDesc2 = xe.GetString("NameEvDesc2".GuessFieldName()).TrimEnd();
                NameEvDesc3 = xe.GetString("NameEvDesc3".GuessFieldName()).TrimEnd();
                NameEvDesc4 = xe.GetString("NameEvDesc4".GuessFieldName()).TrimEnd();
                NameEvDesc5 = xe.GetString("NameEvDesc5".GuessFieldName()).TrimEnd();
                // The four flags are converted with ToBoolean and written back through the bool
                // setters, so their stored text becomes "Y" or "N" whatever form the payload used.
                AssetEntry = xe.GetString("AssetEntry".GuessFieldName()).ToBoolean();
                ContractEntry = xe.GetString("ContractEntry".GuessFieldName()).ToBoolean();
                PropertyEntry = xe.GetString("PropertyEntry".GuessFieldName()).ToBoolean();
                ClientEntry = xe.GetString("ClientEntry".GuessFieldName()).ToBoolean();
                EvAnalysis0 = xe.GetString("EvAnalysis0".GuessFieldName()).TrimEnd();
                EvAnalysis1 = xe.GetString("EvAnalysis1".GuessFieldName()).TrimEnd();
                EvAnalysis2 = xe.GetString("EvAnalysis2".GuessFieldName()).TrimEnd();
                EvAnalysis3 = xe.GetString("EvAnalysis3".GuessFieldName()).TrimEnd();
                EvAnalysis4 = xe.GetString("EvAnalysis4".GuessFieldName()).TrimEnd();
                EvAnalysis5 = xe.GetString("EvAnalysis5".GuessFieldName()).TrimEnd();
                EvAnalysis6 = xe.GetString("EvAnalysis6".GuessFieldName()).TrimEnd();
                EvAnalysis7 = xe.GetString("EvAnalysis7".GuessFieldName()).TrimEnd();
                EvAnalysis8 = xe.GetString("EvAnalysis8".GuessFieldName()).TrimEnd();
                EvAnalysis9 = xe.GetString("EvAnalysis9".GuessFieldName()).TrimEnd();
                DataAccessGroup = xe.GetString("DataAccessGroup".GuessFieldName()).TrimEnd();
                SubFormFormula = xe.GetString("SubFormFormula".GuessFieldName()).TrimEnd();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Calculated Fields

        /// <summary>
        /// Chooses among three cases: no formula gives the event type itself, "-" gives an empty
        /// string, and anything else is evaluated.
        /// </summary>
        public string GetSubForm()
        {
            // Example: with an empty formula and EventType "ABC", the result is "ABC".
            if (string.IsNullOrEmpty(SubFormFormula))
                return EventType;
            // The single character "-" gives an empty string instead of the event type.
            if (SubFormFormula == "-")
                return string.Empty;

            try
            {
                // The formula is evaluated against this object, with EventType passed as well; the
                // result then goes through DNz with EventType as its argument.
                return FormulaService.Evaluate(SubFormFormula, this, EventType).DNz(EventType);
            }
            catch (Exception)
            {
                // The translated message fills {0} with the event type and {1} with the formula
                // text.
                ExceptionThower.BusinessRuleStop(
                    "Can not calculate the subform for the event type {0}. Please check the subform formula in the event type definition: {1}".Translate(),
                    EventType, SubFormFormula);
                // This return runs only if BusinessRuleStop comes back without throwing, and then
                // the event type is used as the sub-form.
                return EventType;
            }
        }

        #endregion
    }
}
