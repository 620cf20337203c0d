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
namespace AldeTro
{
	public enum AuState { NSW, VIC }
	public static class WebApiServices { public static T Call<T>(Func<T> f) => throw new NotImplementedException(); }
}

namespace AldeTro.Bluetooth { public class MicrochipScanner : IDisposable { public event Action ScannerConnected, ScannerDisconnected, ScannerConnectionError, ScannerConnectionCanceled; public bool BluetoothAvailable {get;} public bool IsScannerConnected {get;} public Task ConnectAsync()=>null; public void DisconnectFromMicrochipScanner(){} public void Dispose(){} } }
namespace AldeTro.Services.RacingData { public class RacingDataService : IDisposable { public System.Data.DataSet GetMobileFieldsDS(int raceID, int serviceProviderID)=>null; public void Dispose(){} } }
namespace AldeTro.Services.Treatments { public class TreatmentService : IDisposable { public System.Data.DataTable TreatmentsForGridExternalRange(int serviceProviderID, DateTime from, DateTime to, int treatmentType)=>null; public void Dispose(){} } }
namespace AldeTro.Services.CloudStorage { public class UploadPhotoRequest { } public class UploadPhotoResponse { } }
namespace AldeTro.UI.Forms { public class SegmentedControlOption : Xamarin.Forms.View { } public static class TableViewUtil { public static Xamarin.Forms.TableRoot CreateLoadingRoot()=>null; public static Xamarin.Forms.TableRoot CreateExceptionRoot(Exception ex)=>null; } }
namespace AldeTro.UI.Forms.Trackwork
{
    using Xamarin.Forms;
    public static class TrackworkUI { public static Color GreenColour, GrayColour; public static void DrawButtons(ButtonView v, string horseName, IEnumerable<AldeTro.Models.Procedures.ProcedureItemDetail> work, HashSet<int> procedureTypeIDs, INavigation nav, Action refresh){} }
    public class ButtonView : Xamarin.Forms.StackLayout { public TrackworkButton AddButton(string text, Color colour)=>null; }
    public class TrackworkButton : Xamarin.Forms.Button { }
    public class ButtonViewElement : ViewCell { public ButtonView ButtonView {get;} }
    public class ButtonViewStringElement : ViewCell { public ButtonViewStringElement(string text, string detail){} public ButtonView ButtonView {get;} }
    public class AutoWrapViewStringElement : ViewCell { public AutoWrapViewStringElement(string text, string detail){} public Layout<View> AutoWrapView {get;} }
}
namespace AldeTro.Bundling.Handlers { public static class NoteBundleMessageHandler { public static Note CreateVideoDepositedNote(Horse horse, object owner, object quality)=>null; } }
