/*
 * Forwards user login and OTP sending to a new UserAccountServiceClient per call, in plain and
 * Self forms, handing the caller's delegate and request straight through. Responses, such as the
 * OTPResponse, come back only through that delegate. Nothing here stores them in Shared, and any
 * exception is rethrown.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;


namespace FennoMex.BusinessLogic
{
    public class UserAccountController
    {
        public void ProcessUserLogin(IServiceDelegate<UserResponse> loginResponse, UserLoginRequest request)
        {
            try
            {
                new UserAccountServiceClient().LoginUser(loginResponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The OTPRequest is sent as passed; it is not taken from Shared.OTPRequest.
        /// </summary>
        public void ProcessSendOTP(IServiceDelegate<OTPResponse> OTPresponse, OTPRequest request)
        {
            try
            {
                new UserAccountServiceClient().SendOTP(OTPresponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same request and response types as ProcessUserLogin; only the service operation
        /// called differs.
        /// </summary>
        public void ProcessUserLoginSelf(IServiceDelegate<UserResponse> loginResponse, UserLoginRequest request)
        {
            try
            {
                new UserAccountServiceClient().LoginUserSelf(loginResponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ProcessSendOTPSelf(IServiceDelegate<OTPResponse> OTPresponse, OTPRequest request)
        {
            try
            {
                new UserAccountServiceClient().SendOTPSelf(OTPresponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
