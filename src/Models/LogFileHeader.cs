/*
 * Parses the text header of a spectrum log into one object, keeps its settings, and turns them
 * back into display rows, a printable table and a trace-file header. LoadFromFile splits the text
 * on CRLF and reads the lines between the "##ST" and "##EN" markers. Each "Key: value" line is
 * matched by substring and written to its field. Blocks such as traces, limits and the
 * compensation table also consume the data lines after them by moving the shared loop index. The
 * HeaderItem properties format the fields on each read for display. BuildTraceFileHeader writes
 * the settings back in the "Key: value," form the parser reads, and BuildCentreFrequency and
 * BuildSpanFrequency derive centre and span from start and stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using SoldaNex.ViewModels;


namespace SoldaNex.Models
{
	/// <summary>
	/// Holds one parsed log header, and nearly every field has a pass-through property. Before
	/// changing how a value is stored, check the parser that fills it and the header properties and
	/// writer that read it.
	/// </summary>
	public class LogFileHeader
    {
        #region Variables
        /// <summary>
        /// Set only by LoadFromFile, when a "Log Type:" value parses after its spaces become
        /// underscores. There is no setter, so otherwise it keeps the enum's default.
        /// </summary>
        private LogFileType type;
        private Marker marker1;
        private Marker marker2;
        private LevelUnits markerUnits;
        private Trace referenceTrace;
        private Trace viewTrace;
        private LevelUnits displayUnit;
        private LevelUnits logTraceUnits;
        /// <summary>
        /// The four frequencies stay null until they are parsed or built. Trace and static-limit
        /// parsing, the Build methods and BuildTraceFileHeader all read them.
        /// </summary>
        private Frequency startFrequency;
        private Frequency stopFrequency;
        private Frequency centreFrequency;
        private Frequency spanFrequency;
        /// <summary>
        /// limit1 and limit2 hold either a LimitPattern or a ChannelMarker. The parser swaps in a
        /// ChannelMarker when a pattern file name starts with "$", and the typed properties below
        /// test the exact runtime type.
        /// </summary>
        private ILimitPattern limit1 = new LimitPattern();
        private ILimitPattern limit2 = new LimitPattern();
        private Offset offset75Ohm = new Offset();
        private Offset offsetFixed = new Offset();
        private CompensationTable compensationTable;
        private bool logInternalAttenuator;
        /// <summary>
        /// Reference level step in dB, read from the "Reference Level:" line. LoadFromFile sets it
        /// to -40, -20, 0 or 20, and ReferenceLevelHeader and BuildTraceFileHeader use it for the
        /// WELRATIX6005/WELRATIX3605 models.
        /// </summary>
        private int attenuatorVal;
        private bool logDemodulation;
        private bool logLiveTraceOn;
        private int logAverageCount;

        /// <summary>
        /// Supplies the frequency and level bounds passed to every Frequency, Marker and Level the
        /// parser builds.
        /// </summary>
        private ILimits limits = new LogFileLimits();
        private String filename = "";
        private String fileVersionString = "";
        /// <summary>
        /// Stays Relative unless a "Prefs Trace CSV:" value parses as the enum.
        /// </summary>
        private PrefsTraceCSV prefsTraceCSVString = PrefsTraceCSV.Relative;
        private String logDate = "";
        private String logSerial = "";
        /// <summary>
        /// Other until a "Product:" or "Model Type:" line is parsed. The header properties and the
        /// writer branch on this value.
        /// </summary>
        private Product logProduct = Product.Other;
        private String logFirmware = "";
        private String logTrigger = "";
        private String logTimer = "";
        private String traceType = "";
        private String logRBW = "";
        private String rBWAutoString = "";
        /// <summary>
        /// Starts null, unlike the string fields around it, until a "Video Filter:" or "VBW:" line
        /// is read.
        /// </summary>
        private String logVideoFilter;
        private String logVBWTrack = "";
        private String logVBWTrackOffset = "";
        private String logDetectorType = "";
        private String logImageRejection = "";
        private String logGraticuleMode = "";
        private String logTraceMode = "";
        private String logGraticuleScale = "";
        private String logGraticuleShift = "";
        private String logUpdateTime = "";
        private String logSweepMode = "";
        private String logSweepTrigger = "";
        private String logLimitCondition = "";
        private String logLimitAction = "";
        private String logLimitUnits = "";
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the compensation table and two empty traces up front, so LoadFromFile can write
        /// their Text, On and Points directly. Markers and frequencies stay null until their lines
        /// are parsed.
        /// </summary>
        public LogFileHeader()
        {
            CompensationTable = new CompensationTable();
            referenceTrace = new Trace("", "", true);
            viewTrace = new Trace("", "", true);
            limit1 = new LimitPattern();
            limit2 = new LimitPattern();
        }
        #endregion

        #region Destructors
        ~LogFileHeader()
        {
	        limits = null;
			marker1 = null;
			marker2 = null;
			referenceTrace = null;
			viewTrace = null;
			startFrequency = null;
			stopFrequency = null;
			centreFrequency = null;
			spanFrequency = null;
			limit1 = null;
			limit2 = null;
			offset75Ohm = null;
			offsetFixed = null;
			compensationTable = null;
		}
		#endregion
		
		#region Properties

		/// <summary>
		/// Read-only from outside; LoadFromFile writes the field directly.
		/// </summary>
		public LogFileType Type => type;

		/// <summary>
		/// Each header property builds a new HeaderItem on every read and is excluded from XML and
		/// JSON, so it reflects the current fields. This one needs CentreFrequency to be non-null,
		/// set by LoadFromFile or BuildCentreFrequency.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem CentreFrequencyHeader => new HeaderItem("Centre",$"{CentreFrequency.Value} {CentreFrequency.Units}");

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem SpanFrequencyHeader => new HeaderItem("Span", $"{SpanFrequency.Value} {SpanFrequency.Units}");

		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem StartFrequencyHeader => new HeaderItem("Start", $"{StartFrequency.Value} {StartFrequency.Units}");

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem StopFrequencyHeader => new HeaderItem("Stop", $"{StopFrequency.Value} {StopFrequency.Units}");

		/// <summary>
		/// Shows LogRBW as stored, which the parser has already stripped of spaces.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem RBWHeader => new HeaderItem("RBW", $"{logRBW}");

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem VideoFilterHeader
        {
            get
            {
                switch(logProduct){
	                case Product.WELRATIX6005:
	                case Product.WELRATIX3605:
		                // For WELRATIX6005/WELRATIX3605 this label shows the RBW text, not the video filter.
		                return new HeaderItem("VBW", logRBW);
					default:
						return new HeaderItem("VidF", logVideoFilter);
                }
            }
        }

		/// <summary>
		/// For WELRATIX6005/WELRATIX3605 the VBW label carries the video filter text.
		/// BuildTraceFileHeader writes this value on its "VBW:" line.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem VBWHeader
		{
			get
			{
				switch (logProduct)
				{
					case Product.WELRATIX6005:
					case Product.WELRATIX3605:
						return new HeaderItem("VBW", logVideoFilter);
					default:
						return new HeaderItem("VidF", logVideoFilter);
				}
			}
		}

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem DetectorTypeHeader
        {
            get
            {
                switch (logProduct)
                {
					// Only WELRATIX6005/WELRATIX3605 logs carry a detector type. Other models return null.
					case Product.WELRATIX6005:
					case Product.WELRATIX3605:
                        return new HeaderItem("Detector Type", logDetectorType);
					default:
						return null;
                }
            }
        }

		/// <summary>
		/// Returns the text of the "Sweep Mode:" line, which the parser stores in
		/// LogImageRejection, under the label "Detector Type". Other models get null.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem SweepModeHeader
		{
			get
			{
				switch (logProduct)
				{
					case Product.WELRATIX6005:
					case Product.WELRATIX3605:
						return new HeaderItem("Detector Type", logImageRejection);
					default:
						return null;
				}
			}
		}

        /// <summary>
        /// Builds the reference level shown for the log by adding the fixed offset level. It
        /// returns null for any display unit other than dBm and dBµV.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem ReferenceLevelHeader
        {
            
            get
            {
                switch (logProduct)
                {
					case Product.WELRATIX6005:
					case Product.WELRATIX3605:
						// WELRATIX6005/WELRATIX3605 use the parsed attenuator step. Example: with dBµV, a
						// step of -20 and an offset of 2, the result is 107 - 20 + 2 = 89.0.
						switch (displayUnit)
						{
							case LevelUnits.dBm:
								// Example: dBm with a step of -20 and an offset of 0 gives -20.0
								// dBm.
								return new HeaderItem("Ref", $"{(attenuatorVal + OffsetFixed.Level.Value):0.0} {displayUnit}");
							case LevelUnits.dBµV:
								return new HeaderItem("Ref", $"{107 + attenuatorVal + OffsetFixed.Level.Value:0.0} {displayUnit}");
                            default:
								return null;
                        }
					// Other models have no stored step and use the internal attenuator flag
					// instead, where off lowers the level by 20. Example: dBµV, attenuator off,
					// offset 0 gives 107 + 0 - 20 = 87.0, the same 87dBuV that
					// BuildTraceFileHeader writes for that case.
					default:
						switch (displayUnit)
						{
							case LevelUnits.dBm:
								if (!logInternalAttenuator)
								{
									return new HeaderItem("Ref", $"{OffsetFixed.Level.Value - 20.0:0.0} {displayUnit}");
								}
								return new HeaderItem("Ref", $"{OffsetFixed.Level.Value:0.0} {displayUnit}");
							case LevelUnits.dBµV:
								if (!logInternalAttenuator)
								{
									return new HeaderItem("Ref", $"{107.0 + OffsetFixed.Level.Value - 20.0:0.0} {displayUnit}");
                                }
                                return new HeaderItem("Ref", $"{107.0 + OffsetFixed.Level.Value:0.0} {displayUnit}");
							default:
								return null;
                        }
                }
            }
        }

		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem LogDateHeader => new HeaderItem("Log Date", logDate);

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem SerialNumberHeader => new HeaderItem("Serial Number",logSerial);

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem InstrumentModelHeader => new HeaderItem("Instrument Model", logProduct.ToString());

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem InstrumentFirmwareHeader => new HeaderItem("Instrument Firmware", logFirmware);

        /// <summary>
        /// Reverses the parser, which turns spaces into underscores before parsing the enum, so
        /// underscores show as spaces here.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem LogTypeHeader => new HeaderItem("Log Type", $"{Type}".Replace('_', ' '));

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem LogTriggerHeader => new HeaderItem("Log Trigger", logTrigger);

		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem TraceTypeHeader => new HeaderItem("Trace Type", traceType);

        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem LimitConditionHeader => new HeaderItem("Limit Condition", logLimitCondition);

		/// <summary>
		/// A Points count other than 1 means a pattern file or a channel marker. These are told
		/// apart by exact runtime type, so a subclass of either shows "Unknown". One point means
		/// the old static line, shown by its offset through a cast to LimitPattern.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public HeaderItem Limit1Header {
			get {
				if (Limit1.Points != 1)
				{
					if (Limit1.GetType() == typeof(LimitPattern))
					{
						return new HeaderItem("Limit 1", $"{Limit1.Filename} Offset = {((LimitPattern) Limit1).Offset} dB");
					}
					if (Limit1.GetType() == typeof(ChannelMarker))
					{
						return new HeaderItem("Channel Marker 1", $"{Limit1.Filename}");
					}
					return new HeaderItem("Limit 1", $"Unknown");
				}
				return new HeaderItem("Limit 1", $"Line Offset = {((LimitPattern)Limit1).Offset} dB");
			}
		}


        /// <summary>
        /// Same rules as Limit1Header, applied to Limit2.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem Limit2Header
        {
	        get
	        {
		        if (Limit2.Points != 1)
		        {
			        if (Limit2.GetType() == typeof(LimitPattern))
			        {
				        return new HeaderItem("Limit 2", $"{Limit2.Filename} Offset = {((LimitPattern)Limit2).Offset} dB");
			        }
			        if (Limit2.GetType() == typeof(ChannelMarker))
			        {
				        return new HeaderItem("Channel Marker 2", $"{Limit2.Filename}");
			        }
			        return new HeaderItem("Limit 2", $"Unknown");
		        }
		        return new HeaderItem("Limit 2", $"Line Offset = {((LimitPattern)Limit2).Offset} dB");
	        }
        }

        /// <summary>
        /// Shows ON with the table's file name, or just OFF when the table is disabled.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public HeaderItem CompensationHeader
        {
	        get
	        {
		        if (CompensationTable.Enabled)
		        {
			        return new HeaderItem("Compensation", $"ON {CompensationTable.Filename}");
		        }
		        else
		        {
			        return new HeaderItem("Compensation", "OFF");

		        }
	        }
        }

		public bool LiveTrace => logLiveTraceOn;

		/// <summary>
		/// ViewTraceOn and RefTrace read through to the traces, which the constructor creates so
		/// these never start null.
		/// </summary>
		public bool ViewTraceOn => viewTrace.On;

		public bool RefTrace => referenceTrace.On;

		/// <summary>
		/// Reads Enabled from whichever object currently fills limit1, pattern or channel marker.
		/// </summary>
		public bool Limit1On => limit1.Enabled;

		public bool Limit2On => limit2.Enabled;

		public ILimits Limits => limits; 

		public string FileVersionString
		{
			get => fileVersionString;
			set => fileVersionString = value;
		}

		public PrefsTraceCSV PrefsTraceCSVString
		{
			get => prefsTraceCSVString;
			set => prefsTraceCSVString = value;
		}

		public string LogDate
		{
			get => logDate;
			set => logDate = value;
		}

		public string LogSerial
		{
			get => logSerial;
			set => logSerial = value;
		}

		public Product LogProduct
		{
			get => logProduct;
			set => logProduct = value;
		}

		public string LogFirmware
		{
			get => logFirmware;
			set => logFirmware = value;
		}

		public string LogTrigger
		{
			get => logTrigger;
			set => logTrigger = value;
		}

		public string LogTimer
		{
			get => logTimer;
			set => logTimer = value;
		}

		public Marker Marker1
		{
			get => marker1;
			set => marker1 = value;
		}

		public Marker Marker2
		{
			get => marker2;
			set => marker2 = value;
		}

		public LevelUnits MarkerUnits
		{
			get => markerUnits;
			set => markerUnits = value;
		}

		public Trace ReferenceTrace
		{
			get => referenceTrace;
			set => referenceTrace = value;
		}

		public Trace ViewTrace
		{
			get => viewTrace;
			set => viewTrace = value;
		}

		public string TraceType
		{
			get => traceType;
			set => traceType = value;
		}

		public LevelUnits DisplayUnit
		{
			get => displayUnit;
			set => displayUnit = value;
		}

		public LevelUnits LogTraceUnits
		{
			get => logTraceUnits;
			set => logTraceUnits = value;
		}

		public Frequency StartFrequency
		{
			get => startFrequency;
			set => startFrequency = value;
		}

		public Frequency StopFrequency
		{
			get => stopFrequency;
			set => stopFrequency = value;
		}

		public Frequency CentreFrequency
		{
			get => centreFrequency;
			set => centreFrequency = value;
		}

		public Frequency SpanFrequency
		{
			get => spanFrequency;
			set => spanFrequency = value;
		}

		public string LogRBW
		{
			get => logRBW;
			set => logRBW = value;
		}

		public string RBWAutoString
		{
			get => rBWAutoString;
			set => rBWAutoString = value;
		}

		public string LogVideoFilter
		{
			get => logVideoFilter;
			set => logVideoFilter = value;
		}

		public string LogVBWTrack
		{
			get => logVBWTrack;
			set => logVBWTrack = value;
		}

		public string LogVBWTrackOffset
		{
			get => logVBWTrackOffset;
			set => logVBWTrackOffset = value;
		}

		public string LogDetectorType
		{
			get => logDetectorType;
			set => logDetectorType = value;
		}

		public string LogImageRejection
		{
			get => logImageRejection;
			set => logImageRejection = value;
		}

		/// <summary>
		/// Set by the "Internal Attenuator:" line, then overwritten by any later "Reference Level:"
		/// line, which counts only a 0 step as on.
		/// </summary>
		public bool LogInternalAttenuator
		{
			get => logInternalAttenuator;
			set => logInternalAttenuator = value;
		}

		public int AttenuatorVal
		{
			get => attenuatorVal;
			set => attenuatorVal = value;
		}

		public bool LogDemodulation
		{
			get => logDemodulation;
			set => logDemodulation = value;
		}

		public string LogGraticuleMode
		{
			get => logGraticuleMode;
			set => logGraticuleMode = value;
		}

		public bool LogLiveTraceOn
		{
			get => logLiveTraceOn;
			set => logLiveTraceOn = value;
		}
		public string LogTraceMode
		{
			get => logTraceMode;
			set => logTraceMode = value;
		}

		public int LogAverageCount
		{
			get => logAverageCount;
			set => logAverageCount = value;
		}

		public string LogGraticuleScale
		{
			get => logGraticuleScale;
			set => logGraticuleScale = value;
		}

		public string LogGraticuleShift
		{
			get => logGraticuleShift;
			set => logGraticuleShift = value;
		}

		public string LogUpdateTime
		{
			get => logUpdateTime;
			set => logUpdateTime = value;
		}

		public string LogSweepMode
		{
			get => logSweepMode;
			set => logSweepMode = value;
		}

		public string LogSweepTrigger
		{
			get => logSweepTrigger;
			set => logSweepTrigger = value;
		}

		public string LogLimitCondition
		{
			get => logLimitCondition;
			set => logLimitCondition = value;
		}

		public string LogLimitAction
		{
			get => logLimitAction;
			set => logLimitAction = value;
		}

		public string LogLimitUnits
		{
			get => logLimitUnits;
			set => logLimitUnits = value;
		}

		/// <summary>
		/// Limit1 and Limit2 are excluded from XML and JSON. The typed properties further down
		/// expose the same two fields with concrete types and carry no such attributes.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public ILimitPattern Limit1 { get => limit1; set => limit1 = value; }

		[XmlIgnore]
		[JsonIgnore]
		public ILimitPattern Limit2 { get => limit2; set => limit2 = value; }

		/// <summary>
		/// Returns limit1 only when its exact type is LimitPattern, otherwise null. Its setter
		/// shares the field with Limit1 and ChannelMarker1, so whichever is set last wins.
		/// </summary>
		public LimitPattern LimitPattern1
		{
			get
			{
				if(limit1.GetType() == typeof(LimitPattern))
				{
					return (LimitPattern) limit1;
				}
				return null;
			}
			set => limit1 = value;
		}

		/// <summary>
		/// Same as LimitPattern1, for limit2.
		/// </summary>
		public LimitPattern LimitPattern2
		{
			get
			{
				if (limit2.GetType() == typeof(LimitPattern))
				{
					return (LimitPattern)limit2;
				}
				return null;
			}
			set => limit2 = value;
		}

		/// <summary>
		/// Mirror of LimitPattern1 for the ChannelMarker case: non-null only when limit1 is exactly
		/// a ChannelMarker.
		/// </summary>
		public ChannelMarker ChannelMarker1
		{
			get
			{
				if (limit1.GetType() == typeof(ChannelMarker))
				{
					return (ChannelMarker)limit1;
				}
				return null;
			}
			set => limit1 = value;
		}

		/// <summary>
		/// Mirror of LimitPattern2 for the ChannelMarker case on limit2.
		/// </summary>
		public ChannelMarker ChannelMarker2
		{
			get
			{
				if (limit2.GetType() == typeof(ChannelMarker))
				{
					return (ChannelMarker)limit2;
				}
				return null;
			}
			set => limit2 = value;
		}

		public Offset Offset75Ohm { get => offset75Ohm; set => offset75Ohm = value; }

		public Offset OffsetFixed { get => offsetFixed; set => offsetFixed = value; }

		public CompensationTable CompensationTable { get => compensationTable; set => compensationTable = value; }

        public String Filename { get => filename; set => filename = value; }

        #endregion
        #region Build Methods and Calculations
        /// <summary>
        /// Takes the midpoint of start and stop in the start frequency's units, and does nothing
        /// unless both are set. Example: 100 and 371 MHz give 235.5 MHz. Both raw Values are added,
        /// so the result only holds when start and stop share units.
        /// </summary>
        public void BuildCentreFrequency()
        {
	        if(StartFrequency != null && StopFrequency != null){
		        CentreFrequency = new Frequency((StopFrequency.Value + StartFrequency.Value) / 2, StartFrequency.Units, true, false, limits.MinFrequency, limits.MaxFrequency);
	        }
        }

        /// <summary>
        /// Stop minus start in the start frequency's units. Example: 100 to 371 MHz gives 271 MHz.
        /// No ordering of start and stop is checked here.
        /// </summary>
        public void BuildSpanFrequency()
        {
	        if (StartFrequency != null && StopFrequency != null)
	        {
		        SpanFrequency = new Frequency(StopFrequency.Value - StartFrequency.Value, StartFrequency.Units, true, false, limits.MinFrequency, limits.MaxFrequency);
			}
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns null when checkForStartRow is set and the text has no "##ST", or when no line
        /// with a colon was found. Otherwise it returns the header built from every recognised
        /// line. Keys are tested with independent Contains checks, so one line can fill several
        /// fields. The reporter gets the line count as its total but is advanced only for ##ST and
        /// for lines the block readers consume.
        /// </summary>
        public static LogFileHeader LoadFromFile(string headerString, string filename, bool checkForStartRow = true, ProgressReporter pr = null)
        {
	        bool foundItem = false;
	        LogFileHeader logFileHeader = new LogFileHeader
	        {
		        Filename = filename,
		        PrefsTraceCSVString = PrefsTraceCSV.Relative,
	        };
	        // hwUnits is passed as the units for every Frequency and Marker built below.
	        Hertz hwUnits = Hertz.MHz;
	        if (!headerString.Contains("##ST") && checkForStartRow)
	        {
				return null;
	        }
	        // Only CRLF separates lines, so text with bare LF line ends stays as one long line.
	        string[] headerLines = headerString.Split("\r\n");
	        pr?.SetSectionTotal(headerLines.Length);
	        for (int i = 0; i < headerLines.Length; i++)
	        {
		        string lineString = headerLines[i];
		        // The marker line holds no data, so the index moves past it and the next line is
		        // processed in the same pass.
		        if (lineString == "##ST")
		        {
			        i++;
			        lineString = headerLines[i];
					pr?.IncrementSection();
		        }

		        // Anything after ##EN is ignored.
		        if (lineString == "##EN")
		        {
			        break;
		        }
				// Lines without a colon are skipped. This includes the bare data lines of traces
				// and tables, which the block readers consume by advancing i themselves.
				if (lineString != "" && lineString.Contains(":"))
		        {
			        foundItem = true;
			        // Drops one trailing comma, the terminator BuildTraceFileHeader writes on
			        // every line.
			        if (lineString.EndsWith(","))
			        {
				        lineString = lineString.Substring(0, lineString.Length - 1);
			        }
			        // lineValue is the trimmed text between the first and second colon. A value
			        // that itself contains a colon, such as the log timer, must rejoin the later
			        // parts.
			        string[] lineParts = lineString.Split(':');
			        string lineValue = lineParts[1].Trim();
			        if (lineString.Contains("File Version Number...:"))
			        {
				        logFileHeader.FileVersionString = lineValue;
			        }

			        if (lineString.Contains("Prefs Trace CSV:")
			            && Enum.TryParse(lineValue.Trim(), out PrefsTraceCSV prefsTraceCSV))
			        {
				        logFileHeader.PrefsTraceCSVString = prefsTraceCSV;
			        }

			        if (lineString.Contains("Date DD-MM-YY:"))
			        {
				        logFileHeader.LogDate = lineValue;
			        }

			        if (lineString.Contains("Serial No:"))
			        {
				        logFileHeader.LogSerial = lineValue;
			        }

			        if (lineString.Contains("Product:")
			            || lineString.Contains("Model Type:"))
			        {
				        // An unrecognised product name resets LogProduct to Other rather than
				        // keeping an earlier value.
				        if (Enum.TryParse(lineValue, out Product product))
				        {
					        logFileHeader.LogProduct = product;
				        }
				        else
				        {

					        logFileHeader.LogProduct = Product.Other;
				        }
			        }

			        if (lineString.Contains("Analyser Firmware:"))
			        {
				        logFileHeader.LogFirmware = lineValue;
			        }

			        if (lineString.Contains("Log Type:")
			            && Enum.TryParse(lineValue.Replace(" ", "_"), out LogFileType logFileType))
			        {
				        logFileHeader.type = logFileType;
			        }

			        if (lineString.Contains("Log Trigger:"))
			        {
				        logFileHeader.LogTrigger = lineValue;
			        }

			        // Example: "Log Timer (mm-ss): 01:30" splits into " 01" and "30", giving
			        // "01:30".
			        if (lineString.Contains("Log Timer (mm-ss):"))
			        {
				        logFileHeader.LogTimer = lineValue + ":" + lineParts[2];
			        }

			        // Marker 1
			        if (lineString.Contains("Marker1:"))
			        {
				        // Field 0 holds the On/Off text and field 1 the marker frequency, read in
				        // hwUnits. The whole value text is kept in marker.
				        string[] fields = lineValue.Split(',');
				        logFileHeader.Marker1 = new Marker(fields[1].ConvertStringToDouble(), hwUnits, false,logFileHeader.Limits.MinFrequency,logFileHeader.Limits.MaxFrequency)
				        {
					        marker = lineValue,
					        Enabled = fields[0].ToUpper().Contains("ON")
				        };
			        }

			        // Marker 2
			        if (lineString.Contains("Marker2:"))
			        {
				        string[] fields = lineValue.Split(',');

				        logFileHeader.Marker2 = new Marker(fields[1].ConvertStringToDouble(), hwUnits, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency)
				        {
					        marker = lineValue,
					        Enabled = fields[0].ToUpper().Contains("ON")
				        };
			        }

			        if (lineString.Contains("Marker Units:")
			            && Enum.TryParse(lineValue, out LevelUnits markerLevelUnits))
			        {
				        logFileHeader.MarkerUnits = markerLevelUnits;
			        }

			        if (lineString.Contains("Trace Type:"))
			        {
				        logFileHeader.TraceType = lineValue;
			        }

			        // An unparsable unit leaves LogTraceUnits unchanged and falls back to dBµV for
			        // display. A later "Reference Level:" line sets DisplayUnit again.
			        if (lineString.Contains("Trace Units:"))
			        {
				        logFileHeader.DisplayUnit = LevelUnits.dBµV;
				        if (Enum.TryParse(lineValue, out LevelUnits traceLevelUnits))
				        {
					        logFileHeader.LogTraceUnits = traceLevelUnits;
					        logFileHeader.DisplayUnit = traceLevelUnits;
				        }
			        }

			        // Start and stop must appear before any trace or single-level limit block,
			        // because those blocks read the Values.
			        if (lineString.Contains("Start Frequency:"))
			        {
				        logFileHeader.StartFrequency = Frequency.LoadFromText(lineValue, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency);
			        }

			        if (lineString.Contains("Stop Frequency:"))
			        {
				        logFileHeader.StopFrequency = Frequency.LoadFromText(lineValue, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency);
			        }
					if (lineString.Contains("Centre Frequency:"))
			        {
				        logFileHeader.CentreFrequency = Frequency.LoadFromText(lineValue, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency);
			        }
			        if (lineString.Contains("Span Frequency:"))
			        {
				        logFileHeader.SpanFrequency = Frequency.LoadFromText(lineValue, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency);
			        }
			        // "Auto RBW:" lines also contain "RBW:", so the inner test keeps them out of
			        // LogRBW. Example: " 100 kHz" is stored as "100kHz".
			        if (lineString.Contains("RBW:"))
			        {
				        if (lineString.Contains("Auto RBW:"))
				        {
					        logFileHeader.RBWAutoString = lineValue;
				        }
				        else
				        {
					        logFileHeader.LogRBW = lineValue.Replace(" ", "");
				        }
			        }

			        // The same field takes the video filter from one model family and the VBW from
			        // the other.
			        if (lineString.Contains("Video Filter:")
			            || lineString.Contains("VBW:"))
			        {
				        logFileHeader.LogVideoFilter = lineValue;
			        }

			        // "VBW Track:" and "VBW Track Offset:" do not contain "VBW:", so LogVideoFilter
			        // is not overwritten by these lines.
			        if (lineString.Contains("VBW Track:"))
			        {
				        string tmp = lineString.Replace("VBW Track:", "").TrimStart();
				        logFileHeader.LogVBWTrack = tmp.Replace(",", "");
			        }

			        if (lineString.Contains("VBW Track Offset:"))
			        {
				        string tmp = lineString.Replace("VBW Track Offset:", "").TrimStart();
				        logFileHeader.LogVBWTrackOffset = tmp.Replace(",", "");
			        }


			        if (lineString.Contains("Detector Type:"))
			        {
				        logFileHeader.LogDetectorType = lineValue;
			        }

			        // A "Sweep Mode:" line also matches the LogSweepMode test further down, so its
			        // text lands in both fields.
			        if (lineString.Contains("Sweep Mode:"))
			        {
				        logFileHeader.LogImageRejection = lineValue;
			        }

			        if (lineString.Contains("Internal Attenuator:"))
			        {
				        logFileHeader.LogInternalAttenuator = (lineValue.ToUpper().Contains("ON"));
			        }

			        // The unit and step are picked by substring, tested in order. Example:
			        // "-20dBm" gives dBm and -20, while "+87dBuV" is not dBm, contains 87 and
			        // gives -20. A dBµV value containing none of 87, 107 or 127 falls through to
			        // -40.
			        if (lineString.Contains("Reference Level:"))
			        {
				        
				        if (lineString.Contains("dBm"))
				        {
					        logFileHeader.DisplayUnit = LevelUnits.dBm;
					        if (lineString.Contains("-20"))
					        {
								logFileHeader.AttenuatorVal = -20;
					        }
					        else if (lineString.Contains("+20"))
					        {
						        logFileHeader.AttenuatorVal = 20;
					        }
					        else if (lineString.Contains("-40"))
					        {
						        logFileHeader.AttenuatorVal = -40;
					        }
							else
					        {
						        logFileHeader.AttenuatorVal = 0;
					        }
				        }
				        else
				        {
					        logFileHeader.DisplayUnit = LevelUnits.dBµV;
					        if (lineString.Contains("87"))
					        {
						        logFileHeader.AttenuatorVal = -20;


					        }
					        else if (lineString.Contains("107"))
					        {
						        logFileHeader.AttenuatorVal = 0;
					        }
					        else if (lineString.Contains("127"))
					        {
						        logFileHeader.AttenuatorVal = 20;
					        }
					        else
					        {
								logFileHeader.AttenuatorVal = -40;
					        }
				        }
				        // The writer records the attenuator as on with a 0 step (0dBm / 107dBuV).
				        logFileHeader.LogInternalAttenuator = logFileHeader.AttenuatorVal == 0;
			        }

			        if (lineString.Contains("Demodulation:"))
			        {
				        logFileHeader.LogDemodulation = (lineValue.Contains("On"));
			        }

			        if (lineString.Contains("Graticule Mode:"))
			        {
				        logFileHeader.LogGraticuleMode = lineValue;
			        }

			        // Field 0 is On/Off, field 1 the point count, and field 2 an optional file
			        // name. Only a count of 271 reads data, consuming the next 271 lines with one
			        // level each. Any other count marks the trace disabled and consumes nothing.
			        // Convert.ToInt32 throws on a non-numeric count.
			        if (lineString.Contains("Reference Trace:"))
			        {
				        string[] fields = lineValue.Split(',');
				        logFileHeader.ReferenceTrace.Text = lineValue;
				        logFileHeader.ReferenceTrace.On = (fields[0].Contains("On"));
				        if (Convert.ToInt32(fields[1]) == 271)
				        {
					        logFileHeader.ReferenceTrace.Enabled = true;
					        if (fields.Length > 2)
					        {
						        logFileHeader.ReferenceTrace.Filename = fields[2];

					        }
					        else{
						        logFileHeader.ReferenceTrace.Filename = "";

					        }
							logFileHeader.ReferenceTrace.Points = new List<TracePoint>(271);

					        double startFreq = logFileHeader.StartFrequency.Value;
					        // This is the step between trace points.
					        // Example: for 100 to 371 MHz the step is 271/271 = 1 MHz, so point j
					        // sits at 100 + j MHz.
					        double freqStep = (logFileHeader.StopFrequency.Value - logFileHeader.StartFrequency.Value) / 271;
					        for (short j = 0; j < 271; j++)
					        {
						        i++;
						        pr?.IncrementSection();
						        lineString = headerLines[i];
						        // A blank line here is skipped and the next line is read in its
						        // place, for the same frequency slot. The loop always adds exactly
						        // 271 points.
						        if (lineString == "")
						        { // Skip the odd V8 blank empty space
							        i++;
							        pr?.IncrementSection();
							        lineString = headerLines[i];
						        }
						        double frequency = startFreq + (freqStep * j);
						        // After this loop lineString holds the last data line, and the
						        // remaining tests in this pass run against it. lineValue still
						        // holds the trace header's value.
						        logFileHeader.ReferenceTrace.Points.Add(new TracePoint(frequency, lineString.ConvertStringToDouble()));
					        }
				        }
				        else
				        {
					        logFileHeader.ReferenceTrace.Enabled = false;
				        }
			        }

			        // Parsed like the reference trace, except that the file name is always
			        // cleared.
			        if (lineString.Contains("View Trace:"))
			        {
				        string[] fields = lineValue.Split(',');
				        logFileHeader.viewTrace.Text = lineValue;
				        logFileHeader.viewTrace.On = (fields[0].Contains("On"));
				        if (Convert.ToInt32(fields[1]) == 271)
				        {
					        logFileHeader.viewTrace.Enabled = true;
					        logFileHeader.viewTrace.Filename = "";
							logFileHeader.viewTrace.Points = new List<TracePoint>(271);

					        double startFreq = logFileHeader.StartFrequency.Value;
					        double freqStep = (logFileHeader.StopFrequency.Value - logFileHeader.StartFrequency.Value) / 271;
					        for (short j = 0; j < 271; j++)
					        {
						        i++;
								pr?.IncrementSection();
								lineString = headerLines[i];
						        // Same blank-line handling as in the reference trace. One blank
						        // line is skipped and the next line fills the same slot.
						        if (lineString == "")
						        { // Skip the odd V8 blank empty space
							        i++;
							        pr?.IncrementSection();
							        lineString = headerLines[i];
						        }
						        double frequency = startFreq + (freqStep * j);
						        logFileHeader.viewTrace.Points.Add(new TracePoint(frequency, lineString.ConvertStringToDouble()));
					        }
				        }
				        else
				        {
					        logFileHeader.viewTrace.Enabled = false;
				        }
			        }

			        if (lineString.Contains("Live Trace:"))
			        {
				        logFileHeader.LogLiveTraceOn = (lineValue.ToUpper().Contains("ON"));
			        }

			        if (lineString.Contains("Trace Mode:"))
			        {
				        logFileHeader.LogTraceMode = lineValue;
			        }

			        // Convert.ToInt32 throws FormatException on a non-numeric count, which ends
			        // the whole load.
			        if (lineString.Contains("Average Count:"))
			        {
				        logFileHeader.LogAverageCount = Convert.ToInt32(lineValue);
			        }
					if (lineString.Contains("Graticule Scale:"))
			        {
				        logFileHeader.LogGraticuleScale = lineValue;
			        }
			        if (lineString.Contains("Graticule Shift:"))
			        {
				        logFileHeader.LogGraticuleShift = lineValue;
			        }

			        if (lineString.Contains("Update Time:"))
			        {
				        logFileHeader.LogUpdateTime = lineValue;
			        }

			        if (lineString.Contains("Sweep Control:")
			            || lineString.Contains("Sweep Mode:"))
			        {
				        logFileHeader.LogSweepMode = lineValue;
			        }

			        if (lineString.Contains("Sweep Trigger:"))
			        {
				        logFileHeader.LogSweepTrigger = lineValue;
			        }

			        if (lineString.Contains("Limit Condition:"))
			        {
				        logFileHeader.LogLimitCondition = lineValue;
			        }

			        if (lineString.Contains("Limit Action:"))
			        {
				        logFileHeader.LogLimitAction = lineValue;
			        }

			        if (lineString.Contains("Limit Units:"))
			        {
				        logFileHeader.LogLimitUnits = lineValue;
			        }

			        // Replaces Limit1 with a new LimitPattern holding only the offset, discarding
			        // any earlier limit. The offset is added to each level read under the
			        // "Limit1:" line, so it must come first to take effect.
			        if (lineString.Contains("Limit1 Offset:"))
			        {
				        logFileHeader.Limit1 = new LimitPattern();
				        ((LimitPattern)logFileHeader.Limit1).Offset=lineValue.ConvertStringToDouble();

			        }

			        // Field 0 is On/Off and field 1 the kind. For patterns, field 2 is the point
			        // count and field 3 the file name. Points starts at 1, the static line, and a
			        // "Pattern" kind replaces it with the count from the file.
			        if (lineString.Contains("Limit1:"))
			        {
				        logFileHeader.Limit1.Points = 1; // default for old style static limit
				        logFileHeader.Limit1.Name = lineValue;
				        string[] fields = lineValue.Split(',');
				        logFileHeader.Limit1.Enabled = fields[0].ToUpper().Contains("ON");
				        ((LimitPattern)logFileHeader.Limit1).Type = LimitPatternType.Line;

				        if (fields[1].Contains("Pattern"))
				        {
					        // A file name starting with "$" marks a channel marker. Limit1 becomes
					        // a new ChannelMarker, so any offset set on the earlier LimitPattern
					        // is not carried over.
					        if (fields[3].StartsWith("$"))
					        {
						        var tmpMarker = new ChannelMarker();
						        // The marker keeps the On/Off state and name read above.
						        tmpMarker.Enabled = logFileHeader.Limit1.Enabled;
						        tmpMarker.Name = logFileHeader.Limit1.Name;
						        logFileHeader.Limit1 = tmpMarker;
						        tmpMarker.Points = Convert.ToInt32(fields[2]);
						        tmpMarker.Filename = fields[3];
					        }
					        else
					        {
						        ((LimitPattern)logFileHeader.Limit1).Type = LimitPatternType.Pattern;
						        logFileHeader.Limit1.Points = Convert.ToInt32(fields[2]);
						        logFileHeader.Limit1.Filename = fields[3];
					        }
				        }
						// A single stored level becomes a flat line: two points at the start and
						// stop frequencies with the same level. Example: a level of -30 with an
						// offset of 5 gives -25 dB at both ends.
						if (logFileHeader.Limit1.Points == 1)
				        {
					        i++;
							pr?.IncrementSection();
							// Lines inside limit blocks are trimmed before conversion, unlike
							// trace data lines.
							lineString = headerLines[i].Trim();
					        double power = lineString.ConvertStringToDouble();
					        power += ((LimitPattern)logFileHeader.Limit1).Offset;
					        ((LimitPattern)logFileHeader.Limit1).DataPoints.Add(new DataPoint(new Frequency(logFileHeader.StartFrequency.Value, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency),
						        new Level(power,
							        LevelUnits.dB, false,0d, (logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel)), new LimitPatternLimits(), false));
					        ((LimitPattern)logFileHeader.Limit1).DataPoints.Add(new DataPoint(new Frequency(logFileHeader.StopFrequency.Value, hwUnits, true,false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency),
						        new Level(power,
							        LevelUnits.dB, false, 0d, (logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel)), new LimitPatternLimits(), false));
				        }
				        else if (logFileHeader.Limit1.GetType() == typeof(LimitPattern))
				        {
					        // Each pattern line is "frequency,level", and the offset is added to
					        // the level before the point is stored.
					        for (short p = 1; p <= logFileHeader.Limit1.Points; p++)
					        {
						        i++;
								pr?.IncrementSection();
								lineString = headerLines[i].Trim();
						        string[] subFields = lineString.Split(',');
						        double level = subFields[1].ConvertStringToDouble();
						        level += ((LimitPattern)logFileHeader.Limit1).Offset;
						        double frequency = subFields[0].ConvertStringToDouble();
						        ((LimitPattern)logFileHeader.Limit1).DataPoints.Add(new DataPoint(new Frequency(frequency, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency),
							        new Level(level,
								        LevelUnits.dB, false, 0d,(logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel)), new LimitPatternLimits(), false));
					        }
				        }
				        else if (logFileHeader.Limit1.GetType() == typeof(ChannelMarker))
				        {
					        // Channel marker lines keep only the frequency; any later field on the
					        // line is not read.
					        for (short p = 1; p <= logFileHeader.Limit1.Points; p++)
					        {
						        i++;
								pr?.IncrementSection();
								lineString = headerLines[i].Trim();
						        string[] subFields = lineString.Split(',');
						        double frequency = subFields[0].ConvertStringToDouble();
						        ((ChannelMarker)logFileHeader.Limit1).DataPoints.Add(new MarkerPoint(new Frequency(frequency, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency), new ChannelMarkerLimits(), false));
					        }
				        }
			        }

			        if (lineString.Contains("Limit2 Offset:"))
			        {
				        logFileHeader.Limit2 = new LimitPattern();
				        ((LimitPattern)logFileHeader.Limit2).Offset=Convert.ToDouble(lineValue, CultureInfo.InvariantCulture);

			        }

			        // Same layout and rules as the Limit1 block, applied to Limit2.
			        if (lineString.Contains("Limit2:"))
			        {
				        logFileHeader.Limit2.Points = 1; // default for old style static limit
				        logFileHeader.Limit2.Name = lineValue;
				        string[] fields = lineValue.Split(',');
				        logFileHeader.Limit2.Enabled = fields[0].ToUpper().Contains("ON");
				        ((LimitPattern)logFileHeader.Limit2).Type = LimitPatternType.Line;
				        if(fields[1].Contains("Pattern")){
					        if (fields[3].StartsWith("$"))
					        {
						        var tmpMarker = new ChannelMarker();
						        tmpMarker.Enabled = logFileHeader.Limit2.Enabled;
						        tmpMarker.Name = logFileHeader.Limit2.Name;
						        logFileHeader.Limit2 = tmpMarker;
						        tmpMarker.Points = Convert.ToInt32(fields[2]);
						        tmpMarker.Filename = fields[3];
					        }
					        else
					        {

						        ((LimitPattern)logFileHeader.Limit2).Type = LimitPatternType.Pattern;
						        logFileHeader.Limit2.Points = Convert.ToInt32(fields[2]);
						        logFileHeader.Limit2.Filename = fields[3];
					        }
				        }
						if (logFileHeader.Limit2.Points == 1)
				        {
					        i++;
							pr?.IncrementSection();
							lineString = headerLines[i].Trim();
					        double power = lineString.ConvertStringToDouble();

					        power += ((LimitPattern)logFileHeader.Limit2).Offset;
					        ((LimitPattern)logFileHeader.Limit2).DataPoints.Add(new DataPoint(new Frequency(logFileHeader.StartFrequency.Value, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency),
						        new Level(power, LevelUnits.dB,
							        false, 0d, (logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel)), new LimitPatternLimits(), false));
					        ((LimitPattern)logFileHeader.Limit2).DataPoints.Add(new DataPoint(new Frequency(logFileHeader.StopFrequency.Value, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency),
						        new Level(power, LevelUnits.dB,
							        false, 0d, (logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel)), new LimitPatternLimits(), false));
				        } 
				        else if (logFileHeader.Limit2.GetType() == typeof(LimitPattern))
				        {
					        for (short p = 1; p <= logFileHeader.Limit2.Points; p++)
					        {
						        i++;
								pr?.IncrementSection();
								lineString = headerLines[i].Trim();
						        string[] subFields = lineString.Split(',');
						        double level = subFields[1].ConvertStringToDouble();
						        level += ((LimitPattern)logFileHeader.Limit2).Offset;
						        double frequency = subFields[0].ConvertStringToDouble();
						        ((LimitPattern)logFileHeader.Limit2).DataPoints.Add(new DataPoint(new Frequency(frequency, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency), new Level(level, LevelUnits.dB,
							        false, 0d, (logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel)), new LimitPatternLimits(), false));
					        }
				        }
				        else if (logFileHeader.Limit2.GetType() == typeof(ChannelMarker))
				        {
					        for (short p = 1; p <= logFileHeader.Limit2.Points; p++)
					        {
						        i++;
								pr?.IncrementSection();
								lineString = headerLines[i].Trim();
						        string[] subFields = lineString.Split(',');
						        double frequency = subFields[0].ConvertStringToDouble();
						        ((ChannelMarker)logFileHeader.Limit2).DataPoints.Add(new MarkerPoint(new Frequency(frequency, hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency), new ChannelMarkerLimits(), false));
					        }
				        }
			        }

			        // Field 0 is On/Off, and field 1 is a level whose "dBm" suffix is removed
			        // before conversion.
			        if (lineString.Contains("Offset 75 Ohm:"))
			        {
				        string[] fields = lineValue.Split(',');
				        logFileHeader.Offset75Ohm.Enabled = fields[0].ToUpper().Contains("ON");
				        string subString = fields[1].Replace("dBm", "");
				        logFileHeader.Offset75Ohm.Level = new Level(subString.ConvertStringToDouble(),
					        LevelUnits.dBm, false, 0d,(logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel));
			        }

			        // A disabled fixed offset stores a 0 dB level whatever field 1 says, so
			        // ReferenceLevelHeader adds nothing for it.
			        if (lineString.Contains("Fixed Offset:"))
			        {
				        string[] fields = lineValue.Split(',');
				        logFileHeader.OffsetFixed.Enabled = fields[0].ToUpper().Contains("ON");
				        if (logFileHeader.OffsetFixed.Enabled)
				        {
					        string subString = fields[1].Replace("dB", "");
					        logFileHeader.OffsetFixed.Level = new Level(subString.ConvertStringToDouble(),
						        LevelUnits.dB, false, 0d,logFileHeader.Limits.MinLevel, logFileHeader.Limits.MaxLevel);
				        }
				        else
				        {

					        logFileHeader.OffsetFixed.Level = new Level(0,
						        LevelUnits.dB, false, 0d, logFileHeader.Limits.MinLevel, logFileHeader.Limits.MaxLevel);
				        }
			        }

			        // Must come before the table line, since the table's points are created in
			        // these units.
			        if (lineString.Contains("Offset Compensation Units:")
			            && Enum.TryParse(lineValue, out LevelUnits compensationLevelUnits))
			        {
				        logFileHeader.CompensationTable.LevelUnits = compensationLevelUnits;
			        }

			        // Field 0 must be exactly "On" to enable the table, a case-sensitive test
			        // unlike the other switches here. Field 1 is the point count, and field 2 the
			        // file name when the count is positive. Each following line is
			        // "frequency,level", with the frequency parsed under the invariant culture.
			        if (lineString.Contains("Offset Compensation Table:"))
			        {
				        string[] fields = lineValue.Split(',');
				        logFileHeader.CompensationTable.Name = "Offset";
				        logFileHeader.CompensationTable.Points = Convert.ToInt32(fields[1]);
				        logFileHeader.CompensationTable.Enabled = false;
				        if (fields[0] == "On")
				        {
					        logFileHeader.CompensationTable.Enabled = true;
				        }

				        if (logFileHeader.CompensationTable.Points > 0)
				        {
					        logFileHeader.CompensationTable.Filename = fields[2];
					        // A new collection replaces any points left from an earlier table
					        // line.
					        logFileHeader.CompensationTable.DataPoints = new ObservableCollection<DataPoint>();
					        for (int x = 1; x <= logFileHeader.CompensationTable.Points; x++)
					        {
						        i++;
						        pr?.IncrementSection();
						        lineString = headerLines[i].Trim();
						        fields = lineString.Split(',');
						        logFileHeader.CompensationTable.DataPoints.Add(new DataPoint(
							        new Frequency(Convert.ToDouble(fields[0], CultureInfo.InvariantCulture), hwUnits, true, false, logFileHeader.Limits.MinFrequency, logFileHeader.Limits.MaxFrequency), new Level(
								        fields[1].ConvertStringToDouble(),
								        logFileHeader.CompensationTable.LevelUnits,
								        false, 0d, (logFileHeader.Limits.MinLevel), (logFileHeader.Limits.MaxLevel)), new CompensationTableLimits(),false));
					        }
				        }
			        }
		        }
	        }

			// foundItem is set by any non-empty line with a colon, whether or not it matched a
			// key.
			if (foundItem)
			{
				return logFileHeader;
			}
			return null;
        }

        /// <summary>
        /// Builds a flow-document section: a bold title, the file name, then a two-column
        /// Name/Value table filled from items in order. The caller chooses and orders the rows.
        /// </summary>
        public Section HeaderPrintout(ObservableCollection<HeaderItem> items)
        {
	        Section sct = new Section();

	        Paragraph para = new Paragraph { FontSize = 18, FontWeight = FontWeights.Bold };
	        para.Inlines.Add(new Run("Log Information"));
	        sct.Blocks.Add(para);

	        para = new Paragraph();
	        para.Inlines.Add(new Run(Filename));
	        sct.Blocks.Add(para);

	        Table tbl = new Table();
			sct.Blocks.Add(tbl);
			tbl.Columns.Add(new TableColumn());
			tbl.Columns.Add(new TableColumn());
			tbl.Columns[0].Width = GridLength.Auto;
			tbl.Columns[1].Width = GridLength.Auto;

			tbl.RowGroups.Add(new TableRowGroup());
			tbl.RowGroups[0].Rows.Add(new TableRow());

			TableRow heading = tbl.RowGroups[0].Rows[0];
			heading.FontWeight = FontWeights.Bold;
			heading.Cells.Add(new TableCell(new Paragraph(new Run("Name"))));
			heading.Cells.Add(new TableCell(new Paragraph(new Run("Value"))));
			// An empty row follows the heading inside the heading group, before the body group.
			tbl.RowGroups[0].Rows.Add(new TableRow());

			TableRowGroup tbody = new TableRowGroup();
			tbl.RowGroups.Add(tbody);

			foreach (var item in items)
			{
				TableRow tblrow = new TableRow();
				tbody.Rows.Add(tblrow);
				tblrow.Cells.Add(new TableCell(new Paragraph(new Run(item.Name))));
				tblrow.Cells.Add(new TableCell(new Paragraph(new Run(item.Value))));
			}

			return sct;
		}

		/// <summary>
		/// Writes the settings as "Key: value," lines ending in CRLF, the form LoadFromFile reads
		/// back, using fixed widths and the invariant culture. Start and stop frequencies must be
		/// set before calling.
		/// </summary>
		public string BuildTraceFileHeader()
		{
			string returnString = "";

			returnString += string.Format(CultureInfo.InvariantCulture, "Model Type: {0, 7},\r\n", logProduct);
			returnString += string.Format(CultureInfo.InvariantCulture, "File Version Number...: {0,6},\r\n", fileVersionString);
			// Trace Type is always written as Live.
			returnString += "Trace Type: Live,\r\n";

			// The 0000.0000 format pads to four integer digits; for example, 100 becomes
			// 0100.0000.
			returnString += string.Format(CultureInfo.InvariantCulture, "Start Frequency: {0:0000.0000} {1},\r\n", startFrequency.Value, startFrequency.Units);
			returnString += string.Format(CultureInfo.InvariantCulture, "Stop Frequency: {0:0000.0000} {1},\r\n", stopFrequency.Value, stopFrequency.Units);
			returnString += string.Format(CultureInfo.InvariantCulture, "RBW: {0, 8},\r\n", logRBW.Trim());
			returnString += string.Format(CultureInfo.InvariantCulture, "Auto RBW: {0, 4},\r\n", rBWAutoString.Trim());
            // Other models write their video filter. WELRATIX6005/WELRATIX3605 write VBW and its
            // tracking settings, which the parser reads back through its "VBW:" and "VBW Track"
            // tests.
            if (logProduct != Product.WELRATIX6005 && logProduct != Product.WELRATIX3605)
			{
				returnString += string.Format(CultureInfo.InvariantCulture, "Video Filter: {0, 8},\r\n", logVideoFilter);
			}
			else
			{
				returnString += string.Format(CultureInfo.InvariantCulture, "VBW: {0,8},\r\n", VBWHeader.Value.Trim());
				returnString += string.Format(CultureInfo.InvariantCulture, "VBW Track: {0, 4},\r\n", logVBWTrack.Trim());
				returnString += string.Format(CultureInfo.InvariantCulture, "VBW Track Offset: {0, 2},\r\n", logVBWTrackOffset.Trim());
            }
            returnString += string.Format(CultureInfo.InvariantCulture, "Prefs Trace CSV: {0, 10},\r\n", prefsTraceCSVString);

            if (logProduct != Product.WELRATIX6005 && logProduct != Product.WELRATIX3605)
			{
				// Other models only store on/off, so one of two fixed texts is written. Reading
				// them back gives a step of 0 (attenuator on) or -20 (off) for both dBm and dBuV.
				if (logTraceUnits == LevelUnits.dBm)
				{
					if (logInternalAttenuator)
					{
						returnString += "Reference Level:     0dBm,\r\n";
					}
					else
					{
						returnString += "Reference Level:   -20dBm,\r\n";
					}
				}
				else
				{
					if (logInternalAttenuator)
					{
						returnString += "Reference Level: 107dBuV,\r\n";
					}
					else
					{
						returnString += "Reference Level:   87dBuV,\r\n";
					}
				}
			}
			else
			{
				if (logTraceUnits == LevelUnits.dBm)
				{
					// The format always shows a sign: -20 writes "-20" and 0 writes "+0". The dBuV
					// form adds 107, so -20 writes "+87", which the parser maps back to -20.
					returnString += $"Reference Level: {attenuatorVal,8:+#;-#;+0}dBm,\r\n";
				}
				else
				{
					returnString += $"Reference Level: {attenuatorVal + 107,8:+#;-#;+0}dBuV,\r\n";
				}

                // This relies on the else branch only running for WELRATIX6005/WELRATIX3605, where these
                // headers are not null.
                returnString += $"Detector Type: {DetectorTypeHeader.Value,16},\r\n";
				returnString += $"Sweep Mode: {SweepModeHeader.Value,16},\r\n";
            }
			// Joins the on/off text and the level with a comma, giving the two fields the "Fixed
			// Offset:" parser splits.
			string offset = $"{OffsetFixed.Enabled.ToOnOffString()},{OffsetFixed.Level}";
			returnString += $"Fixed Offset: {offset,10},\r\n";
			// Graticule scale and shift are written as fixed text, not taken from
			// LogGraticuleScale or LogGraticuleShift.
			returnString += "Graticule Scale:   10dB/div,\r\n";
			returnString += "Graticule Shift: 00,\r\n";
			return returnString;
		}
		#endregion
	}
}
