/*
 * A menu command that opens the cache file folder given by ResetCache.GetTempPath, through the
 * URL-running service.
 */
using System.Threading.Tasks;
using JALRATO.Helper;
using JALRATO.Interfaces;
using JALRATO.Services.UI;

namespace JALRATO.Cache.LocalFile
{
    [LanletecCommand(Desc = "Open local cache folder", ImageCode = "Actions_FolderClose")]
    public class CacheFolder : IRunable
    {
        async Task IRunable.RunAsync(CmdArg args)
        {
            await RunURLService.RunAsync(new CmdArg(ResetCache.GetTempPath()));
        }
    }
}
