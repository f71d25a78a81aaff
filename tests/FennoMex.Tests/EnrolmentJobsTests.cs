using System.Linq;
using System.Threading.Tasks;
using FennoMex.BusinessLogic;
using FennoMex.Droid;
using FennoMex.Droid.Activities.UserEnrolment;
using Xunit;
using static FennoMex.Tests.DeviceSession;

namespace FennoMex.Tests
{
    /// <summary>
    /// Issue 8: an applicant's enrolment, steps 1 to 6, run on the device as an officer does it, against the service,
    /// face and OCR stand-ins. Made pictures: a face has a seed (same seed, same face), the identity document
    /// shows the applicant's face and printed names.
    /// </summary>
    [Collection("Global")]
    public class EnrolmentJobsTests
    {
        /// <summary>
        /// The number the barcode image carries. The tests expect it back unchanged on Step 2, in
        /// the manual entry of Step 1 and in the stored request.
        /// </summary>
        const string IdNumber = "9001015009087";

        /// <summary>
        /// Returns a face picture file for a seed under the session's temp HOME; take passes
        /// through to TestImages.Face. Officers log in with take 0 and later confirm with take 2 of
        /// the same seed, which the tests expect to match.
        /// </summary>
        static string Face(DeviceSession s, int seed, int take = 0) => TestImages.Face(s.Home, seed, take);

        /// <summary>Logs in with a password and a photo (a first login: the photo becomes the officer's stored image).</summary>
        static void LogIn(DeviceSession s, string email, string password, int face)
        {
            // Run fails only on refusal phrases, not on dialogs, so a refused login shows up as
            // this assert failing.
            s.Login(email, password, Face(s, face));
            Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
        }

        /// <summary>From Home: New Enrolment, Step 1 with the scanned ID card number and the document photo, Next (OCR).</summary>
        static string ToSupportingDocuments(DeviceSession s, int applicant, string surname, string names, bool book = false) =>
            s.Run("tap btnNewEnrolment", "tap btnStep1Next", $"select spIdentity {(book ? 1 : 2)}",
                $"camera {TestImages.Barcode(s.Home, IdNumber)}", "tap btnBarcodeScan", book ? "press Scan ID Document" : "press Scan ID Card",
                $"camera {TestImages.IdDocument(s.Home, applicant, surname, names, book)}", "tap btnOpenCamera", "press Open Camera",
                "tap btnEnrolScreen2Next");

        /// <summary>Adds a captioned supporting document.</summary>
        static string AddDocument(DeviceSession s, string caption) =>
            s.Run("tap btnCapture", $"type etTextLabel {caption}", $"camera {TestImages.NoBarcode(s.Home)}", "tap ok");

        /// <summary>Step 2 filled in (client picked unless the officer is fixed to one) and the applicant's photo taken.</summary>
        static string Step2(DeviceSession s, int applicantFace, string email, string product, bool pickClient = true)
        {
            // pickClient is false for the mode-1 officer, whose client button already shows
            // RALMEFEN when Step 2 opens.
            if (pickClient) s.Run("tap btnShowSpinnerDialogClients", "pick RALMEFEN");
            // The mobile number is typed without its dial code; the app joins the code on, so +27
            // and 821234567 become +27821234567. Next then asks for the applicant's photo, and Go
            // sends it.
            return s.Run("tap btnShowSpinnerDialogProducts", $"pick {product}", $"type txtEmail {email}", "type txtMobileNumber 821234567",
                "tap btnEnrolScreen3Next", $"camera {Face(s, applicantFace)}", "press Go");
        }

        /// <summary>
        /// Stroke points for a signature pad. The same strokes serve either pad wherever the test
        /// does not tell the signatures apart.
        /// </summary>
        const string Sign = "sign 100,100 300,250 500,150 700,300";

        /// <summary>Step 5: the officer's photo, the confirm dialog, YES; returns Step 6.</summary>
        static string Submit(DeviceSession s, int officerFace) =>
            s.Run("tap btnNext", $"camera {Face(s, officerFace, 2)}", "press Go", "press YES");

        /// <summary>
        /// Matches only the message part of the dialog, so any title passes, unlike
        /// DeviceSession.Dialog.
        /// </summary>
        static void AssertDialog(string screen, string message) => Assert.Contains($"message=\"{message}\"", screen);

