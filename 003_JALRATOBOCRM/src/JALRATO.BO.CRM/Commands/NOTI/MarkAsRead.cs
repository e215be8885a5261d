/*
 * Marks one notification as read. The command entry reads the id from "LineNo" or the default
 * parameter, checks that it exists, and hands it to Run. Run checks again, then saves a new
 * NRSTATUS record for this device and logs a "Viewed" event.
 */
using JALRATO.CORE;
using static JALRATO.Ctx;
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Services;
using System;
using System.Threading.Tasks;

namespace JALRATO.BO.CRM.Commands.NOTI
{
    [LanletecCommand(Desc = "Notification Read Marker (CRM)")]
    public class MarkAsRead : IRunable
    {
        async Task IRunable.RunAsync(CmdArg args)
        {
            string theId = args.GetValueByKey("LineNo", args.GetDefaultParameter());
            bool isValid = !string.IsNullOrEmpty(theId);
            // The existence check runs only for a non-empty id, so an empty argument never reaches
            // the lookup.
            if (isValid) isValid = await BO.CRM.NOTI.ExistsAsync(theId);

            if (isValid)
                await Run(theId);

        }

        public static async Task Run(string pLineNo)
        {
            // Run re-checks so direct callers get the same guard as the command path.
            bool isValid = !string.IsNullOrEmpty(pLineNo);
            if (isValid) isValid = await BO.CRM.NOTI.ExistsAsync(pLineNo);

            if (isValid)
            {

                NRSTATUS pbsBONRSTATUS = await NRSTATUS.NewNRSTATUSAsync("0");
                pbsBONRSTATUS.NotificationId = pLineNo;
                pbsBONRSTATUS.ReadDate = "T";
                pbsBONRSTATUS.DeviceNo = DeviceInfo.DeviceId;

                // The event is logged only when the status record was savable and saved.
                if (pbsBONRSTATUS.IsSavable)
                {
                    await pbsBONRSTATUS.SaveBOAsync();

                    TextLogger.LogEvent(DeviceInfo.DeviceId, "NOTIFICATION", pLineNo, "Viewed", "Notification has been read");
                }
            }
        }
    }
}
