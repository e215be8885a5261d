// Stand-in for CSLA .NET 5, written from its callers in 003/004 (GetString, GetInt32, GetDecimal,
// GetDateTime, GetGuid, Read by column name): a data reader that never returns DBNull. NULL comes back
// as "", 0, false, DateTime.MinValue or Guid.Empty; whatever the driver returns is converted to the
// type asked for (MySQL may give long for an int column, or text for a number). Column names are
// looked up without regard to case. A column the result lacks reads as NULL (a list's plain SELECT may
// lack the joined columns that its query would bring).
using System;
using System.Collections.Generic;
using System.Data;
using Csla.Reflection;

namespace Csla.Data
{
    public class SafeDataReader : IDataReader
    {
        private readonly IDataReader _dataReader;
        private Dictionary<string, int> _ordinals;

        public SafeDataReader(IDataReader dataReader)
        {
            _dataReader = dataReader ?? throw new ArgumentNullException(nameof(dataReader));
        }

        /// <summary>The wrapped reader.</summary>
        protected IDataReader DataReader => _dataReader;

        #region Columns

        public int GetOrdinal(string name)
        {
            if (_ordinals == null)
            {
                _ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < _dataReader.FieldCount; i++)
                    if (!_ordinals.ContainsKey(_dataReader.GetName(i))) _ordinals[_dataReader.GetName(i)] = i;
            }
            // A name the result lacks gives -1, which the getters read as NULL, unlike CSLA, which
            // passes the name to the wrapped reader, and that reader typically throws for an
            // unknown column.
            return _ordinals.TryGetValue(name, out var ordinal) ? ordinal : -1;
        }

        public int FieldCount => _dataReader.FieldCount;
        public string GetName(int i) => _dataReader.GetName(i);
        public string GetDataTypeName(int i) => _dataReader.GetDataTypeName(i);
        public Type GetFieldType(int i) => _dataReader.GetFieldType(i);
        public bool IsDBNull(int i) => i < 0 || _dataReader.IsDBNull(i);
        public bool IsDBNull(string name) => IsDBNull(GetOrdinal(name));

        #endregion

        #region Values

        /// <summary>The raw value; DBNull becomes null.</summary>
        public object GetValue(int i) => IsDBNull(i) ? null : _dataReader.GetValue(i);
        public object GetValue(string name) => GetValue(GetOrdinal(name));

        public int GetValues(object[] values) => _dataReader.GetValues(values);

        public object this[int i] => GetValue(i);
        public object this[string name] => GetValue(name);

        private T Get<T>(int i)
        {
            var value = GetValue(i);
            if (value == null) return default;
            if (value is T typed) return typed;
            // A value of another type is converted here, so a long column read with GetInt32 still
            // gives an int, unlike CSLA, which leaves any conversion to the wrapped reader's typed
            // getter.
            return ValueConverter.ConvertTo<T>(value);
        }

        public string GetString(int i)
        {
            var value = GetValue(i);
            return value == null ? string.Empty : value as string ?? ValueConverter.ConvertTo<string>(value);
        }
        public string GetString(string name) => GetString(GetOrdinal(name));

        public int GetInt32(int i) => Get<int>(i);
        public int GetInt32(string name) => GetInt32(GetOrdinal(name));

        public long GetInt64(int i) => Get<long>(i);
        public long GetInt64(string name) => GetInt64(GetOrdinal(name));

        public short GetInt16(int i) => Get<short>(i);
        public short GetInt16(string name) => GetInt16(GetOrdinal(name));

        public byte GetByte(int i) => Get<byte>(i);
        public byte GetByte(string name) => GetByte(GetOrdinal(name));

        public char GetChar(int i)
        {
            var value = GetValue(i);
            if (value is string s) return s.Length > 0 ? s[0] : char.MinValue;
            return value == null ? char.MinValue : ValueConverter.ConvertTo<char>(value);
        }
        public char GetChar(string name) => GetChar(GetOrdinal(name));

        public decimal GetDecimal(int i) => Get<decimal>(i);
        public decimal GetDecimal(string name) => GetDecimal(GetOrdinal(name));

        public double GetDouble(int i) => Get<double>(i);
        public double GetDouble(string name) => GetDouble(GetOrdinal(name));

        public float GetFloat(int i) => Get<float>(i);
        public float GetFloat(string name) => GetFloat(GetOrdinal(name));

        public bool GetBoolean(int i)
        {
            var value = GetValue(i);
            // Text such as "Y" or "1" reads as true here, unlike CSLA, which leaves this to the
            // wrapped reader's GetBoolean.
            if (value is string s)
            {
                s = s.Trim();
                if (bool.TryParse(s, out var b)) return b;
                return decimal.TryParse(s, out var n) ? n != 0 : s.Equals("Y", StringComparison.OrdinalIgnoreCase);
            }
            return value != null && (value is bool flag ? flag : ValueConverter.ConvertTo<bool>(value));
        }
        public bool GetBoolean(string name) => GetBoolean(GetOrdinal(name));

        public DateTime GetDateTime(int i)
        {
            var value = GetValue(i);
            if (value is DateTimeOffset offset) return offset.DateTime;
            return value == null ? DateTime.MinValue : Get<DateTime>(i);
        }
        public DateTime GetDateTime(string name) => GetDateTime(GetOrdinal(name));

        public Guid GetGuid(int i) => Get<Guid>(i);
        public Guid GetGuid(string name) => GetGuid(GetOrdinal(name));

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
            => _dataReader.IsDBNull(i) ? 0 : _dataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        public long GetBytes(string name, long fieldOffset, byte[] buffer, int bufferoffset, int length)
            => GetBytes(GetOrdinal(name), fieldOffset, buffer, bufferoffset, length);

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
            => _dataReader.IsDBNull(i) ? 0 : _dataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        public long GetChars(string name, long fieldoffset, char[] buffer, int bufferoffset, int length)
            => GetChars(GetOrdinal(name), fieldoffset, buffer, bufferoffset, length);

        public IDataReader GetData(int i) => _dataReader.GetData(i);

        #endregion

        #region Rows and results

        public bool Read() => _dataReader.Read();

        public bool NextResult()
        {
            _ordinals = null;
            return _dataReader.NextResult();
        }

        public int Depth => _dataReader.Depth;
        public bool IsClosed => _dataReader.IsClosed;
        public int RecordsAffected => _dataReader.RecordsAffected;
        public DataTable GetSchemaTable() => _dataReader.GetSchemaTable();
        public void Close() => _dataReader.Close();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) _dataReader.Dispose();
        }

        #endregion
    }
}
