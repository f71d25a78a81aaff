/*
 * Reply to a login: token fields as strings, including ExpiresIn, plus the logged-in Officer and
 * agreement text. Officer ties the officer to a session and a client, with an optional person, a
 * numeric mode, a password-change flag and image bytes.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class LoginResponse
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public string ExpiresIn { get; set; }
        public Officer Officer { get; set; }
        public string Agreement { get; set; }
    }

    public class Officer
    {
        public System.Guid OfficerId { get; set; }

        public System.Guid SessionId { get; set; }

        public System.Guid ClientId { get; set; }

        public Guid? PersonId { get; set; }

        public string ClientName { get; set; }

        public int Mode { get; set; }

        public bool ChangePassword { get; set; }

        public byte[] OfficerImage { get; set; }

    }
}
