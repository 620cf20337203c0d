/*
 * Checks that AlphanumericStringCompararer compares runs of digits by numeric value and runs of
 * letters as text.
 */
using System.Linq;
using Xunit;

namespace AldeTro.Tests.Rules
{
    public class SortingTests
    {
        [Fact]
        public void DigitRunsSortByValueAndTextRunsAsText()
        {
            // The last digit run is larger than Int32 holds, yet it still sorts by value, after
            // 100.
            var sorted = new[] { "Lot 10", "Lot 99999999999", "Lot 9", "Box 2", "Lot 100" }
                .OrderBy(s => s, AlphanumericStringCompararer.Instance).ToArray();

            Assert.Equal(new[] { "Box 2", "Lot 9", "Lot 10", "Lot 100", "Lot 99999999999" }, sorted);
        }
    }
}
