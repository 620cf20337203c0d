using System;
using System.IO;
using System.Linq;
using AldeTro.Composites;
using AldeTro.Data.DataContext;
using AldeTro.Models.Filters.People;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AldeTro.Tests.Data
{
    /// <summary>
    /// The app's entities written through its data contexts into temporary database files and read
    /// back the way the app reads them.
    /// </summary>
    public class EntityMappingTests : IDisposable
    {
        const int Trainer = 3;
        const int Owner = 4;

        // The query of SelectPersonByRoleActivity.
        const string PeopleInRole = @"SELECT Person.*
                    FROM Person
                    JOIN PersonRole ON Person.PersonID = PersonRole.PersonID
                   WHERE PersonRole.RoleID = ?
                     AND PersonRole.DateExpired = ?
                ORDER BY Person.DisplayName ASC";

        readonly string Folder = Path.Combine(Path.GetTempPath(), "aldetro-data-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        TalrotoSqlEntityContext PeopleWithRoles()
        {
            var context = new TalrotoSqlEntityContext(Path.Combine(Folder, "EntityCache.db"));
            context.People.Insert(new Person { PersonID = 1, DisplayName = "Zed", CurrentPerson = true });
            context.People.Insert(new Person { PersonID = 2, DisplayName = "Amy", CurrentPerson = true, PreferredCommID = 4 });
            context.People.Insert(new Person { PersonID = 3, DisplayName = "Bob", CurrentPerson = true });
            context.People.Insert(new Person { PersonID = 4, DisplayName = "Cy", CurrentPerson = true });
            // Rows as the server sends them, without a local key.
            context.PersonRoles.InsertAll(new[]
            {
                new PersonRole { PersonID = 1, RoleID = Trainer, DateEffective = new DateTime(2020, 1, 1) },
                new PersonRole { PersonID = 1, RoleID = Owner },
                new PersonRole { PersonID = 2, RoleID = Trainer },
                new PersonRole { PersonID = 2, RoleID = Trainer, DateExpired = new DateTime(2019, 6, 30) },
                new PersonRole { PersonID = 3, RoleID = Trainer, DateExpired = new DateTime(2021, 5, 1) },
            });
            return context;
        }

        [Fact]
        public void RoleQueryListsCurrentHoldersAndARolesReplacementKeepsOtherPeople()
        {
            using (var context = PeopleWithRoles())
            {
                var trainers = context.Query<Person>(PeopleInRole, Trainer, DateTime.MinValue).ToArray();

                Assert.Equal(new[] { "Amy", "Zed" }, trainers.Select(p => p.DisplayName));
                Assert.Equal(4, trainers[0].PreferredCommID);
                Assert.Null(trainers[1].PreferredCommID);

                // PersonEditActivity replaces one person's roles with the set the server returns.
                context.Execute("DELETE FROM PersonRole WHERE personID = ?", 1);
                context.PersonRoles.Insert(new PersonRole { PersonID = 1, RoleID = Owner });
                context.PersonRoles.Insert(new PersonRole { PersonID = 1, RoleID = Trainer, DateExpired = DateTime.Today });

                Assert.Equal(new[] { "Amy" }, context.Query<Person>(PeopleInRole, Trainer, DateTime.MinValue).Select(p => p.DisplayName));
                Assert.Equal(new[] { "Zed" }, context.Query<Person>(PeopleInRole, Owner, DateTime.MinValue).Select(p => p.DisplayName));
            }
        }

        [Fact]
        public void PersonRoleFilterKeepsPeopleWithAnUnexpiredRole()
        {
            using (var context = PeopleWithRoles())
            {
                var people = Enumerable.Range(1, 4).Select(id => new Person { PersonID = id }).ToArray();

                var trainers = new PersonRoleFilter(context, Trainer).Filter(people);
                var owners = new PersonRoleFilter(context, Owner).Filter(people);

                Assert.Equal(new[] { 1, 2 }, trainers.Select(p => p.PersonID).OrderBy(id => id));
                Assert.Equal(new[] { 1 }, owners.Select(p => p.PersonID));
            }
        }

        [Fact]
        public void PendingVideosKeepTheirHorseIDsAndAreUpdatedAndDeletedOneByOne()
        {
            using (var local = new LocalEntityContext(Path.Combine(Folder, "AldeTro.db")))
            {
                // VideoUI queues videos with an empty file name.
                var first = new PendingVideo { FileName = "", FilePath = "/movies/a.mp4", HorseIDs = new[] { 12, 40 }, Quality = VideoQuality.High, Date = new DateTime(2024, 5, 2), SkipOutro = true };
                var second = new PendingVideo { FileName = "", FilePath = "/movies/b.mp4", HorseIDs = new[] { 7 }, Quality = VideoQuality.Low };
                var third = new PendingVideo { FileName = "", FilePath = "/movies/c.mp4", HorseIDs = new int[0] };
                local.PendingVideos.Insert(first);
                local.PendingVideos.Insert(second);
                local.PendingVideos.Insert(third);

                first.Title = "Gallop";
                local.PendingVideos.Update(first);
                local.PendingVideos.Delete(second);

                var stored = local.PendingVideos.OrderBy(v => v.FilePath).ToArray();

                Assert.Equal(new[] { "/movies/a.mp4", "/movies/c.mp4" }, stored.Select(v => v.FilePath));
                Assert.Equal("Gallop", stored[0].Title);
                Assert.Equal(new[] { 12, 40 }, stored[0].HorseIDs);
                Assert.Equal(VideoQuality.High, stored[0].Quality);
                Assert.Equal(new DateTime(2024, 5, 2), stored[0].Date);
                Assert.True(stored[0].SkipOutro);
                Assert.False(stored[0].SkipIntro);
                // VideoUploadPage reads HorseIDs.Length, so an empty list must come back as one.
                Assert.Empty(stored[1].HorseIDs);
            }
        }

        [Fact]
        public void NoteRegistryNoteTravelsUnderTheNoteMemberNames()
        {
            var note = new NoteRegistryNote
            {
                NotesID = 5,
                EntityID = 9,
                EntityType = "Person",
                Notes = "Feet trimmed",
                NotesDate = new DateTime(2024, 3, 1),
                LinkHorseID = 3,
            };

            // PersonNotesActivity hands a note to the edit screen serialized this way.
            var json = JsonConvert.SerializeObject(note);

            Assert.Equal(new[] { "EntityID", "EntityType", "LinkHorseID", "Notes", "NotesDate", "NotesID" },
                JObject.Parse(json).Properties().Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));

            var asNote = JsonConvert.DeserializeObject<Note>(json);
            Assert.Equal(5, asNote.NotesID);
            Assert.Equal("Person", asNote.EntityType);
            Assert.Equal("Feet trimmed", asNote.Notes);

            var back = JsonConvert.DeserializeObject<NoteRegistryNote>(json);
            Assert.Equal(9, back.EntityID);
            Assert.Equal(3, back.LinkHorseID);
            Assert.Equal(new DateTime(2024, 3, 1), back.NotesDate);
        }
    }
}
