/*
 * Holds one read-only handover procedure record loaded through CSLA. Code comes from the
 * KEY_FIELDS column and Updated from UPDATED. Every other field, plus the CheckItems collection,
 * is unpacked from a compressed XML blob in PSM_DATA. Each factory first builds a blank instance
 * through the local Create handler and then fills it from a data reader, a JSON-derived
 * dictionary, or just a code. The internal helpers evaluate this record's formula and template
 * fields against a PROInfo unit to derive the person in charge, client code and notes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using Csla;
using Csla.Core;
using Csla.Serialization;
using Csla.Security;
using Csla.Rules;
using Csla.Rules.CommonRules;

using JALRATO.CORE;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.SmartData;
using SmartDate = JALRATO.SmartData.SmartDate;

namespace JALRATO.BO.RE
{

	/// <summary>
	/// HOPInfo (read only object).
	        ///  
        ///Handover Procedure ( HOP )
	///</summary>
	[Serializable]
		

	public class HOPInfo : ReadOnlyBase<HOPInfo>, IDocLink, IInfo
	{


#region " Business Properties and Methods "


		#region " Property Declarations "

		//business properties
		
		/// <summary>
		/// Gets the Code value.
		/// </summary>
        [System.ComponentModel.DataObjectField(true, false)]

		
		public string Code
		{
			get {

                  return ReadProperty(CodeProperty);


              }
            private set { LoadProperty(CodeProperty, value); }
        }

		
		/// <summary>
		/// Gets the Description value.
		/// </summary>
        	  

		
		public string Description
		{
			get {

                  return ReadProperty(DescriptionProperty);


              }
            private set { LoadProperty(DescriptionProperty, value); }
        }

		
		/// <summary>
		/// Gets the Sequence value.
		/// </summary>
        	  

		
		public string Sequence
		{
			get {

                  return ReadProperty(SequenceProperty);


              }
            private set { LoadProperty(SequenceProperty, value); }
        }

		
		/// <summary>
		/// Gets the Person In Charge Formula value.
		/// </summary>
        	  

		
		public string PersonInChargeFormula
		{
			get {

                  return ReadProperty(PersonInChargeFormulaProperty);


              }
            private set { LoadProperty(PersonInChargeFormulaProperty, value); }
        }

		
		/// <summary>
		/// Gets the Purchaser Formula value.
		/// </summary>
        	  

		
		public string PurchaserFormula
		{
			get {

                  return ReadProperty(PurchaserFormulaProperty);


              }
            private set { LoadProperty(PurchaserFormulaProperty, value); }
        }

		
		/// <summary>
		/// Gets the Notes value.
		/// </summary>
        	  

		
		public string Notes
		{
			get {

                  return ReadProperty(NotesProperty);


              }
            private set { LoadProperty(NotesProperty, value); }
        }

		
		/// <summary>
		/// Gets the Suspend value.
		/// </summary>
        	  

		
		public string Suspend
		{
			get {

                  return ReadProperty(SuspendProperty);


              }
            private set { LoadProperty(SuspendProperty, value); }
        }

		
		/// <summary>
		/// Gets the Duration value.
		/// </summary>
        	  

		
		public string Duration
		{
			// The value is stored as a SmartDuration and converted to and from string on every
			// read and load.
			get { return ReadPropertyConvert<SmartDuration, string>(DurationProperty); }
            private set { LoadPropertyConvert<SmartDuration, string>(DurationProperty, value); }
        }

		
		public string Updated
        {
			get { 

                // GetProperty is used here rather than ReadProperty, and the result is formatted
                // with DateViewFormat, so callers get display text and not the raw SmartDate.
                SmartDate _obj = GetProperty(UpdatedProperty);
                if (_obj == null) return null;
   
				return _obj.DateViewFormat();
            }
			private set { LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            // HOPInfoList keys its lookup dictionary by this trimmed value, so codes passed to its
            // lookups must match without trailing spaces.
            return this.Code.TrimEnd();
        }

		/// <summary>
		/// Maintains metadata about <see cref="Code"/> property.
		/// </summary>
		public static readonly PropertyInfo<string> CodeProperty = RegisterProperty<string>(c => c.Code);

		/// <summary>
		/// Maintains metadata about <see cref="Description"/> property.
		/// </summary>
		public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);

		/// <summary>
		/// Maintains metadata about <see cref="Sequence"/> property.
		/// </summary>
		public static readonly PropertyInfo<string> SequenceProperty = RegisterProperty<string>(c => c.Sequence);

		/// <summary>
		/// Maintains metadata about <see cref="PersonInChargeFormula"/> property.
		/// </summary>
		public static readonly PropertyInfo<string> PersonInChargeFormulaProperty = RegisterProperty<string>(c => c.PersonInChargeFormula);

		/// <summary>
		/// Maintains metadata about <see cref="PurchaserFormula"/> property.
		/// </summary>
		public static readonly PropertyInfo<string> PurchaserFormulaProperty = RegisterProperty<string>(c => c.PurchaserFormula);

		/// <summary>
		/// Maintains metadata about <see cref="Notes"/> property.
		/// </summary>
		public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);

		/// <summary>
		/// Maintains metadata about <see cref="Suspend"/> property.
		/// </summary>
		public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);

		/// <summary>
		/// Maintains metadata about <see cref="Duration"/> property.
		/// </summary>
		public static readonly PropertyInfo<SmartDuration> DurationProperty = RegisterProperty<SmartDuration>(c => c.Duration);

		/// <summary>
		/// Maintains metadata about <see cref="Updated"/> property.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

         #endregion

        /// <summary>
        /// The IInfo members map onto this record's own fields.
        /// </summary>
        string IInfo.Code { get { return this.Code; } }

        string IInfo.Description { get { return this.Description; } }

        /// <summary>
        /// Lookup is always empty.
        /// </summary>
        string IInfo.Lookup { get { return ""; } }
        /// <summary>
        /// Suspend stands in as the status.
        /// </summary>
        string IInfo.Status { get { return this.Suspend; } }

        string IDocLink.GetDocLinkRef()
        {
            // The reference is the doc type, a '#', then the code; for example, a doc type "X" and
            // code "H01" give "X#H01".
            return $"{((IDocLink)this).GetDocType()}#{this.Code}";
        }
        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }


     #region " Factory Methods "

	/// <summary>
	/// The empty RunLocal create lets every factory below obtain a blank instance without a remote
	/// data portal call.
	/// </summary>
	[RunLocal]
		[Create]
		private void Create()
		{	}

		/// <summary>
		/// Builds a placeholder with only Code set. HOPInfoList.GetHOPInfo returns it for an
		/// unknown code when asked for an empty info.
		/// </summary>
		internal static HOPInfo EmptyHOPInfo(string pCode = "")
		{
            var obj = DataPortal.Create<HOPInfo>();
            obj.LoadPropertyConvert<string, string>(CodeProperty, pCode);
            return obj;
        }


		internal static HOPInfo GetHOPInfo(Csla.Data.SafeDataReader dr)
		{
			var obj = DataPortal.Create<HOPInfo>();
			obj.FetchObject(dr);
			return obj;
		}

		/// <summary>
		/// Used for rows returned by the REST data portal, where each row arrives as a name/value
		/// dictionary.
		/// </summary>
		internal static HOPInfo GetHOPInfo(Dictionary<string, object> pDic)
		{
			var obj = DataPortal.Create<HOPInfo>();
			JALRATO.BO.Serializer.JsonSerialization.PopulateObjectData(obj, pDic);
			return obj;
		}

        #endregion

        #region "Data Access"



		private void FetchObject(Csla.Data.SafeDataReader dr)
		{
			// Code is trimmed so that ToString and the list's dictionary keys match codes without
			// padding.
			LoadProperty(CodeProperty, dr.GetString("KEY_FIELDS").TrimEnd());

            string _PSM_DATA = dr.GetString("PSM_DATA").TrimEnd();
            // An empty blob leaves every field except Code and Updated unset.
            if (!string.IsNullOrEmpty(_PSM_DATA))
			{
				// Any exception while decompressing or reading is discarded. Fields assigned
				// before the failure keep their values, later ones stay unset, and the record is
				// still returned.
				try
				{
					//--DECOMPRESS
					XElement _root = XElement.Parse(Compressor.Decompress(_PSM_DATA));

			 		// Each value is read from the element whose name GuessFieldName gives for the
			 		// property name, then trimmed. The private setters store it with LoadProperty.
			 		Description = _root.GetString( "Description".GuessFieldName()).TrimEnd();
			 		Sequence = _root.GetString( "Sequence".GuessFieldName()).TrimEnd();
			 		PersonInChargeFormula = _root.GetString( "PersonInChargeFormula".GuessFieldName()).TrimEnd();
			 		PurchaserFormula = _root.GetString( "PurchaserFormula".GuessFieldName()).TrimEnd();
			 		Notes = _root.GetString( "Notes".GuessFieldName()).TrimEnd();
			 		Suspend = _root.GetString( "Suspend".GuessFieldName()).TrimEnd();
			 		Duration = _root.GetString( "Duration".GuessFieldName()).TrimEnd();

					// Each "bo" element under CheckItems becomes a HOP.CheckItem keyed by its
					// LineNo. When two share a LineNo, the first one read is kept.
					foreach (var _br in _root.Descendants("CheckItems").Descendants("bo"))
					{
						var import = HOP.CheckItem.GetCheckItem(_br);
						if (!(this.CheckItems).ContainsKey(import.LineNo))
							(this.CheckItems).Add(import.LineNo, import);
					}
				}
				catch (Exception)
				{
				}
			}
			// Updated is loaded outside the try block, so it is set even when the blob is empty or
			// unreadable.
			LoadPropertyConvert<SmartDate, string>( UpdatedProperty, dr.GetString("UPDATED")); 
		}


		#endregion

		/// <summary>
		/// Maintains metadata about <see cref="CheckItems"/> property.
		/// </summary>
		public static readonly PropertyInfo<MobileDictionary<string, HOP.CheckItem>> CheckItemsProperty = 
            RegisterProperty<MobileDictionary<string, HOP.CheckItem>> (c => c.CheckItems, 
                                                                        RelationshipTypes.LazyLoad);
		/// <summary>
		/// Gets the CheckItems value.
		/// </summary>
        

		public MobileDictionary<string, HOP.CheckItem> CheckItems
		{
			get
			{
				// On first access an empty dictionary is loaded, so FetchObject can add check
				// items straight away.
				if (!FieldManager.FieldExists(CheckItemsProperty))
				    CheckItems = new MobileDictionary<string, HOP.CheckItem>();
				return GetProperty(CheckItemsProperty);
            }
			private set
			{
				LoadProperty(CheckItemsProperty, value);
				// Loading alone does not notify, so the change is raised explicitly after
				// LoadProperty.
				OnPropertyChanged(CheckItemsProperty);
            }
		}

	
    public SmartDuration GetDuration()
    {
        // An empty duration is treated as one hour ("1:00:00") rather than zero. Otherwise the
        // stored SmartDuration is returned as is.
        if (Duration == "") return new SmartDuration("1:00:00");
        return ReadProperty<SmartDuration>(DurationProperty);
    }

	internal string EstimateSeqNumber()
	{
		// The result comes from SEQ.EstimateNextNumber, given the sequence name derived from
		// Sequence with "HAND_OVER" as the other argument.
		var seq = Sequence.Nz("HAND_OVER");
		return SEQ.EstimateNextNumber(seq);
	}


	internal string GetPersonInCharge(PROInfo unitInfo)
	{
	    // The formula text is evaluated by FormulaService against the given unit with an empty
	    // third argument. GetClientCode follows the same path with PurchaserFormula and
	    // "Purchaser".
	    return JALRATO.Services.FormulaService.Evaluate(PersonInChargeFormula.Nz("PLegalRep"), unitInfo, "").DNz(string.Empty);  
	}
	internal string GetClientCode(PROInfo unitInfo)
	{
	    return JALRATO.Services.FormulaService.Evaluate(PurchaserFormula.Nz("Purchaser"), unitInfo, "").DNz(string.Empty);  
	}
	internal string GetNotes(PROInfo unitInfo)
	{
		// The unit is first flattened into a name/value dictionary, and Notes is then decorated
		// with those values to give the final text.
		var obj = JALRATO.Helper.Transform.Convert.Obj2Dictionary(unitInfo, false);
		return (Notes).DecorateWithDictionary(obj, false, "", false);  
	}
#endregion
    }
}
