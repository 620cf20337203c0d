// Stand-in for the Plugin.Permissions package (CrossPermissions): answered by the Android stand-in's permission check.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Plugin.CurrentActivity;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// A group of Android permissions.
    /// </summary>
    public enum Permission
    {
        Storage
    }

    /// <summary>
    /// Whether a permission is held.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    /// <summary>
    /// Checks and requests permissions.
    /// </summary>
    public interface IPermissions
    {
        /// <summary>
        /// Whether the user should be told why the permission is needed before it is asked for.
        /// </summary>
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        /// <summary>
        /// Whether the app holds the permission.
        /// </summary>
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        /// <summary>
        /// Asks for the permissions and gives the status of each.
        /// </summary>
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    /// <summary>
    /// Gives the one permission service.
    /// </summary>
    public static class CrossPermissions
    {
        /// <summary>
        /// The permission service.
        /// </summary>
        public static IPermissions Current { get; } = new AndroidPermissions();

        /// <summary>
        /// Answers each permission group by the Android permissions it stands for.
        /// </summary>
        private sealed class AndroidPermissions : IPermissions
        {
            private static readonly Dictionary<Permission, string[]> ManifestNames = new Dictionary<Permission, string[]>
            {
                { Permission.Storage, new[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage } },
            };

            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
            {
                var activity = CrossCurrentActivity.Current.Activity;
                return Task.FromResult(activity != null && ManifestNames[permission].Any(name => ActivityCompat.ShouldShowRequestPermissionRationale(activity, name)));
            }

            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(Check(permission));
            }

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                return Task.FromResult(permissions.Distinct().ToDictionary(permission => permission, Check));
            }

            private static PermissionStatus Check(Permission permission)
            {
                var context = (Android.Content.Context)CrossCurrentActivity.Current.Activity ?? Android.App.Application.Context;
                return ManifestNames[permission].All(name => ContextCompat.CheckSelfPermission(context, name) == Android.Content.PM.Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }
    }
}
