/*
 * Forwards document requests to a new DocumentServiceClient created on each call. The methods
 * return void, so results arrive only through the IServiceDelegate the caller supplies. The Self
 * variants call the matching Self operations on the same client type with the same arguments.
 * Every catch rethrows the exception it caught, so callers see service-client failures directly.
 */
using System;
using FennoMex.ServiceModel;
using FennoMex.ServiceModel.Model;
using FennoMex.ServiceModel.Operations;

namespace FennoMex.BusinessLogic
{
    public class DocumentController
    {
        /// <summary>
        /// Calls GetDocuments, passing sessionId and personId through as given; the delegate is
        /// typed for ClientResponse.
        /// </summary>
        public void ReturnProducts(IServiceDelegate<ClientResponse> serviceDelegate, string sessionId,string personId)
        {
            try
            {
                new DocumentServiceClient().GetDocuments(serviceDelegate,sessionId, personId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void CreateDocument(IServiceDelegate<DocumentResponse> serviceDelegate, DocumentRequest docRequest)
        {
            try
            {
                new DocumentServiceClient().CreateDocument(serviceDelegate, docRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReturnProductsSelf(IServiceDelegate<ClientResponse> serviceDelegate, string sessionId, string personId)
        {
            try
            {
                new DocumentServiceClient().GetDocumentsSelf(serviceDelegate, sessionId, personId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void CreateDocumentSelf(IServiceDelegate<DocumentResponse> serviceDelegate, DocumentRequest docRequest)
        {
            try
            {
                new DocumentServiceClient().CreateDocumentSelf(serviceDelegate, docRequest);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
