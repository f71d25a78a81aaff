// Stand-in for the OCR contract types and ClientException of Microsoft.ProjectOxford.Vision (the Azure Computer
// Vision client library): only the types and members that FennoMex calls. Bounding boxes are "left,top,width,height".
using System;

namespace Microsoft.ProjectOxford.Vision
{
    /// <summary>The error the service reported.</summary>
    public class ClientError
    {
        public string Message { get; set; }
    }

    /// <summary>Raised when the service cannot handle a request; Error says why.</summary>
    public class ClientException : Exception
    {
        public ClientError Error { get; }

        public ClientException(string message) : base(message)
        {
            Error = new ClientError { Message = message };
        }
    }
}

namespace Microsoft.ProjectOxford.Vision.Contract
{
    public class OcrResults
    {
        public string Language { get; set; }
        /// <summary>Up, Down, Left or Right: where the top of the text points; NotDetected when unknown.</summary>
        public string Orientation { get; set; }
        public Region[] Regions { get; set; }
    }

    public class Region
    {
        public string BoundingBox { get; set; }
        public Line[] Lines { get; set; }
    }

    public class Line
    {
        public string BoundingBox { get; set; }
        public Word[] Words { get; set; }
    }

    public class Word
    {
        public string BoundingBox { get; set; }
        public string Text { get; set; }
    }
}
