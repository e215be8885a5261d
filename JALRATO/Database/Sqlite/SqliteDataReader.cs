using System;
using System.Globalization;
using Csla.Data;

namespace JALRATO.Database.Sqlite
{
    /// <summary>Reading the columns whose type differs between the program's database and the device's SQLite copy.</summary>
    public static class SqliteDataReader
    {
        /// <summary>
        /// A date-time column: a DATETIME on the program's database, a text (or a number of ticks) on SQLite;
        /// DateTime.MinValue when empty.
        /// </summary>
        public static DateTime ReadDateTime(this SafeDataReader dr, string pColumn)
        {
            var value = dr.GetValue(dr.GetOrdinal(pColumn));
            switch (value)
            {
                case DateTime date: return date;
                case string text when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed): return parsed;
                case long ticks when ticks > 0: return new DateTime(ticks);
                default: return DateTime.MinValue;
            }
        }
    }
}
