namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) { }
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => false;
    }
}
namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) => default;
        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Context context, int id) => null;
        public static Android.Graphics.Color GetColor(Android.Content.Context context, int id) => default;
    }
    public class FileProvider : Android.Content.ContentProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) => null;
    }
}
namespace Android.Content { public abstract class ContentProvider : Java.Lang.Object { } }
