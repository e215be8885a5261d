using System;
using System.Collections.Generic;

namespace JALRATO.QD
{
    /// <summary>The aliases the list queries start from, with their tables ({0} = the entity code) and the joins between them.</summary>
    internal static class QDAliases
    {
        /// <summary>
        /// Keys ignore case, in all four sets. "{0}" takes the entity code; a table without it
        /// holds every entity's rows. Aliases that share a table (WO and FREP, HOCHK and HOCHI,
        /// HOAPTM and APTM) are told apart only where Conditions names them. The conditions and
        /// joins qualify columns by alias name, so a query must use these keys as its table
        /// aliases. A join key is PARENT, one backslash, then CHILD.
        /// </summary>
        internal static readonly Dictionary<string, string> Tables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CRMNOTI"] = "pbs_CRM_NOTIFICATION_{0}",
            ["NRSTATUS"] = "pbs_CRM_NREADSTATUS_{0}",
            // 003 news and media, CRM log, concerns, promotions, prospects, visit bookings
            ["NEWS"] = "pbs_CRM_NEWS_{0}",
            ["MEDIA"] = "pbs_CRM_MEDIA_{0}",
            ["LOG"] = "pbs_CRM_LOG_{0}",
            ["CRN"] = "pbs_CRM_CRN_{0}",
            ["PROM"] = "pbs_CRM_PROM_{0}",
            ["PROS"] = "pbs_CRM_PROSPECT_{0}",
            ["VBKG"] = "pbs_CRM_VISIT_BOOKING_{0}",
            // 004 units (one table for all entities: its DTB column), projects, blocks, floors; 003 customers
            ["PRO"] = "pbs_REM_PROPERTY",
            ["PRJ"] = "pbs_RE_PROJECT_{0}",
            ["BLK"] = "pbs_RE_BLOCK_{0}",
            ["FLR"] = "pbs_RE_FLOOR_{0}",
            ["CUS"] = "pbs_CRM_CUSTOMER_{0}",
            // 004 hand-over time tables
            ["HOTIMETBL"] = "pbs_CRM_TIMETABLE_{0}",
            // 004 sale contracts and payment plans (one table each for all entities: DTB column), rental contracts,
            // feedback and its detail lines, property events (all entities: DTB column)
            ["CTR"] = "pbs_CONTRACT",
            ["CPP"] = "pbs_CONTRACT_PAYMENT_PLAN",
            ["RENTCTR"] = "pbs_RE_RENTCTR_{0}",
            ["REFBK"] = "pbs_RE_FBK_{0}",
            ["REFBKD"] = "pbs_RE_FBKD_{0}",
            ["PEV"] = "pbs_REM_EVENT",
            // 004 work orders and failure reports (the work orders of the failure-reporting types)
            ["WO"] = "pbs_EAM_WO{0}",
            ["FREP"] = "pbs_EAM_WO{0}",
            // 004 hand-over check lists (headers and their items share one table) and appointments; 003 appointments
            ["HOCHK"] = "pbs_RE_HOCHKLIST_{0}",
            ["HOCHI"] = "pbs_RE_HOCHKLIST_{0}",
            ["HOAPTM"] = "pbs_CRM_APPOINTMENT_{0}",
            ["APTM"] = "pbs_CRM_APPOINTMENT_{0}",
            // 004 the units waiting for their hand-over appointment, with its date (a view) (the query screens)
            ["WAITAPTM"] = "pbs_RE_WAITAPTM_{0}",
        };

        /// <summary>An alias that stands for some rows of its table: the condition every query from it adds.</summary>
        internal static readonly Dictionary<string, string> Conditions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["HOCHK"] = "HOCHK.REC_TYPE = 'H'",
            ["HOCHI"] = "HOCHI.REC_TYPE = 'D'",
        };

        /// <summary>"PARENT\CHILD" -> the join condition of CHILD's table to PARENT's.</summary>
        internal static readonly Dictionary<string, string> Joins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CRMNOTI\\NRSTATUS"] = "NRSTATUS.NOTIFICATION_ID = CRMNOTI.LINE_NO",
            // the query screens: units, their hand-over check lists and appointments, buyers
            ["PRO\\WAITAPTM"] = "WAITAPTM.PROPERTY_ID = PRO.PROPERTY_ID",
            ["HOCHK\\WAITAPTM"] = "WAITAPTM.PROPERTY_ID = HOCHK.PROPERTY_CODE",
            ["HOCHK\\PRO"] = "PRO.PROPERTY_ID = HOCHK.PROPERTY_CODE",
            ["HOCHK\\CUS"] = "CUS.CUSTOMER_CODE = HOCHK.CLIENT_CODE",
            ["HOCHI\\PRO"] = "PRO.PROPERTY_ID = HOCHI.PROPERTY_CODE",
            ["HOAPTM\\PRO"] = "PRO.PROPERTY_ID = HOAPTM.LOCATION_ID",
        };

        /// <summary>
        /// Joins whose filters restrict the query's rows (a condition in WHERE: the unit must have a purchaser); a filter on
        /// any other join only narrows what is joined (a condition in its ON).
        /// </summary>
        internal static readonly HashSet<string> RowFilterJoins = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "PRO\\WAITAPTM", "HOCHK\\WAITAPTM", "HOCHK\\PRO", "HOCHK\\CUS", "HOCHI\\PRO", "HOAPTM\\PRO",
        };
    }
}
