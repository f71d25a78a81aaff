namespace FennoMex.ServiceModel.Model
{
    /// <summary>
    /// Self-service user login body sent to User/Login.
    /// </summary>
    public class UserLoginRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
