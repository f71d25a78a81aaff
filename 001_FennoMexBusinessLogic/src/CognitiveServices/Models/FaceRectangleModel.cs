/*
 * Stores one rectangle's X, Y, Width and Height as static integers shared across the whole
 * process.
 */
namespace FennoMex.BusinessLogic.CognitiveServices.Models
{
    public static class FaceRectangleModel
    { 
        public static int Y { get; set; }

        public static int X { get; set; }

        public static int Width { get; set; }

        public static int Height { get; set; }
}
}
