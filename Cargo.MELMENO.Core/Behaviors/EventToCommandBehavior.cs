/*
 * Turns a named event of a Xamarin.Forms view into an ICommand call through reflection. Attaching
 * stores the host, copies its BindingContext and subscribes to the event by name. Changing
 * EventName later unhooks the old handler and hooks the new one, and detaching undoes both
 * subscriptions. The handler is a delegate over OnEvent, built to the event's own handler type, so
 * one method serves events whose two parameters are reference types.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cargo.MELMENO.Core.Behaviors
{
    /// <summary>
    /// Runs Command when the host view raises the event named EventName, with the event args as the
    /// command parameter. Nothing runs without a Command or while it cannot execute. The behavior
    /// follows its host's BindingContext, so its bindings resolve against the page's view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<Xamarin.Forms.View>
    {
        /// <summary>
        /// Setting EventName runs OnEventNameChanged, but RegisterEvent returns at once while no
        /// host is attached, so a name set before attaching is registered by OnAttachedTo instead.
        /// </summary>
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        /// <summary>
        /// Set only between OnAttachedTo and OnDetachingFrom; RegisterEvent and DeregisterEvent do
        /// nothing while it is null.
        /// </summary>
        private Xamarin.Forms.View associatedObject;
        /// <summary>
        /// The event and the exact delegate instance last hooked are kept so that very instance can
        /// be removed later.
        /// </summary>
        private EventInfo eventInfo;
        private Delegate eventHandler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(Xamarin.Forms.View bindable)
        {
            base.OnAttachedTo(bindable);
            associatedObject = bindable;
            // A behavior does not get a context from its host by itself, so the host's is copied
            // now and kept in step by OnHostBindingContextChanged afterwards.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnHostBindingContextChanged;
            // Registers here because an EventName set in XAML before attaching found no host at
            // that time.
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(Xamarin.Forms.View bindable)
        {
            // Unhooks before associatedObject is cleared, since DeregisterEvent needs the host to
            // remove the handler.
            DeregisterEvent();
            bindable.BindingContextChanged -= OnHostBindingContextChanged;
            associatedObject = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnHostBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = associatedObject.BindingContext;
        }

        private void RegisterEvent(string name)
        {
            if (associatedObject == null || string.IsNullOrEmpty(name))
            {
                return;
            }
            // GetRuntimeEvent also finds public events declared on base types, so Focused on an
            // Entry resolves.
            eventInfo = associatedObject.GetType().GetRuntimeEvent(name);
            if (eventInfo == null)
            {
                // An unknown name throws, whether it comes through OnAttachedTo or through the
                // EventName setter.
                throw new ArgumentException("EventToCommandBehavior: " + associatedObject.GetType().Name + " has no event " + name);
            }
            // OnEvent is private; GetDeclaredMethod finds it because it is declared on this very
            // type.
            MethodInfo onEvent = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // Binds OnEvent to this instance as the event's exact delegate type; an (object,
            // ItemTappedEventArgs) event is accepted because (object, object) can take those
            // arguments.
            eventHandler = onEvent.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(associatedObject, eventHandler);
        }

        private void DeregisterEvent()
        {
            if (eventInfo != null && associatedObject != null)
            {
                eventInfo.RemoveEventHandler(associatedObject, eventHandler);
            }
            eventInfo = null;
            eventHandler = null;
        }

        /// <summary>
        /// The raw event args serve as both the CanExecute and the Execute parameter, and Command
        /// is read once so both calls use the same instance.
        /// </summary>
        private void OnEvent(object sender, object eventArgs)
        {
            ICommand command = Command;
            if (command != null && command.CanExecute(eventArgs))
            {
                command.Execute(eventArgs);
            }
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            // The old handler is removed first, so switching names never leaves two subscriptions.
            behavior.DeregisterEvent();
            behavior.RegisterEvent((string)newValue);
        }
    }
}
