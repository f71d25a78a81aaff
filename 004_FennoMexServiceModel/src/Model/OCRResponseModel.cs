/*
 * Reports success, a language, an orientation and content held as a JSON string.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class OCRResponseModel {
        public Boolean Success { get; set; }
        public string Language { get; set; }
        public string Orientation { get; set; }
        public String JsonContent { get; set; }
    }
}