        /// <summary>
        /// The full path with an agreement product. The location sets country and dial code,
        /// matching faces mark the request FaceVerified, and Finish empties the shared request.
        /// </summary>
        [Fact]
        public async Task EnrolmentWithAgreementRunsFromHomeToTheServerAndIsApproved()
        {
            // await using calls DisposeAsync even when an assert fails. That resets the device,
            // stops the server and restores HOME and AppConstants.
            await using var s = await StartAsync();
            // Set before the enrolment starts, because Step 2 fills the country and dial code from
            // the device location.
            s.Run("location -26.2041 28.0473");
            LogIn(s, Admin, AdminPw, 5);

            var screen = ToSupportingDocuments(s, 21, "Mokoena", "Lerato");
            Assert.IsType<SupportingDocument>(s.Device.CurrentActivity);
            // The document photo's cropped face and the OCR result are left in Shared. The OCR
            // result is checked here because Step 2's names come from it.
            Assert.False(string.IsNullOrEmpty(Shared.CroppedFace));
            Assert.True(Shared.OCRResponse.Success);
            AddDocument(s, "Proof of address");
            screen = s.Run("tap btnNext");
            Assert.IsType<EnrolmentStep2Activity>(s.Device.CurrentActivity);
            // Names from the document's OCR, the country and dial code from the device location.
            foreach (var text in new[] { "txtFirstName EditText text=\"Lerato\"", "txtLastName EditText text=\"Mokoena\"", $"txtIdNumber EditText text=\"{IdNumber}\"",
                "btnShowSpinnerDialog Button text=\"South Africa\"", "txtCountryCode EditText text=\"+27\"" })
                Assert.Contains(text, screen);
            // The admin of the master client chooses among all clients.
            Assert.Contains("item 1: RALMEFEN", s.Run("tap btnShowSpinnerDialogClients"));
            // Closes the client picker without choosing; Step2 below picks RALMEFEN itself.
            s.Run("back");

            // Uses the same seed as the applicant on the document. Standard Account has an
            // agreement, so Step 3 comes next.
            Step2(s, 21, "lerato.mokoena@example.com", "Standard Account");
            Assert.IsType<EnrolmentStep3Activity>(s.Device.CurrentActivity);
            // The terms shown are per product and begin with the product's name.
            Assert.Contains("webView WebView shows=\"Standard Account agreement The applicant confirms", s.Run("tap btnviewtcs"));
            s.Run("check rbAcceptTCs", "tap btnNext");
            // Each pad is opened, signed and saved with SUBMIT. Both signatures then show as
            // images, and the declaration names the applicant.
            screen = s.Run("tap img_applicant_signature", Sign, "tap SUBMIT", "tap img_officer_signature", "sign 120,300 400,120 650,320", "tap SUBMIT");
            Assert.Contains("img_applicant_signature ImageView image=", screen);
            Assert.Contains("img_officer_signature ImageView image=", screen);
            Assert.Contains("I, Lerato Mokoena, whose details", screen);

            // The document's face matches the applicant's photo.
            screen = s.Run("tap btn_bottom_first");
            Assert.IsType<EnrolmentStep5Activity>(s.Device.CurrentActivity);
            Assert.Contains("txtEmail EditText text=\"lerato.mokoena@example.com\"", screen);
            Assert.Contains("txtMobileNumber EditText text=\"+27821234567\"", screen);
            // The admin confirms with take 2 of seed 5, the face stored at login, before the
            // confirm dialog appears.
            AssertDialog(s.Run("tap btnNext", $"camera {Face(s, 5, 2)}", "press Go"), "Are you sure you want to continue with this user enrolment?");
            screen = s.Run("press YES");
            Assert.IsType<EnrolmentStep6Activity>(s.Device.CurrentActivity);
            Assert.Contains("step_six_banner ImageView no image", screen);   // approved: no pending banner
            Assert.Contains("txt_firstname TextView text=\"Lerato\"", screen);

            // Single fails on zero or on two stored enrolments, so one submit must give exactly
            // one record.
            var e = s.Server.Store.Enrolments.Single();
            var r = (EnrolmentAppService.AgentEnrolmentRequest)e.Request;
            // The enrolment belongs to the store's Mode 2 officer, the admin who logged in.
            Assert.Equal(s.Server.Store.Officers.Single(o => o.Mode == 2).OfficerId, e.OfficerId);
            Assert.Equal(("Lerato", "Mokoena", IdNumber, "+27821234567"), (r.FirstName, r.LastName, r.IdentityNumber, r.MobileNumber));
            Assert.True(r.FaceVerified);
            // DocumentType 3 goes with the ID card path (spIdentity 2). The book path stores 2, as
            // the no-agreement test checks.
            Assert.Equal(3, r.PrimaryDocuments.DocumentType);
            Assert.False(string.IsNullOrEmpty(r.PrimaryDocuments.IdentityDocument) || string.IsNullOrEmpty(r.PrimaryDocuments.ApplicantProfile));
            var doc = Assert.Single(r.SecondaryDocuments);
            // A captioned supporting document is stored with type 7.
            Assert.Equal(("Proof of address", (byte)7), (doc.DocumentCaption, doc.DocumentType));
            Assert.False(string.IsNullOrEmpty(r.Agreement.ApplicantSignature) || string.IsNullOrEmpty(r.Agreement.OfficerSignature));
            // The agreement's location begins with the country taken from the device location.
            Assert.StartsWith("South Africa", r.Agreement.Location);
            Assert.Contains(s.Server.Store.Persons, p => p.PersonId == e.PersonId && p.EmailAddress == "lerato.mokoena@example.com");

            s.Run("tap btn_finish");
            Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
            // Finish empties the shared request, so the next enrolment starts without the last
            // one's documents or email.
            Assert.Null(Shared.UserEnrolRequest.PrimaryDocuments);
            Assert.Null(Shared.UserEnrolRequest.EmailAddress);
            Assert.Empty(s.Device.UncaughtExceptions);
        }

