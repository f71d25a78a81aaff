// Stand-in for Android's Android.Graphics (Bitmap, BitmapFactory, Matrix, Color, Rect, ImageDecoder):
// decoding, sampling, rotating, cropping, scaling and JPEG/PNG encoding hand on to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>Pixels in memory. Dispose releases only this handle (others holding the pixels keep them);
    /// Recycle frees the pixels, after which the bitmap can no longer be drawn, copied or compressed.</summary>
    public sealed class Bitmap : IDisposable
    {
        SKBitmap bitmap;
        bool disposed;

        internal Bitmap(SKBitmap bitmap)
        {
            this.bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        public int Width { get; }
        public int Height { get; }

        public sealed class Config
        {
            public static readonly Config Rgb565 = new Config();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            internal SKEncodedImageFormat Format { get; }
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
        }

        /// <summary>Writes the bitmap to stream in the given format; quality (0-100) counts for JPEG only.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var pixels = Usable();
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (quality < 0 || quality > 100) throw new ArgumentException("quality must be 0..100");
            using (var image = SKImage.FromBitmap(pixels))
            using (var data = image.Encode(format.Format, quality))
            {
                if (data == null) return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) =>
            CreateBitmap(source, x, y, width, height, null, false);

        /// <summary>The (x, y, width, height) part of source, transformed by m. An untransformed whole source
        /// is returned as it is, as Android does for an immutable bitmap.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0) throw new ArgumentException("x must be >= 0");
            if (y < 0) throw new ArgumentException("y must be >= 0");
            if (width <= 0) throw new ArgumentException("width must be > 0");
            if (height <= 0) throw new ArgumentException("height must be > 0");
            if (x + width > source.Width) throw new ArgumentException("x + width must be <= bitmap.width()");
            if (y + height > source.Height) throw new ArgumentException("y + height must be <= bitmap.height()");
            return Transform(source, SKRectI.Create(x, y, width, height), m?.Value ?? SKMatrix.Identity, filter);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0) throw new ArgumentException("width and height must be > 0");
            var scale = SKMatrix.CreateScale(dstWidth / (float)src.Width, dstHeight / (float)src.Height);
            return Transform(src, SKRectI.Create(0, 0, src.Width, src.Height), scale, filter);
        }

        static Bitmap Transform(Bitmap source, SKRectI part, SKMatrix m, bool filter)
        {
            var pixels = source.Usable();
            if (m.IsIdentity && part.Left == 0 && part.Top == 0 && part.Width == source.Width && part.Height == source.Height)
                return source;
            var bounds = m.MapRect(SKRect.Create(part.Width, part.Height));
            int w = (int)Math.Floor(bounds.Width + 0.5f), h = (int)Math.Floor(bounds.Height + 0.5f);
            if (w <= 0 || h <= 0) throw new ArgumentException("width and height must be > 0");
            // Quarter turns, flips and scales keep the pixel format; any other turn leaves transparent corners.
            bool rectStaysRect = m.Persp0 == 0 && m.Persp1 == 0 &&
                ((m.SkewX == 0 && m.SkewY == 0) || (m.ScaleX == 0 && m.ScaleY == 0));
            var info = rectStaysRect ? new SKImageInfo(w, h, pixels.ColorType, pixels.AlphaType)
                                     : new SKImageInfo(w, h, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            var result = new SKBitmap(info);
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(pixels))
            using (var paint = new SKPaint { IsAntialias = filter && !rectStaysRect })
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : SKSamplingOptions.Default;
                canvas.DrawImage(image, SKRect.Create(part.Left, part.Top, part.Width, part.Height),
                                 SKRect.Create(part.Width, part.Height), sampling, paint);
            }
            return new Bitmap(result);
        }

        public void Recycle()
        {
            bitmap?.Dispose();
            bitmap = null;
        }

        public void Dispose() => disposed = true;

        SKBitmap Usable()
        {
            if (disposed) throw new ObjectDisposedException(nameof(Bitmap));
            return bitmap ?? throw new InvalidOperationException("Can't use a recycled bitmap");
        }
    }

    /// <summary>Decodes JPEG, PNG and the other formats SkiaSharp reads. Like Android it returns null when the
    /// data is not an image, and ignores the EXIF orientation (callers read it with ExifInterface).</summary>
    public class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            /// <summary>Values below 1 count as 1; others are rounded down to a power of two.</summary>
            public int InSampleSize { get; set; }
            /// <summary>Null: ARGB_8888.</summary>
            public Bitmap.Config InPreferredConfig { get; set; }
            public bool InDither { get; set; }
            public bool InPurgeable { get; set; }
            public bool InInputShareable { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            if (opts != null) opts.OutWidth = opts.OutHeight = -1;
            using (var skData = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)))
            using (var codec = SKCodec.Create(skData))
            {
                if (codec == null) return null;
                int sample = 1;
                while (sample * 2 <= (opts?.InSampleSize ?? 1)) sample *= 2;
                var size = codec.Info.Size;
                int w = Math.Max(1, size.Width / sample), h = Math.Max(1, size.Height / sample);
                if (opts != null) { opts.OutWidth = w; opts.OutHeight = h; }
                if (opts != null && opts.InJustDecodeBounds) return null;

                bool opaque = codec.Info.AlphaType == SKAlphaType.Opaque;
                // Like Android, RGB_565 is taken only for images without transparency.
                var colorType = opaque && opts?.InPreferredConfig == Bitmap.Config.Rgb565 ? SKColorType.Rgb565 : SKImageInfo.PlatformColorType;
                var alphaType = opaque ? SKAlphaType.Opaque : SKAlphaType.Premul;
                var full = SKBitmap.Decode(codec, new SKImageInfo(size.Width, size.Height, colorType, alphaType));
                if (full == null || sample == 1) return full == null ? null : new Bitmap(full);
                using (full)
                {
                    var scaled = full.Resize(new SKImageInfo(w, h, colorType, alphaType), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
                    return scaled == null ? null : new Bitmap(scaled);
                }
            }
        }

        /// <summary>Reads the stream from its position to its end. Images here have no nine-patch padding.</summary>
        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            if (@is == null) return null;
            var buffer = new MemoryStream();
            @is.CopyTo(buffer);
            return DecodeByteArray(buffer.GetBuffer(), 0, (int)buffer.Length, opts);
        }
    }

    /// <summary>A 3x3 transform, applied to points as Android's Matrix is.</summary>
    public class Matrix : IDisposable
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        /// <summary>Turns by degrees (clockwise on screen) about the origin, before the current transform.</summary>
        public bool PreRotate(float degrees)
        {
            double radians = degrees * Math.PI / 180;
            float sin = Snap(Math.Sin(radians)), cos = Snap(Math.Cos(radians));
            Value = SKMatrix.Concat(Value, new SKMatrix(cos, -sin, 0, sin, cos, 0, 0, 0, 1));
            return true;
        }

        static float Snap(double v) => Math.Abs(v) < 1e-6 ? 0f : (float)v;

        public void Dispose() { }
    }

    /// <summary>A colour as Android packs it: alpha, red, green, blue in one int.</summary>
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        /// <summary>"#RRGGBB" or "#AARRGGBB".</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString?.Length is 7 or 9 && colorString[0] == '#' && SKColor.TryParse(colorString, out var color))
                return new Color(unchecked((int)(uint)color));
            throw new ArgumentException("Unknown color");
        }

        public static implicit operator int(Color color) => color.argb;
        internal SKColor ToSK() => new SKColor(unchecked((uint)argb));
    }

    /// <summary>Named by the app only as DecodeStream's outPadding, which it passes as null.</summary>
    public class Rect
    {
    }

    /// <summary>Named by the app only in a `using static` directive; nothing of it is called.</summary>
    public sealed class ImageDecoder
    {
        ImageDecoder() { }
    }
}
