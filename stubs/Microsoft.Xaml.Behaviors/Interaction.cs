// Stand-in for the Microsoft.Xaml.Behaviors library: Interaction, whose attached collections
// Behaviors and Triggers hold what is attached to an element in XAML.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The attached Behaviors and Triggers collections. XAML adds to the collection that the
    /// getter creates, so there are no setters.
    /// </summary>
    public static class Interaction
    {
        // Registered under other names than the XAML ones so that XAML goes through the getters.
        private static readonly DependencyProperty ShadowBehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Gets the behaviours of an element, creating the collection on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            return GetCollection(element, ShadowBehaviorsProperty);
        }

        /// <summary>
        /// Gets the triggers of an element, creating the collection on first use.
        /// </summary>
        public static BehaviorCollection GetTriggers(DependencyObject element)
        {
            return GetCollection(element, ShadowTriggersProperty);
        }

        private static BehaviorCollection GetCollection(DependencyObject element, DependencyProperty property)
        {
            var collection = (BehaviorCollection)element.GetValue(property);
            if (collection is null)
            {
                collection = new BehaviorCollection();
                element.SetValue(property, collection);
                collection.Attach(element);
            }
            return collection;
        }
    }
}
