/*
 * Reusable view whose visual tree is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentComponent : ContentView
	{
		public AttachmentComponent()
		{
			// Builds the XAML-declared children; named element fields stay null until this runs.
			InitializeComponent();
		}
	}
}
