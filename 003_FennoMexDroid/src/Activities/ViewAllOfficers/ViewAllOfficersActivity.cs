/*
 * Shows an Android screen, fixed to portrait, whose two buttons open the screens for adding or
 * updating enrolment officers. OnCreate loads the layout, colours both buttons by the app's theme
 * and attaches their click handlers. Any exception during setup or in a timer reset is reported to
 * App Center Crashes with the file and method name. OnCreate and every user interaction also log
 * an App Center Analytics event. Each user interaction resets the shared logout timer.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using static FennoMex.BusinessLogic.Shared;
using FennoMex.ServiceModel.Model;
using FennoMex.Common;
using FennoMex.Droid.Utilities;

namespace FennoMex.Droid.Activities.ViewAllOfficers
{
    [Activity(Label = "ViewAllOfficersActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ViewAllOfficersActivity : Activity
    {
        List<PersonResponseModel> Users { get; set; }
        Button btnAddnewOfficer { get; set; }

        Button btnUpdateOfficer { get; set; }

        ListView lvViewOfficers { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.ActivityViewAllEnrolOfficers);

                btnAddnewOfficer = FindViewById<Button>(Resource.Id.btnAddnewOfficer);
                btnUpdateOfficer = FindViewById<Button>(Resource.Id.btnUpdateOfficer);
                // If the theme matches neither style checked below, both buttons keep the
                // backgrounds set in the layout.
                int theme = Application.Context.ApplicationInfo.Theme;
                if(theme == Resource.Style.AppTheme)
                {
                    btnAddnewOfficer.SetBackgroundResource(Resource.Drawable.LTSButtonBg);
                    btnUpdateOfficer.SetBackgroundResource(Resource.Drawable.LTSButtonBg);
                }
                if (theme == Resource.Style.ThemeOverlay_AppCompat)
                {
                    btnAddnewOfficer.SetBackgroundResource(Resource.Drawable.LTSButtonBgOrange);
                    btnUpdateOfficer.SetBackgroundResource(Resource.Drawable.LTSButtonBgOrange);
                }

                // Handlers run later on click, outside this try, so their exceptions are not
                // caught or reported by the catch below.
                btnAddnewOfficer.Click += (sender, e) =>
                {
                    
                        // Only the current officer's Mode gates adding: Mode 1 shows the dialog
                        // and stays on this screen, while Mode 2 or higher opens the add screen.
                        if(CurrentUser.Officer.Mode < 2)
                        {
                            Alerter.ShowDialog(this, "Info", "You have insufficient permissions for this action.");
                        }
                        else
                        {
                            var intent = new Intent(Android.App.Application.Context, typeof(AddEnrolmentOfficerActivity));
                            StartActivity(intent);
                        }

                   
                   
                };

                // Updating has no Mode check, so any signed-in officer can open the update screen.
                btnUpdateOfficer.Click += (sender, e) =>
                {
                    
                        var intent = new Intent(Android.App.Application.Context, typeof(UpdateEnrolmentOfficerActivity));
                        StartActivity(intent);
                 
                   
                   
                };

            }
            catch (Exception ex)
            {
                // If setup throws, for example on a missing button, the remaining steps are
                // skipped and some buttons may have no click handler; the error is reported
                // instead of crashing the activity.
                var exceptionDetails = new Dictionary<string, string>()
                {
                    {"FileName", "ViewAllOfficersActivity.cs"},
                    {"Method", "OnCreate"},
                    {"Environment", AppConstants.Environment }
                };
                Crashes.TrackError(ex, exceptionDetails);
            }
            finally
            {
                // Runs whether setup succeeded or failed, so one event is logged for each
                // OnCreate.
                var eventProperties = new Dictionary<string, string>()
                {
                    { "Method",  "OnCreate" }
                };

                Analytics.TrackEvent(AppConstants.Environment + " - ViewAllOfficersActivity.cs", eventProperties);
            }

        }

        /// <summary>
        /// Android calls this on each touch or key event while the activity is in front, so
        /// activity here delays the timed logout.
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                TimeoutLogout.ResetTimer();
            }
            catch (Exception ex)
            {
                var exceptionDetails = new Dictionary<string, string>()
                {
                    {"FileName", "ViewAllOfficersActivity.cs"},
                    {"Method", "OnUserInteraction"},
                    {"Environment", AppConstants.Environment }
                };
                Crashes.TrackError(ex, exceptionDetails);

            }
            finally
            {
                // An analytics event is sent on every interaction, even when the timer reset
                // failed.
                var eventProperties = new Dictionary<string, string>()
                {
                    { "Method",  "OnUserInteraction" }
                };

                Analytics.TrackEvent(AppConstants.Environment + " - ViewAllOfficersActivity.cs", eventProperties);
            }
        }


    }
}
