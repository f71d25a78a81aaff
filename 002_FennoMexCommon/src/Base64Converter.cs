/*
 * Static pass-throughs to Convert's Base64 methods. Decoding reverses encoding, and malformed or
 * null input makes the Convert call throw instead of returning a value.
 */
using System;


namespace FennoMex.Common
{
    public class Base64Converter
    {
        public static string EncodeBytesTo64(byte[] toEncodeAsBytes)
        {           
            string returnValue =
                System.Convert.ToBase64String(toEncodeAsBytes);            
            return returnValue;
        }
        public static byte[] DecodeBytesFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes =
                System.Convert.FromBase64String(encodedData);           
            return encodedDataAsBytes;
        }
    }
}
