/*
 * Pins the phone number helpers on myContext: keeping only digits, and adding or removing the 44
 * country code.
 */
using Xunit;

namespace ConConnect.Tests
{
    public class MyContextTests
    {
        [Fact]
        public void StripCharsKeepsOnlyDigits()
        {
            Assert.Equal("4401234567890", myContext.StripChars("+44 (0)1234-567890"));
        }

        [Theory]
        [InlineData("01234 567890", "441234567890")]
        [InlineData("0033123456789", "33123456789")]
        [InlineData("+441234567890", "441234567890")]
        public void AddInternationalCountryCode(string number, string expected)
        {
            Assert.Equal(expected, myContext.AddInternationalCountryCode(number));
        }

        [Theory]
        [InlineData("+441234567890", "01234567890")]
        [InlineData("00441234567890", "01234567890")]
        [InlineData("01234567890", "01234567890")]
        [InlineData("4420", "4420")]
        public void RemoveInternationalCountryCode(string number, string expected)
        {
            Assert.Equal(expected, myContext.RemoveInternationalCountryCode(number));
        }
    }
}
