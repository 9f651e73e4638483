/*
 * Calls the value converters and the RoundAndFormat extension directly and checks each output,
 * including the null, blank and zero cases.
 */
using Comic.Modols;
using Comic.Viewer;
using Comic.Viewer.Converter;
using Xunit;

namespace Comic.Tests
{
    /// <summary>The rules the pages show their values by.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Every call uses InvariantCulture, so an output such as 1.23M keeps its dot whatever the
        /// machine's culture.
        /// </summary>
        private static object Convert(Xamarin.Forms.IValueConverter converter, object value, object parameter = null) =>
            converter.Convert(value, typeof(object), parameter, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// K values drop their fraction: 1500 gives 1K and -2500 gives -2K. M values keep two
        /// decimals, cut rather than rounded: 1239990 gives 1.23M. The message is appended, and
        /// null gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(null, "", "")]
        [InlineData(999L, "", "999")]
        [InlineData(1500L, " coins", "1K coins")]
        [InlineData(1239990L, "", "1.23M")]
        [InlineData(150000000L, "", "150M")]
        [InlineData(-2500L, "", "-2K")]
        public void RoundAndFormat_ShortensByThousandsAndMillions(long? amount, string message, string expected)
        {
            Assert.Equal(expected, amount.RoundAndFormat(message));
        }

        [Fact]
        public void OnBoolean_PicksByTruthOfBoolTextAndNumber()
        {
            var converter = new OnBooleanConverter();
            // With a parameter, a bool picks the first or the second part; without one, it gives
            // Yes or No.
            Assert.Equal(("on", "off", "Yes", "No"), (Convert(converter, true, "on|off"), Convert(converter, false, "on|off"), Convert(converter, true), Convert(converter, false)));
            // For text the order turns round: non-blank text picks the second part, and blank or
            // spaces pick the first. Without a parameter, the result is the truth value itself.
            Assert.Equal(("full", "empty", true, false), (Convert(converter, "x", "empty|full"), Convert(converter, " ", "empty|full"), Convert(converter, "x"), Convert(converter, "")));
            // Numbers are true only when they are not zero, decimals included.
            Assert.Equal((true, false, false), (Convert(converter, 3), Convert(converter, 0), Convert(converter, 0m)));
        }

        [Fact]
        public void Converters_FormatTheirValues()
        {
            Assert.Equal("2K", Convert(new RoundConverter(), 2400));
            // The items are joined with spaces after the prefix, and a null list leaves just the
            // prefix.
            Assert.Equal(("Genres: a b", "Genres: "), (Convert(new ListToStringConverter(), new List<string> { "a", "b" }, "Genres: "), Convert(new ListToStringConverter(), null, "Genres: ")));
            // An image address that is blank or not absolute shows no image.
            Assert.Equal((null, null), (Convert(new ImageSourceConverter(), ""), Convert(new ImageSourceConverter(), "covers/a.jpg")));
            // HTML is wrapped in a 10px div, and null becomes an empty string.
            Assert.Equal(("<div style='font-size:10px'><p>x</p></div>", ""), (Convert(new HtmlSourceConverter(), "<p>x</p>"), Convert(new HtmlSourceConverter(), null)));
            Assert.Equal((false, true), (Convert(new InvertConverter(), true), Convert(new InvertConverter(), false)));
            Assert.Equal("Chapter 1", Convert(new TrimConverter(), "\n Chapter 1 "));
            Assert.Equal(("Source Two", "Source Four"), (Convert(new TranslatorConverter(), Translator.NoveLive), Convert(new TranslatorConverter(), Translator.ReadLightNovel)));
        }
    }
}
