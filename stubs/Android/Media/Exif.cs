// Stand-in for Android's Android.Media (ExifInterface, Image): the EXIF orientation of an image, as SkiaSharp's
// codec reads it.
using System.IO;
using SkiaSharp;

namespace Android.Media
{
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        readonly string orientation;

        /// <summary>Reads the stream to its end, as Android's ExifInterface does. An image without the tag reads
        /// as 1 (upright); data that is no image has no tags.</summary>
        public ExifInterface(Stream inputStream)
        {
            var buffer = new MemoryStream();
            inputStream.CopyTo(buffer);
            using var data = SKData.CreateCopy(buffer.ToArray());
            using var codec = SKCodec.Create(data);
            if (codec != null) orientation = ((int)codec.EncodedOrigin).ToString();
        }

        /// <summary>The tag's value as text, or null when the image does not carry it.</summary>
        public string GetAttribute(string tag) => tag == TagOrientation ? orientation : null;
    }

    /// <summary>Named by the app only in a `using static` directive; nothing of it is called.</summary>
    public abstract class Image
    {
    }
}
