using System;
using System.Data;
using JALRATO.Helper.Extension;
using MySqlConnector;

namespace JALRATO.Database
{
    /// <summary>Commands and parameters on any of the program's connections.</summary>
    public static class DbExtensions
    {
        public static IDbCommand CreateSQLCommand(this IDbConnection cn, CommandType pType = CommandType.Text)
        {
            var cm = cn.CreateCommand();
            cm.CommandType = pType;
            return cm;
        }

        public static void SetDBCommand(this IDbCommand cm, CommandType pType, string pText)
        {
            cm.CommandType = pType;
            cm.CommandText = pText;
        }

        /// <summary>Adds a parameter (a null value is sent as NULL).</summary>
        public static IDataParameter AddWithValue(this IDataParameterCollection pParameters, string paramName, object value, ParameterDirection pDirection = ParameterDirection.Input)
        {
            IDataParameter p = pParameters is MySqlParameterCollection ? new MySqlParameter() : CreateOtherParameter(pParameters);
            p.ParameterName = paramName;
            p.Value = value ?? DBNull.Value;
            p.Direction = pDirection;
            pParameters.Add(p);
            return p;
        }

        /// <summary>Adds a parameter to the command.</summary>
        public static IDataParameter AddWithValue(this IDbCommand cm, string pName, object pValue, ParameterDirection pDirection = ParameterDirection.Input)
        {
            return cm.Parameters.AddWithValue(pName, pValue, pDirection);
        }

        /// <summary>Makes a parameter of the collection's own provider (the local SQLite copy).</summary>
        internal static Func<IDataParameterCollection, IDataParameter> CreateOtherParameter = c => throw new NotSupportedException(c.GetType().ToString());

        /// <summary>The value of an output parameter (the new id an insert procedure returns).</summary>
        public static int GetReturnIdAsInteger(this IDbCommand cm, string pName)
        {
            return ((IDataParameter)cm.Parameters[pName]).Value.DNz("0").ToInteger();
        }
    }
}
