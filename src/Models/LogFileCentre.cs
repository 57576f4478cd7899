using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using SoldaNex.ViewModels;

namespace SoldaNex.Models
{
    /// <summary>
    /// A centre-level log: the level at the centre frequency, one reading per log.
    /// </summary>
    public class LogFileCentre : LogFileBase
    {
        /// <summary>
        /// One reading of a centre-level log.
        /// </summary>
        public class LogCentre
        {
            /// <summary>Initializes a new instance of the <see cref="LogCentre"/> class.</summary>
            /// <remarks>Only for serialization.</remarks>
            public LogCentre()
            {
            }

            /// <summary>Initializes a new instance of the <see cref="LogCentre"/> class.</summary>
            public LogCentre(int logNum, double level, LevelUnits levelUnits)
            {
                LogNum = logNum;
                Level = level;
                LevelUnits = levelUnits;
            }

            /// <summary>
            /// The log number of the reading.
            /// </summary>
            public int LogNum { get; set; }

            /// <summary>
            /// The level read.
            /// </summary>
            public double Level { get; set; }

            /// <summary>
            /// The units of the level.
            /// </summary>
            public LevelUnits LevelUnits { get; set; }
        }

        private ObservableCollection<LogCentre> centres = new ObservableCollection<LogCentre>();
        private LogCentre levelMarker1;
        private LogCentre levelMarker2;

        /// <summary>
        /// Only suitable for serialization; the header stays null.
        /// </summary>
        protected LogFileCentre()
        {
        }

        /// <summary>
        /// Reads the body: one "log number,level" line per reading, the level in dBm.
        /// </summary>
        /// <exception cref="System.Exception">A line lacks its level.</exception>
        public LogFileCentre(LogFileHeader header, string body, string memo, string memoFile, bool isNew, ProgressReporter pr)
            : base(header, memo, memoFile, isNew)
        {
            foreach (string line in BodyLines(body, pr))
            {
                pr?.IncrementSection();
                if (line != "")
                {
                    string[] fields = line.Split(',');
                    centres.Add(new LogCentre(int.Parse(fields[0], CultureInfo.InvariantCulture),
                        double.Parse(fields[1], CultureInfo.InvariantCulture), LevelUnits.dBm));
                }
            }

            levelMarker1 = centres.MaxBy(c => c.Level);
            levelMarker2 = centres.MinBy(c => c.Level);
        }

        /// <summary>
        /// The readings in file order.
        /// </summary>
        public ObservableCollection<LogCentre> Centres => centres;

        /// <summary>
        /// The highest reading, null when the log has none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public LogCentre LevelMarker1 => levelMarker1;

        /// <summary>
        /// The lowest reading, null when the log has none.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public LogCentre LevelMarker2 => levelMarker2;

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

        private static string ReadingLabel(string name, LogCentre reading)
        {
            if (reading == null)
            {
                return "";
            }
            return $"{name}: Log {reading.LogNum}, {reading.Level:0.0} {reading.LevelUnits}";
        }
    }
}