        /// <summary>
        /// The applicant's photo has a different seed from the document, so the face check fails
        /// and the enrolment goes on as pending. Steps 3, 4 and 5 each first refuse an incomplete
        /// step.
        /// </summary>
        [Fact]
        public async Task FaceMismatchGoesOnAsPendingAfterTheStep3To5Refusals()
        {
            await using var s = await StartAsync();
            LogIn(s, Admin, AdminPw, 5);
            ToSupportingDocuments(s, 22, "Ndlovu", "Sipho");
            // No location is set, so Kenya is picked by hand; its dial code gives +254821234567 in
            // the stored request.
            s.Run("tap btnNext", "tap btnShowSpinnerDialog", "pick Kenya");
            // Another person's face on the applicant photo.
            Step2(s, 23, "sipho.ndlovu@example.com", "Standard Account");

            // Opening the terms alone is not enough: Next is refused until rbAcceptTCs is checked.
            AssertDialog(s.Run("tap btnviewtcs", "tap btnNext"), "View and/or Accept Terms & Conditions before proceeding.");
            s.Run("press OK", "check rbAcceptTCs", "tap btnNext");
            // Signatures are demanded in order, the applicant's first. Each refusal needs OK
            // before the pad can be opened.
            AssertDialog(s.Run("tap btn_bottom_first"), "Please add applicant Signature");
            s.Run("press OK", "tap img_applicant_signature", Sign, "tap SUBMIT");
            AssertDialog(s.Run("tap btn_bottom_first"), "Please add Officer Signature");
            s.Run("press OK", "tap img_officer_signature", Sign, "tap SUBMIT", "tap btn_bottom_first");
            // With unmatched faces, Step 4 leads to a choice screen instead of Step 5; btn_pending
            // carries on with the enrolment.
            Assert.IsType<ChooseOptionActivity>(s.Device.CurrentActivity);
            s.Run("tap btn_pending");
            Assert.IsType<EnrolmentStep5Activity>(s.Device.CurrentActivity);

            // Another officer's face is refused; nothing is sent.
            AssertDialog(s.Run("tap btnNext", $"camera {Face(s, 9)}", "press Go"), "Face does not match the face registered to this account.");
            // The wrong officer face is refused before anything is sent, so the store is still
            // empty.
            Assert.Empty(s.Server.Store.Enrolments);
            s.Run("press OK");
            // Seed 5 is the admin's own face, so this confirmation is accepted.
            var screen = Submit(s, 5);
            Assert.IsType<EnrolmentStep6Activity>(s.Device.CurrentActivity);
            // An unverified face gives the pending banner on Step 6 and FaceVerified false in the
            // request.
            Assert.Contains("step_six_banner ImageView image=step_six_pending_modl", screen);
            var r = (EnrolmentAppService.AgentEnrolmentRequest)s.Server.Store.Enrolments.Single().Request;
            Assert.False(r.FaceVerified);
            Assert.Equal("+254821234567", r.MobileNumber);
            // No supporting document was added; the list arrives empty, not null, since
            // Assert.Empty would throw on null.
            Assert.Empty(r.SecondaryDocuments);
            Assert.Empty(s.Device.UncaughtExceptions);
        }

