using System;
using System.Collections.Generic;
using System.Globalization;

namespace JALRATO.SmartData
{
    /// <summary>
    /// A date that may be empty. Kept in the database as an int yyyymmdd (0 = empty).
    /// From text: "T" = today, "" = empty, "yyyymmdd", or a date in the view format (dd/MM/yyyy) or ISO form.
    /// </summary>
    [Serializable]
    public struct SmartDate : IComparable
    {
        public const string ViewFormat = "dd/MM/yyyy";
        private readonly DateTime _date;
        private readonly bool _hasValue;

        public SmartDate(DateTime pDate)
        {
            // The time of day is dropped. DateTime.MinValue stands for empty, so its own day can't
            // be held as a date.
            _date = pDate.Date;
            _hasValue = pDate != DateTime.MinValue;
        }

        /// <summary>
        /// yyyymmdd, such as 20240315. Zero, negatives and impossible dates (month 13) give empty.
        /// </summary>
        public SmartDate(int pDBValue) : this(FromInt(pDBValue)) { }

        public SmartDate(string pText) : this(ParseDate(pText)) { }


        public bool IsEmpty => !_hasValue;

        /// <summary>The date (DateTime.MinValue when empty).</summary>
        public DateTime Date
        {
            get => _hasValue ? _date : DateTime.MinValue;
            // Replaces the whole value; DateTime.MinValue empties it.
            set => this = new SmartDate(value);
        }

        /// <summary>The date as the user sees it (empty text when empty).</summary>
        public string Text
        {
            get => _hasValue ? _date.ToString(ViewFormat, CultureInfo.InvariantCulture) : string.Empty;
            set => this = new SmartDate(value);
        }

        /// <summary>The database value: yyyymmdd, 0 when empty.</summary>
        public int DBValue => _hasValue ? _date.Year * 10000 + _date.Month * 100 + _date.Day : 0;

        public int Int => DBValue;

        public int DBValueInt => DBValue;

        /// <summary>The database value of a date-time column: the date, DBNull when empty.</summary>
        public object DBValueNullableDate => _hasValue ? (object)_date : DBNull.Value;

        public SmartDate AddDays(int pDays) => _hasValue ? new SmartDate(_date.AddDays(pDays)) : this;

        public override string ToString() => Text;

        /// <summary>The date in a .NET date format ("yyyy-MM-dd" ...); empty when the date is.</summary>
        public string ToString(string pFormat) => _hasValue ? _date.ToString(pFormat, CultureInfo.InvariantCulture) : string.Empty;

        /// <summary>
        /// An empty date sorts before every date. Anything that is not a SmartDate, null included,
        /// sorts before this one.
        /// </summary>
        public int CompareTo(object obj) => obj is SmartDate d ? Date.CompareTo(d.Date) : 1;

        /// <summary>
        /// Equality and hashing both go by DBValue, so two empty dates are equal.
        /// </summary>
        public override bool Equals(object obj) => obj is SmartDate d && d.DBValue == DBValue;
        /// <summary>Whether the text (see the class) stands for this date.</summary>
        public bool Equals(string pText) => new SmartDate(pText).DBValue == DBValue;
        public override int GetHashCode() => DBValue;
        public static bool operator ==(SmartDate a, SmartDate b) => a.DBValue == b.DBValue;
        public static bool operator !=(SmartDate a, SmartDate b) => a.DBValue != b.DBValue;

        public static DateTime FromInt(int pValue)
        {
            if (pValue <= 0) return DateTime.MinValue;
            // 20240315 gives year 2024, month 3, day 15. Fewer than five digits give year 0, which
            // throws and so gives empty.
            try { return new DateTime(pValue / 10000, pValue / 100 % 100, pValue % 100); }
            catch (ArgumentOutOfRangeException) { return DateTime.MinValue; }
        }

        /// <summary>The date a text stands for (see the class); "+N" is N days from today.</summary>
        public static SmartDate Parse(string pText) => new SmartDate(pText);

        /// <summary>The dates (yyyymmdd) a criteria names: one date, or a range "&lt;&lt;from..to" / "from..to" (each end a date text).</summary>
        public static IEnumerable<int> BuildDates(string pCriteria)
        {
            var text = (pCriteria ?? string.Empty).Trim();
            // "<<" is only dropped: "<<a..b" and "a..b" give the same dates.
            if (text.StartsWith("<<")) text = text.Substring(2);
            var range = text.IndexOf("..", StringComparison.Ordinal);
            var from = new SmartDate(range < 0 ? text : text.Substring(0, range));
            var to = range < 0 ? from : new SmartDate(text.Substring(range + 2));
            // An end that does not parse gives no dates, and so does a from after the to. Both
            // ends are included, one value per day.
            if (from.IsEmpty || to.IsEmpty) yield break;
            for (var d = from.Date; d <= to.Date; d = d.AddDays(1)) yield return new SmartDate(d).DBValue;
        }

        private static DateTime ParseDate(string pText)
        {
            var text = (pText ?? string.Empty).Trim();
            if (text.Length == 0) return DateTime.MinValue;
            // Order matters. The short forms come first, so "5" is the 5th of this month, not a
            // yyyymmdd value.
            if (text.Equals("T", StringComparison.OrdinalIgnoreCase)) return DateTime.Today;
            if (text.StartsWith("+") && int.TryParse(text.Substring(1), out var days)) return DateTime.Today.AddDays(days);
            // "LM" the last day of this month; "1" to "31" that day of this month
            if (text.Equals("LM", StringComparison.OrdinalIgnoreCase)) return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
            // A day past this month's end fails this check and falls through to the later forms.
            if (text.Length <= 2 && int.TryParse(text, out var day) && day >= 1 && day <= DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month)) return new DateTime(DateTime.Today.Year, DateTime.Today.Month, day);
            if (text.Length == 8 && int.TryParse(text, out var yyyymmdd)) return FromInt(yyyymmdd);
            // Day first: "03/04/2024" is the 3rd of April here, where the invariant TryParse below
            // would read it month first.
            if (DateTime.TryParseExact(text, new[] { ViewFormat, "d/M/yyyy", "d/M/yy", "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yyyy HH:mm:ss" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date.Date;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) return date.Date;
            if (int.TryParse(text, out var number)) return FromInt(number);
            return DateTime.MinValue;
        }

        /// <summary>
        /// Text that does not parse quietly gives an empty date, not an error.
        /// </summary>
        public static implicit operator SmartDate(string pText) => new SmartDate(pText);
        public static implicit operator SmartDate(int pValue) => new SmartDate(pValue);
        public static implicit operator SmartDate(DateTime pValue) => new SmartDate(pValue);
        public static explicit operator string(SmartDate pValue) => pValue.Text;
        public static explicit operator int(SmartDate pValue) => pValue.DBValue;
        public static explicit operator DateTime(SmartDate pValue) => pValue.Date;
    }
}
