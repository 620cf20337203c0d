/*
 * Opens a horse's SMS screen, checks the tick each recipient starts with, types the message, flips
 * two ticks and sends. Sending returns to the horse's tabs, and only the ticked recipients get a
 * device SMS. Dispose logs off after each test, because xUnit creates a new instance for each test
 * and disposes it.
 */
using System;
using AldeTro.Tests.Host;
using Xunit;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// A text message to a horse's current owners and interested parties.
    /// </summary>
    public class SmsTests : IDisposable
    {
        static string Do(string command) => TestDevice.Phone.Execute(command);

        public void Dispose() => Session.LogOff();

        [Fact]
        public void SendTextsEachTickedRecipientStartingFromTheirNotifyFlags()
        {
            Session.LogIn("jane", "grange20");
            Do("tap Horses");
            Do("tap Silver Comet");
            var screen = Do("menu SMS interested parties");
            Assert.Contains("Mary Collins | Current Owner | [x]", screen);
            Assert.Contains("Peter Nguyen | Current Owner | [ ]", screen);
            Assert.Contains("Jim Walsh | Interested Party | [x]", screen);

            Do("tap #0");
            Do("type Content Runs Thursday at Randwick");
            Do("choose OK");
            // Each tap toggles a tick: the unticked owner becomes ticked and the interested party
            // is unticked, which leaves two recipients ticked.
            Do("tap Peter Nguyen");
            Do("tap Jim Walsh");
            screen = Do("menu Send");

            Assert.Contains("Toast: Messages Sent.", screen);
            Assert.Contains("Device: SMS to 0412 345 678: Runs Thursday at Randwick", screen);
            Assert.Contains("Device: SMS to 0413 987 654: Runs Thursday at Randwick", screen);
            Assert.DoesNotContain("0415 777 888", screen);
            Assert.StartsWith("== HorseTabActivity \"Silver Comet\"", screen);
        }
    }
}
