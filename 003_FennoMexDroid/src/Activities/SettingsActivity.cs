/*
 * Shows the current service address and environment name from AppConstants and lets the officer
 * change them. BtnSave_Click trims both entries and refuses an empty address, writes the file,
 * then updates AppConstants and closes the screen. Each handler sends any exception to App Center
 * Crashes and logs an Analytics event in its finally block, so an event is recorded even after a
 * failure or an early return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using FennoMex.Common;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace FennoMex.Droid.Activities
{
    /// <summary>
    /// Service address and environment name of this device. Save keeps them in AppConstants.fileName as
    /// ServiceURL|Environment, the form MainActivity.ReadFile reads at start, and sets them for this run.
    /// </summary>
    [Activity(Label = "Settings", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : Activity
    {
        private EditText txtServiceUrl { get; set; }
        private EditText txtEnvironment { get; set; }
        private Button btnSave { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_settings);
                Title = "Settings";

                txtServiceUrl = FindViewById<EditText>(Resource.Id.txtServiceUrl);
                txtEnvironment = FindViewById<EditText>(Resource.Id.txtEnvironment);
                btnSave = FindViewById<Button>(Resource.Id.btnSave);

                // The boxes start with the values in use, so pressing Save without editing writes
                // those same values back.
                txtServiceUrl.Text = AppConstants.ServiceURL;
                txtEnvironment.Text = AppConstants.Environment;

                btnSave.Click += BtnSave_Click;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "SettingsActivity.cs" },
                    {"Method", "OnCreate" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - SettingsActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "OnCreate" }
                });
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // A null Text becomes "" so Trim cannot throw, and trimming keeps stray spaces out
                // of the file: " abc " is saved as "abc". An address of only spaces trims to ""
                // and is refused below.
                string serviceUrl = (txtServiceUrl.Text ?? "").Trim();
                // The environment may be empty; the file then holds the address followed by a bare
                // '|'.
                string environment = (txtEnvironment.Text ?? "").Trim();
                if (string.IsNullOrEmpty(serviceUrl))
                {
                    Alerter.ShowDialog(this, "Settings", "Please enter the service address");
                    return;
                }

                // WriteAllText fails when the folder does not exist; CreateDirectory does nothing
                // when it already does.
                Directory.CreateDirectory(Path.GetDirectoryName(AppConstants.fileName));
                // The file is written before AppConstants is changed, so a failed write jumps to
                // the catch and leaves this run's values as they were.
                File.WriteAllText(AppConstants.fileName, serviceUrl + "|" + environment);
                AppConstants.ServiceURL = serviceUrl;
                AppConstants.Environment = environment;
                Finish();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "SettingsActivity.cs" },
                    {"Method", "BtnSave_Click" },
                    {"Environment", AppConstants.Environment }
                });
                Alerter.ShowDialog(this, "Settings", "Unable to save the settings: " + ex.Message);
            }
            finally
            {
                // This runs after the save, so the event name carries the new environment when the
                // save succeeded.
                Analytics.TrackEvent($"{AppConstants.Environment} - SettingsActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "BtnSave_Click" }
                });
            }
        }
    }
}
