// Stand-in for Android's Android.Media (ExifInterface, Image): reads the EXIF tags of a JPEG (APP1 "Exif"
// segment) or TIFF file from its IFD0 directory.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Media
{
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        static readonly Dictionary<string, ushort> TagIds = new Dictionary<string, ushort> { [TagOrientation] = 0x0112 };

        readonly Dictionary<ushort, string> values = new Dictionary<ushort, string>();

        public ExifInterface(string filename) : this(System.IO.File.ReadAllBytes(filename)) { }

        /// <summary>Reads the stream to its end, as Android's ExifInterface does.</summary>
        public ExifInterface(Stream inputStream) : this(ReadAll(inputStream)) { }

        ExifInterface(byte[] data)
        {
            int tiff = FindTiff(data);
            if (tiff < 0) return;
            try
            {
                bool little = data[tiff] == 'I';
                int U16(int at) => little ? data[tiff + at] | data[tiff + at + 1] << 8 : data[tiff + at] << 8 | data[tiff + at + 1];
                long U32(int at) => little ? (uint)(U16(at) | U16(at + 2) << 16) : (uint)(U16(at) << 16 | U16(at + 2));
                int ifd = (int)U32(4), count = U16(ifd);
                for (int i = 0; i < count; i++)
                {
                    int entry = ifd + 2 + 12 * i;
                    int type = U16(entry + 2);
                    // Only single SHORT (3) and LONG (4) values are kept: the tags asked for here are of those kinds.
                    if (U32(entry + 4) == 1 && (type == 3 || type == 4))
                        values[(ushort)U16(entry)] = (type == 3 ? U16(entry + 8) : U32(entry + 8)).ToString();
                }
            }
            catch (IndexOutOfRangeException)
            {
                // A truncated directory: the entries read so far stand.
            }
        }

        /// <summary>The tag's value as text, or null when the image does not carry it.</summary>
        public string GetAttribute(string tag) =>
            tag != null && TagIds.TryGetValue(tag, out var id) && values.TryGetValue(id, out var value) ? value : null;

        static byte[] ReadAll(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }

        /// <summary>Offset of the TIFF header: 0 for a TIFF file, inside the APP1 Exif segment for a JPEG, else -1.</summary>
        static int FindTiff(byte[] d)
        {
            if (d.Length >= 8 && (d[0] == 'I' && d[1] == 'I' && d[2] == 42 && d[3] == 0 || d[0] == 'M' && d[1] == 'M' && d[2] == 0 && d[3] == 42))
                return 0;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return -1;
            int p = 2;
            while (p + 4 <= d.Length && d[p] == 0xFF)
            {
                byte marker = d[p + 1];
                if (marker == 0xFF) { p++; continue; }                                    // fill byte
                if (marker == 0x01 || marker >= 0xD0 && marker <= 0xD8) { p += 2; continue; } // markers without length
                if (marker == 0xDA || marker == 0xD9) break;                               // image data: no more metadata
                int length = d[p + 2] << 8 | d[p + 3];
                if (marker == 0xE1 && length >= 16 && p + 4 + length - 2 <= d.Length &&
                    d[p + 4] == 'E' && d[p + 5] == 'x' && d[p + 6] == 'i' && d[p + 7] == 'f' && d[p + 8] == 0 && d[p + 9] == 0)
                    return p + 10;
                p += 2 + length;
            }
            return -1;
        }
    }

    /// <summary>Named by the app only in a `using static` directive; nothing of it is called.</summary>
    public abstract class Image
    {
    }
}
