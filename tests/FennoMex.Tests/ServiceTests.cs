/*
 * Calls the app's service controllers directly, with no device, against an EnrolmentServer started
 * fresh for each test, and checks each callback and the server's store. InitializeAsync saves the
 * static service URLs and auth values, points the app at the new server and clears the token.
 * DisposeAsync restores the saved values and stops the server, so no test leaves its settings to
 * the next. Call wraps a controller call in a Reply that completes when HandleServiceResults is
 * called. Login also stores the returned token in AppConstants, so later calls in the same test
 * are made as that officer. Failed checks the shape of a refusal: null data, Ok false and the
 * exact message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using FennoMex.BusinessLogic;
using FennoMex.Common;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;
using Xunit;
using static FennoMex.Tests.DeviceSession;
using Svc = EnrolmentAppService;

namespace FennoMex.Tests
{
    /// <summary>
    /// The libraries' service calls, made through the controllers of 001 as the app makes them, against the
    /// service stand-in started in this process (a fresh seeded store per test).
    /// </summary>
    [Collection("Global")]
    public class ServiceTests : IAsyncLifetime
    {
        const string Officer = DeviceSession.Officer; // else ambiguous with the model type Officer
        /// <summary>
        /// Ids of seeded clients and products; the tests compare store and reply ids against them,
        /// so they must match what the server seeds.
        /// </summary>
        static readonly Guid Ralmefen = Guid.Parse("6b250f9a-6795-4ae0-85cd-fc126344edb2"), Kestrel = Guid.Parse("3a1c40bb-6483-481d-a7d6-c899f9ec2e15"),
            Standard = Guid.Parse("14b3f6af-c392-4f7f-8e33-0f8aee081fc6"), Savings = Guid.Parse("e19afae5-de52-4e9c-b4b8-e14705deed18");

        Svc.EnrolmentServer server;
        string[] saved;
        /// <summary>
        /// Shortcut to the running server's store, read directly in asserts.
        /// </summary>
        Svc.Store Db => server.Store;

        public async Task InitializeAsync()
        {
            // The four statics are saved by position, and DisposeAsync restores them from the same
            // indexes.
            saved = new[] { AppConstants.ServiceURL, AppConstants.AuthType, AppConstants.AuthToken, AppConstantsSelfEnrol.ServiceURL };
            server = await Svc.EnrolmentServer.StartAsync();
            AppConstants.ServiceURL = server.BaseUrl;
            AppConstants.AuthType = "Bearer";
            // With a null token, calls are unauthenticated until a test calls Login.
            AppConstants.AuthToken = null;
        }

        public async Task DisposeAsync()
        {
            (AppConstants.ServiceURL, AppConstants.AuthType, AppConstants.AuthToken, AppConstantsSelfEnrol.ServiceURL) = (saved[0], saved[1], saved[2], saved[3]);
            // The restore happens before the server stops, so the statics never point at a stopped
            // server for longer than this call.
            await server.DisposeAsync();
        }

        /// <summary>Receives the one callback a client makes.</summary>
        sealed class Reply<T> : IServiceDelegate<T>
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            /// the thread that delivers the callback. TrySetResult makes a repeated completion a
            /// no-op instead of an exception.
            /// </summary>
            readonly TaskCompletionSource<Reply<T>> done = new(TaskCreationOptions.RunContinuationsAsynchronously);
            public T Data;
            public bool Ok;
            public string Message;
            public void HandleServiceResults(T data, bool ok, string message) { (Data, Ok, Message) = (data, ok, message); done.TrySetResult(this); }
            /// <summary>
            /// WaitAsync turns a missing callback into a TimeoutException after 30 seconds rather
            /// than a hung test.
            /// </summary>
            public Task<Reply<T>> Wait() => done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        static void Failed<T>(Reply<T> r, string message)
        {
            Assert.Null(r.Data);
            Assert.False(r.Ok);
            Assert.Equal(message, r.Message);
        }

        /// <summary>
        /// The Reply exists before the call starts, so a callback that comes back synchronously
        /// still completes the task.
        /// </summary>
        static Task<Reply<T>> Call<T>(Action<IServiceDelegate<T>> start) { var r = new Reply<T>(); start(r); return r.Wait(); }

        /// <summary>
        /// Builds the login request as the app does, with a fixed device id and the app's assembly
        /// name and version.
        /// </summary>
        static Task<Reply<LoginResponse>> CallLogin(string email, string password) => Call<LoginResponse>(d => new OfficerAccountController().ProcessUserLogin(d,
            new LoginRequest { UserName = email, Password = password, AssemblyName = AppConstants.AssemblyName, AssemblyVersion = AppConstants.AssemblyVersion, DeviceId = "device-1" }));

        /// <summary>Logs in and keeps the token as MainActivity does.</summary>
        static async Task<LoginResponse> Login(string email, string password)
        {
            var r = await CallLogin(email, password);
            // On a refused login the earlier token stays in place, and null is returned. The
            // password-change test relies on this when it checks that the old password now fails.
            if (r.Data != null)
                (AppConstants.AuthToken, AppConstants.AuthType) = (r.Data.AccessToken, r.Data.TokenType);
            return r.Data;
        }

        [Fact]
        public async Task OfficerLogin()
        {
            var ok = await CallLogin(Admin, AdminPw);
            Assert.True(ok.Ok);
            // The admin's reply carries the client, mode 2 and no pending password change.
            Assert.Equal(("RALMEFEN", Ralmefen, 2, false), (ok.Data.Officer.ClientName, ok.Data.Officer.ClientId, ok.Data.Officer.Mode, ok.Data.Officer.ChangePassword));
            Assert.Equal("Bearer", ok.Data.TokenType);
            var session = Assert.Single(Db.Sessions);
            // The one session row ties the returned token to the session id and officer id the
            // reply reports.
            Assert.Equal((ok.Data.AccessToken, ok.Data.Officer.SessionId, ok.Data.Officer.OfficerId), (session.Token, session.SessionId, session.OfficerId.Value));
            Assert.Equal("Virtanen", Db.PersonById(ok.Data.Officer.PersonId).LastName);

            var wrong = await CallLogin(Admin, "Tiger#Lamp43");
            Failed(wrong, "The e-mail address or password is incorrect.");
            // A wrong password adds no session row.
            Assert.Single(Db.Sessions);
        }

        [Fact]
        public async Task OfficerLogout()
        {
            var me = await Login(Officer, OfficerPw);
            var r = await Call<SessionResponse>(d => new OfficerAccountController().ProcessUserLogout(d, new SessionRequest { OfficerId = me.Officer.OfficerId, SessionId = me.Officer.SessionId }));
            // Logout reports the session updated, and the row is marked closed.
            Assert.True(r.Ok && r.Data.SessionUpdated);
            Assert.False(Db.Sessions.Single().Open);
            var after = await Call<PersonResponse>(d => new PersonController().ReturnPerson(d, me.Officer.PersonId.ToString()));
            Assert.Equal(PopupMessage.GenericNetworkErrorMessage, after.Message); // the ended session's token opens nothing
        }

        [Fact]
        public async Task ChangePassword()
        {
            var me = await Login(Officer, OfficerPw);
            var r = await Call<ChangePasswordResponse>(d => new OfficerAccountController().ChangeUserPassword(d, new ChangePasswordRequest { OfficerId = me.Officer.OfficerId, Password = "Newer#Pass91" }));
            Assert.True(r.Ok && r.Data.PasswordChanged);
            Assert.Equal(me.Officer.OfficerId, r.Data.OfficerId);
            Assert.Equal("Newer#Pass91", Db.Officers.Single(o => o.OfficerId == me.Officer.OfficerId).Password);
            // The old password no longer logs in, so Login returns null and keeps the previous
            // token.
            Assert.Null(await Login(Officer, OfficerPw));
            Assert.Equal(me.Officer.OfficerId, (await Login(Officer, "Newer#Pass91")).Officer.OfficerId);
        }

        [Fact]
        public async Task CreateOfficer()
        {
            var admin = await Login(Admin, AdminPw);
            var request = new OfficerCreateRequest
            {
                SessionId = admin.Officer.SessionId, ClientId = admin.Officer.ClientId, FirstName = "Mika", LastName = "Salo", IDNumber = "9106065009082",
                Mobile = "+27825550000", EmailAddress = "mika@ralmefen.example", Mode = (int)EnrolmentOfficerMode.Super
            };
            // Super is refused because it is above the creating admin's own mode.
            Failed(await Call<OfficerCreateResponse>(d => new OfficerAccountController().CreateOfficer(d, request)), "An officer's mode may not be above your own.");
            request.Mode = (int)EnrolmentOfficerMode.Normal;
            var r = await Call<OfficerCreateResponse>(d => new OfficerAccountController().CreateOfficer(d, request));
            Assert.True(r.Ok && r.Data.OfficerCreated);
            var stored = Db.Officers.Single(o => o.OfficerId == r.Data.NewOfficerId);
            // A Normal officer is stored as mode 1, with the first password, ChangePassword set
            // and the admin's client.
            Assert.Equal(("Password1", 1, true, Ralmefen), (stored.Password, stored.Mode, stored.ChangePassword, stored.ClientId));
            Assert.Equal("Salo", Db.PersonById(stored.PersonId).LastName);

            // The first password logs in and asks for a change; a normal officer may not create officers.
            var first = await Login("mika@ralmefen.example", Svc.EnrolmentServer.FirstPassword);
            Assert.True(first.Officer.ChangePassword);
            var refused = await Call<OfficerCreateResponse>(d => new OfficerAccountController().CreateOfficer(d, request));
            Failed(refused, "Only an administrator may create officers.");
        }

        [Fact]
        public async Task UpdateOfficer()
        {
            var me = await Login(Officer, OfficerPw);
            // The request asks for mode 2 and keeps the e-mail; the mode is ignored, as the assert
            // below shows.
            var r = await Call<OfficerUpdateResponse>(d => new OfficerAccountController().UpdateOfficer(d, new OfficerCreateRequest
            {
                OfficerId = me.Officer.OfficerId, PersonId = me.Officer.PersonId, SessionId = me.Officer.SessionId, ClientId = me.Officer.ClientId,
                FirstName = "Thabiso", LastName = "Nkosi", IDNumber = "8502025009088", EmailAddress = Officer, Mobile = "+27821000009", Mode = 2
            }));
            Assert.True(r.Ok && r.Data.OfficerUpdate);
            Assert.Equal(me.Officer.PersonId, r.Data.PersonId);
            var person = Db.PersonById(me.Officer.PersonId);
            Assert.Equal(("Thabiso", "+27821000009"), (person.FirstName, person.MobileNumber));
            Assert.Equal(1, Db.Officers.Single(o => o.OfficerId == me.Officer.OfficerId).Mode); // only an administrator changes modes
        }

        [Fact]
        public async Task GetPerson()
        {
            var me = await Login(Officer, OfficerPw);
            var r = await Call<PersonResponse>(d => new PersonController().ReturnPerson(d, me.Officer.PersonId.ToString()));
            Assert.True(r.Ok);
            var held = Db.PersonById(me.Officer.PersonId);
            Assert.Equal((held.FirstName, held.LastName, held.IdentityNumber, Officer), (r.Data.Person.FirstName, r.Data.Person.LastName, r.Data.Person.IdentityNumber, r.Data.Person.EmailAddress));
        }

        [Fact]
        public async Task SearchPersonsByEmail()
        {
            await Login(Officer, OfficerPw);
            // Search option 8 matches by e-mail. The query has upper-case letters while the stored
            // address is lower-case, so the match ignores case.
            var hit = await Call<PersonsResponse>(d => new PersonController().ReturnPersons(d, Ralmefen.ToString(), 8, "NALEDI.dube@example.com"));
            Assert.True(hit.Ok);
            Assert.Equal(Db.Persons.Single(p => p.EmailAddress == "naledi.dube@example.com").PersonId, Assert.Single(hit.Data.Persons).PersonId);
            // Searching under another client finds no one, but still succeeds with an empty list.
            var otherClient = await Call<PersonsResponse>(d => new PersonController().ReturnPersons(d, Kestrel.ToString(), 8, "naledi.dube@example.com"));
            Assert.True(otherClient.Ok);
            Assert.Empty(otherClient.Data.Persons);
        }

        [Fact]
        public async Task CreatePerson()
        {
            await Login(Officer, OfficerPw);
            var request = new PersonRequest { ClientProductId = Standard, FirstName = "Sipho", LastName = "Khumalo", EmailAddress = "sipho@example.com", MobileNumber = "+27831112222", IdentityNumber = "9808085009084" };
            var r = await Call<Result>(d => new PersonServiceClient().CreatePerson(d, request));
            Assert.True(r.Ok);
            // The reply's Message carries the new person's id as Guid text. The stored client is
            // the one the chosen product belongs to.
            var held = Db.PersonById(Guid.Parse(r.Data.Message));
            Assert.Equal(("Khumalo", Ralmefen, Standard), (held.LastName, held.ClientId.Value, held.ClientProductId.Value));
            // Sending the same request again is refused as a duplicate e-mail for that client.
            var again = await Call<Result>(d => new PersonServiceClient().CreatePerson(d, request));
            Assert.Equal((false, "sipho@example.com is already registered as a RALMEFEN client."), (again.Ok, again.Message));
        }

        [Fact]
        public async Task CreateAndGetDocuments()
        {
            var me = await Login(Officer, OfficerPw);
            Assert.Null(me.Officer.OfficerImage);
            var face = new byte[] { 0xFF, 0xD8, 1, 2, 3 };
            var r = await Call<DocumentResponse>(d => new DocumentController().CreateDocument(d,
                new DocumentRequest { SessionId = me.Officer.SessionId, DocumentType = DocumentTypes.Officer, ImageData = face, IsLogin = true }));
            Assert.True(r.Ok);
            var held = Db.Documents.Single(x => x.DocumentId == Assert.Single(r.Data.Documents).DocumentId);
            Assert.Equal(face, held.ImageData);
            Assert.Equal(me.Officer.PersonId, held.PersonId);
            Assert.Equal(face, (await Login(Officer, OfficerPw)).Officer.OfficerImage); // the login image becomes the officer's image

            // The client reads this reply as ClientResponse, so only the outcome reaches the caller.
            var list = await Call<ClientResponse>(d => new DocumentController().ReturnProducts(d, me.Officer.SessionId.ToString(), me.Officer.PersonId.ToString()));
            Assert.True(list.Ok);
            Assert.NotNull(list.Data);
        }

        [Fact]
        public async Task Clients()
        {
            var r = await Call<ClientResponse>(d => new ClientController().ReturnClients(d));
            Assert.True(r.Ok);
            Assert.Equal(Db.Clients.Select(c => (c.ClientId, c.Name)), r.Data.Clients.Select(c => (c.ClientId, c.Name)));
            Assert.Contains(r.Data.Clients, c => c.Name == "RALMEFEN" && c.ClientId == Ralmefen);
        }

        [Fact]
        public async Task ProductsOfClient()
        {
            var r = await Call<ProductResponse>(d => new ProductController().ReturnProducts(d, Ralmefen.ToString()));
            Assert.True(r.Ok);
            // Names are sorted before comparing, so the server's order does not matter; the basic
            // product has no agreement.
            Assert.Equal(new[] { "Basic Account", "Standard Account" }, r.Data.Products.Select(p => p.DisplayText).OrderBy(x => x));
            Assert.Null(r.Data.Products.Single(p => p.DisplayText == "Basic Account").Agreement);
            Assert.Equal(Db.Products.Single(p => p.ClientProductId == Standard).Agreement, r.Data.Products.Single(p => p.ClientProductId == Standard).Agreement);
        }

        [Fact]
        public async Task EnrolmentConfig()
        {
            var r = await Call<EnrolmentCofigResponse>(d => new UserEnrolmentController().GetEnrolmentConfig(d));
            Assert.True(r.Ok);
            // The config lists match the store's products, clients and countries by count.
            Assert.Equal((Db.Products.Count, Db.Clients.Count, Db.Countries.Count), (r.Data.ProductList.Count, r.Data.ClientList.Count, r.Data.CountriesList.Count));
            Assert.Contains(r.Data.CountriesList, c => c.CountryCode == "ZA" && c.CountryName == "South Africa");
        }

        /// <summary>
        /// Builds a full agent enrolment under the given session and e-mail. It carries one primary
        /// document with identity and profile images, one secondary document and an agreement, all
        /// with tiny base64 payloads.
        /// </summary>
        static UserEnrolmentRequest Applicant(Guid session, string email) => new UserEnrolmentRequest
        {
            SessionId = session, ClientId = Ralmefen, ClientProductId = Standard, FirstName = "Zanele", LastName = "Mokoena", IdentityNumber = "9707075009083",
            EmailAddress = email, MobileNumber = "+27834445555", FaceVerified = true,
            PrimaryDocuments = new PrimaryDocuments { DocumentType = DocumentTypes.SmartIdCard, IdentityDocument = Convert.ToBase64String(new byte[] { 1, 2 }), ApplicantProfile = Convert.ToBase64String(new byte[] { 3 }) },
            SecondaryDocuments = new List<SecondaryDocuments> { new SecondaryDocuments { DocumentType = DocumentTypes.Other, DocumentData = Convert.ToBase64String(new byte[] { 4 }), DocumentCaption = "Proof of address" } },
            Agreement = new Agreement { CertificateType = "Standard", Location = "Johannesburg", ApplicantSignature = "sig-a", OfficerSignature = "sig-o" }
        };

        [Fact]
        public async Task AgentEnrolment()
        {
            var me = await Login(Officer, OfficerPw);
            // ProcessUserEnrolment takes no request argument and reads Shared.UserEnrolRequest, so
            // that field must be set before each call.
            Shared.UserEnrolRequest = Applicant(me.Officer.SessionId, "zanele@example.com");
            var r = await Call<UserEnrolmentResponse>(d => new UserEnrolmentController().ProcessUserEnrolment(d));
            Assert.True(r.Ok);
            Assert.Equal(("Zanele", "Mokoena", Standard), (r.Data.Person.FirstName, r.Data.Person.LastName, r.Data.Person.ClientProductId.Value));
            var stored = Assert.Single(Db.Enrolments);
            Assert.Equal((r.Data.Person.PersonId.Value, me.Officer.OfficerId), (stored.PersonId, stored.OfficerId.Value));
            // The store keeps the request as the server received it, so fields such as
            // FaceVerified and the agreement location can be checked.
            var request = Assert.IsType<Svc.AgentEnrolmentRequest>(stored.Request);
            Assert.Equal((true, "Proof of address", "Johannesburg"), (request.FaceVerified, request.SecondaryDocuments.Single().DocumentCaption, request.Agreement.Location));
            // Three stored documents belong to the enrolled person; the request carried three
            // images: identity, profile and one secondary document.
            Assert.Equal(3, Db.Documents.Count(x => x.PersonId == stored.PersonId));

            // A blocked officer (mode 0) enrols no one.
            await Login(Blocked, BlockedPw);
            // The session id is empty; the blocked officer's token alone decides the refusal.
            Shared.UserEnrolRequest = Applicant(Guid.Empty, "other@example.com");
            var blocked = await Call<UserEnrolmentResponse>(d => new UserEnrolmentController().ProcessUserEnrolment(d));
            Failed(blocked, "Your user is blocked. Please contact your administrator.");
            Assert.Single(Db.Enrolments);
        }

        [Fact]
        public async Task OneTimePinSelfEnrolmentAndUserLogin()
        {
            // Self-enrolment clients read their own URL constant, which must also point at this
            // server; DisposeAsync restores it.
            AppConstantsSelfEnrol.ServiceURL = server.BaseUrl;
            var otp = await Call<OTPResponse>(d => new UserAccountController().ProcessSendOTPSelf(d, new OTPRequest { SessionId = Guid.NewGuid(), Mobile = "+27836667777", Email = "lerato@example.com" }));
            Assert.True(otp.Ok);
            var pins = Db.Otps.Single(o => o.OTPId == otp.Data.OTPId);
            // Both PINs are six digits.
            Assert.Matches("^[0-9]{6}$", pins.MobilePin);
            Assert.Matches("^[0-9]{6}$", pins.EmailPin);

            Shared.SelfEnrolmentRequest = new SelfEnrolmentRequest
            {
                OTPId = otp.Data.OTPId, SessionId = Guid.NewGuid(), ClientId = Kestrel, ClientProductId = Savings, Password = "River#Song27",
                FirstName = "Lerato", LastName = "Molefe", EmailAddress = "lerato@example.com", MobileNumber = "+27836667777",
                PrimaryDocuments = new PrimaryDocuments { DocumentType = DocumentTypes.Passport, ApplicantProfile = Convert.ToBase64String(new byte[] { 9, 9 }) }
            };
            var enrol = await Call<SelfEnrolmentResponse>(d => new SelfEnrolmentController().ProcessUserEnrolment(d));
            Assert.True(enrol.Ok);
            var user = Assert.Single(Db.Users);
            // The row read before enrolment is the store's own, so its Used flag shows the
            // enrolment consumed the PIN.
            Assert.Equal((enrol.Data.Person.PersonId.Value, Kestrel, true), (user.PersonId, user.ClientId, pins.Used));

            var login = await Call<UserResponse>(d => new UserAccountController().ProcessUserLoginSelf(d, new UserLoginRequest { UserName = "lerato@example.com", Password = "River#Song27" }));
            Assert.True(login.Ok);
            Assert.Equal((user.UserId, "Kestrel Mutual", user.PersonId.ToString(), "CQk="), (login.Data.User.UserId, login.Data.User.ClientName, login.Data.User.PersonId, login.Data.User.Face));
            Assert.Contains("Savings Plan agreement", login.Data.Agreement);
            // The login's token matches the session row the server made for this user.
            Assert.Equal(login.Data.AccessToken, Db.Sessions.Single(s => s.UserId == user.UserId).Token);

            // A used PIN enrols no one again.
            var again = await Call<SelfEnrolmentResponse>(d => new SelfEnrolmentController().ProcessUserEnrolment(d));
            Failed(again, "The one-time PIN is unknown or already used.");
        }

        [Fact]
        public async Task NonSuccessStatusGivesClientText()
        {
            // No token: the server answers 401, and each client words that its own way.
            Assert.Equal(PopupMessage.GenericNetworkErrorMessage, (await Call<PersonResponse>(d => new PersonController().ReturnPerson(d, Guid.NewGuid().ToString()))).Message);
            Assert.Equal(PopupMessage.GenericNetworkErrorMessage, (await Call<OfficerCreateResponse>(d => new OfficerAccountController().CreateOfficer(d, new OfficerCreateRequest()))).Message);
            Assert.Equal("Unable to log you out: Unauthorized", (await Call<SessionResponse>(d => new OfficerAccountController().ProcessUserLogout(d, new SessionRequest()))).Message);
            Assert.Equal("Unable to create the Document: Unauthorized", (await Call<ClientResponse>(d => new DocumentController().ReturnProducts(d, "", ""))).Message);
            Shared.UserEnrolRequest = Applicant(Guid.Empty, "x@example.com");
            var enrol = await Call<UserEnrolmentResponse>(d => new UserEnrolmentController().ProcessUserEnrolment(d));
            Failed(enrol, "Unable Enrol the user: Unauthorized");
            // The refused enrolment stored nothing.
            Assert.Empty(Db.Enrolments);
        }

        [Fact]
        public async Task ReplyWithoutDataGivesServerText()
        {
            // With a valid token, the server answers without data, and its own message reaches the
            // caller unchanged.
            await Login(Officer, OfficerPw);
            var person = await Call<PersonResponse>(d => new PersonController().ReturnPerson(d, Guid.NewGuid().ToString()));
            Failed(person, "Person not found.");
            var products = await Call<ProductResponse>(d => new ProductController().ReturnProducts(d, Guid.NewGuid().ToString()));
            Failed(products, "Unknown client.");
            var search = await Call<PersonsResponse>(d => new PersonController().ReturnPersons(d, Ralmefen.ToString(), 1, "Naledi"));
            Failed(search, "Search option 1 is not supported; 8 searches by e-mail address.");
        }

        [Fact]
        public async Task NoServerGivesGenericText()
        {
            // Binding to port 0 gets a free port, and Stop releases it, so nothing is expected to
            // listen there when the calls go out.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Both base URLs point at the closed port, so agent and self-enrolment clients alike
            // fail to connect.
            AppConstants.ServiceURL = AppConstantsSelfEnrol.ServiceURL = $"http://127.0.0.1:{port}/api/";

            Assert.Equal(PopupMessage.GenericNetworkErrorMessage, (await CallLogin(Officer, OfficerPw)).Message);
            Assert.Equal(PopupMessage.GenericNetworkErrorMessage, (await Call<ClientResponse>(d => new ClientController().ReturnClients(d))).Message);
            Assert.Equal(PopupMessage.GenericNetworkErrorMessage, (await Call<ProductResponse>(d => new ProductController().ReturnProductsSelf(d, Ralmefen.ToString()))).Message);
            Assert.Equal(PopupMessage.GenericNetworkErrorMessage, (await Call<EnrolmentCofigResponse>(d => new UserEnrolmentController().GetEnrolmentConfig(d))).Message);
            var otp = await Call<OTPResponse>(d => new UserAccountController().ProcessSendOTP(d, new OTPRequest { Email = "a@example.com" }));
            // The OTP refusal also carries no data and Ok false.
            Failed(otp, PopupMessage.GenericNetworkErrorMessage);
        }
    }
}
