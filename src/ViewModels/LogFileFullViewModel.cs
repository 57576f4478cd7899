/*
 * Presents a full-trace log file as a tab. It plots the log's selected traces, its max and min
 * points and a max-level trace, prints them to a flow document, and turns traces into new trace
 * tabs, new limit tabs or the tab's custom limit. The constructor subscribes to the log model's
 * PropertyChanged, builds the plot when traces exist and starts building the max-level trace on a
 * worker thread; Traces and MaxLevelTrace notifications then rebuild PlotModelTraces. The commands
 * are thin wrappers whose can-execute checks read either Traces or the max-level loaded flag.
 * Validation covers only the custom limit points, Save and SaveAs return false, and Export writes
 * through the model.
 */
using MVVMHelperCore;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using SoldaNex.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace SoldaNex.ViewModels
{
    /// <summary>
    /// PlotModelTraces, the custom limit members, header, gettingIsValid and the plot colours used
    /// here are not declared in this class.
    /// </summary>
    public class LogFileFullViewModel : LogFileBaseViewModel
    {
        /// <summary>
        /// Checked against the trace count by Traces; at the default 0, Traces is non-null as soon
        /// as one trace exists.
        /// </summary>
        private int selectedLog;
        private readonly bool canSave;
        private bool isValid;
        /// <summary>
        /// Backing value for ShowMaxLevelTrace; each new max-level series takes its IsVisible from
        /// it.
        /// </summary>
        private bool showMaxLevelTrace;

        private Models.LogFileFull logFile;
        /// <summary>
        /// The max-level series in the most recent screen plot, replaced by PlotModelAddTraces and
        /// toggled by ShowMaxLevelTrace; null until a plot is built with a max-level trace present.
        /// </summary>
        private LineSeries maxLevelTraceSeries;

        #region Constructor/Destructor
        /// <summary>
        /// The traces are added only when at least one trace exists; for an empty log
        /// PlotModelTraces keeps the plot the base constructor built.
        /// </summary>
        public LogFileFullViewModel(Models.LogFileFull logFile, MainWindowViewModel mainVM)
            : base(mainVM, logFile.Header, true, true)
        {
            // Assigning through the property subscribes LogFile_PropertyChanged, so later trace
            // and max-level changes in the model rebuild the plot.
            LogFile = logFile;
            // For a header filename of run1.csv the tab name is run1.
            Name = Path.GetFileNameWithoutExtension(logFile.Header.Filename);

            if (LogFile.Traces.Count > 0)
            {
                PlotModelTraces = BuildPlotModel(false);
            }

            // A new tab starts valid, which also makes CanSave true.
            isValid = true;

            // Without a running WPF application the max-level build is not started from the
            // constructor.
            if (Application.Current != null)
            {
                BuildMaxLevelTrace();
            }
        }

        ~LogFileFullViewModel()
        {
            maxLevelTraceSeries = null;
            logFile = null;
        }
        #endregion Constructor/Destructor

        #region EventListeners
        /// <summary>
        /// New traces rebuild the plot only when at least one trace exists, a new max-level trace
        /// always rebuilds it so its series gets added, and MaxLevelTraceLoaded is re-raised under
        /// the same name for bindings on this view model.
        /// </summary>
        private void LogFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Traces":
                    if (LogFile.Traces.Count > 0)
                    {
                        PlotModelTraces = BuildPlotModel(false);
                    }
                    break;
                case "MaxLevelTrace":
                    PlotModelTraces = BuildPlotModel(false);
                    break;
                case "MaxLevelTraceLoaded":
                    OnPropertyChanged("MaxLevelTraceLoaded");
                    break;
            }
        }

        /// <summary>
        /// Runs the base handling first, then revalidates; gettingIsValid stays true while
        /// GetIsValid runs, so a point change raised during validation does not start a nested
        /// validation.
        /// </summary>
        internal override void CustomLimitPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.CustomLimitPoint_PropertyChanged(sender, e);
            if (!gettingIsValid)
            {
                GetIsValid();
            }
        }
        #endregion EventListeners

        #region Commands
        /// <summary>
        /// Each command getter returns a new RelayCommand on every read, and its can-execute
        /// delegate calls the matching Can method each time it is queried.
        /// </summary>
        public RelayCommand ResetZoomTracesCommand
        {
            get { return new RelayCommand(delegate (object p) { OnResetZoomTraces(); }); }
        }

        public ICommand TraceAsNewLimitCommand
        {
            get
            {
                return new RelayCommand(delegate (object e) { TraceAsNewLimit(); },
                   delegate (object e) { return CanTraceAsNewLimit(); });
            }
        }

        public ICommand TraceAsNewEnvelopedLimitCommand
        {
            get
            {
                return new RelayCommand(delegate (object e) { TraceAsNewEnvelopedLimit(); },
                   delegate (object e) { return CanTraceAsNewEnvelopedLimit(); });
            }
        }

        public ICommand TraceAsCustomLimitCommand
        {
            get
            {
                return new RelayCommand(delegate (object e) { TraceAsCustomLimit(); },
                   delegate (object e) { return CanTraceAsCustomLimit(); });
            }
        }

        public ICommand TraceAsCustomLimitEnvelopedCommand
        {
            get
            {
                return new RelayCommand(delegate (object e) { TraceAsCustomLimitEnveloped(); },
                   delegate (object e) { return CanTraceAsCustomLimitEnveloped(); });
            }
        }

        public ICommand TraceAsNewTraceCommand
        {
            get
            {
                return new RelayCommand(delegate (object e) { TraceAsNewTrace(); },
                   delegate (object e) { return CanTraceAsNewTrace(); });
            }
        }

        /// <summary>
        /// The max-level commands are enabled only after the model reports its max-level trace as
        /// loaded.
        /// </summary>
        public RelayCommand MaxLevelTraceAsNewLimitCommand
        {
            get
            {
                return new RelayCommand(delegate(object e) { MaxLevelTraceAsNewLimit(); },
                   delegate(object e) { return CanMaxLevelTraceAsNewLimit(); });
            }
        }

        public RelayCommand MaxLevelTraceAsNewEnvelopedLimitCommand
        {
            get
            {
                return new RelayCommand(delegate(object e) { MaxLevelTraceAsNewEnvelopedLimit(); },
                   delegate(object e) { return CanMaxLevelTraceAsNewEnvelopedLimit(); });
            }
        }

        public RelayCommand MaxLevelTraceAsCustomLimitCommand
        {
            get
            {
                return new RelayCommand(delegate(object e) { MaxLevelTraceAsCustomLimit(); },
                   delegate(object e) { return CanMaxLevelTraceAsCustomLimit(); });
            }
        }

        public RelayCommand MaxLevelTraceAsCustomLimitEnvelopedCommand
        {
            get
            {
                return new RelayCommand(delegate(object e) { MaxLevelTraceAsCustomLimitEnveloped(); },
                   delegate(object e) { return CanMaxLevelTraceAsCustomLimitEnveloped(); });
            }
        }

        public RelayCommand MaxLevelTraceAsNewTraceCommand
        {
            get
            {
                return new RelayCommand(delegate(object e) { MaxLevelTraceAsNewTrace(); },
                   delegate(object e) { return CanMaxLevelTraceAsNewTrace(); });
            }
        }
        #endregion Commands

        #region Properties
        /// <summary>
        /// Stored on the model rather than in this view model; the setter raises Memo for bindings.
        /// </summary>
        public string Memo
        {
            get
            {
                return logFile.Memo;
            }

            set
            {
                logFile.Memo = value;
                OnPropertyChanged("Memo");
            }
        }

        public string MemoFilename
        {
            get { return LogFile.MemoFile; }
        }

        /// <summary>
        /// Same source as MaxLevelTraceLoaded; every max-level can-execute check reads it.
        /// </summary>
        public bool CanShowMaxLevelTrace
        {
            get
            {
                return logFile.MaxLevelTraceLoaded;
            }
        }

        /// <summary>
        /// Toggles the existing series instead of rebuilding the plot: it sets IsVisible on the
        /// latest screen series, when there is one, and redraws with updated data. Before any
        /// series exists only the flag is stored, and the next rebuild uses it.
        /// </summary>
        public bool ShowMaxLevelTrace
        {
            get { return showMaxLevelTrace; }
            set
            {
                showMaxLevelTrace = value;
                if (maxLevelTraceSeries != null)
                {
                    maxLevelTraceSeries.IsVisible = value;
                }
                if (PlotModelTraces != null)
                {
                    PlotModelTraces.InvalidatePlot(true);
                }   
                OnPropertyChanged("ShowMaxLevelTrace");
            }
        }

        public Models.Trace MaxLevelTrace
        {
            get
            {
                return logFile.MaxLevelTrace;
            }
        }

        public bool MaxLevelTraceLoaded
        {
            get
            {
                return logFile.MaxLevelTraceLoaded;
            }
        }

        public override bool CanPrint
        {
            get
            {
                return true;
            }
        }
        public override string Header
        {
            get
            {
                return Name;
            }
        }

        public Models.LogFileFull LogFile
        {
            get
            {
                return logFile;
            }
            set
            {
                logFile = value;
                if (logFile != null)
                {
                    logFile.PropertyChanged += LogFile_PropertyChanged;
                }
                OnPropertyChanged("LogFile");
            }
        }

        /// <summary>
        /// Null when SelectedLog is not below the trace count: with 3 traces, SelectedLog 2 returns
        /// the collection and 3 returns null; with no traces and SelectedLog 0 it is null. Callers
        /// go through ?. or the Can checks for that case.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Models.LogFull> Traces
        {
            get
            {
                if (logFile.Traces.Count > SelectedLog)
                {
                    return logFile.Traces;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The model's single selected trace, used by the trace custom-limit commands, apart from
        /// the TraceSelected flag that each log carries.
        /// </summary>
        public Models.LogFull SelectedTrace
        {
            get
            {
                return logFile.SelectedTrace;
            }
        }

        /// <summary>
        /// Needs at least one trace holding at least one point, since the units shown in
        /// parentheses after the resource heading come from the first point of the first trace.
        /// </summary>
        public string TraceColumnHeading
        {
            get
            {
                return string.Format("{0} ({1})", Properties.Resources.LogFullTraceColumnHeading, logFile.Traces[0].Points[0].Level.Units);
            }
        }

        public int SelectedLog
        {
            get
            {
                return selectedLog;
            }
            set
            {
                selectedLog = value;
                OnPropertyChanged("SelectedLog");
            }
        }

        /// <summary>
        /// True whenever IsValid is true.
        /// </summary>
        public override bool CanSave
        {
            get
            {
                return canSave || IsValid;
            }
            // Assignments are ignored because the value is derived.
            set { }
        }

        public override bool IsValid
        {
            get
            {
                return isValid;
            }

            set
            {
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        public override bool CanClose
        {
            get { return true; }
        }

        public override string SaveTitle
        {
            get { return ""; }
        }

        public override string SaveAsTitle
        {
            get { return Properties.Resources.LogFullSaveAsTitle; }
        }

        /// <summary>
        /// Save dialog filter that lists only .csv files under the resource description.
        /// </summary>
        public override string SaveFileFilterPattern
        {
            get { return string.Format("{0} (*.csv)|*.csv", Properties.Resources.LogFullSaveFileName); }
        }

        public override string SaveFileDefaultName
        {
            get { return Properties.Resources.LogFullSaveDefaultFileName; }
        }

        public override bool New
        {
            get { return false; }
        }

        /// <summary>
        /// Change tracking is left entirely to the model.
        /// </summary>
        public override bool HasChanged
        {
            get { return logFile.Changed(); }
        }

        /// <summary>
        /// Both loaded flags come from the header's Enabled settings, not from any trace held by
        /// this view model.
        /// </summary>
        public override bool ReferenceTraceLoaded
        {
            get { return logFile.Header.ReferenceTrace.Enabled; }
        }

        public override bool ViewTraceLoaded
        {
            get { return logFile.Header.ViewTrace.Enabled; }
        }

        /// <summary>
        /// Builds a fresh document, including a separate print plot, on every read.
        /// </summary>
        public override FlowDocument DocumentView
        {
            get
            {
                return GetPrintDoc();
            }
        }
        #endregion Properties

        #region Functions
        /// <summary>
        /// Collects messages for the custom limit points, joins them with CRLF and trims the
        /// trailing break into ValidationErrorMessage, so messages A and B give A, a CRLF, then B.
        /// IsValid is not changed here. Any exception is swallowed, and the finally block clears
        /// the guard flag so later point changes validate again.
        /// </summary>
        public override void GetIsValid()
        {
            gettingIsValid = true;

            try
            {
                List<string> messages = new();

                string path = "";
                GetIsValid(ref messages, path);

                string errMsg = "";
                foreach (string m in messages)
                {
                    errMsg += m + "\r\n";
                }

                ValidationErrorMessage = errMsg.Trim();
            }
            catch
            {

            }
            finally
            {
                gettingIsValid = false;
            }
        }

        /// <summary>
        /// Prefixes the path with the custom limit resource name and '&gt;', then numbers points
        /// from 1, so the second point is checked under the custom limit name followed by Index(2)
        /// and '&gt;'. The &amp;= keeps checking after a failure, so every point adds its messages.
        /// The local isValid shadows the field and is only returned.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool isValid = true;

            path += Properties.Resources.CustomLimit + ">";
            int p = 1;
            foreach (DataPointViewModel point in CustomLimitPoints)
            {
                isValid &= point.GetIsValid(ref ErrorMessages, path + $"{Properties.Resources.Index}({p})" + ">");
                p++;
            }

            return isValid;
        }

        /// <summary>
        /// With an application running, the model's build runs on a new STA thread, so the
        /// constructor returns before the max-level trace exists; any MaxLevelTrace or
        /// MaxLevelTraceLoaded notification the model then raises rebuilds the plot or updates
        /// bindings through LogFile_PropertyChanged. Without an application the build runs inline.
        /// In both cases a loaded trace starts hidden through ShowMaxLevelTrace = false.
        /// </summary>
        public void BuildMaxLevelTrace()
        {
            if (Application.Current != null)
            {
                // build the max level trace in a separate thread
                System.Threading.Thread thread = new(() =>
                {
                    logFile.BuildMaxLevelTrace();
                    if (logFile.MaxLevelTraceLoaded)
                    {
                        ShowMaxLevelTrace = false;
                    }
                });

                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
            }
            else
            {
                logFile.BuildMaxLevelTrace();
                if (logFile.MaxLevelTraceLoaded)
                {
                    ShowMaxLevelTrace = false;
                }
            }
        }

        #region CanExecute
        /// <summary>
        /// All five max-level checks make the same test: enabled once the model's max-level trace
        /// is loaded.
        /// </summary>
        public bool CanMaxLevelTraceAsNewLimit()
        {
            return CanShowMaxLevelTrace;
        }

        public bool CanMaxLevelTraceAsNewTrace()
        {
            return CanShowMaxLevelTrace;
        }

        public bool CanMaxLevelTraceAsNewEnvelopedLimit()
        {
            return CanShowMaxLevelTrace;
        }
        public bool CanMaxLevelTraceAsCustomLimit()
        {
            return CanShowMaxLevelTrace;
        }
        public bool CanMaxLevelTraceAsCustomLimitEnveloped()
        {
            return CanShowMaxLevelTrace;
        }
        #endregion CanExecute

        #region Execute
        /// <summary>
        /// Opens the max-level trace as a limit tab in the header's display unit; false builds it
        /// without an envelope, where MaxLevelTraceAsNewEnvelopedLimit passes true.
        /// </summary>
        public void MaxLevelTraceAsNewLimit()
        {
            AddAsTab(Tab.BuildLimitFromTrace(logFile.MaxLevelTrace, false, header.DisplayUnit, header,  LimitFilePoints));
        }
        /// <summary>
        /// Goes through text: the trace file header and the point CSV are joined and parsed by
        /// Trace.LoadFromString into a new trace titled Max Level, which then opens as a tab.
        /// </summary>
        public void MaxLevelTraceAsNewTrace()
        {
            Models.Trace trace = Models.Trace.LoadFromString(header.BuildTraceFileHeader() + logFile.MaxLevelTrace.BuildPointsCSV(), "Max Level", "", "", true);
            AddAsTab(trace);
        }
        public void MaxLevelTraceAsNewEnvelopedLimit()
        {
            AddAsTab(Tab.BuildLimitFromTrace(logFile.MaxLevelTrace, true, header.DisplayUnit, header, LimitFilePoints));
        }
        /// <summary>
        /// Builds the custom limit in dBm, unlike the new-limit commands, which use the header's
        /// display unit. The point view models are rebuilt after CustomLimit is replaced, and the
        /// limit is shown last.
        /// </summary>
        public void MaxLevelTraceAsCustomLimit()
        {
            CanShowCustomLimit = true;
            CustomLimit = Tab.BuildLimitFromTrace(logFile.MaxLevelTrace, false, Models.LevelUnits.dBm, header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        /// <summary>
        /// Same steps as MaxLevelTraceAsCustomLimit, with true requesting an enveloped limit.
        /// </summary>
        public void MaxLevelTraceAsCustomLimitEnveloped()
        {
            CanShowCustomLimit = true;
            CustomLimit = Tab.BuildLimitFromTrace(logFile.MaxLevelTrace, true, Models.LevelUnits.dBm, header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }
        #endregion Execute

        #region LogFile Methods
        /// <summary>
        /// Page order is the title, the model's header printout, a section with an 18 pt bold logs
        /// title, then a print version of the plot labelled with the max and min trace labels.
        /// </summary>
        public FlowDocument GetPrintDoc()
        {
            FlowDocument document = Tab.CreateDocument(Properties.Resources.LogFullPrintoutTitle);
            document.Blocks.Add(LogFile.HeaderPrintout);

            Section section = new();
            document.Blocks.Add(section);

            Paragraph para = new()
            {
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
            };
            para.Inlines.Add(new Run(Properties.Resources.LogPrintoutLogsTitle));
            section.Blocks.Add(para);

            // BuildPlotModel(true) builds a separate model with a white background and leaves the
            // screen plot and its max-level series in place.
            Tab.AddPlotToDocument(document, Properties.Resources.LogFullTracePrintoutTitle, BuildPlotModel(true), LogFile.MaxTraceLabel, LogFile.MinTraceLabel);

            return document;
        }

        /// <summary>
        /// The base builds the plot from the log header, then PlotModelAddTraces adds this log's
        /// series and annotations to it.
        /// </summary>
        public PlotModel BuildPlotModel(bool print = false)
        {
            PlotModel model = BuildPlotModelTraces(logFile.Header, print);
            return PlotModelAddTraces(model, print);
        }

        /// <summary>
        /// Colours are indexed by cnt, which counts only drawn series: with logs selected,
        /// unselected, selected, the two traces take colours 0 and 1 and the max-level series takes
        /// colour 2.
        /// </summary>
        private PlotModel PlotModelAddTraces(PlotModel model, bool print = false)
        {
            // Kept so that a print build can put the screen series back at the end; without that,
            // ShowMaxLevelTrace would act on the print series.
            LineSeries screenSeries = maxLevelTraceSeries;
            OxyColor back = oxyBackGround;
            int cnt = 0;

            if (print)
            {
                back = oxyWhite;
            }

            // Traces is null when SelectedLog is out of range, e.g. for a log without traces, and
            // then no trace is drawn.
            foreach (Models.LogFull log in Traces ?? new())
            {
                if (log.TraceSelected)
                {
                    Models.GraphSeriesSettings graphSeriesSettings = Models.GraphColours.GetSeriesColour(cnt);

                    // The tracker shows the series title, then the x value with up to three
                    // decimals and the y value with up to one, using OxyPlot's {1}/{2} x-axis and
                    // {3}/{4} y-axis placeholders.
                    LineSeries series = new()
                    {
                        Title = log.LogHeader,
                        Color = graphSeriesSettings.Colour,
                        CanTrackerInterpolatePoints = false,
                        LineStyle = graphSeriesSettings.LineStyle,
                        Background = back,
                        MarkerType = MarkerType.None,
                        MarkerStroke = oxyGreen,
                        TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}"
                    };

                    series.ItemsSource = log.Points;
                    // ItemsSource together with Mapping plots the log's points as X frequency and
                    // Y level.
                    series.Mapping = item => new DataPoint(
                        ((Models.DataPoint)item).Frequency.Value,
                        ((Models.DataPoint)item).Level.Value
                    );

                    model.Series.Add(series);

                    cnt++;
                }
            }

            // The max point is marked in yellow and the min point in cyan at their frequency and
            // level; either marker is skipped when the model has none.
            if (LogFile.MaxTrace != null)
            {
                PointAnnotation dp = new()
                {
                    X = LogFile.MaxTrace.Frequency.Value,
                    Y = LogFile.MaxTrace.Level.Value,
                    Stroke = OxyColor.FromRgb(255, 255, 0),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(255, 255, 0),
                    TextColor = OxyColor.FromRgb(255, 255, 0)
                };
                model.Annotations.Add(dp);
            }

            if (LogFile.MinTrace != null)
            {
                PointAnnotation dp = new()
                {
                    X = LogFile.MinTrace.Frequency.Value,
                    Y = LogFile.MinTrace.Level.Value,
                    Stroke = OxyColor.FromRgb(0, 255, 255),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(0, 255, 255),
                    TextColor = OxyColor.FromRgb(0, 255, 255)
                };
                model.Annotations.Add(dp);
            }

            // Each screen rebuild makes a new series and replaces maxLevelTraceSeries, so
            // ShowMaxLevelTrace always acts on the series in the latest screen plot.
            if (MaxLevelTrace != null)
            {
                Models.GraphSeriesSettings graphSeriesSettings = Models.GraphColours.GetSeriesColour(cnt);

                // Visibility comes from ShowMaxLevelTrace, so a rebuild keeps the current show or
                // hide state; print builds also overwrite the field here until the restore below.
                maxLevelTraceSeries = new()
                {
                    Title = Properties.Resources.MaxLevelTrace,
                    Color = graphSeriesSettings.Colour,
                    CanTrackerInterpolatePoints = false,
                    LineStyle = graphSeriesSettings.LineStyle,
                    Background = back,
                    MarkerType = MarkerType.None,
                    MarkerStroke = oxyGreen,
                    IsVisible = ShowMaxLevelTrace,
                    TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}\r\n{Annotation}"
                };

                maxLevelTraceSeries.ItemsSource = MaxLevelTrace.Points;
                // Unlike the log series, these points are read by property name through DataFieldX
                // and DataFieldY, so each max-level point must expose Frequency and Value
                // properties.
                maxLevelTraceSeries.DataFieldX = "Frequency";
                maxLevelTraceSeries.DataFieldY = "Value";

                model.Series.Add(maxLevelTraceSeries);

                cnt++;
            }

            // Puts the screen series back after a print build.
            if (print)
            {
                maxLevelTraceSeries = screenSeries;
            }
            return model;
        }
        #endregion LogFile Methods

        #region BaseMethods
        /// <summary>
        /// Assumes PlotModelTraces exists; resets zoom and pan on all axes, then redraws.
        /// </summary>
        private void OnResetZoomTraces()
        {
            PlotModelTraces.ResetAllAxes();
            PlotModelTraces.InvalidatePlot(true);
        }

        /// <summary>
        /// Save and SaveAs both report false for this view.
        /// </summary>
        public override bool Save()
        {
            return false;
        }

        public override bool SaveAs(string filename)
        {
            return false;
        }

        /// <summary>
        /// The model does the writing; any exception becomes a warning dialog and a false result
        /// instead of propagating.
        /// </summary>
        public override bool Export(string filename)
        {
            try
            {
                logFile.Export(filename);
                return true;
            }
            catch (Exception)
            {
                _ = new MessageBoxViewModel("", "")
                {
                    Caption = Properties.Resources.ErrorExport,
                    Message = Properties.Resources.LogFileSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK,
                }.Show(Dialogs);
                return false;
            }
        }

        /// <summary>
        /// Traces?.Count is null when Traces is null, and null &gt; 0 is false, so all five checks
        /// fail for a log without traces or with SelectedLog out of range.
        /// </summary>
        public bool CanTraceAsNewLimit()
        {
            return (Traces?.Count > 0);
        }

        public bool CanTraceAsNewTrace()
        {
            return (Traces?.Count > 0);
        }

        public bool CanTraceAsNewEnvelopedLimit()
        {
            return (Traces?.Count > 0);
        }

        public bool CanTraceAsCustomLimit()
        {
            return (Traces?.Count > 0);
        }
   
        public bool CanTraceAsCustomLimitEnveloped()
        {
            return (Traces?.Count > 0);
        }

        /// <summary>
        /// Opens one limit tab per log whose TraceSelected flag is set, so two selected logs give
        /// two tabs; each log becomes a trace using the file header. The check is repeated here
        /// because Traces may be null.
        /// </summary>
        public void TraceAsNewLimit()
        {
            if (CanTraceAsNewLimit())
            {
                foreach (Models.LogFull log in Traces)
                {
                    if (log.TraceSelected)
                    {
                        AddAsTab(Tab.BuildLimitFromTrace(log.GetTrace(LogFile.Header), false, logFile.Header.DisplayUnit, LogFile.Header, LimitFilePoints));
                    }
                }
            }
        }

        /// <summary>
        /// Opens each selected log as its own trace tab.
        /// </summary>
        public void TraceAsNewTrace()
        {
            if (CanTraceAsNewTrace())
            {
                foreach (Models.LogFull log in Traces)
                {
                    if (log.TraceSelected)
                    {
                        AddAsTab(log.GetTrace(LogFile.Header));
                    }
                }
            }
        }

        /// <summary>
        /// Enveloped counterpart of TraceAsNewLimit, giving one tab per selected log.
        /// </summary>
        public void TraceAsNewEnvelopedLimit()
        {
            if (CanTraceAsNewEnvelopedLimit())
            {
                foreach (Models.LogFull log in Traces)
                {
                    if (log.TraceSelected)
                    {
                        AddAsTab(Tab.BuildLimitFromTrace(log.GetTrace(LogFile.Header), true, logFile.Header.DisplayUnit, LogFile.Header, LimitFilePoints));
                    }
                }
            }
        }

        /// <summary>
        /// Uses the model's single SelectedTrace rather than the TraceSelected flags, so it yields
        /// one custom limit in the header's display unit; SelectedTrace must be non-null, since the
        /// can-execute check only tests that traces exist.
        /// </summary>
        public void TraceAsCustomLimit()
        {
            {
                CanShowCustomLimit = true;
                CustomLimit = Tab.BuildLimitFromTrace(SelectedTrace.GetTrace(LogFile.Header), false, logFile.Header.DisplayUnit, LogFile.Header, LimitFilePoints);
                BuildCustomLimitPointsVMs();
                ShowCustomLimit = true;
            }
        }

        /// <summary>
        /// Enveloped counterpart of TraceAsCustomLimit, with the same SelectedTrace precondition.
        /// </summary>
        public void TraceAsCustomLimitEnveloped()
        {
            CanShowCustomLimit = true;
            CustomLimit = Tab.BuildLimitFromTrace(SelectedTrace.GetTrace(LogFile.Header), true, logFile.Header.DisplayUnit, LogFile.Header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }
        #endregion BaseMethods
        #endregion Functions
    }
}
