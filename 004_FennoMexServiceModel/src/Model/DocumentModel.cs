/*
 * Document kinds and the stored document record, which holds image bytes, a seal state and its
 * kind kept as a raw byte.
 */
using System;

namespace FennoMex.ServiceModel.Model
{
    /// <summary>
    /// Byte-backed; values are not in declaration order.
    /// </summary>
    public enum DocumentTypes : byte
    {
        None = 0,
        Officer = 1,
        User = 8,
        GreenIdBook = 2,
        SmartIdCard = 3,
        Passport = 4,
        Agreement = 5,
        Person = 6,
        AccountOpening = 7,
        Other = 9
    };

    public class Document
    {
        public System.Guid DocumentId { get; set; }

        /// <summary>
        /// Holds a DocumentTypes value as its byte, since the enum is byte-backed; cast it to read
        /// it as a kind.
        /// </summary>
        public byte DocumentType { get; set; }

        public byte[] ImageData { get; set; }

        public bool SealBroken { get; set; }
    }
}
