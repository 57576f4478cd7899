/*
 * Reads a legacy 2702 or 1302 settings file into an in-memory copy of its binary layout. LoadFile
 * checks the .SET extension and scans a two-line text header for the model number, version and
 * checksum. It compares the checksum with SetupBase.CalculateCheckSum and picks a FileVersion by
 * version threshold. LoadBinaryIntoStructure moves the body after the header to the front of a
 * stream and hands a BinaryReaderExtended to PARAMS_STRUCT. Its Load reads every field in file
 * order and then calls the Load of each nested block in turn. Only the V2_00 path reads data; the
 * two older paths throw.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace SoldaNex.Models
{
    public class WELRATIX2702
    {
        #region Compensation Structures and Constants

        private static int GRAN = 18;
        /// <summary>
        /// Length of each limit pattern table in PARAM_LIMIT, used both to allocate and to read the
        /// pattern frequency and amplitude arrays.
        /// </summary>
        private static int LIMIT_LENGTH = 100;
        /// <summary>
        /// Number of points in a stored trace; every trace array except viewdata is read with
        /// exactly this many shorts.
        /// </summary>
        private static int TRACELENGTH = 271;
        private static int COMPENSATION_TABLE_LENGTH = 100; /* maximum number of lines of a compensation file */
        /// <summary>
        /// Rounds TRACELENGTH up to a whole number of GRAN blocks and adds one: 271 / 18 is 15 with
        /// remainder 1, so 16 blocks of 18 give 288, plus one gives 289 shorts for viewdata.
        /// </summary>
        private static int TRACEBUFLEN = 1 + GRAN * (TRACELENGTH / GRAN + ((TRACELENGTH % GRAN) != 0 ? 1 : 0));

        /// <summary>
        /// Menu choice enumeration
        /// </summary>
        public enum CUR_MENU
        {
            /// <summary>
            /// Members take the values 0 to 44 in declaration order, so inserting or removing a
            /// member renumbers every later one and changes how a stored menu byte is read.
            /// </summary>
            CENTRE = 0,
            STARTSTOP,
            STEPVAL,
            SPAN,
            FREQPRESET,
            RBW,
            VIDFILT,
            SWEEP,
            UNUSED14,
            UNUSED15,
            UTILSGRAT,
            REFLEVEL,
            RANGESHIFT,
            OFFSETCOMP,
            LIMITS,
            TRACESCTRL,
            TRACEMODE,
            TRACESSTORES,
            MKRSETUP,
            MKRCTRL,
            LOG,
            UNUSED42,
            UNUSED43,
            SETUPS,
            SYSTEM,
            SYSSCREEN,
            SYSCLOCK,
            SYSTEMALERTS,
            SYSPREFERENCE,
            SYSINSTALL,
            UNUSED61,
            UNUSED62,
            UNUSED63,
            UNUSED64,
            UNUSED65,
            CONTEXTHELP,
            UNUSED72,
            UNUSED73,
            UNUSED74,
            UNUSED75,
            FULLHELP,
            UNUSED82,
            UNUSED83,
            UNUSED84,
            UNUSED85
        };

        /// <summary>
        /// LoadFile maps the header version to these values: 2.0 and above to V2_00, 1.28 up to 2.0
        /// to V1_28, and 1.0 up to 1.28 to V1_00.
        /// </summary>
        public enum FileVersion
        {
            V2_00,
            V1_28,
            V1_00
        };

        #endregion

        #region Globals

        /// <summary>
        /// Reads and validates a whole settings file and returns its parsed setup. Is2702 and
        /// Is1302 are assigned as soon as the first header line is read, so a caller sees them even
        /// when a later check throws. Every failed check raises a plain Exception with a message,
        /// and Is2702 is passed on to pick the labels in later messages.
        /// </summary>
        public PARAMS_STRUCT LoadFile(string filename, ref bool Is2702, ref bool Is1302)
        {

            // The extension test ignores case, so .set and .Set pass as well.
            if (!filename.ToUpper().EndsWith(".SET"))
                throw new Exception("Not a WELRATIX settings file.");

            // The whole file is held in memory, and this same array later becomes the stream
            // buffer in LoadBinaryIntoStructure.
            byte[] bytes = File.ReadAllBytes(filename);

            // Convert to string to read the header.
            string headerstring = "";
            // The loop copies bytes one at a time as characters until it has included two
            // line-feed bytes (value 10). Afterwards i is the index just past the second line feed
            // and marks where the binary body begins.
            int newlinecount = 0;
            int i = 0;
            while (newlinecount < 2 && i < bytes.Length)
            {
                headerstring += ((char)bytes[i]).ToString();
                if (bytes[i] == 10)
                    newlinecount++;
                i++;
            }

            // Files with fewer than two lines, including an empty file, stop here.
            if (newlinecount < 2)
                throw new Exception("No header found.");

            string[] headerlines = headerstring.Split('\n');
            // Only the first header line names the model, so checksum digits such as "2702" on
            // the second line set no flag. If both numbers appear, is2702 is true, and it decides
            // the labels used in error messages.
            Is2702 = headerlines[0].ToUpper().Contains("2702");
            Is1302 = headerlines[0].ToUpper().Contains("1302");

            if (!Is2702 && !Is1302)
                throw new Exception("Not a 2702/1302 file.");

            // Takes the fourth space-separated word of the first line, drops its first character
            // and parses the rest with the invariant culture; a word such as x2.10 yields 2.10. A
            // first line with fewer than four words throws from the array indexer.
            double version_number = Convert.ToDouble(headerlines[0].Split(' ')[3].Substring(1), CultureInfo.InvariantCulture);
            // The second header line holds the expected checksum as a decimal integer.
            int checksum = Convert.ToInt32(headerlines[1]);

            // This runs before LoadBinaryIntoStructure, which rewrites the bytes array in place,
            // so the checksum sees the file exactly as it was read.
            int calchecksum = SetupBase.CalculateCheckSum(bytes, i);
            if (calchecksum != checksum)
                throw new Exception($"Not a valid 2702/1302 file. Checksums don't match: {calchecksum} != {checksum}.");

            // Thresholds are tested from highest to lowest: 2.10 reaches V2_00, 1.5 reaches V1_28,
            // 1.1 reaches V1_00 and 0.9 is rejected.
            if (version_number >= 2.0)               
                return LoadBinaryIntoStructure(bytes, i, FileVersion.V2_00, Is2702);
            else if (version_number >= 1.28)
                return LoadBinaryIntoStructure(bytes, i, FileVersion.V1_28, Is2702);
            else if (version_number >= 1.0)
                return LoadBinaryIntoStructure(bytes, i, FileVersion.V1_00, Is2702);
            else
                throw new Exception("Not a 2702/1302 file.");
        }

        /// <summary>
        /// Loads the binary into structure.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="offset"></param>
        /// <param name="fileVersion"></param>
        /// <exception cref="System.Exception">
        /// </exception>
        public PARAMS_STRUCT LoadBinaryIntoStructure(byte[] bytes, int offset, FileVersion fileVersion, bool is2702)
        {
            // A MemoryStream built over an existing array writes into that array and cannot grow.
            // The loop below therefore shifts the body left inside the caller's bytes: with a
            // 20-byte header and a 100-byte file, bytes 20 to 99 land at 0 to 79, and bytes 80 to
            // 99 keep their old values. Each write goes to an index below the one being read, so
            // no byte is overwritten before it is copied.
            MemoryStream memoryStream = new(bytes);

            // Create a memory stream from the binary
            for (int i = offset; i < bytes.Length; i++)
                memoryStream.WriteByte(bytes[i]);

            // Move back to the front of the stream
            memoryStream.Position = 0;

            // Every field PARAMS_STRUCT reads comes through this reader, starting at the first
            // body byte.
            BinaryReaderExtended binReader = new(memoryStream, 1);

            PARAMS_STRUCT WELRATIX2702Setup = new();

            // A FileVersion outside the three cases leaves the setup as freshly constructed and
            // returns it unchanged.
            switch (fileVersion)
            {
                case FileVersion.V2_00:
                    WELRATIX2702Setup.Load(binReader, is2702);
                break;

                case FileVersion.V1_28:
                    WELRATIX2702Setup.LoadV1_28(binReader, is2702);
                break;

                case FileVersion.V1_00:
                    WELRATIX2702Setup.LoadV1_00(binReader, is2702);
                break;
            }

            return WELRATIX2702Setup;
        }

        #endregion Globals
        #region Sweep Params

        /// <summary>
        /// Holds the 2702/1302 settings block field by field; the order of reads in Load, not the
        /// declaration order here, defines the file layout. FileUpgrader2702To2703 passes the
        /// filled instance to WELRATIX2703.PARAMS_STRUCT.Load.
        /// </summary>
        public class PARAMS_STRUCT
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="PARAMS_STRUCT"/> class.
            /// </summary>
            public PARAMS_STRUCT()
            {
                // Arrays and nested blocks are created here because Load fills freqPresets and the
                // nested blocks in place; the plain arrays are assigned again from the reader
                // during Load.
                version         = new byte[6];
                midkeysel       = new byte[6];
                RefTraceFileName= new byte[16];
                reftrace        = new short[TRACELENGTH];
                viewdata        = new short[TRACELENGTH];
                // Load reads six presets, one PARAM_FREQ per slot in index order.
                freqPresets     = new PARAM_FREQ[6];
                for (int i = 0; i < freqPresets.Length; i++)
                    freqPresets[i] = new();
                sweep           = new PARAM_SWEEP();
                log             = new PARAM_LOG();
                limit           = new PARAM_LIMIT();
                offset          = new PARAM_OFFSET();
                dualTrace       = new DUAL_TRACE_MODE();
            }
            #endregion Constructors        

            #region Properties
            public byte[] version;
            public byte SPAMtype;
            public byte navimode;
            public byte topkeysel;
            public byte topkeyselstore;
            public byte extopkeysel;
            public byte[] midkeysel;

            public byte maxmidkey;

            public byte botkeysel;
            public byte presetkeysel;
            public byte quicksave;

            /// <summary>
            /// This controls what sort of recall and recalltype message is shown.
            /// </summary>
            public byte recalltype;
            public CUR_MENU cur_menu;
            public int last_menu;
            public byte startstoppage;
            public byte mkrnavistep;
            public short m1type;
            public short m2type;
            public short m1typestore;
            public short m2typestore;
            public double m1Freq;
            public double m2Freq;
            public byte activeMkr;
            public byte mkrunits;
            public byte runmode;
            public byte sweepp_prevsrunmode;
            public byte traceflag;
            public byte autospan;
            public byte zerospan;
            public byte units;
            public byte CSMode;
            public byte CSEntryMode;
            public byte SpanFEntryMode;
            public byte StartFEntryMode;
            public byte StopFEntryMode;
            public byte StepSizeEntryMode;
            public byte MkrEntryMode;
            public byte CFep;
            public byte SpanFep;
            public byte StartFep;
            public byte StopFep;
            public byte StepSizeep;
            public byte Mkrep;
            public double StartFreq;
            public double StopFreq;
            public double CentreFreq;
            public double SpanFreq;
            public double StepSize;
            public byte AutoStepSize;
            public byte RBW;
            public byte AutoRBW;
            public byte VBW;
            public byte atten;
            public byte audiostat;
            public byte volume;
            public byte sweephold;
            public double screenres;
            public double PrevStartFreq;
            public double PrevStopFreq;
            public double PrevCentreFreq;
            public double PrevSpanFreq;
            public double PrevStepSize;
            public double PrevMkrFreq;
            public byte FixStart;
            public byte FixStop;
            public byte GratMode;

            public byte LiveSelect;

            /// <summary>
            /// Which trace is being displayed
            /// </summary>
            public byte ViewSelect;

            /// <summary>
            /// Which trace will be saved as a plot file
            /// </summary>
            public byte RefSelect;
            public byte swapped;

            public byte Dateep;
            public byte limiton;
            public byte tracemode;
            public byte tracemode_page;
            public byte averagecount;
            public byte[] RefTraceFileName;
            public short[] reftrace;    // The plot trace (TRACELENGTH)
            public short[] viewdata;    // The view trace ( TRACEBUFLEN - when there are times, ie. zero span)
            public PARAM_FREQ[] freqPresets;
            public byte VertScale;
            public byte VertScaleShift;
            public byte NaviPromptSelect;
            public byte PowerOnState;
            public byte ITEntryMode;
            public byte ITep;
            public double IT;
            public double PrevIT;
            public double SweepTime;
            public PARAM_SWEEP sweep;
            public PARAM_LOG log;
            public PARAM_LIMIT limit;
            public PARAM_OFFSET offset;
            public DUAL_TRACE_MODE dualTrace;

            #endregion Properties
        
            #region Methods

            /// <summary>
            /// Reads the V2.00 layout in strict sequence. Each call consumes the next bytes, so
            /// adding, removing or reordering a read shifts every field after it. Reads whose
            /// result is discarded skip bytes that belong to no field and keep later fields at
            /// their positions in the file. is2702 is not consulted here.
            /// </summary>
            public void Load(BinaryReaderExtended binReader, bool is2702)
            {
                version = binReader.ReadBytes(6);
                SPAMtype = binReader.ReadByte();
                navimode = binReader.ReadByte();
                topkeysel = binReader.ReadByte();
                topkeyselstore = binReader.ReadByte();
                extopkeysel = binReader.ReadByte();
                midkeysel = binReader.ReadBytes(6);
                maxmidkey = binReader.ReadByte();
                botkeysel = binReader.ReadByte();
                presetkeysel = binReader.ReadByte();
                quicksave = binReader.ReadByte();
                recalltype = binReader.ReadByte();
                // Enum.ToObject does not check the byte, so a value above 44 is stored as an
                // unnamed CUR_MENU value rather than failing.
                cur_menu = (CUR_MENU)Enum.ToObject(typeof(CUR_MENU), binReader.ReadByte());
                // A skipped byte sits between the menu number and the 32-bit last_menu.
                binReader.ReadByte();
                last_menu = binReader.ReadInt32();
                startstoppage = binReader.ReadByte();
                mkrnavistep = binReader.ReadByte();
                m1type = binReader.ReadShort();
                m2type = binReader.ReadShort();
                m1typestore = binReader.ReadShort();
                m2typestore = binReader.ReadShort();
                // Two skipped bytes come before the marker frequencies.
                binReader.ReadBytes(2);
                m1Freq = binReader.ReadDouble();
                m2Freq = binReader.ReadDouble();
                activeMkr = binReader.ReadByte();
                mkrunits = binReader.ReadByte();
                runmode = binReader.ReadByte();
                sweepp_prevsrunmode = binReader.ReadByte();
                traceflag = binReader.ReadByte();
                autospan = binReader.ReadByte();
                zerospan = binReader.ReadByte();
                units = binReader.ReadByte();
                CSMode = binReader.ReadByte();
                CSEntryMode = binReader.ReadByte();
                SpanFEntryMode = binReader.ReadByte();
                StartFEntryMode = binReader.ReadByte();
                StopFEntryMode = binReader.ReadByte();
                StepSizeEntryMode = binReader.ReadByte();
                MkrEntryMode = binReader.ReadByte();
                CFep = binReader.ReadByte();
                SpanFep = binReader.ReadByte();
                StartFep = binReader.ReadByte();
                StopFep = binReader.ReadByte();
                StepSizeep = binReader.ReadByte();
                Mkrep = binReader.ReadByte();
                // Three skipped bytes come before the run of frequency doubles.
                binReader.ReadBytes(3);
                StartFreq = binReader.ReadDouble();
                StopFreq = binReader.ReadDouble();
                CentreFreq = binReader.ReadDouble();
                SpanFreq = binReader.ReadDouble();
                StepSize = binReader.ReadDouble();
                AutoStepSize = binReader.ReadByte();
                RBW = binReader.ReadByte();
                AutoRBW = binReader.ReadByte();
                VBW = binReader.ReadByte();
                atten = binReader.ReadByte();
                audiostat = binReader.ReadByte();
                volume = binReader.ReadByte();
                sweephold = binReader.ReadByte();
                screenres = binReader.ReadDouble();
                PrevStartFreq = binReader.ReadDouble();
                PrevStopFreq = binReader.ReadDouble();
                PrevCentreFreq = binReader.ReadDouble();
                PrevSpanFreq = binReader.ReadDouble();
                PrevStepSize = binReader.ReadDouble();
                PrevMkrFreq = binReader.ReadDouble();
                FixStart = binReader.ReadByte();
                FixStop = binReader.ReadByte();
                GratMode = binReader.ReadByte();
                LiveSelect = binReader.ReadByte();
                ViewSelect = binReader.ReadByte();
                RefSelect = binReader.ReadByte();
                swapped = binReader.ReadByte();
                Dateep = binReader.ReadByte();
                limiton = binReader.ReadByte();
                tracemode = binReader.ReadByte();
                tracemode_page = binReader.ReadByte();
                averagecount = binReader.ReadByte();
                RefTraceFileName = binReader.ReadBytes(16);
                // reftrace takes TRACELENGTH (271) shorts while viewdata takes TRACEBUFLEN (289),
                // so after loading the two arrays differ in length.
                reftrace = binReader.ReadShorts(TRACELENGTH);
                viewdata = binReader.ReadShorts(TRACEBUFLEN);
                binReader.ReadBytes(4);
                // Relies on the six PARAM_FREQ objects allocated by the constructor; each one
                // reads its three doubles in the order Start, Stop, Centre.
                foreach (PARAM_FREQ param in freqPresets)
                    param.Load(binReader);
                VertScale = binReader.ReadByte();
                VertScaleShift = binReader.ReadByte();
                NaviPromptSelect = binReader.ReadByte();
                PowerOnState = binReader.ReadByte();        // power on options
                ITEntryMode = binReader.ReadByte();
                ITep = binReader.ReadByte();
                binReader.ReadBytes(2);
                IT = binReader.ReadDouble();
                PrevIT = binReader.ReadDouble();
                SweepTime = binReader.ReadDouble();
                // Nested blocks follow in this fixed order, and each Load consumes all of its own
                // bytes, skipped ones included, before the next one starts.
                sweep.Load(binReader);
                log.Load(binReader);
                limit.Load(binReader);
                offset.Load(binReader);
                dualTrace.Load(binReader);
            }

            /// <summary>
            /// Always throws; is2702 only chooses the model number shown in the message, and
            /// binReader is not read.
            /// </summary>
            public void LoadV1_00(BinaryReaderExtended binReader, bool is2702)
            {
                string Type = is2702 ? "2702" : "1302";

                throw new Exception("WELRATIX" + Type + " V1.00 Files not yet implemented. Please contact SYDANIA for assistance.");
            }

            /// <summary>
            /// Behaves like LoadV1_00 for V1.28 files: nothing is read, and the exception text
            /// names the model chosen by is2702.
            /// </summary>
            public void LoadV1_28(BinaryReaderExtended binReader, bool is2702)
            {
                string Type = is2702 ? "2702" : "1302";

                throw new Exception("WELRATIX"+Type+" V1.28 Files not yet implemented. Please contact SYDANIA for assistance.");
            }

            #endregion
        }

        /// <summary>
        /// One frequency preset, stored as three consecutive doubles read in declaration order.
        /// </summary>
        public class PARAM_FREQ
        {
            #region Properties

            public double StartFreq;
            public double StopFreq;
            public double CentreFreq;

            #endregion Properties

            public void Load(BinaryReaderExtended binReader)
            {
                StartFreq = binReader.ReadDouble();
                StopFreq = binReader.ReadDouble();
                CentreFreq = binReader.ReadDouble();
            }

        };

        public class PARAM_OFFSET
        {
            public byte type;
            public byte att75ohmselect;
            public double reference;
            public double refprev;
            public byte refeditmode;
            public byte refeditpos;
            public byte refselect;
            public byte[] compfile;
            public double[] compfreq;
            public short[] compampl;
            public byte complength;
            public byte compselect;
            public short[] comptrace;

            /// <summary>
            /// Array sizes match the counts Load reads: 16 bytes for compfile,
            /// COMPENSATION_TABLE_LENGTH (100) frequencies and amplitudes, and TRACELENGTH shorts
            /// for comptrace.
            /// </summary>
            public PARAM_OFFSET()
            {
                compfile = new byte[16];
                compfreq = new double[COMPENSATION_TABLE_LENGTH];
                compampl = new short[COMPENSATION_TABLE_LENGTH];
                comptrace = new short[TRACELENGTH];
            }

            /// <summary>
            /// Skipped runs of 6 and 5 bytes keep the doubles and tables at their positions within
            /// the block.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                type = binReader.ReadByte();
                att75ohmselect = binReader.ReadByte();
                binReader.ReadBytes(6);
                reference = binReader.ReadDouble();
                refprev = binReader.ReadDouble();
                refeditmode = binReader.ReadByte();
                refeditpos = binReader.ReadByte();
                refselect = binReader.ReadByte();
                compfile = binReader.ReadBytes(16);
                binReader.ReadBytes(5);
                // Both full 100-entry tables are read before complength, so the stored length
                // never changes how many bytes this block consumes.
                compfreq = binReader.ReadDoubles(COMPENSATION_TABLE_LENGTH);
                compampl = binReader.ReadShorts(COMPENSATION_TABLE_LENGTH);
                complength = binReader.ReadByte();
                compselect = binReader.ReadByte();
                comptrace = binReader.ReadShorts(TRACELENGTH);
            }
        };

        public class PARAM_LIMIT
        {
            public byte condition;
            public byte action;
            public double line1;
            public double line2;
            public double line1Prev;
            public double line2Prev;
            public byte editMode;
            public byte editPos;
            public byte[] pattern1file;
            public byte[] pattern2file;
            public double[] pattern1Freq;
            public double[] pattern2Freq;
            public short[] pattern1Ampl;
            public short[] pattern2Ampl;
            public byte pattern1length;
            public byte pattern2length;
            public byte traceN;
            public byte trace1select;
            public byte trace2select;
            public short[] trace1;
            public short[] trace2;
            public short adjust1;
            public short adjust2;
            public byte adjust1Step;
            public byte adjust2Step;
            public byte fixUnfix;

            public PARAM_LIMIT()
            {
                pattern1file = new byte[16];
                pattern2file = new byte[16];
                pattern1Freq = new double[LIMIT_LENGTH];
                pattern2Freq = new double[LIMIT_LENGTH];
                pattern1Ampl = new short[LIMIT_LENGTH];
                pattern2Ampl = new short[LIMIT_LENGTH];
                trace1 = new short[TRACELENGTH];
                trace2 = new short[TRACELENGTH];
            }

            /// <summary>
            /// Reads two parallel sets of limit data. As in PARAM_OFFSET, both pattern tables are
            /// read at full LIMIT_LENGTH before pattern1length and pattern2length. Skipped runs of
            /// 6, 6, 1 and 7 bytes sit between fields, and the last 7 close the block.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                condition = binReader.ReadByte();
                action = binReader.ReadByte();
                binReader.ReadBytes(6);
                line1 = binReader.ReadDouble();
                line2 = binReader.ReadDouble();
                line1Prev = binReader.ReadDouble();
                line2Prev = binReader.ReadDouble();
                editMode = binReader.ReadByte();
                editPos = binReader.ReadByte();
                pattern1file = binReader.ReadBytes(16);
                pattern2file = binReader.ReadBytes(16);
                binReader.ReadBytes(6);
                pattern1Freq = binReader.ReadDoubles(LIMIT_LENGTH);
                pattern2Freq = binReader.ReadDoubles(LIMIT_LENGTH);
                pattern1Ampl = binReader.ReadShorts(LIMIT_LENGTH);
                pattern2Ampl = binReader.ReadShorts(LIMIT_LENGTH);
                pattern1length = binReader.ReadByte();
                pattern2length = binReader.ReadByte();
                traceN = binReader.ReadByte();
                trace1select = binReader.ReadByte();
                trace2select = binReader.ReadByte();
                binReader.ReadBytes(1);
                trace1 = binReader.ReadShorts(TRACELENGTH);
                trace2 = binReader.ReadShorts(TRACELENGTH);
                adjust1 = binReader.ReadShort();
                adjust2 = binReader.ReadShort();
                adjust1Step = binReader.ReadByte();
                adjust2Step = binReader.ReadByte();
                fixUnfix = binReader.ReadByte();
                binReader.ReadBytes(7);
            }

        };

        public class PARAM_LOG
        {
            public byte type;
            public byte triggerType;
            public byte minutes;
            public byte seconds;
            public byte timerep;
            public UInt32 timer;

            /// <summary>
            /// Five single bytes and three skipped bytes come before the unsigned 32-bit timer,
            /// placing it eight bytes into the block.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                type = binReader.ReadByte();
                triggerType = binReader.ReadByte();
                minutes = binReader.ReadByte();
                seconds = binReader.ReadByte();
                timerep = binReader.ReadByte();
                binReader.ReadBytes( 3);
                timer = binReader.ReadUInt32();
            }
        };

        public class PARAM_SWEEP
        {
            public byte triggerType;
            public byte triggerReArm;

            /// <summary>
            /// Consumes four bytes: the two fields and then two skipped bytes.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                triggerType = binReader.ReadByte();
                triggerReArm = binReader.ReadByte();
                binReader.ReadBytes( 2 );
            }
        };

        public class DUAL_TRACE_MODE
        {
            public byte mode;
            public byte swapped;

            /// <summary>
            /// Reads two bytes with no trailing skip; this is the last block PARAMS_STRUCT.Load
            /// reads.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                mode = binReader.ReadByte();
                swapped = binReader.ReadByte();
            }
        };

    }

    #endregion
}
