/*
 * Rebuilds the local database when run as a command. It picks the script category from the $cat
 * argument, downloads the matching online scripts, and verifies and repairs every database object
 * with them. Unless $noalert is true, a non-empty repair report is shown in a memo editor.
 * Reference data, settings, handover persons, categories, sequences, work order types and handover
 * statuses are then copied to local storage, with a waiting message for each stage.
 */
using System.Threading.Tasks;
using JALRATO.BO.EAM;
using JALRATO.BO.LA;
using JALRATO.BO.PS;
using JALRATO.BO.RE;
using static JALRATO.Ctx;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services.UI;

namespace JALRATO.Database
{
    /// <summary>
    /// Executable
    /// </summary>
    public class CreateLocalDB : IRunable
    {
        async Task IRunable.RunAsync(CmdArg args)
        {
            // With $cat set, only "SQLITE." plus its value is requested, so $cat=X gives
            // "SQLITE.X". Otherwise a fixed category expression is stored.
            var cat = args.GetValueBySystemKey("$cat", "");
            var dic = args.GetNonEmptyDictionary();
            if (!string.IsNullOrEmpty(cat))
            {
                (dic).InsertUpdate("Category", "SQLITE." + cat);
            }
            else
            {
                (dic).InsertUpdate("Category", "<<SQLITE..SQLITEz");
            }
            WaitingService.Wait(ResStrConst.ReadItem("Scripts"), "From Cloud Storage ...");
            var online = await RepairDB.GetOnlineScripts(dic);
            // The repair finishes before any reference data is copied.
            var theResult = await new DBO(EntityInfo.CurrentBECode, online, true).VerifyingAndRepair_All_DBOsAsync();
            if (!args.GetValueBySystemKey("$noalert", "").ToBoolean() && !string.IsNullOrEmpty(theResult))
            {
                // Awaiting the memo editor holds the local copy until the editor returns.
                await MemoEditService.GetStringAsync("Result", theResult);
            }
            await InitLocalDB();
        }

        private async Task InitLocalDB()
        {
            WaitingService.Wait(ResStrConst.CreateItem("Reference Data"), "...");
            await Task.Delay(50);
            // Single records are copied first. For each list below, every entry is fetched as a
            // full object and copied, and a null lookup skips that entry.
            await (await DB.GetDBAsync(EntityInfo.CurrentBECode)).CopyToLocalStorageAsync();
            await (await EntitySettings.GetEntitySettingsAsync()).CopyToLocalStorageAsync();
            await (Settings.GetSettings()).CopyToLocalStorageAsync();
            await (LD.GetLD()).CopyToLocalStorageAsync();
            await (LEX.GetLEX()).CopyToLocalStorageAsync();

            WaitingService.Wait(ResStrConst.CreateItem("Handover Persons"), "...");
            var list = HandOverPersonInfoList.GetInfoList();
            foreach (var item in list)
            {
                WaitingService.Wait(ResStrConst.CreateItem("Reference Data"), item.Name);
                await HandOverPerson.CopyToLocalStorageFromAsync(item);
            }

            WaitingService.Wait(ResStrConst.CreateItem("Analysis Categories"), "...");
            await (await BO.CATEGORYInfoList.GetInfoListAsync(null)).CopyToLocalStorageAsync();

            // Sequences have no waiting message of their own and are copied under the "Analysis
            // Categories" text.
            var seqs = await BO.SEQInfoList.GetInfoListAsync(null);
            foreach (var item in seqs)
            {
                var seq = await BO.SEQ.GetSEQAsync(item.SequenceCode);
                if (seq != null)
                    _ = await seq.CopyToLocalStorageAsync();
            }

            WaitingService.Wait(ResStrConst.CreateItem("Workorder Types"), "...");
            var statuses = await WOTInfoList.GetInfoListAsync(null);
            foreach (var item in statuses)
            {
                var wot = await BO.EAM.WOT.GetWOTAsync(item.WoType);
                if (wot != null)
                    _ = await wot.CopyToLocalStorageAsync();
            }

            var woStatus = HOStatusInfoList.GetInfoList();
            foreach(var item in woStatus)
            {
                var status = await HOStatus.GetHOStatusAsync(item.Code);
                if (status != null)
                    _ = await status.CopyToLocalStorageAsync();
            }

            // The waiting message is cleared only after every copy has finished.
            WaitingService.Done();
        }
    }
}
