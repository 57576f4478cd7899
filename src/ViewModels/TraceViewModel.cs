using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using SoldaNex.Models;
using SoldaNex.Properties;
using SoldaNex.Views;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;
using System.Xml.Schema;
using System.IO.Ports;
using System.Text.Json.Serialization;

namespace SoldaNex.ViewModels
{
    /// <summary>
    /// Amplitude trace tab
    /// </summary>
    public class TraceViewModel : Tab
    {
        private readonly Trace trace;
        private bool showTrace = true;
        private bool isValid;
        private OxyPlot.PlotModel plotModel = null;
        private int selectedRow = -1;
        private double levelShift = 0;
        private DataPointViewModel copiedRow = null;
        private ObservableCollection<DataPointViewModel> customLimitPoints = null;
        private LimitPattern customLimit = null;
        private int limitFilePoints;
        private bool canShowCustomLimit = false;
        private bool showCustomLimit = false;
        private OxyPlot.Series.LineSeries customLimitSeries = null;
        private OxyPlot.Series.LineSeries traceSeries = null;

        /// <summary>
        /// Constructor for trace from file, or queried trace
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="fileString">Contents of file</param>
        /// <param name="mainVM">MainWindowViewModel</param>
        /// <param name="memo">Memo text</param>
        /// <param name="memoFile">Memo file</param>
        /// <param name="isNew">Is it a new tab</param>
        public TraceViewModel(string filename, string fileString, MainWindowViewModel mainVM,
            string memo, string memoFile, bool isNew)
            : base(mainVM)
        {
            // The trace is parsed from the file contents, then the filename is set again so the
            // tab always reports the path it was opened from.
            trace = Trace.LoadFromString(fileString, filename, memo, memoFile, isNew);
            trace.Filename = filename;
            Name = Path.GetFileNameWithoutExtension(filename);
            PlotModel = BuildPlotModel();
            isValid = true;
            LimitFilePoints = 20;

            // ensure Trace isn't registered as changed
            Trace.HasChanged = false;
        }


        /// <summary>
        /// Constructor for trace from existing Trace
        /// </summary>
        /// <param name="trace">Trace</param>
        /// <param name="mainVM">Mainwindow VM</param>
        public TraceViewModel(Trace trace, MainWindowViewModel mainVM)
            : base(mainVM)
        {
            this.trace = trace;
            Name = Path.GetFileNameWithoutExtension(this.trace.Filename);
            PlotModel = BuildPlotModel();
            isValid = true;
            LimitFilePoints = 20;
        }


        /// <summary>
        /// Constructor, to be consistent with other *Models
        /// </summary>
        /// <param name="text">Trace text</param>
        /// <param name="on">Is it on?</param>
        /// <param name="enabled">Is it enabled?</param>
        /// <param name="filename">File containing trace</param>
        /// <param name="mainVM">MainWindowViewModel</param>
        /// <param name="memo">Memo text</param>
        /// <param name="memoFile">Memo file</param>
        /// <param name="isNew">Is it a new tab?</param>
        public TraceViewModel(string text, bool on, bool enabled, string filename, MainWindowViewModel mainVM,
            string memo, string memoFile, bool isNew)
            : base(mainVM)
        {
            trace = new(memo, memoFile, isNew)
            {
                Text = text,
                On = on,
                Enabled = enabled,
                Filename = filename,
            };
            PlotModel = BuildPlotModel();
            isValid = true;
            LimitFilePoints = 20;
        }

        /// <summary>
        /// Destructor to neutralise circular references etc
        /// </summary>
        ~TraceViewModel()
        {
            plotModel = null;
            copiedRow = null;
            customLimitPoints = null;
            customLimit = null;
            customLimitSeries = null;
            traceSeries = null;
        }

        /// <summary>
        /// convert file into TraceViewModel
        /// </summary>
        /// <param name="mainVM">MainWindowViewModel</param>
        public static void TraceViewModelFromFile(MainWindowViewModel mainVM)
        {
            string folderPath = GetFolderPath(mainVM, FolderName);
            var dlg = new OpenFileDialogViewModel
            {
                Title = Resources.TraceOpenFileHeading,
                Filter = BuildSaveFileFilterPattern,
                Multiselect = false,
                InitialDirectory = folderPath,
            };
            if (dlg.Show(mainVM.Dialogs))
            {
                // A null result from a failed open is passed on to AddTab as it is.
                TraceViewModel trace = TraceViewModelFromFile(dlg.FileName, mainVM);
                mainVM.AddTab(trace);
            }
        }

        /// <summary>
        /// Build a TraceViewModel from string with filename
        /// </summary>
        /// <param name="fileName">trace to create from</param>
        /// <param name="mainVM">mainwindow VM</param>
        /// <returns>TraceViewModel</returns>
        public static TraceViewModel TraceViewModelFromFile(string fileName,
            MainWindowViewModel mainVM)
        {
            try
            {
                string csvString = File.ReadAllText(fileName);
                // The memo is looked for next to the trace under the same name with a MEM
                // extension; if it does not exist the memo stays empty and the tab still opens.
                string memoFile = string.Format("{0}\\{1}.{2}",
                    Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName),
                    "MEM");
                string memo = "";
                if (File.Exists(memoFile))
                {
                    memo = File.ReadAllText(memoFile);
                }
                return new TraceViewModel(fileName, csvString, mainVM,
                    memo, memoFile, false);
            }
            catch (Exception ex)
            {
                var dialogViewModel = new MessageBoxViewModel("", "")
                {
                    Caption = Resources.TraceFileOpen,
                    Message = Resources.ErrorOpeningFile + ": " + ex.Message,
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                };
                dialogViewModel.Show(mainVM.Dialogs);
            }
            // Reached only after a read or parse failure that has already been shown to the user,
            // so callers get null and must check for it.
            return null;
        }