        /// <summary>
        /// A mode-1 officer with a product that has no agreement goes from Step 2 straight to Step
        /// 5. Doing it twice in one session checks that each enrolment keeps only its own
        /// documents.
        /// </summary>
        [Fact]
        public async Task NoAgreementProductSkipsToStep5AndASecondEnrolmentKeepsItsOwnDocuments()
        {
            await using var s = await StartAsync();
            s.Run("location -26.2041 28.0473");
            // A mode-1 officer is fixed to their own client.
            LogIn(s, Officer, OfficerPw, 8);
            // The loop index picks applicant seed 31 or 32, the names and the caption; i == 1
            // takes the identity book path.
            for (int i = 0; i < 2; i++)
            {
                ToSupportingDocuments(s, 31 + i, i == 0 ? "Khumalo" : "Botha", i == 0 ? "Thabo" : "Anna", book: i == 1);
                AddDocument(s, "Payslip " + i);
                var screen = s.Run("tap btnNext");
                // The officer's own client is already chosen, which is why Step2 is called with
                // pickClient false.
                Assert.Contains("btnShowSpinnerDialogClients Button text=\"RALMEFEN\"", screen);
                Assert.Contains($"txtLastName EditText text=\"{(i == 0 ? "Khumalo" : "Botha")}\"", screen);
                Step2(s, 31 + i, $"applicant{i}@example.com", "Basic Account", pickClient: false);
                Assert.IsType<EnrolmentStep5Activity>(s.Device.CurrentActivity);
                // The officer confirms with take 2 of seed 8, the face stored at this officer's
                // first login.
                Assert.Contains("step_six_banner ImageView no image", Submit(s, 8));
                s.Run("tap btn_finish");
                Assert.IsType<HomeActivity>(s.Device.CurrentActivity);
            }
            var requests = s.Server.Store.Enrolments.Select(e => (EnrolmentAppService.AgentEnrolmentRequest)e.Request).ToList();
            // Enrolments are compared in submission order.
            Assert.Equal(new[] { "Thabo", "Anna" }, requests.Select(r => r.FirstName));
            Assert.Equal(new[] { "Payslip 0", "Payslip 1" }, requests.Select(r => Assert.Single(r.SecondaryDocuments).DocumentCaption));
            // Faces matched and Basic Account has no agreement, so Agreement stays null.
            Assert.All(requests, r => Assert.True(r.FaceVerified && r.Agreement == null));
            // The card path gives type 3 and the book path gives type 2.
            Assert.Equal(new byte[] { 3, 2 }, requests.Select(r => r.PrimaryDocuments.DocumentType));
            Assert.Empty(s.Device.UncaughtExceptions);
        }

        /// <summary>
        /// Step 1 keeps Next disabled until a number is read or typed, and refuses Next while the
        /// document photo is missing.
        /// </summary>
        [Fact]
        public async Task Step1RefusesAMissingNumberOrPhoto()
        {
            await using var s = await StartAsync();
            LogIn(s, Admin, AdminPw, 5);
            var screen = s.Run("tap btnNewEnrolment", "tap btnStep1Next", "select spIdentity 2");
            // Placeholder text before any scan; Take Photo starts disabled.
            Assert.Contains("txtScanResults TextView text=\"Identity Number: 000 000 000\"", screen);
            Assert.Contains("btnOpenCamera Button text=\"Take Photo\" disabled", screen);

            // An image with no barcode leaves a "No Barcode scanned." result instead of a number.
            screen = s.Run($"camera {TestImages.NoBarcode(s.Home)}", "tap btnBarcodeScan", "press Scan ID Card");
            Assert.Contains("txtScanResults TextView text=\"No Barcode scanned.\"", screen);
            // An empty manual entry gets a toast, and Next stays disabled.
            screen = s.Run("tap btnBarcodeScan", "press Add ID Number", "type edtBarcode", "press Submit");
            Assert.Contains("Toast: \"ID Number cannot be empty\"", screen);
            Assert.Contains("btnEnrolScreen2Next Button text=\"Next\" disabled", screen);

            screen = s.Run("tap btnBarcodeScan", "press Add ID Number", $"type edtBarcode {IdNumber}", "press Submit");
            Assert.Contains($"txtScanResults TextView text=\"ID Number: {IdNumber}\"", screen);
            // With a number but no document photo, Next shows a dialog and stays on Step 1.
            AssertDialog(s.Run("tap btnEnrolScreen2Next"), "Please capture a valid copy of Identification.");
            Assert.IsType<EnrolmentStep1Activity>(s.Device.CurrentActivity);
            // Another document type clears the number, and Next waits for a new one.
            Assert.Contains("btnEnrolScreen2Next Button text=\"Next\" disabled", s.Run("press OK", "select spIdentity 1"));
        }

