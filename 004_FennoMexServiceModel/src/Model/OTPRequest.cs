/*
 * Shapes for a pin check and for enrolment document payloads. OTPRequest carries a session with
 * mobile and email contacts and their pins. OTPResponse returns an OTPId and a message.
 * PrimaryDocuments and SecondaryDocuments hold a document kind with its data as strings, not byte
 * arrays.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class OTPRequest
    {
        public Guid SessionId { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string MobilePin { get; set; }
        public string EmailPin { get; set; }
    }

    public class OTPResponse
    {
        public Guid OTPId { get; set; }
        public string Message { get; set; }
	}

	public class PrimaryDocuments
	{
		 public DocumentTypes DocumentType { get; set; }
		 public string IdentityDocument { get; set; }
		 public string ApplicantProfile { get; set; }
	}

	public class SecondaryDocuments
	{
		public DocumentTypes DocumentType { get; set; }
		public string  DocumentData { get; set; }

		public string DocumentCaption { get; set; }
	}

}
