/*
 * Posts a self-enrolment request as JSON to Enrolment/Self and reports the outcome through an
 * IServiceDelegate callback, not through a return value. The base address comes from
 * AppConstantsSelfEnrol, and the auth scheme and token come from AppConstants. On a success status
 * the body is read as a ResponseModel envelope and passed on. A failed status or any exception
 * reaches the delegate as null, false and a message.
 */
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace FennoMex.ServiceModel.Operations
{
    public class SelfEnrolmentServiceClient
    {
        /// <summary>
        /// Returns nothing awaitable; callers learn that the call has finished only through
        /// serviceDel.
        /// </summary>
        public async void SelfEnrolUser(IServiceDelegate<SelfEnrolmentResponse> serviceDel, SelfEnrolmentRequest request)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var content = JsonConvert.SerializeObject(request);
                    // Sixty-second timeout; when it runs out the post throws, and the catch
                    // reports the failure.
                    httpClient.Timeout = new TimeSpan(0, 0, 60);
                    httpClient.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    // The relative path is resolved against BaseAddress, so that base needs a
                    // trailing slash to keep its last segment.
                    HttpResponseMessage response = await httpClient.PostAsync(string.Format("Enrolment/Self"), new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var responseContent = response.Content.ReadAsStringAsync();
                        var result = new ResponseModel<SelfEnrolmentResponse>();
                        // The body must be a Data plus Result envelope; a body with no Result
                        // field keeps the failed default set by the parameterless constructor.
                        result = (ResponseModel<SelfEnrolmentResponse>)JsonConvert
                            .DeserializeObject<ResponseModel<SelfEnrolmentResponse>>(responseContent.Result
                            .ToString());
                        // When Data is missing, the server's success flag is ignored and a failure
                        // is reported with the server's error text.
                        if (result.Data != null)
                            serviceDel.HandleServiceResults(result.Data, result.Result.Success, result.Result.Error);
                        else
                            serviceDel.HandleServiceResults(null, false, result.Result.Error);

                    }
                    else
                        serviceDel.HandleServiceResults(null, false, "Unable Enrol the user: " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a timeout, a network error or malformed JSON, is written to
                // the console and reported as a null, failed result.
                System.Console.WriteLine(ex.Message);
                serviceDel.HandleServiceResults(null, false, "Exception: " + ex.Message);
            }
        }

    }
}
