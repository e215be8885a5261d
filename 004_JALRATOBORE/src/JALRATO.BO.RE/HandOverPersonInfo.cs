/*
 * Represents one hand-over person as a read-only CSLA record built from a lookup entry, and
 * exposes it through the info, document-link and scheduling-resource interfaces. The lookup
 * factory copies code, description, extended description and status, while the empty factory fills
 * only code and name. Scheduling callers ask for a day's timetable through the interface. The date
 * is normalised to its integer database value, and the timetable is built once per date from the
 * person's timetable plus booked appointments, then cached on the instance. The sync and async
 * paths share that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Helper.Extension;
using Csla.Security;
using JALRATO.BO.CRM;
using JALRATO.CORE;
using JALRATO.CORE.Services;
using static JALRATO.Ctx;
using JALRATO.DAL.RE;
using JALRATO.ENTITIES.Common;
using JALRATO.Interfaces;
using JALRATO.Lookup;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    [Serializable()]
    public class HandOverPersonInfo : ReadOnlyBase<HandOverPersonInfo>, IInfo, IDocLink, ISchedulingResource
    {
        /// <summary>
        /// Per-instance cache of built timetables keyed by the date's integer database value as
        /// text. It is created lazily on first request and is not cleared anywhere in this class,
        /// so a cached day keeps the appointments it had when first built for as long as this
        /// object lives.
        /// </summary>
        private Dictionary<string, TimeTable> _timeTableDic;

        public static readonly PropertyInfo<string> EmplCodeProperty = RegisterProperty<string>(c => c.EmplCode);
        public string EmplCode
        {
            // Uses ReadProperty, which skips the CSLA authorization check that GetProperty applies
            // to the other properties.
            get { return ReadProperty(EmplCodeProperty); }
            private set { LoadProperty(EmplCodeProperty, value); }
        }

        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public string Name
        {
            get { return GetProperty(NameProperty); }
            private set { LoadProperty(NameProperty, value); }
        }

        public static readonly PropertyInfo<string> ExtDescriptionProperty = RegisterProperty<string>(c => c.ExtDescription);
        public string ExtDescription
        {
            get { return GetProperty(ExtDescriptionProperty); }
            private set { LoadProperty(ExtDescriptionProperty, value); }
        }

        public static readonly PropertyInfo<string> SuspendProperty = RegisterProperty<string>(c => c.Suspend);
        public string Suspend
        {
            get { return GetProperty(SuspendProperty); }
            private set { LoadProperty(SuspendProperty, value); }
        }

        #region ISchedulingResource Members

        /// <summary>
        /// The scheduling resource code is the employee code, the same key used below to load the
        /// timetable and booked appointments.
        /// </summary>
        string ISchedulingResource.ResourceCode => EmplCode;

        TimeTable ISchedulingResource.GetTimeTableAt(string pDate)
        {
            return GetTimeTableAt(pDate);
        }

        Task<TimeTable> ISchedulingResource.GetTimeTableAtAsync(string pDate)
        {
            return GetTimeTableAtAsync(pDate);
        }

        #endregion

        #region IInfo Members

        string IInfo.Code
        {
            get { return EmplCode; }
        }

        string IInfo.Lookup
        {
            // Always empty for this type.
            get { return ""; }
        }

        string IInfo.Status
        {
            // The status reported to IInfo consumers is the lookup entry's status, held in
            // Suspend.
            get { return Suspend; }
        }

        string IInfo.Description
        {
            get { return Name; }
        }

        #endregion

        protected override object GetIdValue()
        {
            // The employee code is this object's identity value for CSLA.
            return EmplCode;
        }

        public void InvalidateCache()
        {
            // Clears the shared static list and dictionary caches, not just this instance; this
            // object's own timetable cache is left as it is.
            HandOverPersonInfoList.InvalidateCache();
        }

        #region Factory Methods

        /// <summary>
        /// Get the HandOverPersonInfo object for the specified LOOKUPInfo.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        internal static HandOverPersonInfo GetHandOverPersonInfo(LOOKUPInfo info)
        {
            // DataPortal.Create reaches the RunLocal Create method below, so building the object
            // needs no remote portal call.
            HandOverPersonInfo result = DataPortal.Create<HandOverPersonInfo>();
            result.EmplCode = info.Code;
            result.Name = info.Descriptn;
            result.ExtDescription = info.Descriptn1;
            result.Suspend = info.Status;
            return result;
        }

        /// <summary>
        /// Used by the list for codes it does not know. Example: EmptyHandOverPersonInfo("X9")
        /// yields code "X9" and name "Description", with ExtDescription and Suspend left unset.
        /// </summary>
        internal static HandOverPersonInfo EmptyHandOverPersonInfo(string pHandOverPerson = "", string pName = "Description")
        {
            HandOverPersonInfo result = DataPortal.Create<HandOverPersonInfo>();
            result.EmplCode = pHandOverPerson;
            result.Name = pName;
            return result;
        }

        #endregion

        #region Data Access

        [RunLocal]
        [Create]
        private void Create()
        {
            /* Nothing to do, but allows access to data portal. */
        }

        #endregion

        #region IDocLink Members

        string IDocLink.GetDocLinkRef()
        {
            // Joins the document type and employee code with '#', e.g. type T and code E01 give
            // "T#E01".
            return string.Format("{0}#{1}", ((IDocLink)this).GetDocType(), EmplCode);
        }

        string IDocLink.GetDocType()
        {
            return this.GetType().ToClassSchemaName().Leaf();
        }

        #endregion

        #region IResource Members

        private TimeTable GetTimeTableAt(string pDate)
        {
            TimeTable timeTableItem;
            if (_timeTableDic == null)
            {
                _timeTableDic = new Dictionary<string, TimeTable>(StringComparer.OrdinalIgnoreCase);
            }
            // Keying on the SmartDate integer value means different text forms of the same date
            // share one cache entry.
            var date = new SmartDate(pDate).DBValueInt.ToString();

            if (_timeTableDic.ContainsKey(date))
            {
                timeTableItem = _timeTableDic[date];
            }
            else
            {
                // On a miss, the timetable is built and stored, so later calls for that date
                // return the same object.
                timeTableItem = CreateNewTimeTableAtDate(date);
                _timeTableDic.Add(date, timeTableItem);
            }

            return timeTableItem;
        }

        private async Task<TimeTable> GetTimeTableAtAsync(string pDate)
        {
            TimeTable timeTableItem;
            if (_timeTableDic == null)
            {
                _timeTableDic = new Dictionary<string, TimeTable>(StringComparer.OrdinalIgnoreCase);
            }
            var date = new SmartDate(pDate).DBValueInt.ToString();

            if (_timeTableDic.ContainsKey(date))
            {
                timeTableItem = _timeTableDic[date];
            }
            else
            {
                timeTableItem = await CreateNewTimeTableAtDateAsync(date);
                _timeTableDic.Add(date, timeTableItem);
            }
            return timeTableItem;
        }

        private TimeTable CreateNewTimeTableAtDate(string pDate)
        {
            // The base timetable is loaded first; the booked appointments for the same date and
            // employee are then added to it, so the result reflects reservations.
            var newTimeTable = TIMETBLInfoList.GetTimeTable(EmplCode, pDate);

            // Reservation
            newTimeTable.AddAppointments(APTMInfoList.GetBookedAppointmentsByResource(pDate, EmplCode));
            return newTimeTable;
        }

        private async Task<TimeTable> CreateNewTimeTableAtDateAsync(string pDate)
        {
            var newTimeTable = await TIMETBLInfoList.GetTimeTableAsync(this.EmplCode, pDate);

            // Reservation
            newTimeTable.AddAppointments(await APTMInfoList.GetBookedAppointmentsByResourceAsync(pDate, EmplCode));
            return newTimeTable;
        }
        #endregion
    }
}
