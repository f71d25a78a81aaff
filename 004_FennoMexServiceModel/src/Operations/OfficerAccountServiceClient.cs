/*
 * Sends officer account requests (login, logout, password change, officer create and update) as
 * JSON POSTs to AppConstants.ServiceURL, and hands each outcome to an IServiceDelegate instead of
 * returning it. Every method follows the same path: it builds a new HttpClient, sets a timeout and
 * a JSON Accept header, and adds the AppConstants auth header except for login. It then posts the
 * serialized request and unwraps a ResponseModel whose Data, Result.Success and Result.Error feed
 * HandleServiceResults. The methods are async void, so callers cannot await them and learn of
 * completion only through the delegate. No state is kept between calls.
 */
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace FennoMex.ServiceModel.Operations
{
    public class OfficerAccountServiceClient
    {
        /// <summary>
        /// Unlike the other methods, this one sends no Authorization header. Outcomes: if Data is
        /// present, the server's Success and Error are passed through. If Data is null, failure is
        /// reported with the server's Error. A non-success status reports the ReasonPhrase. Any
        /// exception, including a timeout or an unparseable body, is logged to App Center and
        /// reported with the generic network message.
        /// </summary>
        public async void LoginUser(IServiceDelegate<LoginResponse> serviceDel, LoginRequest loginModel)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // TimeSpan(0, 0, 180) normalizes to 3 minutes. When it expires, PostAsync
                    // throws and the catch block reports the generic message.
                    client.Timeout = new TimeSpan(0, 0, 180);

                    client.BaseAddress = new Uri(AppConstants.ServiceURL);
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    // The relative path resolves against BaseAddress by standard Uri rules: if
                    // ServiceURL ends in a slash, the path is appended; otherwise it replaces the
                    // last path segment. string.Format has no arguments here, so the path is used
                    // as written.
                    var res = await client.PostAsync(string.Format("Officer/Login"),
                                             new StringContent(JsonConvert.SerializeObject(loginModel), Encoding.UTF8, "application/json"));

                    if (res != null && res.IsSuccessStatusCode)
                    {
                        // ReadAsStringAsync returns a Task, and taking its Result below waits
                        // until the body has been read.
                        var apiCallResult = res.Content.ReadAsStringAsync();

                        ResponseModel<LoginResponse> response = new ResponseModel<LoginResponse>();
                        // The deserialized object replaces the instance made on the line above. If
                        // the body is the JSON literal null, response is null and the next line
                        // throws into the catch block.
                        response = JsonConvert.DeserializeObject<ResponseModel<LoginResponse>>(apiCallResult.Result.ToString());

                        if (response.Data != null)
                        {
                            // The server's own Success flag and Error text are forwarded
                            // unchanged, so Success can still be false here.
                            serviceDel.HandleServiceResults(response.Data, response.Result.Success, response.Result.Error);
                            return;
                        }
                        else
                        {
                            // Failure is forced here even if the server set Success to true.
                            // Result must be present, or this line throws into the catch block.
                            serviceDel.HandleServiceResults(null, false, response.Result.Error);
                            return;
                        }
                    }
                    else
                    {
                        // ReasonPhrase is the HTTP status text sent by the server, typically
                        // giving something like "Unable to log you in: Unauthorized" for a 401.
                        serviceDel.HandleServiceResults(null, false, "Unable to log you in: " + res.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is recorded in App Center before the delegate is told, while the
                // user sees only the generic message.
                Crashes.TrackError(e);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
        /// <summary>
        /// Same flow as LoginUser, posting to Officer/UpdateSession, but with an Authorization
        /// header.
        /// </summary>
        public async void LogoutUser(IServiceDelegate<SessionResponse> serviceDel, SessionRequest logoutModel)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 0, 180);

                    client.BaseAddress = new Uri(AppConstants.ServiceURL);
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    // The header is built from AppConstants when the call starts, so a changed
                    // AuthToken applies from the next call on. A null or empty AuthType makes the
                    // AuthenticationHeaderValue constructor throw into the catch block.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    var res = await client.PostAsync(string.Format("Officer/UpdateSession"),
                                             new StringContent(JsonConvert.SerializeObject(logoutModel), Encoding.UTF8, "application/json"));

                    if (res != null && res.IsSuccessStatusCode)
                    {
                        var apiCallResult = res.Content.ReadAsStringAsync();

                        ResponseModel<SessionResponse> response = new ResponseModel<SessionResponse>();
                        response = JsonConvert.DeserializeObject<ResponseModel<SessionResponse>>(apiCallResult.Result.ToString());

                        if (response.Data != null)
                        {
                            serviceDel.HandleServiceResults(response.Data, response.Result.Success, response.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, response.Result.Error);
                            return;
                        }
                    }
                    else
                    {
                        serviceDel.HandleServiceResults(null, false, "Unable to log you out: " + res.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
        /// <summary>
        /// Same flow with a 60-second timeout, one third of the others. Its catch reports
        /// "Exception: " plus the exception message instead of the generic network message.
        /// </summary>
        public async void ChangeUserPassword(IServiceDelegate<ChangePasswordResponse> serviceDel, ChangePasswordRequest changePassword)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 0, 60);

                    client.BaseAddress = new Uri(AppConstants.ServiceURL);
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    var res = await client.PostAsync(string.Format("Officer/ChangePassword"),
                                             new StringContent(JsonConvert.SerializeObject(changePassword), Encoding.UTF8, "application/json"));

                    if (res != null && res.IsSuccessStatusCode)
                    {
                        var apiCallResult = res.Content.ReadAsStringAsync();

                        ResponseModel<ChangePasswordResponse> response = new ResponseModel<ChangePasswordResponse>();
                        response = JsonConvert.DeserializeObject<ResponseModel<ChangePasswordResponse>>(apiCallResult.Result.ToString());

                        if (response.Data != null)
                        {
                            serviceDel.HandleServiceResults(response.Data, response.Result.Success, response.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, response.Result.Error);
                            return;
                        }
                    }
                    else
                    {
                        serviceDel.HandleServiceResults(null, false, "Unable to Change your Password: " + res.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                serviceDel.HandleServiceResults(null, false, "Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Posts to Officer/Create. Unlike login, logout and password change, a non-success HTTP
        /// status is reported with the generic network message, so the status text is not shown.
        /// </summary>
        public async void CreateOfficer(IServiceDelegate<OfficerCreateResponse> serviceDel, OfficerCreateRequest request)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 0, 180);

                    client.BaseAddress = new Uri(AppConstants.ServiceURL);
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    var res = await client.PostAsync(string.Format("Officer/Create"),
                                             new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));

                    if (res != null && res.IsSuccessStatusCode)
                    {
                        var apiCallResult = res.Content.ReadAsStringAsync();

                        ResponseModel<OfficerCreateResponse> response = new ResponseModel<OfficerCreateResponse>();
                        response = JsonConvert.DeserializeObject<ResponseModel<OfficerCreateResponse>>(apiCallResult.Result.ToString());

                        if (response.Data != null)
                        {
                            serviceDel.HandleServiceResults(response.Data, response.Result.Success, response.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, response.Result.Error);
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
        /// <summary>
        /// Posts to Officer/Update, serializing the same OfficerCreateRequest type that
        /// CreateOfficer sends, and reads back an OfficerUpdateResponse. Error handling matches
        /// CreateOfficer.
        /// </summary>
        public async void UpdateOfficer(IServiceDelegate<OfficerUpdateResponse> serviceDel, OfficerCreateRequest request)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 0, 180);

                    client.BaseAddress = new Uri(AppConstants.ServiceURL);
                    client.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    var res = await client.PostAsync(string.Format("Officer/Update"),
                                             new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));

                    if (res != null && res.IsSuccessStatusCode)
                    {
                        var apiCallResult = res.Content.ReadAsStringAsync();

                        ResponseModel<OfficerUpdateResponse> response = new ResponseModel<OfficerUpdateResponse>();
                        response = JsonConvert.DeserializeObject<ResponseModel<OfficerUpdateResponse>>(apiCallResult.Result.ToString());

                        if (response.Data != null)
                        {
                            serviceDel.HandleServiceResults(response.Data, response.Result.Success, response.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, response.Result.Error);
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
            catch (Exception e)
            {
                Crashes.TrackError(e);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }
    }
}
