using System;
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// The Treatments screen of the main menu lists the Server's treatments of the chosen type
    /// for the month up to the chosen date, grouped by date and provider.
    /// </summary>
    public class TreatmentsTests
    {
        static string Day(int days) => DateTime.Today.AddDays(days).ToShortDateString();

        [Fact]
        public void EachTypeListsTheMonthUpToTheDateByDateAndProvider()
        {
            try
            {
                Session.LogIn("jane", "grange20");
                var phone = TestDevice.Phone;

                // The second "Treatments" row is the procedures one (the first is a report).
                phone.Execute("tap Treatments@2");
                phone.Execute("menu Type");
                var screen = phone.Execute("choose Warnings");
                Assert.Contains("== TreatmentsActivity \"Warnings - " + Day(0) + "\" ==", screen);
                Assert.Contains("-- " + Day(-3) + " - Grange Veterinary Services --\n    #0 Silver Comet | Clear Date: "
                    + DateTime.Today.AddDays(5).ToString("dd/MM/yyyy") + " / Phenylbutazone 5 days", screen);
                Assert.DoesNotContain("Strangles", screen);

                phone.Execute("menu Type");
                screen = phone.Execute("choose Procedures");
                Assert.Contains("-- " + Day(-7) + " - Grange Stud Pty Ltd --", screen);
                Assert.Contains("Kingsford | Weigh / Weights", screen);

                phone.Execute("menu Type");
                screen = phone.Execute("choose Worksheet");
                Assert.Contains("-- " + Day(0) + " - Grange Stud Pty Ltd --\n    #0 Bella Notte | Trim / Farrier", screen);
                Assert.DoesNotContain("Pregnancy test", screen);

                // A date three weeks back: the month before it holds only the older treatments.
                phone.Execute("menu Type");
                phone.Execute("choose Procedures");
                phone.Execute("menu Date");
                phone.Execute("type datePicker " + DateTime.Today.AddDays(-21).ToString("yyyy-MM-dd"));
                screen = phone.Execute("choose OK");
                Assert.Contains("\"Procedures - " + Day(-21) + "\"", screen);
                Assert.Contains("-- " + Day(-30) + " - Grange Veterinary Services --", screen);
                Assert.Contains("Autumn Rose | Pregnancy test / Breeding / In foal 15 days", screen);
                Assert.DoesNotContain("Kingsford | Weigh", screen);
                Assert.DoesNotContain("crashed", screen);

                // The chosen date outlives the screen; put it back for the next user.
                phone.Execute("menu Date");
                phone.Execute("type datePicker " + DateTime.Today.ToString("yyyy-MM-dd"));
                phone.Execute("choose OK");
            }
            finally
            {
                Session.LogOff();
            }
        }
    }
}
