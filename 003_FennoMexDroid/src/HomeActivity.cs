/*
 * Shows the home screen for a signed-in officer, offering enrolment, a user list and logout.
 * OnCreate binds the logo and three buttons, recolours them to match the application theme, and
 * wires click handlers that check the current officer's mode from BusinessLogic.Shared.CurrentUser
 * before starting another activity. Logout, reached from the logout button or the back key, asks
 * for confirmation, stores a SessionRequest and a progress dialog in fields, and hands this
 * activity to OfficerAccountController as the IServiceDelegate. HandleServiceResults then closes
 * that dialog and either reports failure or returns to MainActivity. Every handler reports
 * exceptions to App Center Crashes, and most log an Analytics event in a finally block.
 */
using System;
using System.Collections.Generic;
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
using Newtonsoft.Json;
using Android.Webkit;
using AlertDialog = Android.App.AlertDialog;
using Button = Android.Widget.Button;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using Uri = Android.Net.Uri;
using Android.Support.V7.App;
using Android.Support.V4.App;
using Android.Provider;
using FennoMex.ServiceModel;
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using System.Diagnostics;
using FennoMex.BusinessLogic;

namespace FennoMex.Droid
{
    /// <summary>
    /// The screen is locked to portrait, and implementing IServiceDelegate&lt;SessionResponse&gt;
    /// lets the activity itself receive the logout result.
    /// </summary>
    [Activity(Label = "HomeActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HomeActivity : CustomActivity, IServiceDelegate<SessionResponse>
    {
        private ImageView imgLogoHome { get; set; }
        private Button btnNewEnrolment { get; set; }
        private Button btnUsers { get; set; }
        private Button btnLogout { get; set; }
        /// <summary>
        /// Created only when a logout is confirmed and null until then, which HandleServiceResults
        /// checks before dismissing it.
        /// </summary>
        private Utilities.CustomProgressDialog dlgProgress { get; set; }
        /// <summary>
        /// Rebuilt on each confirmed logout from the signed-in officer's id and session id.
        /// </summary>
        private SessionRequest sessionRequest { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // The layout must be set before the FindViewById calls below, which return null
                // without it.
                SetContentView(Resource.Layout.Home_Screen);

                imgLogoHome = FindViewById<ImageView>(Resource.Id.imgLogoHome);
                btnNewEnrolment = FindViewById<Button>(Resource.Id.btnNewEnrolment);
                btnUsers = FindViewById<Button>(Resource.Id.btnUsers);
                btnLogout = FindViewById<Button>(Resource.Id.btnLogout);

                // Reads the theme declared for the application, not for this activity. The two
                // checks are separate, so a theme matching neither keeps the layout's own
                // drawables.
                int currentTheme = Application.Context.ApplicationInfo.Theme;
                if (currentTheme == Resource.Style.GreenTheme)
                {
                    imgLogoHome.SetImageResource(Resource.Drawable.user_green);
                    btnNewEnrolment.SetBackgroundResource(Resource.Drawable.Common_Button_Background_Green);
                    btnLogout.SetBackgroundResource(Resource.Drawable.Logout_Button_Background_Green);
                    btnUsers.SetBackgroundResource(Resource.Drawable.Reports_Button_Background_Green);
                }
                if (currentTheme == Resource.Style.BlueTheme)
                {
                    imgLogoHome.SetImageResource(Resource.Drawable.user_blue);
                    btnNewEnrolment.SetBackgroundResource(Resource.Drawable.Common_Button_Background);
                    btnLogout.SetBackgroundResource(Resource.Drawable.Logout_Button_Background);
                    btnUsers.SetBackgroundResource(Resource.Drawable.Reports_Button_Background);
                }

                // Enrolment is refused only for blocked officers, and every other mode opens the
                // process flow.
                btnNewEnrolment.Click += delegate
                {
                    if (FennoMex.BusinessLogic.Shared.CurrentUser.Officer.Mode == FennoMex.Common.AppConstants.OFFICERMODE_BLOCKED)
                    {
                        Alerter.ShowDialog(this, "Info", "Your user is currently block. Please contact your administrator.");
                    }
                    else
                    {
                        StartActivity(new Intent(Application.Context, typeof(Activities.UserEnrolment.ProcessFlowActivity)));
                    }
                };

                // The user list needs a higher access level: both blocked and enrolment-mode
                // officers are refused. For example, an enrolment-mode officer can start an
                // enrolment but gets the access message here.
                btnUsers.Click += (sen1, e1) =>
                {
                    try
                    {
                        if (FennoMex.BusinessLogic.Shared.CurrentUser.Officer.Mode == FennoMex.Common.AppConstants.OFFICERMODE_BLOCKED || FennoMex.BusinessLogic.Shared.CurrentUser.Officer.Mode == FennoMex.Common.AppConstants.OFFICERMODE_ENROLMENT)
                        {
                            Alerter.ShowDialog(this, "Info", "Your user access level does not allow you to View/Add Users.");
                        }
                        else
                        {
                            StartActivity(new Intent(Application.Context, typeof(Activities.ViewAllOfficers.ViewAllOfficersActivity)));
                        }
                    }
                    catch (Exception ex)
                    {
                        // The tags name the file, the handler and the environment, so the error
                        // can be located in App Center.
                        Dictionary<String, String> properties = new Dictionary<String, String>();
                        properties.Add("FileName", "HomeActivity.cs");
                        properties.Add("Method", "btnUsers.Click");
                        properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                    }
                };

                // Nothing is sent to the server unless the officer taps Yes in this confirmation
                // dialog.
                btnLogout.Click += (sen2, e2) =>
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle(PopupMessage.LogoutTitle);
                    alert.SetMessage(PopupMessage.LogoutMessage);
                    alert.SetPositiveButton("Yes", (senderAlert, args) =>
                    {
                        try
                        {
                            // Built from the signed-in officer at the moment Yes is tapped, and
                            // kept in a field on the activity.
                            sessionRequest = new SessionRequest
                            {
                                OfficerId = BusinessLogic.Shared.CurrentUser.Officer.OfficerId,
                                SessionId = BusinessLogic.Shared.CurrentUser.Officer.SessionId
                            };

                            // Shown before the request is made, and HandleServiceResults dismisses
                            // it through the dlgProgress field.
                            dlgProgress = new Utilities.CustomProgressDialog(this, "Logging you out...");
                            dlgProgress.ShowProgressDialog();

                            OfficerAccountController controller = new OfficerAccountController();
                            // Passing this activity as the delegate routes the reply to
                            // HandleServiceResults, which handles both success and failure.
                            controller.ProcessUserLogout(this, sessionRequest);

                        }
                        catch (Exception ex)
                        {
                            Dictionary<String, String> properties = new Dictionary<String, String>();
                            properties.Add("FileName", "HomeActivity.cs");
                            properties.Add("Method", "btnLogout.Click");
                            properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                        }
                    });

                    // A cancelable dialog can also be closed with the back key, which leaves the
                    // officer signed in.
                    alert.SetCancelable(true);
                    // Cancel only closes the dialog, and the session is left as it is.
                    alert.SetNegativeButton("Cancel", (sendAlert, args) =>
                    {
                        return;
                    });
                    alert.Show();
                };
            }
            catch (Exception e)
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("FileName", "HomeActivity.cs");
                properties.Add("Method", "OnCreate");
                properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, properties);
            }
            finally
            {
                // Runs whether or not OnCreate failed, so each creation of the screen is counted
                // under the environment-prefixed event name.
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("Method", "OnCreate");

                Analytics.TrackEvent(FennoMex.Common.AppConstants.Environment + " - HomeActivity.cs", properties);
            }
        }

        /// <summary>
        /// Back never closes the home screen directly, because base.OnBackPressed is not called.
        /// Instead the key offers the same logout confirmation as the logout button.
        /// </summary>
        public override void OnBackPressed()
        {
            try
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle(PopupMessage.LogoutTitle);
                alert.SetMessage(PopupMessage.LogoutMessage);
                alert.SetPositiveButton("Yes", (senderAlert, args) =>
                {
                    // Same request, progress dialog and controller call as the logout button's Yes
                    // handler.
                    sessionRequest = new SessionRequest
                    {
                        OfficerId = BusinessLogic.Shared.CurrentUser.Officer.OfficerId,
                        SessionId = BusinessLogic.Shared.CurrentUser.Officer.SessionId
                    };
                    dlgProgress = new Utilities.CustomProgressDialog(this, "Logging you out...");
                    dlgProgress.ShowProgressDialog();

                    OfficerAccountController controller = new OfficerAccountController();
                    controller.ProcessUserLogout(this, sessionRequest);
                });

                alert.SetCancelable(true);
                alert.SetNegativeButton("Cancel", (sendAlert, args) =>
                {
                    return;
                });
                alert.Show();
            }
            catch (Exception e)
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("FileName", "HomeActivity.cs");
                properties.Add("Method", "OnBackPressed");
                properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, properties);
            }
            finally
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("Method", "OnBackPressed");

                Analytics.TrackEvent(FennoMex.Common.AppConstants.Environment + " - HomeActivity.cs", properties);
            }
        }

        /// <summary>
        /// An explicit interface implementation, so it can be reached only through
        /// IServiceDelegate&lt;SessionResponse&gt; and not as a public member of the activity.
        /// </summary>
        void FennoMex.ServiceModel.IServiceDelegate<FennoMex.ServiceModel.Model.SessionResponse>.HandleServiceResults(FennoMex.ServiceModel.Model.SessionResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                // Null when no logout was started from this instance.
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }

                // A missing response and SessionUpdated false both count as failure. The caller's
                // message is shown, and the officer stays on this screen.
                if (resultRootObject == null || !resultRootObject.SessionUpdated)
                {
                    Alerter.ShowDialog(this, "Logout Failure", message);
                    return;
                }

                isSuccessfull = resultRootObject.SessionUpdated;
                // FinishAffinity closes this activity and the ones beneath it in the task, so back
                // from MainActivity does not return to them.
                StartActivity(typeof(MainActivity));
                FinishAffinity();
            }
            catch (Exception ex)
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("FileName", "HomeActivity.cs");
                properties.Add("Method", "SessionResponse");
                properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                Crashes.TrackError(ex, properties);

                // Any exception while handling the reply is shown to the user as the generic
                // network message.
                Alerter.ShowDialog(this, "Logout info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("Method", "SessionResponse");

                Analytics.TrackEvent(FennoMex.Common.AppConstants.Environment + " - HomeActivity.cs", properties);
            }
        }

        /// <summary>
        /// Android calls this on each touch, key or trackball event delivered to the activity, so
        /// every interaction restarts the TimeoutLogout timer.
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                Utilities.TimeoutLogout.ResetTimer();
            }
            catch (Exception e)
            {
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("FileName", "HomeActivity.cs");
                properties.Add("Method", "OnUserInteraction");
                properties.Add("Environment", FennoMex.Common.AppConstants.Environment);

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e, properties);
            }
            finally
            {
                // Because this runs on every interaction, an Analytics event is sent for each
                // touch or key press.
                Dictionary<String, String> properties = new Dictionary<String, String>();
                properties.Add("Method", "OnUserInteraction");

                Analytics.TrackEvent(FennoMex.Common.AppConstants.Environment + " - HomeActivity.cs", properties);
            }
        }

        /// <summary>
        /// Shows a placeholder notice. Its signature matches EventHandler, so it can be attached to
        /// a Click event.
        /// </summary>
        private void ComingSoon(object sender, EventArgs e)
        {
            Alerter.ShowDialog(this, "Info", "Coming Soon....");
        }
    }
}
