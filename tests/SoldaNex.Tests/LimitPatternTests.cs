using System;
using System.IO;
using System.Linq;
using SoldaNex.Models;
using SoldaNex.Properties;
using Xunit;

namespace SoldaNex.Tests
{
    /// <summary>
    /// LimitPattern as LimitPatternViewModel, the New dialog and Tab call it.
    /// </summary>
    public class LimitPatternTests : IDisposable
    {
        private const string ThreeRows = "0100.0000,-030.0\r\n0200.0000,+010.0\r\n0300.0000,-005.5\r\n";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "LimitPatternTests" + Guid.NewGuid().ToString("N"));

        public LimitPatternTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void New_BuildsEvenlySpacedPointsAtOneLevel()
        {
            // New limit pattern dialog, OK.
            var pattern = new LimitPattern("Mask", 100, 500, Hertz.MHz, -30, 5, LevelUnits.dBµV, true);

            Assert.Equal(new double[] { 100, 200, 300, 400, 500 }, pattern.DataPoints.Select(p => p.Frequency.Value));
            Assert.All(pattern.DataPoints, p => Assert.Equal(-30, p.Level.Value));
            Assert.All(pattern.DataPoints, p => Assert.Equal(LevelUnits.dBµV, p.Level.Units));
            Assert.True(pattern.New);
            Assert.True(pattern.Changed());
        }

        [Theory]
        [InlineData(LevelUnits.dBm)]
        [InlineData(LevelUnits.dBµV)]
        public void Open_ReadsRowsInTheChosenUnit(LevelUnits units)
        {
            // File > Open limit pattern (dBm) / (dBµV): LimitPatternViewModelFromFile.
            string filename = Path.Combine(folder, "mask.csv");
            File.WriteAllText(filename, ThreeRows);

            var pattern = LimitPattern.LoadFromString(File.ReadAllText(filename), filename, units, false, false);

            Assert.Equal(new double[] { 100, 200, 300 }, pattern.DataPoints.Select(p => p.Frequency.Value));
            Assert.Equal(new double[] { -30, 10, -5.5 }, pattern.DataPoints.Select(p => p.Level.Value));
            Assert.All(pattern.DataPoints, p => Assert.Equal(units, p.Level.Units));
            Assert.Equal(units, pattern.Level.Units);
            Assert.Equal(100, pattern.StartFrequency.Value);
            Assert.Equal(300, pattern.StopFrequency.Value);
            Assert.False(pattern.New);
            Assert.False(pattern.Changed());
        }

        [Fact]
        public void Import_ReadsARisingFile()
        {
            // New limit pattern dialog, Import: LimitPatternViewModelImportFromFile.
            var pattern = LimitPattern.LoadFromString("1,-10\n6000,20\n", "import.csv", LevelUnits.dBm, false, true);

            Assert.Equal(new double[] { 1, 6000 }, pattern.DataPoints.Select(p => p.Frequency.Value));
            Assert.Equal(new double[] { -10, 20 }, pattern.DataPoints.Select(p => p.Level.Value));
        }

        [Fact]
        public void SaveAsThenSave_WriteRowsThatReadBack()
        {
            var pattern = new LimitPattern("Mask", 100, 300, Hertz.MHz, -30, 3, LevelUnits.dBm, true);
            string filename = Path.Combine(folder, "mask.csv");

            pattern.SaveAs(filename);

            Assert.Equal("0100.0000,-030.0\r\n0200.0000,-030.0\r\n0300.0000,-030.0\r\n", File.ReadAllText(filename));
            Assert.Equal(filename, pattern.Filename);
            Assert.False(pattern.Changed());

            pattern.DataPoints[1].Level.Value = 12.5;
            Assert.True(pattern.Changed());
            pattern.Save();
            Assert.False(pattern.Changed());

            var reread = LimitPattern.LoadFromString(File.ReadAllText(filename), filename, LevelUnits.dBm, false, false);
            Assert.Equal(new double[] { -30, 12.5, -30 }, reread.DataPoints.Select(p => p.Level.Value));
        }

        [Theory]
        [InlineData("mask.xml", "<Level>")]
        [InlineData("mask.json", "\"DataPoints\"")]
        public void Export_WritesXmlAndJson(string name, string expected)
        {
            var pattern = LimitPattern.LoadFromString(ThreeRows, "mask.csv", LevelUnits.dBm, false, false);
            string filename = Path.Combine(folder, name);

            Assert.True(pattern.Export(filename));
            string text = File.ReadAllText(filename);
            Assert.Contains(expected, text);
            Assert.Contains("-5.5", text);
        }

        [Fact]
        public void Export_OtherExtension_WritesNothing()
        {
            var pattern = LimitPattern.LoadFromString(ThreeRows, "mask.csv", LevelUnits.dBm, false, false);
            string filename = Path.Combine(folder, "mask.XML");

            Assert.False(pattern.Export(filename));
            Assert.False(File.Exists(filename));
        }

