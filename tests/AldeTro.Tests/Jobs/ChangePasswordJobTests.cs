/*
 * Drives the change-password screen as the coast user. A blank form and mismatched new passwords
 * are each refused with a toast. A matching pair changes the password, is stored in the user
 * settings, and is the only password accepted at the next login. The finally block sets the server
 * password back and logs off whether or not the test passed.
 */
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The password changed on its screen is the one the Server takes at the next login.
    /// </summary>
    public class ChangePasswordJobTests
    {
        /// <summary>
        /// Runs one driver command and returns the screen text it reports.
        /// </summary>
        static string Do(string command) => TestDevice.Phone.Execute(command);

        [Fact]
        public void TheNewPasswordWorksAtTheNextLoginAndTheOldOneDoesNot()
        {
            try
            {
                Session.LogIn("coast", "coast602");
                Do("menu Change password");
                Assert.Contains("Toast: Passwords must not be blank.", Do("tap btnChange"));

                Do("type txtOldPassword coast602");
                Do("type txtNewPassword tide99");
                Do("type txtNewPassword2 tide98");
                Assert.Contains("Toast: The passwords entered do not match.", Do("tap btnChange"));

                Do("type txtNewPassword2 tide99");
                var screen = Do("tap btnChange");
                Assert.StartsWith("== MainMenuActivity ", screen);
                Assert.Contains("Toast: Your password has been changed successfully.", screen);
                Assert.Equal("tide99", App.UserSettingsStore.LoadSettings().Password);

                Assert.StartsWith("== LoginPage ", Do("menu Log off"));
                Do("type Username coast");
                Do("type Password coast602");
                // The old password must now be refused, and OK closes the error dialog before the
                // retry.
                Assert.Contains("Invalid username or password.", Do("tap Log in"));
                Do("choose OK");
                Do("type Password tide99");
                Assert.StartsWith("== MainMenuActivity ", Do("tap Log in"));
            }
            finally
            {
                // The Server keeps its store for the whole test run: the seeded password comes back.
                try
                {
                    // Changes tide99 back to coast602. Any exception it throws is ignored so that
                    // LogOff below still runs.
                    App.Data.WebApi.ChangePassword("coast", "tide99", "coast602", App.ClientVersion);
                }
                catch (System.Exception)
                {
                }
                Session.LogOff();
            }
        }
    }
}
