/*
 * Provides an editable business object for one handover time-table row, keyed by an integer line
 * number and holding a child list of time slots. The static factories build a Criteria object that
 * captures the current entity code from GetDTB, and pass it to the data portal. The
 * DataPortal_Create, Fetch and Delete methods copy that code into DTB before they build a table or
 * procedure name by appending DTB. All the slots share one TIME_SLOTS column: on fetch it is
 * decompressed and parsed as XML, and each ts element becomes a TimeSlot. On save, each child's
 * ToXML is gathered under a slots element and sent as a string. A script entry asks the user for a
 * start time, an end time and a duration, then appends consecutive slots between them.
 */
using JALRATO.CORE;
using static JALRATO.BO.CRM.TimeTable;
using System;
using Csla;
using Csla.Core;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Xml.Linq;
using JALRATO.CORE.Annotation;
using JALRATO.UI;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Database;
using Csla.Data;
using JALRATO.SmartData;
using JALRATO.CORE.Resource;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using System.ComponentModel;
using JALRATO.UI.Base;
using static JALRATO.Ctx;
using System.Data;
using JALRATO.Services;
using System.Resources;
using JALRATO.CORE.BusinessRule;
using JALRATO.AttScriptMgr;
using JALRATO.Services.UI;

namespace JALRATO.BO.RE
{
	/// <summary>
	/// The SQL and procedure names in this class ignore this table name and are built from
	/// pbs_CRM_TIMETABLE_ or pbs_TIMETBL_ plus DTB.
	/// </summary>
	[DBAttribute(TableName = "pbs_CRM_TIMETABLE_XXX")]
	[Serializable]
	[LanletecCommand(Desc = "Time-Table for Handover (RE)")]
	public class TIMETBL : EBO<TIMETBL>, IEditable, ISupportScripts
    {
        public const string APICommand = "pbs_bo_re_timetbl";
        public const string RecType = "HO";
        /// <summary>
        /// Reading DTB returns EntityCode and assigning it calls SetEntity, so every data portal
        /// method sets it first; each table or procedure name below depends on it.
        /// </summary>
        string DTB { get { return EntityCode; } set { SetEntity(value); } }

        #region Property Declaration
        /// <summary>
		/// Gets the Line No value.
		/// </summary>
		public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		/// <summary>
		/// The key is stored as an int but exposed as a string, so the getter converts and the
		/// private setter uses ToInteger before loading.
		/// </summary>
		[DataObjectField(true, true)]
		[CellInfo(Hidden = true)]
		public string LineNo
		{
			get 
			{ 
				return GetPropertyConvert<int, string>(LineNoProperty);
			}
			private set 
			{
				// LoadProperty skips rule checks and does not mark the object dirty, so writing
				// the key back after an insert leaves the edit state alone.
				LoadProperty(LineNoProperty, value.ToInteger());
			}
		}

		/// <summary>
		/// Gets the Description value.
		/// </summary>
		public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);
		[CellInfo(GroupName = "Description")]
		public string Description
		{
			get
			{
				return GetProperty(DescriptionProperty);
			}
			set
			{
				SetProperty(DescriptionProperty, value);
			}
		}	

		/// <summary>
		/// Gets the Date of Effectiveness value.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> EffectiveDateProperty = RegisterProperty<SmartDate>(c => c.EffectiveDate);
		/// <summary>
		/// The date is held as a SmartDate and shown through its Text. The setter converts the
		/// incoming string, so an empty string gives an empty date that the required rule reports
		/// as broken.
		/// </summary>
		[CellInfo("Calendar", GroupName = "Description"
			,Tips = "The date when this time table come into effect")]
		[Rule(Required = true)]
		public string EffectiveDate
		{
			get 
			{ 
				return GetProperty(EffectiveDateProperty).Text;
			}
			set 
			{
				SetPropertyConvert<SmartDate,string>(EffectiveDateProperty,value);
			}
		}

		/// <summary>
		/// Gets the Employee Code value.
		/// </summary>
		public static readonly PropertyInfo<string> HandoverPersonProperty = RegisterProperty<string>(c => c.HandoverPerson);
		[CellInfo("pbs.BO.RE.HandOverPerson", GroupName = "Lookup Criteria"
			,Tips = "The employee code of the handover person")]
		public string HandoverPerson
		{
			get
			{
				return GetProperty(HandoverPersonProperty);
			}
			set
			{
				SetProperty(HandoverPersonProperty, value);
			}
		}

