/*
 * Holds process-wide configuration as statics that every caller shares. The face and vision
 * service endpoints and keys are compile-time constants. Environment, BaseURL, ServiceURL,
 * AuthType and AuthToken read as null until code assigns them, and any later assignment is seen by
 * every reader. ApplicationSettings builds an AppSettings with default values on its first read
 * and returns that same object until something replaces it. AppConstantsSelfEnrol keeps a
 * separate, mostly fixed set of values for self-enrolment.
 */
using System.IO;
using System;

namespace FennoMex.Common
{
    public static class AppConstants
    {
        public const string FaceAPIEndpoint = "https://northeurope.api.cognitive.microsoft.com/face/v1.0";
        public const string FaceAPIKey = "<face-api-key>";
        public const string VisionAPIEndpoint = "https://northeurope.api.cognitive.microsoft.com/vision/v1.0";
        public const string VisionAPIKey = "<vision-api-key>";

        private static AppSettings _appSettings;

        public static string TermsConditionUrl { get { return "https://www.northgate-cert.example/pages/terms-and-conditions"; } }

        public static string Environment { get; set; }
        public static string BaseURL { get; set; }
        public static string ServiceURL { get; set; }
        public static string AuthType { get; set; }

        public static string AuthToken { get; set; }


        /// <summary>
        /// On a read while the field is null, the getter builds an AppSettings with the three
        /// values below. Assigning null through the setter makes the next read rebuild those
        /// defaults.
        /// </summary>
        public static AppSettings ApplicationSettings { get
            {
                if(_appSettings == null)
                {
                    _appSettings = new AppSettings();
                    _appSettings.GoogleApiKey = "<google-api-key>";
                    _appSettings.ImageCompression = 0.6f;
                    _appSettings.ImageScale = 25;

                }

                return _appSettings;
            }

            set
            {
                _appSettings = value;
            }
        }

        /// <summary>
        /// Computed once, when the class is first used. The field stays writable, so code can point
        /// it at another path.
        /// </summary>
        public static string fileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Environment.txt");

        public static string savedEnvironments = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Environments.txt");


        public static string AssemblyName = "EnrolmentSTC";

        public static string AssemblyVersion = "2.0.4.2";

        /// <summary>
        /// Officer modes the home screen checks: EnrolmentOfficerMode Block and Normal.
        /// </summary>
        public const int OFFICERMODE_BLOCKED = 0;
        public const int OFFICERMODE_ENROLMENT = 1;

     
    }

    /// <summary>
    /// Fixed values with getters only, except ServiceURL: it starts as BaseURL plus "api/" and can
    /// be set to point the self-enrolment calls at another service; setting it leaves BaseURL as is.
    /// </summary>
    public static class AppConstantsSelfEnrol
    {
      
        public static string Environment { get { return "PROD"; } }

        public static string BaseURL { get { return "https://services.northgate-cert.example/EnrolmentAppService/"; } }

        public static string ServiceURL { get; set; } = "https://services.northgate-cert.example/EnrolmentAppService/api/";

        public static string AssemblyName = "za.co.garvevio.selfenrolment";

        public static string AssemblyVersion = "1.0.0.4";

        public static string AppName = "GarvevioSelfEnrol";
    }
}
