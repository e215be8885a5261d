/*
 * Builds the handover status grid: one row per property unit waiting for handover, each enriched
 * with its latest handover checklist, its latest appointment and its customer record, then
 * narrowed by access settings. GetBOListAsync drives the load. It resolves the purchaser, loads
 * units into a dictionary keyed by property id, attaches checklists and appointments to rows
 * already in that dictionary, filters the rows, and then loads customers. The result is cached in
 * _list until InvalidateCache runs or a generate action clears it. UpdateSelectedLines and
 * UserSelectItem record the grid selection, which GenerateHandOver and GenerateAppointments
 * consume; both actions are exposed through GetScriptDictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using JALRATO.Interfaces;
using JALRATO.BO.CRM;
using JALRATO.BO.EAM;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using JALRATO.Services;
using JALRATO.Services.UI;
using JALRATO.UI;
using JALRATO.CORE.CRM;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;
using static JALRATO.Helper.Voca;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Query object whose children are UnitHandOver rows; through ISupportDynamicCaption it also
    /// supplies column captions, tooltips and highlight rules to the grid.
    /// </summary>
    [LanletecCommand(Desc = "HandOver Status (RE)")]
    public class HandOverStatus : BaseQueryBO, ISupportDynamicCaption
    {
        /// <summary>
        /// Customer code sent as the Purchaser filter. It comes from SetParameters or, when empty,
        /// from the subscriber mapping in GetBOListAsync; the value "&lt;&gt;!" switches on the
        /// access filtering in GetBOListAsync.
        /// </summary>
        private string _purchaser = "";
        /// <summary>
        /// Key that GetHOProfile compares with the cached profile's Code to decide whether to
        /// reload it.
        /// </summary>
        private string _code = string.Empty;
        /// <summary>
        /// Date criterion applied to the appointment date in all three load queries; SetParameters
        /// turns an empty value into "&lt;ALL&gt;".
        /// </summary>
        private string _dateCriteria = "";


        /// <summary>
        /// Profile cached by GetHOProfile, valid only while its Code equals _code.
        /// </summary>
        private HOPInfo? _profile;

        /// <summary>
        /// Case-insensitive filter set that accumulates across SetParameters calls and is read
        /// through GetParams; both create it lazily.
        /// </summary>
        private Dictionary<string, string>? _filters;
        /// <summary>
        /// Returns the cached profile, reloading it from HOPInfoList when none is cached or when
        /// _code no longer matches the cached Code.
        /// </summary>
        private HOPInfo GetHOProfile()
        {
            if (_profile == null || _code != _profile.Code)
            {
                _profile = HOPInfoList.GetHOPInfo(_code);
            }

            return _profile;
        }

        /// <summary>
        /// One grid row per property, identified by PropertyId. Only PropertyId, Project,
        /// HandOverProfile and the period are stored on the row; the other columns read through
        /// info objects that the factories and the parent's load methods attach after construction.
        /// </summary>
        [Serializable]
        [LanletecCommand(Hide = true)]
        public class UnitHandOver : BusinessBase<UnitHandOver>,IInfo
        {
            [CellInfo("JALRATO.BO.RE.PRO", GroupName = "Units")]
            public string PropertyId { set; get; } = "";
            [CellInfo("pbs.BO.RE.PRJ", GroupName = "Units")]
            public string Project { get; set; } = "";
            [CellInfo("pbs.BO.RE.HOP", GroupName = "Units")]
            public string HandOverProfile { get; set; } = "";

            /// <summary>
            /// Block, Floor and ContractNo read through UnitInfo, so the first access loads the
            /// property if the factory did not supply it.
            /// </summary>
            [CellInfo("pbs.BO.RE.BLK", GroupName = "Units")]
            public string Block
            {
                get { return UnitInfo.Block; }
            }
            [CellInfo("pbs.BO.RE.FLOOR", GroupName = "Units")]
            public string Floor
            {
                get { return UnitInfo.Floor; }
            }
            [CellInfo(GroupName = "Units")]
            public string ContractNo
            {
                get { return UnitInfo.ContrNo; }
            }
            /// <summary>
            /// Checklist columns read through GetHOCHKInfo, so a row without a checklist shows the
            /// values of an empty placeholder instead of failing.
            /// </summary>
            [CellInfo(GroupName = "HandOver")]
            public string HandOverNo
            {
                get
                {
                    return GetHOCHKInfo().CheckListNo;
                }
            }
            [CellInfo(GroupName = "HandOver")]
            public string AppointmentNo
            {
                // A line number that converts to 0, such as "0" on the placeholder, is shown as
                // empty; callers test AppointmentNo.ToInteger() to decide whether an appointment
                // exists.
                get
                {
                    string s = AppointmentInfo.LineNo;
                    if (s.ToInteger() == 0) return string.Empty;

                    return s;
                }
            }
            [CellInfo(GroupName = "HandOver")]
            public string LineNo
            {
                get
                {
                    return GetHOCHKInfo().LineNo;
                }
            }
            /// <summary>
            /// Backing value for the Period column; the setter stores an empty string in place of
            /// null.
            /// </summary>
            private SmartPeriod _period;
            private SmartDate _schedulingDate = new SmartDate();
            [CellInfo("Period", GroupName = "Date")]
            public string Period
            {
                get { return this._period.PeriodViewFormat(); }
                set { this._period.Text = value.Nz(string.Empty); }
            }
            [CellInfo("Calendar", GroupName = "Date")]
            public string SchedulingDate
            {
                get
                {
                    return GetHOCHKInfo().ScheduledDate;
                }
            }

            [CellInfo("Calendar", GroupName = "Date")]
            public string AppointmentDate
            {
                get
                {
                    return AppointmentInfo.ApDate;
                }
            }

            [CellInfo("Hour", GroupName = "Date")]
            public string From
            {
                get
                {
                    return AppointmentInfo.FromTime;
                }
            }

            [CellInfo("Hour", GroupName = "Date")]
            public string To
            {
                get
                {
                    return AppointmentInfo.ToTime;
                }
            }
            [CellInfo("Calendar", GroupName = "Date")]
            public string HandOverDate
            {
                get
                {
                    return GetHOCHKInfo().ActualDate;
                }
            }

            /// <summary>
            /// Prefers the appointment's employee, then the checklist's person, then empty. It
            /// reads the fields directly rather than the lazy getters, so it never creates
            /// placeholders. Its value drives both the default access filter and the person prompt
            /// in GenerateAppointments.
            /// </summary>
            [CellInfo("JALRATO.BO.RE.HandOverPerson", GroupName = "People")]
            public string PersonInCharge
            {
                get
                {
                    if (_APTMInfo!=null && !string.IsNullOrEmpty(_APTMInfo.EmplCode))
                    {
                        return _APTMInfo.EmplCode;
                    }
                    else if (_HOCHKInfo != null)
                    {
                        return _HOCHKInfo.PersonInCharge;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            [CellInfo("JALRATO.BO.CRM.CUS", GroupName = "People")]
            public string Client
            {
                get
                {
                    return GetHOCHKInfo().ClientCode;
                }
            }
            /// <summary>
            /// Reads ClientInfo, which has no lazy load. _clientInfo must first have been set by
            /// the HOCHKInfo factory or by LoadCustomerInfosAsync.
            /// </summary>
            public string ClientName
            {
                get
                {
                    return this.ClientInfo.Name;
                }
            }
            [CellInfo(GroupName = "Status")]
            public string Status
            {
                get { return this.UnitInfo.Status; }
            }
            /// <summary>
            /// AppointmentInfo always yields an object, creating a placeholder if needed; Nz
            /// supplies "Pending" when that object's Status has no value.
            /// </summary>
            [CellInfo(GroupName = "Status")]
            public string AppointmentStatus
            {
                get
                {
                    return (this.AppointmentInfo?.Status).Nz("Pending");
                }
            }

            /// <summary>
            /// Combines the status code with its HOSTATUS lookup description, for example status S2
            /// gives "S2. " followed by that description.
            /// </summary>
            public string StatusDesc
            {
                get
                {
                    return $"{Status}. {LOOKUPInfoList.GetLOOKUPInfo("HOSTATUS", Status, true).Descriptn}";
                }
            }

            /// <summary>
            /// IInfo view of the row. Code is the property id, Description reads like "P1-B2-F3.
            /// Contract# C9. Customer: K1", and Lookup pairs the checklist number with its actual
            /// date.
            /// </summary>
            string IInfo.Code
            {
                get { return PropertyId; }
            }

            string IInfo.Description
            {
                get { return $"{Project}-{Block}-{Floor}. Contract# {ContractNo}. Customer: {Client}"; }
            }

            string IInfo.Lookup
            {
                get { return $"{HandOverNo} @ {HandOverDate}"; }
            }

            /// <summary>
            /// Attached info objects are NonSerialized, so a serialized copy carries none of them.
            /// The lazy getters recreate unit, checklist and appointment data, but _clientInfo
            /// stays null until it is set again.
            /// </summary>
            [System.NonSerialized]
            private PROInfo? _unitInfo;
            [System.NonSerialized]
            internal HOCHKInfo? _HOCHKInfo;
            [System.NonSerialized]
            public APTMInfo? _APTMInfo;
            [System.NonSerialized]
            internal CUSInfo? _clientInfo;
            /// <summary>
            /// Empty RunLocal create, so DataPortal.Create in the factories builds the row locally
            /// without a data fetch.
            /// </summary>
            [RunLocal]
            [Create]
            private void Create() { }
            /// <summary>
            /// Loads the property by PropertyId on first access and keeps it for later reads.
            /// </summary>
            public PROInfo UnitInfo
            {
                get
                {
                    if (_unitInfo == null)
                    {
                        _unitInfo = PROInfoList.GetPROInfo(PropertyId);
                    }

                    return _unitInfo;
                }
            }

            public string Caption
            {
                get
                {
                    return UnitInfo.GetUnitCaption();
                }
            }
            /// <summary>
            /// Stores an empty placeholder in _HOCHKInfo when no checklist is attached. After this
            /// runs, _HOCHKInfo is non-null, which is why other checks on that field also require
            /// LineNo.ToInteger() &gt; 0.
            /// </summary>
            internal HOCHKInfo GetHOCHKInfo()
            {
                if (_HOCHKInfo == null)
                {
                    _HOCHKInfo = HOCHKInfo.EmptyHOCHKInfo("");
                }
                return _HOCHKInfo;
            }
            /// <summary>
            /// Same pattern for appointments: a placeholder is stored in _APTMInfo, so later null
            /// checks on that field no longer tell a real appointment from the placeholder.
            /// </summary>
            internal APTMInfo AppointmentInfo
            {
                get
                {
                
                    if (_APTMInfo == null)
                    {
                        _APTMInfo = APTMInfo.EmptyAPTMInfo("");
                    }
              
                    return _APTMInfo;
                }
            }
            public CUSInfo ClientInfo
            {
                get
                {
                    return _clientInfo;
                }
            }
            /// <summary>
            /// CSLA identity of the row is its PropertyId.
            /// </summary>
            protected override object GetIdValue()
            {
                return PropertyId;
            }

            /// <summary>
            /// Builds a row from a property. A null info yields a row with empty fields. MarkOld
            /// flags the row as existing rather than new, and BypassPropertyChecks lets the setters
            /// run without rule checks.
            /// </summary>
            public static UnitHandOver GetUnitHandOverFor(PROInfo info)
            {
                UnitHandOver ret = DataPortal.Create<UnitHandOver>();
                using (ret.BypassPropertyChecks)
                {
                    if (info != null)
                    {
                        ret._unitInfo = info;
                        ret.PropertyId = info.PropertyId;
                        ret.Project = info.GetMyBlockInfo().ProjectCode;
                        ret.HandOverProfile = info.GetHandOverProfile();
                    }

                    ret.MarkOld();
                }
                return ret;
            }


            /// <summary>
            /// Builds a row from a checklist. It loads the property by the checklist's PropertyCode
            /// and resolves the customer immediately, so ClientInfo is usable without
            /// LoadCustomerInfosAsync.
            /// </summary>
            public static UnitHandOver GetUnitHandOverFor(HOCHKInfo info)
            {
                UnitHandOver ret = DataPortal.Create<UnitHandOver>();
                using (ret.BypassPropertyChecks)
                {
                    if (info != null)
                    {
                        ret._HOCHKInfo = info;
                        ret._unitInfo = PROInfoList.GetPROInfo(info.PropertyCode, false);
                        ret.PropertyId = info.PropertyCode;
                        ret.Project = ret._unitInfo.GetMyBlockInfo().ProjectCode;

                        ret.HandOverProfile = ret._unitInfo.GetHandOverProfile();
                        ret._clientInfo = CUSInfoList.GetCUSInfo(info.ClientCode, true);
                    }

                    ret.MarkOld();
                }
                return ret;
            }

            /// <summary>
            /// True only for unit status "CF" with the appointment dated today. For example, status
            /// CF with an appointment date of tomorrow gives false.
            /// </summary>
            public bool AllowsCustomerChecking()
            {
                return (this.UnitInfo.Status == "CF" && SmartDate.Parse(this.AppointmentDate).Date == DateTime.Today);
            }

            public bool NeedConfirmOrDecline
            {
                get
                {
                    return this.Status == "S2";
                }
            }


            /// <summary>
            /// Copies the unit, customer, appointment and checklist into local storage, in that
            /// order, with a waiting message for each step. Nothing is copied while the app is
            /// already offline. Each short delay yields control before the next copy starts.
            /// </summary>
            public async Task PinToOfflineDBAsync()
            {
                if (Ctx.AppConfig.IsOffline)
                {
                    AlertService.Toast(Translate("You are workign offline now"));
                    return;
                }
                
                WaitingService.Wait(Translate("Copying Unit info"), PropertyId);
                await Task.Delay(20);
                await CopyPROAsync();

                WaitingService.Wait(Translate("Copying Customer info"), Client);
                await Task.Delay(20);
                await CopyCUSAsync();

                WaitingService.Wait(Translate("Copying appointment"), AppointmentNo);
                await Task.Delay(20);
                await CopyAPTMAsync();

                WaitingService.Wait(Translate("Copying checklist"), HandOverNo);
                await Task.Delay(20);
                await CopyHOCHKAsync();

                WaitingService.Done();

                AlertService.Toast(Translate("Handover has been sent to offline DB"));
            }

            /// <summary>
            /// Skipped when the row has no appointment number, for example the placeholder's "0".
            /// </summary>
            private async Task CopyAPTMAsync()
            {
                if (AppointmentNo.ToInteger() > 0)
                {
                    ISupportLocalStorage? theAPTM = await APTM.GetAPTMAsync(AppointmentNo);
                    await theAPTM?.CopyToLocalStorageAsync();
                }

            }
            /// <summary>
            /// Skipped when the row has no client code.
            /// </summary>
            private async Task CopyCUSAsync()
            {
              
                if (!string.IsNullOrWhiteSpace(Client))
                {
                    ISupportLocalStorage? theCUS = await CUS.GetCUSAsync(Client);
                    await theCUS?.CopyToLocalStorageAsync();
                }

            }
            /// <summary>
            /// Skipped when the row has no property id.
            /// </summary>
            private async Task CopyPROAsync()
            {
                if (!string.IsNullOrWhiteSpace(PropertyId))
                {

                    ISupportLocalStorage? thePRO = await PRO.GetPROAsync(PropertyId);
                    await thePRO?.CopyToLocalStorageAsync();
                }

            }

            /// <summary>
            /// Tests the field rather than GetHOCHKInfo, and requires a positive LineNo, so rows
            /// without a real checklist copy nothing.
            /// </summary>
            private async Task CopyHOCHKAsync()
            {
                if (_HOCHKInfo != null && _HOCHKInfo.LineNo.ToInteger() > 0)
                {
                    ISupportLocalStorage? theHandOver = await HOCHK.GetHOCHKAsync(_HOCHKInfo.LineNo);
                    await theHandOver?.CopyToLocalStorageAsync();
                }

            }

            /// <summary>
            /// Uploads a locally stored checklist. It saves the checklist and then, for each check
            /// item with a work order, uploads the linked local failure report's document links and
            /// saves the report when it is savable. Finally it deletes the local checklist. Errors
            /// are shown to the user, and the finally block closes the waiting indicator on every
            /// path, including the early return.
            /// </summary>
            public async Task SubmitOfflineDataAsync()
            {
                try
                {
                    if (_HOCHKInfo != null && _HOCHKInfo.LineNo.ToInteger() > 0)
                    {
                        HOCHK? theHO = await HOCHK.GetHOCHKFromLocalStorageAsync(_HOCHKInfo.LineNo);
                        // Nothing is uploaded when no local copy exists for this line number.
                        if (theHO == null) return;

                        WaitingService.Wait(ResStrConst.UploadingItem("Handover"), _HOCHKInfo.LineNo);
                        await Task.Delay(50);

                        var issuedBO = (HOCHK?)(await ((IEditable)theHO).SaveBOAsync());

                        if (issuedBO != null)
                        {
                            foreach (HOCHI item in issuedBO.CheckItems)
                            {
                                if (!string.IsNullOrEmpty(item.WoNum))
                                {
                                    var theFREP = await FREP.GetFREPFromLocalStorageAsync(item.WoNum);
                                    if (theFREP != null)
                                    {
                                        WaitingService.Wait(ResStrConst.UploadingItem("Document Links"), item.WoNum);
                                        await theFREP.UpLoadDoclinksAsync();
                                        theFREP.Attachments.Clear();
                                        WaitingService.Wait(ResStrConst.UploadingItem("Failure Report"), item.WoNum);
                                        if (theFREP.IsSavable) { await ((IEditable)theFREP).SaveBOAsync(); }
                                        
                                    }
                                }
                            }
                            
                            WaitingService.Wait(Translate("Removing local copy"), issuedBO.CheckListNo);
                            // The local copy is removed only after the save returned a checklist,
                            // and it is keyed by the original LineNo.
                            await ((ISupportLocalStorage)issuedBO).DeleteInLocalStorageAsync(_HOCHKInfo.LineNo);
                            
                            WaitingService.Done();

                            AlertService.Toast($"{Translate("Handover has been uploaded.")} {issuedBO.CheckListNo}");
                        }
                    }


                }
                catch (Exception ex)
                {
                    AlertService.ShowError(ex);
                }
                finally
                {
                    WaitingService.Done();
                }


            }


        }

        /// <summary>
        /// Rows selected in the grid, replaced by UpdateSelectedLines and cleared by both generate
        /// actions once they finish.
        /// </summary>
        private List<UnitHandOver> _selected = new List<UnitHandOver>();
        public HandOverStatus()
        {

        }

        public override Type ChildrenType
        {
            get { return typeof(UnitHandOver); }
        }
        protected override string APICommand
        {
            get {
                return "pbs_bo_re_HandoverStatus"; }
        }
        /// <summary>
        /// Merges the incoming parameters into _filters and reads Purchaser and Dates, keeping the
        /// previous value when a key is absent; an empty date criterion becomes "&lt;ALL&gt;".
        /// </summary>
        public override void SetParameters(Dictionary<string, string> param)
        {
            if (_filters == null)
            {
                _filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            _filters = _filters.Merge(param);

            _purchaser = param.GetValueByKey("Purchaser", _purchaser);
            _dateCriteria = param.GetValueByKey("Dates", _dateCriteria);
            if (string.IsNullOrEmpty(_dateCriteria))
            {
                _dateCriteria = "<ALL>";
            }
        }
        protected override Dictionary<string, string> GetParams()
        {
            if (_filters == null)
            {
                _filters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            return _filters;
        }

        /// <summary>
        /// Creates the observable list on first access and returns the same instance afterwards.
        /// </summary>
        public override Csla.Core.IObservableBindingList ItemsSource
        {
            get
            {
                if (this._itemSource == null)
                {
                    this._itemSource = new Csla.Core.ObservableBindingList<UnitHandOver>();
                }
                return _itemSource;
            }
        }

        /// <summary>
        /// Cached result of GetBOListAsync; null means the next call reloads.
        /// </summary>
        private List<UnitHandOver>? _list;

        public override async Task<System.Collections.IList> GetBOListAsync()
        {
            // The whole load runs only when no cached list exists.
            if (this._list == null)
            {
                // With no purchaser given, the customer code mapped to the user's SubscriberId is
                // used.
                if (string.IsNullOrEmpty(_purchaser))
                {
                    _purchaser = await CustomerCodeMap.GetOneCustomerCodeAsync(Ctx.UserInfo.GetInfo("SubscriberId"));
                }

                if (!string.IsNullOrEmpty(_purchaser))
                {
                    // Writes the purchaser into the shared filters so the unit, checklist and
                    // appointment queries all include it.
                    GetParams().InsertUpdate("Purchaser", _purchaser);
                }

                // Units must be loaded first, because checklists and appointments attach only to
                // property ids already in this dictionary.
                Dictionary<string, UnitHandOver> propDic = await GetPROInfoListReadyForAppointmentAsync();

                // enrich Handoveer info
                await LoadHandoversAsync(propDic);
                //// enrich appointment info
                await LoadAppoimentsAsync(propDic);

                _list = new List<UnitHandOver>(propDic.Values);
  
                // Offline mode keeps only rows with a real checklist (positive LineNo).
                if (Ctx.AppConfig.IsOffline)
                {
                    _list = _list.Where(itm => itm._HOCHKInfo != null && itm._HOCHKInfo.LineNo.ToInteger() > 0).ToList();
                }
                // Count before access filtering, used in the toast below.
                int totalProp = _list.Count;

                // Access filtering applies only when the purchaser is "<>!". Users matched by the
                // HandoverAdmin setting (or everyone when SQLite is used) get every row; this
                // early return skips the count toast.
                if (_purchaser == "<>!")
                {
                    string allowAll = Settings.GetSettings().HandoverAdmin;
                  
                    if (Ctx.AppConfig.UseSqlite)
                    {
                        allowAll = "<ALL>";
                    }

                    if (!string.IsNullOrEmpty(allowAll))
                    {
                        if (Ctx.UserInfo.EmplCode.FallsIn(allowAll, true) || Ctx.UserInfo.CurrentUserGroup.FallsIn(allowAll, true) || Ctx.UserInfo.CurrentUserCode.FallsIn(allowAll, true))
                        {
                            await LoadCustomerInfosAsync();
                            return _list;
                        }
                    }

                    // HandoverAccessCriteria "-" disables filtering. When it is empty, rows are
                    // kept if their person in charge matches the user's employee code (trimmed,
                    // case-insensitive) or is blank. Otherwise the setting is evaluated as a
                    // formula per row, and a row is kept when the formula is true.
                    string expression = Settings.GetSettings().HandoverAccessCriteria;
                    
                    if (expression.Trim() != "-")
                    {
                        if (string.IsNullOrEmpty(expression))
                        {
                            _list = _list.Where(itm => itm.PersonInCharge.Trim().Equals(Ctx.UserInfo.EmplCode.Trim(), StringComparison.OrdinalIgnoreCase)
                                    || string.IsNullOrEmpty(itm.PersonInCharge.Trim())).ToList();
                        }
                        else
                        {
                            _list = _list.Where(itm => FormulaService.Evaluate(expression, itm).DNz("").ToBoolean()).ToList();
                        }
                    }
                }

                // Customers are loaded after filtering, so only clients of the remaining rows are
                // queried.
                await LoadCustomerInfosAsync();

                // For example, 40 of 50 units remaining gives "Employee E1 can access 40/50
                // units".
                if (_list.Count < totalProp)
                {
                    AlertService.Toast(string.Format(Translate("Employee {0} can access {1}/{2} units"), Ctx.UserInfo.EmplCode, _list.Count, totalProp));
                }

            }

            return _list;
        }



        /// <summary>
        /// Loads the units matching the shared filters plus the appointment-date criterion on the
        /// WAITAPTM columns. Every 100th record updates the progress text and pauses 100 ms. A
        /// duplicate property id keeps its first row.
        /// </summary>
        private async Task<Dictionary<string, UnitHandOver>> GetPROInfoListReadyForAppointmentAsync()
        {
            Dictionary<string, UnitHandOver> propDic = new Dictionary<string, UnitHandOver>();

            base.AI.Wait(ResStrConst.LoadingItem("Units"), "...");

            var p = GetParams().CloneDic(true);
            p.InsertUpdate("WAITAPTM\\PROPERTY_ID", "<>!");
            p.InsertUpdate("WAITAPTM\\APPOINTMENT_DATE", _dateCriteria);


            PROInfoList theList = await PROInfoList.GetInfoListAsync(p);

            int total = theList.Count();
            int idx = 0;
            foreach (PROInfo unitInfo in theList)
            {
                idx++;
                if (idx % 100 == 0)
                {
                    base.AI.Wait(ResStrConst.LoadingItem(unitInfo.PropertyId), $"Record {idx}/{total}");
                    await Task.Delay(100);
                }
                if (!propDic.ContainsKey(unitInfo.PropertyId))
                {
                    propDic.Add(unitInfo.PropertyId, UnitHandOver.GetUnitHandOverFor(unitInfo));
                }
            }

            return propDic;
        }
        /// <summary>
        /// Attaches to each unit its checklist with the greatest LineNo, excluding cancelled ones.
        /// Filter keys are prefixed with "PRO/" so they apply to the property side of the query.
        /// Groups for properties absent from propDic are ignored.
        /// </summary>
        private async Task LoadHandoversAsync(Dictionary<string, UnitHandOver> propDic)
        {
            Dictionary<string, string> p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> item in GetParams().CloneDic(true))
            {
                p.Add($"PRO/{item.Key}", item.Value);
            }
            p.InsertUpdate("WAITAPTM/PROPERTY_ID", "<>!");
            p.InsertUpdate("WAITAPTM/APPOINTMENT_DATE", _dateCriteria);
            p.Add("Status", "<>Cancel");

            base.AI.Wait(ResStrConst.LoadingItem("Handovers"), "...");
            
             var theList = await HOCHKInfoList.GetInfoListAsync(p);

            // Ordering LineNo descending puts the chosen checklist first in each group. With
            // string values, "9" ranks above "10".
            var res = from ho in theList.OrderBy(ho => ho.PropertyCode).ThenByDescending(ho => ho.LineNo) 
                      group ho by ho.PropertyCode into gr
                      select new { Key = gr.Key, HO = gr };

            foreach (var unitHOGroup in res)
            {
                UnitHandOver? unitHandOver;

                if (propDic.TryGetValue(unitHOGroup.Key, out unitHandOver))
                {
                    HOCHKInfo? ho = unitHOGroup.HO.FirstOrDefault();
                    if (ho != null)
                    {
                        unitHandOver._HOCHKInfo = ho;
                    }

                }
            }
           
        }
        /// <summary>
        /// Same grouping as LoadHandoversAsync for appointments: the one with the greatest LineNo
        /// per property, excluding cancelled ones, filtered on LOCATION_ID and AP_DATE, with "PRO\"
        /// on the shared filter keys.
        /// </summary>
        private async Task LoadAppoimentsAsync(Dictionary<string, UnitHandOver> propDic)
        {
            Dictionary<string, string> p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> item in GetParams().CloneDic(true))
            {
                p.Add($"PRO\\{item.Key}", item.Value);
            }
            p.InsertUpdate("LOCATION_ID", "<>!");
            p.InsertUpdate("AP_DATE", _dateCriteria);
            p.Add("Status", "<>Cancel");

            base.AI.Wait(ResStrConst.LoadingItem("Appointments"), "...");

       
            var theList = await APTMInfoList.GetInfoListAsync(p);
            var res = from ap in theList.OrderBy(ap => ap.PropertyId).ThenByDescending(ap => ap.LineNo) 
                      group ap by ap.PropertyId into gr
                      select new { Key = gr.Key, AP = gr };

            foreach (var unitAPGroup in res)
            {
                UnitHandOver? unitHandOver;

                if (propDic.TryGetValue(unitAPGroup.Key, out unitHandOver))
                {
                    APTMInfo? ap = unitAPGroup.AP.FirstOrDefault();
                    if (ap != null)
                    {
                        unitHandOver._APTMInfo = ap;
                    }
                    
                }
            }

            // Closes the loading indicator opened by the unit and checklist loads.
            this.AI.Done();

        }

        /// <summary>
        /// Fetches all distinct client codes of the list in one query, for example "&lt;&lt;C1|C2".
        /// Matches are case-insensitive and the first record wins for a duplicate code. Clients not
        /// found get an empty placeholder, so ClientName can be read on every row.
        /// </summary>
        private async Task LoadCustomerInfosAsync()
        {
            if (this._list != null && this._list.Count > 0)
            {
                this.AI.Wait(ResStrConst.LoadingItem("Customers"), "...");
                var customers = this._list.Where(itm => !string.IsNullOrWhiteSpace(itm.Client)).Select(itm => itm.Client).Distinct().ToArray();
                var custList = await CUSInfoList.GetInfoListAsync(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "CustomerCode", "<<" + String.Join("|", customers) } });
                var dictCui = new Dictionary<string, CUSInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (CUSInfo cui in custList)
                {
                    if (!dictCui.ContainsKey(cui.CustomerCode))
                    {
                        dictCui.Add(cui.CustomerCode, cui);
                    }
                }
                foreach (UnitHandOver itm in this._list)
                {
                    if (dictCui.ContainsKey(itm.Client))
                    {
                        itm._clientInfo = dictCui[itm.Client];
                    }
                    else
                    {
                        itm._clientInfo = CUSInfo.EmptyCUSInfo(itm.Client);
                    }
                }

            }
        }

        /// <summary>
        /// Replaces the selection with the given lines; an item that is not a UnitHandOver is added
        /// as null.
        /// </summary>
        public override void UpdateSelectedLines(System.Collections.IEnumerable pLines)
        {
            this._selected.Clear();
            foreach (var item in pLines)
            {
                this._selected.Add(item as UnitHandOver);
            }
        }
        private UnitHandOver? _current;
        /// <summary>
        /// Remembers the clicked row; the generate actions fall back to it when nothing is
        /// selected.
        /// </summary>
        public override void UserSelectItem(object? pLine)
        {
            this._current = pLine as UnitHandOver;
        }

        /// <summary>
        /// Opens the checklist in view mode only for rows with a real checklist. The [LineNo] token
        /// is passed in the URL unexpanded.
        /// </summary>
        public override string GetDoubleClickCommand()
        {
            if (this._current == null) return string.Empty;

            if (this._current.LineNo.ToInteger() > 0)
            {
                return $"{typeof(HandOverCheckList)}?LineNo=[LineNo]&$Action=View";

            }

            return string.Empty;

        }

        /// <summary>
        /// Dropping the cached list makes the next GetBOListAsync reload everything.
        /// </summary>
        public override void InvalidateCache()
        {
            _list = null;
        }
        /// <summary>
        /// Grid task that calls GenerateHandOver by name in edit mode and refreshes the UI when it
        /// becomes active.
        /// </summary>
        private UITasks GenerateHandOver_Imp()
        {
            UITasks t = new UITasks(this)
            {
                CaptionKey = "Generate HandOvers",
                IconName = "Tasks/NewTask"
            };

            t.AddCallMethod(frmCmdMode.EDIT, nameof(GenerateHandOver));
            t.RefreshUIWhenActive = true;

            return t;
        }

        /// <summary>
        /// Creates checklists for the selected rows, or for the current row when nothing is
        /// selected. It asks once for a scheduling date and skips rows that already have a
        /// checklist. One result opens with the "Create" action; several open together with
        /// "TransferIn". Skip messages are shown only when nothing was generated.
        /// </summary>
        private async Task GenerateHandOver()
        {

            // processing refers to the same list as _selected, so the final Clear empties both.
            List<UnitHandOver> processing = this._selected;

            if (this._selected.Count == 0 && this._current != null)
            {
                processing = new List<UnitHandOver>();
                processing.Add(this._current);
            }

            List<HOCHK> theHandOvers = new List<HOCHK>();

            string theDate = await ValueSelector.SelectAsync("Calendar", Translate("Select scheduling Date"), "T");

            // Cancelling the date prompt returns before anything is generated, and the selection
            // is not cleared.
            if (string.IsNullOrEmpty(theDate)) return;

            List<string> msg = new List<string>();
            foreach (UnitHandOver ho in processing)
            {
                if (ho.LineNo.ToInteger() == 0)
                {
                    HOCHK? hoCHK = await HOCHK.GenerateHOAsync(ho, theDate);
                    if (hoCHK != null)
                    {
                        theHandOvers.Add(hoCHK);
                    }
                }else
                {
                    msg.Add(string.Format(Translate("HandOver List#{0} already created for the property {1}"), ho.LineNo, ho.PropertyId));
                }    
            }
            
            if (theHandOvers.Count > 0)
            {
                CmdArg cmd = new CmdArg(typeof(HOCHK).ToString());

                if (theHandOvers.Count==1)
                {
                    cmd.Action = "Create";
                    cmd._bo = theHandOvers[0];
                }
                else
                {
                    cmd.Action = "TransferIn";
                    cmd._bo = theHandOvers;
                }
                await RunURLService.RunAsync(cmd);

                // Generated checklists change the grid, so the cache is dropped.
                _list = null;
            }
            else if (msg.Count > 0)
            {
                await ConfirmService.ConfirmAsync(String.Join(Environment.NewLine, msg));
            }

            _selected.Clear();
        }


        /// <summary>
        /// Grid task that calls GenerateAppointments by name in edit mode.
        /// </summary>
        private UITasks GenerateAppointment_Imp()
        {
            UITasks t = new UITasks(this)
            {
                CaptionKey = "Generate Appointments",
                IconName = "Scheduling/Time"
            };

            t.AddCallMethod(frmCmdMode.EDIT, nameof(GenerateAppointments));
            t.RefreshUIWhenActive = true;

            return t;
        }

        /// <summary>
        /// Creates appointments for rows that have a checklist and either no appointment or one
        /// whose status is "Cancel" or "Updating". A person is requested only when some row has
        /// none, and results open as one "Create" or a "TransferIn" batch. Rows without a
        /// checklist, or with an active appointment, produce messages instead.
        /// </summary>
        private async Task GenerateAppointments()
        {

            List<UnitHandOver> processing = this._selected;

            if (this._selected.Count == 0 && this._current != null)
            {
                processing = new List<UnitHandOver>();
                processing.Add(this._current);
            }

            List<HOCHKInfo> theHandOvers = new List<HOCHKInfo>();

            bool needPersonInCharge = processing.Where(info => string.IsNullOrEmpty(info.PersonInCharge)).Count() > 0;

            string thePersonInCharge = string.Empty;

            if (needPersonInCharge)
            {
                thePersonInCharge = await ValueSelector.SelectAsync($"{typeof(HandOverPerson)}", Translate("Select HandOver Person"), "");
            }
            
            List<string> msg = new List<string>();

            foreach (UnitHandOver a in processing)
            {
                if (a.LineNo.ToInteger() > 0)
                {
                    if (a.AppointmentNo.ToInteger() == 0)
                    {
                        // _HOCHKInfo is the real checklist here, because LineNo is positive.
                        theHandOvers.Add(a._HOCHKInfo);
                    }
                    else if (a.AppointmentInfo.Status == "Cancel" || a.AppointmentInfo.Status == "Updating" )
                    {
                        theHandOvers.Add(a._HOCHKInfo);
                    }
                    else
                    {
                        msg.Add(string.Format(Translate("HandOver {0} already have an appointment# {1}"), a.HandOverNo, a.AppointmentNo));
                    }
                }
                else { msg.Add($"HandOver List is not created for property {a.PropertyId} yet"); }
            }

            if (theHandOvers.Count > 0)
            {
                List<APTMInfo>? theResult = await GenerateAppointment.CreateAppointmentsAsync(theHandOvers, thePersonInCharge);

                if (theResult != null && theResult.Count() > 0)
                {
                    List<APTM> theEditables = new List<APTM>();

                    foreach (APTMInfo result in theResult)
                    {
                        theEditables.Add(await result.CreateAPTMAsync());
                    }

                    CmdArg cmd = new CmdArg(typeof(APTM).ToString());

                    if (theEditables.Count == 1)
                    {
                        cmd.Action = "Create";
                        cmd._bo = theEditables[0];
                    }
                    else
                    {
                        cmd.Action = "TransferIn";
                        cmd._bo = theEditables;
                    }

                    await RunURLService.RunAsync(cmd);

                    _list = null;
                }
                else if (msg.Count > 0)
                {
                    await ConfirmService.ConfirmAsync(String.Join(Environment.NewLine, msg));
                }

            }
            else
            {
                await ConfirmService.ConfirmAsync(String.Join(Environment.NewLine, msg));
            }

            _selected.Clear();
        }




        /// <summary>
        /// Builds fresh task objects on each call; the keys are case-insensitive.
        /// </summary>
        public override Dictionary<string, UITasks?> GetScriptDictionary()
        {
            return new Dictionary<string, UITasks?>(StringComparer.OrdinalIgnoreCase)
            {
                { "GenerateAppointments", GenerateAppointment_Imp() },
                { "GenerateHandOvers", GenerateHandOver_Imp() }
            };
        }

        /// <summary>
        /// Only LineNo gets a custom caption; every other key returns empty.
        /// </summary>
        public string GetCaption(string key)
        {
            switch (key)
            {
                case "LineNo":
                    return Translate("Hand-Over Id");

                default:
                    return string.Empty;
            }
        }

        public string GetToolTips(string key)
        {
            return string.Empty;
        }

        /// <summary>
        /// Matches both column names and the group names used in CellInfo, so whole groups can be
        /// highlighted.
        /// </summary>
        public bool HighLight(string key)
        {
            switch (key)
            {
                case "AppointmentDate":
                case "From":
                case "To":
                case nameof(UnitHandOver.HandOverNo):
                case nameof(UnitHandOver.PersonInCharge):
                case nameof(UnitHandOver.PropertyId):
                case "Units":
                case "Date":
                case "HandOver":
                case "People":
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Runs every configured log script whose ExecuteOn equals the event and that has a command
        /// URL. Each script's URL is filled from the handover object's properties converted to a
        /// dictionary.
        /// </summary>
        public static async Task ExecuteLoggingAsync(string LogEvent, object pHandOver)
        {
            var cmds = Settings.GetSettings().LogScripts;
            foreach (Settings.LogScript logscript in cmds)
            {
                if (logscript.ExecuteOn == LogEvent && !string.IsNullOrEmpty(logscript.CommandUrl))
                {
                    var dic = JALRATO.Helper.Transform.Convert.Obj2Dictionary(pHandOver);

                    await RunURLService.RunAsync(new CmdArg(logscript.CommandUrl.DecorateWithDictionary(dic)));
                }
            }
        }
    }

}
