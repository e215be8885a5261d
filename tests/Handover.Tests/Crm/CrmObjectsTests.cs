/*
 * Exercises create, read, change, list and delete for several CRM objects against the configured
 * store. Each test builds its own rows and tags titles, codes and names with a random key, so the
 * filtered lists find only what that run made. Most tests end by deleting what they made, but the
 * log test leaves its entry in place. The constructor registers modules before any factory or info
 * list is touched. A nested LOG subclass exposes two of LOG's static bulk updates so the log test
 * can move an entry from a lead to a prospect and then to a customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO.CRM;
using JALRATO.Cache;
using JALRATO.Helper.Exceptions;
using JALRATO.Interfaces;
using Xunit;

namespace Handover.Tests.Crm
{
    /// <summary>News and media, news categories, the CRM log, concerns, promotions, prospects and visit bookings (part 003).</summary>
    public class CrmObjectsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own eight hex
        /// characters from a fresh Guid. That makes clashes with rows left by earlier runs
        /// unlikely, though not impossible.
        /// </summary>
        private readonly string _key = Guid.NewGuid().ToString("N").Substring(0, 8);

        public CrmObjectsTests()
        {
            // This runs before every test, because the factories, lists and description lookups
            // below are used straight after construction.
            ModuleRegister.CheckIn();
        }

        /// <summary>
        /// Builds the one-entry dictionary the info lists take as a filter. For example,
        /// Filter("ParentId", "7") narrows a list to rows whose ParentId is 7.
        /// </summary>
        private static Dictionary<string, string> Filter(string pKey, string pValue) => new Dictionary<string, string> { [pKey] = pValue };

        /// <summary>LOG's updates of the entries of a lead or prospect are for its subclasses.</summary>
        private class LogUpdates : LOG
        {
            /// <summary>
            /// Each wrapper returns the row count from the update. The log test expects 1 when
            /// exactly one entry carries the id, and 0 for an empty lead id.
            /// </summary>
            internal static int ProspectForLead(string pLead, string pProspect) => UpdateProspectForLead(pLead, pProspect);
            internal static int CustomerForProspect(string pProspect, string pCustomer) => UpdateCustomerCodeForProspect(pProspect, pCustomer);
        }

        [Fact]
        public async Task A_news_post_is_saved_listed_and_deleted_with_its_media()
        {
            var news = await NEWS.NewNEWSAsync("0");
            news.Category = "EVENT";
            news.Title = "Open day " + _key;
            news.Body = "Come and see the show flat";
            news.Medias.AddNew().Url = "https://example.org/poster.jpg";
            news.Medias.AddNew().Url = "https://example.org/tour.mp4";
            // SaveBOAsync returns the saved object, which holds the assigned LineNo. The local is
            // replaced so later reads, filters and deletes use that number rather than "0".
            news = (NEWS)await news.SaveBOAsync();

            var read = await NEWS.GetNEWSAsync(news.LineNo);
            Assert.Equal(("Open day " + _key, "Come and see the show flat"), (read.Title, read.Body));
            // The media are expected back in the order they were added, and each one points at the
            // post through ParentId.
            Assert.Equal(new[] { "https://example.org/poster.jpg", "https://example.org/tour.mp4" }, read.Medias.Select(m => m.Url));
            Assert.All(read.Medias, m => Assert.Equal(news.LineNo, m.ParentId));

            read.Title = "Open day moved " + _key;
            read.Medias[0].Descriptn = "Poster";
            // Removing a child before the save is expected to delete its row. That is why the
            // ParentId filter afterwards yields exactly one media, the described one.
            read.Medias.RemoveAt(1);
            await read.SaveBOAsync();
            var media = await MEDIAInfoList.GetInfoListAsync(Filter("ParentId", news.LineNo));
            Assert.Equal("Poster", media.Single().Descriptn);
            // A null filter lists every media row, and this one must be among them.
            Assert.Contains(await MEDIAInfoList.GetInfoListAsync(null), m => m.LineNo == media.Single().LineNo);
            Assert.Equal(news.LineNo, (await NEWSInfoList.GetInfoListAsync(Filter("Title", "Open day moved " + _key))).Single().LineNo);
            Assert.Contains(await NEWSInfoList.GetInfoListAsync(null), n => n.LineNo == news.LineNo);

            await NEWS.DeleteNEWSAsync(news.LineNo);
            Assert.False(await NEWS.ExistsAsync(news.LineNo));
            // Deleting the post is expected to take its remaining media with it.
            Assert.False(await MEDIA.ExistsAsync(media.Single().LineNo));
        }

        [Fact]
        public async Task A_news_category_is_added_listed_copied_and_deleted()
        {
            var code = "NC" + _key;
            var category = await NewsCategory.NewNewsCategoryAsync(code);
            category.Name = "Events";
            category.OtherName = "Su kien";
            await ((IEditable)category).SaveBOAsync();
            // GetDescription and the synchronous list are read straight after the save, so they
            // must already reflect it.
            Assert.Equal("Events", NewsCategoryInfoList.GetDescription(code));
            Assert.Contains(NewsCategoryInfoList.GetInfoList(), c => c.Code == code && c.OtherName == "Su kien");

            // CopyBOAsync takes the code of the new record, and the copy keeps the name, as the
            // description lookup on the new code shows.
            var copy = await (await NewsCategory.GetNewsCategoryAsync(code)).CopyBOAsync(code + "C");
            await ((IEditable)copy).SaveBOAsync();
            Assert.Equal("Events", NewsCategoryInfoList.GetDescription(code + "C"));
            // By now the "C" code exists, so a second copy to it is expected to throw.
            await Assert.ThrowsAsync<LanletecException>(() => category.CopyBOAsync(code + "C"));

            await NewsCategory.DeleteNewsCategoryAsync(code);
            await NewsCategory.DeleteNewsCategoryAsync(code + "C");
            Assert.False(await NewsCategory.ExistsAsync(code));
            // StartsWith(code) covers both the original and its copy.
            Assert.DoesNotContain(NewsCategoryInfoList.GetInfoList(), c => c.Code.StartsWith(code));
        }

        [Fact]
        public async Task A_log_entry_follows_its_lead_to_a_prospect_and_a_customer()
        {
            var random = new Random();
            // The ids are random numbers from 100000 up. The bulk updates match by id across all
            // log rows, so the counts of 1 asserted below depend on no other row sharing them.
            string lead = random.Next(100000, int.MaxValue).ToString(), prospect = random.Next(100000, int.MaxValue).ToString();
            var log = await LOG.NewLOGAsync("0");
            log.LogType = "CALL";
            log.LogMessage = "Asked for the price list " + _key;
            log.Descriptn = "First call";
            log.LeadId = lead;
            log = (LOG)await log.SaveBOAsync();

            var read = await LOG.GetLOGAsync(log.LineNo);
            // LogDate is never set before saving, yet it is expected to read back as today in
            // dd/MM/yyyy, so the save stamps it.
            Assert.Equal(("CALL", "First call", lead, DateTime.Today.ToString("dd/MM/yyyy")), (read.LogType, read.Descriptn, read.LeadId, read.LogDate));
            Assert.Equal(log.LineNo, (await LOGInfoList.GetInfoListAsync(Filter("LogMessage", "Asked for the price list " + _key))).Single().LineNo);
            Assert.True(await LOGInfoList.ContainsCodeAsync(log.LineNo));

            Assert.Equal(1, LogUpdates.ProspectForLead(lead, prospect));
            // Order matters here: this update finds the row by the prospect id that the previous
            // update just wrote.
            Assert.Equal(1, LogUpdates.CustomerForProspect(prospect, "C-" + _key));
            read = await LOG.GetLOGAsync(log.LineNo);
            Assert.Equal((prospect, "C-" + _key), (read.ProspectId, read.CustomerCode));
            // An empty lead id matches no row, so nothing is updated.
            Assert.Equal(0, LogUpdates.ProspectForLead("", "1"));
        }

        [Fact]
        public async Task A_concern_is_kept_changed_listed_and_deleted()
        {
            var concern = await CRN.NewCRNAsync("0");
            concern.CusCode = "CUS-" + _key;
            concern.Concern01 = "Parking";
            concern = (CRN)await concern.SaveBOAsync();
            var read = await CRN.GetCRNAsync(concern.LineNo);
            read.Concern01 = "Parking and school";
            await read.SaveBOAsync();

            Assert.Equal("Parking and school", (await CRNInfoList.GetInfoListAsync(Filter("CusCode", "CUS-" + _key))).Single().Concern01);
            // Asking the factory for a new concern under a LineNo that already exists is expected
            // to throw at once.
            await Assert.ThrowsAsync<LanletecException>(() => CRN.NewCRNAsync(concern.LineNo));
            await CRN.DeleteCRNAsync(concern.LineNo);
            Assert.False(await CRN.ExistsAsync(concern.LineNo));
        }

        [Fact]
        public async Task A_promotion_is_kept_changed_listed_and_deleted()
        {
            var code = "PR" + _key;
            var promotion = await PROM.NewPROMAsync(code);
            promotion.PromotionName = "Summer";
            promotion.PromContent = "10% off";
            // The "T" value is expected to be stored as today's date, as the list check below
            // asserts in dd/MM/yyyy.
            promotion.StartDate = "T";
            await promotion.SaveBOAsync();
            var read = await PROM.GetPROMAsync(code);
            read.PromotionName = "Summer sale";
            await read.SaveBOAsync();

            var listed = (await PROMInfoList.GetInfoListAsync(Filter("PromotionCode", code))).Single();
            Assert.Equal(("Summer sale", DateTime.Today.ToString("dd/MM/yyyy")), (listed.PromotionName, listed.StartDate));
            // For promotions the duplicate code is accepted by NewPROMAsync and refused only at
            // save, unlike the line-numbered objects in the other tests.
            var again = await PROM.NewPROMAsync(code);
            again.PromContent = "Twice";
            again.StartDate = "T";
            await Assert.ThrowsAsync<LanletecException>(() => again.SaveBOAsync());
            await PROM.DeletePROMAsync(code);
            Assert.False(await PROM.ExistsAsync(code));
        }

        [Fact]
        public async Task A_prospect_is_kept_changed_listed_and_deleted()
        {
            var prospect = await PROS.NewPROSAsync("0");
            prospect.ProspectName = "Nguyen " + _key;
            prospect.CustomerCode = "C-" + _key;
            prospect.LeadId = "12";
            prospect = (PROS)await prospect.SaveBOAsync();
            var read = await PROS.GetPROSAsync(prospect.LineNo);
            read.Telephone = "0901234567";
            await read.SaveBOAsync();

            read = await PROS.GetPROSAsync(prospect.LineNo);
            Assert.Equal(("0901234567", "C-" + _key, "12"), (read.Telephone, read.CustomerCode, read.LeadId));
            Assert.Equal(prospect.LineNo, (await PROSInfoList.GetInfoListAsync(Filter("ProspectName", "Nguyen " + _key))).Single().LineNo);
            // The same pattern applies to prospects: an existing LineNo makes the factory throw.
            await Assert.ThrowsAsync<LanletecException>(() => PROS.NewPROSAsync(prospect.LineNo));
            await PROS.DeletePROSAsync(prospect.LineNo);
            Assert.False(await PROS.ExistsAsync(prospect.LineNo));
        }

        [Fact]
        public async Task A_visit_booking_is_kept_changed_listed_and_deleted()
        {
            var booking = await VBKG.NewVBKGAsync("0");
            booking.Name = "Tran " + _key;
            booking.RegDate = "T";
            booking.VisitType = "SHOWFLAT";
            booking.EstVisitTime = "2";
            // Dob is an explicit date and comes back unchanged, while PreferredDate "T" is
            // expected back as today's date.
            booking.Dob = "15/03/1990";
            booking.PreferredDate = "T";
            booking = (VBKG)await booking.SaveBOAsync();
            var read = await VBKG.GetVBKGAsync(booking.LineNo);
            Assert.Equal(("15/03/1990", DateTime.Today.ToString("dd/MM/yyyy")), (read.Dob, read.PreferredDate));
            read.Phone = "0907654321";
            await read.SaveBOAsync();

            Assert.Equal("0907654321", (await VBKGInfoList.GetInfoListAsync(Filter("Name", "Tran " + _key))).Single().Phone);
            Assert.Contains(await VBKGInfoList.GetInfoListAsync(null), b => b.LineNo == booking.LineNo);
            // The booking's own LineNo can't be reused for a new booking.
            await Assert.ThrowsAsync<LanletecException>(() => VBKG.NewVBKGAsync(booking.LineNo));
            await VBKG.DeleteVBKGAsync(booking.LineNo);
            Assert.False(await VBKG.ExistsAsync(booking.LineNo));
        }
    }
}
