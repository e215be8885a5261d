using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Csla;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using JALRATO.SmartData;

namespace JALRATO.BO.CRM
{
    /// <summary>
    /// The time table of a resource (a hand-over person, type "HO") on one date: the time slots planned for the day and the
    /// appointments booked in them. A slot that an appointment overlaps is not usable any more.
    /// </summary>
    [Serializable]
    public class TimeTable
    {
        private readonly List<TimeSlot> _slots = new List<TimeSlot>();
        private readonly List<IAppointment> _appointments = new List<IAppointment>();

        public TimeTable(string pDate, string pType, string pResource)
        {
            Date = new SmartDate(pDate);
            Type = pType;
            Resource = pResource;
        }

        public SmartDate Date { get; }
        public string Type { get; }
        public string Resource { get; }

        /// <summary>The hand-over time table of a person on a date, its slots read from a time table's data (XML of "ts" elements, compressed or not).</summary>
        public static TimeTable CreateHOTimeTable(string pHandoverPerson, string pDate, string pTimeSlotsData)
        {
            var table = new TimeTable(pDate, "HO", pHandoverPerson);
            if (!string.IsNullOrWhiteSpace(pTimeSlotsData))
            {
                foreach (var element in XElement.Parse(Compressor.Decompress(pTimeSlotsData)).Descendants("ts"))
                    table._slots.Add(TimeSlot.FromXML(element));
            }
            return table;
        }

        /// <summary>Every slot planned for the day, in time order.</summary>
        public IEnumerable<TimeSlot> GetPlanningTimeSlots() => _slots.OrderBy(s => s.SFrom.DBValue).ToList();

        /// <summary>The planned slots no booked appointment overlaps and that last at least <paramref name="pDuration"/>.</summary>
        public IEnumerable<TimeSlot> GetUsableTimeSlots(SmartDuration pDuration)
        {
            return GetPlanningTimeSlots().Where(s => s.Duration >= pDuration.TotalMinutes
                && !_appointments.Any(a => a.FromTime.TotalMinutes < s.STo.TotalMinutes && a.ToTime.TotalMinutes > s.SFrom.TotalMinutes)).ToList();
        }

        public void AddAppointment(IAppointment pAppointment)
        {
            if (pAppointment != null) _appointments.Add(pAppointment);
        }

        public void AddAppointments(IEnumerable<IAppointment> pAppointments)
        {
            foreach (var appointment in pAppointments ?? Enumerable.Empty<IAppointment>()) AddAppointment(appointment);
        }

        /// <summary>A slot of a time table: its number and its time from .. to; kept as the XML element "ts".</summary>
        [Serializable]
        public class TimeSlot : BusinessBase<TimeSlot>
        {
            public static readonly PropertyInfo<int> NoProperty = RegisterProperty<int>(c => c.No);
            public int No
            {
                get => GetProperty(NoProperty);
                set => SetProperty(NoProperty, value);
            }

            public static readonly PropertyInfo<SmartTime> FromProperty = RegisterProperty<SmartTime>(c => c.From);
            public string From
            {
                get => GetProperty(FromProperty).Text;
                set => SetProperty(FromProperty, new SmartTime(value));
            }

            public static readonly PropertyInfo<SmartTime> ToProperty = RegisterProperty<SmartTime>(c => c.To);
            public string To
            {
                get => GetProperty(ToProperty).Text;
                set => SetProperty(ToProperty, new SmartTime(value));
            }

            public SmartTime SFrom => ReadProperty(FromProperty);
            public SmartTime STo => ReadProperty(ToProperty);

            /// <summary>The slot's length in minutes.</summary>
            public int Duration => STo.TotalMinutes - SFrom.TotalMinutes;

            public override string ToString() => $"{From}-{To}";

            /// <summary>A slot of the date <paramref name="pDate"/> from a time to a time (each a time of day, or a date and time in text).</summary>
            [RunLocal, Create]
            private void Create(string pDate, DateTime pFrom, string pTo)
            {
                using (BypassPropertyChecks)
                {
                    LoadProperty(FromProperty, new SmartTime(pFrom.TimeOfDay));
                    LoadProperty(ToProperty, DateTime.TryParse(pTo, CultureInfo.CurrentCulture, DateTimeStyles.None, out var to) ? new SmartTime(to.TimeOfDay) : new SmartTime(pTo));
                }
            }

            [RunLocal, Create]
            private void Create()
            {
            }

            public static TimeSlot FromXML(XElement pElement)
            {
                var slot = DataPortal.Create<TimeSlot>();
                slot.LoadProperty(NoProperty, pElement.GetStringAttribute("No").ToInteger());
                slot.LoadProperty(FromProperty, new SmartTime(pElement.GetStringAttribute("From")));
                slot.LoadProperty(ToProperty, new SmartTime(pElement.GetStringAttribute("To")));
                slot.MarkOld();
                return slot;
            }

            public XElement ToXML()
            {
                return new XElement("ts", new XAttribute("No", No), new XAttribute("From", From), new XAttribute("To", To));
            }
        }
    }
}
