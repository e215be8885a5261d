using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;
using JALRATO.Helper.Transform;

namespace JALRATO.Report
{
    /// <summary>Data as tables (for reports and bound views): the list a command URL names, one row per item.</summary>
    public static class DataTableFactory
    {
        /// <summary>
        /// The table of the list "ClassName?Key=Value&amp;..." names (<see cref="BOFactory.GetDataListAsync"/>), its "[Field]"
        /// tags filled from the keys given; named after the class.
        /// </summary>
        public static async Task<DataTable> GetDataTableAsync(string pUrl, Dictionary<string, string> pKeys)
        {
            var arg = new CmdArg(pKeys == null ? pUrl : pUrl.DecorateWithDictionary(pKeys));
            var list = await BOFactory.GetDataListAsync(arg) as IEnumerable;
            return List2Table.Obj2Table(list ?? new object[0], arg.GetShortCutSegment(0));
        }
    }
}
