/*
 * Declares QRCode and Arquivo as string properties, with two calls that take no parameters and
 * each return a string.
 */
using Newtonsoft.Json;
using System.IO.Compression;

namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeQRCode
    {
        string QRCode { get; set; }
        string Arquivo { get; set; }

        string GetQRCode();
        string GetStringUnzipBase64();
    }
}
