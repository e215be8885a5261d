using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.Database;
using JALRATO.Interfaces;
using JALRATO.Services.UI;
using Xunit;

// The program's services are process-wide (ServicesContainer): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Handover.Tests
{
    /// <summary>Records what the program shows or runs, in place of the app's own alert and URL services.</summary>
    public class Recorder : IAlertService, IRunURLService
    {
        public List<string> Messages { get; } = new List<string>();
        public List<CmdArg> Args { get; } = new List<CmdArg>();
        public List<string> Urls => Args.Select(a => a.Url).ToList();

        public static Recorder Install()
        {
            var r = new Recorder();
            ServicesContainer.Register<IAlertService>(r);
            ServicesContainer.Register<IRunURLService>(r);
            return r;
        }

        void IAlertService.Alert(string pMessage) => Messages.Add(pMessage);
        void IAlertService.ShowError(Exception pException) => Messages.Add(pException.Message);
        void IAlertService.Toast(string pMessage) => Messages.Add(pMessage);

        Task IRunURLService.RunAsync(CmdArg pArg)
        {
            Args.Add(pArg);
            return Task.CompletedTask;
        }
    }

    internal static class Filters
    {
        /// <summary>Filters (or values) by name, any case, from pairs of name and value.</summary>
        internal static Dictionary<string, string> F(params string[] pairs)
        {
            var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pairs.Length; i += 2) dic[pairs[i]] = pairs[i + 1];
            return dic;
        }
    }

    internal static class Scripts
    {
        /// <summary>Runs a script of an object the way the app's script runner does.</summary>
        internal static async Task RunScript(ISupportScripts pBO, string pScript)
        {
            var task = pBO.GetScriptDictionary()[pScript].GetEntryTask();
            await task.RunMethodAsync(new CmdArg("callmethod?$id=" + new CmdArg(task.URLCommand).GetShortCutSegment(0)));
        }
    }

    internal static class LocalDatabase
    {
        /// <summary>The first value a query gives on the device's local database.</summary>
        internal static object Local(string pSql)
        {
            using (var cn = SqliteProvider.GetConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = pSql;
                return cm.ExecuteScalar();
            }
        }
    }
}
