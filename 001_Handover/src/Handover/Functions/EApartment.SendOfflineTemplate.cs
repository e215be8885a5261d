/*
 * Builds a list item template whose content is a red "Send Offline" button. Its icon comes from a
 * converter stored under "Image" in the page resources, falling back to the application resources.
 * Clicks go to the page's Button_Clicked handler.
 */
#region using directives

using System.Xml.Serialization;
using Csla;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.ObjectModel;
using JALRATO.Interfaces;
using JALRATO.Views;
using System;
#endregion

namespace Handover.Functions
{
    public partial class EApartment : ContentPage, JALRATO.Interfaces.ICommandRouter, JALRATO.Interfaces.IHasActivityIndicator
    {
        #region Xaml String Format

        private DataTemplate LoadDataTemplate()
        {
            // The factory runs each time the template is instantiated, so every item gets its own
            // button and its own Clicked subscription.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                object imageConverter;
                // If neither dictionary holds "Image", imageConverter stays null and the binding
                // below applies no converter.
                if (!Resources.TryGetValue("Image", out imageConverter))
                    Application.Current?.Resources.TryGetValue("Image", out imageConverter);

                Button Offline = new Button()
                {
                    BackgroundColor=Color.Red,
                    Margin=0,
                    AutomationId="Offline",
                    Text = "Send Offline",
                    TextColor = Color.White,
                    ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 2),
                    HorizontalOptions =LayoutOptions.StartAndExpand
                };
                // Path "." binds to the item's whole binding context, which the converter receives
                // with this parameter unchanged.
                Offline.SetBinding(Button.ImageSourceProperty, new Binding(".", converter: imageConverter as IValueConverter, converterParameter: "F:Pin|White"));
                Offline.Clicked += Button_Clicked;
                Offline.CommandParameter = "PinOffline";
                return Offline;
            });

            return dataTemplate;
        }
        #endregion
    }
}
