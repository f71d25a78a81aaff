// Stand-in for the Android device and its system services: it starts the app's activities from intents, keeps
// the back stack and runs the lifecycle on its UI thread, shows dialogs and toasts, answers the camera intent and
// permission requests. Tests and examples/DroidHost drive it through Execute / RunConsole (Console.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Provider;
using Android.Views;

namespace Android.Host
{
    public sealed partial class Device
    {
        internal const int ScreenWidth = 1080, ScreenHeight = 1920;
        internal const double Density = 3.0;

        static volatile Device current;

        readonly UiLoop loop;
        readonly List<Record> stack = new List<Record>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<(DateTime Time, string Text)> toasts = new List<(DateTime, string)>();
        readonly List<Exception> crashes = new List<Exception>();
        readonly ConcurrentQueue<string> camera = new ConcurrentQueue<string>();
        int layoutPending;

        sealed class Record
        {
            public Activity Activity;
            public bool NoHistory, Finishing, Resumed;
            public (int Code, Result Result, Intent Data)? PendingResult;
        }

        /// <summary>The running device, one per process; null before Start and after Reset.</summary>
        public static Device Current => current;

        /// <summary>The device's files (external storage, media, content): AndroidDevice under the user's local application data.</summary>
        internal static string DataRoot => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.DoNotVerify), "AndroidDevice");

        internal AppResources Resources { get; }
        internal Application Application { get; }
        internal ApplicationInfo ApplicationInfo { get; }
        internal ContentResolver ContentResolver { get; }
        internal PackageManager PackageManager { get; }
        internal AssetManager Assets { get; }

        /// <summary>Where the device is, for the app's location requests; null when it does not know.</summary>
        public (double Latitude, double Longitude)? Location { get; set; }

        /// <summary>Exceptions the app did not catch on the UI thread or in its background work.</summary>
        public IReadOnlyList<Exception> UncaughtExceptions { get { lock (crashes) return crashes.ToList(); } }

        Device(Assembly app)
        {
            Directory.CreateDirectory(DataRoot); // the app's private data folder (LocalApplicationData) exists on a device

            Resources = new AppResources(app, AppContext.BaseDirectory);
            ApplicationInfo = new ApplicationInfo { Theme = Resources.Theme };
            ContentResolver = new ContentResolver(DataRoot);
            PackageManager = new PackageManager(this);
            Assets = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
            loop = new UiLoop(OnCrash);
            current = this;
            Application = new Application { Host = this };
        }

        /// <summary>Starts a fresh device with the app's launcher activity ([Activity(MainLauncher = true)]).</summary>
        public static Device Start(Assembly app)
        {
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");
            Reset();
            var device = new Device(app);
            var intent = new Intent(device.Application, launcher) { Action = "android.intent.action.MAIN" };
            device.loop.Post(() => device.Launch(intent));
            return device;
        }

        /// <summary>Switches the device off: its UI thread stops and no activity gets further callbacks.</summary>
        public static void Reset()
        {
            var device = current;
            current = null;
            device?.loop.Stop();
        }

        internal static Device Require() => current ?? throw new InvalidOperationException("No Android device is running (Device.Start).");

        /// <summary>The activity on top of the back stack, or null when the app has closed.</summary>
        public Activity CurrentActivity { get { lock (stack) return Top?.Activity; } }

        /// <summary>Waits until the app is idle (no UI work queued or running, no async void method or started task in flight).</summary>
        public void WaitIdle(TimeSpan? timeout = null)
        {
            var limit = timeout ?? TimeSpan.FromSeconds(60);
            if (!loop.WaitIdle(limit)) throw new TimeoutException($"The app was still busy after {limit.TotalSeconds:0} s.");
        }

        /// <summary>The next photo handed to the camera; null when the user cancels or nothing was handed.</summary>
        public string TakeCameraImage() => camera.TryDequeue(out var path) ? path : null;

        // ---- the UI thread ----

        void OnCrash(Exception e)
        {
            lock (crashes) crashes.Add(e);
            Console.Error.WriteLine("FATAL EXCEPTION: " + e);
        }

        internal void RunOnUiThread(Action action)
        {
            if (loop.IsUiThread) action(); else loop.Post(action);
        }

        internal static void RequestLayout() => current?.ScheduleLayout();

        void ScheduleLayout()
        {
            if (System.Threading.Interlocked.Exchange(ref layoutPending, 1) == 0) loop.Post(Layout);
        }

        /// <summary>Lays out the visible windows: adapters bind their item views, spinners report a changed selection.</summary>
        void Layout()
        {
            layoutPending = 0;
            for (int round = 0; round < 5; round++)
            {
                var changed = false;
                foreach (var view in VisibleRoots().SelectMany(r => r.Tree()).OfType<Android.Widget.AdapterView>().Where(IsLaidOut).ToList())
                    changed |= view.LayoutPass();
                if (!changed) break;
            }
        }

        static bool IsLaidOut(View view)
        {
            for (var v = view; v != null; v = v.Parent) if (v.Visibility == ViewStates.Gone) return false;
            return true;
        }

        IEnumerable<View> VisibleRoots()
        {
            var top = Top;
            if (top == null || !top.Resumed) yield break;
            yield return top.Activity.Decor;
            foreach (var dialog in DialogsOf(top.Activity)) if (dialog.ContentView != null) yield return dialog.ContentView;
        }

        Record Top => stack.LastOrDefault();
        Record RecordOf(Activity activity) => stack.FirstOrDefault(r => r.Activity == activity);
        List<Dialog> DialogsOf(Activity activity) => dialogs.Where(d => (d.Context as Activity ?? activity) == activity).ToList();
        Dialog OpenDialog => Top == null ? null : DialogsOf(Top.Activity).LastOrDefault();

        // ---- activities ----

        /// <summary>Whether something answers the intent: the app's activity it names, or the camera for ActionImageCapture.</summary>
        internal bool Resolves(Intent intent) => intent.Component != null || intent.Action == MediaStore.ActionImageCapture;

        /// <summary>The app starts activities for a result only from the camera, so only the camera hands one back.</summary>
        internal void StartActivity(Activity from, Intent intent, int requestCode)
        {
            if (!Resolves(intent)) throw new ActivityNotFoundException("No Activity found to handle " + intent);
            loop.Post(() =>
            {
                if (intent.Component == null) TakePhoto(from, intent, requestCode);
                else Launch(intent);
            });
        }

        /// <summary>Creates and resumes the activity, or reuses one as the intent's flags say (ClearTop starts afresh).</summary>
        void Launch(Intent intent)
        {
            var type = intent.Component;
            var previous = Top;
            var existing = stack.LastOrDefault(r => r.Activity.GetType() == type && !r.Finishing);
            var flags = intent.Flags;
            if (existing != null && (flags & ActivityFlags.ClearTop) != 0)
                foreach (var r in stack.Skip(stack.IndexOf(existing))) r.Finishing = true;
            else if (existing != null && (flags & ActivityFlags.ReorderToFront) != 0) { Reuse(existing, intent, previous); return; }
            else if (existing != null && existing == previous && (flags & ActivityFlags.SingleTop) != 0) { Reuse(existing, intent, previous); return; }

            if (previous != null) previous.Resumed = false;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Host = this;
            activity.Intent = intent;
            var record = new Record { Activity = activity, NoHistory = type.GetCustomAttribute<ActivityAttribute>()?.NoHistory == true };
            lock (stack) stack.Add(record);
            activity.PerformCreate(null);
            record.Resumed = true;
            activity.PerformResume();
            ScheduleLayout();
            SettleBelow(record);
        }

        /// <summary>Brings an existing activity to the top with a new intent.</summary>
        void Reuse(Record record, Intent intent, Record previous)
        {
            if (previous != null && previous != record) previous.Resumed = false;
            record.Activity.Intent = intent;
            lock (stack) { stack.Remove(record); stack.Add(record); }
            BringUp(record);
            SettleBelow(record);
        }

        /// <summary>Hides the activities under the new top, destroying those marked finishing and NoHistory ones.</summary>
        void SettleBelow(Record top)
        {
            foreach (var r in stack.Where(r => r != top).Reverse().ToList())
            {
                r.Resumed = false;
                if (r.Finishing || r.NoHistory) Destroy(r);
            }
        }

        /// <summary>Removes the activity with its dialogs and runs OnDestroy; callers take it from the stack, so this runs once.</summary>
        void Destroy(Record r)
        {
            lock (stack) stack.Remove(r);
            dialogs.RemoveAll(d => d.Context == r.Activity);
            r.Activity.PerformDestroy();
        }

        /// <summary>Shows an activity again: deliver a waiting result, resume.</summary>
        void BringUp(Record r)
        {
            if (r.PendingResult is var (code, result, data))
            {
                r.PendingResult = null;
                r.Activity.PerformActivityResult(code, result, data);
            }
            if (!r.Resumed)
            {
                r.Resumed = true;
                r.Activity.PerformResume();
            }
            ScheduleLayout();
        }

        internal void Finish(Activity activity) => loop.Post(() => FinishNow(activity));

        void FinishNow(Activity activity)
        {
            var r = RecordOf(activity);
            if (r == null) return;
            var wasTop = r == Top;
            r.Resumed = false;
            lock (stack) stack.Remove(r);
            if (wasTop && Top != null && !Top.Finishing) BringUp(Top);
            Destroy(r);
        }

        /// <summary>The activity and those below it are marked at once (as Android does), then finished in turn.</summary>
        internal void FinishAffinity(Activity activity)
        {
            var r = RecordOf(activity);
            if (r == null) return;
            List<Record> affinity;
            lock (stack) affinity = stack.Take(stack.IndexOf(r) + 1).Reverse().ToList();
            foreach (var below in affinity) below.Finishing = true;
            loop.Post(() => { foreach (var below in affinity) FinishNow(below.Activity); });
        }

        /// <summary>The camera covers the caller, takes the next photo handed to it and returns Ok with a result intent (as
        /// many camera apps do, with no Data when it wrote to ExtraOutput), or Canceled without one.</summary>
        void TakePhoto(Activity from, Intent intent, int requestCode)
        {
            var caller = from == null ? null : RecordOf(from);
            if (caller != null) caller.Resumed = false;
            var photo = TakeCameraImage();
            var result = Result.Canceled;
            Intent data = null;
            if (photo != null && File.Exists(photo))
            {
                var output = intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
                data = new Intent();
                if (output == null)
                    data.Data = output = ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, new ContentValues());
                using (var source = File.OpenRead(photo))
                using (var target = ContentResolver.OpenOutputStream(output))
                    source.CopyTo(target);
                result = Result.Ok;
            }
            else if (photo != null) Console.Error.WriteLine("camera: no such file " + photo);
            if (caller == null) return;
            if (requestCode >= 0) caller.PendingResult = (requestCode, result, data);
            if (caller == Top) BringUp(caller);
        }

        // ---- permissions ----

        /// <summary>The user grants every permission asked (kept with the plug-ins' grants); the activity is paused
        /// while the question is up, gets OnRequestPermissionsResult, then resumes.</summary>
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode) => loop.Post(() =>
        {
            var results = permissions.Select(_ => Permission.Granted).ToArray();
            Plugin.Permissions.DevicePermissions.Record(permissions, results);
            var r = RecordOf(activity);
            var wasResumed = r?.Resumed == true;
            if (wasResumed) r.Resumed = false;
            activity.OnRequestPermissionsResult(requestCode, permissions, results);
            if (wasResumed && r == Top) BringUp(r);
        });

        // ---- dialogs and toasts ----

        internal void ShowDialog(Dialog dialog) => RunOnUiThread(() =>
        {
            if (dialog.Context is Activity owner && RecordOf(owner) == null)
            {
                Console.Error.WriteLine($"W/WindowManager: not showing \"{dialog.TitleText ?? dialog.MessageText}\": {owner.GetType().Name} is not running");
                return;
            }
            dialogs.Remove(dialog);
            dialogs.Add(dialog);
            ScheduleLayout();
        });

        internal void DismissDialog(Dialog dialog) => RunOnUiThread(() => dialogs.Remove(dialog));

        internal void ShowToast(string text) { lock (toasts) toasts.Add((DateTime.UtcNow, text)); }

        // ---- resources ----

        internal static string ResourceName(string category, int id)
            => id == -1 ? null : current?.Resources.Name(category, id) ?? $"0x{id:x8}";
    }
}
