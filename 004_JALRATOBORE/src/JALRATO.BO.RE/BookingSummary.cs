/*
 * Builds a per-day summary of handover booking capacity over a date range. GetBOListAsync passes
 * the range to GetSlotsAsync, which creates planning slots for each date with GetPlanningSlotAt,
 * loads appointments with GetAppointmentsAsync and records their line numbers on the slots whose
 * date and time window contain them. The slots are then grouped by handover date into BSData rows,
 * which derive planned, booked and remaining counts and hours. The rows are cached in _list until
 * InvalidateCache runs, which the period navigation methods do after moving the range.
 * SetParameters has to run before the first load for its filters to take effect, and
 * UserSelectItem supplies the row that GetDoubleClickCommand uses.
 */
using Csla;
using Csla.Serialization;
using JALRATO.CORE.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Interfaces;
using JALRATO.Interfaces;
using JALRATO.QD;
using JALRATO.SmartData;
using JALRATO.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.CORE;
using JALRATO.CORE.Annotation;

namespace JALRATO.BO.RE
{
    [LanletecCommand(Desc = "Handover Booking Summary")]
    public class BookingSummary : BaseQueryBO
    {
        /// <summary>
        /// Row chosen through UserSelectItem; while it is null, GetDoubleClickCommand returns an
        /// empty string.
        /// </summary>
        BSData _current;

        /// <summary>
        /// Empty means no ASSISTANT filter is sent with the appointment query; SetParameters sets
        /// it from the Phase parameter.
        /// </summary>
        string Phase = "";
        /// <summary>
        /// Range bounds, replaced by the FromDate/ToDate parameters or by SelectPeriod,
        /// PreviousPeriod and NextPeriod.
        /// </summary>
        SmartDate _fromDate = new SmartDate("1");
        SmartDate _toDate = new SmartDate("LM");
        /// <summary>
        /// Empty means every non-suspended handover person is included, both for slot generation
        /// and for the appointment query.
        /// </summary>
        string HandoverPersonCriteria = "";
        /// <summary>
        /// Cached rows; null forces GetBOListAsync to rebuild them.
        /// </summary>
        List<BSData> _list;

        public override Type ChildrenType => typeof(BSData);

        [Serializable]
        public class BSData : IInfo
        {
            string IInfo.Code => AppointmentDate;
            string IInfo.Description => string.Format("Slots:{0}. Booked:{1}({2} h). Remains {3} slots ({4}) h ",
                PlanningSlots, Appointments, BookedTime, RemainingSlots, RemainingTime);
            string IInfo.Lookup => Day ?? "";
            string IInfo.Status => IsOpenForBooking ? "Open" : "Closed";

            public SmartDate _appointmentDate = new SmartDate();
            public List<TimeSlot> _planningSlots = new List<TimeSlot>();

            string _bookedTime;
            string _remainingTime;


            public BSData(string pDate, IEnumerable<TimeSlot> pSlots)
            {
                _appointmentDate.Text = pDate;
                _planningSlots.AddRange(pSlots);
            }

            public string Day => string.Format("{0:ddd}", _appointmentDate.Date);
            public bool IsWeekend => Calendar.IsWeekend(_appointmentDate.Date);
            public string AppointmentDate => _appointmentDate.DateViewFormat();
            /// <summary>
            /// Total capacity, e.g. slots with Planning 2 and 1 give 3.
            /// </summary>
            public int PlanningSlots => _planningSlots == null ? 0 : _planningSlots.Sum(x => x.Planning);
            public int Appointments => _planningSlots == null ? 0 : _planningSlots.Sum(x => x.Appointments);
            public string BookedTime
            {
                get
                {
                    if (_planningSlots == null) return "";
                    // Computed once and cached as text, so appointments added to the slots
                    // afterwards are not reflected. Example: a 1.5 h slot with 2 appointments adds
                    // 3 h, giving "3"; a total of zero is shown as an empty string.
                    if (_bookedTime == null)
                    {
                        TimeSpan ts=new TimeSpan();
                        foreach (var slt in _planningSlots)
                        {
                            for (int i = 0; i < slt.Appointments; i++)
                            {
                                ts=ts.Add(slt.GetDuration());
                            }
                        }
                        _bookedTime = ts.TotalHours.ToString();
                    }
                    return _bookedTime == "0" ? "" : _bookedTime;
                }
            }
            /// <summary>
            /// Can be negative when a slot holds more appointments than its planned capacity.
            /// </summary>
            public int RemainingSlots => _planningSlots == null ? 0 : PlanningSlots - Appointments;
            public string RemainingTime
            {
                get
                {
                    if (_planningSlots == null) return "";
                    if (_remainingTime == null)
                    {
                        TimeSpan ts = new TimeSpan();
                        foreach (var slt in _planningSlots)
                        {
                            // Adds one slot duration per free place; when appointments reach or
                            // exceed planning the loop does not run, so no negative time is added.
                            for (int i = 0; i < slt.Planning - slt.Appointments; i++)
                            {
                                ts = ts.Add(slt.GetDuration());
                            }
                        }
                        _remainingTime = ts.TotalHours.ToString();
                    }
                    return _remainingTime=="0" ? "" : _remainingTime;
                }
            }
            /// <summary>
            /// All time during the future or today and there remains some planning slots
            /// </summary>
            [CellInfo(Tips = "The date is not in the past and remaining slots > 0")]
            public bool IsOpenForBooking
            {
                get
                {
                    if (_planningSlots == null) return false;
                    if (_appointmentDate.Date < DateTime.Today) return false;
                    if (_appointmentDate.Date > DateTime.Today) return RemainingSlots > 0;
                    // For today, the date is open only if at least one slot starts no earlier than
                    // now and still has free capacity.
                    return _planningSlots.Sum(x => x._timeFrom.CompareTo(DateTime.Now) < 0 || x.Appointments >= x.Planning ? 0 : 1)>0;
                }
            }

