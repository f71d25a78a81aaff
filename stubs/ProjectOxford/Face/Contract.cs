// Stand-in for the contract types of Microsoft.ProjectOxford.Face (the Azure Face API client library):
// only the types and members that FennoMex calls.
using System;

namespace Microsoft.ProjectOxford.Face
{
    /// <summary>Face attributes a detect call can ask for.</summary>
    public enum FaceAttributeType { Age, Gender, Smile, Glasses, Accessories }
}

namespace Microsoft.ProjectOxford.Face.Contract
{
    /// <summary>One detected face; FaceId refers to the face for later verify/identify calls.</summary>
    public class Face
    {
        public Guid FaceId { get; set; }
        public FaceRectangle FaceRectangle { get; set; }
        /// <summary>Null: the stand-in locates no landmarks.</summary>
        public FaceLandmarks FaceLandmarks { get; set; }
        /// <summary>Null unless attributes were asked for.</summary>
        public FaceAttributes FaceAttributes { get; set; }
    }

    public class FaceRectangle
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>Eye, nose and mouth points; the stand-in never locates any.</summary>
    public class FaceLandmarks
    {
    }

    /// <summary>Attributes of a face: the stand-in sees no glasses and no accessories and leaves the rest unset.</summary>
    public class FaceAttributes
    {
        public double Age { get; set; }
        public string Gender { get; set; }
        public double Smile { get; set; }
        public Glasses Glasses { get; set; }
        public Accessory[] Accessories { get; set; }
    }

    public enum Glasses { NoGlasses, Sunglasses, ReadingGlasses, SwimmingGoggles }

    public enum AccessoryType { Headwear, Glasses, Mask }

    public class Accessory
    {
        public AccessoryType Type { get; set; }
        public double Confidence { get; set; }
    }

    public class CreatePersonResult
    {
        public Guid PersonId { get; set; }
    }

    public class Person
    {
        public Guid PersonId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The candidates of one face, best first.</summary>
    public class IdentifyResult
    {
        public Candidate[] Candidates { get; set; }
    }

    public class Candidate
    {
        public Guid PersonId { get; set; }
    }

    public class VerifyResult
    {
        public bool IsIdentical { get; set; }
    }
}
