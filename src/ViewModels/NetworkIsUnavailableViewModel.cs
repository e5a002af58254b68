/*
 * Lets the user close the no-network modal only once Connectivity reports Internet access.
 * Otherwise the command does nothing and the modal stays open.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SYSAREN.Mobile.ViewModels
{
    public class NetworkIsUnavailableViewModel : BaseViewModel
    {
        public ICommand CheckConnectionAndCloseCommand { get; }

        public NetworkIsUnavailableViewModel(IPageHelpers pageHelpers)
        {
            CheckConnectionAndCloseCommand = new Command(async () =>
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    await pageHelpers.PopModal();
            });
        }
    }
}
