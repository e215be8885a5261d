/*
 * Models one CRM promotion record as a CSLA editable root object whose rows live in a per-entity
 * table named pbs_CRM_PROM_ followed by the entity code held in DTB. Static factory methods send
 * creation, loading and deletion through the CSLA DataPortal with a private Criteria carrying the
 * promotion code, which arrives in DataPortal_Create, DataPortal_Fetch or DataPortal_Delete.
 * Dates, times and periods are held internally as SmartDate, SmartTime and SmartPeriod, shown to
 * callers as text and stored in the database as integers. SaveBOAsync checks and saves the object,
 * with inserts and updates both going through one InsertUpdate stored procedure, then clears the
 * PROMInfoList cache. CopyBOAsync produces an unsaved new copy under another code.
 */
using System;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using CellInfo = JALRATO.CORE.Annotation.CellInfoAttribute;

namespace JALRATO.BO.CRM
{

   /// <summary>
   /// Serializable so the CSLA data portal and Clone can copy the object. The SQL statements below
   /// build the table name from DTB or GetDTB rather than reading it from DBAttribute.
   /// </summary>
   [Serializable]
   [DBAttribute(TableName = "pbs_CRM_PROM_XXX")]
   [LanletecCommand(Desc = "Promotion")]
   public class PROM : EBO<PROM>, IEditable
   {
      #region  Business Properties and Methods

      /// <summary>
      /// Entity code that picks which table and procedure suffix this instance uses. Every
      /// statement in the data access region concatenates it into a name, so it has to be set
      /// before any of them is built: from the criteria on create, fetch and delete, and from
      /// GetDTB on copies.
      /// </summary>
      private String DTB
      { get { return EntityCode; } set { this.SetEntity(value); } }


      /// <summary>
      /// Key of the promotion; DataObjectField marks it as the primary key field and not an
      /// identity column.
      /// </summary>
      public static readonly PropertyInfo<String> PromotionCodeProperty = RegisterProperty<String>(c => c.PromotionCode);
      /// <summary>
      /// One of the three Required fields, with PromContent and StartDate, that
      /// BusinessRules.CheckRules evaluates.
      /// </summary>
      [Rule(Required = true)]
      [CellInfo(Tips = "Promotion Code", GroupName = "Promotion Info")]
      [System.ComponentModel.DataObjectField(true, false)]
      public String PromotionCode
      {
         get { return GetProperty<String>(PromotionCodeProperty); }
         // The setter is private and uses LoadProperty, so the key changes only inside this class
         // (create, fetch, copy) and raises no rule checks or dirty marking.
         private set { LoadProperty<String>(PromotionCodeProperty, value); }
      }

      public static readonly PropertyInfo<String> PromotionNameProperty = RegisterProperty<String>(c => c.PromotionName);
      [CellInfo(Tips = "Short description of this promotion", GroupName = "Promotion Info")]
      public String PromotionName
      {
         get { return GetProperty<String>(PromotionNameProperty); }
         set { SetProperty<String>(PromotionNameProperty, value); }
      }

      public static readonly PropertyInfo<String> DescriptnProperty = RegisterProperty<String>(c => c.Descriptn);
      [CellInfo(Tips = "Description", GroupName = "Promotion Info", ControlType = CtrlType.BigStringNoResize)]
      public String Descriptn
      {
         get { return GetProperty<String>(DescriptnProperty); }
         set { SetProperty<String>(DescriptnProperty, value); }
      }

      public static readonly PropertyInfo<String> PromContentProperty = RegisterProperty<String>(c => c.PromContent);
      [Rule(Required = true)]
      [CellInfo(Tips = "Content of this promotion.", GroupName = "Promotion Info", ControlType = CtrlType.BigStringNoResize)]
      public String PromContent
      {
         get { return GetProperty<String>(PromContentProperty); }
         set { SetProperty<String>(PromContentProperty, value); }
      }

      public static readonly PropertyInfo<String> PromTypeProperty = RegisterProperty<String>(c => c.PromType);
      [CellInfo(GroupName = "Promotion Info")]
      public String PromType
      {
         get { return GetProperty<String>(PromTypeProperty); }
         set { SetProperty<String>(PromTypeProperty, value); }
      }

      /// <summary>
      /// Each date, time and period field follows this pattern: the registered property holds a
      /// Smart type while the public property exposes its Text and converts incoming strings
      /// through SetPropertyConvert, so callers only ever see strings.
      /// </summary>
      public static readonly PropertyInfo<SmartDate> StartDateProperty = RegisterProperty<SmartDate>(c => c.StartDate);
      [Rule(Required = true)]
      [CellInfo("Calendar", GroupName = "Promotion Date")]
      public String StartDate
      {
         get { return GetProperty<SmartDate>(StartDateProperty).Text; }
         set { SetPropertyConvert<SmartDate, String>(StartDateProperty, value); }
      }

