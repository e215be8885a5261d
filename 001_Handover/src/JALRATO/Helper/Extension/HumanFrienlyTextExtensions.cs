/*
 * Turns a list of date ranges, separated by '|', ';' or ',', into short readable text. Each piece
 * is split at "..": the part before it (with any "<<" removed) is the start and the part after it
 * is the end. A piece that covers exactly one calendar month becomes the month name and year.
 * Other pieces become a single short date or a "start..end" pair.
 */
using System;
using System.Linq;
using System.Resources;
using System.Collections.Generic;

using JALRATO.Factory;
using JALRATO.Helper;
using JALRATO.SmartData;

namespace JALRATO.Helper.Extension
{

  public static class HumanFrienlyTextExtensions
  {
    
    public static string ToDateRangesFriendlyText(string pDateRange)
    {
      // With null or empty input, the method returns the translated word "Empty" instead of an
      // empty string.
      if (string.IsNullOrEmpty(pDateRange))
        return Voca.Translate("Empty", "en");

      List<string> Result = new List<string>();
      foreach (string tSingleRange in pDateRange.Split(new char[] { '|', ';', ',' }))
      {
        string tIdx = tSingleRange.GetTextByRegExp(".+(?=\\.\\.)").Replace("<<", "").Trim();
        string tEdx = tSingleRange.GetTextByRegExp("(?<=\\.\\.).+").Trim();
        // When nothing follows "..", the end date is set to the start date, so the piece is shown
        // as one date.
        if (string.IsNullOrEmpty(tEdx))
          tEdx = tIdx;
        // A piece with no start text is skipped and adds nothing to the result.
        if (!string.IsNullOrEmpty(tIdx))
        {
          SmartDate tIdxDate = new SmartDate(tIdx);
          SmartDate tEdxDate = new SmartDate(tEdx);

          // This is a whole-month check: the start must be on day 1, and the end must equal the
          // start plus one month minus one day, which is the last day of that month.
          if (tIdxDate.Date.Day == 1)
          {
            if (tEdxDate.Date == tIdxDate.Date.AddMonths(1).AddDays(-1))
            {
              Result.Add(string.Format("{0:MMMM yyyy}", tIdxDate.Date));
              continue;
            }
          }
          if (tIdxDate.Date == tEdxDate.Date)
            Result.Add(string.Format("{0:dd/MM/yy}", tIdxDate.Date));
          else
            Result.Add(string.Format("{0:dd/MM/yy}", tIdxDate.Date) + ".." + string.Format("{0:dd/MM/yy}", tEdxDate.Date));
        }
      }
      // The pieces are always joined with commas, whatever separator the input used.
      return string.Join(",", Result);
    }
  }
}
