/*
 * Wraps officer account operations: login, logout, password change, and creating or updating an
 * officer. Each one creates a new OfficerAccountServiceClient and passes the caller's typed
 * delegate and request object straight through. Nothing is validated or stored here; the delegate
 * is the only route back to the caller, and any exception thrown while starting the call
 * propagates out of the catch.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;

namespace FennoMex.BusinessLogic
{
    public class OfficerAccountController
    {
        /// <summary>
        /// Nothing in this method writes Shared.CurrentUser, which has the same LoginResponse type
        /// and is read by ValidatePassword, so any storing must happen where the response is
        /// handled.
        /// </summary>
        public void ProcessUserLogin(IServiceDelegate<LoginResponse> loginResponse,  LoginRequest request)
        {
            try
            {
                new OfficerAccountServiceClient().LoginUser(loginResponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ProcessUserLogout(IServiceDelegate<SessionResponse> logoutResponse, SessionRequest request)
        {
            try
            {
                new OfficerAccountServiceClient().LogoutUser(logoutResponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ChangeUserPassword(IServiceDelegate<ChangePasswordResponse> serviceDel, ChangePasswordRequest request)
        {
            try
            {
                new OfficerAccountServiceClient().ChangeUserPassword(serviceDel, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void CreateOfficer(IServiceDelegate<OfficerCreateResponse> createOfficerResponse, OfficerCreateRequest request)
        {
            try
            {
                new OfficerAccountServiceClient().CreateOfficer(createOfficerResponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes the same OfficerCreateRequest type as CreateOfficer, but the delegate receives an
        /// OfficerUpdateResponse.
        /// </summary>
        public void UpdateOfficer(IServiceDelegate<OfficerUpdateResponse> updateOfficerResponse, OfficerCreateRequest request)
        {
            try
            {
                new OfficerAccountServiceClient().UpdateOfficer(updateOfficerResponse, request);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