      public static readonly PropertyInfo<SmartTime> StartTimeProperty = RegisterProperty<SmartTime>(c => c.StartTime);
      [CellInfo(GroupName = "Promotion Date")]
      public String StartTime
      {
         get { return GetProperty<SmartTime>(StartTimeProperty).Text; }
         set { SetPropertyConvert<SmartTime, String>(StartTimeProperty, value); }
      }

      public static readonly PropertyInfo<SmartDate> EndDateProperty = RegisterProperty<SmartDate>(c => c.EndDate);
      [CellInfo("Calendar", GroupName = "Promotion Date")]
      public String EndDate
      {
         get { return GetProperty<SmartDate>(EndDateProperty).Text; }
         set { SetPropertyConvert<SmartDate, String>(EndDateProperty, value); }
      }

      public static readonly PropertyInfo<SmartTime> EndTimeProperty = RegisterProperty<SmartTime>(c => c.EndTime);
      [CellInfo(GroupName = "Promotion Date")]
      public String EndTime
      {
         get { return GetProperty<SmartTime>(EndTimeProperty).Text; }
         set { SetPropertyConvert<SmartTime, String>(EndTimeProperty, value); }
      }

      public static readonly PropertyInfo<SmartPeriod> StartPeriodProperty = RegisterProperty<SmartPeriod>(c => c.StartPeriod);
      [CellInfo("Period", GroupName = "Promotion Date")]
      public String StartPeriod
      {
         get { return GetProperty<SmartPeriod>(StartPeriodProperty).Text; }
         set { SetPropertyConvert<SmartPeriod, String>(StartPeriodProperty, value); }
      }

      public static readonly PropertyInfo<SmartPeriod> EndPeriodProperty = RegisterProperty<SmartPeriod>(c => c.EndPeriod);
      [CellInfo("Period", GroupName = "Promotion Date")]
      public String EndPeriod
      {
         get { return GetProperty<SmartPeriod>(EndPeriodProperty).Text; }
         set { SetPropertyConvert<SmartPeriod, String>(EndPeriodProperty, value); }
      }

      public static readonly PropertyInfo<String> ApplyForProperty = RegisterProperty<String>(c => c.ApplyFor);
      [CellInfo(Tips = "Describe this promotion apply for which group of audience", GroupName = "Mobile Content", ControlType = CtrlType.BigStringNoResize)]
      public String ApplyFor
      {
         get { return GetProperty<String>(ApplyForProperty); }
         set { SetProperty<String>(ApplyForProperty, value); }
      }

      public static readonly PropertyInfo<String> TermsProperty = RegisterProperty<String>(c => c.Terms);
      [CellInfo(Tips = "Describe this the condition, which applies to this promotion", GroupName = "Mobile Content", ControlType = CtrlType.BigStringNoResize)]
      public String Terms
      {
         get { return GetProperty<String>(TermsProperty); }
         set { SetProperty<String>(TermsProperty, value); }
      }

      public static readonly PropertyInfo<String> PriorityProperty = RegisterProperty<String>(c => c.Priority);
      [CellInfo(Tips = "Priority of this promotion compared with other promotion. E.g.: 1, 2...", GroupName = "Promotion Info")]
      public String Priority
      {
         get { return GetProperty<String>(PriorityProperty); }
         set { SetProperty<String>(PriorityProperty, value); }
      }

      public static readonly PropertyInfo<String> AppliedLocationProperty = RegisterProperty<String>(c => c.AppliedLocation);
      [CellInfo(GroupName = "Other")]
      public String AppliedLocation
      {
         get { return GetProperty<String>(AppliedLocationProperty); }
         set { SetProperty<String>(AppliedLocationProperty, value); }
      }

      public static readonly PropertyInfo<String> AllowMutipleProperty = RegisterProperty<String>(c => c.AllowMutiple);
      [CellInfo(GroupName = "Other")]
      public String AllowMutiple
      {
         get { return GetProperty<String>(AllowMutipleProperty); }
         set { SetProperty<String>(AllowMutipleProperty, value); }
      }

      public static readonly PropertyInfo<String> NotesProperty = RegisterProperty<String>(c => c.Notes);
      [CellInfo(GroupName = "Other", ControlType = CtrlType.BigStringNoResize)]
      public String Notes
      {
         get { return GetProperty<String>(NotesProperty); }
         set { SetProperty<String>(NotesProperty, value); }
      }

