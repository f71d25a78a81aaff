/*
 * Shows the enrolment photo and, if there is one, the cropped face, skinned to the app theme, and
 * offers a pending button that sets the shared pending flag and opens EnrolmentStep5Activity.
 * OnCreate binds the views, applies the theme, calls FillImages, and then wires the click handler.
 * Both images come from base64 strings that earlier steps leave in SessionObject.EnrolUserUri and
 * Shared.CroppedFace. Each method reports failures to App Center Crashes with file, method and
 * environment metadata. Its finally block always logs an Analytics event, whether the work
 * succeeded or not.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Widget;
using FennoMex.ServiceModel.Model;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using FennoMex.BusinessLogic;
using FennoMex.Common;
using FennoMex.Droid.Utilities;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    [Activity(Label = "ChooseOptionActivity")]
    public class ChooseOptionActivity : Activity
    {
        /// <summary>
        /// View references are assigned only in OnCreate, so they stay null until SetContentView
        /// and the lookups have run.
        /// </summary>
        private ImageView imgUser { get; set; }
        private ImageView imgCropFace { get; set; }
        private Button btnPending { get; set; }
        private TextView txtDescription { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_option);

                imgUser = FindViewById<ImageView>(Resource.Id.img_user);
                imgCropFace = FindViewById<ImageView>(Resource.Id.img_crop_face);
                btnPending = FindViewById<Button>(Resource.Id.btn_pending);
                txtDescription = FindViewById<TextView>(Resource.Id.txt_description);

                // The theme comes from the application info, not from this activity. Only themes D
                // and M are handled, so any other theme keeps the layout's own images, colors and
                // button background.
                var currentTheme = Android.App.Application.Context.ApplicationInfo.Theme;

                switch (currentTheme)
                {
                    case Resource.Style.AppTheme_D:
                        imgUser.SetImageResource(Resource.Drawable.user_shadow_modd);
                        imgCropFace.SetImageResource(Resource.Drawable.user_shadow_modd);
                        txtDescription.SetTextColor(Color.Black);
                        btnPending.SetBackgroundResource(Resource.Drawable.btn_green_summit_modd);
                        break;
                    case Resource.Style.AppTheme_M:
                        imgUser.SetImageResource(Resource.Drawable.user_shadow_modm);
                        imgCropFace.SetImageResource(Resource.Drawable.user_shadow_modm);
                        txtDescription.SetTextColor(Color.Black);
                        btnPending.SetBackgroundResource(Resource.Drawable.btn_green_summit_modm);
                        break;


                }

                // FillImages writes into imgUser and imgCropFace, so it must run after they are
                // bound.
                FillImages();
                // The handler is attached last, so if anything above throws, the button stays on
                // screen but does nothing.
                btnPending.Click += BtnPending_Click;

            }
            catch (Exception exception)
            {
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "ChooseOptionActivity.cs" },
                        { "Method", "OnCreate" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
            }
            finally
            {
                // This runs on both success and failure, so each OnCreate call produces exactly
                // one Analytics event.
                string trackFileName = AppConstants.Environment + " - ChooseOptionActivity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "OnCreate");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }

        private void FillImages()
        {
            try
            {
                // The main photo is decoded first. If EnrolUserUri cannot be decoded, the catch is
                // reached before the crop is handled, and neither image changes from its theme
                // placeholder.
                byte[] data = Base64Converter.DecodeBytesFrom64(SessionObject.EnrolUserUri);

                // The cropped face is optional. A null or empty string skips it and leaves the
                // placeholder set by the theme switch.
                if (!string.IsNullOrEmpty(Shared.CroppedFace))
                {
                    byte[] cropData = Base64Converter.DecodeBytesFrom64(Shared.CroppedFace);
                    imgCropFace.SetImageBitmap(BitmapFactory.DecodeByteArray(cropData, 0, cropData.Length));
                }

                // This is set after the crop, so if decoding the crop throws, the main photo is
                // not shown either.
                imgUser.SetImageBitmap(BitmapFactory.DecodeByteArray(data, 0, data.Length));
            }
            catch (Exception exception)
            {
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "ChooseOptionActivity.cs" },
                        { "Method", "FillImages" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - ChooseOptionActivity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "FillImages");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }

        private void BtnPending_Click(object sender, EventArgs e)
        {
            try
            {
                // Shared.IsPending is static shared state that outlives this screen, so the next
                // activity and later steps can read it.
                Shared.IsPending = true;
                // This activity is not finished, so it stays on the back stack under step 5.
                StartActivity(new Intent(Application.Context, typeof(EnrolmentStep5Activity)));
            }
            catch (Exception exception)
            {
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "ChooseOptionActivity.cs" },
                        { "Method", "BtnPending_Click" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - ChooseOptionActivity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "BtnPending_Click");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }
    }
}
