/*
 * Shows a modal calendar page and hands the chosen day, month or year back as a string to an
 * awaiting caller. AskUserAsync sets the page's mode and default date, pushes it through
 * ShowDialogAsync, then waits on a background thread for a wait handle that the page's
 * Disappearing event sets. Event handlers fill _selected and _currentMonth as the user navigates
 * and pop the page, and Cancel empties the result first. ReturnMode picks the format: "yyyy-MM-dd"
 * for days, "yyyy-MM" for months, the year number for years.
 */
using JALRATO.Helper;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using JALRATO.SmartData;
using System;
using System.Threading;
using System.Threading.Tasks;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JALRATO.Views.Dialog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateSelector : ContentPage
    {
        private string ReturnMode = "D"; // "D" Day, "M" Month, "Y" Year

		/// <summary>
		/// Month last navigated to or selected, as "yyyy-MM"; OK in month and year modes prefers it
		/// over SelectedDate.
		/// </summary>
		private string _currentMonth = "";

        /// <summary>
        /// Result that AskUserAsync reads once the page has disappeared; Cancel sets it to an empty
        /// string.
        /// </summary>
        private string _selected = "";

        public DateSelector()
        {
            InitializeComponent();

            calendar.SelectionChanged += Calendar_SelectionChanged;
            calendar.OnDateCellHolding += Calendar_OnDateCellHolding;
            btnOK.Clicked += BtnOK_Clicked;
            btnCancel.Clicked += BtnCancel_Clicked;
        }

        private void Calendar_OnCalendarTapped(object sender, CalendarTappedEventArgs e)
        {
            // in Month view
            if (calendar.ViewMode == ViewMode.Month && ReturnMode == "M")
            {
				_currentMonth = String.Format("{0:yyyy-MM}", e.DateTime);
                _selected = _currentMonth;
                Navigation.PopModalAsync();
            }
            else
            {
                // Skips taps that carry the OLE automation zero date instead of a real cell date.
                if (!e.DateTime.Equals(DateTime.FromOADate(0)))
                { 
                    _selected = String.Format("{0:yyyy-MM-dd}", e.DateTime);
                }
            }

        }

        private void Calendar_OnDateCellHolding(object sender, DayCellHoldingEventArgs e)
        {
            if (calendar.SelectedDate != null)
            { 
                _selected = String.Format("{0:yyyy-MM-dd}", calendar.SelectedDate);
            }

            Navigation.PopModalAsync();
        }

        private void calendar_MonthChanged(object sender, MonthChangedEventArgs e)
		{
			_currentMonth = String.Format("{0:yyyy-MM}", e.CurrentValue);
        }

        private void Calendar_SelectionChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs e)
        {
            // Becomes null when the selection is cleared.
            _selected = calendar.SelectedDate?.ToSunDate().ToString();
            // A null SelectedDate formats as an empty string, which makes OK fall back to
            // SelectedDate in month and year modes.
            _currentMonth = String.Format("{0:yyyy-MM}", calendar.SelectedDate);
        }

        private void BtnOK_Clicked(object sender, EventArgs e)
        {
            if (ReturnMode == "M")
            {
                // If neither a month nor a date is known, the page stays open.
                if (!string.IsNullOrEmpty(_currentMonth))
                {
                    _selected = _currentMonth;
                    Navigation.PopModalAsync();
                }
                else if (calendar.SelectedDate != null)
                {
                    _selected = $"{calendar.SelectedDate:yyyy-MM}";
                    Navigation.PopModalAsync();
                }
            }
            else if (ReturnMode == "Y")
            {
                if (!string.IsNullOrEmpty(_currentMonth))
                {
                    // Takes the Year of a SmartPeriod built from the stored "yyyy-MM" text.
                    _selected = (new SmartPeriod(_currentMonth).Year).ToString();
                    Navigation.PopModalAsync();
                }
                else if (calendar.SelectedDate != null)
                {
                    _selected = $"{calendar.SelectedDate:yyyy}";
                    Navigation.PopModalAsync();
                }
            }
            else
            {
                if (calendar.SelectedDate != null)
                {
                    _selected = $"{calendar.SelectedDate:yyyy-MM-dd}";
                }
                // Day mode closes even without a selection, keeping whatever _selected already
                // held.
                Navigation.PopModalAsync();
            }
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            _selected = string.Empty;
            Navigation.PopModalAsync();
        }

        public static async Task<string> AskUserAsync(string Title, string DefaultValue, string pViewMode = "")
        {
            // AutoReset: the single Set from Disappearing releases the one WaitOne below.
            EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            DateSelector dlg = new DateSelector();
            dlg.SelectorTitle.Text = Title;

            if (!string.IsNullOrEmpty(pViewMode))
            {
                // Unrecognised modes keep ReturnMode "D" and the calendar's default view; note
                // "Century" opens the Decade view while "Decade" opens the Year view.
                switch (pViewMode)
                {
                    case "Period":
                    case "Month":
                        dlg.ReturnMode = "M";
                        dlg.calendar.ViewMode = ViewMode.Month;
                        break;

                    case "Century":
                        dlg.ReturnMode = "Y";
                        dlg.calendar.ViewMode = ViewMode.Decade;
                        break;

                    case "Year":
                    case "Decade":
                        dlg.ReturnMode = "Y";
                        dlg.calendar.ViewMode = ViewMode.Year;
                        break;
                }
            }
            

            if (!string.IsNullOrEmpty(DefaultValue))
            {
                // Runs after the view mode is set, so the default date is shown in the chosen
                // view.
                dlg.calendar.SelectedDate = new SmartDate(DefaultValue).Date;
            }



            // Every pop, whether from OK, Cancel, tap or hold, raises Disappearing, which ends the
            // wait.
            dlg.Disappearing += (sender, e) =>
            {
                //Hide Dialog
                waitHandle.Set();
            };

            // Without a current page nothing is shown, so the caller gets an empty string instead
            // of waiting forever.
            if (!await ShowDialogAsync(dlg))
                return string.Empty;

            // Blocking inside Task.Run keeps the UI thread free to run the dialog's handlers.
            await Task.Run(() => waitHandle.WaitOne());
            return dlg._selected;
        }

        private static async Task<bool> ShowDialogAsync(DateSelector page)
        {
            if (page == null) return false;
            IMainApp vCurApp = Application.Current as IMainApp;
            Page vPage = vCurApp?.GetCurrentPage();

            if (vPage != null)
            {
                // Off the main thread the push is marshalled and not awaited, so a true result
                // does not mean the page is already visible; errors go to TaskFireAndAlertIfError.
                if (MainThread.IsMainThread)
                {
                    await vPage.Navigation.PushModalAsync(page);
                }
                else
                {
                    Xamarin.Forms.Device.InvokeOnMainThreadAsync(()
                          =>
                    {
                        return vPage.Navigation.PushModalAsync(page);
                    }).TaskFireAndAlertIfError();
                }
            }
            return vPage != null;
        }

        private void calendar_OnViewModeChanged(object sender, ViewModeChangedEventArgs e)
        {

            // In month mode, drilling down into the day view means a month was picked, so it
            // becomes the result and the page closes.
            if (e.ViewMode == ViewMode.Day && ReturnMode == "M")
			{
                _currentMonth = String.Format("{0:yyyy-MM}", e.DateTime);
				_selected = _currentMonth;
				Navigation.PopModalAsync();
			}

        }
    }

}
