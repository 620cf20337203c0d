namespace Microsoft.AppCenter
{
    public class CustomProperties { public CustomProperties Set(string key, string value) => this; }
    public static class AppCenter
    {
        public static void Start(string appSecret, params System.Type[] services) { }
        public static void SetCustomProperties(CustomProperties customProperties) { }
    }
}
namespace Microsoft.AppCenter.Analytics { public class Analytics { public static void TrackEvent(string name, System.Collections.Generic.IDictionary<string, string> properties = null) { } } }
namespace Microsoft.AppCenter.Crashes { public class Crashes { public static void TrackError(System.Exception exception, System.Collections.Generic.IDictionary<string, string> properties = null, params object[] attachments) { } } }
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity { Android.App.Activity Activity { get; set; } }
    public static class CrossCurrentActivity { public static ICurrentActivity Current => null; }
}
namespace Plugin.Media.Abstractions
{
    public class MediaFile : System.IDisposable { public string Path => null; public string AlbumPath => null; public System.IO.Stream GetStream() => null; public void Dispose() { } }
    public class StoreMediaOptions { public string Directory { get; set; } public string Name { get; set; } }
    public class StoreCameraMediaOptions : StoreMediaOptions { }
    public class StoreVideoOptions : StoreCameraMediaOptions { }
    public class PickMediaOptions { }
    public interface IMedia
    {
        System.Threading.Tasks.Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }
        System.Threading.Tasks.Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, System.Threading.CancellationToken token = default);
        System.Threading.Tasks.Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, System.Threading.CancellationToken token = default);
        System.Threading.Tasks.Task<MediaFile> PickVideoAsync(System.Threading.CancellationToken token = default);
        System.Threading.Tasks.Task<MediaFile> TakeVideoAsync(StoreVideoOptions options, System.Threading.CancellationToken token = default);
    }
}
namespace Plugin.Media { public static class CrossMedia { public static Plugin.Media.Abstractions.IMedia Current => null; public static bool IsSupported => false; } }
namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Calendar, Camera, Contacts, Location, Microphone, Phone, Photos, Reminders, Sensors, Sms, Storage, Speech, LocationAlways, LocationWhenInUse, MediaLibrary }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
    public interface IPermissions
    {
        System.Threading.Tasks.Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        System.Threading.Tasks.Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}
namespace Plugin.Permissions { public static class CrossPermissions { public static Plugin.Permissions.Abstractions.IPermissions Current => null; public static bool IsSupported => false; } }
namespace System.ServiceModel.Web
{
    public enum WebMessageFormat { Xml = 0, Json = 1 }
    public enum WebMessageBodyStyle { Bare = 0, Wrapped = 1, WrappedRequest = 2, WrappedResponse = 3 }
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class WebInvokeAttribute : System.Attribute
    {
        public WebMessageBodyStyle BodyStyle { get; set; }
        public string Method { get; set; }
        public WebMessageFormat RequestFormat { get; set; }
        public WebMessageFormat ResponseFormat { get; set; }
        public string UriTemplate { get; set; }
    }
}
namespace Infragistics.XamarinForms.Controls.Grids
{
    public class XamDataGrid : Xamarin.Forms.View
    {
        public bool IsFilterUIEnabled { get; set; }
        public GridSelectionMode SelectionMode { get; set; }
        public object ItemsSource { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public ColumnCollection Columns => null;
        public GridSelectedItemsCollection SelectedItems => null;
        public event System.EventHandler<GridSelectedItemsChangedEventArgs> SelectedItemsChanged;
    }
    public enum GridSelectionMode { None, SingleRow, MultipleRow, SingleCell, MultipleCell, Single = 1 }
    public class GridSelectedItemsChangedEventArgs : System.EventArgs { }
    public class GridSelectedItemsCollection : System.Collections.ObjectModel.ObservableCollection<object> { }
    public class ColumnCollection : System.Collections.ObjectModel.ObservableCollection<DataGridColumn> { }
    public abstract class DataGridColumn : Xamarin.Forms.BindableObject
    {
        public string HeaderText { get; set; }
        public string PropertyPath { get; set; }
        public ColumnWidth Width { get; set; }
        public bool IsHidden { get; set; }
    }
    public class TextColumn : DataGridColumn { public string FormatString { get; set; } }
    public class DateTimeColumn : DataGridColumn { public string FormatString { get; set; } }
    public class NumericColumn : DataGridColumn { public string FormatString { get; set; } }
    public class ImageColumn : DataGridColumn { }
    public class ColumnWidth { public double MinimumWidth { get; set; } public double Value { get; set; } public bool IsStarSized { get; set; } }
}
namespace Infragistics.Controls.Grids { }
