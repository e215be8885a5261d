/*
 * Covers the real-estate master data through its business objects. Units, projects, blocks,
 * floors, property types and customers are created, read back, listed through their info lists
 * with filters, changed and deleted. Further tests check three things: that a unit's caption and
 * hand-over profile follow the settings and its property type, that an existing key or an empty
 * caption stops a save, and that the same unit code stays separate per entity. Keys carry the
 * per-instance suffix _s so each test's rows stand alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO;
using JALRATO.BO;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using JALRATO.Cache;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using Xunit;
using static Handover.Tests.Filters;

namespace Handover.Tests.RealEstate
{
    public class MasterDataTests
    {
        /// <summary>
        /// A fresh eight-character suffix per test instance, appended by the tests to every key.
        /// </summary>
        private readonly string _s = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        public MasterDataTests()
        {
            ModuleRegister.CheckIn();
        }

        /// <summary>
        /// Takes the full key with no suffix added, so callers append _s themselves. Every unit
        /// gets the caption "Apartment " plus its key and the price "1500000"; the object returned
        /// is the one the save gave back.
        /// </summary>
        private static async Task<PRO> NewUnit(string pId, string pBlock, string pStatus, string pPropType = "")
        {
            var pro = await PRO.NewPROAsync(pId);
            pro.Caption = "Apartment " + pId;
            pro.Block = pBlock;
            pro.Status = pStatus;
            pro.PropType = pPropType;
            pro.Price = "1500000";
            return (PRO)await pro.SaveBOAsync();
        }

        [Fact]
        public async Task A_unit_is_created_read_changed_listed_and_deleted()
        {
            var blk = await BLK.NewBLKAsync("B" + _s);
            blk.Description = "Tower A";
            blk.ProjectCode = "P" + _s;
            await blk.SaveBOAsync();
            // Two units in the block, both RS; U1 is changed to CF below so the Status filter can
            // tell them apart.
            var unit = await NewUnit("U1" + _s, "B" + _s, "RS");
            await NewUnit("U2" + _s, "B" + _s, "RS");

            var read = await PRO.GetPROAsync(unit.PropertyId);
            Assert.Equal(("Apartment U1" + _s, "B" + _s, "RS", "1500000"), (read.Caption, read.Block, read.Status, read.Price));
            read.Status = "CF";
            await read.SaveBOAsync();
            Assert.Equal("CF", (await PRO.GetPROAsync(unit.PropertyId)).Status);

            var blocks = await BLKInfoList.GetInfoListAsync(F("ProjectCode", "P" + _s));
            // A project's units are found through its blocks. The block codes are joined with |
            // after <<, and AnalP0 is matched against each unit's block; here the single block
            // B+_s yields both units.
            var ofProject = await PROInfoList.GetInfoListAsync(F("AnalP0", "<<" + string.Join("|", blocks.Select(b => b.BlockCode))));
            Assert.Equal(new[] { "U1" + _s, "U2" + _s }, ofProject.Select(p => p.PropertyId).OrderBy(p => p));
            // After the change, only U1 has CF.
            var confirmed = await PROInfoList.GetInfoListAsync(F("AnalP0", "B" + _s, "Status", "CF"));
            Assert.Equal("U1" + _s, confirmed.Single().PropertyId);
            // With no caption setting, the caption is the unit's Caption, from both the info and
            // the business object.
            Assert.Equal("Apartment U1" + _s, PROInfoList.GetPROInfo(unit.PropertyId).GetUnitCaption());
            Assert.Equal("Apartment U1" + _s, read.GetUnitCaption());

            // Deleting U1 leaves U2 in place.
            await PRO.DeletePROAsync(unit.PropertyId);
            Assert.False(await PRO.ExistsAsync(unit.PropertyId));
            Assert.True(await PRO.ExistsAsync("U2" + _s));
        }

        [Fact]
        public async Task The_unit_caption_follows_the_setting()
        {
            // The unit is made before the setting changes, yet GetUnitCaption gives its id
            // afterwards, so the setting is read when the caption is asked for.
            var unit = await NewUnit("U" + _s, "", "RS");
            var settings = JALRATO.BO.RE.Settings.GetSettings();
            // "PropertyId" makes the caption the unit code instead of Caption.
            settings.HandoverUnitCaption = "PropertyId";
            await settings.SaveBOAsync();
            try
            {
                Assert.Equal(("U" + _s, "U" + _s), (unit.GetUnitCaption(), PROInfoList.GetPROInfo("U" + _s).GetUnitCaption()));
            }
            finally
            {
                // Settings are read again and the caption setting cleared even if the assertion
                // fails, so other tests see the default caption.
                settings = JALRATO.BO.RE.Settings.GetSettings();
                settings.HandoverUnitCaption = "";
                await settings.SaveBOAsync();
            }
        }

        [Fact]
        public async Task A_project_a_block_and_a_floor_are_created_read_listed_and_deleted()
        {
            // A project with payment term PT12, a block under it and a floor under the block; the
            // floor's payment term is asserted from this chain.
            var prj = await PRJ.NewPRJAsync("P" + _s);
            prj.Name = "Riverside";
            prj.PaymentTerm = "PT12";
            await prj.SaveBOAsync();
            var blk = await BLK.NewBLKAsync("B" + _s);
            blk.Description = "Tower A";
            blk.ProjectCode = "P" + _s;
            await blk.SaveBOAsync();
            var flr = await FLR.NewFLRAsync("F" + _s);
            flr.Description = "Floor 1";
            flr.BlockCode = "B" + _s;
            await flr.SaveBOAsync();

            Assert.Equal(("Riverside", "P" + _s, "B" + _s), ((await PRJ.GetPRJAsync("P" + _s)).Name, (await BLK.GetBLKAsync("B" + _s)).ProjectCode, (await FLR.GetFLRAsync("F" + _s)).BlockCode));
            // GetInfoList(null) lists every project, this one among them.
            Assert.Contains(PRJInfoList.GetInfoList(null), p => p.ProjectCode == "P" + _s);
            Assert.Equal("B" + _s, (await BLKInfoList.GetInfoListAsync(F("ProjectCode", "P" + _s))).Single().BlockCode);
            Assert.Equal("F" + _s, (await FLRInfoList.GetInfoListAsync(F("BlockCode", "B" + _s))).Single().FloorCode);
            // the floor takes its payment term from its block, which takes it from its project
            Assert.Equal("PT12", FLRInfoList.GetFLRInfo("F" + _s).GetPaymentTerm());

            // Deleted floor first, then block, then project; the last assertion needs all three
            // gone.
            await FLR.DeleteFLRAsync("F" + _s);
            await BLK.DeleteBLKAsync("B" + _s);
            await PRJ.DeletePRJAsync("P" + _s);
            Assert.False(await FLR.ExistsAsync("F" + _s) || await BLK.ExistsAsync("B" + _s) || await PRJ.ExistsAsync("P" + _s));
        }

        [Fact]
        public async Task A_property_type_is_a_lookup_row_and_gives_a_unit_its_hand_over_profile()
        {
            var type = await PropType.NewPropTypeAsync("T" + _s);
            type.Description = "Duplex";
            type.HandOverProfile = "HOP" + _s;
            await ((IEditable)type).SaveBOAsync();

            // A property type is stored as a PRO_TYPE lookup row: Descriptn holds its description
            // and LookupAlt its hand-over profile.
            Assert.Equal(("Duplex", "HOP" + _s), (LOOKUPInfoList.GetLOOKUPInfo("PRO_TYPE", "T" + _s).Descriptn, LOOKUPInfoList.GetLOOKUPInfo("PRO_TYPE", "T" + _s).LookupAlt));
            Assert.Contains(PropTypeInfoList.GetInfoList(), t => t.Code == "T" + _s && t.HandOverProfile == "HOP" + _s);
            Assert.Equal("Duplex", (await PropType.GetPropTypeAsync("T" + _s)).Description);

            await NewUnit("U1" + _s, "", "", "T" + _s);
            var own = await NewUnit("U2" + _s, "", "", "T" + _s);
            // U2 gets its own profile code, OWN, in AnalP9, while U1 keeps none.
            own.AnalP9 = "OWN";
            await own.SaveBOAsync();
            // A unit without its own AnalP9 takes the profile of its property type; U2's own OWN
            // wins over the type's.
            Assert.Equal("HOP" + _s, PROInfoList.GetPROInfo("U1" + _s).GetHandOverProfile());
            Assert.Equal("OWN", PROInfoList.GetPROInfo("U2" + _s).GetHandOverProfile());

            await PropType.DeletePropTypeAsync("T" + _s);
            Assert.False(await PropType.ExistsAsync("T" + _s));
        }

        [Fact]
        public async Task A_customer_is_created_read_and_listed()
        {
            var cus = await CUS.NewCUSAsync("C" + _s);
            cus.Name = "Buyer " + _s;
            cus.Telephone = "0901234567";
            cus.Email = "buyer@example.com";
            await cus.SaveBOAsync();

            var read = await CUS.GetCUSAsync("C" + _s);
            Assert.Equal(("Buyer " + _s, "0901234567", "buyer@example.com"), (read.Name, read.Telephone, read.Email));
            Assert.Equal("C" + _s, (await CUSInfoList.GetInfoListAsync(F("Name", "*" + _s))).Single().CustomerCode);
            // With the second argument true, an unknown code gives an info holding that code and
            // an empty telephone; without it, the result is null.
            Assert.Equal("0901234567", CUSInfoList.GetCUSInfo("C" + _s, true).Telephone);
            var unknown = CUSInfoList.GetCUSInfo("X" + _s, true);
            Assert.Equal(("X" + _s, ""), (unknown.CustomerCode, unknown.Telephone));
            Assert.Null(CUSInfoList.GetCUSInfo("X" + _s));
        }

        [Fact]
        public async Task A_key_already_used_is_refused()
        {
            await NewUnit("U" + _s, "", "RS");
            // NewPROAsync already refuses a key that exists, before any save.
            var refused = await Assert.ThrowsAsync<LanletecException>(() => PRO.NewPROAsync("U" + _s));
            Assert.Contains("U" + _s + " already exists", refused.Message);

            // two users start the same new unit: the second save is refused
            var first = await PRO.NewPROAsync("V" + _s);
            var second = await PRO.NewPROAsync("V" + _s);
            first.Caption = second.Caption = "Apartment";
            // Both objects were created before either save, so the check at creation passed for
            // both; the second save is refused instead.
            await first.SaveBOAsync();
            Assert.Contains("already exists", (await Assert.ThrowsAsync<LanletecException>(() => second.SaveBOAsync())).Message);
        }

        [Fact]
        public async Task A_required_field_left_empty_stops_the_save()
        {
            var pro = await PRO.NewPROAsync("U" + _s);
            pro.Status = "RS"; // no caption
            // With the caption left empty, the save throws a WarningException and nothing reaches
            // the table.
            var stopped = await Assert.ThrowsAsync<WarningException>(() => pro.SaveBOAsync());
            Assert.Contains("can not be saved", stopped.Message);
            Assert.False(await PRO.ExistsAsync("U" + _s));
        }

        [Fact]
        public async Task The_same_unit_id_in_two_entities_stays_apart()
        {
            await NewUnit("U" + _s, "B" + _s, "RS");
            try
            {
                // Switching the current entity hides the first unit and lets the same id be saved
                // there again, with status CF.
                Ctx.EntityInfo.CurrentBECode = "OTHER";
                Assert.False(await PRO.ExistsAsync("U" + _s));
                await NewUnit("U" + _s, "B" + _s, "CF");
            }
            finally
            {
                // Reset in finally so a failure does not leave later tests working in OTHER.
                Ctx.EntityInfo.CurrentBECode = null;
            }
            // Back in the default entity, the block's only unit is the RS one.
            Assert.Equal("RS", (await PROInfoList.GetInfoListAsync(F("AnalP0", "B" + _s))).Single().Status);
            await PRO.DeletePROAsync("U" + _s);
            // After deleting it, the $Entity filter still finds the unit in OTHER, which the
            // delete did not touch.
            Assert.Single(await PROInfoList.GetInfoListAsync(F("AnalP0", "B" + _s, "$Entity", "OTHER")));
        }
    }
}
