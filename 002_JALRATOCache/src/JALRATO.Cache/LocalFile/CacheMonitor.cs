/*
 * A menu command that flips the IsMonitored flag, which turns file-cache read counting on or off,
 * and shows the new state in a toast.
 */
using System.Threading.Tasks;
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.Services.UI;

namespace JALRATO.Cache.LocalFile
{
    [LanletecCommand(Desc = "Turn Cache file monitor", ImageCode = "ChartVerticalAxis_LogScale")]
    class CacheMonitor : IRunable
    {
        Task IRunable.RunAsync(CmdArg args)
        {
            CacheManager.IsMonitored = !CacheManager.IsMonitored;
            AlertService.Toast("Cache file monitor is : " + (CacheManager.IsMonitored ? "ON" : "OFF"));
            return Task.CompletedTask;
        }
    }
}
