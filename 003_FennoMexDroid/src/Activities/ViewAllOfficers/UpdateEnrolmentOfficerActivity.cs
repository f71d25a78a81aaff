/*
 * Lets the signed-in enrolment officer edit their first name, last name and ID or passport number,
 * and sends the change to the service. OnCreate fills the fields from the cached
 * Shared.PersonResponse. The button handler validates the input, asks for confirmation and passes
 * an OfficerCreateRequest to OfficerAccountController.UpdateOfficer, with this activity as the
 * callback. The two HandleServiceResults overloads are those callbacks: the update result triggers
 * a reload of the person through PersonController, and the person result replaces
 * Shared.PersonResponse. The single dlgProgress field holds whichever progress dialog is currently
 * shown.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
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
    /// Implementing IServiceDelegate for both response types lets this one instance receive both
    /// the update result and the follow-up person lookup, told apart by overload.
    /// </summary>
    [Activity(Label = "UpdateEnrolmentOfficerActivity")]    
    public class UpdateEnrolmentOfficerActivity : Activity, IServiceDelegate<OfficerUpdateResponse>,
    IServiceDelegate<PersonResponse>
    {
        /// <summary>
        /// Each TextInputLayout wraps the EditText of the same field and displays that field's
        /// required-field error.
        /// </summary>
        private Android.Support.Design.Widget.TextInputLayout txtInputFirstNameUpdate { get; set; }
        private Android.Support.Design.Widget.TextInputLayout txtInputLastNameUpdate { get; set; }
        private Android.Support.Design.Widget.TextInputLayout txtInputIdNumberUpdate { get; set; }
        private EditText txtFirstNameUpdate { get; set; }
        private EditText txtLastNameUpdate { get; set; }
        private EditText txtIDNumberUpdate { get; set; }
        private Button btnUpdateEnrolmentOfficer { get; set; }
        /// <summary>
        /// Reassigned for each request. Every callback dismisses the current one before doing
        /// anything else.
        /// </summary>
        private CustomProgressDialog dlgProgress { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.updateenrolmentofficer);
                Title = "Update Officer";

                txtInputFirstNameUpdate = FindViewById<TextInputLayout>(Resource.Id.txtInputFirstNameUpdate);
                txtInputLastNameUpdate = FindViewById<TextInputLayout>(Resource.Id.txtInputLastNameUpdate);
                txtInputIdNumberUpdate = FindViewById<TextInputLayout>(Resource.Id.txtInputIDNumberUpdate);
                txtFirstNameUpdate = FindViewById<EditText>(Resource.Id.txtFirstNameUpdate);
                txtLastNameUpdate = FindViewById<EditText>(Resource.Id.txtLastNameUpdate);
                txtIDNumberUpdate = FindViewById<EditText>(Resource.Id.txtIDNumberUpdate);                
                btnUpdateEnrolmentOfficer = FindViewById<Button>(Resource.Id.btnUpdateOfficer);

                // Both known themes set black text; only the button background differs between
                // them. Any other theme leaves the layout defaults.
                int theme = Application.Context.ApplicationInfo.Theme;

                if (theme == Resource.Style.RedTheme)
                {
                    txtFirstNameUpdate.SetTextColor(Color.Black);
                    txtLastNameUpdate.SetTextColor(Color.Black);
                    txtIDNumberUpdate.SetTextColor(Color.Black);
                    btnUpdateEnrolmentOfficer.SetBackgroundResource(Resource.Drawable.curvededittextred);
                }

                if (theme == Resource.Style.BlueTheme)
                {
                    txtFirstNameUpdate.SetTextColor(Color.Black);
                    txtLastNameUpdate.SetTextColor(Color.Black);
                    txtIDNumberUpdate.SetTextColor(Color.Black);
                    btnUpdateEnrolmentOfficer.SetBackgroundResource(Resource.Drawable.curvededittextnew);
                }

                // Must run after the views are found, since it writes into them.
                FillFields();

                // Attached last, so if anything above throws, the button is left without a
                // handler.
                btnUpdateEnrolmentOfficer.Click += BtnUpdateNewEO_Click;

            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "UpdateEnrolmentOfficerActivity.cs" },
                    { "Method", "OnCreate" },
                    { "Environment", AppConstants.Environment }
                };

                Crashes.TrackError(ex, errorProperties);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "UpdateEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "OnCreate"}
                });
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();

                // The fields are emptied after the base call, and this method saves their values
                // nowhere.
                txtFirstNameUpdate.Text = "";
                txtLastNameUpdate.Text = "";
                txtIDNumberUpdate.Text = "";                
            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "UpdateEnrolmentOfficerActivity.cs" },
                    { "Method", "OnDestroy" },
                    { "Environment", AppConstants.Environment }
                };

                Crashes.TrackError(ex, errorProperties);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "UpdateEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "OnDestroy"}
                });
            }
        }


        private void BtnUpdateNewEO_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Splitting on '|' gives 18 single-character strings; the backslash is one escaped
                // character. Hyphen, apostrophe, period and space are not in the list, so a name
                // like O'Neil-Smith passes.
                string[] specialChars = "/|*|+|!|@|$|%|^|&|(|)|=|,|\\|:|;|~|`".Split('|');
                // A forbidden character stops the whole handler at once with a dialog, so later
                // fields are not validated until it is removed. For example, "Ann@" ends the check
                // at "@".
                foreach (string specChar in specialChars)
                {
                    if (txtFirstNameUpdate.Text.Contains(specChar))
                    {
                        Alerter.ShowDialog(this, "Validation", "First Name cannot contain special characters");
                        return;
                    }
                }

                // Emptiness is checked after the character scan. An empty name passes the scan,
                // because Contains finds nothing in it, and is then flagged here.
                if (String.IsNullOrEmpty(txtFirstNameUpdate.Text))
                {
                    txtInputFirstNameUpdate.ErrorEnabled = true;
                    txtInputFirstNameUpdate.Error = "First Name is required";
                }
                else
                {
                    txtInputFirstNameUpdate.ErrorEnabled = false;
                }

                foreach (string specChar in specialChars)
                {
                    if (txtLastNameUpdate.Text.Contains(specChar))
                    {
                        Alerter.ShowDialog(this, "Validation", "Last Name cannot contain special characters");
                        return;
                    }
                }

                if (String.IsNullOrEmpty(txtLastNameUpdate.Text))
                {
                    txtInputLastNameUpdate.ErrorEnabled = true;
                    txtInputLastNameUpdate.Error = "Last Name is required";
                }
                else
                {
                    txtInputLastNameUpdate.ErrorEnabled = false;
                }

                // The ID/passport field is only checked for being empty; no character check
                // applies to it.
                if (String.IsNullOrEmpty(txtIDNumberUpdate.Text))
                {
                    txtInputIdNumberUpdate.ErrorEnabled = true;
                    txtInputIdNumberUpdate.Error = "Id/Passport is required";
                }
                else
                {
                    txtInputIdNumberUpdate.ErrorEnabled = false;
                }               

                // ErrorEnabled on each layout serves as the validation result. All three are set
                // just above, so a field that was corrected has already cleared its old error
                // before this test.
                if (!txtInputFirstNameUpdate.ErrorEnabled && !txtInputLastNameUpdate.ErrorEnabled && !txtInputIdNumberUpdate.ErrorEnabled)
                {
                    // The request is built before the confirmation dialog, so it holds the text as
                    // it was when the button was pressed. Officer, session and client ids and Mode
                    // come from the logged-in user, and the email comes from Shared.EOEmail rather
                    // than from this form.
                    OfficerCreateRequest request = new OfficerCreateRequest
                    {
                        OfficerId = Shared.CurrentUser.Officer.OfficerId,
                        PersonId = !string.IsNullOrEmpty(Shared.CurrentUser.Officer.PersonId.ToString())
                            ? Shared.CurrentUser.Officer.PersonId
                            : null,
                        SessionId = Shared.CurrentUser.Officer.SessionId,
                        ClientId = Shared.CurrentUser.Officer.ClientId,
                        FirstName = txtFirstNameUpdate.Text,
                        LastName = txtLastNameUpdate.Text,
                        IDNumber = txtIDNumberUpdate.Text,
                        EmailAddress = Shared.EOEmail,
                        Mobile = String.IsNullOrEmpty(Shared.PersonResponse.Person?.MobileNumber) ? "0000000000" : Shared.PersonResponse.Person.MobileNumber,
                        Mode = Shared.CurrentUser.Officer.Mode
                    };

                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Info");
                    alert.SetMessage("Update Officer information?");

                    // The progress dialog is shown and the update call started only on
                    // confirmation. The result comes back through
                    // HandleServiceResults(OfficerUpdateResponse).
                    alert.SetPositiveButton("Update", (senderAlert, args) =>
                    {
                        dlgProgress = new CustomProgressDialog(this, "Updating Enrolment Officer Information...");
                        dlgProgress.ShowProgressDialog();

                        OfficerAccountController officeraccountController = new OfficerAccountController();
                        officeraccountController.UpdateOfficer(this, request);
                    });

                    // Being cancelable, the dialog closes like Cancel on back or an outside tap,
                    // and neither sends anything.
                    alert.SetCancelable(true);
                    alert.SetNegativeButton("Cancel", (send, arg) => { });

                    alert.Show();

                }

            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "UpdateEnrolmentOfficerActivity.cs" },
                    { "Method", "BtnSaveNewEO_Click" },
                    { "Environment", AppConstants.Environment }
                };

                Crashes.TrackError(ex, errorProperties);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "UpdateEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "BtnSaveNewEO_Click"}
                });
            }
        }

        private void FillFields()
        {
            try
            {
                // Shared.PersonResponse must already be set. When its Person is null, the fields
                // keep their layout text.
                if (Shared.PersonResponse.Person != null)
                {
                    txtFirstNameUpdate.Text = Shared.PersonResponse.Person.FirstName;
                    txtLastNameUpdate.Text = Shared.PersonResponse.Person.LastName;
                    txtIDNumberUpdate.Text = Shared.PersonResponse.Person.IdentityNumber;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "UpdateEnrolmentOfficerActivity.cs" },
                    { "Method", "FillFields" },
                    { "Environment", AppConstants.Environment }
                };

                Crashes.TrackError(ex, errorProperties);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "UpdateEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "FillFields"}
                });
            }
        }

        public void HandleServiceResults(OfficerUpdateResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                // Null if no dialog has been shown yet on this screen.
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }
                if (isSuccessfull)
                {
                    // Replaces the field with a new dialog, which the person callback or the OK
                    // button below later dismisses.
                    dlgProgress = new CustomProgressDialog(this, "Processing...");
                    dlgProgress.ShowProgressDialog();
                    PersonController personController = new PersonController();
                    // The reload refreshes Shared.PersonResponse with what the server now holds,
                    // because the cached copy still has the old names.
                    personController.ReturnPerson(this, resultRootObject.PersonId.ToString());

                    // The success alert is shown straight away without waiting for the reload.
                    // Pressing OK closes the progress dialog and the screen; the reload's callback
                    // may still arrive after that.
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetTitle("Info");
                    alert.SetMessage("Officer Successfully Updated.");

                    alert.SetPositiveButton("OK", (senderAlert, args) =>
                    {
                        dlgProgress.dismissProgressDialog();
                        Finish();
                    });

                    alert.Show();
                }
                else
                {
                    // The service message is shown as given. The form keeps the entered values so
                    // the user can try again.
                    Alerter.ShowDialog(this, "Update Officer Information Failed", message);
                }

               
            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "UpdateEnrolmentOfficerActivity.cs" },
                    { "Method", "OfficerUpdateResponse" },
                    { "Environment", AppConstants.Environment }
                };

                Crashes.TrackError(ex, errorProperties);
                // Any exception above, including a null result on success, ends here with a
                // generic network message.
                Alerter.ShowDialog(this, "Login info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "UpdateEnrolmentOfficerActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "OfficerUpdateResponse"}
                });
            }
        }

        /// <summary>
        /// Second callback, reached after the reload started by a successful update.
        /// </summary>
        public void HandleServiceResults(PersonResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }

                // An unsuccessful call or a missing person keeps the old cached response. A null
                // resultRootObject throws and is reported in the catch with a generic message.
                if (resultRootObject.Person == null || !isSuccessfull)
                {
                    return;
                }

                // The whole cached response is replaced, so FillFields and the mobile fallback
                // read the updated person the next time they run.
                Shared.PersonResponse = resultRootObject;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> errorProperties = new Dictionary<string, string>
                {
                    { "FileName", "MainActivity.cs" },
                    { "Method", "PersonResponse" },
                    { "Environment", AppConstants.Environment }
                };

                Crashes.TrackError(ex, errorProperties);
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent(AppConstants.Environment + " - " + "MainActivity.cs", new Dictionary<string, string>()
                {
                { "Method", "PersonResponse"}
                });
            }

        }

        public class Country
        {
            public string Name { get; set; }
            public string Dial_Code { get; set; }
            public string Code { get; set; }
        }
    }
}
