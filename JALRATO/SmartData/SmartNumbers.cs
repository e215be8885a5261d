/*
 * Small value types that carry a number, time of day, accounting period or duration between the
 * text a user types, the value kept in the database and a .NET value. Each keeps one value (an
 * int, or a decimal for SmartFloat and SmartDuration) and works out its text and other views from
 * it when read. Text is read with the invariant culture, and text that can't be read gives 0,
 * which every type but SmartInt32 and SmartFloat shows as empty text. SmartInt32 and SmartDuration
 * hand text their own parsing rejects to SmartFloat.ParseNumber.
 */
using System;
using System.Globalization;

namespace JALRATO.SmartData
{
    /// <summary>An int that reads and writes text (empty text = 0).</summary>
    [Serializable]
    public struct SmartInt32
    {
        public SmartInt32(int pValue) { Int = pValue; }
        /// <summary>
        /// Text the int parse rejects, such as "12.7", goes through SmartFloat.ParseNumber and the
        /// cast to int drops the fraction, giving 12; null or empty text gives 0. A number beyond
        /// the int range makes the decimal-to-int cast throw OverflowException.
        /// </summary>
        public SmartInt32(string pText) { Int = int.TryParse((pText ?? "").Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : (int)SmartFloat.ParseNumber(pText); }

        public int Int { get; }
        public int DBValue => Int;
        public string Text => Int.ToString(CultureInfo.InvariantCulture);
        public override string ToString() => Text;

        /// <summary>
        /// Conversions from int and text are implicit, so a SmartInt32 can be assigned from either;
        /// conversions back need an explicit cast.
        /// </summary>
        public static implicit operator SmartInt32(int pValue) => new SmartInt32(pValue);
        public static implicit operator SmartInt32(string pText) => new SmartInt32(pText);
        public static explicit operator int(SmartInt32 pValue) => pValue.Int;
        public static explicit operator string(SmartInt32 pValue) => pValue.Text;
    }

    /// <summary>A decimal number that reads and writes text (empty text = 0).</summary>
    [Serializable]
    public struct SmartFloat
    {
        public SmartFloat(decimal pValue) { Float = pValue; }
        public SmartFloat(double pValue) { Float = (decimal)pValue; }
        public SmartFloat(string pText) { Float = ParseNumber(pText); }

        public decimal Float { get; private set; }
        public decimal DBValue => Float;
        public string Text
        {
            // At most four decimals, rounded, with trailing zeros dropped: 2.50 gives "2.5", 3
            // gives "3", 1.23456 gives "1.2346". Writing this text back can therefore lose digits
            // past the fourth.
            get => Float.ToString("0.####", CultureInfo.InvariantCulture);
            set => Float = ParseNumber(value);
        }
        public override string ToString() => Text;
        /// <summary>The number in a .NET number format ("#,##0.00" ...).</summary>
        public string ToString(string pFormat) => Float.ToString(pFormat, CultureInfo.InvariantCulture);

