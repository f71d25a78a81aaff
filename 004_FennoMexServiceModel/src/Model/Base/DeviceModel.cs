/*
 * Describes a registered device: its token, its platform and its last login time.
 */
using System;

namespace FennoMex.ServiceModel.Model.Base
{
    /// <summary>
    /// Each platform has an explicit number, so reordering the members keeps each value.
    /// </summary>
    public enum DeviceType
    {
        Android = 0,
        iOS = 1,
        WindowsPhone = 2
    }

    public class DeviceModel
    {
        public string DeviceToken { get; set; }

        public DeviceType TypeDevice { get; set; }

        public DateTime LastLoginDate { get; set; }
    }
}
