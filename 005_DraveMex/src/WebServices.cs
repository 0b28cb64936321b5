/*
 * Sends requests to remote HTTP endpoints and returns the response body as a string. Get and Post
 * handle plain XML or JSON calls with a 60-second default timeout, and SendPost routes JSON
 * through Post. SendRequest, SendRequestString and SendRequestAsync post a SOAP envelope with a
 * client certificate and a 2-second default timeout. Get, Post and the two synchronous certificate
 * senders widen the process-wide ServicePointManager protocol set before connecting, and every try
 * block rethrows any failure to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace DraveMex
{
    public static class WebServices
    {
        #region [ Utils HTTP ]

        /// <summary>
        /// Reads the whole response body as a string. isXml only picks the Content-Type header, and
        /// a timeOut of zero or less becomes 60000 ms.
        /// </summary>
        public static string Get(string url, int timeOut = 60000, bool isXml = true)
        {
            // The |= keeps protocols that are already enabled, and it changes the setting for
            // every later request in the process, not just this one.
            try
            {
                // Adicionados: Tls11 e Tls12                
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                var req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.Timeout = timeOut <= 0 ? 60000 : timeOut;
                if (!isXml)
                {
                    req.ContentType = "application/json;charset=utf-8";
                }
                else
                {
                    req.ContentType = "application/soap+xml;charset=utf-8";
                }
                req.Method = "GET";
                // GetResponse throws WebException for error status codes, and the catch passes it
                // on to the caller.
                StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream());
                return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts body and returns the response text. A timeOut of zero or less becomes 60000 ms,
        /// and isXml false sends application/json with no charset parameter.
        /// </summary>
        public static string Post(string url, string body, int timeOut = 60000, bool isXml = true)
        {
            try
            {
                // Adicionados: Tls11 e Tls12
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.Timeout = timeOut <= 0 ? 60000 : timeOut;
                // ContentLength is the UTF-8 byte count, not the character count; for example "é"
                // is one character but two bytes. StreamWriter over a stream writes UTF-8 without
                // a byte-order mark, so the bytes sent match this length.
                req.ContentLength = Encoding.UTF8.GetBytes(body).Length;
                if (!isXml)
                {
                    req.ContentType = "application/json";
                }
                else
                {
                    req.ContentType = "application/soap+xml";
                }
                req.Method = "POST";
                // Closing flushes the writer; without it the request stream would hold fewer bytes
                // than ContentLength when GetResponse runs.
                var sw = new StreamWriter(req.GetRequestStream());
                sw.Write(body);
                sw.Close();

                // Closing the response gives its connection back to the pool; left open, a later call
                // to the same host waits for a free connection until it times out.
                using (var resp = req.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream()))
                    return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion [ Utils HTTP ]


        #region [ Utils NFSe ]
        
        /// <summary>
        /// Submits a batch through NfseWSService.RecepcionarLoteRpsSincrono with a fixed version
        /// 2.02 header and a data message read from a file, then returns the reply's return field.
        /// </summary>
        public static string SendRequestApiacasMT(string xml)
        {
            nfseBetha.NfseWSService nfseWSService = new nfseBetha.NfseWSService();

            var service = new nfseBetha.RecepcionarLoteRpsSincrono();
            service.nfseCabecMsg = @"<cabecalho xmlns=""http://www.betha.com.br/e-nota-contribuinte-ws"" versao=""2.02""><versaoDados>2.02</versaoDados></cabecalho>";
            service.nfseDadosMsg = File.ReadAllText(@"D:\VeltatecAPI\NFSe\11222333000181\Assinada\11222333000181_RPS_1_1.xml");

            var result = nfseWSService.RecepcionarLoteRpsSincrono(service);

            return result.@return;
        }

        /// <summary>
        /// Does all its network work synchronously and wraps the finished text in Task.FromResult,
        /// so the returned task is already complete and the calling thread blocks for the whole
        /// request. A timeOut of zero becomes 2000 ms, and the body is sent as text/xml.
        /// </summary>
        public static async Task<string> SendRequestAsync(XmlDocument xmlEnvelop, X509Certificate2 certificadoDigital, string url, int timeOut)
        {
            try
            {
                string envio = xmlEnvelop.InnerXml;

                var req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.Timeout = timeOut == 0 ? 2000 : timeOut;
                req.ContentLength = Encoding.UTF8.GetBytes(envio).Length;
                req.ClientCertificates.Add(certificadoDigital);

                req.ContentType = "text/xml;charset=utf-8";
                req.Method = "POST";

                var sw = new StreamWriter(req.GetRequestStream());
                sw.Write(envio);
                sw.Close();

                var sr = new StreamReader(req.GetResponse().GetResponseStream());

                return await Task.FromResult(sr.ReadToEnd());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends Json as application/json through Post; the default timeOut of 0 becomes Post's
        /// 60000 ms.
        /// </summary>
        public static string SendPost(string Json, string url, int timeOut = 0)
        {
            try
            {
                return Post(url, Json, timeOut, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the envelope's InnerXml with the certificate attached. A timeOut of zero becomes
        /// 2000 ms, and any other value is used as given. isTypeAppXml false sends text/xml (the
        /// SOAP 1.1 type), and true sends application/soap+xml (SOAP 1.2).
        /// </summary>
        public static string SendRequest(XmlDocument xmlEnvelop, X509Certificate2 certificadoDigital, string url, int timeOut = 0, bool isTypeAppXml = false, string pSenha = "")
        {
            try
            {
                // Adicionados: Tls11 e Tls12
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var envio = xmlEnvelop.InnerXml;

                var req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.Timeout = timeOut == 0 ? 2000 : timeOut;
                req.ContentLength = Encoding.UTF8.GetBytes(envio).Length;
                // The PIN goes to CertificadoA3.SetPinPrivateKey only when pSenha is not empty and
                // a certificate exists, and this happens before the certificate is added to the
                // request.
                if (!UtilsString.IsEmpty(pSenha))
                    if (certificadoDigital != null)
                        CertificadoA3.SetPinPrivateKey(certificadoDigital, pSenha);

                req.ClientCertificates.Add(certificadoDigital);

                if (!isTypeAppXml)
                {
                    req.ContentType = "text/xml;charset=utf-8";
                }
                else
                {
                    req.ContentType = "application/soap+xml;charset=utf-8";
                }

                req.Method = "POST";

                var sw = new StreamWriter(req.GetRequestStream());
                sw.Write(envio);
                sw.Close();

                var sr = new StreamReader(req.GetResponse().GetResponseStream());
                return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same steps as SendRequest, but the envelope arrives as a string and is sent
        /// unchanged.
        /// </summary>
        public static string SendRequestString(string xmlEnvelop, X509Certificate2 certificadoDigital, string url, int timeOut = 0, bool isTypeAppXml = false, string pSenha = "")
        {
            try
            {
                // Adicionados: Tls11 e Tls12
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var envio = xmlEnvelop;

                var req = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                req.Timeout = timeOut == 0 ? 2000 : timeOut;
                req.ContentLength = Encoding.UTF8.GetBytes(envio).Length;
                if (!UtilsString.IsEmpty(pSenha))
                    if (certificadoDigital != null)
                        CertificadoA3.SetPinPrivateKey(certificadoDigital, pSenha);

                req.ClientCertificates.Add(certificadoDigital);

                if (!isTypeAppXml)
                {
                    req.ContentType = "text/xml;charset=utf-8";
                }
                else
                {
                    req.ContentType = "application/soap+xml;charset=utf-8";
                }

                req.Method = "POST";

                var sw = new StreamWriter(req.GetRequestStream());
                sw.Write(envio);
                sw.Close();

                var sr = new StreamReader(req.GetResponse().GetResponseStream());

                return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion [ Utils NFSe ]
    }
}
