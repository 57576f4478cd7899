/*
 * Backs one tab that shows a measured scan. It loads the scan from file text, from an existing
 * Scan object or from the given fields, and draws it as an OxyPlot line with optional marker
 * points. From the scan it can derive a limit pattern, either as a new tab or as a custom limit
 * shown on the same plot. The custom limit is held twice, as customLimit.DataPoints in the model
 * and as the CustomLimitPoints row view models, kept in step by index through row edits, drags and
 * sorts. BuildPlotModel creates the screen plot at construction and stores its series and axes in
 * fields that later edits rebind and redraw, while print plots are built fresh and leave those
 * fields untouched.
 */
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using SoldaNex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Text.Json.Serialization;

namespace SoldaNex.ViewModels
{
    /// <summary>
    /// Tab view model for one scan; the plot and custom limit state below belong to this instance.
    /// </summary>
    public class ScanViewModel : Tab
    {
        /// <summary>
        /// The scan model that most properties here read through; set once in a constructor.
        /// </summary>
        readonly Scan scan;
        bool isValid;
        /// <summary>
        /// Screen plot shown in the tab, built in each constructor; printouts build their own plot
        /// instead.
        /// </summary>
        PlotModel plotModel = null;
        /// <summary>
        /// Offset entered by the user for OnCustomLevelShift; CanCustomLevelShift checks it against
        /// the level range before it is applied.
        /// </summary>
        double levelShift;
        /// <summary>
        /// Clone of a row held by OnCustomCopyRow; a paste copies only its frequency and level into
        /// the selected row.
        /// </summary>
        DataPointViewModel? copiedRow = null;
        /// <summary>
        /// Row view models for the custom limit, one per entry in customLimit.DataPoints at the
        /// same index.
        /// </summary>
        ObservableCollection<DataPointViewModel> customLimitPoints = null;
        /// <summary>
        /// Limit pattern derived from the scan; null until one is assigned, which the
        /// ScanAsCustomLimit methods do.
        /// </summary>
        LimitPattern? customLimit = null;
        /// <summary>
        /// Number of points requested when a limit is built from the scan; each constructor starts
        /// it at 20.
        /// </summary>
        int limitFilePoints;
        /// <summary>
        /// Set once a custom limit has been built; it gates the custom limit commands and the
        /// series binding in BuildPlotModel.
        /// </summary>
        bool canShowCustomLimit;
        bool showCustomLimit;
        /// <summary>
        /// Series kept from the screen plot so visibility toggles and rebinding act on the plot the
        /// tab shows.
        /// </summary>
        LineSeries customLimitSeries = null;
        LineSeries scanSeries = null;
        bool showScan = true;

        /// <summary>
        /// -1 means no row is selected; row commands require an index inside the custom limit rows.
        /// </summary>
        int selectedRow = -1;

        public ScanViewModel(string filename, string fileString, MainWindowViewModel mainVM, string memo, string memoFile, bool isNew) :
            base(mainVM)
        {
            // Parses the file text into a scan; the memo text and memo file path travel with it.
            scan = Scan.LoadFromString(fileString, filename, memo, memoFile, isNew);
            scan.Filename = filename;
            // Tab name is the file name without folder or extension, e.g. C:\data\run1.csv gives
            // run1.
            Name = Path.GetFileNameWithoutExtension(filename);

            // The plot reads the scan header and limits, so it can only be built after the scan is
            // set.
            PlotModel = BuildPlotModel(false);
            isValid = true;
            LimitFilePoints = 20;
        }

        public ScanViewModel(Scan scan, MainWindowViewModel mainVM) :
            base(mainVM)
        {
            this.scan = scan;

            Name = Path.GetFileNameWithoutExtension(this.scan.Filename);

            PlotModel = BuildPlotModel(false);
            isValid = true;
            LimitFilePoints = 20;
        }

        public ScanViewModel(string text, bool on, bool enabled, string filename, MainWindowViewModel mainVM, string memo, string memoFile, bool isNew) :
            base(mainVM)
        {
            // Builds the scan from the given fields rather than from file text.
            scan = new Scan(memo, memoFile, isNew) { Text = text, On = on, Enabled = enabled, Filename = filename };

            PlotModel = BuildPlotModel(false);
            isValid = true;
            LimitFilePoints = 20;
        }

        /// <summary>
        /// Drops references to the plot objects and custom limit state when this instance is
        /// collected.
        /// </summary>
        ~ScanViewModel()
        {
            plotModel = null;
            copiedRow = null;
            customLimitPoints = null;
            customLimit = null;
            customLimitSeries = null;
            scanSeries = null;
        }

