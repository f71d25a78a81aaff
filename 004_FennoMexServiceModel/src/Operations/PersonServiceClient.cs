/*
 * Creates and looks up person records through the person web service and reports each result
 * through the supplied IServiceDelegate. Every method builds a new HttpClient with a 60-second
 * timeout, a JSON Accept header and the AppConstants authorization header, then sends a POST or
 * GET to a relative path. A successful body becomes a ResponseModel<T> whose Data and Result
 * choose the delegate's arguments. A non-success status or any exception reports null, false and
 * the shared generic network message. The methods in the Self region repeat the first three
 * against the AppConstantsSelfEnrol base address.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using Result = FennoMex.ServiceModel.Model.Result;


using Newtonsoft.Json;
namespace FennoMex.ServiceModel.Operations
{
    /// <summary>
    /// Keeps no fields; each method owns and disposes its HttpClient, so calls do not share
    /// connection state.
    /// </summary>
    public class PersonServiceClient
    {
    
        /// <summary>
        /// Async void: the caller learns the outcome only when HandleServiceResults runs, not by
        /// awaiting. The delegate is typed on Result, so the payload is the model's Result object
        /// itself.
        /// </summary>
        public async void CreatePerson(IServiceDelegate<Result> serviceDel, PersonRequest personRequest)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    // 60 seconds. A timeout surfaces as an exception and is reported through the
                    // catch block.
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    // The relative paths below resolve against this base by standard Uri rules, so
                    // a base with a path needs a trailing "/" to keep its last segment.
                    handler.BaseAddress = new Uri(AppConstants.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Sends the shared scheme and token from AppConstants on every request.
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                   
                    // The body is personRequest serialized by Newtonsoft.Json and sent as UTF-8
                    // with an application/json content type.
                    var response = await handler.PostAsync(string.Format("Person/Create" ),
                        new StringContent(JsonConvert.SerializeObject(personRequest), Encoding.UTF8, "application/json"));
                    if (response != null && response.IsSuccessStatusCode)
                    {

                        // Reading .Result waits for the body read to finish before deserializing.
                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<Result> addUserResponse = new ResponseModel<Result>();
                        // If the body is empty or the literal null, this yields null. The Data
                        // check below then throws and the catch reports the generic message.
                        addUserResponse =JsonConvert.DeserializeObject<ResponseModel<Result>>(result.Result.ToString());

                        
                        // The Data check, not the HTTP status or Result.Success, decides which
                        // branch runs.
                        if (addUserResponse.Data != null)
                        {
                            // With Data present, the delegate receives the server's Success and
                            // Error exactly as sent, so Success may be false here.
                            serviceDel.HandleServiceResults(addUserResponse.Data, addUserResponse.Result.Success, addUserResponse.Result.Error);
                            return;
                        }
                        else
                        {
                            // Without Data, success is forced to false, though the server's Error
                            // text is kept. For example,
                            // {"Data":null,"Result":{"Success":true,"Error":null}} arrives as
                            // (null, false, null).
                            serviceDel.HandleServiceResults(null, false, addUserResponse.Result.Error);
                            return;
                        }

                    }
                    else
                    {
                        // Any non-success status, such as 404 or 500, maps to the same generic
                        // message; the status and reason phrase are not passed on.
                        serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                // The message goes only to the console. If HandleServiceResults threw in the try
                // block, the delegate is called again here with the generic failure.
                Console.WriteLine(exc.Message);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }

        /// <summary>
        /// Looks people up with a query built from the three arguments. Success and failure reach
        /// the delegate the same way as in CreatePerson.
        /// </summary>
        public async void GetPersons(IServiceDelegate<PersonsResponse> serviceDel, string clientId, int searchOption, string value)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    handler.BaseAddress = new Uri(AppConstants.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);

                    // clientId is inserted as given, while value is percent-encoded and null
                    // becomes empty. For example, clientId "7", searchOption 2 and value "a b&c"
                    // give "Person/GetPersons?clientId=7&searchOption=2&value=a%20b%26c".
                    var response = await handler.GetAsync(string.Format("Person/GetPersons?clientId="+ clientId + "&searchOption=" + searchOption.ToString() +"&value=" + Uri.EscapeDataString(value ?? string.Empty)));
                    if (response != null && response.IsSuccessStatusCode)
                    {

                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<PersonsResponse> addUserResponse = new ResponseModel<PersonsResponse>();
                        // The result is a PersonsResponse; its Data null-check below decides
                        // between forwarding data and forcing failure.
                        addUserResponse =JsonConvert.DeserializeObject<ResponseModel<PersonsResponse>>(result.Result.ToString());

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

        /// <summary>
        /// Fetches one person by id and reports it through the delegate using the same branches as
        /// GetPersons.
        /// </summary>
        public async void GetPerson(IServiceDelegate<PersonResponse> serviceDel,string PersonId)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    handler.BaseAddress = new Uri(AppConstants.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);

                    // PersonId is appended as given without escaping, so it must already be valid
                    // in a query string.
                    var response = await handler.GetAsync(string.Format("Person/GetPerson?personId=" + PersonId));
                    if (response != null && response.IsSuccessStatusCode)
                    {

                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<PersonResponse> addUserResponse = new ResponseModel<PersonResponse>();
                        // A missing or null body makes addUserResponse null, which ends in the
                        // catch with the generic message.
                        addUserResponse =
                            JsonConvert.DeserializeObject<ResponseModel<PersonResponse>>(result.Result.ToString());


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
        #region Self
        /// <summary>
        /// Matches CreatePerson step for step; the only difference is the self-enrolment base
        /// address.
        /// </summary>
        public async void CreatePersonSelf(IServiceDelegate<Result> serviceDel, PersonRequest personRequest)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    // Only the base URL comes from AppConstantsSelfEnrol; the timeout, headers and
                    // paths match the AppConstants methods.
                    handler.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The authorization scheme and token still come from AppConstants, not
                    // AppConstantsSelfEnrol.
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                   
                    var response = await handler.PostAsync(string.Format("Person/Create" ),
                        new StringContent(JsonConvert.SerializeObject(personRequest), Encoding.UTF8, "application/json"));
                    if (response != null && response.IsSuccessStatusCode)
                    {

                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<Result> addUserResponse = new ResponseModel<Result>();
                        addUserResponse =JsonConvert.DeserializeObject<ResponseModel<Result>>(result.Result.ToString());

                        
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

        /// <summary>
        /// Same query building and result handling as GetPersons, sent to the self-enrolment base
        /// address.
        /// </summary>
        public async void GetPersonsSelf(IServiceDelegate<PersonsResponse> serviceDel, string clientId, int searchOption, string value)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    handler.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);

                    // Escapes value but not clientId, exactly as in GetPersons.
                    var response = await handler.GetAsync(string.Format("Person/GetPersons?clientId="+ clientId + "&searchOption=" + searchOption.ToString() +"&value=" + Uri.EscapeDataString(value ?? string.Empty)));
                    if (response != null && response.IsSuccessStatusCode)
                    {

                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<PersonsResponse> addUserResponse = new ResponseModel<PersonsResponse>();
                        addUserResponse =JsonConvert.DeserializeObject<ResponseModel<PersonsResponse>>(result.Result.ToString());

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

        /// <summary>
        /// Same as GetPerson, but against the self-enrolment base address.
        /// </summary>
        public async void GetPersonSelf(IServiceDelegate<PersonResponse> serviceDel,string PersonId)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 60);
                    handler.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);

                    // PersonId is appended unescaped, as in GetPerson.
                    var response = await handler.GetAsync(string.Format("Person/GetPerson?personId=" + PersonId));
                    if (response != null && response.IsSuccessStatusCode)
                    {

                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<PersonResponse> addUserResponse = new ResponseModel<PersonResponse>();
                        addUserResponse =
                            JsonConvert.DeserializeObject<ResponseModel<PersonResponse>>(result.Result.ToString());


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
                        // As in the other methods, the HTTP reason phrase is dropped in favour of
                        // the generic message.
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
        #endregion
    }
}
