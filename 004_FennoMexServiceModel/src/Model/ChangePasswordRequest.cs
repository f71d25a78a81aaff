/*
 * Request and reply for changing an officer's password; OfficerId is nullable in both, so it may
 * be absent.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class ChangePasswordRequest
    {
        public Guid? OfficerId { get; set; }

        public string Password { get; set; }
    }

    public class ChangePasswordResponse
    {
        public Guid? OfficerId { get; set; }

        public bool PasswordChanged { get; set; }
    }
}
