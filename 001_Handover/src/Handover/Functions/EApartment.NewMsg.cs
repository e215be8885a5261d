/*
 * Adds a bindable string property to the EApartment page, so XAML bindings can set it.
 */
using Acr.UserDialogs;
using JALRATO.BO.RE;
using JALRATO.Core.UsrMan;
using JALRATO.Interfaces;
using JALRATO.Parser;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Handover.Functions
{
    public partial class EApartment : ContentPage, ICommandRouter, IHasActivityIndicator
    {
        /// <summary>
        /// Reads and writes go through GetValue and SetValue instead of a field, so bindings
        /// receive change notifications.
        /// </summary>
        public string NewMsg { get => (string)GetValue(NewMsgProperty); set => SetValue(NewMsgProperty, value); }
        /// <summary>
        /// The value starts as an empty string, not null.
        /// </summary>
        public static readonly BindableProperty NewMsgProperty = BindableProperty.Create(nameof(NewMsg), typeof(string), typeof(EApartment), string.Empty, BindingMode.OneWay);
    }
}
