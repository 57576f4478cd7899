using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json.Serialization;
using System.Windows.Documents;
using System.Xml.Serialization;
using MVVMHelperCore;
using SoldaNex.ViewModels;

namespace SoldaNex.Models
{
    /// <summary>
    /// What the full-trace, centre-level and peak-level logs share: the parsed header, the memo
    /// from the log's .MEM file, the header printout and export.
    /// </summary>
    public abstract class LogFileBase : ModelBase
    {
        private LogFileHeader header;
        private string memo;
        private string memoFile;

        /// <summary>
        /// Only suitable for serialization; the header stays null.
        /// </summary>
        protected LogFileBase()
        {
        }

        /// <summary>
        /// A log with its parsed header and its memo ("" when the .MEM file does not exist).
        /// </summary>
        protected LogFileBase(LogFileHeader header, string memo, string memoFile, bool isNew)
        {
            this.header = header;
            this.memo = memo;
            this.memoFile = memoFile;
            New = isNew;
        }

        /// <summary>
        /// The header read from between "##ST" and "##EN".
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
        /// The memo text shown beside the log.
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
        /// The memo's file: the log's folder and name with a .MEM extension.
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
        /// The header's printout, built on each read (a FlowDocument block can sit in one document
        /// only).
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Block HeaderPrintout => Header.HeaderPrintout(HeaderItems);

        /// <summary>
        /// The header values a log carries, skipping those the log lacks or that do not apply to
        /// the instrument model.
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
                             Header.LogDateHeader, Header.SerialNumberHeader, Header.InstrumentModelHeader,
                             Header.InstrumentFirmwareHeader, Header.LogTypeHeader, Header.LogTriggerHeader,
                             Header.StartFrequency != null ? Header.StartFrequencyHeader : null,
                             Header.StopFrequency != null ? Header.StopFrequencyHeader : null,
                             Header.CentreFrequency != null ? Header.CentreFrequencyHeader : null,
                             Header.SpanFrequency != null ? Header.SpanFrequencyHeader : null,
                             Header.RBWHeader, Header.VideoFilterHeader, Header.DetectorTypeHeader,
                             Header.SweepModeHeader, Header.ReferenceLevelHeader, Header.Limit1Header,
                             Header.Limit2Header, Header.LimitConditionHeader, Header.CompensationHeader,
                         })
                {
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        /// <summary>
        /// The lines of a log body, the text from "##EN" to the end of the file, without the
        /// "##EN" line itself. Sets the progress section to the line count.
        /// </summary>
        protected static string[] BodyLines(string body, ProgressReporter pr)
        {
            string[] lines = body.Split("\r\n");
            pr?.SetSectionTotal(lines.Length);
            return lines[1..];
        }

        /// <summary>
        /// Nothing in a log is saved back, so it counts as changed only when flagged.
        /// </summary>
        public override bool Changed()
        {
            return HasChanged;
        }

        /// <summary>
        /// Exports the log by serializing its contents to XML or JSON.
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
