using System;
using System.Collections.Generic;

namespace JALRATO.QD
{
    /// <summary>The aliases the list queries start from, with their tables ({0} = the entity code) and the joins between them.</summary>
    internal static class QDAliases
    {
        internal static readonly Dictionary<string, string> Tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CRMNOTI"] = "pbs_CRM_NOTIFICATION_{0}",
            ["NRSTATUS"] = "pbs_CRM_NREADSTATUS_{0}",
            // 003 news and media, CRM log, concerns, promotions, prospects, visit bookings (issue 13)
            ["NEWS"] = "pbs_CRM_NEWS_{0}",
            ["MEDIA"] = "pbs_CRM_MEDIA_{0}",
            ["LOG"] = "pbs_CRM_LOG_{0}",
            ["CRN"] = "pbs_CRM_CRN_{0}",
            ["PROM"] = "pbs_CRM_PROM_{0}",
            ["PROS"] = "pbs_CRM_PROSPECT_{0}",
            ["VBKG"] = "pbs_CRM_VISIT_BOOKING_{0}",
            // 004 units (one table for all entities: its DTB column), projects, blocks, floors; 003 customers (issue 5)
            ["PRO"] = "pbs_REM_PROPERTY",
            ["PRJ"] = "pbs_RE_PROJECT_{0}",
            ["BLK"] = "pbs_RE_BLOCK_{0}",
            ["FLR"] = "pbs_RE_FLOOR_{0}",
            ["CUS"] = "pbs_CRM_CUSTOMER_{0}",
            // 004 hand-over time tables (issue 6)
            ["HOTIMETBL"] = "pbs_CRM_TIMETABLE_{0}",
        };

        /// <summary>"PARENT\CHILD" -> the join condition of CHILD's table to PARENT's.</summary>
        internal static readonly Dictionary<string, string> Joins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CRMNOTI\\NRSTATUS"] = "NRSTATUS.NOTIFICATION_ID = CRMNOTI.LINE_NO",
        };
    }
}
