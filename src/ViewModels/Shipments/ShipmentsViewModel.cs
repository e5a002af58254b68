/*
 * Loads the active shipments from the API client into ShipmentsListItem rows and lets the user
 * select, pause and resume them. Every constructor-built command and message subscription reads or
 * replaces the shared Shipments collection, and each reload swaps in a fresh collection. Insert
 * and update messages from the detail view model become API calls followed by a reload. A
 * one-minute timer recomputes each row's elapsed time and, while broadcasting is on, posts the
 * last known location. A re-entrancy flag keeps the two selection commands from triggering each
 * other.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using SYSAREN.Mobile.ApiContracts;
using SYSAREN.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Essentials;
using SYSAREN.Mobile.Constants;
using SYSAREN.Mobile.Services;
using SYSAREN.Models;
using System.Linq;

namespace SYSAREN.Mobile.ViewModels.Shipments
{
    class ShipmentsViewModel : BaseViewModel
    {
        private readonly IPageHelpers _pageHelpers;
        private readonly IShipmentsApiClient _apiClient;

        bool isBroadcastingPosition = false;
        bool isNotBroadcastingPosition = false;
        bool selectAllChecked = false;
        bool anyShipmentSelected = false;
        /// <summary>
        /// Set while a selection command is running. If a binding re-invokes either selection
        /// command during that time, the nested call does nothing instead of recursing.
        /// </summary>
        bool stopProcessingEvents= false;

        ObservableCollection<ShipmentsListItem> shipments;
        public ShipmentsViewModel(IPageHelpers pageHelpers, IShipmentsApiClient apiClient)
        {
            Title = "Active Shipments";
            isNotBroadcastingPosition = !isBroadcastingPosition;
            _pageHelpers = pageHelpers;
            _apiClient = apiClient;

            AddShipmentCommand = new Command(async obj => {
                await AddShipment();
            });

            EditShipmentDetailsCommand = new Command(async obj => {
                await EditShipmentDetails(obj);
            });
            // Flips the flag and then sets the inverse property, so views bound to either one
            // receive a change notification.
            BrodcastCommand = new Command(obj => {
                 IsBroadcastingPosition = !IsBroadcastingPosition;
                 IsNotBroadcastingPosition = !IsBroadcastingPosition;
            });  
            // The first tick comes after one minute, not at construction. InsertCoordinates is
            // async void, so the timer does not wait for the network call before rescheduling.
            Device.StartTimer(TimeSpan.FromMinutes(1), () => { 
                InsertCoordinates();
                return true; // runs again, or false to stop
            });
            ShipmentSelected = new Command(obj => {
                if(!stopProcessingEvents){
                    stopProcessingEvents = true;
                    // Example: with three rows and two selected, AnyShipmentSelected becomes true
                    // and SelectAllChecked false. The flag stops a bound select-all handler from
                    // overwriting the row choices.
                    AnyShipmentSelected = Shipments.Any(rec => rec.IsSelected == true);  
                    SelectAllChecked = Shipments.All(rec => rec.IsSelected == true);
                    stopProcessingEvents = false;   
                }
            });
            SelectAllShipments= new Command(obj =>{
                if(!stopProcessingEvents){
                    stopProcessingEvents = true;
                    // Takes a snapshot of the checkbox value, so every row gets the same value
                    // even if SelectAllChecked changes during the loop.
                    var checkedValueAll = SelectAllChecked;
                    foreach(var item in Shipments){
                        item.IsSelected = checkedValueAll;
                    }
                    AnyShipmentSelected = checkedValueAll;
                    stopProcessingEvents = false;
                }
            });
            PauseCommand = new Command(async obj =>{
                var selectedShipmentIds = Shipments.Where(rec =>  rec.IsSelected == true).Select(rec => rec.Id).ToList(); 
                if(selectedShipmentIds.Count > 0){
                    // The prompt shows the current local date and time. The request is sent with
                    // whatever text comes back; Cancel pauses nothing.
                    var description = await _pageHelpers.DisplayPromptAsync("Purpose for pausing", DateTime.Now.ToString());
                    if (description == null)
                        return;
                    var request = new PauseShipmentsRequest{ShipmentIds=selectedShipmentIds, Note = description};
                    await _apiClient.PauseShipmentsAsync(request);
                    await LoadShipmentsAsync();
                    await _pageHelpers.DisplayAlertAsync("Ok","Shipments paused.");
                }else{
                    await _pageHelpers.DisplayAlertAsync("Error","Please select shipments to pause.");
                }
                
            });
             ResumeCommand = new Command(async obj =>{
                // Only selected rows with StatusId 3 are sent. Example: if selected ids 5 (status
                // 3) and 7 (status 1), the request carries only 5. When no selected row qualifies,
                // only the error alert is shown.
                var pausedhipmentIds = Shipments.Where(rec =>  rec.StatusId == 3 && rec.IsSelected == true).Select(rec => rec.Id).ToList(); 
                if(pausedhipmentIds.Count > 0){
                    // Asks for confirmation through Application.Current.MainPage rather than
                    // _pageHelpers. Answering No sends nothing.
                    var value = await Application.Current.MainPage.DisplayAlert("Resume Shipments","Are you sure you want to resume all paused shipments?", "Yes", "No");
                    if(value){
                        var request = new ResumeShipmentsRequest{ShipmentIds=pausedhipmentIds};
                        await _apiClient.ResumeShipmentsAsync(request);
                        await LoadShipmentsAsync();
                        await _pageHelpers.DisplayAlertAsync("Ok","Shipments resumed."); 
                    }   
                }else{
                    await _pageHelpers.DisplayAlertAsync("Error","Please select paused shipments.");
                }
                
            });
             // The System.Uri constructor throws on a null or malformed string. The OpenAsync task
             // is not awaited.
             LinkCommand = new Command<string>((url) =>
            {
                Launcher.OpenAsync(new System.Uri(url));
            });

            // The Shipment payload is ignored; any ShipmentsChanged message from a NewShipmentPage
            // just reloads the whole list.
            MessagingCenter.Subscribe<Views.NewShipmentPage, Shipment>(this, Messages.ShipmentsChanged, async (obj, shipment) =>
            {
                await LoadShipmentsAsync();
            });

            MessagingCenter.Subscribe<ShipmentDetailViewModel>(this, Messages.ShipmentInserted, ShipmentInserted);
            MessagingCenter.Subscribe<ShipmentDetailViewModel>(this, Messages.ShipmentUpdated, ShipmentUpdated);
        }
        /// <summary>
        /// This is async void because it serves as a MessagingCenter callback, so a failed API call
        /// is reported and shown here.
        /// </summary>
        async void ShipmentUpdated(ShipmentDetailViewModel vm)
        {
            // Only a positive Id with a chosen status leads to an update. Otherwise nothing is
            // sent and no reload happens.
            if (vm.Id > 0 && vm.ShipmentStatus != null)
            {
                try
                {
                    await _apiClient.UpdateShipmentAsync(vm.Id, 
                        new Shipment { Id = vm.Id, Description = vm.Description, Destination = vm.Destination, StatusId = vm.ShipmentStatus.Id , Origin = vm.Origin });
                    await LoadShipmentsAsync();
                }
                catch (Exception ex)
                {
                    CrashHelper.TrackError(ex, "ShipmentsViewModel-ShipmentUpdated", this);
                    await _pageHelpers.DisplayAlertAsync("Error", ex.Message);
                }
            }
        }

        /// <summary>
        /// Inserts only when a status is chosen, but reloads the list in either case.
        /// </summary>
        async void ShipmentInserted(ShipmentDetailViewModel vm)
        {
            if (vm.ShipmentStatus != null)
            {   
                 await _apiClient.InsertShipmentAsync(new Shipment { 
                     Description = vm.Description, 
                     Origin = vm.Origin, 
                     Destination = vm.Destination , 
                     StatusId = vm.ShipmentStatus.Id }
                );
            }
            await LoadShipmentsAsync();
        }
        /// <summary>
        /// Runs on every timer tick and returns early until the first load has assigned Shipments.
        /// </summary>
        private async void InsertCoordinates(){
            if(Shipments == null){
                return;
            }
            // The empty catch absorbs any failure from the loop, the location lookup or the API
            // call, so one bad tick does not stop later ones.
            try
            {
                foreach(var obj in Shipments){
                    // Rows with no Departed value get a zero TimeSpent. Example: a row that
                    // departed 90 minutes ago shows 01:30:00.
                    obj.TimeSpent = (obj.Departed != null ?  DateTimeOffset.Now - obj.Departed : default(TimeSpan?)).GetValueOrDefault();
                }
                if(IsBroadcastingPosition){
                    // If this returns null, reading Latitude throws and the catch drops this
                    // tick's upload; the next tick tries again.
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    var request = new InsertLocationRequest{ Latitude = location.Latitude, Longitude = location.Longitude };
                    await _apiClient.InsertLocationAsync(request);
                }
            }
            catch (Exception)
            {
            }  
        }
        public bool IsBroadcastingPosition
        {
            get => isBroadcastingPosition;
            set
            {
                isBroadcastingPosition = value;
                OnPropertyChanged(nameof(IsBroadcastingPosition));
            }
        }
        public bool SelectAllChecked
        {
            get => selectAllChecked;
            set
            {
                selectAllChecked = value;
                OnPropertyChanged(nameof(SelectAllChecked));
            }
        }
        public bool AnyShipmentSelected
        {
            get => anyShipmentSelected;
            set
            {
                anyShipmentSelected = value;
                OnPropertyChanged(nameof(AnyShipmentSelected));
            }
        }
        public bool IsNotBroadcastingPosition
        {
            // The getter ignores the backing field and always returns the inverse of
            // isBroadcastingPosition.
            get => !isBroadcastingPosition;
            set
            {
                isNotBroadcastingPosition = value;
                OnPropertyChanged(nameof(IsNotBroadcastingPosition));
            }
        }
              
        /// <summary>
        /// Shared by the message handlers, the pause and resume commands, and the view.
        /// </summary>
        public async Task LoadShipmentsAsync()
        {
            // A call made while a load is running returns at once without waiting. A caller
            // awaiting it then gets no fresh data from that call.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The old collection is replaced before the fetch, so the list shows empty while
                // loading and stays empty if the call fails. Every row is a new object, so
                // previous selections are cleared.
                Shipments = new ObservableCollection<ShipmentsListItem>();
                var shipments = await _apiClient.ListShipmentsAsync();
               
                // State uses Enum.GetName, which yields null for a value not defined in
                // ShipmentState. A null StatusName becomes an empty string before upper-casing.
                foreach(var item in shipments.Items){
                    var shipment = new ShipmentsListItem{ 
                        Id = item.Id,
                        Description = item.Description,
                        State = Enum.GetName(typeof(ShipmentState), item.State),
                        StatusId = item.StatusId,
                        StatusName = (item.StatusName ?? "").ToUpper(),
                        TimeSpent = (item.Departed != null ? DateTimeOffset.Now - item.Departed : default(TimeSpan?)).GetValueOrDefault(),
                        Departed = item.Departed
                    };
                    Shipments.Add(shipment);
                }                
            }
            catch (Exception ex)
            {
                // Errors are tracked but not shown to the user.
                CrashHelper.TrackError(ex,"ShipmentsViewModel-loadShipmentsAsync", this);
            }
            finally
            {
                // Clearing the flag in finally lets later loads run even after a failure.
                IsBusy = false;
            }           
        } 

        async Task EditShipmentDetails(object obj)
        {
            // The command parameter must be a ShipmentsListItem; any other type makes the cast
            // throw.
            var page = await _pageHelpers.PushModalAsync<Views.ShipmentDetailPage, ShipmentDetailViewModel>();
            await page.Open((ShipmentsListItem)obj);
        }

        async Task AddShipment()
        {
            var page = await _pageHelpers.PushModalAsync<Views.ShipmentDetailPage, ShipmentDetailViewModel>();
            // Opens the same detail page as editing, but with a new, empty ShipmentsListItem.
            await page.Open(new ShipmentsListItem());
        }

        public ObservableCollection<ShipmentsListItem>  Shipments{
            get => shipments;
            set
            {
                shipments = value;
                OnPropertyChanged(nameof(Shipments));
            }
        }

        public ICommand AddShipmentCommand { get; }
        public ICommand EditShipmentDetailsCommand { get; }
        public ICommand BrodcastCommand { get; }
        public ICommand PauseCommand { get; }
        public ICommand ResumeCommand { get; }
        public ICommand LinkCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand ShipmentSelected { get; }
        public ICommand SelectAllShipments { get; }

    }
}