        /// <summary>
        /// Asks for one scan file, starting in the scan folder, and opens it as a new tab if the
        /// dialog is confirmed.
        /// </summary>
        public static void ScanViewModelFromFile(MainWindowViewModel mainVM)
        {
            string folder = GetFolderPath(mainVM, FolderName);

            OpenFileDialogViewModel fd = new OpenFileDialogViewModel()
            {
                Title = Properties.Resources.ScanOpenFileHeading,
                Filter = BuildSaveFileFilterPattern,
                Multiselect = false,
                InitialDirectory = folder
            };

            if (fd.Show(mainVM.Dialogs))
            {
                ScanViewModel? scanVM = ScanViewModelFromFile(fd.FileName, mainVM);
                mainVM.AddTab(scanVM);
            }
        }

        /// <summary>
        /// Reads the scan file plus a memo file from the same folder with the same base name and a
        /// .MEM extension; e.g. C:\data\run1.csv pairs with C:\data\run1.MEM. A missing memo file
        /// leaves the memo empty. Any exception while reading or parsing shows a message box with
        /// the exception text, and null is returned instead of a view model.
        /// </summary>
        public static ScanViewModel? ScanViewModelFromFile(string filename, MainWindowViewModel mainVM)
        {
            try
            {
                string fileString = File.ReadAllText(filename);

                string memoFile = string.Format("{0}\\{1}.MEM", Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename));
                string memo = "";
                if (File.Exists(memoFile))
                {
                    memo = File.ReadAllText(memoFile);
                }

                // isNew false marks the scan as loaded from disk, which CanSave and New then
                // report.
                return new ScanViewModel(filename, fileString, mainVM, memo, memoFile, false);
            }
            catch (Exception ex)
            {
                MessageBoxViewModel mb = new MessageBoxViewModel("", "")
                {
                    Caption = Properties.Resources.ScanFileOpenCaption,
                    Message = Properties.Resources.ErrorOpeningFile + ": " + ex.Message,
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                };
                mb.Show(mainVM.Dialogs);
            }

            return null;
        }

