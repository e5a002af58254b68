/*
 * Lets view models show prompts and alerts, open and close modal pages, and return to the main
 * page without holding a Page themselves.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SYSAREN.Mobile
{
    public interface IPageHelpers
    {
        Task<string> DisplayPromptAsync(string title, string message);
        Task DisplayAlertAsync(string title, string message);
        void NavigateToMainPage();
        Task PopModal();

        /// <summary>
        /// Callers fill in the returned view model after the push, as OpenAttachmentDetailsAsync
        /// does.
        /// </summary>
        Task<TViewModel> PushModalAsync<TPage, TViewModel>()
            where TPage : Page, new()
            where TViewModel : class;
    }
}
