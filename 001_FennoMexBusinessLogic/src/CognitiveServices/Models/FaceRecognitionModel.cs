/*
 * Process-wide static results of FaceController's recognition and live detection runs. Each run
 * resets and fills them, and callers read them afterwards; every controller instance shares this
 * one set of values.
 */
using System;

namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public static class FaceRecognitionModel
    {
        public static bool FaceDetected { get; set; }
        public static bool SeveralFacesDetected { get; set; }
        public static bool FaceIdentified { get; set; }
        public static bool FaceRetrieved { get; set; }

        public static Guid PersonId { get; set; }
        public static String FirstName { get; set; }
        public static String LastName { get; set; }

        public static bool LiveDetectionSuccess { get; set; }
        public static String LiveDetectionNames { get; set; }
    }
}
