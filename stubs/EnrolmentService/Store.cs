// Stand-in for the EnrolmentAppService's database: its records and the JSON shapes of its requests,
// held in memory and seeded from seed.json.
using System.Text.Json;

namespace EnrolmentAppService
{
    public class Client { public Guid ClientId { get; set; } public string Name { get; set; } }

    public class Product
    {
        public Guid ClientProductId { get; set; }
        public Guid ClientId { get; set; }
        public string DisplayText { get; set; }
        public string Agreement { get; set; }
    }

    public class Country { public string CountryName { get; set; } public string CountryCode { get; set; } }

    /// <summary>A person as the app's Person model reads it, plus the client the person belongs to.</summary>
    public class Person
    {
        public Guid? PersonId { get; set; }
        public Guid? SessionId { get; set; }
        public Guid? ClientProductId { get; set; }
        public Guid? ClientId { get; set; }
        public DateTime? DateCreated { get; set; }
        public bool? Active { get; set; }
        public int? StatusId { get; set; }
        public string StatusDescription { get; set; }
        public string IdentityNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public bool? SealBroken { get; set; }
    }

    /// <summary>An enrolment officer; the e-mail address used to log in is that of the officer's person.</summary>
    public class Officer
    {
        public Guid OfficerId { get; set; }
        public Guid PersonId { get; set; }
        public Guid ClientId { get; set; }
        public string Password { get; set; }
        public int Mode { get; set; }
        public bool ChangePassword { get; set; }
        public byte[] OfficerImage { get; set; }
    }

    /// <summary>A self-enrolled user; logs in with the person's e-mail address.</summary>
    public class User
    {
        public Guid UserId { get; set; }
        public Guid PersonId { get; set; }
        public Guid ClientId { get; set; }
        public Guid? ClientProductId { get; set; }
        public string Password { get; set; }
        public string Face { get; set; }
    }

    public class Session
    {
        public Guid SessionId { get; set; }
        public string Token { get; set; }
        public Guid? OfficerId { get; set; }
        public Guid? UserId { get; set; }
        public DateTime Expires { get; set; }
        public bool Open { get; set; }
    }

    public class Document
    {
        public Guid DocumentId { get; set; }
        public byte DocumentType { get; set; }
        public byte[] ImageData { get; set; }
        public Guid? PersonId { get; set; }
        public Guid? SessionId { get; set; }
    }

    public class Otp
    {
        public Guid OTPId { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string MobilePin { get; set; }
        public string EmailPin { get; set; }
        public bool Used { get; set; }
    }

    /// <summary>A stored enrolment: the request as received, the person it made and the officer who sent it (none for self-enrolment).</summary>
    public class Enrolment
    {
        public Guid PersonId { get; set; }
        public Guid? OfficerId { get; set; }
        public EnrolmentRequest Request { get; set; }
    }

    public class Store
    {
        public List<Client> Clients { get; set; } = new();
        public List<Product> Products { get; set; } = new();
        public List<Country> Countries { get; set; } = new();
        public List<Person> Persons { get; set; } = new();
        public List<Officer> Officers { get; set; } = new();
        public List<User> Users { get; set; } = new();
        public List<Session> Sessions { get; set; } = new();
        public List<Document> Documents { get; set; } = new();
        public List<Otp> Otps { get; set; } = new();
        public List<Enrolment> Enrolments { get; set; } = new();

        public static Store Load(string path) => JsonSerializer.Deserialize<Store>(File.ReadAllText(path));

        public Person PersonById(Guid? id) => Persons.FirstOrDefault(p => p.PersonId == id);
    }

    // Request bodies as the app's models serialise them, with the fields the service reads.
    public class LoginRequest { public string UserName { get; set; } public string Password { get; set; } }
    public class SessionRequest { public Guid SessionId { get; set; } public Guid? OfficerId { get; set; } public Guid? UserId { get; set; } }
    public class ChangePasswordRequest { public Guid? OfficerId { get; set; } public string Password { get; set; } }

    public class OfficerRequest
    {
        public Guid? OfficerId { get; set; }
        public Guid? PersonId { get; set; }
        public Guid? ClientId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string IDNumber { get; set; }
        public string Mobile { get; set; }
        public string EmailAddress { get; set; }
        public int Mode { get; set; }
    }

    public class DocumentRequest
    {
        public Guid? SessionId { get; set; }
        public byte DocumentType { get; set; }
        public byte[] ImageData { get; set; }
        public Guid? PersonId { get; set; }
        public bool IsLogin { get; set; }
    }

    public class OtpRequest { public string Mobile { get; set; } public string Email { get; set; } }

    public class PrimaryDocuments { public byte DocumentType { get; set; } public string IdentityDocument { get; set; } public string ApplicantProfile { get; set; } }
    public class SecondaryDocuments { public byte DocumentType { get; set; } public string DocumentData { get; set; } public string DocumentCaption { get; set; } }

    public class Agreement { public string Location { get; set; } public string ApplicantSignature { get; set; } public string OfficerSignature { get; set; } }

    public class EnrolmentRequest
    {
        public Guid? SessionId { get; set; }
        public Guid? ClientId { get; set; }
        public Guid? ClientProductId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string IdentityNumber { get; set; }
        public string EmailAddress { get; set; }
        public string MobileNumber { get; set; }
        public PrimaryDocuments PrimaryDocuments { get; set; }
        public Agreement Agreement { get; set; }
    }

    public class AgentEnrolmentRequest : EnrolmentRequest
    {
        public List<SecondaryDocuments> SecondaryDocuments { get; set; }
        public bool FaceVerified { get; set; }
    }

    public class SelfEnrolmentRequest : EnrolmentRequest
    {
        public Guid OTPId { get; set; }
        public string Password { get; set; }
        public SecondaryDocuments SecondaryDocuments { get; set; }
    }
}
