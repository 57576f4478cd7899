/*
 * Backs a tab for editing a limit pattern, a list of frequency and level points shown both as grid
 * rows in Points and as a red line in an OxyPlot chart. Each of the three constructors gets a
 * LimitPattern model (parsed from file text, passed in, or generated from dialog values), wraps
 * every model point in a DataPointViewModel, and builds the plot with Points as its items source.
 * The row commands edit Points and the model's DataPoints at the same index and then re-sort both,
 * so the two lists must stay index-aligned. Chart dragging goes through the base DragStart,
 * DragMove and DragEnd helpers. Saving, exporting and level shifting are handed to the model, and
 * failures are reported in message boxes.
 */
using SoldaNex.Models;
using OxyPlot.Annotations;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SoldaNex.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Resources;
using FileStream = System.IO.FileStream;
using Point = System.Drawing.Point;
using SizeF = System.Drawing.SizeF;

namespace SoldaNex.ViewModels
{
    public class LimitPatternViewModel : Tab, IDataErrorInfo, INotifyDataErrorInfo
    {
        /// <summary>
        /// Model that save, export, level shift and sorting act on; the row commands keep its
        /// DataPoints list in step with Points, index for index.
        /// </summary>
        private readonly LimitPattern limitPattern;

        /// <summary>
        /// Offset applied by OnLevelShift, checked against the level limits by CanLevelShift.
        /// </summary>
        private double levelShift;

        /// <summary>
        /// Only read through CanSave, where it is OR'ed with IsValid.
        /// </summary>
        private bool canSave;

        /// <summary>
        /// Every constructor sets this to true once the plot is built.
        /// </summary>
        private bool isValid;

        private ObservableCollection<DataPointViewModel> points;

        /// <summary>
        /// Clone taken by OnCopyRow; it stays null until the first copy, which keeps paste
        /// disabled.
        /// </summary>
        private DataPointViewModel copiedRow;

        /// <summary>
        /// Index into Points. It is not range-checked on set, so the Can* properties compare it
        /// against Points.Count before any row is touched.
        /// </summary>
        private int selectedRow;

        private PlotModel plotModel;

        /// <summary>
        /// Parses the file text into a model, forwarding the import flag, and takes the tab name
        /// from the file name without extension, so "a1.csv" becomes "a1".
        /// </summary>
        public LimitPatternViewModel(string filename, string fileString, LevelUnits levelUnits, MainWindowViewModel mainVM, bool import) : base(mainVM)
        {
            limitPattern = LimitPattern.LoadFromString(fileString, filename, levelUnits, false, import);

            Points = new ObservableCollection<DataPointViewModel>();
            // The handler is attached before the points are added, so Points_CollectionChanged
            // hooks PropertyChanged on every initial row as well as on later inserts.
            Points.CollectionChanged += Points_CollectionChanged;
            foreach (SoldaNex.Models.DataPoint p in limitPattern.DataPoints)
            {
                Points.Add(new DataPointViewModel(p));
            }

            Name = System.IO.Path.GetFileNameWithoutExtension(filename);

            // Must run after Points is filled, because the series uses Points as its ItemsSource.
            // Until this runs, PlotModel is null, which is why the collection handler uses a
            // null-conditional redraw.
            BuildPlotModel();
            isValid = true;
        }

        /// <summary>
        /// Wraps an already loaded model. The tab name comes from the model's Filename.
        /// </summary>
        public LimitPatternViewModel(LimitPattern limitPattern, MainWindowViewModel mainVM) : base(mainVM)
        {
            this.limitPattern = limitPattern;

            Points = new ObservableCollection<DataPointViewModel>();
            Points.CollectionChanged += Points_CollectionChanged;
            foreach (SoldaNex.Models.DataPoint p in limitPattern.DataPoints)
            {
                Points.Add(new DataPointViewModel(p));
            }

            Name = System.IO.Path.GetFileNameWithoutExtension(this.limitPattern.Filename);

            BuildPlotModel();
            isValid = true;
        }

