using System.Threading.Tasks;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;

namespace JALRATO.Database
{
    /// <summary>
    /// Executable: repairs the device's local database of the current entity with the scripts the program ships (all
    /// "SQLITE." categories), without the server: what is missing is made, nothing is lost. "$noalert=Y": no report shown.
    /// </summary>
    public class RepairLocalDB : IRunable
    {
        async Task IRunable.RunAsync(CmdArg args)
        {
            var scripts = await RepairDB.GetOnlineScripts(null);
            var result = await new DBO(Ctx.EntityInfo.CurrentBECode, scripts, true).VerifyingAndRepair_All_DBOsAsync();
            args.SetOutput(result);
            if (!args.GetValueBySystemKey("$noalert", "").ToBoolean() && !string.IsNullOrEmpty(result))
                await MemoEditService.GetStringAsync("Result", result);
        }
    }
}
