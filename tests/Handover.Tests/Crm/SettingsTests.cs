/*
 * Tests the CRM settings record and two code tables, customer groups and visit types. The settings
 * test deletes the settings row with plain SQL and invalidates the cache, so GetSettings starts
 * from its defaults; after a save and another invalidation it reads the values back as a new
 * object. Codes carry a random eight-character suffix per test instance, so rows made here don't
 * clash with earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO.CRM;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;
using Xunit;

namespace Handover.Tests.Crm
{
    /// <summary>The CRM settings, customer groups and visit types (rows of pbs_RFMSC).</summary>
    public class SettingsTests
    {
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8);

        public SettingsTests()
        {
            JALRATO.Cache.ModuleRegister.CheckIn();
        }

        [Fact]
        public async Task The_settings_start_empty_and_are_read_back_after_a_save()
        {
            // The row is removed outright so the defaults become observable. The cache is
            // invalidated right after, so the next GetSettings reads again rather than handing
            // back a settings object made before the delete.
            await SQLCommander.RunInsertUpdateAsync("DELETE FROM pbs_RFMSC WHERE PBS_DB = 'DEMO' AND PBS_TB = 'PRT' AND KEY_FIELDS = 'CRM_Settings'");
            Settings.InvalidateCache();
            var settings = Settings.GetSettings();
            // With no stored row, the defaults are an empty VisitorURL and notifications turned
            // off.
            Assert.Equal(("", false), (settings.VisitorURL, settings.SendAppointmentNotification));

            settings.VisitorURL = "JALRATO.BO.CRM.CUS" + _s;
            settings.SendAppointmentNotification = true;
            await settings.SaveBOAsync();
            Settings.InvalidateCache();
            var read = Settings.GetSettings();
            // NotSame proves the values below come from a fresh read after invalidation, not from
            // the instance that was just saved.
            Assert.NotSame(settings, read);
            Assert.Equal(("JALRATO.BO.CRM.CUS" + _s, true), (read.VisitorURL, read.SendAppointmentNotification));
        }

        [Fact]
        public async Task Customer_groups_are_created_listed_read_and_deleted()
        {
            var group = await CustomerGroup.NewCustomerGroupAsync("G" + _s);
            group.Name = "Buyers";
            await group.SaveBOAsync();

            // Module check-in is run again before the lists are read, and the new group is
            // expected to be in them afterwards.
            JALRATO.BO.CRM.ModuleCheckin.CheckIn();
            Assert.Contains(CustomerGroupInfoList.GetInfoList(null), g => g.Code == "G" + _s);
            Assert.Equal("Buyers", CustomerGroupInfoList.GetCustomerGroupInfo("G" + _s).Name);
            Assert.Equal("Buyers", (await CustomerGroup.GetCustomerGroupAsync("G" + _s)).Name);
            // Once saved, the code can't be taken again by the factory.
            await Assert.ThrowsAsync<LanletecException>(() => CustomerGroup.NewCustomerGroupAsync("G" + _s));

            await CustomerGroup.DeleteCustomerGroupAsync("G" + _s);
            Assert.False(await CustomerGroup.ExistsAsync("G" + _s));
        }

        [Fact]
        public async Task Visit_types_are_created_listed_read_and_deleted()
        {
            var type = await VisitType.NewVisitTypeAsync("V" + _s);
            type.Descriptn = "Show flat";
            type.EstDuration = "1:30";
            await type.SaveBOAsync();

            Assert.Contains(VisitTypeInfoList.GetInfoList(null), v => v.Code == "V" + _s);
            // The Code filter is expected to narrow the list to exactly this one visit type.
            Assert.Single(VisitTypeInfoList.GetInfoList(new Dictionary<string, string> { { "Code", "V" + _s } }));
            Assert.Equal("Show flat", VisitTypeInfoList.GetVisitTypeInfo("V" + _s).Descriptn);
            var read = await VisitType.GetVisitTypeAsync("V" + _s);
            Assert.Equal(("Show flat", "1:30"), (read.Descriptn, read.EstDuration));

            await VisitType.DeleteVisitTypeAsync("V" + _s);
            Assert.False(await VisitType.ExistsAsync("V" + _s));
        }
    }
}
