/*
 * Tests real-estate contracts, rental contracts, feedback, event types with property events, and
 * the ledger settings object. A six-character upper-case run code is shared by the whole class and
 * combined with a prefix per test to make ids unique. Every test except the ledger one deletes
 * what it creates; the ledger test overwrites the single settings object and leaves it saved.
 * Child lists are filled before the first save. The tests expect the save to number the children
 * and stamp their parent keys, and deleting a parent to remove its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO.RE;
using JALRATO.Cache;
using JALRATO.Helper.Exceptions;
using Xunit;

namespace Handover.Tests.RealEstate
{
    /// <summary>Part 004's contracts, rental contracts, feedback, property events and ledger settings.</summary>
    public class ContractsTests
    {
        /// <summary>
        /// Being static, this code is shared by every test in the class, which is why each test
        /// prefixes it differently (CT, CU, RC, EV) to keep their ids apart.
        /// </summary>
        private static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();

        public ContractsTests()
        {
            ModuleRegister.CheckIn();
        }

        /// <summary>
        /// Builds a one-entry filter for the info lists, such as By("ContractId", id).
        /// </summary>
        private static Dictionary<string, string> By(string pKey, string pValue) => new Dictionary<string, string> { [pKey] = pValue };

        [Fact]
        public async Task A_sale_contract_with_owners_and_a_payment_plan_is_created_changed_listed_and_deleted()
        {
            var id = "CT" + Run;
            var ctr = await CTR.NewCTRAsync(id);
            ctr.Title = "Unit A101";
            ctr.ClientId = "C-" + Run;
            ctr.ContrDate = "T";
            foreach (var name in new[] { "An", "Binh" }) ctr.ContractOwners.AddNew().Name = name;
            for (int i = 0; i < 3; i++) ctr.PaymentPlan.AddNew().TransAmt = "100000";
            // One save writes the header together with both owners and all three plan lines.
            await ctr.SaveBOAsync();

            var read = await CTR.GetCTRAsync(id);
            // Owners get a ContactId made of the contract id and a two-digit sequence in the order
            // they were added. For example, with run code AB12CD they become CTAB12CD-01 and
            // CTAB12CD-02.
            Assert.Equal(new[] { (id + "-01", "An"), (id + "-02", "Binh") }, read.ContractOwners.Select(o => (o.ContactId, o.Name)));
            // Plan lines are numbered 01 to 03 by the save, not by the test.
            Assert.Equal(new[] { "01", "02", "03" }, read.PaymentPlan.Select(l => l.PaymentNo));

            // Index 1 is the second plan line, so only the middle amount changes.
            read.PaymentPlan[1].TransAmt = "150000";
            await read.SaveBOAsync();
            Assert.Equal(new[] { "100000", "150000", "100000" }, (await CTR.GetCTRAsync(id)).PaymentPlan.Select(l => l.TransAmt));
            Assert.Contains(await CTRInfoList.GetInfoListAsync(By("ContractId", id)), c => c.ContractId == id);
            // The plan lines are also listed on their own, filtered by the contract id.
            Assert.Equal(3, (await CPPInfoList.GetInfoListAsync(By("ContractId", id))).Count);

            await CTR.DeleteCTRAsync(id);
            Assert.False(await CTR.ExistsAsync(id));
            Assert.Empty(await CPPInfoList.GetInfoListAsync(By("ContractId", id)));
            // Getting a deleted contract is expected to return an empty object rather than throw.
            Assert.Empty((await CTR.GetCTRAsync(id)).ContractOwners);
        }

        [Fact]
        public async Task A_contract_needs_a_client_and_its_id_can_not_be_taken_twice()
        {
            var id = "CU" + Run;
            var ctr = await CTR.NewCTRAsync(id);
            ctr.Title = "No client yet";
            // Without a ClientId the contract is not savable. Saving anyway raises
            // WarningException, not the exception used for duplicates.
            Assert.False(ctr.IsSavable);
            await Assert.ThrowsAsync<WarningException>(() => ctr.SaveBOAsync());

            ctr.ClientId = "C-" + Run;
            await ctr.SaveBOAsync();
            // Once saved, the id can't be reused by the factory, and the message says it already
            // exists.
            var refused = await Assert.ThrowsAsync<LanletecException>(() => CTR.NewCTRAsync(id));
            Assert.Contains("already exists", refused.Message);
            await CTR.DeleteCTRAsync(id);
        }

        [Fact]
        public async Task A_rental_contract_with_its_monthly_prices_is_created_read_listed_and_deleted()
        {
            var id = "RC" + Run;
            var rent = await RENTCTR.NewRENTCTRAsync(id);
            rent.Title = "Shop 12";
            rent.ClientId = "C-" + Run;
            // The chained assignment sets all three dates to "T".
            rent.ContrDate = rent.StartDate = rent.FeeDate = "T";
            rent.EndDate = "31/12/2030";
            var first = rent.Prices.AddNew();
            first.EffectiveDate = "20250101";
            first.UnitPrice = "1200";
            // Only the first price sets Value02.
            first.Value02 = "1250";
            var second = rent.Prices.AddNew();
            second.EffectiveDate = "20250701";
            second.UnitPrice = "1300";
            await rent.SaveBOAsync();
            Assert.True(await RENTCTR.ExistsAsync(id));

            var read = await RENTCTR.GetRENTCTRAsync(id);
            Assert.Equal("Shop 12", read.Title);
            // The second price never set Value02 and reads back as "0". Ordering by PriceNo is
            // expected to follow the order the prices were added.
            Assert.Equal(new[] { ("1200", "1250"), ("1300", "0") }, read.Prices.OrderBy(p => p.PriceNo).Select(p => (p.UnitPrice, p.Value02)));
            Assert.Contains(RENTCTRInfoList.GetInfoList(By("ContractId", id)), c => c.ContractId == id);

            await RENTCTR.DeleteRENTCTRAsync(id);
            Assert.False(await RENTCTR.ExistsAsync(id));
            Assert.Empty((await RENTCTR.GetRENTCTRAsync(id)).Prices);
        }

        [Fact]
        public async Task Feedback_with_two_detail_lines_is_created_read_listed_and_deleted()
        {
            var fbk = await FBK.NewFBKAsync("0");
            fbk.FeedbackContent = "Water leak " + Run;
            fbk.PropertyId = "A101";
            foreach (var step in new[] { "Plumber visit", "Fixed" })
            {
                var line = fbk.Details.AddNew();
                line.PerformanceDate = "T";
                line.Descriptn = step;
            }
            fbk = (FBK)await fbk.SaveBOAsync();

            var read = await FBK.GetFBKAsync(fbk.LineNo);
            Assert.Equal("Water leak " + Run, read.FeedbackContent);
            Assert.Equal(new[] { "Plumber visit", "Fixed" }, read.Details.Select(d => d.Descriptn));
            // Each detail line is stamped with the feedback's LineNo as FbkId.
            Assert.All(read.Details, d => Assert.Equal(fbk.LineNo, d.FbkId));
            Assert.Contains(await FBKInfoList.GetInfoListAsync(By("LineNo", fbk.LineNo)), f => f.LineNo == fbk.LineNo);
            Assert.Equal(2, (await FBKDInfoList.GetInfoListAsync(By("FbkId", fbk.LineNo))).Count);

            await FBK.DeleteFBKAsync(fbk.LineNo);
            Assert.False(await FBK.ExistsAsync(fbk.LineNo));
            // Deleting the feedback is expected to delete its detail lines too.
            Assert.Empty(await FBKDInfoList.GetInfoListAsync(By("FbkId", fbk.LineNo)));
        }

        [Fact]
        public async Task Event_types_and_property_events_are_created_listed_read_and_deleted()
        {
            var type = "EV" + Run;
            var evt = await EVT.NewEVTAsync(type);
            evt.Descriptn = "Keys handed over";
            await evt.SaveBOAsync();
            Assert.Equal("Keys handed over", (await EVT.GetEVTAsync(type)).Descriptn);
            Assert.Contains(await EVTInfoList.GetInfoListAsync(new Dictionary<string, string>()), e => e.EventType == type);

            var events = new List<PEV>();
            foreach (var unit in new[] { "A101", "A102" })
            {
                var pev = await PEV.NewPEVAsync("0");
                pev.EventType = type;
                pev.EventDate = "T";
                pev.PropertyId = unit;
                pev.Descriptn = "Keys to " + unit;
                events.Add((PEV)await pev.SaveBOAsync());
            }
            // PEV's LineNo is numeric here, and two saves in a row are expected to get consecutive
            // numbers.
            Assert.Equal(events[0].LineNo + 1, events[1].LineNo);
            // The numeric LineNo is turned into a string because the lookups take the key as a
            // string.
            var read = await PEV.GetPEVAsync(events[1].LineNo.ToString());
            Assert.Equal((type, "A102"), (read.EventType, read.PropertyId));
            Assert.Equal(2, PEVInfoList.GetInfoList(By("EventType", type)).Count);

            // The property events are removed before their event type.
            foreach (var pev in events) await PEV.DeletePEVAsync(pev.LineNo.ToString());
            Assert.False(await PEV.ExistsAsync(events[0].LineNo.ToString()));
            await EVT.DeleteEVTAsync(type);
            Assert.False(await EVT.ExistsAsync(type));
        }

        [Fact]
        public async Task The_ledger_settings_are_read_changed_saved_and_read_back_after_the_cache_is_reset()
        {
            var red = RED.GetRED();
            // Until module check-in, GetRED returns the same cached instance.
            Assert.Same(red, RED.GetRED());
            red.InvPrefix = "INV" + Run;
            red.UpdateConvRate = true;
            await red.SaveBOAsync();

            // Check-in drops the cached object, so the next GetRED builds a new one from the
            // store. NotSame and the saved values below show this.
            ModuleCheckin.CheckIn();
            var again = RED.GetRED();
            Assert.NotSame(red, again);
            Assert.Equal(("INV" + Run, true), (again.InvPrefix, again.UpdateConvRate));
        }
    }
}
