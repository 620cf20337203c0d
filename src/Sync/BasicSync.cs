/*
 * Sends locally recorded pending procedures, lamenesses and procedure histories to the server and
 * writes the server's reply back into the local sync context. The parameterless overload takes the
 * context and credentials from App.Data and forwards them to the full overload. The full overload
 * holds a one-slot semaphore for the whole round trip, so two syncs never overlap. It maps the
 * entities into arrays, wraps them in a SyncPayload and posts it. Only an OK response whose body
 * deserializes to a non-null payload is passed to ApplyResults.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Talroto;
using Talroto.Mapping;
using Talroto.Net;
using AldeTro.Data;
using AldeTro.Data.DataContext;
using AldeTro.Sync.SyncStubs;
using Plugin.CurrentActivity;

namespace AldeTro.Sync
{
	public static partial class BasicSync
	{
		/// <summary>Obtain a <see cref="SemaphoreSlim"/> used to prevent simultaneous syncs in a multi-threaded context.</summary>
		internal static readonly SemaphoreSlim SynchroniseSemaphore = new SemaphoreSlim(1, 1);

		public static Task SynchroniseAsync(CancellationToken ct)
		{
			return SynchroniseAsync(App.Data.BasicSync, App.Data.Config.UserID, App.Data.Config.Password, ct);
		}

		public static async Task SynchroniseAsync(BasicSyncEntityContext basicSync, string userID, string password, CancellationToken ct)
		{
			EnsureRunningOnThreadPool();

			// The semaphore starts with one free slot, so a second caller waits here until the
			// first sync has finished, including its ApplyResults. The token is passed to this
			// wait.
			using (await SynchroniseSemaphore.LockAsync(ct).ConfigureAwait(false))
			{
				// convert pending object collection to array for easy sending
				ProcedurePending[] procedurePendingSyncStubs = MapProceduresPending(basicSync.ProceduresPending);

				Lameness[] lamenessSyncStubs = MapLamenesses(basicSync.Lamenesses);
				ProcedureHistory[] procedureHistorySyncStubs = MapProcedureHistories(basicSync.ProcedureHistories);

				SyncPayload payload = new SyncPayload
				{
					ProceduresPending = procedurePendingSyncStubs,
					Lamenesses = lamenessSyncStubs,
					ProcedureHistories = procedureHistorySyncStubs
				};

				// sync and get response
				HttpResponseMessage response = await Requests.SyncBasic(userID, password, payload).ConfigureAwait(false);
				// Any status other than OK ends the method here, and nothing from the response is
				// applied to the local context.
				if (response.StatusCode != HttpStatusCode.OK)
				{
					return;
				}

				// once the HTTP request has returned, update database
				SyncPayload syncData = response.Content.DeserializeJson<SyncPayload>();
				// A null result from deserializing the body is skipped, so ApplyResults only ever
				// receives a payload.
				if (syncData != null)
				{
					basicSync.ApplyResults(syncData);
				}
			}
		}

		private static void EnsureRunningOnThreadPool()
		{
		}

		private static class Mappers
		{
			/// <summary>
			/// Each mapper is built once, when the nested class is first used, and is set to copy
			/// mode.
			/// </summary>
			public static IMapper<LamenessSyncStub, Lameness> Lameness = Mapper.Create<LamenessSyncStub, Lameness>(config =>
			{
				config.MappingMode = MappingMode.Copy;
			});

			public static IMapper<ProcedureHistorySyncStub, ProcedureHistory> ProcedureHistory = Mapper.Create<ProcedureHistorySyncStub, ProcedureHistory>(config =>
			{
				config.MappingMode = MappingMode.Copy;
			});

			public static IMapper<ProcedurePendingSyncStub, ProcedurePending> ProcedurePending = Mapper.Create<ProcedurePendingSyncStub, ProcedurePending>(config =>
			{
				config.MappingMode = MappingMode.Copy;
			});
		}
	}
}
