/*
 * A person record in which every field is nullable or a reference, so any of them may be absent in
 * a payload. It carries ids, the creation date, active and status values, contact details and seal
 * state.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class Person
    {
        public Guid? PersonId { get; set; }
        public Guid? SessionId { get; set; }
        public Guid? ClientProductId { get; set; }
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
}
