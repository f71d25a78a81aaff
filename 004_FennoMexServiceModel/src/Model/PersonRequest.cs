namespace FennoMex.ServiceModel.Model
{
    /// <summary>
    /// The person record as sent to Person/Create and returned by enrolment.
    /// </summary>
    public class PersonRequest : Person
    {
    }
}
