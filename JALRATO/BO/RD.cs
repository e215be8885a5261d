using System.Threading.Tasks;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// Report definitions: the print layouts of a document kind ("RE_HOCHK", "EAM_FREP" ...), pbs_RFMSC rows of kind (PBS_TB)
    /// "RD" whose LOOKUP is the document kind and KEY_FIELDS the layout code.
    /// </summary>
    public static class RD
    {
        /// <summary>The code of the (first, by code) layout of the document kind; "" when it has none.</summary>
        public static async Task<string> GetOneLayoutAsync(string pDocumentKind)
        {
            var sql = $"SELECT KEY_FIELDS FROM pbs_RFMSC WHERE PBS_DB = '{Ctx.EntityInfo.CurrentBECode.PreventSQLInjection()}' AND PBS_TB = 'RD' " +
                      $"AND LOOKUP = '{(pDocumentKind ?? string.Empty).PreventSQLInjection()}' ORDER BY KEY_FIELDS LIMIT 1";
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = sql;
                return (await Task.Run(() => cm.ExecuteScalar())).DNz("");
            }
        }
    }
}
