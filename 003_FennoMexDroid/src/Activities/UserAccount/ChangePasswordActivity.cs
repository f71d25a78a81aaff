/*
 * Checks the new password with UserEntryValidation and against the confirmation box, then sends it
 * with the logged-in officer's id through OfficerAccountController. The controller answers by
 * calling HandleServiceResults on this activity, its IServiceDelegate. A progress dialog is shown
 * before the request and dismissed in that callback. Only a response with PasswordChanged set goes
 * on to HomeActivity; any other result shows the service's message and leaves the form open.
 * Shared.CurrentUser must hold the officer who just logged in. Every method reports exceptions to
 * App Center Crashes and logs an Analytics event in finally.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using FennoMex.BusinessLogic;
using FennoMex.Common;
using FennoMex.Droid.Utilities;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace FennoMex.Droid.Activities.UserAccount
{
    /// <summary>
    /// Opened after a login with the first password: the officer chooses a new one, and once it is
    /// changed the login goes on to the home screen as a normal login does.
    /// </summary>
    [Activity(Label = "Change Password", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ChangePasswordActivity : Activity, IServiceDelegate<ChangePasswordResponse>
    {
        private EditText txtNewPassword { get; set; }
        private EditText txtConfirmPassword { get; set; }
        private Button btnChangePassword { get; set; }
        /// <summary>
        /// Stays null until the first request is sent, which is why the callback checks it before
        /// dismissing.
        /// </summary>
        private CustomProgressDialog dlgProgress { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_change_password);
                Title = "Change Password";

                txtNewPassword = FindViewById<EditText>(Resource.Id.txtNewPassword);
                txtConfirmPassword = FindViewById<EditText>(Resource.Id.txtConfirmPassword);
                btnChangePassword = FindViewById<Button>(Resource.Id.btnChangePassword);

                btnChangePassword.Click += BtnChangePassword_Click;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "ChangePasswordActivity.cs" },
                    {"Method", "OnCreate" },
                    {"Environment", AppConstants.Environment }
                });
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - ChangePasswordActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "OnCreate" }
                });
            }
        }

        private void BtnChangePassword_Click(object sender, EventArgs e)
        {
            try
            {
                string msg = string.Empty;
                // ValidatePassword reports a problem by setting msg through ref; msg still empty
                // after the call means the password passed.
                UserEntryValidation.ValidatePassword(ref msg, txtNewPassword.Text);
                if (!string.IsNullOrEmpty(msg))
                {
                    Alerter.ShowDialog(this, "Validation", msg);
                    return;
                }
                // The format check runs first, so its message wins. The match is exact and
                // case-sensitive: "Abc1@xyz" and "abc1@xyz" do not match.
                if (txtNewPassword.Text != txtConfirmPassword.Text)
                {
                    Alerter.ShowDialog(this, "Validation", "The passwords do not match");
                    return;
                }

                dlgProgress = new CustomProgressDialog(this, "Changing your password...");
                dlgProgress.ShowProgressDialog();

                OfficerAccountController controller = new OfficerAccountController();
                // The password is sent as typed, untrimmed, so leading or trailing spaces become
                // part of it.
                controller.ChangeUserPassword(this, new ChangePasswordRequest
                {
                    OfficerId = Shared.CurrentUser.Officer.OfficerId,
                    Password = txtNewPassword.Text
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "ChangePasswordActivity.cs" },
                    {"Method", "BtnChangePassword_Click" },
                    {"Environment", AppConstants.Environment }
                });
                // Any exception here, a missing current officer included, is shown as the generic
                // network error.
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - ChangePasswordActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "BtnChangePassword_Click" }
                });
            }
        }

        public void HandleServiceResults(ChangePasswordResponse resultRootObject, bool isSuccessfull, string message)
        {
            try
            {
                if (dlgProgress != null)
                {
                    dlgProgress.dismissProgressDialog();
                }
                // A null response and PasswordChanged false are both failures; the message from
                // the service layer is shown as it came.
                if (resultRootObject == null || !resultRootObject.PasswordChanged)
                {
                    Alerter.ShowDialog(this, "Change Password Failed", message);
                    return;
                }

                // As MainActivity does after a normal login: start the idle timer, then home.
                TimeoutLogout.TimedOut();
                // SingleTop reuses a HomeActivity already at the top of the task instead of
                // stacking another one.
                Intent intent = new Intent(Application.Context, typeof(HomeActivity));
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                // Finishing removes this screen, so Back from the home screen does not come back
                // to the password form.
                Finish();
            }
            catch (Exception ex)
            {
                // The Method label names the response type rather than this method; App Center
                // searches need that label.
                Crashes.TrackError(ex, new Dictionary<string, string>
                {
                    {"FileName", "ChangePasswordActivity.cs" },
                    {"Method", "ChangePasswordResponse" },
                    {"Environment", AppConstants.Environment }
                });
                Alerter.ShowDialog(this, "Info", PopupMessage.GenericNetworkErrorMessage);
            }
            finally
            {
                Analytics.TrackEvent($"{AppConstants.Environment} - ChangePasswordActivity.cs", new Dictionary<string, string>
                {
                    { "Method", "ChangePasswordResponse" }
                });
            }
        }
    }
}
