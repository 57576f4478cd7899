using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using SoldaNex.ViewModels;

namespace SoldaNex.Models
{
    /// <summary>
    /// A full-trace log: every logged sweep as a trace of 271 points. Raises "Traces" when a
    /// sweep is selected or deselected, and "MaxLevelTrace" and "MaxLevelTraceLoaded" once the
    /// maximum-level trace is built.
    /// </summary>
    public class LogFileFull : LogFileBase
    {
        private ObservableCollection<LogFull> traces = new ObservableCollection<LogFull>();
        private LogFull selectedTrace;
        private Trace maxLevelTrace;
        private bool maxLevelTraceLoaded;
        private DataPoint maxTrace;
        private DataPoint minTrace;

        /// <summary>
        /// Only suitable for serialization; the header stays null.
        /// </summary>
        protected LogFileFull()
        {
        }

        /// <summary>
        /// Reads the body: per logged sweep one line naming it ("Log: number,time,") followed by
        /// its 271 levels in dBm, one per line. Point j of a sweep lies at start + j·(stop −
        /// start)/271 MHz, as in the header's traces. The first sweep starts selected.
        /// </summary>
        /// <exception cref="System.Exception">A sweep has fewer than 271 level lines.</exception>
        public LogFileFull(LogFileHeader header, string body, string memo, string memoFile, bool isNew, ProgressReporter pr)
            : base(header, memo, memoFile, isNew)
        {
            string[] lines = BodyLines(body, pr);
            double startFreq = header.StartFrequency.Value;
            double step = (header.StopFrequency.Value - header.StartFrequency.Value) / 271;

            for (int i = 0; i < lines.Length; i++)
            {
                pr?.IncrementSection();
                if (lines[i] == "")
                {
                    continue;
                }

                string[] fields = lines[i].Substring(lines[i].IndexOf(':') + 1).Trim().TrimEnd(',').Split(',');
                LogFull log = new LogFull($"Log {fields[0].Trim()} {fields[1].Trim()}");
                for (int j = 0; j < 271; j++)
                {
                    i++;
                    pr?.IncrementSection();
                    log.Points.Add(new DataPoint(
                        new Frequency(startFreq + step * j, header.StartFrequency.Units, true, false, header.Limits.MinFrequency, header.Limits.MaxFrequency),
                        new Level(double.Parse(lines[i], CultureInfo.InvariantCulture), LevelUnits.dBm, false, 0d, header.Limits.MinLevel, header.Limits.MaxLevel),
                        header.Limits, false));
                }
                log.PropertyChanged += LogFull_PropertyChanged;
                traces.Add(log);
            }

            if (traces.Count > 0)
            {
                traces[0].TraceSelected = true;
                SelectedTrace = traces[0];
                maxTrace = traces.SelectMany(t => t.Points).MaxBy(p => p.Level.Value);
                minTrace = traces.SelectMany(t => t.Points).MinBy(p => p.Level.Value);
            }
        }

        /// <summary>
        /// Selecting or deselecting a sweep changes what is plotted.
        /// </summary>
        private void LogFull_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LogFull.TraceSelected))
            {
                OnPropertyChanged(nameof(Traces));
            }
        }

        /// <summary>
        /// The logged sweeps in file order.
        /// </summary>
        public ObservableCollection<LogFull> Traces => traces;

        /// <summary>
        /// The sweep selected in the view, used for the custom limit.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public LogFull SelectedTrace
        {
            get => selectedTrace;
            set
            {
                selectedTrace = value;
                OnPropertyChanged(nameof(SelectedTrace));
            }
        }

        /// <summary>
        /// For each of the 271 points the highest level over all sweeps; null until built.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Trace MaxLevelTrace
        {
            get => maxLevelTrace;
            private set
            {
                maxLevelTrace = value;
                OnPropertyChanged(nameof(MaxLevelTrace));
            }
        }

        /// <summary>
        /// Whether the maximum-level trace has been built.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool MaxLevelTraceLoaded
        {
            get => maxLevelTraceLoaded;
            private set
            {
                maxLevelTraceLoaded = value;
                OnPropertyChanged(nameof(MaxLevelTraceLoaded));
            }
        }

        /// <summary>
        /// The highest point over the whole log, null when the log has no sweeps.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public DataPoint MaxTrace => maxTrace;

        /// <summary>
        /// The lowest point over the whole log, null when the log has no sweeps.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public DataPoint MinTrace => minTrace;

        /// <summary>
        /// The highest point as printed under the plot, empty when there is none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string MaxTraceLabel => PointLabel("Max", maxTrace);

        /// <summary>
        /// The lowest point as printed under the plot, empty when there is none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string MinTraceLabel => PointLabel("Min", minTrace);

        private static string PointLabel(string name, DataPoint point)
        {
            if (point == null)
            {
                return "";
            }
            return $"{name}: {point.Frequency.Value:0.000} {point.Frequency.Units}, {point.Level.Value:0.0} {point.Level.Units}";
        }

        /// <summary>
        /// Builds the maximum-level trace; the view model runs this on a worker thread. A log
        /// without sweeps has none.
        /// </summary>
        public void BuildMaxLevelTrace()
        {
            if (traces.Count > 0)
            {
                Trace trace = new Trace("", "", true);
                for (int j = 0; j < traces[0].Points.Count; j++)
                {
                    trace.Points.Add(new TracePoint(traces[0].Points[j].Frequency.Value, traces.Max(t => t.Points[j].Level.Value)));
                }
                MaxLevelTrace = trace;
                MaxLevelTraceLoaded = true;
            }
        }
    }
}
