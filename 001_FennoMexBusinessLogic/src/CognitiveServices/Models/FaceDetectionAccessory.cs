/*
 * Holds one detected accessory's type and confidence, both as text.
 */
using System;

namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public class FaceDetectionAccessory
    {
        public String Type { get; set; }
        public String Confidence { get; set; }
    }
}
