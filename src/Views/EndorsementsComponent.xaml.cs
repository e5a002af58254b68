/*
 * Declares ItemsList and ToggleEndorsementCommand as bindable properties so a hosting page can
 * bind values into this view. The CLR properties only read and write those BindableProperty slots.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SYSAREN.Mobile.Views
{
    /// <summary>
    /// A row per endorsement with whether the driver has it; tapping a row runs
    /// ToggleEndorsementCommand with that row.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EndorsementsComponent : ContentView
    {
        /// <summary>
        /// Typed as the non-generic IEnumerable, so any collection can be bound. With no default
        /// value given, it is null until something is bound.
        /// </summary>
        public static readonly BindableProperty ItemsListProperty =
            BindableProperty.Create(nameof(ItemsList), typeof(IEnumerable), typeof(EndorsementsComponent));

        public static readonly BindableProperty ToggleEndorsementCommandProperty =
            BindableProperty.Create(nameof(ToggleEndorsementCommand), typeof(ICommand), typeof(EndorsementsComponent));

        public IEnumerable ItemsList
        {
            get => (IEnumerable)GetValue(ItemsListProperty);
            set => SetValue(ItemsListProperty, value);
        }

        public ICommand ToggleEndorsementCommand
        {
            get => (ICommand)GetValue(ToggleEndorsementCommandProperty);
            set => SetValue(ToggleEndorsementCommandProperty, value);
        }

        public EndorsementsComponent()
        {
            InitializeComponent();
        }
    }
}
