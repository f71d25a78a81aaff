/*
 * A client's id and name, plus a reply that wraps a sequence of clients.
 */
using System;
using System.Collections.Generic;

namespace FennoMex.ServiceModel.Model
{
    public class ClientResponse
    {
        public IEnumerable<Client> Clients { get; set; }
    }

    public class Client
    {
        public System.Guid ClientId { get; set; }

        public string Name { get; set; }
    }
}
