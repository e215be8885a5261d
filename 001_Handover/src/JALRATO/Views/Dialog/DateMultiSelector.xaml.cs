/*
 * Shows a modal calendar page where the user picks several date ranges, and returns the picks to
 * an awaiting caller as one string. AskUserAsync builds and pushes the page, then waits on a
 * handle that the page's Disappearing event sets. The OK and Cancel handlers set _selected before
 * they close the page, so the caller reads the result only after it is final.
 */
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.Models.UI;
using JALRATO.SmartData;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALRATO.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateMultiSelector : ContentPage
    {
        /// <summary>
        /// Result read by AskUserAsync; it stays empty unless OK is pressed with at least one
        /// range.
        /// </summary>
        string _selected = "";

        public DateMultiSelector()
        {
            InitializeComponent();
            calendar.SelectionMode = Syncfusion.SfCalendar.XForms.SelectionMode.MultiRangeSelection;
            btnOK.Clicked += BtnOK_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
        }

        private void BtnOK_Clicked(object sender, EventArgs e)
        {
            if (calendar.SelectedRange != null)
            {
                if (calendar.SelectedRange is IList ranges && ranges.Count > 0)
                {
                    // Joins the ranges in selection order, e.g. two ranges give "<<a..b|c..d",
                    // where each date is formatted by ToSunDate.
                    _selected = "<<" + string.Join("|", from SelectionRange range in ranges
                                                       select range.StartDate.ToSunDate() + ".." + range.EndDate.ToSunDate());
                }
            }
            // Closing the page raises Disappearing, which releases the waiter in AskUserAsync.
            Navigation.PopModalAsync();
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            _selected = string.Empty;
            Navigation.PopModalAsync();
        }

        public static async Task<string> AskUserAsync(string Title, string DefaultValue, string pViewMode = "")
        {
            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            DateMultiSelector dlg = new DateMultiSelector();
            dlg.SelectorTitle.Text = Title;
            if (!string.IsNullOrEmpty(DefaultValue))
                dlg.calendar.SelectedDate = new SmartDate(DefaultValue).Date;
            // AutoReset lets one Set release exactly one WaitOne, the one below.
            dlg.Disappearing += (sender, e) =>
            {
                waitHandle.Set();
            };

            // If no current page could host the dialog, it never appears, so the method returns
            // the empty string at once instead of waiting forever.
            if (!await ShowDialogAsync(dlg))
                return dlg._selected;
            // Blocks a thread-pool thread rather than the UI thread, which must stay free to run
            // the dialog.
            await Task.Run(() => waitHandle.WaitOne());
            return dlg._selected;
        }

        /// <summary>
        /// Shows the specified page as a modal dialog on top of the current page.
        /// </summary>       
        static async Task<bool> ShowDialogAsync(DateMultiSelector page)
        {
            if (page == null) return false;

            var CPage = (Application.Current as IMainApp)?.GetCurrentPage();
            if (CPage != null)
            {
                // Off the UI thread the push is started without awaiting it, so true may come back
                // before the page is shown.
                if (MainThread.IsMainThread)
                    await CPage.Navigation.PushModalAsync(page);
                else
                    Device.InvokeOnMainThreadAsync(() => CPage.Navigation.PushModalAsync(page)).TaskFireAndAlertIfError();
            }
            return CPage != null;
        }
    }
}
