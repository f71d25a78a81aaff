/*
 * Exercises FennoMex's face and OCR controllers on images drawn with SkiaSharp while the tests
 * run, so the tests need no image files. CognitiveImages makes seeded "photos" and printed-text
 * images, and wraps their bytes in fresh streams. The face tests pass these images to
 * FaceController, and the OCR tests pass them to OCRController and OCRVisionController. Several
 * face results are read back from static models (FaceRectangleModel, FaceRecognitionModel,
 * PeopleGroup) after a call rather than from its return value, so the order of calls within a test
 * matters. The expected values match the stub face service's centred-square hash and the stub
 * OCR's tesseract output.
 */
using FennoMex.BusinessLogic;
using FennoMex.BusinessLogic.CognitiveServices;
using FennoMex.BusinessLogic.CognitiveServices.Models;
using FennoMex.ServiceModel.Model;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static FennoMex.Tests.CognitiveImages;

namespace FennoMex.Tests
{
    static class CognitiveImages
    {
        /// <summary>A "photo": a gradient with coloured discs placed by the seed.</summary>
        public static byte[] Photo(int seed, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            // A fixed seed draws the same picture on every call, so Photo(3) in one call holds the
            // same face as Photo(3) in another. Only the encoding changes when a format is given.
            var random = new Random(seed);
            using var bitmap = new SKBitmap(400, 300);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true })
            {
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(400, 300),
                    new[] { new SKColor((uint)random.Next()).WithAlpha(255), new SKColor((uint)random.Next()).WithAlpha(255) }, SKShaderTileMode.Clamp);
                canvas.DrawRect(0, 0, 400, 300, paint);
                paint.Shader = null;
                for (int i = 0; i < 12; i++)
                {
                    paint.Color = new SKColor((uint)random.Next()).WithAlpha(255);
                    // Disc centres fall in x 100–299 and y 50–249, mostly inside the square that
                    // the face stub hashes for a 400x300 image (x 125–274, y 75–224). A different
                    // seed therefore changes that square's hash.
                    canvas.DrawCircle(random.Next(100, 300), random.Next(50, 250), random.Next(10, 45), paint);
                }
            }
            return bitmap.Encode(format, 85).ToArray();
        }

        public static byte[] Text(params string[] lines)
        {
            // Each line gets 60 pixels of height and a baseline 60 pixels below the last. For
            // example, four lines give a 700x360 image with baselines at 100, 160, 220 and 280.
            using var bitmap = new SKBitmap(700, 120 + 60 * lines.Length);
            using (var canvas = new SKCanvas(bitmap))
            using (var font = new SKFont(SKTypeface.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"), 34))
            using (var paint = new SKPaint { Color = SKColors.Black })
            {
                canvas.Clear(SKColors.White);
                // Text starts at x = 60. The vision test checks this through the first word's left
                // edge, which must fall in 50–70.
                for (int i = 0; i < lines.Length; i++) canvas.DrawText(lines[i], 60, 100 + 60 * i, font, paint);
            }
            return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        /// <summary>
        /// Each call gives a new stream, because the stub clients read a stream to its end. A
        /// stream once passed cannot be passed again.
        /// </summary>
        public static MemoryStream S(byte[] bytes) => new MemoryStream(bytes);
    }

    /// <summary>
    /// Being in the "Global" collection keeps this class from running in parallel with other
    /// classes of that collection. This matters because it sets the static Shared.CurrentUser and
    /// Shared.EOEmail and reads static result models.
    /// </summary>
    [Collection("Global")]
    public class CognitiveFaceTests
    {
        [Fact]
        public async Task ExecuteFaceDetection_FindsOneFaceOrReportsNone()
        {
            var controller = new FaceController();
            var found = await controller.ExecuteFaceDetection(S(Photo(1)));
            Assert.True(found.Result.Success);
            Assert.True(found.Data.FacesDetected);
            Assert.Equal(1, found.Data.NumberOfFacesDetected);
            Assert.NotEqual(Guid.Empty, found.Data.FaceId);
            Assert.Equal("NoGlasses", found.Data.Glasses);
            Assert.Empty(found.Data.Accessories);
            // The centred square of half the shorter side of a 400x300 photo.
            Assert.Equal((125, 75, 150, 150), (FaceRectangleModel.X, FaceRectangleModel.Y, FaceRectangleModel.Width, FaceRectangleModel.Height));

            // These four bytes do not decode as an image, so the face stub returns no faces. The
            // controller is expected to turn that into this error.
            var none = await controller.ExecuteFaceDetection(S(new byte[] { 1, 2, 3, 4 }));
            Assert.False(none.Result.Success);
            Assert.Equal("No faces were returned in the picture that was taken", none.Result.Error);

            Assert.Null(await controller.ExecuteFaceDetection(null));
        }

        [Fact]
        public async Task ExecuteFaceMatch_MatchesSamePhotoOnly()
        {
            var controller = new FaceController();
            // The same seed, once as PNG and once as JPEG at quality 85. The test expects the JPEG
            // loss to move the hash by no more than the 10 bits the stub allows, while a different
            // seed moves it further.
            var same = await controller.ExecuteFaceMatch(S(Photo(1)), S(Photo(1, SKEncodedImageFormat.Jpeg)));
            Assert.True(same.Result.Success);
            Assert.True(same.Data.FaceIdenticalMatch);

            var other = await controller.ExecuteFaceMatch(S(Photo(1)), S(Photo(2)));
            Assert.True(other.Result.Success);
            Assert.False(other.Data.FaceIdenticalMatch);

            var noFace = await controller.ExecuteFaceMatch(S(Photo(1)), S(new byte[] { 9, 9 }));
            Assert.Equal("No faces detected in picture taken.", noFace.Result.Error);
        }

        [Fact]
        public async Task RegisteredPerson_IsRecognisedAuthenticatedAndTrained()
        {
            Shared.CurrentUser = new LoginResponse { Officer = new Officer { ClientId = Guid.NewGuid(), ClientName = "RALMEFEN" } };
            // The case of this address differs from the name registered below. Authentication with
            // the same photo is still expected to succeed.
            Shared.EOEmail = "Officer@Example.com";
            var controller = new FaceController();
            await controller.RegisterPerson("officer@example.com", S(Photo(3)));
            // The new person's ID is taken from static PeopleGroup right after registering, before
            // another RegisterPerson call can replace it.
            Guid registered = PeopleGroup.PersonId;

            await controller.ExcecuteFacialRecognition(S(Photo(3, SKEncodedImageFormat.Jpeg)));
            Assert.True(FaceRecognitionModel.FaceDetected && FaceRecognitionModel.FaceIdentified);
            Assert.Equal(registered, FaceRecognitionModel.PersonId);

            await controller.ExecuteLiveDetection(S(Photo(3)));
            Assert.True(FaceRecognitionModel.LiveDetectionSuccess);
            // Live detection lists the identified person's registered name followed by " |".
            Assert.Equal("officer@example.com |", FaceRecognitionModel.LiveDetectionNames);
            // A picture with no face is no detection, and leaves none of the earlier call's matches.
            await controller.ExecuteLiveDetection(S(new byte[] { 1, 2, 3 }));
            Assert.False(FaceRecognitionModel.FaceDetected || FaceRecognitionModel.LiveDetectionSuccess);
            Assert.Empty(FaceRecognitionModel.LiveDetectionNames);
            await controller.ExcecuteFacialRecognition(S(new byte[] { 1, 2, 3 }));
            Assert.False(FaceRecognitionModel.FaceDetected);

            var auth = await controller.ExecuteFacialAuthetication(S(Photo(3)));
            Assert.True(auth.Result.Success && auth.Data.FaceIdenticalMatch);
            Shared.EOEmail = "someone.else@example.com";
            // This is the same photo, but the logged-in e-mail no longer names the identified
            // person, so no match is expected.
            Assert.False((await controller.ExecuteFacialAuthetication(S(Photo(3)))).Data.FaceIdenticalMatch);

            // A face not yet added to the person is not identified until TrainPerson adds it.
            Assert.Equal("Your face does not match the registered identity.", (await controller.ExecuteFacialAuthetication(S(Photo(4)))).Result.Error);
            await controller.ExcecuteFacialRecognition(S(Photo(4)));
            Assert.False(FaceRecognitionModel.FaceIdentified);
            // TrainPerson is expected to add this face to the person already registered, since the
            // identified ID afterwards is still the registered one. Only then does recognition of
            // Photo(4) succeed.
            await controller.TrainPerson(S(Photo(4)));
            await controller.ExcecuteFacialRecognition(S(Photo(4)));
            Assert.True(FaceRecognitionModel.FaceIdentified);
            Assert.Equal(registered, FaceRecognitionModel.PersonId);

            // A "first|last" person name fills the first and last names.
            await controller.RegisterPerson("Thando|Nkosi", S(Photo(5)));
            await controller.ExcecuteFacialRecognition(S(Photo(5)));
            Assert.True(FaceRecognitionModel.FaceRetrieved);
            Assert.Equal(("Thando", "Nkosi"), (FaceRecognitionModel.FirstName, FaceRecognitionModel.LastName));
        }
    }

    public class CognitiveOcrTests
    {
        /// <summary>
        /// Built once and shared by both OCR tests. Four lines give a 700x360 image.
        /// </summary>
        static readonly byte[] IdCard = Text("Surname: NKOSI", "Names: THANDO", "Number: 8001015009087", "Republic of South Africa");

        [Fact]
        public async Task OCRController_ReturnsWordsOfPrintedText()
        {
            var result = await new OCRController().GetImageTask(S(IdCard));
            Assert.True(result.Success);
            Assert.Equal("en", result.Language);
            foreach (var word in new[] { "Surname:", "NKOSI", "Names:", "THANDO", "8001015009087", "Africa" })
                Assert.Contains("Word: [" + word + "]", result.JsonContent);
            Assert.Null(await new OCRController().GetImageTask(null));
        }

        [Fact]
        public async Task OCRVisionController_ReturnsRegionsLinesAndWordsAsJson()
        {
            var result = await new OCRVisionController().GetImageTask(S(IdCard));
            var lines = JObject.Parse(result.JsonContent)["Regions"].SelectMany(r => r["Lines"]).ToList();
            Assert.Equal(new[] { "Surname: NKOSI", "Names: THANDO", "Number: 8001015009087", "Republic of South Africa" },
                lines.Select(l => string.Join(" ", l["Words"].Select(w => (string)w["Text"]))));
            // Boxes are "left,top,width,height", so the first number is the left edge of
            // "Surname:", drawn at x = 60.
            var box = ((string)lines[0]["Words"][0]["BoundingBox"]).Split(',').Select(int.Parse).ToArray();
            Assert.Equal(4, box.Length);
            Assert.InRange(box[0], 50, 70);

            // The service's error message comes back when the bytes are no image.
            var error = await Assert.ThrowsAsync<Exception>(() => new OCRVisionController().GetImageTask(S(new byte[] { 1, 2, 3 })));
            Assert.StartsWith("Input data is not a valid image", error.Message);
        }
    }
}
