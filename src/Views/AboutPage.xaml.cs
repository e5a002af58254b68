using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Bound to the AboutViewModel tab item it inherits.
        /// </summary>
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
