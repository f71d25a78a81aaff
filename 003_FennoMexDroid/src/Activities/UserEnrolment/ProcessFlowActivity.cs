/*
 * Shows the enrolment process screen in the app's theme and resets the shared enrolment state
 * before a new enrolment starts. OnCreate clears the session-specific parts of the static
 * Shared.UserEnrolRequest, Shared.ProductResponse and SessionObject.SessionImages. It then wires
 * the next button to open EnrolmentStep1Activity. Every user interaction restarts the inactivity
 * logout timer through TimeoutLogout. Errors in either method go to App Center Crashes, and each
 * call is logged as an Analytics event.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using FennoMex.Common;
using FennoMex.Droid.Utilities;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using FennoMex.BusinessLogic;
using FennoMex.ServiceModel.Model;
using Android.Graphics.Drawables;


namespace FennoMex.Droid.Activities.UserEnrolment
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProcessFlowActivity : Activity
    {

        private ImageView imgProcess { get; set; }
        private Button btnStep1Next { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activityprocessflow);

                imgProcess = FindViewById<ImageView>(Resource.Id.imgProcess);
                btnStep1Next = FindViewById<Button>(Resource.Id.btnStep1Next);

                // The theme is read from the application info, so it is the app-wide theme, not
                // one set on this activity. When it matches neither RedTheme nor BlueTheme, the
                // image and button keep whatever the layout gives them.
                int theme = Application.Context.ApplicationInfo.Theme;

                if (theme == Resource.Style.RedTheme)
                {
                    imgProcess.SetImageResource(Resource.Drawable.EnrolmentProcessRed);
                    btnStep1Next.SetBackgroundResource(Resource.Drawable.curvededittextred);
                }

                if (theme == Resource.Style.BlueTheme)
                {
                    imgProcess.SetImageResource(Resource.Drawable.EnrolmentProcess);
                    btnStep1Next.SetBackgroundResource(Resource.Drawable.curvededittextnew);
                }

                // An existing UserEnrolRequest is reused rather than replaced, so its other fields
                // carry over. Only the session, product response, agreement, supporting documents
                // and session images are reset here.
                if (Shared.UserEnrolRequest == null)
                    Shared.UserEnrolRequest = new UserEnrolmentRequest();

                // Throws if CurrentUser or its Officer is null. The catch then logs the error, and
                // because the click handler is attached further down, the next button does nothing
                // in that case.
                Shared.UserEnrolRequest.SessionId = Shared.CurrentUser.Officer.SessionId;
                Shared.ProductResponse = new ProductResponse();
                Shared.UserEnrolRequest.Agreement = new Agreement();
                // Signatures and location start as empty strings rather than null.
                Shared.UserEnrolRequest.Agreement.ApplicantSignature = string.Empty;
                Shared.UserEnrolRequest.Agreement.OfficerSignature = string.Empty;
                Shared.UserEnrolRequest.Agreement.Location = string.Empty;
                Shared.UserEnrolRequest.SecondaryDocuments = new List<SecondaryDocuments>();
                SessionObject.SessionImages = new List<string>();

                btnStep1Next.Click += delegate {
                    StartActivity(new Intent(Application.Context, typeof(EnrolmentStep1Activity)));
                };
            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "ProcessFlowActivity.cs" },
                    { "Method", "OnUserinteraction" },
                    { "Environment", AppConstants.Environment }
                };

                // Errors are only reported; the screen stays open with whatever setup succeeded
                // before the throw.
                Crashes.TrackError(ex, errorProperties);
            }
            finally
            {
                // Runs on success and failure alike, so one event is sent per OnCreate.
                Analytics.TrackEvent(AppConstants.Environment + " - " + "ProcessFlowActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "OnCreate"}
                });
            }
        }

        public override void OnUserInteraction()
        {
            try
            {
                // Android calls this for every touch, key or trackball event on the activity, so
                // any interaction pushes back the automatic logout.
                TimeoutLogout.ResetTimer();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "ProcessFlowActivity.cs" },
                    { "Method", "OnUserinteraction" },
                    { "Environment", AppConstants.Environment }
                };

                Crashes.TrackError(ex, errorProperties);
            }
            finally
            {
                // This sends an analytics event for every single interaction, not once per screen.
                Analytics.TrackEvent(AppConstants.Environment + " - " + "ProcessFlowActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "OnUserInteraction"}
                });
            }
        }

    }

}
