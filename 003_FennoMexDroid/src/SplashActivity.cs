/*
 * Shows a launch screen and starts App Center for analytics and crash reporting, then waits three
 * seconds before opening MainActivity and closing itself. OnCreate does the setup, and OnResume
 * starts a background task that runs SimulateStartup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Android.Support.V7.App;
using FennoMex.Common;
using Android.Support.V4.App;

namespace FennoMex.Droid
{
    /// <summary>
    /// MainLauncher makes this the app's entry point, and NoHistory keeps it out of the back stack,
    /// so back from MainActivity cannot return here.
    /// </summary>
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetTheme(2131689707);

            // Registers Analytics and Crashes, the services that the TrackEvent and TrackError
            // calls in these activities report through.
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // The task is started rather than awaited, so OnResume returns at once and the
                // delay below does not block the UI thread.
                Task startupWork = new Task(() => { SimulateStartup(); });
                startupWork.Start();
            }
            catch (Exception e)
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("FileName", "SplashActivity.cs");
                properties.Add("Method", "OnResume");
                properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                Crashes.TrackError(e, properties);
            }
        }

        async void SimulateStartup()
        {
            try
            {
                // The delay is 3000 milliseconds, so MainActivity opens about three seconds after
                // the splash screen resumes.
                await Task.Delay(3000);
                StartActivity(new Intent(Application.Context, typeof(MainActivity)));
                // Closes the splash screen explicitly, in addition to what NoHistory does.
                Finish();
            }
            catch (Exception e)
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("FileName", "SplashActivity.cs");
                properties.Add("Method", "SimulateStartup");
                properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                Crashes.TrackError(e, properties);
            }
        }
    }
}
