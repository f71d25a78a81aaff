// Stand-in for Android's Android.OS (Bundle, Build, Environment, IParcelable), Android.Net.Uri and
// Android.Provider.MediaStore, with one type each in Android.Text, Android.Util, Android.Database,
// Android.Locations and Android.Hardware, namespaces the app names in using directives but calls nothing of.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Android.Host;

namespace Android.OS
{
    public interface IParcelable { }

    /// <summary>Saved instance state; the device starts every activity afresh, so it hands null.</summary>
    public class Bundle : Java.Lang.Object { }

    /// <summary>This machine, as the device reports it.</summary>
    public static class Build
    {
        public static string Manufacturer => RuntimeInformation.OSDescription;
        public static string Model => System.Environment.MachineName;
        public static string Serial
        {
            get
            {
                try { return File.ReadAllText("/etc/machine-id").Trim(); }
                catch (Exception) { return "unknown"; }
            }
        }
    }

    /// <summary>External storage is the folder "external" under the device's data folder, always mounted.</summary>
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDcim = "DCIM";

        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Device.DataRoot, "external", type));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri other && other.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
                public static Android.Net.Uri InternalContentUri { get; } = Android.Net.Uri.Parse("content://media/internal/images/media");
            }
        }
    }
}

namespace Android.Text
{
    public enum InputTypes { ClassText = 1 }
}

namespace Android.Util
{
    public static class Log { }
}

namespace Android.Database
{
    public interface ICursor { }
}

namespace Android.Locations
{
    public static class LocationManager { }
}

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }
}
