namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string PowerService = "power";
        public const string InputMethodService = "input_method";
        public const string SearchService = "search";
        public const string LocationService = "location";
        public const string TelephonyService = "phone";
        public const string ConnectivityService = "connectivity";
        public const string AudioService = "audio";
        public const string LayoutInflaterService = "layout_inflater";
        public abstract Android.Content.Res.Resources Resources { get; }
        public virtual string PackageName => null;
        public virtual PM.PackageManager PackageManager => null;
        public virtual Context ApplicationContext => null;
        public virtual Java.IO.File FilesDir => null;
        public virtual Java.IO.File CacheDir => null;
        public virtual Java.IO.File GetExternalFilesDir(string type) => null;
        public virtual Java.Lang.Object GetSystemService(string name) => null;
        public virtual void StartActivity(Intent intent) { }
        public void StartActivity(System.Type type) { }
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => null;
        public string GetString(int resId) => null;
        public virtual ContentResolver ContentResolver => null;
        public virtual ComponentName StartService(Intent service) => null;
        public virtual bool StopService(Intent service) => false;
        public virtual void SendBroadcast(Intent intent) { }
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => null;
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) { }
    }
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(System.IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public override Android.Content.Res.Resources Resources => null;
    }
    public sealed class ComponentName : Java.Lang.Object { }
    public abstract class ContentResolver : Java.Lang.Object
    {
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => null;
        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri) => null;
        public string GetType(Android.Net.Uri url) => null;
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
    }
    public abstract class BroadcastReceiver : Java.Lang.Object { public abstract void OnReceive(Context context, Intent intent); }
    public class IntentFilter : Java.Lang.Object { public IntentFilter() { } public IntentFilter(string action) { } }
    [System.Flags]
    public enum ActivityFlags { ClearTop = 67108864, NewTask = 268435456, SingleTop = 536870912, NoHistory = 1073741824, ClearTask = 32768, GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ReorderToFront = 131072, NoAnimation = 65536, ExcludeFromRecents = 8388608, BroughtToFront = 4194304, NewDocument = 524288, MultipleTask = 134217728 }
    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768, MultiProcess = 4 }
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSearch = "android.intent.action.SEARCH";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionPick = "android.intent.action.PICK";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public Intent() { }
        public Intent(string action) { }
        public Intent(string action, Android.Net.Uri uri) { }
        public Intent(Context packageContext, System.Type type) { }
        public Intent(Intent o) { }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Android.OS.Bundle Extras => null;
        public ActivityFlags Flags { get; set; }
        public string Type { get; set; }
        public Intent SetAction(string action) => this;
        public Intent SetData(Android.Net.Uri data) => this;
        public Intent SetType(string type) => this;
        public Intent SetDataAndType(Android.Net.Uri data, string type) => this;
        public Intent SetFlags(ActivityFlags flags) => this;
        public Intent AddFlags(ActivityFlags flags) => this;
        public Intent AddCategory(string category) => this;
        public Intent SetClass(Context packageContext, System.Type type) => this;
        public Intent PutExtra(string name, string value) => this;
        public Intent PutExtra(string name, int value) => this;
        public Intent PutExtra(string name, long value) => this;
        public Intent PutExtra(string name, bool value) => this;
        public Intent PutExtra(string name, double value) => this;
        public Intent PutExtra(string name, float value) => this;
        public Intent PutExtra(string name, int[] value) => this;
        public Intent PutExtra(string name, string[] value) => this;
        public Intent PutExtra(string name, Android.OS.Bundle value) => this;
        public Intent PutExtra(string name, Android.OS.IParcelable value) => this;
        public Intent PutExtra(string name, Java.IO.ISerializable value) => this;
        public string GetStringExtra(string name) => null;
        public int GetIntExtra(string name, int defaultValue) => 0;
        public long GetLongExtra(string name, long defaultValue) => 0;
        public bool GetBooleanExtra(string name, bool defaultValue) => false;
        public double GetDoubleExtra(string name, double defaultValue) => 0;
        public int[] GetIntArrayExtra(string name) => null;
        public string[] GetStringArrayExtra(string name) => null;
        public Java.IO.ISerializable GetSerializableExtra(string name) => null;
        public bool HasExtra(string name) => false;
        public static Intent CreateChooser(Intent target, string title) => null;
    }
    public interface IDialogInterface { void Cancel(); void Dismiss(); }
    public interface IDialogInterfaceOnCancelListener { void OnCancel(IDialogInterface dialog); }
    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }
    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }
    public class DialogClickEventArgs : System.EventArgs { public DialogClickEventArgs(int which) { } public int Which => 0; }
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        System.Collections.Generic.IDictionary<string, object> All { get; }
    }
    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }
}
namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6, SensorPortrait = 7, FullSensor = 10, Locked = 14 }
    [System.Flags]
    public enum ConfigChanges { Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, Density = 4096, LayoutDirection = 8192, FontScale = 1073741824 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Denied = -1, Granted = 0 }
    [System.Flags] public enum PackageInfoFlags { Activities = 1, MetaData = 128, Permissions = 4096 }
    public class PackageInfo : Java.Lang.Object { public string VersionName { get; set; } public int VersionCode { get; set; } public long LongVersionCode { get; set; } public string PackageName { get; set; } }
    public abstract class PackageManager : Java.Lang.Object
    {
        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
        public abstract PackageInfo GetPackageInfo(string packageName, int flags);
    }
}
namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public string GetString(int id) => null;
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => null;
        public Android.Graphics.Color GetColor(int id) => default;
        public Configuration Configuration => null;
        public Android.Util.DisplayMetrics DisplayMetrics => null;
        public AssetManager Assets => null;
    }
    public sealed class Configuration : Java.Lang.Object { public Orientation Orientation { get; set; } }
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2, Square = 3 }
    public sealed class AssetManager : Java.Lang.Object { public System.IO.Stream Open(string fileName) => null; public string[] List(string path) => null; }
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors) { }
    }
}
namespace Android.Database { public interface ICursor : System.IDisposable { bool MoveToFirst(); int GetColumnIndex(string columnName); int GetColumnIndexOrThrow(string columnName); string GetString(int columnIndex); void Close(); int Count { get; } } }
namespace Android.Util { public class DisplayMetrics : Java.Lang.Object { public float Density { get; set; } public int WidthPixels { get; set; } public int HeightPixels { get; set; } } public sealed class Log { public static int Debug(string tag, string msg) => 0; public static int Info(string tag, string msg) => 0; public static int Warn(string tag, string msg) => 0; public static int Error(string tag, string msg) => 0; } }
namespace Android.OS { public interface IParcelable { } }
namespace Java.IO { public interface ISerializable { } }
namespace Android.Content { public enum DialogButtonType { Negative = -2, Neutral = -3, Positive = -1 } }
