/*
 * Hosts an OxyPlot chart whose mouse input comes from a custom controller, with the left button
 * switched between two modes: panning and zoom-by-rectangle. The constructor builds the controller
 * and then starts in pan mode. The toggle-button click handlers and the relay commands both go
 * through the same two mode setters, which rebind the left button, store CurrentCommand and sync
 * the buttons. Other commands reset the axes or write the chart to a PNG, PDF or SVG file picked
 * in a save dialog, always at a fixed 600 by 400 size.
 */
using OxyPlot;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Win32;
using OxyPlot.Wpf;
using SoldaNex.ViewModels;
using OxyPlot.Axes;
using System.Windows.Threading;

namespace SoldaNex.Views
{
    public partial class MyPlotView : UserControl, INotifyPropertyChanged
    {
        // Dependency property definition for Model
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(
                "Model",
                typeof(PlotModel),
                typeof(MyPlotView), new FrameworkPropertyMetadata());

        /// <summary>
        /// The left-button modes. CurrentCommand holds one of them, and IsPan and IsZoomByRectangle
        /// compare against it, so only one mode counts as active at a time.
        /// </summary>
        public enum PlotCommandTypes
        {
            Pan,
            ZoomByRectangle
        }

        #region Property Changed Definitions

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing while no handler is
        /// attached.
        /// </summary>
        internal void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public MyPlotView()
        {
            // Must run first, because it creates MyPlot and the toggle buttons that the controller
            // setup and OnSetPanCommand use.
            InitializeComponent();

            // Replace the standard controller with a custom controller
            // - The standard controller is created when the default constructor of PlotView is run
            // - Also, the PlotController is used to bind commands to custom methods

            // Create and setup a PlotController
            var controller = new PlotController();

            // Unbind all commands from this controller
            controller.UnbindAll();

            // Left mouse button down -> pan
            controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);

            // Hover over points -> track points only
            controller.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);

            // Right mouse down -> nothing
            controller.UnbindMouseDown(OxyMouseButton.Right);

            // Mouse wheel -> zoom
            controller.BindMouseWheel(PlotCommands.ZoomWheel);

            // Multitouch -> pan and zoom
            controller.BindTouchDown(PlotCommands.PanZoomByTouch);

            // Replace the standard controller
            MyPlot.Controller = controller;

