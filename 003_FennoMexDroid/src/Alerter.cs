using Android.App;
using Android.Content;

namespace FennoMex.Droid
{
    /// <summary>
    /// Shows a message to the officer: an alert with the given title and message and an OK button that closes it.
    /// </summary>
    public static class Alerter
    {
        public static void ShowDialog(Context context, string title, string message)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(context);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("OK", (sender, args) => { });
            alert.Show();
        }
    }
}
