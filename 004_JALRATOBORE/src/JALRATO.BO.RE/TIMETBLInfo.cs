/*
 * Represents one read-only timetable row and builds it from a database reader, a JSON dictionary,
 * or just a line number. Dates are stored as SmartDate but shown as formatted strings. The
 * time-slot column is kept as raw text and is also decompressed and parsed into a lazily created
 * TimeSlot list. GetCombinedKey turns the row's date, or its stored day type and day of week, into
 * the dotted key that TIMETBLInfoList uses to group rows into timetables.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Globalization;
using Csla;
using Csla.Serialization;
using Csla.Data;
using JALRATO.BO;
using JALRATO.CORE;
using JALRATO.BO.Helper;
using JALRATO.Interfaces;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;
using Csla.Core;
using JALRATO.Helper.Transform;

namespace JALRATO.BO.RE
{
    /// <remarks>
    /// This class is an item of <see cref="TIMETBLInfoList"/> collection.
    /// </remarks>
    [Serializable]
    public class TIMETBLInfo : ReadOnlyBase<TIMETBLInfo>, IDocLink, IInfo
    {
        #region Static Fields

        /// <summary>
        /// The line number is stored as an int even though the public LineNo property is a string.
        /// </summary>
        public static readonly PropertyInfo<int> LineNoProperty = RegisterProperty<int>(c => c.LineNo);

        public static readonly PropertyInfo<string> DescriptionProperty = RegisterProperty<string>(c => c.Description);

        /// <summary>
        /// EffectiveDate and Updated register an empty SmartDate as their default, so reading them
        /// before any load gives an empty date. Date has no such default.
        /// </summary>
        public static readonly PropertyInfo<SmartDate> EffectiveDateProperty = RegisterProperty<SmartDate>(c => c.EffectiveDate, "", new SmartDate());

        public static readonly PropertyInfo<string> HandoverPersonProperty = RegisterProperty<string>(c => c.HandoverPerson);

        public static readonly PropertyInfo<string> DayTypeProperty = RegisterProperty<string>(c => c.DayType);

        public static readonly PropertyInfo<string> DayOfWeekProperty = RegisterProperty<string>(c => c.DayOfWeek);

        public static readonly PropertyInfo<SmartDate> DateProperty = RegisterProperty<SmartDate>(c => c.Date);

        public static readonly PropertyInfo<SmartDate> UpdatedProperty = RegisterProperty<SmartDate>(c => c.Updated, "", new SmartDate());

        public static readonly PropertyInfo<string> UpdatedByProperty = RegisterProperty<string>(c => c.UpdatedBy);

        /// <summary>
        /// Holds the TIME_SLOTS column exactly as read, without trimming. TimeSlots below is the
        /// parsed form of the same data.
        /// </summary>
        public static readonly PropertyInfo<string> TimeSlotsDataProperty = RegisterProperty<string>(c => c.TimeSlotsData);

        public static readonly PropertyInfo<ExtendedBindingList<JALRATO.BO.CRM.TimeTable.TimeSlot>> TimeSlotsProperty = RegisterProperty<ExtendedBindingList<JALRATO.BO.CRM.TimeTable.TimeSlot>>(c => c.TimeSlots, RelationshipTypes.LazyLoad);
        #endregion

        #region Properties

        /// <summary>
        /// Marks LineNo as the primary key and identity column for data-binding tools.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, true)]
        public string LineNo
        {
            // Returns the decimal text of the stored integer. ToString and the lookup dictionary
            // in TIMETBLInfoList use this text as the key.
            get { return ReadProperty<int>(LineNoProperty).ToString(); }
            private set { this.LoadProperty<int>(LineNoProperty, value.ToInteger()); }
        }

        public string Description
        {
            get { return ReadProperty<string>(DescriptionProperty); }
            private set { this.LoadProperty<string>(DescriptionProperty, value); }
        }

        public string EffectiveDate
        {
            // Each date property is stored as a SmartDate and read back as display text through
            // DateViewFormat. The private setters convert a string back into a SmartDate.
            get { return GetProperty<SmartDate>(EffectiveDateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(EffectiveDateProperty, value); }
        }

        /// <summary>
        /// Returns the raw SmartDate so callers can compare real dates instead of display text.
        /// GetTimeTable filters and sorts on it.
        /// </summary>
        public SmartDate SEffectiveDate()
        {
            return GetProperty<SmartDate>(EffectiveDateProperty);
        }

        public string HandoverPerson
        {
            get { return ReadProperty<string>(HandoverPersonProperty); }
            private set { this.LoadProperty<string>(HandoverPersonProperty, value); }
        }

        public string DayType
        {
            get { return ReadProperty<string>(DayTypeProperty); }
            private set { this.LoadProperty<string>(DayTypeProperty, value); }
        }

        public string DayOfWeek
        {
            get { return ReadProperty<string>(DayOfWeekProperty); }
            private set { this.LoadProperty<string>(DayOfWeekProperty, value); }
        }

        public string Date
        {
            get { return GetProperty<SmartDate>(DateProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(DateProperty, value); }
        }

        public string Updated
        {
            get { return GetProperty<SmartDate>(UpdatedProperty).DateViewFormat(); }
            private set { this.LoadPropertyConvert<SmartDate, string>(UpdatedProperty, value); }
        }

        public string UpdatedBy
        {
            get { return ReadProperty<string>(UpdatedByProperty); }
            private set { this.LoadProperty<string>(UpdatedByProperty, value); }
        }

        /// <summary>
        /// Internal so TIMETBLInfoList can pass the compressed slot text unchanged to
        /// CreateHOTimeTable.
        /// </summary>
        internal string TimeSlotsData
        {
            get { return ReadProperty<string>(TimeSlotsDataProperty); }
            private set { this.LoadProperty<string>(TimeSlotsDataProperty, value); }
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Serves as the case-insensitive key in TIMETBLInfoList's lookup dictionary.
        /// </summary>
        public override string ToString()
        {
            return LineNo.TrimEnd();
        }

        #endregion
        #region IInfo Members

        /// <summary>
        /// IInfo maps Code to LineNo and Lookup to HandoverPerson, and always reports an empty
        /// Status.
        /// </summary>
        string IInfo.Code
        {
            get { return LineNo; }
        }

        string IInfo.Lookup
        {
            get { return HandoverPerson; }
        }

        string IInfo.Status
        {
            get { return ""; }
        }

        #endregion

        #region IDocLink Members

        string IDocLink.GetDocLinkRef()
        {
            return string.Format("{0}#{1}", (this as IDocLink).GetDocType(), LineNo);
        }

        string IDocLink.GetDocType()
        {
            // Takes the last segment, via Leaf, of the editable class name derived from this
            // object's type.
            return (GetType().ToEditableClassName()).Leaf();
        }

        #endregion

        #region Factory Methods/ Data Access Layer

        /// <summary>
        /// Does nothing. DataPortal.Create invokes it, so each factory below starts from a blank
        /// object and loads the fields itself.
        /// </summary>
        [RunLocal]
        [Create]
        private void Create()
        { /* require use of factory method */ }

        /// <summary>
        /// Builds a placeholder with only LineNo set. GetTIMETBLInfoAsync returns it when a lookup
        /// misses and EmptyInfo is true.
        /// </summary>
        internal static TIMETBLInfo EmptyTIMETBLInfo(string pLineNo = "")
        {
            var pInfo = DataPortal.Create<TIMETBLInfo>();
            pInfo.LineNo = pLineNo;
            return pInfo;
        }

        internal static TIMETBLInfo GetTIMETBLInfo(SafeDataReader dr)
        {
            TIMETBLInfo pInfo = DataPortal.Create<TIMETBLInfo>();
            pInfo.FetchObject(dr);
            return pInfo;
        }

        /// <summary>
        /// Used by the REST path. The whole object is filled from a JSON-derived dictionary instead
        /// of from reader columns.
        /// </summary>
        internal static TIMETBLInfo GetTIMETBLInfo(Dictionary<string, object> pDic)
        {
            TIMETBLInfo pInfo = DataPortal.Create<TIMETBLInfo>();
            JALRATO.BO.Serializer.JsonSerialization.PopulateObjectData(pInfo, pDic);
            return pInfo;
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Columns are read by name. The CODE column fills HandoverPerson, text columns are
            // right-trimmed, and integer date columns are converted into SmartDate values.
            LoadProperty(LineNoProperty, dr.GetInt32("LINE_NO"));
            LoadProperty(DescriptionProperty, dr.GetString("DESCRIPTION").TrimEnd());
            this.LoadPropertyConvert<SmartDate, int>(EffectiveDateProperty, dr.GetInt32("EFFECTIVE_DATE"));
            LoadProperty(HandoverPersonProperty, dr.GetString("CODE").TrimEnd());
            LoadProperty(DayTypeProperty, dr.GetString("DAY_TYPE").TrimEnd());
            LoadProperty(DayOfWeekProperty, dr.GetString("DAY_OF_WEEK").TrimEnd());
            this.LoadPropertyConvert<SmartDate, int>(DateProperty, dr.GetInt32("DATE"));
            this.LoadPropertyConvert<SmartDate, int>(UpdatedProperty, dr.GetInt32("UPDATED"));
            LoadProperty(UpdatedByProperty, dr.GetString("UPDATED_BY").TrimEnd());
            TimeSlotsData = dr.GetString("TIME_SLOTS");
            // Decompresses the slot text, parses it as XML and turns every "ts" element at any
            // depth into a TimeSlot. Any exception is caught, so the row still loads and keeps
            // only the slots added before the failure.
            try
            {
                foreach (XElement xTimeSlot in XElement.Parse(Services.Compressor.Decompress(TimeSlotsData)).Descendants("ts"))
                {
                    BO.CRM.TimeTable.TimeSlot timeSlot = BO.CRM.TimeTable.TimeSlot.FromXML(xTimeSlot);
                    this.TimeSlots.Add(timeSlot);
                }
            }
            catch (Exception)
            { }
        }

        public ExtendedBindingList<JALRATO.BO.CRM.TimeTable.TimeSlot> TimeSlots
        {
            get
            {
                // The list is created on first access, so the getter never hands back a missing
                // field.
                if (!FieldManager.FieldExists(TimeSlotsProperty))
                {
                    TimeSlots = new ExtendedBindingList<BO.CRM.TimeTable.TimeSlot>();
                }
                return GetProperty(TimeSlotsProperty);
            }
            private set
            {
                LoadProperty(TimeSlotsProperty, value);
                // The setter loads the list and then raises a property-changed notice for
                // TimeSlots.
                OnPropertyChanged(TimeSlotsProperty);
            }
        }
        /// <summary>
        /// Builds a dotted key of "HO", a day category, a two-digit day of week and, when a date is
        /// set, the date's integer form. With no date, DayType "W" and DayOfWeek "01", the key is
        /// "HO.W.01". Empty DayType or DayOfWeek segments are left out.
        /// </summary>
        public string GetCombinedKey()
        {
            List<string> keys = new List<string>();
            keys.Add("HO");
            SmartDate date = GetProperty(DateProperty);
            // Without a specific date, the stored DayType is used as the category. With a date,
            // the category is computed from the calendar instead.
            if (string.IsNullOrEmpty(Date))
            {
                if (!string.IsNullOrEmpty(DayType))
                    keys.Add(DayType);
            }
            else
            {
                // The checks run in order: working day, then holiday, then weekend. A date in none
                // of these adds an empty segment, which gives two adjacent dots.
                if (Calendar.IsWorkingDay(date.Date))
                    keys.Add("W");
                else if (Calendar.IsAHoliday(date.Date))
                    keys.Add("H");
                else if (Calendar.IsWeekend(date.Date))
                    keys.Add("E");
                else
                    keys.Add("");
            }
            if (string.IsNullOrEmpty(Date))
            {
                if (!string.IsNullOrEmpty(DayOfWeek))
                    keys.Add(DayOfWeek);
            }
            else
            {
                // Uses the DayOfWeek enum number padded to two digits, so Sunday is "00" and
                // Saturday is "06".
                keys.Add(string.Format("{0:00}", (int)date.Date.DayOfWeek));
            }
            if (!string.IsNullOrEmpty(Date))
            {
                // The date's integer value is added only for rows tied to a specific date, which
                // makes the key more specific than weekday-only rows.
                keys.Add(date.DBValueInt.ToString());
            }
            if (keys.Count > 0)
            {
                return string.Join(".", keys.ToArray());
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}
