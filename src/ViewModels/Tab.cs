/*
 * Abstract base for the tab view models of a WPF main window. It reaches the main window view
 * model for its dialog collection and home folder, and raises events to close the tab, to report
 * save and print availability, and to open new tabs. Rules added to Rules report validation
 * results, and each result updates IsValid and fires CanSaveChanged and CanPrintChanged.
 * DragStart, DragMove and DragEnd must run in that order to let the user drag OxyPlot chart
 * points. Static helpers build printable FlowDocuments, build limit patterns from traces or scans,
 * and export a plot to PNG, PDF or SVG.
 */
using Microsoft.Win32;
using MvvmDialogs.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using SoldaNex.Models;
using SoldaNex.Properties;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace SoldaNex.ViewModels
{
    public abstract class Tab : ViewModelBase, ITabWindowViewModel
    {
        /// <summary>
        /// Shared main window view model. Dialogs and HomeFolder read through it, and the tabs
        /// created by BuildLimitFile and AddAsTab receive it, so it must be set before any of them
        /// is used.
        /// </summary>
        internal MainWindowViewModel mainVM;
        public event EventHandler? CloseRequested;
        public event CanSaveChangedHandler? CanSaveChanged;
        public event CanSaveChangedHandler? CanPrintChanged;
        public event AddNewTabHandler? AddNewTab;
        /// <summary>
        /// Returns the main view model's collection itself, so a dialog shown from any tab lands in
        /// the one collection the main window displays.
        /// </summary>
        public ObservableCollection<IDialogViewModel> Dialogs => mainVM.Dialogs;

        // ValidationErrorMessage
        private string validationErrorMessage;
        public string ValidationErrorMessage
        {
            get { return validationErrorMessage; }
            // Three notifications are raised because ValidationErrorMessageVisible is computed
            // from this value and ToolTip is refreshed along with it.
            set
            {
                validationErrorMessage = value;
                OnPropertyChanged(nameof(ValidationErrorMessage));
                OnPropertyChanged(nameof(ValidationErrorMessageVisible));
                OnPropertyChanged(nameof(ToolTip));
            }
        }
        /// <summary>
        /// Only the exact empty string hides the message; a null message counts as visible. The
        /// constructor sets "", so a new tab starts with the message hidden.
        /// </summary>
        public bool ValidationErrorMessageVisible
        { 
            get { return ValidationErrorMessage != ""; }
        }

        public string HomeFolder
        {
            get { return mainVM.HomeFolder; }
        }

        public abstract FlowDocument DocumentView { get; }
        public abstract string Header { get; }
        public string Name { get; set; }
        public abstract string ToolTip { get; }
        public ICommand CloseCommand { get; }
        public abstract bool CanClose { get; }
        public abstract bool CanPrint { get; }
        private readonly ObservableCollection<ValidationRule> rules;
        public ObservableCollection<ValidationRule> Rules { get { return rules; } }
        #region IsValid
        public abstract bool IsValid { get; set; }
        /// <summary>
        /// Subscribes each newly added rule to ViewModel_ValidationDone. Every item added to Rules
        /// must implement IViewModelUIRule, because the foreach casts each new item to it.
        /// </summary>
        private void Rules_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (IViewModelUIRule item in e.NewItems)
                item.ValidationDone += ViewModel_ValidationDone;
        }
        /// <summary>
        /// IsValid takes the result of whichever rule reported last and is not combined with the
        /// other rules. The same event args are then passed to both listeners so the save and print
        /// commands can re-query.
        /// </summary>
        public override void ViewModel_ValidationDone(object? sender, ViewModelUIValidationEventArgs e)
        {
            IsValid = e.IsValid;
            CanSaveChanged?.Invoke(this, e);
            CanPrintChanged?.Invoke(this, e);
        }
        #endregion
        /// <summary>
        /// Export stays unavailable unless a derived tab overrides this.
        /// </summary>
        public virtual bool CanExport { get { return false; } }
        public virtual int SelectedRow { get; set; }
        #region DragPoints
        /// <summary>
        /// The point being dragged; non-null only between a left-button DragStart and the next
        /// DragEnd, and DragMove does nothing while it is null.
        /// </summary>
        private SoldaNex.Models.DataPoint? oxydragDataPoint;
        /// <summary>
        /// Copy of the point as it was at drag start; every DragMove offset is measured from this
        /// copy and not from the already moved point.
        /// </summary>
        private SoldaNex.Models.DataPoint? oxydragOriginalValue;
        /// <summary>
        /// Pixel size of the plot area, captured at drag start.
        /// </summary>
        private ChartSizes? oxydragChartSize;
        /// <summary>
        /// Visible axis ranges, captured at drag start, so zooming during a drag does not change
        /// the scale.
        /// </summary>
        private ChartLimits? oxydragChartLimits;
        private ScreenPoint oxydragStartPosition;
        private DragMode oxyDragMode;
        /// <summary>
        /// Axes used to capture scale and size; a derived tab must assign both before DragStart
        /// runs on a left click, since it dereferences them.
        /// </summary>
        internal OxyPlot.Axes.LinearAxis? oxyPlotXAxis;
        internal OxyPlot.Axes.LinearAxis? oxyPlotYAxis;
        /// <summary>
        /// True when the grabbed point is the first or last one, whose frequency must not move.
        /// </summary>
        private bool oxyDragXFixed;

        /// <summary>
        /// Reads the live keyboard state. Ctrl is required: Ctrl+Shift gives YOnly, Ctrl+Alt gives
        /// XOnly, Ctrl alone gives Normal, and no Ctrl gives None, so DragMove changes nothing.
        /// Shift is tested first, so Ctrl+Shift+Alt gives YOnly.
        /// </summary>
        internal void GetDragMode()
        {
            oxyDragMode = DragMode.None;

            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                    oxyDragMode = DragMode.YOnly;
                else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
                    oxyDragMode = DragMode.XOnly;
                else
                    oxyDragMode = DragMode.Normal;
            }
            else
                oxyDragMode = DragMode.None;
        }

        /// <summary>
        /// Picks the point under the mouse and, on a left click only, records everything DragMove
        /// needs. The row is selected for any button.
        /// </summary>
        internal void DragStart(OxyMouseDownEventArgs e, ObservableCollection<DataPointViewModel> Points)
        {
            GetDragMode();

            // The hit-test index can be fractional between points and is rounded away from zero,
            // so 2.5 selects point 3 and 2.4 selects point 2.
            int dragIndex = (int)System.Math.Round(e.HitTestResult.Index, MidpointRounding.AwayFromZero);
            oxyDragXFixed = dragIndex == 0 || dragIndex == Points.Count - 1;
            SelectedRow = Points.IndexOf(Points[dragIndex]);
            if (e.ChangedButton == OxyMouseButton.Left)
            {
                // Snapshots the visible ranges and pixel extents; DragMove divides one by the
                // other to turn mouse pixels into data units.
                oxydragChartLimits = new ChartLimits(oxyPlotXAxis.ActualMinimum, oxyPlotXAxis.ActualMaximum, oxyPlotYAxis.ActualMinimum, oxyPlotYAxis.ActualMaximum);
                oxydragChartSize = new ChartSizes(oxyPlotXAxis.ScreenMax.X - oxyPlotXAxis.ScreenMin.X, oxyPlotYAxis.ScreenMax.Y - oxyPlotYAxis.ScreenMin.Y);
                oxydragStartPosition = e.Position;
                oxydragDataPoint = Points[dragIndex].Point;
                // If the grabbed view model has no Point, oxydragDataPoint is null and the drag is
                // ignored.
                if (oxydragDataPoint is not null && oxydragChartLimits is not null)
                    oxydragOriginalValue = SoldaNex.Models.DataPoint.Clone(oxydragDataPoint); //needed to prevent accumulation of drag movements
            }
        }
        /// <summary>
        /// Moves the grabbed point by the mouse offset since DragStart, scaled by the captured
        /// range per pixel. Example: an X range of 100 to 1100 over 500 px gives 2 units per pixel,
        /// so moving 10 px right adds 20 to the original frequency. A Y range of -120 to 120 with a
        /// captured height of 480 gives 0.5 per pixel, so a start Y 20 px greater than the current
        /// Y adds 10 to the original level. Both results are clamped through the supplied limits.
        /// </summary>
        internal void DragMove(PlotModel plotModel, ILimits limits, OxyMouseEventArgs e)
        {
            if (oxydragDataPoint is not null)
            {
                // The end points skip this step even in Normal mode, so they move only vertically.
                if (!oxyDragXFixed && (oxyDragMode == DragMode.Normal || oxyDragMode == DragMode.XOnly))
                {
                    #pragma warning disable CS8602
                    double coerceFreqValue = oxydragOriginalValue.Frequency.Value - (oxydragStartPosition.X - e.Position.X) * (oxydragChartLimits.XMax.Value - oxydragChartLimits.XMin.Value) / oxydragChartSize.Width;
                    oxydragDataPoint.Frequency.Value = limits.FrequencyCoerce(coerceFreqValue);
                }
                if (oxyDragMode == DragMode.Normal || oxyDragMode == DragMode.YOnly)
                {
                    double coerceLevelValue = oxydragOriginalValue.Level.Value + (oxydragStartPosition.Y - e.Position.Y) * (oxydragChartLimits.YMax.Value - oxydragChartLimits.YMin.Value) / oxydragChartSize.Height;
                    oxydragDataPoint.Level.Value = limits.LevelCoerce(coerceLevelValue);
                    #pragma warning restore CS8602
                }

                // Redraws with updated data so the point follows the mouse.
                plotModel.InvalidatePlot(true);
            }
        }
        /// <summary>
        /// Ends the drag. Because a dragged point can pass its neighbours in frequency, the model's
        /// points and the view model rows are re-sorted; with no pattern, the drag is only cleared
        /// and the plot redrawn.
        /// </summary>
        internal void DragEnd(PlotModel plotModel,LimitPattern? limitPattern, ObservableCollection<DataPointViewModel> points)
        {
            oxydragDataPoint = null;
            if (limitPattern is not null)
            {
                limitPattern.SortPoints();
                SortDataPoints(points);
            }

            plotModel.InvalidatePlot(true);

        }
        /// <summary>
        /// Same as the LimitPattern overload, for a compensation table.
        /// </summary>
        internal void DragEnd(PlotModel plotModel,CompensationTable? compTable, ObservableCollection<DataPointViewModel> points)
        {
            oxydragDataPoint = null;
            if (compTable is not null)
            {
                compTable.SortPoints();
                SortDataPoints(points);
            }

            plotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// In-place bubble sort by ascending FrequencyValue. Swapping through the indexer keeps the
        /// same collection instance bound to the UI. Equal frequencies are never swapped, so their
        /// order is kept. A pass with no swap ends the sort: [3,1,2] becomes [1,2,3] in the first
        /// pass and the second pass stops.
        /// </summary>
        public static void SortDataPoints(ObservableCollection<DataPointViewModel> points)
        {
            // sort the datapoints collection
            if (points.Count <= 1)
                return;
            for (int li = 0; li < points.Count; li++)
            {
                bool swapped = false;
                for (int i = 0; i < points.Count - 1; i++)
                {
                    //If the item is smaller than the previous item then swap it
                    if (points[i].FrequencyValue > points[i + 1].FrequencyValue)
                    {
                        DataPointViewModel temp = points[i + 1];
                        points[i + 1] = points[i];
                        points[i] = temp;
                        swapped = true;
                    }
                }
                //IF no items were swapped then the array is sorted
                if (!swapped)
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Saving, naming and change-tracking members each derived tab supplies for the main
        /// window's save and save-as handling.
        /// </summary>
        public abstract bool Save();
        public abstract bool SaveAs(string filename);
        public abstract string SaveTitle { get; } 
        public abstract string SaveAsTitle { get; } 
        public abstract string SaveFileFilterPattern { get; }
        public abstract string SaveFileDefaultName { get; }
        public abstract string DefaultFileFolder { get; }
        public abstract bool New { get; }
        public abstract bool CanSave { get; set; }
        public abstract bool HasChanged { get; }

        /// <summary>
        /// CloseCommand raises CloseRequested directly. Rules is subscribed before any rule can be
        /// added, and ValidationErrorMessage starts as "" so the message begins hidden.
        /// </summary>
        public Tab(MainWindowViewModel mainVM)
        {
            this.mainVM = mainVM;
            CloseCommand = new RelayCommand(new Action<object>(x => CloseRequested?.Invoke(this, EventArgs.Empty)));
            rules = new ObservableCollection<ValidationRule>
            {
            };
            Rules.CollectionChanged += Rules_CollectionChanged;
            ValidationErrorMessage = "";
        }
        ~Tab()
        {
            mainVM = null!;
        }
        /// <summary>
        /// Raises CloseRequested; used by OnCloseRequested after any message box.
        /// </summary>
        private void OnCloseCommand()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        public abstract void MouseUp();
        public abstract void MouseDown();
        /// <summary>
        /// Default close, print and export do nothing; Export returning false reports that no file
        /// was written.
        /// </summary>
        public virtual void Close()
        {
            return;
        }
        public virtual void Print(FlowDocument pageVisual) 
        { 
            return; 
        }
        public virtual bool Export(string filename)
        {
            return false;
        }
        /// <summary>
        /// Optionally shows an information box with the supplied message through the shared
        /// dialogs, then raises CloseRequested in either case.
        /// </summary>
        internal void OnCloseRequested(CloseRequestedEventArgs data)
        {
            if (data.ShowMessage)
            {
                var messageDialog = new MessageBoxViewModel("", "")
                {
                    Caption = "Tab Closing",
                    Message = data.Message,
                    Image = System.Windows.MessageBoxImage.Information,
                    Buttons = System.Windows.MessageBoxButton.OK
                };
                messageDialog.Show(Dialogs);
            }
            OnCloseCommand();
        }

        /// <summary>
        /// Print-out plot of height 400. Removing all controller bindings makes the plot ignore
        /// mouse and keyboard input.
        /// </summary>
        internal static PlotView GetPrintOutPlotView()
        {
            PlotView printOutPlot = new()
            {
                Height = 400,
            };
            var pc = new PlotController();
            pc.UnbindAll();
            printOutPlot.Controller = pc;

            return printOutPlot;
        }
        /// <summary>
        /// Appends a new section to fd holding an optional bold title, then a 1 px rounded black
        /// border around the plot and up to two coloured labels. An empty string for the title or a
        /// label leaves that element out.
        /// </summary>
        internal static void AddPlotToDocument(FlowDocument fd, string headerText, PlotModel model, string label1Text, string label2Text)
        {
            var graphSection = new Section();
            fd.Blocks.Add(graphSection);
            var briefSheet = new StackPanel
            {
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0))
            };
            if (headerText != "")
            {
                var briefSheetTitle = new TextBlock()
                {
                    Text = headerText,
                    Foreground = Brushes.Black,
                    FontSize = 18,
                    FontWeight = System.Windows.FontWeights.Bold,
                };
                briefSheet.Children.Add(briefSheetTitle);
            }
            var printOutPlot = GetPrintOutPlotView();
            printOutPlot.Model = model;
            var stack = new StackPanel();
            stack.Children.Add(printOutPlot);
            if (label1Text != "")
            {
                var label1 = new TextBlock()
                {
                    Text = label1Text,
                    Foreground = Brushes.Yellow,
                };
                stack.Children.Add(label1);
            }
            if (label2Text != "")
            {
                var label2 = new TextBlock()
                {
                    Text = label2Text,
                    Foreground = Brushes.Turquoise,
                };
                stack.Children.Add(label2);
            }
            Border border = new()
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))
            };
            border.Child = stack;
            briefSheet.Children.Add(border);
            graphSection.Blocks.Add(new BlockUIContainer(briefSheet));
        }
        /// <summary>
        /// Works on a duplicate so the given pattern is unchanged, replaces its limits with fixed
        /// custom limits, and opens the copy in a new tab through AddNewTab.
        /// </summary>
        internal void BuildLimitFile(LimitPattern limit)
        {
            var temp = limit.Duplicate();
            temp.Limits = new LimitPatternCustomLimits(1, 6000, -120, 120, -100, 100, 1, 100);

            var newLimitPatternVM = new LimitPatternViewModel(temp, mainVM);
            RaiseAddNewTab(newLimitPatternVM);
        }
        /// <summary>
        /// Reduces a trace to a limit pattern of 2 to 49 points by splitting the trace's span into
        /// equal bins and keeping the loudest sample of each bin at that sample's frequency.
        /// Requires at least one trace point. Example: a trace from 100 to 1000 with 10 points
        /// gives an increment of 100, so a sample at 455 falls in bin 3 and the last sample falls
        /// in bin 9.
        /// </summary>
        internal static LimitPattern BuildLimitFromTrace(Trace trace, bool envelope, LevelUnits levelUnits, LogFileHeader header, int limitFilePoints)
        {
            if (limitFilePoints > 49)
                limitFilePoints = 49;
            else if (limitFilePoints < 2)
                limitFilePoints = 2;

            int points = limitFilePoints;

            LimitPatternCustomLimits limits = new LimitPatternCustomLimits(1, 6000, -120, 120, -100, 100, 1, 100);
            var newLimit = new LimitPattern
            {
                Type = LimitPatternType.Pattern,
                Name = Resources.LimitPatternNewTitle,
                Filename = Resources.LimitPatternNewTitle,
                StartFrequency = new Frequency(header.StartFrequency.Value, header.StartFrequency.Units, false, false, limits.MinFrequency, limits.MaxFrequency),
                StopFrequency = new Frequency(header.StopFrequency.Value, header.StopFrequency.Units, false, false, limits.MinFrequency, limits.MaxFrequency),
                Level = new Level(0, levelUnits, true, 0, limits.MinLevel, limits.MaxLevel),
                Limits = limits,
            };

            int ptrMaxLevel = 0;
            // Tracks the overall peak and its bin; a later sample replaces it only when strictly
            // greater, so a tie keeps the earliest.
            double maxLevel = trace.Points[0].Value;
            double increment = (trace.Points[trace.Points.Count - 1].Frequency - trace.Points[0].Frequency) / (points-1);
            double startFreq = trace.Points[0].Frequency;
            // create data points
            for (int i = 0; i < points; i++)
            {
                Frequency freq = Frequency.Clone(newLimit.StartFrequency);
                freq.IsFixed = false;
                freq.Value = 1;
                // Each bin starts at frequency 1 and a level far below any sample, so the first
                // sample in a bin always replaces it; a bin that receives no sample keeps these
                // values.
                Level lvl = new Level(-9999.9, levelUnits, true, 0, limits.MinLevel, limits.MaxLevel);
                newLimit.DataPoints.Add(new SoldaNex.Models.DataPoint(freq, lvl, newLimit.Limits, true));
            }
            // read the trace
            for (int i = 0; i < trace.Points.Count; i++)
            {
                // The cast truncates toward zero, and results outside 0 to points-1 are ignored by
                // the check below.
                int index = (int)((trace.Points[i].Frequency - startFreq)/increment); 
                if (index < points && index >= 0)
                {
                    if (newLimit.DataPoints[index].Level.Value < trace.Points[i].Value)
                    {
                        newLimit.DataPoints[index].Level.Value = trace.Points[i].Value;
                        newLimit.DataPoints[index].Frequency.Value = trace.Points[i].Frequency;
                    }
                    if (trace.Points[i].Value > maxLevel)
                    {
                        maxLevel = trace.Points[i].Value;
                        ptrMaxLevel = index;
                    }
                }
            }

            // Increase the point either side to create the maximum response as an envelope
            if (envelope && ptrMaxLevel > 0)
            {
                newLimit.DataPoints[ptrMaxLevel - 1].Level.Value = maxLevel;
                if (ptrMaxLevel + 1 < newLimit.DataPoints.Count)
                    newLimit.DataPoints[ptrMaxLevel + 1].Level.Value = maxLevel;
                if (ptrMaxLevel > 2)
                    newLimit.DataPoints[ptrMaxLevel - 1].Frequency.Value = newLimit.DataPoints[ptrMaxLevel - 2].Frequency.Value;
                if (ptrMaxLevel + 2 < newLimit.DataPoints.Count)
                    newLimit.DataPoints[ptrMaxLevel + 1].Frequency.Value = newLimit.DataPoints[ptrMaxLevel + 2].Frequency.Value;
            }

            // set the first and last point to the start and stop
            if (newLimit.DataPoints.Count > 0)
            {
                // The end points are pinned to the header's start and stop frequencies, and the
                // last level is set to the last trace sample, overriding any bin maximum or
                // envelope value there.
                newLimit.DataPoints[0].Frequency.Value = newLimit.StartFrequency.Value;
                newLimit.DataPoints[0].Frequency.IsFixed = false;
                newLimit.DataPoints[newLimit.DataPoints.Count - 1].Frequency.Value = newLimit.StopFrequency.Value;
                newLimit.DataPoints[newLimit.DataPoints.Count - 1].Frequency.IsFixed = false;
                newLimit.DataPoints[newLimit.DataPoints.Count - 1].Level.Value = trace.Points[trace.Points.Count - 1].Value;
            }

            // recalculate max level
            newLimit.Level.Value = maxLevel;

            return newLimit;
        }
        /// <summary>
        /// Same binning, envelope and end-point steps as BuildLimitFromTrace, applied to the points
        /// of a scan, with the same 2 to 49 clamp and the same need for at least one point.
        /// </summary>
        internal static LimitPattern BuildLimitFromScan(Scan scan, bool envelope, LevelUnits levelUnits, LogFileHeader header, int limitFilePoints)
        {
            if (limitFilePoints > 49)
                limitFilePoints = 49;
            else if (limitFilePoints < 2)
                limitFilePoints = 2;

            int points = limitFilePoints;

            LimitPatternCustomLimits limits = new LimitPatternCustomLimits(1, 6000, -120, 120, -100, 100, 1, 100);
            var newLimit = new LimitPattern
            {
                Type = LimitPatternType.Pattern,
                Name = Resources.LimitPatternNewTitle,
                Filename = Resources.LimitPatternNewTitle,
                StartFrequency = new Frequency(header.StartFrequency.Value, header.StartFrequency.Units, false, false, limits.MinFrequency, limits.MaxFrequency),
                StopFrequency = new Frequency(header.StopFrequency.Value, header.StopFrequency.Units, false, false, limits.MinFrequency, limits.MaxFrequency),
                Level = new Level(0, levelUnits, true, 0, limits.MinLevel, limits.MaxLevel),
                Limits = limits,
            };

            int ptrMaxLevel = 0;
            double maxLevel = scan.Points[0].Value;
            double increment = (scan.Points[scan.Points.Count - 1].Frequency - scan.Points[0].Frequency) / (points - 1);
            double startFreq = scan.Points[0].Frequency;
            // create data points
            for (int i = 0; i < points; i++)
            {
                Frequency freq = Frequency.Clone(newLimit.StartFrequency);
                freq.IsFixed = false;
                freq.Value = 1;
                Level lvl = new Level(-9999.9, levelUnits, true, 0, limits.MinLevel, limits.MaxLevel);
                newLimit.DataPoints.Add(new SoldaNex.Models.DataPoint(freq, lvl, newLimit.Limits, true));
            }
            // read the scan
            for (int i = 0; i < scan.Points.Count; i++)
            {
                int index = (int)((scan.Points[i].Frequency - startFreq) / increment);
                if (index < points && index >= 0)
                {
                    if (newLimit.DataPoints[index].Level.Value < scan.Points[i].Value)
                    {
                        newLimit.DataPoints[index].Level.Value = scan.Points[i].Value;
                        newLimit.DataPoints[index].Frequency.Value = scan.Points[i].Frequency;
                    }
                    if (scan.Points[i].Value > maxLevel)
                    {
                        maxLevel = scan.Points[i].Value;
                        ptrMaxLevel = index;
                    }
                }
            }

            // Increase the point either side to create the maximum response as an envelope
            if (envelope && ptrMaxLevel > 0)
            {
                newLimit.DataPoints[ptrMaxLevel - 1].Level.Value = maxLevel;
                if (ptrMaxLevel + 1 < newLimit.DataPoints.Count)
                    newLimit.DataPoints[ptrMaxLevel + 1].Level.Value = maxLevel;
                if (ptrMaxLevel > 2)
                    newLimit.DataPoints[ptrMaxLevel - 1].Frequency.Value = newLimit.DataPoints[ptrMaxLevel - 2].Frequency.Value;
                if (ptrMaxLevel + 2 < newLimit.DataPoints.Count)
                    newLimit.DataPoints[ptrMaxLevel + 1].Frequency.Value = newLimit.DataPoints[ptrMaxLevel + 2].Frequency.Value;
            }

            // set the first and last point to the start and stop
            if (newLimit.DataPoints.Count > 0)
            {
                newLimit.DataPoints[0].Frequency.Value = newLimit.StartFrequency.Value;
                newLimit.DataPoints[0].Frequency.IsFixed = false;
                newLimit.DataPoints[newLimit.DataPoints.Count - 1].Frequency.Value = newLimit.StopFrequency.Value;
                newLimit.DataPoints[newLimit.DataPoints.Count - 1].Frequency.IsFixed = false;
                newLimit.DataPoints[newLimit.DataPoints.Count - 1].Level.Value = scan.Points[scan.Points.Count - 1].Value;
            }

            // recalculate max level
            newLimit.Level.Value = maxLevel;

            return newLimit;
        }
        /// <summary>
        /// Asks for a file in the limit pattern folder and saves there. Cancelling does nothing,
        /// and any exception from SaveAs is reported as a warning box instead of propagating.
        /// </summary>
        public void CustomLimitSaveAs(LimitPattern limitPattern)
        {
            var dlg = new SaveFileDialogViewModel
            {
                Title = Resources.LimitPatternSaveAsTitle,
                Filter = LimitPatternViewModel.BuildSaveFileFilterPattern,
                InitialDirectory = GetFolderPath(mainVM, LimitPatternViewModel.FolderName),
                CheckFileExists = true
            };
            if (dlg.Show(Dialogs))
                try
                {
                    limitPattern.SaveAs(dlg.FileName);
                    // Header is notified after saving so the tab title can show the new file name.
                    OnPropertyChanged(nameof(Header));
                }
                catch
                {
                    var messageDialog = new MessageBoxViewModel("", "")
                    {
                        Caption = Resources.ErrorSave,
                        Message = Resources.LimitPatternCustomSaveError,
                        Image = MessageBoxImage.Warning,
                        Buttons = System.Windows.MessageBoxButton.OK
                    };
                    messageDialog.Show(Dialogs);
                }
        }
        /// <summary>
        /// Any exception while creating the view model or inside an AddNewTab handler is swallowed,
        /// and then no tab is added.
        /// </summary>
        internal void AddAsTab(LimitPattern pattern)
        {
            try
            {
                LimitPatternViewModel VM = new LimitPatternViewModel(pattern, mainVM);
                RaiseAddNewTab(VM);
            }
            catch { }
        }
        /// <summary>
        /// Unlike the pattern overload, exceptions here propagate to the caller.
        /// </summary>
        internal void AddAsTab(Trace trace)
        {
            TraceViewModel VM = new TraceViewModel(trace, mainVM);
            RaiseAddNewTab(VM);
        }

        /// <summary>
        /// Base print document: Georgia 14 on white, with a bold 24 pt title section only when the
        /// title is not empty.
        /// </summary>
        internal static FlowDocument CreateDocument(string title)
        {
            var fd = new FlowDocument()
            {
                FontFamily = new System.Windows.Media.FontFamily("Georgia"),
                FontSize = 14,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255))
            };

            // Add a Section for the title
            if (title != "")
            {
                var briefSheet = new Section();
                var briefSheetTitle = new Paragraph();
                briefSheetTitle.Inlines.Add(new Run(title));
                briefSheetTitle.FontSize = 24;
                briefSheetTitle.FontWeight = System.Windows.FontWeights.Bold;
                briefSheet.Blocks.Add(briefSheetTitle);
                fd.Blocks.Add(briefSheet);
            }
            return fd;
        }
        /// <summary>
        /// Restores every axis to its full range; false redraws without updating the data.
        /// </summary>
        public static void OnResetZoom(PlotModel plotModel)
        {
            plotModel.ResetAllAxes();
            plotModel.InvalidatePlot(false);
        }
        /// <summary>
        /// Writes a 600 x 400 PNG on a white background, only when the user confirms the dialog.
        /// </summary>
        public static void OnExportPNG(PlotModel plotModel)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save Graph as PNG",
                Filter = "PNG Files (*.png)|*.png"
            };
            if (saveFileDialog.ShowDialog().Value == true)
            {
                OxyPlot.Wpf.PngExporter exporter = new()
                {
                    Width = 600,
                    Height = 400,
                    Background = OxyColors.White
                };
                exporter.ExportToFile(plotModel, saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// Writes a 600 x 400 PDF. File.Create replaces any existing file, and the using block
        /// closes the stream even if export fails.
        /// </summary>
        public static void OnExportPDF(PlotModel plotModel)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save Graph as PDF",
                Filter = "PDF Files (*.pdf)|*.pdf"
            };

            if (saveFileDialog.ShowDialog().Value == true)
                using (var stream = File.Create(saveFileDialog.FileName))
                {
                    var exporter = new OxyPlot.PdfExporter { Width = 600, Height = 400 };
                    exporter.Export(plotModel, stream);
                }
        }
        /// <summary>
        /// Writes a 600 x 400 SVG in the same way as the PDF export.
        /// </summary>
        public static void OnExportSVG(PlotModel plotModel)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save Graph as SVG",
                Filter = "SVG Files (*.svg)|*.svg"
            };
            if (saveFileDialog.ShowDialog().Value == true)
                using (var stream = File.Create(saveFileDialog.FileName))
                {
                    var exporter = new OxyPlot.Wpf.SvgExporter { Width = 600, Height = 400 };
                    exporter.Export(plotModel, stream);
                }
        }           
        /// <summary>
        /// Asks listeners to open newTab, with this tab as the sender; without a subscriber nothing
        /// happens.
        /// </summary>
        internal void RaiseAddNewTab(Tab newTab)
        {
            AddNewTab?.Invoke(this, new AddNewTabEventArgs(newTab));
        }
    }
}