        /// <summary>
        /// Saving with no label marks the field in error instead of adding a document. After three
        /// documents, deleting one leaves the others in order, on screen and in
        /// Shared.UserEnrolRequest.
        /// </summary>
        [Fact]
        public async Task SupportingDocumentsNeedACaptionAndDeleteRemovesOnlyThatOne()
        {
            await using var s = await StartAsync();
            LogIn(s, Admin, AdminPw, 5);
            ToSupportingDocuments(s, 21, "Mokoena", "Lerato");
            Assert.Contains("etTextLabel EditText text=\"\" hint=\"Document label\" error=\"Please enter a label\"", s.Run("tap btnCapture", "tap ok"));
            // Closes the capture dialog that the refusal left open.
            s.Run("back");
            foreach (var caption in new[] { "First", "Second", "Third" }) AddDocument(s, caption);
            // Row indexes start at 0, so #1 is Second; afterwards Third moves into slot #1.
            var screen = s.Run("tap btnDelete#1");
            Assert.Contains("idGridview GridView items=2", screen);
            Assert.Contains("textViewSteps#1 TextView text=\"Third\"", screen);
            Assert.Equal(new[] { "First", "Third" }, Shared.UserEnrolRequest.SecondaryDocuments.Select(d => d.DocumentCaption));
            s.Run("tap btnNext");
            Assert.IsType<EnrolmentStep2Activity>(s.Device.CurrentActivity);
        }

        /// <summary>
        /// Checks Step 2's refusals in the order the app applies them. Field errors come together,
        /// then one dialog per rule, then the email already on the service, then face detection on
        /// the photo.
        /// </summary>
        [Fact]
        public async Task Step2RefusesInvalidDetailsARegisteredEmailAndAPhotoWithoutAFace()
        {
            await using var s = await StartAsync();
            LogIn(s, Admin, AdminPw, 5);
            ToSupportingDocuments(s, 21, "Mokoena", "Lerato");
            s.Run("location -29.3151 27.4869");   // Maseru: its country is not in the app's list, so none is chosen
            // Typing no text clears the names filled in from OCR, so all four field errors show at
            // once.
            var screen = s.Run("tap btnNext", "type txtFirstName", "type txtLastName", "tap btnEnrolScreen3Next");
            foreach (var error in new[] { "txtInputFirstName TextInputLayout error=\"First Name is required\"", "txtInputLastName TextInputLayout error=\"Last Name is required\"",
                "txtInputEmail TextInputLayout error=\"Invalid Email Address\"", "txtInputMobile TextInputLayout error=\"Invalid Mobile Number\"" })
                Assert.Contains(error, screen);
            // 82123456 has one digit fewer than the number accepted later, so the mobile error
            // stays on through the loop.
            s.Run("press OK", "type txtEmail lerato@example.com", "type txtMobileNumber 82123456");
            // The first two cases each break one name rule. The third has valid names and so
            // reaches the client check.
            foreach (var (first, last, message) in new[] { ("Le(rato", "Mokoena", "First Name cannot contain special characters"),
                ("Lerato", "Mo;koena", "Last Name cannot contain special characters"), ("Lerato", "Mokoena", "Please select a client") })
            {
                screen = s.Run($"type txtFirstName {first}", $"type txtLastName {last}", "tap btnEnrolScreen3Next");
                AssertDialog(screen, message);
                Assert.Contains("txtInputMobile TextInputLayout error=\"Invalid Mobile Number\"", screen);
                s.Run("press OK");
            }
            s.Run("type txtMobileNumber 821234567", "tap btnShowSpinnerDialogClients", "pick RALMEFEN");
            AssertDialog(s.Run("tap btnEnrolScreen3Next"), "Please select a product");
            s.Run("press OK", "tap btnShowSpinnerDialogProducts", "pick Standard Account");
            AssertDialog(s.Run("tap btnEnrolScreen3Next"), "Please select a country");
            // Picking Namibia sets the dial code to +264.
            Assert.Contains("txtCountryCode EditText text=\"+264\"", s.Run("press OK", "tap btnShowSpinnerDialog", "pick Namibia"));

            // This email already belongs to a person of the RALMEFEN client on the service, so
            // Next is refused.
            AssertDialog(s.Run("type txtEmail naledi.dube@example.com", "tap btnEnrolScreen3Next"), "naledi.dube@example.com is already registered as a RALMEFEN client");
            s.Run("press OK", "type txtEmail lerato@example.com", "tap btnEnrolScreen3Next");
            // A picture with no face is refused, and the screen stays on Step 2.
            AssertDialog(s.Run($"camera {TestImages.NoFace(s.Home)}", "press Go"), "No faces were returned in the picture that was taken");
            Assert.IsType<EnrolmentStep2Activity>(s.Device.CurrentActivity);
        }
    }
}
