/*
 * Each test builds a sync queue in a temp file with two pending-procedure stubs and one lameness
 * stub. It points the web API at a LoopbackServer with a fixed reply and runs
 * BasicSync.SynchroniseAsync. It then checks the captured request and what is left in the queue. A
 * 200 reply removes the stubs it answers, and a 500 reply leaves the queue as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AldeTro.Data.DataContext;
using AldeTro.Sync;
using AldeTro.Sync.SyncStubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AldeTro.Tests.UI
{
    public class BasicSyncTests : IDisposable
    {
        readonly string DatabasePath = Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid() + ".db");
        readonly BasicSyncEntityContext Queue;
        /// <summary>
        /// Answered appears in the success reply; Unanswered does not, so its stub must remain.
        /// </summary>
        readonly Guid Answered = Guid.NewGuid(), Unanswered = Guid.NewGuid();

        public BasicSyncTests()
        {
            Queue = new BasicSyncEntityContext(DatabasePath);
            Queue.ProceduresPending.Insert(new ProcedurePendingSyncStub { ProcedurePendingID = 1000001, HorseID = 5, ProcedureID = 40, EntityGuid = Answered });
            Queue.ProceduresPending.Insert(new ProcedurePendingSyncStub { ProcedurePendingID = 1000002, HorseID = 6, ProcedureID = 41, EntityGuid = Unanswered });
            // An update of a row that came from the server without a guid.
            Queue.Lamenesses.Insert(new LamenessSyncStub { LamenessID = 77, ProcedureHistoryID = 9, Joint = "LeftFore", Grade = 2 });
        }

        public void Dispose()
        {
            Queue.Dispose();
            File.Delete(DatabasePath);
        }

        static string Reply(object payload) => JsonConvert.SerializeObject(payload);

        [Fact]
        public async Task SyncPostsTheQueueAsSyncEntitiesAndDropsTheStubsTheServerAnswered()
        {
            // The server gives the inserted procedure its own key and answers the lameness by key.
            var reply = Reply(new
            {
                ProceduresPending = new[] { new { ProcedurePendingID = 500, HorseID = 5, EntityGuid = Answered } },
                Lamenesses = new[] { new { LamenessID = 77, ProcedureHistoryID = 9 } },
            });

            using (var server = new LoopbackServer(200, "application/json", reply))
            {
                // ServiceUrl is shared app state, so each test points it at its own server before
                // syncing.
                App.Data.WebApi.ServiceUrl = server.Url;

                await BasicSync.SynchroniseAsync(Queue, "trainer", "secret", CancellationToken.None);

                var request = server.Requests.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/SyncEntities", request.Path);

                var body = JObject.Parse(request.Body);
                Assert.Equal("trainer", (string)body["UserName"]);
                Assert.Equal("secret", (string)body["Password"]);
                Assert.Equal(App.Data.WebApi.ClientVersion, (string)body["ClientVersion"]);
                // The payload carries the local keys as stored; the server's key 500 appears only
                // in the reply.
                Assert.Equal(new[] { 1000001, 1000002 }, body["payload"]["ProceduresPending"].Select(p => (int)p["ProcedurePendingID"]));
                Assert.Equal(new[] { 40, 41 }, body["payload"]["ProceduresPending"].Select(p => (int)p["ProcedureID"]));
                Assert.Equal("LeftFore", (string)body["payload"]["Lamenesses"].Single()["Joint"]);
                // A table with no queued rows is sent empty or left out.
                Assert.Null(body["payload"]["ProcedureHistories"]?.FirstOrDefault());
            }

            // The inserted stub is matched by EntityGuid, because the server gave it a new key.
            // The guidless lameness is matched by key 77. That leaves only the Unanswered stub.
            Assert.Equal(Unanswered, Queue.ProceduresPending.Single().EntityGuid);
            Assert.Empty(Queue.Lamenesses);
        }

        [Fact]
        public async Task AFailedSyncLeavesTheQueueAsItWas()
        {
            using (var server = new LoopbackServer(500, "text/plain", "Server error"))
            {
                App.Data.WebApi.ServiceUrl = server.Url;

                // A 500 reply does not throw out of SynchroniseAsync, so the test goes on to check
                // the queue.
                await BasicSync.SynchroniseAsync(Queue, "trainer", "secret", CancellationToken.None);
            }

            Assert.Equal(2, Queue.ProceduresPending.Count());
            Assert.Single(Queue.Lamenesses);
        }
    }
}
