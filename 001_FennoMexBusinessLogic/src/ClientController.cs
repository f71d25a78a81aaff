/*
 * Passes client-list requests to a new ClientServiceClient, one per call, and hands over the
 * caller's delegate. Any ClientResponse reaches the caller only through that delegate, and any
 * exception thrown while starting the call propagates out of the catch.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;

namespace FennoMex.BusinessLogic
{
    public class ClientController
    {
        public void ReturnClients(IServiceDelegate<ClientResponse> serviceDelegate)
        {
            try
            {
                new ClientServiceClient().GetClients(serviceDelegate);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReturnClientsSelf(IServiceDelegate<ClientResponse> serviceDelegate)
        {
            try
            {
                new ClientServiceClient().GetClientsSelf(serviceDelegate);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
