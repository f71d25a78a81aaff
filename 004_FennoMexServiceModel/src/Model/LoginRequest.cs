namespace FennoMex.ServiceModel.Model
{
    /// <summary>
    /// Officer login body sent to Officer/Login.
    /// </summary>
    public class LoginRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string AssemblyName { get; set; }
        public string AssemblyVersion { get; set; }
        public string DeviceId { get; set; }
    }
}
