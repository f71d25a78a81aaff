/*
 * Loads the products for one client id from a JSON web service and passes the result to an
 * IServiceDelegate<ProductResponse>. GetProducts and GetProductsSelf are identical except for the
 * base address: AppConstants.ServiceURL versus AppConstantsSelfEnrol.ServiceURL. Both send the
 * AppConstants authorization and a JSON Accept header, with a 60-second timeout. The reply is a
 * ResponseModel envelope, and its Data and Result fields decide what the delegate receives. Every
 * path, including exceptions, ends in a HandleServiceResults call.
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
    public class ProductServiceClient
    {
        /// <summary>
        /// Because the method is async void, callers get no Task, so the delegate callback is the
        /// only signal that the request finished or failed.
        /// </summary>
        public async void GetProducts(IServiceDelegate<ProductResponse> serviceDel,string clientId)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {

                    // The limit is 60 seconds; a timeout surfaces as an exception handled by the
                    // catch below.
                    httpClient.Timeout = new TimeSpan(0, 0, 60);
                    httpClient.BaseAddress = new Uri(AppConstants.ServiceURL);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    // clientId is appended as given: "42" yields Product/GetProducts?clientId=42,
                    // and null yields an empty clientId value. The trailing "" adds nothing, and
                    // string.Format with no arguments returns the text as it is.
                    HttpResponseMessage response = await httpClient.GetAsync(string.Format("Product/GetProducts?clientId=" + clientId+ ""));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        // The body is awaited synchronously after the awaited request. Both the
                        // read and the parse sit inside the try, so a malformed body ends in the
                        // catch.
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<ProductResponse> responseModel = new ResponseModel<ProductResponse>();
                        responseModel = JsonConvert.DeserializeObject<ResponseModel<ProductResponse>>(content.Result.ToString());
                        // The server's Success flag is passed on only when Data is present.
                        // Without Data, false is sent along with the server's Error text.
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
                        // Failure statuses never reach the parser; the caller sees only the
                        // generic message.
                        serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception message, then reports the generic message. If the callback
                // above threw, the delegate is invoked twice.
                System.Console.WriteLine(ex.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }

        /// <summary>
        /// Same request and unwrapping as GetProducts, but against the AppConstantsSelfEnrol base
        /// address.
        /// </summary>
        public async void GetProductsSelf(IServiceDelegate<ProductResponse> serviceDel, string clientId)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {

                    httpClient.Timeout = new TimeSpan(0, 0, 60);
                    httpClient.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    // The path is resolved against the AppConstantsSelfEnrol.ServiceURL base set
                    // above, and the same clientId rules apply.
                    HttpResponseMessage response = await httpClient.GetAsync(string.Format("Product/GetProducts?clientId=" + clientId + ""));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync();
                        ResponseModel<ProductResponse> responseModel = new ResponseModel<ProductResponse>();
                        responseModel = JsonConvert.DeserializeObject<ResponseModel<ProductResponse>>(content.Result.ToString());
                        // The same Data rule as GetProducts applies: with no Data, false is
                        // reported whatever Result.Success says.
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
                // Both exceptions and callback failures end here, with the same logging and the
                // same generic message as GetProducts.
                System.Console.WriteLine(ex.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
    }
}
