/*
 * Checks the validation messages and number normalisation that PhoneNumberValidationService
 * produces under one fixed normalisation config.
 */
using ConConnect.Services;
using Xunit;

namespace ConConnect.Tests
{
    public class PhoneNumberValidationServiceTests
    {
        /// <summary>
        /// Both Validate and NormaliseNumber are run with this same config.
        /// </summary>
        private readonly PhoneNumberNormalisationConfig config = new PhoneNumberNormalisationConfig(6, "00", "0", "44");

        [Theory]
        [InlineData("", "Please enter a phone number.")]
        [InlineData("01234 56789a", "The phone number contains invalid characters.")]
        [InlineData("1234567890", "Please enter the number with its area or country code.")]
        [InlineData("2001", "")]
        [InlineData("+44 (0)1234-567.890", "")]
        public void Validate(string text, string expectedMessage)
        {
            Assert.Equal(expectedMessage, PhoneNumberValidationService.Validate(text, config).Message);
        }

        [Theory]
        [InlineData("+44 (0)1234 567890", "01234567890")]
        [InlineData("0044 1234 567890", "01234567890")]
        [InlineData("+33 1 23 45 67 89", "0033123456789")]
        [InlineData("(01234) 567-890", "01234567890")]
        [InlineData("2001", "2001")]
        public void NormaliseNumber(string text, string expected)
        {
            Assert.Equal(expected, PhoneNumberValidationService.NormaliseNumber(text, config));
        }
    }
}
