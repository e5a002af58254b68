/*
 * A bindable shipment row. The plain properties are set once when the row is built, while
 * TimeSpent and IsSelected raise PropertyChanged through SetProperty so the view follows later
 * changes.
 */
using System;

namespace SYSAREN.Mobile.ViewModels.Shipments
{
    public class ShipmentsListItem : BaseViewModel
    {
        TimeSpan timeSpent;
        bool isSelected;

        public int Id { get; set; }
        public string Description { get; set; }
        public string State { get; set; }
        public int StatusId { get; set; }
        public string StatusName { get; set; }
        public DateTimeOffset? Departed { get; set; }

        public TimeSpan TimeSpent
        {
            get => timeSpent;
            set => SetProperty(ref timeSpent, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }
}
