/*
 * Captures a handwritten signature and stores it, JPEG-compressed and base64-encoded, in the
 * shared enrolment agreement. OnCreate builds a SignaturePadView and a themed SUBMIT button in
 * code and adds both to the signature_pad layout. Submit renders the pad to a bitmap and writes
 * the encoded result into ApplicantSignature or OfficerSignature, depending on
 * Shared.IsApplicantSignature. It then calls OnBackPressed to return to the calling screen.
 * Failures are reported to Crashes, and Analytics events are logged in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using FennoMex;
using FennoMex.BusinessLogic;
using static FennoMex.BusinessLogic.Shared;
using FennoMex.Common;
using FennoMex.Droid.Utilities;
using FennoMex.ServiceModel.Model;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Controls;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    [Activity(Label = "SignatureActivity")]

    public class SignatureActivity : Activity
    {
        /// <summary>
        /// The path is static, so it is computed once and shared by every instance. It points to
        /// signature.png in the app's Personal folder.
        /// </summary>
        static string FILE = System.Environment.GetFolderPath
            (System.Environment.SpecialFolder.Personal) + "/signature.png";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_signature);
                // Making the Java.IO.File object only wraps the path; nothing is created on disk
                // until CreateNewFile runs.
                var mFile = new Java.IO.File(FILE);

                var layout = FindViewById<LinearLayout>(Resource.Id.signature_pad);
                // Black strokes of width 3 on a white background. These colors match the colors
                // later passed to GetImage.
                var signature = new SignaturePadView(this)
                {
                    StrokeWidth = 3,
                    StrokeColor = Android.Graphics.Color.Black,
                    SignatureLineColor = Android.Graphics.Color.Black
                };
                signature.SetBackgroundColor(Android.Graphics.Color.White);
                signature.Caption.Text = "Please sign here";

                layout.SetGravity(GravityFlags.Center);

                var btnSubmit = new Android.Widget.Button(this);
                btnSubmit.Text = "SUBMIT";

                // Unlike the other screens, this switch has a default, so an unrecognised theme
                // gets the plain green button instead of none.
                var currentTheme = Android.App.Application.Context.ApplicationInfo.Theme;

                switch (currentTheme)
                {
                    case Resource.Style.AppTheme_M:
                        btnSubmit.SetBackgroundResource(Resource.Drawable.btn_green_summit_modm);
                        break;

                    case Resource.Style.AppTheme_D:
                        btnSubmit.SetBackgroundResource(Resource.Drawable.btn_green_summit_modd);
                        break;

                    default:
                        btnSubmit.SetBackgroundResource(Resource.Drawable.btn_green_summit);
                        break;
                }

                btnSubmit.SetTextColor(Color.ParseColor("#FFFFFF"));

                // ViewGroup.LayoutParams sizes are in pixels, so the pad is a fixed 1024 by 1000
                // area whatever the screen density. The pad is added before the button, so the
                // button comes after it in the layout.
                layout.AddView(signature, new ViewGroup.LayoutParams(1024, 1000));
                layout.AddView(btnSubmit);

                // This delegate runs later, outside OnCreate's try block, so the outer catch and
                // alert do not cover it. Its own catch reports the error and rethrows it.
                btnSubmit.Click += delegate {

                    try
                    {

                        // The bitmap is rendered with black strokes on white, matching the pad's
                        // colors.
                        Bitmap image = signature.GetImage(Color.Black, Color.White, false, true);

                        mFile.CreateNewFile();

                        // The caller must set IsApplicantSignature before opening this screen, and
                        // UserEnrolRequest.Agreement must be non-null. Otherwise the assignment
                        // throws and reaches the catch below.
                        if (Shared.IsApplicantSignature) {

                            // The bitmap is compressed to JPEG and then base64-encoded, so the
                            // agreement holds a string, not raw bytes.
                            UserEnrolRequest.Agreement.ApplicantSignature = Base64Converter.EncodeBytesTo64(MDPictureHelper.CompressToJPeg(image));

                        } else
                        {

                            UserEnrolRequest.Agreement.OfficerSignature = Base64Converter.EncodeBytesTo64(MDPictureHelper.CompressToJPeg(image));

                        }


                        // OnBackPressed is not overridden here, so the default behaviour closes
                        // this activity and returns to the screen that launched it.
                        OnBackPressed();
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        throw ex;
                    }
                };
            }
            catch (Exception exception)
            {
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "SignattureActivity.cs" },
                        { "Method", "OnCreate" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
                // The alert appears only when building the screen fails. Failures during submit
                // are handled in the click handler's catch.
                Alerter.ShowDialog(this, "Info", "Unable to process your signature.");
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - SignattureActivity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "OnCreate");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }

        }

        /// <summary>
        /// Returns PNG bytes for a bitmap. Returns null both for a null input and when compression
        /// throws, so callers must check for null.
        /// </summary>
        byte[] ImageToByteArray(Bitmap image)
        {
            try
            {
                if (image == null)
                {
                    return null;
                }

                byte[] bitArray;

                using (var byteArrayOutputStream = new MemoryStream())
                {
                    image.Compress(Bitmap.CompressFormat.Png, 100, byteArrayOutputStream);
                    // ToArray copies the stream's whole contents, whatever its position. The array
                    // is captured before the using block disposes the stream.
                    bitArray = byteArrayOutputStream.ToArray();
                    byteArrayOutputStream.Flush();
                }

                return bitArray;
            }
            catch (Exception exception)
            {
                var metadata = new Dictionary<string, string>() {

                        { "FileName", "SignatureActivity.cs" },
                        { "Method", "ImageToByteArray" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);

                return null;
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - SignattureActivity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "ImageToByteArray");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }

        /// <summary>
        /// Runs on every user interaction with this screen and restarts the logout timer, so
        /// signing slowly does not trigger a timeout logout.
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

                        { "FileName", "SignatureActivity.cs" },
                        { "Method", "OnUserInteraction" },
                        { "Environment", AppConstants.Environment }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, metadata);
            }
            finally
            {
                string trackFileName = AppConstants.Environment + " - SignattureActivity.cs";
                var eventProperties = new Dictionary<string, string>();

                eventProperties.Add("Method", "OnUserInteraction");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(trackFileName, eventProperties);
            }
        }
    }
}
