/*
 * Requests products for a client ID from a new ProductServiceClient, through either GetProducts or
 * GetProductsSelf. The ProductResponse is delivered to the caller's delegate, and any exception is
 * rethrown to the caller.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;

namespace FennoMex.BusinessLogic
{
    public class ProductController
    {
        /// <summary>
        /// clientId is passed as given, including null or empty.
        /// </summary>
        public void ReturnProducts(IServiceDelegate<ProductResponse> serviceDelegate,string clientId)
        {
            try
            {
                new ProductServiceClient().GetProducts(serviceDelegate, clientId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReturnProductsSelf(IServiceDelegate<ProductResponse> serviceDelegate, string clientId)
        {
            try
            {
                new ProductServiceClient().GetProductsSelf(serviceDelegate, clientId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
