/*
 * Fetches the client list from a JSON web service and hands the outcome to a caller-supplied
 * IServiceDelegate<ClientResponse> instead of returning it. Both methods build a fresh HttpClient
 * for each call, with a 60-second timeout, a JSON Accept header and an Authorization header taken
 * from AppConstants. They then GET Client/GetClients and unwrap the ResponseModel envelope in the
 * reply. GetClients uses AppConstants.ServiceURL as its base address and GetClientsSelf uses
 * AppConstantsSelfEnrol.ServiceURL; nothing else differs. Every outcome ends in a
 * HandleServiceResults call: success, server error, HTTP failure or exception.
 */
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace FennoMex.ServiceModel.Operations
{
    public class ClientServiceClient
    {
        /// <summary>
        /// Because the method is async void, the caller gets no Task to await and cannot catch its
        /// exceptions. The only result is the serviceDel.HandleServiceResults call, which can run
        /// after this method has already returned to the caller.
        /// </summary>
        public async void GetClients(IServiceDelegate<ClientResponse> serviceDel)
        {
            try
            {
                // The client is disposed when this block ends, so calls share no HttpClient state.
                using (var httpClient = new HttpClient())
                {

                    // The limit is 60 seconds. When it elapses, GetAsync throws and the catch
                    // below reports the generic network message.
                    httpClient.Timeout = new TimeSpan(0, 0, 60);
                    httpClient.BaseAddress = new Uri(AppConstants.ServiceURL);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    // With no format arguments, string.Format returns the path unchanged, and the
                    // path is resolved relative to BaseAddress.
                    HttpResponseMessage response = await httpClient.GetAsync(string.Format("Client/GetClients"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        // This waits for the body string to be read. A body of "null" deserializes
                        // to a null model, and the exception that follows is handled by the catch
                        // below.
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<ClientResponse> responseModel = new ResponseModel<ClientResponse>();
                        responseModel = JsonConvert.DeserializeObject<ResponseModel<ClientResponse>>(content.Result.ToString());
                        // The server's Success flag is passed on only when Data is present.
                        // Without Data the call is reported as failed even if Result.Success is
                        // true, but the server's Error text is kept.
                        if (responseModel.Data != null)
                        {
                            serviceDel.HandleServiceResults(responseModel.Data, responseModel.Result.Success, responseModel.Result.Error);
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, responseModel.Result.Error);
                        }
                    }
                    else
                    {
                        // A non-2xx status such as 401 or 500 skips the body entirely and reports
                        // the generic message.
                        serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here, including one thrown inside HandleServiceResults above,
                // so the delegate can be called a second time with the generic message.
                System.Console.WriteLine(ex.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }

        /// <summary>
        /// The flow is the same as GetClients. Only the base address differs; the auth header still
        /// comes from AppConstants.
        /// </summary>
        public async void GetClientsSelf(IServiceDelegate<ClientResponse> serviceDel)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = new TimeSpan(0, 0, 60);
                    httpClient.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    HttpResponseMessage response = await httpClient.GetAsync(string.Format("Client/GetClients"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<ClientResponse> responseModel = new ResponseModel<ClientResponse>();
                        responseModel = JsonConvert.DeserializeObject<ResponseModel<ClientResponse>>(content.Result.ToString());
                        if (responseModel.Data != null)
                        {
                            serviceDel.HandleServiceResults(responseModel.Data, responseModel.Result.Success, responseModel.Result.Error);
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, responseModel.Result.Error);
                        }
                    }
                    else
                    {
                        serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
    }
}
