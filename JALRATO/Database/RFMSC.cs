using System;
using System.Data;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Database
{
    /// <summary>
    /// The table pbs_RFMSC: settings-like objects of every entity (PBS_DB) and kind (PBS_TB: HOP profiles, PRT settings,
    /// CUG customer groups, CVT visit types ...), one row per key (KEY_FIELDS), their data an XML text (PSM_DATA, compressed or not).
    /// Rows are written by the procedure pbs_RFMSC_InsertUpdate (insert, or update of the row with the same key).
    /// </summary>
    public static class RFMSC
    {
        private static IDbCommand Command(IDbConnection cn, string pSql, string pDB, string pTB, string pKey)
        {
            var cm = cn.CreateSQLCommand();
            cm.CommandText = pSql;
            cm.Parameters.AddWithValue("@PBS_DB", pDB);
            cm.Parameters.AddWithValue("@PBS_TB", pTB);
            if (pKey != null) cm.Parameters.AddWithValue("@KEY_FIELDS", pKey);
            return cm;
        }

        /// <summary>The row of one key.</summary>
        public static IDbCommand Get_RFMSCFetchCommand(this IDbConnection cn, string pDB, string pTB, string pKey)
        {
            return Command(cn, "SELECT * FROM pbs_RFMSC WHERE PBS_DB = @PBS_DB AND PBS_TB = @PBS_TB AND KEY_FIELDS = @KEY_FIELDS", pDB, pTB, pKey ?? string.Empty);
        }

        /// <summary>The rows of one kind, by key.</summary>
        public static IDbCommand Get_RFMSC_FetchAllCommand(this IDbConnection cn, string pDB, string pTB)
        {
            return Command(cn, "SELECT * FROM pbs_RFMSC WHERE PBS_DB = @PBS_DB AND PBS_TB = @PBS_TB ORDER BY KEY_FIELDS", pDB, pTB, null);
        }

        public static IDbCommand Get_RFMSC_DeleteCommand(this IDbConnection cn, string pDB, string pTB, string pKey)
        {
            return Command(cn, "DELETE FROM pbs_RFMSC WHERE PBS_DB = @PBS_DB AND PBS_TB = @PBS_TB AND KEY_FIELDS = @KEY_FIELDS", pDB, pTB, pKey ?? string.Empty);
        }

        /// <summary>The procedure that writes a row; the caller adds its parameters (<see cref="AddRFMSCParameters"/>).</summary>
        public static IDbCommand Get_pbs_RFMSC_InsertUpdateCommand(this IDbConnection cn)
        {
            var cm = cn.CreateSQLCommand(CommandType.StoredProcedure);
            cm.CommandText = "pbs_RFMSC_InsertUpdate";
            return cm;
        }

        /// <summary>The parameters of <see cref="Get_pbs_RFMSC_InsertUpdateCommand"/>: the data is kept as given.</summary>
        public static void AddRFMSCParameters(this IDbCommand cm, string pDB, string pTB, string pKey, string pData, string pLookup = "")
        {
            cm.Parameters.AddWithValue("@PBS_DB", pDB);
            cm.Parameters.AddWithValue("@PBS_TB", pTB);
            cm.Parameters.AddWithValue("@KEY_FIELDS", pKey ?? string.Empty);
            cm.Parameters.AddWithValue("@LOOKUP", pLookup ?? string.Empty);
            cm.Parameters.AddWithValue("@UPDATED", DateTime.Today.ToSunDate());
            cm.Parameters.AddWithValue("@PSM_DATA", pData ?? string.Empty);
        }
    }

    public static class RFMSCRepository
    {
        /// <summary>Whether a row of the kind already has the key.</summary>
        public static async Task<bool> KeyDuplicatedAsync(string pDB, string pTB, string pKey)
        {
            return await SQLCommander.GetScalarIntegerAsync($"SELECT COUNT(*) FROM pbs_RFMSC WHERE PBS_DB = '{pDB.PreventSQLInjection()}' AND PBS_TB = '{pTB.PreventSQLInjection()}' AND KEY_FIELDS = '{pKey.PreventSQLInjection()}'") > 0;
        }
    }
}
