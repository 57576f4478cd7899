// Stand-in for the Microsoft.Xaml.Behaviors library: Behavior and Behavior<T>, objects attached to
// an element through Interaction.Behaviors (MouseBehaviour on the live image). They are
// Freezables, so bindings on them find the element's DataContext.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Something attached to one element by Interaction.
    /// </summary>
    public abstract class Behavior : Animatable
    {
        internal abstract void Attach(DependencyObject dependencyObject);

        internal abstract void Detach();

        /// <inheritdoc/>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>
    /// A behaviour for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// Gets the element this behaviour is attached to.
        /// </summary>
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        internal override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>
        /// Called once AssociatedObject is set.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before AssociatedObject is cleared.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }
}
