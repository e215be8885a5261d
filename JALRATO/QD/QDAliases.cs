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
        };

        /// <summary>"PARENT\CHILD" -> the join condition of CHILD's table to PARENT's.</summary>
        internal static readonly Dictionary<string, string> Joins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CRMNOTI\\NRSTATUS"] = "NRSTATUS.NOTIFICATION_ID = CRMNOTI.LINE_NO",
        };
    }
}
