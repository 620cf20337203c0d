// SCAFFOLD: temporary stand-ins so that the whole tree compiles while the gaps are filled.
// Every member here is replaced by its real implementation and this file is deleted.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AldeTro.Data.DataContext;
using AldeTro.Sync.SyncStubs;

namespace AldeTro.Sync
{
	public static partial class BasicSync
	{
		static ProcedurePending[] MapProceduresPending(IEnumerable<ProcedurePendingSyncStub> s) => throw new NotImplementedException();
		static Lameness[] MapLamenesses(IEnumerable<LamenessSyncStub> s) => throw new NotImplementedException();
		static ProcedureHistory[] MapProcedureHistories(IEnumerable<ProcedureHistorySyncStub> s) => throw new NotImplementedException();
		static class Requests { public static Task<HttpResponseMessage> SyncBasic(string u, string p, SyncPayload payload) => throw new NotImplementedException(); }
	}
}
namespace AldeTro
{
	public static class ScaffoldExtensions
	{
		public static void ApplyResults(this BasicSyncEntityContext c, AldeTro.Sync.SyncPayload p) => throw new NotImplementedException();
		public static IEnumerable<AldeTro.Models.Meetings.RaceRunner> GetRunners(this AldeTro.Models.Meetings.MeetingModel m, int meetingID) => throw new NotImplementedException();
		public static ScaffoldOwnerFields GetOwnerFields(this TalrotoSqlEntityContext c, int horseID, int parentBusinessID) => throw new NotImplementedException();
		public static Task CompressAsync(this AldeTro.UI.VideoCompressor v, string path, object q) => throw new NotImplementedException();
	}
	public class ScaffoldOwnerFields { public Person[] Owners; }
}
namespace AldeTro.UI.HorseList.ViewBys
{
	public partial class HorsesOnFarmViewBy
	{
		HorseListItemTemplate GetListItem(Horse horse, int season, int[] ourPropertyIDs, bool x) => throw new NotImplementedException();
	}
}
namespace AldeTro.UI.Forms.Pages
{
	public partial class LamenessPage
	{
		void PreSaveScoring() => throw new NotImplementedException();
	}
}
namespace Talroto.Interpreters
{
	internal sealed partial class GenericInterpretDelegateResolver
	{
		Func<object, object> GetInterpretDelegateSlow(Type t) => throw new NotImplementedException();
	}
}
namespace AldeTro
{
	public enum AuState { NSW, VIC }
	public static class WebApiServices { public static T Call<T>(Func<T> f) => throw new NotImplementedException(); }
}
namespace Talroto.Text
{
	public static class ScaffoldFormat { public static string Format(this string f, params object[] a) => throw new NotImplementedException(); }
}
namespace Talroto.Linq
{
	public static class ScaffoldLinq { public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> s, Func<T, TKey> key) => throw new NotImplementedException(); }
}
