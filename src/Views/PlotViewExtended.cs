/*
 * A WPF OxyPlot view whose left mouse button can be switched between panning and rectangle zoom,
 * from a "Command" submenu in the context menu or from buttons on a small overlaid toolbar. The
 * constructor replaces the default controller bindings with left-button pan, hover tracking and
 * wheel zoom, then builds both the menu and the toolbar. The toolbar is an extra visual child, so
 * the child count, child lookup, measure and arrange overrides must all agree on it. Menu and
 * button states come from CurrentCommand once, at construction.
 */
namespace SoldaNex.Views;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Wpf;

public class PlotViewExtended : PlotView {
    public enum PlotCommandTypes {
        Pan,
        ZoomByRectangle,
    }

    private ToolBar toolBar;

    public PlotViewExtended() {
        var controller = new PlotController();
        // Clearing every default binding first leaves only the gestures bound below, so the left
        // button carries one command at a time.
        controller.UnbindAll();
        controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
        controller.BindMouseEnter(PlotCommands.HoverPointsOnlyTrack);
        controller.UnbindMouseDown(OxyMouseButton.Right);
        controller.BindMouseWheel(PlotCommands.ZoomWheel);

        this.Controller = controller;

        var commandMenu = new MenuItem() { Header = "Command" };

        // The checked state is read once here, so later changes to CurrentCommand do not update
        // the menu items or the toolbar buttons.
        var panMenuItem = this.AddMenuItem(commandMenu, "Pan", this.IsPanChecked);
        panMenuItem.Click += this.Pan_Click;

        var zoomByRectangleMenuItem = this.AddMenuItem(commandMenu, "Zoom By Rectangle", this.IsZoomByRectangleChecked);
        zoomByRectangleMenuItem.Click += this.ZoomByRectangle_Click;

        if (this.ContextMenu == null)
            this.ContextMenu = new ContextMenu();
        this.ContextMenu.Items.Add(commandMenu);

        // Create toolbar
        this.toolBar = new ToolBar {
            RenderSize = new Size(100, 15),
            Visibility = Visibility.Visible
        };
        var panButton = AddToolBarButton(this.toolBar, "Pan", this.IsPanChecked);
        panButton.Click += this.Pan_Click;

        var zoomByRectangleButton = AddToolBarButton(this.toolBar, "Zoom By Rectangle", this.IsZoomByRectangleChecked);
        zoomByRectangleButton.Click += ZoomByRectangle_Click;

        // Position the toolbar
        Canvas.SetLeft(this.toolBar, 10);
        // There is no Canvas parent, so these offsets are only stored as attached values.
        // ArrangeOverride reads them back to place the toolbar 10 units from the top-left corner.
        Canvas.SetTop(this.toolBar, 10);

        // Add the toolbar to the visual tree
        this.AddVisualChild(this.toolBar);
    }

    // The toolbar is an extra visual child after the control's own, so it is counted, returned,
    // measured and arranged here at its Canvas position.
    protected override int VisualChildrenCount => base.VisualChildrenCount + 1;

    /// <summary>
    /// With a base child count of 1, index 1 returns the toolbar and index 0 goes to the base
    /// control.
    /// </summary>
    protected override Visual GetVisualChild(int index) =>
        index == base.VisualChildrenCount ? this.toolBar : base.GetVisualChild(index);

    protected override Size MeasureOverride(Size constraint) {
        // The toolbar's size is not added to the size returned, so it overlays the plot rather
        // than taking space from it.
        this.toolBar.Measure(constraint);
        return base.MeasureOverride(constraint);
    }

    protected override Size ArrangeOverride(Size arrangeBounds) {
        var size = base.ArrangeOverride(arrangeBounds);
        this.toolBar.Arrange(new Rect(new Point(Canvas.GetLeft(this.toolBar), Canvas.GetTop(this.toolBar)), this.toolBar.DesiredSize));
        return size;
    }

    private bool IsPanChecked => this.CurrentCommand == PlotCommandTypes.Pan;

    private bool IsZoomByRectangleChecked => this.CurrentCommand == PlotCommandTypes.ZoomByRectangle;

    public virtual PlotCommandTypes CurrentCommand {
        get; set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the toolbar buttons are visible.
    /// </summary>
    public virtual bool ToolBarVisible {
        // IsVisible also depends on the control itself being shown, so this can read false even
        // after the setter sets Visible. Hidden keeps the toolbar's layout space.
        get => this.toolBar.IsVisible;
        set {
            if (value)
                this.toolBar.Visibility = Visibility.Visible;
            else
                this.toolBar.Visibility = Visibility.Hidden;
        }
    }

    private MenuItem AddMenuItem(MenuItem addTo, string header, bool isChecked) {
        var menuItem = new MenuItem() { Header = header, IsChecked = isChecked };
        addTo.Items.Add(menuItem);
        return menuItem;
    }

    private Button AddToolBarButton(ToolBar addTo, string header, bool isChecked) {
        var button = new Button() {
            Content = header,
            IsEnabled = isChecked
        };
        addTo.Items.Add(button);

        return button;
    }

    /// <summary>
    /// Binding the same left mouse-down gesture replaces its previous command, so the two click
    /// handlers switch the left button between panning and rectangle zoom. They do not change
    /// CurrentCommand.
    /// </summary>
    private void Pan_Click(object sender, RoutedEventArgs e) {
        this.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.PanAt);
    }

    private void ZoomByRectangle_Click(object sender, RoutedEventArgs e) {
        this.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.ZoomRectangle);
    }
}
