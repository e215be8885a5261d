/*
 * Holds work-order type records (WOTInfo) and the cached list that serves them (WOTInfoList).
 * DataPortal_Fetch reads every row under a shared lock. FetchObject builds each record from key
 * columns and a compressed XML blob. If no row has the type "CORWO", a failure-reporting entry
 * with that key is added. GetInfoList and GetInfoListAsync share one cache entry holding the full
 * list and filter it by "Dag" on each call. GetWOTInfo and ContainsCode use the GetInfoDic
 * dictionary instead. InvalidateCache drops both cached objects so the next call fetches again.
 */
using System ;
using System.Collections.Generic ;
using System.ComponentModel ;
using System.Linq ;
using System.Data ;
using System.Threading.Tasks ;

using Csla ;
using Csla.Data ;

using JALRATO.Interfaces ;
using JALRATO.CORE ;
using static JALRATO.ServicesContainer ;
using JALRATO.Helper ;
using JALRATO.Helper.Transform ;
using JALRATO.Helper.Extension ;
using JALRATO.Database ;
using JALRATO.Database.DW ;
using JALRATO.Database.Transaction ;
using JALRATO.Database.Cache ;
using JALRATO.BO.Serializer ;
using JALRATO.Helper.XmlParser ;
using JALRATO.Services ;
using JALRATO.Helper.Exceptions ;

namespace JALRATO.BO.EAM
{
    /// <summary>
    /// Read-only record: every setter is private, so values come only from the factory methods,
    /// FetchObject or dictionary population.
    /// </summary>
    [Serializable ]
    public class WOTInfo : RBOInfo < WOTInfo > , IInfo
    {
        #region Business Properties

        public static readonly PropertyInfo < string > WoTypeProperty = RegisterProperty < string > ( c => c . WoType ) ;
        /// <summary>
        /// DataObjectField(true, false) marks WoType as the primary key, not an identity column.
        /// </summary>
        [DataObjectField ( true , false ) ]
        public string WoType
        {
            get => ReadProperty ( WoTypeProperty ) ;
            private set => LoadProperty ( WoTypeProperty , value ) ;
        }

        public static readonly PropertyInfo < string > LookupProperty = RegisterProperty < string > ( c => c . Lookup ) ;
        public string Lookup
        {
            get => ReadProperty ( LookupProperty ) ;
            private set => LoadProperty ( LookupProperty , value ) ;
        }

        public static readonly PropertyInfo < string > SubFormFormulaProperty = RegisterProperty < string > ( c => c . SubFormFormula ) ;
        public string SubFormFormula
        {
            get => ReadProperty ( SubFormFormulaProperty ) ;
            private set => LoadProperty ( SubFormFormulaProperty , value ) ;
        }

        public static readonly PropertyInfo < string > DescriptnProperty = RegisterProperty < string > ( c => c . Descriptn ) ;
        public string Descriptn
        {
            get => ReadProperty ( DescriptnProperty ) ;
            private set => LoadProperty ( DescriptnProperty , value ) ;
        }

        public static readonly PropertyInfo < string > DocTemplateProperty = RegisterProperty < string > ( c => c . DocTemplate ) ;
        public string DocTemplate
        {
            get => ReadProperty ( DocTemplateProperty ) ;
            private set => LoadProperty ( DocTemplateProperty , value ) ;
        }

        public static readonly PropertyInfo < string > SeqNumberingProperty = RegisterProperty < string > ( c => c . SeqNumbering ) ;
        public string SeqNumbering
        {
            get => ( ReadProperty ( SeqNumberingProperty )) . Nz ( WoType ) ;
            private set => LoadProperty ( SeqNumberingProperty , value ) ;
        }

        public static readonly PropertyInfo<string> DagProperty = RegisterProperty<string>(c => c.Dag);
        public string Dag
        {
            get => ReadProperty(DagProperty);
            private set => LoadProperty(DagProperty, value);
        }

