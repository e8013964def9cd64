/*
 * Checks that App.removePublishersubstring, given a name by ref, removes only the first occurrence
 * of the publisher and leaves a name without it unchanged.
 */
using Xunit;

namespace RenraFen.Tests
{
    public class AppTests
    {
        [Fact]
        public void RemovePublisherRemovesOnlyItsFirstOccurrence()
        {
            string name = "Sample Press English-German, Sample Press";
            string other = "English-German";

            App.removePublishersubstring(ref name, "Sample Press");
            App.removePublishersubstring(ref other, "Sample Press");

            // The leading occurrence goes but the space after it stays.
            Assert.Equal(" English-German, Sample Press", name);
            Assert.Equal("English-German", other);
        }
    }
}
