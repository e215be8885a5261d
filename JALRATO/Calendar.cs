using System;
using System.Linq;
using JALRATO.BO;

namespace JALRATO
{
    /// <summary>The entity's calendar: Saturdays and Sundays are the weekend; holidays are the lookup values of category
    /// "HOLIDAY", whose codes are dates (yyyymmdd); the other days are working days.</summary>
    public static class Calendar
    {
        public const string HolidayCategory = "HOLIDAY";

        public static bool IsWeekend(DateTime pDate) => pDate.DayOfWeek == DayOfWeek.Saturday || pDate.DayOfWeek == DayOfWeek.Sunday;

        public static bool IsAHoliday(DateTime pDate)
        {
            var code = (pDate.Year * 10000 + pDate.Month * 100 + pDate.Day).ToString();
            return LOOKUPInfoList.GetLOOKUPInfoList_ByCategory(HolidayCategory).Any(i => i.Code == code);
        }

        public static bool IsWorkingDay(DateTime pDate) => !IsWeekend(pDate) && !IsAHoliday(pDate);
    }
}
