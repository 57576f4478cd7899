using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;
using SoldaNex.Models;
using SoldaNex.Properties;
using Xunit;

namespace SoldaNex.Tests
{
    public class CompensationTableTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public CompensationTableTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static double[] Frequencies(CompensationTable table) => table.DataPoints.Select(p => p.Frequency.Value).ToArray();

        private static double[] Levels(CompensationTable table) => table.DataPoints.Select(p => p.Level.Value).ToArray();

        [Fact]
        public void New_BuildsEvenlySpacedPointsAtTheLevel()
        {
            // Five points from 100 to 500 give a step of (500 - 100) / 4 = 100, and every point
            // takes the given level.
            CompensationTable table = new CompensationTable("Cable", 100, 500, Hertz.MHz, -3, 5, true);

            Assert.Equal(new double[] { 100, 200, 300, 400, 500 }, Frequencies(table));
            Assert.All(table.DataPoints, p => Assert.Equal(-3, p.Level.Value));
            Assert.True(table.Changed());
        }

        [Fact]
        public void SaveAs_WritesTheDeviceFormatAndOpenReadsItBack()
        {
            string filename = Path.Combine(folder, "Cable.cmp");
            CompensationTable table = new CompensationTable("Cable", 100, 300, Hertz.MHz, -3, 3, true);
            table.DataPoints[2].Level.Value = 12.5;

            table.SaveAs(filename);

            // Unlike a channel marker file, a table has no leading or closing rows. The edited
            // level 12.5 is written as +012.5.
            Assert.Equal("0100.0000,-003.0\r\n0200.0000,-003.0\r\n0300.0000,+012.5\r\n", File.ReadAllText(filename));
            Assert.False(table.Changed());

            CompensationTable opened = CompensationTable.LoadFromString(File.ReadAllText(filename), filename, false);
            Assert.Equal(new double[] { 100, 200, 300 }, Frequencies(opened));
            Assert.Equal(new double[] { -3, -3, 12.5 }, Levels(opened));
            Assert.Equal(100, opened.StartFrequency.Value);
            Assert.Equal(300, opened.StopFrequency.Value);
            Assert.Equal(filename, opened.Filename);
            Assert.False(opened.Changed());
        }

        [Fact]
        public void Import_ReadsFrequencyLevelRows()
        {
            // 6000 is accepted, so the upper frequency bound is inclusive.
            CompensationTable table = CompensationTable.LoadFromString("10,1.5\n20,-2\n6000,0\n", "import.csv", true);

            Assert.Equal(new double[] { 10, 20, 6000 }, Frequencies(table));
            Assert.Equal(new double[] { 1.5, -2, 0 }, Levels(table));
        }

        [Theory]
        [InlineData("0.5,1\n20,1", true, nameof(Resources.ErrorFrequencyOutOfRange))]
        [InlineData("10,1\n6001,1", true, nameof(Resources.ErrorFrequencyOutOfRange))]
        [InlineData("10,1\n10,1", true, nameof(Resources.ErrorConsecutiveFrequencies))]
        [InlineData("20,1\n10,1", true, nameof(Resources.ErrorFrequencyCannotBeLessThanPrevious))]
        [InlineData("10,1\n20", false, nameof(Resources.ErrorInvalidCompensationTable))]
        [InlineData("10,1\n20,121", false, nameof(Resources.ErrorLevelOutOfRange))]
        [InlineData("10,-121\n20,1", true, nameof(Resources.ErrorLevelOutOfRange))]
        public void Load_RejectsBadRows(string text, bool import, string resourceName)
        {
            // Level range and row shape are checked both when opening and when importing. Order is
            // checked only on import, as Open_DoesNotCheckFrequencyOrder shows.
            Exception e = Assert.Throws<Exception>(() => CompensationTable.LoadFromString(text, "bad.cmp", import));

            Assert.StartsWith(Resources.ResourceManager.GetString(resourceName), e.Message);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(60)]
        public void Load_StopFrequencyIsTheLastPointLoaded(int lines)
        {
            // One line, or more lines than the 49 that are loaded.
            string text = string.Join("\n", Enumerable.Range(1, lines).Select(i => $"{i * 10},1"));
            // With 60 lines only 49 points are loaded, giving a stop of 490. With one line the
            // stop is 10.
            CompensationTable table = CompensationTable.LoadFromString(text, "stop.cmp", false);

            Assert.Equal(Math.Min(lines, 49) * 10, table.StopFrequency.Value);
            Assert.False(table.Changed());
        }

        [Fact]
        public void Open_DoesNotCheckFrequencyOrder()
        {
            // Opened files keep their rows in file order, even when descending.
            CompensationTable table = CompensationTable.LoadFromString("20,1\n10,1", "old.cmp", false);

            Assert.Equal(new double[] { 20, 10 }, Frequencies(table));
        }

