/*
 * Runs OCR on an image stream through the Computer Vision client and returns the service result
 * serialized to JSON with Newtonsoft. It has the same IsBusy guard and null returns as
 * OCRController: a null stream, a call while another is awaiting, or a null service result all
 * give null. Language and Orientation are copied out, and JsonContent holds the whole OcrResults
 * object as JSON. Client errors from the service are rethrown as a plain Exception that carries
 * the service's own error message when one is present.
 */
using FennoMex.BusinessLogic.CognitiveServices.Models;
using Microsoft.ProjectOxford.Vision;
using Microsoft.ProjectOxford.Vision.Contract;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Text;

namespace FennoMex.BusinessLogic.CognitiveServices
{
    public class OCRVisionController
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
        public OCRVisionController()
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

                // SerializeObject writes the public properties of OcrResults, so callers get the
                // language, the orientation and the nested region, line and word arrays as one
                // JSON string.
                return new OCRResponseModel()
                {
                    Success = true,
                    Orientation = pOcrResults.Orientation,
                    Language = pOcrResults.Language,
                    JsonContent = JsonConvert.SerializeObject(pOcrResults)
                };
            }
            catch (Microsoft.ProjectOxford.Vision.ClientException cex)
            {
                // When the service sent an error body, its message replaces the client exception;
                // otherwise the ClientException itself is rethrown.
                if (cex.Error != null)
                {
                    throw new Exception(cex.Error.Message);
                }
                else
                {
                    throw cex;
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Cleared on every path past the guard, including the null return and both
                // rethrows, so the instance accepts the next call.
                IsBusy = false;
            }
        }
        #endregion
    }
}
