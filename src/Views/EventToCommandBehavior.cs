/*
 * Bridges a view event to an ICommand. On attach it finds the event by name through reflection and
 * builds a delegate of that event's handler type pointing at OnEvent, then subscribes it. On
 * detach it removes that same delegate. It copies the view's BindingContext at attach and again on
 * each change, so bindings on Command resolve.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace SYSAREN.Mobile.Views
{
    /// <summary>
    /// Runs Command when the named event of the view it is attached to fires. Its bindings resolve
    /// against that view's BindingContext.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        View _view;
        EventInfo _event;
        Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            _view = view;
            BindingContext = view.BindingContext;
            view.BindingContextChanged += OnViewBindingContextChanged;

            // EventName must be set before attaching. A name the view's type does not have makes
            // GetRuntimeEvent return null, and the next line then throws.
            _event = view.GetType().GetRuntimeEvent(EventName);
            // OnEvent's (object, object) signature can bind to handler types with reference-type
            // arguments through delegate contravariance, such as
            // EventHandler<ItemTappedEventArgs>.
            _handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(view, _handler);
        }

        protected override void OnDetachingFrom(View view)
        {
            _event.RemoveEventHandler(view, _handler);
            view.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(view);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        void OnEvent(object sender, object eventArgs)
        {
            // The event args become the command parameter, and a false CanExecute skips the call.
            if (Command?.CanExecute(eventArgs) == true)
                Command.Execute(eventArgs);
        }
    }
}
