using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SoldaNex.Models;
using Xunit;

namespace SoldaNex.Tests
{
    public class LogFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "LogFileTests" + Guid.NewGuid().ToString("N"));

        public LogFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static string Header(string logType) =>
            "##ST\r\n" +
            "Product: WELRATIX2703,\r\n" +
            $"Log Type: {logType},\r\n" +
            "Start Frequency: 0100.0000 MHz,\r\n" +
            "Stop Frequency: 0371.0000 MHz,\r\n" +
            "RBW: 300kHz,\r\n" +
            "Reference Level:     0dBm,\r\n" +
            "##EN\r\n";

        // Levels of sweep n: point j at -(60 + (j + n) % 5).
        private static string Sweep(int n, string time) =>
            $"Log: {n},{time},\r\n" + string.Concat(Enumerable.Range(0, 271).Select(j => $"-{60 + (j + n) % 5}.5\r\n"));

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        // Splits the file as LogFileLoaderViewModel.LoadFile does.
        private static (LogFileHeader header, string body) Split(string path)
        {
            string text = File.ReadAllText(path);
            int st = text.IndexOf("##ST");
            int en = text.IndexOf("##EN");
            return (LogFileHeader.LoadFromFile(text[st..en], path, true, null), text[en..]);
        }

        private LogFileFull OpenFullTraceLog()
        {
            var (header, body) = Split(WriteFile("LOG1.CSV", Header("Full Trace") + Sweep(1, "10:15:30") + Sweep(2, "10:15:40")));
            Assert.Equal(LogFileType.Full_Trace, header.Type);
            return new LogFileFull(header, body, "memo text", "LOG1.MEM", false, null);
        }

        [Fact]
        public void FullTraceLog_ReadsSweepsSelectedTraceAndMaxLevelTrace()
        {
            LogFileFull log = OpenFullTraceLog();

            Assert.Equal(new[] { "Log 1 10:15:30", "Log 2 10:15:40" }, log.Traces.Select(t => t.LogHeader));
            Assert.All(log.Traces, t => Assert.Equal(271, t.Points.Count));
            Assert.Equal(101.0, log.Traces[0].Points[1].Frequency.Value, 9);
            Assert.Equal(-62.5, log.Traces[0].Points[1].Level.Value);
            Assert.Equal(LevelUnits.dBm, log.Traces[0].Points[0].Level.Units);
            Assert.Equal(-60.5, log.MaxTrace.Level.Value);
            Assert.Equal(-64.5, log.MinTrace.Level.Value);
            Assert.Contains("-60.5", log.MaxTraceLabel);
            Assert.Equal("memo text", log.Memo);
            // The printout's items skip what the header lacks (no centre or span lines here).
            Assert.Contains(log.HeaderItems, item => item.Name == "Log Type" && item.Value == "Full Trace");
            Assert.DoesNotContain(log.HeaderItems, item => item.Name == "Centre");

            // Only the first sweep starts selected; selecting another tells the view to replot.
            Assert.Same(log.Traces[0], log.SelectedTrace);
            Assert.Equal(new[] { true, false }, log.Traces.Select(t => t.TraceSelected));
            var raised = new List<string>();
            log.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            log.Traces[1].TraceSelected = true;
            Assert.Equal(new[] { "Traces" }, raised);

            Trace trace = log.SelectedTrace.GetTrace(log.Header);
            Assert.Equal(log.Traces[0].Points.Select(p => (p.Frequency.Value, p.Level.Value)), trace.Points.Select(p => (p.Frequency, p.Value)));
            Assert.Equal("Log 1 10:15:30", trace.Filename);
            Assert.True(trace.New);
            Assert.Equal(235.5, trace.Header.CentreFrequency.Value);

            raised.Clear();
            log.BuildMaxLevelTrace();
            Assert.Equal(new[] { "MaxLevelTrace", "MaxLevelTraceLoaded" }, raised);
            Assert.True(log.MaxLevelTraceLoaded);
            Assert.Equal(271, log.MaxLevelTrace.Points.Count);
            Assert.Equal(-61.5, log.MaxLevelTrace.Points[0].Value);
            Assert.Equal(-60.5, log.MaxLevelTrace.Points[4].Value);
            Assert.Equal(104.0, log.MaxLevelTrace.Points[4].Frequency, 9);
        }

        [Fact]
        public void FullTraceLog_WithoutSweeps_HasNoMaxLevelTrace()
        {
            var (header, body) = Split(WriteFile("LOG2.CSV", Header("Full Trace")));

            LogFileFull log = new LogFileFull(header, body, "", "", false, null);
            log.BuildMaxLevelTrace();

            Assert.Empty(log.Traces);
            Assert.Null(log.SelectedTrace);
            Assert.Null(log.MaxTrace);
            Assert.Equal("", log.MaxTraceLabel);
            Assert.False(log.MaxLevelTraceLoaded);
            Assert.Null(log.MaxLevelTrace);
        }

        [Fact]
        public void CentreLevelLog_ReadsReadingsAndMarkers()
        {
            var (header, body) = Split(WriteFile("LOG3.CSV", Header("Centre Level") + "1,-50.5\r\n2,-42.25\r\n3,-71\r\n"));
            Assert.Equal(LogFileType.Centre_Level, header.Type);

            LogFileCentre log = new LogFileCentre(header, body, "", "", false, null);

            Assert.Equal(new[] { 1, 2, 3 }, log.Centres.Select(c => c.LogNum));
            Assert.Equal(new[] { -50.5, -42.25, -71.0 }, log.Centres.Select(c => c.Level));
            Assert.Equal(LevelUnits.dBm, log.Centres[0].LevelUnits);
            Assert.Equal(2, log.LevelMarker1.LogNum);
            Assert.Equal(3, log.LevelMarker2.LogNum);
            Assert.Contains("Log 2", log.LevelMarker1Label);
            Assert.Contains("Log 3", log.LevelMarker2Label);
        }

        [Fact]
        public void PeakLevelLog_ReadsReadingsAndMarkers()
        {
            var (header, body) = Split(WriteFile("LOG4.CSV", Header("Peak Level") + "1,150.25,-50.5\r\n2,210,-42.25\r\n"));
            Assert.Equal(LogFileType.Peak_Level, header.Type);

            LogFilePeak log = new LogFilePeak(header, body, "", "", false, null);

            Assert.Equal(new[] { (1, 150.25, -50.5), (2, 210.0, -42.25) }, log.Peaks.Select(p => (p.LogNum, p.Frequency, p.Level)));
            Assert.Equal(2, log.LevelMarker1.LogNum);
            Assert.Equal(1, log.LevelMarker2.LogNum);
            Assert.Contains("210.000", log.LevelMarker1Label);
        }

        [Fact]
        public void ScreenImageLog_TakesTheImageBytesAfterTheHeader()
        {
            byte[] image = { 0x42, 0x4D, 0x00, 0xFF, 0x80, 0x0D, 0x0A, 0x23 };
            string path = Path.Combine(folder, "LOG5.CSV");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(Header("Screen Image")).Concat(image).ToArray());
            // As LoadFile: positions from the text, the image from the raw bytes.
            string text = File.ReadAllText(path);
            int en = text.IndexOf("##EN");
            LogFileHeader header = LogFileHeader.LoadFromFile(text[text.IndexOf("##ST")..en], path, true, null);
            Assert.Equal(LogFileType.Screen_Image, header.Type);

            LogFileScreen log = new LogFileScreen(header, text, File.ReadAllBytes(path), en + 6, null);

            Assert.Equal(image, log.ImageData);
        }

        // JSON export is left out: the JSON serializer reads every property's signature, and
        // HeaderPrintout's type (a WPF Block) cannot load here.
        [Theory]
        [InlineData("LOG1.xml", true)]
        [InlineData("LOG1.txt", false)]
        public void Export_WritesXmlOrJson(string name, bool written)
        {
            LogFileFull log = OpenFullTraceLog();
            string path = Path.Combine(folder, name);

            Assert.Equal(written, log.Export(path));
            Assert.Equal(written, File.Exists(path));
            if (written)
            {
                string text = File.ReadAllText(path);
                Assert.Contains("Log 2 10:15:40", text);
                Assert.Contains("-64.5", text);
            }
        }

        [Fact]
        public void Header_WithoutStartMarker_IsRejected()
        {
            Assert.Null(LogFileHeader.LoadFromFile(Header("Full Trace").Replace("##ST\r\n", ""), "LOG6.CSV", true, null));
        }

        [Theory]
        [InlineData("Full Trace", "Log: 1,10:15:30,\r\n-60.5\r\n-61.5\r\n")]
        [InlineData("Centre Level", "1,-50.5\r\n2\r\n")]
        [InlineData("Peak Level", "1,150.25,-50.5\r\n2,210\r\n")]
        public void ShortBody_Throws(string logType, string body)
        {
            var (header, split) = Split(WriteFile("SHORT.CSV", Header(logType) + body));

            Assert.ThrowsAny<Exception>(() =>
            {
                switch (header.Type)
                {
                    case LogFileType.Full_Trace:
                        _ = new LogFileFull(header, split, "", "", false, null);
                        break;
                    case LogFileType.Centre_Level:
                        _ = new LogFileCentre(header, split, "", "", false, null);
                        break;
                    default:
                        _ = new LogFilePeak(header, split, "", "", false, null);
                        break;
                }
            });
        }
    }
}
