// Stand-in for the OxyPlot.Wpf library: PlotView, the WPF control that shows an OxyPlot
// PlotModel. The model is drawn by OxyPlot.SkiaSharp into a bitmap of the control's size, and
// the mouse is passed on to the plot controller (pan, zoom, point dragging).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;
using SkiaSharp;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows a PlotModel and hands mouse input to its controller.
    /// </summary>
    public class PlotView : Control, IPlotView
    {
        /// <summary>
        /// The model shown.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, OnModelChanged));

        /// <summary>
        /// The controller that turns mouse input into plot commands; null for the default one.
        /// </summary>
        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(
            nameof(Controller), typeof(IPlotController), typeof(PlotView), new PropertyMetadata(null));

        private IPlotController defaultController;

        /// <summary>
        /// Gets or sets the model shown.
        /// </summary>
        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Gets or sets the controller; null uses a standard PlotController.
        /// </summary>
        public IPlotController Controller
        {
            get => (IPlotController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }

        /// <summary>
        /// Gets the model shown.
        /// </summary>
        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        /// <summary>
        /// Gets the controller in use.
        /// </summary>
        public IController ActualController => Controller ?? (defaultController ??= new PlotController());

        /// <summary>
        /// Gets the area the plot is drawn in.
        /// </summary>
        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotView)d;
            // A model can be attached to one view only.
            ((IPlotModel)e.OldValue)?.AttachPlotView(null);
            ((IPlotModel)e.NewValue)?.AttachPlotView(view);
            view.InvalidatePlot(true);
        }

        /// <summary>
        /// Updates the model (its data too when updateData is true) and draws it again.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            // Models may be changed from other threads; the update and the drawing happen on the
            // control's thread, where Model can be read.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => InvalidatePlot(updateData)));
                return;
            }

            PlotModel model = Model;
            if (model is not null)
            {
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Update(updateData);
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Draws the model through OxyPlot.SkiaSharp and shows the bitmap.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var area = new Rect(0, 0, ActualWidth, ActualHeight);
            // A transparent fill makes the whole area take the mouse.
            drawingContext.DrawRectangle(Brushes.Transparent, null, area);

            PlotModel model = Model;
            double scale = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            int pixelWidth = (int)Math.Round(area.Width * scale);
            int pixelHeight = (int)Math.Round(area.Height * scale);
            if (model is null || pixelWidth <= 0 || pixelHeight <= 0)
            {
                return;
            }

            using var bitmap = new SKBitmap(new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(bitmap))
            using (var context = new SkiaRenderContext { RenderTarget = RenderTarget.Screen, SkCanvas = canvas, DpiScale = (float)scale })
            {
                // The model's own background goes first, as under OxyPlot's WPF view.
                canvas.Clear(model.Background.ToSKColor());
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Render(context, new OxyRect(0, 0, area.Width, area.Height));
                }
            }

            BitmapSource image = BitmapSource.Create(pixelWidth, pixelHeight, 96 * scale, 96 * scale, PixelFormats.Pbgra32, null,
                bitmap.GetPixels(), bitmap.ByteCount, bitmap.RowBytes);
            drawingContext.DrawImage(image, area);
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Handled)
            {
                return;
            }
            Focus();
            CaptureMouse();
            var args = new OxyMouseDownEventArgs
            {
                ChangedButton = ToOxyMouseButton(e.ChangedButton),
                ClickCount = e.ClickCount,
                Position = GetPosition(e),
                ModifierKeys = GetModifierKeys()
            };
            e.Handled = ActualController.HandleMouseDown(this, args);
        }

        /// <inheritdoc/>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Handled)
            {
                return;
            }
            var args = new OxyMouseEventArgs { Position = GetPosition(e), ModifierKeys = GetModifierKeys() };
            e.Handled = ActualController.HandleMouseMove(this, args);
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Handled)
            {
                return;
            }
            ReleaseMouseCapture();
            var args = new OxyMouseEventArgs { Position = GetPosition(e), ModifierKeys = GetModifierKeys() };
            e.Handled = ActualController.HandleMouseUp(this, args);
        }

        /// <inheritdoc/>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled)
            {
                return;
            }
            var args = new OxyMouseWheelEventArgs { Delta = e.Delta, Position = GetPosition(e), ModifierKeys = GetModifierKeys() };
            e.Handled = ActualController.HandleMouseWheel(this, args);
        }

        private ScreenPoint GetPosition(MouseEventArgs e)
        {
            Point position = e.GetPosition(this);
            return new ScreenPoint(position.X, position.Y);
        }

        private static OxyModifierKeys GetModifierKeys()
        {
            ModifierKeys keys = Keyboard.Modifiers;
            OxyModifierKeys result = OxyModifierKeys.None;
            if ((keys & ModifierKeys.Shift) != 0)
            {
                result |= OxyModifierKeys.Shift;
            }
            if ((keys & ModifierKeys.Control) != 0)
            {
                result |= OxyModifierKeys.Control;
            }
            if ((keys & ModifierKeys.Alt) != 0)
            {
                result |= OxyModifierKeys.Alt;
            }
            return result;
        }

        private static OxyMouseButton ToOxyMouseButton(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left:
                    return OxyMouseButton.Left;
                case MouseButton.Middle:
                    return OxyMouseButton.Middle;
                case MouseButton.Right:
                    return OxyMouseButton.Right;
                case MouseButton.XButton1:
                    return OxyMouseButton.XButton1;
                default:
                    return OxyMouseButton.XButton2;
            }
        }

        /// <summary>
        /// Puts text on the clipboard (OxyPlot's copy command).
        /// </summary>
        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        /// <summary>
        /// The tracker is not drawn.
        /// </summary>
        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        /// <summary>
        /// The tracker is not drawn.
        /// </summary>
        public void HideTracker()
        {
        }

        /// <summary>
        /// The zoom rectangle is not drawn; the zoom itself happens when the button is released.
        /// </summary>
        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        /// <summary>
        /// The zoom rectangle is not drawn.
        /// </summary>
        public void HideZoomRectangle()
        {
        }

        /// <summary>
        /// The cursor stays as it is.
        /// </summary>
        public void SetCursorType(CursorType cursorType)
        {
        }
    }
}
