// Stand-in for the EnrolmentAppService REST service that the app's service clients call under /api/.
// ASP.NET Core minimal API over an in-memory Store seeded from seed.json; every reply is the app's
// ResponseModel envelope {"Data":..., "Result":{"Success":bool,"Error":string}}. One-time PINs are
// printed on the console in place of SMS and e-mail.
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace EnrolmentAppService
{
    public sealed class EnrolmentServer : IAsyncDisposable
    {
        public const string FirstPassword = "Password1";
        static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public WebApplication App { get; private set; }
        public Store Store { get; private set; }
        /// <summary>The service address the app's clients take, ending in "/api/".</summary>
        public string BaseUrl { get; private set; }

        public static void Main(string[] args) => Build(args).App.Run();

        /// <summary>Builds the service over a store freshly read from seed.json (beside this assembly).</summary>
        public static EnrolmentServer Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning); // keeps the console to start-up lines and PINs
            var server = new EnrolmentServer { Store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")) };
            server.App = builder.Build();
            server.Map(server.App.MapGroup("/api"));
            return server;
        }

        /// <summary>Starts the service in this process on 127.0.0.1 at a free port.</summary>
        public static async Task<EnrolmentServer> StartAsync()
        {
            var server = Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await server.App.StartAsync();
            var address = server.App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.BaseUrl = address.TrimEnd('/') + "/api/";
            return server;
        }

        public async ValueTask DisposeAsync() { await App.StopAsync(); await App.DisposeAsync(); }

        static IResult Ok(object data) => Results.Json(new { Data = data, Result = new { Success = true, Error = (string)null } }, Json);
        static IResult Fail(string error) => Results.Json(new { Data = (object)null, Result = new { Success = false, Error = error } }, Json);
        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        void Map(RouteGroupBuilder api)
        {
            void Open<T>(string path, Func<T, IResult> work) => api.MapPost(path, (T r) => Locked(() => work(r)));
            void Post<T>(string path, bool officerOnly, Func<Session, T, IResult> work) =>
                api.MapPost(path, (HttpRequest h, T r) => Authed(h, officerOnly, s => work(s, r)));
            // Calls open to anyone: logins, reference data and the self-service steps before a user exists.
            Open<LoginRequest>("Officer/Login", OfficerLogin);
            Open<LoginRequest>("User/Login", UserLogin);
            Open<OtpRequest>("User/SendOTP", SendOtp);
            Open<SelfEnrolmentRequest>("Enrolment/Self", SelfEnrol);
            api.MapGet("Client/GetClients", () => Locked(() => Ok(new { Store.Clients })));
            api.MapGet("Product/GetProducts", (HttpRequest h) => Locked(() => GetProducts(h.Query["clientId"])));
            api.MapGet("Enrolment/GetEnrolmentConfig", () => Locked(() =>
                Ok(new { ProductList = Store.Products, ClientList = Store.Clients, CountriesList = Store.Countries })));
            // Calls that need the bearer token of an open session (401 otherwise); "true" marks those only an
            // officer's session may make, the rest also take a self-enrolled user's.
            Post<SessionRequest>("Officer/UpdateSession", false, EndSession);
            Post<ChangePasswordRequest>("Officer/ChangePassword", true, ChangePassword);
            Post<OfficerRequest>("Officer/Create", true, CreateOfficer);
            Post<OfficerRequest>("Officer/Update", true, UpdateOfficer);
            Post<AgentEnrolmentRequest>("v1/Enrolment/Agent", true, AgentEnrol);
            api.MapGet("Person/GetPerson", (HttpRequest h) => Authed(h, false, s => GetPerson(h.Query["personId"])));
            api.MapGet("Person/GetPersons", (HttpRequest h) => Authed(h, false, s => GetPersons(h.Query["clientId"], h.Query["searchOption"], h.Query["value"])));
            Post<Person>("Person/Create", false, CreatePerson);
            Post<DocumentRequest>("Document/Create", false, CreateDocument);
            api.MapGet("Document/GetDocuments", (HttpRequest h) => Authed(h, false, s => GetDocuments(h.Query["sessionId"], h.Query["personId"])));
        }

        IResult Locked(Func<IResult> work) { lock (Store) return work(); }

        IResult Authed(HttpRequest h, bool officerOnly, Func<Session, IResult> work) => Locked(() =>
        {
            var header = h.Headers.Authorization.ToString();
            var token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
            var session = Store.Sessions.FirstOrDefault(s => s.Open && s.Token == token && s.Expires > DateTime.UtcNow);
            return session == null || (officerOnly && session.OfficerId == null) ? Results.Unauthorized() : work(session);
        });

        Session OpenSession(Guid? officerId, Guid? userId)
        {
            var s = new Session
            {
                SessionId = Guid.NewGuid(), Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                OfficerId = officerId, UserId = userId, Expires = DateTime.UtcNow.AddHours(8), Open = true
            };
            Store.Sessions.Add(s);
            return s;
        }

        Officer OfficerOf(Session s) => Store.Officers.First(o => o.OfficerId == s.OfficerId);
        Officer OfficerByEmail(string email) => Store.Officers.FirstOrDefault(o => Same(Store.PersonById(o.PersonId).EmailAddress, email));
        User UserByEmail(string email) => Store.Users.FirstOrDefault(u => Same(Store.PersonById(u.PersonId).EmailAddress, email));
        string ClientName(Guid clientId) => Store.Clients.FirstOrDefault(c => c.ClientId == clientId)?.Name;

        IResult OfficerLogin(LoginRequest r)
        {
            var officer = OfficerByEmail(r.UserName);
            if (officer == null || officer.Password != r.Password)
                return Fail("The e-mail address or password is incorrect.");
            var s = OpenSession(officer.OfficerId, null);
            return Ok(new
            {
                AccessToken = s.Token, TokenType = "Bearer", ExpiresIn = "28800",
                Officer = new
                {
                    officer.OfficerId, s.SessionId, officer.ClientId, PersonId = (Guid?)officer.PersonId, ClientName = ClientName(officer.ClientId),
                    officer.Mode, officer.ChangePassword, officer.OfficerImage
                }
            });
        }

        IResult EndSession(Session caller, SessionRequest r)
        {
            var s = Store.Sessions.FirstOrDefault(x => x.SessionId == r.SessionId && x.Open);
            if (s == null || s.OfficerId != caller.OfficerId || s.UserId != caller.UserId || (r.OfficerId ?? s.OfficerId) != s.OfficerId || (r.UserId ?? s.UserId) != s.UserId)
                return Fail("You have no open session with that id.");
            s.Open = false;
            return Ok(new { SessionUpdated = true });
        }

        IResult ChangePassword(Session caller, ChangePasswordRequest r)
        {
            var officer = Store.Officers.FirstOrDefault(o => o.OfficerId == (r.OfficerId ?? caller.OfficerId));
            if (officer == null || (officer.OfficerId != caller.OfficerId && OfficerOf(caller).Mode < 2))
                return Fail("You may only change your own password.");
            if (string.IsNullOrEmpty(r.Password) || r.Password == officer.Password)
                return Fail("Please choose a new password.");
            officer.Password = r.Password;
            officer.ChangePassword = false;
            return Ok(new { officer.OfficerId, PasswordChanged = true });
        }

        IResult CreateOfficer(Session caller, OfficerRequest r)
        {
            var admin = OfficerOf(caller);
            if (admin.Mode < 2)
                return Fail("Only an administrator may create officers.");
            if (string.IsNullOrWhiteSpace(r.EmailAddress) || string.IsNullOrWhiteSpace(r.FirstName) || string.IsNullOrWhiteSpace(r.LastName))
                return Fail("First name, last name and e-mail address are required.");
            if (r.Mode < 0 || r.Mode > admin.Mode)
                return Fail("An officer's mode may not be above your own.");
            if (OfficerByEmail(r.EmailAddress) != null)
                return Fail(r.EmailAddress + " is already an officer.");
            var clientId = r.ClientId ?? admin.ClientId;
            if (ClientName(clientId) == null)
                return Fail("Unknown client.");
            var person = Store.PersonById(r.PersonId);
            if (person == null)
                Store.Persons.Add(person = new Person { PersonId = Guid.NewGuid(), ClientId = clientId, DateCreated = DateTime.UtcNow, Active = true, StatusId = 1, StatusDescription = "Active" });
            SetDetails(person, r);
            var officer = new Officer
            {
                OfficerId = Guid.NewGuid(), PersonId = person.PersonId.Value, ClientId = clientId,
                Password = FirstPassword, Mode = r.Mode, ChangePassword = true
            };
            Store.Officers.Add(officer);
            return Ok(new { NewOfficerId = officer.OfficerId, OfficerCreated = true });
        }

        static void SetDetails(Person p, OfficerRequest r)
        {
            p.FirstName = r.FirstName ?? p.FirstName;
            p.LastName = r.LastName ?? p.LastName;
            p.IdentityNumber = r.IDNumber ?? p.IdentityNumber;
            p.MobileNumber = r.Mobile ?? p.MobileNumber;
            p.EmailAddress = string.IsNullOrWhiteSpace(r.EmailAddress) ? p.EmailAddress : r.EmailAddress.Trim();
        }

        IResult UpdateOfficer(Session caller, OfficerRequest r)
        {
            var officer = Store.Officers.FirstOrDefault(o => o.OfficerId == r.OfficerId);
            var isAdmin = OfficerOf(caller).Mode >= 2;
            if (officer == null || (officer.OfficerId != caller.OfficerId && !isAdmin))
                return Fail("You may only update your own details.");
            if (isAdmin && (r.Mode < 0 || r.Mode > OfficerOf(caller).Mode))
                return Fail("An officer's mode may not be above your own.");
            var other = OfficerByEmail(r.EmailAddress);
            if (other != null && other.PersonId != officer.PersonId)
                return Fail(r.EmailAddress + " is already an officer.");
            SetDetails(Store.PersonById(officer.PersonId), r);
            if (isAdmin)
                officer.Mode = r.Mode;
            return Ok(new { PersonId = (Guid?)officer.PersonId, OfficerUpdate = true });
        }

        IResult GetPerson(string personId)
        {
            var person = Guid.TryParse(personId, out var id) ? Store.PersonById(id) : null;
            return person == null ? Fail("Person not found.") : Ok(new { Person = person });
        }

        IResult GetPersons(string clientId, string searchOption, string value)
        {
            if (searchOption != "8")
                return Fail("Search option " + searchOption + " is not supported; 8 searches by e-mail address.");
            var client = Guid.TryParse(clientId, out var c) && c != Guid.Empty ? c : (Guid?)null;
            return Ok(new { Persons = Store.Persons.Where(p => Same(p.EmailAddress, value) && (client == null || p.ClientId == client)).ToList() });
        }

        IResult CreatePerson(Session caller, Person r)
        {
            var product = Store.Products.FirstOrDefault(p => p.ClientProductId == r.ClientProductId);
            var clientId = product?.ClientId ?? (caller.OfficerId != null ? OfficerOf(caller).ClientId : Store.Users.First(u => u.UserId == caller.UserId).ClientId);
            var error = CheckNew(clientId, r.FirstName, r.LastName, r.EmailAddress);
            if (error != null)
                return Fail(error);
            var person = AddPerson(clientId, r.ClientProductId, r.SessionId ?? caller.SessionId, r.FirstName, r.LastName, r.IdentityNumber, r.EmailAddress, r.MobileNumber, 1, "Active");
            return Ok(new { Message = person.PersonId.ToString() });
        }

        string CheckNew(Guid clientId, string firstName, string lastName, string email)
        {
            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName) || string.IsNullOrWhiteSpace(email))
                return "First name, last name and e-mail address are required.";
            return Store.Persons.Any(p => p.ClientId == clientId && Same(p.EmailAddress, email))
                ? email + " is already registered as a " + ClientName(clientId) + " client." : null;
        }

        Person AddPerson(Guid clientId, Guid? productId, Guid? sessionId, string first, string last, string idNumber, string email, string mobile, int status, string statusText)
        {
            var person = new Person
            {
                PersonId = Guid.NewGuid(), SessionId = sessionId, ClientProductId = productId, ClientId = clientId, DateCreated = DateTime.UtcNow,
                Active = true, StatusId = status, StatusDescription = statusText, IdentityNumber = idNumber, FirstName = first, LastName = last,
                EmailAddress = email.Trim(), MobileNumber = mobile, SealBroken = false
            };
            Store.Persons.Add(person);
            return person;
        }

        Document AddDocument(byte type, byte[] data, Guid? personId, Guid? sessionId)
        {
            var doc = new Document { DocumentId = Guid.NewGuid(), DocumentType = type, ImageData = data, PersonId = personId, SessionId = sessionId };
            Store.Documents.Add(doc);
            return doc;
        }

        IResult CreateDocument(Session caller, DocumentRequest r)
        {
            if (r.ImageData == null || r.ImageData.Length == 0)
                return Fail("The document has no image data.");
            if (r.IsLogin && caller.OfficerId == null)
                return Fail("Only an officer's login sends a login image.");
            var officer = r.IsLogin ? OfficerOf(caller) : null;
            if (officer != null)
                officer.OfficerImage = r.ImageData; // returned as OfficerImage by the officer's later logins
            var doc = AddDocument((byte)r.DocumentType, r.ImageData, r.PersonId ?? officer?.PersonId, r.SessionId ?? caller.SessionId);
            return Ok(new { Documents = new[] { doc } });
        }

        IResult GetDocuments(string sessionId, string personId)
        {
            if (Guid.TryParse(personId, out var p))
                return Ok(new { Documents = Store.Documents.Where(d => d.PersonId == p).ToList() });
            if (Guid.TryParse(sessionId, out var s))
                return Ok(new { Documents = Store.Documents.Where(d => d.SessionId == s).ToList() });
            return Fail("A person id or session id is required.");
        }

        IResult GetProducts(string clientId)
        {
            var known = Guid.TryParse(clientId, out var id) && ClientName(id) != null;
            return known ? Ok(new { Products = Store.Products.Where(p => p.ClientId == id).ToList() }) : Fail("Unknown client.");
        }

        /// <summary>Checks the product and applicant, then adds the person and the documents sent with the request.</summary>
        Person Enrol(EnrolmentRequest r, IEnumerable<SecondaryDocuments> secondary, out string error)
        {
            var product = Store.Products.FirstOrDefault(p => p.ClientProductId == r.ClientProductId);
            error = product == null ? "Unknown product."
                : r.ClientId.HasValue && r.ClientId != Guid.Empty && r.ClientId != product.ClientId ? "The product is not one of the client's."
                : CheckNew(product.ClientId, r.FirstName, r.LastName, r.EmailAddress);
            if (error != null)
                return null;
            var person = AddPerson(product.ClientId, product.ClientProductId, r.SessionId, r.FirstName, r.LastName, r.IdentityNumber, r.EmailAddress, r.MobileNumber, 2, "Enrolled");
            var docs = new List<(byte, string)>();
            if (r.PrimaryDocuments != null)
                docs.AddRange(new[] { (r.PrimaryDocuments.DocumentType, r.PrimaryDocuments.IdentityDocument), ((byte)6, r.PrimaryDocuments.ApplicantProfile) });
            docs.AddRange((secondary ?? Enumerable.Empty<SecondaryDocuments>()).Where(d => d != null).Select(d => (d.DocumentType, d.DocumentData)));
            foreach (var (type, data) in docs)
                if (Bytes(data) is byte[] bytes)
                    AddDocument(type, bytes, person.PersonId, r.SessionId);
            return person;
        }

        static byte[] Bytes(string base64)
        {
            try { return string.IsNullOrEmpty(base64) ? null : Convert.FromBase64String(base64); }
            catch (FormatException) { return null; }
        }

        IResult AgentEnrol(Session caller, AgentEnrolmentRequest r)
        {
            var officer = OfficerOf(caller);
            if (officer.Mode == 0)
                return Fail("Your user is blocked. Please contact your administrator.");
            var person = Enrol(r, r.SecondaryDocuments, out var error);
            if (person == null)
                return Fail(error);
            Store.Enrolments.Add(new Enrolment { PersonId = person.PersonId.Value, OfficerId = officer.OfficerId, Request = r });
            return Ok(new { Person = person });
        }

        IResult SendOtp(OtpRequest r)
        {
            if (string.IsNullOrWhiteSpace(r.Mobile) && string.IsNullOrWhiteSpace(r.Email))
                return Fail("A mobile number or e-mail address is required.");
            string Pin(string to) => string.IsNullOrWhiteSpace(to) ? null : RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            var otp = new Otp { OTPId = Guid.NewGuid(), Mobile = r.Mobile, Email = r.Email, MobilePin = Pin(r.Mobile), EmailPin = Pin(r.Email) };
            Store.Otps.Add(otp);
            if (otp.MobilePin != null)
                Console.WriteLine($"SMS to {otp.Mobile}: your one-time PIN is {otp.MobilePin}");
            if (otp.EmailPin != null)
                Console.WriteLine($"E-mail to {otp.Email}: your one-time PIN is {otp.EmailPin}");
            return Ok(new { otp.OTPId, Message = "A one-time PIN was sent to " + string.Join(" and ", new[] { otp.Mobile, otp.Email }.Where(x => !string.IsNullOrWhiteSpace(x))) + "." });
        }

        IResult SelfEnrol(SelfEnrolmentRequest r)
        {
            var otp = Store.Otps.FirstOrDefault(o => o.OTPId == r.OTPId && !o.Used);
            if (otp == null)
                return Fail("The one-time PIN is unknown or already used.");
            if (otp.Email != null && !Same(otp.Email, r.EmailAddress))
                return Fail("The e-mail address is not the one the PIN was sent to.");
            if (string.IsNullOrEmpty(r.Password))
                return Fail("A password is required.");
            if (UserByEmail(r.EmailAddress) != null)
                return Fail(r.EmailAddress + " already has a user.");
            var person = Enrol(r, new[] { r.SecondaryDocuments }, out var error);
            if (person == null)
                return Fail(error);
            otp.Used = true;
            Store.Users.Add(new User
            {
                UserId = Guid.NewGuid(), PersonId = person.PersonId.Value, ClientId = person.ClientId.Value,
                ClientProductId = person.ClientProductId, Password = r.Password, Face = r.PrimaryDocuments?.ApplicantProfile
            });
            Store.Enrolments.Add(new Enrolment { PersonId = person.PersonId.Value, Request = r });
            return Ok(new { Person = person });
        }

        IResult UserLogin(LoginRequest r)
        {
            var user = UserByEmail(r.UserName);
            if (user == null || user.Password != r.Password)
                return Fail("The e-mail address or password is incorrect.");
            var s = OpenSession(null, user.UserId);
            return Ok(new
            {
                AccessToken = s.Token, TokenType = "Bearer", ExpiresIn = "28800",
                User = new { user.UserId, PersonId = user.PersonId.ToString(), s.SessionId, user.ClientId, ClientName = ClientName(user.ClientId), Mode = 1, user.Face },
                Store.Products.FirstOrDefault(p => p.ClientProductId == user.ClientProductId)?.Agreement
            });
        }
    }
}
