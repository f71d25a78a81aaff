/*
 * Signs users in and sends one-time passwords through the user service, against either the
 * AppConstants or the AppConstantsSelfEnrol base address. Each method builds its own HttpClient
 * with a 180-second timeout, posts its request as UTF-8 JSON, and turns the reply into a call on
 * the supplied IServiceDelegate. A readable body is deserialized into ResponseModel<T>, and its
 * Data and Result decide the payload and success flag. Non-success statuses report the HTTP reason
 * phrase, while exceptions go to App Center crash tracking and report a generic network message.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using FennoMex.Common;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Model.Base;
using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;
namespace FennoMex.ServiceModel.Operations
{
    /// <summary>
    /// Holds no state; the "Self" methods differ from their counterparts only in the base address.
    /// </summary>
    public class UserAccountServiceClient
    {

        /// <summary>
        /// Async void, so the outcome is visible only through serviceDel; the caller cannot await
        /// completion or catch errors.
        /// </summary>
        public async void LoginUser(IServiceDelegate<UserResponse> serviceDel, UserLoginRequest loginModel)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    // 180 seconds, three times the limit used by the enrolment and person clients.
                    // Exceeding it throws into the catch.
                    handler.Timeout = new TimeSpan(0, 0, 180);
                    handler.BaseAddress = new Uri(AppConstants.ServiceURL);
                    // No Authorization header is set here, unlike SendOTP, so the login request
                    // goes out with only the Accept and content headers.
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var response = await handler.PostAsync(string.Format("User/Login"),
                        new StringContent(JsonConvert.SerializeObject(loginModel), Encoding.UTF8, "application/json"));


                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<UserResponse> resp = new ResponseModel<UserResponse>();
                        // A body that deserializes to null, or one lacking Result, makes the
                        // member accesses below throw, which ends in the catch with the generic
                        // message.
                        resp = JsonConvert.DeserializeObject<ResponseModel<UserResponse>>(result.Result.ToString());

                        if (resp.Data != null)
                        {
                            // Forwards the server's Success and Error unchanged, so the delegate
                            // can receive user data alongside a false flag.
                            serviceDel.HandleServiceResults(resp.Data, resp.Result.Success, resp.Result.Error);
                            return;
                        }
                        else
                        {
                            // Null Data always reports false, whatever Success the server sent,
                            // while keeping the server's error text.
                            serviceDel.HandleServiceResults(null, false, resp.Result.Error);
                            return;
                        }

                    }
                    else
                    {
                        // For example, a 401 reply with reason "Unauthorized" yields "Unable to
                        // log you in: Unauthorized".
                        serviceDel.HandleServiceResults(null, false, "Unable to log you in: " + response.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                // Records the exception through App Center Crashes before telling the delegate. If
                // the delegate threw earlier in this method, it is called again here.
                Crashes.TrackError(exc);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }

        /// <summary>
        /// Same flow as LoginUser, but it sends the AppConstants authorization header and uses the
        /// User/SendOTP path.
        /// </summary>
        public async void SendOTP(IServiceDelegate<OTPResponse> serviceDel, OTPRequest oTPRequest)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 180);
                    handler.BaseAddress = new Uri(AppConstants.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    var response = await handler.PostAsync(string.Format("User/SendOTP"),
                        new StringContent(JsonConvert.SerializeObject(oTPRequest), Encoding.UTF8, "application/json"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<OTPResponse> resp = new ResponseModel<OTPResponse>();
                        resp = JsonConvert.DeserializeObject<ResponseModel<OTPResponse>>(result.Result.ToString());

                        if (resp.Data != null)
                        {
                            serviceDel.HandleServiceResults(resp.Data, resp.Result.Success, resp.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, resp.Result.Error);
                            return;
                        }

                    }
                    else
                    {
                        serviceDel.HandleServiceResults(null, false, "Unable to send OTP: " + response.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }


        #region Self

        /// <summary>
        /// Identical to LoginUser except that requests go to the self-enrolment service URL; it
        /// also sends no Authorization header.
        /// </summary>
        public async void LoginUserSelf(IServiceDelegate<UserResponse> serviceDel, UserLoginRequest loginModel)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 180);
                    // Only the base address changes; the path, timeout and response handling match
                    // LoginUser.
                    handler.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var response = await handler.PostAsync(string.Format("User/Login"),
                        new StringContent(JsonConvert.SerializeObject(loginModel), Encoding.UTF8, "application/json"));


                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<UserResponse> resp = new ResponseModel<UserResponse>();
                        resp = JsonConvert.DeserializeObject<ResponseModel<UserResponse>>(result.Result.ToString());

                       

                        if (resp.Data != null)
                        {
                            serviceDel.HandleServiceResults(resp.Data, resp.Result.Success, resp.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, resp.Result.Error);
                            return;
                        }

                    }
                    else
                    {
                        serviceDel.HandleServiceResults(null, false, "Unable to log you in: " + response.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }

        /// <summary>
        /// Identical to SendOTP except for the base address. The token still comes from
        /// AppConstants, not AppConstantsSelfEnrol.
        /// </summary>
        public async void SendOTPSelf(IServiceDelegate<OTPResponse> serviceDel, OTPRequest oTPRequest)
        {
            try
            {
                using (var handler = new HttpClient())
                {
                    handler.Timeout = new TimeSpan(0, 0, 180);
                    handler.BaseAddress = new Uri(AppConstantsSelfEnrol.ServiceURL);
                    handler.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    handler.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AppConstants.AuthType, AppConstants.AuthToken);
                    var response = await handler.PostAsync(string.Format("User/SendOTP"),
                        new StringContent(JsonConvert.SerializeObject(oTPRequest), Encoding.UTF8, "application/json"));

                    if (response != null && response.IsSuccessStatusCode)
                    {
                        var result = response.Content.ReadAsStringAsync();

                        ResponseModel<OTPResponse> resp = new ResponseModel<OTPResponse>();
                        resp = JsonConvert.DeserializeObject<ResponseModel<OTPResponse>>(result.Result.ToString());

                        if (resp.Data != null)
                        {
                            serviceDel.HandleServiceResults(resp.Data, resp.Result.Success, resp.Result.Error);
                            return;
                        }
                        else
                        {
                            serviceDel.HandleServiceResults(null, false, resp.Result.Error);
                            return;
                        }

                    }
                    else
                    {
                        serviceDel.HandleServiceResults(null, false, "Unable to send OTP: " + response.ReasonPhrase);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                Crashes.TrackError(exc);
                serviceDel.HandleServiceResults(null, false, PopupMessage.GenericNetworkErrorMessage);
            }
        }

        #endregion
    }
}
