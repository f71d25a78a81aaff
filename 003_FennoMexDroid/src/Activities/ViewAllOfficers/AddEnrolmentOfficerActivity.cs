/*
 * Builds the add-officer form, fills the mode spinner from EnrolmentOfficerMode and preselects
 * Normal. On Add, UserEntryValidation checks the entries and an OfficerCreateRequest is built from
 * them plus the logged-in officer's session and client. A confirmation dialog sends it through
 * OfficerAccountController only when Add is pressed. The controller answers in
 * HandleServiceResults, which dismisses the progress dialog and shows either a success alert or
 * the service's message. Exceptions go to App Center Crashes, and each method logs an Analytics
 * event in finally.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using FennoMex.BusinessLogic;
using FennoMex.Common;
using FennoMex.Droid.Utilities;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace FennoMex.Droid.Activities.ViewAllOfficers
{
    /// <summary>
    /// Lets an administrator add an enrolment officer to their own client. The new officer's mode is
    /// picked from the EnrolmentOfficerMode names; the service gives the officer a first password.
    /// </summary>
    [Activity(Label = "AddEnrolmentOfficerActivity")]
    public class AddEnrolmentOfficerActivity : Activity, IServiceDelegate<OfficerCreateResponse>
    {
        private EditText txtFirstName { get; set; }
        private EditText txtLastName { get; set; }
        private EditText txtIDNumber { get; set; }
        private EditText txtEmail { get; set; }
        private EditText txtCountryCode { get; set; }
        private EditText txtMobile { get; set; }
        private Spinner spOfficerMode { get; set; }
        private Button btnAddOfficer { get; set; }
        /// <summary>
        /// Created only when the officer confirms, so it is null if the callback somehow runs
        /// before any request.
        /// </summary>
        private CustomProgressDialog dlgProgress { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.addenrolmentofficer);
                Title = "Add Officer";

                txtFirstName = FindViewById<EditText>(Resource.Id.txtFirstNameAdd);
                txtLastName = FindViewById<EditText>(Resource.Id.txtLastNameAdd);
                txtIDNumber = FindViewById<EditText>(Resource.Id.txtIDNumberAdd);
                txtEmail = FindViewById<EditText>(Resource.Id.txtEmailAdd);
                txtCountryCode = FindViewById<EditText>(Resource.Id.txtCountryCodeAdd);
                txtMobile = FindViewById<EditText>(Resource.Id.txtMobileAdd);
                spOfficerMode = FindViewById<Spinner>(Resource.Id.spOfficerMode);
                btnAddOfficer = FindViewById<Button>(Resource.Id.btnAddOfficer);

                // Enum.GetNames lists the names in order of their underlying values, so a spinner
                // position is that name's index in this order.
                var adapter = new ArrayAdapter<String>(this, Resource.Layout.SpinnerItem, Enum.GetNames(typeof(EnrolmentOfficerMode)));
                adapter.SetDropDownViewResource(Resource.Layout.SpinnerDropdownItem);
                spOfficerMode.Adapter = adapter;
                // Both this selection and Mode = SelectedItemPosition below treat a position and
                // an enum value as the same number. That holds only while EnrolmentOfficerMode
                // values run 0, 1, 2 and so on without gaps; other values would preselect or send
                // the wrong mode.
                spOfficerMode.SetSelection((int)EnrolmentOfficerMode.Normal);

                btnAddOfficer.Click += BtnAddOfficer_Click;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    { "FileName", "AddEnrolmentOfficerActivity.cs" },
                    { "Method", "OnCreate" },
                    { "Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "AddEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "OnCreate"}
                });
            }
        }

        /// <summary>
        /// Validates the entries, then asks for confirmation before the officer is created.
        /// </summary>
        private void BtnAddOfficer_Click(object sender, EventArgs e)
        {
            try
            {
                string msg = string.Empty;
                string mobileNumber = string.Empty;
                // Sets msg through ref when an entry is wrong, and also sets mobileNumber through
                // ref; the request sends that number rather than the raw txtMobile text.
                UserEntryValidation.ValidatePersonalInfo(ref msg, ref mobileNumber, txtIDNumber.Text, txtFirstName.Text,
                    txtLastName.Text, txtEmail.Text, txtCountryCode.Text, txtMobile.Text);
                if (!string.IsNullOrEmpty(msg))
                {
                    Alerter.ShowDialog(this, "Validation", msg);
                    return;
                }

                // The request is built before the confirmation dialog. Edits made while the dialog
                // is open are not sent, and the names, ID and email go out as typed, untrimmed.
                OfficerCreateRequest request = new OfficerCreateRequest
                {
                    SessionId = Shared.CurrentUser.Officer.SessionId,
                    ClientId = Shared.CurrentUser.Officer.ClientId,
                    FirstName = txtFirstName.Text,
                    LastName = txtLastName.Text,
                    IDNumber = txtIDNumber.Text,
                    EmailAddress = txtEmail.Text,
                    Mobile = mobileNumber,
                    Mode = spOfficerMode.SelectedItemPosition
                };

                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Info");
                alert.SetMessage("Add this Enrolment Officer?");
                // The progress dialog and the service call happen only on Add. Cancel, or closing
                // the dialog another way since it is cancelable, sends nothing.
                alert.SetPositiveButton("Add", (senderAlert, args) =>
                {
                    dlgProgress = new CustomProgressDialog(this, "Adding Enrolment Officer...");
                    dlgProgress.ShowProgressDialog();

                    OfficerAccountController officeraccountController = new OfficerAccountController();
                    officeraccountController.CreateOfficer(this, request);
                });
                alert.SetCancelable(true);
                // The empty handler is enough, because the dialog closes itself after any button.
                alert.SetNegativeButton("Cancel", (send, arg) => { });
                alert.Show();
            }
            catch (Exception ex)
            {
                // Errors here are only logged; the officer sees no alert, unlike in the callback.
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    { "FileName", "AddEnrolmentOfficerActivity.cs" },
                    { "Method", "BtnAddOfficer_Click" },
                    { "Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "AddEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "BtnAddOfficer_Click"}
                });
            }
        }

        /// <summary>
        /// Callback for CreateOfficer. OK on the success alert closes the screen.
        /// </summary>
        public void HandleServiceResults(OfficerCreateResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }
                // Success needs a non-null response with OfficerCreated set; anything else shows
                // the message passed in by the controller.
                if (resultRootObject != null && resultRootObject.OfficerCreated)
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Info");
                    alert.SetMessage("Officer Successfully Created.");
                    alert.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        // The screen closes only from OK; if the alert is dismissed any other way,
                        // the form stays open with its entries.
                        Finish();
                    });
                    alert.Show();
                }
                else
                {
                    Alerter.ShowDialog(this, "Add Officer Failed", message);
                }
            }
            catch (Exception ex)
            {
                // The Method label is the response type's name, not this method's.
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    { "FileName", "AddEnrolmentOfficerActivity.cs" },
                    { "Method", "OfficerCreateResponse" },
                    { "Environment", AppConstants.Environment }
                });
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "AddEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "OfficerCreateResponse"}
                });
            }
        }
    }
}
