using System.Linq;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Host
{
    /// <summary>
    /// The app starts on the Phone as on a device: the launcher activity shows the login page,
    /// whose entries take what the user types.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartsOnTheLoginPageAndTakesTyping()
        {
            TestDevice.Boot();
            MainThread.Invoke(ActivityManager.FinishAll);
            TestDevice.Phone.Start(TestDevice.DataDirectory);

            var screen = TestDevice.Phone.Execute("type Username jo");
            screen = TestDevice.Phone.Execute("type Password pw");

            Assert.StartsWith("== LoginPage ", screen);
            Assert.Contains("Entry \"Username\" \"jo\"", screen);
            Assert.Contains("Entry \"Password\" \"**\"", screen);
            Assert.Contains("Button \"Log in\"", screen);
            Assert.DoesNotContain("crashed", screen);
            Assert.IsType<AldeTro.UI.Activities.LauncherActivity>(AldeTroApplication.TopLevelActivity);
        }
    }
}
