using System;

namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    /// <summary>
    /// The id a face keeps once it is stored in a person, unlike a detection faceId.
    /// </summary>
    public class AddPersistedFaceResult
    {
        // Persisted Face Id of the added face, which is persisted and will not expire. Different from faceId which is created by "Face - Detect"
        //     and will expire in 24 hours after the detection call.
        public Guid PersistedFaceId { get; set; }
    }
}
