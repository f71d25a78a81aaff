/*
 * Reads and creates documents through a JSON web service, reporting each outcome through an
 * IServiceDelegate instead of a return value. GetDocuments and GetDocumentsSelf send a GET to
 * Document/GetDocuments with sessionId and personId in the query, and parse the reply as
 * ResponseModel<ClientResponse>. CreateDocument and CreateDocumentSelf POST a serialized
 * DocumentRequest to Document/Create and parse ResponseModel<DocumentResponse>. The Self variants
 * use AppConstantsSelfEnrol.ServiceURL as their base address and the others use
 * AppConstants.ServiceURL; all four send the AppConstants credentials. Each call builds and
 * disposes its own HttpClient, so calls share no state and need no particular order.
 */
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace FennoMex.ServiceModel.Operations
{
    public class DocumentServiceClient
    {
        /// <summary>
        /// The reply is parsed as ClientResponse, the same data type GetClients uses, and handed to
        /// serviceDel. Because the method is async void, completion can only be seen through the
        /// delegate.
        /// </summary>
        public async void GetDocuments(IServiceDelegate<ClientResponse> serviceDel, string sessionId, string personId)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = new TimeSpan(0, 0, 60);
                    httpClient.BaseAddress = new Uri(AppConstants.ServiceURL);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    // Both ids are concatenated as given, with no encoding. For example, a null
                    // personId produces "...&personId=" with an empty value.
                    HttpResponseMessage response = await httpClient.GetAsync("Document/GetDocuments?sessionId=" + sessionId + "&personId=" + personId);

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<ClientResponse> responseModel = new ResponseModel<ClientResponse>();
                        responseModel = JsonConvert.DeserializeObject<ResponseModel<ClientResponse>>(content.Result.ToString());
                        // If Data is present, the server's Success and Error are passed through
                        // unchanged. If Data is absent, failure is forced but the server's Error
                        // is kept.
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
                        // Unlike the other methods, this branch reports the HTTP reason phrase on
                        // a non-2xx status. A 404 typically gives "Unable to create the Document:
                        // Not Found".
                        serviceDel.HandleServiceResults(null, false, "Unable to create the Document: " + response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                // Timeouts, connection failures, and JSON or null-reference errors during
                // unwrapping all end here. They are logged to the console and reported as the
                // generic message.
                System.Console.WriteLine(ex.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }

        }
        /// <summary>
        /// Sends documentRequest as the JSON body and passes the resulting DocumentResponse to
        /// serviceDel.
        /// </summary>
        public async void CreateDocument(IServiceDelegate<DocumentResponse> serviceDel, DocumentRequest documentRequest)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // The limit is 180 seconds, three times the read methods' 60, so upload and
                    // server-side creation get longer before the catch reports a network error.
                    httpClient.Timeout = new TimeSpan(0, 0, 180);
                    httpClient.BaseAddress = new Uri(AppConstants.ServiceURL);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // JsonConvert serializes the whole request, and StringContent labels it
                    // application/json with a UTF-8 charset.
                    HttpResponseMessage response = await httpClient.PostAsync(
                        string.Format("Document/Create"),
                        new StringContent(JsonConvert.SerializeObject(documentRequest), Encoding.UTF8, "application/json"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<DocumentResponse> responseModel = new ResponseModel<DocumentResponse>();
                        responseModel = JsonConvert.DeserializeObject<ResponseModel<DocumentResponse>>(content.Result.ToString());
                        // A reply that has Data but Success false is still passed on as-is, so the
                        // delegate must check the flag, not only the presence of Data.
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
                        // Any non-2xx status gives the generic message; neither the status code
                        // nor the body is exposed.
                        serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
                    }
                }
            }
            catch (Exception)
            {
                // The exception is not logged, so a failed create is visible only as the generic
                // message handed to the delegate.
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }

        /// <summary>
        /// Mirrors GetDocuments against AppConstantsSelfEnrol.ServiceURL, including the
        /// reason-phrase text when the HTTP status is a failure.
        /// </summary>
        public async void GetDocumentsSelf(IServiceDelegate<ClientResponse> serviceDel, string sessionId, string personId)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = new TimeSpan(0, 0, 60);
                    httpClient.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    HttpResponseMessage response = await httpClient.GetAsync("Document/GetDocuments?sessionId=" + sessionId + "&personId=" + personId);

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<ClientResponse> responseModel = new ResponseModel<ClientResponse>();
                        // If HandleServiceResults throws in either branch below, the catch calls
                        // it again with the generic message.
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
                        // The reason phrase comes from the response itself, so the text varies
                        // with whatever the server sends.
                        serviceDel.HandleServiceResults(null, false, "Unable to create the Document: " + response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }

        }
        /// <summary>
        /// Mirrors CreateDocument against the AppConstantsSelfEnrol base address; the token still
        /// comes from AppConstants.
        /// </summary>
        public async void CreateDocumentSelf(IServiceDelegate<DocumentResponse> serviceDel, DocumentRequest documentRequest)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Same 180-second limit as CreateDocument.
                    httpClient.Timeout = new TimeSpan(0, 0, 180);
                    httpClient.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    HttpResponseMessage response = await httpClient.PostAsync(
                        string.Format("Document/Create"),
                        new StringContent(JsonConvert.SerializeObject(documentRequest), Encoding.UTF8, "application/json"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<DocumentResponse> responseModel = new ResponseModel<DocumentResponse>();
                        responseModel = JsonConvert.DeserializeObject<ResponseModel<DocumentResponse>>(content.Result.ToString());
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
                        // Non-2xx statuses and exceptions both surface as the same generic
                        // message, so the delegate cannot tell them apart.
                        serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
                    }
                }
            }
            catch (Exception)
            {
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
    }
}
