/*
 * A reduced person view: first name, last name and ID number.
 */
namespace FennoMex.ServiceModel.Model
{
    public class PersonResponseModel
    {

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string IDNumber { get; set; }
    }
}
