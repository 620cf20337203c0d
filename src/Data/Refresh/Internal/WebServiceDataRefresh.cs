/*
 * Rebuilds the local database by downloading the tables from the web API into a temporary file,
 * then replacing the real database with it. RefreshAsync opens a context on dbFilePath plus .tmp
 * and queues one named operation per table the settings call for. The caller's callback runs them;
 * only afterwards are the sync database, its metadata file and the old database deleted and the
 * temporary file copied into place. A fresh context on the real file is returned, its memory
 * caches seeded from the download context, and the temporary context and file are removed on
 * success or failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using AldeTro.Data.DataContext;
using AldeTro.Composites;
using AldeTro.Sync;

namespace AldeTro.Data.Refresh.Internal
{
	// http://msdn.microsoft.com/en-us/library/bb879106.aspx
	public class WebServiceDataRefresh : DataRefresh
	{
		/// <summary>
		/// Sync mode the caller asked for; null means ResolveActualDataSyncMode uses the provider
		/// default.
		/// </summary>
		public InsertUpdateServiceMode? PreferredDataSyncMode { get; }

		public WebServiceDataRefresh(AldeTroData data, InsertUpdateServiceMode? preferredDataSyncMode) : base(data)
		{
			PreferredDataSyncMode = preferredDataSyncMode;
		}

		public override async Task<TalrotoSqlEntityContext> RefreshAsync(string dbFilePath, AldeTroUserSettings config, Func<DataRefreshOperation[], Task> processDataRefreshOperationsAsync)
		{
			// Fixed temporary name next to the target, e.g. data.db becomes data.db.tmp. Any
			// existing file at that path is deleted first, so the context opens a new file.
			var tempDbFilePath = dbFilePath + ".tmp";

			if (File.Exists(tempDbFilePath))
			{
				File.Delete(tempDbFilePath);
			}

			var needsStudTables = config.NeedsStudTables();

			var context = new TalrotoSqlEntityContext(tempDbFilePath);

			try
			{
				// Read once into locals that every queued lambda captures, so all operations use
				// the same credentials, sale ID and imminent flag.
				var user = config.UserID;
				var pass = config.Password;
				var saleID = App.Settings.SaleID;
				var imminent = App.Settings.ImminentSales;


				List<DataRefreshOperation> dataRefreshOperations = new List<DataRefreshOperation>();
				// Queuing only: each lambda fetches from the web API and writes into the temporary
				// context when the callback runs it, so nothing is downloaded before the await
				// below.
				Action<string, Action> AddOperation = (name, action) =>
				{
					dataRefreshOperations.Add(new DataRefreshOperation(name, action));
				};

				// Tables filled with InsertAll go only into the temporary database file. No memory
				// cache for them is handed to the returned context.
				AddOperation("AccountManagerClients", () =>
				{
					context.AccountManagerClients.InsertAll(Data.WebApi.GetAccountManagerClients(user, pass, Data.WebApi.ClientVersion));
				});
				AddOperation("Addresses", () =>
				{
					context.Addresses.InsertAll(Data.WebApi.GetAddresses(user, pass, Data.WebApi.ClientVersion, saleID));
				});

				// Computed once because it gates the report-table downloads, the AdHocReports
				// download and the later cache handoff. It is the same rule the local refresh
				// uses.
				var adHocReportsSupported = config.AdHocReportsSupported() || config.PremierPersonID != null;

				if (adHocReportsSupported)
				{
					AddOperation("AdHocReportFields", () =>
					{
						context.AdHocReportFields.InsertAll(Data.WebApi.GetAdHocReportFields(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("AdHocReportParameters", () =>
					{
						context.AdHocReportParameters.InsertAll(Data.WebApi.GetAdHocReportParameters(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("AdHocReportParameterValues", () =>
					{
						context.AdHocReportParameterValues.InsertAll(Data.WebApi.GetAdHocReportParameterValues(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("AdHocReportPermissions", () =>
					{
						context.AdHocReportPermissions.InsertAll(Data.WebApi.GetAdHocReportPermissions(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("AdHocReportViews", () =>
					{
						context.AdHocReportViews.InsertAll(Data.WebApi.GetAdHocReportViews(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("AdHocValueList", () =>
					{
						context.AdHocValueList.InsertAll(Data.WebApi.GetAdHocValueList(user, pass, Data.WebApi.ClientVersion));
					});
				}

				AddOperation("CommsNumbers", () =>
				{
					context.CommsNumbers.InsertAll(Data.WebApi.GetCommsNumbers(user, pass, Data.WebApi.ClientVersion, saleID));
				});
				AddOperation("FileSettings", () =>
				{
					context.FileSettings.InsertAll(Data.WebApi.GetFileSettings(user, pass, Data.WebApi.ClientVersion));
				});
				AddOperation("Locations", () =>
				{
					context.Locations.InsertAll(Data.WebApi.GetLocations(user, pass, Data.WebApi.ClientVersion, saleID));
				});
				AddOperation("PersonRoles", () =>
				{
					context.PersonRoles.InsertAll(Data.WebApi.GetPersonRoles(user, pass, Data.WebApi.ClientVersion, saleID));
				});
				AddOperation("Shares", () =>
				{
					context.Shares.InsertAll(Data.WebApi.GetShares(user, pass, Data.WebApi.ClientVersion, saleID));
				});
				AddOperation("HorseInterest", () =>
				{
					context.HorseInterest.InsertAll(Data.WebApi.GetHorseInterests(user, pass, Data.WebApi.ClientVersion, saleID));
				});
				AddOperation("ProcedureHistory", () =>
				{
					context.ProcedureHistory.InsertAll(Data.WebApi.GetProcedureHistory(user, pass, Data.WebApi.ClientVersion));
				});
				AddOperation("HorseTypes", () =>
				{
					context.HorseTypes.InsertAll(Data.WebApi.GetHorseTypes(user, pass, Data.WebApi.ClientVersion));
				});
				AddOperation("HorsePaddocks", () =>
				{
					context.HorsePaddocks.InsertAll(Data.WebApi.GetHorsePaddocks(user, pass, Data.WebApi.ClientVersion));
				});
				AddOperation("HorseWeights", () =>
				{
					context.HorseWeights.InsertAll(Data.WebApi.GetHorseWeights(user, pass, Data.WebApi.ClientVersion));
				});
				// needsStudTables gates StallionBookings and PrivateOwners here, and
				// ServiceDetails and StudCategories further down.
				if (needsStudTables)
				{
					AddOperation("StallionBookings", () =>
					{
						context.StallionBookings.InsertAll(Data.WebApi.GetStallionBookings(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("PrivateOwners", () =>
					{
						context.PrivateOwners.InsertAll(Data.WebApi.GetPrivateOwners(user, pass, Data.WebApi.ClientVersion));
					});
				}
				if (config.IsVet)
				{
					AddOperation("FloatTrainers", () =>
					{
						context.FloatTrainers.InsertAll(Data.WebApi.GetFloatTrainers(user, pass, Data.WebApi.ClientVersion));
					});
				}
				if (config.MainScreenShowLameness)
				{
					AddOperation("Lameness", () =>
					{
						context.Lamenesses.InsertAll(Data.WebApi.GetLamenesses(user, pass, Data.WebApi.ClientVersion));
					});
				}
				if (config.SalesSupported())
				{
					AddOperation("HorseSales", () =>
					{
						// Cached tables use SetDatabaseAndMemory so rows land both in the
						// temporary database and in its memory cache, which is later copied into
						// the new context.
						context.HorseSales.Cache.SetDatabaseAndMemory(Data.WebApi.GetHorseSales(user, pass, saleID, Data.WebApi.ClientVersion, imminent), false);
					});
					AddOperation("HorseSaleDefaults", () =>
					{
						context.HorseSaleDefaults.Cache.SetDatabaseAndMemory(Data.WebApi.GetHorseSaleDefaults(user, pass, saleID, imminent, Data.WebApi.ClientVersion), false);
					});
					AddOperation("SaleDefinition", () =>
					{
						context.SaleDefinitions.InsertAll(Data.WebApi.GetSaleDefinitions(user, pass, Data.WebApi.ClientVersion));
					});
				}
				if (adHocReportsSupported)
				{
					AddOperation("AdHocReports", () =>
					{
						context.AdHocReports.Cache.SetDatabaseAndMemory(Data.WebApi.GetAdHocReports(user, pass, Data.WebApi.ClientVersion), false);
					});
				}
				AddOperation("Horses", () =>
				{
					context.Horses.Cache.SetDatabaseAndMemory(Data.WebApi.GetHorses(user, pass, Data.WebApi.ClientVersion, saleID, imminent), false);
				});
				AddOperation("LocationStatuses", () =>
				{
					context.LocationStatuses.Cache.SetDatabaseAndMemory(Data.WebApi.GetLocationStatuses(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("Paddocks", () =>
				{
					context.Paddocks.Cache.SetDatabaseAndMemory(Data.WebApi.GetPaddocks(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("Parms", () =>
				{
					context.Parms.Cache.SetDatabaseAndMemory(Data.WebApi.GetParms(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("People", () =>
				{
					context.People.Cache.SetDatabaseAndMemory(Data.WebApi.GetPeople(user, pass, Data.WebApi.ClientVersion, saleID), false);
				});
				AddOperation("Procedures", () =>
				{
					context.Procedures.Cache.SetDatabaseAndMemory(Data.WebApi.GetProcedures(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("ProcedureLinks", () =>
				{
					context.ProcedureLinks.Cache.SetDatabaseAndMemory(Data.WebApi.GetProcedureLinks(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("ProcedureLinkHistory", () =>
				{
					context.ProcedureLinkHistories.Cache.SetDatabaseAndMemory(Data.WebApi.GetProcedureLinkHistories(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("ProcedureLinkInterval", () =>
				{
					context.ProcedureLinkIntervals.Cache.SetDatabaseAndMemory(Data.WebApi.GetProcedureLinkIntervals(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("ProceduresPending", () =>
				{
					context.ProceduresPending.Cache.SetDatabaseAndMemory(Data.WebApi.GetProceduresPending(user, pass, Data.WebApi.ClientVersion, saleID, imminent), false);
				});
				AddOperation("ProcedureTypes", () =>
				{
					context.ProcedureTypes.Cache.SetDatabaseAndMemory(Data.WebApi.GetProcedureTypes(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("Roles", () =>
				{
					context.Roles.Cache.SetDatabaseAndMemory(Data.WebApi.GetRoles(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("WorkProfiles", () =>
				{
					context.WorkProfiles.Cache.SetDatabaseAndMemory(Data.WebApi.GetWorkProfiles(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("WorkProfileCommentFragments", () =>
				{
					context.WorkProfileCommentFragments.Cache.SetDatabaseAndMemory(Data.WebApi.GetWorkProfileCommentFragments(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("WorkProfileFilters", () =>
				{
					context.WorkProfileFilters.Cache.SetDatabaseAndMemory(Data.WebApi.GetWorkProfileFilters(user, pass, Data.WebApi.ClientVersion), false);
				});
				AddOperation("WorkProfileItemsReminders", () =>
				{
					context.WorkProfileItemsReminders.Cache.SetDatabaseAndMemory(Data.WebApi.GetWorkProfileItemsReminders(user, pass, Data.WebApi.ClientVersion), false);
				});
				if (needsStudTables)
				{
					AddOperation("ServiceDetails", () =>
					{
						context.ServiceDetails.Cache.SetDatabaseAndMemory(Data.WebApi.GetServiceDetails(user, pass, Data.WebApi.ClientVersion), false);
					});
					AddOperation("StudCategories", () =>
					{
						context.StudCategories.Cache.SetDatabaseAndMemory(Data.WebApi.GetStudCategories(user, pass, Data.WebApi.ClientVersion), false);
					});
				}
				// Meetings, nominations, places and races are downloaded only when the settings
				// need local racing data.
				if (config.NeedsLocalRacingData())
				{
					AddOperation("Meeting", () =>
					{
						context.Meetings.InsertAll(Data.WebApi.GetMeetings(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("Nominations", () =>
					{
						context.Nominations.InsertAll(Data.WebApi.GetNominations(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("Places", () =>
					{
						context.Places.InsertAll(Data.WebApi.GetPlaces(user, pass, Data.WebApi.ClientVersion));
					});
					AddOperation("Races", () =>
					{
						context.Races.InsertAll(Data.WebApi.GetRaces(user, pass, Data.WebApi.ClientVersion));
					});
				}
				// Only for the FenteNo provider; the same check later decides whether
				// HorsesRaceClub is copied into the new context.
				if (config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
				{
					AddOperation("HorsesRaceClub", () =>
					{
						context.HorsesRaceClub.Cache.SetDatabaseAndMemory(Data.WebApi.GetHorsesRaceClub(user, pass, Data.WebApi.ClientVersion), false);
					});
				}
				if (config.NoteRegistrySupported)
				{
					AddOperation("NoteRegistryUsers", () =>
					{
						context.NoteRegistryUsers.InsertAll(Data.WebApi.GetNoteRegistryUsers(user, pass, Data.WebApi.ClientVersion));
					});
				}

				// If the callback throws, the method leaves before the overwrite region, so the
				// existing database and sync files stay in place. The finally block still disposes
				// the temporary context and deletes its file.
				await processDataRefreshOperationsAsync(dataRefreshOperations.ToArray()).ConfigureAwait(false);

				#region Overwrite database

				// The provider's sync database and its mode metadata are deleted along with the
				// main file, so no sync state built on the replaced data stays on disk.
				if (File.Exists(Data.Paths.SyncDatabaseSyncModeMetadata(config.ServiceProviderID)))
				{
					File.Delete(Data.Paths.SyncDatabaseSyncModeMetadata(config.ServiceProviderID));
				}
				if (File.Exists(Data.Paths.SyncDatabase(config.ServiceProviderID)))
				{
					File.Delete(Data.Paths.SyncDatabase(config.ServiceProviderID));
				}

				if (File.Exists(dbFilePath))
				{
					File.Delete(dbFilePath);
				}

				// A copy, not a move: the download context is disposed only in the finally block,
				// and that block then deletes the temporary file. File.Copy without overwrite
				// needs the target gone, which the delete above ensures.
				File.Copy(tempDbFilePath, dbFilePath);

				#endregion


				// A fresh context on the real path. Its caches are seeded from the download
				// context's memory with SetMemory rather than reloaded from disk.
				var newContext = new TalrotoSqlEntityContext(dbFilePath);
				if (adHocReportsSupported)
				{
					newContext.AdHocReports.Cache.SetMemory(context.AdHocReports, false);
				}
				newContext.Horses.Cache.SetMemory(context.Horses, false);
				if (config.ServiceProviderID == (int)ServiceProviderType.FenteNo)
				{
					newContext.HorsesRaceClub.Cache.SetMemory(context.HorsesRaceClub, false);
				}
				newContext.LocationStatuses.Cache.SetMemory(context.LocationStatuses, false);
				newContext.Paddocks.Cache.SetMemory(context.Paddocks, false);
				newContext.Parms.Cache.SetMemory(context.Parms, false);
				newContext.People.Cache.SetMemory(context.People, false);
				newContext.Procedures.Cache.SetMemory(context.Procedures, false);
				newContext.ProcedureLinks.Cache.SetMemory(context.ProcedureLinks, false);
				newContext.ProcedureLinkIntervals.Cache.SetMemory(context.ProcedureLinkIntervals, false);
				newContext.ProcedureLinkHistories.Cache.SetMemory(context.ProcedureLinkHistories, false);
				newContext.ProceduresPending.Cache.SetMemory(context.ProceduresPending, false);
				newContext.ProcedureTypes.Cache.SetMemory(context.ProcedureTypes, false);
				newContext.Roles.Cache.SetMemory(context.Roles, false);
				newContext.WorkProfiles.Cache.SetMemory(context.WorkProfiles, false);
				newContext.WorkProfileCommentFragments.Cache.SetMemory(context.WorkProfileCommentFragments, false);
				newContext.WorkProfileFilters.Cache.SetMemory(context.WorkProfileFilters, false);
				newContext.WorkProfileItemsReminders.Cache.SetMemory(context.WorkProfileItemsReminders, false);
				if (config.SalesSupported())
				{
					newContext.HorseSales.Cache.SetMemory(context.HorseSales, false);
					newContext.HorseSaleDefaults.Cache.SetMemory(context.HorseSaleDefaults, false);
				}
				// Stud caches are copied based on a null check on the download context rather than
				// on needsStudTables.
				if (context.StudCategories != null)
				{
					newContext.StudCategories.Cache.SetMemory(context.StudCategories, false);
				}
				if (context.ServiceDetails != null)
				{
					newContext.ServiceDetails.Cache.SetMemory(context.ServiceDetails, false);
				}

				return newContext;
			}
			finally
			{
				// Runs on success and failure alike. The temporary context is disposed before its
				// file is deleted; on success the data already lives in dbFilePath and newContext.
				context.Dispose();

				File.Delete(tempDbFilePath);
			}
		}

		/// <summary>
		/// Stamps the current local time as the last data reload and saves the given settings
		/// through the settings store.
		/// </summary>
		public override void Commit(AldeTroUserSettings config)
		{
			base.Commit(config);

			App.Settings.LastDataReload = DateTime.Now;
			Data.UserSettingsStore.SaveSettings(config);
		}

		/// <summary>
		/// An explicit preferred mode wins over the provider default, and null falls back to it.
		/// Unlike the local refresh, no recorded mode is consulted.
		/// </summary>
		public override InsertUpdateServiceMode ResolveActualDataSyncMode(AldeTroUserSettings config)
		{
			// http://stackoverflow.com/questions/10284814/how-can-i-do-a-null-check-in-c-sharp-using-a-ternary-operator
			return PreferredDataSyncMode ?? Data.ResolveDefaultInsertUpdateServiceMode(config.ServiceProviderID);
		}
	}
}
