// Stand-in for Android's Android.Content namespace (Context, Intent, ContentResolver, ContentValues) with
// Android.Content.PM, Android.Content.Res and Android.Support.V4.Content.ContextCompat.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";

        /// <summary>The device this context lives on; a context the device did not make belongs to the running one.</summary>
        internal Device Host { get; set; }
        internal Device HostDevice => Host ?? Device.Require();

        public ContentResolver ContentResolver => HostDevice.ContentResolver;
        public PackageManager PackageManager => HostDevice.PackageManager;
        public AssetManager Assets => HostDevice.Assets;
        public ApplicationInfo ApplicationInfo => HostDevice.ApplicationInfo;

        public Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? LayoutInflater.From(this) : null;

        public virtual void StartActivity(Intent intent) => HostDevice.StartActivity(null, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    [Flags]
    public enum ActivityFlags { ReorderToFront = 0x00020000, ClearTop = 0x04000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, IParcelable> extras = new Dictionary<string, IParcelable>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        internal Type Component { get; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent PutExtra(string name, IParcelable value) { extras[name] = value; return this; }
        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;

        public override string ToString() => $"Intent {{ act={Action} cmp={Component?.FullName} dat={Data} flg={Flags} }}";
    }

    public class ContentValues : Java.Lang.Object { }

    /// <summary>
    /// Content and file Uris to files of the device: content://media/&lt;volume&gt;/images/media/&lt;n&gt; is
    /// media/&lt;volume&gt;/&lt;n&gt;.jpg under the device's data folder, any other content://authority/path is content/authority/path.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        readonly string root;
        readonly object gate = new object();

        internal ContentResolver(string root) { this.root = root; }

        internal string FilePath(Android.Net.Uri uri)
        {
            var u = new System.Uri(uri.ToString());
            if (u.Scheme == "file") return u.LocalPath;
            if (u.Scheme != "content") throw new FileNotFoundException("No content provider: " + uri);
            var segments = u.AbsolutePath.Trim('/').Split('/');
            if (u.Host == "media" && segments.Length == 4 && segments[1] == "images" && segments[2] == "media")
                return Path.Combine(root, "media", segments[0], segments[3] + ".jpg");
            return Path.Combine(root, "content", u.Host, Path.Combine(segments));
        }

        /// <summary>Adds a new, empty image to a MediaStore collection and returns its Uri.</summary>
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var u = new System.Uri(url.ToString());
            var segments = u.AbsolutePath.Trim('/').Split('/');
            if (u.Scheme != "content" || u.Host != "media" || segments.Length != 3)
                throw new ArgumentException("Unknown URL " + url);
            var folder = Path.Combine(root, "media", segments[0]);
            lock (gate)
            {
                Directory.CreateDirectory(folder);
                int n = 1;
                while (File.Exists(Path.Combine(folder, n + ".jpg"))) n++;
                File.WriteAllBytes(Path.Combine(folder, n + ".jpg"), Array.Empty<byte>());
                return Android.Net.Uri.Parse(url.ToString().TrimEnd('/') + "/" + n);
            }
        }

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(FilePath(uri));

        internal Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var path = FilePath(uri);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        /// <summary>Deletes the file behind the Uri; the number of rows deleted (0 or 1).</summary>
        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            var path = FilePath(url);
            if (!File.Exists(path)) return 0;
            File.Delete(path);
            return 1;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public enum ScreenOrientation { Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int Theme { get; set; }
    }

    /// <summary>An activity that answers an intent; the app only counts them.</summary>
    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        readonly Device device;
        internal PackageManager(Device device) { this.device = device; }

        /// <summary>The activities that would answer the intent: the device's camera, or the app's activity it names.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
            => device.Resolves(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    /// <summary>The app's Assets folder, copied beside the program.</summary>
    public class AssetManager : Java.Lang.Object
    {
        readonly string folder;
        internal AssetManager(string folder) { this.folder = folder; }

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(folder, fileName));
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>Here so the app's using directive resolves; the app calls none of it.</summary>
    public static class ContextCompat { }
}
