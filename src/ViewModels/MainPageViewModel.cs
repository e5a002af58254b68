using System.Collections.ObjectModel;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.ViewModels.History;
using SYSAREN.Mobile.ViewModels.Profile;
using SYSAREN.Mobile.ViewModels.Shipments;
using SYSAREN.Mobile.Views;
using Xamarin.Forms;

namespace SYSAREN.Mobile.ViewModels
{
    /// <summary>
    /// The main page's tabs: one view model per tab, added once the user is signed in.
    /// </summary>
    public class MainPageViewModel : BaseViewModel
    {
        object _current;

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public object Current
        {
            get => _current;
            set => SetProperty(ref _current, value);
        }

        public MainPageViewModel()
        {
            MessagingCenter.Subscribe<MainPage>(this, Messages.UserLoginSuccess, sender => LoadItems());
        }

        void LoadItems()
        {
            // Filled once; a later sign-in reuses the same tabs.
            if (Items.Count > 0)
                return;

            // Resolved here rather than injected: HistoryViewModel is transient.
            var container = AppSingleton.Instance.Container;
            Items.Add(container.GetInstance<ProfilePageModel>());
            Items.Add(container.GetInstance<ShipmentsViewModel>());
            Items.Add(container.GetInstance<HistoryViewModel>());
            Items.Add(container.GetInstance<AboutViewModel>());
        }
    }
}
