/*
 * Collects an applicant's name, email, mobile number, client, product and country, checks the
 * email against existing persons, then captures a face photo before moving to the next enrolment
 * screen. OnCreate loads the country list from a bundled asset, asks for clients and requests
 * location permission. The last known location is reverse-geocoded to preset the country picker
 * and to record a location string on the shared enrolment request. The three pickers share one
 * OnClick callback, and picking a client starts a product request. Service replies arrive through
 * the HandleServiceResults overloads, and Shared.UserEnrolRequest carries data into and out of
 * this screen.
 */
using IN.Galaxyofandroid.Spinerdialog;
using FennoMex.BusinessLogic;
using FennoMex.BusinessLogic.CognitiveServices;
using FennoMex.BusinessLogic.CognitiveServices.Models;
using Shared = FennoMex.BusinessLogic.Shared;
using FennoMex.Common;
using FennoMex.Droid.Utilities;
using FennoMex.ServiceModel.Model;
using FennoMex.Utilities;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Result = Android.App.Result;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Widget;
using ZXing.Mobile;
using File = Java.IO.File;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    /// <summary>
    /// Portrait only. Each IServiceDelegate implementation routes one controller's reply (persons,
    /// clients or products) to the matching HandleServiceResults overload, and IOnSpinerItemClick
    /// routes every picker choice to OnClick.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnrolmentStep2Activity : AppCompatActivity, IOnSpinerItemClick, ServiceModel.IServiceDelegate<ServiceModel.Model.PersonsResponse>, ServiceModel.IServiceDelegate<ServiceModel.Model.ClientResponse>, ServiceModel.IServiceDelegate<ServiceModel.Model.ProductResponse> 
    {
        /// <summary>
        /// Client picker. It is created only when the client reply arrives, so it is null until
        /// then and tapping its button before that does nothing visible.
        /// </summary>
        SpinnerDialog spinnerDialogClients;
        /// <summary>
        /// Product picker. It is rebuilt on every product reply and is null until the first one
        /// arrives.
        /// </summary>
        SpinnerDialog spinnerDialogProducts;
        /// <summary>
        /// Country picker, built once in PopulateSpinners from the asset list.
        /// </summary>
        SpinnerDialog spinnerDialog;
        /// <summary>
        /// Latest client reply. It is stored before the success check, and OnClick uses it to map a
        /// chosen client name back to its ClientId.
        /// </summary>
        ServiceModel.Model.ClientResponse ClientResponse;
        /// <summary>
        /// Filled by LoadJson. If that fails it stays null, and every country lookup then throws
        /// into the surrounding catch.
        /// </summary>
        List<Country> countries;

        /// <summary>
        /// Bound to the imgStepThreeBanner view; its image is chosen per theme in OnCreate.
        /// </summary>
        ImageView imgStepTwoBanner { get; set; }
        /// <summary>
        /// Each layout's ErrorEnabled flag is both the visible error and the validation result that
        /// BtnEnrolScreen4Next_Click reads before submitting.
        /// </summary>
        TextInputLayout txtInputFirstName { get; set; }
        TextInputLayout txtInputLastName { get; set; }
        TextInputLayout txtInputEmail { get; set; }
        TextInputLayout txtInputMobile { get; set; }
        EditText txtFirstName { get; set; }
        EditText txtLastName { get; set; }
        /// <summary>
        /// Shown read-only, filled from the identity number captured on an earlier step.
        /// </summary>
        EditText txtIdNumber { get; set; }
        EditText txtEmail { get; set; }
        /// <summary>
        /// Dial code of the chosen country; it is prefixed to txtMobileNumber to form the stored
        /// mobile number.
        /// </summary>
        EditText txtCountryCode { get; set; }
        EditText txtMobileNumber { get; set; }
        Button btnShowSpinnerDialogClients { get; set; }
        Button btnShowSpinnerDialogProducts { get; set; }
        Button btnShowSpinnerDialog { get; set; }
        /// <summary>
        /// Bound to the btnEnrolScreen3Next view.
        /// </summary>
        Button btnEnrolScreen4Next { get; set; }
        /// <summary>
        /// Sorted name arrays that back the pickers. OnClick decides which picker an item came from
        /// by testing membership here, so a name in both arrays is applied to both.
        /// </summary>
        string[] clients { get; set; }
        string[] products { get; set; }
        /// <summary>
        /// Selected client's name, shown in the already-registered message after the person lookup.
        /// </summary>
        string ClientName { get; set; }
        string ProductName { get; set; }
        /// <summary>
        /// When external storage is mounted, TakeAPicture creates the photo row in external media
        /// storage; otherwise it uses internal storage.
        /// </summary>
        static bool isMounted => Android.OS.Environment.ExternalStorageState.Equals(Android.OS.Environment.MediaMounted);
        /// <summary>
        /// Holds only the most recent progress dialog. Each network call replaces it, and each
        /// reply dismisses whichever one it holds at that moment.
        /// </summary>
        CustomProgressDialog dlgProgress { get; set; }
        /// <summary>
        /// Content Uri of the captured photo. It is null after a cancelled capture.
        /// </summary>
        Android.Net.Uri TakenImageUri { get; set; }
        /// <summary>
        /// Written by ProcessUserImage: empty means the face check passed, otherwise it holds the
        /// text shown to the user.
        /// </summary>
        string ValidationMessage { get; set; }
        /// <summary>
        /// Binds views, applies the theme's branding, starts the client request, loads countries
        /// before PopulateSpinners needs them, then awaits the permission check. The OCR prefill
        /// and the button handlers come only after that await, so button taps do nothing until the
        /// permission check and any location lookup have finished.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                // The step 3 layout supplies every view id looked up below.
                SetContentView(Resource.Layout.EnrolmentStep3Layout);

                txtInputFirstName = FindViewById<TextInputLayout>(Resource.Id.txtInputFirstName);
                txtInputLastName = FindViewById<TextInputLayout>(Resource.Id.txtInputLastName);
                txtInputEmail = FindViewById<TextInputLayout>(Resource.Id.txtInputEmail);
                txtInputMobile = FindViewById<TextInputLayout>(Resource.Id.txtInputMobile);
                imgStepTwoBanner = FindViewById<ImageView>(Resource.Id.imgStepThreeBanner);
                btnShowSpinnerDialogClients = FindViewById<Button>(Resource.Id.btnShowSpinnerDialogClients);
                btnShowSpinnerDialogProducts = FindViewById<Button>(Resource.Id.btnShowSpinnerDialogProducts);

                txtFirstName = FindViewById<EditText>(Resource.Id.txtFirstName);
                txtLastName = FindViewById<EditText>(Resource.Id.txtLastName);
                txtIdNumber = FindViewById<EditText>(Resource.Id.txtIdNumber);
                txtEmail = FindViewById<EditText>(Resource.Id.txtEmail);
                btnShowSpinnerDialog = FindViewById<Button>(Resource.Id.btnShowSpinnerDialog);
                txtCountryCode = FindViewById<EditText>(Resource.Id.txtCountryCode);
                txtMobileNumber = FindViewById<EditText>(Resource.Id.txtMobileNumber);
                btnEnrolScreen4Next = FindViewById<Button>(Resource.Id.btnEnrolScreen3Next);


                // The application's theme id selects the branding. Themes other than the two
                // custom types keep the layout's default images and colours.
                var intResource = Android.App.Application.Context.ApplicationInfo.Theme;
                // Custom type 1: its own banner, picker and primary-button backgrounds, and black
                // text in all input fields.
                if (intResource == Resource.Style.CustomThemeType1)
                {
                    imgStepTwoBanner.SetImageResource(Resource.Drawable.enrolcustomertype1);

                    btnShowSpinnerDialogClients.SetBackgroundResource(Resource.Drawable.customType1_buttonBg);
                    btnShowSpinnerDialogProducts.SetBackgroundResource(Resource.Drawable.customType1_buttonBg);
                    btnShowSpinnerDialog.SetBackgroundResource(Resource.Drawable.customType1_buttonBg);


                    txtFirstName.SetTextColor(Android.Graphics.Color.Black);
                    txtLastName.SetTextColor(Android.Graphics.Color.Black);
                    txtIdNumber.SetTextColor(Android.Graphics.Color.Black);
                    txtEmail.SetTextColor(Android.Graphics.Color.Black);
                    txtMobileNumber.SetTextColor(Android.Graphics.Color.Black);
                    txtCountryCode.SetTextColor(Android.Graphics.Color.Black);


                    btnEnrolScreen4Next.SetBackgroundResource(Resource.Drawable.customType1primarybutton);
                }

                // Custom type 2: same treatment with the type 2 drawables.
                if (intResource == Resource.Style.CustomThemeType2)
                {
                    imgStepTwoBanner.SetImageResource(Resource.Drawable.enrolcustomertype2);
                    btnShowSpinnerDialogClients.SetBackgroundResource(Resource.Drawable.customType2_buttonBg);
                    btnShowSpinnerDialogProducts.SetBackgroundResource(Resource.Drawable.customType2_buttonBg);
                    btnShowSpinnerDialog.SetBackgroundResource(Resource.Drawable.customType2_buttonBg);

                    txtFirstName.SetTextColor(Android.Graphics.Color.Black);
                    txtLastName.SetTextColor(Android.Graphics.Color.Black);
                    txtIdNumber.SetTextColor(Android.Graphics.Color.Black);
                    txtEmail.SetTextColor(Android.Graphics.Color.Black);
                    txtMobileNumber.SetTextColor(Android.Graphics.Color.Black);
                    txtCountryCode.SetTextColor(Android.Graphics.Color.Black);

                    btnEnrolScreen4Next.SetBackgroundResource(Resource.Drawable.customType2primarybutton);
                }

                if (ActionBar != null)
                    ActionBar.Hide();

                // The identity number comes from the document captured earlier and cannot be
                // edited here.
                txtIdNumber.Enabled = false;
                txtIdNumber.Text = Shared.UserEnrolRequest.IdentityNumber;

                // Shown while clients load. It is dismissed by the client reply, or by the finally
                // of OnRequestPermissionsResult, whichever runs first.
                dlgProgress = new CustomProgressDialog(this, "Processing...");
                dlgProgress.ShowProgressDialog();

                ClientController clientController = new ClientController();
                // The reply comes back through HandleServiceResults(ClientResponse), which builds
                // the client picker.
                clientController.ReturnClients(this);

                // Must run before PopulateSpinners, which reads countries.
                LoadJson();

                PopulateSpinners();

                // Registers this activity with the current-activity plugin, which CrossPermissions
                // uses to show its request from this screen.
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
                // If location is already granted, this also fetches the location and presets the
                // country picker before the lines below run.
                await CheckPermissionAsync();

                // Prefills first and last name with the OCR helper that matches the primary
                // document type. Any other document type leaves both fields for the user to type.
                if (Shared.UserEnrolRequest.PrimaryDocuments.DocumentType == DocumentTypes.SmartIdCard)
                    FennoMex.Utilities.OCRHelper.IdCardExtraction(txtFirstName, txtLastName, null);
                else if (Shared.UserEnrolRequest.PrimaryDocuments.DocumentType == DocumentTypes.GreenIdBook)
                    FennoMex.Utilities.OCRHelper.IdBookExtraction(txtFirstName, txtLastName, null);
                else if (Shared.UserEnrolRequest.PrimaryDocuments.DocumentType == DocumentTypes.Passport)
                    FennoMex.Utilities.OCRHelper.ZAFPassportExtraction(txtFirstName, txtLastName, null);

                // Handlers are attached last, after the awaited permission check above.
                btnShowSpinnerDialogClients.Click += BtnShowSpinnerDialogClients_Click;
                btnShowSpinnerDialogProducts.Click += BtnShowSpinnerDialogProducts_Click;
                btnShowSpinnerDialog.Click += BtnShowSpinnerDialog_Click;
                btnEnrolScreen4Next.Click += BtnEnrolScreen4Next_Click;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" },{ "Method", "OnCreation" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "OnCreate" } });
            }
        }

        /// <summary>
        /// Resets the client, product, name, email, mobile and coordinate fields this screen writes
        /// to Shared, so a later visit starts without them. new Guid() is Guid.Empty. Country,
        /// CountryCode, the agreement and the profile photo are not reset.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();

                Shared.UserEnrolRequest.ClientId = new Guid();
                Shared.UserEnrolRequest.ClientProductId = new Guid();
                Shared.UserEnrolRequest.FirstName = String.Empty;
                Shared.UserEnrolRequest.LastName = String.Empty;
                Shared.UserEnrolRequest.EmailAddress = String.Empty;
                Shared.UserEnrolRequest.MobileNumber = String.Empty;
                Shared.Latitude = 0;
                Shared.Longitude = 0;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "OnDestroy" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "OnDestroy" } });
            }
        }

        /// <summary>
        /// Builds the country picker from the asset list sorted by name. It presets the picker and
        /// dial code when Shared.Country, set by an earlier location lookup or visit, names a
        /// listed country.
        /// </summary>
        private void PopulateSpinners()
        {
            try
            {
                // Throws when countries is null. The picker then stays unbuilt and the catch only
                // logs the failure.
                var items = countries.Select(i => i.Name).ToArray();
                // Culture-invariant ordering keeps the list order the same whatever the device
                // locale.
                Array.Sort(items, StringComparer.InvariantCulture);

                spinnerDialog = new SpinnerDialog(this, items, "Search Country");
                spinnerDialog.BindOnSpinerListener(this);

                // The stored country name must match a Name in CountryList.json exactly; any
                // other name leaves the picker on its prompt.
                if (!string.IsNullOrEmpty(Shared.Country) && countries.Any(x => x.Name == Shared.Country))
                {
                    btnShowSpinnerDialog.Text = Shared.Country;
                    // The Any check above guarantees a match, so FirstOrDefault returns a country
                    // here.
                    txtCountryCode.Text = countries.FirstOrDefault(x => x.Name == Shared.Country).Dial_Code;

                }
                else
                    btnShowSpinnerDialog.Text = "-- Please Select Country --";
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "PopulateSpinner" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "PopulateSpinners" } });
            }
        }

        /// <summary>
        /// Reads CountryList.json from the app's assets and deserializes it into countries, mapping
        /// Name, Dial_Code and Code by property name. On any failure, countries keeps its previous
        /// value.
        /// </summary>
        public void LoadJson()
        {
            try
            {
                using (var reader = new System.IO.StreamReader(Assets.Open("CountryList.json")))
                {
                    string json = reader.ReadToEnd();
                    countries = JsonConvert.DeserializeObject<List<Country>>(json);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "LoadJson" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "LoadJson" } });
            }
        }

        /// <summary>
        /// Every touch or key on this screen restarts the inactivity logout timer and also records
        /// an analytics event.
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                TimeoutLogout.ResetTimer();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "OnUserInteraction" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "OnUserInteraction" } });
            }
        }

        /// <summary>
        /// Uses the cached last known position, not a new fix, so it can be null on a device with
        /// no stored location. In that case Shared.Country keeps its earlier value and nothing is
        /// shown to the user.
        /// </summary>
        async System.Threading.Tasks.Task GetLocation()
        {
            try
            {
                var location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();

                if (location != null)
                {
                    // Coordinates go into Shared first because GetLocationInfo reads them from
                    // there.
                    Shared.Latitude = location.Latitude;
                    Shared.Longitude = location.Longitude;

                    await GetLocationInfo();
                }
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fnsEx)
            {
                Alerter.ShowDialog(this, "Info", "Could not retrieve your location. This feature is not supported");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(fnsEx, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "GetLocation" }, { "Environment", AppConstants.Environment } });

            }
            catch (Xamarin.Essentials.FeatureNotEnabledException fneEx)
            {
                Alerter.ShowDialog(this, "Info", "Could not retrieve your location. This feature is not enabled");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(fneEx, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "GetLocation" }, { "Environment", AppConstants.Environment } });

            }
            catch (Xamarin.Essentials.PermissionException pEx)
            {
                Alerter.ShowDialog(this, "Info", "Could not retrieve your location. Permission has not been granted");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(pEx, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "GetLocation" }, { "Environment", AppConstants.Environment } });

            }
            catch (Exception ex)
            {
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "GetLocation" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "GetLocation" } });
            }
        }

        /// <summary>
        /// Reverse-geocodes Shared.Latitude and Shared.Longitude. The first placemark's country
        /// name becomes Shared.Country, which callers then match by exact name against the asset
        /// list.
        /// </summary>
        async System.Threading.Tasks.Task GetLocationInfo()
        {
            try
            {
                var placeMarks = await Xamarin.Essentials.Geocoding.GetPlacemarksAsync(Shared.Latitude, Shared.Longitude);

                // The ?. covers a null result. An empty list gives null and takes the alert
                // branch.
                var placemark = placeMarks?.FirstOrDefault();

                if (placemark != null)
                {
                    Shared.Country = placemark.CountryName;

                    // The agreement may not exist yet at this step, so it is created before
                    // Location is set.
                    if (Shared.UserEnrolRequest.Agreement == null)
                        Shared.UserEnrolRequest.Agreement = new ServiceModel.Model.Agreement();

                    // Joins seven placemark parts with ", " in order, country first and street
                    // last; null parts concatenate as empty. For example country "C", area "A",
                    // locality "L", number "12", street "Main Rd", others null, gives "C, A, , L,
                    // , 12, Main Rd".
                    Shared.UserEnrolRequest.Agreement.Location = placemark.CountryName + ", " + placemark.AdminArea + ", " + placemark.SubAdminArea + ", " + placemark.Locality + ", " + placemark.SubLocality + ", " + placemark.SubThoroughfare + ", " + placemark.Thoroughfare;
                }
                else
                    Alerter.ShowDialog(this, "Info", "Could not retrieve your location information.");

            }
            catch (Xamarin.Essentials.FeatureNotSupportedException fnsEx)
            {
                Alerter.ShowDialog(this, "Info", "Could not retrieve your location information. This feature is not supported");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(fnsEx, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "GetLocationInfo" }, { "Environment", AppConstants.Environment } });

            }
            catch (Exception ex)
            {
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "GetLocationInfo" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "GetLocationInfo" } });
            }
        }

        /// <summary>
        /// Called by Android after the location request. It forwards the result to the permissions
        /// plugin, then fetches the location and presets the country picker when access is granted.
        /// The finally dismisses whatever progress dialog dlgProgress holds at that point.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Forwarding lets the plugin complete the RequestPermissionsAsync call awaited in
                // CheckPermissionAsync.
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

                // Only the first result is read. The request here asks for location alone; an
                // interrupted request has none.
                if (grantResults.Length > 0 && grantResults[0] == global::Android.Content.PM.Permission.Granted)
                {
                    // Awaited so Shared.Country is updated before it is matched below.
                    await GetLocation();

                    // Same match as PopulateSpinners: the country must be non-empty and appear by
                    // exact name in the asset list.
                    if (!string.IsNullOrEmpty(Shared.Country) && countries.Any(x => x.Name == Shared.Country)) { 
                        btnShowSpinnerDialog.Text = Shared.Country;
                        txtCountryCode.Text = countries.FirstOrDefault(x => x.Name == Shared.Country).Dial_Code;
                    }
                    else
                        btnShowSpinnerDialog.Text = "-- Please Select Country --";
                }
                else
                    btnShowSpinnerDialog.Text = "-- Please Select Country --";
            }
            catch (Exception ex)
            {
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "UpdateEnrolmentOfficerActivity.cs" }, { "Method", "OnRequestPermissionsResult" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - UpdateEnrolmentOfficerActivity.cs", new Dictionary<string, string> { { "Method", "OnRequestPermissionsResult" } });

                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();
            }
        }

        /// <summary>
        /// If location is already granted, this fetches the location and presets the country now.
        /// Otherwise it asks for the permission, and the location work happens in
        /// OnRequestPermissionsResult.
        /// </summary>
        async System.Threading.Tasks.Task CheckPermissionAsync()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);

                if (status != PermissionStatus.Granted)
                {
                    try
                    {
                        // Throws if the request cannot be made; the inner catch logs it and shows
                        // the exception's own message.
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Location);
                        status = results[Plugin.Permissions.Abstractions.Permission.Location];
                    }
                    catch (Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "UpdateEnrolmentOfficerActivity.cs" }, { "Method", "RequestPermissionsAsync" }, { "Environment", AppConstants.Environment } });
                        Alerter.ShowDialog(this, "Info", ex.Message);
                    }
                }
                else
                {
                    // Already granted: the same location-then-country sequence as
                    // OnRequestPermissionsResult.
                    await GetLocation();

                    if (!string.IsNullOrEmpty(Shared.Country) && countries.Any(x => x.Name == Shared.Country))
                    { 
                        btnShowSpinnerDialog.Text = Shared.Country;
                        txtCountryCode.Text = countries.FirstOrDefault(x => x.Name == Shared.Country).Dial_Code;
                    }
                    else
                        btnShowSpinnerDialog.Text = "-- Please Select Country --";
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the inner request is logged and shown as the generic network
                // message.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "UpdateEnrolmentOfficerActivity.cs" }, { "Method", "CheckStoragePermissionAsync" }, { "Environment", AppConstants.Environment } });
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - UpdateEnrolmentOfficerActivity.cs", new Dictionary<string, string> { { "Method", "CheckStoragePermissionAsync" } });
            }
        }

        /// <summary>
        /// Opens the client picker. Before the client reply has arrived, spinnerDialogClients is
        /// null; the resulting exception is caught and only logged.
        /// </summary>
        void BtnShowSpinnerDialogClients_Click(object sender, EventArgs e)
        {
            try
            {
                spinnerDialogClients.ShowSpinerDialog();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "BtnShowSpinnerDialogClients_Click" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "BtnShowSpinnerDialogClients_Click" } });
            }
        }

        /// <summary>
        /// Opens the product picker. It is null until a product reply has arrived, so a tap before
        /// a client is chosen only logs an exception.
        /// </summary>
        void BtnShowSpinnerDialogProducts_Click(object sender, EventArgs e)
        {
            try
            {
                spinnerDialogProducts.ShowSpinerDialog();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "BtnShowSpinnerDialogProducts_Click" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "BtnShowSpinnerDialogProducts_Click" } });
            }
        }

        /// <summary>
        /// Opens the country picker built in PopulateSpinners.
        /// </summary>
        void BtnShowSpinnerDialog_Click(object sender, EventArgs e)
        {
            try
            {
                spinnerDialog.ShowSpinerDialog();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "BtnShowSpinnerDialog_Click" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "BtnShowSpinnerDialog_Click" } });
            }
        }

        /// <summary>
        /// One callback for all three pickers. The chosen name is tested against clients, products
        /// and countries in turn, and each list that contains it is applied; matching is by name,
        /// not position.
        /// </summary>
        public void OnClick(string item, int position)
        {
            try
            {
                // clients is still null if the client reply has not arrived; no client matches then.
                if (clients != null && clients.Contains(item))
                {
                    var client = item ?? "-- Please Select Client --";
                    ClientName = client;

                    // Maps the name back to its ClientId through the stored client reply. If
                    // several clients share a name, the first is taken.
                    Shared.UserEnrolRequest.ClientId = ClientResponse.Clients.FirstOrDefault(x => x.Name == client).ClientId;
                    btnShowSpinnerDialogClients.Text = item;

                    // Choosing a client fetches its products. The reply rebuilds the product
                    // picker and resets its button to the prompt.
                    dlgProgress = new CustomProgressDialog(this, "Processing...");
                    dlgProgress.ShowProgressDialog();

                    ProductController productController = new ProductController();
                    productController.ReturnProducts(this, Shared.UserEnrolRequest.ClientId.ToString());
                }

                if (products != null)
                {
                    // Maps the display text to its ClientProductId through Shared.ProductResponse,
                    // the last product reply. If texts repeat, the first match wins.
                    if (products.Contains(item))
                    {
                        var product = item ?? "-- Please Select Product --";
                        ProductName = product;
                        Shared.UserEnrolRequest.ClientProductId = Shared.ProductResponse.Products.FirstOrDefault(x => x.DisplayText == product).ClientProductId;
                        btnShowSpinnerDialogProducts.Text = item;
                    }
                }

                // Throws if countries is null. The catch only logs it, and the button then keeps
                // its old text.
                if (countries.Any(x => x.Name == item))
                {
                    txtCountryCode.Text = countries.FirstOrDefault(x => x.Name == item).Dial_Code;
                    btnShowSpinnerDialog.Text = item;
                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "OnClick" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "OnClick" } });
            }
        }

        /// <summary>
        /// Validates in two stages. First the four text fields get their errors set together, so
        /// every problem shows at once. Then special characters and picker choices are checked,
        /// each with a dialog that returns at the first failure. Only when no layout has an error
        /// is the request filled and the person lookup started.
        /// </summary>
        void BtnEnrolScreen4Next_Click(object sender, EventArgs e)
        {
            try
            {
                string mobileNo = String.Empty;

                if (string.IsNullOrEmpty(txtFirstName.Text))
                {
                    txtInputFirstName.ErrorEnabled = true;
                    txtInputFirstName.Error = "First Name is required";
                }
                else
                    txtInputFirstName.ErrorEnabled = false;

                if (string.IsNullOrEmpty(txtLastName.Text))
                {
                    txtInputLastName.ErrorEnabled = true;
                    txtInputLastName.Error = "Last Name is required";
                }
                else
                    txtInputLastName.ErrorEnabled = false;

                // An empty and a malformed email show the same error.
                if (string.IsNullOrEmpty(txtEmail.Text) || !Common.Validation.Validation.IsEmail(txtEmail.Text, false))
                {
                    txtInputEmail.ErrorEnabled = true;
                    txtInputEmail.Error = "Invalid Email Address";
                }
                else
                    txtInputEmail.ErrorEnabled = false;

                // Built before validation. For example, dial code "+44" and number "7700900123"
                // give "+447700900123".
                mobileNo = txtCountryCode.Text + txtMobileNumber.Text;

                // Only length is checked: nine or more characters pass, so "12345678" (eight) sets
                // the error.
                if (string.IsNullOrEmpty(txtMobileNumber.Text) || txtMobileNumber.Text.Length < 9)
                {
                    txtInputMobile.ErrorEnabled = true;
                    txtInputMobile.Error = "Invalid Mobile Number";
                }
                else
                    txtInputMobile.ErrorEnabled = false;




                // Characters refused in names. The pipe is the separator, so it is not itself in
                // the list; hyphens, apostrophes and spaces are not in it either.
                string[] list = ("/|*|+|!|@|$|%|^|&|(|)|=|,|\\|:|;|~|`").Split('|');

                // The first listed character found in the first name stops here with a dialog,
                // before the last name and the pickers are checked.
                foreach (var value in list)
                {
                    if (txtFirstName.Text.Contains(value))
                    {
                        Alerter.ShowDialog(this, "Validation", "First Name cannot contain special characters");
                        return;
                    }
                }

                foreach (var value in list)
                {
                    if (txtLastName.Text.Contains(value))
                    {
                        Alerter.ShowDialog(this, "Validation", "Last Name cannot contain special characters");
                        return;
                    }
                }

                // Pickers are judged by their button text. Any text containing "Please Select", or
                // none, means no choice was made.
                if (btnShowSpinnerDialogClients.Text.Contains("Please Select") || string.IsNullOrEmpty(btnShowSpinnerDialogClients.Text))
                {
                    Alerter.ShowDialog(this, "Validation", "Please select a client");
                    return;
                }

                if (btnShowSpinnerDialogProducts.Text.Contains("Please Select") || string.IsNullOrEmpty(btnShowSpinnerDialogProducts.Text))
                {
                    Alerter.ShowDialog(this, "Validation", "Please select a product");
                    return;
                }

                if (btnShowSpinnerDialog.Text.Contains("Please Select") || string.IsNullOrEmpty(btnShowSpinnerDialog.Text))
                {
                    Alerter.ShowDialog(this, "Validation", "Please select a country");
                    return;
                }

                // The ErrorEnabled flags set above are the validation result. If any is on,
                // nothing is submitted and no dialog is shown beyond the field errors.
                if (!txtInputFirstName.ErrorEnabled &&
                    !txtInputLastName.ErrorEnabled &&
                    !txtInputEmail.ErrorEnabled &&
                    !txtInputMobile.ErrorEnabled)
                {
                    Shared.UserEnrolRequest.FirstName = txtFirstName.Text;
                    Shared.UserEnrolRequest.LastName = txtLastName.Text;
                    Shared.UserEnrolRequest.EmailAddress = txtEmail.Text;
                    // Stores the combined dial code and number, not the raw field.
                    Shared.UserEnrolRequest.MobileNumber = mobileNo;
                    Shared.CountryCode = txtCountryCode.Text;
                    // The country name is taken from the picker's button text.
                    Shared.Country = btnShowSpinnerDialog.Text;
                    if (Shared.UserEnrolRequest.Agreement == null)
                        Shared.UserEnrolRequest.Agreement = new ServiceModel.Model.Agreement();
                    // Any signatures from an earlier pass are cleared before moving on.
                    Shared.UserEnrolRequest.Agreement.ApplicantSignature = string.Empty;
                    Shared.UserEnrolRequest.Agreement.OfficerSignature = string.Empty;
                    string clientId = Shared.UserEnrolRequest.ClientId.ToString();
                    int searchExclusion = 8;
                    // The lookup is keyed on the chosen client and the email just entered.
                    string operationEmail = Shared.UserEnrolRequest.EmailAddress;

                    dlgProgress = new CustomProgressDialog(this, "Processing...");
                    dlgProgress.ShowProgressDialog();

                    PersonController personController = new PersonController();
                    // The reply arrives through HandleServiceResults(PersonsResponse), which
                    // decides whether to go on to the photo.
                    personController.ReturnPersons(this, clientId, searchExclusion, operationEmail);
                }


            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "BtnEnrolScreen4Next_Click" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "BtnEnrolScreen4Next_Click" } });
            }
        }

        /// <summary>
        /// Handles the person lookup. A failed call or a missing list shows the service's message.
        /// Any returned person is reported as the email already being registered with the client.
        /// Otherwise, if a camera app exists, a dialog offers to open it.
        /// </summary>
        public void HandleServiceResults(ServiceModel.Model.PersonsResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();

                // A null reply object throws here; the catch then shows the generic network
                // message.
                if (resultRootObject.Persons == null || isSuccessfull == false)
                {
                    Alerter.ShowDialog(this, "Call Failed", message);
                    return;
                }

                if (resultRootObject.Persons.Count() > 0)
                {
                    Alerter.ShowDialog(this, "Info", Shared.UserEnrolRequest.EmailAddress + " is already registered as a " + ClientName + " client");
                    return;
                }

                if (!IsThereAnAppToTakePictures())
                {
                    Alerter.ShowDialog(this, "Authentication Failed", "Unable to process Facial Authentication. Please try again later.");
                    return;
                }

                // The dialog is cancelable. Dismissing it without Go leaves the user on this
                // screen, and pressing Next again repeats the lookup.
                Android.App.AlertDialog.Builder alertAkwa = new Android.App.AlertDialog.Builder(this);
                alertAkwa.SetTitle("Info");
                alertAkwa.SetMessage(PopupMessage.UserFacialBiometrics);

                alertAkwa.SetPositiveButton("Go", (senderAlert, args) =>
                {
                    TakeAPicture();
                });

                alertAkwa.SetCancelable(true);
                alertAkwa.Show();

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "PersonResponse" }, { "Environment", AppConstants.Environment } });
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "PersonResponse" } });
            }
        }

        /// <summary>
        /// Handles the client reply. An officer of the master client whose Mode is not 1 may choose
        /// from every client. Any other officer gets a list filtered to their own client name,
        /// which is preselected and immediately triggers a product request.
        /// </summary>
        public void HandleServiceResults(ServiceModel.Model.ClientResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                ClientResponse = resultRootObject;

                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();

                // A failed call leaves spinnerDialogClients unbuilt, so the client button stays
                // inert.
                if (resultRootObject.Clients == null || isSuccessfull == false)
                {
                    Alerter.ShowDialog(this, "Could not retrieve Clients", message);
                    return;
                }

                // Compares client names case-insensitively through ToLower.
                if (Shared.CurrentUser.Officer.ClientName.ToLower() == Shared.MasterClient.ToLower() && Shared.CurrentUser.Officer.Mode != 1)
                {
                    clients = resultRootObject.Clients.Select(x => x.Name).ToArray();
                    Array.Sort(clients, StringComparer.InvariantCulture);

                    spinnerDialogClients = new SpinnerDialog(this, clients, "Search Clients");
                    spinnerDialogClients.BindOnSpinerListener(this);
                }
                else
                {
                    // Unlike the check above, this filter is an exact, case-sensitive match. With
                    // no match, clients[0] throws, and the catch shows the generic message.
                    clients = resultRootObject.Clients.Select(x => x.Name).Where(y => y.Equals(Shared.CurrentUser.Officer.ClientName)).ToArray();
                    Array.Sort(clients, StringComparer.InvariantCulture);

                    spinnerDialogClients = new SpinnerDialog(this, clients, "Search Clients");
                    spinnerDialogClients.BindOnSpinerListener(this);

                    btnShowSpinnerDialogClients.Text = clients[0];

                    // Both values come from the first client whose name equals the preselected
                    // one.
                    Shared.UserEnrolRequest.ClientId = resultRootObject.Clients.FirstOrDefault(x => x.Name == clients[0]).ClientId;
                    ClientName = resultRootObject.Clients.FirstOrDefault(x => x.Name == clients[0]).Name;

                    // The product reply closes this dialog.
                    dlgProgress = new CustomProgressDialog(this, "Processing...");
                    dlgProgress.ShowProgressDialog();

                    ProductController productController = new ProductController();
                    productController.ReturnProducts(this, Shared.UserEnrolRequest.ClientId.ToString());
                }


            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "ClientResponse" }, { "Environment", AppConstants.Environment } });
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "ClientResponse" } });
            }
        }

        /// <summary>
        /// Handles the product reply. It stores the reply in Shared.ProductResponse, which OnClick
        /// and OnActivityResult read later, builds a sorted product picker and returns the button
        /// to its prompt, so a product chosen for an earlier client is no longer shown.
        /// </summary>
        public void HandleServiceResults(ServiceModel.Model.ProductResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                // Stored before the success check, so a failed reply also replaces the previous
                // one.
                Shared.ProductResponse = resultRootObject;

                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();

                if (resultRootObject.Products == null || isSuccessfull == false)
                {
                    Alerter.ShowDialog(this, "Could not retrieve products", message);
                    return;
                }

                products = resultRootObject.Products.Select(x => x.DisplayText).ToArray();
                Array.Sort(products, StringComparer.InvariantCulture);

                spinnerDialogProducts = new SpinnerDialog(this, products, "Search Products");
                spinnerDialogProducts.BindOnSpinerListener(this);

                btnShowSpinnerDialogProducts.Text = "-- Please Select Product --";

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "ProductResponse" }, { "Environment", AppConstants.Environment } });
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "ProductResponse" } });
            }
        }

        /// <summary>
        /// Creates an empty MediaStore image row and passes its Uri as the camera's output, so the
        /// full-size photo is written there. App.PicUri keeps that Uri for OnActivityResult, which
        /// receives the result under request code 0.
        /// </summary>
        void TakeAPicture()
        {
            try
            {
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                App.PicUri = ContentResolver.Insert(isMounted ? MediaStore.Images.Media.ExternalContentUri : MediaStore.Images.Media.InternalContentUri, new ContentValues());
                intent.PutExtra(MediaStore.ExtraOutput, App.PicUri);
                StartActivityForResult(intent, 0);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "TakeAPicture" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "TakeAPicture" } });
            }
        }

        /// <summary>
        /// Makes sure a CameraAppDemo folder exists under the public Pictures directory and keeps
        /// it in App._dir.
        /// </summary>
        void CreateDirectoryForPictures()
        {
            try
            {
                App._dir = new File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "CameraAppDemo");
                if (!App._dir.Exists())
                    App._dir.Mkdirs();
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "CreateDirectoryForPictures" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "CreateDirectoryForPictures" } });
            }
        }

        /// <summary>
        /// True when at least one installed activity answers the image-capture intent. Any
        /// exception counts as false.
        /// </summary>
        bool IsThereAnAppToTakePictures()
        {
            try
            {
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                var availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "IsThereAnAppToTakePictures" }, { "Environment", AppConstants.Environment } });
                return false;
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "IsThereAnAppToTakePictures" } });
            }
        }

        /// <summary>
        /// Handles the camera result; every request code is treated as the capture. On success the
        /// photo's Uri is taken from the intent if the camera returned one, otherwise from
        /// App.PicUri. The photo is saved as base64 and then face-checked. The chosen product's
        /// Agreement text then decides the next screen.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode == Result.Ok)
                {
                    // Cameras that write to the supplied output Uri may return no data, so the
                    // pre-created Uri is used.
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
                else
                {
                    // A cancelled capture drops the blank MediaStore row and any earlier photo's Uri.
                    ContentResolver.Delete(App.PicUri, null, null);
                    TakenImageUri = null;
                }
                System.GC.Collect();

                if (TakenImageUri == null || TakenImageUri == null)
                {
                    Alerter.ShowDialog(this, "Info", "Theres a problem with the picture taken. Please try again.");
                    return;
                }
                    

                // Dismissed right after the face check returns.
                dlgProgress = new CustomProgressDialog(this, "Processing Facial Biometrics...");
                dlgProgress.ShowProgressDialog();

                await ProcessUserImage();

                if (dlgProgress != null)
                    dlgProgress.dismissProgressDialog();
                
                // A failed face check shows its message and keeps the user here, ready to capture
                // again.
                if (!string.IsNullOrEmpty(ValidationMessage))
                {
                    Alerter.ShowDialog(this, "Info", ValidationMessage);
                    ContentResolver.Delete(TakenImageUri, null, null);
                    return;
                }

                // Throws if no product has the selected ClientProductId; the catch then only logs
                // it. An empty Agreement means there is nothing to sign.
                if (string.IsNullOrEmpty(Shared.ProductResponse.Products.FirstOrDefault(x => x.ClientProductId == Shared.UserEnrolRequest.ClientProductId).Agreement))
                {
                    // With nothing to sign, the agreement is dropped, the face is marked verified
                    // and the flow skips ahead to step 5.
                    Shared.UserEnrolRequest.Agreement = null;
                    Shared.UserEnrolRequest.FaceVerified = true;
                    StartActivity(new Intent(global::Android.App.Application.Context, typeof(EnrolmentStep5Activity)));
                }
                else
                    StartActivity(new Intent(global::Android.App.Application.Context, typeof(EnrolmentStep3Activity)));


            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "OnActivityResult" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "OnActivityResult" } });
                // Runs on every result, cancelled ones included, and appends whatever EnrolUserUri
                // holds at that moment.
                SessionObject.SessionImages.Add(SessionObject.EnrolUserUri);

            }
        }

        /// <summary>
        /// Decodes the photo at reduced size, rotates it upright using its EXIF orientation,
        /// compresses it to JPEG and base64-encodes it. The string is stored both in
        /// SessionObject.EnrolUserUri and as the applicant profile on the request. The stream is
        /// opened twice because reading the EXIF data consumes the first one.
        /// </summary>
        void SaveImage(Android.Net.Uri uri)
        {
            try
            {
                // Collects, runs finalizers and collects again, so bitmaps that are no longer
                // referenced are freed before the large decode.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

                BitmapFactory.Options options = new BitmapFactory.Options();
                // With ImageScale 25, 100 / 25 gives 4, so the photo decodes at a quarter of its
                // width and height. The decoder rounds other sample sizes down to a power of two.
                int imageScale = (int)Math.Round((decimal)(100 / AppConstants.ApplicationSettings.ImageScale));
                options.InSampleSize = imageScale;
                // RGB_565 uses two bytes per pixel instead of four and has no alpha channel.
                options.InPreferredConfig = Bitmap.Config.Rgb565;
                options.InDither = false;
                options.InPurgeable = true;
                options.InInputShareable = true;

                string orientation;
                using (var inputStream = ContentResolver.OpenInputStream(uri))
                {
                    ExifInterface exif = new ExifInterface(inputStream);
                    // The orientation tag is kept as a string for MDPictureHelper.RotateImage.
                    orientation = exif.GetAttribute(ExifInterface.TagOrientation);
                    inputStream.Close();
                }

                using (var inputStream = ContentResolver.OpenInputStream(uri))
                using (Bitmap srcBmp = BitmapFactory.DecodeStream(inputStream, null, options))
                {
                    inputStream.Close();

                    using (Bitmap dstBmp = MDPictureHelper.RotateImage(srcBmp, orientation))
                    {
                        string imageString = Common.Base64Converter.EncodeBytesTo64(MDPictureHelper.CompressToJPeg(dstBmp));

                        SessionObject.EnrolUserUri = imageString;
                        Shared.UserEnrolRequest.PrimaryDocuments.ApplicantProfile = imageString;

                        // Both bitmaps are recycled once the base64 string exists; nothing later
                        // reads them.
                        srcBmp.Recycle();
                        dstBmp.Recycle();
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "SaveImage" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "SaveImage" } });
            }
        }

        /// <summary>
        /// Sends the photo to face detection and leaves the outcome in ValidationMessage. It stays
        /// empty only when a face came back and its glasses value reduces to nothing once
        /// "NoGlasses" is removed. The photo row is deleted in finally whatever the outcome; the
        /// base64 copy from SaveImage is what the request keeps.
        /// </summary>
        async System.Threading.Tasks.Task ProcessUserImage()
        {
            // Cleared first so a message from an earlier attempt cannot block this one.
            ValidationMessage = string.Empty;

            var faceController = new FaceController();
            try
            {
                using (var takenImageStream = ContentResolver.OpenInputStream(TakenImageUri))
                {

                    ServiceModel.Model.Base.ResponseModel<FaceDetectionModel> faceResponse = null;
                    faceResponse = await faceController.ExecuteFaceDetection(takenImageStream, "");

                    if (faceResponse == null)
                    {
                        ValidationMessage = "Unable to successfully detect a face. Please try again.";
                    }
                    else if (faceResponse.Data == null)
                    {
                        // Prefers the service's own error text when it gives one.
                        ValidationMessage = string.IsNullOrEmpty(faceResponse.Result.Error) ? "Unable to successfully detect a face. Please try again." : faceResponse.Result.Error;
                    }
                    else if (faceResponse.Data.Glasses.Replace("NoGlasses", "") != string.Empty)
                    {
                        ValidationMessage = "Please remove your " + faceResponse.Data.Glasses;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a stream that cannot be opened, is shown as the same
                // detection message.
                ValidationMessage = "Unable to successfully detect a face. Please try again.";
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> { { "FileName", "EnrolmentStep3Activity.cs" }, { "Method", "ProcessUserImage" }, { "Environment", AppConstants.Environment } });
            }
            finally
            {
                ContentResolver.Delete(TakenImageUri, null, null);

                faceController = null;

                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(AppConstants.Environment + " - EnrolmentStep3Activity.cs", new Dictionary<string, string> { { "Method", "ProcessUserImage" } });
            }
        }

        /// <summary>
        /// Shape of each CountryList.json entry. Name is what the pickers and Shared.Country match
        /// on, and Dial_Code fills txtCountryCode.
        /// </summary>
        public class Country
        {
            public string Name { get; set; }
            public string Dial_Code { get; set; }
            public string Code { get; set; }
        }
    }
}
