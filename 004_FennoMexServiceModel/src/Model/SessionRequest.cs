/*
 * Names a session, with an optional officer id or user id.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class SessionRequest
    {
        public System.Guid SessionId { get; set; }
        public Guid? OfficerId { get; set; }
        public Guid? UserId { get; set; }

    }
}
