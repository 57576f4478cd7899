/*
 * Presents one centre-level log to the UI: it wraps a LogFileCentre, exposes its memo and
 * readings, and draws level against log number as an OxyPlot chart. The constructor builds the
 * on-screen plot once. The zoom and image-export commands pass that plot to Tab helpers, while
 * printing builds a separate copy in print colours. Validation runs over the inherited custom
 * limit points, and a change on any of them runs it again. The gettingIsValid flag is shared
 * between CustomLimitPoint_PropertyChanged and GetIsValid so a change raised during validation
 * does not start a nested pass. Export writes through the log file and reports any failure in a
 * warning dialog.
 */
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using SoldaNex.Models;
using SoldaNex.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using static SoldaNex.Models.LogFileCentre;

namespace SoldaNex.ViewModels
{
    public class LogFileCentreViewModel : LogFileBaseViewModel
    {
        private int selectedLog;
        private readonly bool canSave;
        private bool isValid;
        private PlotModel plotModelLevel;

        private LogFileCentre logFile;
        private LinearAxis oxyPlotLevelXAxis;
        private LinearAxis oxyPlotLevelYAxis;

        /// <summary>
        /// The file name shown as the tab name drops its folder and extension. IsValid starts true
        /// before any validation has run.
        /// </summary>
        public LogFileCentreViewModel(LogFileCentre logFile, MainWindowViewModel mainVM) : base(mainVM, logFile.Header, true, true)
		{
			LogFile = logFile;
			Name = System.IO.Path.GetFileNameWithoutExtension(logFile.Header.Filename);
			PlotModelLevel = BuildPlotModelLevel();
			isValid = true;
		}

		~LogFileCentreViewModel()
		{
			plotModelLevel = null;
			logFile = null;
		}

		internal override void CustomLimitPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.CustomLimitPoint_PropertyChanged(sender, e);
			// GetIsValid sets this flag for its whole run, so property changes raised while points
			// validate themselves do not recurse into it.
			if (!gettingIsValid)
			{
				GetIsValid();
			}
		}

		public RelayCommand LevelResetZoomCommand
        {
            get
            {
                // Each read makes a new command. The lambda reads PlotModelLevel when it runs, so
                // it acts on whatever plot is current at that moment.
                return new RelayCommand(p =>
                {
                    Tab.OnResetZoom(PlotModelLevel);
                });
            }
        }

