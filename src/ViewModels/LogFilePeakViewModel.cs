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
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using static SoldaNex.Models.LogFilePeak;

namespace SoldaNex.ViewModels
{
    /// <summary>
    /// View model for a peak-level log tab: the readings grid, a level plot and a frequency plot
    /// over the log numbers, plus the traces and limits of the base.
    /// </summary>
    public class LogFilePeakViewModel : LogFileBaseViewModel
    {
        private int selectedLog;
        private bool canSave;
        private bool isValid;
        private PlotModel plotModelLevel;
        private PlotModel plotModelFrequency;

        private LogFilePeak logFile;

        public LogFilePeakViewModel(LogFilePeak logFile, MainWindowViewModel mainVM) : base(mainVM, logFile.Header, true, true)
        {
            LogFile = logFile;
            // The tab name is the file name without folder or extension.
            Name = System.IO.Path.GetFileNameWithoutExtension(logFile.Header.Filename);
            PlotModelLevel = BuildPlotModelLevel();
            PlotModelFrequency = BuildPlotModelFrequency();
            isValid = true;
        }

        /// <summary>
        /// The finalizer only drops references; it frees nothing else.
        /// </summary>
        ~LogFilePeakViewModel()
        {
            plotModelLevel = null;
            plotModelFrequency = null;
            logFile = null;
        }

        internal override void CustomLimitPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.CustomLimitPoint_PropertyChanged(sender, e);
            // The flag stops a change raised during validation from starting validation again.
            if (!gettingIsValid)
            {
                GetIsValid();
            }
        }

        public RelayCommand LevelResetZoomCommand
        {
            get { return new RelayCommand(p => { Tab.OnResetZoom(PlotModelLevel); }); }
        }

        public RelayCommand LevelExportPNGCommand
        {
            get { return new RelayCommand(p => { Tab.OnExportPNG(PlotModelLevel); }); }
        }

        public RelayCommand LevelExportPDFCommand
        {
            get { return new RelayCommand(p => { Tab.OnExportPDF(PlotModelLevel); }); }
        }

        public RelayCommand LevelExportSVGCommand
        {
            get { return new RelayCommand(p => { Tab.OnExportSVG(PlotModelLevel); }); }
        }

        public RelayCommand FrequencyResetZoomCommand
        {
            get { return new RelayCommand(p => { Tab.OnResetZoom(PlotModelFrequency); }); }
        }

        public RelayCommand FrequencyExportPNGCommand
        {
            get { return new RelayCommand(p => { Tab.OnExportPNG(PlotModelFrequency); }); }
        }

        public RelayCommand FrequencyExportPDFCommand
        {
            get { return new RelayCommand(p => { Tab.OnExportPDF(PlotModelFrequency); }); }
        }

        public RelayCommand FrequencyExportSVGCommand
        {
            get { return new RelayCommand(p => { Tab.OnExportSVG(PlotModelFrequency); }); }
        }

        /// <summary>
        /// Memo text read from the matching .MEM file when the log was loaded; an empty string when
        /// that file did not exist.
        /// </summary>
        public string Memo
        {
            get { return logFile.Memo; }
            set
            {
                logFile.Memo = value;
                OnPropertyChanged(nameof(Memo));
            }
        }

        public string MemoFilename
        {
            get { return LogFile.MemoFile; }
        }

        public override bool CanPrint => true;
        public override string Header => Name;

        public LogFilePeak LogFile
        {
            get => logFile;
            set { logFile = value; OnPropertyChanged(nameof(LogFile)); }
        }

        /// <summary>
        /// All the readings, or null when SelectedLog is not below their count.
        /// </summary>
        public ObservableCollection<LogPeak> Points
        {
            get
            {
                if (logFile.Peaks.Count > SelectedLog)
                {
                    return logFile.Peaks;
                }
                return null;
            }
        }

        /// <summary>
        /// Takes the units from the first reading; a log without readings shows no units.
        /// </summary>
        public string PeakLevelColumnHeading => String.Format("{0} ({1})", Resources.LogPeakLevelColumnHeading, logFile.Peaks.FirstOrDefault()?.LevelUnits);

        public string PeakFrequencyColumnHeading => String.Format("{0} ({1})", Resources.LogPeakFrequencyColumnHeading, logFile.Header.StartFrequency.Units);

        public int SelectedLog
        {
            get => selectedLog;
            set { selectedLog = value; OnPropertyChanged(nameof(SelectedLog)); }
        }

        /// <summary>
        /// True whenever the custom-limit points are valid, whatever canSave is set to.
        /// </summary>
        public override bool CanSave
        {
            get => canSave || IsValid;
            set { canSave = value; OnPropertyChanged(nameof(CanSave)); }
        }
        public override bool IsValid { get => isValid; set { isValid = value; OnPropertyChanged(nameof(IsValid)); } }
        public override bool CanClose => true;
        public override string SaveTitle => "";
        public override string SaveAsTitle => Resources.LogPeakSaveAsTitle;
        public override string SaveFileFilterPattern => String.Format("{0} (*.csv)|*.csv", Resources.LogPeakSaveFileName);
        public override string SaveFileDefaultName => Resources.LogPeakSaveDefaultFileName;
        public override bool New => false;
        public override bool HasChanged => logFile.Changed();

        public PlotModel PlotModelLevel
        {
            get => plotModelLevel;
            set { plotModelLevel = value; OnPropertyChanged(nameof(PlotModelLevel)); }
        }

        public PlotModel PlotModelFrequency
        {
            get => plotModelFrequency;
            set { plotModelFrequency = value; OnPropertyChanged(nameof(PlotModelFrequency)); }
        }