            /// <summary>
            /// Show available time slot that should be after time now
            /// </summary>
            public Dictionary<string, string> GetAvailableTimeSlots()
            {
                var RetDic = new Dictionary<string, string>();
                if (_planningSlots != null)
                {
                    List<TimeSlot> lst = null;
                    if (_appointmentDate.Date < DateTime.Today) { }
                    else if (_appointmentDate.Date > DateTime.Today)
                        lst = _planningSlots.Where(tsl => tsl.Appointments < tsl.Planning).ToList();
                    else
                       lst = _planningSlots.Where(tsl => tsl.Appointments < tsl.Planning && tsl._timeFrom >= new SmartTime(DateTime.Now)).ToList();

                    // Free places are summed over slots sharing the same window text, e.g.
                    // Planning 3 with 1 appointment gives "2 slots available.".
                    foreach (var g in (lst ?? new List<TimeSlot>()).GroupBy(itm => itm.TimeFromTo))
                    {
                        if (!RetDic.ContainsKey(g.Key))
                        {
                            var remg = g.Sum(x => x.Planning - x.Appointments);
                            string s = remg > 1 ? "s" : "";
                            RetDic.Add(g.Key, string.Format("{0} slot{1} available. on {2}", remg, s, _appointmentDate));
                        }
                    }
                }
                return RetDic;
            }

            /// <summary>
            /// Matches by window text alone, ignoring remaining capacity and whether the date is
            /// past.
            /// </summary>
            public TimeSlot GetFirstAvailableTimeSlots(string FromTo)
            {
                if (_planningSlots != null)
                    return _planningSlots.FirstOrDefault(x => x.TimeFromTo == FromTo);
                return null;
            }
        }

        [Serializable]
        public class TimeSlot
        {
            internal SmartDate _handoverDate = new SmartDate();
            internal SmartTime _timeFrom;
            internal SmartTime _timeTo;
            /// <summary>
            /// Starts at 1 for the first person offering this window; GetPlanningSlotAt adds 1 for
            /// each further person with the same window.
            /// </summary>
            internal int _planning = 1;

            int _appointmentNo;
            /// <summary>
            /// Distinct appointment numbers; Appointments is their count.
            /// </summary>
            List<int> _appointmentNos = new List<int>();

            public string HandoverDate => _handoverDate.DateViewFormat();
            public string TimeFrom => _timeFrom.Text;
            public string TimeTo => _timeTo.Text;
            public string TimeFromTo => TimeFrom + "-" + TimeTo;

            public int Planning => _planning;
            public int Appointments => _appointmentNos.Count;
            /// <summary>
            /// could continuous no e.g [1|2]
            /// </summary>
            public string AppointmentNo
            {
                get
                {
                    // Several numbers are joined with "|", e.g. "5|7"; a single zero number shows
                    // as empty.
                    if (_appointmentNos.Count > 1) return string.Join<int>("|", _appointmentNos);
                    return _appointmentNo == 0 ? "" : _appointmentNo.ToString();
                }
                set
                {
                    // The integer value is recorded only when it differs from the last one
                    // assigned and is not already held, so assigning 5, 7, 5 leaves [5, 7] and
                    // Appointments 2.
                    if (_appointmentNo != value.Nz("").ToInteger())
                    {
                        _appointmentNo = value.Nz("").ToInteger();
                        if (!_appointmentNos.Contains(_appointmentNo)) _appointmentNos.Add(_appointmentNo);
                    }
                }
            }

