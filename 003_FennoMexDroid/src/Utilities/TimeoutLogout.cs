/*
 * Logs an officer out after inactivity using one static System.Timers.Timer. TimedOut starts the
 * timer, and ResetTimer restarts the full interval unless a time-out has already fired. When the
 * timer elapses with an officer logged in, it ends the session through OfficerAccountController,
 * brings MainActivity forward, and shows a session alert on the UI thread. Confirming the alert
 * clears the stack back to MainActivity. The static parent field must be set before the timer
 * first fires.
 */
using Android.App;
using Android.Content;
using FennoMex.BusinessLogic;
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using System.Timers;
using Timer = System.Timers.Timer;

namespace FennoMex.Droid.Utilities
{
    public static class TimeoutLogout
    {
        /// <summary>
        /// One timer shared by every caller for the whole process.
        /// </summary>
        static Timer timer = new Timer();
        /// <summary>
        /// True once a time-out has fired; ResetTimer then ignores activity until TimedOut runs
        /// again.
        /// </summary>
        static bool isPaused = false;

        public static MainActivity parent;
        public static void TimedOut()
        {
            // 30000 * 10 = 300000 ms, which is five minutes.
            timer.Interval = (30000 * 10);
            timer.Enabled = true;
            // Every login calls this: the handler is taken off first so it is added only once.
            timer.Elapsed -= Timer_Elapsed;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
            isPaused = false;
        }

        public static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // After a logout no officer is logged in: nothing to end.
            if (BusinessLogic.Shared.CurrentUser?.Officer == null) { timer.Stop(); return; }
            isPaused = true;
            timer.Stop();
            // Ends the session on the server side before any UI is shown.
            EndSession();

            Intent it = new Intent(Application.Context, typeof(MainActivity));
            // Brings an existing MainActivity to the front instead of starting a fresh stack.
            it.SetFlags(ActivityFlags.ReorderToFront);
            parent.StartActivity(it);
            // Elapsed runs on a thread-pool thread, so the dialog is built on parent's UI thread.
            parent.RunOnUiThread(() =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(parent);
                alert.SetTitle(PopupMessage.SessionTitle);
                alert.SetMessage(PopupMessage.SessionMessage);
                alert.SetPositiveButton("Okay", (senderAlert, args) =>
                {
                    Intent intent = new Intent(Application.Context, typeof(MainActivity));
                    // ClearTop drops the activities above MainActivity, and FinishAffinity then
                    // finishes parent and those below it in the same affinity.
                    intent.AddFlags(ActivityFlags.ClearTop);
                    parent.StartActivity(intent);
                    parent.FinishAffinity();
                });

                alert.Show();
            });


        }

        public static void ResetTimer()
        {
            // After a time-out, user activity does not restart the countdown.
            if (!isPaused)
            {
                timer.Stop();
                // Stop followed by Start restarts the full five-minute interval.
                timer.Start();
            }
        }

        public static void EndSession()
        {
            // Reads CurrentUser.Officer without a null check. In this class it is called only
            // after Timer_Elapsed's check.
            var request = new SessionRequest
            {
                OfficerId = BusinessLogic.Shared.CurrentUser.Officer.OfficerId,
                SessionId = BusinessLogic.Shared.CurrentUser.Officer.SessionId,
            };

            var controller = new OfficerAccountController();
            // Uses parent as the context for the logout call.
            controller.ProcessUserLogout(parent, request);
        }



    }
}
