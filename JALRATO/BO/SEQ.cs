using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.CORE;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// Sequence numbers of an entity (table pbs_SEQ_&lt;entity&gt;: CODE, PREFIX, NUMBER_LENGTH, LAST_NO): a number is the
    /// prefix and the next counter, padded with zeros to the length. A sequence with no row starts at 1, without prefix.
    /// </summary>
    [Serializable]
    public class SEQ
    {
        private static string Table => $"pbs_SEQ_{Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ))}";

        public string SequenceCode { get; private set; }
        public string Prefix { get; private set; }
        public int NumberLength { get; private set; }
        public int LastNo { get; private set; }

        public override string ToString() => SequenceCode;

        /// <summary>The sequence's row (of the connected database); null when the sequence has none.</summary>
        public static Task<SEQ> GetSEQAsync(string pSequenceCode)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"SELECT CODE, PREFIX, NUMBER_LENGTH, LAST_NO FROM {Table} WHERE CODE = @CODE";
                cm.Parameters.AddWithValue("@CODE", pSequenceCode ?? string.Empty);
                using (var dr = cm.ExecuteReader())
                {
                    if (!dr.Read()) return Task.FromResult<SEQ>(null);
                    return Task.FromResult(new SEQ { SequenceCode = dr.GetValue(0).DNz(""), Prefix = dr.GetValue(1).DNz(""), NumberLength = dr.GetValue(2).ToInteger(), LastNo = dr.GetValue(3).ToInteger() });
                }
            }
        }

        /// <summary>Writes the sequence, as it is now, into the device's local database; true when done.</summary>
        public Task<bool> CopyToLocalStorageAsync()
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"INSERT OR REPLACE INTO {Table} (CODE, PREFIX, NUMBER_LENGTH, LAST_NO) VALUES (@CODE, @PREFIX, @NUMBER_LENGTH, @LAST_NO)";
                cm.Parameters.AddWithValue("@CODE", SequenceCode);
                cm.Parameters.AddWithValue("@PREFIX", Prefix);
                cm.Parameters.AddWithValue("@NUMBER_LENGTH", NumberLength);
                cm.Parameters.AddWithValue("@LAST_NO", LastNo);
                return Task.FromResult(cm.ExecuteNonQuery() > 0);
            }
        }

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
                if (cn is Microsoft.Data.Sqlite.SqliteConnection)
                {
                    // the device's local database (offline): the row takes the number and gives it back
                    using (var cm = cn.CreateSQLCommand())
                    {
                        cm.CommandText = $"INSERT INTO {table} (CODE, LAST_NO) VALUES (@CODE, 1) ON CONFLICT (CODE) DO UPDATE SET LAST_NO = LAST_NO + 1 RETURNING PREFIX, NUMBER_LENGTH, LAST_NO";
                        cm.Parameters.AddWithValue("@CODE", pSequenceCode ?? string.Empty);
                        using (var dr = cm.ExecuteReader())
                        {
                            dr.Read();
                            return dr.GetValue(0).DNz("") + dr.GetValue(2).ToInteger().ToString().PadLeft(dr.GetValue(1).ToInteger(), '0');
                        }
                    }
                }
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
    [Serializable]
    public class SEQInfoList : ReadOnlyListBase<SEQInfoList, SEQInfo>
    {
        /// <summary>The sequences of the current entity (of the connected database), by code; <paramref name="pFilters"/> (may be null) narrows nothing yet.</summary>
        public static Task<SEQInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            return DataPortal.FetchAsync<SEQInfoList>(Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ)));
        }

        private void DataPortal_Fetch(string pDTB)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = $"SELECT CODE FROM pbs_SEQ_{pDTB} ORDER BY CODE";
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read()) Add(SEQInfo.GetInfo(dr));
                }
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        /// <summary>Whether the sequence is set up.</summary>
        public static async Task<bool> ContainsCodeAsync(string pSequenceCode)
        {
            if (string.IsNullOrEmpty(pSequenceCode)) return false;
            return await SQLCommander.GetScalarIntegerAsync($"SELECT COUNT(*) FROM pbs_SEQ_{Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ))} WHERE CODE = '{pSequenceCode.PreventSQLInjection()}'") > 0;
        }
    }

    /// <summary>A sequence as the list shows it: its code.</summary>
    [Serializable]
    public class SEQInfo : RBOInfo<SEQInfo>
    {
        public static readonly PropertyInfo<string> SequenceCodeProperty = RegisterProperty<string>(c => c.SequenceCode);
        public string SequenceCode { get => ReadProperty(SequenceCodeProperty); private set => LoadProperty(SequenceCodeProperty, value); }

        public override string ToString() => SequenceCode;

        protected override void FetchObject(SafeDataReader dr)
        {
            SequenceCode = dr.GetString("CODE");
        }
    }
}
