// Stand-in for the Microsoft.Xaml.Behaviors library: EventTrigger, which runs its actions when
// the element it is attached to (through Interaction.Triggers) raises the named event.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Runs its actions on an event of its element.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : Behavior<DependencyObject>
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Actions), typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger), new PropertyMetadata(null));

        private EventInfo eventInfo;
        private Delegate handler;

        /// <summary>
        /// Creates a trigger with no actions.
        /// </summary>
        public EventTrigger()
        {
            // Held as a dependency property value so that bindings on the actions find the
            // element's DataContext.
            SetValue(ActionsPropertyKey, new FreezableCollection<InvokeCommandAction>());
        }

        /// <summary>
        /// Gets or sets the name of the element's event, e.g. "MouseDown".
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets the actions run on the event.
        /// </summary>
        public FreezableCollection<InvokeCommandAction> Actions => (FreezableCollection<InvokeCommandAction>)GetValue(ActionsPropertyKey.DependencyProperty);

        /// <inheritdoc/>
        protected override void OnAttached()
        {
            eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            // OnEvent takes (object, EventArgs), which fits every event handler type.
            MethodInfo onEvent = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, onEvent);
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        /// <inheritdoc/>
        protected override void OnDetaching()
        {
            eventInfo.RemoveEventHandler(AssociatedObject, handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (InvokeCommandAction action in Actions)
            {
                action.Invoke();
            }
        }
    }
}
