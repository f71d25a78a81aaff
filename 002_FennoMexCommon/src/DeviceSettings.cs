/*
 * Holds one lazily created settings object, with constant key names for use with its string
 * indexer; the indexer keeps no values.
 */
namespace FennoMex.Common
{
    public sealed class DeviceSettings
    {
        private static DeviceSettings _instance;

        #region Constants

        public const string MobileNumber = "MobileNumber";
        public const string PushToken = "PushToken";
        public const string SavedClaim = "SavedClaim";
        public const string RememberMe = "RememberMe";
        public const string Password = "Password";

        #endregion

        #region Constructors

        private DeviceSettings()
        {
        }

        public static DeviceSettings Instance
        {
            get
            {
                // Creates the instance on first read and returns that same object afterward.
                return _instance ?? (_instance = new DeviceSettings());
            }
        }

        #endregion

        #region Properties

        public string this[string key]
        {
            // Any key, including the constants above, reads as an empty string, and the setter
            // discards what is assigned.
            get { return string.Empty; }
            set { }
        }

        #endregion
    }
}
