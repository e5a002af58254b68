/*
 * Picks the template for a tab from the runtime type of the bound view model. It checks the
 * profile, about, history and shipments types in that order. Any other item gets null, and so does
 * a matching type whose template property is unset.
 */
using Xamarin.Forms;

namespace SYSAREN.Mobile
{
    public class TabTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ProfileTemplate { get; set; }
        public DataTemplate AboutTemplate { get; set; }
        public DataTemplate ShipmentsTemplate{ get; set; }
        public DataTemplate HistoryTemplate{ get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ViewModels.Profile.ProfilePageModel) return ProfileTemplate;
            if (item is ViewModels.AboutViewModel) return AboutTemplate;
            if (item is ViewModels.History.HistoryViewModel) return HistoryTemplate;
            if (item is ViewModels.Shipments.ShipmentsViewModel) return ShipmentsTemplate;
            return null;
        }
    }
}