        public RelayCommand LevelExportPNGCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    Tab.OnExportPNG(PlotModelLevel);
                });
            }
        }

        public RelayCommand LevelExportPDFCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    Tab.OnExportPDF(PlotModelLevel);
                });
            }
        }

        public RelayCommand LevelExportSVGCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    Tab.OnExportSVG(PlotModelLevel);
                });
            }
        }

        public string Memo
        {
            get
            {
				return logFile.Memo;
			}
            set
            {
                logFile.Memo = value;
                OnPropertyChanged(nameof(Memo));
            }
        }

        public string MemoFilename
        {
            get
            {
                // Unlike Memo, this raises no change notification, so bindings refresh only when
                // read again.
                return LogFile.MemoFile;
            }
        }

        public override bool CanPrint => true;
		public override string Header => Name;

		public LogFileCentre LogFile
		{
			get => logFile;
			set { logFile = value; OnPropertyChanged(nameof(LogFile)); }
		}

		public ObservableCollection<LogCentre> Points
		{
			get
			{
				// Returns the whole Centres collection, not one entry; SelectedLog only decides
				// whether it is returned or null. BuildPlotModelLevel allows for a null here,
				// as for a log without readings.
				if (logFile.Centres.Count > SelectedLog)
				{
					return logFile.Centres;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Takes the units from the first reading; a log without readings shows no units.
		/// </summary>
		public string CentreLevelColumnHeading => String.Format("{0} ({1})",Resources.LogCentreLevelColumnHeading, logFile.Centres.FirstOrDefault()?.LevelUnits);

		public int SelectedLog
		{
			get => selectedLog;
			set { selectedLog = value; OnPropertyChanged(nameof(SelectedLog)); }
		}

		/// <summary>
		/// Assignments are discarded. The value is canSave or IsValid, and canSave is not set in
		/// the constructor, so it holds its default of false.
		/// </summary>
		public override bool CanSave { get => canSave || IsValid; set { } }
		public override bool IsValid { get => isValid; set { isValid = value; OnPropertyChanged(nameof(IsValid)); } }
		public override bool CanClose => true;
		public override string SaveTitle => "";
		public override string SaveAsTitle => Resources.LogCentreSaveAsTitle;
		public override string SaveFileFilterPattern => String.Format("{0} (*.csv)|*.csv",Resources.LogCentreSaveFileName);
		public override string SaveFileDefaultName => Resources.LogCentreSaveDefaultFileName;
        public override bool New => false;
		public override bool HasChanged => logFile.Changed();
        public PlotModel PlotModelLevel
        {
            get => plotModelLevel;
            set { plotModelLevel = value; OnPropertyChanged(nameof(PlotModelLevel)); }
        }

		public override bool ReferenceTraceLoaded => logFile.Header.ReferenceTrace.Enabled;
		public override bool ViewTraceLoaded => logFile.Header.ViewTrace.Enabled;
        /// <summary>
        /// Each read builds a new document, including a new print plot.
        /// </summary>
        public override FlowDocument DocumentView => GetPrintDoc();

		/// <summary>
		/// Any exception is swallowed, and the finally block clears the re-entry flag whatever
		/// happens. The message gets one error per line, and Trim removes the last line break:
		/// errors "A" and "B" give "A\r\nB", and no errors give an empty message. IsValid itself is
		/// not changed here.
		/// </summary>
		public override void GetIsValid()
		{
			gettingIsValid = true;
			try
			{
				List<string> errors = new List<string>();
				string path = "";
				GetIsValid(ref errors, path);
				string message = "";
				foreach (string s in errors)
				{
					message += s + "\r\n";
				}
				ValidationErrorMessage = message.Trim();
			}
			catch { }
			finally { gettingIsValid = false; }
		}

		/// <summary>
		/// The path names each point by its one-based position, for example the third point gets
		/// path + CustomLimit&gt;Index(3)&gt; using the resource texts. The &amp;= operator still
		/// calls every point's check after one fails, so all messages are collected. With no points
		/// the result is true. The number argument is not used here.
		/// </summary>
		public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
		{
			bool res = true;
			path += $"{Resources.CustomLimit}>";
			int count = 1;
			foreach (DataPointViewModel dp in CustomLimitPoints)
			{
				res &= dp.GetIsValid(ref ErrorMessages, path + $"{Resources.Index}({count})>", 0);
				count++;
			}
			return res;
		}

		public FlowDocument GetPrintDoc()
		{
			// Blocks are appended in reading order: the header, a bold logs heading, the level
			// plot with both marker labels, and finally the traces.
			FlowDocument doc = Tab.CreateDocument(Resources.LogCentrePrintoutTitle);

			doc.Blocks.Add(LogFile.HeaderPrintout);

			Section section = new Section();
			doc.Blocks.Add(section);
			Paragraph paraContent = new Paragraph()
			{
				FontSize = 18,
				FontWeight = System.Windows.FontWeights.Bold
			};
			paraContent.Inlines.Add(new Run(Resources.LogPrintoutLogsTitle));
			section.Blocks.Add(paraContent);

			// A fresh plot in print colours is built for the report so the on-screen plot keeps
			// its colours, zoom and axis fields.
			Tab.AddPlotToDocument(doc, Resources.LogCentreLevelPrintoutTitle, BuildPlotModelLevel(true), LogFile.LevelMarker1Label, LogFile.LevelMarker2Label);

			AddTracesToDocument(doc, logFile.Header, Resources.LogCentreTracesPrintoutTitle);

			return doc;
		}

		private PlotModel BuildPlotModelLevel(bool print = false)
        {
			// This is saved before the build replaces the axis fields, so a print build can put
			// back the screen plot's axes. On the first build both are still null.
			var screenAxes = (oxyPlotLevelXAxis, oxyPlotLevelYAxis);
			OxyColor plotTextColor = oxyWhite;
			OxyColor plotBackgroundColor = oxyBackGround;
			if (print)
			{
				plotTextColor = oxyBackGround;
				plotBackgroundColor = oxyWhite;
			}
			PlotModel plotModel = new PlotModel { PlotAreaBorderColor = plotTextColor, Legends = { new OxyPlot.Legends.Legend { TextColor = plotTextColor } }, Title = CentreLevelColumnHeading, TextColor = plotTextColor };
			// The axes are kept in fields; each screen build makes new ones, so they refer to
			// the latest screen plot.
			oxyPlotLevelXAxis = new LinearAxis { Position = AxisPosition.Bottom, Title = Resources.GraphLevelLogNumTitle, TextColor = plotTextColor, TicklineColor = plotTextColor };
			oxyPlotLevelYAxis = new LinearAxis { Position = AxisPosition.Left, Title = CentreLevelColumnHeading, TextColor = plotTextColor, TicklineColor = plotTextColor };

			// A null Points gives a null count, which fails the comparison, so the 1/1 steps are
			// used. For 250 readings the major step is 25 and the minor step is 2. For 40 readings
			// the major step is 4 and the minor step is 0, raised to 1. Integer division floors
			// each step.
			if (Points?.Count > 25)
			{
				var major = Points.Count / 10;
				var minor = Points.Count / 100;
				if (minor < 1)
				{
					minor = 1;
				}
				oxyPlotLevelXAxis.MajorStep = major;
                oxyPlotLevelXAxis.MinorStep = minor;
			} else
			{
                oxyPlotLevelXAxis.MajorStep = 1;
                oxyPlotLevelXAxis.MinorStep = 1;
            }  

			oxyPlotLevelXAxis.TitleColor = plotTextColor;
			oxyPlotLevelYAxis.TitleColor = plotTextColor;
			// The Y axis is added before the X axis. Neither axis gets a Key, so OxyPlot pairs
			// them with the series by their positions.
			plotModel.Axes.Add(oxyPlotLevelYAxis);
			plotModel.Axes.Add(oxyPlotLevelXAxis);

			plotModel.Background = plotBackgroundColor;

			LineSeries LevelSeries = new LineSeries
			{
				Title = LevelColumnHeading,
				Color = oxyGreen,
				CanTrackerInterpolatePoints = false,
				LineStyle = LineStyle.Solid,
				Background = plotBackgroundColor,
				MarkerType = MarkerType.None,
				MarkerStroke = oxyGreen,
				ItemsSource = Points,
			};

			// Marker one is yellow and marker two cyan, placed at their readings' log number and
			// level. A log without readings has no markers, and they are not added.
			PointAnnotation MarkerOneLevel = new PointAnnotation
            {
                X = LogFile.LevelMarker1?.LogNum ?? 0,
                Y = LogFile.LevelMarker1?.Level ?? 0,
                Stroke = OxyColor.FromRgb(255, 255, 0),
                StrokeThickness = 3,
				Fill = OxyColor.FromRgb(255, 255, 0),
                TextColor = OxyColor.FromRgb(255, 255, 0),
            };

            PointAnnotation MarkerTwoLevel = new PointAnnotation
            {
                X = LogFile.LevelMarker2?.LogNum ?? 0,
                Y = LogFile.LevelMarker2?.Level ?? 0,
                Stroke = OxyColor.FromRgb(0, 255, 255),
                StrokeThickness = 3,
				Fill = OxyColor.FromRgb(0, 255, 255),
                TextColor = OxyColor.FromRgb(0, 255, 255),
            };

            // The test on marker one alone decides whether both annotations are added.
            if (LogFile.LevelMarker1 != null)
            {
                plotModel.Annotations.Add(MarkerOneLevel);
                plotModel.Annotations.Add(MarkerTwoLevel);
            }

            // Each reading becomes a point with X equal to its log number and Y equal to its
            // level. The cast assumes ItemsSource holds only LogCentre items.
            LevelSeries.Mapping = item => new OxyPlot.DataPoint(((LogCentre)item).LogNum, ((LogCentre)item).Level);
            plotModel.Series.Add(LevelSeries);

			// Only the print build restores the saved axes. A screen build keeps its new axes in
			// the fields.
			if (print)
			{
				(oxyPlotLevelXAxis, oxyPlotLevelYAxis) = screenAxes;
			}
            return plotModel;
        }

		public override bool Save()
		{
			return false;
		}

		public override bool SaveAs(string filename)
		{
			return true;
		}

		public override bool Export(string filename)
		{
			try
			{
				// Any exception from the log file's export is caught here. The dialog shows only
				// fixed resource texts, not the exception detail, and the method returns false. It
				// returns true only when the export finishes.
				logFile.Export(filename);
			}
			catch
			{

				new MessageBoxViewModel("", "")
				{
					Caption = Resources.ErrorExport,
					Message = Resources.LogFileSaveError,
					Image = MessageBoxImage.Warning,
					Buttons = MessageBoxButton.OK
				}.Show(Dialogs);
				return false;
			}
			return true;
		}
	}
}
