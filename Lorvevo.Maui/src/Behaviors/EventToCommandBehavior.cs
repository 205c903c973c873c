/*
 * Links any named event of a visual element to an ICommand. On attach it copies the element's
 * binding context, so bindings on Command and CommandParameter resolve against the same view
 * model. It then looks up the event by name through reflection and subscribes a delegate built
 * from OnEvent. Changing EventName while attached swaps the subscription, and detaching removes
 * it. OnEvent chooses the parameter and runs the command only if CanExecute allows.
 */
using Microsoft.Maui.Controls;
using System;
using System.Reflection;
using System.Windows.Input;

namespace Lorvevo.Behaviors
{
    // Exécute Command quand l'élément lève l'événement EventName.
    // Paramètre : CommandParameter s'il est donné, sinon les données de l'événement (même nulles), sinon l'élément lui-même.
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        /// <summary>
        /// OnEvent takes (object, object), so CreateDelegate can bind it to handler types whose two
        /// parameters are reference types.
        /// </summary>
        private static readonly MethodInfo OnEventMethod = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));

        /// <summary>
        /// The handler and the event are kept so the exact same delegate can be removed later.
        /// </summary>
        private Delegate _handler;
        private EventInfo _eventInfo;

        public VisualElement AssociatedObject { get; private set; }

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

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            // Behaviors do not inherit their element's binding context, so it is copied here and
            // again on every change.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedBindingContextChanged;
            // An EventName set in XAML before attach is only registered at this point.
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            DeregisterEvent();
            bindable.BindingContextChanged -= OnAssociatedBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnAssociatedBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject?.BindingContext;
        }

        private void RegisterEvent(string name)
        {
            // Before attach, or with an empty name, nothing is registered; OnEventNameChanged
            // retries later.
            if (AssociatedObject == null || string.IsNullOrEmpty(name))
                return;

            // GetRuntimeEvent finds public events only; a missing name throws ArgumentException
            // and names the element type.
            _eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name)
                ?? throw new ArgumentException($"EventToCommandBehavior: no event '{name}' on {AssociatedObject.GetType().Name}");
            _handler = OnEventMethod.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(AssociatedObject, _handler);
        }

        private void DeregisterEvent()
        {
            // The fields are cleared even when nothing was subscribed, so a later RegisterEvent
            // starts from a clean state.
            if (_eventInfo != null && _handler != null && AssociatedObject != null)
            {
                _eventInfo.RemoveEventHandler(AssociatedObject, _handler);
            }

            _eventInfo = null;
            _handler = null;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // For a Clicked event typed EventHandler, the second parameter is EventArgs, so with
            // no CommandParameter the sender is passed. For EventHandler<TextChangedEventArgs>,
            // the args object is passed instead.
            var command = Command;
            if (command == null)
                return;

            // an event that carries data hands it on, null included (EventHandler<string> of a text reset)
            object parameter = CommandParameter
                ?? (_eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType != typeof(EventArgs) ? eventArgs : sender);

            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            // Before attach the new name is only stored; OnAttachedTo registers it.
            if (behavior.AssociatedObject == null)
                return;

            // The old handler is removed first; otherwise both the old and the new event would
            // keep firing the command.
            behavior.DeregisterEvent();
            behavior.RegisterEvent((string)newValue);
        }
    }
}