		/// <summary>
		/// Gets the Day Type value.
		/// </summary>
		public static readonly PropertyInfo<string> DayTypeProperty = RegisterProperty<string>(c => c.DayType);
		[CellInfo(ControlType = CtrlType.PhbList, GroupName = "Lookup Criteria",
			Tips = "The day type a.k.a Working Day/ Weekend/ Holiday, which this table apply to")]
		public string DayType
		{
			get
			{
				return GetProperty(DayTypeProperty);
			}
			set
			{
				SetProperty(DayTypeProperty, value);
			}
		}

		/// <summary>
		/// Gets the Day of Week value.
		/// </summary>
		public static readonly PropertyInfo<string> DayOfWeekProperty = RegisterProperty<string>(c => c.DayOfWeek);
		[CellInfo(ControlType = CtrlType.PhbList, GroupName = "Lookup Criteria",
			Tips = "The day of Week a.k.a MON/TUE/WED/THU/FRI/STA/SUN, which this table apply to")]
		public string DayOfWeek
		{
			get
			{
				return GetProperty(DayOfWeekProperty);
			}
			set
			{
				SetProperty(DayOfWeekProperty, value);
			}
		}

		/// <summary>
		/// Gets the Exact date value.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> DateProperty = RegisterProperty<SmartDate>(c => c.Date);
		[CellInfo("Calendar", GroupName = "Lookup Criteria"
			,Tips = "The exact date, which this table apply to")]
		public string Date
		{
			get 
			{ 
				return GetProperty(DateProperty).Text;
			}
			set 
			{
				SetPropertyConvert<SmartDate,string>(DateProperty,value);
			}
		}

		/// <summary>
		/// The SmartDate registered here is the default, and the private setter only loads values.
		/// Insert and update send today's date rather than this property.
		/// </summary>
		public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated,"",new SmartDate());
		public string Updated
		{
			get
			{
				return GetProperty(UpdatedProperty).Text;
			}
			private set
			{
				LoadPropertyConvert<SmartDate,string>(UpdatedProperty, value);
			}
		}

		public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
		public string UpdatedBy
		{
			get
			{
				return GetProperty(UpdatedByProperty);
			}
			private set
			{
				LoadProperty(UpdatedByProperty, value);
			}
		}

		/// <summary>TimeSlots has an one-to-many relationship with TimeSlot"/&gt;
		/// </summary>
		public static readonly PropertyInfo<ObservableBindingList<TimeSlot>> TimeSlotsProperty = RegisterProperty<ObservableBindingList<TimeSlot>>(c => c.TimeSlots, RelationshipTypes.Child);
		/// <summary>
		/// Gets or sets the TimeSlots value.
		/// </summary>
		[TableRangeInfo("TimeSlots")]
		public ObservableBindingList<TimeSlot> TimeSlots
		{
			get
			{
				// The list is created on first read, so callers and FetchObject can add slots
				// without a null check.
				if (!FieldManager.FieldExists(TimeSlotsProperty))
				{
					TimeSlots = new ObservableBindingList<TimeSlot>();
				}
				return GetProperty(TimeSlotsProperty);
			}
			private set
			{
				LoadProperty(TimeSlotsProperty, value);
				// OnPropertyChanged is raised here because LoadProperty alone does not notify
				// bound views of the new list.
				OnPropertyChanged(TimeSlotsProperty);
			}
		}

		[Browsable(false)]
		public override bool IsValid
		{
			get
			{
				// The object counts as valid only when its own rules pass and the slot list also
				// reports itself valid.
				return base.IsValid && TimeSlots.IsValid();
			}
		}

		[Browsable(false)]
		public override bool IsDirty
		{
			get
			{
				// Editing only the slots is enough to make the object dirty, and SaveBOAsync needs
				// that.
				return base.IsDirty || TimeSlots.IsDirty();
			}
		}
        #endregion //Property Declaration

        #region Methods

        public override string ToString()
        {
            return (LineNo.TrimEnd());
        }

        #region Factory Methods

        /// <summary>
        /// Parameterless create: the entity code comes from GetDTB here instead of from a criteria
        /// object.
        /// </summary>
        [RunLocal, Create]
        void Create()
        {
			DTB = GetDTB();
			using (BypassPropertyChecks)
			{
            	// SetDefaultValues runs first, so the explicit empty strings below overwrite
            	// whatever it set for these properties. Inside BypassPropertyChecks no rules run,
            	// so CheckRules at the end evaluates everything once.
            	SetDefaultValues();
#pragma warning disable IDE0017 // Simplify object initialization
				this.LineNo = string.Empty;
#pragma warning restore IDE0017 // Simplify object initialization
				this.Description = string.Empty;
				this.EffectiveDate = string.Empty;
				this.HandoverPerson = string.Empty;
				this.DayType = string.Empty;
				this.DayOfWeek = string.Empty;
				this.Date = string.Empty;
				this.Updated = string.Empty;
				this.UpdatedBy = string.Empty;
			}
            BusinessRules.CheckRules();
        }

        /// <summary>
        /// ExistsAsync returns false for a null or empty line number, so such a value skips the
        /// duplicate check and goes straight to DataPortal_Create(Criteria).
        /// </summary>
        public async static Task<TIMETBL> NewTIMETBLAsync(string pLineNo)
        {
            if (await ExistsAsync(pLineNo) == true)
                ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(typeof(TIMETBL).ToString(), pLineNo));

            return await DataPortal.CreateAsync<TIMETBL>(new Criteria(pLineNo));
        }

        /// <summary>
        /// If no row matches, ExecuteFetch loads nothing and the returned object keeps its default
        /// property values.
        /// </summary>
        public async static Task<TIMETBL> GetTIMETBLAsync(string pLineNo)
        {
            return await DataPortal.FetchAsync<TIMETBL>(new Criteria(pLineNo));
        }