        internal static decimal ParseNumber(string pText)
        {
            // Commas are removed before parsing, so they only ever act as thousands separators:
            // "1,234.5" gives 1234.5 and "1,5" gives 15. Null, empty or unreadable text gives 0.
            return decimal.TryParse((pText ?? "").Trim().Replace(",", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0m;
        }

        public static implicit operator SmartFloat(decimal pValue) => new SmartFloat(pValue);
        public static implicit operator SmartFloat(string pText) => new SmartFloat(pText);
        public static implicit operator SmartFloat(int pValue) => new SmartFloat((decimal)pValue);
        public static explicit operator decimal(SmartFloat pValue) => pValue.Float;
        public static explicit operator string(SmartFloat pValue) => pValue.Text;
    }

    /// <summary>A time of day, kept as an int HHmm (0 = empty). From text: "N" = now, "H:mm", "HH:mm" or "HHmm".</summary>
    [Serializable]
    public struct SmartTime
    {
        public SmartTime(int pDBValue) { DBValue = pDBValue; }
        /// <summary>
        /// Only the hours and minutes parts of the TimeSpan are kept; whole days and seconds are
        /// dropped, so 1 day 02:30:45 gives 230.
        /// </summary>
        public SmartTime(TimeSpan pTime) { DBValue = pTime.Hours * 100 + pTime.Minutes; }
        public SmartTime(string pText) { DBValue = Parse(pText); }
        /// <summary>The time of day of the date-time.</summary>
        public SmartTime(DateTime pTime) { DBValue = pTime.Hour * 100 + pTime.Minute; }

        public int DBValue { get; private set; }
        public bool IsEmpty => DBValue == 0;
        /// <summary>
        /// HHmm is split into hours and minutes: 1430 gives 14 * 60 + 30 = 870.
        /// </summary>
        public int TotalMinutes => DBValue / 100 * 60 + DBValue % 100;
        public TimeSpan Time => TimeSpan.FromMinutes(TotalMinutes);
        /// <summary>Today at this time.</summary>
        public DateTime Date => DateTime.Today.AddMinutes(TotalMinutes);
        public string Text
        {
            // 930 shows as "09:30". Since 0 means empty, midnight (00:00) also shows as empty
            // text.
            get => IsEmpty ? string.Empty : $"{DBValue / 100:00}:{DBValue % 100:00}";
            set => DBValue = Parse(value);
        }
        public override string ToString() => Text;
        /// <summary>The time in a .NET date-time format ("HH:mm:ss" ...).</summary>
        public string ToString(string pFormat) => Date.ToString(pFormat, CultureInfo.InvariantCulture);

        /// <summary>Compares with a time (SmartTime) or the time of day of a date-time.</summary>
        public int CompareTo(object obj) => obj is DateTime d ? Time.CompareTo(d.TimeOfDay) : obj is SmartTime t ? DBValue.CompareTo(t.DBValue) : 1;
        /// <summary>
        /// Because HHmm puts the hour above the minutes, comparing the ints compares the times: 930
        /// &lt; 1405.
        /// </summary>
        public static bool operator <(SmartTime a, SmartTime b) => a.DBValue < b.DBValue;
        public static bool operator >(SmartTime a, SmartTime b) => a.DBValue > b.DBValue;
        public static bool operator <=(SmartTime a, SmartTime b) => a.DBValue <= b.DBValue;
        public static bool operator >=(SmartTime a, SmartTime b) => a.DBValue >= b.DBValue;

        private static int Parse(string pText)
        {
            var text = (pText ?? string.Empty).Trim();
            if (text.Length == 0) return 0;
            if (text.Equals("N", StringComparison.OrdinalIgnoreCase)) return DateTime.Now.Hour * 100 + DateTime.Now.Minute;
            var parts = text.Split(':');
            // Hours and minutes are taken as they stand, without a range check: "9:05" gives 905,
            // "25:70" gives 2570, and a seconds part ("9:30:15") is ignored.
            if (parts.Length >= 2 && int.TryParse(parts[0], out var h) && int.TryParse(parts[1], out var m)) return h * 100 + m;
            // Text without a colon is read as HHmm: "0930" and "930" both give 930; anything else
            // gives 0.
            return int.TryParse(text, out var v) ? v : 0;
        }

        public static implicit operator SmartTime(int pValue) => new SmartTime(pValue);
        public static implicit operator SmartTime(string pText) => new SmartTime(pText);
        public static explicit operator int(SmartTime pValue) => pValue.DBValue;
        public static explicit operator string(SmartTime pValue) => pValue.Text;
    }

    /// <summary>An accounting period, kept as an int yyyyMM (0 = empty); text "MM/yyyy", "yyyy-MM" or "yyyyMM".</summary>
    [Serializable]
    public struct SmartPeriod
    {
        /// <summary>
        /// The int is kept as given, without the range check that Parse applies to text.
        /// </summary>
        public SmartPeriod(int pDBValue) { DBValue = pDBValue; }
        public SmartPeriod(DateTime pDate) { DBValue = pDate == DateTime.MinValue ? 0 : pDate.Year * 100 + pDate.Month; }
        public SmartPeriod(string pText) { DBValue = Parse(pText); }

        public int DBValue { get; private set; }

        /// <summary>The year of the period (0 when empty).</summary>
        public int Year => DBValue / 100;

        public string Text
        {
            // 202403 shows as "03/2024".
            get => DBValue == 0 ? string.Empty : $"{DBValue % 100:00}/{DBValue / 100}";
            set => DBValue = Parse(value);
        }

        /// <summary>The first day of the period (DateTime.MinValue when empty).</summary>
        public DateTime ToPeriodStartDate() => DBValue == 0 ? DateTime.MinValue : new DateTime(DBValue / 100, DBValue % 100, 1);

        /// <summary>The last day of the period (DateTime.MinValue when empty).</summary>
        public DateTime PeriodEndDate() => DBValue == 0 ? DateTime.MinValue : ToPeriodStartDate().AddMonths(1).AddDays(-1);
        public override string ToString() => Text;
        /// <summary>The period's first day in a .NET date format ("yyyy-MM" ...); empty when the period is.</summary>
        public string ToString(string pFormat) => DBValue == 0 ? string.Empty : ToPeriodStartDate().ToString(pFormat, CultureInfo.InvariantCulture);

        private static int Parse(string pText)
        {
            var text = (pText ?? string.Empty).Trim();
            if (text.Length == 0) return 0;
            if (text.Equals("T", StringComparison.OrdinalIgnoreCase)) return DateTime.Today.Year * 100 + DateTime.Today.Month;
            var parts = text.Split('/');
            // "03/2024" gives 2024 * 100 + 3 = 202403; text that reads but lies out of range (see
            // InRange) gives 0.
            if (parts.Length == 2 && int.TryParse(parts[0], out var m) && int.TryParse(parts[1], out var y)) return InRange(y * 100 + m);
            parts = text.Split('-');
            // "2024-03" is read year first: 202403.
            if (parts.Length == 2 && int.TryParse(parts[0], out y) && int.TryParse(parts[1], out m)) return InRange(y * 100 + m);
            // "T" (above) is the current month; any other plain number, such as "202403", is taken
            // as yyyyMM.
            return int.TryParse(text, out var v) ? InRange(v) : 0;
        }

        /// <summary>
        /// Year 1 to 9999 and month 1 to 12, else 0: "13/2024" makes 202413, whose month 13 turns
        /// it into 0.
        /// </summary>
        private static int InRange(int v) => v / 100 >= 1 && v / 100 <= 9999 && v % 100 >= 1 && v % 100 <= 12 ? v : 0;

        public static implicit operator SmartPeriod(int pValue) => new SmartPeriod(pValue);
        public static implicit operator SmartPeriod(string pText) => new SmartPeriod(pText);
        public static explicit operator int(SmartPeriod pValue) => pValue.DBValue;
        public static explicit operator string(SmartPeriod pValue) => pValue.Text;
    }

    /// <summary>A duration in hours (decimal); text "H:mm" ("H:mm:ss": seconds are dropped) or a number of hours.</summary>
    [Serializable]
    public struct SmartDuration
    {
        public SmartDuration(decimal pHours) { DBValue = pHours; }
        public SmartDuration(string pText) { DBValue = Parse(pText); }

        public decimal DBValue { get; }
        /// <summary>
        /// Hours times 60, rounded with Math.Round's default to-even rounding: 1.5 hours gives 90
        /// minutes.
        /// </summary>
        public int TotalMinutes => (int)Math.Round(DBValue * 60);
        /// <summary>
        /// 90 minutes shows as "1:30"; a zero duration shows as empty text.
        /// </summary>
        public string Text => DBValue == 0 ? string.Empty : $"{TotalMinutes / 60}:{TotalMinutes % 60:00}";
        public override string ToString() => Text;

        private static decimal Parse(string pText)
        {
            var text = (pText ?? string.Empty).Trim();
            var parts = text.Split(':');
            // "1:30" gives 1 + 30 / 60 = 1.5 hours, and "1:30:45" gives the same since seconds are
            // dropped.
            if ((parts.Length == 2 || parts.Length == 3) && int.TryParse(parts[0], out var h) && int.TryParse(parts[1], out var m)) return h + m / 60m;
            // Text without a colon is a number of hours, "2.25" giving 2.25; empty or unreadable
            // text gives 0.
            return SmartFloat.ParseNumber(text);
        }

        public static implicit operator SmartDuration(decimal pValue) => new SmartDuration(pValue);
        public static implicit operator SmartDuration(string pText) => new SmartDuration(pText);
        public static explicit operator decimal(SmartDuration pValue) => pValue.DBValue;
        public static explicit operator string(SmartDuration pValue) => pValue.Text;
    }
}
