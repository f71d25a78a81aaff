/*
 * Sends an image stream to the Computer Vision OCR service and turns the recognized text into a
 * readable listing. GetImageTask guards with an IsBusy flag, so a second call on the same instance
 * while one is awaiting gets null; a null stream also gives null. The listing holds a language
 * line, an orientation line and one "Word: [text]" line per non-empty word. Words are walked
 * region by region and line by line, in the order the service returns them. The result goes out as
 * an OCRResponseModel whose JsonContent carries that plain-text listing.
 */
using FennoMex.BusinessLogic.CognitiveServices.Models;
using Microsoft.ProjectOxford.Vision;
using Microsoft.ProjectOxford.Vision.Contract;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Text;

namespace FennoMex.BusinessLogic.CognitiveServices
{
    public class OCRController
    {
        #region Properties
        private bool IsBusy { get; set; }

        private VisionServiceClient pVisionServiceClient { get; set; }
        /// <summary>
        /// Holds the last OCR result after the call returns; the next call on this instance
        /// replaces it.
        /// </summary>
        private OcrResults pOcrResults { get; set; }
        #endregion

        #region Constructors
        public OCRController()
        {
            pVisionServiceClient = new VisionServiceClient("YOUR_VISION_API_SUBSCRIPTION_KEY", "https://northeurope.api.cognitive.microsoft.com/vision/v1.0");
        }
        #endregion

        #region Methods
        public async Task<OCRResponseModel> GetImageTask(Stream _imageStream)
        {
            //Make sure the thread is not busy; a call turned away here leaves the running call's flag set.
            if (_imageStream == null || IsBusy)
            {
                return null;
            }
            try
            {
                IsBusy = true;

                pOcrResults = await pVisionServiceClient.RecognizeTextAsync(_imageStream);

                // A null service result returns null through the finally block, so IsBusy is still
                // cleared.
                if (pOcrResults == null) { return null; }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Language: " + pOcrResults.Language);
                sb.AppendLine("Orientation: " + pOcrResults.Orientation);
                // Regions, lines and words are each checked for null or empty before iterating, so
                // an image with no text gives a listing with only the two header lines.
                if (pOcrResults.Regions != null && pOcrResults.Regions.Length != 0)
                {
                    foreach (Region item in pOcrResults.Regions)
                    {
                        if (item.Lines != null && item.Lines.Length != 0)
                        {
                            // Expand each text line
                            foreach (Line line in item.Lines)
                            {
                                if (line.Words != null && line.Words.Length != 0)
                                {
                                    // Expand each word
                                    foreach (Word word in line.Words)
                                    {
                                        if (!string.IsNullOrEmpty(word.Text))
                                        {
                                            // Append it
                                            sb.AppendLine("Word: [" + word.Text + "]");

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Every '|' in the listing becomes a line break: a word "a|b" shows as "Word: [a"
                // and "b]" on two lines. Success is true on every non-null return.
                return new OCRResponseModel()
                {
                    Success = true,
                    Orientation = pOcrResults.Orientation,
                    Language = pOcrResults.Language,
                    JsonContent = sb.ToString().Replace("|", Environment.NewLine)
                };
            }
            catch (Exception ex)
            {
                // Rethrows the same exception object; the finally block still clears IsBusy.
                throw ex;
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
