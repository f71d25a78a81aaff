/*
 * Starts self-enrolment by sending whatever request is currently held in
 * Shared.SelfEnrolmentRequest, so callers must fill that property first; the response goes to the
 * delegate.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;

namespace FennoMex.BusinessLogic
{
    public class SelfEnrolmentController
    {
        public void ProcessUserEnrolment(IServiceDelegate<SelfEnrolmentResponse> serviceDel)
        {
            try
            {
                new SelfEnrolmentServiceClient().SelfEnrolUser(serviceDel, Shared.SelfEnrolmentRequest);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