        /// <summary>
        /// Register all custom limit data points change
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">action for collection</param>
        private void CustomLimitPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // reregister for change notification
            if (e.NewItems != null)
            {
                // Each added row is hooked so that editing a value redraws the plot and
                // revalidates; removed rows are unhooked so they stop driving this tab.
                foreach (DataPointViewModel newItem in e.NewItems)
                {
                    newItem.PropertyChanged += CustomLimitPoint_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (DataPointViewModel oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= CustomLimitPoint_PropertyChanged;
                }
            }
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// One of the DataPointViewModels in CustomLimitPoints has had
        /// a change of value
        /// Updated plot and maybe isvalid
        /// </summary>
        /// <param name="sender">The changed point</param>
        /// <param name="e">The name of the property that has changed</param>
        private void CustomLimitPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PlotModel.InvalidatePlot(true);
            // Skips validation while one is already running, since validating can change point
            // properties and fire this handler again.
            if (!gettingIsValid)
            {
                GetIsValid();
            }
        }

        #region commands

        /// <summary>
        /// Reset the zoom of the plot
        /// </summary>
        public RelayCommand TracesResetZoomCommand
        {
            get
            {
                return new RelayCommand(p => OnResetZoom(PlotModel));
            }
        }

        /// <summary>
        /// Export the plot to .PNG format
        /// </summary>
        public RelayCommand TracesExportPNGCommand
        {
            get
            {
                return new RelayCommand(p => OnExportPNG(PlotModel));
            }
        }

        /// <summary>
        /// Export the plot model to .PDF
        /// </summary>
        public RelayCommand TracesExportPDFCommand
        {
            get
            {
                return new RelayCommand(p => OnExportPDF(PlotModel));
            }
        }

        /// <summary>
        /// Export the plot model to .SVG
        /// </summary>
        public RelayCommand TracesExportSVGCommand
        {
            get
            {
                return new RelayCommand(p => OnExportSVG(PlotModel));
            }
        }

        /// <summary>
        /// Create a tab for a new limit from the trace data
        /// The new limit is un-enveloped
        /// </summary>
        public ICommand TraceAsNewLimitCommand => new RelayCommand(e => TraceAsNewLimit(),
            (p => CanTraceAsNewLimit()));

        /// <summary>
        /// Create a tab for a new limit from the trace data
        /// The new limit is enveloped
        /// </summary>
        public ICommand TraceAsNewEnvelopedLimitCommand => new RelayCommand(e => TraceAsNewEnvelopedLimit(),
            (p => CanTraceAsNewEnvelopedLimit()));

        /// <summary>
        /// Show the trace as a custom limit on the amplitude graph
        /// Un-enveloped
        /// </summary>
        public ICommand TraceAsCustomLimitCommand => new RelayCommand(e => TraceAsCustomLimit(),
            p => CanTraceAsCustomLimit());

        /// <summary>
        /// Show the trace as a custom limit on the amplitude graph
        /// Enveloped
        /// </summary>
        public ICommand TraceAsCustomLimitEnvelopedCommand => new RelayCommand(e => TraceAsCustomLimitEnveloped(),
            p => CanTraceAsCustomLimitEnveloped());

        /// <summary>
        /// Export custom limit on the amplitude graph as a new non-custom limit
        /// </summary>
        public ICommand CustomLimitAsNewLimitCommand => new RelayCommand(e => CustomLimitAsNewLimit(),
            p => CanCustomLimitAsNewLimit());

        /// <summary>
        /// Save custom limit to a file
        /// </summary>
        public RelayCommand CustomLimitSaveAsCommand => new RelayCommand(e => CustomLimitSaveAs(),
                p => CanCustomLimitSaveAs());

        /// <summary>
        /// Apply a level shift to the custom limit points
        /// </summary>
        public RelayCommand CustomLevelShiftCommand => new RelayCommand(p => OnCustomLevelShift(), p => CanCustomLevelShift);

        /// <summary>
        /// Copy a row in the grid of Custom Limit Points
        /// </summary>
        public RelayCommand CustomCopyRowCommand => new RelayCommand(p => OnCustomCopyRow(),
            p => CanCustomCopyRow);

        /// <summary>
        /// Paste row to row
        /// </summary>
        public RelayCommand CustomPasteRowCommand => new RelayCommand(p => OnCustomPasteRow(),
            p => CanCustomPasteRow);

        /// <summary>
        /// Delete a row in the grid of custom limit points
        /// </summary>
        public RelayCommand CustomDeleteRowCommand => new RelayCommand(p => OnCustomDeleteRow(),
            p => CanCustomDeleteRow);

        /// <summary>
        /// Insert a row before the selected row
        /// </summary>
        public RelayCommand CustomInsertBeforeRowCommand => new RelayCommand(p => OnCustomInsertBeforeRow(),
            p => CanCustomInsertBeforeRow);

