/*
 * Reply that wraps a sequence of Document records.
 */
using System.Collections.Generic;

namespace FennoMex.ServiceModel.Model
{
    public class DocumentResponse
    {
        public IEnumerable<Document> Documents { get; set; }
    }
}
