using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;
using SoldaNex.Models;
using SoldaNex.Properties;
using SoldaNex.ViewModels;
using Xunit;

namespace SoldaNex.Tests
{
    public class ChannelMarkerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty folder, and
        /// Dispose deletes it with its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        // Markers at 100 and 200 MHz as SaveAs writes them: a leading 1, a high pair, a low pair,
        // and the closing 6000 row.
        private const string TwoMarkers = "0001.0000,-146.0\r\n0100.0000,-146.0\r\n0100.0000,+192.0\r\n0200.0000,+060.0\r\n0200.0000,-278.0\r\n6000.0000,-146.0\r\n";

        public ChannelMarkerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static double[] Frequencies(ChannelMarker marker) => marker.DataPoints.Select(p => p.Frequency.Value).ToArray();

        [Fact]
        public void New_BuildsEvenlySpacedMarkers()
        {
            // Four points from 100 to 400 give a step of (400 - 100) / 3 = 100. A new marker
            // counts as changed until it is saved.
            ChannelMarker marker = new ChannelMarker("Channels", 100, 400, Hertz.MHz, 4, true);

            Assert.Equal(new double[] { 100, 200, 300, 400 }, Frequencies(marker));
            Assert.True(marker.Changed());
        }

        [Fact]
        public void SaveAs_WritesThePairsAndOpenReadsThemBack()
        {
            string filename = Path.Combine(folder, "$Channels.csv");
            ChannelMarker marker = new ChannelMarker("Channels", 100, 200, Hertz.MHz, 2, true);

            marker.SaveAs(filename);

            // Frequencies are written with four digits and four decimals, levels with a sign,
            // three digits and one decimal, and each row ends in CRLF.
            Assert.Equal(TwoMarkers, File.ReadAllText(filename));
            Assert.False(marker.Changed());

            // Only the pairs become markers. The leading 1 row and the closing 6000 row are not
            // counted in Points or DataPoints.
            ChannelMarker opened = ChannelMarker.LoadFromString(File.ReadAllText(filename), filename, false);
            Assert.Equal(new double[] { 100, 200 }, Frequencies(opened));
            Assert.Equal(2, opened.Points);
            Assert.Equal(100, opened.StartFrequency.Value);
            Assert.Equal(200, opened.StopFrequency.Value);
            Assert.False(opened.Changed());
        }

        [Fact]
        public void Changed_FollowsAnEditAndASave()
        {
            string filename = Path.Combine(folder, "$Edit.csv");
            File.WriteAllText(filename, TwoMarkers);
            ChannelMarker marker = ChannelMarker.LoadFromString(File.ReadAllText(filename), filename, false);

            marker.DataPoints[1].Frequency.StringValue = "250";
            Assert.True(marker.Changed());

            marker.Save();
            Assert.False(marker.Changed());
            // Save writes back to the file the marker was loaded from. Only the edited pair's
            // frequency changes, and its levels are kept.
            Assert.Equal(TwoMarkers.Replace("0200.0000", "0250.0000"), File.ReadAllText(filename));
        }

        [Fact]
        public void Import_ReadsOneFrequencyPerLine()
        {
            // The field after the comma in "150,5" is not read as part of the frequency.
            ChannelMarker marker = ChannelMarker.LoadFromString("100\n150,5\n300\n", "import.csv", true);

            Assert.Equal(new double[] { 100, 150, 300 }, Frequencies(marker));
        }

        [Theory]
        [InlineData("0001.0000,-146.0\r\n0100.0000,-146.0\r\n0100.0000,+192.0\r\n6000.0000,+060.0\r\n", false, 100)]
        [InlineData("100\n300", true, 300)]
        [InlineData("100", true, 100)]
        public void Load_StopFrequencyIsTheLastMarker(string text, bool import, double stop)
        {
            // The first case shows that the closing 6000 row is not a marker. The last case shows
            // that with one marker, start and stop are the same.
            ChannelMarker marker = ChannelMarker.LoadFromString(text, "$stop.csv", import);

            Assert.Equal(stop, marker.StopFrequency.Value);
            Assert.False(marker.Changed());
        }

