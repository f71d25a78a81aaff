/*
 * Unit checks of the app's rules without the device: validation helpers, UserEntryValidation
 * messages, parsing of the ID card barcode text and the SQLite store of applications. Classes that
 * set Shared or HOME are in the Global collection, so they never run in parallel with the device
 * tests that change the same process-wide state. ValidationTests is not in that collection.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FennoMex.Common;
using FennoMex.BusinessLogic;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using Xunit;
using V = FennoMex.Common.Validation.Validation;

namespace FennoMex.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// Counts matches of the first clause's opening; a text that repeated clause 1.1 would give
        /// two.
        /// </summary>
        [Fact]
        public void AgreementStatesEachClauseOnce() =>
            Assert.Single(Regex.Matches(TermsAndConditions.UpdatedAgreement, @"1\.1 By signing"));

        [Fact]
        public void EmailRule()
        {
            Assert.True(V.IsEmail("officer@example.com"));
            // Accepted with the second argument false as well as with its default.
            Assert.True(V.IsEmail("officer@example.com", false));
            Assert.False(V.IsEmail(""));
            Assert.False(V.IsEmail("officer"));
            Assert.False(V.IsEmail("officer@example"));
            Assert.False(V.IsEmail("a b@example.com"));
        }

        /// <summary>
        /// Each failing row breaks exactly one rule, so a failure points at that rule. The valid
        /// value Secret12@ has nine characters, Sec12@ has six and the long one has twenty-four.
        /// </summary>
        [Theory]
        [InlineData("Secret12@", true)]
        [InlineData("Sec12@", false)]                  // too short
        [InlineData("Secret12@Secret12@Secret", false)] // too long
        [InlineData("secret12@", false)]               // no upper-case letter
        [InlineData("SECRET12@", false)]               // no lower-case letter
        [InlineData("Secretxx@", false)]               // no digit
        [InlineData("Secret123", false)]               // no special character
        public void PasswordRule(string password, bool valid) => Assert.Equal(valid, V.IsValidPassword(password));

        [Theory]
        [InlineData("8001015009087", true)]
        [InlineData("8001015009088", false)]   // check digit
        [InlineData("8002305009085", false)]   // 30 February
        [InlineData("800101500908", false)]    // 12 digits
        [InlineData("80010150090A7", false)]   // not a digit
        [InlineData("", false)]
        public void ZaIdNumberRule(string id, bool valid) => Assert.Equal(valid, V.IsIdNumberZA(id));
    }

    [Collection("Global")]
    public class UserEntryValidationTests
    {
        /// <summary>
        /// Each call overwrites msg with the first failing check, in the order ID, first name,
        /// email, mobile; the second call has a bad name and a bad email and reports the name.
        /// mobile is written even when its check fails: +27 and 8212 give +278212.
        /// </summary>
        [Fact]
        public void PersonalInfoReportsFirstFailingRuleAndStillCombinesMobile()
        {
            string msg = null, mobile = null;
            UserEntryValidation.ValidatePersonalInfo(ref msg, ref mobile, "", "Ann", "Lee", "ann@example.com", "+27", "821234567");
            Assert.Equal("Please enter a valid ID Number", msg);
            UserEntryValidation.ValidatePersonalInfo(ref msg, ref mobile, "8001015009087", "An/n", "Lee", "bad", "+27", "821234567");
            Assert.Equal("Please enter a valid First Name", msg);
            UserEntryValidation.ValidatePersonalInfo(ref msg, ref mobile, "8001015009087", "Ann", "Lee", "bad", "+27", "821234567");
            Assert.Equal("Please enter a valid Email Address", msg);
            UserEntryValidation.ValidatePersonalInfo(ref msg, ref mobile, "8001015009087", "Ann", "Lee", "ann@example.com", "+27", "8212");
            Assert.Equal("Please enter a valid Mobile Number", msg);
            Assert.Equal("+278212", mobile);
            // An apostrophe is allowed in a last name, unlike the slash refused in a first name
            // above.
            UserEntryValidation.ValidatePersonalInfo(ref msg, ref mobile, "8001015009087", "Ann", "O'Lee", "ann@example.com", "+27", "821234567");
            Assert.Equal("", msg);
            Assert.Equal("+27821234567", mobile);
        }

        [Fact]
        public void RegisterInfoChecksNamesEmailAndMobile()
        {
            string msg = null, mobile = null;
            // The argument order differs from ValidatePersonalInfo: dial code first, then names,
            // email and number.
            UserEntryValidation.ValidateRegisterInfo(ref msg, ref mobile, "+27", "Ann", "", "ann@example.com", "821234567");
            Assert.Equal("Please enter a valid Last Name", msg);
            UserEntryValidation.ValidateRegisterInfo(ref msg, ref mobile, "+27", "Ann", "Lee", "ann@example.com", "821234567");
            Assert.Equal("", msg);
            Assert.Equal("+27821234567", mobile);
        }

        [Fact]
        public void PasswordRefusesNamesAndWeakValues()
        {
            // Set before the checks and cleared at the end, so other tests in the process see no
            // logged-in user.
            Shared.CurrentUser = new LoginResponse { Officer = new Officer { ClientName = "Ralmefen" } };
            string msg = null;
            UserEntryValidation.ValidatePassword(ref msg, "");
            Assert.Equal("Password field can not be empty", msg);
            // PassWord is refused although its case differs.
            UserEntryValidation.ValidatePassword(ref msg, "PassWord");
            Assert.Equal("Password must not be 'password'", msg);
            // The name is refused even inside a longer value.
            UserEntryValidation.ValidatePassword(ref msg, "xRalmefen1@");
            Assert.Equal("Please do not use the name of the application as the password", msg);
            UserEntryValidation.ValidatePassword(ref msg, "Monday12@");
            Assert.Equal("Please do not use the name of a day in the week as a password", msg);
            UserEntryValidation.ValidatePassword(ref msg, "MyJanuary9@");
            Assert.Equal("Please do not use the name of a month as a password", msg);
            UserEntryValidation.ValidatePassword(ref msg, "weakpass");
            Assert.StartsWith("Please enter a valid password", msg);
            UserEntryValidation.ValidatePassword(ref msg, "Secret12@");
            Assert.Equal("", msg);
            Shared.CurrentUser = null;
        }
    }

    [Collection("Global")]
    public class IdCardTests
    {
        [Fact]
        public void ProcessIdCardFillsDetails()
        {
            // A fresh details object, since Shared.IDCardDetails is process-wide and earlier tests
            // may have filled it.
            Shared.IDCardDetails = new IDCardDetailsModel();
            var controller = new UserEnrolmentController();
            // Empty input returns "" and leaves the details unset.
            Assert.Equal("", controller.ProcessIDCard(""));
            Assert.Null(Shared.IDCardDetails.IDNumber);
            // The nine |-separated fields land in order in the details, and the fifth, the ID
            // number, is returned.
            var id = controller.ProcessIDCard("LEE|ANN MARY|F|RSA|8001015009087|01 Jan 1980|RSA|CITIZEN|02 Feb 2015");
            Assert.Equal("8001015009087", id);
            var d = Shared.IDCardDetails;
            Assert.Equal(new[] { "LEE", "ANN MARY", "F", "RSA", "8001015009087", "01 Jan 1980", "RSA", "CITIZEN", "02 Feb 2015" },
                new[] { d.Surname, d.FirstNames, d.Gender, d.Nationality, d.IDNumber, d.DateOfBirth, d.CountryOfBirth, d.Status, d.DateOfIssue });
        }
    }

    [Collection("Global")]
    public class SQLiteHelperTests
    {
        [Fact]
        public void StoresSearchesAndDeletesApplications()
        {
            // TempHome points HOME at a temp folder; SQLiteHelper creates FennoMex.db in its
            // Documents folder, which must exist first.
            using var home = new TempHome();
            Directory.CreateDirectory(Path.Combine(home.Home, "Documents"));
            var helper = new SQLiteHelper();
            Assert.True(File.Exists(Path.Combine(home.Home, "Documents", "FennoMex.db")));
            helper.InsertPolicyApplication(new DatabaseObject { IDNumber = "XA123", Value = "first" });
            helper.InsertPolicyApplication(new DatabaseObject { IDNumber = "XA123", Value = "second" });
            helper.InsertPolicyApplication(new DatabaseObject { IDNumber = "O'Neil", Value = "q" });
            helper.InsertPolicyApplication(new DatabaseObject { IDNumber = "B2", Value = "b" });
            helper.InsertPolicyApplication(new DatabaseObject { IDNumber = "C3", Value = "c" });
            // Two inserts with the same ID keep one row, so five inserts give four rows; the
            // search then finds the later value.
            Assert.Equal(4, helper.GetAllPolicyApplications().Count);
            // The search matches part of an ID regardless of case: a12 finds XA123.
            Assert.Equal("second", Assert.Single(helper.SearchPolicyApplicationDatabase("a12")).Value);
            // An ID found inside another stored ID is an application of its own.
            helper.InsertPolicyApplication(new DatabaseObject { IDNumber = "A12", Value = "other" });
            Assert.Equal(5, helper.GetAllPolicyApplications().Count);
            // Deleting needs the whole ID: A1 is only part of A12 and XA123, so nothing is removed
            // and false comes back.
            Assert.False(helper.DeletePolicyApplication("A1"));

            Assert.True(helper.DeletePolicyApplication("XA123"));
            Assert.False(helper.DeletePolicyApplication("XA123"));
            // One comma-separated string: O'Neil is in quotes with its apostrophe doubled, and B2
            // is bare.
            Assert.True(helper.DeleteSelectedPolicyApplciations("'O''Neil', B2"));
            // The remaining rows come back in insertion order, C3 before A12.
            Assert.Equal(new[] { "C3", "A12" }, helper.GetAllPolicyApplications().Select(a => a.IDNumber));
            Assert.True(helper.DeleteAllApplications());
            Assert.Empty(helper.GetAllPolicyApplications());
            // The connection is closed before TempHome's Dispose deletes the folder that holds the
            // file.
            helper.db.Close();
        }
    }
}
