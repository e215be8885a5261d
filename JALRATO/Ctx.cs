using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.Services.Storage;

namespace JALRATO
{
    /// <summary>
    /// The running context: the application's settings, the signed-in user, the current entity (business unit, whose code
    /// ends every table name) and this device. Settings come from environment variables with defaults for this machine.
    /// </summary>
    public static class Ctx
    {
        /// <summary>While true, business objects skip invalidating their list caches after each save.</summary>
        public static bool IsBatchSavingMode { get; set; }

        /// <summary>The code of the form being edited, where a page sets it.</summary>
        public static string EditingFormCode { get; set; } = string.Empty;

        internal static string Setting(string pName, string pDefault)
        {
            var value = Environment.GetEnvironmentVariable(pName);
            return string.IsNullOrEmpty(value) ? pDefault : value;
        }

        /// <summary>Forgets the signed-in user's context (user information, current entity and its information) before a new sign-in or after a sign-out.</summary>
        public static void DeleteOldUserContext()
        {
            UserInfo.Clear();
            EntityInfo.Clear();
            AppConfig.IsOffline = false;
        }

        public static class AppConfig
        {
            /// <summary>Working on the local SQLite copy instead of the server.</summary>
            public static bool IsOffline { get; set; }

            /// <summary>The business objects read and write the local SQLite copy.</summary>
            public static bool UseSqlite => IsOffline;

            public static bool DebugMode => Setting("HANDOVER_DEBUG", "") == "1";

            /// <summary>
            /// Whether a business object reads and writes through the product's API server instead of the database:
            /// only when the setting HANDOVER_API_SERVER names one. None runs here, so the database is used.
            /// </summary>
            public static bool UseAPIDataPortal(string pApiCommand) => !string.IsNullOrEmpty(Setting("HANDOVER_API_SERVER", ""));

            public static bool UseAPIDataPortal(Type pType) => UseAPIDataPortal(pType?.ToString());

            public static string ProductName => "Handover";

            public static string ProductVersion => "1.0";

            private static readonly ConcurrentDictionary<string, string> _appInfos = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// An application setting: ProductName, ProductVersion, DeviceId, CON_CODE (the default connection),
            /// CON_STRING_SQL (the connection string in use, once connected); any other key is the environment variable of that name.
            /// </summary>
            public static string GetAppConfigInfo(string pKey) => pKey == null ? string.Empty : _appInfos.TryGetValue(pKey, out var v) ? v : Setting(pKey, string.Empty);

            /// <summary>Reads the application settings: the product, this device and the default connection it keeps.</summary>
            public static async Task LoadAppInfosAsync()
            {
                _appInfos["ProductName"] = ProductName;
                _appInfos["ProductVersion"] = ProductVersion;
                _appInfos["DeviceId"] = DeviceInfo.DeviceId;
                _appInfos["CON_CODE"] = await GetDefaultConnectionAsync();
            }

            /// <summary>The connection this device uses by default (device key "C1"), empty when none.</summary>
            public static async Task<string> GetDefaultConnectionAsync()
            {
                return await DeviceRepositoryService.LoadFromRepositoryAsync("C1") ?? string.Empty;
            }

            /// <summary>
            /// Makes <paramref name="pCode"/> the connection in use and this device's default (device key "C1"). "Local" is the
            /// local SQLite copy (offline); any other code is the server, reached with <paramref name="pConnectionString"/>.
            /// </summary>
            public static async Task SetDefaultConnectionAsync(string pCode, string pConnectionString = null)
            {
                IsOffline = pCode == "Local";
                if (!IsOffline && !string.IsNullOrEmpty(pConnectionString))
                {
                    Database.ConnectionFactory.ConnectionString = pConnectionString;
                    _appInfos["CON_STRING_SQL"] = pConnectionString;
                }
                _appInfos["CON_CODE"] = pCode ?? string.Empty;
                await DeviceRepositoryService.SaveToRepositoryAsync("C1", pCode ?? string.Empty);
            }
        }

        public static class UserInfo
        {
            private static readonly ConcurrentDictionary<string, string> _infos = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>The user's information (UserCode, EmplCode, UserGroup, Email, PhoneNo, SubscriberId ...).</summary>
            public static string GetInfo(string pKey) => pKey != null && _infos.TryGetValue(pKey, out var v) ? v : string.Empty;

            public static void SetInfo(string pKey, string pValue) => _infos[pKey] = pValue ?? string.Empty;

            public static void Clear() => _infos.Clear();

            public static string CurrentUserCode => GetInfo("UserCode");
            public static string EmplCode => GetInfo("EmplCode");
            public static string CurrentUserGroup => GetInfo("UserGroup");
            public static string Email => GetInfo("Email");

            /// <summary>The cloud account the user signed in with.</summary>
            public static string AzureAccount => GetInfo("AzureAccount");

            /// <summary>All the user's information, to read or change.</summary>
            public static IDictionary<string, string> GetUserInfos() => _infos;
        }

        public static class EntityInfo
        {
            private static string _current;

            /// <summary>The current entity: the signed-in one, else the setting HANDOVER_ENTITY (the demo entity of db/seed.sql).</summary>
            public static string CurrentBECode
            {
                get => string.IsNullOrEmpty(_current) ? Setting("HANDOVER_ENTITY", "DEMO") : _current;
                set => _current = value;
            }

            /// <summary>The entity whose tables hold the data of <paramref name="pType"/>: the current one.</summary>
            public static string GetMasterEntityCode(Type pType) => CurrentBECode;

            private static readonly ConcurrentDictionary<string, string> _infos = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>The current entity's information (Description, IsLocalEntityExists ...).</summary>
            public static string GetInfo(string pKey) => pKey != null && _infos.TryGetValue(pKey, out var v) ? v : string.Empty;

            public static void SetInfo(string pKey, string pValue) => _infos[pKey] = pValue ?? string.Empty;

            /// <summary>Back to no entity chosen (the setting's) and no information.</summary>
            public static void Clear()
            {
                _current = null;
                _infos.Clear();
            }
        }

        public static class DeviceInfo
        {
            /// <summary>This device's id: the setting HANDOVER_DEVICE, else the machine name.</summary>
            public static string DeviceId => Setting("HANDOVER_DEVICE", Environment.MachineName);
        }
    }
}
