/*
 * Carries whether two faces, or a face and the expected identity, matched.
 */
namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public class FaceMatchModel
    {
        public bool FaceIdenticalMatch { get; set; }
    }
}
