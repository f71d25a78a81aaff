/*
 * Everything one self-enrolment submits: the OTPId, the session, client and product ids, a
 * password, personal and contact details, one primary and one secondary document, and the signed
 * Agreement. SelfEnrolmentServiceClient posts it as JSON and reads Person from the reply.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class SelfEnrolmentRequest
    {
        public Guid OTPId { get; set; }

        public Guid SessionId { get; set; }

        public Guid? ClientId { get; set; }

        public Guid ClientProductId { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string IdentityNumber { get; set; }

        public string EmailAddress { get; set; }

        public string MobileNumber { get; set; }

        public PrimaryDocuments PrimaryDocuments { get; set; }

        public SecondaryDocuments SecondaryDocuments { get; set; }

        public Agreement Agreement { get; set; }
    }


    public class SelfEnrolmentResponse
    {
        public PersonRequest Person { get; set; }
    }
}
