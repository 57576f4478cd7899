using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// One logged sweep of a full-trace log: its name (log number and time) and its 271 points.
    /// </summary>
    public class LogFull : ModelBase
    {
        private string logHeader;
        private bool traceSelected;
        private List<DataPoint> points = new List<DataPoint>();

        /// <summary>
        /// Only suitable for serialization.
        /// </summary>
        protected LogFull()
        {
        }

        /// <summary>
        /// An empty logged sweep with its name.
        /// </summary>
        public LogFull(string logHeader)
        {
            this.logHeader = logHeader;
        }

        /// <summary>
        /// The sweep's name, e.g. "Log 3 10:15:30", used as its series title.
        /// </summary>
        public string LogHeader
        {
            get => logHeader;
            set
            {
                logHeader = value;
                OnPropertyChanged(nameof(LogHeader));
            }
        }

        /// <summary>
        /// Whether the sweep is plotted and taken by the "as new limit / trace" commands.
        /// </summary>
        public bool TraceSelected
        {
            get => traceSelected;
            set
            {
                traceSelected = value;
                OnPropertyChanged(nameof(TraceSelected));
            }
        }

        /// <summary>
        /// The sweep's points in frequency order.
        /// </summary>
        public List<DataPoint> Points
        {
            get => points;
            set
            {
                points = value;
                OnPropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// A new trace of this sweep's points, read back like a trace file from the log header
        /// written as a trace file header (see <see cref="LogFileHeader.BuildTraceFileHeader"/>).
        /// </summary>
        public Trace GetTrace(LogFileHeader header)
        {
            var builder = new StringBuilder(header.BuildTraceFileHeader());
            foreach (DataPoint point in Points)
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{0},{1}\r\n", point.Frequency.Value, point.Level.Value));
            }
            return Trace.LoadFromString(builder.ToString(), LogHeader, "", "", true);
        }

        /// <summary>
        /// A logged sweep is never edited.
        /// </summary>
        public override bool Changed()
        {
            return HasChanged;
        }
    }
}
