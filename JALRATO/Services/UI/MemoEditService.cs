using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>Asks the user for a longer text (a comment, a reason) under a title; the app registers how.</summary>
    public interface IMemoEditService
    {
        Task<string> GetStringAsync(string pTitle, string pDefaultText);
    }

    /// <summary>Facade over the registered <see cref="IMemoEditService"/>: with none registered there is nobody to ask, and no answer ("").</summary>
    public static class MemoEditService
    {
        public static async Task<string> GetStringAsync(string pTitle, string pDefaultText)
        {
            var service = ServicesContainer.Get<IMemoEditService>();
            if (service == null) return string.Empty;
            return await service.GetStringAsync(pTitle, pDefaultText) ?? string.Empty;
        }
    }
}