        /// <summary>
        /// Insert a row after the selected row
        /// </summary>
        public RelayCommand CustomInsertAfterRowCommand => new RelayCommand(p => OnCustomInsertAfterRow(),
            p => CanCustomInsertAfterRow);
        #endregion

        #region properties

        /// <summary>
        /// Export enabled
        /// </summary>
        public override bool CanExport { get => true; }

        /// <summary>
        /// The memo associated with the trace
        /// </summary>
        public string Memo
        {
            get => trace.Memo;
            set
            {
                trace.Memo = value;
                OnPropertyChanged(nameof(Memo));
            }
        }

        /// <summary>
        /// the filename containing the memo text
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string MemoFilename { get => trace.MemoFile; }

        /// <summary>
        /// Show or not show the trace
        /// </summary>
        public bool ShowTrace
        {
            get => showTrace;
            set
            {
                showTrace = value;
                if (traceSeries != null)
                {
                    traceSeries.IsVisible = value;
                }
                PlotModel?.InvalidatePlot(true);
                OnPropertyChanged(nameof(ShowTrace));
            }
        }

        /// <summary>
        /// The row in the custom data points that is selected
        /// </summary>
        public override int SelectedRow
        {
            get => selectedRow;
            set
            {
                selectedRow = value;
                CustomInsertBeforeRowCommand.RaiseCanExecuteChanged();
                CustomInsertAfterRowCommand.RaiseCanExecuteChanged();
                CustomCopyRowCommand.RaiseCanExecuteChanged();
                CustomPasteRowCommand.RaiseCanExecuteChanged();
                CustomDeleteRowCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SelectedRow));
            }
        }

        /// <summary>
        /// The level shift to apply to custom limit points
        /// </summary>
        public double LevelShift
        {
            get => levelShift;
            set
            {
                levelShift = value;
                OnPropertyChanged(nameof(LevelShift));
                CustomLevelShiftCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Can copy a row in the custom limit points grid
        /// </summary>
        public bool CanCustomCopyRow
        {
            get => SelectedRow >= 0 && CustomLimitPoints != null
                && SelectedRow >= 0 && SelectedRow < CustomLimitPoints.Count;
        }

        /// <summary>
        /// Can the level shift be applied to the custom limit points
        /// </summary>
        public bool CanCustomLevelShift
        {
            get
            {
                if (customLimit != null && customLimit.DataPoints.Count > 0)
                {
                    // Both the highest and lowest level must stay inside the limit range once
                    // shifted; with levels from -60 to -20, a range of -100 to 0 and a shift of
                    // +25, the max becomes 5 and the shift is refused.
                    double max = customLimit.DataPoints.Max(p => p.Level.Value);
                    double min = customLimit.DataPoints.Min(p => p.Level.Value);
                    // The range is read from the first point only, so every point in the pattern
                    // is taken to share the same Limits.
                    return customLimit.DataPoints.Count > 0
                        && max + LevelShift <= customLimit.DataPoints[0].Limits.MaxLevel
                        && max + LevelShift >= customLimit.DataPoints[0].Limits.MinLevel
                        && min + LevelShift <= customLimit.DataPoints[0].Limits.MaxLevel
                        && min + LevelShift >= customLimit.DataPoints[0].Limits.MinLevel;
                }
                return false;
            }
        }

        /// <summary>
        /// Can paste row to row
        /// </summary>
        public bool CanCustomPasteRow
        {
            get => SelectedRow >= 0 && CustomLimitPoints != null
                && copiedRow != null && SelectedRow >= 0 && SelectedRow < CustomLimitPoints.Count;
        }


        /// <summary>
        /// Can the selected row be deleted in custom limit points
        /// </summary>
        public bool CanCustomDeleteRow
        {
            get => SelectedRow >= 0 && CustomLimitPoints != null
                && SelectedRow >= 0 && SelectedRow < CustomLimitPoints.Count;
        }

        /// <summary>
        /// Can a row be inserted before the selected row of custom limit points
        /// </summary>
        public bool CanCustomInsertBeforeRow
        {
            // Inserting before needs a previous row to average with, so row 0 is excluded.
            get => SelectedRow >= 0 && CustomLimitPoints != null
                && SelectedRow > 0 && CustomLimitPoints.Count > 1;
        }

        /// <summary>
        /// Can a row be inserted after the selected row of custom limit points
        /// </summary>
        public bool CanCustomInsertAfterRow
        {
            // Inserting after needs a following row to average with, so the last row is excluded.
            get => SelectedRow >= 0 && CustomLimitPoints != null
                && SelectedRow < CustomLimitPoints.Count - 1 && CustomLimitPoints.Count > 1;
        }

        /// <summary>
        /// Is the custom limit shown on the graph
        /// </summary>
        public bool ShowCustomLimit
        {
            get => showCustomLimit;
            set
            {
                showCustomLimit = value;
                if (customLimitSeries != null)
                {
                    customLimitSeries.IsVisible = value;
                }
                PlotModel?.InvalidatePlot(true);
                OnPropertyChanged(nameof(ShowCustomLimit));
            }
        }

        /// <summary>
        /// Can show custom limit option be selected
        /// </summary>
        public bool CanShowCustomLimit
        {
            get => canShowCustomLimit;
            set
            {
                canShowCustomLimit = value;
                OnPropertyChanged(nameof(CanShowCustomLimit));
            }
        }

        /// <summary>
        /// The custom limit for this TraceViewModel to show on the amplitude graph
        /// </summary>
        public LimitPattern
            CustomLimit
        {
            get => customLimit;
            set
            {
                customLimit = value;
                // customLimitSeries is created in BuildPlotModel, so this setter must not run
                // before the plot model has been built; the series is bound to the current point
                // collection, which BuildCustomLimitPointsVMs then replaces and rebinds.
                customLimitSeries.ItemsSource = CustomLimitPoints;
                customLimitSeries.Mapping
                        = item => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue,
                        ((DataPointViewModel)item).LevelValue);

                OnPropertyChanged(nameof(CustomLimit));
                OnPropertyChanged(nameof(CustomLimitPoints));
                OnPropertyChanged(nameof(LevelColumnHeading));
                OnPropertyChanged(nameof(FrequencyColumnHeading));
            }
        }

        /// <summary>
        /// The list of custom limit points to show on the grid in Trace Panel
        /// </summary>
        public ObservableCollection<DataPointViewModel> CustomLimitPoints
        {
            // Points are hidden whenever there is no custom limit, even if a collection is still
            // held, so the grid and validation see null rather than stale rows.
            get => CustomLimit == null ? null : customLimitPoints;
            set
            {
                if (customLimitPoints != null)
                {
                    customLimitPoints.CollectionChanged -= CustomLimitPoints_CollectionChanged;
                }
                customLimitPoints = value;
                // Setting null would fail here, so a collection must always be supplied; the old
                // collection is unhooked first so its changes no longer refresh this plot.
                customLimitPoints.CollectionChanged += CustomLimitPoints_CollectionChanged;
                OnPropertyChanged(nameof(CustomLimitPoints));
            }
        }

        /// <summary>
        /// The number of points in the TraceViewModel's trace limit that 
        /// gets transferred to file
        /// </summary>
        public int LimitFilePoints
        {
            get => limitFilePoints;
            set
            {
                limitFilePoints = value;
                OnPropertyChanged(nameof(LimitFilePoints));
            }
        }

        /// <summary>
        /// The minimum number of points for the TraceViewModel's trace limit
        /// </summary>
        public static int LimitFileMinPoints
        {
            get => new LimitPatternLimits().MinPoints;
        }

        /// <summary>
        /// The maximum number of points for the TraceViewModel's trace limit
        /// </summary>
        public static int LimitFileMaxPoints
        {
            get => new LimitPatternLimits().MaxPoints;
        }

        /// <summary>
        /// Can the trace be printed out
        /// </summary>
        public override bool CanPrint
        {
            get => true;
        }

        /// <summary>
        /// The doc property view of this TraceViewModel
        /// </summary>
        public override FlowDocument DocumentView
        {
            get => GetPrintDoc();
        }

        /// <summary>
        /// Return the trace structure
        /// </summary>
        public Trace Trace => trace;

        /// <summary>
        /// Whether or not the tab can be saved. It can be saved if it is 
        /// a new trace. Otherwise it's output flows straight to file
        /// </summary>
        public override bool CanSave
        {
            // Only traces marked new can be saved; traces loaded from file report false, and the
            // setter only raises the change notification.
            get => trace.New;
            set
            {
                OnPropertyChanged(nameof(CanSave));
            }
        }

        /// <summary>
        /// Whether or not the tab is valid
        /// </summary>
        public override bool IsValid
        {
            get => isValid;
            set
            {
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Whether or not the tab can be closed.
        /// </summary>
        public override bool CanClose { get => true; }

        /// <summary>
        /// The tab header for the level column
        /// </summary>
        public string LevelColumnHeading
        {
            get => string.Format("{0} ({1})",
                Properties.Resources.TraceLevelColumnHeading, trace.Header.DisplayUnit);
        }

        /// <summary>
        /// The tab header for the frequency column
        /// </summary>
        public string FrequencyColumnHeading
        {
            get => string.Format("{0} ({1})",
                Properties.Resources.TraceFrequencyColumnHeading,
                trace.Header.StartFrequency.Units);
        }

        /// <summary>
        /// List of TracePoints
        /// </summary>
        public List<TracePoint> Points => trace.Points;

        /// <summary>
        /// Header that appears in the tab
        /// </summary>
        public override string Header
        {
            get => string.Format("{0} {1}",
                Properties.Resources.TraceHeader, Name);
        }

        /// <summary>
        /// The tab tooltip, used to show validation errors
        /// </summary>
        public override string ToolTip
        {
            get => ValidationErrorMessageVisible ? ValidationErrorMessage : trace.Filename;
        }

        /// <summary>
        /// Whether or not the trace has changed from the file
        /// </summary>
        public override bool HasChanged
        {
            get => Trace.HasChanged;
        }

        /// <summary>
        /// Save is not available for Trace tabs
        /// </summary>
        public override string SaveTitle { get => ""; }

        /// <summary>
        /// Title for save as
        /// </summary>
        public override string SaveAsTitle { get => Properties.Resources.TraceSaveAsTitle; }

        /// <summary>
        /// Save file filter pattern for for Save As
        /// </summary>
        public override string SaveFileFilterPattern
        {
            get => BuildSaveFileFilterPattern;
        }

        /// <summary>
        /// Filter pattern to allow FileSaveDialog to retrieve TraceViewModels
        /// </summary>
        public static string BuildSaveFileFilterPattern
        {
            // Lists one pattern per leading letter, digit, hyphen or underscore so only CSV files
            // whose names start with those characters appear in the dialog.
            get => string.Format("{0} (*.csv)|" +
                "a*.csv;b*.csv;c*.csv;d*.csv;e*.csv;f*.csv;g*.csv;h*.csv;i*.csv;j*.csv;k*.csv;" +
                "l*.csv;m*.csv;n*.csv;o*.csv;p*.csv;q*.csv;r*.csv;s*.csv;t*.csv;u*.csv;v*.csv;" +
                "w*.csv;x*.csv;y*.csv;z*.csv;" +
                "1*.csv;2*.csv;3*.csv;4*.csv;5*.csv;6*.csv;7*.csv;8*.csv;9*.csv;0*.csv;-*.csv;" +
                "_*.csv;", Resources.TraceSaveFileName);
        }

        /// <summary>
        /// The default file folder to save .CSV to
        /// </summary>
        public override string DefaultFileFolder
        {
            get => BuildDefaultFileFolder;
        }

        /// <summary>
        /// Builds the default file folder, returns blank if no mainVM
        /// Public to allow base class to use it as the single instance
        /// </summary>
        public string BuildDefaultFileFolder
        {
            get => GetFolderPath(mainVM, FolderName);
        }

        /// <summary>
        /// The folder name in which the traces are kept
        /// </summary>
        public static string FolderName { get => "TRACES"; }

        /// <summary>
        /// Default file name for save dialog
        /// </summary>
        public override string SaveFileDefaultName
        {
            get => Resources.TraceSaveFileName;
        }

        /// <summary>
        /// Whether or not the tab is new, used to control removal
        /// of read-only files that are unable to be modified
        /// </summary>
        public override bool New
        {
            get => trace.New;
        }

        /// <summary>
        /// The PlotModel, member (vs get only property) so it can
        /// be replaced on mouse-drag changes
        /// </summary>
        public PlotModel PlotModel
        {
            get => plotModel;
            set
            {
                plotModel = value;
                OnPropertyChanged(nameof(PlotModel));
            }
        }

        #endregion

        /// <summary>
        /// Get whether or not the tab is valid
        /// </summary>
        public override void GetIsValid()
        {
            // The flag stops a point PropertyChanged raised during validation from starting
            // validation again.
            gettingIsValid = true;
            try
            {
                List<string> ErrorMessages = new();
                const string path = "";
                GetIsValid(ref ErrorMessages, path, 0);
                string errors = "";
                foreach (string msg in ErrorMessages)
                {
                    errors += msg + "\r\n";
                }
                // Messages are joined one per line and the trailing line break is trimmed; no
                // errors leaves an empty message.
                ValidationErrorMessage = errors.Trim();
            }
            catch { }
            finally { gettingIsValid = false; }
        }

        /// <summary>
        /// Determine if the tab is valid, building up a list of error messages as we go
        /// </summary>
        /// <param name="ErrorMessages">List of error messages</param>
        /// <param name="path">The path to this object, though memo is ignored</param>
        /// <param name="number">The error number in the schema document for the position this object holds</param>
        /// <returns>Whether or not the object passes the validation test</returns>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path,
            int number = 0)
        {
            bool result = true;
            path = path + Resources.CustomLimit + ">";
            int pointNumber = 1;
            // CustomLimitPoints is null until a custom limit has been built, which makes this loop
            // throw; GetIsValid() swallows that exception in its empty catch.
            foreach (var dataPoint in CustomLimitPoints)
            {
                // Points are numbered from 1 in the error path, so the third grid row is reported
                // as index 3.
                result &= dataPoint.GetIsValid(ref ErrorMessages, path + $"{Resources.Index}({pointNumber})>");
                pointNumber++;
            }
            return result;
        }

        /// <summary>
        /// Builds a printout friendly FlowDocument representing the TraceViewModel
        /// </summary>
        /// <returns></returns>
        public FlowDocument GetPrintDoc()
        {
            FlowDocument doc = CreateDocument(Resources.TracePrintoutTitle);
            doc.Blocks.Add(Trace.Header.HeaderPrintout(Trace.HeaderItems));
            var points = new Section();
            doc.Blocks.Add(points);
            var points_title = new Paragraph
            {
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.Bold,
            };
            points_title.Inlines.Add(new Run(Resources.TracePrintoutPointsTitle));
            points.Blocks.Add(points_title);

            // A separate plot model is built for printing with dark text on white.
            AddPlotToDocument(doc, Header, BuildPlotModel(true), 
                Trace.Marker1Label, Trace.Marker2Label);
            return doc;
        }

        /// <summary>
        /// Build a new OxyPlot axes, limit and limit line series, 
        /// and the mouse event handlers
        /// </summary>
        /// <returns>PlotModel for this and the output/print printout</returns>
        private PlotModel BuildPlotModel(bool print = false)
        {
            // A print copy hands the series and axis fields back to the screen chart at the end.
            var screenFields = (traceSeries, customLimitSeries, oxyPlotXAxis, oxyPlotYAxis);

            // generically, the lines and plot and axes etc
            OxyColor traceColor = OxyColor.FromRgb(255, 0, 0);
            OxyColor white = OxyColor.FromRgb(255, 255, 255);
            OxyColor black = OxyColor.FromRgb(37, 37, 37);
            OxyColor yellow = OxyColor.FromRgb(255, 255, 0);
            
            OxyColor foreColour = white;
            OxyColor backColour = black;
            // The screen uses light-on-dark and print swaps to dark-on-light so the page needs no
            // background ink.
            if (print)
            {
                foreColour = black;
                backColour = white;
            }
            var model = new PlotModel
            {
                PlotAreaBorderColor = foreColour,
                Legends = { new OxyPlot.Legends.Legend { TextColor = foreColour } },
                Title = "Trace",
                TextColor = foreColour
            };

            // to make the trace visible need to set up the axes
            oxyPlotXAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Maximum = Trace.Header.StopFrequency.Value,
                Minimum = Trace.Header.StartFrequency.Value,
                Title = FrequencyColumnHeading,
                TextColor = foreColour,
                TicklineColor = foreColour,
            };
            oxyPlotYAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Maximum = Trace.Limits.MaxLevel,
                Minimum = Trace.Limits.MinLevel,
                Title = LevelColumnHeading,
                TextColor = foreColour,
                TicklineColor = foreColour,
            };

            oxyPlotXAxis.TitleColor = foreColour;
            oxyPlotYAxis.TitleColor = foreColour;

            model.Axes.Add(oxyPlotYAxis);
            model.Axes.Add(oxyPlotXAxis);

            model.Background = backColour;
            traceSeries = new LineSeries
            {
                Title = "Trace",
                Color = traceColor,
                CanTrackerInterpolatePoints = false,
                LineStyle = LineStyle.Solid,
                Background = backColour,
                MarkerType = MarkerType.None,
                MarkerStroke = traceColor,
                TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}",
                ItemsSource = Points
            };

            // annotations
            if (Trace.Marker1 != null)
            {
                PointAnnotation annotation = new()
                {
                    X = Trace.Marker1.Frequency,
                    Y = Trace.Marker1.Value,
                    Stroke = OxyColor.FromRgb(255, 255, 0),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(255, 255, 0),
                    TextColor = OxyColor.FromRgb(255, 255, 0),
                };
                model.Annotations.Add(annotation);
            }

            if (Trace.Marker2 != null)
            {
                PointAnnotation annotation = new()
                {
                    X = Trace.Marker2.Frequency,
                    Y = Trace.Marker2.Value,
                    Stroke = OxyColor.FromRgb(0, 255, 255),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(0, 255, 255),
                    TextColor = OxyColor.FromRgb(0, 255, 255),
                };
                model.Annotations.Add(annotation);
            }

            traceSeries.Mapping = item => new OxyPlot.DataPoint(((TracePoint)item).Frequency, ((TracePoint)item).Value);
            model.Series.Add(traceSeries);

            customLimitSeries = new LineSeries
            {
                Title = Resources.GraphCustomLimitSeriesTitle,
                Color = yellow,
                CanTrackerInterpolatePoints = true,
                LineStyle = LineStyle.Dash,
                Background = backColour,
                MarkerType = MarkerType.Square,
                MarkerStroke = yellow,
                IsVisible = ShowCustomLimit,
                TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}\r\n(Ctrl + Drag to move)",
            };
            // need to attach these to the limiteditor version of the plot model to pick up
            // drag events - well these go to the canvas event handlers
            customLimitSeries.MouseDown += OxyPlotSeries_MouseDown;
            customLimitSeries.MouseMove += OxyPlot_MouseMove;
            customLimitSeries.MouseUp += OxyPlot_MouseUp;

            // On a rebuild, such as for printing, an existing custom limit is bound again so it
            // appears in the new model too.
            if (CanShowCustomLimit)
            {
                customLimitSeries.ItemsSource = CustomLimitPoints;
                customLimitSeries.Mapping = item => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue,
                    ((DataPointViewModel)item).LevelValue);
            }
            model.Series.Add(customLimitSeries);

            // mouse events, not series events
            model.MouseMove += OxyPlot_MouseMove;
            model.MouseUp += OxyPlot_MouseUp;

            if (print)
            {
                (traceSeries, customLimitSeries, oxyPlotXAxis, oxyPlotYAxis) = screenFields;
            }
            return model;
        }

        #region plot events

        /// <summary>
        /// The mouse button has been pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OxyPlotSeries_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
            if (CustomLimitPoints != null)
            {
                DragStart(e, CustomLimitPoints);
            }
        }

        /// <summary>
        /// Mouse has moved.
        /// Also handles MouseEnter on the series item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OxyPlot_MouseMove(object sender, OxyMouseEventArgs e)
        {
            if (CustomLimit != null)
            {
                DragMove(PlotModel, CustomLimit.Limits, e);
            }
        }

        /// <summary>
        /// Mouse button released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OxyPlot_MouseUp(object sender, OxyMouseEventArgs e)
        {
            if (CustomLimit != null)
            {
                DragEnd(PlotModel, CustomLimit, CustomLimitPoints);
                OnPropertyChanged(nameof(CustomLimitPoints));
            }
        }
        #endregion

        /// <summary>
        /// Check to see can create a new limit in a tab from trace
        /// </summary>
        /// <returns>Whether or not it can be created</returns>
        public static bool CanTraceAsNewLimit()
        {
            return true;
        }

        /// <summary>
        /// Check to see can create an enveloped limit in a tab trace
        /// </summary>
        /// <returns>Whether or not it can be created</returns>
        public static bool CanTraceAsNewEnvelopedLimit()
        {
            return true;
        }

        /// <summary>
        /// Check to see can show a trace as custom limit
        /// </summary>
        /// <returns>Whether or not it can be created</returns>
        public static bool CanTraceAsCustomLimit()
        {
            return true;
        }

        /// <summary>
        /// Check to see can show an enveloped trace as custom limit
        /// </summary>
        /// <returns>Whether or not it can be created</returns>
        public static bool CanTraceAsCustomLimitEnveloped()
        {
            return true;
        }

        /// <summary>
        /// Create a new limit tab from the trace
        /// The new limit is un-enveloped
        /// </summary>
        public void TraceAsNewLimit()
        {
            AddAsTab(BuildLimitFromTrace(Trace, false, Trace.Header.DisplayUnit,
                Trace.Header, LimitFilePoints));
        }

        /// <summary>
        /// Create a new limit tab from the trace
        /// The new limit is enveloped
        /// </summary>
        public void TraceAsNewEnvelopedLimit()
        {
            AddAsTab(BuildLimitFromTrace(Trace, true, Trace.Header.DisplayUnit,
                Trace.Header, LimitFilePoints));
        }

        /// <summary>
        /// Show a trace as a custom limit on the amplitude graph
        /// Un-enveloped
        /// </summary>
        public void TraceAsCustomLimit()
        {
            CanShowCustomLimit = true;
            // CanShowCustomLimit is set before the limit is built because BuildPlotModel uses it
            // to decide whether the series gets bound; ShowCustomLimit
            // comes last so the series only appears once its points exist.
            CustomLimit = BuildLimitFromTrace(Trace, false, Trace.Header.DisplayUnit,
                Trace.Header, LimitFilePoints);
            // The CustomLimit setter binds the series to the old point collection, so the point
            // view models must be rebuilt here to show the new limit.
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        /// <summary>
        /// Show a trace as a custom limit on the amplitude graph
        /// Enveloped
        /// </summary>
        public void TraceAsCustomLimitEnveloped()
        {
            CanShowCustomLimit = true;
            CustomLimit = BuildLimitFromTrace(Trace, true, Trace.Header.DisplayUnit,
                Trace.Header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        /// <summary>
        /// Can export custom limit on the amplitude graph as a new non-custom limit
        /// </summary>
        private bool CanCustomLimitAsNewLimit()
        {
            return CanShowCustomLimit;
        }
            
        /// <summary>
        /// Export custom limit on the amplitude graph as a new non-custom limit
        /// </summary>
        private void CustomLimitAsNewLimit()
        {
            BuildLimitFile(CustomLimit);
        }

        /// <summary>
        /// Can save a custom limit to a file
        /// </summary>
        public bool CanCustomLimitSaveAs()
        {
            return CanShowCustomLimit;
        }

        /// <summary>
        /// Save custom limit to a file
        /// </summary>
        public void CustomLimitSaveAs()
        {
            CustomLimitSaveAs(CustomLimit);
        }
        
        /// <summary>
        /// Stop dragging, may need to reorder the points since the limits can
        /// be dragged out of order
        /// </summary>
        public void DragStop()
        {
            if (CustomLimit != null)
            {
                // Dragging can move a point past its neighbours, so the limit and the grid rows
                // are sorted the same way to keep them index-aligned and the line drawn in
                // frequency order.
                CustomLimit.SortPoints();
                SortDataPoints(CustomLimitPoints);
                OnPropertyChanged(nameof(CustomLimitPoints));
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Copy the selected row of the custom limit points
        /// </summary>
        public void OnCustomCopyRow()
        {
            if (CanCustomCopyRow)
            {
                // A clone is stored so later edits to the source row do not change what gets
                // pasted.
                copiedRow = CustomLimitPoints[SelectedRow].Clone();
                CustomPasteRowCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Paste custom limit row row to row
        /// </summary>
        public void OnCustomPasteRow()
        {
            if (CanCustomPasteRow)
            {
                CustomLimitPoints[SelectedRow].Frequency = copiedRow.Frequency;
                CustomLimitPoints[SelectedRow].Level = copiedRow.Level;
                // Pasting a frequency can put the row out of order, so both lists are sorted
                // again, the same way as after a drag.
                CustomLimit.SortPoints();
                SortDataPoints(CustomLimitPoints);
                OnPropertyChanged(nameof(CustomLimitPoints));
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Delete the row from custom limit points
        /// </summary>
        public void OnCustomDeleteRow()
        {
            if (CanCustomDeleteRow)
            {
                int selected = SelectedRow;
                // The view-model row and the underlying limit point are removed at the same index,
                // so the two lists must already be in the same order; SortDataPoints after every
                // sort of the limit keeps that true.
                CustomLimitPoints.RemoveAt(selected);
                CustomLimit.DataPoints.RemoveAt(selected);

                // After deleting the last row the selection moves up one, so for 3 rows with row 2
                // selected, deleting leaves 2 rows and selects row 1; deleting the only row sets
                // the selection to -1.
                if (selected >= CustomLimitPoints.Count)
                {
                    SelectedRow = CustomLimitPoints.Count - 1;
                }
                else
                {
                    SelectedRow = selected;
                }
            }
        }

        /// <summary>
        /// Insert row before the selected row - useful for divider lines #
        /// </summary>
        public void OnCustomInsertBeforeRow()
        {
            if (CanCustomInsertBeforeRow)
            {
                DataPointViewModel dataPoint = CustomLimitPoints[SelectedRow];
                DataPointViewModel newLine = dataPoint.Clone();
                DataPointViewModel previousDataPoint = CustomLimitPoints[SelectedRow - 1];
                newLine.FrequencyIsFixed = false;
                // The new point sits halfway between its neighbours in both frequency and level,
                // so between points at 100 and 200 with levels -40 and -20 it lands at 150 and
                // -30; its frequency is unfixed so it can be dragged.
                newLine.FrequencyValue = (previousDataPoint.FrequencyValue + dataPoint.FrequencyValue) / 2;
                newLine.LevelValue = (previousDataPoint.LevelValue + dataPoint.LevelValue) / 2;
                // Inserting at SelectedRow pushes the selected point down one place, so the new
                // point lands before it and between it and the previous point.
                CustomLimitPoints.Insert(SelectedRow, newLine);
                // Keeps the limit's DataPoints index-aligned with CustomLimitPoints by inserting
                // the same Point object at the same index; the row indices used for delete, paste
                // and insert assume both lists stay in step.
                customLimit.DataPoints.Insert(SelectedRow, newLine.Point);
            }
        }

        /// <summary>
        /// Insert row after the selected row - useful for divider lines >
        /// </summary>
        public void OnCustomInsertAfterRow()
        {
            if (CanCustomInsertAfterRow)
            {
                DataPointViewModel dataPoint = CustomLimitPoints[SelectedRow];
                DataPointViewModel newLine = dataPoint.Clone();
                DataPointViewModel nextDataPoint = CustomLimitPoints[SelectedRow + 1];
                newLine.FrequencyIsFixed = false;
                // Midpoint between the selected point and the next one, so between 200 and 300
                // with levels -20 and 0 the new point is at 250 and -10.
                newLine.FrequencyValue = (nextDataPoint.FrequencyValue + dataPoint.FrequencyValue) / 2;
                newLine.LevelValue = (nextDataPoint.LevelValue + dataPoint.LevelValue) / 2;
                CustomLimitPoints.Insert(SelectedRow + 1, newLine);
                customLimit.DataPoints.Insert(SelectedRow + 1, newLine.Point);
            }
        }

        /// <summary>
        /// Apply level shift to custom limit line marker points
        /// </summary>
        public void OnCustomLevelShift()
        {
            if (CanCustomLevelShift)
            {
                // Only the limit's points are shifted; the grid rows and plot pick up the new
                // levels through the shared Point objects when redrawn.
                CustomLimit.LevelShift(levelShift);
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Build the view model for the limit's data points, if there are any
        /// </summary>
        internal void BuildCustomLimitPointsVMs()
        {
            CustomLimitPoints = new ObservableCollection<DataPointViewModel>();
            foreach (var dataPoint in CustomLimit.DataPoints)
            {
                CustomLimitPoints.Add(new DataPointViewModel(dataPoint));
            }
            customLimitSeries.ItemsSource = CustomLimitPoints;
            customLimitSeries.Mapping
                    = item => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue,
                    ((DataPointViewModel)item).LevelValue);
            OnPropertyChanged(nameof(CustomLimitPoints));
        }

        /// <summary>
        /// Save the trace to file
        /// </summary>
        /// <returns>Result of the save operation</returns>
        public override bool Save()
        {
            // no save operation, since Traces only come from files
            return false;
        }

        /// <summary>
        /// Save the TraceViewModel to file
        /// </summary>
        /// <param name="filename">Filename to save to</param>
        /// <returns>Whether or not the operation succeeded</returns>
        public override bool SaveAs(string filename)
        {
            try
            {
                Trace.SaveAs(filename);
                return true;
            }
            catch
            {
                var dialogViewModel = new MessageBoxViewModel("", "")
                {
                    Caption = Resources.ErrorSave,
                    Message = Resources.TraceSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };
                dialogViewModel.Show(Dialogs);
                return false;
            }
        }

        /// <summary>
        /// Export the Trace to file
        /// </summary>
        /// <param name="filename">Filename and path</param>
        /// <returns>Result of the export operation</returns>
        public override bool Export(string filename)
        {
            try
            {
                Trace.Export(filename);
                return true;
            }
            catch
            {
                var dialogViewModel = new MessageBoxViewModel("", "")
                {
                    Caption = Resources.ErrorExport,
                    Message = Resources.TraceSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };
                dialogViewModel.Show(Dialogs);
                return false;
            }
        }

        /// <summary>
        /// MouseUp event
        /// </summary>
        public override void MouseUp()
        {
            // Releasing the mouse anywhere on the tab ends a drag by sorting the points back into
            // frequency order.
            DragStop();
        }

        /// <summary>
        /// MouseDown event
        /// </summary>
        public override void MouseDown()
        {
                
        }
    }
}
