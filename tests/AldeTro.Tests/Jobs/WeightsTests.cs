/*
 * Takes one horse's weight from the To do tab to Done, then edits it and deletes it. After each
 * step the test checks both the screen and the server rows read through OnServer. The steps depend
 * on each other: ProcedurePendingID from the first save keys the edit and delete lookups. A last
 * step changes the entry date for a second horse. In finally, the static
 * TrackworkModel.SingleProcedureDate is reset and the session logged off.
 */
using System;
using System.Linq;
using AldeTro.Models.Procedures.Trackwork;
using Xunit;
using static AldeTro.Tests.Jobs.ProcedureEntryTests;

namespace AldeTro.Tests.Jobs
{
    /// <summary>
    /// A horse's weight entered on the To do tab moves to Done, where it is edited and
    /// deleted; each change reaches the Server at once for an Immediate-sync user.
    /// </summary>
    public class WeightsTests
    {
        [Fact]
        public void AWeightMovesToDoneWhereItIsEditedAndDeleted()
        {
            Session.LogIn("jane", "grange20");
            try
            {
                Do("tap Weights");
                // The editor shows 500 as its hint; Rosie, confirmed later without typing
                // anything, is saved as 500 kg.
                Assert.Contains("(hint \"500\")", Do("tap Midnight Express"));
                // "." does not parse as a number, so OK shows an Invalid value toast and the horse
                // stays on To do.
                Do("type editor .");
                var screen = Do("choose OK");
                Assert.Contains("Toast: Invalid value", screen);
                Assert.Contains("Midnight Express", screen);
                Do("tap Midnight Express");
                Do("type editor 612");
                Assert.DoesNotContain("Midnight Express", Do("choose OK"));
                Assert.Contains("Midnight Express | 612 kg", Do("tap Done"));
                // Exactly one unexpired server row exists for this horse and procedure; its
                // ProcedurePendingID keys the edit and delete checks below.
                var weight = OnServer().Single(p => p.HorseID == 204 && p.ProcedureID == 506 && !p.Expired);
                Assert.Equal((612m, DateTime.Today), (weight.Weight, weight.ProcedureDate));

                Do("tap Midnight Express");
                Do("tap Weight");
                Do("type Input 615");
                Do("choose OK");
                Assert.Contains("Midnight Express | 615 kg", Do("menu Save"));
                // The edit updates that same row and does not add a new one.
                Assert.Equal(615m, OnServer().Single(p => p.ProcedurePendingID == weight.ProcedurePendingID).Weight);

                Do("hold Midnight Express");
                Assert.DoesNotContain("Midnight Express", Do("choose Delete"));
                // Delete keeps the server row and marks it Expired.
                Assert.True(OnServer().Single(p => p.ProcedurePendingID == weight.ProcedurePendingID).Expired);

                Do("tap TODO");
                // changeDate sets the date for entries made afterwards, so Rosie's row is dated
                // two days ago.
                Do("menu changeDate");
                Do("type datePicker " + DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"));
                Do("choose OK");
                Do("tap Rosie");
                Do("choose OK");
                Assert.Contains("Rosie | 500 kg", Do("tap Done"));
                Assert.Equal(DateTime.Today.AddDays(-2), OnServer().Single(p => p.HorseID == 205 && p.ProcedureID == 506).ProcedureDate);
            }
            finally
            {
                // The date is held in a static field, so it is put back to today for other tests.
                TrackworkModel.SingleProcedureDate = DateTime.Today;
                Session.LogOff();
            }
        }
    }
}
