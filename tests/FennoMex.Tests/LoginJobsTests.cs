/*
 * Drives the app's officer login flow end to end on a device session and checks the screens
 * against the server's in-memory store. Each test starts its own DeviceSession, sends taps and
 * typing through s.Run, and logs in with photos from TestImages for the face check. It then
 * asserts which activity is current and what the store holds: officer images, type-1 documents,
 * passwords and session rows. The tests read and change process-wide statics (Shared.CurrentUser
 * and the static timer inside TimeoutLogout). The class therefore sits in the "Global" xUnit
 * collection, and tests in one collection never run in parallel with each other. WaitFor covers
 * the one asynchronous path, the idle logout raised from another thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FennoMex.BusinessLogic;
using FennoMex.Droid;
using FennoMex.Droid.Activities.UserAccount;
using FennoMex.Droid.Activities.UserEnrolment;
using FennoMex.Droid.Utilities;
using Xunit;
using static FennoMex.Tests.DeviceSession;

namespace FennoMex.Tests
{
    /// <summary>
    /// Issue 6 on the device: officer login with the face check, first-password change, home, logout and idle logout,
    /// against the service and face stand-ins in this process.
    /// </summary>
    [Collection("Global")]
    public class LoginJobsTests
    {
        /// <summary>
        /// Finds an officer by going from each officer's PersonId to that person's e-mail address.
        /// Single throws when no officer, or more than one, has the address. The object returned is
        /// the store's own, so a test can hold it and see changes the server makes later, as the
        /// first-login test does with the admin's image.
        /// </summary>
        static EnrolmentAppService.Officer OfficerOf(DeviceSession s, string email) =>
            s.Server.Store.Officers.Single(o => s.Server.Store.PersonById(o.PersonId).EmailAddress == email);

        /// <summary>
        /// Reads the Open flag of the one session row with this id; Single throws if the row is
        /// missing or duplicated.
        /// </summary>
        static bool SessionOpen(DeviceSession s, Guid sessionId) => s.Server.Store.Sessions.Single(x => x.SessionId == sessionId).Open;

        [Fact]
        public async Task FirstLoginUploadsThePhotoAsTheOfficersImageAndOpensHome()
        {
            // The session is disposed when the test ends, so no device or server state carries
            // into the next test.
            await using var s = await StartAsync();
            var admin = OfficerOf(s, Admin);
            // This precondition lets the asserts below show that this login set the image.
            Assert.Null(admin.OfficerImage);

            // s.Login types the credentials, taps login and supplies the given photo for the face
            // check.
            s.Login(Admin, AdminPw, TestImages.Face(s.Home, 5));

            Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
            Assert.NotNull(admin.OfficerImage);
            // Exactly one type-1 document may exist after a single login. It must belong to the
            // admin and hold the same bytes as the officer image.
            var doc = s.Server.Store.Documents.Single(d => d.DocumentType == 1);
            Assert.Equal(admin.PersonId, doc.PersonId);
            Assert.Equal(admin.OfficerImage, doc.ImageData);
            // The app's own copy follows the server's, for a later officer face check in this session.
            Assert.Equal(admin.OfficerImage, Shared.CurrentUser.Officer.OfficerImage);
            // Login opened a server session, and Home leaves it open.
            Assert.True(SessionOpen(s, Shared.CurrentUser.Officer.SessionId));
        }

        [Fact]
        public async Task LoginRefusalsStayOnTheLoginScreen()
        {
            await using var s = await StartAsync();
            // A username without a domain is refused on the device before the password is looked
            // at. Dialog checks the screen text for the given title and message.
            Dialog(s.Run("type txtUsername admin", "tap btnLogin"), "Info", "Please enter valid Username");
            s.Run("press OK", $"type txtUsername {Admin}");
            // The refusal enabled the button again, so it takes this second tap.
            Assert.Equal("tapped btnLogin", s.Device.Execute("tap btnLogin"));
            // The tap was sent through Execute, so "wait" is needed to let the device settle and
            // to read the dialog it raised.
            Dialog(s.Run("wait"), "Info", "Please enter Password");
            // A well-formed address with a wrong password reaches the server, and its refusal text
            // is shown as "Login Failure".
            Dialog(s.Run("press OK", "type txtPassword nope", "tap btnLogin"), "Login Failure", "The e-mail address or password is incorrect.");
            s.Run("press OK");
            // The credentials are right here but the photo has no face. The refusal comes after
            // the password check and leaves nothing behind, as the asserts below show.
            Dialog(s.Login(Admin, AdminPw, TestImages.NoFace(s.Home)), "Info", "No faces were returned in the picture that was taken");

            Assert.IsType<MainActivity>(s.Device.CurrentActivity);
            Assert.Null(OfficerOf(s, Admin).OfficerImage);
            Assert.DoesNotContain(s.Server.Store.Documents, d => d.DocumentType == 1);
        }

        [Fact]
        public async Task LaterLoginMatchesTheStoredFace()
        {
            await using var s = await StartAsync();
            s.Login(Admin, AdminPw, TestImages.Face(s.Home, 5));
            s.Logout();

            // Second login with the photo made from arguments 5 and 1; it must match the image
            // stored by the first login.
            s.Login(Admin, AdminPw, TestImages.Face(s.Home, 5, 1));
            Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
            s.Logout();
            // The image is captured after two accepted logins, so the refused login below can be
            // checked against it.
            var stored = OfficerOf(s, Admin).OfficerImage;

            var screen = s.Login(Admin, AdminPw, TestImages.Face(s.Home, 9));
            Dialog(screen, "Info", "Face does not match the face registered to this account.");
            // The refused photo does not stay in the device's media store.
            Assert.Empty(Directory.GetFiles(Path.Combine(s.Home, ".local", "share", "AndroidDevice", "media"), "*", SearchOption.AllDirectories));
            Assert.IsType<MainActivity>(s.Device.CurrentActivity);
            // Assert.Same demands the very same object, so the refused login did not replace the
            // officer's image.
            Assert.Same(stored, OfficerOf(s, Admin).OfficerImage);
            // Two accepted logins each left one type-1 document, giving 2, and the refused third
            // login added none.
            Assert.Equal(2, s.Server.Store.Documents.Count(d => d.DocumentType == 1));
        }

        [Fact]
        public async Task FirstPasswordIsChangedBeforeHome()
        {
            await using var s = await StartAsync();
            // What Officer/Create leaves for a new officer.
            var officer = OfficerOf(s, Officer);
            (officer.Password, officer.ChangePassword) = ("Password1", true);

            s.Login(Officer, "Password1", TestImages.Face(s.Home, 11));
            Assert.IsType<ChangePasswordActivity>(s.Device.CurrentActivity);

            // The expected message comes from the app's own validator rather than a fixed text.
            // The NotEmpty check proves "abc" really is refused, so the dialog assert below is not
            // vacuous.
            string weak = "";
            UserEntryValidation.ValidatePassword(ref weak, "abc");
            Assert.NotEmpty(weak);
            Dialog(s.Run("type txtNewPassword abc", "type txtConfirmPassword abc", "tap btnChangePassword"), "Validation", weak);
            // A strong password that differs from its confirmation is refused with a mismatch
            // message.
            Dialog(s.Run("press OK", "type txtNewPassword Falcon#Ridge58", "type txtConfirmPassword Falcon#Ridge59", "tap btnChangePassword"),
                "Validation", "The passwords do not match");
            // Neither refusal reached the server.
            Assert.Equal("Password1", officer.Password);

            // Only the confirmation is retyped; the new-password field still holds the text typed
            // in the previous step.
            s.Run("press OK", "type txtConfirmPassword Falcon#Ridge58", "tap btnChangePassword");
            Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
            // The server stores the new password and clears the flag, so the next login goes
            // straight to Home.
            Assert.Equal(("Falcon#Ridge58", false), (officer.Password, officer.ChangePassword));

            s.Logout();
            s.Login(Officer, "Falcon#Ridge58", TestImages.Face(s.Home, 11, 1));
            Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
        }

        [Fact]
        public async Task HomeOpensEnrolmentAndLogsOutAfterAsking()
        {
            await using var s = await StartAsync();
            s.Login(Admin, AdminPw, TestImages.Face(s.Home, 5));
            // The session id is taken now so the same session row can be checked after logout.
            var session = Shared.CurrentUser.Officer.SessionId;

            s.Run("tap btnNewEnrolment");
            Assert.IsType<ProcessFlowActivity>(s.Device.CurrentActivity);
            // Back from the enrolment flow returns to Home.
            s.Run("back");
            // The logout button and the back key both ask for confirmation. Cancel must leave Home
            // showing and the server session open.
            foreach (var ask in new[] { "tap btnLogout", "back" })
            {
                Dialog(s.Run(ask), "Logout?", "Are you sure you want to logout?");
                s.Run("press Cancel");
                Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
                Assert.True(SessionOpen(s, session));
            }

            // Yes on the same question ends the session and returns to the login screen.
            s.Run("back", "press Yes");
            Assert.IsType<MainActivity>(s.Device.CurrentActivity);
            Assert.False(SessionOpen(s, session));
            // The username field comes back empty after logout.
            Assert.Contains("txtUsername EditText text=\"\"", s.Run("wait"));
        }

        [Fact]
        public async Task HomeRefusesBlockedAndEnrolmentOnlyOfficers()
        {
            await using var s = await StartAsync();
            // A blocked officer can still log in; the refusals come from Home's buttons.
            s.Login(Blocked, BlockedPw, TestImages.Face(s.Home, 7));
            Dialog(s.Run("tap btnNewEnrolment"), "Info", "Your user is currently block. Please contact your administrator.");
            Dialog(s.Run("press OK", "tap btnUsers"), "Info", "Your user access level does not allow you to View/Add Users.");
            s.Run("press OK");
            s.Logout();

            // This officer may enrol but not manage users.
            s.Login(Officer, OfficerPw, TestImages.Face(s.Home, 8));
            Dialog(s.Run("tap btnUsers"), "Info", "Your user access level does not allow you to View/Add Users.");
            s.Run("press OK", "tap btnNewEnrolment");
            Assert.IsType<ProcessFlowActivity>(s.Device.CurrentActivity);
        }

        [Fact]
        public async Task IdleTimerEndsTheSessionOnceAfterLoggingInAgain()
        {
            await using var s = await StartAsync();
            s.Login(Admin, AdminPw, TestImages.Face(s.Home, 5));
            var first = Shared.CurrentUser.Officer.SessionId;

            // The timer raises Elapsed on a pool thread.
            await Task.Run(() => TimeoutLogout.Timer_Elapsed(null, null));
            // Waits until the store shows the session closed and the dialog is on screen, because
            // the handler runs on another thread.
            var screen = WaitFor(s, () => !SessionOpen(s, first), "Session Expired");
            Dialog(screen, "Session Expired", "You have been logged out due to inactivity for more than five minutes");
            s.Run("press Okay");
            Assert.IsType<MainActivity>(s.Device.CurrentActivity);

            // Logged out: the timer finds no officer and does nothing.
            TimeoutLogout.Timer_Elapsed(null, null);
            // With no officer logged in, the handler raises no dialog.
            Assert.DoesNotContain("Dialog:", s.Run("wait"));

            // Second login in this run: the real timer, shortened, runs the handler once.
            s.Login(Admin, AdminPw, TestImages.Face(s.Home, 5, 1));
            var second = Shared.CurrentUser.Officer.SessionId;
            // Reads the private static field "timer" by reflection. This breaks if the field is
            // renamed or stops being a System.Timers.Timer. The 50 ms interval makes the real
            // timer fire almost at once.
            var timer = (System.Timers.Timer)typeof(TimeoutLogout).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            timer.Interval = 50;
            WaitFor(s, () => !SessionOpen(s, second), "Session Expired");
            // Sleeping 500 ms gives the 50 ms timer about ten more chances to fire. A single
            // "Session Expired" line and no "Logout Failure" show that the handler ran only once.
            Thread.Sleep(500);
            screen = s.Run("wait");
            Assert.IsType<MainActivity>(s.Device.CurrentActivity);
            Assert.Single(screen.Split('\n'), l => l.Contains("Session Expired"));
            Assert.DoesNotContain("Logout Failure", screen);
            s.Run("press Okay");
            // Okay closed every screen of the expired session: back leaves the app.
            s.Run("back");
            // No current activity means the app has no screen left.
            Assert.Null(s.Device.CurrentActivity);
        }

        /// <summary>
        /// Polls every 50 ms for up to 30 seconds, about 600 rounds. Each round lets the device
        /// settle with "wait" and returns that screen once both the store condition and the text
        /// hold. Otherwise it throws TimeoutException carrying the awaited text.
        /// </summary>
        static string WaitFor(DeviceSession s, Func<bool> done, string text)
        {
            for (var end = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < end; Thread.Sleep(50))
            {
                var screen = s.Run("wait");
                if (done() && screen.Contains(text)) return screen;
            }
            throw new TimeoutException(text);
        }
    }
}
