/*
 * A client product with its id, display text and agreement text, plus a reply that wraps a
 * sequence of products.
 */
using System;
using System.Collections.Generic;

namespace FennoMex.ServiceModel.Model
{
    public class ProductResponse
    {
        public IEnumerable<Product> Products { get; set; }
    }

    public class Product
    {
        public System.Guid ClientProductId { get; set; }

        public string DisplayText { get; set; }

        public string Agreement {get ;set;}
    }
}