        /// <summary>
        /// Generates a fresh model from start and stop frequency, level, point count and units,
        /// forwarding isNew to the model.
        /// </summary>
        public LimitPatternViewModel(string name, double startFrequency, double stopFrequency, Hertz frequencyUnits, double level, int points, LevelUnits levelUnits, bool isNew, MainWindowViewModel mainVM) : base(mainVM)
        {
            limitPattern = new LimitPattern(name, startFrequency, stopFrequency, frequencyUnits, level, points, levelUnits, isNew);
            Points = new ObservableCollection<DataPointViewModel>();
            Points.CollectionChanged += Points_CollectionChanged;
            foreach (SoldaNex.Models.DataPoint p in limitPattern.DataPoints)
            {
                Points.Add(new DataPointViewModel(p));
            }

            Name = name;

            BuildPlotModel();
            isValid = true;
        }

        /// <summary>
        /// Drops references to the rows, the copied row and the plot when the object is finalized.
        /// </summary>
        ~LimitPatternViewModel()
        {
            points = null;
            copiedRow = null;
            plotModel = null;
        }

        /// <summary>
        /// Creates a new limit pattern using the "New File" dialog.
        /// </summary>
        public static void NewLimitPatternViewModel(MainWindowViewModel mainVM)
        {
            // Each callback closes the dialog. Only OnOk also builds a view model from the entered
            // name, frequency range, units, level and point count, and then opens it as a new tab.
            NewFileDialogViewModel dialog = new NewFileDialogViewModel(true, FileType.LimitPattern, mainVM)
            {
                Title = Resources.LimitPatternNewTitle,
                OnOk = delegate (NewFileDialogViewModel sender)
                {
                    LimitPatternViewModel lp = new LimitPatternViewModel(sender.Name, sender.StartFrequency, sender.StopFrequency, sender.FrequencyUnits, sender.Level, sender.Points, sender.LevelUnits, true, mainVM);
                    sender.Close();
                    mainVM.AddTab(lp);
                },
                OnCancel = delegate (NewFileDialogViewModel sender)
                {
                    sender.Close();
                },
                OnImport = delegate (NewFileDialogViewModel sender)
                {
                    sender.Close();
                },
                OnCloseRequest = delegate (NewFileDialogViewModel sender)
                {
                    sender.Close();
                }
            };

            dialog.Show();
        }

        /// <summary>
        /// Shows an open-file picker that starts in the TABLES folder and uses the same CSV filter
        /// as saving.
        /// </summary>
        public static void LimitPatternViewModelFromFile(LevelUnits units, MainWindowViewModel mainVM)
        {
            string initialDirectory = GetFolderPath(mainVM, FolderName);

            OpenFileDialogViewModel dialog = new OpenFileDialogViewModel()
            {
                Title = Resources.LimitPatternOpenFileHeading,
                Filter = BuildSaveFileFilterPattern,
                Multiselect = false,
                InitialDirectory = initialDirectory
            };

            // This is a modal dialog, so the next statement will block until the dialog is closed
            if (dialog.Show(mainVM.Dialogs))
            {
                LimitPatternViewModel newLp = LimitPatternViewModelFromFile(dialog.FileName, units, mainVM);
                mainVM.AddTab(newLp);
            }
        }

        /// <summary>
        /// Reads the whole file and constructs the view model with import off. Any exception, from
        /// I/O or from parsing in the model, is caught, its message is shown, and null is returned.
        /// </summary>
        public static LimitPatternViewModel? LimitPatternViewModelFromFile(string filename, LevelUnits levelUnits, MainWindowViewModel mainVM)
        {
            try
            {
                string fileAsString = File.ReadAllText(filename);
                return new LimitPatternViewModel(filename, fileAsString, levelUnits, mainVM, false);
            }
            catch (Exception e)
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.CompensationTableOpenCaption,
                    Message = e.Message,
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                }.Show(mainVM.Dialogs);
            }

