/*
 * Runs the third enrolment step, in which the user loads the terms and conditions into a web view,
 * ticks an accept radio button and moves on to step 4. OnCreate clears Shared.HasViewedTC, styles
 * the views for the application theme and hides the accept controls. BtnViewTCs_Click loads the
 * agreement HTML, sets the shared flags and shows the accept controls. btnNext_Click checks the
 * radio button, asks Validation for a message and fills Shared.UserEnrolRequest.Agreement before
 * starting step 4. Each method reports exceptions to App Center Crashes without rethrowing them,
 * and sends an Analytics event from its finally block.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System;
using Microsoft.AppCenter.Crashes;
using FennoMex.Common;
using Microsoft.AppCenter.Analytics;
using FennoMex.BusinessLogic;
using System.Linq;
using FennoMex.Droid.Utilities;
using Android.Webkit;
using Android.Content;

namespace FennoMex.Droid.Activities.UserEnrolment
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnrolmentStep3Activity : Android.App.Activity
    {
        ImageView imgStepThreeBanner;
        TextView txtSubAgreementHeader;
        Button btnViewTCs;
        WebView webView;
        RadioButton rdbAcceptTCs;
        Button btnNext;
        TextView txtParagraph;
        /// <summary>
        /// Resource id of the application-level theme, compared in OnCreate against the GarveVio
        /// and AeSign styles.
        /// </summary>
        int currentTheme;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Reset for every new instance of this step, so the terms must be viewed again
                // before Validation passes.
                Shared.HasViewedTC = false;
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.step_3);

                imgStepThreeBanner = FindViewById<ImageView>(Resource.Id.imgstep3Image);
                txtSubAgreementHeader = FindViewById<TextView>(Resource.Id.txtsubagreementheader);
                txtParagraph = FindViewById<TextView>(Resource.Id.declarationparagraph);

                btnViewTCs = FindViewById<Button>(Resource.Id.btnviewtcs);
                webView = FindViewById<WebView>(Resource.Id.webView);
                rdbAcceptTCs = FindViewById<RadioButton>(Resource.Id.rbAcceptTCs);
                btnNext = FindViewById<Button>(Resource.Id.btnNext);

                // If the theme matches neither style, both blocks are skipped and the layout's own
                // images, colours and text stay.
                currentTheme = Android.App.Application.Context.ApplicationInfo.Theme;
                if (currentTheme == Resource.Style.GarveVio)
                {
                    imgStepThreeBanner.SetImageResource(Resource.Drawable.finalstage_banner_LIC);
                    txtSubAgreementHeader.SetTextColor(Android.Graphics.Color.Black);
                    btnViewTCs.SetBackgroundResource(Resource.Drawable.submitbutton);
                    rdbAcceptTCs.ButtonDrawable.SetTint(Android.Graphics.Color.ParseColor("#e60000"));
                    btnNext.SetBackgroundResource(Resource.Drawable.submitbutton);
                }
                if (currentTheme == Resource.Style.AeSign)
                {
                    imgStepThreeBanner.SetImageResource(Resource.Drawable.aesigndeclaration);
                    txtSubAgreementHeader.SetTextColor(Android.Graphics.Color.Black);
                    btnViewTCs.SetBackgroundResource(Resource.Drawable.submitbuttonaesign);
                    rdbAcceptTCs.ButtonDrawable.SetTint(Android.Graphics.Color.ParseColor("#703081"));
                    btnNext.SetBackgroundResource(Resource.Drawable.submitbuttonaesign);
                    // Only the AeSign theme replaces the declaration paragraph; other themes keep
                    // the layout text.
                    txtParagraph.Text = "For a natural person applying for, accepting and using a digital certificate for the purposes of electronic signatures.";
                }
                // Invisible rather than Gone, so these controls keep their layout space until
                // BtnViewTCs_Click shows them; the user cannot accept before the terms are loaded.
                rdbAcceptTCs.Visibility = ViewStates.Invisible;
                btnNext.Visibility = ViewStates.Invisible;
                // Handlers are attached once per activity instance here.
                btnViewTCs.Click += BtnViewTCs_Click;
                btnNext.Click += btnNext_Click;
            }
            catch (Exception ex)
            {
                // The exception is recorded with file, method and environment properties and then
                // swallowed, so the screen keeps whatever setup finished before the failure.
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep1Activity.cs" }, { "Method", "OnCreation" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Runs on success and failure alike, so one event is tracked for each call.
                var name = AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs";
                var properties1 = new Dictionary<string, string> { { "Method", "OnCreation" } };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties1);
            }
        }

        private void BtnViewTCs_Click(object sender, EventArgs e)
        {
            try
            {
                // Both flags are set before the HTML loads and are read later by Validation.
                Shared.HasViewedTC = true;
                Shared.UpdatedAgreement = true;
                // Finds the first product whose ClientProductId matches the enrolment request;
                // with no match the null-conditional gives null and the else branch loads
                // TermsAndConditions.UpdatedAgreement. A null ProductResponse or Products throws
                // and lands in the catch.
                if (!string.IsNullOrEmpty(Shared.ProductResponse.Products.FirstOrDefault(x => x.ClientProductId == Shared.UserEnrolRequest.ClientProductId)?.Agreement))
                {
                    // The agreement is passed as an HTML string with a null base URL and UTF-8
                    // encoding; the same lookup is run a second time to get the text.
                    webView.LoadDataWithBaseURL(null, Shared.ProductResponse.Products.FirstOrDefault(x => x.ClientProductId == Shared.UserEnrolRequest.ClientProductId)?.Agreement, "text/html", "UTF-8", null);
                }
                else
                {
                    webView.LoadDataWithBaseURL(null, TermsAndConditions.UpdatedAgreement, "text/html", "UTF-8", null);
                }
                // Gone removes the banner and view button from the layout, freeing room for the
                // web view and the now visible accept controls.
                imgStepThreeBanner.Visibility = ViewStates.Gone;
                btnViewTCs.Visibility = ViewStates.Gone;
                rdbAcceptTCs.Visibility = ViewStates.Visible;
                btnNext.Visibility = ViewStates.Visible;
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep1Activity.cs" }, { "Method", "BtnViewTCs_Click" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                var name = AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs";
                var properties1 = new Dictionary<string, string> { { "Method", "BtnViewTCs_Click" } };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties1);
            }
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // An unchecked radio button stops here with a dialog, before Validation runs.
                if (!rdbAcceptTCs.Checked)
                {
                    Alerter.ShowDialog(this, "Info", "View and/or Accept Terms & Conditions before proceeding.");
                    return;
                }

                var msg = string.Empty;
                // Validation leaves msg empty when every check passes; a non-empty msg holds the
                // first failed check and blocks navigation.
                Validation(ref msg);
                if (!string.IsNullOrEmpty(msg))
                {
                    Alerter.ShowDialog(this, "Info", msg);
                    return;
                }

                // The certificate type comes from Shared.TCAeSign, not from the theme used to
                // style this screen.
                Shared.UserEnrolRequest.Agreement.CertificateType = Shared.TCAeSign ? "AeSign" : "AATL";
                // Fixed answer strings are stored in the agreement.
                Shared.UserEnrolRequest.Agreement.Answer1 = "Answer1";
                Shared.UserEnrolRequest.Agreement.Answer2 = "Answer2";
                // A null or empty location becomes the placeholder text, so the next step always
                // gets a non-empty value.
                if (string.IsNullOrEmpty(Shared.UserEnrolRequest.Agreement.Location))
                {
                    Shared.UserEnrolRequest.Agreement.Location = "Not Acquired";
                }
                // This activity is not finished, so it stays on the back stack beneath step 4.
                StartActivity(new Intent(Android.App.Application.Context, typeof(EnrolmentStep4Activity)));
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep1Activity.cs" }, { "Method", "btnNextClick" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
                // Unlike the other handlers, this one also shows the exception message to the
                // user.
                Alerter.ShowDialog(this, "Info", ex.Message);
            }
            finally
            {
                var name = AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs";
                var properties1 = new Dictionary<string, string> { { "Method", "btnNextClick" } };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties1);
            }
        }

        /// <summary>
        /// Resets msg and then checks in order: UpdatedAgreement, the radio button, HasViewedTC. It
        /// returns at the first failure, so only one message is set. If an exception is caught
        /// after the reset, msg stays empty.
        /// </summary>
        private void Validation(ref string msg)
        {
            try
            {
                msg = string.Empty;

                if (!Shared.UpdatedAgreement)
                {
                    msg = "Please select View Terms and Conditions";
                    return;
                }
                if (!rdbAcceptTCs.Checked)
                {
                    msg = "Please select View Terms and Conditions";
                    return;
                }

                if (!Shared.HasViewedTC)
                {
                    msg = "Please view Terms and Conditions before proceeding";
                    return;
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep1Activity.cs" }, { "Method", "Validation" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                var name = AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs";
                var properties1 = new Dictionary<string, string> { { "Method", "Validation" } };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties1);
            }
        }

        /// <summary>
        ///  Reset the inactivity timeout
        /// </summary>
        public override void OnUserInteraction()
        {
            try
            {
                // Android calls this for key, touch and trackball input on this activity, so each
                // interaction restarts the inactivity timer.
                TimeoutLogout.ResetTimer();
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "FileName", "EnrolmentStep1Activity.cs" }, { "Method", "OnUserInteraction" }, { "Environment", AppConstants.Environment } };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Because this sits in finally, an Analytics event is sent for every single user
                // interaction.
                var name = AppConstants.Environment + " - " + "EnrolmentStep1Activity.cs";
                var properties1 = new Dictionary<string, string> { { "Method", "OnUserInteraction" } };
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(name, properties1);
            }
        }
    }
}
