/*
 * Reply that wraps a single Person.
 */
namespace FennoMex.ServiceModel.Model
{
    public class PersonResponse
    {
        public Person Person { get; set; }
    }
}
