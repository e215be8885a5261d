using System.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// Sequence numbers of an entity (table pbs_SEQ_&lt;entity&gt;: CODE, PREFIX, NUMBER_LENGTH, LAST_NO): a number is the
    /// prefix and the next counter, padded with zeros to the length. A sequence with no row starts at 1, without prefix.
    /// </summary>
    public static class SEQ
    {
        /// <summary>The number the sequence gives next, without taking it.</summary>
        public static string EstimateNextNumber(string pSequenceCode)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"SELECT PREFIX, NUMBER_LENGTH, LAST_NO FROM pbs_SEQ_{Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ))} WHERE CODE = @CODE";
                cm.Parameters.AddWithValue("@CODE", pSequenceCode ?? string.Empty);
                using (var dr = cm.ExecuteReader())
                {
                    if (!dr.Read()) return "1";
                    var next = (dr.GetValue(2).ToInteger() + 1).ToString().PadLeft(dr.GetValue(1).ToInteger(), '0');
                    return dr.GetValue(0).DNz("") + next;
                }
            }
        }
    }
}
