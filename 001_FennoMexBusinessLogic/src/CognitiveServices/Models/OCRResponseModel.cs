/*
 * Result of an OCR call: a success flag, the detected language and orientation, and the produced
 * text or JSON content.
 */
using System;

namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public class OCRResponseModel
    {
        public bool Success { get; set; }
        public String Language { get; set; }
        public String Orientation { get; set; }
        public String JsonContent { get; set; }

    }
}
