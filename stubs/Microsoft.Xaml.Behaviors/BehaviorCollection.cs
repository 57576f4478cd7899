// Stand-in for the Microsoft.Xaml.Behaviors library: the collection behind Interaction.Behaviors
// and Interaction.Triggers, which attaches each item to the collection's element.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The behaviours (or triggers) of one element.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject associatedObject;

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            associatedObject = dependencyObject;
            foreach (Behavior behavior in this)
            {
                behavior.Attach(dependencyObject);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (associatedObject is null)
            {
                return;
            }
            if (e.OldItems is not null)
            {
                foreach (Behavior behavior in e.OldItems)
                {
                    behavior.Detach();
                }
            }
            if (e.NewItems is not null)
            {
                foreach (Behavior behavior in e.NewItems)
                {
                    behavior.Attach(associatedObject);
                }
            }
        }

        /// <inheritdoc/>
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }
}
