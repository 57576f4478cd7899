using System;
using System.IO;
using System.Linq;
using SoldaNex.Models;
using Xunit;

namespace SoldaNex.Tests
{
    public class TraceScanTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own class instance, so the Guid gives every test a separate folder
        /// and parallel tests never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TraceScanTests" + Guid.NewGuid().ToString("N"));

        public TraceScanTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive, because the tests leave CSV, XML and JSON files in the folder.
            Directory.Delete(folder, true);
        }

        // A trace file: header lines, then one "frequency,level" row per point.
        private const string TraceHeader =
            "Model Type: WELRATIX2703,\r\n" +
            "File Version Number...:   1.00,\r\n" +
            "Trace Type: Live,\r\n" +
            "Start Frequency: 0100.0000 MHz,\r\n" +
            "Stop Frequency: 0200.0000 MHz,\r\n" +
            "RBW:   300kHz,\r\n" +
            "Auto RBW:   On,\r\n" +
            "Video Filter:      Off,\r\n" +
            "Prefs Trace CSV:   Relative,\r\n" +
            "Reference Level:     0dBm,\r\n" +
            "Fixed Offset:  Off,0.0dB,\r\n" +
            "Marker1: On,149.0,\r\n" +
            "Marker2: Off,120.0,\r\n";

        /// <summary>
        /// Three points spanning the header's 100 to 200 MHz, so the start and stop lines agree
        /// with the data.
        /// </summary>
        private const string TracePoints = "100,-80.5\r\n150,-40.25\r\n200,-79\r\n";

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void OpenTrace_ReadsPointsHeaderAndMarkers()
        {
            string path = WriteFile("TRACE1.CSV", TraceHeader + TracePoints);

            Trace trace = Trace.LoadFromString(File.ReadAllText(path), path, "memo", "TRACE1.MEM", false);

            Assert.Equal(new[] { 100.0, 150.0, 200.0 }, trace.Points.Select(p => p.Frequency));
            Assert.Equal(new[] { -80.5, -40.25, -79.0 }, trace.Points.Select(p => p.Value));
            Assert.Equal(Product.WELRATIX2703, trace.Header.LogProduct);
            // Centre is (100 + 200) / 2 = 150 and span is 200 - 100 = 100, both taken from the
            // header lines.
            Assert.Equal(150.0, trace.Header.CentreFrequency.Value);
            Assert.Equal(100.0, trace.Header.SpanFrequency.Value);
            Assert.Contains(trace.HeaderItems, item => item.Name == "RBW" && item.Value == "300kHz");
            // Marker1 sits at 149.0 but reads the level of the 150 MHz point, and its label shows
            // that point's frequency.
            Assert.Equal(-40.25, trace.Marker1.Value);
            Assert.Contains("150", trace.Marker1Label);
            // Marker2 is Off, so it has no point and an empty label.
            Assert.Null(trace.Marker2);
            Assert.Equal("", trace.Marker2Label);
            Assert.False(trace.New);
            Assert.False(trace.HasChanged);
        }

        [Fact]
        public void OpenScan_ReadsAnyNumberOfPoints()
        {
            // Five points at 100, 125, 150, 175 and 200 MHz, so index 3 is 175 MHz at -63.
            string points = string.Concat(Enumerable.Range(0, 5).Select(i => $"{100 + 25 * i},{-60 - i}\r\n"));
            string path = WriteFile("$SCAN1.csv", TraceHeader + points);

            Scan scan = Scan.LoadFromString(File.ReadAllText(path), path, "", "", false);

            Assert.Equal(5, scan.Points.Count);
            Assert.Equal(175.0, scan.Points[3].Frequency);
            Assert.Equal(-63.0, scan.Points[3].Value);
            Assert.Equal(200.0, scan.Header.StopFrequency.Value);
        }

        [Fact]
        public void SaveAs_WritesANewTraceThatReadsBack()
        {
            // Loaded as new under the name "Reference"; SaveAs must clear New and adopt the real
            // path.
            Trace trace = Trace.LoadFromString(TraceHeader + TracePoints, "Reference", "", "", true);
            string path = Path.Combine(folder, "SAVED.CSV");

            trace.SaveAs(path);
            Trace read = Trace.LoadFromString(File.ReadAllText(path), path, "", "", false);

            Assert.False(trace.New);
            Assert.Equal(path, trace.Filename);
            Assert.Equal(trace.Points.Select(p => (p.Frequency, p.Value)), read.Points.Select(p => (p.Frequency, p.Value)));
            Assert.Equal(100.0, read.Header.StartFrequency.Value);
            Assert.Equal(200.0, read.Header.StopFrequency.Value);
            Assert.Equal("300kHz", read.Header.LogRBW);
        }

        [Theory]
        [InlineData("TRACE1.xml", true)]
        [InlineData("TRACE1.json", true)]
        [InlineData("TRACE1.txt", false)]
        public void Export_WritesXmlOrJson(string name, bool written)
        {
            Trace trace = Trace.LoadFromString(TraceHeader + TracePoints, "TRACE1.CSV", "memo", "", false);
            string path = Path.Combine(folder, name);

            Assert.Equal(written, trace.Export(path));
            Assert.Equal(written, File.Exists(path));
            if (written)
            {
                Assert.Contains("-40.25", File.ReadAllText(path));
            }
        }

        [Fact]
        public void LogReferenceTrace_AsNewTrace_KeepsPointsAndHeader()
        {
            // 271 levels from 100 to 371 MHz give a step of (371 - 100) / 270 = 1 MHz.
            string log = "##ST\r\n" +
                         "Product: WELRATIX6005,\r\n" +
                         "Start Frequency: 0100.0000 MHz,\r\n" +
                         "Stop Frequency: 0371.0000 MHz,\r\n" +
                         "RBW: 100 kHz,\r\n" +
                         "VBW: 30kHz,\r\n" +
                         "Reference Level: +20dBm,\r\n" +
                         "Detector Type: Peak,\r\n" +
                         "Sweep Mode: Fast,\r\n" +
                         "Reference Trace: On,271,REF.CSV,\r\n" +
                         string.Concat(Enumerable.Range(0, 271).Select(i => $"-{50 + i % 7}.5\r\n")) +
                         "##EN\r\n";
            LogFileHeader header = LogFileHeader.LoadFromFile(log, "LOG1.CSV");

            Trace trace = Trace.LoadFromString(header.BuildTraceFileHeader() + header.ReferenceTrace.BuildPointsCSV(), "Reference", "", "", true);

            Assert.Equal(271, trace.Points.Count);
            Assert.Equal(header.ReferenceTrace.Points.Select(p => (p.Frequency, p.Value)), trace.Points.Select(p => (p.Frequency, p.Value)));
            // The frequencies are built from the step, so they are compared to 9 decimal places.
            Assert.Equal(101.0, trace.Points[1].Frequency, 9);
            Assert.Equal(Product.WELRATIX6005, trace.Header.LogProduct);
            // "+20dBm" gives an attenuator value of 20.
            Assert.Equal(20, trace.Header.AttenuatorVal);
            // The space in "100 kHz" is dropped.
            Assert.Equal("100kHz", trace.Header.LogRBW);
            Assert.Equal("Peak", trace.Header.LogDetectorType);
            // (100 + 371) / 2 = 235.5.
            Assert.Equal(235.5, trace.Header.CentreFrequency.Value);
        }

        [Fact]
        public void LogTrace_AsNewTrace_KeepsTheAttenuatorsRef()
        {
            string log = "##ST\r\n" +
                         "Product: WELRATIX2703,\r\n" +
                         "Start Frequency: 0100.0000 MHz,\r\n" +
                         "Stop Frequency: 0371.0000 MHz,\r\n" +
                         "Reference Level:     0dBm,\r\n" +
                         "Internal Attenuator: On,\r\n" +
                         "##EN\r\n";
            LogFileHeader header = LogFileHeader.LoadFromFile(log, "LOG1.CSV");

            Trace trace = Trace.LoadFromString(header.BuildTraceFileHeader() + TracePoints, "Reference", "", "", true);

            Assert.Equal("0.0 dBm", header.ReferenceLevelHeader.Value);
            Assert.Equal("0.0 dBm", trace.Header.ReferenceLevelHeader.Value);
            // An Internal Attenuator line after the Reference Level line decides.
            LogFileHeader off = LogFileHeader.LoadFromFile(log.Replace("On,", "Off,"), "LOG2.CSV");
            Assert.Equal("-20.0 dBm", off.ReferenceLevelHeader.Value);
        }

        [Theory]
        [InlineData("100,-80.5\r\n150,-40.25\r\n")]
        [InlineData("Model Type: WELRATIX2703,\r\nStart Frequency: 0100.0000 MHz,\r\n100,-80.5\r\n")]
        public void Open_FileWithoutFrequencyLines_Throws(string text)
        {
            Exception ex = Assert.Throws<Exception>(() => Trace.LoadFromString(text, "BAD.CSV", "", "", false));
            Assert.Equal(SoldaNex.Properties.Resources.TraceInvalidFile, ex.Message);
        }

        [Fact]
        public void LogHeader_SkipsABlankLineInsideTheStoredTraces()
        {
            // The instrument can leave a blank line among a stored trace's 271 levels.
            string levels = string.Concat(Enumerable.Range(0, 271).Select(i => (i == 5 ? "\r\n" : "") + $"-{50 + i % 7}.5\r\n"));
            string log = "##ST\r\n" +
                         "Start Frequency: 0100.0000 MHz,\r\n" +
                         "Stop Frequency: 0371.0000 MHz,\r\n" +
                         "Reference Trace: On,271,REF.CSV,\r\n" + levels +
                         "View Trace: On,271,\r\n" + levels +
                         "##EN\r\n";

            LogFileHeader header = LogFileHeader.LoadFromFile(log, "LOG1.CSV");

            foreach (Trace trace in new[] { header.ReferenceTrace, header.ViewTrace })
            {
                Assert.Equal(Enumerable.Range(0, 271).Select(i => -50.5 - i % 7), trace.Points.Select(p => p.Value));
                // Rounding removes the drift that builds up from adding the step again and again.
                Assert.Equal(Enumerable.Range(0, 271).Select(i => 100.0 + i), trace.Points.Select(p => Math.Round(p.Frequency, 9)));
            }
        }

        [Theory]
        [InlineData("Limit1")]
        [InlineData("Limit2")]
        public void LogHeader_ChannelMarkerLimitKeepsItsStateAndName(string limit)
        {
            string log = "##ST\r\n" +
                         "Start Frequency: 0100.0000 MHz,\r\n" +
                         "Stop Frequency: 0200.0000 MHz,\r\n" +
                         $"{limit}: On,Pattern,2,$CHAN.CSV,\r\n" +
                         "120\r\n" +
                         "180\r\n" +
                         "##EN\r\n";

            LogFileHeader header = LogFileHeader.LoadFromFile(log, "LOG1.CSV");

            ChannelMarker marker = (ChannelMarker)(limit == "Limit1" ? header.Limit1 : header.Limit2);
            Assert.True(limit == "Limit1" ? header.Limit1On : header.Limit2On);
            // The name is the whole text after the "LimitN: " label, without its trailing comma.
            Assert.Equal("On,Pattern,2,$CHAN.CSV", marker.Name);
            Assert.Equal(new[] { 120.0, 180.0 }, marker.DataPoints.Select(p => p.Frequency.Value));
        }

        [Fact]
        public void LogHeader_ReadsEmbeddedLimitsWithTheirOffset()
        {
            string log = "##ST\r\n" +
                         "Start Frequency: 0100.0000 MHz,\r\n" +
                         "Stop Frequency: 0200.0000 MHz,\r\n" +
                         "Limit1 Offset: 3,\r\n" +
                         "Limit1: On,Pattern,2,LIM1.LIM,\r\n" +
                         "100,-40\r\n" +
                         "200,-50\r\n" +
                         "Limit2: Off,Line,\r\n" +
                         "-30\r\n" +
                         "##EN\r\n";

            LogFileHeader header = LogFileHeader.LoadFromFile(log, "LOG1.CSV");

            Assert.True(header.Limit1On);
            // The Limit1 offset of 3 dB is added to the stored levels: -40 + 3 = -37 and -50 + 3 =
            // -47.
            Assert.Equal(new[] { -37.0, -47.0 }, header.LimitPattern1.DataPoints.Select(p => p.Level.Value));
            Assert.Equal("LIM1.LIM Offset = 3 dB", header.Limit1Header.Value);
            Assert.False(header.Limit2On);
            // A Line limit has one level and spans the trace from start to stop, giving points at
            // 100 and 200 MHz.
            Assert.Equal(new[] { 100.0, 200.0 }, header.LimitPattern2.DataPoints.Select(p => p.Frequency.Value));
            Assert.Equal(new[] { -30.0, -30.0 }, header.LimitPattern2.DataPoints.Select(p => p.Level.Value));
        }
    }
}