        /// <summary>
        /// Stored as a string rather than a bool; the setter writes "Y" or "N" and the getter
        /// converts back with ToBoolean.
        /// </summary>
        public static readonly PropertyInfo < string > IsFailureReportingProperty = RegisterProperty < string > ( c => c . IsFailureReporting ) ;
        public bool IsFailureReporting
        {
            get => ( ReadProperty ( IsFailureReportingProperty ) ) . ToBoolean () ;
            private set => LoadProperty ( IsFailureReportingProperty , value ? "Y" : "N" ) ;
        }

        #endregion Properties

        #region Common
        string IInfo.Code
        {
            get { return WoType ; }
        }

        string IInfo.Description
        {
            get { return Descriptn ; }
        }

        /// <summary>
        /// IInfo.Lookup exposes SeqNumbering, not the Lookup property read from the LOOKUP column.
        /// </summary>
        string IInfo.Lookup
        {
            get { return SeqNumbering ; }
        }

        string IInfo.Status
        {
            get { return "" ; }
        }

        public override string ToString ( )
        {
            return WoType . TrimEnd ( ) ;
        }

        /// <summary>
        /// Only WoType is loaded; every other property keeps its default. GetWOTInfo returns this
        /// when asked for an unknown type with EmptyInfo true.
        /// </summary>
        internal static WOTInfo EmptyWOTInfo ( string pWoType = "" )
        {
            WOTInfo reVal = DataPortal . Create < WOTInfo > ( ) ;
            reVal . LoadPropertyConvert ( WoTypeProperty , pWoType ) ;
            return reVal ;
        }

        /// <summary>
        /// Builds an entry that exists in no row. When Desc is passed through Nz, "Failure
        /// Reporting" is the fallback description.
        /// </summary>
        internal static WOTInfo GetFailureReportingWOTInfo ( string pWoType , string Desc )
        {
            WOTInfo reVal = DataPortal . Create < WOTInfo > ( ) ;
            reVal . LoadPropertyConvert ( WoTypeProperty , pWoType ) ;
            reVal . Descriptn = Desc . Nz ( "Failure Reporting" ) ;
            reVal . IsFailureReporting = true ;
            return reVal ;
        }

        internal static WOTInfo GetWOTInfo ( SafeDataReader dr )
        {
            WOTInfo reVal = DataPortal . Create < WOTInfo > ( ) ;
            reVal . FetchObject ( dr ) ;
            return reVal ;
        }

        internal static WOTInfo GetWOTInfo ( Dictionary < string , object > pDic )
        {
            WOTInfo reVal = DataPortal . Create < WOTInfo > ( ) ;
            JsonSerialization . PopulateObjectData ( reVal , pDic ) ;
            return reVal ;
        }

        #endregion Common

        /// <summary>
        /// WoType and Lookup come from plain columns. The remaining fields are read from PSM_DATA,
        /// which is decompressed and parsed as XML. Any exception during decompression, parsing or
        /// reading is swallowed. Fields assigned before the failure keep their values and later
        /// ones stay at defaults. IsFailureReporting is read last, so any earlier failure leaves it
        /// unset. A row with damaged PSM_DATA still loads with its key and lookup.
        /// </summary>
        protected override void FetchObject ( SafeDataReader dr )
        {
            LoadProperty ( WoTypeProperty , dr . GetString ( "KEY_FIELDS" ) . TrimEnd ( ) ) ;
            LoadProperty ( LookupProperty , dr . GetString ( "LOOKUP" ) . TrimEnd ( ) ) ;

            var strPSM_DATA = dr . GetString ( "PSM_DATA" ) . TrimEnd ( ) ;
            if ( ! string . IsNullOrEmpty ( strPSM_DATA ) )
            {
                try
                {
                    var psm_doc = System . Xml . Linq . XElement . Parse ( Compressor . Decompress ( strPSM_DATA ) ) ;
                    SubFormFormula = psm_doc . GetString ( "SubFormFormula" . GuessFieldName ( ) ) . TrimEnd ( ) ;
                    Descriptn = psm_doc . GetString ( "Descriptn" . GuessFieldName ( ) ) . TrimEnd ( ) ;
                    DocTemplate = psm_doc . GetString ( "DocTemplate" . GuessFieldName ( ) ) . TrimEnd ( ) ;
                    SeqNumbering = psm_doc . GetString ( "SeqNumbering" . GuessFieldName ( ) ) . TrimEnd ( ) ;
                    Dag = psm_doc . GetString ( "Dag" . GuessFieldName ( ) ) . TrimEnd ( ) ;
                    IsFailureReporting = psm_doc . GetString ( "IsFailureReporting" . GuessFieldName ( ) ) . ToBoolean ( ) ;
                }
                catch ( Exception ) { }
            }
        }

