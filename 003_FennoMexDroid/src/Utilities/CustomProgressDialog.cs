/*
 * Shows a non-cancelable spinner dialog over an activity, with either PopupMessage.TitleLoader or
 * a message given by the caller. Only one dialog per instance is kept, and each show first
 * dismisses the previous one.
 */
using Android.Content;
using Android.App;
using FennoMex.Common;
namespace FennoMex.Droid.Utilities
{
    public class CustomProgressDialog
    {
        Activity _activity;
        private ProgressDialog progress;

        private string message = PopupMessage.TitleLoader;

        public CustomProgressDialog(Activity activity)
        {
            _activity = activity;
        }

        public CustomProgressDialog(Activity activity, string message)
        {
            _activity = activity;

            this.message = message;
        }
        public void ShowProgressDialog()
        {
            // With a null activity nothing is shown.
            if (_activity != null)
            {
                // Closes any earlier dialog from this instance so repeated calls do not stack
                // dialogs.
                dismissProgressDialog();
                progress = new ProgressDialog(_activity);
                progress.Indeterminate = true;
                progress.SetProgressStyle(ProgressDialogStyle.Spinner);

                progress.SetMessage(message);
                // Back and outside taps cannot close it; the caller must call
                // dismissProgressDialog.
                progress.SetCancelable(false);
                progress.Show();
            }
        }
        public void dismissProgressDialog()
        {
            // Does nothing before the first show; the field is not cleared after dismissing.
            if (progress != null)
            {
                progress.Dismiss();
            }
        }
    }
}
