/*
 * Holds an applicant's agreement answers, location and both signatures as strings; it travels
 * inside the self and user enrolment requests.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class Agreement
    {
        public String CertificateType { get; set; }

        public String Answer1 { get; set; }

        public String Answer2 { get; set; }

        public String Location { get; set; }

        public String ApplicantSignature { get; set; }

        public String OfficerSignature { get; set; }

    }

}
