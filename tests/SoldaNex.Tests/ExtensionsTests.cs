using SoldaNex.Models;
using Xunit;

namespace SoldaNex.Tests
{
    public class ExtensionsTests
    {
        [Theory]
        [InlineData("1.5E+003", 1500)]
        [InlineData("-05", -5)]
        [InlineData(" - 3.5 ", -3.5)]
        [InlineData("2.5E-003", 0.0025)]
        public void ConvertStringToDouble_ReadsTheInstrumentsNumbers(string text, double expected)
        {
            Assert.Equal(expected, text.ConvertStringToDouble(), 9);
        }

        [Fact]
        public void ConvertStringToDouble_RejectsText()
        {
            Assert.Throws<System.FormatException>(() => "Off".ConvertStringToDouble());
        }
    }
}
