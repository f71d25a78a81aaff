/*
 * Shapes for creating and updating enrolment officers. The request names the officer, person,
 * session and client by optional ids and adds personal details and a numeric mode. The create
 * reply returns the new officer id with a flag; the update reply returns a person id with a flag.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    /// <summary>
    /// Block is 0, so a request whose int Mode is left unset matches Block.
    /// </summary>
    public enum EnrolmentOfficerMode
    {
        Block = 0,
        Normal = 1,
        Admin = 2,
        Super = 3
    }

    public class OfficerCreateRequest
    {
        public Guid? OfficerId { get; set; }

        public Guid? PersonId { get; set; }

        public Guid? SessionId { get; set; }

        public Guid? ClientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string IDNumber { get; set; }

        public string Mobile { get; set; }

        public string EmailAddress { get; set; }

        public int Mode { get; set; }
    }

    public class OfficerCreateResponse
    {
        public Guid? NewOfficerId { get; set; }

        public bool OfficerCreated { get; set; }
    }

    public class OfficerUpdateResponse
    {
        public Guid? PersonId { get; set; }

        public bool OfficerUpdate { get; set; }
    }
}
