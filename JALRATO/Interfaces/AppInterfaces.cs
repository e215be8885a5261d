using System.Threading.Tasks;
using Xamarin.Forms;

namespace JALRATO.Interfaces
{
    /// <summary>The running app: opens pages and dialogs on top of the current page.</summary>
    public interface IMainApp
    {
        Task OpenPageAsync(Page page);
        Task OpenDialogAsync(Page page);
        Page GetCurrentPage();
    }

    /// <summary>A page that runs the actions its buttons and commands name.</summary>
    public interface ICommandRouter
    {
        Task LaunchActionAsync(string Cmd);
        Task RefreshAfterRunCmd();
        Task ForceRefreshWhenActive();
    }

    /// <summary>A page with an id and a title that can show a waiting message.</summary>
    public interface IPageView
    {
        string PageId { get; }
        string Title { get; set; }
        void ShowWaiting(string pText, string pDetail);
        void WaitingDone();
    }

    /// <summary>A page or view with an activity indicator.</summary>
    public interface IHasActivityIndicator
    {
        CORE.ActivityIndicatorModel AI { get; }
    }
}
