using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using ZXing;
using ZXing.Common;

namespace FennoMex.Tests
{
    /// <summary>
    /// Camera images for driving enrolment and login on the device stand-in; each method writes a file to
    /// folder and returns its path. A "face" is an 8x8 pattern of dark and light cells: row 1 + seed mod 63
    /// of a 64x64 Hadamard matrix, its cells shuffled. Two seeds (mod 63) differ in exactly 32 cells, while
    /// one seed drawn to fill the square the face stand-in hashes gives the same hash at any size.
    /// </summary>
    public static class TestImages
    {
        static readonly SKColor Dark = new SKColor(70, 45, 35), Light = new SKColor(235, 205, 175);

        /// <summary>A CODE_128 barcode of text (the ID scan looks for EAN-8, EAN-13, CODE_39 and CODE_128).</summary>
        public static string Barcode(string folder, string text)
        {
            var data = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Width = 900, Height = 300, Margin = 40 }
            }.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(data.Width, data.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            Marshal.Copy(data.Pixels, 0, bitmap.GetPixels(), data.Pixels.Length);
            return Save(bitmap, folder, "barcode-" + Clean(text) + ".png");
        }

        /// <summary>A plain picture with no barcode.</summary>
        public static string NoBarcode(string folder)
        {
            using var bitmap = new SKBitmap(640, 480);
            bitmap.Erase(new SKColor(200, 210, 220));
            return Save(bitmap, folder, "nobarcode.png");
        }

        /// <summary>A file that is no decodable image, so the face stand-in finds no face in it.</summary>
        public static string NoFace(string folder)
        {
            string path = Path.Combine(folder, "noface.jpg");
            File.WriteAllText(path, "not a picture");
            return path;
        }

        /// <summary>
        /// A 2000x1500 photo of an identity document. Its text (about 28 px high once the app samples the photo
        /// down by 4 for OCR) reads "Surname: X" / "Names: Y" (ID card), or "SURNAME X" / "FORENAMES Y" when
        /// book, above the face, and two lines of mixed-case text below it. The app crops the face the stand-in
        /// finds (the centred 750 px square); at the face match the stand-in hashes the centre of that crop, the
        /// document's centred 375 px square, where the face is drawn.
        /// </summary>
        public static string IdDocument(string folder, int faceSeed, string surname, string names, bool book = false)
        {
            const int w = 2000, h = 1500;
            using var bitmap = new SKBitmap(w, h);
            using (var canvas = new SKCanvas(bitmap))
            using (var font = new SKFont(SKTypeface.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"), 110))
            using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
            {
                canvas.Clear(new SKColor(225, 238, 222));
                canvas.DrawText(book ? "SURNAME " + surname : "Surname: " + surname, 120, 200, font, paint);
                canvas.DrawText(book ? "FORENAMES " + names : "Names: " + names, 120, 400, font, paint);
                // Mixed-case text lets tesseract's orientation check see the page is upright.
                canvas.DrawText("Republic of South Africa", 120, 1180, font, paint);
                canvas.DrawText(book ? "Identity Document" : "Identity Card", 120, 1380, font, paint);
                int crop = Math.Min(w, h) / 2, side = crop / 2;
                int left = (w - crop) / 2 + (crop - side) / 2, top = (h - crop) / 2 + (crop - side) / 2;
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = 8;
                canvas.DrawRect(left - 30, top - 30, side + 60, side + 60, paint);
                DrawFace(canvas, faceSeed, left, top, side);
            }
            return Save(bitmap, folder, $"iddoc{(book ? "book" : "card")}-{faceSeed}-{Clean(surname)}.jpg");
        }

        /// <summary>
        /// A 900x1200 photo of a person (applicant or officer): the face fills the centred square of half the
        /// width, the square the stand-in hashes. A take above 0 is the same face photographed again: moved
        /// by take*2 px on a different background and saved at a lower JPEG quality.
        /// </summary>
        public static string Face(string folder, int faceSeed, int take = 0)
        {
            const int w = 900, h = 1200, side = w / 2;
            using var bitmap = new SKBitmap(w, h);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(new SKColor((byte)(120 + 20 * take), 150, 190));
                DrawFace(canvas, faceSeed, (w - side) / 2 + 2 * take, (h - side) / 2 + 2 * take, side);
            }
            return Save(bitmap, folder, $"face-{faceSeed}-{take}.jpg", 92 - 10 * Math.Min(take, 3));
        }

        static void DrawFace(SKCanvas canvas, int seed, float left, float top, float side)
        {
            int row = 1 + (seed % 63 + 63) % 63;
            using var paint = new SKPaint { Color = Light };
            canvas.DrawRect(left, top, side, side, paint);
            paint.Color = Dark;
            for (int cell = 0; cell < 64; cell++)
                if (BitOperations.PopCount((uint)(row & ((cell * 37 + 11) & 63))) % 2 == 1)
                    canvas.DrawRect(SKRect.Create(left + side * (cell % 8) / 8, top + side * (cell / 8) / 8, side / 8, side / 8), paint);
        }

        static string Clean(string text) => new string(text.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

        static string Save(SKBitmap bitmap, string folder, string name, int quality = 92)
        {
            string path = Path.Combine(folder, name);
            using var data = bitmap.Encode(name.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }
    }
}