        /// <summary>
        /// Keeps a PropertyChanged subscription on every row currently in the collection: added
        /// rows are hooked, and removed rows are unhooked so they no longer redraw or revalidate
        /// this tab.
        /// </summary>
        void CustomLimitPoints_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataPointViewModel vm in e.NewItems)
                {
                    vm.PropertyChanged += CustomLimitPoint_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (DataPointViewModel vm in e.OldItems)
                {
                    vm.PropertyChanged -= CustomLimitPoint_PropertyChanged;
                }
            }

            // InvalidatePlot(true) makes OxyPlot reread ItemsSource, so added or removed rows show
            // up on the line.
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Runs for any property change on any custom limit row: redraw first, then validate.
        /// </summary>
        void CustomLimitPoint_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            PlotModel.InvalidatePlot(true);

            // Skipped while a validation pass is running, so property changes raised by that pass
            // don't start a nested one.
            if (!gettingIsValid)
            {
                GetIsValid();
            }
        }

        /// <summary>
        /// Each command property builds a new RelayCommand on every read, wrapping an action and,
        /// where one is given, its can-execute check.
        /// </summary>
        public RelayCommand ScanResetZoomCommand
        {
            get
            {
                return new RelayCommand(p => OnResetZoom(PlotModel));
            }
        }

        public RelayCommand ScanExportPNGCommand
        {
            get
            {
                return new RelayCommand(p => OnExportPNG(PlotModel));
            }
        }

        public RelayCommand ScanExportPDFCommand
        {
            get
            {
                return new RelayCommand(p => OnExportPDF(PlotModel));
            }
        }

        public RelayCommand ScanExportSVGCommand
        {
            get
            {
                return new RelayCommand(p => OnExportSVG(PlotModel));
            }
        }

        public ICommand ScanAsNewLimitCommand
        {
            get
            {
                return new RelayCommand(e => ScanAsNewLimit(), p => CanScanAsNewLimit());
            }
        }

        public ICommand ScanAsNewEnvelopedLimitCommand
        {
            get
            {
                return new RelayCommand(e => ScanAsNewEnvelopedLimit(), p => CanScanAsNewEnvelopedLimit());
            }
        }

        public ICommand ScanAsCustomLimitCommand
        {
            get
            {
                return new RelayCommand(e => ScanAsCustomLimit(), p => CanScanAsCustomLimit());
            }
        }

        public ICommand ScanAsCustomLimitEnvelopedCommand
        {
            get
            {
                return new RelayCommand(e => ScanAsCustomLimitEnveloped(), p => CanScanAsCustomLimitEnveloped());
            }
        }

        public ICommand CustomLimitAsNewLimitCommand
        {
            get
            {
                return new RelayCommand(e => CustomLimitAsNewLimit(), p => CanCustomLimitAsNewLimit());
            }
        }

        public RelayCommand CustomLimitSaveAsCommand
        {
            get
            {
                return new RelayCommand(e => CustomLimitSaveAs(), p => CanCustomLimitSaveAs());
            }
        }

        public RelayCommand CustomLevelShiftCommand
        {
            get
            {
                return new RelayCommand(p => OnCustomLevelShift(), p => CanCustomLevelShift);
            }
        }

        public RelayCommand CustomCopyRowCommand
        {
            get
            {
                return new RelayCommand(p => OnCustomCopyRow(), p => CanCustomCopyRow);
            }
        }

        public RelayCommand CustomPasteRowCommand
        {
            get
            {
                return new RelayCommand(p => OnCustomPasteRow(), p => CanCustomPasteRow);
            }
        }

        public RelayCommand CustomDeleteRowCommand
        {
            get
            {
                return new RelayCommand(p => OnCustomDeleteRow(), p => CanCustomDeleteRow);
            }
        }

        public RelayCommand CustomInsertBeforeRowCommand
        {
            get
            {
                return new RelayCommand(p => OnCustomInsertBeforeRow(), p => CanCustomInsertBeforeRow);
            }
        }

        public RelayCommand CustomInsertAfterRowCommand
        {
            get
            {
                return new RelayCommand(p => OnCustomInsertAfterRow(), p => CanCustomInsertAfterRow);
            }
        }

        public override bool CanExport
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Memo edits go straight into the scan model.
        /// </summary>
        public string Memo
        {
            get
            {
                return scan.Memo;
            }
            set
            {
                scan.Memo = value;
                OnPropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Path of the memo file the scan was loaded or created with; excluded from XML and JSON
        /// serialization.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string MemoFilename
        {
            get
            {
                return scan.MemoFile;
            }
        }

        /// <summary>
        /// Hides or shows the scan trace without rebuilding the plot; scanSeries is null until
        /// BuildPlotModel has run, hence the check.
        /// </summary>
        public bool ShowScan
        {
            get
            {
                return showScan;
            }
            set
            {
                showScan = value;
                if (scanSeries != null)
                {
                    scanSeries.IsVisible = value;
                }
                PlotModel?.InvalidatePlot(true);
                OnPropertyChanged("ShowScan");
            }
        }

        /// <summary>
        /// Row commands depend on the selected index, so their can-execute state is raised again
        /// whenever it changes.
        /// </summary>
        public override int SelectedRow
        {
            get
            {
                return selectedRow;
            }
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

        /// <summary>
        /// A new offset re-raises the level shift command's state, since CanCustomLevelShift
        /// depends on it.
        /// </summary>
        public double LevelShift
        {
            get
            {
                return levelShift;
            }
            set
            {
                levelShift = value;
                OnPropertyChanged("LevelShift");
                CustomLevelShiftCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True when a row is selected inside the current custom limit rows; false while no custom
        /// limit exists, because CustomLimitPoints then reads as null.
        /// </summary>
        public bool CanCustomCopyRow
        {
            get
            {
                return (SelectedRow >= 0) &&
                       (CustomLimitPoints != null) &&
                       (SelectedRow >= 0 && SelectedRow < CustomLimitPoints.Count);
            }
        }

        /// <summary>
        /// Allows the shift only if both the highest and the lowest level, after adding LevelShift,
        /// stay within the level range of the first point. E.g. levels 20 to 60 with a range of 0
        /// to 100: a shift of 10 gives 30 and 70 and is allowed; a shift of 50 gives 110 and is
        /// refused.
        /// </summary>
        public bool CanCustomLevelShift
        {
            get
            {
                // An empty custom limit returns false, as Max and Min throw on an empty sequence.
                if (customLimit != null && customLimit.DataPoints.Count > 0)
                {
                    double max = customLimit.DataPoints.Max(p => p.Level.Value);
                    double min = customLimit.DataPoints.Min(p => p.Level.Value);
                    return customLimit.DataPoints.Count > 0 && 
                        max + LevelShift <= customLimit.DataPoints[0].Limits.MaxLevel && 
                        max + LevelShift >= customLimit.DataPoints[0].Limits.MinLevel &&
                        min + LevelShift <= customLimit.DataPoints[0].Limits.MaxLevel && 
                        min + LevelShift >= customLimit.DataPoints[0].Limits.MinLevel;
                }

                return false;
            }
        }

        /// <summary>
        /// Like CanCustomCopyRow, but it also needs a row copied earlier.
        /// </summary>
        public bool CanCustomPasteRow
        {
            get
            {
                return (SelectedRow >= 0) &&
                      (CustomLimitPoints != null) &&
                      (copiedRow != null) &&
                      (SelectedRow >= 0 && SelectedRow < CustomLimitPoints.Count);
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

        /// <summary>
        /// Needs a row before the selected one to average with, so the first row is excluded; e.g.
        /// with 3 rows, rows 1 and 2 qualify.
        /// </summary>
        public bool CanCustomInsertBeforeRow
        {
            get
            {
                   return (SelectedRow >= 0) &&
                       (CustomLimitPoints != null) &&
                       ((SelectedRow > 0) && (CustomLimitPoints.Count > 1));
            }
        }

        /// <summary>
        /// Needs a row after the selected one to average with; e.g. with 3 rows, rows 0 and 1
        /// qualify and the last row doesn't.
        /// </summary>
        public bool CanCustomInsertAfterRow
        {
            get
            {
                return (SelectedRow >= 0) &&
                       (CustomLimitPoints != null) &&
                       ((SelectedRow < CustomLimitPoints.Count - 1) && (CustomLimitPoints.Count > 1));
            }
        }

        /// <summary>
        /// Visibility of the custom limit line; the series keeps its data while hidden.
        /// </summary>
        public bool ShowCustomLimit
        {
            get 
            { 
                return showCustomLimit; 
            }
            set 
            {
                showCustomLimit = value;
                if (customLimitSeries  != null)
                {
                    customLimitSeries.IsVisible = value;
                }
                PlotModel?.InvalidatePlot(true);
                OnPropertyChanged("ShowCustomLimit");
            }
        }

        /// <summary>
        /// This class only ever sets it to true, once a custom limit has been built from the scan.
        /// </summary>
        public bool CanShowCustomLimit
        {
            get
            {
                return canShowCustomLimit;
            }
            set
            {
                canShowCustomLimit = value;
                OnPropertyChanged("CanShowCustomLimit");
            }
        }

        /// <summary>
        /// Assigning a limit rebinds the custom limit series to CustomLimitPoints and refreshes
        /// both column headings. It dereferences customLimitSeries, so it relies on BuildPlotModel
        /// having run in the constructor. The binding uses whatever row collection is current, and
        /// BuildCustomLimitPointsVMs afterwards builds the rows for the new limit and binds again.
        /// </summary>
        public LimitPattern? CustomLimit
        {
            get
            {
                return customLimit;
            }
            set
            {
                customLimit = value;
                customLimitSeries.ItemsSource = CustomLimitPoints;
                customLimitSeries.Mapping = (item) => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue, ((DataPointViewModel)item).LevelValue);
                OnPropertyChanged("CustomLimit");
                OnPropertyChanged("CustomLimitPoints");
                OnPropertyChanged("LevelColumnHeading");
                OnPropertyChanged("FrequencyColumnHeading");
            }
        }

        /// <summary>
        /// Reads as null while CustomLimit is null, even if a collection is stored, so CustomLimit
        /// has to be set before rows are read or added. Setting it moves the CollectionChanged
        /// handler from the old collection to the new one.
        /// </summary>
        public ObservableCollection<DataPointViewModel>? CustomLimitPoints
        {
            get
            {
                return CustomLimit != null ? customLimitPoints : null;
            }
            set
            {
                if (customLimitPoints != null)
                {
                    customLimitPoints.CollectionChanged -= CustomLimitPoints_CollectionChanged;
                }

                customLimitPoints = value;

                customLimitPoints.CollectionChanged += CustomLimitPoints_CollectionChanged;

                OnPropertyChanged("CustomLimitPoints");
            }
        }

        /// <summary>
        /// Requested point count used by the ScanAs methods; the view binds to it.
        /// </summary>
        public int LimitFilePoints
        {
            get
            {
                return limitFilePoints;
            }
            set
            {
                limitFilePoints = value;
                OnPropertyChanged("LimitFilePoints");
            }
        }

        /// <summary>
        /// Point bounds come from a default LimitPatternLimits instance that is created again on
        /// each read.
        /// </summary>
        public static int LimitFileMinPoints
        {
            get
            {
                return new LimitPatternLimits().MinPoints;
            }
        }

        public static int LimitFileMaxPoints
        {
            get
            {
                return new LimitPatternLimits().MaxPoints;
            }
        }

        public override bool CanPrint
        {
            get
            {
                return true;
            }
        }

        public override FlowDocument DocumentView
        {
            get
            {
                return GetPrintDoc();
            }
        }

        public Scan Scan
        {
            get
            {
                return scan;
            }
        }

        /// <summary>
        /// Only a scan not loaded from file reports that it can be saved; the setter stores nothing
        /// and only raises the change notification.
        /// </summary>
        public override bool CanSave
        {
            get
            {
                return scan.New;
            }
            set
            {
                OnPropertyChanged("CanSave");
            }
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
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Heading text followed by the scan's display unit in parentheses; it is also the title of
        /// the plot's level axis.
        /// </summary>
        public string LevelColumnHeading
        {
            get => string.Format("{0} ({1})", Properties.Resources.ScanLevelColumnHeading, scan.Header.DisplayUnit);
        }

        /// <summary>
        /// Frequency heading carries the units of the start frequency; it is also the x axis title.
        /// </summary>
        public string FrequencyColumnHeading
        {
            get => string.Format("{0} ({1})", Properties.Resources.ScanFrequencyColumnHeading, scan.Header.StartFrequency.Units);

        }

        /// <summary>
        /// Trace points that BuildPlotModel binds as the scan series ItemsSource.
        /// </summary>
        public List<TracePoint> Points
        {
            get => scan.Points;
        }

        public override string Header
        {
            get => string.Format("{0} {1}", Properties.Resources.ScanHeader, Name);
        }

        /// <summary>
        /// Shows the validation errors instead of the file name while they are visible.
        /// </summary>
        public override string ToolTip
        {
            get
            {
                if (ValidationErrorMessageVisible)
                {
                    return ValidationErrorMessage;
                }

                return scan.Filename;
            }
        }

        public override bool HasChanged
        {
            get
            {
                return scan.HasChanged;
            }
        }

        public override string SaveTitle
        {
            get
            {
                return "";
            }
        }

        public override string SaveAsTitle
        {
            get
            {
                return Properties.Resources.ScanSaveAsTitle;
            }
        }

        public override string SaveFileFilterPattern
        {
            get
            {
                return BuildSaveFileFilterPattern;
            }
        }

        /// <summary>
        /// Static, so the open dialog in ScanViewModelFromFile and the save dialog share one filter
        /// string.
        /// </summary>
        public static string BuildSaveFileFilterPattern
        {
            get
            {
                return string.Format("{0} ($*.csv)|$*.csv;", Properties.Resources.ScanSaveFileName);
            }
        }

        public override string DefaultFileFolder
        {
            get
            {
                return BuildDefaultFileFolder;
            }
        }

        /// <summary>
        /// Resolves the folder named by FolderName through GetFolderPath from the base class.
        /// </summary>
        public string BuildDefaultFileFolder
        {
            get
            {
                return GetFolderPath(mainVM, FolderName);
            }
        }

        public static string FolderName
        {
            get
            {
                return "TRACES";
            }
        }


        public override string SaveFileDefaultName
        {
            get
            {
                return Properties.Resources.ScanSaveFileName;
            }
        }

        public override bool New
        {
            get
            {
                return scan.New;
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged, so the view picks up a replaced plot.
        /// </summary>
        public PlotModel PlotModel
        {
            get
            {
                return plotModel;
            }
            set
            {
                plotModel = value;
                OnPropertyChanged("PlotModel");
            }
        }

        /// <summary>
        /// Validates every custom limit row and publishes the messages as one string, one message
        /// per line with the last line break trimmed. Any exception is swallowed and leaves
        /// ValidationErrorMessage unchanged; the finally block always clears gettingIsValid, so
        /// later row edits can validate again.
        /// </summary>
        public override void GetIsValid()
        {
            gettingIsValid = true;
            try
            {
                List<string> ErrorMessages = new List<string>();
                string path = "";
                GetIsValid(ref ErrorMessages, path, 0);

                string ErrorMessage = "";
                foreach (string s in ErrorMessages)
                {
                    ErrorMessage += s + "\r\n";
                }

                ValidationErrorMessage = ErrorMessage.Trim();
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
        /// Gives each row a path prefix made of the custom limit label and a 1-based index, so a
        /// message from the second row carries a prefix ending in (2)&gt;. The &amp;= operator
        /// evaluates every row even after one fails, so all messages are collected, and the result
        /// is true only if every row is valid.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool retval = true;

            path += Properties.Resources.CustomLimit + ">";

            int i = 1;
            foreach (DataPointViewModel vm in CustomLimitPoints)
            {
                retval &= vm.GetIsValid(ref ErrorMessages, path + $"{Properties.Resources.Index}({i})>");
                i++;
            }

            return retval;
        }

        /// <summary>
        /// Printout layout: title, header table, an empty details section, then a print-styled plot
        /// with the two marker labels.
        /// </summary>
        public FlowDocument GetPrintDoc()
        {
            FlowDocument retval = CreateDocument(Properties.Resources.ScanPrintoutTitle);

            retval.Blocks.Add(Scan.Header.HeaderPrintout(Scan.HeaderItems));

            Section details = new Section();
            retval.Blocks.Add(details);

            // BuildPlotModel(true) gives dark text on white and leaves the screen series and axes
            // in their fields.
            Tab.AddPlotToDocument(retval, Header, BuildPlotModel(true), Scan.Marker1Label, Scan.Marker2Label);

            return retval;
        }

        /// <summary>
        /// print switches to dark text on a white background. A print plot leaves scanSeries,
        /// customLimitSeries and the axis fields on the screen plot.
        /// </summary>
        PlotModel BuildPlotModel(bool print)
        {
            // Saves the screen plot's series and axes so a print build can restore them at the
            // end.
            var screenFields = (scanSeries, customLimitSeries, oxyPlotXAxis, oxyPlotYAxis);
            var scanColor = OxyColor.FromRgb(255, 0, 0);
            var backgroundColor = OxyColor.FromRgb(37, 37, 37);
            var smoothColor = OxyColor.FromRgb(255, 255, 0);
            var strokeColor = OxyColor.FromRgb(255, 255, 255);
            var strokePrintColor = OxyColor.FromRgb(37, 37, 37);

            // Screen default is white text on dark grey; print swaps this to dark grey text on
            // white.
            var foregroundColor = strokeColor;
            var backgroundColorTemp = backgroundColor;
            if (print)
            {
                foregroundColor = strokePrintColor;
                backgroundColorTemp = OxyColor.FromRgb(255, 255, 255);
            }

            var retval = new PlotModel
            {
                PlotAreaBorderColor = foregroundColor,
                Legends = { new OxyPlot.Legends.Legend { TextColor = foregroundColor } },
                Title = "Scan",
                TextColor = foregroundColor
            };

            // The frequency axis spans exactly from the header's start frequency to its stop
            // frequency.
            oxyPlotXAxis = new OxyPlot.Axes.LinearAxis()
            {
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                Maximum = Scan.Header.StopFrequency.Value,
                Minimum = Scan.Header.StartFrequency.Value,
                Title = FrequencyColumnHeading,
                TextColor = foregroundColor,
                TicklineColor = foregroundColor
            };

            // The level axis spans the scan's level limits.
            oxyPlotYAxis = new OxyPlot.Axes.LinearAxis()
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                Maximum = Scan.Limits.MaxLevel,
                Minimum = Scan.Limits.MinLevel,
                Title = LevelColumnHeading,
                TextColor = foregroundColor,
                TicklineColor = foregroundColor
            };

            oxyPlotXAxis.TitleColor = foregroundColor;
            oxyPlotYAxis.TitleColor = foregroundColor;

            retval.Axes.Add(oxyPlotYAxis);
            retval.Axes.Add(oxyPlotXAxis);


            retval.Background = backgroundColorTemp;

            // The tracker shows the series title, then the x axis title and value to three
            // decimals, then the y axis title and value to one decimal. No interpolation, so the
            // tracker reports only measured points.
            scanSeries = new LineSeries()
            {
                Title = "Scan",
                Color = scanColor,
                CanTrackerInterpolatePoints = false,
                LineStyle = LineStyle.Solid,
                Background = backgroundColorTemp,
                MarkerType = MarkerType.None,
                MarkerStroke = scanColor,
                TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}",
                ItemsSource = Points
            };

            // Annotations are added only for markers the scan has: yellow for the first, cyan for
            // the second.
            if (Scan.Marker1 != null)
            {
                OxyPlot.Annotations.PointAnnotation marker1 = new OxyPlot.Annotations.PointAnnotation()
                {
                    X = Scan.Marker1.Frequency,
                    Y = Scan.Marker1.Value,
                    Stroke = OxyColor.FromRgb(255, 255, 0),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(255, 255, 0),
                    TextColor = OxyColor.FromRgb(255, 255, 0)
                };

                retval.Annotations.Add(marker1);
            }

            if (Scan.Marker2 != null)
            {
                OxyPlot.Annotations.PointAnnotation marker2 = new OxyPlot.Annotations.PointAnnotation()
                {
                    X = Scan.Marker2.Frequency,
                    Y = Scan.Marker2.Value,
                    Stroke = OxyColor.FromRgb(0, 255, 255),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(0, 255, 255),
                    TextColor = OxyColor.FromRgb(0, 255, 255)
                };

                retval.Annotations.Add(marker2);
            }

            // Mapping turns each TracePoint into an OxyPlot point of its frequency and value.
            scanSeries.Mapping = (item) => new OxyPlot.DataPoint(((TracePoint)item).Frequency, ((TracePoint)item).Value);
            retval.Series.Add(scanSeries);

            // Dashed yellow line with square markers, visible only if ShowCustomLimit is already
            // on; its tracker text adds a hint that Ctrl + drag moves a point.
            customLimitSeries = new LineSeries()
            {
                Title = Properties.Resources.GraphCustomLimitSeriesTitle,
                Color = smoothColor,
                CanTrackerInterpolatePoints = true,
                LineStyle = LineStyle.Dash,
                Background = backgroundColorTemp,
                MarkerType = MarkerType.Square,
                MarkerStroke = smoothColor,
                IsVisible = ShowCustomLimit,
                TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}\r\n(Ctrl + Drag to move)"
            };

            // A drag starts only on this series, but move and up are also hooked on the whole plot
            // below, so a drag keeps tracking when the pointer leaves the line.
            customLimitSeries.MouseDown += OxyPlotSeries_MouseDown;
            customLimitSeries.MouseMove += OxyPlot_MouseMove;
            customLimitSeries.MouseUp += OxyPlot_MouseUp;

            // Binds the existing custom limit rows when a plot is built after a custom limit
            // exists, as happens for printouts.
            if (CanShowCustomLimit)
            {
                customLimitSeries.ItemsSource = CustomLimitPoints;
                customLimitSeries.Mapping = (item) => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue, ((DataPointViewModel)item).LevelValue);
            }

            retval.Series.Add(customLimitSeries);

            retval.MouseMove += OxyPlot_MouseMove;
            retval.MouseUp += OxyPlot_MouseUp;

            // Restores the screen fields so later edits keep acting on the plot shown in the tab.
            if (print)
            {
                (scanSeries, customLimitSeries, oxyPlotXAxis, oxyPlotYAxis) = screenFields;
            }
            return retval;
        }

        /// <summary>
        /// Starts a drag on the custom limit rows; nothing happens before a custom limit exists.
        /// </summary>
        private void OxyPlotSeries_MouseDown(object? sender, OxyMouseDownEventArgs e)
        {
            if (CustomLimitPoints != null)
            {
                DragStart(e, CustomLimitPoints);
            }
        }

        /// <summary>
        /// Passes the pointer event, the screen plot and the custom limit's Limits to DragMove
        /// while a custom limit exists.
        /// </summary>
        private void OxyPlot_MouseMove(object? sender, OxyMouseEventArgs e)
        {
            if (CustomLimit != null)
            {
                DragMove(PlotModel, CustomLimit.Limits, e);
            }
        }

        /// <summary>
        /// Ends the drag on the model limit and its rows, then tells the view the rows changed.
        /// </summary>
        private void OxyPlot_MouseUp(object? sender, OxyMouseEventArgs e)
        {
            if (CustomLimit != null)
            {
                DragEnd(PlotModel, CustomLimit, CustomLimitPoints);
                OnPropertyChanged("CustomLimitPoints");
            }
        }

        /// <summary>
        /// These four checks always allow the scan-to-limit commands.
        /// </summary>
        public static bool CanScanAsNewLimit()
        {
            return true;
        }

        public static bool CanScanAsNewEnvelopedLimit()
        {
            return true;
        }

        public static bool CanScanAsCustomLimit()
        {
            return true;
        }

        public static bool CanScanAsCustomLimitEnveloped()
        {
            return true;
        }

        /// <summary>
        /// The bool argument is false for the plain limit and true for the enveloped variant; both
        /// use the scan's display unit, its header and LimitFilePoints.
        /// </summary>
        public void ScanAsNewLimit()
        {
            AddAsTab(BuildLimitFromScan(Scan, false, Scan.Header.DisplayUnit, Scan.Header, LimitFilePoints));
        }

        public void ScanAsNewEnvelopedLimit()
        {
            AddAsTab(BuildLimitFromScan(Scan, true, Scan.Header.DisplayUnit, Scan.Header, LimitFilePoints));
        }

        /// <summary>
        /// Order matters: CustomLimit must be set before BuildCustomLimitPointsVMs, which reads its
        /// DataPoints and adds rows through the CustomLimitPoints getter that returns null while
        /// CustomLimit is null. ShowCustomLimit comes last, so the line appears once its rows are
        /// bound.
        /// </summary>
        public void ScanAsCustomLimit()
        {
            CanShowCustomLimit = true;
            CustomLimit = BuildLimitFromScan(Scan, false, Scan.Header.DisplayUnit, Scan.Header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        /// <summary>
        /// Same steps as ScanAsCustomLimit, with the enveloped build.
        /// </summary>
        public void ScanAsCustomLimitEnveloped()
        {
            CanShowCustomLimit = true;
            CustomLimit = BuildLimitFromScan(Scan, true, Scan.Header.DisplayUnit, Scan.Header, LimitFilePoints);
            BuildCustomLimitPointsVMs();
            ShowCustomLimit = true;
        }

        /// <summary>
        /// Building a limit file from the custom limit, and saving it, are allowed once a custom
        /// limit has been built.
        /// </summary>
        bool CanCustomLimitAsNewLimit()
        {
            return CanShowCustomLimit;
        }

        /// <summary>
        /// Hands the custom limit to BuildLimitFile from the base class.
        /// </summary>
        void CustomLimitAsNewLimit()
        {
            BuildLimitFile(CustomLimit);
        }

        public bool CanCustomLimitSaveAs()
        {
            return CanShowCustomLimit;
        }

        public void CustomLimitSaveAs()
        {
            CustomLimitSaveAs(CustomLimit);
        }

        /// <summary>
        /// After a drag both lists are sorted again, model points first and then rows, so the table
        /// and plot refresh with the two still aligned.
        /// </summary>
        public void DragStop()
        {
            if (CustomLimit != null)
            {
                CustomLimit.SortPoints();
                SortDataPoints(CustomLimitPoints);
                OnPropertyChanged("CustomLimitPoints");
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Stores a clone, so later edits to the source row don't change what is pasted, then
        /// raises the paste command's state.
        /// </summary>
        public void OnCustomCopyRow()
        {
            if (CanCustomCopyRow)
            {
                copiedRow = CustomLimitPoints[SelectedRow].Clone();
                CustomPasteRowCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Only frequency and level are pasted and the row's other settings stay. Both lists are
        /// then sorted again, as after a drag.
        /// </summary>
        public void OnCustomPasteRow()
        {
            if (CanCustomPasteRow)
            {
                CustomLimitPoints[SelectedRow].FrequencyValue = copiedRow.FrequencyValue;
                CustomLimitPoints[SelectedRow].LevelValue = copiedRow.LevelValue;

                CustomLimit.SortPoints();
                SortDataPoints(CustomLimitPoints);
                OnPropertyChanged("CustomLimitPoints");
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Removes the same index from the rows and the model points to keep them aligned, then
        /// keeps a selection: the same index if rows remain after it, otherwise the new last row.
        /// E.g. 3 rows with row 2 selected: 2 rows remain and row 1 is selected; deleting the only
        /// row leaves -1.
        /// </summary>
        public void OnCustomDeleteRow()
        {
            if (CanCustomDeleteRow)
            {
                int row = SelectedRow;

                CustomLimitPoints.RemoveAt(row);
                CustomLimit.DataPoints.RemoveAt(row);

                if (row >= CustomLimitPoints.Count)
                {
                    SelectedRow = CustomLimitPoints.Count - 1;
                }
                else
                {
                    SelectedRow = row;
                }
            }
        }

        /// <summary>
        /// Inserts a clone of the selected row at its index, which pushes the selected row down one
        /// place. The new row sits halfway between its neighbours: frequencies 100 and 200 give
        /// 150, and levels 40 and 60 give 50. Its frequency is marked not fixed, and its model
        /// point goes into customLimit.DataPoints at the same index.
        /// </summary>
        public void OnCustomInsertBeforeRow()
        {
            if (CanCustomInsertBeforeRow)
            {
                DataPointViewModel currentRow = CustomLimitPoints[SelectedRow];
                DataPointViewModel vm = currentRow.Clone();
                DataPointViewModel previousRow = CustomLimitPoints[SelectedRow - 1];
                vm.FrequencyIsFixed = false;
                vm.FrequencyValue = (previousRow.FrequencyValue + currentRow.FrequencyValue) / 2;
                vm.LevelValue = (previousRow.LevelValue + currentRow.LevelValue) / 2;

                CustomLimitPoints.Insert(SelectedRow, vm);
                customLimit.DataPoints.Insert(SelectedRow, vm.Point);
            }
        }

        /// <summary>
        /// Inserts a clone after the selected row, midway to the next one: frequencies 200 and 300
        /// give 250. Row and model point both go in at SelectedRow + 1.
        /// </summary>
        public void OnCustomInsertAfterRow()
        {
            if (CanCustomInsertAfterRow)
            {
                DataPointViewModel currentRow = CustomLimitPoints[SelectedRow];
                DataPointViewModel vm = currentRow.Clone();
                DataPointViewModel nextRow = CustomLimitPoints[SelectedRow + 1];
                vm.FrequencyIsFixed = false;
                vm.FrequencyValue = (nextRow.FrequencyValue + currentRow.FrequencyValue) / 2;
                vm.LevelValue = (nextRow.LevelValue + currentRow.LevelValue) / 2;

                CustomLimitPoints.Insert(SelectedRow + 1, vm);
                customLimit.DataPoints.Insert(SelectedRow + 1, vm.Point);
            }
        }

        /// <summary>
        /// Applies the offset to the model limit through LimitPattern.LevelShift and redraws,
        /// guarded by the same range check the command uses.
        /// </summary>
        public void OnCustomLevelShift()
        {
            if (CanCustomLevelShift)
            {
                CustomLimit.LevelShift(levelShift);
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Builds one row view model per model point, in the same order, then binds the series to
        /// them. The collection is assigned empty before rows are added, so each Add passes through
        /// CustomLimitPoints_CollectionChanged and hooks that row's PropertyChanged.
        /// </summary>
        internal void BuildCustomLimitPointsVMs()
        {
            CustomLimitPoints = new ObservableCollection<DataPointViewModel>();
            foreach (Models.DataPoint dp in CustomLimit.DataPoints)
            {
                CustomLimitPoints.Add(new DataPointViewModel(dp));
            }
            customLimitSeries.ItemsSource = CustomLimitPoints;
            customLimitSeries.Mapping = (item) => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue, ((DataPointViewModel)item).LevelValue);
            OnPropertyChanged("CustomLimitPoints");
        }

        /// <summary>
        /// Always returns false; scans are written through SaveAs.
        /// </summary>
        public override bool Save()
        {
            return false;
        }

        /// <summary>
        /// Any exception from the model's SaveAs becomes a warning box and a false result.
        /// </summary>
        public override bool SaveAs(string filename)
        {
            try
            {
                Scan.SaveAs(filename);
                return true;
            }
            catch
            {
                MessageBoxViewModel mb = new MessageBoxViewModel("", "")
                {
                    Caption = Properties.Resources.ErrorSave,
                    Message = Properties.Resources.ScanSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };
                mb.Show(Dialogs);
            }

            return false;
        }

        /// <summary>
        /// Same pattern as SaveAs for export; the message box reuses the scan save error text.
        /// </summary>
        public override bool Export(string filename)
        {
            try
            {
                Scan.Export(filename);
                return true;
            }
            catch
            {
                MessageBoxViewModel mb = new MessageBoxViewModel("", "")
                {
                    Caption = Properties.Resources.ErrorExport,
                    Message = Properties.Resources.ScanSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                };
                mb.Show(Dialogs);
            }

            return false;
        }

        /// <summary>
        /// A mouse release reported to the tab ends any drag through DragStop.
        /// </summary>
        public override void MouseUp()
        {
            DragStop();
        }

        public override void MouseDown()
        {

        }
    }
}
