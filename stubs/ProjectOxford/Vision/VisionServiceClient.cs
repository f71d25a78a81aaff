// Stand-in for Microsoft.ProjectOxford.Vision.VisionServiceClient (the Azure Computer Vision client): OCR is done
// by Debian's `tesseract` (English): its orientation report (--psm 0) gives Orientation and sets the image upright,
// and its TSV output becomes regions (its blocks), lines and words.
using Microsoft.ProjectOxford.Vision.Contract;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.ProjectOxford.Vision
{
    public class VisionServiceClient
    {
        /// <summary>The key and address of the cloud service are not needed here.</summary>
        public VisionServiceClient(string subscriptionKey, string apiRoot)
        {
        }

        public async Task<OcrResults> RecognizeTextAsync(Stream imageStream)
        {
            if (imageStream == null) throw new ArgumentNullException(nameof(imageStream));
            string file = Path.GetTempFileName();
            try
            {
                using (var output = File.Create(file)) await imageStream.CopyToAsync(output);
                if (new FileInfo(file).Length == 0) throw new ClientException("Input data is not a valid image.");
                // Turned text is set upright before it is read, as the service reads it.
                var osd = (await Tesseract(file, "--psm 0", false)).Split('\n');
                string orientation = OsdValue(osd, "Orientation in degrees:") switch { 0 => "Up", 90 => "Right", 180 => "Down", 270 => "Left", _ => "NotDetected" };
                if (OsdValue(osd, "Rotate:") is int turn and > 0) Rotate(file, turn);
                var results = Parse(await Tesseract(file, "-l eng tsv", true));
                results.Orientation = orientation;
                return results;
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>Runs tesseract on the file, printing to stdout; a failed run raises ClientException when required.</summary>
        static async Task<string> Tesseract(string file, string arguments, bool required)
        {
            var info = new ProcessStartInfo("tesseract", $"\"{file}\" stdout {arguments}")
            {
                RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            info.Environment["OMP_THREAD_LIMIT"] = "1";
            Process process;
            try { process = Process.Start(info); }
            catch (Exception ex) { throw new ClientException("OCR engine tesseract cannot be started: " + ex.Message); }
            using (process)
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync();
                if (process.ExitCode == 0 || !required) return await output;
                string reason = (await error).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "exit code " + process.ExitCode;
                throw new ClientException("Input data is not a valid image: " + reason);
            }
        }

        /// <summary>TSV rows: level page block par line word left top width height conf text; level 2 is a block,
        /// 4 a line, 5 a word. Blank words and lines or blocks without words are left out.</summary>
        static OcrResults Parse(string tsv)
        {
            var regions = new List<(string Box, List<(string Box, List<Word> Words)> Lines)>();
            foreach (var row in tsv.Split('\n').Skip(1).Select(r => r.TrimEnd('\r').Split('\t')).Where(r => r.Length >= 12))
            {
                string box = string.Join(",", row, 6, 4);
                switch (row[0])
                {
                    case "2": regions.Add((box, new List<(string, List<Word>)>())); break;
                    case "4": regions.Last().Lines.Add((box, new List<Word>())); break;
                    case "5":
                        if (row[11].Trim().Length > 0) regions.Last().Lines.Last().Words.Add(new Word { BoundingBox = box, Text = row[11].Trim() });
                        break;
                }
            }
            var result = regions
                .Select(r => new Region
                {
                    BoundingBox = r.Box,
                    Lines = r.Lines.Where(l => l.Words.Count > 0).Select(l => new Line { BoundingBox = l.Box, Words = l.Words.ToArray() }).ToArray()
                })
                .Where(r => r.Lines.Length > 0).ToArray();
            return new OcrResults { Language = result.Length > 0 ? "en" : "unk", Regions = result };
        }

        /// <summary>A number from tesseract's orientation report ("Orientation in degrees: N", the clockwise turn of
        /// the text; "Rotate: N", the clockwise turn that sets it upright); null when there is none (too little text).</summary>
        static int? OsdValue(string[] osd, string label)
        {
            var line = osd.FirstOrDefault(l => l.StartsWith(label));
            return line != null && int.TryParse(line.Substring(label.Length).Trim(), out int value) ? value : null;
        }

        static void Rotate(string file, int degrees)
        {
            using var codec = SKCodec.Create(file);
            using var source = codec == null ? null : SKBitmap.Decode(codec);
            if (source == null) return;
            bool across = degrees % 180 != 0;
            using var turned = new SKBitmap(across ? source.Height : source.Width, across ? source.Width : source.Height);
            using (var canvas = new SKCanvas(turned))
            {
                canvas.Clear(SKColors.White);
                canvas.Translate(turned.Width / 2f, turned.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.Translate(-source.Width / 2f, -source.Height / 2f);
                canvas.DrawBitmap(source, 0, 0);
            }
            using var data = turned.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(file, data.ToArray());
        }
    }
}
