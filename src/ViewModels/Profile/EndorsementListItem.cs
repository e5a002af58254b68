namespace SYSAREN.Mobile.ViewModels.Profile
{
    /// <summary>
    /// An endorsement on the profile, and whether the driver has it.
    /// </summary>
    public class EndorsementListItem : BaseViewModel
    {
        bool isSelected;

        public int Id { get; set; }
        public string Name { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }
}
