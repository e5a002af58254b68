/*
 * Turns the driver's shipment history from the API client into display rows. Refresh fetches the
 * list and maps each item to a HistoryListItem whose two summaries join a place with a local time.
 * It then replaces History as a whole, and the History setter raises notifications for the two
 * visibility flags that derive from it. IsBusy makes a second Refresh return at once while one is
 * running.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Helpers;

namespace SYSAREN.Mobile.ViewModels.History
{
    public class HistoryListItem
    {
        public string Description { get; set; }
        public string DepartureSummary { get; set; }
        public string ArrivalSummary { get; set; }
    }

    /// <summary>
    /// The driver's finished shipments.
    /// </summary>
    public class HistoryViewModel : BaseViewModel
    {
        private readonly IShipmentsApiClient _apiClient;
        private ObservableCollection<HistoryListItem> _history;

        public HistoryViewModel(IShipmentsApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public ObservableCollection<HistoryListItem> History
        {
            get => _history;
            set
            {
                _history = value;
                OnPropertyChanged(nameof(History));
                OnPropertyChanged(nameof(ShowHistoryList));
                OnPropertyChanged(nameof(ShowNoHistoryAvailabe));
            }
        }

        /// <summary>
        /// A null History makes the comparison null, which is not greater than zero, so the list
        /// stays hidden and the no-history flag stays true until a refresh succeeds.
        /// </summary>
        public bool ShowHistoryList => History?.Count > 0;
        public bool ShowNoHistoryAvailabe => !ShowHistoryList;

        public async Task Refresh()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                var shipments = await _apiClient.ListShipmentHistoryAsync();
                // A null Departed or Arrived formats as nothing, which leaves the place followed
                // by a trailing comma and space.
                History = new ObservableCollection<HistoryListItem>(shipments.Items.Select(item => new HistoryListItem
                {
                    Description = item.Description,
                    DepartureSummary = $"{item.Origin}, {item.Departed?.ToLocalTime():g}",
                    ArrivalSummary = $"{item.Destination}, {item.Arrived?.ToLocalTime():g}"
                }));
            }
            catch (Exception ex)
            {
                // On failure History keeps its previous value, and IsBusy is still reset below.
                CrashHelper.TrackError(ex, "HistoryViewModel-Refresh", this);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
