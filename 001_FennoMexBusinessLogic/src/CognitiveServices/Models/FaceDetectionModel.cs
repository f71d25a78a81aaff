/*
 * Carries the result of a single-face detection: the face id, a face count, and the face's smile,
 * gender, glasses, age and accessories, all as strings.
 */
using System;
using System.Collections.Generic;

namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public class FaceDetectionModel
    {
        public Guid FaceId { get; set; }
        public bool FacesDetected { get; set; }
        public int NumberOfFacesDetected { get; set; }
        public String Smile { get; set; }
        public String Gender { get; set; }
        public String Glasses { get; set; }
        public String Age { get; set; }
        public List<FaceDetectionAccessory> Accessories { get; set; }

    }
}
