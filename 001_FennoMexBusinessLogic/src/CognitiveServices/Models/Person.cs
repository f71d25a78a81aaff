/*
 * Plain data holder for a person's id, name, identity number, contact details and an image stream.
 */
using System;
using System.IO;

namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public class Person
    {
        public Guid PersonId { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String IDNumber { get; set; }
        public String EmailAddress { get; set; }
        public String MobileNumber { get; set; }
        public Stream PersonImage { get; set; }
        
    }

}
