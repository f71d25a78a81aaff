/*
 * Holds process-wide static state shared across the business-logic classes. This covers the
 * logged-in user's responses, pending enrolment and OTP requests, scanned ID details, consent
 * flags, device and location data, and the selected ID document type. Nothing initialises these,
 * so references start null, flags false and coordinates 0 until callers set them. The enrolment
 * controllers read their requests from here, ProcessIDCard writes IDCardDetails, and
 * ValidatePassword reads CurrentUser.
 */
using FennoMex.ServiceModel.Model;

namespace FennoMex.BusinessLogic
{
    public static class Shared
    {
       
        public static PersonResponseModel PersonModel { get; set; }
        public static PersonResponse PersonResponse { get; set; }
        /// <summary>
        /// Read by ValidatePassword; while this is null, its application-name check is skipped.
        /// </summary>
        public static LoginResponse CurrentUser { get; set; }
        public static UserResponse PresentUser { get; set; }
        public static PersonRequest AddedUser { get; set; }
        public static UserEnrolmentRequest UserEnrolRequest { get; set; }
        public static SelfEnrolmentRequest SelfEnrolmentRequest { get; set; }
        public static OTPRequest OTPRequest { get; set; }
        public static OTPResponse OTPResponse { get; set; }
        /// <summary>
        /// Must be assigned an instance before UserEnrolmentController.ProcessIDCard runs, because
        /// that method writes fields into it rather than creating it.
        /// </summary>
        public static IDCardDetailsModel IDCardDetails { get; set; }
        public static OCRResponseModel OCRResponse { get; set; }
        public static ProductResponse ProductResponse { get; set; }

        //Terms & conditions
        public static bool TCAATL { get; set; }
        public static bool TCAeSign { get; set; }
        public static bool UpdatedAgreement { get; set; }
        public static bool HasViewedTC { get; set; }
        public static bool IsApplicantSignature { get; set; }
        public static bool IsOfficerSignature { get; set; }

        //User Id
        public static string DeviceId { get; set; }
        public static string OTPMobile { get; set; }
        public static string OTPEmail { get; set; }
        public static string EOEmail { get; set; }
        public static string CroppedFace { get; set; }

        public static double Latitude { get; set; }
        public static double Longitude { get; set; }

        public static bool IsPending { get; set; }

        public static string Country { get; set; }
        public static string CountryCode { get; set; }

        public static bool RsaIdCard { get; set; }
        public static bool IdBook { get; set; }
        public static bool Passport { get; set; }
        public static bool Other { get; set; }
        public static string MasterClient { get; set; }
    }
}
