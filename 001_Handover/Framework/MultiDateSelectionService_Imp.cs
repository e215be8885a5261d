using System.Collections;
using System.Threading.Tasks;
using JALRATO.Views.Dialog;

namespace JALRATO.Services.UI
{
    /// <summary>
    /// The app's value selection (behind <see cref="ValueSelector"/>): the list code "Dates" asks for several dates or date ranges
    /// with the <see cref="DateMultiSelector"/> dialog (its answer a date criteria "&lt;&lt;yyyyMMdd..yyyyMMdd|...", nothing when
    /// cancelled); every other code and list goes to <see cref="ValueSelectionService_Imp"/> (calendar, period, time, list).
    /// </summary>
    public class MultiDateSelectionService_Imp : IValueSelectionService
    {
        public const string DatesCode = "Dates";

        private readonly IValueSelectionService _values = new ValueSelectionService_Imp();

        Task<string> IValueSelectionService.SelectAsync(string pListCode, string question, string defaultValue)
        {
            if (new CmdArg(pListCode).GetShortCutSegment(0).Equals(DatesCode, System.StringComparison.OrdinalIgnoreCase))
                return DateMultiSelector.AskUserAsync(question, defaultValue);
            return _values.SelectAsync(pListCode, question, defaultValue);
        }

        Task<string> IValueSelectionService.SelectAsync(IList pList, string question, string defaultValue) => _values.SelectAsync(pList, question, defaultValue);

        Task<object> IValueSelectionService.SelectObjectAsync(string pListCode, string question, string defaultValue) => _values.SelectObjectAsync(pListCode, question, defaultValue);

        Task<object> IValueSelectionService.SelectObjectAsync(IList pList, string question, string defaultValue) => _values.SelectObjectAsync(pList, question, defaultValue);
    }
}
