/*
 * Serves as the code-behind for a login-options page. It resolves a LoginViewModel from the app
 * container and wires tap recognizers to the view model's Google, Facebook, account and visit-web
 * commands. It then makes that view model the binding context, trims grid children on iOS, and
 * blocks the back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using SYSAREN.Mobile.ViewModels;


namespace SYSAREN.Mobile.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginOptionsPage : ContentPage
    {

        /// <summary>
        /// Returns null if the binding context is not a LoginViewModel.
        /// </summary>
        public LoginViewModel ViewModel => BindingContext as LoginViewModel;

        public LoginOptionsPage()
        {
            InitializeComponent();

            var lvm = AppSingleton.Instance.Container.GetInstance<LoginViewModel>();

            var gestureRecognizer = new TapGestureRecognizer();
            // The image and label share one recognizer, so tapping either runs the same command
            // with a null parameter.
            gestureRecognizer.Tapped += (s, e) =>
            {
                lvm.LoginGoogleCommand.Execute(null);
            };

            ImageGoogle.GestureRecognizers.Add(gestureRecognizer);
            LabelGoogle.GestureRecognizers.Add(gestureRecognizer);

            var gestureRecognizer1 = new TapGestureRecognizer();
            gestureRecognizer1.Tapped += (s, e) =>
            {
                lvm.LoginFacebookCommand.Execute(null);
            };

            ImageFacebook.GestureRecognizers.Add(gestureRecognizer1);
            LabelFacebook.GestureRecognizers.Add(gestureRecognizer1);

            var gestureRecognizer2 = new TapGestureRecognizer();
            gestureRecognizer2.Tapped += (s, e) =>
            {
                lvm.LoginSysarenCommand.Execute(null);
            };

            ImageAccount.GestureRecognizers.Add(gestureRecognizer2);
            LabelAccount.GestureRecognizers.Add(gestureRecognizer2);

            var gestureRecognizer3 = new TapGestureRecognizer();
            gestureRecognizer3.Tapped += (s, e) =>
            {
                lvm.VisitWebCommand.Execute(null);
            };

            LabelVisitWeb.GestureRecognizers.Add(gestureRecognizer3);

            BindingContext = lvm;



            // Each removal shifts later children down, so after removing index 2 the children
            // originally at 9 and 10 each sit at 8 in turn.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                OptionsGrid.Children.RemoveAt(2);
                OptionsGrid.Children.RemoveAt(8);
                OptionsGrid.Children.RemoveAt(8);
            }




        }


        /// <summary>
        /// Returning true marks the back press as handled, so the page stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //prevent back arrow or page -- not sure which

            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }

}
