using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using SoldaNex.ViewModels;

namespace SoldaNex.Models
{
    /// <summary>
    /// A peak-level log: the frequency and level of the highest peak, one reading per log.
    /// </summary>
    public class LogFilePeak : LogFileBase
    {
        /// <summary>
        /// One reading of a peak-level log.
        /// </summary>
        public class LogPeak
        {
            /// <summary>Initializes a new instance of the <see cref="LogPeak"/> class.</summary>
            /// <remarks>Only for serialization.</remarks>
            public LogPeak()
            {
            }

            /// <summary>Initializes a new instance of the <see cref="LogPeak"/> class.</summary>
            public LogPeak(int logNum, double frequency, double level, LevelUnits levelUnits)
            {
                LogNum = logNum;
                Frequency = frequency;
                Level = level;
                LevelUnits = levelUnits;
            }

            /// <summary>
            /// The log number of the reading.
            /// </summary>
            public int LogNum { get; set; }

            /// <summary>
            /// The frequency of the peak in MHz.
            /// </summary>
            public double Frequency { get; set; }

            /// <summary>
            /// The level of the peak.
            /// </summary>
            public double Level { get; set; }

            /// <summary>
            /// The units of the level.
            /// </summary>
            public LevelUnits LevelUnits { get; set; }
        }

        private ObservableCollection<LogPeak> peaks = new ObservableCollection<LogPeak>();
        private LogPeak levelMarker1;
        private LogPeak levelMarker2;

        /// <summary>
        /// Only suitable for serialization; the header stays null.
        /// </summary>
        protected LogFilePeak()
        {
        }

        /// <summary>
        /// Reads the body: one "log number,frequency,level" line per reading, the
        /// frequency in MHz and the level in dBm.
        /// </summary>
        /// <exception cref="System.Exception">A line lacks its frequency or level.</exception>
        public LogFilePeak(LogFileHeader header, string body, string memo, string memoFile, bool isNew, ProgressReporter pr)
            : base(header, memo, memoFile, isNew)
        {
            foreach (string line in BodyLines(body, pr))
            {
                pr?.IncrementSection();
                if (line != "")
                {
                    string[] fields = line.Split(',');
                    peaks.Add(new LogPeak(int.Parse(fields[0], CultureInfo.InvariantCulture),
                        double.Parse(fields[1], CultureInfo.InvariantCulture), double.Parse(fields[2], CultureInfo.InvariantCulture), LevelUnits.dBm));
                }
            }

            levelMarker1 = peaks.MaxBy(c => c.Level);
            levelMarker2 = peaks.MinBy(c => c.Level);
        }

        /// <summary>
        /// The readings in file order.
        /// </summary>
        public ObservableCollection<LogPeak> Peaks => peaks;

        /// <summary>
        /// The highest reading, null when the log has none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public LogPeak LevelMarker1 => levelMarker1;

        /// <summary>
        /// The lowest reading, null when the log has none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public LogPeak LevelMarker2 => levelMarker2;

        /// <summary>
        /// The highest reading as printed under the plot, empty when there is none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string LevelMarker1Label => ReadingLabel("Max", levelMarker1);

        /// <summary>
        /// The lowest reading as printed under the plot, empty when there is none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string LevelMarker2Label => ReadingLabel("Min", levelMarker2);

        private static string ReadingLabel(string name, LogPeak reading)
        {
            if (reading == null)
            {
                return "";
            }
            return $"{name}: Log {reading.LogNum}, {reading.Frequency:0.000} MHz, {reading.Level:0.0} {reading.LevelUnits}";
        }
    }
}
