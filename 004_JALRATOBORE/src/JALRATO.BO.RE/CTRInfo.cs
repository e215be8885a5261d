using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
#if !SILVERLIGHT
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
#endif
using System.ComponentModel; // DataObjectField
#if SILVERLIGHT
using System.Reflection;
#endif
using slf=JALRATO.LightFramework;
using jalrato = JALRATO.Helper.Extension.CslaExtension;
using Csla;
using Csla.Data;
using mdl = JALRATO.Models;
using JALRATO.Models.RentEngine;
using JALRATO.SmartData;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using System.Collections.Generic;
using System.Data;

namespace JALRATO.BO.RE
{
    [Serializable]
    public class CTRInfo : ReadOnlyBase<CTRInfo>
        , IDocLink
        , IInfo
    {
        #region  BUSINESS METHODS
        public static readonly PropertyInfo<string> ContractIdProperty = RegisterProperty<string>(c => c.ContractId);
        [DataObjectField(true, false)]
        public string ContractId
        {
            get { return ReadProperty(ContractIdProperty); }
            private set { LoadProperty(ContractIdProperty, value); }
        }
        public static readonly PropertyInfo<string> TitleProperty = RegisterProperty<string>(c => c.Title);
        public string Title
        {
            get { return ReadProperty(TitleProperty); }
            private set { LoadProperty(TitleProperty, value); }
        }
        public static readonly PropertyInfo<string> ContractTypeProperty = RegisterProperty<string>(c => c.ContractType);
        public string ContractType
        {
            get { return ReadProperty(ContractTypeProperty); }
            private set { LoadProperty(ContractTypeProperty, value); }
        }
        public static readonly PropertyInfo<string> ClientIdProperty = RegisterProperty<string>(c => c.ClientId);
        public string ClientId
        {
            get { return ReadProperty(ClientIdProperty); }
            private set { LoadProperty(ClientIdProperty, value); }
        }
        public static readonly PropertyInfo<string> PropertyIdProperty = RegisterProperty<string>(c => c.PropertyId);
        public string PropertyId
        {
            get { return ReadProperty(PropertyIdProperty); }
            private set { LoadProperty(PropertyIdProperty, value); }
        }
        public static readonly PropertyInfo<string> EmplIdProperty = RegisterProperty<string>(c => c.EmplId);
        public string EmplId
        {
            get { return ReadProperty(EmplIdProperty); }
            private set { LoadProperty(EmplIdProperty, value); }
        }
        public static readonly PropertyInfo<string> SignedByProperty = RegisterProperty<string>(c => c.SignedBy);
        public string SignedBy
        {
            get { return ReadProperty(SignedByProperty); }
            private set { LoadProperty(SignedByProperty, value); }
        }
        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public string Dag
        {
            get { return ReadProperty(DagProperty); }
            private set { LoadProperty(DagProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> ContrDateProperty = RegisterProperty<SmartDate>(c => c.ContrDate);
        public string ContrDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(ContrDateProperty); }
            private set { LoadPropertyConvert(ContrDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> StartDateProperty = RegisterProperty<SmartDate>(c => c.StartDate);
        public string StartDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(StartDateProperty); }
            private set { LoadPropertyConvert(StartDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> EndDateProperty = RegisterProperty<SmartDate>(c => c.EndDate);
        public string EndDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(EndDateProperty); }
            private set { LoadPropertyConvert(EndDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartDate> AnnualRevDateProperty = RegisterProperty<SmartDate>(c => c.AnnualRevDate);
        public string AnnualRevDate
        {
            get { return ReadPropertyConvert<SmartDate, string>(AnnualRevDateProperty); }
            private set { LoadPropertyConvert(AnnualRevDateProperty, value); }
        }
        public static readonly PropertyInfo<SmartInt32> NotifyDaysProperty = RegisterProperty<SmartInt32>(c => c.NotifyDays);
        public string NotifyDays
        {
            get { return ReadPropertyConvert<SmartInt32, string>(NotifyDaysProperty); }
            private set { LoadPropertyConvert(NotifyDaysProperty, value); }
        }
        public static readonly PropertyInfo<SmartFloat> AmountProperty = RegisterProperty<SmartFloat>(c => c.Amount);
        public string Amount
        {
            get { return ReadPropertyConvert<SmartFloat, String>(AmountProperty); }
            private set { LoadPropertyConvert(AmountProperty, value); }
        }
        public static readonly PropertyInfo<string> TaxRateProperty = RegisterProperty<string>(c => c.TaxRate);
        public string TaxRate
        {
            get { return ReadProperty(TaxRateProperty); }
            private set { LoadProperty(TaxRateProperty, value); }
        }
        public static readonly PropertyInfo<string> ConvCodeProperty = RegisterProperty<string>(c => c.ConvCode);
        public string ConvCode
        {
            get { return ReadProperty(ConvCodeProperty); }
            private set { LoadProperty(ConvCodeProperty, value); }
        }
        public static readonly PropertyInfo<string> PaymtTermsProperty = RegisterProperty<string>(c => c.PaymtTerms);
        public string PaymtTerms
        {
            get { return ReadProperty(PaymtTermsProperty); }
            private set { LoadProperty(PaymtTermsProperty, value); }
        }
        public static readonly PropertyInfo<string> PaymtDescProperty = RegisterProperty<string>(c => c.PaymtDesc);
        public string PaymtDesc
        {
            get { return ReadProperty(PaymtDescProperty); }
            private set { LoadProperty(PaymtDescProperty, value); }
        }
        public static readonly PropertyInfo<string> ContrTemplateProperty = RegisterProperty<string>(c => c.ContrTemplate);
        public string ContrTemplate
        {
            get { return ReadProperty(ContrTemplateProperty); }
            private set { LoadProperty(ContrTemplateProperty, value); }
        }
        public static readonly PropertyInfo<CTRStatus> ContrStatusProperty = RegisterProperty<CTRStatus>(c => c.ContrStatus);
        public CTRStatus ContrStatus
        {
            get { return ReadProperty(ContrStatusProperty); }
            private set { LoadProperty(ContrStatusProperty, value); }
        }
        public static readonly PropertyInfo<string> NotesProperty = RegisterProperty<string>(c => c.Notes);
        public string Notes
        {
            get { return ReadProperty(NotesProperty); }
            private set { LoadProperty(NotesProperty, value); }
        }
        public static readonly PropertyInfo<string> AnalO0Property = RegisterProperty<string>(c => c.AnalO0);
        public string AnalO0
        {
            get { return ReadProperty(AnalO0Property); }
            private set { LoadProperty(AnalO0Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO1Property = RegisterProperty<string>(c => c.AnalO1);
        public string AnalO1
        {
            get { return ReadProperty(AnalO1Property); }
            private set { LoadProperty(AnalO1Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO2Property = RegisterProperty<string>(c => c.AnalO2);
        public string AnalO2
        {
            get { return ReadProperty(AnalO2Property); }
            private set { LoadProperty(AnalO2Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO3Property = RegisterProperty<string>(c => c.AnalO3);
        public string AnalO3
        {
            get { return ReadProperty(AnalO3Property); }
            private set { LoadProperty(AnalO3Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO4Property = RegisterProperty<string>(c => c.AnalO4);
        public string AnalO4
        {
            get { return ReadProperty(AnalO4Property); }
            private set { LoadProperty(AnalO4Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO5Property = RegisterProperty<string>(c => c.AnalO5);
        public string AnalO5
        {
            get { return ReadProperty(AnalO5Property); }
            private set { LoadProperty(AnalO5Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO6Property = RegisterProperty<string>(c => c.AnalO6);
        public string AnalO6
        {
            get { return ReadProperty(AnalO6Property); }
            private set { LoadProperty(AnalO6Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO7Property = RegisterProperty<string>(c => c.AnalO7);
        public string AnalO7
        {
            get { return ReadProperty(AnalO7Property); }
            private set { LoadProperty(AnalO7Property, value); }
        }
        public static readonly PropertyInfo<string> AnalO8Property = RegisterProperty<string>(c => c.AnalO8);
        public string AnalO8
        {
            get { return ReadProperty(AnalO8Property); }
            private set { LoadProperty(AnalO8Property, value); }
        }
        public static readonly PropertyInfo<string> InterestProfileProperty = RegisterProperty<string>(c => c.InterestProfile);
        public string InterestProfile
        {
            get { return ReadProperty(InterestProfileProperty); }
            private set { LoadProperty(InterestProfileProperty, value); }
        }
        public static readonly PropertyInfo<string> AnalO9Property = RegisterProperty<string>(c => c.AnalO9);
        public string AnalO9
        {
            get { return ReadProperty(AnalO9Property); }
            private set { LoadProperty(AnalO9Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc01Property = RegisterProperty<string>(c => c.ExtDesc01);
        public string ExtDesc01
        {
            get { return ReadProperty(ExtDesc01Property); }
            private set { LoadProperty(ExtDesc01Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc02Property = RegisterProperty<string>(c => c.ExtDesc02);
        public string ExtDesc02
        {
            get { return ReadProperty(ExtDesc02Property); }
            private set { LoadProperty(ExtDesc02Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc03Property = RegisterProperty<string>(c => c.ExtDesc03);
        public string ExtDesc03
        {
            get { return ReadProperty(ExtDesc03Property); }
            private set { LoadProperty(ExtDesc03Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc04Property = RegisterProperty<string>(c => c.ExtDesc04);
        public string ExtDesc04
        {
            get { return ReadProperty(ExtDesc04Property); }
            private set { LoadProperty(ExtDesc04Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc05Property = RegisterProperty<string>(c => c.ExtDesc05);
        public string ExtDesc05
        {
            get { return ReadProperty(ExtDesc05Property); }
            private set { LoadProperty(ExtDesc05Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc06Property = RegisterProperty<string>(c => c.ExtDesc06);
        public string ExtDesc06
        {
            get { return ReadProperty(ExtDesc06Property); }
            private set { LoadProperty(ExtDesc06Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc07Property = RegisterProperty<string>(c => c.ExtDesc07);
        public string ExtDesc07
        {
            get { return ReadProperty(ExtDesc07Property); }
            private set { LoadProperty(ExtDesc07Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc08Property = RegisterProperty<string>(c => c.ExtDesc08);
        public string ExtDesc08
        {
            get { return ReadProperty(ExtDesc08Property); }
            private set { LoadProperty(ExtDesc08Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc09Property = RegisterProperty<string>(c => c.ExtDesc09);
        public string ExtDesc09
        {
            get { return ReadProperty(ExtDesc09Property); }
            private set { LoadProperty(ExtDesc09Property, value); }
        }
        public static readonly PropertyInfo<string> ExtDesc10Property = RegisterProperty<string>(c => c.ExtDesc10);
        public string ExtDesc10
        {
            get { return ReadProperty(ExtDesc10Property); }
            private set { LoadProperty(ExtDesc10Property, value); }
        }
        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, string.Empty,new SmartDate());
        public string Updated
        {
            get { return ReadPropertyConvert<SmartDate, string>(UpdatedProperty); }
            private set { LoadPropertyConvert(UpdatedProperty, value); }
        }
        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);
        public string UpdatedBy
        {
            get { return ReadProperty(UpdatedByProperty); }
            private set { LoadProperty(UpdatedByProperty, value); }
        }

        public override string ToString()
        {
            return this.ContractId.TrimEnd();
        }
        #endregion
        #region IInfo Members

        string IInfo.Code
        {
            get { return this.ContractId; }
        }

        string IInfo.Description
        {
            get { return this.Title; }
        }

        string IInfo.Lookup
        {
            get { return this.ClientId; }
        }

        string IInfo.Status
        {
            get { return this.ContrStatus.ToString(); }
        }

        #endregion
        #region IDocLink Members

        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), this.ContractId);
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToEditableClassName().Leaf();
        }

        #endregion

        #region START OBJECT CREATION
        [RunLocal]
        [Create]
        private void Create()
        { /* Intentionaly Canceled */ }

        internal static CTRInfo EmptyCTRInfo(string pContractId = "")
        {
            var l_object = DataPortal.Create<CTRInfo>();
            l_object.LoadProperty(CTRInfo.ContractIdProperty, pContractId);
            return l_object;
        }

        internal static CTRInfo GetCTRInfo(SafeDataReader dr)
        {
            var l_object = DataPortal.Create<CTRInfo>();
            l_object.FetchObject(dr);
            return l_object;
        }

        internal static CTRInfo GetCTRInfo(Dictionary<string, object> pDic)
        {
            var l_object = DataPortal.Create<CTRInfo>();
            DataMapper.Map(pDic, l_object, true);
            return l_object;
        }

        private void FetchObject(SafeDataReader dr)
        {
            LoadProperty(CTRInfo.ContractIdProperty, dr.GetString("CONTRACT_ID").TrimEnd());
            LoadProperty(CTRInfo.TitleProperty, dr.GetString("TITLE").TrimEnd());
            LoadProperty(CTRInfo.ClientIdProperty, dr.GetString("CLIENT_ID").TrimEnd());
            LoadProperty(CTRInfo.PropertyIdProperty, dr.GetString("PROPERTY_ID").TrimEnd());
            LoadProperty(CTRInfo.EmplIdProperty, dr.GetString("EMPL_ID").TrimEnd());
            var l_signed_by = dr.GetString("SIGNED_BY").PadRight(15);
            SignedBy = l_signed_by.Substring(0, 10);
            Dag = l_signed_by.Substring(10, 5);
            LoadPropertyConvert(CTRInfo.ContrDateProperty, dr.GetInt32("CONTR_DATE"));
            LoadPropertyConvert(CTRInfo.StartDateProperty, dr.GetInt32("START_DATE"));
            LoadPropertyConvert(CTRInfo.EndDateProperty, dr.GetInt32("END_DATE"));
            LoadPropertyConvert(CTRInfo.AnnualRevDateProperty, dr.GetInt32("ANNUAL_REV_DATE"));
            LoadPropertyConvert(CTRInfo.NotifyDaysProperty, dr.GetInt32("NOTIFY_DAYS"));
            LoadPropertyConvert(CTRInfo.AmountProperty, dr.GetDecimal("AMOUNT"));
            LoadProperty(CTRInfo.TaxRateProperty, dr.GetString("TAX_RATE").TrimEnd());
            LoadProperty(CTRInfo.ConvCodeProperty, dr.GetString("CONV_CODE").TrimEnd());
            LoadProperty(CTRInfo.PaymtTermsProperty, dr.GetString("PAYMT_TERMS").TrimEnd());
            LoadProperty(CTRInfo.PaymtDescProperty, dr.GetString("PAYMT_DESC").TrimEnd());
            LoadProperty(CTRInfo.ContrTemplateProperty, dr.GetString("CONTR_TEMPLATE").TrimEnd());
            LoadPropertyConvert(CTRInfo.ContrStatusProperty, dr.GetInt32("CONTR_STATUS"));
            LoadProperty(CTRInfo.NotesProperty, dr.GetString("NOTES").TrimEnd());
            LoadProperty(CTRInfo.AnalO0Property, dr.GetString("ANAL_O0").TrimEnd());
            LoadProperty(CTRInfo.AnalO1Property, dr.GetString("ANAL_O1").TrimEnd());
            LoadProperty(CTRInfo.AnalO2Property, dr.GetString("ANAL_O2").TrimEnd());
            LoadProperty(CTRInfo.AnalO3Property, dr.GetString("ANAL_O3").TrimEnd());
            LoadProperty(CTRInfo.AnalO4Property, dr.GetString("ANAL_O4").TrimEnd());
            LoadProperty(CTRInfo.AnalO5Property, dr.GetString("ANAL_O5").TrimEnd());
            LoadProperty(CTRInfo.AnalO6Property, dr.GetString("ANAL_O6").TrimEnd());
            LoadProperty(CTRInfo.AnalO7Property, dr.GetString("ANAL_O7").TrimEnd());
            LoadProperty(CTRInfo.AnalO8Property, dr.GetString("ANAL_O8").TrimEnd());
            LoadProperty(CTRInfo.AnalO9Property, dr.GetString("ANAL_O9").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc01Property, dr.GetString("EXT_DESC01").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc02Property, dr.GetString("EXT_DESC02").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc03Property, dr.GetString("EXT_DESC03").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc04Property, dr.GetString("EXT_DESC04").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc05Property, dr.GetString("EXT_DESC05").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc06Property, dr.GetString("EXT_DESC06").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc07Property, dr.GetString("EXT_DESC07").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc08Property, dr.GetString("EXT_DESC08").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc09Property, dr.GetString("EXT_DESC09").TrimEnd());
            LoadProperty(CTRInfo.ExtDesc10Property, dr.GetString("EXT_DESC10").TrimEnd());
            LoadPropertyConvert(CTRInfo.UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(CTRInfo.UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
        }

        #endregion

    }
}
