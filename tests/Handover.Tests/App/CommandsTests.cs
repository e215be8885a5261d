using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO;
using JALRATO.BO.Mobile;
using JALRATO.BO.PS;
using JALRATO.Database;
using JALRATO.Helper;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Tasks;
using JALRATO.Helper.Transform;
using JALRATO.Report.Tags;
using JALRATO.Security;
using JALRATO.SmartData;
using Xunit;

namespace Handover.Tests.App
{
    /// <summary>
    /// Issue 16: the command page, the tile dashboard, the dialogs and the remaining views. First the jobs through the app's
    /// own classes, then the rules they rest on.
    /// </summary>
    public class CommandsTests
    {
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8);

        private static async Task PutRFMSCAsync(string pTB, string pKey, string pLookup, string pData)
        {
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                cm.AddRFMSCParameters(Ctx.EntityInfo.CurrentBECode, pTB, pKey, pData, pLookup);
                await Task.Run(() => cm.ExecuteNonQuery());
            }
        }

        private static async Task PutLookupAsync(string pCategory, string pCode, string pDescription, string pAlt = "")
        {
            var lookup = await LOOKUP.NewLOOKUPAsync(pCategory, pCode);
            lookup.Descriptn = pDescription;
            lookup.LookupAlt = pAlt;
            await lookup.SaveBOAsync();
        }

        // ---------------- rules ----------------

        [Fact]
        public void The_command_list_holds_the_programs_commands_and_business_objects()
        {
            var list = CLSInfoList.GetCommandsList();
            var reset = list.Single(c => c.Code == "JALRATO.Cache.SharedMemory.ResetCache");
            Assert.Equal((CLSInfoList.CommandGroup, "JALRATO.Cache"), (reset.ClassGroup, reset.ClassModule));
            var lookup = list.Single(c => c.Code == "JALRATO.BO.LOOKUP");
            Assert.Equal(("Lookup", CLSInfoList.BusinessObjectGroup), (lookup.Description, lookup.ClassGroup));
            Assert.True(list.FindIndex(c => c.ClassGroup == CLSInfoList.CommandGroup) < list.FindIndex(c => c.ClassGroup == CLSInfoList.BusinessObjectGroup));
        }

        [Fact]
        public async Task SLookup_gives_the_field_or_description_of_the_item_with_the_key_else_the_default()
        {
            await PutLookupAsync("T" + _s, "K1", "First", "Alt1");
            var slookup = new SLookup_Imp();
            Assert.Equal("First", slookup.Evaluate(new object[] { "T" + _s, "K1", "" }));
            Assert.Equal("Alt1", slookup.Evaluate(new object[] { "T" + _s, "K1", "LookupAlt" }));
            Assert.Equal("none", slookup.Evaluate(new object[] { "T" + _s, "K9", "none" }));
            Assert.Null(slookup.Evaluate(new object[] { "T" + _s, "K9", "Descriptn" }));
            Assert.Equal("First", await SLookup_Imp.LookForSingleValueAsync("T" + _s, "K1", ""));
            Assert.Equal("K9", await SLookup_Imp.LookForSingleValueAsync("T" + _s, "K9", ""));
            // a settings class gives its property named by the key ("pbs." is the old name of "JALRATO.")
            Assert.Equal("keep", slookup.Evaluate(new object[] { "pbs.BO.PS.SystemSettings", "KeepCaches", "keep" }));
            Assert.Equal("False", slookup.Evaluate(new object[] { "pbs.BO.PS.SystemSettings", "CheckOnlineResources", "" }));
        }

        [Fact]
        public async Task A_tile_view_is_read_by_code_and_an_unknown_code_is_refused()
        {
            await PutRFMSCAsync(TileView.RFMSCKind, "TV" + _s, "My tiles", "<TileLayout><TileGroup name=\"G1\">Work</TileGroup></TileLayout>");
            var view = await TileView.GetTileViewAsync("TV" + _s);
            Assert.Equal(("My tiles", "<TileLayout><TileGroup name=\"G1\">Work</TileGroup></TileLayout>"), (view.Name, view.TileLayout));
            var ex = await Assert.ThrowsAsync<LanletecException>(() => TileView.GetTileViewAsync("NO" + _s));
            Assert.Equal($"Tile view NO{_s} does not exist", ex.Message);
        }

        [Fact]
        public void A_command_is_run_only_for_a_signed_in_user()
        {
            var previous = Csla.ApplicationContext.User;
            try
            {
                Csla.ApplicationContext.User = new Principal(new Identity("", "", false));
                Assert.False(Permission.CanAccess("JALRATO.View.TileView", ""));
                Csla.ApplicationContext.User = new Principal(new Identity("ANNA", "JALRATO", true));
                Assert.True(Permission.CanAccess("JALRATO.View.TileView", ""));
            }
            finally
            {
                Csla.ApplicationContext.User = previous;
            }
        }

        [Fact]
        public async Task Layouts_are_kept_in_the_database_by_code()
        {
            var manager = new LayoutManager("L" + _s);
            Assert.Equal("", await manager.LoadLayoutAsync());
            await manager.SaveLayoutToDBAsync("<ViewCell><Label Text=\"#_Code_#\"/></ViewCell>");
            Assert.Equal("<ViewCell><Label Text=\"#_Code_#\"/></ViewCell>", await new LayoutManager("L" + _s) { _searchCloud = true }.LoadLayoutAsync());
            Assert.False(SystemSettings.GetSystemSettings().AlwaysCheckNewLayout);
        }

        [Fact]
        public async Task Lists_objects_and_colours_are_made_from_command_urls()
        {
            await PutLookupAsync("COLOR", "C" + _s, "Red flag", "#FF0000");
            Assert.Equal("#FF0000", JALRATO.BO.CommonLookups.ColorLKUInfoList.GetColorLKUInfo("C" + _s).Color);
            Assert.Equal("Blue", JALRATO.BO.CommonLookups.ColorLKUInfoList.GetColorLKUInfo("Blue").Color);

            var entities = await BOFactory.GetDataListAsync(new CmdArg("JALRATO.BO.PS.DB"));
            Assert.Contains(((System.Collections.IEnumerable)entities).Cast<DBInfo>(), e => e.DbId == "DEMO");
            var table = await JALRATO.Report.DataTableFactory.GetDataTableAsync("JALRATO.BO.PS.DB?Description=[Text]", new Dictionary<string, string> { ["Text"] = "x" });
            Assert.Equal("JALRATO.BO.PS.DB", table.TableName);
            Assert.Contains(table.Rows.Cast<System.Data.DataRow>(), r => (string)r["DbId"] == "DEMO");
            var lookup = (LOOKUP)await BOFactory.NewBOAsync("JALRATO.BO.LOOKUP", new Dictionary<string, string> { ["LookupCategory"] = "N" + _s, ["Code"] = "1", ["Descriptn"] = "new one" });
            Assert.Equal(("N" + _s, "1", "new one", true), (lookup.LookupCategory, lookup.Code, lookup.Descriptn, lookup.IsNew));
        }

        [Fact]
        public void Values_are_set_by_property_name_and_lists_searched_by_text()
        {
            var period = new SmartPeriod("2026-05");
            Assert.Equal((2026, 202605), (period.Year, period.DBValue));

            var item = new Item();
            DataMapper.SetPropertyValue(item, "count", "12");
            DataMapper.SetPropertyValue(item, "Name", "Flat 12");
            DataMapper.SetPropertyValue(item, "Missing", "x");
            Assert.Equal((12, "Flat 12"), (item.Count, item.Name));

            var found = new[] { new Item { Name = "Flat 12" }, new Item { Name = "Villa 3" } }.SearchText("villa").Cast<Item>();
            Assert.Equal(new[] { "Villa 3" }, found.Select(i => i.Name));

            Assert.Equal(5, new TaskCompletionNotifier<int>(Task.FromResult(5)).Result);
            Assert.Equal(0, new TaskCompletionNotifier<int>(new TaskCompletionSource<int>().Task).Result);
        }

        private class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }
    }
}
