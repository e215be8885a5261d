/*
 * Supplies the cache folder path used across the file cache. As a command, it deletes cache files
 * from that folder, sparing the categories named in a keep list. The keep list comes from the
 * "$KeepCaches" argument or, when that is blank, from the KeepCaches system setting. The number of
 * deleted files is reported, and any error ends the command silently.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using JALRATO.Services.UI;

namespace JALRATO.Cache.LocalFile
{
    [LanletecCommand(Desc = "Clear Cache Files", ImageCode = "RemoveDataItems")]
    public class ResetCache : IRunable
    {
        /// <summary>
        /// On a web client the folder is "CacheFiles" under the app folder and is not created here.
        /// On the desktop it is "JALRATO" under the system temp path, which CreateDirectory creates
        /// when missing and otherwise returns as is.
        /// </summary>
        internal static string GetTempPath()
        {
            if (ServicesContainer.ShortCut.AppInfo.IsWebClient())
            {
                return Path.Combine(FileRepository.GetAppFolder(), "CacheFiles"); 
            }
            else 
            {
                return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "JALRATO")).FullName;
            }
        }

        Task IRunable.RunAsync(CmdArg args)
        {
            try
            {
                String keepCachesPrefix = args.GetValueBySystemKey("$KeepCaches", "");
                if (string.IsNullOrWhiteSpace(keepCachesPrefix))
                {
                    keepCachesPrefix = FormulaService.Evaluate("SLookup('pbs.BO.PS.SystemSettings','KeepCaches','')", null).DNz("");
                }
                string tempPath = GetTempPath();
                int count = 0;
                string[] files = Directory.GetFiles(tempPath, "*.lanleteccache");
                // For example, "Voca,QDA|WF" gives ["Voca","QDA","WF"]. Entries are not trimmed
                // and are matched exactly and case-sensitively, so " QDA" or "qda" keep nothing.
                String[] keepCaches = keepCachesPrefix.Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String file in files)
                {
                    // A file is deleted only when no clause keeps it. Each clause pairs a name
                    // pattern with a keep-list category; with "WF" listed, for instance, files
                    // matching any of five type names are kept. Only the Voca clause checks the
                    // name's start, and the rest check containment. The last clause has no
                    // category, so CLS and the two Azure lists are never deleted here.
                    if (!(file.FileName().StartsWith("FVoca") && keepCaches.Contains("Voca")) &&
                        !(file.FileName().Contains("VOCAs") && keepCaches.Contains("Voca")) &&
                        !(file.FileName().Contains("pbs.BO.SQLBuilder.QDAInfoList") && keepCaches.Contains("QDA")) &&
                        !(file.FileName().Contains("pbs.BO.LOOKUPInfoList") && keepCaches.Contains("Lookup")) &&
                        !(file.FileName().Contains("pbs.BO.PS.UFNInfoList") && keepCaches.Contains("UFN")) &&
                        !(file.FileName().Contains("pbs.BO.Rules.UIRInfoList") && keepCaches.Contains("UIR")) &&
                        !(file.FileName().Contains("pbs.BO.Rules.UIFieldRules") && keepCaches.Contains("UIFIELDS")) &&
                        !(file.FileName().Contains("pbs.BO.WF.WHDInfoList") && keepCaches.Contains("WF")) &&
                        !(file.FileName().Contains("pbs.BO.WF.WDTInfoList") && keepCaches.Contains("WF")) &&
                        !(file.FileName().Contains("pbs.BO.WF.WDEInfoList") && keepCaches.Contains("WF")) &&
                        !(file.FileName().Contains("pbs.BO.PBFInfoList") && keepCaches.Contains("WF")) &&
                        !(file.FileName().Contains("pbs.BO.PFAInfoList") && keepCaches.Contains("WF")) &&
                        !(file.FileName().Contains("pbs.BO.CLSInfoList") || file.FileName().Contains("pbs.BO.Azure.CATEGORYInfoList") || file.FileName().Contains("pbs.BO.Azure.LOOKUPInfoList"))
                        )
                    {
                        File.Delete(file);
                        count++;
                    }
                }
                // No alert is shown when nothing was deleted. After a failure, files already
                // deleted stay deleted and no alert is shown.
                if (count > 0)
                {
                    AlertService.Alert(Loca.lize($"{count} cache files has been deleted"));
                }
            }
            catch (Exception)
            {
            }
            return Task.CompletedTask;
        }
    }
}
