/*
 * Tests the notification object, its cached list and the per-device read status. NewNotification
 * saves one notice dated "T" and returns the saved copy with its assigned LineNo; every test
 * starts from it, and only the first test deletes what it made. The list test expects an
 * unfiltered call to return the same cached instance until a save, and a save to make the new row
 * appear. The read tests mark a notice through the MarkAsRead command, run either from a URL
 * through IRunable or through its static Run. They then check IsRead in the list filtered with
 * DeviceNo "!", and check that the status row carries the current device id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.BO.CRM.Commands.NOTI;
using JALRATO.Cache;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using Xunit;

namespace Handover.Tests.Crm
{
    public class NotificationTests
    {
        public NotificationTests()
        {
            ModuleRegister.CheckIn();
        }

        private static async Task<NOTI> NewNotification(string pTitle)
        {
            var noti = await NOTI.NewNOTIAsync("0");
            noti.Title = pTitle;
            noti.Notice = "The keys are ready";
            noti.NoticeDate = "T";
            // The saved copy is returned because the object created with "0" does not hold the
            // real LineNo.
            return (NOTI)await noti.SaveBOAsync();
        }

        [Fact]
        public async Task A_notification_is_created_read_changed_and_deleted()
        {
            var saved = await NewNotification("Hand-over");
            // ToInteger parses the LineNo string, and a value above zero shows the save assigned a
            // number.
            Assert.True(saved.LineNo.ToInteger() > 0);

            var read = await NOTI.GetNOTIAsync(saved.LineNo);
            Assert.Equal(("Hand-over", "The keys are ready", System.DateTime.Today.ToString("dd/MM/yyyy")), (read.Title, read.Notice, read.NoticeDate));

            read.Title = "Hand-over moved";
            await read.SaveBOAsync();
            Assert.Equal("Hand-over moved", (await NOTI.GetNOTIAsync(saved.LineNo)).Title);
            var unchanged = await NOTI.GetNOTIAsync(saved.LineNo);
            // A freshly read object saved with no edits is expected to be refused, with a message
            // that says it has not been changed.
            var refused = await Assert.ThrowsAsync<LanletecException>(() => unchanged.SaveBOAsync());
            Assert.Contains("has not been changed", refused.Message);

            Assert.True(await NOTI.ExistsAsync(saved.LineNo));
            await NOTI.DeleteNOTIAsync(saved.LineNo);
            Assert.False(await NOTI.ExistsAsync(saved.LineNo));
        }

        [Fact]
        public async Task The_list_is_cached_filtered_and_a_save_refreshes_it()
        {
            var first = await NewNotification("Listed");
            var all = await NOTIInfoList.GetInfoListAsync(new Dictionary<string, string>());
            Assert.Contains(all, n => n.LineNo == first.LineNo);
            // Assert.Same checks that, with no save in between, the second unfiltered call hands
            // back the very same cached list object.
            Assert.Same(all, await NOTIInfoList.GetInfoListAsync(new Dictionary<string, string>()));

            var second = await NewNotification("Listed too");
            // After another save, the same call must include the new row, so a save has to refresh
            // or drop the cached list.
            Assert.Contains(await NOTIInfoList.GetInfoListAsync(new Dictionary<string, string>()), n => n.LineNo == second.LineNo);

            var filtered = await NOTIInfoList.GetInfoListAsync(new Dictionary<string, string> { ["Title"] = "Listed too" });
            // The title filter must leave out the earlier "Listed" notice; only exact "Listed too"
            // rows may come back.
            Assert.All(filtered, n => Assert.Equal("Listed too", n.Title));
            Assert.Contains(filtered, n => n.LineNo == second.LineNo);
        }

        [Fact]
        public async Task Marking_as_read_shows_in_the_list_with_the_device()
        {
            var noti = await NewNotification("To read");
            var other = await NewNotification("Not read");
            // The command reads the notice's LineNo from the query string of the URL it is given.
            await ((IRunable)new MarkAsRead()).RunAsync(new CmdArg("JALRATO.BO.CRM.Commands.NOTI.MarkAsRead?LineNo=" + noti.LineNo));

            var list = await NOTIInfoList.GetInfoListAsync(new Dictionary<string, string> { ["DeviceNo"] = "!" });
            Assert.True(list.Single(n => n.LineNo == noti.LineNo).IsRead);
            Assert.False(list.Single(n => n.LineNo == other.LineNo).IsRead);
            var status = (await NRSTATUSInfoList.GetInfoListAsync(new Dictionary<string, string> { ["NotificationId"] = noti.LineNo })).Single();
            // The status row created by the command is stamped with the device id from
            // Ctx.DeviceInfo.
            Assert.Equal(Ctx.DeviceInfo.DeviceId, status.DeviceNo);

            // The static entry point is expected to have the same effect as running the command
            // from a URL.
            await MarkAsRead.Run(other.LineNo);
            Assert.True((await NOTIInfoList.GetInfoListAsync(new Dictionary<string, string> { ["DeviceNo"] = "!" })).Single(n => n.LineNo == other.LineNo).IsRead);
        }

        [Fact]
        public async Task A_read_status_is_created_read_and_listed()
        {
            var noti = await NewNotification("Status of");
            var status = await NRSTATUS.NewNRSTATUSAsync("0");
            status.NotificationId = noti.LineNo;
            status.DeviceNo = "phone-1";
            // The status is saved directly with a given device number, without going through the
            // command.
            status = (NRSTATUS)await status.SaveBOAsync();

            var read = await NRSTATUS.GetNRSTATUSAsync(status.LineNo);
            Assert.Equal((noti.LineNo, "phone-1"), (read.NotificationId, read.DeviceNo));
            Assert.Contains(await NRSTATUSInfoList.GetInfoListAsync(new Dictionary<string, string> { ["DeviceNo"] = "phone-1" }), s => s.LineNo == status.LineNo);
            Assert.True(await NRSTATUSInfoList.ContainsCodeAsync(status.LineNo));
        }
    }
}
