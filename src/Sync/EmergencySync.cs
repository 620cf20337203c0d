/*
 * Pushes a deferred sync database to the server in one blocking run. This happens only when
 * upgradingFromV_1_0_3 is set or the resolved insert-update mode for the service provider is
 * Deferred. If the database file exists, its contents are first reported as diagnostics.
 * BasicSync.SynchroniseAsync is then run to completion on it with no cancellation. On any failure,
 * the raw file bytes are reported inside an EmergencySyncException and the exception is rethrown.
 */
using System;
using System.IO;
using System.Threading;
using AldeTro.Data;
using AldeTro.Data.DataContext;
using Newtonsoft.Json;
using Xamarin;

namespace AldeTro.Sync
{
	public static class EmergencySync
	{
		public static void PerformEmergencySync(AldeTroData data, int serviceProviderID, string userID, string password, bool upgradingFromV_1_0_3)
		{
			// We only need to perform this if we are performing an upgrade from 1.0.3 or if we've been using "delayed changes" insert-update.
			InsertUpdateServiceMode? insertUpdateServiceMode = data.ResolveActualInsertUpdateServiceMode(serviceProviderID);
			// A null mode from ResolveActualInsertUpdateServiceMode counts as not Deferred.
			if (upgradingFromV_1_0_3 ||
			    (insertUpdateServiceMode.HasValue && insertUpdateServiceMode.Value == InsertUpdateServiceMode.Deferred))
			{
				// Build the path to the deferred sync database
				string syncDbPath = data.Paths.SyncDatabase(serviceProviderID);
				if (File.Exists(syncDbPath))
				{
					// Obtain the basic sync context
					try
					{
						using (BasicSyncEntityContext context = new BasicSyncEntityContext(syncDbPath))
						{
							try
							{
								// Errors while reporting diagnostics are swallowed, so they cannot
								// stop the sync itself.
								ReportSyncDatabaseContents(context);
							}
							catch
							{
							}

							// Blocks until the sync completes; the context is disposed only after
							// that.
							BasicSync.SynchroniseAsync(context, userID, password, CancellationToken.None).GetAwaiter().GetResult();
						}
					}
					catch (Exception exception)
					{
						// Reading and reporting the file is best effort. Whatever happens there,
						// the original exception is rethrown with throw, which keeps its stack
						// trace.
						try
						{
							byte[] syncDbContents = File.ReadAllBytes(syncDbPath);
							Insights.Report(new EmergencySyncException("Emergency sync failed.", exception, syncDbContents));
						}
						catch
						{
						}

						throw;
					}
				}
			}
		}

		private static void ReportSyncDatabaseContents(BasicSyncEntityContext context)
		{
			string serializedDatabaseOutput = JsonConvert.SerializeObject(context);
			Insights.Report(new SyncDiagException("Reporting pre-emergency sync database contents."), "SyncPayload", serializedDatabaseOutput);
		}

		[Serializable]
		public sealed class SyncDiagException : Exception
		{
			public SyncDiagException(string message)
				: base(message)
			{
			}
		}

		[Serializable]
		public sealed class EmergencySyncException : Exception
		{
			public byte[] SQLiteDbContents { get; }

			public EmergencySyncException(string message, Exception innerException, byte[] sqliteDbBytes)
				: base(message, innerException)
			{
				SQLiteDbContents = sqliteDbBytes;
			}
		}
	}
}
