/*
 * Builds Content-Type header values for HTTP requests.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.XPath;
using static System.Net.WebRequestMethods;

#region [REFERÊNCIAS]

#endregion [REFERÊNCIAS]

namespace DraveMex
{
    public static class ExtContentType
    {
        /// <summary>
        /// Appends charset and action parameters only when they are given; with both null the type
        /// is used alone. Example: "application/soap+xml", UTF-8 and "urn:op" give
        /// application/soap+xml; charset=utf-8; action="urn:op".
        /// </summary>
        internal static void ComposeContentType(this HttpWebRequest http, string contentType, Encoding encoding, string action)
        {
            if (encoding == null && action == null)
            {
                http.ContentType = contentType;
                return;
            }

            var ContentType = new StringBuilder(contentType);

            if (encoding != null)
            {
                ContentType.Append("; charset=");
                ContentType.Append(encoding.WebName);
            }

            if (action != null)
            {
                ContentType.Append("; action=\"");
                ContentType.Append(action);
                ContentType.Append("\"");
            }

            http.ContentType = ContentType.ToString();
        }
    }
}
