/*
 * Reads and writes a fixed-layout binary settings image for the 2703 and 1303 models, and converts
 * settings held by the WELRATIX2702 model into the same structure. LoadFile checks the extension,
 * splits off a two-line text header, checks the model name on its first line, and hands the rest
 * to LoadBinaryIntoStructure. That method fills a PARAMS_STRUCT whose Load walks the body field by
 * field and calls each nested block's Load in turn. The static BuildBinary goes the other way:
 * PARAMS_STRUCT.BuildBinary appends the same fields, padding and nested blocks, a checksum of that
 * body goes into a new header, and the header is placed in front. Both directions read the static
 * lengths at the top of the class, so each Load and its BuildBinary must list the same fields in
 * the same order.
 */
using SoldaNex.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace SoldaNex.Models
{
    public class WELRATIX2703
    {
        /// <summary>
        /// Granule used only by TRACEBUFLEN, which rounds the trace length up to a whole number of
        /// these.
        /// </summary>
        private static int GRAN = 18;
        /// <summary>
        /// Number of points in each limit pattern. pattern1Freq and pattern2Freq are read as this
        /// many doubles, and pattern1Ampl and pattern2Ampl as this many shorts, so a change moves
        /// every later field in the image.
        /// </summary>
        private static int LIMIT_LENGTH = 100;
        /// <summary>
        /// Entry count for the offset block's compensation tables: compfreq is read as this many
        /// doubles and compampl as this many shorts.
        /// </summary>
        public static int COMPENSATION_TABLE_LENGTH = 100;
        /// <summary>
        /// Length in shorts of trace1, trace2, comptrace and reftrace, in both reading and writing.
        /// </summary>
        private static int TRACELENGTH = 271;
        /// <summary>
        /// Rounds TRACELENGTH up to a multiple of GRAN and adds one. 271 / 18 is 15 remainder 1,
        /// giving 16 granules; 16 * 18 = 288, plus 1 gives 289 shorts for viewdata. Static
        /// initializers run in text order, so this line must stay below GRAN and TRACELENGTH. Above
        /// them it would see GRAN as 0, and the division would throw when the class is first used.
        /// </summary>
        private static int TRACEBUFLEN = 1 + GRAN * ((TRACELENGTH / GRAN) + ((TRACELENGTH % GRAN) != 0 ? 1 : 0));

        /// <summary>
        /// Marker-type value given to all four demod marker type fields when converting from the
        /// 2702 model.
        /// </summary>
        public static short MKRSCROLL = 20;
        /// <summary>
        /// Byte used as the 'on' flag in this image. The 2702 conversion sets AutoVBW to it, and
        /// PARAM_MEASURE's constructor sets every edit-mode flag to it.
        /// </summary>
        public static byte TRUE = 0xff;

        /// <summary>
        /// Limit-line block nested in PARAMS_STRUCT between the log and offset blocks. Load
        /// consumes 3184 bytes. The padding puts line1 at block offset 8, the frequency tables at
        /// 80 and trace1 at 2086, and the trailing seven bytes end the block on a multiple of 8.
        /// </summary>
        public class PARAM_LIMIT: SetupBase
        {
            public byte condition;
            public byte action;
            public double line1;
            public double line2;
            public double line1Prev;
            public double line2Prev;
            public byte editMode;
            public byte editPos;
            /// <summary>
            /// Sixteen raw bytes each for pattern1file and pattern2file, read and written with no
            /// text decoding.
            /// </summary>
            public byte[] pattern1file;
            public byte[] pattern2file;
            public double[] pattern1Freq;
            public double[] pattern2Freq;
            public Int16[] pattern1Ampl;
            public Int16[] pattern2Ampl;
            public byte pattern1length;
            public byte pattern2length;
            public byte traceN;
            public byte trace1select;
            public byte trace2select;
            /// <summary>
            /// TRACELENGTH shorts each for trace1 and trace2.
            /// </summary>
            public Int16[] trace1;
            public Int16[] trace2;
            public Int16 adjust1;
            public Int16 adjust2;
            public byte adjust1Step;
            public byte adjust2Step;
            public byte fixUnfix;

            /// <summary>
            /// Field-by-field copy from the 2702 limit block, called by
            /// PARAMS_STRUCT.Load(WELRATIX2702.PARAMS_STRUCT). Array fields are assigned as they
            /// come, with no check of their lengths against LIMIT_LENGTH or TRACELENGTH.
            /// </summary>
            public void Load(WELRATIX2702.PARAM_LIMIT limits)
            {
                condition = limits.condition;
                action = limits.action;
                line1 = limits.line1;
                line2 = limits.line2;
                line1Prev = limits.line1Prev;
                line2Prev = limits.line2Prev;
                editMode = limits.editMode;
                editPos = limits.editPos;
                pattern1file = limits.pattern1file;
                pattern2file = limits.pattern2file;
                pattern1Freq = limits.pattern1Freq;
                pattern2Freq = limits.pattern2Freq;
                pattern1Ampl = limits.pattern1Ampl;
                pattern2Ampl = limits.pattern2Ampl;
                pattern1length = limits.pattern1length;
                pattern2length = limits.pattern2length;
                traceN = limits.traceN;
                trace1select = limits.trace1select;
                trace2select = limits.trace2select;
                trace1 = limits.trace1;
                trace2 = limits.trace2;
                adjust1 = limits.adjust1;
                adjust2 = limits.adjust2;
                adjust1Step = limits.adjust1Step;
                adjust2Step = limits.adjust2Step;
                fixUnfix = limits.fixUnfix;
            }

            /// <summary>
            /// Reads the block in the order BuildBinary writes it. Its four skipped runs (6, 6, 1
            /// and 7 bytes) match BuildBinary's packing calls, and a mismatch in either method
            /// shifts every later field of PARAMS_STRUCT.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                condition = binReader.ReadByte();
                action = binReader.ReadByte();
                // The two leading bytes plus six skipped bring line1 to block offset 8.
                binReader.ReadBytes(6); //Packing
                line1 = binReader.ReadDouble();
                line2 = binReader.ReadDouble();
                line1Prev = binReader.ReadDouble();
                line2Prev = binReader.ReadDouble();
                editMode = binReader.ReadByte();
                editPos = binReader.ReadByte();
                pattern1file = binReader.ReadBytes(16); //File name
                pattern2file = binReader.ReadBytes(16); //File name
                // The four doubles, two bytes and two 16-byte names end at offset 74; six more
                // bytes start the frequency tables at 80.
                binReader.ReadBytes(6); //Packing
                pattern1Freq = binReader.ReadDoubles(WELRATIX2703.LIMIT_LENGTH);
                pattern2Freq = binReader.ReadDoubles(WELRATIX2703.LIMIT_LENGTH);
                pattern1Ampl = binReader.ReadShorts(WELRATIX2703.LIMIT_LENGTH);
                pattern2Ampl = binReader.ReadShorts(WELRATIX2703.LIMIT_LENGTH);
                pattern1length = binReader.ReadByte();
                pattern2length = binReader.ReadByte();
                traceN = binReader.ReadByte();
                trace1select = binReader.ReadByte();
                trace2select = binReader.ReadByte();
                // The five single bytes end at offset 2085; one pad byte starts trace1 at 2086, an
                // even offset.
                binReader.ReadBytes(1); //Packing
                trace1 = binReader.ReadShorts(WELRATIX2703.TRACELENGTH);
                trace2 = binReader.ReadShorts(WELRATIX2703.TRACELENGTH);
                adjust1 = binReader.ReadShort();
                adjust2 = binReader.ReadShort();
                adjust1Step = binReader.ReadByte();
                adjust2Step = binReader.ReadByte();
                fixUnfix = binReader.ReadByte();
                // The block content ends at 3177; seven bytes round it to 3184, a multiple of 8.
                binReader.ReadBytes(7); //Packing
            }

            /// <summary>
            /// Appends the block to the caller's list in Load's order. The explicit 16 on the
            /// file-name arrays corresponds to the ReadBytes(16) calls in Load.
            /// </summary>
            internal void BuildBinary(List<byte> bytes)
            {
                AddBytes(ref bytes, condition);
                AddBytes(ref bytes, action);
                AddPackingBytes(ref bytes, 6); //Packing
                AddBytes(ref bytes, line1);
                AddBytes(ref bytes, line2);
                AddBytes(ref bytes, line1Prev);
                AddBytes(ref bytes, line2Prev);
                AddBytes(ref bytes, editMode);
                AddBytes(ref bytes, editPos);
                AddBytes(ref bytes, pattern1file, 16); //File name
                AddBytes(ref bytes, pattern2file, 16); //File name
                AddPackingBytes(ref bytes, 6); //Packing
                AddBytes(ref bytes, pattern1Freq);
                AddBytes(ref bytes, pattern2Freq);
                AddBytes(ref bytes, pattern1Ampl);
                AddBytes(ref bytes, pattern2Ampl);
                AddBytes(ref bytes, pattern1length);
                AddBytes(ref bytes, pattern2length);
                AddBytes(ref bytes, traceN);
                AddBytes(ref bytes, trace1select);
                AddBytes(ref bytes, trace2select);
                AddPackingBytes(ref bytes, 1); //Packing
                AddBytes(ref bytes, trace1);
                AddBytes(ref bytes, trace2);
                AddBytes(ref bytes, adjust1);
                AddBytes(ref bytes, adjust2);
                AddBytes(ref bytes, adjust1Step);
                AddBytes(ref bytes, adjust2Step);
                AddBytes(ref bytes, fixUnfix);
                AddPackingBytes(ref bytes, 7); //Packing
            }
        }

        /// <summary>
        /// One frequency preset: three doubles, 24 bytes with no padding. PARAMS_STRUCT holds six
        /// back to back, 144 bytes in all.
        /// </summary>
        public class PARAM_FREQ : SetupBase
        {
            public double StartFreq;
            public double StopFreq;
            public double CentreFreq;

            public void Load(BinaryReaderExtended binReader)
            {
                StartFreq = binReader.ReadDouble();
                StopFreq = binReader.ReadDouble();
                CentreFreq = binReader.ReadDouble();
            }

            /// <summary>
            /// Copies the three values from a 2702 preset. PARAMS_STRUCT's conversion calls it once
            /// per preset index.
            /// </summary>
            public void Load(WELRATIX2702.PARAM_FREQ ps)
            {
                StartFreq = ps.StartFreq;
                StopFreq = ps.StopFreq;
                CentreFreq = ps.CentreFreq;
            }

            internal void BuildBinary(List<byte> bytes)
            {
                AddBytes(ref bytes, StartFreq);
                AddBytes(ref bytes, StopFreq);
                AddBytes(ref bytes, CentreFreq);
            }
        }

        /// <summary>
        /// Offset/compensation block that follows the limit block. Load consumes 1592 bytes: the
        /// reference doubles start at block offset 8 and the compensation tables at 48. comptrace
        /// ends the block at 1592, a multiple of 8, with no trailing padding.
        /// </summary>
        public class PARAM_OFFSET : SetupBase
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
            public Int16[] compampl;
            public byte complength;
            public byte compselect;
            public Int16[] comptrace;

            public void Load(BinaryReaderExtended binReader)
            {
                type = binReader.ReadByte();
                att75ohmselect = binReader.ReadByte();
                // Two leading bytes plus six skipped put reference at block offset 8.
                binReader.ReadBytes(6);
                reference = binReader.ReadDouble();
                refprev = binReader.ReadDouble();
                refeditmode = binReader.ReadByte();
                refeditpos = binReader.ReadByte();
                refselect = binReader.ReadByte();
                compfile = binReader.ReadBytes(16);
                // The three select and edit bytes end at 27 and compfile at 43; five skipped bytes
                // start compfreq at 48.
                binReader.ReadBytes(5);
                compfreq = binReader.ReadDoubles(WELRATIX2703.COMPENSATION_TABLE_LENGTH);
                compampl = binReader.ReadShorts(WELRATIX2703.COMPENSATION_TABLE_LENGTH);
                complength = binReader.ReadByte();
                compselect = binReader.ReadByte();
                comptrace = binReader.ReadShorts(WELRATIX2703.TRACELENGTH);
            }

            /// <summary>
            /// Copies each offset field from the 2702 block. The padding runs of the binary layout
            /// have no counterpart here.
            /// </summary>
            public void Load(WELRATIX2702.PARAM_OFFSET ps)
            {
                type = ps.type;
                att75ohmselect = ps.att75ohmselect;
                reference = ps.reference;
                refprev = ps.refprev;
                refeditmode = ps.refeditmode;
                refeditpos = ps.refeditpos;
                refselect = ps.refselect;
                compfile = ps.compfile;
                compfreq = ps.compfreq;
                compampl = ps.compampl;
                complength = ps.complength;
                compselect = ps.compselect;
                comptrace = ps.comptrace;
            }

            /// <summary>
            /// Writes the fields and the 6- and 5-byte packing runs in the same order Load reads
            /// them.
            /// </summary>
            internal void BuildBinary(List<byte> bytes)
            {
                AddBytes(ref bytes, type);
                AddBytes(ref bytes, att75ohmselect);
                AddPackingBytes(ref bytes, 6);
                AddBytes(ref bytes, reference);
                AddBytes(ref bytes, refprev);
                AddBytes(ref bytes, refeditmode);
                AddBytes(ref bytes, refeditpos);
                AddBytes(ref bytes, refselect);
                AddBytes(ref bytes, compfile);
                AddPackingBytes(ref bytes, 5);
                AddBytes(ref bytes, compfreq);
                AddBytes(ref bytes, compampl);
                AddBytes(ref bytes, complength);
                AddBytes(ref bytes, compselect);
                AddBytes(ref bytes, comptrace);
            }
        }

        /// <summary>
        /// Two trigger bytes. PARAMS_STRUCT follows them with one pad byte of its own, so this
        /// block covers only 2 bytes in the image.
        /// </summary>
        public class PARAM_SWEEP : SetupBase
        {
            public byte triggerType; //Applet only
            public byte triggerReArm; //Applet only

            public void Load(BinaryReaderExtended binReader)
            {
                triggerType = binReader.ReadByte();
                triggerReArm = binReader.ReadByte();
            }

            public void Load(WELRATIX2702.PARAM_SWEEP ps)
            {
                triggerType = ps.triggerType;
                triggerReArm = ps.triggerReArm;
            }

            internal void BuildBinary(List<byte> bytes)
            {
                AddBytes(ref bytes, triggerType);
                AddBytes(ref bytes, triggerReArm);
            }
        }

        /// <summary>
        /// Log settings, copied from the 2702 model or read from the image. Load and BuildBinary
        /// each cover 12 bytes.
        /// </summary>
        public class PARAM_LOG : SetupBase
        {
            public byte type;
            public byte triggerType;
            public byte minutes;
            public byte seconds;
            public byte timerep;
            public uint timer; //unsigned int

            public void Load(WELRATIX2702.PARAM_LOG log)
            {
                type = log.type;
                triggerType = log.triggerType;
                minutes = log.minutes;
                seconds = log.seconds;
                timerep = log.timerep;
                timer = log.timer;
            }

            public void Load(BinaryReaderExtended binReader)
            {
                type = binReader.ReadByte();
                triggerType = binReader.ReadByte();
                minutes = binReader.ReadByte();
                seconds = binReader.ReadByte();
                timerep = binReader.ReadByte();
                // Skipping three bytes puts timer at block offset 8, so the four-byte value starts
                // on a multiple of 4.
                binReader.ReadBytes(3); //Packing
                timer = binReader.ReadUInt32();
            }

            internal void BuildBinary(List<byte> bytes)
            {
                AddBytes(ref bytes, type);
                AddBytes(ref bytes, triggerType);
                AddBytes(ref bytes, minutes);
                AddBytes(ref bytes, seconds);
                AddBytes(ref bytes, timerep);
                AddPackingBytes(ref bytes, 3);
                AddBytes(ref bytes, timer);
            }
        }

        //2702 DualTraceMode
        public class DUAL_TRACE_MODE : SetupBase
        {
            public byte mode;
            public byte swapped; //trace swapped

            /// <summary>
            /// Copies mode and swapped from the 2702 block. PARAMS_STRUCT keeps a separate swapped
            /// byte of its own, which is copied on its own line.
            /// </summary>
            public void Load(WELRATIX2702.DUAL_TRACE_MODE dualTraceMode)
            {
                mode = dualTraceMode.mode;
                swapped = dualTraceMode.swapped;
            }

            /// <summary>
            /// These two bytes are the last of the whole body; nothing follows them in
            /// PARAMS_STRUCT.Load.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                mode = binReader.ReadByte();
                swapped = binReader.ReadByte();
            }

            internal void BuildBinary(List<byte> bytes)
            {
                AddBytes(ref bytes, mode);
                AddBytes(ref bytes, swapped);
            }
        }

        /// <summary>
        /// The whole packed settings image. Load(BinaryReaderExtended) and BuildBinary(ref
        /// List&lt;byte&gt;) must list the same fields, padding and array lengths in the same
        /// order. Load(WELRATIX2702.PARAMS_STRUCT) maps the older model's settings across and fills the
        /// fields that model lacks with fixed defaults.
        /// </summary>
        public class PARAMS_STRUCT: SetupBase
        {
            /// <summary>
            /// Six bytes at the very start of the body.
            /// </summary>
            public byte[] version;	// to check version compatibility
            /// <summary>
            /// The 2702 conversion sets this to 2 rather than copying it.
            /// </summary>
            public byte SPAMtype;

            public byte navimode;
            public byte topkeysel;
            public byte topkeyselstore;
            public byte extopkeysel;	// Extra top level key
            /// <summary>
            /// Six bytes in the image, read and written as a block.
            /// </summary>
            public byte[] midkeysel;
            public byte maxmidkey;
            public byte botkeysel;
            public byte presetkeysel;
            public byte demodsetup_keysel;	// For 1303 demod setup menus
            public byte demoddisplay_keysel;	// For 1303 demod display menus

            public byte quicksave;
            /// <summary>
            /// Stored as a single byte in the image; the 2702 conversion maps it by member name
            /// through GetCUR_MENU.
            /// </summary>
            public CUR_MENU cur_menu;
            /// <summary>
            /// Stored as four bytes, after three pad bytes that bring it to body offset 28.
            /// </summary>
            public int last_menu;
            public byte startstoppage;	// is the start/stop the current freq or sweep
            public byte mkrnavistep;
            public Int16 m1type;
            public Int16 m2type;
            public Int16 m1typestore;
            public Int16 m2typestore;
            public byte recalltype;

            public double m1Freq;
            public double m2Freq;
            public byte activeMkr;
            public byte mkrunits;
            public byte runmode;
            public byte sweepp_prevsrunmode;
            public byte traceflag; //selected trace flag
            public byte autospan;	// Auto Span
            public byte zerospan;	// Zero Span Flag
            public byte units;		// measurement units
            public byte CSMode;	// used to co-ordinate an even interval freq step
            public byte CSEntryMode; // used to stop a CS step after a key entry
            public byte SpanFEntryMode; // used to stop a span step after a key entry
            public byte StartFEntryMode; // used to stop a start frequency step after a key entry
            public byte StopFEntryMode; // used to stop a stop frequency step after a key entry
            public byte StepSizeEntryMode; // used to stop a step size step after a key entry
            public byte MkrEntryMode; // used to stop a marker step after a key entry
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
            public byte AutoStepSize;	// Set step size as a percentage of the span
            public byte RBW; // resolution band width
            public byte AutoRBW; //autoRBW switching on\off
            public byte VBW;   // video band width
            public byte AutoVBW;   // autoVBW switching on\off
            public byte AutoVBWOffset;
            /// <summary>
            /// Signed. The 2702 conversion stores -20 or 0 here, and Load reads it with ReadSByte.
            /// </summary>
            public sbyte atten; // attenuation setting 0 or -20dB (not on SPAM)
            public byte SweepSpeed; // sweep speed
            public byte SweepSpeedZerospan; // sweep speed with zerospan on
            public byte DetectorType;
            public byte audiostat; // demodulation on/off
            public byte volume; // audio volume control
            public byte audiounits;		// demodulation audio type - V, Vrms, W, dBW, m (unused) ,dBm, dBV, dBmV, dBuV
            public byte timeperdiv;
            public byte dev_perdiv;
            public byte depth_perdiv;
            public byte sweephold;
            public byte trigedge;
            public byte trigmode;
            public Int16 trigposn;
            public Int16 triglevel;
            public byte FreqCtrRes;
            public byte FreqCtrStatus;
            public byte NaviPromptSelect;
            public byte PowerOnState;
            public byte ITEntryMode;
            public byte ITep;
            public double IT;
            public double PrevIT;
            public double SweepTime;
            public byte SweepTimeAdjust;
            public byte sweepModeMoreOpKeysel; //Sweep moreOp menu key select
            /// <summary>
            /// The 2702 conversion replaces this with a fresh PARAM_MEASURE carrying constructor
            /// defaults; Load fills it from the image.
            /// </summary>
            public PARAM_MEASURE measure;

            public double screenres;
            public double PrevStartFreq;
            public double PrevStopFreq;
            public double PrevCentreFreq;
            public double PrevSpanFreq;
            public double PrevStepSize;
            public double PrevMkrFreq;

            public byte FixStart;	// for fix/unfix of start freq when adjusting a new span
            public byte FixStop;	//. after pressing the fixunfixsignal button
            public byte GratMode;	// 0-off, 1-on with labels, 2-on no labels - also affected by background
            public byte LiveSelect;
            public byte ViewSelect;
            public byte RefSelect;
            public byte swapped;	// trace swapped

            public byte Dateep;
            public byte limiton;
            public byte tracemode;
            public byte tracemode_page;
            public byte averagecount;
            /// <summary>
            /// Sixteen raw bytes in the image.
            /// </summary>
            public byte[] RefTraceFileName;
            /// <summary>
            /// TRACELENGTH (271) shorts.
            /// </summary>
            public Int16[] reftrace;

            /// <summary>
            /// TRACEBUFLEN (289) shorts, 18 more than reftrace.
            /// </summary>
            public Int16[] viewdata;

            /// <summary>
            /// Six presets, created by the constructor. Both Load overloads fill the existing
            /// instances rather than replacing them.
            /// </summary>
            public PARAM_FREQ[] freqPresets;

            public byte VertScale;
            public byte VertScaleShift;
            /// <summary>
            /// The constructor creates each nested block because both Load overloads call into the
            /// existing instances.
            /// </summary>
            public PARAM_SWEEP sweep;
            public PARAM_LOG log;
            public PARAM_LIMIT limit;
            public PARAM_OFFSET offset;
            public byte demodMkrNavistep;
            public Int16 demodM1type;
            public Int16 demodM2type;
            public Int16 demodM1typestore;
            public Int16 demodM2typestore;
            public double demodM1Time;
            public double demodM2Time;
            public byte demodActiveMkr;
            public byte IRLevel;

            /// <summary>
            /// The last block in the body.
            /// </summary>
            public DUAL_TRACE_MODE dualTrace; //Applet only

            /// <summary>
            /// Gives every array its file length and every nested block an instance, so a setup can
            /// be written without being loaded first. viewdata is sized to TRACEBUFLEN, the length
            /// Load reads.
            /// </summary>
            public PARAMS_STRUCT()
            {
                version = new byte[6];
                midkeysel = new byte[6];
                RefTraceFileName = new byte[16];
                reftrace = new Int16[WELRATIX2703.TRACELENGTH];
                viewdata = new Int16[WELRATIX2703.TRACEBUFLEN];
                freqPresets = new PARAM_FREQ[6];
                for (int x = 0; x < freqPresets.Length; x++)
                    freqPresets[x] = new PARAM_FREQ();
                sweep = new PARAM_SWEEP();
                log = new PARAM_LOG();
                limit = new PARAM_LIMIT();
                offset = new PARAM_OFFSET();
                measure = new PARAM_MEASURE();
                dualTrace = new DUAL_TRACE_MODE();
            }

            /// <summary>
            /// Converts the 2702 settings. Most fields are copied by name, and a few are
            /// translated: cur_menu by name, RBW and atten through a switch. Fields not taken from
            /// ps get fixed values: 0 for most, TRUE for AutoVBW, 11 for timeperdiv, MKRSCROLL and
            /// two fixed times for the demod markers, and a fresh PARAM_MEASURE. It needs
            /// ps.freqPresets to hold at least six presets and ps's nested blocks to be present;
            /// the nested blocks here are loaded in place.
            /// </summary>
            public void Load(WELRATIX2702.PARAMS_STRUCT ps)
            {
                version = ps.version;
                SPAMtype = 2;
                navimode = ps.navimode;
                topkeysel = ps.topkeysel;
                topkeyselstore = ps.topkeyselstore;
                extopkeysel = ps.extopkeysel;
                midkeysel = ps.midkeysel;
                maxmidkey = ps.maxmidkey;
                botkeysel = ps.botkeysel;
                presetkeysel = ps.presetkeysel;
                demodsetup_keysel = 0;
                demoddisplay_keysel = 0;
                quicksave = ps.quicksave;
                recalltype = ps.recalltype;
                // Goes through the member name rather than the number. A 2702 menu keeps its place
                // only where both enums use the same name; other menus fall back to SYSTEM.
                cur_menu = GetCUR_MENU(ps.cur_menu.ToString());
                last_menu = ps.last_menu;
                startstoppage = ps.startstoppage;
                mkrnavistep = ps.mkrnavistep;
                m1type = ps.m1type;
                m2type = ps.m2type;
                m1typestore = ps.m1typestore;
                m2typestore = ps.m2typestore;
                m1Freq = ps.m1Freq;
                m2Freq = ps.m2Freq;
                activeMkr = ps.activeMkr;
                mkrunits = ps.mkrunits;
                runmode = ps.runmode;
                sweepp_prevsrunmode = ps.sweepp_prevsrunmode;
                traceflag = ps.traceflag;
                autospan = ps.autospan;
                zerospan = ps.zerospan;
                units = ps.units;
                CSMode = ps.CSMode;
                CSEntryMode = ps.CSEntryMode;
                SpanFEntryMode = ps.SpanFEntryMode;
                StartFEntryMode = ps.StartFEntryMode;
                StopFEntryMode = ps.StopFEntryMode;
                StepSizeEntryMode = ps.StepSizeEntryMode;
                MkrEntryMode = ps.MkrEntryMode;
                CFep = ps.CFep;
                SpanFep = ps.SpanFep;
                StartFep = ps.StartFep;
                StopFep = ps.StopFep;
                StepSizeep = ps.StepSizeep;
                Mkrep = ps.Mkrep;
                StartFreq = ps.StartFreq;
                StopFreq = ps.StopFreq;
                CentreFreq = ps.CentreFreq;
                SpanFreq = ps.SpanFreq;
                StepSize = ps.StepSize;
                AutoStepSize = ps.AutoStepSize;
                // Only a kHz3 source keeps its width. Hz39, kHz1 and any other byte all become
                // CinterionRBW.Hz39.
                switch (ps.RBW)
                {
                    case (byte)RBWValues.Hz39:
                        RBW = (byte)CinterionRBW.Hz39;
                        break;
                    case (byte)RBWValues.kHz1:
                        RBW = (byte)CinterionRBW.Hz39;
                        break;
                    case (byte)RBWValues.kHz3:
                        RBW = (byte)CinterionRBW.kHz3;
                        break;
                    default:
                        RBW = (byte)CinterionRBW.Hz39;
                        break;
                }
                AutoRBW = ps.AutoRBW;
                VBW = ps.VBW;
                // Set to TRUE (0xff) rather than copied, with its offset zeroed.
                AutoVBW = TRUE;
                AutoVBWOffset = 0;
                // ps.atten is compared as a byte. The Atten20 value gives -20; Atten0 and every
                // unmatched value give 0.
                switch(ps.atten)
                {
                    case (byte)AttenValue.Atten20:
                        atten = -20; // 0 = -20dB attenuator
                        break;
                    case (byte)AttenValue.Atten0:
                    default:
                        atten = 0;
                        break;
                }
                // SweepSpeed, SweepSpeedZerospan, DetectorType, audiounits, dev_perdiv and
                // depth_perdiv get 0, and timeperdiv gets 11. Among these lines, audiostat, volume
                // and sweephold still come from ps.
                SweepSpeed = 0;
                SweepSpeedZerospan = 0;
                DetectorType = 0;
                audiostat = ps.audiostat;
                volume = ps.volume;
                audiounits = 0;
                timeperdiv = 11;
                dev_perdiv = 0;
                depth_perdiv = 0;
                sweephold = ps.sweephold;
                screenres = ps.screenres; //Applet only
                PrevStartFreq = ps.PrevStartFreq;
                PrevStopFreq = ps.PrevStopFreq;
                PrevCentreFreq = ps.PrevCentreFreq;
                PrevSpanFreq = ps.PrevSpanFreq;
                PrevStepSize = ps.PrevStepSize;
                PrevMkrFreq = ps.PrevMkrFreq;
                FixStart = ps.FixStart;
                FixStop = ps.FixStop;
                GratMode = ps.GratMode;
                LiveSelect = ps.LiveSelect;
                ViewSelect = ps.ViewSelect;
                RefSelect = ps.RefSelect;
                swapped = ps.swapped;
                Dateep = ps.Dateep;
                limiton = ps.limiton;
                tracemode = ps.tracemode;
                tracemode_page = ps.tracemode_page;
                averagecount = ps.averagecount;
                RefTraceFileName = ps.RefTraceFileName;
                reftrace = ps.reftrace;
                viewdata = ps.viewdata;
                // Loops over this object's six presets and indexes ps.freqPresets with the same
                // counter, so a shorter source array throws IndexOutOfRangeException.
                for(int x = 0; x < freqPresets.Length; x++)
                    freqPresets[x].Load(ps.freqPresets[x]);
                VertScale = ps.VertScale;
                VertScaleShift = ps.VertScaleShift;
                // The trigger and frequency-counter settings are zeroed, not copied.
                trigedge = 0;
                trigmode = 0;
                trigposn = 0;
                triglevel = 0;
                FreqCtrRes = 0;
                FreqCtrStatus = 0;
                NaviPromptSelect = ps.NaviPromptSelect; //Applet only
                PowerOnState = ps.PowerOnState; //Applet only
                ITEntryMode = ps.ITEntryMode;
                ITep = ps.ITep;
                IT = ps.IT;
                PrevIT = ps.PrevIT;
                SweepTime = ps.SweepTime;
                SweepTimeAdjust = 0;
                // The nested blocks are loaded in place, so the instances the constructor made
                // stay in use.
                sweep.Load(ps.sweep); //Applet
                log.Load(ps.log);
                limit.Load(ps.limit);
                offset.Load(ps.offset);
                demodMkrNavistep = 0;
                // The four demod marker types start at MKRSCROLL (20), and the two demod marker
                // times at 0.001 and 0.2.
                demodM1type = WELRATIX2703.MKRSCROLL;
                demodM2type = WELRATIX2703.MKRSCROLL;
                demodM1typestore = WELRATIX2703.MKRSCROLL;
                demodM2typestore = WELRATIX2703.MKRSCROLL;
                demodM1Time = 0.001;
                demodM2Time = 0.2;
                demodActiveMkr = 0;
                IRLevel = 0;
                sweepModeMoreOpKeysel = 0;
                // A new PARAM_MEASURE brings its constructor defaults and replaces any earlier
                // measure settings on this object.
                measure = new PARAM_MEASURE();
                dualTrace.Load(ps.dualTrace); //Applet
            }

            /// <summary>
            /// Reads the whole body in a fixed order. With doubles as 8 bytes and shorts as 2, it
            /// consumes 6608 bytes, ending with the measure block (230) and the dual-trace block
            /// (2). Every skipped run has a matching AddPackingBytes in BuildBinary, and each
            /// brings the next double, int or nested block to an aligned body offset, as traced
            /// below.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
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
                demodsetup_keysel = binReader.ReadByte();
                demoddisplay_keysel = binReader.ReadByte();
                quicksave = binReader.ReadByte();
                recalltype = binReader.ReadByte();
                // Enum.ToObject does not check the byte, so a value outside 0 to 34 gives an
                // unnamed CUR_MENU rather than an error.
                cur_menu = (CUR_MENU)Enum.ToObject(typeof(CUR_MENU), binReader.ReadByte());
                // The body offset is 25 here; three pad bytes put last_menu at 28.
                binReader.ReadBytes(3); //Packing
                last_menu = binReader.ReadInt32();
                startstoppage = binReader.ReadByte();
                mkrnavistep = binReader.ReadByte();
                m1type = binReader.ReadShort();
                m2type = binReader.ReadShort();
                m1typestore = binReader.ReadShort();
                m2typestore = binReader.ReadShort();
                // Two bytes and four shorts end at 42; six pad bytes start m1Freq at 48.
                binReader.ReadBytes(6); //Packing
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
                // Twenty-one single bytes end at 85; three pad bytes start StartFreq at 88.
                binReader.ReadBytes(3); //Packing
                StartFreq = binReader.ReadDouble();
                StopFreq = binReader.ReadDouble();
                CentreFreq = binReader.ReadDouble();
                SpanFreq = binReader.ReadDouble();
                StepSize = binReader.ReadDouble();
                AutoStepSize = binReader.ReadByte();
                RBW = binReader.ReadByte();
                AutoRBW = binReader.ReadByte();
                VBW = binReader.ReadByte();
                AutoVBW = binReader.ReadByte();
                AutoVBWOffset = binReader.ReadByte();
                atten = binReader.ReadSByte();
                SweepSpeed = binReader.ReadByte();
                SweepSpeedZerospan = binReader.ReadByte();
                DetectorType = binReader.ReadByte();
                audiostat = binReader.ReadByte();
                volume = binReader.ReadByte();
                audiounits = binReader.ReadByte();
                timeperdiv = binReader.ReadByte();
                dev_perdiv = binReader.ReadByte();
                depth_perdiv = binReader.ReadByte();
                sweephold = binReader.ReadByte();
                // Five doubles end at 128 and seventeen bytes at 145; seven pad bytes start
                // screenres at 152.
                binReader.ReadBytes(7); //Packing
                screenres = binReader.ReadDouble(); //Applet only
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
                reftrace = binReader.ReadShorts(WELRATIX2703.TRACELENGTH);
                viewdata = binReader.ReadShorts(WELRATIX2703.TRACEBUFLEN);
                // Seven doubles, twelve bytes, the 16-byte name and both traces end at 1356; four
                // pad bytes start the presets at 1360.
                binReader.ReadBytes(4); //Packing
                // Fills the six instances the constructor made. The loop never creates presets, so
                // their count comes from the constructor.
                foreach (PARAM_FREQ freq in freqPresets)
                    freq.Load(binReader);
                VertScale = binReader.ReadByte();
                VertScaleShift = binReader.ReadByte();
                trigedge = binReader.ReadByte();
                trigmode = binReader.ReadByte();
                trigposn = binReader.ReadShort();
                triglevel = binReader.ReadShort();
                FreqCtrRes = binReader.ReadByte();
                FreqCtrStatus = binReader.ReadByte();
                NaviPromptSelect = binReader.ReadByte(); //Applet only
                PowerOnState = binReader.ReadByte(); //Applet only
                ITEntryMode = binReader.ReadByte();
                ITep = binReader.ReadByte();
                // The presets end at 1504, and four bytes, two shorts and six bytes reach 1518;
                // two pad bytes start IT at 1520.
                binReader.ReadBytes(2); //Packing
                IT = binReader.ReadDouble();
                PrevIT = binReader.ReadDouble();
                SweepTime = binReader.ReadDouble();
                SweepTimeAdjust = binReader.ReadByte();
                sweep.Load(binReader);
                // SweepTimeAdjust and the two sweep bytes end at 1547; one pad byte starts the log
                // block at 1548.
                binReader.ReadBytes(1); //Packing
                log.Load(binReader);
                // The log block ends at 1560, so limit starts on a multiple of 8, and offset
                // follows at 4744.
                limit.Load(binReader);
                offset.Load(binReader);
                demodMkrNavistep = binReader.ReadByte();
                // The offset block ends at 6336; demodMkrNavistep and one pad byte put the marker
                // shorts at 6338.
                binReader.ReadBytes(1); //Packing
                demodM1type = binReader.ReadShort();
                demodM2type = binReader.ReadShort();
                demodM1typestore = binReader.ReadShort();
                demodM2typestore = binReader.ReadShort();
                // Four shorts end at 6346; six pad bytes start demodM1Time at 6352.
                binReader.ReadBytes(6); //Packing
                demodM1Time = binReader.ReadDouble();
                demodM2Time = binReader.ReadDouble();
                demodActiveMkr = binReader.ReadByte();
                IRLevel = binReader.ReadByte();
                sweepModeMoreOpKeysel = binReader.ReadByte();
                // Three bytes end at 6371; five pad bytes start the measure block at 6376.
                binReader.ReadBytes(5); //Packing
                measure.Load(binReader);
                dualTrace.Load(binReader);
            }

            /// <summary>
            /// Maps a 2702 menu name to this enum. It finds the name's position in Enum.GetNames
            /// and takes the value at the same position in Enum.GetValues, since both list members
            /// in value order. For example, "LIMITS" is found at index 14 and gives
            /// CUR_MENU.LIMITS. The match is exact and case-sensitive. A name with no match,
            /// including the digits an unnamed value becomes through ToString, returns SYSTEM.
            /// </summary>
            private CUR_MENU GetCUR_MENU(string name)
            {
                int index = Array.IndexOf(Enum.GetNames(typeof(CUR_MENU)), name);
                if (index < 0)
                    return CUR_MENU.SYSTEM;

                return (CUR_MENU)(Enum.GetValues(typeof(CUR_MENU)).GetValue(index));
            }

            /// <summary>
            /// Appends the body in exactly Load's order. Each AddPackingBytes here matches one
            /// skipped run in Load. Adding or moving a field means changing both methods and, where
            /// alignment moves, the padding counts.
            /// </summary>
            internal void BuildBinary(ref List<byte> bytes)
            {
                AddBytes(ref bytes, version);
                AddBytes(ref bytes, SPAMtype);
                AddBytes(ref bytes, navimode);
                AddBytes(ref bytes, topkeysel);
                AddBytes(ref bytes, topkeyselstore);
                AddBytes(ref bytes, extopkeysel);
                AddBytes(ref bytes, midkeysel);
                AddBytes(ref bytes, maxmidkey);
                AddBytes(ref bytes, botkeysel);
                AddBytes(ref bytes, presetkeysel);
                AddBytes(ref bytes, demodsetup_keysel);
                AddBytes(ref bytes, demoddisplay_keysel);
                AddBytes(ref bytes, quicksave);
                AddBytes(ref bytes, recalltype);
                // The enum goes out as one byte, matching the single byte Load reads.
                AddBytes(ref bytes, (byte)cur_menu);
                AddPackingBytes(ref bytes, 3);
                // last_menu is written with an explicit length of 4, matching Load's ReadInt32.
                AddBytes(ref bytes, last_menu, 4, false);
                AddBytes(ref bytes, startstoppage);
                AddBytes(ref bytes, mkrnavistep);
                AddBytes(ref bytes, m1type);
                AddBytes(ref bytes, m2type);
                AddBytes(ref bytes, m1typestore);
                AddBytes(ref bytes, m2typestore);
                AddPackingBytes(ref bytes, 6); //Packing
                AddBytes(ref bytes, m1Freq);
                AddBytes(ref bytes, m2Freq);
                AddBytes(ref bytes, activeMkr);
                AddBytes(ref bytes, mkrunits);
                AddBytes(ref bytes, runmode);
                AddBytes(ref bytes, sweepp_prevsrunmode);
                AddBytes(ref bytes, traceflag);
                AddBytes(ref bytes, autospan);
                AddBytes(ref bytes, zerospan);
                AddBytes(ref bytes, units);
                AddBytes(ref bytes, CSMode);
                AddBytes(ref bytes, CSEntryMode);
                AddBytes(ref bytes, SpanFEntryMode);
                AddBytes(ref bytes, StartFEntryMode);
                AddBytes(ref bytes, StopFEntryMode);
                AddBytes(ref bytes, StepSizeEntryMode);
                AddBytes(ref bytes, MkrEntryMode);
                AddBytes(ref bytes, CFep);
                AddBytes(ref bytes, SpanFep);
                AddBytes(ref bytes, StartFep);
                AddBytes(ref bytes, StopFep);
                AddBytes(ref bytes, StepSizeep);
                AddBytes(ref bytes, Mkrep);
                AddPackingBytes(ref bytes, 3); //Packing
                AddBytes(ref bytes, StartFreq);
                AddBytes(ref bytes, StopFreq);
                AddBytes(ref bytes, CentreFreq);
                AddBytes(ref bytes, SpanFreq);
                AddBytes(ref bytes, StepSize);
                AddBytes(ref bytes, AutoStepSize);
                AddBytes(ref bytes, RBW);
                AddBytes(ref bytes, AutoRBW);
                AddBytes(ref bytes, VBW);
                AddBytes(ref bytes, AutoVBW);
                AddBytes(ref bytes, AutoVBWOffset);
                AddBytes(ref bytes, atten);
                AddBytes(ref bytes, SweepSpeed);
                AddBytes(ref bytes, SweepSpeedZerospan);
                AddBytes(ref bytes, DetectorType);
                AddBytes(ref bytes, audiostat);
                AddBytes(ref bytes, volume);
                AddBytes(ref bytes, audiounits);
                AddBytes(ref bytes, timeperdiv);
                AddBytes(ref bytes, dev_perdiv);
                AddBytes(ref bytes, depth_perdiv);
                AddBytes(ref bytes, sweephold);
                AddPackingBytes(ref bytes, 7); //Packing
                AddBytes(ref bytes, screenres);
                AddBytes(ref bytes, PrevStartFreq);
                AddBytes(ref bytes, PrevStopFreq);
                AddBytes(ref bytes, PrevCentreFreq);
                AddBytes(ref bytes, PrevSpanFreq);
                AddBytes(ref bytes, PrevStepSize);
                AddBytes(ref bytes, PrevMkrFreq);
                AddBytes(ref bytes, FixStart);
                AddBytes(ref bytes, FixStop);
                AddBytes(ref bytes, GratMode);
                AddBytes(ref bytes, LiveSelect);
                AddBytes(ref bytes, ViewSelect);
                AddBytes(ref bytes, RefSelect);
                AddBytes(ref bytes, swapped);
                AddBytes(ref bytes, Dateep);
                AddBytes(ref bytes, limiton);
                AddBytes(ref bytes, tracemode);
                AddBytes(ref bytes, tracemode_page);
                AddBytes(ref bytes, averagecount);
                AddBytes(ref bytes, RefTraceFileName);
                AddBytes(ref bytes, reftrace);
                AddBytes(ref bytes, viewdata);
                AddPackingBytes(ref bytes, 4); //Packing
                // Writes all presets in array order, as Load reads them.
                for (int i = 0; i < freqPresets.Length; i++)
                    freqPresets[i].BuildBinary(bytes);
                AddBytes(ref bytes, VertScale);
                AddBytes(ref bytes, VertScaleShift);
                AddBytes(ref bytes, trigedge);
                AddBytes(ref bytes, trigmode);
                AddBytes(ref bytes, trigposn);
                AddBytes(ref bytes, triglevel);
                AddBytes(ref bytes, FreqCtrRes);
                AddBytes(ref bytes, FreqCtrStatus);
                AddBytes(ref bytes, NaviPromptSelect);
                AddBytes(ref bytes, PowerOnState);
                AddBytes(ref bytes, ITEntryMode);
                AddBytes(ref bytes, ITep);
                AddPackingBytes(ref bytes, 2); //Packing
                AddBytes(ref bytes, IT);
                AddBytes(ref bytes, PrevIT);
                AddBytes(ref bytes, SweepTime);
                AddBytes(ref bytes, SweepTimeAdjust);
                // The nested blocks are written between this method's own padding runs; sweep's
                // two bytes are followed by one pad byte added here.
                sweep.BuildBinary(bytes);
                AddPackingBytes(ref bytes, 1); //Packing
                log.BuildBinary(bytes);
                limit.BuildBinary(bytes);
                offset.BuildBinary(bytes);
                AddBytes(ref bytes, demodMkrNavistep);
                AddPackingBytes(ref bytes, 1); //Packing
                AddBytes(ref bytes, demodM1type);
                AddBytes(ref bytes, demodM2type);
                AddBytes(ref bytes, demodM1typestore);
                AddBytes(ref bytes, demodM2typestore);
                AddPackingBytes(ref bytes, 6); //Packing
                AddBytes(ref bytes, demodM1Time);
                AddBytes(ref bytes, demodM2Time);
                AddBytes(ref bytes, demodActiveMkr);
                AddBytes(ref bytes, IRLevel);
                AddBytes(ref bytes, sweepModeMoreOpKeysel);
                AddPackingBytes(ref bytes, 5); //Packing
                measure.BuildBinary(bytes);
                dualTrace.BuildBinary(bytes);
            }
        }

        /// <summary>
        /// Measurement block near the end of the body, just before the dual-trace bytes, 230 bytes
        /// in the image. Its result strings and marker positions start from the field initializers:
        /// 16 zero bytes for each string and -1 for each position. The constructor then sets the
        /// numeric settings and edit state, and all of these stay until Load overwrites them.
        /// </summary>
        public class PARAM_MEASURE : SetupBase
        {
            public byte stat; //[M]easuremenuit Status
            public byte mode; //[M]easuremenuit mode
            public byte type; //[M]easureset
            public byte viewMode; //[M]easuremenuit view mode

            public double channelPowerBW; //[M]easure.[m]easuredu.[c]hannel [p]ower.frequency span
            public double channelPowerBWPrev;
            public byte channelPowerBWEditMode;
            public byte channelPowerBWEditPos;

            public double adjucentChannelPowerBW; //[M]easure.[m]easuredu.[a]djucent[c]hannel [p]ower.frequency span
            public double adjucentChannelPowerBWPrev;
            public byte adjucentChannelPowerBWEditMode;
            public byte adjucentChannelPowerBWEditPos;

            public double occupiedBandwidthPercentage; //[M]easure.[m]easuredu.[o]ccupied [b]andwidth.percentage
            public double occupiedBandwidthPercentagePrev;
            public byte occupiedBandwidthPercentageEditMode;
            public byte occupiedBandwidthPercentageEditPos;

            public double occupiedBandwidthdB;
            public double occupiedBandwidthdBPrev;
            public byte occupiedBandwidthdBEditMode;
            public byte occupiedBandwidthdBEditPos;

            public byte[] channel_power = new byte[16]; //Channel power result string
            public Int16 channel_power_m1x = -1;
            public Int16 channel_power_m2x = -1;
            public byte[] adj_channel_power = new byte[16]; //Channel power result string
            public byte[] adj_channel_power_lower = new byte[16]; //Channel power result string
            public byte[] adj_channel_power_upper = new byte[16]; //Channel power result string
            public Int16 adj_channel_power_m1xL = -1;
            public Int16 adj_channel_power_m2xL = -1;
            public Int16 adj_channel_power_m1x = -1;
            public Int16 adj_channel_power_m2x = -1;
            public Int16 adj_channel_power_m1xR = -1;
            public Int16 adj_channel_power_m2xR = -1;
            public byte[] occupied_bandwidth = new byte[16]; //Occupied Bandwidth result string
            public byte[] occupied_bandwidth_centrefreq = new byte[16]; //Occupied Bandwidth Centre Frequencyresult string
            public byte[] occupied_bandwidth_error = new byte[16]; //Occupied Bandwidth result error string
            public Int16 occupied_bandwidth_m1x = -1;
            public Int16 occupied_bandwidth_m2x = -1;

            /// <summary>
            /// Defaults used for a setup converted from the 2702 model: channel power bandwidth
            /// 0.016, adjacent 0.025, occupied bandwidth 99 percent and 25 dB. Every edit-mode flag
            /// is TRUE, with edit positions 2, 2, 0 and 0.
            /// </summary>
            public PARAM_MEASURE()
            {
                stat = 0;
                mode = (byte)MeasureMode.Channel;
                type = (byte)MeasureType.Power;
                viewMode = 0;
                channelPowerBW = 0.016;
                channelPowerBWPrev = 0.016;
                channelPowerBWEditMode = TRUE;
                channelPowerBWEditPos = 2;
                adjucentChannelPowerBW = 0.025;
                adjucentChannelPowerBWPrev = 0.025;
                adjucentChannelPowerBWEditMode = TRUE;
                adjucentChannelPowerBWEditPos = 2;
                occupiedBandwidthPercentage = 99;
                occupiedBandwidthPercentagePrev = 99;
                occupiedBandwidthPercentageEditMode = TRUE;
                occupiedBandwidthPercentageEditPos = 0;
                occupiedBandwidthdB = 25;
                occupiedBandwidthdBPrev = 25;
                occupiedBandwidthdBEditMode = TRUE;
                occupiedBandwidthdBEditPos = 0;
            }

            /// <summary>
            /// Reads the numeric settings as pairs of doubles. Each pair but the last is followed
            /// by two bytes and six pad bytes, so the pairs start at block offsets 8, 32, 56 and
            /// 80.
            /// </summary>
            public void Load(BinaryReaderExtended binReader)
            {
                stat = binReader.ReadByte(); //[M]easuremenuit Status
                mode = binReader.ReadByte(); //[M]easuremenuit mode
                type = binReader.ReadByte(); //[M]easureset
                viewMode = binReader.ReadByte(); //[M]easuremenuit view mode
                binReader.ReadBytes(4); //Packing
                channelPowerBW = binReader.ReadDouble();
                channelPowerBWPrev = binReader.ReadDouble();
                channelPowerBWEditMode = binReader.ReadByte();
                channelPowerBWEditPos = binReader.ReadByte();
                binReader.ReadBytes(6); //Packing
                adjucentChannelPowerBW = binReader.ReadDouble();
                adjucentChannelPowerBWPrev = binReader.ReadDouble();
                adjucentChannelPowerBWEditMode = binReader.ReadByte();
                adjucentChannelPowerBWEditPos = binReader.ReadByte();
                binReader.ReadBytes(6); //Packing
                occupiedBandwidthPercentage = binReader.ReadDouble();
                occupiedBandwidthPercentagePrev = binReader.ReadDouble();
                occupiedBandwidthPercentageEditMode = binReader.ReadByte();
                occupiedBandwidthPercentageEditPos = binReader.ReadByte();
                binReader.ReadBytes(6); //Packing
                occupiedBandwidthdB = binReader.ReadDouble();
                occupiedBandwidthdBPrev = binReader.ReadDouble();
                occupiedBandwidthdBEditMode = binReader.ReadByte();
                occupiedBandwidthdBEditPos = binReader.ReadByte();
                // There is no padding before the result strings. The two bytes before them end at
                // offset 98, so the shorts after the first string (at 114) stay 2-byte aligned.
                channel_power = binReader.ReadBytes(16);
                channel_power_m1x = binReader.ReadShort();
                channel_power_m2x = binReader.ReadShort();
                adj_channel_power = binReader.ReadBytes(16);
                adj_channel_power_lower = binReader.ReadBytes(16);
                adj_channel_power_upper = binReader.ReadBytes(16);
                adj_channel_power_m1xL = binReader.ReadShort();
                adj_channel_power_m2xL = binReader.ReadShort();
                adj_channel_power_m1x = binReader.ReadShort();
                adj_channel_power_m2x = binReader.ReadShort();
                adj_channel_power_m1xR = binReader.ReadShort();
                adj_channel_power_m2xR = binReader.ReadShort();
                occupied_bandwidth = binReader.ReadBytes(16);
                occupied_bandwidth_centrefreq = binReader.ReadBytes(16);
                occupied_bandwidth_error = binReader.ReadBytes(16);
                occupied_bandwidth_m1x = binReader.ReadShort();
                occupied_bandwidth_m2x = binReader.ReadShort();
            }

            /// <summary>
            /// Writes in Load's order. The pad runs are 4 and then three of 6, and none follows the
            /// last pair, as in Load.
            /// </summary>
            internal void BuildBinary(List<byte> bytes)
            {
                AddBytes(ref bytes, stat); //[M]easuremenuit Status
                AddBytes(ref bytes, mode); //[M]easuremenuit mode
                AddBytes(ref bytes, type); //[M]easureset
                AddBytes(ref bytes, viewMode); //[M]easuremenuit view mode
                AddPackingBytes(ref bytes, 4);
                AddBytes(ref bytes, channelPowerBW);
                AddBytes(ref bytes, channelPowerBWPrev);
                AddBytes(ref bytes, channelPowerBWEditMode);
                AddBytes(ref bytes, channelPowerBWEditPos);
                AddPackingBytes(ref bytes, 6);
                AddBytes(ref bytes, adjucentChannelPowerBW);
                AddBytes(ref bytes, adjucentChannelPowerBWPrev);
                AddBytes(ref bytes, adjucentChannelPowerBWEditMode);
                AddBytes(ref bytes, adjucentChannelPowerBWEditPos);
                AddPackingBytes(ref bytes, 6);
                AddBytes(ref bytes, occupiedBandwidthPercentage);
                AddBytes(ref bytes, occupiedBandwidthPercentagePrev);
                AddBytes(ref bytes, occupiedBandwidthPercentageEditMode);
                AddBytes(ref bytes, occupiedBandwidthPercentageEditPos);
                AddPackingBytes(ref bytes, 6);
                AddBytes(ref bytes, occupiedBandwidthdB);
                AddBytes(ref bytes, occupiedBandwidthdBPrev);
                AddBytes(ref bytes, occupiedBandwidthdBEditMode);
                AddBytes(ref bytes, occupiedBandwidthdBEditPos);
                // The result strings are written straight after the last byte pair with no
                // padding, as Load reads them.
                AddBytes(ref bytes, channel_power);
                AddBytes(ref bytes, channel_power_m1x);
                AddBytes(ref bytes, channel_power_m2x);
                AddBytes(ref bytes, adj_channel_power);
                AddBytes(ref bytes, adj_channel_power_lower);
                AddBytes(ref bytes, adj_channel_power_upper);
                AddBytes(ref bytes, adj_channel_power_m1xL);
                AddBytes(ref bytes, adj_channel_power_m2xL);
                AddBytes(ref bytes, adj_channel_power_m1x);
                AddBytes(ref bytes, adj_channel_power_m2x);
                AddBytes(ref bytes, adj_channel_power_m1xR);
                AddBytes(ref bytes, adj_channel_power_m2xR);
                AddBytes(ref bytes, occupied_bandwidth);
                AddBytes(ref bytes, occupied_bandwidth_centrefreq);
                AddBytes(ref bytes, occupied_bandwidth_error);
                AddBytes(ref bytes, occupied_bandwidth_m1x);
                AddBytes(ref bytes, occupied_bandwidth_m2x);
            }
        }

        /// <summary>
        /// Opens a .SET file, reads it whole, and collects header bytes one at a time up to and
        /// including the second line feed (0x0a), leaving offset on the first body byte. For a file
        /// starting "Setup file: WELRATIX2703 V01.57\r\n1234\r\n", the header is those two lines
        /// and Is2703 is set. Both flags come from the first line, so a line naming both models
        /// sets both, and a line naming neither throws.
        /// </summary>
        public PARAMS_STRUCT LoadFile(string filename, ref bool Is2703, ref bool Is1303)
        {
            // ToUpper makes the extension check case-insensitive, so "a.set" and "A.SET" both
            // pass.
            if (!filename.ToUpper().EndsWith(".SET"))
                throw new Exception("Not a WELRATIX settings file.");
            // File.ReadAllBytes loads the whole file, so a missing or unreadable file throws here.
            byte[] fileData = File.ReadAllBytes(filename);
            string header = "";
            int count = 0, offset = 0;
            // Stops after the second line feed or at the end of the data. Each byte becomes one
            // char, with no text decoding.
            while (count < 2 && offset < fileData.Length)
            {
                header += ((char)fileData[offset]).ToString();
                if (fileData[offset++] == 0x0a)
                    count++;
            }
            // Fewer than two line feeds in the whole file means there is no header to strip.
            if (count < 2)
                throw new Exception("No header found.");
            // Both checks search only the first header line, so checksum digits such as "1303"
            // on the second line set no flag.
            string modelLine = header.Split('\n')[0].ToUpper();
            Is2703 = modelLine.Contains("2703");
            Is1303 = modelLine.Contains("1303");
            if (!Is2703 && !Is1303)
                throw new Exception("Not a 2703/1303 file.");
            // The body starts right after the header, and LoadBinaryIntoStructure reads from
            // offset onward.
            return LoadBinaryIntoStructure(fileData, offset);
        }

        /// <summary>
        /// Produces a complete file image. The body comes first, with a checksum taken over the
        /// body alone. A two-line header is then inserted before it: the model name with V01.57,
        /// then the checksum in decimal. Eight padding bytes go at the end. LoadFile reads this
        /// back, since the model name on the first line sets its flag and the second line feed
        /// marks the body start.
        /// </summary>
        public static byte[] BuildBinary(PARAMS_STRUCT setup, bool is2703)
        {
            List<byte> data = new List<byte>(1000);
            List<byte> header = new List<byte>(50);
            // Fills data with the body. setup's arrays and nested blocks need to be present, and
            // the constructor creates them all.
            setup.BuildBinary(ref data);
            // Computed before the header is inserted, so it covers the body bytes only.
            int checksum = SetupBase.CalculateCheckSum(data);
            string model = (is2703 ? "WELRATIX2703" : "WELRATIX1303");
            string headerText = $"Setup file: {model} V01.57\r\n{checksum}\r\n";
            // Passing headerText.Length writes one byte per character of the header string.
            SetupBase.AddBytes(ref header, headerText, headerText.Length);
            // InsertRange at 0 puts the header in front without changing the body bytes the
            // checksum was taken over.
            data.InsertRange(0, header);
            // Eight padding bytes follow the body. Load stops after the dual-trace block, so it
            // does not read them.
            SetupBase.AddPackingBytes(ref data, 8);
            return data.ToArray();
        }

        /// <summary>
        /// Wraps the caller's array in a MemoryStream, which uses that array as its buffer, then
        /// writes bytes from offset onward starting at stream position 0. This shifts the body to
        /// the front of the same array, which the caller therefore sees changed. Each source index
        /// i is at or ahead of the write position i - offset, so no byte is overwritten before it
        /// is copied; with offset 0, each byte is written onto itself.
        /// </summary>
        public PARAMS_STRUCT LoadBinaryIntoStructure(byte[] bytes, int offset)
        {
            MemoryStream ms = new MemoryStream(bytes);
            for (int i = offset; i < bytes.Length; i++)
                ms.WriteByte(bytes[i]);
            // Rewinds so the reader starts at the shifted body. The stream keeps the array's full
            // length, so its last offset bytes still hold the old data.
            ms.Position = 0;
            BinaryReaderExtended binReader = new BinaryReaderExtended(ms, 1);

            //Top level structure
            PARAMS_STRUCT ps = new PARAMS_STRUCT();
            // The constructor's arrays and nested blocks must exist before this call, because Load
            // fills them in place.
            ps.Load(binReader);
            return ps; 
        }

        /// <summary>
        /// Menu identifiers stored as a single byte in the image. The values run 0 to 34 without
        /// gaps, so each member's position in Enum.GetValues equals its value.
        /// </summary>
        public enum CUR_MENU
        {
            CENTRE = 0,
            STARTSTOP = 1,
            STEPVAL = 2,
            SPAN = 3,
            FREQPRESET = 4,
            RBW = 5,
            SWEEPTIME = 6,
            SWEEP = 7,
            SWEEPSPEED = 8,
            DETECTORTYPE = 9,
            UTILSGRAT = 10,
            REFLEVEL = 11,
            RANGESHIFT = 12,
            OFFSETCOMP = 13,
            LIMITS = 14,
            TRACESCTRL = 15,
            TRACEMODE = 16,
            TRACESSTORES = 17,
            MKRSETUP = 18,
            MKRCTRL = 19,
            LOG = 20,
            UNUSED21 = 21,
            FREQCTR = 22,
            SETUPS = 23,
            SYSTEM = 24,
            SYSSCREEN = 25,
            SYSCLOCK = 26,
            SYSTEMALERTS = 27,
            SYSPREFERENCE = 28,
            SYSINSTALL = 29,
            HELPFULL = 30,
            HELPCONTEXT = 31,
            HELPSYSTEM = 32,
            UNUSED73 = 33,
            UNUSED74 = 34
        }
    }
}
