// Stand-in for Syncfusion.SfCalendar.XForms (SfCalendar, SelectionRange, the enums and event args), written from
// how the Handover app uses it (DateSelector, DateMultiSelector and their XAML).
// No renderer: SfCalendar is an InputView, so the text host prints it as an entry whose text is the selection
// ("[entry calendar] 2026-12-24") and `type calendar 2026-12-24` chooses a date, as a tap on that day would:
//   single selection      2026-12-24
//   multi selection       2026-12-01, 2026-12-03          (',' or '|' between dates)
//   range / multi range   2026-12-01..2026-12-05 | 2026-12-24..2026-12-31
//   empty text            clears the selection
// A date may be written yyyy-MM-dd, yyyyMMdd, yyyy-MM (first day) or yyyy (1 January). Each date typed raises
// OnCalendarTapped; in the day views (Day, MonthView) the typed text then becomes the selection (SelectionChanged),
// in the Month, Year and Decade views only the tap is made. MonthChanged is raised whenever the month shown moves
// (to a tapped date or to a new SelectedDate). Text that is not a date (or lies outside MinDate..MaxDate) is refused
// with a line on the host's output and the text goes back to the selection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syncfusion.SfCalendar.XForms
{
    public enum SelectionMode { SingleSelection, MultiSelection, RangeSelection, MultiRangeSelection }

    /// <summary>What the calendar shows: days (Day, MonthView), months of a year (Month), years (Year), decades (Decade).</summary>
    public enum ViewMode { MonthView, Day, Month, Year, Decade }

    public class SelectionRange
    {
        public SelectionRange() { }
        public SelectionRange(DateTime startDate, DateTime endDate) { StartDate = startDate; EndDate = endDate; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public override string ToString() => StartDate == EndDate ? SfCalendar.Format(StartDate) : SfCalendar.Format(StartDate) + ".." + SfCalendar.Format(EndDate);
    }

    public class CalendarTappedEventArgs : EventArgs
    {
        public CalendarTappedEventArgs(DateTime dateTime) { DateTime = dateTime; }
        public DateTime DateTime { get; }
    }

    public class DayCellHoldingEventArgs : EventArgs
    {
        public DayCellHoldingEventArgs(DateTime dateTime) { DateTime = dateTime; }
        public DateTime DateTime { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IList<DateTime> dateAdded, IList<DateTime> dateRemoved) { DateAdded = dateAdded; DateRemoved = dateRemoved; }
        public IList<DateTime> DateAdded { get; }
        public IList<DateTime> DateRemoved { get; }
    }

    public class MonthChangedEventArgs : EventArgs
    {
        public MonthChangedEventArgs(DateTime previousValue, DateTime currentValue) { PreviousValue = previousValue; CurrentValue = currentValue; }
        public DateTime PreviousValue { get; }
        public DateTime CurrentValue { get; }
    }

    public class ViewModeChangedEventArgs : EventArgs
    {
        public ViewModeChangedEventArgs(ViewMode viewMode, DateTime dateTime) { ViewMode = viewMode; DateTime = dateTime; }
        public ViewMode ViewMode { get; }
        public DateTime DateTime { get; }
    }

    public class SfCalendar : InputView
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCalendar)b).OnSelectedDateChanged((DateTime?)o, (DateTime?)n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfCalendar), SelectionMode.SingleSelection,
            propertyChanged: (b, o, n) => ((SfCalendar)b).ShowSelection());
        public static readonly BindableProperty ViewModeProperty = BindableProperty.Create(nameof(ViewMode), typeof(ViewMode), typeof(SfCalendar), ViewMode.MonthView,
            propertyChanged: (b, o, n) => ((SfCalendar)b).ShowSelection());
        public static readonly BindableProperty MinDateProperty = BindableProperty.Create(nameof(MinDate), typeof(DateTime?), typeof(SfCalendar), null);
        public static readonly BindableProperty MaxDateProperty = BindableProperty.Create(nameof(MaxDate), typeof(DateTime?), typeof(SfCalendar), null);

        static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyyMMdd", "yyyy-M-d", "yyyy/MM/dd", "yyyy-MM", "yyyy" };

        bool _showing;
        DateTime _month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        object _selectedRange;

        public SfCalendar()
        {
            TextChanged += (s, e) => { if (!_showing) OnTyped(e.NewTextValue); };
            ShowSelection();
        }

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ViewMode ViewMode { get => (ViewMode)GetValue(ViewModeProperty); set => SetValue(ViewModeProperty, value); }
        public DateTime? MinDate { get => (DateTime?)GetValue(MinDateProperty); set => SetValue(MinDateProperty, value); }
        public DateTime? MaxDate { get => (DateTime?)GetValue(MaxDateProperty); set => SetValue(MaxDateProperty, value); }

        /// <summary>The dates chosen in MultiSelection mode.</summary>
        public ObservableCollection<DateTime> SelectedDates { get; } = new ObservableCollection<DateTime>();

        /// <summary>RangeSelection: a SelectionRange; MultiRangeSelection: an ObservableCollection&lt;SelectionRange&gt;.</summary>
        public object SelectedRange { get => _selectedRange; set { _selectedRange = value; ShowSelection(); } }

        // set in XAML; they change nothing in the printout
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Sunday;
        public bool AutoCalculateWeekNumber { get; set; }
        public bool EnableGesturesForMonthNavigation { get; set; }
        public bool HeaderClickable { get; set; }
        public bool ToggleOnDayTapped { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<CalendarTappedEventArgs> OnCalendarTapped;
        public event EventHandler<DayCellHoldingEventArgs> OnDateCellHolding;
        public event EventHandler<MonthChangedEventArgs> MonthChanged;
        public event EventHandler<ViewModeChangedEventArgs> OnViewModeChanged;

        internal static string Format(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        void OnSelectedDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            if (newValue.HasValue) ShowMonth(newValue.Value);
            ShowSelection();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                newValue.HasValue ? new List<DateTime> { newValue.Value } : new List<DateTime>(),
                oldValue.HasValue ? new List<DateTime> { oldValue.Value } : new List<DateTime>()));
        }

        void ShowMonth(DateTime date)
        {
            var month = new DateTime(date.Year, date.Month, 1);
            if (month == _month) return;
            var previous = _month;
            _month = month;
            MonthChanged?.Invoke(this, new MonthChangedEventArgs(previous, month));
        }

        /// <summary>Writes the selection into Text (what the host prints).</summary>
        void ShowSelection()
        {
            string text;
            switch (SelectionMode)
            {
                case SelectionMode.MultiSelection: text = string.Join(", ", SelectedDates.Select(Format)); break;
                case SelectionMode.RangeSelection: text = (SelectedRange as SelectionRange)?.ToString(); break;
                case SelectionMode.MultiRangeSelection:
                    text = SelectedRange is IEnumerable<SelectionRange> ranges ? string.Join(" | ", ranges) : (SelectedRange as SelectionRange)?.ToString();
                    break;
                default: text = SelectedDate.HasValue ? Format(SelectedDate.Value) : null; break;
            }
            _showing = true;
            try
            {
                Text = string.IsNullOrEmpty(text) ? null : text;
                Placeholder = ViewMode == ViewMode.Month ? "yyyy-MM" : ViewMode == ViewMode.Year || ViewMode == ViewMode.Decade ? "yyyy" : "yyyy-MM-dd";
            }
            finally { _showing = false; }
        }

        /// <summary>A date (list) typed by the host: taps on those days, then the selection in the day views.</summary>
        void OnTyped(string text)
        {
            var ranges = new List<SelectionRange>();
            foreach (var part in (text ?? "").Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var ends = part.Split(new[] { ".." }, StringSplitOptions.None);
                if (ends.Length > 2 || !TryParse(ends[0], out var start) || !TryParse(ends[ends.Length - 1], out var end))
                {
                    Refuse($"\"{part}\" is not a date (yyyy-MM-dd)");
                    return;
                }
                if (end < start) (start, end) = (end, start);
                if ((MinDate.HasValue && start < MinDate.Value.Date) || (MaxDate.HasValue && end > MaxDate.Value.Date))
                {
                    Refuse($"{part} is outside {(MinDate.HasValue ? Format(MinDate.Value) : "")}..{(MaxDate.HasValue ? Format(MaxDate.Value) : "")}");
                    return;
                }
                ranges.Add(new SelectionRange(start, end));
            }
            foreach (var r in ranges)
            {
                ShowMonth(r.StartDate);
                OnCalendarTapped?.Invoke(this, new CalendarTappedEventArgs(r.StartDate));
                if (r.EndDate != r.StartDate) OnCalendarTapped?.Invoke(this, new CalendarTappedEventArgs(r.EndDate));
            }
            if (ViewMode != ViewMode.Day && ViewMode != ViewMode.MonthView) { ShowSelection(); return; }
            switch (SelectionMode)
            {
                case SelectionMode.SingleSelection:
                    if (ranges.Count > 1) { Refuse("one date only"); return; }
                    SelectedDate = ranges.Count == 0 ? (DateTime?)null : ranges[0].EndDate;
                    break;
                case SelectionMode.MultiSelection:
                {
                    var removed = SelectedDates.ToList();
                    var added = ranges.SelectMany(r => Enumerable.Range(0, (r.EndDate - r.StartDate).Days + 1).Select(i => r.StartDate.AddDays(i))).Distinct().ToList();
                    SelectedDates.Clear();
                    foreach (var d in added) SelectedDates.Add(d);
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(added, removed));
                    break;
                }
                case SelectionMode.RangeSelection:
                    if (ranges.Count > 1) { Refuse("one range only"); return; }
                    _selectedRange = ranges.FirstOrDefault();
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(ranges.Select(r => r.StartDate).ToList(), new List<DateTime>()));
                    break;
                case SelectionMode.MultiRangeSelection:
                    _selectedRange = new ObservableCollection<SelectionRange>(ranges);
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(ranges.Select(r => r.StartDate).ToList(), new List<DateTime>()));
                    break;
            }
            ShowSelection();
        }

        void Refuse(string why)
        {
            HostDialogs.Out.WriteLine("? calendar: " + why);
            ShowSelection();
        }

        static bool TryParse(string s, out DateTime date)
            => DateTime.TryParseExact(s.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
    }
}
