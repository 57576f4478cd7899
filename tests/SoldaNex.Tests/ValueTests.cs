using SoldaNex.Models;
using SoldaNex.Properties;
using Xunit;

namespace SoldaNex.Tests
{
    public class ValueTests
    {
        [Theory]
        [InlineData("abc", nameof(Resources.ErrorMessageInvalidNumber))]
        [InlineData("", nameof(Resources.ErrorMessageNoNumberFound))]
        [InlineData("7000", nameof(Resources.ErrorMessageOutOfRange))]
        public void FrequencyEntry_KeepsABadEntryWithItsError(string entry, string resourceName)
        {
            CompensationTableLimits limits = new CompensationTableLimits();
            DataPoint point = new DataPoint(new Frequency(100, Hertz.MHz, false, false, limits.MinFrequency, limits.MaxFrequency), new Level(-3, LevelUnits.dB, false, 0, limits.MinLevel, limits.MaxLevel), limits, false);

            // A bad entry is kept as typed but never reaches Value, so the point does not count as
            // changed.
            point.Frequency.StringValue = entry;

            Assert.False(point.Frequency.ValueIsValid);
            Assert.Equal(Resources.ResourceManager.GetString(resourceName), point.Frequency.ErrorMessage);
            Assert.Equal(entry, point.Frequency.StringValue);
            Assert.Equal(100, point.Frequency.Value);
            Assert.False(point.Changed());

            // A valid entry replaces Value and marks the point as changed.
            point.Frequency.StringValue = "250";

            Assert.True(point.Frequency.ValueIsValid);
            Assert.Equal(250, point.Frequency.Value);
            Assert.True(point.Changed());
        }

        [Theory]
        [InlineData("x5", nameof(Resources.ErrorMessageInvalidNumber))]
        [InlineData("-121", nameof(Resources.ErrorMessageOutOfRange))]
        public void LevelEntry_KeepsABadEntryWithItsError(string entry, string resourceName)
        {
            Level level = new Level(-3, LevelUnits.dB, false, 0, -120, 120);

            level.StringValue = entry;

            Assert.False(level.ValueIsValid);
            Assert.Equal(Resources.ResourceManager.GetString(resourceName), level.ErrorMessage);
            Assert.Equal(-3, level.Value);
        }
    }
}
