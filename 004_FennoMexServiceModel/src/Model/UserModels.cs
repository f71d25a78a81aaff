/*
 * Login reply for a user that mirrors LoginResponse, with a User in place of an Officer. Unlike
 * Officer, User holds PersonId as a string and carries a Face string instead of image bytes.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class UserResponse
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public string ExpiresIn { get; set; }
        public User User { get; set; }
        public string Agreement { get; set; }
    }
    public class User
    {
        public System.Guid UserId { get; set; }
        public string PersonId { get; set; }

        public System.Guid SessionId { get; set; }

        public System.Guid ClientId { get; set; }

        public string ClientName { get; set; }

        public int Mode { get; set; }
        public string Face { get; set; }
    }
}
