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
        readonly Assembly app;
        readonly List<Record> stack = new List<Record>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<(DateTime Time, string Text)> toasts = new List<(DateTime, string)>();
        readonly List<Exception> crashes = new List<Exception>();
        readonly ConcurrentQueue<string> camera = new ConcurrentQueue<string>();
        int layoutPending;

        sealed class Record
        {
            public Activity Activity;
            public Activity Caller;
            public int RequestCode = -1;
            public bool NoHistory, Finishing, Resumed, Stopped, Destroyed;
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
            this.app = app;
            Directory.CreateDirectory(DataRoot); // the app's private data folder (LocalApplicationData) exists on a device

            Resources = new AppResources(app, AppContext.BaseDirectory);
            ApplicationInfo = new ApplicationInfo { Theme = Resources.Theme, PackageName = Resources.PackageName };
            ContentResolver = new ContentResolver(DataRoot);
            PackageManager = new PackageManager(this);
            Assets = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
            loop = new UiLoop(OnCrash);
            current = this;
            Application = new Application { Host = this };
        }

        /// <summary>Starts a fresh device and launches the given activity on it.</summary>
        public static Device Start(Type launcherActivity)
        {
            Reset();
            var device = new Device(launcherActivity.Assembly);
            var intent = new Intent(device.Application, launcherActivity) { Action = "android.intent.action.MAIN" };
            device.loop.Post(() => device.Launch(null, intent, -1));
            return device;
        }

        /// <summary>Starts a fresh device with the app's launcher activity ([Activity(MainLauncher = true)]).</summary>
        public static Device Start(Assembly app)
        {
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");
            return Start(launcher);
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

        // ---- camera and location ----

        public void QueueCameraImage(string filePath) => camera.Enqueue(Path.GetFullPath(filePath));
        public void QueueCameraCancel() => camera.Enqueue(null);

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

        /// <summary>The activity an intent names, or the camera for ActionImageCapture; null when nothing answers it.</summary>
        internal (string Name, string Package)? Resolve(Intent intent)
        {
            if (intent.Component != null) return (intent.Component.FullName, Resources.PackageName);
            if (intent.Action == MediaStore.ActionImageCapture) return ("android.host.Camera", "android.host");
            return null;
        }

        internal void StartActivity(Activity from, Intent intent, int requestCode)
        {
            if (Resolve(intent) == null) throw new ActivityNotFoundException("No Activity found to handle " + intent);
            loop.Post(() =>
            {
                if (intent.Component == null) TakePhoto(from, intent, requestCode);
                else Launch(from, intent, requestCode);
            });
        }

        void Launch(Activity from, Intent intent, int requestCode)
        {
            var type = intent.Component;
            var previous = Top;
            var existing = stack.LastOrDefault(r => r.Activity.GetType() == type && !r.Finishing);
            var flags = intent.Flags;
            if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
                foreach (var r in stack.Where(r => !r.Finishing).ToList()) r.Finishing = true;
            else if (existing != null && (flags & ActivityFlags.ClearTop) != 0)
            {
                foreach (var r in stack.Skip(stack.IndexOf(existing) + 1)) r.Finishing = true;
                if ((flags & ActivityFlags.SingleTop) != 0) { Reuse(existing, intent, previous); return; }
                existing.Finishing = true;
            }
            else if (existing != null && (flags & ActivityFlags.ReorderToFront) != 0) { Reuse(existing, intent, previous); return; }
            else if (existing != null && existing == previous && (flags & ActivityFlags.SingleTop) != 0) { Reuse(existing, intent, previous); return; }

            if (previous != null) Pause(previous);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Host = this;
            activity.Intent = intent;
            var record = new Record
            {
                Activity = activity, Caller = requestCode >= 0 ? from : null, RequestCode = requestCode,
                NoHistory = type.GetCustomAttribute<ActivityAttribute>()?.NoHistory == true || (flags & ActivityFlags.NoHistory) != 0,
            };
            lock (stack) stack.Add(record);
            activity.PerformCreate(null);
            activity.PerformStart();
            record.Resumed = true;
            activity.PerformResume();
            ScheduleLayout();
            SettleBelow(record);
        }

        /// <summary>Brings an existing activity to the top with a new intent.</summary>
        void Reuse(Record record, Intent intent, Record previous)
        {
            if (previous != null && previous != record) Pause(previous);
            record.Activity.Intent = intent;
            lock (stack) { stack.Remove(record); stack.Add(record); }
            BringUp(record);
            SettleBelow(record);
        }

        /// <summary>Stops the activities under the new top, finishing those marked so and NoHistory ones.</summary>
        void SettleBelow(Record top)
        {
            foreach (var r in stack.Where(r => r != top).Reverse().ToList())
            {
                if (r.NoHistory && !r.Finishing) r.Finishing = true;
                if (r.Finishing) Destroy(r);
                else Stop(r);
            }
        }

        void Pause(Record r)
        {
            if (!r.Resumed) return;
            r.Resumed = false;
            r.Activity.PerformPause();
        }

        void Stop(Record r)
        {
            Pause(r);
            if (r.Stopped) return;
            r.Stopped = true;
            r.Activity.PerformStop();
        }

        void Destroy(Record r)
        {
            r.Finishing = true;
            lock (stack) stack.Remove(r);
            HandOnResult(r);
            Stop(r);
            if (r.Destroyed) return;
            r.Destroyed = true;
            dialogs.RemoveAll(d => d.Context == r.Activity);
            r.Activity.PerformDestroy();
        }

        /// <summary>A finishing activity started for a result hands its result to the caller, which gets it on resuming.</summary>
        void HandOnResult(Record r)
        {
            if (r.Caller == null || r.RequestCode < 0) return;
            var caller = RecordOf(r.Caller);
            if (caller != null) caller.PendingResult = (r.RequestCode, r.Activity.ResultCode, r.Activity.ResultData);
            r.Caller = null;
        }

        /// <summary>Shows an activity again: restart if it was stopped, deliver a waiting result, resume.</summary>
        void BringUp(Record r)
        {
            if (r.Stopped)
            {
                r.Stopped = false;
                r.Activity.PerformRestart();
                r.Activity.PerformStart();
            }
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
            if (r == null || r.Destroyed) return;
            var wasTop = r == Top;
            r.Finishing = true;
            if (wasTop) Pause(r);
            lock (stack) stack.Remove(r);
            HandOnResult(r);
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

        /// <summary>The camera covers the caller, takes the next photo handed to it and returns Ok, or Canceled without one.</summary>
        void TakePhoto(Activity from, Intent intent, int requestCode)
        {
            var caller = from == null ? null : RecordOf(from);
            if (caller != null) Stop(caller);
            var photo = TakeCameraImage();
            var result = Result.Canceled;
            Intent data = null;
            if (photo != null && File.Exists(photo))
            {
                var output = intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
                if (output == null)
                {
                    output = ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, new ContentValues());
                    data = new Intent { Data = output };
                }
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
            if (wasResumed) Pause(r);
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
            dialog.IsShowing = true;
            ScheduleLayout();
        });

        internal void DismissDialog(Dialog dialog) => RunOnUiThread(() =>
        {
            dialogs.Remove(dialog);
            dialog.IsShowing = false;
        });

        internal void ShowToast(string text) { lock (toasts) toasts.Add((DateTime.UtcNow, text)); }

        // ---- resources ----

        internal static string ResourceName(string category, int id)
            => id == -1 ? null : current?.Resources.Name(category, id) ?? $"0x{id:x8}";

        internal Type FindAppType(string fullName) => app.GetType(fullName);
    }
}
