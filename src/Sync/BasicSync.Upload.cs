using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using AldeTro.Api.Client;
using AldeTro.Sync.SyncStubs;
using Newtonsoft.Json;

namespace AldeTro.Sync
{
	public static partial class BasicSync
	{
		/// <summary>
		/// Turns the queued stubs into the entities the server takes; each stub gives one entity.
		/// </summary>
		private static ProcedurePending[] MapProceduresPending(IEnumerable<ProcedurePendingSyncStub> stubs)
		{
			return stubs.Select(s => Mappers.ProcedurePending.Map(s, new ProcedurePending())).ToArray();
		}

		private static Lameness[] MapLamenesses(IEnumerable<LamenessSyncStub> stubs)
		{
			return stubs.Select(s => Mappers.Lameness.Map(s, new Lameness())).ToArray();
		}

		private static ProcedureHistory[] MapProcedureHistories(IEnumerable<ProcedureHistorySyncStub> stubs)
		{
			return stubs.Select(s => Mappers.ProcedureHistory.Map(s, new ProcedureHistory())).ToArray();
		}

		private static class Requests
		{
			private static readonly HttpClient Http = new HttpClient();

			/// <summary>
			/// Posts the payload to the web API's SyncEntities method, with the same address and
			/// wrapped body the JSON API client sends, and returns the response unread.
			/// </summary>
			public static Task<HttpResponseMessage> SyncBasic(string userID, string password, SyncPayload payload)
			{
				var webApi = App.Data.WebApi;
				var url = webApi.ResolveFullWebApiUrlForCurrentMethod(nameof(webApi.SyncEntities));

				var body = JsonConvert.SerializeObject(new
				{
					UserName = userID,
					Password = password,
					payload,
					ClientVersion = webApi.ClientVersion
				}, AldeTroJsonApiClient.CreateSerializerSettings());

				return Http.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
			}
		}
	}
}
