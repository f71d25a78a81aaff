/*
 * Reply that carries the enrolled person as a PersonRequest.
 */
namespace FennoMex.ServiceModel.Model
{
    public class UserEnrolmentResponse
    {
        public PersonRequest Person { get; set; }
    }
}
