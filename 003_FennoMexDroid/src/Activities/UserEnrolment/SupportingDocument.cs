/*
 * Lets the user photograph labelled supporting documents during enrolment. The capture button asks
 * for a label, then opens a camera app that writes into a new MediaStore entry whose URI is kept
 * in App.PicUri. OnActivityResult picks the image URI and SaveImage decodes a downsampled, rotated
 * bitmap. SaveImage stores it as base64 JPEG in the grid's list and in
 * UserEnrolRequest.SecondaryDocuments, and the MediaStore entry is then deleted. The
 * secondaryDocuments field carries the label from the dialog to SaveImage and is cleared after
 * each save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Result = Android.App.Result;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static FennoMex.BusinessLogic.Shared;
using FennoMex.Common;
using FennoMex.Droid.Adapters;
using Document = FennoMex.Droid.Adapters.Document;
using FennoMex.Droid.Utilities;
using FennoMex.ServiceModel.Model;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    [Activity(Label = "SupportingDocument", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SupportingDocument : Activity
    {
        private TextView txtView1;
        private TextView txtView2;
        private TextView txtView3;
        private TextView txtView4;
        private TextView txtView5;
        private View view;
        private TextView txtNextToButton;

        GridView gridView;
        Button btnCapture;
        Button btnNext;
        CustomGridviewAdapter adapter;
        /// <summary>
        /// Backing list shared with the adapter; SaveImage appends to it and item clicks index into
        /// it by grid position.
        /// </summary>
        JavaList<Document> supportingDocs;
        Document document;
        /// <summary>
        /// Holds the record for the next capture: the OK handler sets its caption, SaveImage fills
        /// in data and type, adds it to the enrolment request and then sets this field to null.
        /// </summary>
        SecondaryDocuments secondaryDocuments;
        /// <summary>
        /// Kept as a field so the OK handler built in BtnCapture_Click can dismiss its own dialog;
        /// it is assigned before the dialog is shown, so it is set by the time OK can be tapped.
        /// </summary>
        AlertDialog dialog;

        /// <summary>
        /// Image entry to delete once OnActivityResult finishes; being a property, it keeps its
        /// value from one camera result to the next.
        /// </summary>
        private Android.Net.Uri TakenImageUri { get; set; }

        /// <summary>
        /// True when the external storage state equals "mounted"; LaunchCameraIntent then inserts
        /// into the external image collection, otherwise into the internal one.
        /// </summary>
        private static bool isMounted { get { return Android.OS.Environment.ExternalStorageState.Equals("mounted"); } }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Activity_SupportingDocument);

            txtView1 = FindViewById<TextView>(Resource.Id.txtView1);
            txtView2 = FindViewById<TextView>(Resource.Id.txtView2);
            txtView3 = FindViewById<TextView>(Resource.Id.txtView3);
            txtView4 = FindViewById<TextView>(Resource.Id.txtView4);
            txtView5 = FindViewById<TextView>(Resource.Id.txtView5);
            view = FindViewById<View>(Resource.Id.view);
            txtNextToButton = FindViewById<TextView>(Resource.Id.idTxtNextToButton);
            gridView = FindViewById<GridView>(Resource.Id.idGridview);
            btnCapture = FindViewById<Button>(Resource.Id.btnCapture);
            btnNext = FindViewById<Button>(Resource.Id.btnNext);

            // Recolors the header texts and the Next button only when the application theme is
            // GreenTheme; other themes keep the layout's colors.
            if (this.ApplicationInfo.Theme == Resource.Style.GreenTheme)
            {
                txtView1.SetBackgroundColor(Android.Graphics.Color.ParseColor("#4f008c"));
                txtView2.SetTextColor(Android.Graphics.Color.ParseColor("#4f008c"));
                txtView3.SetTextColor(Android.Graphics.Color.ParseColor("#ff365e"));
                txtView4.SetTextColor(Android.Graphics.Color.ParseColor("#4f008c"));
                txtNextToButton.SetTextColor(Android.Graphics.Color.ParseColor("#4f008c"));
                txtView5.SetBackgroundColor(Android.Graphics.Color.ParseColor("#ff365e"));
                btnNext.SetBackgroundResource(Resource.Drawable.greenButtonDrawable);
            }

            // Create an instance of our SecondaryDocuments object
            secondaryDocuments = new SecondaryDocuments();

            //Create an instance of our list
            supportingDocs = new JavaList<Document>();

            // Create an instance of our CustomGridAdapter class
            // Passing the list of SupportingDocs to the adapter
            adapter = new CustomGridviewAdapter(supportingDocs, this);

            // Set our adapter to gridview
            gridView.Adapter = adapter;

            // Handlers are attached once here; the capture button leads to the label dialog, then
            // the camera, then OnActivityResult.
            btnCapture.Click += BtnCapture_Click;
            gridView.ItemClick += gridView_ItemClick;
            btnNext.Click += BtnNext_Click;

                      
            //Get Camera Permissions on Load
            CrossCurrentActivity.Current.Init(this,savedInstanceState);
            // Plugin.Permissions finds the activity through CrossCurrentActivity, so the Init call
            // above must run before this request.
            await CheckPermissionAsync();
        }
        
        private void BtnCapture_Click(object sender, EventArgs e)
        {
            try
            {
                LayoutInflater layoutInflater = LayoutInflater.From(this);
                View promptView = layoutInflater.Inflate(Resource.Layout.prompts2, null);
                AlertDialog.Builder alertDialogBuilder = new AlertDialog.Builder(this);
               
                alertDialogBuilder.SetView(promptView);

                EditText textLabel = promptView.FindViewById<EditText>(Resource.Id.etTextLabel);  
                
                TextView btnOk = promptView.FindViewById<TextView>(Resource.Id.ok);
                // The caption is stored before the empty check, so an empty label leaves an empty
                // caption on the record while the dialog stays open with an error until text is
                // entered.
                btnOk.Click += (b, d) =>
                {
                    if (secondaryDocuments == null)
                    {
                        secondaryDocuments = new SecondaryDocuments();
                    }

                    secondaryDocuments.DocumentCaption = textLabel.Text;

                    if (string.IsNullOrEmpty(textLabel.Text))
                    {
                        textLabel.SetError("Please enter a label", null);
                        return;
                    }
                    dialog.Dismiss();

                    // The camera is launched only once a non-empty label has been given.
                    LaunchCameraIntent();
                };

                alertDialogBuilder.SetCancelable(true);

                dialog = alertDialogBuilder.Create();
                dialog.Show();
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Opens the next enrolment step; the captured documents are not passed in the intent but
        /// were already added to UserEnrolRequest.SecondaryDocuments by SaveImage.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            try
            {
                StartActivity(new Intent(Android.App.Application.Context, typeof(EnrolmentStep2Activity)));
            }
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "BtnNext_Click" },
                        { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
            }
            finally
            {
                string page = AppConstants.Environment + " - SupportingDocument.cs";
                var props = new Dictionary<string, string>();
                props.Add("Method", "BtnNext_Click");
                Analytics.TrackEvent(page, props);
            }
        }

        /// <summary>
        /// Shows the Name of the tapped document; e.Position indexes supportingDocs, the same list
        /// the adapter displays.
        /// </summary>
        private void gridView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // pop up a toast of the clicked item however always pop up toast over the top of your current view
                // and not over the top of an alert dialog that is open

                Toast.MakeText(this, supportingDocs[e.Position].Name, ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "gridView_ItemClick" },
                        { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
            }
            finally
            {
                string page = AppConstants.Environment + " - SupportingDocument.cs";
                var props = new Dictionary<string, string>();
                props.Add("Method", "gridView_ItemClick");
                Analytics.TrackEvent(page, props);
            }
        }

        /// <summary>
        /// Forwards the permission result to Xamarin.Essentials so its pending permission requests
        /// can complete, then to the base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Requests permissions only when Camera is not yet granted, and then asks for Camera and
        /// Storage together; exceptions are tracked rather than thrown, so OnCreate continues
        /// either way.
        /// </summary>
        async Task CheckPermissionAsync()
        {            
            try
            {
                var storagestatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                if (storagestatus != PermissionStatus.Granted)
                {
                    var storageresults = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    storagestatus = storageresults[Permission.Camera];
                }
            }
            
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "CheckStoragePermissionAsync" },
                        { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
            }
            finally
            {
                string page = AppConstants.Environment + " - SupportingDocument.cs";
                var props = new Dictionary<string, string>();
                props.Add("Method", "CheckStoragePermissionsAsync");
                Analytics.TrackEvent(page, props);
            }
        }

        private void LaunchCameraIntent()
        {
            try
            {

                Intent intent = new Intent(MediaStore.ActionImageCapture);
                // Inserting empty ContentValues creates a blank image entry and returns its URI;
                // the camera app writes the photo there through ExtraOutput.
                App.PicUri = ContentResolver.Insert(isMounted ? MediaStore.Images.Media.ExternalContentUri : MediaStore.Images.Media.InternalContentUri, new ContentValues());
                intent.PutExtra(MediaStore.ExtraOutput, App.PicUri);
                intent.AddFlags(ActivityFlags.SingleTop);
                // Request code 0; OnActivityResult does not check the request code.
                StartActivityForResult(intent, 0);
            }
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "LaunchCameraIntent" },
                        { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
            }
            finally
            {
                string page = AppConstants.Environment + " - SupportingDocument.cs";
                var props = new Dictionary<string, string>();
                props.Add("Method", "LaunchCamera");
                Analytics.TrackEvent(page, props);
            }
        }

        /// <summary>
        /// Builds a CameraAppDemo folder under the public Pictures directory and stores it in
        /// App._dir; Mkdirs also creates any missing parent folders.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            try
            {
                App._dir = new Java.IO.File(
                    Android.OS.Environment.GetExternalStoragePublicDirectory(
                        Android.OS.Environment.DirectoryPictures), "CameraAppDemo");
                if (!App._dir.Exists())
                {
                    App._dir.Mkdirs();
                }
            }
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "CreateDirectoryForPictures" },
                        { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
            }
            finally
            {
                string page = AppConstants.Environment + " - SupportingDocument.cs";
                var props = new Dictionary<string, string>();
                props.Add("Method", "CreateDirectoryForPictures");
                Analytics.TrackEvent(page, props);
            }
        }

        /// <summary>
        /// Returns true when at least one activity can handle the image-capture intent with
        /// MatchDefaultOnly, and false on an exception; the finally block logs the event after the
        /// return value is computed, on both paths.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            try
            {

                Intent intent = new Intent(MediaStore.ActionImageCapture);
                IList<Android.Content.PM.ResolveInfo> availableActivities =
                    this.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "IsThereAnAppToTakePictures" },
                        { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
                return false;
            }
            finally
            {
                string page = AppConstants.Environment + " - SupportingDocument.cs";
                var props = new Dictionary<string, string>();
                props.Add("Method", "IsThereAnAppToTakePictures");
                Analytics.TrackEvent(page, props);
            }
        }

        /// <summary>
        /// Canceled only marks App.PicUri for deletion; Ok saves the image from the result's data
        /// URI, or from App.PicUri when there is none. Any other result code sets nothing, so
        /// TakenImageUri keeps its earlier value, or null on the first call.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                try
                {
                    // Returning here still runs the outer finally, which deletes whatever
                    // TakenImageUri holds: on a cancel, the blank placeholder.
                    if (resultCode.Equals(Result.Canceled))
                    {
                        TakenImageUri = App.PicUri;
                        return;
                    }

                    if (resultCode.Equals(Result.Ok))
                    {

                        // A camera app that writes to ExtraOutput may return no data URI, in which
                        // case the picture is in the entry at App.PicUri.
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
                    var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "OnActivityResult" },
                        { "Environment", AppConstants.Environment} };

                    Crashes.TrackError(ex, props);
                }

                System.GC.Collect();

                // Null only when no result in this activity instance has set the property.
                if (TakenImageUri == null)
                {
                    Alerter.ShowDialog(
                        this,
                        "Info",
                        "Theres a problem with the picture taken. Please try again.");
                    return;
                }
            }
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "OnActivityResult" },
                        { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
            }
            finally
            {
                try
                {
                    // Removes the MediaStore entry after SaveImage has copied the picture into
                    // base64, so the photo remains only inside the enrolment request; failures
                    // here go to the inner catch.
                    ContentResolver.Delete(TakenImageUri, null, null);

                    string page = AppConstants.Environment + " - SupportingDocument.cs";
                    var props = new Dictionary<string, string>();
                    props.Add("Method", "OnActivityResult");
                    Analytics.TrackEvent(page, props);

                }
                catch (Exception x)
                {
                    var props = new Dictionary<string, string> {
                        { "FileName", "SupportingDocument.cs" },
                        { "Method", "OnActivityResult" },
                        { "Environment", AppConstants.Environment} };
                    Crashes.TrackError(x, props);
                }
            }
        }

        private void SaveImage(Android.Net.Uri uri)
        {
            try
            {
                // Collects, waits for finalizers, and collects again, so objects released by
                // finalizers are also reclaimed before the decode.
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);

                BitmapFactory.Options options = new BitmapFactory.Options();

                // InSampleSize comes from the percentage setting: for ImageScale 25, 100 / 25
                // gives 4, so the decoder keeps a quarter of the width and of the height. A zero
                // ImageScale throws and ends in the catch below.
                var imageScale = Math.Round((decimal)(100 / AppConstants.ApplicationSettings.ImageScale));

                options.InSampleSize = (int)imageScale;
                // Rgb565 uses two bytes per pixel instead of the four of the default ARGB_8888.
                options.InPreferredConfig = Bitmap.Config.Rgb565;
                options.InDither = false;
                options.InPurgeable = true;
                options.InInputShareable = true;

                var orientation = string.Empty;
                // Reads the EXIF orientation from one stream; the decode below opens a second
                // stream because this read consumes the first.
                using (Stream stream = ContentResolver.OpenInputStream(uri))
                {
                    Android.Media.ExifInterface exif = new Android.Media.ExifInterface(stream);
                    orientation = exif.GetAttribute(Android.Media.ExifInterface.TagOrientation);
                    stream.Close();
                }

                using (Stream stream = ContentResolver.OpenInputStream(uri))
                {                    
                    using (Bitmap bitmap = BitmapFactory.DecodeStream(stream, null, options))
                    {
                        // The orientation tag string goes to MDPictureHelper.RotateImage before
                        // the result is compressed to JPEG and base64-encoded.
                        using (Bitmap rotatedBitmap = MDPictureHelper.RotateImage(bitmap, orientation))
                        {
                            string imageValue = Base64Converter.EncodeBytesTo64(MDPictureHelper.CompressToJPeg(rotatedBitmap));
                            // The grid entry takes the caption from the label dialog; if
                            // secondaryDocuments is null here, the exception reaches the catch,
                            // which shows the retry dialog.
                            document = new Document(secondaryDocuments.DocumentCaption, imageValue);
                            supportingDocs.Add(document);
                            // Assigning the same adapter again makes the grid rebind to the list,
                            // which now holds the new entry.
                            gridView.Adapter = adapter;

                            secondaryDocuments.DocumentData = imageValue;
                            secondaryDocuments.DocumentType = DocumentTypes.AccountOpening;
                            // This same object now sits in the enrolment request, so the field is
                            // cleared afterwards for the next capture to start a separate record.
                            UserEnrolRequest.SecondaryDocuments.Add(secondaryDocuments);


                            bitmap.Recycle();
                            rotatedBitmap.Recycle();
                           
                        }
                    }
                }
                // Reached only when the save succeeded.
                secondaryDocuments = null;
            }
            catch (Exception ex)
            {
                var props = new Dictionary<string, string> {
                { "FileName", "SupportingDocument.cs" },
                { "Method", "SaveImage" },
                { "Environment", AppConstants.Environment} };

                Crashes.TrackError(ex, props);
                Alerter.ShowDialog(this, "Info", "Theres a problem with the picture taken. Please try again.");
            }
            finally
            {
                string page = AppConstants.Environment + " - SupportingDocument.cs";
                var props = new Dictionary<string, string>();
                props.Add("Method", "SaveImage");
                Analytics.TrackEvent(page, props);
            }
        }


    }
}
