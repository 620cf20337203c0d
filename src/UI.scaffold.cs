// SCAFFOLD: temporary stand-ins so that the whole tree compiles while the gaps are filled.
// Every member here is replaced by its real implementation and this file is deleted.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AldeTro.Data.DataContext;
using AldeTro.Sync.SyncStubs;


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
