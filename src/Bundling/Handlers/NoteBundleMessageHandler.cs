using System;
using System.Linq;
using AldeTro.Composites;

namespace AldeTro.Bundling.Handlers
{
    /// <summary>
    /// Builds the notes that tell people about media deposited for a horse.
    /// </summary>
    public static class NoteBundleMessageHandler
    {
        /// <summary>
        /// A note to one owner of the horse saying that a video of it has been deposited. It is
        /// sent from the selected business, or from the first Parms row's person when none is
        /// selected, and dated today.
        /// </summary>
        public static Note CreateVideoDepositedNote(Horse horse, Person owner, VideoQuality quality)
        {
            var fromPersonID = App.Settings.BusinessID;
            if (fromPersonID == 0)
            {
                fromPersonID = App.Data.TalrotoSql.Parms.First().PersonID;
            }

            return new Note
            {
                EntityID = owner.PersonID,
                EntityType = "Person",
                FromID = fromPersonID,
                NotesDate = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified),
                NotesSubject = "Video deposited",
                SubType = "Video deposited",
                Notes = $"A new video of {horse.Name} ({quality.ToString().ToLower()} quality) has been deposited.",
                SignatureID = App.Data.Config.SignatureID,
            };
        }
    }
}