            return null;
        }

        /// <summary>
        /// Same flow as LimitPatternViewModelFromFile, but it passes import as true to the model
        /// loader and uses the import caption on error.
        /// </summary>
        public static LimitPatternViewModel? LimitPatternViewModelImportFromFile(string filename, LevelUnits levelUnits, MainWindowViewModel mainVM)
        {
            try
            {
                string fileAsString = File.ReadAllText(filename);
                return new LimitPatternViewModel(filename, fileAsString, levelUnits, mainVM, true);
            }
            catch (Exception e)
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.CompensationTableImportCaption,
                    Message = e.Message,
                    Image = MessageBoxImage.Question,
                    Buttons = MessageBoxButton.OK
                }.Show(mainVM.Dialogs);
            }

            return null;
        }

        /// <summary>
        /// Keeps item subscriptions matched to membership: added rows get ViewModel_PropertyChanged
        /// and removed rows lose it, so detached rows no longer raise it. The plot is then redrawn.
        /// </summary>
        private void Points_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataPointViewModel p in e.NewItems)
                {
                    p.PropertyChanged += ViewModel_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (DataPointViewModel p in e.OldItems)
                {
                    p.PropertyChanged -= ViewModel_PropertyChanged;
                }
            }

            // Null-conditional because the constructors add rows before BuildPlotModel has created
            // the plot.
            PlotModel?.InvalidatePlot(true);
        }

        /// <summary>
        /// Each get returns a new RelayCommand whose lambdas read the current state, so
        /// CanLevelShift is evaluated fresh on every can-execute query.
        /// </summary>
        public RelayCommand LevelShiftCommand
        {
            get { return new RelayCommand((p) => OnLevelShift(), (p) => CanLevelShift); }
        }

        public RelayCommand ResetZoomCommand
        {
            get { return new RelayCommand((p) => OnResetZoom()); }
        }

        public RelayCommand CopyRowCommand
        {
            get { return new RelayCommand((p) => OnCopyRow(), (p) => CanCopyRow); }
        }

        public RelayCommand PasteRowCommand
        {
            get { return new RelayCommand((p) => OnPasteRow(), (p) => CanPasteRow); }
        }

        public RelayCommand DeleteRowCommand
        {
            get { return new RelayCommand((p) => OnDeleteRow(), (p) => CanDeleteRow); }
        }

        public RelayCommand InsertBeforeRowCommand
        {
            get { return new RelayCommand((p) => OnInsertBeforeRow(), (p) => CanInsertBeforeRow); }
        }

        public RelayCommand InsertAfterRowCommand
        {
            get { return new RelayCommand((p) => OnInsertAfterRow(), (p) => CanInsertAfterRow); }
        }

        /// <summary>
        /// The three export commands pass the current PlotModel to the base export helpers.
        /// </summary>
        public RelayCommand ExportPNGCommand
        {
            get { return new RelayCommand((p) => OnExportPNG(PlotModel)); }
        }

        public RelayCommand ExportPDFCommand
        {
            get { return new RelayCommand((p) => OnExportPDF(PlotModel)); }
        }

        public RelayCommand ExportSVGCommand
        {
            get { return new RelayCommand((p) => OnExportSVG(PlotModel)); }
        }

        /// <summary>
        /// IDataErrorInfo indexer: it reports no per-column error for any column name.
        /// </summary>
        public override string this[string columnName]
        {
            get { return ""; }
        }

        public override bool CanExport
        {
            get { return true; }
        }

        public override bool CanPrint
        {
            get { return false; }
        }
        /// <summary>
        /// A shift is allowed only if the highest and lowest levels both stay inside [MinLevel,
        /// MaxLevel] after shifting, using the Limits of the first point. Since every other point
        /// lies between those two, checking them covers all rows. Example: levels 10 to 40 with
        /// limits -20 to 60; a shift of 25 gives 65 &gt; 60, so it is refused, while a shift of 15
        /// gives 25 to 55, so it is allowed.
        /// </summary>
        public bool CanLevelShift
        {
            get
            {
                if (Points == null || Points.Count == 0)
                    return false;

                double maxLevel = Points.Max(p => p.LevelValue);
                double minLevel = Points.Min(p => p.LevelValue);

                return Points.Count > 0 && (maxLevel + LevelShift <= Points[0].Point.Limits.MaxLevel) && (maxLevel + LevelShift >= Points[0].Point.Limits.MinLevel) && (minLevel + LevelShift <= Points[0].Point.Limits.MaxLevel) && (minLevel + LevelShift >= Points[0].Point.Limits.MinLevel);
            }
        }

        /// <summary>
        /// Null, matching CanPrint being false.
        /// </summary>
        public override FlowDocument DocumentView
        {
            get { return null; }
        }

        public LimitPattern LimitPattern
        {
            get { return limitPattern; }
        }

        /// <summary>
        /// Re-raises can-execute so the shift button follows the limit check as the value is typed.
        /// </summary>
        public double LevelShift
        {
            get { return levelShift; }
            set
            {
                levelShift = value;
                OnPropertyChanged(nameof(LevelShift));
                LevelShiftCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True whenever IsValid is true. Setting it to false therefore changes nothing while the
        /// content is valid.
        /// </summary>
        public override bool CanSave
        {
            get { return canSave || IsValid; }
            set
            {
                canSave = value;
                OnPropertyChanged(nameof(CanSave));
            }
        }

        public override bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public override bool CanClose
        {
            get { return true; }
        }

        /// <summary>
        /// Column and axis title, with the model's level units appended in parentheses.
        /// </summary>
        public string LevelColumnHeading
        {
            get { return $"{Resources.LimitPatternLevelColumnHeading} ({limitPattern.Level.Units})"; }
        }

        public string FrequencyColumnHeading
        {
            get { return $"{Resources.LimitPatternFrequencyColumnHeading} ({limitPattern.StartFrequency.Units})"; }
        }

        /// <summary>
        /// The constructors attach CollectionChanged after assigning this property; the setter
        /// itself attaches nothing. It also notifies CanSave.
        /// </summary>
        public ObservableCollection<DataPointViewModel> Points
        {
            get { return points; }
            set
            {
                points = value;
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(Points));
            }
        }

        public override string Header
        {
            get { return $"{Resources.LimitPatternHeader} {Name}"; }
        }

        public override string ToolTip
        {
            // Shows the validation message while it is visible, and otherwise the model's file
            // path.
            get { return ValidationErrorMessageVisible ? ValidationErrorMessage : limitPattern.Filename; }
        }

        public override bool HasChanged
        {
            get { return limitPattern.Changed(); }
        }

        public override string SaveTitle
        {
            get { return Resources.LimitPatternSaveTitle; }
        }

        public override string SaveAsTitle
        {
            get { return Resources.LimitPatternSaveAsTitle; }
        }

        public override string SaveFileFilterPattern
        {
            get { return BuildSaveFileFilterPattern; }
        }

        /// <summary>
        /// The dialog shows "(*.csv)", but the real pattern lists one mask per allowed first
        /// character (letters, digits, '-' and '_'). Only CSV files whose names start with one of
        /// these are listed.
        /// </summary>
        public static string BuildSaveFileFilterPattern
        {
            get { return $"{Resources.LimitPatternSaveFileName} (*.csv)|a*.csv;b*.csv;c*.csv;d*.csv;e*.csv;f*.csv;g*.csv;h*.csv;i*.csv;j*.csv;k*.csv;l*.csv;m*.csv;n*.csv;o*.csv;p*.csv;q*.csv;r*.csv;s*.csv;t*.csv;u*.csv;v*.csv;w*.csv;x*.csv;y*.csv;z*.csv;1*.csv;2*.csv;3*.csv;4*.csv;5*.csv;6*.csv;7*.csv;8*.csv;9*.csv;0*.csv;-*.csv;_*.csv;"; }
        }

        public override string DefaultFileFolder
        {
            get { return BuildDefaultFileFolder; }
        }

        /// <summary>
        /// Resolves the TABLES folder through the base GetFolderPath.
        /// </summary>
        public string BuildDefaultFileFolder
        {
            get { return GetFolderPath(mainVM, FolderName); }
        }

        public static string FolderName
        {
            get { return "TABLES"; }
        }

        public override string SaveFileDefaultName
        {
            get { return Resources.LimitPatternSaveDefaultFileName; }
        }

        public override bool New
        {
            get { return limitPattern.New; }
        }

        public bool CanCopyRow
        {
            get { return SelectedRow >= 0 && SelectedRow < Points.Count; }
        }

        public bool CanPasteRow
        {
            // Pasting also needs a row copied earlier.
            get { return copiedRow != null && SelectedRow >= 0 && SelectedRow < Points.Count; }
        }
        public bool CanDeleteRow
        {
            get { return SelectedRow >= 0 && SelectedRow < Points.Count; }
        }

        public bool CanInsertBeforeRow
        {
            // Insert-before averages the selected row with the one above it, so row 0 is excluded.
            // The count must also stay below MaxPoints, since the insert adds a row.
            get { return SelectedRow > 0 && Points.Count > 1 && Points.Count < limitPattern.Limits.MaxPoints; }
        }

        public bool CanInsertAfterRow
        {
            // Insert-after averages the selected row with the one below it, so a row must be
            // selected and the last row cannot be used. The count must also stay below MaxPoints.
            get { return SelectedRow >= 0 && SelectedRow < Points.Count - 1 && Points.Count > 1 && Points.Count < limitPattern.Limits.MaxPoints; }
        }

        /// <summary>
        /// Every row command depends on the selection, so each one is told to re-query can-execute.
        /// </summary>
        public override int SelectedRow
        {
            get { return selectedRow; }
            set
            {
                selectedRow = value;
                InsertBeforeRowCommand.RaiseCanExecuteChanged();
                InsertAfterRowCommand.RaiseCanExecuteChanged();
                CopyRowCommand.RaiseCanExecuteChanged();
                PasteRowCommand.RaiseCanExecuteChanged();
                DeleteRowCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(SelectedRow));
            }
        }

        public PlotModel PlotModel
        {
            get { return plotModel; }
            set
            {
                plotModel = value;
                OnPropertyChanged(nameof(PlotModel));
            }
        }

        /// <summary>
        /// Collects all row messages, joins them with CRLF and trims the trailing break. For
        /// example, ["a", "b"] becomes "a\r\nb". Any exception is swallowed and leaves the previous
        /// message in place. The finally block clears gettingIsValid whatever happens.
        /// </summary>
        public override void GetIsValid()
        {
            gettingIsValid = true;
            try
            {
                List<string> errorMessages = new List<string>();
                string path = "";
                GetIsValid(ref errorMessages, path);

                string s = "";
                foreach (var item in errorMessages)
                    s += item + "\r\n";
                s = s.Trim();
                ValidationErrorMessage = s;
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
        /// Builds a breadcrumb path per row, such as LimitPattern&gt;Index(1)&gt;, numbering rows
        /// from 1. The &amp;= always evaluates its right side, so every row is validated and adds
        /// its messages even after one fails. An empty Points returns true.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool isValid = true;

            path += Resources.LimitPattern + ">";

            int count = 1;
            foreach (DataPointViewModel item in Points)
            {
                isValid &= item.GetIsValid(ref ErrorMessages, path + $"{Resources.Index}({count})>");
                ++count;
            }

            return isValid;
        }

        /// <summary>
        /// A press on the line series starts a drag over the current rows.
        /// </summary>
        private void OxyPlotSeries_MouseDown(object? sender, OxyMouseDownEventArgs e)
        {
            if (Points != null)
            {
                DragStart(e, Points);
            }
        }

        /// <summary>
        /// Hooked to both the series and the model, so moves anywhere on the plot reach DragMove
        /// with the pattern's level limits.
        /// </summary>
        private void OxyPlot_MouseMove(object? sender, OxyMouseEventArgs e)
        {
            if (LimitPattern != null)
            {
                DragMove(PlotModel, LimitPattern.Limits, e);
            }
        }

        /// <summary>
        /// Hooked to both the series and the model. It finishes the drag on the model and rows,
        /// then notifies the grid.
        /// </summary>
        private void OxyPlot_MouseUp(object? sender, OxyMouseEventArgs e)
        {
            DragEnd(PlotModel, LimitPattern, Points);
            OnPropertyChanged(nameof(Points));
        }

        /// <summary>
        /// The X axis spans the pattern's start to stop frequency, and the Y axis spans the level
        /// limits. The series casts each Points item to DataPointViewModel to get its frequency and
        /// level.
        /// </summary>
        private void BuildPlotModel()
        {
            OxyColor red = OxyColor.FromRgb(255, 0, 0);
            OxyColor white = OxyColor.FromRgb(255, 255, 255);
            OxyColor dark = OxyColor.FromRgb(37, 37, 37);

            PlotModel newPlotModel = new PlotModel
            {
                PlotAreaBorderColor = white,
                Legends = { new OxyPlot.Legends.Legend { TextColor = white } },
                Title = Resources.LimitPattern,
                TextColor = white,
                Background = dark
            };

            double start = LimitPattern.StartFrequency.Value;
            double stop = LimitPattern.StopFrequency.Value;

            oxyPlotXAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Maximum = stop,
                Minimum = start,
                Title = FrequencyColumnHeading,
                TextColor = white,
                TicklineColor = white
            };

            oxyPlotYAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Maximum = LimitPattern.Limits.MaxLevel,
                Minimum = LimitPattern.Limits.MinLevel,
                Title = LevelColumnHeading,
                TextColor = white,
                TicklineColor = white
            };

            oxyPlotXAxis.TitleColor = white;
            oxyPlotYAxis.TitleColor = white;

            newPlotModel.Axes.Add(oxyPlotYAxis);
            newPlotModel.Axes.Add(oxyPlotXAxis);

            // In the tracker text, {0} is the series title, {1} and {3} are the axis titles, {2}
            // is the frequency shown to three decimals, and {4} is the level shown to one decimal.
            LineSeries limitsSeries = new LineSeries
            {
                // For moving points, we want to disable interpolation, as OxyPlot seems to get a little confused when the plotted data
                // changes quickly
                Title = Resources.LimitPattern,
                Color = red,
                CanTrackerInterpolatePoints = false,
                LineStyle = LineStyle.Solid,
                Background = dark,
                MarkerType = MarkerType.Circle,
                MarkerStroke = red,
                TrackerFormatString = "{0}\r\n{1}: {2:#.###}\r\n{3}: {4:#.#}\r\n(Ctrl + Drag to move)"
            };

            limitsSeries.MouseDown += OxyPlotSeries_MouseDown;
            limitsSeries.MouseMove += OxyPlot_MouseMove;
            limitsSeries.MouseUp += OxyPlot_MouseUp;

            // Bound to the collection instance itself, so inserts and deletes appear once
            // InvalidatePlot(true) re-reads the items.
            limitsSeries.ItemsSource = Points;

            limitsSeries.Mapping = item => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue, ((DataPointViewModel)item).LevelValue);
            newPlotModel.Series.Add(limitsSeries);

            newPlotModel.MouseMove += OxyPlot_MouseMove;
            newPlotModel.MouseUp += OxyPlot_MouseUp;

            PlotModel = newPlotModel;
        }

        private void OnResetZoom()
        {
            // Returns both axes to their configured ranges, the frequency span and the level
            // limits.
            PlotModel.ResetAllAxes();
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Sorts the model only when validation produces no messages, so an invalid dragged point
        /// stays where it was dropped. Unlike paste and insert, Points is not re-sorted here.
        /// </summary>
        public void DragStop()
        {
            List<String> errorMessages = new List<String>();
            GetIsValid(ref errorMessages, "");

            if (errorMessages.Count == 0)
            {
                LimitPattern.SortPoints();
                PlotModel.InvalidatePlot(true);
            }
        }

        public void OnCopyRow()
        {
            if (CanCopyRow)
            {
                // A clone, so later edits to the source row do not change what gets pasted.
                copiedRow = Points[SelectedRow].Clone();
                PasteRowCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Overwrites the selected row's frequency and level. The new frequency can change the
        /// row's position, so the model and Points are both re-sorted before redrawing.
        /// </summary>
        public void OnPasteRow()
        {
            if (CanPasteRow)
            {
                Points[SelectedRow].Frequency = copiedRow.Frequency;
                Points[SelectedRow].Level = copiedRow.Level;
                LimitPattern.SortPoints();
                SortDataPoints(points);
                OnPropertyChanged(nameof(Points));
                PlotModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Removes the same index from Points and the model. The selection is clamped: with 5 rows,
        /// deleting index 4 leaves the selection at 3, while deleting index 2 keeps it at 2, which
        /// now holds the next row. Deleting the last remaining row sets it to -1.
        /// </summary>
        public void OnDeleteRow()
        {
            if (CanDeleteRow)
            {
                int row = SelectedRow;
                Points.RemoveAt(row);
                limitPattern.DataPoints.RemoveAt(row);
                if (row >= Points.Count)
                {
                    SelectedRow = Points.Count - 1;
                }
                else
                {
                    SelectedRow = row;
                }
            }
        }

        /// <summary>
        /// Clones the current row so its other settings carry over, then places it at the midpoint
        /// of the previous and current rows. For example, previous 100 / -10 and current 200 / -20
        /// give 150 / -15. The frequency is unfixed so the new row can be edited.
        /// </summary>
        public void OnInsertBeforeRow()
        {
            if (CanInsertBeforeRow)
            {
                DataPointViewModel current = Points[SelectedRow];
                DataPointViewModel newRow = current.Clone();
                DataPointViewModel previous = Points[SelectedRow - 1];
                newRow.FrequencyIsFixed = false;
                newRow.FrequencyValue = (previous.FrequencyValue + current.FrequencyValue) / 2;
                newRow.LevelValue = (previous.LevelValue + current.LevelValue) / 2;
                // Inserted at the selected index in both lists, so it lands before the current
                // row. Sorting then keeps frequencies ordered.
                Points.Insert(SelectedRow, newRow);
                limitPattern.DataPoints.Insert(SelectedRow, newRow.Point);
                limitPattern.SortPoints();
                SortDataPoints(points);
                OnPropertyChanged(nameof(Points));
                PlotModel.InvalidatePlot(true);
            }
        }

        public void OnInsertAfterRow()
        {
            if (CanInsertAfterRow)
            {
                // Same as insert-before, except it averages with the following row and inserts at
                // SelectedRow + 1.
                DataPointViewModel current = Points[SelectedRow];
                DataPointViewModel newRow = current.Clone();
                DataPointViewModel next = Points[SelectedRow + 1];
                newRow.FrequencyIsFixed = false;
                newRow.FrequencyValue = (next.FrequencyValue + current.FrequencyValue) / 2;
                newRow.LevelValue = (next.LevelValue + current.LevelValue) / 2;
                Points.Insert(SelectedRow + 1, newRow);
                limitPattern.DataPoints.Insert(SelectedRow + 1, newRow.Point);
                limitPattern.SortPoints();
                SortDataPoints(points);
                OnPropertyChanged(nameof(Points));
                PlotModel.InvalidatePlot(true);
            }
        }

        public override bool Save()
        {
            try
            {
                // Any exception from the model is caught, and the user sees a generic save error
                // instead of the exception text.
                limitPattern.Save();
                return true;
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.ErrorSave,
                    Message = Resources.LimitPatternSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
                return false;
            }
        }


        public override bool SaveAs(string filename)
        {
            try
            {
                // On success, the tab name and Header are updated to the new file name. On
                // failure, the name stays unchanged.
                limitPattern.SaveAs(filename);
                Name = System.IO.Path.GetFileNameWithoutExtension(filename);
                OnPropertyChanged(nameof(Header));
                return true;
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.ErrorSave,
                    Message = Resources.LimitPatternSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
                return false;
            }
        }

        public override bool Export(string filename)
        {
            try
            {
                // Writes to the given file through the model. Failures show the save-error text
                // under the export caption.
                limitPattern.Export(filename);
                return true;
            }
            catch
            {
                new MessageBoxViewModel("", "")
                {
                    Caption = Resources.ErrorExport,
                    Message = Resources.LimitPatternSaveError,
                    Image = MessageBoxImage.Warning,
                    Buttons = MessageBoxButton.OK
                }.Show(Dialogs);
                return false;
            }
        }

        public void OnLevelShift()
        {
            // Applies the offset to the model and redraws. The level range is checked by the
            // command's CanLevelShift, not here.
            limitPattern.LevelShift(levelShift);
            PlotModel.InvalidatePlot(true);
        }

        public override void MouseUp()
        {
            // Mouse release on the tab ends a drag by validating and, if clean, sorting.
            DragStop();
        }

        public override void MouseDown()
        {

        }
    }
}
