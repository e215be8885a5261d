using System.Collections;
using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>
    /// Lets the user pick a value: from a list of objects, or from the list a code names (a class name or URL,
    /// "Calendar", "Period", "Time"). The app registers how it asks.
    /// </summary>
    public interface IValueSelectionService
    {
        Task<string> SelectAsync(string pListCode, string question, string defaultValue);
        Task<string> SelectAsync(IList pList, string question, string defaultValue);
        Task<object> SelectObjectAsync(string pListCode, string question, string defaultValue);
        Task<object> SelectObjectAsync(IList pList, string question, string defaultValue);
    }

    /// <summary>Facade over the registered <see cref="IValueSelectionService"/>: with nobody to ask, the default value stands.</summary>
    public static class ValueSelector
    {
        private static IValueSelectionService Service => ServicesContainer.Get<IValueSelectionService>();

        public static Task<string> SelectAsync(string pListCode, string pQuestion, string pDefaultValue = "")
        {
            return Service?.SelectAsync(pListCode, pQuestion, pDefaultValue) ?? Task.FromResult(pDefaultValue ?? string.Empty);
        }

        public static Task<string> SelectAsync(IList pList, string pQuestion, string pDefaultValue = "")
        {
            return Service?.SelectAsync(pList, pQuestion, pDefaultValue) ?? Task.FromResult(pDefaultValue ?? string.Empty);
        }
    }
}
