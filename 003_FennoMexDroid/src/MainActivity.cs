/*
 * Runs the officer login screen: it checks the typed credentials, signs in through a service
 * controller, then requires a camera photo that passes face detection or face matching before the
 * photo is uploaded and the user moves on. The steps are chained through callbacks. Each
 * controller is handed this activity and answers through the matching HandleServiceResults, so
 * login leads to a person lookup and the camera, the camera result leads to the face check and an
 * upload, and the upload reply opens the next screen. State crosses these steps through static
 * holders such as Shared, SessionObject, AppConstants and App, and through the dlgProgress,
 * TakenImageUri and ValidationMessage fields, so the order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Result = Android.App.Result;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Java.IO;

using FennoMex.BusinessLogic;
using FennoMex.BusinessLogic.CognitiveServices;
using FennoMex.BusinessLogic.CognitiveServices.Models;
using FennoMex.Common;
using FennoMex.Common.Validation;
using FennoMex.Droid.Activities.UserAccount;
using FennoMex.Droid.Utilities;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Essentials;

using Android.Graphics;
using Environment = Android.OS.Environment;
using ExifInterface = Android.Media.ExifInterface;
using Orientation = Android.Content.Res.Orientation;
using Permission = Plugin.Permissions.Abstractions.Permission;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Person = FennoMex.ServiceModel.Model.Person;
using Rect = Android.Graphics.Rect;
using Uri = Android.Net.Uri;

namespace FennoMex.Droid
{
    /// <summary>
    /// The activity is locked to portrait. Three of the reply handlers are explicit interface
    /// implementations, reachable only through an IServiceDelegate reference, while the
    /// PersonResponse handler is public.
    /// </summary>
    [Activity(Label = "FennoMex", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : CustomActivity, IServiceDelegate<LoginResponse>, IServiceDelegate<DocumentResponse>, IServiceDelegate<SessionResponse>, IServiceDelegate<PersonResponse>
    {
        private ImageView logoImage { get; set; }
        private ImageView iconImage { get; set; }
        private Button btnLogin { get; set; }
        private Button btnSettings { get; set; }
        private EditText txtUserName { get; set; }
        private EditText txtPassword { get; set; }
        /// <summary>
        /// Location of the photo being processed. OnActivityResult sets it from the camera's reply
        /// or from App.PicUri, both face checks and the upload read it, and its MediaStore row is
        /// deleted at the end.
        /// </summary>
        private Uri TakenImageUri { get; set; }
        private LoginRequest loginRequest { get; set; }

        /// <summary>
        /// Shared by every step: whichever dialog was last assigned here is the one the next reply
        /// handler dismisses, so a reply that arrives late can close a dialog shown by a later
        /// step.
        /// </summary>
        private CustomProgressDialog dlgProgress { get; set; }
        /// <summary>
        /// True when external storage is mounted; LaunchCameraIntent then creates the photo row in
        /// the external MediaStore images table, otherwise in the internal one.
        /// </summary>
        private static bool isMounted => Environment.ExternalStorageState.Equals(Environment.MediaMounted);

        /// <summary>
        /// Result of the latest face check: empty means the check passed, and any other text is
        /// shown to the user and stops the upload. Both face methods set it to empty before they
        /// start.
        /// </summary>
        private string ValidationMessage { get; set; }

        /// <summary>
        /// Runs before OnCreate, so Shared.DeviceId is already filled when HandleLogin copies it
        /// into the request.
        /// </summary>
        public MainActivity()
        {
            GetDeviceId();
        }

        /// <summary>
        /// Builds the screen and its shared state in a fixed order: layout and Essentials setup,
        /// view lookup, ClearProperties, ReadFile, branding, then handlers and permissions. Because
        /// it is async void, only exceptions raised inside this try, including those from the
        /// awaited permission check, are caught here.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_main);
                // Xamarin.Essentials needs this activity registered before its platform and
                // permission calls are used; its permission replies are forwarded in
                // OnRequestPermissionsResult.
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);

                btnSettings = FindViewById<Button>(Resource.Id.btnSettings);
                logoImage = FindViewById<ImageView>(Resource.Id.logoImage);
                iconImage = FindViewById<ImageView>(Resource.Id.iconImage);
                txtUserName = FindViewById<EditText>(Resource.Id.txtUsername);
                txtPassword = FindViewById<EditText>(Resource.Id.txtPassword);
                btnLogin = FindViewById<Button>(Resource.Id.btnLogin);

                // Resets the shared login state before ReadFile sets the service address, so each
                // new instance of this screen starts with no officer, person or documents left
                // from an earlier login.
                ClearProperties();
                ReadFile();

                // The application theme picks the branding; a theme matching neither style keeps
                // the layout's default images and settings button.
                var theme = Application.Context.ApplicationInfo.Theme;
                if (theme == Resource.Style.CustomerAppTheme)
                {
                    logoImage.SetImageResource(Resource.Drawable.corporate_logo);
                    btnLogin.SetBackgroundResource(Resource.Drawable.login_btn);
                    btnSettings.Visibility = ViewStates.Gone;
                }
                if (theme == Resource.Style.AppTheme)
                {
                    logoImage.SetImageResource(Resource.Drawable.enrol_logo2);
                    iconImage.SetImageResource(Resource.Drawable.enrolment_icon);
                    btnLogin.SetBackgroundResource(Resource.Drawable.enrola_login_btn);
                    btnSettings.SetBackgroundResource(Resource.Drawable.enrola_settings_btn);
                }

                // Registers this activity with TimeoutLogout, whose timer OnUserInteraction resets
                // on every touch.
                TimeoutLogout.parent = this;

                btnSettings.Click += BtnSettings_Click;
                btnLogin.Click += HandleLogin;

                // A new screen starts with login available; HandleLogin disables the button while
                // a login is in flight.
                if (!btnLogin.Enabled)
                {
                    btnLogin.Enabled = true;
                }

                // The permissions plugin finds the running activity through CurrentActivity, so
                // this must run before CheckPermissionAsync below.
                CrossCurrentActivity.Current.Init(this, savedInstanceState);

                await CheckPermissionAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "OnCreate" },
                    {"Environment", AppConstants.Environment }
                });

                // Any setup failure, including a failed permission request, ends with the generic
                // network error dialog.
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                // Runs whether setup succeeded or failed, so every creation of the screen is
                // recorded.
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "OnCreate" }
                });
            }
        }

        /// <summary>
        /// Opens the settings screen. The button is hidden under CustomerAppTheme.
        /// </summary>
        private void BtnSettings_Click(object sender, EventArgs e)
        {
            try
            {
                StartActivity(new Intent(Application.Context, typeof(Activities.SettingsActivity)));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"FileName", "MainActivity.cs" },
                        {"Method", "BntSettings_Click" },
                        {"Environment", AppConstants.Environment }
                    });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "BtnSettings_Click" }
                });
            }
        }

        /// <summary>
        /// Re-enables the login button when the user comes back here. Returning from the camera
        /// also passes through this method, so the button is usable again after the photo result
        /// has been handled.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                if (!btnLogin.Enabled)
                {
                    btnLogin.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "OnUserInteraction" },
                    {"Environment", AppConstants.Environment }
                });
            }
        }


        /// <summary>
        /// Builds an identifier as manufacturer, model and serial joined by " - "; for example
        /// values A, B and C give "A - B - C". It is set each time the activity is constructed.
        /// </summary>
        private void GetDeviceId()
        {
            try
            {
                Shared.DeviceId = Build.Manufacturer + " - "
                + Build.Model + " - "
                + Build.Serial;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"FileName", "MainActivity.cs" },
                        {"Method", "DeviceID" },
                        {"Environment", AppConstants.Environment }
                    });
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                // On the first construction this runs before ReadFile, so the event name uses
                // whatever Environment held at that point.
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "GetDeviceId" }
                });
            }
        }
        /// <summary>
        /// Loads the service address and environment name. The file holds two fields separated by
        /// '|'; for example "X|Y" gives ServiceURL X and Environment Y. Without the file, a
        /// built-in environment and base address are used and ServiceURL becomes the base address
        /// plus "api/".
        /// </summary>
        private void ReadFile()
        {
            try
            {
                if (System.IO.File.Exists(AppConstants.fileName))
                {
                    string json = System.IO.File.ReadAllText(AppConstants.fileName);
                    // A file with no '|' yields one element, so reading values[1] throws after
                    // ServiceURL is already set; the catch logs it and Environment keeps its
                    // previous value.
                    var values = json.Split('|');
                    // Only ServiceURL comes from the file; BaseURL is set only in the default
                    // branch.
                    AppConstants.ServiceURL = values[0];
                    AppConstants.Environment = values[1];
                }
                else
                {
                    AppConstants.Environment = "WELLEREX";
                    AppConstants.BaseURL = "https://enrolment-service.example/EnrolmentAppService/";
                    AppConstants.ServiceURL = AppConstants.BaseURL + "api/";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "ReadFile" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "ReadFile" }
                });
            }
        }

        /// <summary>
        /// Each touch or key press on this screen restarts the inactivity timer registered in
        /// OnCreate.
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                TimeoutLogout.ResetTimer();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "OnUserInteraction" },
                    {"Environment", AppConstants.Environment }
                });
            }
        }

        /// <summary>
        /// Replaces every shared login and enrolment object with an empty one, clears the three
        /// session image strings, and resets the TCAATL, TCAeSign and HasViewedTC flags to false,
        /// so later screens do not start with values from a previous officer.
        /// </summary>
        private void ClearProperties()
        {
            try
            {
                Shared.CurrentUser = new LoginResponse();
                Shared.PersonModel = new PersonResponseModel();
                Shared.PersonResponse = new PersonResponse();
                // The nested Person and document objects are created as well, so code that reads
                // Shared.PersonResponse.Person or the enrolment document lists finds empty objects
                // instead of null.
                Shared.PersonResponse.Person = new Person();
                Shared.UserEnrolRequest = new UserEnrolmentRequest();
                Shared.UserEnrolRequest.PrimaryDocuments = new PrimaryDocuments();
                Shared.UserEnrolRequest.SecondaryDocuments = new List<SecondaryDocuments>();
                SessionObject.OfficerAuthUri = null;
                SessionObject.EnrolUserUri = null;
                SessionObject.IDImageUri = null;

                Shared.TCAATL = false;
                Shared.TCAeSign = false;
                Shared.HasViewedTC = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "ClearProperties" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "ClearProperties" }
                });
            }
        }

        /// <summary>
        /// Starts a login. The button is disabled first so repeated taps cannot send several
        /// requests, and every early exit re-enables it. The camera check runs before the field
        /// checks, since a successful login continues straight into a camera capture. On success
        /// the controller replies through the LoginResponse handler, which closes the dialog shown
        /// here.
        /// </summary>
        private void HandleLogin(object sender, EventArgs e)
        {
            try
            {
                btnLogin.Enabled = false;
                if (!IsThereAnAppToTakePictures())
                {
                    Alerter.ShowDialog(this, "Authentication Failed", "Unable to process Facial Authentication. Please try again later.");
                    btnLogin.Enabled = true;
                    return;
                }
                // The username must be an email address; an empty field is rejected before
                // Validation.IsEmail is called.
                if (string.IsNullOrEmpty(txtUserName.Text) || !Validation.IsEmail(txtUserName.Text))
                {
                    Alerter.ShowDialog(this, "Info", "Please enter valid Username");
                    btnLogin.Enabled = true;
                    return;
                }
                if (string.IsNullOrEmpty(txtPassword.Text))
                {
                    Alerter.ShowDialog(this, "Info", "Please enter Password");
                    btnLogin.Enabled = true;
                    return;
                }

                // DeviceId comes from the constructor, and the assembly name and version from
                // AppConstants; all are sent with the credentials.
                loginRequest = new LoginRequest()
                {
                    UserName = txtUserName.Text,
                    Password = txtPassword.Text,
                    AssemblyName = AppConstants.AssemblyName,
                    AssemblyVersion = AppConstants.AssemblyVersion,
                    DeviceId = Shared.DeviceId
                };

                dlgProgress = new CustomProgressDialog(this, "Logging you in...");
                dlgProgress.ShowProgressDialog();

                OfficerAccountController controller = new OfficerAccountController();
                controller.ProcessUserLogin(this, loginRequest);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                   {"FileName", "MainActivity.cs" },
                   {"Method", "HandleLogin" },
                   {"Environment", AppConstants.Environment }
                });
                // The dialog may not exist yet if the failure happened before it was created,
                // hence the null-conditional call.
                dlgProgress?.dismissProgressDialog();
                btnLogin.Enabled = true;
                Alerter.ShowDialog(this, "Login Fail", "Unable to log you in. Please try again.");
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "HandleLogin" }
                });
            }
        }

        /// <summary>
        /// Handles a session update reply. A null reply, or one whose SessionUpdated is false,
        /// shows the service message under a logout heading; on success nothing else is done.
        /// </summary>
        void IServiceDelegate<SessionResponse>.HandleServiceResults(SessionResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }
                if (resultRootObject == null || !resultRootObject.SessionUpdated)
                {
                    Alerter.ShowDialog(this, "Logout Failure", message);
                    return;
                }

                isSuccessfull = resultRootObject.SessionUpdated;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "SessionResponse" },
                    {"Environment", AppConstants.Environment }
                });
                Alerter.ShowDialog(this, "Logout info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "SessionResponse" }
                });
            }
        }

         /// <summary>
         /// Continues after a sign-in reply. A null reply, or one without an Officer, counts as
         /// failure and re-enables login. Otherwise it stores the officer, the typed email and the
         /// token pair, asks PersonController for the officer's person record, and opens the camera
         /// at once without waiting for that record, which arrives later in the PersonResponse
         /// handler.
         /// </summary>
         void IServiceDelegate<LoginResponse>.HandleServiceResults(LoginResponse ResultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }

                if (ResultRootObject == null || ResultRootObject.Officer == null)
                {
                    Alerter.ShowDialog(this, "Login Failure", message);
                    btnLogin.Enabled = true;
                    return;
                }

                //Set Signed on User who will enrol and/or collect
                Shared.CurrentUser = ResultRootObject;
                Shared.EOEmail = txtUserName.Text;
                AppConstants.AuthToken = ResultRootObject.AccessToken;
                AppConstants.AuthType = ResultRootObject.TokenType;

                PersonController personController = new PersonController();
                personController.ReturnPerson(this, Shared.CurrentUser.Officer.PersonId.ToString());
                // The master client is set to the same fixed code for every officer who signs in
                // here.
                Shared.MasterClient = "RALMEFEN";

                // The photo comes back in OnActivityResult, which carries the login on.
                LaunchCameraIntent();

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "LoginResponse" },
                    {"Environment", AppConstants.Environment }
                });
                Alerter.ShowDialog(this, "Login info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "LoginResponse" }
                });
            }
        }

        /// <summary>
        /// Final step of a login, reached after the photo upload. A failed upload shows a retry
        /// message. Otherwise photos in the CameraAppDemo folder are cleared, and the app opens the
        /// change-password screen when the typed password equals the literal Password1, or else
        /// calls TimeoutLogout.TimedOut and opens HomeActivity.
        /// </summary>
        void IServiceDelegate<DocumentResponse>.HandleServiceResults(DocumentResponse ResultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }
                if (!isSuccessfull)
                {
                    Alerter.ShowDialog(this, "Info", "Unable to complete your login. Please try again.");
                    return;
                }
                // Errors while clearing leftover photos are ignored, so that a failure here does
                // not stop the navigation below.
                try
                {
                    MDPictureHelper.ClearTakenPhotos("CameraAppDemo");
                }
                catch (Exception) { }

                // The comparison reads the text still in the password field, so the field must
                // keep its value until the upload reply arrives.
                if (txtPassword.Text == "Password1")
                {
                    Intent intent = new Intent(Application.Context, typeof(Activities.UserAccount.ChangePasswordActivity));
                    // SingleTop reuses the target activity if it is already at the top of the
                    // stack instead of stacking a second copy.
                    intent.AddFlags(ActivityFlags.SingleTop);
                    StartActivity(intent);
                }
                else
                {
                    TimeoutLogout.TimedOut();
                    Intent intent = new Intent(Application.Context, typeof(HomeActivity));
                    intent.AddFlags(ActivityFlags.SingleTop);
                    StartActivity(intent);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "DocumentResponse" },
                    {"Environment", AppConstants.Environment }
                });
                Alerter.ShowDialog(this, "Login info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "DocumentResponse" }
                });
            }
        }

        /// <summary>
        /// Creates an empty MediaStore image row, keeps its address in App.PicUri and hands it to
        /// the camera app as the output location, so the full-size photo is written there. The
        /// request code 0 is not checked in OnActivityResult.
        /// </summary>
        private void LaunchCameraIntent()
        {
            try
            {
                var intent = new Intent(MediaStore.ActionImageCapture);
                App.PicUri = this.ContentResolver.Insert(isMounted ?
                   Android.Provider.MediaStore.Images.Media.ExternalContentUri
                   : Android.Provider.MediaStore.Images.Media.InternalContentUri, new ContentValues());
                intent.PutExtra(MediaStore.ExtraOutput, App.PicUri);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivityForResult(intent, 0);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                   {"FileName", "MainActivity.cs" },
                   {"Method", "LaunchCameraIntent" },
                   {"Environment", AppConstants.Environment }
                });
                // A failure here re-enables login and shows the same message as a failed
                // HandleLogin.
                btnLogin.Enabled = true;
                Alerter.ShowDialog(this, "Login Fail", "Unable to log you in. Please try again.");
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "LaunchCamera" }
                });
            }
        }

        /// <summary>
        /// Builds the path CameraAppDemo under the shared Pictures folder, keeps it in App._dir,
        /// and creates it with any missing parents if it does not exist. The same folder name is
        /// cleared in the DocumentResponse handler.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            try
            {
                App._dir = new Java.IO.File(
                    Environment.GetExternalStoragePublicDirectory(
                        Environment.DirectoryPictures), "CameraAppDemo");
                if (!App._dir.Exists())
                {
                    App._dir.Mkdirs();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "CreateDirectoryForPictures" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "CreateDirectoryForPictures" }
                });
            }
        }

        /// <summary>
        /// Returns true when at least one activity can handle an image capture intent;
        /// MatchDefaultOnly limits the query to activities that accept implicit intents. An
        /// exception counts as no camera app, and the finally block still logs the event after
        /// either return.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            try
            {
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                var availableActivities = PackageManager.QueryIntentActivities(
                    intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                   {"FileName", "MainActivity.cs" },
                   {"Method", "IsThereAnAppToTakePictures" },
                   {"Environment", AppConstants.Environment }
                });
                return false;
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "IsThereAnAppToTakePictures" }
                });
            }
        }

        /// <summary>
        /// Receives the camera result and drives the rest of the login. Canceled removes the empty
        /// row created in LaunchCameraIntent and stops. Ok takes the photo from the intent's data
        /// when the camera returned one, otherwise from App.PicUri, and SaveImage keeps a base64
        /// copy. Then the face check runs, and only when ValidationMessage is empty is the photo
        /// decoded, turned upright, compressed and uploaded, with the reply going to the
        /// DocumentResponse handler.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                if (resultCode == Result.Canceled)
                {
                    ContentResolver.Delete(App.PicUri, null, null);
                    return;
                }
                // Any result code other than Ok or Canceled skips both branches and leaves
                // TakenImageUri as it was.
                if (resultCode == Result.Ok)
                {
                    if (data == null || data.Data == null)
                    {
                        TakenImageUri = App.PicUri;
                        SaveImage(App.PicUri);
                    }
                    else
                    {
                        TakenImageUri = data.Data;
                        SaveImage(data.Data);
                    }
                }

                base.OnActivityResult(requestCode, resultCode, data);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "OnActivityResult" },
                    {"Environment", AppConstants.Environment }
                });
            }

            // Reached only when the result was not Canceled, since the return above ends the
            // method; the collection frees memory from SaveImage's bitmaps before the next decode.
            GC.Collect();

            // Without a photo address there is nothing to check, so the user is asked to take the
            // picture again.
            if (TakenImageUri == null || TakenImageUri == null)
            {
                Alerter.ShowDialog(this, "Info", "Theres a problem with the picture taken. Please try again.");
                return;
            }
            dlgProgress = new CustomProgressDialog(this, "Processing your facial biometrics");
            dlgProgress.ShowProgressDialog();

            // An officer with no stored image is treated as a first-time login and gets face
            // detection only; otherwise the new photo is matched against the stored one.
            if (Shared.CurrentUser.Officer.OfficerImage == null || Shared.CurrentUser.Officer.OfficerImage == null)
            {
                await ProcessFacialBiometricsFirstTimeLogin();
            }
            else
            {
                await ProcessFacialBiometrics();
            }

            // A non-empty message means the face check failed: the photo row is deleted, the
            // message is shown and nothing is uploaded.
            if(!string.IsNullOrEmpty(ValidationMessage))
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }
                ContentResolver.Delete(TakenImageUri, null, null);
                Alerter.ShowDialog(this, "Info", ValidationMessage);
                return;
            }

            try
            {
                using (Stream stream = this.ContentResolver.OpenInputStream(TakenImageUri))
                {
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    // Same sample size as in SaveImage: an ImageScale of 25 gives 100 / 25 = 4, so
                    // width and height are decoded at a quarter, a sixteenth of the pixels.
                    // BitmapFactory rounds a sample size down to a power of two, and a zero scale
                    // makes this line throw into the catch below.
                    int i = (int)Math.Round((decimal)(100 / AppConstants.ApplicationSettings.ImageScale));
                    options.InSampleSize = i;
                    // Rgb565 uses two bytes per pixel instead of four and has no alpha, halving
                    // the memory of the decoded photo.
                    options.InPreferredConfig = Bitmap.Config.Rgb565;
                    options.InDither = false;
                    options.InPurgeable = true;
                    options.InInputShareable = true;

                    Bitmap newBitmap;
                    String orientation;
                    // The EXIF orientation is read from its own stream, so the decode below gets a
                    // stream that starts at the beginning of the file.
                    using (Stream orientationStream = this.ContentResolver.OpenInputStream(TakenImageUri))
                    {
                        var exif = new ExifInterface(orientationStream);
                        orientation = exif.GetAttribute(ExifInterface.TagOrientation);
                        orientationStream.Close();
                    }

                    using (Bitmap _bitmap = BitmapFactory.DecodeStream(stream, null, options))
                    {
                        using (newBitmap = MDPictureHelper.RotateImage(_bitmap, orientation))
                        {
                            DocumentRequest documentRequest = new DocumentRequest
                            {
                                SessionId = Shared.CurrentUser.Officer.SessionId,
                                DocumentType = DocumentTypes.Officer,
                                ImageData = MDPictureHelper.CompressToJPeg(newBitmap),
                                IsLogin = true
                            };
                            // The server keeps this photo as the officer's image; the app's copy follows it.
                            Shared.CurrentUser.Officer.OfficerImage = documentRequest.ImageData;

                            // The reply arrives in the DocumentResponse handler, which dismisses
                            // the progress dialog shown above.
                            DocumentController documentController = new DocumentController();
                            documentController.CreateDocument(this, documentRequest);

                        }
                    }
                    newBitmap = null;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "OnActivityResult" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                // The photo row is deleted whether or not the upload was sent. The inner try keeps
                // a delete failure inside this async void method, where an escaping exception
                // would not be caught by any caller.
                try
                {
                    ContentResolver.Delete(TakenImageUri, null, null);
                    Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                    {
                        { "Method", "OnActivityResult" }
                    });
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"FileName", "MainActivity.cs" },
                        {"Method", "OnActivityResult" },
                        {"Environment", AppConstants.Environment }
                    });
                }
            }
        }

        /// <summary>
        /// Decodes the photo at the given address, rotates it using its EXIF orientation,
        /// compresses it to JPEG and keeps the base64 text in SessionObject.OfficerAuthUri. A
        /// failure is only logged, so the login goes on without that copy.
        /// </summary>
        private void SaveImage(Uri uri)
        {
            try
            {
                // Runs a full collection, then the pending finalizers, then a second collection,
                // so objects released by finalizers are reclaimed too before the large decode.
                System.GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
                GC.WaitForPendingFinalizers();
                System.GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);

                BitmapFactory.Options options = new BitmapFactory.Options();
                int i = (int)Math.Round((decimal)(100 / AppConstants.ApplicationSettings.ImageScale));
                options.InSampleSize = i;
                options.InPreferredConfig = Bitmap.Config.Rgb565;
                options.InDither = false;
                options.InPurgeable = true;
                options.InInputShareable = true;

                Bitmap _bitmap, newBitmap;
                String orientation;
                using (Stream orientationStream = this.ContentResolver.OpenInputStream(uri))
                {
                    var exif = new ExifInterface(orientationStream);
                    orientation = exif.GetAttribute(ExifInterface.TagOrientation);
                    orientationStream.Close();
                }

                using (Stream stream = this.ContentResolver.OpenInputStream(uri))
                {
                    using (_bitmap = BitmapFactory.DecodeStream(stream, null, options))
                    {
                        stream.Close();
                        using (newBitmap = MDPictureHelper.RotateImage(_bitmap, orientation))
                        {
                            string bitmapString = Base64Converter.EncodeBytesTo64(MDPictureHelper.CompressToJPeg(newBitmap));
                            SessionObject.OfficerAuthUri = bitmapString;

                            // Recycle frees the native pixel memory at once; the using blocks
                            // dispose the same bitmaps afterwards.
                            _bitmap.Recycle();
                            newBitmap.Recycle();
                        }
                    }
                }
                _bitmap = null;
                newBitmap = null;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "SaveImage" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "SaveImage" }
                });
            }
        }

        /// <summary>
        /// Face check for an officer with no stored image: the photo must contain a detectable face
        /// and no glasses. It reports through ValidationMessage rather than by throwing; any
        /// exception, a null Glasses value among them, becomes the generic network error text.
        /// </summary>
        private async Task ProcessFacialBiometricsFirstTimeLogin()
        {
            ValidationMessage = string.Empty;
            FaceController faceController = new FaceController();
            try
            {
                using (Stream takenImageStream = this.ContentResolver.OpenInputStream(TakenImageUri))
                {
                    ResponseModel<FaceDetectionModel> faceDetectionDataResult = null;
                    ResponseModel<FaceDetectionModel> faceDetectionResultModel = await faceController.ExecuteFaceDetection(takenImageStream, "");
                    faceDetectionDataResult = faceDetectionResultModel;
                    if (faceDetectionDataResult.Data == null)
                    {
                        // When detection returns no data, the service's error text is shown if
                        // there is any, otherwise a default message.
                        ValidationMessage = string.IsNullOrEmpty(faceDetectionDataResult.Result.Error) ? "Unable to verify your face." : faceDetectionDataResult.Result.Error;
                        return;
                    }

                    // Removing "NoGlasses" leaves an empty string only for that value: "NoGlasses"
                    // passes, while "ReadingGlasses" stays unchanged and produces "Please remove
                    // your ReadingGlasses".
                    if (faceDetectionDataResult.Data.Glasses.Replace("NoGlasses", "") != "")
                    {
                        ValidationMessage = "Please remove your " + faceDetectionDataResult.Data.Glasses;
                        // Only this failure path re-enables the login button within the face
                        // checks.
                        btnLogin.Enabled = true;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ValidationMessage = PopupMessage.GenericNetworkErrorMessage;
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "ProcessFacialBiometricsFirstTimeLogin" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "ProcessFacialBiometricsFirstTimeLogin" }
                });
                faceController = null;
            }
        }

        /// <summary>
        /// Face check for an officer with a stored image: the stored bytes and the new photo go to
        /// ExecuteFaceMatch, and the check passes only if the reply reports an identical match.
        /// Every failure, whether an exception, a null reply, missing data or a mismatch, leaves a
        /// message in ValidationMessage.
        /// </summary>
        private async Task ProcessFacialBiometrics()
        {
            ValidationMessage = string.Empty;
            FaceController faceController = new FaceController();
            try
            {
                byte[] dbImageStream = Shared.CurrentUser.Officer.OfficerImage;
                MemoryStream streamDbImage = new MemoryStream(dbImageStream);
                // The stacked using blocks dispose both streams on the early returns below as
                // well.
                using (streamDbImage)
                using (Stream takenImageStream = this.ContentResolver.OpenInputStream(TakenImageUri))
                {
                    //Match images
                    ResponseModel<FaceMatchModel> faceMatchResultModel = null;
                    // A failing match call is written to the console instead of crash reporting,
                    // unlike the exceptions caught by the outer catch, though both give the same
                    // message.
                    try
                    {
                        faceMatchResultModel = await faceController.ExecuteFaceMatch(streamDbImage, takenImageStream);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e);
                        ValidationMessage = "Unable to verify your face.";
                        return;
                    }
                    takenImageStream.Close();

                    if(faceMatchResultModel == null)
                    {
                        ValidationMessage = "Unable to verify your face.";
                        return;
                    }
                    if(faceMatchResultModel.Data == null)
                    {
                        // Uses the same fallback as first-time detection: the service's error text
                        // if present, else the default message.
                        ValidationMessage = string.IsNullOrEmpty(faceMatchResultModel.Result.Error) ? "Unable to verify your face." : faceMatchResultModel.Result.Error;
                        return;
                    }
                    if(!faceMatchResultModel.Data.FaceIdenticalMatch)
                    {
                        ValidationMessage = "Face does not match the face registered to this account.";
                        return;
                    }
                    streamDbImage.Close();
                }
            }
            catch (Exception ex)
            {
                ValidationMessage = "Unable to verify your face.";
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "ProcessFacialBiometrics" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "ProcessFacialBiometrics" }
                });
                faceController = null;
            }
        }

        /// <summary>
        /// Override Permission Check
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Hands the results to Xamarin.Essentials first so its pending permission requests can
            // complete, then to the base activity.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Check Permission
        /// </summary>
        /// <returns></returns>
        async Task CheckPermissionAsync()
        {
            // Checks storage, photos, camera and location, then asks for each one not yet granted,
            // awaiting each request in turn in the order photos, storage, camera, location, so at
            // most one system prompt is open at a time. The updated statuses stay local to this
            // method.
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            var galleryStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var locationStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

            if (galleryStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                // The result map may lack the key, in which case the earlier status is kept.
                if (results.ContainsKey(Permission.Photos))
                    galleryStatus = results[Permission.Photos];
            }
            if (storageStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                if (results.ContainsKey(Permission.Storage))
                    storageStatus = results[Permission.Storage];
            }
            if (cameraStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                if (results.ContainsKey(Permission.Camera))
                    cameraStatus = results[Permission.Camera];
            }
            if (locationStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                if (results.ContainsKey(Permission.Location))
                    locationStatus = results[Permission.Location];
            }
        }

        /// <summary>
        /// Receives the person record requested in the LoginResponse handler. A null or failed
        /// reply returns silently and keeps the empty PersonResponse set by ClearProperties; a good
        /// one replaces it. This reply can arrive while the camera or the face check is running, so
        /// the dialog it dismisses may be a later one held in dlgProgress.
        /// </summary>
        public void HandleServiceResults(PersonResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }

                if (resultRootObject == null || !isSuccessfull)
                {
                    return;
                }

                Shared.PersonResponse = resultRootObject;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "MainActivity.cs" },
                    {"Method", "PersonResponse" },
                    {"Environment", AppConstants.Environment }
                });
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - MainActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "PersonResponse" }
                });
            }
        }
    }
}
