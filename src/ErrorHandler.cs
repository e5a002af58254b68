/*
 * Shows an exception to the user as a Forms alert, titled with its type name.
 */
using Xamarin.Forms;

public static class ErrorHandler
{
    public static void HandleException(System.Exception e)
    {
        Application.Current.MainPage.DisplayAlert(e.GetType().Name, e.Message, "OK");
    }
}
