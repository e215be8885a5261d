// Stand-in for the product's cloud table storage writer (JALRATO.Cloud.Table.Writer): rows kept in one JSON file per table,
// <app data folder>/cloud/tables/<table>.json, an array of rows, each a flat object of texts: PartitionKey, RowKey, Value,
// Timestamp (UTC yyyyMMddHHmmss) and the row's own properties (the OTP codes table "jalrato.OTPCodes": the phone number as
// partition and row key, the code as Value, ExpireAt). A row with the same keys is replaced.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace JALRATO.Cloud.Table
{
    public class Writer
    {
        private static readonly object _lock = new object();

        public Writer(string pTableName, string pPartitionKey)
        {
            if (string.IsNullOrWhiteSpace(pTableName)) throw new ArgumentException("A table name is needed", nameof(pTableName));
            TableName = pTableName;
            PartitionKey = pPartitionKey ?? string.Empty;
        }

        public string TableName { get; }

        public string PartitionKey { get; }

        /// <summary>The file that holds the table <paramref name="pTableName"/>.</summary>
        public static string TableFile(string pTableName)
        {
            var folder = Path.Combine(CloudStore.CloudFolder, "tables");
            Directory.CreateDirectory(folder);
            var name = string.Concat(pTableName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(folder, name + ".json");
        }

        /// <summary>Writes the row (this writer's partition, <paramref name="pRowKey"/>) with its value and properties, replacing the row with the same keys.</summary>
        public Task SaveDictionaryAsync(string pRowKey, string pValue, Dictionary<string, string> pProperties)
        {
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (pProperties != null) foreach (var p in pProperties) row[p.Key] = p.Value ?? string.Empty;
            row["PartitionKey"] = PartitionKey;
            row["RowKey"] = pRowKey ?? string.Empty;
            row["Value"] = pValue ?? string.Empty;
            row["Timestamp"] = DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

            lock (_lock)
            {
                var file = TableFile(TableName);
                var rows = File.Exists(file)
                    ? JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(file)) ?? new List<Dictionary<string, string>>()
                    : new List<Dictionary<string, string>>();
                rows.RemoveAll(r => r.TryGetValue("PartitionKey", out var pk) && pk == row["PartitionKey"] && r.TryGetValue("RowKey", out var rk) && rk == row["RowKey"]);
                rows.Add(row);
                File.WriteAllText(file, JsonSerializer.Serialize(rows, CloudStore.JsonOptions));
            }
            return Task.CompletedTask;
        }
    }
}
