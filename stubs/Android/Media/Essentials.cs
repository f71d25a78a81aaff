// Stand-in for the Xamarin.Essentials plug-in (Platform, Geolocation, Geocoding). The device's last known fix is
// the location it was given (console `location LAT LON`); reverse geocoding answers with the nearest place of the
// small table in Places.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Host;
using Android.OS;
using Plugin.Permissions;
using AndroidPermission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static Activity activity;

        /// <summary>The device's current activity, else the one given to Init.</summary>
        internal static Activity CurrentActivity => Device.Current?.CurrentActivity ?? activity;

        public static void Init(Activity activity, Bundle bundle) => Platform.activity = activity;

        /// <summary>Records the results the activity received.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, AndroidPermission[] grantResults) =>
            DevicePermissions.Record(permissions, grantResults);
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string CountryName { get; set; }
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }
        public string Locality { get; set; }
        public string SubLocality { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
    }

    public static class Geolocation
    {
        const int RequestCode = 26;
        static readonly string[] LocationPermissions = { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };

        /// <summary>Asks for the location permission first if needed; null when the device has no fix.</summary>
        public static async Task<Location> GetLastKnownLocationAsync()
        {
            await DevicePermissions.RequestAsync(Platform.CurrentActivity, RequestCode, LocationPermissions);
            if (!DevicePermissions.AllGranted(LocationPermissions))
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
            var fix = Device.Current?.Location;
            return fix == null ? null : new Location(fix.Value.Latitude, fix.Value.Longitude);
        }
    }

    public static class Geocoding
    {
        /// <summary>The nearest known place (great-circle distance) to the coordinates.</summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            if (latitude < -90 || latitude > 90) throw new ArgumentOutOfRangeException(nameof(latitude));
            if (longitude < -180 || longitude > 180) throw new ArgumentOutOfRangeException(nameof(longitude));
            var nearest = Places.All.OrderBy(p => Distance(latitude, longitude, p.Location.Latitude, p.Location.Longitude)).First();
            return Task.FromResult<IEnumerable<Placemark>>(new[] { nearest });
        }

        static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double Rad(double d) => d * Math.PI / 180;
            double a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) +
                       Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
            return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }

    /// <summary>Caught by the app; the stand-in's geolocation and geocoding always work.</summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    /// <summary>Caught by the app; the stand-in's location is always enabled.</summary>
    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
