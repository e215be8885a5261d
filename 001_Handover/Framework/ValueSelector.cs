using System.Collections;
using System.Threading.Tasks;
using JALRATO.Interfaces;
using JALRATO.Views.BaseView;
using Xamarin.Forms;

namespace JALRATO.Views.Dialog
{
    /// <summary>
    /// The dialog that lets the user pick one item of a list: a modal page holding a <see cref="ListSelectorView"/>,
    /// whose buttons and taps come back here as actions ("ItemTapped", "Select", "Close").
    /// The list is the one the command hands on, else the list of the class it names.
    /// </summary>
    public class ValueSelector : ContentPage, ICommandRouter
    {
        private readonly ListSelectorView _selector = new ListSelectorView();
        private readonly TaskCompletionSource<object> _answer = new TaskCompletionSource<object>();
        private object _current;

        private ValueSelector(string pTitle, IList pItems)
        {
            Title = pTitle;
            _selector.SetTitle(pTitle);
            _selector.AssignData(pItems);
            Content = _selector;
        }

        /// <summary>Asks the user to pick an item; null when the dialog is closed without one.</summary>
        public static async Task<object> SelectValueDialogAsync(CmdArg pArg)
        {
            var items = pArg._bo as IList ?? await BOFactory.GetInfoListAsync(pArg.GetShortCutSegment(0), pArg.GetDictionary()) as IList;
            var dialog = new ValueSelector(pArg.GetValueBySystemKey("$title", string.Empty), items);
            await ((IMainApp)Application.Current).OpenDialogAsync(dialog);
            return await dialog._answer.Task;
        }

        async Task ICommandRouter.LaunchActionAsync(string Cmd)
        {
            switch (Cmd)
            {
                case "ItemTapped":
                    _current = _selector.GetCurrentItem();
                    break;
                case "Select":
                    await Navigation.PopModalAsync();
                    _answer.TrySetResult(_selector.GetCurrentItem() ?? _current);
                    break;
                case "Close":
                    await Navigation.PopModalAsync();
                    _answer.TrySetResult(null);
                    break;
            }
        }

        Task ICommandRouter.RefreshAfterRunCmd() => Task.CompletedTask;

        Task ICommandRouter.ForceRefreshWhenActive() => Task.CompletedTask;
    }
}
