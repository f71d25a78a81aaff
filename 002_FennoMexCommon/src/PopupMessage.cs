/*
 * Shared dialog titles, messages and prompts for logout, save, session expiry, face capture,
 * network failure, loading and ID checks. They are public static fields rather than constants, so
 * any code may reassign one and every later reader then sees the new wording.
 */
namespace FennoMex.Common
{
    public static class PopupMessage
    {
        public static string LogoutTitle = "Logout?";
        public static string LogoutMessage = "Are you sure you want to logout?";
        public static string SaveTitle = "Save & Logout?";
        public static string SaveMessage = "Are you sure you want to save and logout?";
        public static string SessionTitle = "Session Expired";
        public static string SessionMessage = "You have been logged out due to inactivity for more than five minutes";

        public static string UserFacialBiometrics = "Get ready to capture an image of the Applicant's face...";
        public static string EnrolmentOfficerBiometrics = "Get ready to capture an image of the Officer's face...";

        public static string GenericNetworkErrorMessage = "Unable to perform this task. Please try again later.";

        public static string TitleLoader = "Loading...";

        public static string InvalidIdNumberZA = "Invalid ID number provided";
    }
}
