/*
 * Backs a log-file tab. It draws an OxyPlot chart of the reference and view traces, up to two
 * limit lines taken from the log header, and an editable custom limit. Its commands turn those
 * traces and limits into new limit files, new trace tabs or the custom limit. The custom limit is
 * held twice: as model points in CustomLimit.DataPoints and as DataPointViewModel rows in
 * CustomLimitPoints. Row edits change both lists at the same index and then sort both, while
 * collection-change handlers keep each item's PropertyChanged hooked so that edits redraw the
 * chart. The Show* setters reach the chart through the series fields that BuildPlotModelTraces
 * fills, and subclasses report whether each trace is loaded, which gates the trace commands.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SoldaNex.Models;
using SoldaNex.Properties;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using DataPoint = SoldaNex.Models.DataPoint;

namespace SoldaNex.ViewModels
{
    /// <summary>
    /// Abstract so that each concrete log view can state, through ReferenceTraceLoaded and
    /// ViewTraceLoaded, whether its traces have point data.
    /// </summary>
    public abstract class LogFileBaseViewModel : Tab
    {
        /// <summary>
        /// Source of the traces, the two limits, their on/off flags, the display unit and the file
        /// name for everything this tab shows and exports.
        /// </summary>
        internal readonly LogFileHeader header;

        internal OxyColor oxyYellow = OxyColor.FromRgb(255, 255, 0);
        internal OxyColor oxyGreen = OxyColor.FromRgb(0, 255, 0);
        internal OxyColor oxyRed = OxyColor.FromRgb(255, 0, 0);
        internal OxyColor oxyBlue = OxyColor.FromRgb(0, 0, 255);
        internal OxyColor oxyWhite = OxyColor.FromRgb(255, 255, 255);
        /// <summary>
        /// Dark grey used as the screen background. BuildPlotModelTraces swaps it with white for
        /// printing, so there it becomes the trace and text colour instead.
        /// </summary>
        internal OxyColor oxyBackGround = OxyColor.FromRgb(37, 37, 37);
        internal OxyColor oxyMagenta = OxyColor.FromRgb(255, 0, 255);

        internal double printoutGraphWidth = 700;

        private PlotModel plotModelTraces;

        private bool showReferenceTrace;
        private bool showViewTrace;

        private bool canShowLimit1;
        private bool canShowLimit2;
        private bool canShowCustomLimit;

        private bool showLimit1;
        private bool showLimit2;
        private bool showCustomLimit;

        /// <summary>
        /// Editable limit pattern that the model-side handlers watch. It is null until a trace is
        /// turned into a custom limit, and several getters and commands test for that.
        /// </summary>
        private LimitPattern customLimit;

        /// <summary>
        /// Row held by the copy command for a later paste. While it is null the paste command stays
        /// disabled.
        /// </summary>
        private DataPointViewModel copiedRow;

        /// <summary>
        /// A value of -1 means no row is selected, which makes every row-command predicate return
        /// false.
        /// </summary>
        private int selectedRow = -1;

        /// <summary>
        /// View-model wrappers around CustomLimit.DataPoints, kept in the same order so that an
        /// index in one list matches the same point in the other.
        /// </summary>
        private ObservableCollection<DataPointViewModel> customLimitPoints;

        /// <summary>
        /// These series fields always refer to the chart shown on screen, which is what the Show*
        /// setters toggle. Each is null until BuildPlotModelTraces creates it.
        /// </summary>
        private LineSeries refSeries;
        private LineSeries viewSeries;
        private LineSeries limit1Series;
        private LineSeries limit2Series;
        private LineSeries customLimitSeries;

        /// <summary>
        /// Supplies the minimum and maximum point counts that LimitFileMinPoints and
        /// LimitFileMaxPoints expose.
        /// </summary>
        private readonly LimitPatternLimits limitPatternLimits = new LimitPatternLimits();
        private double levelShift = 0;
        private int limitFilePoints = 0;

        public abstract bool ReferenceTraceLoaded { get; }
        public abstract bool ViewTraceLoaded { get; }

        /// <summary>
        /// The order of these steps matters. The Show and CanShow flags must be set before
        /// BuildPlotModelTraces, because that method reads them to decide which series to add and
        /// whether each starts visible. At this point the series fields and PlotModelTraces are
        /// still null, which is why the setters use null checks and ?. calls.
        /// </summary>
        public LogFileBaseViewModel(MainWindowViewModel mainVM, LogFileHeader header, bool canShowLimit1, bool canShowLimit2) : base(mainVM)
        {
            this.header = header;

            ShowReferenceTrace = header.ReferenceTrace.Enabled;
            ShowViewTrace = header.ViewTrace.Enabled;

            CanShowLimit1 = canShowLimit1;
            CanShowLimit2 = canShowLimit2;

            ShowLimit1 = header.Limit1On;
            ShowLimit2 = header.Limit2On;

            // The screen build (print false) leaves the series and axis fields pointing at this
            // new chart.
            PlotModelTraces = BuildPlotModelTraces(header, false);

            // Sets 20 as the starting point count passed to BuildLimitFromTrace whenever a trace
            // is turned into a limit.
            LimitFilePoints = 20;
        }

        ~LogFileBaseViewModel()
        {
            plotModelTraces = null;
            customLimit = null;
            copiedRow = null;
            customLimitPoints = null;
            refSeries = null;
            viewSeries = null;
            limit1Series = null;
            limit2Series = null;
            customLimitSeries = null;
        }

        /// <summary>
        /// Watches CustomLimit.DataPoints. It hooks PropertyChanged on points added after the
        /// subscription and unhooks removed points. Points that were already in the collection when
        /// CustomLimit was assigned do not pass through here.
        /// </summary>
        private void Points_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataPoint node in e.NewItems)
                {
                    node.PropertyChanged += ViewModel_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (DataPoint node in e.OldItems)
                {
                    node.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }

            // Redraw so that an added, removed or reordered point shows at once.
            PlotModelTraces.InvalidatePlot(true);
        }

        /// <summary>
        /// Same pattern as Points_CollectionChanged, but for the row view-models. Each added row
        /// gets CustomLimitPoint_PropertyChanged, so an edit to a cell redraws the chart.
        /// </summary>
        private void CustomLimitPoints_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataPointViewModel node in e.NewItems)
                {
                    node.PropertyChanged += CustomLimitPoint_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (DataPointViewModel node in e.OldItems)
                {
                    node.PropertyChanged -= CustomLimitPoint_PropertyChanged;
                }
            }

            PlotModelTraces.InvalidatePlot(true);
        }

        /// <summary>
        /// Virtual so that subclasses can react to row edits. Here it only redraws the chart.
        /// </summary>
        internal virtual void CustomLimitPoint_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            PlotModelTraces.InvalidatePlot(true);
        }

        /// <summary>
        /// Each command getter builds a RelayCommand whose execute action calls the matching method
        /// and whose CanExecute predicate calls the matching Can method.
        /// </summary>
        public RelayCommand Limit1AsNewLimitCommand { get { return new RelayCommand((e) => { this.Limit1AsNewLimit(); }, p => CanLimit1AsNewLimit()); } }
        public RelayCommand Limit2AsNewLimitCommand { get { return new RelayCommand((e) => { this.Limit2AsNewLimit(); }, p => CanLimit2AsNewLimit()); } }
        public RelayCommand CustomLimitAsNewLimitCommand { get { return new RelayCommand((e) => { this.CustomLimitAsNewLimit(); }, p => CanCustomLimitAsNewLimit()); } }
        public RelayCommand CustomLimitSaveAsCommand { get { return new RelayCommand((e) => { this.CustomLimitSaveAs(); }, p => CanCustomLimitSaveAs()); } }

        public RelayCommand RefTraceAsNewLimitCommand { get { return new RelayCommand((e) => { this.RefTraceAsNewLimit(); }, p => CanRefTraceAsNewLimit()); } }
        public RelayCommand RefTraceAsNewEnvelopedLimitCommand { get { return new RelayCommand((e) => { this.RefTraceAsNewEnvelopedLimit(); }, p => CanRefTraceAsNewEnvelopedLimit()); } }
        public RelayCommand RefTraceAsCustomLimitCommand { get { return new RelayCommand((e) => { this.RefTraceAsCustomLimit(); }, p => CanRefTraceAsCustomLimit()); } }
        public RelayCommand RefTraceAsCustomLimitEnvelopedCommand { get { return new RelayCommand((e) => { this.RefTraceAsCustomLimitEnveloped(); }, p => CanRefTraceAsCustomLimitEnveloped()); } }
        public RelayCommand RefTraceAsNewTraceCommand { get { return new RelayCommand((e) => { this.RefTraceAsNewTrace(); }, p => CanRefTraceAsNewTrace()); } }

        public RelayCommand ViewTraceAsNewLimitCommand { get { return new RelayCommand((e) => { this.ViewTraceAsNewLimit(); }, p => CanViewTraceAsNewLimit()); } }
        public RelayCommand ViewTraceAsNewEnvelopedLimitCommand { get { return new RelayCommand((e) => { this.ViewTraceAsNewEnvelopedLimit(); }, p => CanViewTraceAsNewEnvelopedLimit()); } }
        public RelayCommand ViewTraceAsCustomLimitCommand { get { return new RelayCommand((e) => { this.ViewTraceAsCustomLimit(); }, p => CanViewTraceAsCustomLimit()); } }
        public RelayCommand ViewTraceAsCustomLimitEnvelopedCommand { get { return new RelayCommand((e) => { this.ViewTraceAsCustomLimitEnveloped(); }, p => CanViewTraceAsCustomLimitEnveloped()); } }
        public RelayCommand ViewTraceAsNewTraceCommand { get { return new RelayCommand((e) => { this.ViewTraceAsNewTrace(); }, p => CanViewTraceAsNewTrace()); } }

        /// <summary>
        /// Custom-limit row commands. Their CanExecute predicates are the Can* properties below,
        /// which depend on SelectedRow, CustomLimitPoints and copiedRow.
        /// </summary>
        public RelayCommand CustomLevelShiftCommand { get { return new RelayCommand(p => { this.OnCustomLevelShift(); }, p => CanCustomLevelShift); } }
        public RelayCommand CustomCopyRowCommand { get { return new RelayCommand(p => { this.OnCustomCopyRow(); }, p => CanCustomCopyRow); } }
        public RelayCommand CustomPasteRowCommand { get { return new RelayCommand(p => { this.OnCustomPasteRow(); }, p => CanCustomPasteRow); } }
        public RelayCommand CustomDeleteRowCommand { get { return new RelayCommand(p => { this.OnCustomDeleteRow(); }, p => CanCustomDeleteRow); } }
        public RelayCommand CustomInsertBeforeRowCommand { get { return new RelayCommand(p => { this.OnCustomInsertBeforeRow(); }, p => CanCustomInsertBeforeRow); } }
        public RelayCommand CustomInsertAfterRowCommand { get { return new RelayCommand(p => { this.OnCustomInsertAfterRow(); }, p => CanCustomInsertAfterRow); } }

        /// <summary>
        /// Chart commands that pass the current screen PlotModel to the shared Tab helpers for zoom
        /// reset and image or PDF export.
        /// </summary>
        public RelayCommand TracesResetZoomCommand { get { return new RelayCommand(p => { Tab.OnResetZoom(PlotModelTraces); }); } }
        public RelayCommand TracesExportPNGCommand { get { return new RelayCommand(p => { Tab.OnExportPNG(PlotModelTraces); }); } }
        public RelayCommand TracesExportPDFCommand { get { return new RelayCommand(p => { Tab.OnExportPDF(PlotModelTraces); }); } }
        public RelayCommand TracesExportSVGCommand { get { return new RelayCommand(p => { Tab.OnExportSVG(PlotModelTraces); }); } }

        public LogFileHeader LogHeader { get { return header; } }

        public override string ToolTip
        {
            get
            {
                // A validation error message takes priority over the file name, so the tooltip
                // shows why the tab is flagged.
                if (ValidationErrorMessageVisible)
                {
                    return ValidationErrorMessage!;
                }
                return header.Filename;
            }
        }

        public override bool CanExport
        {
            get { return true; }
        }

        /// <summary>
        /// The level shift command's CanExecute rechecks whether the shifted levels stay in range.
        /// </summary>
        public double LevelShift
        {
            get { return levelShift; }

            set
            {
                // No range check is made here. CanCustomLevelShift decides afterwards whether the
                // shift may be applied.
                levelShift = value;
                OnPropertyChanged("LevelShift");
                CustomLevelShiftCommand.RaiseCanExecuteChanged();
            }
        }

        public string LevelColumnHeading
        {
            get
            {
                // The heading is the resource text followed by the custom limit's level units in
                // parentheses. It is empty while there is no custom limit.
                if (CustomLimit != null)
                {
                    return $"{Resources.LimitPatternLevelColumnHeading} ({CustomLimit.Level.Units})";
                }
                return String.Empty;
            }
        }

        public string FrequencyColumnHeading
        {
            get
            {
                // Takes its units from the pattern's StartFrequency, so the column heading uses
                // the same units as the pattern's start frequency.
                if (CustomLimit != null)
                {
                    return $"{Resources.LimitPatternFrequencyColumnHeading} ({CustomLimit.StartFrequency.Units})";
                }
                return String.Empty;
            }
        }

        public bool CanCustomLevelShift
        {
            get
            {
                // The shifted levels must stay inside the MinLevel..MaxLevel range of the first
                // point's Limits, and that range is applied to every point. Checking both the
                // highest and the lowest level against both bounds covers every point in between.
                // Example: levels from -50 to -20 with a range of -100..0. A shift of +15 gives
                // -35..-5, which is allowed, but +25 gives -25..5, which is refused.
                if (customLimit != null && customLimit.DataPoints.Count > 0)
                {
                    double maxLevel = customLimit.DataPoints.Max(p => p.Level.Value);
                    double minLevel = customLimit.DataPoints.Min(p => p.Level.Value);

                    return ((customLimit.DataPoints.Count > 0) &&
                            (maxLevel + this.LevelShift <= customLimit.DataPoints[0].Limits.MaxLevel) &&
                            (maxLevel + this.LevelShift >= customLimit.DataPoints[0].Limits.MinLevel) &&
                            (minLevel + this.LevelShift <= customLimit.DataPoints[0].Limits.MaxLevel) &&
                            (minLevel + this.LevelShift >= customLimit.DataPoints[0].Limits.MinLevel));
                }
                // With no custom limit, or a custom limit with no points, there is nothing to
                // shift.
                return false;
            }
        }

        public bool CanCustomCopyRow
        {
            get
            {
                // Requires a selection that is a valid index into the row list.
                return (SelectedRow >= 0) &&
                (CustomLimitPoints != null) &&
                (SelectedRow >= 0) && (SelectedRow < CustomLimitPoints.Count);
            }
        }

        public bool CanCustomPasteRow
        {
            get
            {
                // Paste also needs a previously copied row, so OnCustomCopyRow raises this
                // command's CanExecuteChanged.
                return (SelectedRow >= 0) &&
                (CustomLimitPoints != null) &&
                (copiedRow != null) &&
                ((SelectedRow >= 0) && (SelectedRow < CustomLimitPoints.Count));
            }
        }

        public bool CanCustomDeleteRow
        {
            get
            {
                return (SelectedRow >= 0) &&
                (CustomLimitPoints != null) &&
                ((SelectedRow >= 0) && (SelectedRow < CustomLimitPoints.Count));
            }
        }

        public bool CanCustomInsertBeforeRow
        {
            get
            {
                // Inserting before a row needs a previous row to average with, so row 0 is
                // excluded, as is a list with only one row.
                return (SelectedRow >= 0) &&
                (CustomLimitPoints != null) &&
                ((SelectedRow > 0) && (CustomLimitPoints.Count > 1));
            }
        }

        public bool CanCustomInsertAfterRow
        {
            get
            {
                // Inserting after a row needs a following row, so the last index is excluded.
                // Example: with 5 rows, row 4 is refused and rows 0 to 3 are allowed.
                return (SelectedRow >= 0) &&
                (CustomLimitPoints != null) &&
                ((SelectedRow < (CustomLimitPoints.Count - 1)) && (CustomLimitPoints.Count > 1));
            }
        }

        public override int SelectedRow
        {
            get { return selectedRow; }
            // Every row command depends on the selection, so each one is told to requery its
            // CanExecute before the property change is raised.
            set
            {
                selectedRow = value;
                CustomInsertBeforeRowCommand.RaiseCanExecuteChanged();
                CustomInsertAfterRowCommand.RaiseCanExecuteChanged();
                CustomCopyRowCommand.RaiseCanExecuteChanged();
                CustomPasteRowCommand.RaiseCanExecuteChanged();
                CustomDeleteRowCommand.RaiseCanExecuteChanged();
                OnPropertyChanged("SelectedRow");
            }
        }

        public bool ShowCustomLimit
        {
            get { return showCustomLimit; }
            set
            {
                showCustomLimit = value;
                // The series is null until the first chart build. After that only its IsVisible
                // flag changes, and the series stays in the chart.
                if (customLimitSeries != null)
                {
                    customLimitSeries.IsVisible = value;
                }
                PlotModelTraces?.InvalidatePlot(true);
                OnPropertyChanged("ShowCustomLimit");
            }
        }

        public bool CanShowCustomLimit
        {
            get { return canShowCustomLimit; }
            set
            {
                canShowCustomLimit = value;
                OnPropertyChanged("CanShowCustomLimit");
            }
        }

        public LimitPattern? CustomLimit
        {
            get { return customLimit; }
            set
            {
                // Unhook the old pattern first, so that edits to a replaced pattern no longer
                // redraw this chart.
                if (customLimit != null)
                {
                    customLimit.DataPoints.CollectionChanged -= Points_CollectionChanged;
                }

                customLimit = value;

                if (customLimit != null)
                {
                    customLimit.DataPoints.CollectionChanged += Points_CollectionChanged;
                }

                // CustomLimitPoints, both column headings and the level-shift check all depend on
                // which pattern is current, so each is refreshed here.
                OnPropertyChanged("CustomLimit");
                OnPropertyChanged("CustomLimitPoints");
                OnPropertyChanged("LevelColumnHeading");
                OnPropertyChanged("FrequencyColumnHeading");
                this.CustomLevelShiftCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<DataPointViewModel>? CustomLimitPoints
        {
            get
            {
                // Returns null while there is no custom limit, even if an older row list is still
                // stored, so bound grids show nothing.
                if (CustomLimit != null)
                {
                    return customLimitPoints;
                }
                return null;
            }
            set
            {
                // Moves the row-change handler from the previous list to the new one, so that only
                // the current list drives redraws.
                if (customLimitPoints != null)
                {
                    customLimitPoints.CollectionChanged -= CustomLimitPoints_CollectionChanged;
                }
                customLimitPoints = value!;
                customLimitPoints.CollectionChanged += CustomLimitPoints_CollectionChanged;
                OnPropertyChanged("CustomLimitPoints");
            }
        }

        public static string TracesColumnHeading
        {
            // The chart title and Y-axis title always state dBm. The custom-limit conversions
            // below build their limits in dBm to match.
            get { return $"{Resources.LogPeakTracesHeading} ({LevelUnits.dBm})"; }
        }

        public override string DefaultFileFolder
        {
            get
            {
                // Logs are saved and loaded under the LOGS folder that GetFolderPath resolves for
                // the main view-model.
                return this.BuildDefaultFileFolder;
            }
        }

        public string BuildDefaultFileFolder
        {
            get
            {
                return GetFolderPath(mainVM, FolderName);
            }
        }

        public static string FolderName
        {
            get { return "LOGS"; }
        }

        /// <summary>
        /// ShowReferenceTrace, ShowViewTrace, ShowLimit1 and ShowLimit2 all work the same way:
        /// store the flag, toggle the matching series if it exists, and redraw. The stored flag
        /// also sets the starting visibility on the next chart build.
        /// </summary>
        public bool ShowReferenceTrace
        {
            get { return showReferenceTrace; }
            set
            {
                showReferenceTrace = value;
                if (refSeries != null)
                {
                    refSeries.IsVisible = value;
                }
                PlotModelTraces?.InvalidatePlot(true);
                OnPropertyChanged("ShowReferenceTrace");
            }
        }

        public bool ShowViewTrace
        {
            get { return showViewTrace; }
            set
            {
                showViewTrace = value;
                if (viewSeries != null)
                {
                    viewSeries.IsVisible = value;
                }
                PlotModelTraces?.InvalidatePlot(true);
                OnPropertyChanged("ShowViewTrace");
            }
        }

        public bool ShowLimit1
        {
            get { return showLimit1; }
            set
            {
                showLimit1 = value;
                if (limit1Series != null)
                {
                    limit1Series.IsVisible = value;
                }
                PlotModelTraces?.InvalidatePlot(true);
                OnPropertyChanged("ShowLimit1");
            }
        }

        public bool ShowLimit2
        {
            get { return showLimit2; }
            set
            {
                showLimit2 = value;
                if (limit2Series != null)
                {
                    limit2Series.IsVisible = value;
                }
                PlotModelTraces?.InvalidatePlot(true);
                OnPropertyChanged("ShowLimit2");
            }
        }

        public string Limit1Name
        {
            get
            {
                // The exact-type comparison means that a subclass of LimitPattern or ChannelMarker
                // falls through to the generic "Limit 1" label.
                if (header.Limit1.GetType() == typeof(LimitPattern))
                {
                    return $"{Resources.Limit} 1";
                }
                else if (header.Limit1.GetType() == typeof(ChannelMarker))
                {
                    return $"{Resources.ChannelMarkers} 1";
                }
                return $"{Resources.Limit} 1";
            }
        }

        public string Limit2Name
        {
            get
            {
                if (header.Limit2.GetType() == typeof(LimitPattern))
                {
                    return $"{Resources.Limit} 2";
                }
                else if (header.Limit2.GetType() == typeof(ChannelMarker))
                {
                    return $"{Resources.ChannelMarkers} 2";
                }
                return $"{Resources.Limit} 2";
            }
        }

        public bool CanShowLimit1
        {
            get { return canShowLimit1; }
            set
            {
                canShowLimit1 = value;
                OnPropertyChanged("CanShowLimit1");
            }
        }

        public bool CanShowLimit2
        {
            get { return canShowLimit2; }
            set
            {
                canShowLimit2 = value;
                OnPropertyChanged("CanShowLimit2");
            }
        }

        /// <summary>
        /// The point count used when a trace is turned into a limit. The setter does not clamp it,
        /// so LimitFileMinPoints and LimitFileMaxPoints give the bounds.
        /// </summary>
        public int LimitFilePoints
        {
            get { return limitFilePoints; }
            set
            {
                limitFilePoints = value;
                OnPropertyChanged("LimitFilePoints");
            }
        }

        public int LimitFileMinPoints
        {
            get { return limitPatternLimits.MinPoints; }
        }

        public int LimitFileMaxPoints
        {
            get { return limitPatternLimits.MaxPoints; }
        }

        /// <summary>
        /// Setting this raises PropertyChanged so that the bound plot view switches to the new
        /// model, for example after RebuildGraph.
        /// </summary>
        public PlotModel PlotModelTraces
        {
            get
            {
                return plotModelTraces;
            }
            set
            {
                plotModelTraces = value;
                OnPropertyChanged("PlotModelTraces");
            }
        }

        /// <summary>
        /// Builds a new screen chart from the header's current state and replaces the old one. The
        /// series fields move to the new chart's series.
        /// </summary>
        public void RebuildGraph()
        {
            PlotModelTraces = BuildPlotModelTraces(header, false);
        }

        /// <summary>
        /// Builds a complete chart from the header. On screen it draws light lines on a dark
        /// background; with print set it draws dark lines on white. For a print build, the previous
        /// axis and series fields are saved on entry and restored before returning, so later Show*
        /// toggles and drags still act on the screen chart.
        /// </summary>
        internal PlotModel BuildPlotModelTraces(LogFileHeader header, bool print)
        {
            // A print copy hands the series and axis fields back to the screen chart at the end.
            var screenFields = (oxyPlotXAxis, oxyPlotYAxis, refSeries, viewSeries, limit1Series, limit2Series, customLimitSeries);
            OxyColor traceColor = oxyWhite;
            OxyColor bgColor = oxyBackGround;
            if (print)
            {
                traceColor = oxyBackGround;
                bgColor = oxyWhite;
            }

            // The single legend and the plot text use the trace colour, so they stay readable
            // against either background.
            var res = new PlotModel()
            {
                PlotAreaBorderColor = traceColor,
                Legends = { new OxyPlot.Legends.Legend { TextColor = traceColor } },
                Title = TracesColumnHeading,
                TextColor = traceColor
            };

            this.oxyPlotXAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = Resources.GraphTracesFrequencyTitle,
                TextColor = traceColor,
                TicklineColor = traceColor
            };
            this.oxyPlotYAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = LogFileBaseViewModel.TracesColumnHeading,
                TextColor = traceColor,
                TicklineColor = traceColor
            };

            oxyPlotXAxis.TitleColor = traceColor;
            oxyPlotYAxis.TitleColor = traceColor;

            res.Axes.Add(oxyPlotYAxis);
            res.Axes.Add(oxyPlotXAxis);
            res.Background = bgColor;

            // A trace that is not enabled in the header gets no series at all. The visibility
            // toggle then has no series to act on and only stores its flag.
            if (header.ReferenceTrace.Enabled)
            {
                refSeries = new LineSeries
                {
                    Title = Resources.GraphReferenceTraceSeriesTitle,
                    Color = oxyMagenta,
                    CanTrackerInterpolatePoints = false,
                    LineStyle = LineStyle.Solid,
                    Background = bgColor,
                    MarkerStroke = oxyMagenta,
                    MarkerType = MarkerType.None,
                    IsVisible = this.ShowReferenceTrace,
                    TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}",
                    ItemsSource = header.ReferenceTrace.Points,
                    Mapping = item =>
                    {
                        var model = (TracePoint)item;
                        return new OxyPlot.DataPoint(model.Frequency, model.Value);
                    }
                };
                res.Series.Add(refSeries);
            }

            if (header.ViewTrace.Enabled)
            {
                viewSeries = new LineSeries
                {
                    Title = Resources.GraphViewTraceSeriesTitle,
                    Color = traceColor,
                    CanTrackerInterpolatePoints = false,
                    LineStyle = LineStyle.Solid,
                    Background = bgColor,
                    MarkerStroke = traceColor,
                    MarkerType = MarkerType.None,
                    IsVisible = this.ShowViewTrace,
                    TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}",
                    ItemsSource = header.ViewTrace.Points,
                    Mapping = item =>
                    {
                        var model = (TracePoint)item;
                        return new OxyPlot.DataPoint(model.Frequency, model.Value);
                    }
                };
                res.Series.Add(viewSeries);
            }

            // Limit series are added only when the constructor allowed them. A limit whose type is
            // neither LimitPattern nor ChannelMarker still gets an empty series.
            if (CanShowLimit1)
            {
                limit1Series = new LineSeries
                {
                    Title = Resources.GraphLimit1SeriesTitle,
                    Color = oxyRed,
                    CanTrackerInterpolatePoints = true,
                    LineStyle = LineStyle.Dash,
                    Background = bgColor,
                    MarkerStroke = oxyRed,
                    MarkerType = MarkerType.None,
                    IsVisible = this.ShowLimit1,
                    TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}",
                };

                // A limit pattern supplies model DataPoints, which are mapped from their frequency
                // and level values.
                if (header.Limit1.GetType() == typeof(LimitPattern))
                {
                    var p = (LimitPattern)header.Limit1;
                    limit1Series.ItemsSource = p.DataPoints;
                    limit1Series.Mapping = item =>
                    {
                        var model = (DataPoint)item;
                        return new OxyPlot.DataPoint(model.Frequency.Value, model.Level.Value);
                    };
                }
                else if (header.Limit1.GetType() == typeof(ChannelMarker))
                {
                    // Channel markers already hold OxyPlot points, which are copied as they are.
                    var c = (ChannelMarker)header.Limit1;
                    limit1Series.ItemsSource = c.MarkerPoints;
                    limit1Series.Mapping = item =>
                    {
                        var model = (OxyPlot.DataPoint)item;
                        return new OxyPlot.DataPoint(model.X, model.Y);
                    };
                }
                res.Series.Add(limit1Series);
            }

            if (CanShowLimit2)
            {
                limit2Series = new LineSeries
                {
                    Title = Resources.GraphLimit2SeriesTitle,
                    Color = oxyBlue,
                    CanTrackerInterpolatePoints = true,
                    LineStyle = LineStyle.Dash,
                    Background = bgColor,
                    MarkerStroke = oxyBlue,
                    MarkerType = MarkerType.None,
                    IsVisible = this.ShowLimit2,
                    TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}",
                };

                if (header.Limit2.GetType() == typeof(LimitPattern))
                {
                    var p = (LimitPattern)header.Limit2;
                    limit2Series.ItemsSource = p.DataPoints;
                    limit2Series.Mapping = item =>
                    {
                        var model = (DataPoint)item;
                        return new OxyPlot.DataPoint(model.Frequency.Value, model.Level.Value);
                    };
                }
                else if (header.Limit2.GetType() == typeof(ChannelMarker))
                {
                    var c = (ChannelMarker)header.Limit2;
                    limit2Series.ItemsSource = c.MarkerPoints;
                    limit2Series.Mapping = item =>
                    {
                        var model = (OxyPlot.DataPoint)item;
                        return new OxyPlot.DataPoint(model.X, model.Y);
                    };
                }
                res.Series.Add(limit2Series);
            }

            // The custom-limit series is always added, even before any custom limit exists.
            // BuildCustomLimitPointsVMs can then attach rows to it later without rebuilding the
            // chart.
            customLimitSeries = new LineSeries
            {
                Title = Resources.GraphCustomLimitSeriesTitle,
                Color = oxyYellow,
                CanTrackerInterpolatePoints = true,
                LineStyle = LineStyle.Dash,
                Background = bgColor,
                MarkerStroke = oxyYellow,
                MarkerType = MarkerType.Square,
                IsVisible = this.ShowCustomLimit,
                TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}\r\n(Ctrl + Drag to move)"
            };

            // A drag starts only on the custom series. Move and release are also handled on the
            // whole model, so the drag keeps following the mouse when the pointer leaves the line.
            customLimitSeries.MouseDown += OxyPlotSeries_MouseDown;
            customLimitSeries.MouseMove += OxyPlot_MouseMove;
            customLimitSeries.MouseUp += OxyPlot_MouseUp;

            // On a rebuild after a custom limit was created, its existing rows are attached
            // straight away.
            if (CanShowCustomLimit)
            {
                customLimitSeries.ItemsSource = CustomLimitPoints;
                customLimitSeries.Mapping = item =>
                {
                    var model = (DataPointViewModel)item;
                    return new OxyPlot.DataPoint(model.FrequencyValue, model.LevelValue);
                };
            }

            res.Series.Add(customLimitSeries);

            res.MouseMove += OxyPlot_MouseMove;
            res.MouseUp += OxyPlot_MouseUp;

            if (print)
            {
                (oxyPlotXAxis, oxyPlotYAxis, refSeries, viewSeries, limit1Series, limit2Series, customLimitSeries) = screenFields;
            }
            return res;
        }

        private void OxyPlotSeries_MouseDown(object? sender, OxyMouseDownEventArgs e)
        {
            if (CustomLimitPoints != null)
            {
                // Passes the rows so that DragStart can find which point was hit.
                DragStart(e, CustomLimitPoints);
            }
        }

        private void OxyPlot_MouseMove(object? sender, OxyMouseEventArgs e)
        {
            if (CustomLimit != null)
            {
                // Moves the dragged point, passing the pattern's Limits along with the chart.
                DragMove(PlotModelTraces, CustomLimit.Limits, e);
            }
        }

        private void OxyPlot_MouseUp(object? sender, OxyMouseEventArgs e)
        {
            if (CustomLimit != null)
            {
                // Passes both the model pattern and the row list so the drop updates both, then
                // refreshes the bound grid.
                DragEnd(PlotModelTraces, CustomLimit, CustomLimitPoints);
                OnPropertyChanged("CustomLimitPoints");
            }
        }

        internal void AddTracesToDocument(FlowDocument fd, LogFileHeader header, string headerText)
        {
            // A traces plot is added to the printout only when at least one trace is visible. It
            // is drawn from a separate print-coloured chart, so the screen chart is not restyled.
            if (this.ShowReferenceTrace ||
                this.ShowViewTrace)
            {
                AddPlotToDocument(fd, headerText, BuildPlotModelTraces(header, true), "", "");
            }
        }
        
        public bool CanLimit1AsNewLimit()
        {
            // Only a limit-pattern limit can be saved as a limit file, so channel markers disable
            // this command.
            return ((CanShowLimit1) &&
                    (header.Limit1.GetType() == typeof(LimitPattern)));
        }
        
        public void Limit1AsNewLimit()
        {
            if (CanLimit1AsNewLimit())
            {
                BuildLimitFile((LimitPattern)header.Limit1);
            }
        }
        
        public bool CanLimit2AsNewLimit()
        {
            return ((CanShowLimit2) &&
                    (header.Limit2.GetType() == typeof(LimitPattern)));
        }
        
        public void Limit2AsNewLimit()
        {
            if (CanLimit2AsNewLimit())
            {
                BuildLimitFile((LimitPattern)header.Limit2);
            }
        }

        public bool CanCustomLimitAsNewLimit()
        {
            return (this.CanShowCustomLimit);
        }

        public void CustomLimitAsNewLimit()
        {
            // Writes the custom pattern to a new limit file, then refreshes the headings and rows
            // because they depend on that pattern.
            BuildLimitFile(CustomLimit);

            OnPropertyChanged("LevelColumnHeading");
            OnPropertyChanged("FrequencyColumnHeading");
            OnPropertyChanged("CustomLimitPoints");
        }

        public bool CanCustomLimitSaveAs()
        {
            return (this.CanShowCustomLimit);
        }

        public void CustomLimitSaveAs()
        {
            CustomLimitSaveAs(CustomLimit);
        }

        /// <summary>
        /// Runs when the mouse is released. Dragging can move a point past its neighbours in
        /// frequency, so both lists are sorted again and the grid and chart are refreshed.
        /// </summary>
        public void DragStop()
        {
            if (CustomLimit != null)
            {
                CustomLimit.SortPoints();
                Tab.SortDataPoints(CustomLimitPoints);
                OnPropertyChanged("CustomLimitPoints");
                PlotModelTraces.InvalidatePlot(true);
            }
        }

        public void OnCustomCopyRow()
        {
            if (CanCustomCopyRow)
            {
                // Stores a clone rather than the row itself, so later edits to that row do not
                // change what gets pasted.
                copiedRow = CustomLimitPoints![SelectedRow].Clone();
                this.CustomPasteRowCommand.RaiseCanExecuteChanged();
            }
        }

        public void OnCustomPasteRow()
        {
            if (CanCustomPasteRow)
            {
                if (copiedRow != null)
                {
                    // Only frequency and level are copied onto the selected row. The new frequency
                    // may belong at a different position, so both lists are sorted again
                    // afterwards.
                    CustomLimitPoints![SelectedRow].Frequency = copiedRow.Frequency;
                    CustomLimitPoints![SelectedRow].Level = copiedRow.Level;
                    CustomLimit?.SortPoints();
                    Tab.SortDataPoints(CustomLimitPoints);
                    OnPropertyChanged("CustomLimitPoints");
                    PlotModelTraces.InvalidatePlot(true);
                }
            }
        }

        public void OnCustomDeleteRow()
        {
            if (CanCustomDeleteRow)
            {
                // The same index is removed from the row list and from the model list, which keeps
                // them paired.
                int s = SelectedRow;

                CustomLimitPoints!.RemoveAt(s);
                CustomLimit?.DataPoints.RemoveAt(s);

                // Keeps a valid selection. Example: with 3 rows and row 2 selected, 2 rows remain,
                // so the selection moves to 1. Deleting the only row sets -1, which disables every
                // row command.
                if (s >= CustomLimitPoints.Count)
                {
                    SelectedRow = CustomLimitPoints.Count - 1;
                }
                else
                {
                    SelectedRow = s;
                }
            }
        }

        public void OnCustomInsertBeforeRow()
        {
            if (CanCustomInsertBeforeRow)
            {
                // The new point goes halfway between the selected row and the row before it.
                // Example: the previous row at frequency 100 and level -30 and the selected row at
                // 200 and -20 give a new point at 150 and -25.
                DataPointViewModel p = CustomLimitPoints![SelectedRow];
                DataPointViewModel clone = p.Clone();
                DataPointViewModel prev = CustomLimitPoints![SelectedRow - 1];

                // The clone is marked as not frequency-fixed, whatever the copied row was.
                clone.FrequencyIsFixed = false;
                clone.FrequencyValue = (prev.FrequencyValue + p.FrequencyValue) / 2;
                clone.LevelValue = (prev.LevelValue + p.LevelValue) / 2;

                // Inserted at the same index in both lists. This fires both collection-change
                // handlers, which hook the new items, and both lists are sorted afterwards so that
                // their order still matches.
                CustomLimitPoints!.Insert(SelectedRow, clone);
                customLimit?.DataPoints.Insert(SelectedRow, clone.Point);
                customLimit?.SortPoints();
                Tab.SortDataPoints(CustomLimitPoints);
                OnPropertyChanged("CustomLimitPoints");
                PlotModelTraces.InvalidatePlot(true);
            }
        }

        public void OnCustomInsertAfterRow()
        {
            if (CanCustomInsertAfterRow)
            {
                // Mirrors the insert-before case, using the following row. Example: the selected
                // row at 200 and -20 with the next row at 300 and -40 gives a new point at 250 and
                // -30.
                DataPointViewModel p = CustomLimitPoints![SelectedRow];
                DataPointViewModel clone = p.Clone();
                DataPointViewModel next = CustomLimitPoints![SelectedRow + 1];

                clone.FrequencyIsFixed = false;
                clone.FrequencyValue = (next.FrequencyValue + p.FrequencyValue) / 2;
                clone.LevelValue = (next.LevelValue + p.LevelValue) / 2;

                CustomLimitPoints!.Insert(SelectedRow + 1, clone);
                customLimit?.DataPoints.Insert(SelectedRow + 1, clone.Point);
                customLimit?.SortPoints();
                Tab.SortDataPoints(CustomLimitPoints);
                OnPropertyChanged("CustomLimitPoints");
                PlotModelTraces.InvalidatePlot(true);
            }
        }

        public void OnCustomLevelShift()
        {
            if (CanCustomLevelShift)
            {
                // The range check is repeated here, so calling this directly cannot push the
                // levels out of range. The shift is applied to the model pattern.
                CustomLimit!.LevelShift(levelShift);
                PlotModelTraces.InvalidatePlot(true);
            }
        }

        public bool CanRefTraceAsNewLimit()
        {
            return ReferenceTraceLoaded;
        }

        public bool CanRefTraceAsNewTrace()
        {
            return ReferenceTraceLoaded;
        }

        public bool CanRefTraceAsNewEnvelopedLimit()
        {
            return ReferenceTraceLoaded;
        }

        public bool CanRefTraceAsCustomLimit()
        {
            return ReferenceTraceLoaded;
        }

        public bool CanRefTraceAsCustomLimitEnveloped()
        {
            return ReferenceTraceLoaded;
        }

        public void RefTraceAsNewLimit()
        {
            // A new limit tab uses the header's display unit. The custom-limit variants below use
            // dBm to match the chart axis.
            AddAsTab(BuildLimitFromTrace(header.ReferenceTrace, false, header.DisplayUnit, header, LimitFilePoints));
        }

        public void RefTraceAsNewTrace()
        {
            // Combines a trace-file header with the trace's points as CSV text and parses the
            // result as a new Trace, which then opens in its own tab.
            Trace trace = Trace.LoadFromString(header.BuildTraceFileHeader() + header.ReferenceTrace.BuildPointsCSV(), "Reference", "", "", true);
            AddAsTab(trace);
        }

        public void RefTraceAsNewEnvelopedLimit()
        {
            AddAsTab(BuildLimitFromTrace(header.ReferenceTrace, true, header.DisplayUnit, header, LimitFilePoints));
        }

        /// <summary>
        /// The order of these steps matters. Enabling CanShowCustomLimit allows the save commands.
        /// Assigning CustomLimit hooks the pattern. The rows are then built from it, and that step
        /// needs CustomLimit to be set. Showing the series last makes it visible and redraws the
        /// chart.
        /// </summary>
        public void RefTraceAsCustomLimit()
        {
            CanShowCustomLimit = true;
            CustomLimit = BuildLimitFromTrace(header.ReferenceTrace, false, LevelUnits.dBm, header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        public void RefTraceAsCustomLimitEnveloped()
        {
            CanShowCustomLimit = true;
            CustomLimit = BuildLimitFromTrace(header.ReferenceTrace, true, LevelUnits.dBm, header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        public bool CanViewTraceAsNewLimit()
        {
            return ViewTraceLoaded;
        }

        public bool CanViewTraceAsNewTrace()
        {
            return ViewTraceLoaded;
        }

        public bool CanViewTraceAsNewEnvelopedLimit()
        {
            return ViewTraceLoaded;
        }

        public bool CanViewTraceAsCustomLimit()
        {
            return ViewTraceLoaded;
        }

        public bool CanViewTraceAsCustomLimitEnveloped()
        {
            return ViewTraceLoaded;
        }

        public void ViewTraceAsNewLimit()
        {
            // ViewTraceAs* follow the same pattern as the ReferenceTraceAs* methods above, using
            // the view trace instead.
            AddAsTab(BuildLimitFromTrace(header.ViewTrace, false, header.DisplayUnit, header, LimitFilePoints));
        }

        public void ViewTraceAsNewTrace()
        {
            Trace trace = Trace.LoadFromString(header.BuildTraceFileHeader() + header.ViewTrace.BuildPointsCSV(), "View", "", "", true);
            AddAsTab(trace);
        }

        public void ViewTraceAsNewEnvelopedLimit()
        {
            AddAsTab(BuildLimitFromTrace(header.ViewTrace, true, header.DisplayUnit, header, LimitFilePoints));
        }

        public void ViewTraceAsCustomLimit()
        {
            CanShowCustomLimit = true;
            CustomLimit = BuildLimitFromTrace(header.ViewTrace, false, LevelUnits.dBm, header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        public void ViewTraceAsCustomLimitEnveloped()
        {
            CanShowCustomLimit = true;
            CustomLimit = BuildLimitFromTrace(header.ViewTrace, true, LevelUnits.dBm, header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        /// <summary>
        /// Replaces the row list with one wrapper for each model point, in the same order. Rows are
        /// added after the list is assigned, so the setter's handler hooks each one. The rows are
        /// then attached to the current screen series.
        /// </summary>
        internal void BuildCustomLimitPointsVMs()
        {
            CustomLimitPoints = new ObservableCollection<DataPointViewModel>();
            foreach (DataPoint p in CustomLimit!.DataPoints)
            {
                CustomLimitPoints.Add(new DataPointViewModel(p));
            }
            customLimitSeries.ItemsSource = CustomLimitPoints;
            customLimitSeries.Mapping = item =>
            {
                var model = (DataPointViewModel)item;
                return new OxyPlot.DataPoint(model.FrequencyValue, model.LevelValue);
            };
            OnPropertyChanged("CustomLimitPoints");
        }

        public override void MouseUp()
        {
            // Releasing the mouse anywhere on the tab ends a drag by sorting and refreshing the
            // custom limit.
            DragStop();
        }

        /// <summary>
        /// Nothing happens here, because a drag starts from the custom series' own MouseDown
        /// handler.
        /// </summary>
        public override void MouseDown()
        {

        }
    }
}
