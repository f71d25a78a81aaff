/*
 * Reports whether a session update took effect.
 */
namespace FennoMex.ServiceModel.Model
{
    public class SessionResponse
    {
        public bool SessionUpdated { get; set; }
    }
}
