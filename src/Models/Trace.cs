using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// An amplitude trace: a trace file header (see <see cref="LogFileHeader.BuildTraceFileHeader"/>)
    /// followed by one "frequency,level" row per point. Also the reference and view traces of a log.
    /// </summary>
    public class Trace : ModelBase
    {
        private string text = "";
        private bool on;
        private bool enabled;
        private string filename = "";
        private List<TracePoint> points = new List<TracePoint>();
        private string memo;
        private string memoFile;
        private LogFileHeader header;
        private ILimits limits;

        /// <summary>
        /// Only suitable for serialization; the header stays null.
        /// </summary>
        protected Trace()
        {
        }

        /// <summary>
        /// An empty trace with its memo. The header stays null until the trace is loaded.
        /// </summary>
        public Trace(string memo, string memoFile, bool isNew)
        {
            this.memo = memo;
            this.memoFile = memoFile;
            limits = new LimitPatternLimits();
            New = isNew;
        }

        /// <summary>
        /// The text of the header line the trace came from, e.g. "On,271,REF.CSV".
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Whether the trace is switched on.
        /// </summary>
        public bool On
        {
            get => on;
            set
            {
                on = value;
                OnPropertyChanged(nameof(On));
            }
        }

        /// <summary>
        /// Whether the trace holds points.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        /// <summary>
        /// The file the trace came from.
        /// </summary>
        public string Filename
        {
            get => filename;
            set
            {
                filename = value;
                OnPropertyChanged(nameof(Filename));
            }
        }

        /// <summary>
        /// The points, in file order.
        /// </summary>
        public List<TracePoint> Points
        {
            get => points;
            set
            {
                points = value;
                OnPropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// The memo text.
        /// </summary>
        public string Memo
        {
            get => memo;
            set
            {
                memo = value;
                OnPropertyChanged(nameof(Memo));
            }
        }

        /// <summary>
        /// The file holding the memo.
        /// </summary>
        public string MemoFile
        {
            get => memoFile;
            set
            {
                memoFile = value;
                OnPropertyChanged(nameof(MemoFile));
            }
        }

        /// <summary>
        /// The trace file header.
        /// </summary>
        public LogFileHeader Header
        {
            get => header;
            set
            {
                header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        /// <summary>
        /// The header values a trace file carries, for display and printout.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ObservableCollection<HeaderItem> HeaderItems
        {
            get
            {
                var items = new ObservableCollection<HeaderItem>();
                foreach (HeaderItem item in new[]
                         {
                             Header.InstrumentModelHeader, Header.TraceTypeHeader, Header.StartFrequencyHeader,
                             Header.StopFrequencyHeader, Header.CentreFrequencyHeader, Header.SpanFrequencyHeader,
                             Header.RBWHeader, Header.VBWHeader, Header.DetectorTypeHeader, Header.SweepModeHeader,
                             Header.ReferenceLevelHeader,
                         })
                {
                    // Items that do not apply to the instrument model are null.
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// The level range of the plot: the one limit patterns use.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ILimits Limits
        {
            get => limits;
            set
            {
                limits = value;
                OnPropertyChanged(nameof(Limits));
            }
        }

        /// <summary>
        /// The point nearest the header's marker 1, or null when that marker is off.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public TracePoint Marker1 => MarkerPoint(Header?.Marker1);

        /// <summary>
        /// The point nearest the header's marker 2, or null when that marker is off.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public TracePoint Marker2 => MarkerPoint(Header?.Marker2);

        /// <summary>
        /// Marker 1 as printed under the plot, empty when the marker is off.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string Marker1Label => MarkerLabel(1, Marker1);

        /// <summary>
        /// Marker 2 as printed under the plot, empty when the marker is off.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string Marker2Label => MarkerLabel(2, Marker2);

        private TracePoint MarkerPoint(Marker marker)
        {
            TracePoint nearest = null;
            if (marker != null && marker.Enabled)
            {
                foreach (TracePoint point in Points)
                {
                    if (nearest == null || Math.Abs(point.Frequency - marker.Value) < Math.Abs(nearest.Frequency - marker.Value))
                    {
                        nearest = point;
                    }
                }
            }
            return nearest;
        }

        private string MarkerLabel(int number, TracePoint point)
        {
            if (point == null)
            {
                return "";
            }
            return $"Marker {number}: {point.Frequency:0.000} {Header.StartFrequency.Units}, {point.Value:0.0} {Header.DisplayUnit}";
        }

        /// <summary>
        /// The trace has changed when it was edited since loading or saving.
        /// </summary>
        public override bool Changed()
        {
            return HasChanged;
        }

        /// <summary>
        /// Reads a trace file: the header, then the points after its last line.
        /// </summary>
        /// <exception cref="Exception">The text has no Start or Stop Frequency line.</exception>
        public static Trace LoadFromString(string fileString, string filename, string memo, string memoFile, bool isNew)
        {
            Trace trace = new Trace(memo, memoFile, isNew);
            trace.Read(fileString, filename, Properties.Resources.TraceInvalidFile);
            return trace;
        }

        /// <summary>
        /// Reads the header, centre and span, and the points that follow the header's last line
        /// (the header parser only takes lines containing ':').
        /// </summary>
        protected void Read(string fileString, string filename, string invalidFileMessage)
        {
            Filename = filename;
            Header = LogFileHeader.LoadFromFile(fileString, filename, checkForStartRow: false);
            if (Header?.StartFrequency == null || Header.StopFrequency == null)
            {
                throw new Exception(invalidFileMessage);
            }
            Header.BuildCentreFrequency();
            Header.BuildSpanFrequency();

            string[] lines = fileString.Split("\r\n");
            for (int i = Array.FindLastIndex(lines, line => line.Contains(':')) + 1; i < lines.Length; i++)
            {
                if (lines[i] != "")
                {
                    string[] fields = lines[i].Split(',');
                    Points.Add(new TracePoint(double.Parse(fields[0], CultureInfo.InvariantCulture),
                        double.Parse(fields[1], CultureInfo.InvariantCulture)));
                }
            }
            HasChanged = false;
        }

        /// <summary>
        /// The points block of a trace file: one "frequency,level" row per point, invariant
        /// culture, each ending with CRLF.
        /// </summary>
        public string BuildPointsCSV()
        {
            var builder = new StringBuilder();
            foreach (TracePoint point in Points)
            {
                builder.Append(string.Format(CultureInfo.InvariantCulture, "{0},{1}\r\n", point.Frequency, point.Value));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes the header and the points to a new file.
        /// </summary>
        public void SaveAs(string filename)
        {
            File.WriteAllText(filename, Header.BuildTraceFileHeader() + BuildPointsCSV());
            Filename = filename;
            HasChanged = false;
            New = false;
        }

        /// <summary>
        /// Exports the trace by serializing its contents to XML or JSON.
        /// </summary>
        /// <param name="filename">The new path and filename of the file to export.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool Export(string filename)
        {
            string filenameExtension = Path.GetExtension(filename);

            if (filenameExtension == ".xml")
            {
                File.WriteAllText(filename, SerializeToXml(this));
                return true;
            }
            else if (filenameExtension == ".json")
            {
                File.WriteAllText(filename, SerializeToJson(this));
                return true;
            }

            return false;
        }
    }
}
