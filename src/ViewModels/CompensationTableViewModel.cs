/*
 * Edits a compensation table, a list of frequency and level points, as a document tab with row
 * commands and a draggable line plot. Both constructors load or build the CompensationTable model,
 * wrap each of its DataPoint objects in a DataPointViewModel, and then build the plot bound to
 * Points. As a result, Points and compensationTable.DataPoints hold the same point objects, and
 * row edits change both lists at matching indices. Row commands, level shift and dragging change
 * the model, call SortPoints and invalidate the plot so it re-reads Points. Static factory methods
 * show the new-file or open-file dialog and add the resulting tab to the main window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using SoldaNex.Models;
using SoldaNex.Properties;

namespace SoldaNex.ViewModels
{
	public class CompensationTableViewModel : Tab
	{
		/// <summary>
		/// Parses fileString as a table; filename gives the tab name and is passed to the model,
		/// and import is forwarded to LoadFromString. Points must be filled before BuildPlotModel,
		/// because the series takes Points as its ItemsSource.
		/// </summary>
		public CompensationTableViewModel(string filename, string fileString, MainWindowViewModel mainVM, bool import) : base(mainVM)
		{
			compensationTable = CompensationTable.LoadFromString(fileString, filename, import);

			Points = new ObservableCollection<DataPointViewModel>();
			// Subscribing before the loop makes each added point pass through
			// Points_CollectionChanged, which hooks its PropertyChanged; PlotModel is still null
			// at this point, so no redraw is attempted.
			Points.CollectionChanged += Points_CollectionChanged;
			foreach (Models.DataPoint p in compensationTable.DataPoints)
			{
				Points.Add(new DataPointViewModel(p));
			}

			Name = Path.GetFileNameWithoutExtension(filename);
			BuildPlotModel();
			// The field is set directly, so no IsValid change notification is raised during
			// construction.
			isValid = true;
		}

		/// <summary>
		/// Builds a fresh table from the new-file dialog values; isNew is passed on to the model
		/// unchanged.
		/// </summary>
		public CompensationTableViewModel(string name, double startFrequency, double stopFrequency, Hertz frequencyUnits, double level, int points, bool isNew, MainWindowViewModel mainVM) : base(mainVM)
		{
			compensationTable = new CompensationTable(name, startFrequency, stopFrequency, frequencyUnits, level, points, isNew);

			Points = new ObservableCollection<DataPointViewModel>();
			Points.CollectionChanged += Points_CollectionChanged;
			foreach (Models.DataPoint p in compensationTable.DataPoints)
			{
				Points.Add(new DataPointViewModel(p));
			}

			Name = name;
			BuildPlotModel();
			isValid = true;
		}

		~CompensationTableViewModel()
		{
			points = null;

			copiedRow = null;

			plotModel = null;
		}

		/// <summary>
		/// Keeps ViewModel_PropertyChanged attached to exactly the points in the collection:
		/// handlers are added for new items and removed for old ones, so removed rows stop
		/// reporting. InvalidatePlot(true) makes the series refresh its data from Points.
		/// </summary>
		private void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (DataPointViewModel item in e.NewItems)
				{
					item.PropertyChanged += ViewModel_PropertyChanged;
				}
			}

			if (e.OldItems != null)
			{
				foreach (DataPointViewModel item in e.OldItems)
				{
					item.PropertyChanged -= ViewModel_PropertyChanged;
				}
			}

			if (PlotModel is not null) { PlotModel.InvalidatePlot(true); }
		}

		/// <summary>
		/// Only OK creates a tab: the table is built with isNew set to true, the dialog closes, and
		/// then the tab is added. Cancel, import and close requests only close the dialog.
		/// </summary>
		public static void NewCompensationTableViewModel(MainWindowViewModel mainVM)
		{
			NewFileDialogViewModel newFileDialog = new(true, FileType.CompensationTable, mainVM)
			{
				Title = Resources.CompensationTableNewTitle,
				OnOk = sender => {
					CompensationTableViewModel viewModel = new(sender.Name, sender.StartFrequency, sender.StopFrequency, sender.FrequencyUnits, sender.Level, sender.Points, true, mainVM);
					sender.Close();

					mainVM.AddTab(viewModel);
				},
				OnCancel = sender => {
					sender.Close();
				},
				OnImport = sender => {
					sender.Close();
				},
				OnCloseRequest = sender => {
					sender.Close();
				}
			};

			newFileDialog.Show();
		}

		/// <summary>
		/// Starts in the TABLES folder resolved by GetFolderPath and allows a single .cmp file; no
		/// tab is added when the dialog is cancelled or loading fails.
		/// </summary>
		public static void CompensationTableViewModelFromFile(MainWindowViewModel mainVM)
		{
			string folder = GetFolderPath(mainVM, FolderName);

			OpenFileDialogViewModel openFiledialog = new()
			{
				Title = Resources.CompensationTableOpenFileHeading,
				Filter = BuildSaveFileFilterPattern,
				Multiselect = false,
				InitialDirectory = folder
			};

			if (openFiledialog.Show(mainVM.Dialogs))
			{
				CompensationTableViewModel viewModel = CompensationTableViewModelFromFile(openFiledialog.FileName, mainVM);
				if (viewModel is not null)
				{
					mainVM.AddTab(viewModel);
				}
			}
		}

		/// <summary>
		/// Any exception, whether from reading the file or from parsing in the constructor, is
		/// shown in a message box with the exception text and results in null, which callers must
		/// check.
		/// </summary>
		public static CompensationTableViewModel CompensationTableViewModelFromFile(string filename, MainWindowViewModel mainVM)
		{
			try
			{
				string fileString = File.ReadAllText(filename);

				return new CompensationTableViewModel(filename, fileString, mainVM, false);
			}
			catch (Exception err)
			{
				MessageBoxViewModel openErrorMessageBox = new("", "")
				{
					Caption = Resources.CompensationTableOpenCaption,
					Message = err.Message,
					Image = MessageBoxImage.Question,
					Buttons = MessageBoxButton.OK
				};

				openErrorMessageBox.Show(mainVM.Dialogs);
			}

			return null;
		}

		/// <summary>
		/// Same as CompensationTableViewModelFromFile, but it passes import as true to the model
		/// loader and uses the import caption in the error box.
		/// </summary>
		public static CompensationTableViewModel CompensationTableViewModelImportFromFile(string filename, MainWindowViewModel mainVM)
		{
			try
			{
				string fileString = File.ReadAllText(filename);

				return new CompensationTableViewModel(filename, fileString, mainVM, true);
			}
			catch (Exception err)
			{
				MessageBoxViewModel openErrorMessageBox = new("", "")
				{
					Caption = Resources.CompensationTableImportCaption,
					Message = err.Message,
					Image = MessageBoxImage.Question,
					Buttons = MessageBoxButton.OK
				};

				openErrorMessageBox.Show(mainVM.Dialogs);
			}

			return null;
		}

		#region Commands

		/// <summary>
		/// Each getter builds a new RelayCommand; the can-execute lambdas read the current property
		/// values whenever they are evaluated.
		/// </summary>
		public RelayCommand LevelShiftCommand
		{
			get { return new RelayCommand(p => OnLevelShift(), p => CanLevelShift); }
		}

		public RelayCommand ResetZoomCommand
		{
			get { return new RelayCommand(p => OnResetZoom()); }
		}

		public RelayCommand CopyRowCommand
		{
			get { return new RelayCommand(p => OnCopyRow(), p => CanCopyRow); }
		}

		public RelayCommand PasteRowCommand
		{
			get { return new RelayCommand(p => OnPasteRow(), p => CanPasteRow); }
		}

		public RelayCommand DeleteRowCommand
		{
			get { return new RelayCommand(p => OnDeleteRow(), p => CanDeleteRow); }
		}

		public RelayCommand InsertBeforeRowCommand
		{
			get { return new RelayCommand(p => OnInsertBeforeRow(), p => CanInsertBeforeRow); }
		}

		public RelayCommand InsertAfterRowCommand
		{
			get { return new RelayCommand(p => OnInsertAfterRow(), p => CanInsertAfterRow); }
		}

		public RelayCommand ExportPNGCommand
		{
			get { return new RelayCommand(p => OnExportPNG(PlotModel)); }
		}

		public RelayCommand ExportPDFCommand
		{
			get { return new RelayCommand(p => OnExportPDF(PlotModel)); }
		}

		public RelayCommand ExportSVGCommand
		{
			get { return new RelayCommand(p => OnExportSVG(PlotModel)); }
		}
		#endregion

		#region Properties

		/// <summary>
		/// No per-column errors exist at table level; row errors come from each DataPointViewModel.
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
		/// Allows a shift only if the shifted highest and lowest levels both stay within the first
		/// point's level limits, which are applied to every point. Example: levels from -3 to 5
		/// with limits -10 to 10; a shift of 6 gives max 11 &gt; 10, so false, while a shift of -7
		/// gives min -10, which is allowed. An empty table returns false before Max and Min, which
		/// throw on an empty sequence.
		/// </summary>
		public bool CanLevelShift
		{
			get
			{
				if (Points.Count == 0) return false;

				double max = Points.Max(p => p.LevelValue);
				double min = Points.Min(p => p.LevelValue);

				return Points.Count > 0 &&
					   max + LevelShift <= Points[0].Point.Limits.MaxLevel && max + LevelShift >= Points[0].Point.Limits.MinLevel &&
					   min + LevelShift <= Points[0].Point.Limits.MaxLevel && min + LevelShift >= Points[0].Point.Limits.MinLevel;
			}
		}

		public override FlowDocument DocumentView
		{
			get { return null; }
		}

		public CompensationTable CompensationTable
		{
			get { return compensationTable; }
		}

		public double LevelShift
		{
			get { return levelShift; }
			set
			{
				levelShift = value;
				OnPropertyChanged(nameof(LevelShift));

				// The amount affects CanLevelShift, so the command's enabled state is re-queried.
				LevelShiftCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// True when explicitly set or when the tab is valid, so setting false does not disable
		/// saving while IsValid is true.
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
		/// Units come from the model's Level; this heading and the frequency heading are also used
		/// as the plot's axis titles.
		/// </summary>
		public string LevelColumnHeading
		{
			get { return $"{Resources.CompensationTableLevelColumnHeading} ({compensationTable.Level.Units})"; }
		}

		public string FrequencyColumnHeading
		{
			get { return $"{Resources.CompensationTableFrequencyColumnHeading} ({compensationTable.StartFrequency.Units})"; }
		}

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
			get { return  $"{Resources.CompensationTableHeader} {Name}"; }
		}

		/// <summary>
		/// While validation errors are shown, the tooltip shows the combined message built by
		/// GetIsValid instead of the file name.
		/// </summary>
		public override string ToolTip
		{
			get 
			{
				if (ValidationErrorMessageVisible)
				{
					return ValidationErrorMessage;
				}

				return compensationTable.Filename; 
			}
		}

		public override bool HasChanged
		{
			get { return compensationTable.Changed(); }
		}

		public override string SaveTitle
		{
			get { return Resources.CompensationTableSaveTitle; }
		}

		public override string SaveAsTitle
		{
			get { return Resources.CompensationTableSaveAsTitle; }
		}

		public override string SaveFileFilterPattern
		{
			get { return BuildSaveFileFilterPattern; }
		}

		/// <summary>
		/// Static so the open-file dialog can use the same .cmp filter before any instance exists.
		/// </summary>
		public static string BuildSaveFileFilterPattern
		{
			get { return $"{Resources.CompensationTableSaveFileName} (*.cmp)|*.cmp"; }
		}

		public override string DefaultFileFolder
		{
			get { return BuildDefaultFileFolder; }
		}

		public string BuildDefaultFileFolder
		{
			get { return GetFolderPath(mainVM, FolderName); }
		}

		/// <summary>
		/// Folder name passed to GetFolderPath for both the open dialog and the default save
		/// folder.
		/// </summary>
		public static string FolderName
		{
			get { return "TABLES"; }
		}

		public override string SaveFileDefaultName
		{
			get { return Resources.CompensationTableSaveDefaultFileName; }
		}

		public override bool New
		{
			get { return compensationTable.New; }
		}

		public bool CanCopyRow
		{
			// SelectedRow must index an existing row; -1 or a value past the end disables the
			// command.
			get { return SelectedRow >= 0 && SelectedRow < Points.Count; }
		}

		public bool CanPasteRow
		{
			// Paste also needs a row copied earlier in this tab.
			get { return copiedRow != null && SelectedRow >= 0 && SelectedRow < Points.Count; }
		}

		public bool CanDeleteRow
		{
			get { return SelectedRow >= 0 && SelectedRow < Points.Count; }
		}

		public bool CanInsertBeforeRow
		{
			// Needs a lower neighbour at SelectedRow - 1, so the first row is excluded, and the
			// point count must stay below the model's MaxPoints.
			get { return SelectedRow > 0 && Points.Count > 1 && Points.Count < compensationTable.Limits.MaxPoints; }
		}

		public bool CanInsertAfterRow
		{
			// Inserting after needs a selected row and a next neighbour at SelectedRow + 1, so
			// the last row is excluded.
			get { return SelectedRow >= 0 && SelectedRow < Points.Count - 1 && Points.Count > 1 && Points.Count < compensationTable.Limits.MaxPoints; }
		}

		public override int SelectedRow
		{
			get { return selectedRow; }
			set
			{
				selectedRow = value;

				// The selection changes the result of each row command's can-execute predicate, so
				// all of them are re-queried before SelectedRow is announced.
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
		#endregion

		#region Variables

		private readonly CompensationTable compensationTable;

		private double levelShift;

		private bool canSave;

		private bool isValid;

		private ObservableCollection<DataPointViewModel> points;

		private DataPointViewModel copiedRow;

		private int selectedRow;

		private PlotModel plotModel;
		#endregion

		#region Methods

		#region Private

		/// <summary>
		/// Collects messages from all points and joins them with CRLF, trimming the trailing one;
		/// for errors A and B the result is "A\r\nB". gettingIsValid is set for the duration and
		/// cleared in finally; an exception is swallowed and leaves ValidationErrorMessage as it
		/// was.
		/// </summary>
		public override void GetIsValid()
		{
			gettingIsValid = true;

			try
			{
				List<string> errorMessages = [];
				string path = "";

				GetIsValid(ref errorMessages, path);

				string tooltip = "";
				foreach (string error in errorMessages)
				{
					tooltip += error + "\r\n";
				}

				ValidationErrorMessage = tooltip.Trim();
			}
			catch { }
			finally
			{
				gettingIsValid = false;
			}
		}

		/// <summary>
		/// Each point's errors get a path made of the table resource, '&gt;', the index resource
		/// and a 1-based number, so the third row gets Index(3)&gt;. The non-short-circuit &amp;=
		/// runs GetIsValid on every point, so all errors are collected even after the first
		/// failure.
		/// </summary>
		public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
		{
			bool isValid = true;

			path += Resources.CompensationTable + ">";

			int i = 1;
			foreach (DataPointViewModel p in Points)
			{
				isValid &= p.GetIsValid(ref ErrorMessages, $"{path}{Resources.Index}({i})>");

				++i;
			}

			return isValid;
		}

		/// <summary>
		/// A mouse-down on the series starts a drag over Points; moves and releases are passed to
		/// DragMove and DragEnd with the table's limits and model.
		/// </summary>
		private void OxyPlotSeries_MouseDown(object sender, OxyMouseDownEventArgs e)
		{
			if (Points is not null) DragStart(e, Points);
		}

		private void OxyPlot_MouseMove(object sender, OxyMouseEventArgs e)
		{
			if (CompensationTable is not null) DragMove(PlotModel, CompensationTable.Limits, e);
		}

		private void OxyPlot_MouseUp(object sender, OxyMouseEventArgs e)
		{
			if (CompensationTable is not null)
			{
				// Points is re-announced after DragEnd so bindings re-read the edited rows.
				DragEnd(PlotModel, compensationTable, Points);
				OnPropertyChanged(nameof(Points));
			}
		}

		/// <summary>
		/// The x axis spans the table's start to stop frequency and the y axis spans its level
		/// limits; the series draws Points through Mapping. MouseMove and MouseUp are hooked on
		/// both the series and the model.
		/// </summary>
		private void BuildPlotModel()
		{
			OxyColor red = OxyColor.FromRgb(255, 0, 0);
			OxyColor white = OxyColor.FromRgb(255, 255, 255);
			OxyColor dark = OxyColor.FromRgb(37, 37, 37);

			double min = CompensationTable.StartFrequency.Value;
			double max = CompensationTable.StopFrequency.Value;
			oxyPlotXAxis = new LinearAxis
			{
				Position = AxisPosition.Bottom,
				Maximum = max,
				Minimum = min,
				Title = FrequencyColumnHeading,
				TextColor = white,
				TicklineColor = white
			};

			oxyPlotYAxis = new LinearAxis
			{
				Position = AxisPosition.Left,
				Maximum = CompensationTable.Limits.MaxLevel,
				Minimum = CompensationTable.Limits.MinLevel,
				Title = LevelColumnHeading,
				TextColor = white,
				TicklineColor = white
			};

			oxyPlotXAxis.TitleColor = white;
			oxyPlotYAxis.TitleColor = white;

			PlotModel model = new()
			{
				PlotAreaBorderColor = white,
				Legends = { new OxyPlot.Legends.Legend { TextColor = white } },
				Title = "Compensation Table",
				TextColor = white,
				Background = dark
			};

			model.Axes.Add(oxyPlotYAxis);
			model.Axes.Add(oxyPlotXAxis);

			LineSeries series = new()
			{
				Title = Resources.CompensationTable,
				Color = red,
				CanTrackerInterpolatePoints = false,
				LineStyle = LineStyle.Solid,
				Background = dark,
				MarkerType = MarkerType.Circle,
				MarkerStroke = red,
				TrackerFormatString = "{0}\r\n{1}: {2}\r\n{3}: {4}\r\n(Ctrl + Drag to move)"
			};

			series.MouseDown += OxyPlotSeries_MouseDown;
			series.MouseMove += OxyPlot_MouseMove;
			series.MouseUp += OxyPlot_MouseUp;

			series.ItemsSource = Points;
			// Maps each row to (FrequencyValue, LevelValue); the series re-reads its data through
			// this mapping on each InvalidatePlot(true).
			series.Mapping = item => new OxyPlot.DataPoint(((DataPointViewModel)item).FrequencyValue, ((DataPointViewModel)item).LevelValue);

			model.Series.Add(series);

			model.MouseMove += OxyPlot_MouseMove;
			model.MouseUp += OxyPlot_MouseUp;

			plotModel = model;
			OnPropertyChanged(nameof(PlotModel));
		}

		private void OnResetZoom()
		{
			PlotModel.ResetAllAxes();
			PlotModel.InvalidatePlot(true);
		}

		/// <summary>
		/// Re-sorts the model's points after a drag and redraws.
		/// </summary>
		public void DragStop()
		{
			compensationTable.SortPoints();
			PlotModel.InvalidatePlot(true);
		}

		public void OnCopyRow()
		{
			if (CanCopyRow)
			{
				// Cloned so later edits to the source row leave the copy unchanged; paste becomes
				// available once a copy exists.
				copiedRow = Points[SelectedRow].Clone();
				PasteRowCommand.RaiseCanExecuteChanged();
			}
		}

		public void OnPasteRow()
		{
			if (CanPasteRow)
			{
				// Values are copied as strings into the selected row's point, which the model
				// shares. The model is then re-sorted, since the new frequency may change the
				// row's position.
				Points[SelectedRow].Frequency = copiedRow.Frequency;
				Points[SelectedRow].Level = copiedRow.Level;

				compensationTable.SortPoints();

				OnPropertyChanged(nameof(Points));
				PlotModel.InvalidatePlot(true);
			}
		}

		public void OnDeleteRow()
		{
			if (CanDeleteRow)
			{
				// Removes the same index from Points and from the model, which relies on both
				// lists being in the same order. The selection stays at that index or moves to the
				// new last row: deleting index 4 of 5 rows selects 3, and deleting the only row
				// sets -1, which disables every row command.
				int tmp = SelectedRow;

				Points.RemoveAt(tmp);
				compensationTable.DataPoints.RemoveAt(tmp);

				if (tmp >= Points.Count)
				{
					SelectedRow = Points.Count - 1;
				}
				else
				{
					SelectedRow = tmp;
				}
			}
		}

		/// <summary>
		/// Inserts a point halfway between the selected row and the one before it. Example: rows at
		/// 100 and 200 with levels 2 and 4 give a new point at 150, level 3, placed at SelectedRow
		/// so the selected row moves down one. The clone keeps the selected point's other settings,
		/// its frequency is marked not fixed, and the same model point goes into both lists before
		/// both are sorted.
		/// </summary>
		public void OnInsertBeforeRow()
		{
			if (CanInsertBeforeRow)
			{
				DataPointViewModel point = Points[SelectedRow];
				DataPointViewModel newPoint = point.Clone();

				DataPointViewModel lowerPoint = Points[SelectedRow - 1];

				newPoint.FrequencyIsFixed = false;
				newPoint.FrequencyValue = (lowerPoint.FrequencyValue + point.FrequencyValue) / 2;
				newPoint.LevelValue = (lowerPoint.LevelValue + point.LevelValue) / 2;

				Points.Insert(SelectedRow, newPoint);
				compensationTable.DataPoints.Insert(SelectedRow, newPoint.Point);

				compensationTable.SortPoints();
				SortDataPoints(Points);

				OnPropertyChanged(nameof(Points));
				PlotModel.InvalidatePlot(true);
			}
		}

		/// <summary>
		/// Works like OnInsertBeforeRow but uses the next row: with rows at 200 and 300, the new
		/// point lands at 250, at index SelectedRow + 1.
		/// </summary>
		public void OnInsertAfterRow()
		{
			if (CanInsertAfterRow)
			{
				DataPointViewModel point = Points[SelectedRow];
				DataPointViewModel newPoint = point.Clone();

				DataPointViewModel nextPoint = Points[SelectedRow + 1];

				newPoint.FrequencyIsFixed = false;
				newPoint.FrequencyValue = (nextPoint.FrequencyValue + point.FrequencyValue) / 2;
				newPoint.LevelValue = (nextPoint.LevelValue + point.LevelValue) / 2;

				Points.Insert(SelectedRow + 1, newPoint);
				compensationTable.DataPoints.Insert(SelectedRow + 1, newPoint.Point);

				compensationTable.SortPoints();
				SortDataPoints(Points);

				OnPropertyChanged(nameof(Points));
				PlotModel.InvalidatePlot(true);
			}
		}
		#endregion

		#region Override

		/// <summary>
		/// Any exception from the model's Save is reported in a warning box and returned to the
		/// caller as false.
		/// </summary>
		public override bool Save()
		{
			try
			{
				compensationTable.Save();

				return true;
			}
			catch
			{
				//Message box
				MessageBoxViewModel saveErrorMessageBox = new("", "")
				{
					Caption = Resources.ErrorSave,
					Message = Resources.CompensationTableSaveError,
					Image = MessageBoxImage.Warning,
					Buttons = MessageBoxButton.OK
				};

				saveErrorMessageBox.Show(Dialogs);

				return false;
			}
		}

		/// <summary>
		/// Name and Header change only after the model saves successfully; Header is raised because
		/// it includes Name.
		/// </summary>
		public override bool SaveAs(string filename)
		{
			try
			{
				compensationTable.SaveAs(filename);
				Name = Path.GetFileNameWithoutExtension(filename);
				OnPropertyChanged(nameof(Header));

				return true;
			}
			catch
			{
				//Message box
				MessageBoxViewModel saveErrorMessageBox = new("", "")
				{
					Caption = Resources.ErrorSave,
					Message = Resources.CompensationTableSaveError,
					Image = MessageBoxImage.Warning,
					Buttons = MessageBoxButton.OK
				};

				saveErrorMessageBox.Show(Dialogs);

				return false;
			}
		}

		/// <summary>
		/// Export failures show the export caption with the save error text.
		/// </summary>
		public override bool Export(string filename)
		{
			try
			{
				compensationTable.Export(filename);

				return true;
			}
			catch
			{
				//Message box
				MessageBoxViewModel exportErrorMessageBox = new("", "")
				{
					Caption = Resources.ErrorExport,
					Message = Resources.CompensationTableSaveError,
					Image = MessageBoxImage.Warning,
					Buttons = MessageBoxButton.OK
				};

				exportErrorMessageBox.Show(Dialogs);

				return false;
			}
		}
		/// <summary>
		/// Hands the shift amount to the model and redraws; the command runs this only while
		/// CanLevelShift holds.
		/// </summary>
		public void OnLevelShift()
		{
			compensationTable.LevelShift(LevelShift);
			PlotModel.InvalidatePlot(true);
		}
		/// <summary>
		/// A mouse-up on the tab ends any drag by re-sorting and redrawing; a mouse-down needs no
		/// action here.
		/// </summary>
		public override void MouseUp()
		{
			DragStop();
		}
		public override void MouseDown()
		{

		}
		#endregion
		#endregion
	}
}