            // Set Pan Command ... this is the default mode!
            OnSetPanCommand();
        }

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new RelayCommand that ignores its parameter, so
        /// every binding gets its own instance rather than a shared one.
        /// </summary>
        public RelayCommand SetPanCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Defines what action to take
                    OnSetPanCommand();
                });
            }
        }

        /// <summary>
        /// Same pattern as SetPanCommand, routed to the zoom-by-rectangle mode setter.
        /// </summary>
        public RelayCommand SetZoomByRectangleCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Defines what action to take
                    OnSetZoomByRectangleCommand();
                });
            }
        }

        /// <summary>
        /// The remaining commands follow the same pattern and call the reset or export methods
        /// below.
        /// </summary>
        public RelayCommand ResetZoomCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Defines what action to take
                    ResetZoom();
                });
            }
        }

        public RelayCommand ExportPNGCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Defines what action to take
                    ExportPNG();
                });
            }
        }

        public RelayCommand ExportPDFCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Defines what action to take
                    ExportPDF();
                });
            }
        }

        public RelayCommand ExportSVGCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Defines what action to take
                    ExportSVG();
                });
            }
        }
        #endregion

        #region - Properties -

        /// <summary>
        /// Backed by ModelProperty, so a value set in code and one set through a binding are the
        /// same.
        /// </summary>
        public PlotModel Model
        {
            get
            {
                return (PlotModel)GetValue(ModelProperty);
            }

            set
            {
                SetValue(ModelProperty, value);
            }
        }

        #region - Panning -

        /// <summary>
        /// Gives the blue resource brush while pan is the active mode and the grey one otherwise,
        /// both looked up by key in the application resources.
        /// </summary>
        public Brush PanBorderColour
        {
            get
            {
                return IsPan
                           ? (SolidColorBrush)Application.Current.Resources["SYDANIAMidBlue"]
                           : (SolidColorBrush)Application.Current.Resources["SYDANIAMidGrey"];
            }
        }

        private bool IsPan
        {
            get
            {
                return (CurrentCommand == PlotCommandTypes.Pan);
            }
        }
        #endregion

        #region - ZoomByRectangle -


        /// <summary>
        /// Mirror of PanBorderColour for zoom-by-rectangle. CurrentCommand holds a single value, so
        /// the two borders are never blue together.
        /// </summary>
        public Brush ZoomByRectangleBorderColour
        {
            get
            {
                return IsZoomByRectangle
                           ? (SolidColorBrush)Application.Current.Resources["SYDANIAMidBlue"]
                           : (SolidColorBrush)Application.Current.Resources["SYDANIAMidGrey"];
            }
        }

        private bool IsZoomByRectangle
        {
            get
            {
                return (CurrentCommand == PlotCommandTypes.ZoomByRectangle);
            }
        }

        /// <summary>
        /// Setting this alone neither rebinds the mouse nor updates the buttons. The OnSet methods
        /// below do all three steps together.
        /// </summary>
        public virtual PlotCommandTypes CurrentCommand { get; set; }
        #endregion
        #endregion
        #region - Event Handlers -

        /// <summary>
        /// A ToggleButton flips IsChecked before Click fires, and the setter then overwrites it
        /// from CurrentCommand. Clicking the button that is already active therefore leaves it
        /// checked instead of unchecking it.
        /// </summary>
        private void ZoomByRectangleButton_Click(object sender, RoutedEventArgs e)
        {
            OnSetZoomByRectangleCommand();
        }

        private void PanButton_Click(object sender, RoutedEventArgs e)
        {
            OnSetPanCommand();
        }
        #endregion

        #region - Execute RelayCommands -
        /// <summary>
        /// Reset Graph Zoom
        /// </summary>
        private void ResetZoom()
        {
            // ResetAllAxes returns every axis to its unzoomed, unpanned range, but nothing is
            // drawn until the invalidate. Passing false there redraws without refreshing the
            // series data.
            MyPlot.Model.ResetAllAxes();
            MyPlot.Model.InvalidatePlot(false); // generate the PlotModelChanged event.
        }

        private void CopyToClipboard()
        {
        }

        private void Print()
        {
        }

        // Source from: https://github.com/oxyplot/oxyplot/issues/763
        private void ExportPNG()
        {
            // The filter string pairs a description with a pattern, separated by a bar, so the
            // dialog lists only .png files.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save Graph as PNG";
            saveFileDialog.Filter = "PNG Files (*.png)|*.png";

            var result = saveFileDialog.ShowDialog();

            // ShowDialog gives true only when the user confirms a file name. Cancelling skips the
            // export, and no file is written.
            if (result.Value)
            {
                // Renders the current model off-screen at 600 by 400 on a white background,
                // independent of the chart's size on screen.
                var pngExporter = new PngExporter
                {
                    Width = 600,
                    Height = 400,
                    Background = OxyColors.White
                };

                pngExporter.ExportToFile(MyPlot.Model, saveFileDialog.FileName);
            }
        }

        private void ExportPDF()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save Graph as PDF";
            saveFileDialog.Filter = "PDF Files (*.pdf)|*.pdf";
            
            var result = saveFileDialog.ShowDialog();

            if (result.Value)
            {
                var pdfExporter = new PdfExporter
                {
                    Width = 600,
                    Height = 400
                };
                // PdfExporter writes to a stream. File.Create overwrites any existing file, and
                // the using block closes it even if the export throws.
                using (var stream = File.Create(saveFileDialog.FileName))
                {
                    pdfExporter.Export(MyPlot.Model, stream);
                }
            }
        }

        private void ExportSVG()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Save Graph as SVG";
            saveFileDialog.Filter = "SVG Files (*.svg)|*.svg";

            var result = saveFileDialog.ShowDialog();

            if (result.Value)
            {
                // The file is created before the exporter is built, so if the export fails a
                // partly written file can remain.
                using (var stream = File.Create(saveFileDialog.FileName))
                {
                    // Fully qualified because both OxyPlot and OxyPlot.Wpf are imported. The full
                    // name selects the WPF SVG exporter.
                    var svgExporter = new OxyPlot.Wpf.SvgExporter
                    {
                        Width = 600,
                        Height = 400,
                    };

                    svgExporter.Export(MyPlot.Model, stream);
                }
            }
        }

        /// <summary>
        /// Set Pan Command for Chart
        /// </summary>
        private void OnSetPanCommand()
        {
            // Rebinding the left button replaces its previous binding, such as ZoomRectangle, with
            // PanAt. This relies on MyPlot.Controller already being the custom controller, which
            // the constructor sets before its first call here.
            MyPlot.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
            CurrentCommand = PlotCommandTypes.Pan;
            // UpdateButtons reads CurrentCommand, so the mode must be stored before it runs.
            UpdateButtons();
        }

        /// <summary>
        /// Set ZoomByRectangle Command for Chart
        /// </summary>
        private void OnSetZoomByRectangleCommand()
        {
            // Left-button drags now draw a zoom rectangle instead of panning. The wheel, hover and
            // touch bindings are left as they were.
            MyPlot.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.ZoomRectangle);
            CurrentCommand = PlotCommandTypes.ZoomByRectangle;
            UpdateButtons();
        }

        /// <summary>
        /// Updates State of Buttons on Ribbon
        /// </summary>
        private void UpdateButtons()
        {
            // Both buttons take their state from the stored mode, so after either setter exactly
            // one is checked.
            PanButton.IsChecked = IsPan;
            ZoomByRectangleButton.IsChecked = IsZoomByRectangle;
        }
        #endregion
    }
}