      public static readonly PropertyInfo<String> NcPm0Property = RegisterProperty<String>(c => c.NcPm0);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm0
      {
         get { return GetProperty<String>(NcPm0Property); }
         set { SetProperty<String>(NcPm0Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm1Property = RegisterProperty<String>(c => c.NcPm1);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm1
      {
         get { return GetProperty<String>(NcPm1Property); }
         set { SetProperty<String>(NcPm1Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm2Property = RegisterProperty<String>(c => c.NcPm2);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm2
      {
         get { return GetProperty<String>(NcPm2Property); }
         set { SetProperty<String>(NcPm2Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm3Property = RegisterProperty<String>(c => c.NcPm3);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm3
      {
         get { return GetProperty<String>(NcPm3Property); }
         set { SetProperty<String>(NcPm3Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm4Property = RegisterProperty<String>(c => c.NcPm4);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm4
      {
         get { return GetProperty<String>(NcPm4Property); }
         set { SetProperty<String>(NcPm4Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm5Property = RegisterProperty<String>(c => c.NcPm5);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm5
      {
         get { return GetProperty<String>(NcPm5Property); }
         set { SetProperty<String>(NcPm5Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm6Property = RegisterProperty<String>(c => c.NcPm6);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm6
      {
         get { return GetProperty<String>(NcPm6Property); }
         set { SetProperty<String>(NcPm6Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm7Property = RegisterProperty<String>(c => c.NcPm7);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm7
      {
         get { return GetProperty<String>(NcPm7Property); }
         set { SetProperty<String>(NcPm7Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm8Property = RegisterProperty<String>(c => c.NcPm8);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm8
      {
         get { return GetProperty<String>(NcPm8Property); }
         set { SetProperty<String>(NcPm8Property, value); }
      }

      public static readonly PropertyInfo<String> NcPm9Property = RegisterProperty<String>(c => c.NcPm9);
      [CellInfo(GroupName = "Analysis")]
      public String NcPm9
      {
         get { return GetProperty<String>(NcPm9Property); }
         set { SetProperty<String>(NcPm9Property, value); }
      }

      public static readonly PropertyInfo<String> ExtDesc0Property = RegisterProperty<String>(c => c.ExtDesc0);
      [CellInfo(GroupName = "Extended description")]
      public String ExtDesc0
      {
         get { return GetProperty<String>(ExtDesc0Property); }
         set { SetProperty<String>(ExtDesc0Property, value); }
      }

      public static readonly PropertyInfo<String> ExtDesc1Property = RegisterProperty<String>(c => c.ExtDesc1);
      [CellInfo(GroupName = "Extended description")]
      public String ExtDesc1
      {
         get { return GetProperty<String>(ExtDesc1Property); }
         set { SetProperty<String>(ExtDesc1Property, value); }
      }

      public static readonly PropertyInfo<String> ExtDesc2Property = RegisterProperty<String>(c => c.ExtDesc2);
      [CellInfo(GroupName = "Extended description")]
      public String ExtDesc2
      {
         get { return GetProperty<String>(ExtDesc2Property); }
         set { SetProperty<String>(ExtDesc2Property, value); }
      }

      public static readonly PropertyInfo<String> ExtDesc3Property = RegisterProperty<String>(c => c.ExtDesc3);
      [CellInfo(GroupName = "Extended description")]
      public String ExtDesc3
      {
         get { return GetProperty<String>(ExtDesc3Property); }
         set { SetProperty<String>(ExtDesc3Property, value); }
      }

      public static readonly PropertyInfo<String> ExtDesc4Property = RegisterProperty<String>(c => c.ExtDesc4);
      [CellInfo(GroupName = "Extended description")]
      public String ExtDesc4
      {
         get { return GetProperty<String>(ExtDesc4Property); }
         set { SetProperty<String>(ExtDesc4Property, value); }
      }

      public static readonly PropertyInfo<SmartDate> ExtDate0Property = RegisterProperty<SmartDate>(c => c.ExtDate0);
      [CellInfo("Calendar", GroupName = "Extended date")]
      public String ExtDate0
      {
         get { return GetProperty<SmartDate>(ExtDate0Property).Text; }
         set { SetPropertyConvert<SmartDate, String>(ExtDate0Property, value); }
      }

      public static readonly PropertyInfo<SmartDate> ExtDate1Property = RegisterProperty<SmartDate>(c => c.ExtDate1);
      [CellInfo("Calendar", GroupName = "Extended date")]
      public String ExtDate1
      {
         get { return GetProperty<SmartDate>(ExtDate1Property).Text; }
         set { SetPropertyConvert<SmartDate, String>(ExtDate1Property, value); }
      }

      public static readonly PropertyInfo<SmartDate> ExtDate2Property = RegisterProperty<SmartDate>(c => c.ExtDate2);
      [CellInfo("Calendar", GroupName = "Extended date")]
      public String ExtDate2
      {
         get { return GetProperty<SmartDate>(ExtDate2Property).Text; }
         set { SetPropertyConvert<SmartDate, String>(ExtDate2Property, value); }
      }

      public static readonly PropertyInfo<SmartDate> ExtDate3Property = RegisterProperty<SmartDate>(c => c.ExtDate3);
      [CellInfo("Calendar", GroupName = "Extended date")]
      public String ExtDate3
      {
         get { return GetProperty<SmartDate>(ExtDate3Property).Text; }
         set { SetPropertyConvert<SmartDate, String>(ExtDate3Property, value); }
      }

      public static readonly PropertyInfo<SmartDate> ExtDate4Property = RegisterProperty<SmartDate>(c => c.ExtDate4);
      [CellInfo("Calendar", GroupName = "Extended date")]
      public String ExtDate4
      {
         get { return GetProperty<SmartDate>(ExtDate4Property).Text; }
         set { SetPropertyConvert<SmartDate, String>(ExtDate4Property, value); }
      }

      /// <summary>
      /// Registered with an empty friendly name and a new SmartDate as default, so Updated shows
      /// the text of that default until a fetch loads the stored value.
      /// </summary>
      public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());
      public String Updated
      {
         get { return GetProperty<SmartDate>(UpdatedProperty).Text; }
         // Filled only by loads; a save does not send this value but stamps today's date in
         // AddInsertParameters instead.
         private set { LoadPropertyConvert<SmartDate, String>(UpdatedProperty, value); }
      }

      /// <summary>
      /// Like Updated, set only from the database row; a save sends the current user's code rather
      /// than this property.
      /// </summary>
      public static readonly PropertyInfo<String> UpdatedByProperty = RegisterProperty<String>(c => c.UpdatedBy);
      public String UpdatedBy
      {
         get { return GetProperty<String>(UpdatedByProperty); }
         private set { LoadProperty<String>(UpdatedByProperty, value); }
      }

      /// <summary>
      /// Trims trailing blanks so a padded key such as 'P01  ' displays as 'P01'.
      /// </summary>
      public override String ToString()
      {
         return this.PromotionCode.TrimEnd();
      }

      /// <summary>
      /// Starts a new unsaved promotion through DataPortal_Create, which runs locally; nothing
      /// checks whether the code is already taken until SaveBOAsync.
      /// </summary>
      public static async Task<PROM> NewPROMAsync(String pPromotionCode)
      {
         return await DataPortal.CreateAsync<PROM>(new Criteria(pPromotionCode));
      }

      /// <summary>
      /// Loads through DataPortal_Fetch. If no row has this code the call still returns an object,
      /// which keeps its default values.
      /// </summary>
      public static async Task<PROM> GetPROMAsync(String pPromotionCode)
      {
         return await DataPortal.FetchAsync<PROM>(new Criteria(pPromotionCode));
      }

      /// <summary>
      /// The same code comes back whether or not any row matched, since DataPortal_Delete ignores
      /// the affected row count.
      /// </summary>
      public static async Task<String> DeletePROMAsync(String pPromotionCode) //Deletes and returns the promotion code;
      {
         await DataPortal.DeleteAsync<PROM>(new Criteria(pPromotionCode));
         return pPromotionCode;
      }

      /// <summary>
      /// Counts rows holding this code in the table named from GetDTB; a null or empty code returns
      /// false without a query, and any count above zero means the code is taken.
      /// </summary>
      public static async Task<Boolean> ExistsAsync(String pPromotionCode)
      {
         if (String.IsNullOrEmpty(pPromotionCode)) return false;
         // Each single quote in the code is doubled so it stays inside the SQL literal, e.g. A'B
         // is sent as 'A''B'.
         var sql = String.Concat("SELECT COUNT(*) FROM pbs_CRM_PROM_", GetDTB(), " WHERE  PROMOTION_CODE = '", pPromotionCode.Replace("'", "''"), "'");
         return (await Database.SQLCommander.GetScalarIntegerAsync(sql, "")) > 0;
      }

      /// <summary>
      /// Saves the promotion after its guards, commits edits, saves through the data portal and
      /// refreshes the cached list. Callers should keep the returned object, since it is the result
      /// of the data portal call and may be a different instance from this one.
      /// </summary>
      public async Task<IEditable> SaveBOAsync()
      {
         // Both guards report through ExceptionThower.BusinessRuleStop with messages built for
         // this object: one for an unchanged object, one for an object CSLA does not consider
         // savable, which includes one with broken rules.
         if (!this.IsDirty) ExceptionThower.BusinessRuleStop(ResStrConst.NotDirty(this));
         if (!this.IsSavable) ExceptionThower.BusinessRuleStop(ResStrConst.NotSavable(this));
         // Only new objects are checked for a duplicate code; an existing object keeps the key it
         // was loaded with, which its private setter protects.
         if (IsNew)
         {
            if (await ExistsAsync(this.PromotionCode)) ExceptionThower.BusinessRuleStop(ResStrConst.AlreadyExists(this));
         }

         // ApplyEdit commits any open edit level first, because CSLA refuses to save a root object
         // whose edit level is above zero, as happens after a binding calls BeginEdit.
         ApplyEdit();

         var returnObj = await this.SaveAsync();

         // In batch saving mode the PROMInfoList cache is not cleared on each save. Outside it,
         // every save that completes clears the cache, while a save that throws never reaches this
         // point.
         if (!Ctx.IsBatchSavingMode)
         {
            PROMInfoList.InvalidateCache();
         }

         return returnObj;

      }

      /// <summary>
      /// Copies this promotion under pPromotionCode as a new, unsaved object; the copy still has to
      /// go through SaveBOAsync, which repeats the existence check before inserting.
      /// </summary>
      public async Task<PROM> CopyBOAsync(String pPromotionCode)
      {
         // The target code is rejected up front if it already exists, with a message made from the
         // translated CreateAlreadyExists text and the class's LanletecCommand description.
         if (await ExistsAsync(pPromotionCode)) ExceptionThower.BusinessRuleStop(String.Format(Voca.Translate("CreateAlreadyExists", "en", ""), this.GetType().LanletecCommandDesc()));

         // Clone is CSLA's deep copy, so the copy starts with every field of this object,
         // including Updated and UpdatedBy, which the next save overwrites in the database anyway.
         var result = base.Clone();
         // The copy's table suffix comes from GetDTB rather than from this object's DTB.
         result.DTB = GetDTB();
         // Assigning the private setter on another instance is allowed because the setter is
         // declared in this class.
         result.PromotionCode = pPromotionCode;
         // MarkNew flags the copy as new and dirty, so a later save routes it to
         // DataPortal_Insert.
         result.MarkNew();
         // Rules are rechecked because the key and state changed, so IsValid describes the copy
         // before it is handed back.
         result.BusinessRules.CheckRules();
         // Leaves no open edit level on the copy, which SaveBOAsync's save needs.
         result.ApplyEdit();
         return result;
      }

      #endregion

      #region  Data Access
      /// <summary>
      /// Carries the promotion code to the data portal methods; the entity code read there as
      /// criteria.DB comes from the CRB base.
      /// </summary>
      [Serializable]
      private class Criteria : CRB<Criteria>
      {
         public static readonly PropertyInfo<String> PromotionCodeProperty = RegisterProperty<String>(c => c.PromotionCode);
         public String PromotionCode
         {
            // ReadProperty skips the authorization check that GetProperty would run.
            get { return ReadProperty<String>(PromotionCodeProperty); }
            private set { LoadProperty<String>(PromotionCodeProperty, value); }
         }

         internal Criteria(String pPromotionCode)
         {
            PromotionCode = pPromotionCode;
         }

         public override String ToString()
         {
            return this.PromotionCode.TrimEnd();
         }
      }

      /// <summary>
      /// RunLocal keeps create on the calling side, which is possible because it only fills
      /// defaults and reads no database.
      /// </summary>
      [RunLocal]
      [Create]
      private void DataPortal_Create(Criteria criteria)
      {
         // BypassPropertyChecks lets the public setters run without rule checks, authorization or
         // change events while every field is blanked.
         using (BypassPropertyChecks)
         {
            DTB = criteria.DB;
            // Every field is set to an empty string so none stay null; the date, time and period
            // strings pass through the same converters as user input.
            this.PromotionCode = criteria.PromotionCode;
            this.PromotionName = String.Empty;
            this.Descriptn = String.Empty;
            this.PromContent = String.Empty;
            this.PromType = String.Empty;
            this.StartDate = String.Empty;
            this.StartTime = String.Empty;
            this.EndDate = String.Empty;
            this.EndTime = String.Empty;
            this.StartPeriod = String.Empty;
            this.EndPeriod = String.Empty;
            this.ApplyFor = String.Empty;
            this.Terms = String.Empty;
            this.Priority = String.Empty;
            this.AppliedLocation = String.Empty;
            this.AllowMutiple = String.Empty;
            this.Notes = String.Empty;
            this.NcPm0 = String.Empty;
            this.NcPm1 = String.Empty;
            this.NcPm2 = String.Empty;
            this.NcPm3 = String.Empty;
            this.NcPm4 = String.Empty;
            this.NcPm5 = String.Empty;
            this.NcPm6 = String.Empty;
            this.NcPm7 = String.Empty;
            this.NcPm8 = String.Empty;
            this.NcPm9 = String.Empty;
            this.ExtDesc0 = String.Empty;
            this.ExtDesc1 = String.Empty;
            this.ExtDesc2 = String.Empty;
            this.ExtDesc3 = String.Empty;
            this.ExtDesc4 = String.Empty;
            this.ExtDate0 = String.Empty;
            this.ExtDate1 = String.Empty;
            this.ExtDate2 = String.Empty;
            this.ExtDate3 = String.Empty;
            this.ExtDate4 = String.Empty;
            this.Updated = String.Empty;
            this.UpdatedBy = String.Empty;
         }
         // Rules run once after the bypass block, so the Required rules are evaluated against the
         // blank values right away rather than waiting for the first edit.
         BusinessRules.CheckRules();
      }

      private void DataPortal_Fetch(Criteria criteria)
      {
         using (var cn = Database.ConnectionFactory.GetDBConnection(true))
         {
            // DTB is set from the criteria before ExecuteFetch because the SELECT concatenates it
            // into the table name.
            DTB = criteria.DB;
            ExecuteFetch(cn, criteria);
         }
      }
      /// <summary>
      /// Reads at most one row. The code is bound as a parameter, while the table name is
      /// concatenated from DTB.
      /// </summary>
      private void ExecuteFetch(System.Data.IDbConnection cn, Criteria criteria)
      {
         using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
         {
            cm.SetDBCommand(System.Data.CommandType.Text, "SELECT * FROM pbs_CRM_PROM_" + DTB + " WHERE  PROMOTION_CODE = @PROMOTION_CODE");
            cm.Parameters.AddWithValue("@PROMOTION_CODE", (object)criteria.PromotionCode);
            // SafeDataReader turns database nulls into defaults such as empty strings and zero, so
            // FetchObject's TrimEnd and GetInt32 calls do not meet nulls.
            using (var dr = new SafeDataReader(cm.ExecuteReader()))
            {
               // Only the first row is used; with no match nothing is loaded and the object keeps
               // its defaults.
               if (dr.Read())
               {
                  this.FetchObject(dr);
               };
            };
         };
      }

      /// <summary>
      /// Copies one row into the fields with LoadProperty, which sets values without rules or dirty
      /// marking, so a freshly fetched object is not dirty.
      /// </summary>
      private void FetchObject(SafeDataReader dr)
      {
         using (BypassPropertyChecks)
         {
            // String columns lose trailing blanks, e.g. 'SUMMER  ' loads as 'SUMMER'.
            this.LoadProperty<String>(PromotionCodeProperty, dr.GetString("PROMOTION_CODE").TrimEnd());
            this.LoadProperty<String>(PromotionNameProperty, dr.GetString("PROM_NAME").TrimEnd());
            this.LoadProperty<String>(DescriptnProperty, dr.GetString("DESCRIPTION").TrimEnd());
            this.LoadProperty<String>(PromContentProperty, dr.GetString("PROM_CONTENT").TrimEnd());
            this.LoadProperty<String>(PromTypeProperty, dr.GetString("PROM_TYPE").TrimEnd());
            // Date, time and period columns are integers converted into the Smart types, and the
            // conversion itself lives in those types.
            this.LoadPropertyConvert<SmartDate, int>(StartDateProperty, dr.GetInt32("START_DATE"));
            this.LoadPropertyConvert<SmartTime, int>(StartTimeProperty, dr.GetInt32("START_TIME"));
            this.LoadPropertyConvert<SmartDate, int>(EndDateProperty, dr.GetInt32("END_DATE"));
            this.LoadPropertyConvert<SmartTime, int>(EndTimeProperty, dr.GetInt32("END_TIME"));
            this.LoadPropertyConvert<SmartPeriod, int>(StartPeriodProperty, dr.GetInt32("START_PERIOD"));
            this.LoadPropertyConvert<SmartPeriod, int>(EndPeriodProperty, dr.GetInt32("END_PERIOD"));
            this.LoadProperty<String>(ApplyForProperty, dr.GetString("APPLY_FOR").TrimEnd());
            this.LoadProperty<String>(TermsProperty, dr.GetString("TERMS").TrimEnd());
            this.LoadProperty<String>(PriorityProperty, dr.GetString("PRIORITY").TrimEnd());
            this.LoadProperty<String>(AppliedLocationProperty, dr.GetString("APPLIED_LOCATION").TrimEnd());
            this.LoadProperty<String>(AllowMutipleProperty, dr.GetString("ALLOW_MUTIPLE").TrimEnd());
            this.LoadProperty<String>(NotesProperty, dr.GetString("NOTES").TrimEnd());
            this.LoadProperty<String>(NcPm0Property, dr.GetString("NC_PM0").TrimEnd());
            this.LoadProperty<String>(NcPm1Property, dr.GetString("NC_PM1").TrimEnd());
            this.LoadProperty<String>(NcPm2Property, dr.GetString("NC_PM2").TrimEnd());
            this.LoadProperty<String>(NcPm3Property, dr.GetString("NC_PM3").TrimEnd());
            this.LoadProperty<String>(NcPm4Property, dr.GetString("NC_PM4").TrimEnd());
            this.LoadProperty<String>(NcPm5Property, dr.GetString("NC_PM5").TrimEnd());
            this.LoadProperty<String>(NcPm6Property, dr.GetString("NC_PM6").TrimEnd());
            this.LoadProperty<String>(NcPm7Property, dr.GetString("NC_PM7").TrimEnd());
            this.LoadProperty<String>(NcPm8Property, dr.GetString("NC_PM8").TrimEnd());
            this.LoadProperty<String>(NcPm9Property, dr.GetString("NC_PM9").TrimEnd());
            this.LoadProperty<String>(ExtDesc0Property, dr.GetString("EXT_DESC0").TrimEnd());
            this.LoadProperty<String>(ExtDesc1Property, dr.GetString("EXT_DESC1").TrimEnd());
            this.LoadProperty<String>(ExtDesc2Property, dr.GetString("EXT_DESC2").TrimEnd());
            this.LoadProperty<String>(ExtDesc3Property, dr.GetString("EXT_DESC3").TrimEnd());
            this.LoadProperty<String>(ExtDesc4Property, dr.GetString("EXT_DESC4").TrimEnd());
            this.LoadPropertyConvert<SmartDate, int>(ExtDate0Property, dr.GetInt32("EXT_DATE0"));
            this.LoadPropertyConvert<SmartDate, int>(ExtDate1Property, dr.GetInt32("EXT_DATE1"));
            this.LoadPropertyConvert<SmartDate, int>(ExtDate2Property, dr.GetInt32("EXT_DATE2"));
            this.LoadPropertyConvert<SmartDate, int>(ExtDate3Property, dr.GetInt32("EXT_DATE3"));
            this.LoadPropertyConvert<SmartDate, int>(ExtDate4Property, dr.GetInt32("EXT_DATE4"));
            // UPDATED and UPDATED_BY hold the stamp written by the last save.
            this.LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            this.LoadProperty<String>(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
         };
      }

      /// <summary>
      /// Inserts and updates share ExecuteInsert. DTB is not reset here, so it must already hold
      /// the entity code from create, fetch or copy.
      /// </summary>
      protected override void DataPortal_Insert()
      {
         using (var cn = Database.ConnectionFactory.GetDBConnection(true))
         {
            ExecuteInsert(cn);
         };
      }
      private void ExecuteInsert(System.Data.IDbConnection cn)
      {
         using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
         {
            // The command is created as text and then switched to a stored procedure named from
            // DTB; the same InsertUpdate procedure receives both new and existing rows.
            cm.SetDBCommand(System.Data.CommandType.StoredProcedure, "pbs_CRM_PROM1_" + DTB + "_InsertUpdate");
            AddInsertParameters(cm);
            cm.ExecuteNonQuery();
         };
      }
      /// <summary>
      /// Binds one parameter per column in the same order as FetchObject, with Smart values turned
      /// back into integers by ReadPropertyConvert.
      /// </summary>
      private void AddInsertParameters(System.Data.IDbCommand cm)
      {
         cm.Parameters.AddWithValue("@PROMOTION_CODE", this.ReadProperty<String>(PromotionCodeProperty));
         cm.Parameters.AddWithValue("@PROM_NAME", this.ReadProperty<String>(PromotionNameProperty));
         cm.Parameters.AddWithValue("@DESCRIPTION", this.ReadProperty<String>(DescriptnProperty));
         cm.Parameters.AddWithValue("@PROM_CONTENT", this.ReadProperty<String>(PromContentProperty));
         cm.Parameters.AddWithValue("@PROM_TYPE", this.ReadProperty<String>(PromTypeProperty));
         cm.Parameters.AddWithValue("@START_DATE", this.ReadPropertyConvert<SmartDate, int>(StartDateProperty));
         cm.Parameters.AddWithValue("@START_TIME", this.ReadPropertyConvert<SmartTime, int>(StartTimeProperty));
         cm.Parameters.AddWithValue("@END_DATE", this.ReadPropertyConvert<SmartDate, int>(EndDateProperty));
         cm.Parameters.AddWithValue("@END_TIME", this.ReadPropertyConvert<SmartTime, int>(EndTimeProperty));
         cm.Parameters.AddWithValue("@START_PERIOD", this.ReadPropertyConvert<SmartPeriod, int>(StartPeriodProperty));
         cm.Parameters.AddWithValue("@END_PERIOD", this.ReadPropertyConvert<SmartPeriod, int>(EndPeriodProperty));
         cm.Parameters.AddWithValue("@APPLY_FOR", this.ReadProperty<String>(ApplyForProperty));
         cm.Parameters.AddWithValue("@TERMS", this.ReadProperty<String>(TermsProperty));
         cm.Parameters.AddWithValue("@PRIORITY", this.ReadProperty<String>(PriorityProperty));
         cm.Parameters.AddWithValue("@APPLIED_LOCATION", this.ReadProperty<String>(AppliedLocationProperty));
         cm.Parameters.AddWithValue("@ALLOW_MUTIPLE", this.ReadProperty<String>(AllowMutipleProperty));
         cm.Parameters.AddWithValue("@NOTES", this.ReadProperty<String>(NotesProperty));
         cm.Parameters.AddWithValue("@NC_PM0", this.ReadProperty<String>(NcPm0Property));
         cm.Parameters.AddWithValue("@NC_PM1", this.ReadProperty<String>(NcPm1Property));
         cm.Parameters.AddWithValue("@NC_PM2", this.ReadProperty<String>(NcPm2Property));
         cm.Parameters.AddWithValue("@NC_PM3", this.ReadProperty<String>(NcPm3Property));
         cm.Parameters.AddWithValue("@NC_PM4", this.ReadProperty<String>(NcPm4Property));
         cm.Parameters.AddWithValue("@NC_PM5", this.ReadProperty<String>(NcPm5Property));
         cm.Parameters.AddWithValue("@NC_PM6", this.ReadProperty<String>(NcPm6Property));
         cm.Parameters.AddWithValue("@NC_PM7", this.ReadProperty<String>(NcPm7Property));
         cm.Parameters.AddWithValue("@NC_PM8", this.ReadProperty<String>(NcPm8Property));
         cm.Parameters.AddWithValue("@NC_PM9", this.ReadProperty<String>(NcPm9Property));
         cm.Parameters.AddWithValue("@EXT_DESC0", this.ReadProperty<String>(ExtDesc0Property));
         cm.Parameters.AddWithValue("@EXT_DESC1", this.ReadProperty<String>(ExtDesc1Property));
         cm.Parameters.AddWithValue("@EXT_DESC2", this.ReadProperty<String>(ExtDesc2Property));
         cm.Parameters.AddWithValue("@EXT_DESC3", this.ReadProperty<String>(ExtDesc3Property));
         cm.Parameters.AddWithValue("@EXT_DESC4", this.ReadProperty<String>(ExtDesc4Property));
         cm.Parameters.AddWithValue("@EXT_DATE0", this.ReadPropertyConvert<SmartDate, int>(ExtDate0Property));
         cm.Parameters.AddWithValue("@EXT_DATE1", this.ReadPropertyConvert<SmartDate, int>(ExtDate1Property));
         cm.Parameters.AddWithValue("@EXT_DATE2", this.ReadPropertyConvert<SmartDate, int>(ExtDate2Property));
         cm.Parameters.AddWithValue("@EXT_DATE3", this.ReadPropertyConvert<SmartDate, int>(ExtDate3Property));
         cm.Parameters.AddWithValue("@EXT_DATE4", this.ReadPropertyConvert<SmartDate, int>(ExtDate4Property));
         // The saved stamp does not come from the Updated and UpdatedBy properties: today's date
         // goes through ToSunDate and the user code comes from Ctx, so every save refreshes both
         // columns.
         cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
         cm.Parameters.AddWithValue("@UPDATED_BY", Ctx.UserInfo.CurrentUserCode);
      }
      /// <summary>
      /// Update runs the same path as insert, so both send every column to the one InsertUpdate
      /// procedure.
      /// </summary>
      protected override void DataPortal_Update()
      {
         DataPortal_Insert();
      }
      /// <summary>
      /// Deletes by code from the table named by the criteria's entity code; the affected row count
      /// is not read, so deleting a missing code completes without error.
      /// </summary>
      private void DataPortal_Delete(Criteria criteria)
      {
         using (var cn = Database.ConnectionFactory.GetDBConnection(true))
         {
            DTB = criteria.DB;
            using (var cm = cn.CreateSQLCommand(System.Data.CommandType.Text))
            {
               // Unlike ExecuteFetch, CommandText is set directly on a command created as Text,
               // and the code is still bound as a parameter.
               cm.CommandText = "DELETE FROM pbs_CRM_PROM_" + DTB + " WHERE PROMOTION_CODE = @PROMOTION_CODE ";
               cm.Parameters.AddWithValue("@PROMOTION_CODE", (object)criteria.PromotionCode);
               cm.ExecuteNonQuery();
            };
         };
      }

      #endregion
   }

}
