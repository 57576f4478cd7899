/*
 * Attaches to an Image and, on each mouse move over it, copies the pointer position relative to
 * the image and the image's rendered size into four dependency properties that XAML can bind to.
 * The move handler is subscribed in OnAttached and removed in OnDetaching, so the behaviour stops
 * updating once it is detached from the image. All four values stay at their default of 0 until
 * the first move.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace SoldaNex.ViewModels
{
    public class MouseBehaviour : Behavior<Image>
    {
        /// <summary>
        /// Written only by the move handler, so a value set from outside is overwritten on the next
        /// mouse move.
        /// </summary>
        public static readonly DependencyProperty MouseYProperty = DependencyProperty.Register(
        "MouseY", typeof(double), typeof(MouseBehaviour), new PropertyMetadata((double)0));


        public double MouseY
        {
            get => (double)GetValue(MouseYProperty);
            set => SetValue(MouseYProperty, value);
        }

        public static readonly DependencyProperty MouseXProperty = DependencyProperty.Register(
        "MouseX", typeof(double), typeof(MouseBehaviour), new PropertyMetadata((double)0));


        public double MouseX
        {
            get => (double)GetValue(MouseXProperty);
            set => SetValue(MouseXProperty, value);
        }

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
        "Width", typeof(double), typeof(MouseBehaviour), new PropertyMetadata((double)0));

        public double Height
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
        "Height", typeof(double), typeof(MouseBehaviour), new PropertyMetadata((double)0));

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        protected override void OnAttached()
        {
            this.AssociatedObject.MouseMove += this.AssociatedObjectOnMouseMove;
        }

        private void AssociatedObjectOnMouseMove(object sender, System.Windows.Input.MouseEventArgs mouseEventArgs)
        {
            // Passing the image as the reference element gives coordinates in the image's own
            // space, so (0,0) is its top-left corner; a pointer 30 units right of the image's left
            // edge gives X = 30.
            System.Windows.Point pointRelativeToImage =
                         mouseEventArgs.GetPosition(this.AssociatedObject);
            this.MouseX = pointRelativeToImage.X;
            this.MouseY = pointRelativeToImage.Y;
            // ActualHeight and ActualWidth are the size after layout, so a consumer can turn X and
            // Y into fractions: X = 50 on an image 200 wide is 0.25 of the way across.
            this.Height = this.AssociatedObject.ActualHeight;
            this.Width = this.AssociatedObject.ActualWidth;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseMove -= this.AssociatedObjectOnMouseMove;
        }
    }
}