        [Fact]
        public void Export_WritesXmlAndJsonThatReadBack()
        {
            CompensationTable table = new CompensationTable("Cable", 100, 300, Hertz.MHz, -3, 3, true);
            string xmlFile = Path.Combine(folder, "Cable.xml");
            string jsonFile = Path.Combine(folder, "Cable.json");

            Assert.True(table.Export(xmlFile));
            Assert.True(table.Export(jsonFile));
            // An extension other than .xml or .json gives false and writes no file.
            Assert.False(table.Export(Path.Combine(folder, "Cable.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "Cable.txt")));

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", File.ReadAllText(xmlFile));
            using (FileStream stream = File.OpenRead(xmlFile))
            {
                CompensationTable fromXml = (CompensationTable)new XmlSerializer(typeof(CompensationTable)).Deserialize(stream);
                Assert.Equal(new double[] { 100, 200, 300 }, Frequencies(fromXml));
                Assert.Equal(new double[] { -3, -3, -3 }, Levels(fromXml));
            }

            CompensationTable fromJson = JsonSerializer.Deserialize<CompensationTable>(File.ReadAllText(jsonFile));
            Assert.Equal(new double[] { 100, 200, 300 }, Frequencies(fromJson));
            Assert.Equal(new double[] { -3, -3, -3 }, Levels(fromJson));
            Assert.Equal("Cable", fromJson.Name);
        }

        [Fact]
        public void LevelShift_AddsToEveryPoint()
        {
            CompensationTable table = CompensationTable.LoadFromString("10,1\n20,-2\n30,0", "shift.cmp", false);

            // Each level is shifted by 2.5: 1 becomes 3.5, -2 becomes 0.5, and 0 becomes 2.5.
            table.LevelShift(2.5);

            Assert.Equal(new double[] { 3.5, 0.5, 2.5 }, Levels(table));
            Assert.True(table.Changed());
        }

        [Fact]
        public void SortPoints_PutsAnEditedPointInPlaceWithItsLevel()
        {
            CompensationTable table = CompensationTable.LoadFromString("10,1\n20,2\n30,3\n40,4", "sort.cmp", false);
            table.DataPoints[0].Frequency.Value = 35;
            table.DataPoints[0].Frequency.IsFixed = true;

            // The moved point takes its level 1 and its IsFixed flag to index 2. The point now
            // first (20) is not fixed.
            table.SortPoints();

            Assert.Equal(new double[] { 20, 30, 35, 40 }, Frequencies(table));
            Assert.Equal(new double[] { 2, 3, 1, 4 }, Levels(table));
            Assert.True(table.DataPoints[2].Frequency.IsFixed);
            Assert.False(table.DataPoints[0].Frequency.IsFixed);
        }

        [Fact]
        public void Changed_FollowsAnEditAndASave()
        {
            string filename = Path.Combine(folder, "Edit.cmp");
            File.WriteAllText(filename, "0010.0000,+001.0\r\n0020.0000,+002.0\r\n");
            CompensationTable table = CompensationTable.LoadFromString(File.ReadAllText(filename), filename, false);
            Assert.False(table.Changed());

            table.DataPoints[1].Level.StringValue = "5";
            Assert.True(table.Changed());

            // The clone has to be independent: setting its frequency to 15 leaves row 0 at 10, as
            // the file below shows.
            table.DataPoints.Insert(1, DataPoint.Clone(table.DataPoints[0]));
            table.DataPoints[1].Frequency.Value = 15;
            table.Save();
            Assert.False(table.Changed());
            Assert.Equal("0010.0000,+001.0\r\n0015.0000,+001.0\r\n0020.0000,+005.0\r\n", File.ReadAllText(filename));
        }

        [Fact]
        public void Changed_FollowsADeletedRowInEachEditor()
        {
            CompensationTable table = CompensationTable.LoadFromString("10,1\n20,2\n30,3", "delete.cmp", false);
            LimitPattern pattern = LimitPattern.LoadFromString("10,1\n20,2\n30,3", "delete.csv", LevelUnits.dBm, false, false);
            // Opening does not need zero-padded fields. This text holds two markers, at 10 and 20.
            ChannelMarker marker = ChannelMarker.LoadFromString("1,-146\n10,-146\n10,192\n20,60\n20,-278\n6000,-146", "$delete.csv", false);
            table.SortPoints();
            pattern.SortPoints();
            // Sorting rows that are already in order does not count as a change.
            Assert.False(table.Changed() || pattern.Changed() || marker.Changed());

            table.DataPoints.RemoveAt(1);
            pattern.DataPoints.RemoveAt(1);
            // Removing a row marks each editor as changed, and a later save clears the flag.
            marker.DataPoints.RemoveAt(1);

            Assert.True(table.Changed());
            Assert.True(pattern.Changed());
            Assert.True(marker.Changed());
            table.SaveAs(Path.Combine(folder, "delete.cmp"));
            Assert.False(table.Changed());
        }

        [Fact]
        public void Open_ReadsTheInvariantNumbersOnADecimalCommaPC()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a decimal comma, so reading the files with the current culture would
            // misread 100.5. The finally block restores the culture so later tests on this thread
            // are not affected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                CompensationTable table = CompensationTable.LoadFromString("0100.0000,-003.5\r\n0200.0000,+001.0\r\n", "de.cmp", false);
                ChannelMarker marker = ChannelMarker.LoadFromString("0001.0000,-146.0\r\n0100.5000,-146.0\r\n0100.5000,+192.0\r\n6000.0000,+060.0\r\n", "$de.csv", false);
                LogFileHeader header = LogFileHeader.LoadFromFile("##ST\r\nStart Frequency: 0100.5000 MHz,\r\nStop Frequency: 0200.0000 MHz,\r\nLimit2 Offset: 2.5,\r\n##EN\r\n", "LOG1.CSV");

                Assert.Equal(new double[] { 100, 200 }, Frequencies(table));
                Assert.Equal(new double[] { -3.5, 1 }, Levels(table));
                // The single marker is the 100.5 pair. The leading 1 row and the closing 6000 row
                // are not markers.
                Assert.Equal(100.5, marker.DataPoints.Single().Frequency.Value);
                Assert.Equal(100.5, header.StartFrequency.Value);
                Assert.Equal(2.5, ((LimitPattern)header.Limit2).Offset);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
