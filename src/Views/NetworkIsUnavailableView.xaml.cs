/*
 * A XAML-compiled content page that only builds its layout from markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NetworkIsUnavailableView : ContentPage
    {
        public NetworkIsUnavailableView()
        {
            // Named XAML elements stay null until this generated call runs.
            InitializeComponent();
        }
    }
}
