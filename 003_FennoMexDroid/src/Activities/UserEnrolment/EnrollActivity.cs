/*
 * Shows the last review step of a user enrolment: the captured profile photo, ID document and
 * cropped face, plus the entered identity details. Before anything is submitted, the enrolling
 * officer must confirm their own identity with a fresh camera photo. Data comes in from
 * Utilities.SessionObject and Shared through FillVerifyFields. The Next button leads to
 * TakeAPicture, and the camera's result arrives in OnActivityResult, which awaits
 * OfficerReAuthentication and reads its verdict only from ValidationMessage. After the officer
 * confirms, the activity passes itself as the delegate to UserEnrolmentController, whose callback
 * HandleServiceResults moves on to EnrolmentStep6Activity. The photo's MediaStore Uri travels from
 * TakeAPicture to OnActivityResult through App.PicUri, and most methods report exceptions to App
 * Center Crashes and send an Analytics event from their finally block.
 */
using Android.App;
using Result = Android.App.Result;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Provider;
using Android.Net;
using Android.Content;
using FennoMex.ServiceModel;
using System.Collections.Generic;
using Android.Graphics;
using FennoMex.BusinessLogic;
using Android.Views;
using Android.Graphics.Drawables;
using System.IO;
using System;
using FennoMex.BusinessLogic.CognitiveServices.Models;
using FennoMex.BusinessLogic.CognitiveServices;
using System.Threading.Tasks;
using System.Linq;
using FennoMex.Common;
using Android.Widget;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    /// <summary>
    /// Static holders for a file, a directory and a bitmap. Because they are static, one set of
    /// values is shared by the whole process and lasts across activity instances until something
    /// reassigns it.
    /// </summary>
    public static class AttachmentFile
    {
        public static Java.IO.File file { get; set; }
        public static Java.IO.File dir { get; set; }
        public static Bitmap bitmap { get; set; }
    }

    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnrolmentStep5Activity : AppCompatActivity, IServiceDelegate<UserEnrolmentResponse>
    {
        ImageView imgStepFiveBanner { get; set; }
        ImageView imgUserProfile { get; set; }
        ImageView imgUserIDDocument { get; set; }
        ImageView imgCroppedFace { get; set; }
        EditText txtIDNumber { get; set; }
        EditText txtFirstName { get; set; }
        EditText txtLastName { get; set; }
        EditText txtEmail { get; set; }
        EditText txtMobileNumber { get; set; }
        Button btnNext { get; set; }

        /// <summary>
        /// One field serves two dialogs: the face verification dialog in OnActivityResult and the
        /// enrolment dialog created after YES. HandleServiceResults dismisses whichever one was
        /// assigned last.
        /// </summary>
        Utilities.CustomProgressDialog dlgProgress { get; set; }

        /// <summary>
        /// Uri of the officer's photo from the latest camera result, or null after a cancelled
        /// capture. OfficerReAuthentication reads the image from it, and the finally block of
        /// OnActivityResult deletes that MediaStore row.
        /// </summary>
        global::Android.Net.Uri TakenImageUri { get; set; }

        /// <summary>
        /// Empty means officer verification passed; any text stops the flow and is shown to the
        /// officer. OfficerReAuthentication clears it at the start of each run, so an earlier
        /// failure cannot block a later attempt.
        /// </summary>
        string ValidationMessage { get; set; }

        /// <summary>
        /// True only when the external storage state is exactly MediaMounted; a read-only mount
        /// reports a different state and counts as false. TakeAPicture uses this to choose the
        /// external or internal MediaStore collection.
        /// </summary>
        static bool isMounted { get { return global::Android.OS.Environment.ExternalStorageState.Equals(global::Android.OS.Environment.MediaMounted); } }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.enrolment_step_5_enrol);

                //Hide the action bar
                if (ActionBar != null)
                    this.ActionBar.Hide();

                imgStepFiveBanner = FindViewById<ImageView>(Resource.Id.imgStepFiveBanner);
                imgUserProfile = FindViewById<ImageView>(Resource.Id.imgUserProfile);
                imgUserIDDocument = this.FindViewById<ImageView>(Resource.Id.imgUserIDDocument);
                imgCroppedFace = FindViewById<ImageView>(Resource.Id.imgCroppedFace);
                txtIDNumber = this.FindViewById<EditText>(Resource.Id.txtIDNumber);
                txtFirstName = FindViewById<EditText>(Resource.Id.txtFirstName);
                txtLastName = this.FindViewById<EditText>(Resource.Id.txtLastName);
                txtEmail = FindViewById<EditText>(Resource.Id.txtEmail);
                txtMobileNumber = FindViewById<EditText>(Resource.Id.txtMobileNumber);
                btnNext = this.FindViewById<Button>(Resource.Id.btnNext);

                // Holds the application's theme resource id, not a task. It is compared against
                // two known styles to pick banner, frame, text colour and button styling.
                var currentTask = Android.App.Application.Context.ApplicationInfo.Theme;

                // Any theme other than these two leaves the layout's own drawables and colours in
                // place.
                if (currentTask == Resource.Style.LockboxTheme)
                {
                    imgStepFiveBanner.SetImageResource(Resource.Drawable.step_5_lock);
                    imgCroppedFace.SetImageResource(Resource.Drawable.LockCroppedFrame);
                    txtIDNumber.SetTextColor(Color.Black);
                    txtFirstName.SetTextColor(Color.Black);
                    txtLastName.SetTextColor(Color.Black);
                    txtEmail.SetTextColor(Color.Black);
                    txtMobileNumber.SetTextColor(Color.Black);
                    btnNext.SetBackgroundResource(Resource.Drawable.btn_light_gray);
                }

                // Only one theme id can match, so at most one of the two branding blocks runs.
                if (currentTask == Resource.Style.AndroidTheme)
                {
                    imgStepFiveBanner.SetImageResource(Resource.Drawable.step_5_android);
                    imgCroppedFace.SetImageResource(Resource.Drawable.AndroidCroppedFrame);
                    txtIDNumber.SetTextColor(Color.Black);
                    txtFirstName.SetTextColor(Color.Black);
                    txtLastName.SetTextColor(Color.Black);
                    txtEmail.SetTextColor(Color.Black);
                    txtMobileNumber.SetTextColor(Color.Black);
                    btnNext.SetBackgroundResource(Resource.Drawable.btn_light_purple);
                }

              // FillVerifyFields is async void and is not awaited, but its body has no await, so
              // it finishes before the click handler below is attached. Its exceptions are caught
              // inside it, not by this method's catch.
              this.FillVerifyFields();

                // Tapping Next only shows the biometrics instructions; the camera opens only after
                // Go. Cancelling the dialog leaves the screen unchanged.
                btnNext.Click += (sender, e) =>
            {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle("Info");
                    alert.SetMessage(PopupMessage.EnrolmentOfficerBiometrics);
                    alert.SetPositiveButton("Go", (senderAlert, args) =>
                    {
                        // The button's sender and event args are passed on, but TakeAPicture does
                        // not read them.
                        TakeAPicture(sender, e);
                    });
                    alert.SetCancelable(true);
                    alert.Show();
                };
            }
            catch (Exception ex)
            {
                // Any exception during setup, such as a view id missing from the layout, is
                // reported here. The screen is then left partly initialised instead of crashing
                // the app.
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep4Activity.cs" }, { "Method", "OnCreate" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Runs on both success and failure, so every OnCreate sends exactly one analytics
                // event.
                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep4Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "OnCreate" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

        /// <summary>
        /// Fills the read-only review from session state: base64 images from
        /// Utilities.SessionObject and Shared.CroppedFace, and text from Shared.UserEnrolRequest.
        /// </summary>
        private async void FillVerifyFields()
        {
            try
            {
                //Decode the base64 images saved in the session.

                var enrolImageByteArray = Base64Converter.DecodeBytesFrom64(Utilities.SessionObject.EnrolUserUri);
                // If any decode or bitmap step throws, the catch skips everything after it. The
                // remaining images and all text fields then stay empty.
                var idDocumentBytes = Base64Converter.DecodeBytesFrom64(Utilities.SessionObject.IDImageUri);

                // The cropped face is optional; without it, the frame drawable set in OnCreate
                // stays visible.
                if (!string.IsNullOrEmpty(Shared.CroppedFace))
                {
                    var croppedFace = Base64Converter.DecodeBytesFrom64(Shared.CroppedFace);
                    imgCroppedFace.SetImageBitmap(BitmapFactory.DecodeByteArray(croppedFace, 0, croppedFace.Length));
                }

                // BitmapFactory.DecodeByteArray returns null for bytes that are not an image,
                // which leaves the view blank rather than throwing.
                imgUserProfile.SetImageBitmap(BitmapFactory.DecodeByteArray(enrolImageByteArray, 0, enrolImageByteArray.Length));
                imgUserIDDocument.SetImageBitmap(BitmapFactory.DecodeByteArray(idDocumentBytes, 0, idDocumentBytes.Length));

                // These fields only display the request; nothing in this activity writes edits
                // back to Shared.UserEnrolRequest.
                txtIDNumber.Text = Shared.UserEnrolRequest.IdentityNumber;
                txtFirstName.Text = Shared.UserEnrolRequest.FirstName;
                txtLastName.Text = Shared.UserEnrolRequest.LastName;
                txtEmail.Text = Shared.UserEnrolRequest.EmailAddress;
                txtMobileNumber.Text = Shared.UserEnrolRequest.MobileNumber;
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep4Activity.cs" }, { "Method", "FillVerifyFields" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep4Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "FillVerifyFields" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

        /// <summary>
        /// Opens the device camera for the officer's verification photo, and the result comes back
        /// through OnActivityResult.
        /// </summary>
        void TakeAPicture(object sender, EventArgs eventArgs)
        {
            try
            {
                var intent = new Intent(MediaStore.ActionImageCapture);
                // Inserts an empty image row and tells the camera to write the full-size photo
                // into it through ExtraOutput. The Uri is kept in App.PicUri because a camera
                // given ExtraOutput may return no data Uri, and OnActivityResult then falls back
                // to it.
                App.PicUri = ContentResolver.Insert(isMounted ? MediaStore.Images.Media.ExternalContentUri : MediaStore.Images.Media.InternalContentUri, new ContentValues());
                intent.PutExtra(MediaStore.ExtraOutput, App.PicUri);
                // Request code 0 is not checked in OnActivityResult, so any result delivered to
                // this activity is treated as this capture.
                StartActivityForResult(intent, 0);
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep5Activity.cs" }, { "Method", "TakeAPicture" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep5Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "TakeAPicture" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

        /// <summary>
        /// Points App._dir at a folder under the public Pictures directory and creates it, with any
        /// missing parents, if it is absent. Mkdirs' boolean result is not read, so App._dir is set
        /// whether or not the folder was made.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            try
            {
                App._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "CameraAppDemo");
                if (!App._dir.Exists())
                {
                    App._dir.Mkdirs();
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep5Activity.cs" }, { "Method", "CreateDirectoryForPictures" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep5Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "CreateDirectoryForPictures" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

        /// <summary>
        /// Returns true only when at least one activity with the default category handles the
        /// image-capture intent. An exception is reported and treated as no camera app (false).
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            try
            {
                Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                IList<Android.Content.PM.ResolveInfo> availableActivities = PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep5Activity.cs" }, { "Method", "IsThereAnAppToTakePictures" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
                return false;
            }
            finally
            {
                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep5Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "IsThereAnAppToTakePictures" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

        /// <summary>
        /// Handles the camera result: picks the photo Uri, verifies the officer's face against the
        /// stored officer image, then asks for confirmation before starting enrolment.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                // On success the returned data Uri wins; when the camera returned nothing, the row
                // pre-inserted by TakeAPicture holds the photo.
                if (resultCode == Result.Ok)
                {
                    if (data == null || data.Data == null)
                    {
                        TakenImageUri = App.PicUri;
                    }
                    else
                    {
                        TakenImageUri = data.Data;
                    }
                }
                else
                {
                    // A cancelled capture drops the blank MediaStore row and any earlier photo's Uri.
                    ContentResolver.Delete(App.PicUri, null, null);
                    TakenImageUri = null;
                }

                // Forces a full collection after the camera round trip, before the photo is
                // streamed for matching.
                System.GC.Collect();

                // Reached after a cancelled capture. The finally block still runs and dismisses
                // any earlier progress dialog.
                if (TakenImageUri == null || TakenImageUri == null)
                {
                    Alerter.ShowDialog(this, "Info", "Image not captured. Please try again.");
                    return;
                }

                // The progress dialog stays up across the await, while the face match call is in
                // flight.
                dlgProgress = new Utilities.CustomProgressDialog(this, "Processing Facial Biometrics...");
                dlgProgress.ShowProgressDialog();

                // Does not throw for a failed match; the outcome is read from ValidationMessage
                // just below.
                await OfficerReAuthentication();

                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();

                // Any text means verification failed, for example "Face does not match the face
                // registered to this account." The flow stops here and the officer must tap Next
                // again.
                if (!string.IsNullOrEmpty(ValidationMessage))
                {
                    Alerter.ShowDialog(this, "Info", ValidationMessage);
                    return;
                }

                // Show returns at once, so the finally block below runs while this dialog is still
                // open, not after YES or NO.
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle("Enroll User");
                alert.SetMessage("Are you sure you want to continue with this user enrolment?");
                alert.SetPositiveButton("YES", (senderAlert, args) =>
                {
                    // Marks the enrolment as no longer pending before the request is sent.
                    Shared.IsPending = false;

                    dlgProgress = new Utilities.CustomProgressDialog(this, "Enrolling the user...");
                    dlgProgress.ShowProgressDialog();

                    UserEnrolmentController enrolmentController = new UserEnrolmentController();
                    // Passes this activity as the IServiceDelegate, so the outcome arrives in
                    // HandleServiceResults, which dismisses this new progress dialog.
                    enrolmentController.ProcessUserEnrolment(this);
                });
                // NO only closes the dialog. The photo row has already been deleted, so a new
                // attempt starts again from Next and a fresh capture.
                alert.SetNegativeButton("NO", (senderAlert, args) => { });
                alert.SetCancelable(true);
                alert.Show();
               
            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks, this one reports without file and method
                // properties.
                Crashes.TrackError(ex);
            }
            finally
            {
                // At this point dlgProgress is the verification dialog; the enrolment dialog from
                // YES is created later and is not touched here.
                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();

                //Remove the captured image from the media store
                try
                {
                    // Deletes the officer photo from the MediaStore once matching is done. The
                    // photo is deleted whether verification passed or failed, and the analytics
                    // event below is sent only if the delete succeeds.
                    ContentResolver.Delete(TakenImageUri, null, null);
                    var analyticsEvent = AppConstants.Environment + " - EnrolmentStep5Activity.cs";
                    var properties = new Dictionary<string, string> { { "Method", "OnActivityResult" } };
                    Analytics.TrackEvent(analyticsEvent, properties);
                }
                catch (Exception ex)
                {
                    var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep5Activity.cs" }, { "Method", "OnActivityResult" }, { "Environment", AppConstants.Environment } };
                    Crashes.TrackError(ex, properties);
                }

            }
        }

        /// <summary>
        /// Callback from UserEnrolmentController. Success is judged only by a non-null response
        /// object; isSuccessfull is not read, and message is shown only on failure.
        /// </summary>
        void IServiceDelegate<UserEnrolmentResponse>.HandleServiceResults(UserEnrolmentResponse ResultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();

                // On failure the activity stays open, so the officer can read the service message
                // and retry.
                if (ResultRootObject == null)
                {
                    Alerter.ShowDialog(this, "Enrolment Failure", message);
                    return;
                }

                //Move to the next step
                StartActivity(new Intent(global::Android.App.Application.Context, typeof(EnrolmentStep6Activity)));
                // Finishing removes this step from the back stack, so Back from step 6 does not
                // return here.
                this.Finish();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep5Activity.cs" }, { "Method", "UserEnrolmentResponse" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep5Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "UserEnrolmentResponse" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

        /// <summary>
        /// Compares the officer's stored photo with the newly taken one through FaceController and
        /// records any failure in ValidationMessage. On success it leaves ValidationMessage empty.
        /// </summary>
        private async Task OfficerReAuthentication()
        {
            // Cleared first so the caller sees only this run's outcome.
            ValidationMessage = string.Empty;

            FaceController faceController = new FaceController();

            try
            {
                // A null officer image makes the MemoryStream constructor throw, which lands in
                // the outer catch with the generic message.
                byte[] imageBytes = Shared.CurrentUser.Officer.OfficerImage;

                MemoryStream streamDbImage = new MemoryStream(imageBytes);
                // Opening the photo can fail if the Uri no longer resolves; that also ends in the
                // outer catch.
                var takenImageStream = this.ContentResolver.OpenInputStream(TakenImageUri);

                // The using blocks dispose both streams on every early return below.
                using (streamDbImage)
                {
                    ResponseModel<FaceMatchModel> responseMatch = null;

                    using (takenImageStream)
                    {
                        try
                        {
                            // A failure inside the match call is logged to the console only, not
                            // to Crashes, and is treated as "Unable to verify your face."
                            responseMatch = await faceController.ExecuteFaceMatch(streamDbImage, takenImageStream);
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex);
                            ValidationMessage = "Unable to verify your face.";
                            return;
                        }
                    }
                    // A null response and a failed call give the same message to the officer.
                    if (responseMatch == null)
                    {
                        ValidationMessage = "Unable to verify your face.";
                        return;
                    }

                    if (responseMatch.Data == null)
                    {
                        // With no match data, the service's own error text is shown to the officer;
                        // without one, the general message, so the flow still stops.
                        ValidationMessage = string.IsNullOrEmpty(responseMatch.Result.Error) ? "Unable to verify your face." : responseMatch.Result.Error;
                        return;
                    }

                    // Only an identical-face result lets the enrolment continue; any other result
                    // sets the mismatch text.
                    if (!responseMatch.Data.FaceIdenticalMatch)
                    {
                        ValidationMessage = "Face does not match the face registered to this account.";
                        return;
                    }

                    //Close the streams
                    streamDbImage.Close();
                    // Reached only when the faces match; the failure paths rely on the using
                    // blocks to close the streams.
                    takenImageStream.Close();
                }

            }
            catch (Exception ex)
            {
                // Any other failure, including a null Result on a response with no Data, ends up
                // here with the generic message.
                ValidationMessage = "Unable to verify your face.";
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep5Activity.cs" }, { "Method", "OfficerReAuthentication" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Drops the controller reference, and one analytics event is sent per verification
                // attempt.
                faceController = null;

                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep5Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "OfficerReAuthentication" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

        //This part will reset the time of user interaction
        public override void OnUserInteraction()
        {
            // Android calls this for every touch, key or trackball event sent to the activity. The
            // timeout is reset and an analytics event is sent on each interaction.
            try
            {
                //Once a user clicks on a button we reset the time of action.
                Utilities.TimeoutLogout.ResetTimer();
            }
            catch (Exception ex)
            {
                // A failed timer reset is only reported; the user's input is still handled
                // normally.
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep4Activity.cs" }, { "Method", "OnUserInteraction" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                var analyticsEvent = AppConstants.Environment + " - EnrolmentStep4Activity.cs";
                var properties = new Dictionary<string, string> { { "Method", "OnUserInteraction" } };
                Analytics.TrackEvent(analyticsEvent, properties);
            }
        }

    }

}
