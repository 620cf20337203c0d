/*
 * Pins App.Version at 1.0.4 and checks that NeedsUpdating is true only for a higher version,
 * compared part by part, so 1.0.10 is higher than 1.0.4.
 */
using System;
using Xunit;

namespace AldeTro.Tests.Rules
{
    public class VersionTests
    {
        [Fact]
        public void OnlyAHigherVersionThanTheAppsNeedsUpdating()
        {
            Assert.Equal("1.0.4", App.Version);
            Assert.True(App.NeedsUpdating("2.0.0"));
            Assert.True(App.NeedsUpdating("1.0.10"));
            Assert.False(App.NeedsUpdating("1.0.4"));
            Assert.False(App.NeedsUpdating("1.0.3"));
            // A part that is not a number throws FormatException instead of returning false.
            Assert.Throws<FormatException>(() => App.NeedsUpdating("2.0-beta"));
        }
    }
}
