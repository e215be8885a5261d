/*
 * Builds a new FREP from the command arguments and hands it to RunURLService as a "Create" view
 * request. When no WorkType is given, it takes the first failure-reporting type from the cached
 * WOTInfoList. An optional system transform profile can then overlay preset values before the
 * check-list fields and sub-arguments are attached.
 */
using JALRATO.BO.EAM;
using JALRATO.BO.RE;
using JALRATO.BO.Rules;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Helper.FileUtility;
using JALRATO.Helper.Transform;
using JALRATO.Interfaces;
using JALRATO.QD;
using JALRATO.Services.UI;
using System ;
using System.Threading.Tasks ;
namespace JALRATO.BO.EAM.Commands
{
    /// <summary>
    /// This command will create FREP with transform.
    /// </summary>
    public class CreateCorrectiveWO : IRunable
    {
        async Task IRunable.RunAsync(CmdArg args)
        {
            FREP obj_rep = await FREP.NewFREPAsync("?");
            obj_rep.WorkType = args.GetValueByKey("WorkType", string.Empty);
            // An empty WorkType argument triggers a scan of the unfiltered type list in list
            // order, stopping at the first IsFailureReporting entry; if none matches, WorkType
            // stays empty.
            if (obj_rep.WorkType == "")
            {
                foreach (var info in await WOTInfoList.GetInfoListAsync(null))
                {
                    if (info.IsFailureReporting == true)
                    {
                        obj_rep.WorkType = info.WoType ;
                        break;
                    }
                }
            }
            obj_rep.CtrNo = args.GetValueByKey("ContractNo", string.Empty);
            obj_rep.Location = args.GetValueByKey("PropertyCode", string.Empty);
            obj_rep.ReportedBy = args.GetValueByKey("EmplCode", string.Empty);
            obj_rep.Descriptn = args.GetValueByKey("Notes", "Corrective WorkOrder");
            obj_rep.FailDate = "T";
            obj_rep.ReportedDate = "T";
            obj_rep.ReportedTime = "N";
            // A true CalledByEmployee value gives "Internal"; any other value, including the empty
            // default, gives "WithClient".
            obj_rep.NcWo9 = args.GetValueByKey("CalledByEmployee", "").ToBoolean() ? "Internal" : "WithClient";
            obj_rep.Caption = PROInfoList.GetPROInfo(obj_rep.Location, true).GetUnitCaption();

            var systemTransformProfile = Rules.Transform.GetSystemTransformProfile("HOCHI2FREP", "JALRATO.BO.RE.HOCHI", typeof(FREP).ToString());
            if (systemTransformProfile != null)
            {
                // The preset is applied after the fields above, so it can overwrite them;
                // CheckItemNo and FollowupFrom are set afterwards, so the preset cannot change
                // those two.
                obj_rep.ApplyPreset((systemTransformProfile.GetTransformTargetData(args.GetDictionary())));
            }
            obj_rep.CheckItemNo = args.GetValueByKey("LineNo", string.Empty);
            obj_rep.FollowupFrom = args.GetValueByKey("CheckListNo", string.Empty);
            var viewargs = new CmdArg("JALRATO.BO.EAM.FREP");
            viewargs.Action = "Create";
            viewargs._bo = obj_rep;
            // Sub-arguments are copied one by one into the view command's own collection so the
            // created view receives them.
            foreach (var subArg in args.MySubCmdArgs)
            {
                viewargs.MySubCmdArgs.Add(subArg);
            }

            await RunURLService.RunAsync(viewargs);
        }
    }
}