#pragma warning disable CS0108 // 成员隐藏继承的成员; 缺少关键字 new
        /// <summary>
        /// The result echoes the line number passed in, whether or not a row was actually removed.
        /// </summary>
        public async static Task<string> DeleteTIMETBLAsync(string pLineNo)
#pragma warning restore CS0108 // 成员隐藏继承的成员; 缺少关键字 new
        {
            await DataPortal.DeleteAsync<TIMETBL>(new Criteria(pLineNo));
            return pLineNo;
        }

        /// <summary>
        /// The table suffix comes from GetDTB at call time. The line number passes through
        /// ToInteger, so "007" is queried as '7', and any count above zero means it exists.
        /// </summary>
        public static async Task<bool> ExistsAsync(string pLineNo)
        {
            if (string.IsNullOrEmpty(pLineNo))
                return false;
            string strSQL = "SELECT COUNT(*) FROM pbs_CRM_TIMETABLE_" + GetDTB() + " WHERE LINE_NO = " +
                                 "'" + pLineNo.ToInteger() + "'";
            return (await SQLCommander.GetScalarIntegerAsync(strSQL, string.Empty) > 0);
        }

        /// <summary>
        /// 针对属对象的EDITABLE属性
        /// </summary>
        /// <returns></returns>
        public async Task<IEditable> SaveBOAsync()
        {
            // A save is refused unless the object is dirty and then savable, in that order.
            // ApplyEdit closes pending edit levels before SaveAsync, and callers must use the
            // returned object rather than this one.
            if (!IsDirty)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
            if (!IsSavable)
                ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));

            this.ApplyEdit();
            var x = await this.SaveAsync();
            // In batch saving mode the cache of TIMETBLInfoList is left as it is rather than
            // invalidated after each save.
            if (!Ctx.IsBatchSavingMode) TIMETBLInfoList.InvalidateCache();
            return x;
        }

        /// <summary>
        /// The copy carries every field, its slots included, then takes the current entity code and
        /// the new key. MarkNew makes its next save an insert. The work is synchronous, so the
        /// result is wrapped with Task.FromResult.
        /// </summary>
        public Task<TIMETBL> CopyBOAsync(string pLineNo)
        {
            TIMETBL NewObj = this.Clone();
            NewObj.DTB = GetDTB();
            NewObj.LineNo = pLineNo;
            NewObj.MarkNew();
			NewObj.BusinessRules.CheckRules();
			NewObj.ApplyEdit();
			return Task.FromResult(NewObj);
        }
        #endregion //Factory Methods

        #region Data Access

        /// <summary>
        /// Unlike the parameterless Create, this path does not call SetDefaultValues. The key comes
        /// from the criteria, which already holds it as an integer's text.
        /// </summary>
        [RunLocal]
        [Create]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Style", "IDE0060:Remove unused parameter",
            Justification = "Needed for server-side Child_Create")]
        void DataPortal_Create(Criteria criteria)
        {
			DTB = criteria.DB;
			using (BypassPropertyChecks)
			{
				LineNo = criteria.LineNo.ToString();
				Description = string.Empty;
				EffectiveDate = string.Empty;
				HandoverPerson = string.Empty;
				DayType = string.Empty;
				DayOfWeek = string.Empty;
				Date = string.Empty;
				Updated = string.Empty;
				UpdatedBy = string.Empty;
        	}
            BusinessRules.CheckRules();
        }

        void DataPortal_Fetch(Criteria criteria)
        {
			DTB = criteria.DB;
			using (var cn = ConnectionFactory.GetDBConnection())
			{
				this.ExecuteFetch(cn, criteria);
			}
        }

        void ExecuteFetch(IDbConnection cn, Criteria criteria)
        {
            using (IDbCommand cm = cn.CreateSQLCommand())
            {
                // The line number is placed directly into the SQL as the integer text held by the
                // criteria, and only the first returned row is read.
                cm.SetDBCommand(CommandType.Text, $"SELECT * FROM pbs_CRM_TIMETABLE_{DTB} WHERE LINE_NO = {criteria.LineNo}");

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
        /// Strings are trimmed of trailing padding, and the three dates are read as integers and
        /// converted to SmartDate, matching the integers AddInsertParameters writes.
        /// </summary>
        void FetchObject(SafeDataReader dr)
        {
		  using (BypassPropertyChecks)
		  {
			LoadProperty<int>(LineNoProperty, dr.GetInt32("LINE_NO"));
			LoadProperty<string>(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
			LoadPropertyConvert<SmartDate, int>(EffectiveDateProperty, dr.GetInt32("EFFECTIVE_DATE"));
			LoadProperty<string>(HandoverPersonProperty, dr.GetString("CODE").TrimEnd());
			LoadProperty<string>(DayTypeProperty, dr.GetString("DAY_TYPE").TrimEnd());
			LoadProperty<string>(DayOfWeekProperty, dr.GetString("DAY_OF_WEEK").TrimEnd());
			LoadPropertyConvert<SmartDate, int>(DateProperty, dr.GetInt32("DATE"));
			LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
			LoadProperty<string>(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
		    //TIME_SLOTS
		    string strXMLTimeSlots = dr.GetString("TIME_SLOTS");
		    try
		    {
			    // Every ts element at any depth becomes a child, appended through the TimeSlots
			    // getter, which creates the list if needed.
			    foreach (var element in XElement.Parse(Compressor.Decompress(strXMLTimeSlots))
				    .Descendants("ts"))
			    {
				    var child = TimeSlot.FromXML(element);
				    this.TimeSlots.Add(child);
			    }
		    }
		    catch (Exception) when (string.IsNullOrWhiteSpace(strXMLTimeSlots))
		    {
		    }
		  }
        }

        protected override void DataPortal_Insert()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                ExecuteInsert(cn);
            }
        }

        void ExecuteInsert(IDbConnection cn)
        {
            using (IDbCommand cm = cn.CreateSQLCommand())
            {
                cm.SetDBCommand(CommandType.StoredProcedure, $"pbs_TIMETBL_{DTB}_Insert");
                // The line number is sent as an output parameter, and after execution the value
                // read back replaces LineNo, so the procedure decides the stored key.
                cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger()).Direction = ParameterDirection.Output;

                AddInsertParameters(cm);

                cm.ExecuteNonQuery();
                LineNo = cm.GetReturnIdAsInteger("@LINE_NO").ToString();
            }
        }

        /// <summary>
        /// Insert and update share these parameters. UPDATED is today's date converted with
        /// ToSunDate and UPDATED_BY is the current user code, so the Updated and UpdatedBy
        /// properties are never sent.
        /// </summary>
        void AddInsertParameters(IDbCommand cm)
        {
            cm.Parameters.AddWithValue("@DESCRIPTION", ReadProperty<string>(DescriptionProperty));
            cm.Parameters.AddWithValue("@EFFECTIVE_DATE", ReadPropertyConvert<SmartDate,int>(EffectiveDateProperty));
            cm.Parameters.AddWithValue("@CODE", ReadProperty<string>(HandoverPersonProperty));
            cm.Parameters.AddWithValue("@DAY_TYPE", ReadProperty<string>(DayTypeProperty));
            cm.Parameters.AddWithValue("@DAY_OF_WEEK", ReadProperty<string>(DayOfWeekProperty));
            cm.Parameters.AddWithValue("@DATE", ReadPropertyConvert<SmartDate,int>(DateProperty));
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
			//Time_Slots
			XElement slots = new XElement("slots");
			// Each child's ToXML is added under one slots root; an empty list is stored as an
			// empty slots element.
			foreach (TimeSlot child in this.TimeSlots)
			{
				slots.Add(child.ToXML());
			}
			cm.Parameters.AddWithValue("@TIME_SLOTS", slots.ToString());
		}

		/// <summary>
		/// Update sends LINE_NO as a plain input and reuses the insert parameters, so every column
		/// except the key is rewritten on each save.
		/// </summary>
		protected override void DataPortal_Update()
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            {
                using (IDbCommand cm = cn.CreateSQLCommand())
                {
                    cm.SetDBCommand(CommandType.StoredProcedure, $"pbs_TIMETBL_{DTB}_Update");
                    cm.Parameters.AddWithValue("@LINE_NO", LineNo.ToInteger());
                    AddInsertParameters(cm);
                    cm.ExecuteNonQuery();
                }
            }
		}

        #region Script Methods

        /// <summary>
        /// Builds the script entry shown as a corner button, which calls GenerateTimeSlots on the
        /// client by its method name.
        /// </summary>
        private UITasks GenerateList_Imp()
        {
	        var log = new UITasks(this)
	        {
		        CaptionKey = "Generate Time-Slots", ButtonLocation = ScriptButtonLocation.Corner
	        };
	        log.AddCallMethod(ScriptType.ClientAsync, nameof(GenerateTimeSlots));
            return (log);
        }

        static string GetConfirmXML()
        {
            // Three questions, numbered 001 to 003. GenerateTimeSlots reads their answers under
            // the keys Q001, Q002 and Q003.
            var xConfirm = XElement.Parse("<survey>" +
                "<SURVEY_ID>TimeSlot</SURVEY_ID>" +
                "<TITLE>Generation rules</TITLE>" +
                "<NAME>Select Criteria</NAME>" +
                "<Questions>" +
                   "<question>" +
                         "<LINE_NO>001</LINE_NO> <SORTING_NO></SORTING_NO> <DATASOURCE_URL>Hour</DATASOURCE_URL> <MULTI_VALUE>False</MULTI_VALUE> <QUESTION_TYPE></QUESTION_TYPE> <GROUP_NAME></GROUP_NAME>" +
                         "<QUESTION>Select the Start Time</QUESTION>" +
                   "</question>" +
                   "<question>" +
                         "<LINE_NO>002</LINE_NO>" +
                         "<SORTING_NO></SORTING_NO>" +
                         "<DATASOURCE_URL>Hour</DATASOURCE_URL>" +
                         "<MULTI_VALUE>False</MULTI_VALUE>" +
                         "<QUESTION>Select the Ending Time</QUESTION>" +
                   "</question>" +
                   "<question>" +
                         "<LINE_NO>003</LINE_NO>" +
                         "<SORTING_NO>03</SORTING_NO>" +
                         "<DATASOURCE_URL>Hour</DATASOURCE_URL>" +
                         "<QUESTION>Enter a slot duration, default is defined in pbs.BO.RE.RED</QUESTION>" +
                         "<EXPLANATION>Select time</EXPLANATION>" +
                   "</question>" +
                "</Questions>" +
           "</survey>");
            return (xConfirm.ToString());
        }

        /// <summary>
        /// The prefilled answers are passed to the survey. A null result leaves the slot list
        /// unchanged, and a missing key falls back to the same defaults.
        /// </summary>
        async private Task GenerateTimeSlots()
        {
	        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	        {
		        {"Q001", "8:00"},
		        {"Q002", "17:00"},
		        {"Q003", "1:30"}
	        };
	        Dictionary<string, string> rtnVal = await SurveyService.SurveyByXMLAsync(GetConfirmXML(), values);
            if (rtnVal != null)
            {
                var sta_Time = new SmartTime(rtnVal.GetValueByKey("Q001", "8:00"));
                var end_Time = new SmartTime(rtnVal.GetValueByKey("Q002", "17:00"));
				//Default Duration = 1:30
				var duration = new SmartDuration(rtnVal.GetValueByKey("Q003", "1:30"));
				// DTNow marks the end of the next slot. With 8:00, 17:00 and 1:30, the slots end
				// at 9:30, 11:00, 12:30, 14:00, 15:30 and 17:00, giving six slots. A slot ending
				// exactly at the end time is kept because of the <= test, and 18:30 stops the
				// loop.
				DateTime DTNow = sta_Time.Date.AddMinutes(duration.TotalMinutes);
				// Numbering continues after the existing slots, so with two slots already present
				// the new ones are numbered 3, 4 and so on.
				int slot_No = TimeSlots.Count();
				// A zero or negative duration ends the loop at once, because DTNow would never
				// move forward.
				while (duration.TotalMinutes > 0 && DTNow <= end_Time.Date)
				{
					slot_No++;
					// The slot's start is DTNow minus the duration, and its end is DTNow passed as
					// a string.
					var newSlot = DataPortal.Create<TimeSlot>("T", DTNow.AddMinutes(-duration.TotalMinutes), DTNow.ToString());
					if (newSlot != null)
					{
						newSlot.No = slot_No;
						TimeSlots.Add(newSlot);
						if (!IsDirty) MarkDirty();
					}
					DTNow = DTNow.AddMinutes(duration.TotalMinutes);
				}
            }
        }
        #endregion

        /// <summary>
        /// One case-insensitive entry, keyed by the method name that GenerateList_Imp also
        /// registers.
        /// </summary>
        Dictionary<string, UITasks> ISupportScripts.GetScriptDictionary()
        {
            var rtnValue = new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                [nameof(GenerateTimeSlots)] = GenerateList_Imp()
            };
            return (rtnValue);
        }

        #endregion //Data Access

        #endregion //Methods

        #region Child Class

        #region Criteria

        /// <summary>
        /// The constructor fills DB from GetDTB, so the entity code is fixed when a factory runs,
        /// and each data portal method copies it back into DTB.
        /// </summary>
        [Serializable]
        private class Criteria : CRB<Criteria>
	    {
		    #region Property Declaration
    
		    /// <summary>
		    /// Gets the Line No value.
		    /// </summary>
		    public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);
		    public string LineNo
		    {
			    get { return ReadProperty(LineNoProperty).ToString(); }
			    set { LoadProperty(LineNoProperty, value.ToInteger()); }
		    }
		    #endregion //Property Declaration

		    public override string ToString()
		    {
			    return (LineNo.TrimEnd());
		    }

		    internal Criteria(string pLineNo)
		    {
				DB = GetDTB();
				LineNo = pLineNo;
		    }
        } //EndCrit

        #endregion //Criteria

	    /// <summary>
	    /// Sets DTB from the criteria, then removes every row in that entity's table with the given
	    /// line number.
	    /// </summary>
	    void DataPortal_Delete(Criteria criteria)
	    {
			DTB = criteria.DB;
			using (var cn = ConnectionFactory.GetDBConnection())
		    {
			    using (IDbCommand cm = cn.CreateSQLCommand())
			    {
				    cm.CommandText = $"DELETE FROM pbs_CRM_TIMETABLE_{DTB} WHERE LINE_NO = {criteria.LineNo} ";
				    cm.ExecuteNonQuery();
			    }
		    }
	    }
		#endregion //Child Class
	}
}
