// Stand-in for the Plugin.Permissions (with .Abstractions) and Plugin.CurrentActivity Xamarin plug-ins.
// The device's user grants every permission asked for; as on Android, the asking activity then gets its
// OnRequestPermissionsResult call. What is granted lasts as long as the device.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Android.OS;
using Plugin.Permissions.Abstractions;
using AndroidPermission = Android.Content.PM.Permission;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Location, Photos, Storage }

    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public class PermissionsImplementation
    {
        const int RequestCode = 25;

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(DevicePermissions.AllGranted(ManifestNames(permission)) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var names = permissions.SelectMany(ManifestNames).Distinct().ToArray();
            await DevicePermissions.RequestAsync(CurrentActivity.CrossCurrentActivity.Current.Activity, RequestCode, names);
            return permissions.Distinct().ToDictionary(p => p,
                p => DevicePermissions.AllGranted(ManifestNames(p)) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>Records the results the activity received.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, AndroidPermission[] grantResults) =>
            DevicePermissions.Record(permissions, grantResults);

        static string[] ManifestNames(Permission permission) => permission switch
        {
            Permission.Camera => new[] { "android.permission.CAMERA" },
            Permission.Location => new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" },
            Permission.Photos => new[] { "android.permission.READ_EXTERNAL_STORAGE" },
            _ => new[] { "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE" }, // Storage
        };
    }

    /// <summary>The device's granted runtime permissions (Android permission names), shared by the plug-ins.</summary>
    internal static class DevicePermissions
    {
        static readonly ConditionalWeakTable<Device, HashSet<string>> perDevice = new ConditionalWeakTable<Device, HashSet<string>>();
        static readonly HashSet<string> noDevice = new HashSet<string>();

        static HashSet<string> Granted => Device.Current is Device device ? perDevice.GetValue(device, _ => new HashSet<string>()) : noDevice;

        internal static bool AllGranted(IEnumerable<string> names)
        {
            var granted = Granted;
            lock (granted) return names.All(granted.Contains);
        }

        internal static void Record(string[] names, AndroidPermission[] results)
        {
            var granted = Granted;
            lock (granted)
                for (int i = 0; i < names.Length && i < results.Length; i++)
                    if (results[i] == AndroidPermission.Granted) granted.Add(names[i]); else granted.Remove(names[i]);
        }

        /// <summary>Asks for the names not yet granted; the device's user grants them. On a running device the
        /// device pauses the activity, calls its OnRequestPermissionsResult and resumes it; the request is
        /// asynchronous, as on Android, so the caller goes on first and the answer comes from the UI loop.</summary>
        internal static async Task RequestAsync(Activity activity, int requestCode, string[] names)
        {
            if (AllGranted(names)) return;
            var results = names.Select(_ => AndroidPermission.Granted).ToArray();
            if (activity != null && Device.Current != null)
            {
                activity.RequestPermissions(names, requestCode);
                await Task.Yield(); // on the UI thread this runs after the device's answer
            }
            else
            {
                await Task.Yield();
                activity?.OnRequestPermissionsResult(requestCode, names, results);
            }
            Record(names, results);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        Activity activity;

        /// <summary>After Init the plug-in follows the activity lifecycle: this is the device's current activity
        /// (the top of its back stack), else the activity last given.</summary>
        public Activity Activity => Device.Current?.CurrentActivity ?? activity;

        public void Init(Activity activity, Bundle bundle) => this.activity = activity;
    }
}
