/*
 * Lists the appointment time slots of handover staff for a date criterion and marks which slots
 * are taken by appointments. GetBOListAsync fills a cached list through GetSlotsAsync.
 * GetSlotsAsync first builds empty slots from each eligible person's planning timetable for every
 * date the criterion yields. It then loads appointments and writes their numbers onto the slots
 * whose employee, date and time range match each appointment's combined code, and appointments
 * with no employee become extra slots of their own. The date and person criterion are shared
 * state: the day navigation methods call InvalidateCache so the next load rebuilds, while
 * SetParameters leaves the cache alone. The line the user selects drives the drill-down commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JALRATO.BO.RE
{
    using Csla;

    using JALRATO.BO.CRM;
    using JALRATO.CORE.Annotation;
    using static JALRATO.Ctx;
    using JALRATO.Database;
    using JALRATO.CORE;
    using JALRATO.Helper;
    using JALRATO.Helper.Extension;
    using JALRATO.Interfaces;
    using JALRATO.Save;
    using JALRATO.Services.UI;
    using JALRATO.SmartData;
    using JALRATO.UI;

    [LanletecCommand(Desc = "Handover Timeslots (RE)")]
    public class HandoverTimeSlots : BaseQueryBO, ISupportDrillDown
    {
        /// <summary>
        /// Empty means no person filter: GetPlanningSlotAt keeps every person, and
        /// GetAppointmentsAsync substitutes the codes of all non-suspended persons.
        /// </summary>
        private string HandoverPersonCriteria = "";
        /// <summary>
        /// Shared by the title, the slot load and the previous, next and select date steps.
        /// </summary>
        private SmartDate _date = new SmartDate("T");

        public override Type ChildrenType => typeof(PersonTimeSlot);

        protected override string APICommand
        {
            get
            {
                return "pbs_bo_re_handovertimeslots";
            }
        }

        public override string GetTitle()
        {
            return string.Format(Voca.Translate("Handover TimeSlots: {0}"), _date.Text);
        }

        public override Csla.Core.IObservableBindingList ItemsSource
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_itemSource == null)
                    _itemSource = new Csla.Core.ObservableBindingList<PersonTimeSlot>();
                return _itemSource;
            }
        }

        public override void SetParameters(Dictionary<string, string> pDic)
        {
            // The current criterion and date are passed as the fallbacks, so missing keys keep
            // them; the cached list is not dropped here.
            HandoverPersonCriteria = pDic.GetValueByKey("HandoverEmployee", HandoverPersonCriteria);
            _date.Text = pDic.GetValueByKey("HandoverDate", _date.DBValue.ToString());
        }

        private PersonTimeSlot _current;
        public override void UserSelectItem(object pLine)
        {
            // Kept only for GetDrillDownCommands; passing a line of another type throws on the
            // cast.
            this._current = (PersonTimeSlot)pLine;
        }

        private List<PersonTimeSlot> _list;

        public override void InvalidateCache()
        {
            // The shared handover person cache is dropped together with the slot list.
            _list = null;
            HandOverPersonInfoList.InvalidateCache();
        }

        public async override Task<IList> GetBOListAsync()
        {
            // Built once per cache lifetime, using the date's DBValue as text as the date
            // criterion.
            if (_list == null)
            {
                _list = await GetSlotsAsync(_date.DBValue.ToString(), HandoverPersonCriteria);
            }

            return _list;
        }

        private async Task<List<PersonTimeSlot>> GetSlotsAsync(string dateCriteria, string pHandoverPersonCriteria, string pPhase = "")
        {
            List<PersonTimeSlot> ret = new List<PersonTimeSlot>();

            // Step one: one empty slot per planning time slot of each eligible person, for each
            // date that BuildDates yields from the criterion.
            AI.Wait(ResStrConst.GenerateItem("Time Table"), "...");
            foreach (int itm in SmartDate.BuildDates(dateCriteria))
            {
                ret.AddRange(GetPlanningSlotAt(itm, pHandoverPersonCriteria));
            }

            AI.Wait(ResStrConst.ReadItem("Appointments"), "...");
            APTMInfoList s = await GetAppointmentsAsync(dateCriteria, pHandoverPersonCriteria, pPhase);

            // ASSIGNED
            foreach (var gr in from ap in s orderby ap.EmplCode, ap.LineNo descending group ap by ap.GetResourceTimeSlotCode())
            {
                // Each group holds the appointments that share one combined code, read by
                // ContainDateTime as employee:date:time, and every slot containing that code is
                // marked. A slot can be hit by several groups: AppointmentNo then accumulates each
                // distinct number, while _aptmInfo and HandoverNo keep the last group's values.
                foreach (var dr in ret)
                {
                    if (dr.ContainDateTime(gr.Key))
                    {
                        // Ordering by employee and then by line number descending happens before
                        // grouping, and grouping keeps that order. For the same employee this is
                        // therefore the appointment with the highest line, e.g. 42 rather than 17.
                        var ai = gr.FirstOrDefault();
                        if (ai != null)
                        {
                            dr.AppointmentNo = ai.LineNo.ToString();
                            dr._aptmInfo = ai;
                            dr.HandoverNo = ai.HandOverId.ToInteger(); ;
                        }
                    }
                }
            }

            // NON-ASSSIGNED
            var missinggr = from ap in s where string.IsNullOrEmpty(ap.EmplCode) orderby ap.LineNo descending group ap by ap.GetResourceTimeSlotCode();
            // Appointments without an employee get one new slot per combined code, built by
            // NewTimeSlot from the code itself rather than from a timetable.
            if (missinggr.Count() > 0)
            {
                foreach (var gr in missinggr)
                {
                    PersonTimeSlot pers = PersonTimeSlot.NewTimeSlot(gr.Key);
                    // The group is ordered by line number descending, so _aptmInfo and HandoverNo
                    // end up holding the lowest line number. AppointmentNo collects every distinct
                    // number, e.g. 30 then 12 gives "30|12".
                    foreach (var itm in gr)
                    {
                        pers.AppointmentNo = itm.LineNo;
                        pers._aptmInfo = itm;
                        pers.HandoverNo = itm.HandOverId.ToInteger(); ;
                    }
                    ret.Add(pers);
                }
            }

            // Closes the wait indicator opened by the AI.Wait calls above, after both passes.
            AI.Done();
            return ret;

        }

        private static List<PersonTimeSlot> GetPlanningSlotAt(int itm, string pHandoverPersonCriteria)
        {
            List<PersonTimeSlot> ret = new List<PersonTimeSlot>();
            SmartDate dt = new SmartDate(itm.ToString());
            foreach (HandOverPersonInfo ph in HandOverPersonInfoList.GetInfoList())
            {
                // A person is kept when there is no criterion, when the person has no employee
                // code, or when the code falls in the criterion.
                if (string.IsNullOrEmpty(pHandoverPersonCriteria) || string.IsNullOrEmpty(ph.EmplCode) ||
                    ph.EmplCode.FallsIn(pHandoverPersonCriteria, true))
                {
                    // Suspended persons (non-empty Suspend) get no slots even when they match the
                    // criterion.
                    if (string.IsNullOrEmpty(ph.Suspend))
                    {
                        ret.AddRange(PersonTimeSlot.GetTimeSlotsFor(ph, dt));
                    }
                }
            }
            return ret;
        }

        private static Task<APTMInfoList> GetAppointmentsAsync(string dateCriteria, string pHandoverPersonCriteria, string pPhase = "")
        {
            WaitingService.Wait(ResStrConst.LoadingItem("Appointments"));

            // Keys match case-insensitively. The LOCATION_ID and STATUS entries are always sent,
            // and ASSISTANT only when a phase is given.
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dic.Add("LOCATION_ID", "<>!");
            dic.Add("STATUS", "<>Cancel");
            if (!string.IsNullOrEmpty(pPhase))
            {
                dic.Add("ASSISTANT", pPhase);
            }

            if (string.IsNullOrEmpty(pHandoverPersonCriteria))
            {
                // With no criterion, the resource filter becomes the codes of the same
                // non-suspended persons whose timetables supply the slots.
                pHandoverPersonCriteria = (from info in HandOverPersonInfoList.GetInfoList()
                                           where string.IsNullOrEmpty(info.Suspend)
                                           select info.EmplCode).ToList().ConvertToParameter();
            }
            dic.Add("RESOURCE_ID", pHandoverPersonCriteria);
            dic.Add("AP_DATE", dateCriteria);
            // Adds the $showscripts flag only in debug mode.
            if (AppConfig.DebugMode)
            {
                dic.Add("$showscripts", "Y");
            }

            return APTMInfoList.GetInfoListAsync(dic);
        }

        private async Task SelectDate()
        {
            string sDate = await ValueSelector.SelectAsync("Calendar", ResStrConst.SelectItemText("Date"));
            // An empty selection, or picking the date already shown, leaves the date and the cache
            // unchanged.
            if (!string.IsNullOrEmpty(sDate) && !_date.Equals(sDate))
            {
                _date.Text = sDate;
                InvalidateCache();
            }
        }

        private void PreviousDate()
        {
            // Moves one day back and drops the cache so the next load uses the new date.
            _date.Date = _date.Date.AddDays(-1);
            InvalidateCache();
        }

        private void NextDate()
        {
            _date.Date = _date.Date.AddDays(1);
            InvalidateCache();
        }

        public override Dictionary<string, UITasks> GetScriptDictionary()
        {
            NextPeriod_Imp();
            // Script names are looked up case-insensitively.
            return new Dictionary<string, UITasks>(StringComparer.OrdinalIgnoreCase) {
                { "Next",       NextDate_Imp() },
                { "Select",     SelectDate_Imp() },
                { "Previous",   PreviousDate_Imp() },
            };
        }

        /// <summary>
        /// One row: an employee's slot on a date with a from and a to time. GetSlotsAsync writes
        /// the appointment and handover numbers onto it.
        /// </summary>
        [Serializable()]
        public class PersonTimeSlot : IInfo
        {
            internal SmartDate _handoverDate = new SmartDate();
            internal SmartTime _timeFrom, _timeTo;
            /// <summary>
            /// _appointmentNo is the number set last, and _appointmentNos holds every distinct
            /// number set so far.
            /// </summary>
            private int _appointmentNo;

            internal APTMInfo _aptmInfo = null;

            string IInfo.Code => HandoverEmployee;

            string IInfo.Description => HandOverPersonInfoList.GetDescription(HandoverEmployee);

            string IInfo.Lookup => TimeFrom + "->" + TimeTo + " " + AppointmentNo;

            string IInfo.Status
            {
                get
                {
                    // Booked as soon as AppointmentNo converts to a non-zero number.
                    if (this.AppointmentNo.ToInteger() != 0) { return "Booked"; }
                    return "Free";
                }
            }

            [CellInfo("pbs.BO.RE.HandOverPerson", CellDataType.None, "", CtrlType.None, Tips = "Employee Code of the handover person")]
            public string HandoverEmployee { get; set; }

            public string HandoverDate => _handoverDate.DateViewFormat();

            public string TimeFrom => _timeFrom.Text;

            public string TimeTo => _timeTo.Text;

            private List<int> _appointmentNos = new List<int>();
            public int Appointments => _appointmentNos.Count;

            public string AppointmentNo
            {
                set
                {
                    // Null becomes empty text before conversion. A value equal to the current
                    // number changes nothing; any other value becomes current and is added once to
                    // the list. For example, 12, 15, 12 leaves the list as 12 and 15 with 12
                    // current.
                    if (_appointmentNo != value.Nz("").ToInteger())
                    {
                        _appointmentNo = value.Nz("").ToInteger();
                        if (!_appointmentNos.Contains(_appointmentNo)) { _appointmentNos.Add(_appointmentNo); }
                    }
                }

                get
                {
                    // Several distinct numbers are joined with |, a single number prints alone,
                    // and 0 prints as empty text.
                    if (_appointmentNos.Count > 1) { return string.Join("|", _appointmentNos); }
                    if (this._appointmentNo == 0) { return ""; }
                    return this._appointmentNo.ToString();
                }
            }

            public APTMInfo GetAPTMInfo()
            {
                if (_aptmInfo == null || _aptmInfo.LineNo.ToInteger() == 0)
                {
                    _aptmInfo = APTMInfoList.GetAPTMInfo(this.AppointmentNo.ToString());
                }

                return _aptmInfo;
            }

            public int HandoverNo { get; set; }
            public string AppointmentStatus => GetAPTMInfo().Status;
            /// <summary>
            /// Slots built by NewTimeSlot from a code with no employee part count as unassigned.
            /// </summary>
            public bool IsAssigned => !string.IsNullOrEmpty(HandoverEmployee);

            internal static IEnumerable<PersonTimeSlot> GetTimeSlotsFor(HandOverPersonInfo pPerson, SmartDate atDate)
            {
                List<PersonTimeSlot> ret = new List<PersonTimeSlot>();
                // Slots come from the employee's timetable for that date. Each planning slot gives
                // one PersonTimeSlot, with the date stored as its integer DBValue text.
                TimeTable tm = TIMETBLInfoList.GetTimeTable(pPerson.EmplCode, atDate.DBValue.ToString());
                IEnumerable<JALRATO.BO.CRM.TimeTable.TimeSlot> dt = tm.GetPlanningTimeSlots();
                foreach (JALRATO.BO.CRM.TimeTable.TimeSlot sl in dt)
                {
                    PersonTimeSlot pst = new PersonTimeSlot();
                    pst.HandoverEmployee = pPerson.EmplCode;
                    pst._handoverDate.Text = atDate.DBValueInt.ToString();

                    pst._timeFrom.Text = sl.From;
                    pst._timeTo.Text = sl.To;

                    ret.Add(pst);
                }

                return ret;
            }

            public override string ToString()
            {
                return string.Format("{0}:{1}:{2} ", HandoverEmployee, this._handoverDate.DBValue, this._timeFrom.DBValue);
            }

            internal string PlanningDateTime()
            {
                return string.Format("{0}:{1} ", this._handoverDate.DBValue, this._timeFrom.DBValue);
            }

            internal TimeSpan GetDuration()
            {
                // Difference between the end and start times; both time fields must be set.
                return this._timeTo.Date - this._timeFrom.Date;
            }

            internal bool ContainDateTime(string pCombinedCode)
            {
                // The combined code is split on colons into employee, date and time. Empty parts
                // are skipped because the pattern needs at least one character.
                string pON = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]+").Value;
                string pDT = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]+").NextMatch().Value;
                string pTM = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]+").NextMatch().NextMatch().Value;

                // A match needs the same employee and date and a time in the half-open range
                // from..to. For example, with from 900 and to 1000, 950 matches and 1000 does not.
                return this.HandoverEmployee == pON &&
                       this._handoverDate.Equals(pDT) &&
                       pTM.ToInteger() >= this._timeFrom.DBValue &&
                       pTM.ToInteger() < this._timeTo.DBValue;
            }

            internal static PersonTimeSlot NewTimeSlot(string pCombinedCode)
            {
                PersonTimeSlot pst = new PersonTimeSlot();
                // The employee is the text before the first colon and the start time the text
                // after the last colon; _timeTo is left as initialised.
                pst.HandoverEmployee = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]*").Value;
                pst._handoverDate.Text = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]*").NextMatch().Value;
                pst._timeFrom.Text = System.Text.RegularExpressions.Regex.Match(pCombinedCode, @"[^:]*$").Value;
                return pst;
            }
        }

        List<CmdArg> ISupportDrillDown.GetDrillDownCommands()
        {
            List<CmdArg> ret = new List<CmdArg>();
            // View of the selected appointment, shown only when the appointment number converts to
            // a positive number.
            if (_current != null && _current.AppointmentNo.ToInteger() > 0)
            {
                CmdArg ap = new CmdArg(typeof(APTM).ToString());
                ap.Action = "View";
                ap.Caption = Voca.Translate("Appointment") + "# " + _current.AppointmentNo;
                ap.Merge("LineNo", _current.AppointmentNo.ToInteger().ToString());
                ap.Merge("$Image", "Scheduling/TimeLineView");
                ret.Add(ap);
            }

            // Lists all appointments of the property, using GetAPTMInfo, which may load the
            // appointment on demand.
            if (_current != null && _current.Appointments >= 1)
            {
                CmdArg ap = new CmdArg(typeof(APTM).ToString());
                ap.Caption = Voca.Translate("All Appointments") + ": " + this._current.GetAPTMInfo().PropertyId;
                ap.Merge("PropertyId", this._current.GetAPTMInfo().PropertyId);
                ap.Merge("$Image", "Scheduling/ShowWorkTimeOnly");
                ret.Add(ap);
            }

            // Opens the handover check record linked through HandoverNo.
            if (_current != null && _current.HandoverNo > 0)
            {
                CmdArg ho = new CmdArg(typeof(HOCHK).ToString());
                ho.Action = "View";
                ho.Caption = $"{Voca.Translate("HandOver")}# {_current.HandoverNo}";
                ho.Merge("LineNo", _current.HandoverNo.ToString());
                ho.Merge("$Image", "Programming/ShowTestReport");
                ret.Add(ho);
            }

            // Lists all appointments of the selected line's employee, captioned with code and
            // description.
            if (_current != null && !string.IsNullOrEmpty(_current.HandoverEmployee))
            {
                CmdArg ap = new CmdArg(typeof(APTM).ToString());
                ap.Action = "View";
                ap.Caption = string.Format(Voca.Translate("Appointment of {0}.{1}"), 
                                            _current.HandoverEmployee, HandOverPersonInfoList.GetDescription(_current.HandoverEmployee));
                ap.Merge("EmplCode", _current.HandoverEmployee);
                ap.Merge("$Image", "Scheduling/Today");
                ret.Add(ap);
            }

            return ret;
        }
    }
}
