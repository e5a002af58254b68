/*
 * Code-behind for a XAML signup page whose constructor loads the compiled layout. Its press
 * handler has an empty body.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupPage : ContentPage
    {
        public SignupPage()
        {
            InitializeComponent();
        }

        private void Signup_Pressed (object sender, EventArgs e)
        {

        }
    }
}
