using System.Threading.Tasks;

namespace JALRATO.Services
{
    /// <summary>
    /// Where the help of a topic ("reporttags/slookup") is read: the help site (setting HANDOVER_HELP_URL, by default
    /// https://help.example/) followed by the topic.
    /// </summary>
    public static class HelpService
    {
        public static Task<string> GetHelpTopicUrlAsync(string pTopic)
        {
            var site = Ctx.Setting("HANDOVER_HELP_URL", "https://help.example/");
            if (!site.EndsWith("/")) site += "/";
            return Task.FromResult(site + (pTopic ?? string.Empty).Trim().TrimStart('/'));
        }
    }
}
