/*
 * Mutable holder for the defaults that AppConstants.ApplicationSettings creates on first read.
 */
namespace FennoMex.Common
{
    public class AppSettings
    {
        public string GoogleApiKey { get; set; }
        public int ImageScale { get; set; }
        public float ImageCompression { get; set; }
    }
}
