/*
 * Enrolment submitted on a user's behalf: optional session, client and product ids, personal and
 * contact details, one primary document, a list of secondary documents, the Agreement and a
 * face-verified flag. Unlike SelfEnrolmentRequest, it has no password or OTPId.
 */
using System;
using System.Collections.Generic;

namespace FennoMex.ServiceModel.Model
{
    public class UserEnrolmentRequest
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

        public List<SecondaryDocuments> SecondaryDocuments { get; set; }

        public Agreement Agreement { get; set; }

        public bool FaceVerified { get; set; }

    }
}
