/*
 * Reply that wraps a sequence of Person records.
 */
using System.Collections.Generic;

namespace FennoMex.ServiceModel.Model
{
    public class PersonsResponse
    {
        public IEnumerable<Person> Persons { get; set; }
    }
}