        /// <summary>
        /// Gives three outcomes: an empty formula returns WoType, "-" returns an empty string, and
        /// anything else is evaluated by FormulaService with this record as context, then passed
        /// through DNz with WoType.
        /// </summary>
        public string GetSubForm ( )
        {
            //Normal Type = Sub Form
            if ( string . IsNullOrEmpty ( SubFormFormula ) )
                return WoType ;

            // "-" = No Sub Form Card
            if ( SubFormFormula == "-" )
                return string . Empty ;

            try
            {
                return FormulaService . Evaluate ( SubFormFormula , this , WoType ) . DNz ( WoType ) ;
            }
            catch ( Exception )
            {
                // The message fills {0} with WoType and {1} with the formula. The return after it
                // is reached only if BusinessRuleStop returns instead of throwing.
                ExceptionThower . BusinessRuleStop ( Voca . Translate ( "Can not calculate the subform for the workorder type {0}. Please check the subform formula in the type definition: {1}" , "en" , "" ) , WoType , SubFormFormula ) ;
                return WoType ;
            }
        }
    }
    [Serializable ]
    public class WOTInfoList : RBOInfoList < WOTInfoList , WOTInfo >
    {
        /// <summary>
        /// Static and shared by every instance, so concurrent fetches of the list run one at a
        /// time. It is excluded from serialization and undo.
        /// </summary>
        [NonSerialized ]
        [NotUndoable ]
        private static object _lockObj = new object ( ) ;

        [Serializable ]
        private class Query
        {
            /// <summary>
            /// Returns an empty string for null or empty filters. Otherwise it configures the
            /// "WOT_QUERY" system query with the filters, takes its database from the "$Entity"
            /// system key (empty if absent) and selects all fields.
            /// </summary>
            internal static string BuildSQLText ( Dictionary < string , string > pFilters )
            {
                if ( pFilters == null || pFilters . Count == 0 )
                    return string . Empty ;

                QD . QD qd = QD . QD . GetSystemQD ( "WOT_QUERY" ) ;
                qd . Descriptn = "System query" ;
                qd . AnalQ0 = "WOT" ;
                qd . InsertUpdateFilterDictionary ( pFilters ) ;
                qd . XL_DTB = pFilters . GetSystemKey ( "$Entity" , string . Empty ) ;
                qd . AddSelectedField ( "*" ) ;

                return qd . BuildSQL ( ) ;
            }
        }

        #region Common
        /// <summary>
        /// The cache stores the complete list, fetching it on a miss; the "Dag" filter is applied
        /// to the cached list on each call, so different filters never create separate cache
        /// entries.
        /// </summary>
        public static WOTInfoList GetInfoList ( Dictionary < string , string > pFilters )
        {
            return ShortCut . Cache . Get < WOTInfoList > ( GetCacheKeyInfoList ( ) , ( ) => FetchInfoList ( ) ) .
                FilterInfoList ( "Dag" , pFilters ) ;
        }

