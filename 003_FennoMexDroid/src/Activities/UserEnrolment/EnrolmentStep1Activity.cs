/*
 * Runs the first enrolment screen, where the user picks an identity document type, supplies its
 * number by barcode scan or typed entry, and photographs the document. The spinner position kept
 * in FormOfId decides which dialogs and scan branches apply. A scanned or typed number is written
 * to Shared.UserEnrolRequest.IdentityNumber and unlocks the camera and Next controls. A camera
 * capture goes through LaunchCameraIntent, then OnActivityResult runs face detection and cropping
 * before SaveImage stores the photo as base64 in Shared.UserEnrolRequest and SessionObject and
 * deletes the MediaStore entry. Next sends that base64 image to OCR and opens SupportingDocument
 * with the result; most methods report exceptions to App Center Crashes and log an Analytics event
 * in finally.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using ZXing.Mobile;
using Android.Content.PM;
using Android.Views;
using Microsoft.AppCenter.Crashes;
using ZXing;
using System.Collections.Generic;
using FennoMex.Common.Validation;
using Android.Graphics;
using Android.Provider;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.IO;
using static Android.Media.Image;
using Microsoft.AppCenter.Analytics;
using System.Linq;
using FennoMex.Droid.Utilities;
using FennoMex.BusinessLogic.CognitiveServices;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using FennoMex.BusinessLogic;
using FennoMex.Common;
using FennoMex.BusinessLogic.CognitiveServices.Models;
using Java.IO;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    /// <summary>
    /// The portrait lock means a device rotation does not recreate this activity, so FormOfId and
    /// the enabled states of the buttons survive while the camera or scanner is in front.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnrolmentStep1Activity : Activity
    {
        /// <summary>
        /// Overlay view for the scanner, inflated afresh on each LaunchScanner call and handed to
        /// MobiBarcodeScanner as its custom overlay.
        /// </summary>
        private View zxingOverlay;
        private ImageView imgStepOneBanner { get; set; }
        private ImageView imgIdentity { get; set; }
        private Button btnBarcodeScanner { get; set; }
        private Button btnZxingFlash { get; set; }
        private Button btnOpenCamera { get; set; }
        private Button btnEnrolScreen2Next { get; set; }
        private TextView txtScanResults { get; set; }
        private TextView txvScan { get; set; }
        private Spinner spIdentity { get; set; }
        /// <summary>
        /// Only assigned by CropImage, whose using block disposes it on exit, so afterwards it
        /// refers to a disposed bitmap and must not be drawn or reused elsewhere.
        /// </summary>
        private Bitmap bitmap { get; set; }
        /// <summary>
        /// Cleared at the start of Detect and set to the face detection error text when the service
        /// response carries one.
        /// </summary>
        private string ValidationMessage { get; set; }
        private bool CameraAttachment { get; set; }
        /// <summary>
        /// Spinner position recorded by IDItemSelected: 0 is the placeholder, 1 ID Document, 2 ID
        /// Card, 3 Passport, 4 Other. btnBarcodeScanner_Click, LaunchScanner and HandleScanResult
        /// all branch on these numbers, so reordering the spinner items changes their behaviour.
        /// </summary>
        private int FormOfId { get; set; }
        /// <summary>
        /// Created once in OnCreate after MobileBarcodeScanner.Initialize and reused by every
        /// LaunchScanner call.
        /// </summary>
        private MobileBarcodeScanner MobiBarcodeScanner { get; set; }
        /// <summary>
        /// Shared by Detect and ProcessImageTaken; each assigns a new dialog before its service
        /// call and dismisses whatever the field holds in its finally block.
        /// </summary>
        private CustomProgressDialog dlgProgress { get; set; }

        
        /// <summary>
        /// True when external storage reports the mounted state; LaunchCameraIntent uses it to
        /// choose between the external and internal MediaStore images tables.
        /// </summary>
        private static bool isMounted
        {
            get
            {
                return Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted);
            }
        }

        /// <summary>
        /// Wires the screen in a fixed order. Views are found and themed, the spinner is filled and
        /// its handler attached, and the Shared document flags are cleared. The scanner is created,
        /// the number-dependent controls start disabled, any stored document image is shown, and
        /// the click handlers are attached. Only then does the method await the permission request,
        /// so everything is set up before it yields. An exception anywhere in this sequence is
        /// reported and shows the generic error dialog, and any handlers not yet attached stay
        /// missing.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.UserEnrolment1Page);

                //set false on create to prevent deletion of last taken image
                CameraAttachment = false;

                //Initiate controls on create method
                imgStepOneBanner = FindViewById<ImageView>(Resource.Id.imgStepOneBanner);
                spIdentity = FindViewById<Spinner>(Resource.Id.spIdentity);
                txvScan = FindViewById<TextView>(Resource.Id.txvScan);
                btnBarcodeScanner = FindViewById<Button>(Resource.Id.btnBarcodeScan);
                txtScanResults = FindViewById<TextView>(Resource.Id.txtScanResults);
                imgIdentity = FindViewById<ImageView>(Resource.Id.imgIdentity);
                btnOpenCamera = FindViewById<Button>(Resource.Id.btnOpenCamera);
                btnEnrolScreen2Next = FindViewById<Button>(Resource.Id.btnEnrolScreen2Next);

                //Set UI colors, images relative to the theme context
                var Theme = Android.App.Application.Context.ApplicationInfo.Theme;
                // ApplicationInfo.Theme is the theme resource id declared for the application; if
                // it matches neither style, both blocks are skipped and the drawables defined in
                // the layout stay in place.
                if (Theme == Resource.Style.WomensBrandTheme)
                {
                    imgStepOneBanner.SetImageResource(Resource.Drawable.women_step1_banner);
                    spIdentity.SetBackgroundResource(Resource.Drawable.women_selectbox);
                    btnBarcodeScanner.SetBackgroundResource(Resource.Drawable.women_barcode_scanner);
                    imgIdentity.SetImageResource(Resource.Drawable.women_identity);
                    btnOpenCamera.SetBackgroundResource(Resource.Drawable.women_camera);
                    btnEnrolScreen2Next.SetBackgroundResource(Resource.Drawable.women_next_button);
                }
                if (Theme == Resource.Style.MainTheme)
                {
                    imgStepOneBanner.SetImageResource(Resource.Drawable.id_document_side);
                    spIdentity.SetBackgroundResource(Resource.Drawable.selectbox);
                    btnBarcodeScanner.SetBackgroundResource(Resource.Drawable.barcode_scanner);
                    imgIdentity.SetImageResource(Resource.Drawable.identity);
                    btnOpenCamera.SetBackgroundResource(Resource.Drawable.camera);
                    btnEnrolScreen2Next.SetBackgroundResource(Resource.Drawable.next_btn);
                }

                // The list is filled before ItemSelected is subscribed, and the handler runs for
                // every selection the spinner reports, including position 0, which clears
                // IdentityNumber.
                PopulateIDSpinner();
                spIdentity.ItemSelected += IDItemSelected;
                btnBarcodeScanner.Click += btnBarcodeScanner_Click;

                // These four flags are cleared only here; IDItemSelected sets one of them per
                // choice but never clears the others, so each visit to this screen starts with all
                // four false.
                Shared.RsaIdCard = false;
                Shared.IdBook = false;
                Shared.Passport = false;
                Shared.Other = false;

                //Initiate Barcode scanner
                MobileBarcodeScanner.Initialize(Application);
                MobiBarcodeScanner = new MobileBarcodeScanner();

                //Set the default values of the views
                txvScan.Text = "";
                // The photo and Next controls stay disabled until a number arrives; every path
                // that accepts a number, scanned or typed, enables all three of them together.
                imgIdentity.Enabled = false;
                btnOpenCamera.Enabled = false;
                btnEnrolScreen2Next.Enabled = false;

                //Checks if the user has entered enrolment details before and if there is an image of the document already taken and displays it
                CheckDocumentImage();

                //Event for relaunching the camera incase the user has adjusted something last
                btnOpenCamera.Click += delegate
                {
                    // Create is called before the buttons are set; SetButton, SetButton2 and
                    // SetButton3 fill the positive, negative and neutral slots, so Remove Image
                    // and Cancel appear in the negative and neutral positions.
                    var builder = new AlertDialog.Builder(this);
                    AlertDialog dialog = builder.Create();
                    dialog.SetTitle("Select an Image Source");
                    dialog.SetButton("Open Camera", (s, ev) =>
                    {
                        LaunchCameraIntent(1); // Camera
                    });
                    dialog.SetButton2("Remove Image", (s, ev) => //Delete taken image
                    {
                        // Removing the image clears the stored document but keeps the entered
                        // number, so the controls stay enabled and a new photo can be taken
                        // straight away.
                        RemoveTakenPicImage();
                        return;
                    });
                    dialog.SetButton3("Cancel", (s, ev) => { return; });
                    dialog.Show();
                };

                //Event allowing user to launch camera by clicking the image view
                imgIdentity.Click += delegate
                {
                    // Offers the same three choices as the camera button, so tapping the preview
                    // and tapping the camera button behave alike.
                    var builder = new AlertDialog.Builder(this);
                    AlertDialog dialog = builder.Create();
                    dialog.SetTitle("Select an Image Source");
                    dialog.SetButton("Open Camera", (s, ev) =>
                    {
                        LaunchCameraIntent(1); // Camera
                    });
                    dialog.SetButton2("Remove Image", (s, ev) =>
                    {
                        RemoveTakenPicImage();

                    });//Delete Image
                    dialog.SetButton3("Cancel", (s, ev) => { return; });
                    dialog.Show();
                };

                btnEnrolScreen2Next.Click += (sender, e) =>
                {
                    // The check is on the stored base64 document image rather than on the number.
                    // That image exists only after SaveImage has run or CheckDocumentImage found
                    // one from an earlier visit, and RemoveTakenPicImage empties it again.
                    // ProcessImageTaken reads the copy in SessionObject.IDImageUri, which
                    // SaveImage sets to the same string.
                    if (string.IsNullOrEmpty(Shared.UserEnrolRequest.PrimaryDocuments.IdentityDocument))
                    {
                        Alerter.ShowDialog(this, "Info", "Please capture a valid copy of Identification.");
                    }
                    else
                    {
                        // ProcessImageTaken is async void, so this handler returns at once while
                        // the OCR call continues behind its progress dialog.
                        ProcessImageTaken(); //Extract the information from the image taken
                    }
                };

                // Awaited last so that every handler above is attached before the method yields to
                // the permission prompt.
                await CheckStoragePermissionAsync(); //Request permissions from the user to read, write and capture images
            }
            catch (System.Exception ex)
            {
                // Errors are reported to App Center with the file, method and environment as
                // properties, the pattern used across this class; here the user also sees the
                // generic network error dialog.
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","OnCreation"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                // The finally block logs an Analytics event for every call, whether or not an
                // exception occurred.
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "OnCreate" } });
            }
        }

        /// <summary>
        /// Ensures PrimaryDocuments exists, because the Next handler and IDItemSelected read and
        /// write through it. Then, when a base64 document image is already stored from an earlier
        /// pass, it decodes that image and shows it in the preview. A decode failure is reported
        /// and shows the generic error dialog, and the stored string is left untouched.
        /// </summary>
        private void CheckDocumentImage()
        {
            try
            {
                if (Shared.UserEnrolRequest.PrimaryDocuments == null)
                {
                    Shared.UserEnrolRequest.PrimaryDocuments = new PrimaryDocuments();
                }
                if (!String.IsNullOrEmpty(Shared.UserEnrolRequest.PrimaryDocuments.IdentityDocument))
                {
                    byte[] imageBytes = Base64Converter.DecodeBytesFrom64(Shared.UserEnrolRequest.PrimaryDocuments.IdentityDocument);
                    imgIdentity.SetImageBitmap(BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length));
                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","CheckDocumentImage"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "CheckDocumentImage" } });
            }
        }

        /// <summary>
        /// Runs each time the screen returns to the foreground, including after the camera or
        /// scanner closes. It asks ZXing's handler for camera permission only when the handler
        /// reports one is missing. The request is not awaited, and its answer arrives through
        /// OnRequestPermissionsResult.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                //Checks if permission is granted to use the camera
                if (global::ZXing.Net.Mobile.Android.PermissionsHandler.NeedsPermissionRequest(this))
                {
                    global::ZXing.Net.Mobile.Android.PermissionsHandler.RequestPermissionsAsync(this);
                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","OnResume"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "OnResume" } });
            }
        }

        //This method is for populating the spinner with dropdown options for the id types
        private void PopulateIDSpinner()
        {
            try
            {
                // The array order defines the positions 0 to 4 that IDItemSelected,
                // btnBarcodeScanner_Click and LaunchScanner compare FormOfId against. The first
                // entry is a placeholder that IDItemSelected recognises by its 'Please select'
                // text.
                var items = new[] { "-- Please select --", "ID Document", "ID Card", "Passport", "Other Identity Documents" };
                var adapter = new ArrayAdapter<String>(this, Resource.Layout.SpinnerItem, items);
                adapter.SetDropDownViewResource(Resource.Layout.SpinnerDropdownItem);
                spIdentity.Adapter = adapter;
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","PopulateIDSpinner"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "PopulateIDSpinner" } });
            }
        }

        //Auto logout incase user goes inactive
        public override void OnUserInteraction()
        {
            try
            { 
                // Android calls this for each touch or key event delivered to the activity, so
                // every interaction restarts the inactivity timer; the finally block therefore
                // also sends an Analytics event per interaction.
                TimeoutLogout.ResetTimer();
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","OnUserInteraction"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "OnUserInteraction" } });
            }
        }

        /// <summary>
        /// Runs whenever the spinner reports a selection. It records the position in FormOfId and
        /// discards any identity number, so a number captured for one type cannot carry over to
        /// another. For positions 1 to 4 it then sets the document type, the matching Shared flag
        /// and a placeholder result text. Position 4 also opens the number entry dialog immediately
        /// instead of waiting for the scanner button.
        /// </summary>
        private void IDItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                Spinner spinner = (Spinner)sender;

                FormOfId = e.Position;

                //Reset the value for a new ID Being scanned or Typed
                Shared.UserEnrolRequest.IdentityNumber = string.Empty;
                // Only Next is disabled here; the photo controls keep the state they had, so a
                // photo can still be taken while the new type's number is missing.
                btnEnrolScreen2Next.Enabled = false;

                // Example: position 3 gives 'Capture Passport Barcode:'. string.Format has no
                // placeholders here, so it only returns the concatenated text.
                txvScan.Text = string.Format("Capture " + spinner.GetItemAtPosition(e.Position) + " Barcode:");
                // Position 0 is detected through its text, so this check depends on the
                // placeholder wording in PopulateIDSpinner.
                if (spinner.GetItemAtPosition(e.Position).ToString().Contains("Please select"))
                {
                    txvScan.Text = "";
                }

                // Each position maps to a DocumentTypes value and a Shared flag: 1 GreenIdBook and
                // IdBook, 2 SmartIdCard and RsaIdCard, 3 Passport and Passport, 4 Other and Other.
                // Position 0 sets none of them and leaves the previous DocumentType in place.
                if (e.Position == 1)
                {
                    Shared.UserEnrolRequest.PrimaryDocuments.DocumentType = DocumentTypes.GreenIdBook;
                    Shared.IdBook = true;
                    txtScanResults.Text = "Identity Number: 000 000 000";
                }
                if (e.Position == 2)
                {
                    Shared.UserEnrolRequest.PrimaryDocuments.DocumentType = DocumentTypes.SmartIdCard;
                    Shared.RsaIdCard = true;
                    txtScanResults.Text = "Identity Number: 000 000 000";
                }
                if (e.Position == 3)
                {
                    Shared.UserEnrolRequest.PrimaryDocuments.DocumentType = DocumentTypes.Passport;
                    Shared.Passport = true;
                    txtScanResults.Text = "Passport Number: 000 000 000";
                }
                if (e.Position == 4)
                {
                    Shared.UserEnrolRequest.PrimaryDocuments.DocumentType = DocumentTypes.Other;
                    Shared.Other = true;
                    // The 'Capture ... Barcode:' label written above is blanked again for Other,
                    // whose number is entered by hand.
                    txvScan.Text = string.Empty;
                    txtScanResults.Text = "Identification Number: 000 000 000";

                    LayoutInflater inflater = LayoutInflater.From(this);
                    // The same PassportBarcode layout serves every typed-number dialog; only the
                    // message and hint texts change per type.
                    View Barcodeview = inflater.Inflate(Resource.Layout.PassportBarcode, null);

                    var inputBuilder = new AlertDialog.Builder(this);
                    inputBuilder.SetView(Barcodeview);

                    EditText edtDialogPassportNumber = Barcodeview.FindViewById<EditText>(Resource.Id.edtBarcode);
                    TextView txvBarcodeMessage = Barcodeview.FindViewById<TextView>(Resource.Id.txvBarcodeMessage);

                    txvBarcodeMessage.Text = "Enter Identification Number";
                    edtDialogPassportNumber.Hint = "Identification number";

                    // Tapping outside closes this dialog without storing anything, which leaves
                    // IdentityNumber empty and Next disabled from the reset above; the scanner
                    // button opens the same kind of entry dialog again for position 4.
                    inputBuilder.SetCancelable(true)
                    .SetPositiveButton("Submit", delegate
                    {
                        // A standard AlertDialog button closes the dialog after its handler
                        // returns, so on blank input the toast appears but the dialog is already
                        // gone. The checks use the trimmed text, but the untrimmed text is what
                        // gets stored: ' 123 ' is kept with its spaces.
                        if (String.IsNullOrEmpty(edtDialogPassportNumber.Text.Trim()) || (edtDialogPassportNumber.Text.Trim().Length < 1))
                        {
                            Toast.MakeText(this, "Identification Number cannot be empty", ToastLength.Long).Show();
                            return;
                        }
                        Shared.UserEnrolRequest.IdentityNumber = edtDialogPassportNumber.Text;
                        txtScanResults.Text = "Identification Number: " + edtDialogPassportNumber.Text;
                        imgIdentity.Enabled = true;
                        btnOpenCamera.Enabled = true;
                        btnEnrolScreen2Next.Enabled = true;
                    }).SetNegativeButton("Cancel", delegate
                    {
                        inputBuilder.Dispose();
                    });


                    AlertDialog inputDialog = inputBuilder.Create();
                    inputDialog.Show();
                }


            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","IDItemSelected"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "IDItemSelected" } });
            }
        }

        //Sets the title of the AlertDialog depending on the ID spinner selection and sets proper text for the message based on the option the user selected.
        private void btnBarcodeScanner_Click(object sender, EventArgs e)
        {
            try
            {
                // FormOfId 0 matches none of the branches, so this button does nothing until a
                // type is chosen. Passport (3) and the ID types (1, 2) get a chooser between
                // scanning and typing, and Other (4) goes straight to the typed entry dialog.
                if (FormOfId == 3)
                {
                    var builder = new AlertDialog.Builder(this);
                    AlertDialog dialog = builder.Create();
                    dialog.SetTitle("Select an Action");
                    dialog.SetButton("Scan Passport", (s, ev) =>
                    {
                        //Launch scanner
                        LaunchScanner();
                    });

                    // The entry dialog opens pre-filled with any number already captured, so a
                    // scanned passport number can be corrected before submitting.
                    dialog.SetButton2("Add Passport Number", (s, ev) =>
                    {
                        LayoutInflater inflater = LayoutInflater.From(this);
                        View Barcodeview = inflater.Inflate(Resource.Layout.PassportBarcode, null);

                        var inputBuilder = new AlertDialog.Builder(this);
                        inputBuilder.SetView(Barcodeview);

                        EditText edtDialogPassportNumber = Barcodeview.FindViewById<EditText>(Resource.Id.edtBarcode);
                        if (!String.IsNullOrEmpty(Shared.UserEnrolRequest.IdentityNumber))
                        {
                            edtDialogPassportNumber.Text = Shared.UserEnrolRequest.IdentityNumber;
                        }

                        // Not cancelable, so back or an outside tap cannot dismiss it; only Submit
                        // or Cancel closes it, and Cancel keeps whatever number was stored before.
                        inputBuilder.SetCancelable(false)
                        .SetPositiveButton("Submit", delegate
                        {
                            // Same rule as the Other dialog: blank input only shows a toast, and
                            // on success the untrimmed text is stored.
                            if (String.IsNullOrEmpty(edtDialogPassportNumber.Text.Trim()) || (edtDialogPassportNumber.Text.Trim().Length < 1))
                            {
                                Toast.MakeText(this, "Passport Number cannot be empty", ToastLength.Long).Show();
                                return;
                            }
                            Shared.UserEnrolRequest.IdentityNumber = edtDialogPassportNumber.Text;
                            txtScanResults.Text = "Passport Number: " + edtDialogPassportNumber.Text;
                            imgIdentity.Enabled = true;
                            btnOpenCamera.Enabled = true;
                            btnEnrolScreen2Next.Enabled = true;

                        }).SetNegativeButton("Cancel", delegate
                        {
                            inputBuilder.Dispose();
                        });


                        AlertDialog inputDialog = inputBuilder.Create();
                        inputDialog.Show();

                    });
                    // The outer chooser's Cancel only closes it; IdentityNumber and the control
                    // states are left as they were.
                    dialog.SetButton3("Cancel", (s, ev) => { return; });
                    dialog.Show();
                }

                else if (FormOfId == 2 || FormOfId == 1)
                {
                    var builder = new AlertDialog.Builder(this);
                    AlertDialog dialog = builder.Create();
                    dialog.SetTitle("Select an Action");
                    // Only the label of the scan button differs between ID Document and ID Card;
                    // both call the same LaunchScanner path.
                    if (FormOfId == 1)
                    {
                        dialog.SetButton("Scan ID Document", (s, ev) =>
                        {
                            //Launch scanner
                            LaunchScanner();
                        });
                    }
                    else
                    {
                        dialog.SetButton("Scan ID Card", (s, ev) =>
                        {
                            //Launch scanner
                            LaunchScanner();
                        });
                    }


                    dialog.SetButton2("Add ID Number", (s, ev) =>
                    {
                        LayoutInflater inflater = LayoutInflater.From(this);
                        View Barcodeview = inflater.Inflate(Resource.Layout.PassportBarcode, null);

                        var inputBuilder = new AlertDialog.Builder(this);
                        inputBuilder.SetView(Barcodeview);

                        TextView txvBarcodeMessage = Barcodeview.FindViewById<TextView>(Resource.Id.txvBarcodeMessage);
                        EditText edtDialogRSAIDNumber = Barcodeview.FindViewById<EditText>(Resource.Id.edtBarcode);
                        txvBarcodeMessage.Text = "Enter ID Number";
                        if (!String.IsNullOrEmpty(Shared.UserEnrolRequest.IdentityNumber))
                        {
                            edtDialogRSAIDNumber.Text = Shared.UserEnrolRequest.IdentityNumber;
                        }
                        else
                        {
                            edtDialogRSAIDNumber.Hint = "Enter ID Number";
                        }

                        inputBuilder.SetCancelable(false)
                        .SetPositiveButton("Submit", delegate
                        {
                            string message = "";

                            if (String.IsNullOrEmpty(edtDialogRSAIDNumber.Text.Trim()) || (edtDialogRSAIDNumber.Text.Trim().Length < 1))
                            {
                                Toast.MakeText(this, "ID Number cannot be empty", ToastLength.Long).Show();
                                return;
                            }

                            // Nothing here checks the typed value against an ID number format; any
                            // non-blank text is stored and unlocks the photo and Next controls.
                            Shared.UserEnrolRequest.IdentityNumber = edtDialogRSAIDNumber.Text;
                            txtScanResults.Text = "ID Number: " + edtDialogRSAIDNumber.Text;
                            imgIdentity.Enabled = true;
                            btnOpenCamera.Enabled = true;
                            btnEnrolScreen2Next.Enabled = true;

                        }).SetNegativeButton("Cancel", delegate
                        {
                            inputBuilder.Dispose();
                        });


                        AlertDialog inputDialog = inputBuilder.Create();
                        inputDialog.Show();

                    });
                    dialog.SetButton3("Cancel", (s, ev) => { return; });
                    dialog.Show();
                }

                // A separate if rather than else-if, but FormOfId cannot equal 4 and also 1, 2 or
                // 3, so at most one branch runs per click.
                if (FormOfId == 4)
                {
                    LayoutInflater inflater = LayoutInflater.From(this);
                    View Barcodeview = inflater.Inflate(Resource.Layout.PassportBarcode, null);

                    var inputBuilder = new AlertDialog.Builder(this);
                    inputBuilder.SetView(Barcodeview);

                    EditText edtOtherIdentityDoc = Barcodeview.FindViewById<EditText>(Resource.Id.edtBarcode);
                    TextView txvBarcodeMessage = Barcodeview.FindViewById<TextView>(Resource.Id.txvBarcodeMessage);

                    txvBarcodeMessage.Text = "Enter Identification Number";

                    if (!String.IsNullOrEmpty(Shared.UserEnrolRequest.IdentityNumber))
                    {
                        edtOtherIdentityDoc.Text = Shared.UserEnrolRequest.IdentityNumber;
                    }
                    else
                    {
                        edtOtherIdentityDoc.Hint = "Identification number";
                    }



                    // This dialog is cancelable, unlike the passport and ID dialogs, so an outside
                    // tap also closes it without storing anything.
                    inputBuilder.SetCancelable(true)
                    .SetPositiveButton("Submit", delegate
                    {
                        if (String.IsNullOrEmpty(edtOtherIdentityDoc.Text.Trim()) || (edtOtherIdentityDoc.Text.Trim().Length < 1))
                        {
                            Toast.MakeText(this, "Identification Number cannot be empty", ToastLength.Long).Show();
                            return;
                        }
                        Shared.UserEnrolRequest.IdentityNumber = edtOtherIdentityDoc.Text;
                        txtScanResults.Text = "Identification Number: " + edtOtherIdentityDoc.Text;
                        imgIdentity.Enabled = true;
                        btnOpenCamera.Enabled = true;
                        btnEnrolScreen2Next.Enabled = true;
                    }).SetNegativeButton("Cancel", delegate
                    {
                        inputBuilder.Dispose();
                    });


                    AlertDialog inputDialog = inputBuilder.Create();
                    inputDialog.Show();
                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","btnBarcodeScanner_Click"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "btnBarcodeScanner" } });
            }
        }

        //Scanner Events and handlers

        private async void LaunchScanner()
        {
            // Builds a fresh custom overlay with a torch toggle. For the ID types (1, 2) and
            // Passport (3) it then awaits a scan limited to four linear formats and passes the
            // result to HandleScanResult. The scanner shows its own screen while the call is
            // awaited. For any other FormOfId the overlay is built but no scan starts.
            try
            {
                MobiBarcodeScanner.UseCustomOverlay = true;
                //Inflate our custom overlay from a resource layout
                zxingOverlay = LayoutInflater.FromContext(this).Inflate(Resource.Layout.ZxingOverlay, null);

                // Because the overlay is inflated anew each time, the click handler goes onto a
                // new button, and handlers do not pile up across scans.
                btnZxingFlash = zxingOverlay.FindViewById<Button>(Resource.Id.btnZxingFlash);
                // Attach event handlers
                btnZxingFlash.Click += (sender1, e1) =>
                {
                    MobiBarcodeScanner.ToggleTorch();
                };

                // UseCustomOverlay was set to true above, which makes the scanner show this view
                // instead of its default overlay.
                MobiBarcodeScanner.CustomOverlay = zxingOverlay;

                if (FormOfId == 1 || FormOfId == 2)
                {
                    // With PossibleFormats limited to EAN_8, EAN_13, CODE_39 and CODE_128, the
                    // decoder reports nothing for other symbologies held up to the camera.
                    var result = await MobiBarcodeScanner.Scan(new MobileBarcodeScanningOptions
                    {
                        AutoRotate = true,
                        PossibleFormats = new List<BarcodeFormat>
                        {
                            ZXing.BarcodeFormat.EAN_8,
                            ZXing.BarcodeFormat.EAN_13,
                            ZXing.BarcodeFormat.CODE_39,
                            ZXing.BarcodeFormat.CODE_128
                        }

                    });

                    // Scan returns null when the user leaves the scanner without a read;
                    // HandleScanResult treats that as 'No Barcode scanned.'.
                    HandleScanResult(result);
                }
                else if (FormOfId == 3)
                {

                    // The passport branch uses the same options as the ID branch; only
                    // HandleScanResult treats the result differently, through FormOfId.
                    var result = await MobiBarcodeScanner.Scan(new MobileBarcodeScanningOptions
                    {
                        AutoRotate = true,
                        PossibleFormats = new List<BarcodeFormat>
                                {
                                    ZXing.BarcodeFormat.EAN_8,
                                    ZXing.BarcodeFormat.EAN_13,
                                    ZXing.BarcodeFormat.CODE_39,
                                    ZXing.BarcodeFormat.CODE_128
                                }

                    });

                    HandleScanResult(result);

                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","LaunchScanner"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "LaunchScanner" } });
            }
        }

        /// <summary>
        /// Turns a scan into the identity number and result text, and enables the photo and Next
        /// controls whenever it accepts the text. Branch order decides the label. Text that passes
        /// IsIdNumberZA is shown as 'ID: ...' whatever the type, Passport included. For types other
        /// than Passport, text that fails the check is stored with the same label. For Passport,
        /// failing text is stored as 'Passport Number: ...'.
        /// </summary>
        private void HandleScanResult(ZXing.Result result)
        {
            UserEnrolmentController userViewModel = new UserEnrolmentController();
            try
            {
                string message = "";

                if (result == null)
                {
                    message = "No Barcode scanned.";
                }
                else
                {
                    // Example: with FormOfId 3 and scanned text that fails IsIdNumberZA, this
                    // branch and the next are skipped, and the passport branch stores the text and
                    // shows 'Passport Number: ' followed by it.
                    if ((result != null && !String.IsNullOrEmpty(result.Text) && FennoMex.Common.Validation.Validation.IsIdNumberZA(result.Text))) //ID Check
                    {

                        message = "ID: " + result.Text;
                        Shared.UserEnrolRequest.IdentityNumber = result.Text;
                        btnOpenCamera.Enabled = true;
                        imgIdentity.Enabled = true;
                        btnEnrolScreen2Next.Enabled = true;
                    }
                    else if (FormOfId != 3 && !FennoMex.Common.Validation.Validation.IsIdNumberZA(result.Text))
                    {
                        message = "ID: " + result.Text;
                        Shared.UserEnrolRequest.IdentityNumber = result.Text;
                        btnOpenCamera.Enabled = true;
                        imgIdentity.Enabled = true;
                        btnEnrolScreen2Next.Enabled = true;
                    }
                    else if (FormOfId == 3) //Passport support
                    {
                        Shared.UserEnrolRequest.IdentityNumber = result.Text;
                        message = "Passport Number: " + result.Text;
                        btnOpenCamera.Enabled = true;
                        imgIdentity.Enabled = true;
                        btnEnrolScreen2Next.Enabled = true;
                    }
                    else
                    {
                        message = "Scanning Canceled!";
                    }
                }

                // The label is overwritten even when nothing was scanned, while IdentityNumber
                // keeps its earlier value in that case, so a previously typed number stays stored
                // behind the 'No Barcode scanned.' text.
                txtScanResults.Text = message;
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","HandleScanResult"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "HandleScannerResult" } });
                // The finally block drops the controller reference and forces a full garbage
                // collection after every scan result.
                userViewModel = null;
                GC.Collect();
            }
        }

        #region Multidocument camera functionality

        /// <summary>
        /// Checks only the camera permission. When it is not granted, it asks for camera and
        /// storage together, so storage is not requested on its own when camera is already allowed.
        /// Failures are only reported.
        /// </summary>
        private async Task CheckStoragePermissionAsync()
        {
            try
            {
                var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);

                if (permissionStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
                    permissionStatus = results[Plugin.Permissions.Abstractions.Permission.Camera];
                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","MainActivity.cs"},
                    { "Method","CheckStoragePermissionAsync"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "MainActivity.cs", new Dictionary<string, string> { { "Method", "CheckStoragePermissionsAsync" } });
            }
        }

        /// <summary>
        /// Forwards every permission answer to ZXing's handler, which is how the request started in
        /// OnResume gets its result.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                global::ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","OnRequestPermissionResult"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "OnRequestPermissionsResult" } });
            }
        }


        //Camera Attachment process region
        private void LaunchPhotoDialog(int imgType)
        {
            // Offers the same capture and removal choices as the inline dialogs in OnCreate, but
            // passes imgType on to LaunchCameraIntent and has no Cancel button, so back or an
            // outside tap is the way out.
            try
            {
                var builder = new AlertDialog.Builder(this);
                AlertDialog dialog = builder.Create();
                dialog.SetTitle("Select an Image Source");
                dialog.SetButton("Camera", (s, ev) =>
                {
                    LaunchCameraIntent(imgType); // Camera
                });
                dialog.SetButton2("Remove Image", (s, ev) =>
                {
                    RemoveTakenPicImage();

                });//Delete Image
                dialog.Show();
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","LaunchPhotoDialog"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "LaunchPhotoDialog" } });
            }
        }


        /// <summary>
        /// Creates an empty MediaStore image row up front and hands its URI to the camera as the
        /// output target, so the full picture is written to that URI rather than returned as a
        /// thumbnail. The URI is kept in App.PicUri because OnActivityResult, Detect, CropImage and
        /// SaveImage all read it later. Request code 0 is used, and OnActivityResult does not check
        /// it.
        /// </summary>
        private void LaunchCameraIntent(int picType = 1)
        {
            try
            {
                var intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                // The ContentValues are empty, so no title or type is set on the row; if storage
                // is not mounted, the internal images table is used instead of the external one.
                App.PicUri = this.ContentResolver.Insert(isMounted ? MediaStore.Images.Media.ExternalContentUri : MediaStore.Images.Media.InternalContentUri, new ContentValues());

                intent.PutExtra(MediaStore.ExtraOutput, App.PicUri);
                StartActivityForResult(intent, 0);
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","LaunchCameraIntent"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "LaunchCameraIntent" } });
            }
        }

        /// <summary>
        /// Points AttachmentFile.dir at an Enrolment folder inside the public Pictures directory,
        /// creating it together with any missing parent folders when it is absent; an existing
        /// folder is left as it is.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            try
            {
                AttachmentFile.dir = new Java.IO.File(
         Android.OS.Environment.GetExternalStoragePublicDirectory(
             Android.OS.Environment.DirectoryPictures), "Enrolment");

                if (!AttachmentFile.dir.Exists())
                {
                    AttachmentFile.dir.Mkdirs();
                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","CreateDirectoryForPictures"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "CreateDirectoryForPictures" } });
            }
        }

        /// <summary>
        /// Handles the camera result. A success with no data URI counts as a camera capture and
        /// runs Detect before SaveImage, while a result carrying a data URI is saved directly
        /// without face detection. Detect must finish first, because it and CropImage reopen
        /// App.PicUri, and SaveImage deletes the URI it was given in its finally block.
        /// </summary>
        protected async override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
             try
            {   // When the user cancels the photo
                // A cancelled capture only removes the empty MediaStore row from LaunchCameraIntent.
                if (resultCode == Android.App.Result.Canceled)
                {
                    ContentResolver.Delete(App.PicUri, null, null);
                    return;
                }

                if (resultCode == Android.App.Result.Ok)
                {// We need to verify whether or not the action came from the gallery or the camera
                    // Gallery's result seems to have a data object, whereas the camera does not
                    if (data == null)
                    {
                        // Face detection reads App.PicUri, so it must run while the row still
                        // exists. A detection failure does not stop the save, because Detect
                        // catches its own errors and returns normally.
                        await Detect();
                        SaveImage(App.PicUri); // From Camera
                    }
                    else if (data.Data == null)
                    {
                        await Detect();
                        SaveImage(App.PicUri);
                    }
                    else
                    {
                        // No Detect call here, so for an image arriving this way
                        // Shared.CroppedFace keeps whatever value it had before.
                        SaveImage(data.Data); // From Gallery
                    }

                }

                base.OnActivityResult(requestCode, resultCode, data);
                if (CameraAttachment == true)
                {
                    try
                    {
                        if (data != null && data.Data != null)
                        {
                            this.ContentResolver.Delete(data.Data, null, null);
                            return;
                        }
                        if (AttachmentFile.file.Exists())
                        {
                            AttachmentFile.file.Delete();
                        }

                        try
                        {
                            Java.IO.File f = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath + "/Camera");
                            if (f.Exists())
                            {
                                List<Java.IO.File> files = f.ListFiles().ToList<Java.IO.File>();
                                string year = DateTime.Now.Year.ToString(); 
                                string month = DateTime.Now.Month.ToString().Length == 1?"0"+ DateTime.Now.Month.ToString():DateTime.Now.Month.ToString();
                                string day = DateTime.Now.Day.ToString().Length == 1 ? "0" + DateTime.Now.Day.ToString() : DateTime.Now.Day.ToString();

                                string dateString =  year + month + day;
                                
                                 var filteredFiles = files.Where(x => x.Path.Contains(dateString));
                                Java.IO.File ff = filteredFiles.OrderByDescending(x=> new System.DateTime(x.LastModified())).FirstOrDefault();
                                
                                if(ff.Exists())
                                {
                                 ff.Delete();
                       
                                }
                            }
                        }
                        catch (System.Exception exc)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(exc);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","OnActivityResult"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
                Alerter.ShowDialog(this, "Info", "Unable to store the supporting document. Please try again.");
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "OnActivityResult" } });
                // Runs on every path, including the early return on cancel and after caught
                // failures, so SessionImages can receive the same string repeatedly, or an empty
                // one after RemoveTakenPicImage.
                SessionObject.SessionImages.Add(SessionObject.IDImageUri);
            }
        }


        /// <summary>
        /// Opens the captured photo, shows a progress dialog and sends the stream to
        /// FaceController.ExecuteFaceDetection. If the response carries an error text, that text
        /// goes to ValidationMessage, CroppedFace is cleared and cropping is skipped. Otherwise the
        /// stream is closed on leaving the using block, and CropImage reopens the same URI. Any
        /// exception shows the generic network dialog.
        /// </summary>
        private async Task Detect()
        {
            ValidationMessage = string.Empty;
            FaceController client = new FaceController();
            try
            {
                using (Stream takenImageStream = this.ContentResolver.OpenInputStream(App.PicUri))
                {
                    ResponseModel<FaceDetectionModel> validateTask = null;

                    dlgProgress = new CustomProgressDialog(this, "Detecting face...");
                    dlgProgress.ShowProgressDialog();
                    // A null response or a null Result would throw on the next line and end in the
                    // catch below, which shows the generic network dialog.
                    validateTask = await client.ExecuteFaceDetection(takenImageStream, "");
                    //Error found while processing result
                    if (!String.IsNullOrEmpty(validateTask.Result.Error))
                    {
                        ValidationMessage = string.Format(validateTask.Result.Error);
                        Shared.CroppedFace = string.Empty;
                        return;
                    }
                }

                CropImage(App.PicUri);
            }
            catch (System.Exception ex)
            {
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","Detect"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                // The ?. covers the case where opening the stream throws before any dialog has
                // been assigned to the field.
                dlgProgress?.dismissProgressDialog();
                client = null;
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "Detect" } });
            }
        }

        /// <summary>
        /// Reads the EXIF orientation from one stream and decodes the image from a second stream on
        /// the same URI, opened because ExifInterface has already read from the first. The image is
        /// rotated with MDPictureHelper.RotateImage. The rectangle held in the static
        /// FaceRectangleModel values is then cut out and stored as a base64 JPEG in
        /// Shared.CroppedFace.
        /// </summary>
        private void CropImage(Android.Net.Uri uri)
        {
            try
            {
                using (Stream imageStream = this.ContentResolver.OpenInputStream(uri))
                {
                    Android.Media.ExifInterface exif = new Android.Media.ExifInterface(imageStream);
                    string orientation = exif.GetAttribute(Android.Media.ExifInterface.TagOrientation);

                    imageStream.Close();

                    using (Stream takenImageStream = this.ContentResolver.OpenInputStream(uri))
                    {
                        
                        // The decode uses no options, so the full-resolution photo is held in
                        // memory alongside the rotated copy until both using blocks end.
                        using(bitmap = BitmapFactory.DecodeStream(takenImageStream, null, null))
                        {
                            takenImageStream.Close();
                            using (Bitmap original = MDPictureHelper.RotateImage(bitmap, orientation))
                            {

                                int h = bitmap.Height;
                                int w = bitmap.Width;
                                // Example: with X 400, Y 600, Width 300 and Height 300, a 300 by
                                // 300 region starting at pixel (400, 600) of the rotated image is
                                // kept. CreateBitmap throws if the rectangle reaches past the
                                // rotated image's edges, and the catch only reports that, leaving
                                // CroppedFace at its previous value.
                                var resizedBitmap = Bitmap.CreateBitmap(original, FaceRectangleModel.X, FaceRectangleModel.Y, FaceRectangleModel.Width, FaceRectangleModel.Height);
                                string croppedImage = Base64Converter.EncodeBytesTo64(MDPictureHelper.CompressToJPeg(resizedBitmap));
                                Shared.CroppedFace = croppedImage;
                            }
                        }


                    }
                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","CropImage"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "CropImage" } });
            }
        }
        /// <summary>
        /// Decodes the image at uri at reduced size and rotates it to its EXIF orientation. It
        /// compresses it to JPEG and stores the base64 string in both
        /// PrimaryDocuments.IdentityDocument and SessionObject.IDImageUri, then shows a copy
        /// resized to the preview. The finally block deletes the content entry at uri whether or
        /// not this succeeded. After a success the base64 strings are the only remaining copy;
        /// after a failure nothing is stored.
        /// </summary>
        private void SaveImage(Android.Net.Uri uri)
        {
            try
            {
                // A forced full collection, a wait for pending finalizers and a second collection
                // run before decoding, so objects released only through finalizers are also
                // reclaimed before the large bitmap is allocated.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                BitmapFactory.Options options = new BitmapFactory.Options();


                // Example: an ImageScale of 30 gives 100 / 30, which rounds to 3 whether the
                // setting is integral or fractional, and a sample size above 1 makes the decoder
                // read a smaller image. A setting above 200 yields 0, which the decoder treats
                // like 1. A setting of 0 throws here and ends in the catch, and finally still
                // deletes the image.
                int imgScale = (int)Math.Round((decimal)(100 / AppConstants.ApplicationSettings.ImageScale));
                options.InSampleSize = imgScale;

                // RGB_565 stores two bytes per pixel and has no alpha channel.
                options.InPreferredConfig = Android.Graphics.Bitmap.Config.Rgb565;//half
                options.InDither = false;

                options.InPurgeable = true;
                options.InInputShareable = true;

                string orientation;
                // This first stream supplies only the EXIF orientation; the stored image is
                // decoded from a fresh stream below, because the EXIF read has already advanced
                // this one.
                using (Stream imageStream = this.ContentResolver.OpenInputStream(uri))
                {
                    Android.Media.ExifInterface exif = new Android.Media.ExifInterface(imageStream);
                    orientation = exif.GetAttribute(Android.Media.ExifInterface.TagOrientation);

                    using (Bitmap originalImageFromGallery = BitmapFactory.DecodeStream(imageStream, null, options))
                    {

                        imageStream.Close();
                    }
                }

                using (Stream takenImageStream = this.ContentResolver.OpenInputStream(uri))
                {
                  
                        using (Bitmap originalImageFromCamera = BitmapFactory.DecodeStream(takenImageStream, null, options))
                        {
                            takenImageStream.Close();
                        using (Bitmap original = MDPictureHelper.RotateImage(originalImageFromCamera, orientation))
                            {

                                 string imageString = Base64Converter.EncodeBytesTo64(MDPictureHelper.CompressToJPeg(original));

                                // Gets information from bitmap and allocate.
                                Shared.UserEnrolRequest.PrimaryDocuments.IdentityDocument = imageString;
                                // Both copies must stay in step: the Next handler checks the
                                // first, ProcessImageTaken decodes the second, and
                                // RemoveTakenPicImage clears both.
                                SessionObject.IDImageUri = imageString;

                                // Width and Height are 0 until the preview has been laid out; they
                                // set the target size passed to LoadAndResizeBitmap.
                                int height = imgIdentity.Height;
                                int width = imgIdentity.Width;

                                //Scaling down the image to display in the view
                                Bitmap newBitmap = MDPictureHelper.LoadAndResizeBitmap(MDPictureHelper.CompressToJPeg(original), width, height);

                                //Set the image in the image view
                                imgIdentity.SetImageBitmap(newBitmap);

                                // Recycle frees the pixel memory at once; the enclosing using
                                // blocks then dispose the already recycled objects.
                                originalImageFromCamera.Recycle();
                                original.Recycle();
                            }
                        }

                }
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","SaveImage"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "SaveImage" } });
                this.ContentResolver.Delete(uri, null, null);
            }
        }

        /// <summary>
        /// Sends the stored document photo to OCR and moves to SupportingDocument with the result.
        /// It decodes SessionObject.IDImageUri rather than PrimaryDocuments.IdentityDocument, which
        /// SaveImage fills with the same string. A null OCR response shows an error and stays on
        /// this screen. Any exception shows its own message in a dialog, and the progress dialog is
        /// dismissed in finally on every path.
        /// </summary>
        private async void ProcessImageTaken()
        {

            try
            {
                OCRVisionController client = new OCRVisionController();

                //Get RAW image scan

                byte[] imageBytes = Base64Converter.DecodeBytesFrom64(SessionObject.IDImageUri);

                using (Stream imageStream = new MemoryStream(imageBytes))
                {
                    dlgProgress = new CustomProgressDialog(this, "Extracting Information...");
                    dlgProgress.ShowProgressDialog();

                    FennoMex.BusinessLogic.CognitiveServices.Models.OCRResponseModel OCRResponse = await client.GetImageTask(imageStream);



                    imageStream.Close(); //close the local image stream

                    if (OCRResponse == null)
                    {
                        Alerter.ShowDialog(this, "Error", "Not processed");
                        return;
                    }
                    else
                    {
                        if (OCRResponse != null)
                        {
                            // The business-logic OCR model is copied into the service-model type
                            // of the same name that Shared.OCRResponse holds; only JsonContent,
                            // Language, Orientation and Success are carried over.
                            Shared.OCRResponse = new FennoMex.ServiceModel.Model.OCRResponseModel
                            {
                                JsonContent = OCRResponse.JsonContent,
                                Language = OCRResponse.Language,
                                Orientation = OCRResponse.Orientation,
                                Success = OCRResponse.Success
                            };
                            StartActivity(new Intent(Android.App.Application.Context, typeof(SupportingDocument)));
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // The exception message is shown to the user as it is, and the report to Crashes
                // carries none of the file and method attributes the other handlers add.
                Alerter.ShowDialog(this, "Info", e.Message);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            finally
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }
            }
        }

        /// <summary>
        /// Clears the preview and the three stored image strings: the full document in both places
        /// and the cropped face. IdentityNumber and the enabled controls are left as they are, so a
        /// new photo can be taken at once, and Next refuses to continue until one is.
        /// </summary>
        private void RemoveTakenPicImage()
        {
            try
            {

                imgIdentity.SetImageResource(Resource.Drawable.no_image);
                Shared.UserEnrolRequest.PrimaryDocuments.IdentityDocument = string.Empty;
                SessionObject.IDImageUri = string.Empty;
                Shared.CroppedFace = string.Empty;
            }
            catch (System.Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    { "FileName","EnrolmentStep1Activity.cs"},
                    { "Method","RemoveTakenPicImage"},
                    { "Environment",AppConstants.Environment}
                };
                Crashes.TrackError(ex, attributes);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs", new Dictionary<string, string> { { "Method", "RemoveTakenPicImage" } });
            }
        }
        #endregion 

    }
}