        public override bool ReferenceTraceLoaded => logFile.Header.ReferenceTrace.Enabled;
        public override bool ViewTraceLoaded => logFile.Header.ViewTrace.Enabled;
        public override FlowDocument DocumentView => GetPrintDoc();

        /// <summary>
        /// Joins the validation messages one per line into ValidationErrorMessage; an exception
        /// drops any messages, and the flag is still cleared.
        /// </summary>
        public override void GetIsValid()
        {
            gettingIsValid = true;
            try
            {
                List<string> errors = new List<string>();
                GetIsValid(ref errors, "");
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
        /// Validates only the custom-limit points; the index in each message path counts from 1.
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
            FlowDocument doc = Tab.CreateDocument(Resources.LogPeakPrintoutTitle);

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

            // Fresh plots in print colours are built for the report so the on-screen plots keep
            // their colours and zoom.
            Tab.AddPlotToDocument(doc, Resources.LogPeakLevelPrintoutTitle, BuildPlotModelLevel(true), LogFile.LevelMarker1Label, LogFile.LevelMarker2Label);
            Tab.AddPlotToDocument(doc, Resources.LogPeakFrequencyPrintoutTitle, BuildPlotModelFrequency(true), "", "");

            AddTracesToDocument(doc, logFile.Header, Resources.LogPeakTracesPrintoutTitle);

            return doc;
        }

        private PlotModel BuildPlotModelLevel(bool print = false)
        {
            return BuildPlotModel(PeakLevelColumnHeading, item => new OxyPlot.DataPoint(((LogPeak)item).LogNum, ((LogPeak)item).Level),
                LogFile.LevelMarker1?.Level ?? 0, LogFile.LevelMarker2?.Level ?? 0, print);
        }

        private PlotModel BuildPlotModelFrequency(bool print = false)
        {
            return BuildPlotModel(PeakFrequencyColumnHeading, item => new OxyPlot.DataPoint(((LogPeak)item).LogNum, ((LogPeak)item).Frequency),
                LogFile.LevelMarker1?.Frequency ?? 0, LogFile.LevelMarker2?.Frequency ?? 0, print);
        }

        /// <summary>
        /// One series over the log numbers, with the highest-level reading marked in yellow and
        /// the lowest-level one in cyan at the given Y values. Screen plots use light text on the
        /// dark background; printing swaps the two.
        /// </summary>
        private PlotModel BuildPlotModel(string title, Func<object, OxyPlot.DataPoint> mapping, double marker1Y, double marker2Y, bool print)
        {
            OxyColor plotTextColor = oxyWhite;
            OxyColor plotBackgroundColor = oxyBackGround;
            if (print)
            {
                plotTextColor = oxyBackGround;
                plotBackgroundColor = oxyWhite;
            }
            PlotModel plotModel = new PlotModel { PlotAreaBorderColor = plotTextColor, Legends = { new OxyPlot.Legends.Legend { TextColor = plotTextColor } }, Title = title, TextColor = plotTextColor };
            LinearAxis xAxis = new LinearAxis { Position = AxisPosition.Bottom, Title = Resources.GraphLevelLogNumTitle, TextColor = plotTextColor, TicklineColor = plotTextColor, TitleColor = plotTextColor };
            LinearAxis yAxis = new LinearAxis { Position = AxisPosition.Left, Title = title, TextColor = plotTextColor, TicklineColor = plotTextColor, TitleColor = plotTextColor };

            // Above 25 readings the X axis aims at about ten major ticks, as on the centre-level
            // plot.
            if (Points?.Count > 25)
            {
                xAxis.MajorStep = Points.Count / 10;
                xAxis.MinorStep = Math.Max(Points.Count / 100, 1);
            }
            else
            {
                xAxis.MajorStep = 1;
                xAxis.MinorStep = 1;
            }

            plotModel.Axes.Add(yAxis);
            plotModel.Axes.Add(xAxis);
            plotModel.Background = plotBackgroundColor;

            plotModel.Series.Add(new LineSeries
            {
                Title = title,
                Color = oxyGreen,
                CanTrackerInterpolatePoints = false,
                LineStyle = LineStyle.Solid,
                Background = plotBackgroundColor,
                MarkerType = MarkerType.None,
                MarkerStroke = oxyGreen,
                ItemsSource = Points,
                Mapping = mapping,
            });

            // A log without readings has no markers, and none is added.
            if (LogFile.LevelMarker1 != null)
            {
                plotModel.Annotations.Add(new PointAnnotation
                {
                    X = LogFile.LevelMarker1.LogNum,
                    Y = marker1Y,
                    Stroke = OxyColor.FromRgb(255, 255, 0),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(255, 255, 0),
                    TextColor = OxyColor.FromRgb(255, 255, 0),
                });
                plotModel.Annotations.Add(new PointAnnotation
                {
                    X = LogFile.LevelMarker2.LogNum,
                    Y = marker2Y,
                    Stroke = OxyColor.FromRgb(0, 255, 255),
                    StrokeThickness = 3,
                    Fill = OxyColor.FromRgb(0, 255, 255),
                    TextColor = OxyColor.FromRgb(0, 255, 255),
                });
            }

            return plotModel;
        }

        public override bool Save()
        {
            return false;
        }

        public override bool SaveAs(string filename)
        {
            return false;
        }

        /// <summary>
        /// Any failure while exporting is reported to the user as a warning and returns false
        /// instead of throwing.
        /// </summary>
        public override bool Export(string filename)
        {
            try
            {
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
