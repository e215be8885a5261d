using System.Collections;
using System.Data;

namespace JALRATO.Helper.Transform
{
    /// <summary>Objects as data tables (for printing): one column per public readable property, values as text.</summary>
    public static class List2Table
    {
        /// <summary>A table named <paramref name="pTableName"/> with one row: the object.</summary>
        public static DataTable CreateTableFromSingleObject(object pObject, string pTableName)
        {
            return Obj2Table(new[] { pObject }, pTableName);
        }

        /// <summary>A table named <paramref name="pTableName"/> with a row per item of the list (columns from the first item).</summary>
        public static DataTable Obj2Table(IEnumerable pList, string pTableName)
        {
            var table = new DataTable(pTableName);
            foreach (var item in pList)
            {
                var values = Convert.Obj2Dictionary(item);
                if (table.Columns.Count == 0)
                    foreach (var name in values.Keys) table.Columns.Add(name, typeof(string));
                var row = table.NewRow();
                foreach (var value in values)
                    if (table.Columns.Contains(value.Key)) row[value.Key] = value.Value;
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
