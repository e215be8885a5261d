using System;
using System.Xml.Linq;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO.PS
{
    /// <summary>
    /// The system settings of the entity: one pbs_RFMSC row of kind (PBS_TB) "SYS" with an empty key, its PSM_DATA an XML text
    /// (compressed or not) with one element per setting (&lt;SystemSettings&gt;&lt;CheckOnlineResources&gt;Y&lt;/...&gt;). A setting
    /// that is not kept is off.
    /// </summary>
    [Serializable]
    public class SystemSettings
    {
        public const string RFMSCKind = "SYS";

        private XElement _data = new XElement("SystemSettings");

        /// <summary>Whether layouts and resources are looked for on line (the layout server) before the embedded ones.</summary>
        public bool CheckOnlineResources => _data.GetString(nameof(CheckOnlineResources)).ToBoolean();

        /// <summary>Whether a layout kept on the device is checked for a newer one each time it is used.</summary>
        public bool AlwaysCheckNewLayout => _data.GetString(nameof(AlwaysCheckNewLayout)).ToBoolean();

        /// <summary>The settings of the current entity.</summary>
        public static SystemSettings GetSystemSettings()
        {
            var settings = new SystemSettings();
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_RFMSCFetchCommand(Ctx.EntityInfo.CurrentBECode, RFMSCKind, string.Empty))
            using (var dr = cm.ExecuteReader())
            {
                if (dr.Read())
                {
                    var xml = dr["PSM_DATA"].DNz("").Decompress();
                    if (!string.IsNullOrWhiteSpace(xml)) settings._data = XElement.Parse(xml);
                }
            }
            return settings;
        }
    }
}