            public override string ToString()
            {
                return string.Format("{0}:{1} ", _handoverDate.DBValue, _timeFrom.DBValue);
            }

            internal bool ContainDateTime(string pCombinedCode)
            {
                // The code is split on ':' into a date part and a time part; it matches when the
                // date equals this slot's date and the time is at or after the start and before
                // the end, so a time equal to the end does not match.
                var s1 = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]+").Value;
                var s2 = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]+").NextMatch().Value;
                return _handoverDate.Equals(s1) && s2.ToInteger() >= _timeFrom.DBValue && s2.ToInteger() < _timeTo.DBValue;
            }

            internal TimeSpan GetDuration()
            {
                // Used by BookedTime and RemainingTime as the length of one booking.
                return _timeTo.Date - _timeFrom.Date;
            }
        }

        protected override string APICommand => "pbs_bo_re_bookingsummary";
        public override string GetTitle()
        {
            return "Handover Booking Summary".Translate();
        }
        public override Csla.Core.IObservableBindingList ItemsSource
        {
            get
            {
                if (_itemSource == null)
                {
                    _itemSource = new Csla.Core.ObservableBindingList<BSData>();
                }
                return _itemSource;
            }
        }
        public override void SetParameters(Dictionary<string, string> pDic)
        {
            // Phase 2 excludes INTERNAL and Phase 1 selects it; any other value leaves the
            // previous Phase unchanged.
            if (pDic.GetValueByKey("Phase", "").ToInteger() == 2)
                Phase = "<>INTERNAL";
            else if (pDic.GetValueByKey("Phase", "").ToInteger() == 1)
                Phase = "INTERNAL";

            // Missing keys keep the current values; the cache is not cleared here.
            _fromDate.Text = pDic.GetValueByKey("FromDate", _fromDate.DBValue.ToString());
            _toDate.Text = pDic.GetValueByKey("ToDate", _toDate.DBValue.ToString());
            HandoverPersonCriteria = pDic.GetValueByKey("HandoverEmployee", HandoverPersonCriteria);
        }

        public override string GetDoubleClickCommand()
        {
            if (_current != null)
            {
                // Opens HandoverTimeSlots for the selected date, passing along the same person
                // criteria.
                return $"{typeof(HandoverTimeSlots)}?{"HandoverDate"}={_current._appointmentDate.DBValue}&{"HandoverEmployee"}={HandoverPersonCriteria}";
            }
            return string.Empty;
        }

        public override void	UserSelectItem(object pLine)
        {
            _current = (BSData)pLine;
        }

        public override void InvalidateCache()
        {
            // Clearing the person list cache as well makes the next load re-read handover persons
            // and their suspension state.
            _list = null;
            HandOverPersonInfoList.InvalidateCache();
        }

        public override async Task<IList> GetBOListAsync()
        {
            if (_list == null)
            {
                _list = new List<BSData>();
                // The same range criteria drive both slot generation and the appointment query.
                var sCritieria = $"<<{_fromDate.DBValue}..{_toDate.DBValue}";
                var handOverDates = await GetSlotsAsync(sCritieria, HandoverPersonCriteria, Phase);
                // One BSData per distinct handover date among the generated slots.
                foreach (var g in handOverDates.GroupBy(itm => itm._handoverDate))
                {
                    var l = new BSData(g.Key.DBValue.ToString(), g);
                    _list.Add(l);
                }
            }
            return _list;
        }

        async Task<List<TimeSlot>> GetSlotsAsync(string dateCriteria, string pHandoverPersonCriteria, string pPhase = "")
        {
            var ret = new List<TimeSlot>();

            AI.Wait(ResStrConst.GenerateItem("Time Table"), "...");
            foreach (int itm in SmartDate.BuildDates(dateCriteria))
            {
                ret.AddRange(GetPlanningSlotAt(itm, pHandoverPersonCriteria));
            }

            AI.Wait(ResStrConst.ReadItem("Appointments"), "...");
            var dr = await GetAppointmentsAsync(dateCriteria, pHandoverPersonCriteria, pPhase);

            // Appointments are grouped by time slot code, and each group's line numbers are
            // recorded on every planning slot whose date and window contain that code.
            foreach (var pln_GP in dr.OrderBy(ap => ap.EmplCode).ThenByDescending(ap => ap.LineNo).
                        GroupBy(ap => ap.GetTimeSlotCode()))
            {
                foreach (var pln in ret)
                {
                    if (pln.ContainDateTime(pln_GP.Key))
                    {
                        foreach (var app in pln_GP)
                        {
                            pln.AppointmentNo = app.LineNo;
                        }
                    }
                }
            }
            AI.Done();
            return ret;
        }

        static Task<APTMInfoList> GetAppointmentsAsync(string dateCriteria, string pHandoverPersonCriteria, string pPhase ="")
        {
            // Fixed location and status filters are always sent; ASSISTANT is added only when a
            // phase was set.
            var DicCrit = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            DicCrit.Add("LOCATION_ID", "<>!");
            DicCrit.Add("STATUS", "<>Cancel");
            if (!string.IsNullOrEmpty(pPhase))
                DicCrit.Add("ASSISTANT", pPhase);
            if (string.IsNullOrEmpty(pHandoverPersonCriteria))
            {
                // Without explicit criteria, the codes of all non-suspended handover persons are
                // converted into a single criteria string.
                pHandoverPersonCriteria = HandOverPersonInfoList.GetInfoList().Where(info => string.IsNullOrEmpty(info.Suspend)).Select(info => info.EmplCode).ToList().ConvertToParameter("<<!|");
            }
            DicCrit.Add("RESOURCE_ID", pHandoverPersonCriteria);
            DicCrit.Add("AP_DATE", dateCriteria);
            if (Ctx.AppConfig.DebugMode)
            {
                // Asks the query layer to show its scripts when the application runs in debug
                // mode.
                DicCrit.Add("$showscripts", "Y");
            }
            return APTMInfoList.GetInfoListAsync(DicCrit);
        }

        /// <summary>
        /// itm is one date produced by SmartDate.BuildDates. Windows from all matching,
        /// non-suspended persons that share a PlanningDateTime key are merged, so three persons
        /// offering the same window give one TimeSlot with Planning 3.
        /// </summary>
        static List<TimeSlot> GetPlanningSlotAt(int itm, string pHandoverPersonCriteria)
        {
            var RetDic = new Dictionary<string, TimeSlot>();
            var sd = new SmartDate(itm.ToString());

            foreach (HandOverPersonInfo hps in HandOverPersonInfoList.GetInfoList())
            {
                if (string.IsNullOrEmpty(pHandoverPersonCriteria) || hps.EmplCode.FallsIn(pHandoverPersonCriteria, true))
                {
                    if (string.IsNullOrEmpty(hps.Suspend)) 
                    {
                        foreach (var itmp in HandoverTimeSlots.PersonTimeSlot.GetTimeSlotsFor(hps, sd))
                        {
                            if (RetDic.ContainsKey(itmp.PlanningDateTime()))
                                RetDic[itmp.PlanningDateTime()]._planning += 1;
                            else
                            {
                                var ts = new TimeSlot();
                                ts._handoverDate.Text = itmp._handoverDate.DBValue.ToString();
                                ts._timeFrom.Text = itmp._timeFrom.DBValue.ToString();
                                ts._timeTo.Text = itmp._timeTo.DBValue.ToString();
                                RetDic.Add(itmp.PlanningDateTime(), ts);
                            }
                        }
                    }
                }
            }
            return RetDic.Values.ToList();
        }

        async Task SelectPeriod()
        {
            // An empty selection changes nothing; the range is reset and the cache cleared only
            // when the chosen period starts on a different date.
            var dt = await Services.UI.ValueSelector.SelectAsync("Period", ResStrConst.SelectItemText("Period"));
            if (!string.IsNullOrEmpty(dt))
            {
                if (!_fromDate.Date.Equals(new SmartPeriod(dt).ToPeriodStartDate()))
                {
                    var per = new SmartPeriod(dt).ToPeriodStartDate();
                    var per1 = new SmartPeriod(dt).PeriodEndDate();
                    _fromDate.Date = per;
                    _toDate.Date = per1;
                    InvalidateCache();
                }
            }
            return;
        }
        void PreviousPeriod()
        {
            // Steps one month back from the current start and snaps the range to the start and end
            // of the period containing that date.
            var per = new SmartPeriod(_fromDate.Date.AddMonths(-1).ToSunPeriod());
            _fromDate.Date = per.ToPeriodStartDate();
            _toDate.Date = per.PeriodEndDate();
            InvalidateCache();
            return;

        }

        void NextPeriod()
        {
            // Same as PreviousPeriod but one month forward.
            var per = new SmartPeriod(_fromDate.Date.AddMonths(1).ToSunPeriod());
            _fromDate.Date = per.ToPeriodStartDate();
            _toDate.Date = per.PeriodEndDate();
            InvalidateCache();
        }


        public override Dictionary<string, UITasks> GetScriptDictionary()
        {
            // Script names are matched case-insensitively.
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase)
            {
                { "Next", NextPeriod_Imp() },
                { "Select", SelectPeriod_Imp() },
                { "Previous", PreviousPeriod_Imp() }
            };
        }
    }
}
