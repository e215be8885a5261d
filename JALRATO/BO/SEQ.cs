using System.Data;
using System.Threading.Tasks;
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

        /// <summary>Takes the next number of the sequence (a sequence with no row gets one, starting at 1).</summary>
        public static async Task<string> TakeNumberAsync(string pSequenceCode)
        {
            var table = $"pbs_SEQ_{Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ))}";
            using (var cn = ConnectionFactory.GetDBConnection(true))
            {
                using (var cm = cn.CreateSQLCommand())
                {
                    // LAST_INSERT_ID(x) keeps x for this connection: the number taken, even when others take the next ones
                    cm.CommandText = $"INSERT INTO {table} (CODE, LAST_NO) VALUES (@CODE, LAST_INSERT_ID(1)) ON DUPLICATE KEY UPDATE LAST_NO = LAST_INSERT_ID(LAST_NO + 1)";
                    cm.Parameters.AddWithValue("@CODE", pSequenceCode ?? string.Empty);
                    await Task.Run(() => cm.ExecuteNonQuery());
                }
                using (var cm = cn.CreateSQLCommand())
                {
                    cm.CommandText = $"SELECT PREFIX, NUMBER_LENGTH, LAST_INSERT_ID() FROM {table} WHERE CODE = @CODE";
                    cm.Parameters.AddWithValue("@CODE", pSequenceCode ?? string.Empty);
                    using (var dr = cm.ExecuteReader())
                    {
                        dr.Read();
                        return dr.GetValue(0).DNz("") + dr.GetValue(2).ToInteger().ToString().PadLeft(dr.GetValue(1).ToInteger(), '0');
                    }
                }
            }
        }
    }

    /// <summary>The sequences of the current entity (rows of pbs_SEQ_&lt;entity&gt;).</summary>
    public static class SEQInfoList
    {
        /// <summary>Whether the sequence is set up.</summary>
        public static async Task<bool> ContainsCodeAsync(string pSequenceCode)
        {
            if (string.IsNullOrEmpty(pSequenceCode)) return false;
            return await SQLCommander.GetScalarIntegerAsync($"SELECT COUNT(*) FROM pbs_SEQ_{Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ))} WHERE CODE = '{pSequenceCode.PreventSQLInjection()}'") > 0;
        }
    }
}
