/*
 * Drives the officer screens through a device session: adding an officer as admin, updating one's
 * own details, and the refusals on both screens. OpenFromUsers logs the admin in, opens Users and
 * then taps the chosen button. Fill types the five add-officer fields in a fixed order and taps
 * add. Typed text passes through the app's validation and a confirm dialog before it reaches the
 * server. The tests then read the server's store to check persons, officers and client links, and
 * they count officers to prove that a refusal sent nothing.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using FennoMex.BusinessLogic;
using FennoMex.Droid.Activities.UserAccount;
using FennoMex.Droid.Activities.ViewAllOfficers;
using Xunit;
using static FennoMex.Tests.DeviceSession;

namespace FennoMex.Tests
{
    /// <summary>
    /// Issue 7 on the device: an admin adds an officer (who then logs in with the first password), an officer
    /// updates their own details, and the refusals of both screens.
    /// </summary>
    [Collection("Global")]
    public class OfficerJobsTests
    {
        /// <summary>Logs the admin in (first login: any face) and opens Users, then the given button on ViewAllOfficers.</summary>
        static string OpenFromUsers(DeviceSession s, string button)
        {
            // The admin's first login in a fresh session, so the photo only becomes the stored
            // image.
            s.Login(Admin, AdminPw, TestImages.Face(s.Home, 5));
            s.Run("tap btnUsers");
            Assert.IsType<ViewAllOfficersActivity>(s.Device.CurrentActivity);
            // Returns the screen text after the tap so callers can assert on the screen it opened.
            return s.Run("tap " + button);
        }

        /// <summary>
        /// Fields are typed in the order ID, first name, last name, e-mail, mobile. Tapping add
        /// runs validation first and shows the confirm dialog only if every field passes.
        /// </summary>
        static string Fill(DeviceSession s, string id, string first, string last, string email, string mobile) =>
            s.Run($"type txtIDNumberAdd {id}", $"type txtFirstNameAdd {first}", $"type txtLastNameAdd {last}",
                $"type txtEmailAdd {email}", $"type txtMobileAdd {mobile}", "tap btnAddOfficer");

        [Fact]
        public async Task AdminAddsOfficerWhoLogsInWithTheFirstPassword()
        {
            await using var s = await StartAsync();
            var screen = OpenFromUsers(s, "btnAddnewOfficer");
            Assert.IsType<AddEnrolmentOfficerActivity>(s.Device.CurrentActivity);
            Assert.Contains("\"Add Officer\"", screen);
            // The country code is prefilled, and the mode spinner starts at index 1, "Normal".
            Assert.Contains("txtCountryCodeAdd EditText text=\"+27\"", screen);
            Assert.Contains("selected=1 \"Normal\"", screen);

            s.Run("select spOfficerMode Admin");
            // The first tap only asks for confirmation; nothing is sent until Add is pressed.
            Dialog(Fill(s, "9202025009086", "Sipho", "Dlamini", "sipho.dlamini@ralmefen.example", "821234599"), "Info", "Add this Enrolment Officer?");
            Dialog(s.Run("press Add"), "Info", "Officer Successfully Created.");
            s.Run("press OK");
            Assert.IsType<ViewAllOfficersActivity>(s.Device.CurrentActivity);

            var store = s.Server.Store;
            var person = store.Persons.Single(p => p.EmailAddress == "sipho.dlamini@ralmefen.example");
            var officer = store.Officers.Single(o => o.PersonId == person.PersonId);
            // The stored mobile joins the prefilled country code and the typed number: "+27" with
            // "821234599" gives "+27821234599".
            Assert.Equal(("Sipho", "Dlamini", "9202025009086", "+27821234599"), (person.FirstName, person.LastName, person.IdentityNumber, person.MobileNumber));
            // The new officer is placed in the client of the admin who created it.
            Assert.Equal(Shared.CurrentUser.Officer.ClientId, officer.ClientId);
            Assert.Equal("RALMEFEN", store.Clients.Single(c => c.ClientId == officer.ClientId).Name);
            // The chosen Admin mode is stored as 2, and the officer gets the first password with
            // ChangePassword set.
            Assert.Equal((2, "Password1", true), (officer.Mode, officer.Password, officer.ChangePassword));

            // The new officer logs in with the first password and is sent to change it.
            s.Run("back");
            s.Logout();
            s.Login("sipho.dlamini@ralmefen.example", "Password1", TestImages.Face(s.Home, 11));
            Assert.IsType<ChangePasswordActivity>(s.Device.CurrentActivity);
            // The logged-in user is the officer just created, sent to change the first password.
            Assert.Equal(officer.OfficerId, Shared.CurrentUser.Officer.OfficerId);
            Assert.Empty(s.Device.UncaughtExceptions);
        }

        [Fact]
        public async Task AddOfficerRefusals()
        {
            await using var s = await StartAsync();
            OpenFromUsers(s, "btnAddnewOfficer");
            // The officer count is taken before any attempt, to show at the end that no refusal
            // created an officer.
            int officers = s.Server.Store.Officers.Count;
            // Each row breaks one field of an otherwise valid set, so each message pins the check
            // for that field. The rows with a bracket and a semicolon show that special characters
            // are refused as well as empty names.
            foreach (var (entries, message) in new[]
            {
                (new[] { "", "Sipho", "Dlamini", "sipho@ralmefen.example", "821234599" }, "Please enter a valid ID Number"),
                (new[] { "9202025009086", "", "Dlamini", "sipho@ralmefen.example", "821234599" }, "Please enter a valid First Name"),
                (new[] { "9202025009086", "Sipho", "", "sipho@ralmefen.example", "821234599" }, "Please enter a valid Last Name"),
                (new[] { "9202025009086", "Sip(ho", "Dlamini", "sipho@ralmefen.example", "821234599" }, "Please enter a valid First Name"),
                (new[] { "9202025009086", "Sipho", "Dla;mini", "sipho@ralmefen.example", "821234599" }, "Please enter a valid Last Name"),
                (new[] { "9202025009086", "Sipho", "Dlamini", "sipho.dlamini", "821234599" }, "Please enter a valid Email Address"),
                (new[] { "9202025009086", "Sipho", "Dlamini", "sipho@ralmefen.example", "82123" }, "Please enter a valid Mobile Number"),
            })
            {
                Dialog(Fill(s, entries[0], entries[1], entries[2], entries[3], entries[4]), "Validation", message);
                s.Run("press OK");
            }

            // The server refuses an e-mail it already has and a mode above the admin's own.
            Fill(s, "9202025009086", "Sipho", "Dlamini", Officer, "821234599");
            Dialog(s.Run("press Add"), "Add Officer Failed", Officer + " is already an officer.");
            // Only the e-mail is corrected, and the Super mode is chosen, so the second refusal
            // comes from the mode rule alone.
            s.Run("press OK", "type txtEmailAdd sipho@ralmefen.example", "select spOfficerMode Super", "tap btnAddOfficer");
            Dialog(s.Run("press Add"), "Add Officer Failed", "An officer's mode may not be above your own.");
            // With valid entries, Cancel on the confirm dialog sends nothing: no dialog follows,
            // the count is unchanged and the add screen stays.
            s.Run("press OK", "select spOfficerMode Normal", "tap btnAddOfficer");
            Assert.DoesNotContain("Dialog:", s.Run("press Cancel"));
            Assert.Equal(officers, s.Server.Store.Officers.Count);
            Assert.IsType<AddEnrolmentOfficerActivity>(s.Device.CurrentActivity);

            // A mode-1 officer never reaches Users from Home; started directly, the screen refuses Add.
            s.Run("back", "back");
            s.Logout();
            s.Login(Officer, OfficerPw, TestImages.Face(s.Home, 8));
            var home = s.Device.CurrentActivity;
            // Starting ViewAllOfficers directly goes past Home's check on Users. WaitIdle lets the
            // screen open before the tap.
            home.StartActivity(new Intent(home, typeof(ViewAllOfficersActivity)));
            s.Device.WaitIdle();
            Dialog(s.Run("tap btnAddnewOfficer"), "Info", "You have insufficient permissions for this action.");
            s.Run("press OK");
            Assert.IsType<ViewAllOfficersActivity>(s.Device.CurrentActivity);
        }

        [Fact]
        public async Task OfficerUpdatesOwnDetails()
        {
            await using var s = await StartAsync();
            // The update screen opens filled with the logged-in admin's own details.
            var screen = OpenFromUsers(s, "btnUpdateOfficer");
            Assert.IsType<UpdateEnrolmentOfficerActivity>(s.Device.CurrentActivity);
            Assert.Contains("\"Update Officer\"", screen);
            foreach (var shown in new[] { "txtFirstNameUpdate EditText text=\"Aino\"", "txtLastNameUpdate EditText text=\"Virtanen\"", "txtIDNumberUpdate EditText text=\"8001015009087\"" })
                Assert.Contains(shown, screen);

            // Only the first name and the ID number change; last name and e-mail stay as loaded.
            s.Run("type txtFirstNameUpdate Aino-Maria", "type txtIDNumberUpdate 8001015009088");
            Dialog(s.Run("tap btnUpdateOfficer"), "Info", "Update Officer information?");
            Dialog(s.Run("press Update"), "Info", "Officer Successfully Updated.");

            var person = s.Server.Store.PersonById(Shared.CurrentUser.Officer.PersonId);
            // The e-mail stays the admin's own address, and the other fields show the edits.
            Assert.Equal(("Aino-Maria", "Virtanen", "8001015009088", Admin), (person.FirstName, person.LastName, person.IdentityNumber, person.EmailAddress));
            // The update keeps the officer's mode 2.
            Assert.Equal(2, s.Server.Store.Officers.Single(o => o.PersonId == person.PersonId).Mode);
            // The app's cached person follows the update too.
            Assert.Equal("Aino-Maria", Shared.PersonResponse.Person.FirstName);
            s.Run("press OK");
            Assert.IsType<ViewAllOfficersActivity>(s.Device.CurrentActivity);
            // Reopening the update screen shows the new first name.
            Assert.Contains("txtFirstNameUpdate EditText text=\"Aino-Maria\"", s.Run("tap btnUpdateOfficer"));
            Assert.Empty(s.Device.UncaughtExceptions);
        }

        [Fact]
        public async Task UpdateOwnDetailsRefusals()
        {
            await using var s = await StartAsync();
            OpenFromUsers(s, "btnUpdateOfficer");
            // A special character in a name is refused with a dialog before anything is sent.
            Dialog(s.Run("type txtFirstNameUpdate Aino(", "tap btnUpdateOfficer"), "Validation", "First Name cannot contain special characters");
            s.Run("press OK", "type txtFirstNameUpdate Aino");
            Dialog(s.Run("type txtLastNameUpdate Vir/tanen", "tap btnUpdateOfficer"), "Validation", "Last Name cannot contain special characters");

            // A type step with no text empties the field. Empty required fields show inline
            // TextInputLayout errors rather than a dialog.
            var screen = s.Run("press OK", "type txtFirstNameUpdate", "type txtLastNameUpdate", "type txtIDNumberUpdate", "tap btnUpdateOfficer");
            Assert.DoesNotContain("Dialog:", screen);
            foreach (var error in new[] { "txtInputFirstNameUpdate TextInputLayout error=\"First Name is required\"",
                "txtInputLastNameUpdate TextInputLayout error=\"Last Name is required\"", "txtInputIDNumberUpdate TextInputLayout error=\"Id/Passport is required\"" })
                Assert.Contains(error, screen);

            // Cancel on the confirm dialog sends nothing either.
            s.Run("type txtFirstNameUpdate Aino", "type txtLastNameUpdate Virtanen", "type txtIDNumberUpdate 1", "tap btnUpdateOfficer", "press Cancel");
            var person = s.Server.Store.PersonById(Shared.CurrentUser.Officer.PersonId);
            // The store still holds the seeded values, so the ID "1" never reached the server.
            Assert.Equal(("Aino", "Virtanen", "8001015009087"), (person.FirstName, person.LastName, person.IdentityNumber));
        }
    }
}
