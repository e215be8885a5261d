using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>The app's memo editor (behind <see cref="MemoEditService"/>): the <see cref="MemoInput"/> dialog; cancelled, it gives nothing (null).</summary>
    public class MemoEditService_Imp : IMemoEditService
    {
        Task<string> IMemoEditService.GetStringAsync(string pTitle, string pDefaultText)
        {
            return MemoInput.AskUserAsync(pTitle, pDefaultText);
        }
    }
}
