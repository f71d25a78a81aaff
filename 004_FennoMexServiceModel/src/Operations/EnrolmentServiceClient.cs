/*
 * Calls the enrolment web service over HTTP and reports each outcome through a caller-supplied
 * IServiceDelegate rather than a return value. EnrolUser posts a UserEnrolmentRequest as JSON and
 * GetEnrolmentConfig issues a GET, each on its own HttpClient with a 60-second timeout, a JSON
 * Accept header and the AppConstants authorization header. A successful body is deserialized into
 * ResponseModel<T>, whose Data and Result fields decide what the delegate gets. HTTP failures and
 * exceptions reach the delegate with a null payload and false.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;

using Newtonsoft.Json;
namespace FennoMex.ServiceModel.Operations
{
    /// <summary>
    /// Holds no state, so every call is independent and may run alongside others.
    /// </summary>
    public class EnrolmentServiceClient
    {

        /// <summary>
        /// Declared async void, so the caller cannot await it or observe its exceptions. Completion
        /// is seen only when serviceDel.HandleServiceResults runs.
        /// </summary>
        public async void EnrolUser(IServiceDelegate<UserEnrolmentResponse> serviceDel, UserEnrolmentRequest request)
        {
            try
            {
                using (var handler = new HttpClient())
                {

                    var content = JsonConvert.SerializeObject(request);


                    // 60 seconds; a slower call throws and ends in the catch block below.
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    // The relative paths used below resolve against this base under standard Uri
                    // rules. If ServiceURL has a path, it must end in "/" or its last segment is
                    // replaced.
                    handler.BaseAddress = new Uri(AppConstants.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);

                    // Posts the request serialized to UTF-8 JSON under the v1-prefixed path.
                    // GetEnrolmentConfig uses a path without that prefix.
                    var response = await handler.PostAsync(string.Format("v1/Enrolment/Agent"),
                        new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<UserEnrolmentResponse> addUserResponse = new ResponseModel<UserEnrolmentResponse>();
                        // An empty or "null" body makes DeserializeObject return null, so the Data
                        // access below throws and the catch reports the exception instead.
                        addUserResponse = JsonConvert.DeserializeObject<ResponseModel<UserEnrolmentResponse>>(result.Result.ToString());

                        if (addUserResponse.Data != null)
                        {
                            // Passes the server's own Success flag along with the data, so a
                            // non-null Data can still arrive marked as failed.
                            serviceDel.HandleServiceResults(addUserResponse.Data, addUserResponse.Result.Success, addUserResponse.Result.Error);
                            return;
                        }
                        else
                        {
                            // A missing Data forces false even if the server reported success. For
                            // example, {"Data":null,"Result":{"Success":true}} reaches the
                            // delegate as (null, false, null).
                            serviceDel.HandleServiceResults(null, false, addUserResponse.Result.Error);

                            return;
                        }

                    }
                    else
                    {
                        // Unlike GetEnrolmentConfig, this puts the HTTP reason phrase in the
                        // message shown to the caller.
                        serviceDel.HandleServiceResults(null, false, "Unable Enrol the user: " + response.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                // If the delegate itself threw in the branches above, it is called a second time
                // from here with this failure.
                serviceDel.HandleServiceResults(null, false, "Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as EnrolUser without a request body. Every failure reports the
        /// shared generic network message rather than a server reason.
        /// </summary>
        public async void GetEnrolmentConfig(IServiceDelegate<EnrolmentCofigResponse> serviceDel)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    handler.BaseAddress = new Uri(AppConstants.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);

                    var response = await handler.GetAsync(string.Format("Enrolment/GetEnrolmentConfig"));
                    if (response != null && response.IsSuccessStatusCode)
                    {

                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<EnrolmentCofigResponse> addUserResponse = new ResponseModel<EnrolmentCofigResponse>();
                        addUserResponse = JsonConvert.DeserializeObject<ResponseModel<EnrolmentCofigResponse>>(result.Result.ToString());

                        if (addUserResponse.Data != null)
                        {
                            serviceDel.HandleServiceResults(addUserResponse.Data, addUserResponse.Result.Success, addUserResponse.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, addUserResponse.Result.Error);
                            return;
                        }

                    }
                    else
                    {
                        serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
    }
}
