/*
 * Builds in code the list cell for one apartment item: a bordered frame around a vertical stack of
 * a bold caption, a status line, an appointment-date line, a time line and a small grid holding a
 * buyer caption and a button. Every binding resolves against the item set as the cell's
 * BindingContext. Caption words come from a "Translate" converter, with the converter parameter
 * naming the key. Appointment colours come from an "APTMColor" converter that receives the whole
 * item. Each button's click goes to the page's Button_Clicked handler.
 */
using JALRATO.Interfaces;
using Xamarin.Forms;
namespace Handover.Functions;

public partial class EApartment : ContentPage, ICommandRouter, IHasActivityIndicator
{
    #region DataTemplate

    /// <summary>
    /// Each call builds a new, separate tree of views and returns the ViewCell typed as object, so
    /// no view is shared between rows.
    /// </summary>
    private object LoadDataTemplate()
    {
        var layout1 = new StackLayout { Margin = new Thickness(10, 3) };
        var frame1 = new Frame
        {
            Padding = new Thickness(5, 0),
            HasShadow = false,
            CornerRadius = 2,
            BorderColor = Color.LightGray
        };

        var viewcell = new ViewCell();

        // Looks in the page's own Resources first and falls back to the application-wide
        // dictionary. A key found in neither place reaches the application indexer without any
        // check.
        object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        // Both converters are looked up once per cell and reused by every binding below. A
        // resource of another type fails at this cast.
        var translateConverter = (IValueConverter)FindResource("Translate");
        var aptmColorConverter = (IValueConverter)FindResource("APTMColor");

