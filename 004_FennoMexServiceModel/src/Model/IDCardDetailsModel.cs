/*
 * Only holds values: every field, dates and gender included, is a string kept in the form it was
 * read, and nothing here parses or checks it.
 */
namespace FennoMex.ServiceModel.Model
{
    /// <summary>
    /// Fields of a scanned identity card, filled by UserEnrolmentController.ProcessIDCard.
    /// </summary>
    public class IDCardDetailsModel
    {
        public string Surname { get; set; }
        public string FirstNames { get; set; }
        public string Gender { get; set; }
        public string Nationality { get; set; }
        public string IDNumber { get; set; }
        public string DateOfBirth { get; set; }
        public string CountryOfBirth { get; set; }
        public string Status { get; set; }
        public string DateOfIssue { get; set; }
    }
}