        [Fact]
        public void Import_StopsAtMaxPointsAndCountsTheMarkersLoaded()
        {
            // Sixty lines give 10 to 600, but only 49 are loaded. Points counts the markers
            // loaded, not the lines given, and the stop is 49 * 10 = 490.
            ChannelMarker marker = ChannelMarker.LoadFromString(string.Join("\n", Enumerable.Range(1, 60).Select(i => $"{i * 10}")), "import.csv", true);

            Assert.Equal(49, marker.DataPoints.Count);
            Assert.Equal(49, marker.Points);
            Assert.Equal(490, marker.StopFrequency.Value);
        }

        [Fact]
        public void MarkerRow_RaisesItsNumberWhenTheFrequencyChanges()
        {
            ChannelMarker marker = new ChannelMarker("Channels", 100, 200, Hertz.MHz, 2, true);
            MarkerPointViewModel row = new MarkerPointViewModel(marker.DataPoints[0]);
            List<string> raised = new List<string>();
            row.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // The point is edited directly rather than through the row, so the row has to follow
            // its point's changes.
            marker.DataPoints[0].Frequency.StringValue = "150";

            Assert.Contains("FrequencyValue", raised);
            Assert.Equal(150, row.FrequencyValue);
        }

        [Theory]
        [InlineData("0002.0000,-146.0\r\n0100.0000,-146.0\r\n0100.0000,+192.0\r\n6000.0000,+060.0\r\n", false, nameof(Resources.ErrorInvalidChannelMarkerFile))]
        [InlineData("0001.0000,-146.0\r\n0100.0000,-146.0\r\n0150.0000,+192.0\r\n6000.0000,+060.0\r\n", false, nameof(Resources.ErrorInvalidChannelMarkerFile))]
        [InlineData("100\n6001", true, nameof(Resources.ErrorFrequencyOutOfRange))]
        [InlineData("100\n100", true, nameof(Resources.ErrorConsecutiveFrequencies))]
        [InlineData("200\n100", true, nameof(Resources.ErrorFrequencyCannotBeLessThanPrevious))]
        public void Load_RejectsBadRows(string text, bool import, string resourceName)
        {
            // Assert.Throws needs the exact type Exception, so throwing a derived exception type
            // would fail these cases. The message may go on after the resource text.
            Exception e = Assert.Throws<Exception>(() => ChannelMarker.LoadFromString(text, "$bad.csv", import));

            Assert.StartsWith(Resources.ResourceManager.GetString(resourceName), e.Message);
        }

        [Fact]
        public void Export_WritesXmlAndJsonThatReadBack()
        {
            ChannelMarker marker = new ChannelMarker("Channels", 100, 300, Hertz.MHz, 3, true);
            string xmlFile = Path.Combine(folder, "Channels.xml");
            string jsonFile = Path.Combine(folder, "Channels.json");

            Assert.True(marker.Export(xmlFile));
            Assert.True(marker.Export(jsonFile));

            using (StreamReader reader = new StreamReader(xmlFile))
            {
                // XmlSerializer can only read ChannelMarker back while it keeps a public
                // parameterless constructor.
                ChannelMarker fromXml = (ChannelMarker)new XmlSerializer(typeof(ChannelMarker)).Deserialize(reader);
                Assert.Equal(new double[] { 100, 200, 300 }, Frequencies(fromXml));
            }

            ChannelMarker fromJson = JsonSerializer.Deserialize<ChannelMarker>(File.ReadAllText(jsonFile));
            Assert.Equal(new double[] { 100, 200, 300 }, Frequencies(fromJson));
            Assert.Equal("Channels", fromJson.Name);
        }
    }
}
