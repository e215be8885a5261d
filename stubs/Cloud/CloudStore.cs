// Stand-in for the product's cloud storage (its subscriber, connection and request tables): the data file
// subscribers.json. The shipped file next to the program is the starting state; the app's working copy lives in
// <app data folder>/cloud/subscribers.json, is made from it on first use and takes every change (new password,
// profile, phone number, reset requests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using JALRATO.Helper.Exceptions;
using JALRATO.Services;

namespace JALRATO.Cloud
{
    internal class SubscriberRecord
    {
        public string SubscriberId { get; set; } = string.Empty;
        /// <summary>"pbkdf2$salt$hex" (JALRATO.Security.Login.HashPassword), or "sha256$salt$hex" as the shipped file keeps it (Login.CheckPassword reads both).</summary>
        public string PasswordHash { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string PhoneNo { get; set; } = string.Empty;
        public string Language { get; set; } = string.Empty;
        public bool IsBuyer { get; set; }
        public string UserCode { get; set; } = string.Empty;
        public string EmplCode { get; set; } = string.Empty;
        public string UserGroup { get; set; } = string.Empty;
        public string LanletecOd { get; set; } = string.Empty;
        public string DefaultEntity { get; set; } = string.Empty;
        public List<string> Connections { get; set; } = new List<string>();
    }

    internal class ConnectionRecord
    {
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>The environment setting whose value is the connection string (JALRATO.Database.ConnectionFactory's default when it is unset).</summary>
        public string Setting { get; set; } = "HANDOVER_DB";
    }

    internal class ResetRequestRecord
    {
        public string SubscriberId { get; set; } = string.Empty;
        public string SecurityCode { get; set; } = string.Empty;
        public string RequestedAt { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
    }

    internal class CloudData
    {
        public List<SubscriberRecord> Subscribers { get; set; } = new List<SubscriberRecord>();
        public List<ConnectionRecord> Connections { get; set; } = new List<ConnectionRecord>();
        public List<ResetRequestRecord> ResetRequests { get; set; } = new List<ResetRequestRecord>();

        public SubscriberRecord FindSubscriber(string pSubscriberId)
            => Subscribers.FirstOrDefault(s => string.Equals(s.SubscriberId, (pSubscriberId ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));

        public ConnectionRecord FindConnection(string pCode)
            => Connections.FirstOrDefault(c => string.Equals(c.Code, pCode ?? string.Empty, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The cloud's data: read and written whole, one caller at a time.</summary>
    internal static class CloudStore
    {
        public const string FileName = "subscribers.json";

        private static readonly object _lock = new object();

        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        public static string CloudFolder
        {
            get
            {
                var folder = Path.Combine(FileRepository.GetAppFolder(), "cloud");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string WorkingFile => Path.Combine(CloudFolder, FileName);

        public static string ShippedFile => Path.Combine(AppContext.BaseDirectory, FileName);

        /// <summary>Reads the data (making the working copy first if there is none).</summary>
        public static T Read<T>(Func<CloudData, T> pRead)
        {
            lock (_lock) return pRead(Load());
        }

        /// <summary>Changes the data and writes it back to the working copy.</summary>
        public static T Change<T>(Func<CloudData, T> pChange)
        {
            lock (_lock)
            {
                var data = Load();
                var result = pChange(data);
                File.WriteAllText(WorkingFile, JsonSerializer.Serialize(data, JsonOptions));
                return result;
            }
        }

        private static CloudData Load()
        {
            if (!File.Exists(WorkingFile))
            {
                if (!File.Exists(ShippedFile))
                    throw new FileNotFoundException($"The cloud stand-in's data file {FileName} is not next to the program ({AppContext.BaseDirectory}).", ShippedFile);
                File.Copy(ShippedFile, WorkingFile);
            }
            return JsonSerializer.Deserialize<CloudData>(File.ReadAllText(WorkingFile), JsonOptions) ?? new CloudData();
        }

        /// <summary>The subscriber of the cloud's session: the last one signed in (the app's sign-out does not end it).</summary>
        public static string SessionSubscriberId { get; set; }

        /// <summary>The signed-in subscriber's id (else the cloud session's); stops when nobody signed in to the cloud.</summary>
        public static string SignedInSubscriberId()
        {
            var user = Csla.ApplicationContext.User;
            var id = Ctx.UserInfo.GetInfo("SubscriberId");
            if (user?.Identity is JALRATO.Security.Identity identity && identity.IsAuthenticated && !string.IsNullOrEmpty(id))
                return id;
            if (!string.IsNullOrEmpty(SessionSubscriberId)) return SessionSubscriberId;
            ExceptionThower.BusinessRuleStop("Nobody is signed in to the cloud");
            return null;
        }

        /// <summary>Stops unless the signed-in subscriber is <paramref name="pSubscriberId"/>: an account is read and changed by its owner only.</summary>
        public static void EnsureOwner(string pSubscriberId)
        {
            var me = SignedInSubscriberId();
            if (!string.Equals(me, (pSubscriberId ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
                ExceptionThower.BusinessRuleStop($"The account {pSubscriberId} is not yours");
        }
    }
}
