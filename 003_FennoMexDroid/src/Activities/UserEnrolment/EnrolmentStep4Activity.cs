/*
 * Runs an enrolment screen that collects applicant and officer signatures and then checks that the
 * applicant's profile photo matches a cropped face before moving on. OnCreate finds the views,
 * applies branding from the theme, stamps the signing time, fills the acceptance texts and wires
 * the click handlers. Tapping a signature image sets one of two flags in Shared and opens
 * SignatureActivity; on return, OnResume calls AddSignature, which uses that flag to draw the
 * saved base64 signature. The next button validates both signatures and runs ExecuteFaceMatch. The
 * outcome sets FaceVerified and sends the user to EnrolmentStep5Activity on a match, or to
 * ChooseOptionActivity otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Widget;
using FennoMex.BusinessLogic;
using FennoMex.BusinessLogic.CognitiveServices;
using FennoMex.BusinessLogic.CognitiveServices.Models;
using FennoMex.Common;
using FennoMex.Droid.Utilities;
using Plugin.Permissions;
using System.Threading.Tasks;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    /// <summary>
    /// Handling orientation and screen size changes here means rotating the device does not
    /// recreate the activity, so OnCreate does not run again and SignedDate and the wired handlers
    /// are kept.
    /// </summary>
    [Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class EnrolmentStep4Activity : Android.App.Activity
    {
        ImageView imgSubBanner { get; set; }
        ImageView imgApplicantSignature { get; set; }
        ImageView imgOfficerSignature { get; set; }
        Button btnNext { get; set; }

        TextView txtDateTop { get; set; }
        TextView txtDateBottom { get; set; }
        TextView txtApplicantAcceptText { get; set; }
        TextView txtOfficerAcceptText { get; set; }

        /// <summary>
        /// Captured once in OnCreate and shown in both date labels, so both read the same moment.
        /// </summary>
        DateTime SignedDate { get; set; }

        /// <summary>
        /// A new dialog is created on each next-button click that reaches the face match, and it is
        /// dismissed on both the failure and the success path.
        /// </summary>
        CustomProgressDialog dlgProgress { get; set; }

        Android.Net.Uri TakenImageUri { get; set; }
        /// <summary>
        /// Result channel of ExecuteFaceMatch: it is reset to empty at the start of each call and
        /// stays empty only when the faces matched.
        /// </summary>
        string ValidationMessage { get; set; }

        private static bool isMounted { get { return Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted); } }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.EnrolStep5Layout);
                imgSubBanner = FindViewById<ImageView>(Resource.Id.img_sub_page_icon);
                imgApplicantSignature = FindViewById<ImageView>(Resource.Id.img_applicant_signature);
                imgOfficerSignature = FindViewById<ImageView>(Resource.Id.img_officer_signature);
                btnNext = FindViewById<Button>(Resource.Id.btn_bottom_first);

                txtDateTop = FindViewById<TextView>(Resource.Id.txt_date_top);
                txtDateBottom = FindViewById<TextView>(Resource.Id.txt_date_bottom);
                txtApplicantAcceptText = FindViewById<TextView>(Resource.Id.txt_confirm_applicant);
                txtOfficerAcceptText = FindViewById<TextView>(Resource.Id.txt_confirm_officer);

                // The two theme checks are independent ifs; if the theme is neither, the banner
                // and button keep the layout's defaults.
                int themeId = Application.Context.ApplicationInfo.Theme;

                // qa environment
                if (themeId == Resource.Style.AppThemeQA)
                {
                    imgSubBanner.SetImageResource(Resource.Drawable.bannerQa);
                    btnNext.SetBackgroundResource(Resource.Drawable.qa_button);
                }
                //prod envoronment
                if (themeId == Resource.Style.AppThemeJALTAREX)
                {
                    imgSubBanner.SetImageResource(Resource.Drawable.banner_jaltarex_app);
                    btnNext.SetBackgroundResource(Resource.Drawable.jaltarex_button);
                }

                // DateTime.Now is local time, and ToString formats it with the current culture.
                SignedDate = DateTime.Now;

                txtDateTop.Text = SignedDate.ToString();
                txtDateBottom.Text = SignedDate.ToString();

                // Besides filling the texts, this clears both signature flags, so the first
                // OnResume after creation draws nothing until a signature screen has been opened.
                PopulateUserOfficerText();

                imgApplicantSignature.Click += (sender, e) =>
                {
                    // Exactly one flag is set true, so the signature screen and AddSignature know
                    // which of the two signatures is being captured.
                    Shared.IsApplicantSignature = true;
                    Shared.IsOfficerSignature = false;
                    var intent = new Intent(Application.Context, typeof(SignatureActivity));
                    StartActivity(intent);
                };

                imgOfficerSignature.Click += (sender, e) =>
                {
                    Shared.IsApplicantSignature = false;
                    Shared.IsOfficerSignature = true;
                    var intent = new Intent(Application.Context, typeof(SignatureActivity));
                    StartActivity(intent);
                };

                // The handler checks in this order: signatures present, both images present for
                // the face match, then the match result. Any failure returns before FaceVerified
                // is set to true.
                btnNext.Click += async (sender, e) =>
                {

                    string msg = string.Empty;
                    // Validation writes its result into msg by ref; any non-empty text stops the
                    // flow and is shown in a dialog.
                    Validation(ref msg);

                    if (!string.IsNullOrEmpty(msg))
                    {
                        Alerter.ShowDialog(this, "Info", msg);
                        return;
                    }

                    // execute face match here

                    if (!string.IsNullOrEmpty(Shared.UserEnrolRequest.PrimaryDocuments.ApplicantProfile) && !string.IsNullOrEmpty(Shared.CroppedFace))
                    {
                        // The face match runs only when the profile photo and the cropped face are
                        // both present as base64 strings.
                        dlgProgress = new CustomProgressDialog(this, "Processing...");
                        dlgProgress.ShowProgressDialog();

                        // ExecuteFaceMatch catches its own errors and reports only through
                        // ValidationMessage, so this await is not expected to throw.
                        await ExecuteFaceMatch();

                        if (!string.IsNullOrEmpty(this.ValidationMessage))
                        {
                            if (dlgProgress != null)
                            {
                                dlgProgress.dismissProgressDialog();
                            }
                            // On a failed match the message is not shown here; the user is routed
                            // to ChooseOptionActivity with FaceVerified set to false.
                            Shared.UserEnrolRequest.FaceVerified = false;

                            var introIntent = new Intent(Application.Context, typeof(ChooseOptionActivity));
                            StartActivity(introIntent);
                            return;
                        }
                    }
                    else
                    {
                        // When either image is missing, no dialog is shown and the face match is
                        // skipped entirely; this counts as not verified.
                        Shared.UserEnrolRequest.FaceVerified = false;

                        var introIntent = new Intent(Application.Context, typeof(ChooseOptionActivity));
                        StartActivity(introIntent);
                        return;
                    }

                    if (dlgProgress != null)
                    {
                        dlgProgress.dismissProgressDialog();
                    }
                    // Reached only after a match that left ValidationMessage empty.
                    Shared.UserEnrolRequest.FaceVerified = true;

                    var intent = new Intent(Application.Context, typeof(EnrolmentStep5Activity));
                    StartActivity(intent);
                };
            }
            catch (Exception ex)
            {
                // This catch covers only the setup code; exceptions thrown later inside the click
                // handlers are raised outside this try.
                var exceptionDict = new Dictionary<string, string>();
                exceptionDict.Add("FileName", "EnrolmentStep5Activity.cs");
                exceptionDict.Add("Method", "OnCreation");
                exceptionDict.Add("Environment", AppConstants.Environment);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, exceptionDict);
            }
            finally
            {
                // The finally block logs an analytics event on every OnCreate, whether or not
                // setup threw.
                var analyticsDict = new Dictionary<string, string>();
                analyticsDict.Add("Method", "OnCreation");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep5Activity.cs", analyticsDict);
            }
        }

        /// <summary>
        /// Checks run in order and the first missing item decides the message. For example, if
        /// Agreement is set with an empty ApplicantSignature and a filled OfficerSignature, the
        /// message is "Please add applicant Signature". If an exception occurs, its message becomes
        /// msg, so the caller still stops.
        /// </summary>
        private void Validation(ref string msg)
        {
            try
            {
                msg = string.Empty;

                if (Shared.UserEnrolRequest.Agreement == null)
                {
                    msg = "Please add signatures";
                    return;
                }


                if (string.IsNullOrEmpty(Shared.UserEnrolRequest.Agreement.ApplicantSignature))
                {
                    msg = "Please add applicant Signature";
                    return;
                }

                if (string.IsNullOrEmpty(Shared.UserEnrolRequest.Agreement.OfficerSignature))
                {
                    msg = "Please add Officer Signature";
                    return;
                }
            }
            catch (Exception ex)
            {
                var exceptionDict = new Dictionary<string, string>();
                exceptionDict.Add("FileName", "EnrolmentStep5Activity.cs");
                exceptionDict.Add("Method", "Validation");
                exceptionDict.Add("Environment", AppConstants.Environment);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, exceptionDict);
                msg = ex.Message;
            }
            finally
            {
                var analyticsDict = new Dictionary<string, string>();
                analyticsDict.Add("Method", "Validation");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep5Activity.cs", analyticsDict);
            }
        }

        /// <summary>
        /// The officer line uses the person's names when either of them is non-null, otherwise
        /// Shared.EOEmail. For FirstName "Ana" and LastName null, concatenation treats the null as
        /// empty and yields "I, Ana , hereby confirm…".
        /// </summary>
        private void PopulateUserOfficerText()
        {
            try
            {
                string empFirstName = "";
                string empLastName = "";
                if (Shared.PersonResponse.Person.FirstName != null || Shared.PersonResponse.Person.LastName != null)
                {
                    empFirstName = Shared.PersonResponse.Person.FirstName;
                    empLastName = Shared.PersonResponse.Person.LastName;
                }
                else
                {
                    empFirstName = Shared.EOEmail;
                    empLastName = "";
                }

                txtApplicantAcceptText.Text = "I, " + Shared.UserEnrolRequest.FirstName + " " + Shared.UserEnrolRequest.LastName + ", whose details are recorded herein, acknowledge that I have read, understood and accept the terms and conditions";

                txtOfficerAcceptText.Text = "I, " + empFirstName + " " + empLastName + ", hereby confirm that I have verified the identity of the above applicant";

                Shared.IsOfficerSignature = false;
                Shared.IsApplicantSignature = false;
            }
            catch (Exception ex)
            {
                var exceptionDict = new Dictionary<string, string>();
                exceptionDict.Add("FileName", "EnrolmentStep5Activity.cs");
                exceptionDict.Add("Method", "PopulateUserOfficerText");
                exceptionDict.Add("Environment", AppConstants.Environment);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, exceptionDict);

                // If anything used to build the texts throws, for example a null
                // Shared.PersonResponse, both lines show "Invalid" instead.
                txtOfficerAcceptText.Text = "Invalid";
                txtApplicantAcceptText.Text = "Invalid";
                return;
            }
            finally
            {
                var analyticsDict = new Dictionary<string, string>();
                analyticsDict.Add("Method", "PopulateUserOfficerText");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep5Activity.cs", analyticsDict);
            }
        }

        /// <summary>
        /// Base64 text is decoded into bytes and then into a bitmap. Only the signature whose flag
        /// is set and whose text is present is redrawn; the other image keeps whatever it showed
        /// before.
        /// </summary>
        private void AddSignature()
        {
            try
            {
                // With no Agreement yet, neither image is touched.
                if (Shared.UserEnrolRequest.Agreement == null)
                {
                    return;
                }

                // applicant signature
                if (Shared.IsApplicantSignature && !string.IsNullOrEmpty(Shared.UserEnrolRequest.Agreement.ApplicantSignature))
                {

                    byte[] bytes = Base64Converter.DecodeBytesFrom64(Shared.UserEnrolRequest.Agreement.ApplicantSignature);
                    Android.Graphics.Bitmap bitmapImage = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                    imgApplicantSignature.SetImageBitmap(bitmapImage);
                }

                // officer signature
                if (Shared.IsOfficerSignature && !string.IsNullOrEmpty(Shared.UserEnrolRequest.Agreement.OfficerSignature))
                {
                    byte[] bytes1 = Base64Converter.DecodeBytesFrom64(Shared.UserEnrolRequest.Agreement.OfficerSignature);
                    Android.Graphics.Bitmap bitmapImage1 = BitmapFactory.DecodeByteArray(bytes1, 0, bytes1.Length);
                    imgOfficerSignature.SetImageBitmap(bitmapImage1);
                }
            }
            catch (Exception ex)
            {
                var exceptionDict = new Dictionary<string, string>();
                exceptionDict.Add("FileName", "EnrolmentStep5Activity.cs");
                exceptionDict.Add("Method", "AddSignature");
                exceptionDict.Add("Environment", AppConstants.Environment);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, exceptionDict);
                return;
            }
            finally
            {
                var analyticsDict = new Dictionary<string, string>();
                analyticsDict.Add("Method", "AddSignature");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep5Activity.cs", analyticsDict);
            }
        }

        /// <summary>
        /// Both base64 images are decoded into memory streams and sent to
        /// FaceController.ExecuteFaceMatch. Four outcomes count as failure: an exception from the
        /// call, a null response, a null Data, or FaceIdenticalMatch being false. Each of these
        /// sets ValidationMessage. Decoding errors are caught by the outer handler, so the method
        /// reports rather than throws.
        /// </summary>
        private async Task ExecuteFaceMatch()
        {
            // Call Face API Verify
            this.ValidationMessage = string.Empty;

            FaceController _faceController = new FaceController();

            try
            {
                byte[] Image_ProfilePhoto = Base64Converter.DecodeBytesFrom64(Shared.UserEnrolRequest.PrimaryDocuments.ApplicantProfile);
                MemoryStream streamProfile = new MemoryStream(Image_ProfilePhoto);

                byte[] Image_CroppedFace = Base64Converter.DecodeBytesFrom64(Shared.CroppedFace);
                MemoryStream streamCroppedFace = new MemoryStream(Image_CroppedFace);

                // The using blocks dispose both streams on every early return as well as on
                // success.
                using (streamProfile)
                {
                    FennoMex.ServiceModel.Model.Base.ResponseModel<FaceMatchModel> response = null;

                    using (streamCroppedFace)
                    {

                        try
                        {
                            response = await _faceController.ExecuteFaceMatch(streamProfile, streamCroppedFace);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                            this.ValidationMessage = "Unable to verify your face.";
                            return;
                        }
                    }


                    if (response == null)
                    {
                        this.ValidationMessage = "Unable to verify your face.";
                        return;
                    }

                    // Data being null means the service answered with an error. Its own error text
                    // becomes the message shown here, or the general one when it has none.
                    if (response.Data == null)
                    {
                        this.ValidationMessage = string.IsNullOrEmpty(response.Result.Error) ? "Unable to verify your face." : response.Result.Error;
                        return;
                    }

                    // The service returned data, but it did not judge the two faces identical.
                    if (!response.Data.FaceIdenticalMatch)
                    {
                        this.ValidationMessage = "Unable to verify your face.";
                        return;
                    }



                    streamProfile.Close();
                    streamCroppedFace.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                this.ValidationMessage = "Unable to verify your face.";
                return;
            }
            finally
            {
                // Clears the controller reference on every exit path.
                _faceController = null;
            }
        }

        /// <summary>
        /// Runs again after returning from SignatureActivity, which is how a newly captured
        /// signature appears on this screen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            AddSignature();
        }

        /// <summary>
        /// Any touch or key press on this screen resets the inactivity logout timer.
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                FennoMex.Droid.Utilities.TimeoutLogout.ResetTimer();
            }
            catch (Exception ex)
            {
                var exceptionDict = new Dictionary<string, string>();
                exceptionDict.Add("FileName", "EnrolmentStep5Activity.cs");
                exceptionDict.Add("Method", "OnUserInteraction");
                exceptionDict.Add("Environment", AppConstants.Environment);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, exceptionDict);
            }
            finally
            {
                var analyticsDict = new Dictionary<string, string>();
                analyticsDict.Add("Method", "OnUserInteraction");
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep5Activity.cs", analyticsDict);
            }
        }
    }

}