        /// <summary>
        /// Uses the same cache key as GetInfoList, so synchronous and asynchronous callers share
        /// one cached list.
        /// </summary>
        public static async Task<WOTInfoList> GetInfoListAsync ( Dictionary < string , string > pFilters )
        {
            return ( await ShortCut . Cache . GetAsync < WOTInfoList > ( GetCacheKeyInfoList ( ) , ( ) => FetchInfoListAsync ( ) ) ) .
                FilterInfoList ( "Dag" , pFilters ) ;
        }

        private static WOTInfoList FetchInfoList ( )
        {
            return DataPortal . Fetch < WOTInfoList > ( new Criteria ( ) { DB = GetDTB ( ) } ) ;
        }

        private static async Task<WOTInfoList> FetchInfoListAsync ( )
        {
            return await DataPortal . FetchAsync < WOTInfoList > ( new Criteria ( ) { DB = GetDTB ( ) } ) ;
        }

        /// <summary>
        /// An unknown pWoType returns null by default. With EmptyInfo true it returns a new blank
        /// record carrying only that WoType, which is not added to the dictionary.
        /// </summary>
        public static WOTInfo GetWOTInfo ( string pWoType , bool EmptyInfo = false )
        {
            if ( ! GetInfoDic ( ) . TryGetValue ( pWoType , out WOTInfo info ) )
            {
                if ( EmptyInfo == false ) return null ;
                return WOTInfo . EmptyWOTInfo ( pWoType ) ;
            }
            return info ;
        }

        public static bool ContainsCode ( string pWoType )
        {
            return GetInfoDic ( ) . ContainsKey ( pWoType ) ;
        }

        /// <summary>
        /// Both keys must be removed, otherwise GetWOTInfo and ContainsCode would keep answering
        /// from the old dictionary after the list reloads.
        /// </summary>
        internal static void InvalidateCache ( )
        {
            ShortCut . Cache . Remove ( GetCacheKeyInfoDictionary ( ) ) ;
            ShortCut . Cache . Remove ( GetCacheKeyInfoList ( ) ) ;
        }
        #endregion Common

        #region Method
        /// <summary>
        /// List-changed events are switched off and the list is unlocked while rows are added.
        /// After the CORWO check, it is made read-only again and events are switched back on.
        /// </summary>
        private void DataPortal_Fetch ( Criteria criteria )
        {
            _DTB = criteria . DB ;

            lock ( _lockObj )
            {
                RaiseListChangedEvents = false ;
                IsReadOnly = false ;
                using ( IDbConnection conn = ConnectionFactory . GetDBConnection ( true ) )
                {
                    using ( IDbCommand cmd = conn . Get_RFMSC_FetchAllCommand ( _DTB , "EWT" ) )
                    {
                        using ( SafeDataReader dr = new SafeDataReader ( cmd . ExecuteReader ( ) ) )
                        {
                            var keyCollection = new List < string > ( ) ;
                            while ( dr . Read ( ) )
                            {
                                WOTInfo info = GetInfo ( dr ) ;
                                Add ( info ) ;
                                keyCollection . Add ( info . WoType ) ;
                            }
                            // Add failure reporting type that is missing in the filed data
                            if ( ! keyCollection . Contains ( "CORWO" ) )
                            {
                                var failureWoType = WOTInfo . GetFailureReportingWOTInfo ( "CORWO" , "Corrective Work Order Type" ) ;
                                Add ( failureWoType ) ;
                            }
                        }
                    }
                }

                IsReadOnly = true ;
                RaiseListChangedEvents = true ;
            }
        }

        /// <summary>
        /// Calls GetInfoList with null filters, then keeps the WoType of every entry whose
        /// IsFailureReporting is true, in list order.
        /// </summary>
        internal static List < string > GetFailureReportingTypes ( )
        {
            return GetInfoList ( null ) . Where ( info => info . IsFailureReporting == true ) . Select ( info => info . WoType ) . ToList ( ) ;
        }
        #endregion Method
    }
}
