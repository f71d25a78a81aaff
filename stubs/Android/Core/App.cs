// Stand-in for Android's Android.App namespace (Activity, Application, dialogs, ActivityAttribute, Result) and for
// Android.Support.V7.App.AppCompatActivity / Android.Support.V4.App.ActivityCompat. The device (Android.Host.Device)
// creates activities from intents and runs their lifecycle on its UI thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The running app's application context.</summary>
        public static Context Context => Device.Current?.Application;
    }

    public class ActionBar : Java.Lang.Object
    {
        public bool IsShowing { get; private set; } = true;
        public void Hide() => IsShowing = false;
    }

    public class Activity : Context
    {
        internal readonly FrameLayout Decor;

        public Activity() { Decor = new FrameLayout(this); }

        public Intent Intent { get; set; }
        /// <summary>
        /// This stub only stores the title; on Android, setting an activity's title also shows it
        /// in the window's title or action bar.
        /// </summary>
        public string Title { get; set; }
        public Application Application => HostDevice.Application;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public ActionBar ActionBar { get; } = new ActionBar();
        internal int ThemeResId { get; private set; }

        public void SetTheme(int resid) => ThemeResId = resid;

        public void SetContentView(int layoutResID)
        {
            Decor.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Decor, true);
            Device.RequestLayout();
        }

        public T FindViewById<T>(int id) where T : View => Decor.FindViewById<T>(id);

        public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => HostDevice.StartActivity(this, intent, requestCode);

        public void Finish() => HostDevice.Finish(this);

        /// <summary>Finishes this activity and all below it in the task.</summary>
        public void FinishAffinity() => HostDevice.FinishAffinity(this);

        /// <summary>Runs the action now when on the UI thread, else posts it there.</summary>
        public void RunOnUiThread(Action action) => HostDevice.RunOnUiThread(action);

        /// <summary>The device's user grants every permission asked; the answer reaches OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => HostDevice.RequestPermissions(this, permissions, requestCode);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnUserInteraction() { }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformResume() => OnResume();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    /// <summary>A window over an activity; the device shows it and the console presses its buttons or picks its items.</summary>
    public class Dialog : Java.Lang.Object
    {
        internal const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        internal string TitleText { get; set; }
        internal string MessageText { get; set; }
        internal View ContentView { get; set; }
        internal bool Cancelable { get; set; } = true;
        internal List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        internal IList<string> Items { get; set; }
        internal EventHandler<DialogClickEventArgs> ItemHandler { get; set; }

        public void SetTitle(string title) => TitleText = title;
        public void SetCancelable(bool flag) => Cancelable = flag;

        public void Show() => Context.HostDevice.ShowDialog(this);
        public void Dismiss() => Context.HostDevice.DismissDialog(this);
        /// <summary>
        /// Here Cancel only dismisses. On Android, Dialog.cancel also calls the dialog's cancel
        /// listener before dismissing, and this stub has no such listener.
        /// </summary>
        public void Cancel() => Dismiss();

        internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons.RemoveAll(b => b.Which == which);
            Buttons.Add((text, which, handler));
        }

        /// <summary>A button press runs its handler, then closes the dialog.</summary>
        internal void Press(int which)
        {
            var button = Buttons.Find(b => b.Which == which);
            button.Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        internal void Pick(int index)
        {
            ItemHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => MessageText = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonPositive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonNegative, text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(ButtonNeutral, text, handler);

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.TitleText = title; return this; }
            public Builder SetMessage(string message) { dialog.MessageText = message; return this; }
            public Builder SetView(View view) { dialog.ContentView = view; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonPositive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(ButtonNegative, text, handler); return this; }

            /// <summary>A dialog with what was set so far; later changes to the builder do not reach it.</summary>
            public AlertDialog Create()
            {
                var created = new AlertDialog(dialog.Context)
                {
                    TitleText = dialog.TitleText, MessageText = dialog.MessageText, ContentView = dialog.ContentView, Cancelable = dialog.Cancelable,
                };
                created.Buttons.AddRange(dialog.Buttons);
                return created;
            }

            public AlertDialog Show()
            {
                var created = Create();
                created.Show();
                return created;
            }
        }
    }

    public enum ProgressDialogStyle { Spinner = 0 }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
        internal ProgressDialogStyle Style { get; private set; }
        public void SetProgressStyle(ProgressDialogStyle style) => Style = style;
    }
}

namespace Android.Support.V7.App
{
    /// <summary>
    /// In this stub AppCompatActivity adds nothing to Activity; on Android it brings the support
    /// action bar and AppCompat theme handling.
    /// </summary>
    public class AppCompatActivity : Android.App.Activity { }
}

namespace Android.Support.V4.App
{
    /// <summary>Here so the app's using directive resolves; the app calls none of it.</summary>
    public static class ActivityCompat { }
}
