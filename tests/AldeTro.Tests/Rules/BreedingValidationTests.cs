/*
 * Seeds a local data store with one parameter row for season 2025, four mares, their serves and
 * their stallion bookings. The test then runs BreedingValidation.ValidateBeforeMareServed for each
 * mare. Three mares fail, each with a message that names the mare and the season. The fourth
 * passes and gets a null message. LoadAsync builds the data for each test, and Dispose releases
 * the local store.
 */
using System;
using System.Threading.Tasks;
using AldeTro.Data;
using AldeTro.Models.Breeding;
using AldeTro.Settings;
using AldeTro.Tests.Data;
using Xunit;

namespace AldeTro.Tests.Rules
{
    /// <summary>
    /// The checks a mare passes before a serve is saved: not foaled or pregnant this season, and
    /// booked to a stallion for it.
    /// </summary>
    public class BreedingValidationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// LocalData, which Dispose releases.
        /// </summary>
        readonly LocalData Local = new LocalData();
        /// <summary>
        /// These settings are passed to the validation with the data; LoadAsync sets BusinessID on
        /// them.
        /// </summary>
        readonly AldeTroSettings Settings = new AldeTroSettings(new AndroidSettingsReaderWriter("breeding-tests"));

        public void Dispose() => Local.Dispose();

        async Task<AldeTroData> LoadAsync()
        {
            // The callback fills the cache tables, and the data RefreshAsync returns is what the
            // validation reads.
            var data = await Local.RefreshAsync(context =>
            {
                // Season 2025 here is the season named in every message; the serves and bookings
                // that count are those for this season.
                context.Parms.Cache.SetDatabaseAndMemory(new[] { new Parm { PersonID = 1, Season = 2025 } });
                context.Horses.Cache.SetDatabaseAndMemory(new[]
                {
                    new Horse { HorseID = 10, Name = "Pregnant" },
                    new Horse { HorseID = 11, Name = "Foaled" },
                    new Horse { HorseID = 12, Name = "Unbooked" },
                    new Horse { HorseID = 13, Name = "Booked" },
                });
                // Trace for each mare: mare 10's only 2025 serve has a due date, so it is
                // pregnant. Mare 11's later serve, on 2025-10-01, has a FoalDate, so it counts as
                // foaled even though an earlier serve has a due date. For mare 13, the 2024
                // foaling and the expired 2025 serve are ignored.
                context.ServiceDetails.Cache.SetDatabaseAndMemory(new[]
                {
                    new ServiceDetail { ServiceDetailsID = 1, MareID = 10, Season = 2025, ServiceDate = new DateTime(2025, 10, 1), DueDate = new DateTime(2026, 9, 5) },
                    // The latest serve of the season counts: this one foaled.
                    new ServiceDetail { ServiceDetailsID = 2, MareID = 11, Season = 2025, ServiceDate = new DateTime(2025, 9, 1), DueDate = new DateTime(2026, 8, 5) },
                    new ServiceDetail { ServiceDetailsID = 3, MareID = 11, Season = 2025, ServiceDate = new DateTime(2025, 10, 1), FoalDate = new DateTime(2026, 9, 1) },
                    // Other seasons and expired rows do not count.
                    new ServiceDetail { ServiceDetailsID = 4, MareID = 13, Season = 2024, ServiceDate = new DateTime(2024, 10, 1), FoalDate = new DateTime(2025, 9, 1) },
                    new ServiceDetail { ServiceDetailsID = 5, MareID = 13, Season = 2025, ServiceDate = new DateTime(2025, 10, 1), DueDate = new DateTime(2026, 9, 5), Expired = true },
                });
                // Mare 12's only booking is expired, so it counts as unbooked.
                context.StallionBookings.Insert(new StallionBooking { BookingID = 1, MareID = 12, Season = 2025, Expired = true });
                context.StallionBookings.Insert(new StallionBooking { BookingID = 2, MareID = 13, Season = 2025 });
                // Re-booked to another stallion: two live bookings still count as booked.
                context.StallionBookings.Insert(new StallionBooking { BookingID = 3, MareID = 13, Season = 2025 });
            }, new[] { "HorsesOnFarm" });
            Settings.BusinessID = 1;
            return data;
        }

        [Fact]
        public async Task AMareServedMustBeBookedAndNotYetPregnantOrFoaledThisSeason()
        {
            var data = await LoadAsync();

            // Mare 13 passes because none of its 2025 serves count and it has live bookings.
            Assert.False(BreedingValidation.ValidateBeforeMareServed(data, Settings, 10, out var message));
            Assert.Equal("This Mare (Pregnant) is already recorded as being pregnant for season 2025.", message);
            Assert.False(BreedingValidation.ValidateBeforeMareServed(data, Settings, 11, out message));
            Assert.Equal("This Mare (Foaled) is already recorded as having foaled for season 2025.", message);
            Assert.False(BreedingValidation.ValidateBeforeMareServed(data, Settings, 12, out message));
            Assert.Equal("This Mare (Unbooked) has not been booked to a stallion for season 2025.", message);
            Assert.True(BreedingValidation.ValidateBeforeMareServed(data, Settings, 13, out message));
            Assert.Null(message);
        }
    }
}