        [Fact]
        public void LevelShift_MovesEveryPointAndMarksChanged()
        {
            var pattern = LimitPattern.LoadFromString(ThreeRows, "mask.csv", LevelUnits.dBm, false, false);

            pattern.LevelShift(-10);

            Assert.Equal(new double[] { -40, 0, -15.5 }, pattern.DataPoints.Select(p => p.Level.Value));
            Assert.True(pattern.Changed());
        }

        [Fact]
        public void SortPoints_AfterAnEdit_LevelsAndFixedFlagsTravelWithTheirFrequencies()
        {
            var pattern = LimitPattern.LoadFromString(ThreeRows, "mask.csv", LevelUnits.dBm, false, false);
            pattern.DataPoints[0].Frequency.Value = 250;
            pattern.DataPoints[0].Frequency.IsFixed = true;

            pattern.SortPoints();

            Assert.Equal(new double[] { 200, 250, 300 }, pattern.DataPoints.Select(p => p.Frequency.Value));
            Assert.Equal(new double[] { 10, -30, -5.5 }, pattern.DataPoints.Select(p => p.Level.Value));
            Assert.Equal(new[] { false, true, false }, pattern.DataPoints.Select(p => p.Frequency.IsFixed));
        }

        [Fact]
        public void Duplicate_OfALogHeaderLimit_FillsStartStopLevelAndLeavesTheOriginal()
        {
            // LogFileHeader builds a limit of points only; Tab.BuildLimitFile duplicates it.
            var limits = new LimitPatternLimits();
            var original = new LimitPattern { Type = LimitPatternType.Pattern, Offset = 3, Filename = "MASK.CSV" };
            original.DataPoints.Add(new DataPoint(new Frequency(100, Hertz.MHz, true, false, limits.MinFrequency, limits.MaxFrequency), new Level(-27, LevelUnits.dB, false, 0, limits.MinLevel, limits.MaxLevel), limits, false));
            original.DataPoints.Add(new DataPoint(new Frequency(400, Hertz.MHz, true, false, limits.MinFrequency, limits.MaxFrequency), new Level(-17, LevelUnits.dB, false, 0, limits.MinLevel, limits.MaxLevel), limits, false));

            var copy = original.Duplicate();
            copy.Limits = new LimitPatternCustomLimits(1, 6000, -120, 120, -100, 100, 1, 100);
            copy.LevelShift(5);
            copy.DataPoints[0].Frequency.Value = 150;

            Assert.Equal(100, copy.StartFrequency.Value);
            Assert.Equal(400, copy.StopFrequency.Value);
            Assert.Equal(-27, copy.Level.Value);
            Assert.Equal(new double[] { 100, 400 }, original.DataPoints.Select(p => p.Frequency.Value));
            Assert.Equal(new double[] { -27, -17 }, original.DataPoints.Select(p => p.Level.Value));
            Assert.IsType<LimitPatternLimits>(original.Limits);
            Assert.Null(original.StartFrequency);
        }

        [Theory]
        [InlineData("100,-30\n200,121\n", false, nameof(Resources.ErrorLevelOutOfRange))]
        [InlineData("100,-30\n6001,10\n", true, nameof(Resources.ErrorFrequencyOutOfRange))]
        [InlineData("100,-30\n100,10\n", true, nameof(Resources.ErrorConsecutiveFrequencies))]
        [InlineData("200,-30\n100,10\n", true, nameof(Resources.ErrorFrequencyCannotBeLessThanPrevious))]
        [InlineData("100,-30\n200\n", false, nameof(Resources.LimitPatternFileNotValid))]
        public void Load_RejectsBadRows(string text, bool import, string resource)
        {
            var e = Assert.Throws<Exception>(() => LimitPattern.LoadFromString(text, "bad.csv", LevelUnits.dBm, false, import));

            Assert.StartsWith(Resources.ResourceManager.GetString(resource), e.Message);
        }

        [Fact]
        public void Open_TakesFallingFrequenciesThatImportRejects()
        {
            var pattern = LimitPattern.LoadFromString("200,-30\n100,10\n", "mask.csv", LevelUnits.dBm, false, false);

            Assert.Equal(new double[] { 200, 100 }, pattern.DataPoints.Select(p => p.Frequency.Value));
        }

        [Fact]
        public void Load_StopsAtMaxPoints()
        {
            string text = string.Concat(Enumerable.Range(1, 60).Select(i => $"{i * 10},-20\n"));

            var pattern = LimitPattern.LoadFromString(text, "long.csv", LevelUnits.dBm, false, true);

            Assert.Equal(49, pattern.DataPoints.Count);
            Assert.Equal(490, pattern.StopFrequency.Value);
        }
    }
}
