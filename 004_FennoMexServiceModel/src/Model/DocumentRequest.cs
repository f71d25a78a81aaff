/*
 * Uploads one document image of a given kind, tied to an optional session and an optional person.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    public class DocumentRequest
    {

        public Guid? SessionId { get; set; }

        public DocumentTypes DocumentType { get; set; }

        public byte[] ImageData { get; set; }

        public Guid? PersonId { get; set; }

        public bool IsLogin { get; set; }
    }
}