        var Caption_Label = new Label() { TextColor = new Color(0.20392157137393951, 0.24705882370471954, 0.29411765933036804, 1), FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)), FontAttributes = FontAttributes.Bold };
        Caption_Label.SetBinding(Label.TextProperty, new Xamarin.Forms.Binding("Caption"));
        var _Status_FS = new FormattedString();
        var Status_FitToDate_Span = new Span() { TextColor = new Color(0.5882353186607361, 0.6235294342041016, 0.6666666865348816, 1), FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)), FontAttributes = FontAttributes.None };
        // The path "." hands the whole item to the converter. The text shown is whatever the
        // converter returns for the parameter "Status", so the parameter, not the item, picks the
        // caption.
        Status_FitToDate_Span.SetBinding(Span.TextProperty, new Xamarin.Forms.Binding(".", converter: translateConverter, converterParameter: "Status"));
        var Status_separator_Span = new Span() { Text = ": ", TextColor = new Color(0.5882353186607361, 0.6235294342041016, 0.6666666865348816, 1), FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)), FontAttributes = FontAttributes.Bold };
        var Status_Span = new Span() { TextColor = new Color(0.5882353186607361, 0.6235294342041016, 0.6666666865348816, 1), FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)) };
        Status_Span.SetBinding(Span.TextProperty, new Xamarin.Forms.Binding("StatusDesc"));
        // Span order sets reading order, so the line reads as the translated caption, then ": ",
        // then StatusDesc.
        _Status_FS.Spans.Add(Status_FitToDate_Span);
        _Status_FS.Spans.Add(Status_separator_Span);
        _Status_FS.Spans.Add(Status_Span);
        var Status_Label = new Label() { FormattedText = _Status_FS };
        var _AppointmentDate_FS = new FormattedString();
        var AppointmentDate_FitToDate_Span = new Span() { TextColor = new Color(0, 0.686274528503418, 0.7372549176216125, 1), FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)), FontAttributes = FontAttributes.None };
        AppointmentDate_FitToDate_Span.SetBinding(Span.TextProperty, new Xamarin.Forms.Binding(".", converter: translateConverter, converterParameter: "HandoverDate"));
        var AppointmentDate_separator_Span = new Span() { Text = ": ", FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)), FontAttributes = FontAttributes.Bold };
        // The separator and the date take their colour from the converter applied to the whole
        // item, so the colour can follow the item's state. The caption span before them keeps its
        // fixed colour.
        AppointmentDate_separator_Span.SetBinding(Span.TextColorProperty, new Xamarin.Forms.Binding(".", converter: aptmColorConverter));
        var AppointmentDate_Span = new Span() { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)) };
        AppointmentDate_Span.SetBinding(Span.TextProperty, new Xamarin.Forms.Binding("AppointmentDate"));
        AppointmentDate_Span.SetBinding(Span.TextColorProperty, new Xamarin.Forms.Binding(".", converter: aptmColorConverter));
        _AppointmentDate_FS.Spans.Add(AppointmentDate_FitToDate_Span);
        _AppointmentDate_FS.Spans.Add(AppointmentDate_separator_Span);
        _AppointmentDate_FS.Spans.Add(AppointmentDate_Span);
        var AppointmentDate_Label = new Label() { FormattedText = _AppointmentDate_FS };
        var _Time_FS = new FormattedString();
        var Time_FitToDate_Span = new Span() { TextColor = new Color(0, 0.686274528503418, 0.7372549176216125, 1), FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)), FontAttributes = FontAttributes.None };
        Time_FitToDate_Span.SetBinding(Span.TextProperty, new Xamarin.Forms.Binding(".", converter: translateConverter, converterParameter: "Time"));
        var Time_separator_Span = new Span() { Text = ": ", TextColor = new Color(0, 0.686274528503418, 0.7372549176216125, 1), FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)), FontAttributes = FontAttributes.Bold };
        var From_Span = new Span() { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)) };
        From_Span.SetBinding(Span.TextProperty, new Xamarin.Forms.Binding("From"));
        From_Span.SetBinding(Span.TextColorProperty, new Xamarin.Forms.Binding(".", converter: aptmColorConverter));
        var To_separator_Span = new Span() { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)) };
        // The dash text is fixed with SetValue while its colour is still bound, so it matches the
        // colour of From and To.
        To_separator_Span.SetValue(Span.TextProperty, " - ");
        To_separator_Span.SetBinding(Span.TextColorProperty, new Xamarin.Forms.Binding(".", converter: aptmColorConverter));
        var To_Span = new Span() { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Span)) };
        To_Span.SetBinding(Span.TextProperty, new Xamarin.Forms.Binding("To"));
        To_Span.SetBinding(Span.TextColorProperty, new Xamarin.Forms.Binding(".", converter: aptmColorConverter));
        // The resulting line is the translated "Time" caption, ": ", From, " - ", To, with all
        // three value parts coloured by aptmColorConverter.
        _Time_FS.Spans.Add(Time_FitToDate_Span);
        _Time_FS.Spans.Add(Time_separator_Span);
        _Time_FS.Spans.Add(From_Span);
        _Time_FS.Spans.Add(To_separator_Span);
        _Time_FS.Spans.Add(To_Span);
        var Time_Label = new Label() { FormattedText = _Time_FS };
        var grid2 = new Grid() { ColumnSpacing = 0, RowSpacing = 0 };
        // GridLengthTypeConverter reads "40" as an absolute height of 40 and "*" as one star
        // share. The two star columns below therefore split the width equally.
        var row2 = new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") };
        grid2.RowDefinitions.Add(row2);
        var col2_1 = new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
        grid2.ColumnDefinitions.Add(col2_1);
        var col2_2 = new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
        grid2.ColumnDefinitions.Add(col2_2);
        var grid3 = new Grid { Margin = new Thickness(0, 5, 10, 5) };
        // These attached values place grid3 in row 0 across both columns. The later
        // Children.Add(grid3, 0, 0) sets row and column again but leaves the span of 2, so the
        // inner grid still fills the full width.
        Grid.SetRow(grid3, 0);
        Grid.SetColumnSpan(grid3, 2);
        // The inner grid gives the buyer caption a fixed 70-unit column and leaves the rest to the
        // button.
        var col3_1 = new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("70") };
        grid3.ColumnDefinitions.Add(col3_1);

        var col3_2 = new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
        grid3.ColumnDefinitions.Add(col3_2);
        var Buyer_Label = new Label() { TextColor = new Color(0.5882353186607361, 0.6235294342041016, 0.6666666865348816, 1), FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)), VerticalOptions = LayoutOptions.Center };
        // The buyer caption has no column set, so it stays in column 0.
        Buyer_Label.SetBinding(Label.TextProperty, new Xamarin.Forms.Binding(".", converter: translateConverter, converterParameter: "Buyer"));
        grid3.Children.Add(Buyer_Label);
        var Edit_Button = new Button { HeightRequest = 35 };
        // The button sits in column 1, beside the caption, and shows the item's ClientName as its
        // text.
        Grid.SetColumn(Edit_Button, 1);
        Edit_Button.SetBinding(Button.TextProperty, new Xamarin.Forms.Binding("ClientName"));
        Edit_Button.BackgroundColor = Color.Transparent;

        // This colour is read straight from the application resources, not through FindResource,
        // so a page-level entry with this key is never consulted.
        Edit_Button.TextColor = (Color)Application.Current.Resources["BarBackGroundColor"];
        Edit_Button.VerticalOptions = LayoutOptions.Start;
        Edit_Button.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button));
        Edit_Button.HorizontalOptions = LayoutOptions.StartAndExpand;
        // Every cell attaches the same page handler. The button inherits the cell's
        // BindingContext, so the handler can reach the tapped row's item through the sender.
        Edit_Button.Clicked += Button_Clicked;
        // Every row's button gets the same AutomationId.
        Edit_Button.AutomationId = "BuyerInfo";

        grid3.Children.Add(Edit_Button);
        grid2.Children.Add(grid3, 0, 0);
        // The order in which children are added sets the stacking order from top to bottom:
        // caption, status, date, time, buyer grid.
        layout1.Children.Add(Caption_Label);
        layout1.Children.Add(Status_Label);
        layout1.Children.Add(AppointmentDate_Label);
        layout1.Children.Add(Time_Label);
        layout1.Children.Add(grid2);
        frame1.Content = layout1;
        // The frame is the cell's single root view.
        viewcell.View = frame1;

        return viewcell;
    }
    #endregion
}
