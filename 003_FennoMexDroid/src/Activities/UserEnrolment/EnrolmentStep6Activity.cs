/*
 * Final enrolment summary screen. It shows the enrolled details read-only, with a banner chosen
 * from the theme and UserEnrolRequest.FaceVerified. OnCreate binds the views, fills the text
 * fields from the shared UserEnrolRequest, wires Finish and then shows the photo through
 * FillImage. Finish wipes the session images and the request fields, so the next enrolment starts
 * blank, and then goes to HomeActivity. Back is disabled, and every user interaction resets the
 * logout timer. As elsewhere, each method reports failures to Crashes and logs an Analytics event
 * in its finally block.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using static FennoMex.BusinessLogic.Shared;
using FennoMex.Common;
using FennoMex.Droid.Utilities;
using FennoMex.ServiceModel.Model;
using ZXing;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    [Activity(ScreenOrientation =ScreenOrientation.Portrait)]
    public class EnrolmentStep6Activity : Activity
    {
        private ImageView imgStepSixBanner { get; set; }
        private ImageView imgUserProfile { get; set; }
        private TextView txtIDNumber { get; set; }
        private TextView txtFirstName { get; set; }
        private TextView txtLastname { get; set; }
        private TextView txtEmail { get; set; }
        private TextView txtMobileNumber { get; set; }
        private Button btnFinish { get; set; }

        private CustomProgressDialog dlgProgress { get; set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                // Create your application here
                SetContentView(Resource.Layout.activity_enrolmentStep6);

                imgStepSixBanner = FindViewById<ImageView>(Resource.Id.step_six_banner);
                imgUserProfile = FindViewById<ImageView>(Resource.Id.img_user_profile);
                txtIDNumber = FindViewById<TextView>(Resource.Id.txt_idnumber);
                txtFirstName = FindViewById<TextView>(Resource.Id.txt_firstname);
                txtLastname = FindViewById<TextView>(Resource.Id.txt_lastname);
                txtEmail = FindViewById<TextView>(Resource.Id.txt_email);
                txtMobileNumber = FindViewById<TextView>(Resource.Id.txt_mobilenumber);
                btnFinish = FindViewById<Button>(Resource.Id.btn_finish);


                // The action bar can be absent under some themes, so it is hidden only when it
                // exists.
                if (ActionBar != null)
                    ActionBar.Hide();

                // This sets the default pending banner first; the theme switch below may replace
                // it. Example: with theme D and FaceVerified false, this sets the modl image, then
                // the D case overwrites it with the modd pending image. Under other themes a
                // verified user keeps the layout's default banner.
                if (!UserEnrolRequest.FaceVerified)
                {
                    imgStepSixBanner.SetImageResource(Resource.Drawable.step_six_pending_modl);
                }



                // Only themes M and D get branded banners, black text and a themed Finish button.
                // Other themes keep the layout defaults.
                var currentTheme = Android.App.Application.Context.ApplicationInfo.Theme;
                switch (currentTheme)
                {
                    case Resource.Style.AppTheme_M:

                        if (!UserEnrolRequest.FaceVerified)
                        {
                            imgStepSixBanner.SetImageResource(Resource.Drawable.step_six_pending_modm);
                        }
                        else
                        {
                            imgStepSixBanner.SetImageResource(Resource.Drawable.step_six_approved_modm);
                        }



                        txtIDNumber.SetTextColor(Color.Black);
                        txtFirstName.SetTextColor(Color.Black);
                        txtLastname.SetTextColor(Color.Black);
                        txtEmail.SetTextColor(Color.Black);
                        txtMobileNumber.SetTextColor(Color.Black);
                        btnFinish.SetBackgroundResource(Resource.Drawable.btn_green_summit_modm);
                        break;
                    case Resource.Style.AppTheme_D:

                        if (!UserEnrolRequest.FaceVerified)
                        {
                            imgStepSixBanner.SetImageResource(Resource.Drawable.step_six_pending_modd);
                        }
                        else
                        {
                            imgStepSixBanner.SetImageResource(Resource.Drawable.step_six_approved_modd);
                        }



                        txtIDNumber.SetTextColor(Color.Black);
                        txtFirstName.SetTextColor(Color.Black);
                        txtLastname.SetTextColor(Color.Black);
                        txtEmail.SetTextColor(Color.Black);
                        txtMobileNumber.SetTextColor(Color.Black);
                        btnFinish.SetBackgroundResource(Resource.Drawable.btn_green_summit_modd);
                        break;
                }

                // UserEnrolRequest is reached through the static import of Shared and must already
                // be filled by earlier steps. Null values show as empty fields.
                txtIDNumber.Text = UserEnrolRequest.IdentityNumber;
                txtEmail.Text = UserEnrolRequest.EmailAddress;
                txtLastname.Text = UserEnrolRequest.LastName;
                txtFirstName.Text = UserEnrolRequest.FirstName;
                txtMobileNumber.Text = UserEnrolRequest.MobileNumber;

                // Disable the text box so that it can't be edited
                txtEmail.Enabled = false;
                txtIDNumber.Enabled = false;
                txtLastname.Enabled = false;
                txtFirstName.Enabled = false;
                txtMobileNumber.Enabled = false;

                // Order matters here: clear the images, reset every request field, open Home, then
                // Finish. This screen then leaves the back stack, and the next enrolment finds no
                // leftover data.
                btnFinish.Click += (sender, e) => {

                    //added null and count check
                    if (SessionObject.SessionImages != null && SessionObject.SessionImages.Count > 0)
                        SessionObject.SessionImages.Clear();

                    // Agreement is set to null here. SignatureActivity writes into
                    // UserEnrolRequest.Agreement, so a new Agreement must be assigned before the
                    // signature screen runs again.
                    UserEnrolRequest.PrimaryDocuments = null;
                    UserEnrolRequest.SecondaryDocuments = null;
                    UserEnrolRequest.Agreement = null;

                    UserEnrolRequest.ClientId = null;
                    UserEnrolRequest.ClientProductId = null;
                    UserEnrolRequest.FirstName = null;
                    UserEnrolRequest.LastName = null;
                    UserEnrolRequest.IdentityNumber = null;
                    UserEnrolRequest.EmailAddress = null;
                    UserEnrolRequest.MobileNumber = null;
                    // FaceVerified goes back to false, so the next enrolment's summary shows the
                    // pending banner unless it is verified again.
                    UserEnrolRequest.FaceVerified = false;

                    StartActivity(typeof(HomeActivity));
                    Finish();
                };


                // This runs after the handler is wired. If an earlier step throws, the catch is
                // reached and the photo is not shown.
                FillImage();
            }
            catch (Exception exception)
            {
                // App Center files reports under these literal FileName strings, so search by this
                // value rather than by the class name.
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "EnrolmentStep7Activity.cs" },
                        { "Method", "OnCreate" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - EnrolmentStep7Activity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "OnCreate");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }

        private void FillImage()
        {
            try
            {
                // The same base64 photo string as on the option screen. A decode failure is
                // reported and leaves the image view unchanged.
                byte[] data = Base64Converter.DecodeBytesFrom64(SessionObject.EnrolUserUri);
                imgUserProfile.SetImageBitmap(BitmapFactory.DecodeByteArray(data, 0, data.Length));
            }
            catch (Exception exception)
            {
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "EnrolmentStep7Activity.cs" },
                        { "Method", "FillImage" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - EnrolmentStep7Activity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "FillImage");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }


        /// <summary>
        /// Empty on purpose: back does nothing, so the only way off this screen is the Finish
        /// button.
        /// </summary>
        public override void OnBackPressed()
        {
            // Disable the back button
        }

        /// <summary>
        /// Android calls this on every touch or key event while this activity is in front. The
        /// logout timer restarts each time, and an Analytics event is logged per interaction.
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                TimeoutLogout.ResetTimer();
            }
            catch (Exception exception)
            {
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "EnrolmentStep7Activity.cs" },
                        { "Method", "OnUserInteraction" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - EnrolmentStep7Activity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "OnUserInteraction");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }
    }
}
