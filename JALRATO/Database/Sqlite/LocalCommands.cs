using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace JALRATO.Database.Sqlite
{
    /// <summary>
    /// The connection to the device's local database (<see cref="SqliteProvider"/>): its commands also take
    /// <see cref="CommandType.StoredProcedure"/>, as the business objects call the server's procedures.
    /// </summary>
    public class LocalConnection : SqliteConnection
    {
        public LocalConnection(string pConnectionString) : base(pConnectionString) { }

        public override SqliteCommand CreateCommand()
        {
            return new LocalCommand { Connection = this, Transaction = Transaction };
        }
    }

    /// <summary>
    /// A command on the local database. Called as a procedure, it runs the statements the local database keeps for the
    /// procedure's name (table pbs_SQLITE_PROC, made from the scripts in db/sqlite by <see cref="DBO"/>), binding the same
    /// @parameters; an output parameter @X takes the value of the column X of the last row the statements give.
    /// </summary>
    public class LocalCommand : SqliteCommand
    {
        private CommandType _type = CommandType.Text;

        public override CommandType CommandType
        {
            get => _type;
            set => _type = value;
        }

        public override Microsoft.Data.Sqlite.SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            if (_type != CommandType.StoredProcedure) return base.ExecuteReader(behavior);
            // the command text becomes the procedure's statements (run again, the command runs them again)
            if (_procedure == null || CommandText != _statements)
            {
                _procedure = CommandText;
                CommandText = _statements = ProcedureText(_procedure);
            }
            return base.ExecuteReader(behavior);
        }

        private string _procedure;
        private string _statements;

        public override int ExecuteNonQuery()
        {
            if (_type != CommandType.StoredProcedure) return base.ExecuteNonQuery();
            using (var dr = ExecuteReader(CommandBehavior.Default))
            {
                do
                {
                    while (dr.Read())
                    {
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            var p = Parameters.Contains("@" + dr.GetName(i)) ? Parameters["@" + dr.GetName(i)] : null;
                            if (p != null && p.Direction != ParameterDirection.Input) p.Value = dr.GetValue(i);
                        }
                    }
                } while (dr.NextResult());
                return dr.RecordsAffected;
            }
        }

        /// <summary>The statements kept for the procedure; stops when the local database has none (it is to be set up).</summary>
        private string ProcedureText(string pName)
        {
            using (var cm = new SqliteCommand("SELECT SQL_TEXT FROM pbs_SQLITE_PROC WHERE NAME = @NAME", Connection, Transaction))
            {
                cm.Parameters.AddWithValue("@NAME", pName ?? string.Empty);
                object text;
                try
                {
                    text = cm.ExecuteScalar();
                }
                catch (SqliteException)
                {
                    text = null;
                }
                if (text is string sql && sql.Length > 0) return sql;
                throw new InvalidOperationException($"The local database has no procedure {pName}: set it up again (System setup)");
            }
        }
    }

    /// <summary>A parameter of a local command, which may be an output parameter (see <see cref="LocalCommand"/>).</summary>
    public class LocalParameter : SqliteParameter
    {
        private ParameterDirection _direction = ParameterDirection.Input;

        public override ParameterDirection Direction
        {
            get => _direction;
            set => _direction = value;
        }
    }
}
