/*
 * Xamarin.Forms content view whose constructor only loads its XAML-defined content.
 */
using Xamarin.Forms;

namespace JALRATO.Views
{
    public partial class AIView : ContentView
    {
        public AIView()
        {
            InitializeComponent();
        }
    }
}
