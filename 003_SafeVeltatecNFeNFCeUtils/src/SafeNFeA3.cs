/*
 * Runs Brazilian electronic invoice (NFe) web service operations, signed and sent with an A3
 * certificate picked by its serial number, for a COM client. The caller sets the public
 * properties, then calls rsPostA3, which loads the state's endpoint URLs into urlsNFe and hands
 * json to the operation named by action. Each operation deserializes its own request model, fills
 * a SOAP template read from a .cfg file by replacing {?name} placeholders, and for events and
 * voiding signs the inner element before wrapping it in a second envelope. It then posts through
 * WebServices.SendRequest and reads cStat, xMotivo and nProt from the response root. Every
 * operation returns serialized JSON whose status, description and Base64 XML report the outcome.
 * The first two characters of cMunicipio act as the state code in every request and in the URL
 * lookup, so they must be set before any call.
 */
using DraveMex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;

namespace SafeVeltatecNFeNFCeUtils
{
    /// <summary>
    /// Exposed to COM under this ProgId; with ClassInterfaceType.None no class interface is
    /// generated, so COM clients reach the members through ISafeNFeA3.
    /// </summary>
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeNFeA3")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SafeNFeA3 : ISafeNFeA3
    {
        //============================================================================
        //====================== SERVICOS WEB PARA NFE ===============================
        //============================================================================
        public string cpfCnpj { get; set; }
        /// <summary>
        /// Only its first two characters are used, as cUF or cUFAutor in the templates and as the
        /// key that fConfigURLs matches against each URL entry's cUF.
        /// </summary>
        public string cMunicipio { get; set; }
        public string municipio { get; set; }
        public string uf { get; set; }
        /// <summary>
        /// 1 makes fConfigURLs read the production URL file and any other value the homologation
        /// file; the voiding, invalidation, correction and query templates also receive it as
        /// tpAmb, while the distribution and manifestation requests put "1" there.
        /// </summary>
        public int ambienteNFe { get; set; }
        /// <summary>
        /// Passed to CertificadoA3.FindCertificado in every operation; rsPostA3 throws before doing
        /// anything when it is empty.
        /// </summary>
        public string serialNumber { get; set; }
        /// <summary>
        /// Handed with the certificate both to Certificado2.AssinarXML and to
        /// WebServices.SendRequest.
        /// </summary>
        public string senha { get; set; }
        /// <summary>
        /// Request body that rsPostA3 passes unchanged to the chosen operation; each operation
        /// deserializes it into its own request model.
        /// </summary>
        public string json { get; set; }
        /// <summary>
        /// Compared after ToUpper in rsPostA3, so "cancelar" and "CANCELAR" choose the same
        /// operation.
        /// </summary>
        public string action { get; set; }

        /// <summary>
        /// Starts as a default instance and is replaced by fConfigURLs; the operations that read
        /// NfeAutorizacao, NfeConsulta, NfeRecepcaoEvento or NfeInutilizacao get the state's URLs
        /// only when called through rsPostA3.
        /// </summary>
        private MelvaNo.Models.URLsNFe urlsNFe = new MelvaNo.Models.URLsNFe();

        /// <summary>
        /// Ends with a backslash because template and URL file names are appended to it directly.
        /// </summary>
        public const String PathCfg = @"C:\Alpha\Dlls\NFe\";
        public const String folderEmpresa = @"C:\Alpha\NFe\";
        /// <summary>
        /// Holds its own double quotes so the nfeProc interpolation in fEnviarSincronoA3 produces
        /// versao="4.00" without adding quotes.
        /// </summary>
        public const String versaoNFe = "\"4.00\"";
        /// <summary>
        /// Quoted for the same reason as versaoNFe, to drop straight into the nfeProc xmlns
        /// attribute.
        /// </summary>
        public const String xmlnsNFe = "\"http://www.portalfiscal.inf.br/nfe\"";

        /// <summary>
        /// Asks the distribution service for one document by access key, unzips the returned docZip
        /// entries and returns the last one Base64 encoded; when an entry lacks nfeProc it stops
        /// and asks the caller to manifest first.
        /// </summary>
        public string fDownloadDestinadasA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprDownloadDestinadaReq req = new MelvaNo.Models.OprDownloadDestinadaReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprDownloadDestinadaReq>(pJson);

                //Valida Entrada
                if (UtilsString.IsEmpty(req.chNFe))
                {
                    // Validation failures are thrown rather than returned as status -1, so the
                    // caller sees an exception.
                    throw new InvalidOperationException("Chave em branco !");
                }

                MelvaNo.Models.OprDownloadDestinadaResp result = new MelvaNo.Models.OprDownloadDestinadaResp();

                string xmlErro = "";
                // Name of the response element the helper pulls out of the raw SOAP reply; a null
                // result means the reply did not contain it.
                string rootRetorno = "retDistDFeInt";

                String cStat = "";
                String retornoXML = "";
                string folderEmpresa = "";

                // This template must contain the {?xmlString} placeholder that receives the
                // serialized distDFeInt.
                string arqCFG = PathCfg + "EnvSoapDistribuicaoDFe.cfg";

                if (UtilsString.IsEmpty(folderEmpresa))
                {
                    folderEmpresa = "";
                }

                string xmlString = "";
                string xmlEnvio = "";

                MelvaNo.Models.distDFeInt distDFeInt1 = new MelvaNo.Models.distDFeInt();
                distDFeInt1.tpAmb = "1";
                // cUFAutor is the two-character prefix of cMunicipio, e.g. "3512345" gives "35".
                distDFeInt1.cUFAutor = UtilsString.Left(cMunicipio.ToString(), 2);
                distDFeInt1.CNPJ = cpfCnpj;

                distDFeInt1.consChNFe = new MelvaNo.Models.consChNFe();
                // Filling consChNFe asks for one document by key; fBuscarDestinadasA3 fills
                // distNSU instead to page by NSU.
                distDFeInt1.consChNFe.chNFe = req.chNFe;

                // Serializes the distDFeInt model to the XML text that is spliced into the SOAP
                // template.
                xmlString = DraveMex.NFe.NFeUtils.fGetStrXML(typeof(MelvaNo.Models.distDFeInt), distDFeInt1);

                xmlEnvio = Files.ReaderFileTxt(arqCFG);
                xmlEnvio = xmlEnvio.Replace("{?xmlString}", xmlString);
                // Special characters are handled over the whole envelope after the splice, so the
                // serialized payload and the template text get the same treatment.
                xmlEnvio = UtilsFormater.FormatCaracteresEspeciais(xmlEnvio);


                XmlDocument doc = new XmlDocument();
                // Parsing here makes a malformed template or payload throw XmlException before any
                // certificate lookup or network call.
                doc.LoadXml(xmlEnvio);

                if (!UtilsString.IsEmpty("https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx"))
                {
                    // The certificate is looked up again on every call; nothing is cached between
                    // operations.
                    X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);
                    retornoXML = WebServices.SendRequest(doc, certificado, "https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx", 30000, true, senha);
                }

                // Both a missing reply and a reply without retDistDFeInt lead to the "no response"
                // branch below.
                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, rootRetorno);

                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    xmlErro = "";
                    String xMotivo = "";
                    // GetElementsByTagName searches the whole document, so only the first cStat in
                    // document order is read.
                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }
                    if (!UtilsString.IsEmpty(cStat))
                    {
                        // 138 is the only status accepted here; any other non-empty value puts
                        // code and reason into xmlErro. An empty cStat also leaves xmlErro empty,
                        // so it falls through to the success branch with status 1.
                        if (cStat != "138")
                        {
                            xmlErro += cStat;
                            xmlErro += " " + xMotivo;
                        }
                    }

                    if (!UtilsString.IsEmpty(xmlErro))
                    {
                        result.status = -1;
                        result.descricao = xmlErro.Trim();
                    }
                    else
                    {
                        xmlErro += cStat;
                        xmlErro += " " + xMotivo;
                        result.status = 1;
                        result.descricao = cStat + " " + xMotivo;

                        //Busca NFe Destinada do XML de Retorno
                        string _docZip = "";
                        // The lot is extracted from the same raw reply, separately from the status
                        // root read above.
                        XmlDocument XmlRetorno2 = (XmlDocument)XML.GetXmlDocTagName(retornoXML, "loteDistDFeInt");

                        if (XmlRetorno2 != null)
                        {
                            // Only direct children of loteDistDFeInt are visited; each docZip
                            // overwrites _docZip, so the last one is kept unless an earlier one
                            // triggers the early return.
                            foreach (XmlNode _node in XmlRetorno2.DocumentElement.ChildNodes)
                            {
                                if (_node.Name == "docZip")
                                {
                                    _docZip = UtilsString.ToStringUnzipBase64(_node.InnerText);

                                    // Both sides are upper-cased, so the check for an nfeProc
                                    // start tag ignores case; any entry without it, such as a
                                    // summary, ends the call with status -1.
                                    if (_docZip.ToUpper().IndexOf("<nfeProc".ToUpper()) == -1)
                                    {
                                        result.status = -1;
                                        result.descricao = "Favor Manifestar o Documento !";
                                        return Newtonsoft.Json.JsonConvert.SerializeObject(result);
                                    }
                                }
                            }
                        }

                        // When there is no lot or no docZip child, result.xml is built from an
                        // empty string while status stays 1.
                        result.xml = UtilsFormater.ToBase64String(_docZip);
                    }
                }
                else
                {
                    result.status = -1;
                    result.descricao = "Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                // Every exception, including the validation throws above, reaches the caller; the
                // method never turns one into a status -1 JSON.
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Works offline: decodes a Base64 distribution reply, builds one log record per docZip
        /// entry and returns the list as Base64 JSON; nothing is sent to a web service.
        /// </summary>
        public string fTratarDestinadasA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprTratarDestinadaReq req = new MelvaNo.Models.OprTratarDestinadaReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprTratarDestinadaReq>(pJson);

                List<MelvaNo.Models.OprDFeTratadaLog> listDFe = new List<MelvaNo.Models.OprDFeTratadaLog>();

                MelvaNo.Models.OprTratarDestinadaResp result = new MelvaNo.Models.OprTratarDestinadaResp();

                // req.XML is decoded from Base64 and must yield a document containing
                // loteDistDFeInt; when it does not, the loop is skipped and the method still
                // returns status 1 with an empty list.
                string xmlArquivo = UtilsFormater.ToStringBase64(req.XML);
                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(xmlArquivo, "loteDistDFeInt");

                //Busca NFe Destinada do XML de Retorno
                if (XmlRetorno != null)
                {
                    string _docZip = "";
                    foreach (XmlNode _node in XmlRetorno.DocumentElement.ChildNodes)
                    {
                        if (_node.Name == "docZip")
                        {
                            // Every docZip must carry an NSU attribute; without it
                            // Attributes["NSU"] is null and reading Value throws.
                            decimal NSU = UtilsFormater.ToDecimal(_node.Attributes["NSU"].Value);
                            _docZip = UtilsString.ToStringUnzipBase64(_node.InnerText);
                            XmlDocument XmlRetornoNFe = new XmlDocument();
                            // Each unzipped entry must be well-formed XML, otherwise LoadXml
                            // throws and the whole batch fails.
                            XmlRetornoNFe.LoadXml(_docZip);
                            // chNFe is required: with no such element Item(0) is null and
                            // InnerText throws, aborting every record.
                            string chaveNFe = XmlRetornoNFe.GetElementsByTagName("chNFe").Item(0).InnerText;

                            MelvaNo.Models.OprDFeTratadaLog rDFe = new MelvaNo.Models.OprDFeTratadaLog();
                            rDFe.cCliente = 0;
                            rDFe.CpfCnpj = cpfCnpj;
                            rDFe.Data = DateTime.Now;
                            // The model, series and number come from fixed positions in the key:
                            // characters 20-21, 22-24 and 25-33 (0-based). A key whose 0-based
                            // characters 20 onward read "55" "001" "000001234" gives model "55",
                            // series "001" and number "000001234" before ToDecimal.
                            rDFe.Modelo = fGetModeloChave(chaveNFe);

                            rDFe.Serie = UtilsFormater.ToDecimal(fGetSerieChave(chaveNFe));
                            rDFe.Numero = UtilsFormater.ToDecimal(fGetNumeroChave(chaveNFe));
                            rDFe.NSU = NSU;
                            // Takes the first CNPJ element in document order and has no null
                            // guard, so an entry without CNPJ throws.
                            rDFe.CNPJ = XmlRetornoNFe.GetElementsByTagName("CNPJ").Item(0).InnerText;
                            // xNome, IE and vNF are optional: each is read only when present and
                            // otherwise left at the model's default.
                            if (XmlRetornoNFe.GetElementsByTagName("xNome").Item(0) != null)
                            {
                                rDFe.Nome = XmlRetornoNFe.GetElementsByTagName("xNome").Item(0).InnerText;
                            }
                            if (XmlRetornoNFe.GetElementsByTagName("IE").Item(0) != null)
                            {
                                rDFe.IE = XmlRetornoNFe.GetElementsByTagName("IE").Item(0).InnerText;
                            }
                            if (XmlRetornoNFe.GetElementsByTagName("vNF").Item(0) != null)
                            {
                                rDFe.ValorNF = UtilsFormater.ToDecimal(XmlRetornoNFe.GetElementsByTagName("vNF").Item(0).InnerText);
                            }
                            rDFe.Chave = chaveNFe;

                            // Emission date defaults to the current time and is replaced only when
                            // dhEmi exists and Utils.IsDateTime accepts it.
                            rDFe.Emissao = DateTime.Now;
                            if (XmlRetornoNFe.GetElementsByTagName("dhEmi").Item(0) != null)
                            {
                                if (Utils.IsDateTime(XmlRetornoNFe.GetElementsByTagName("dhEmi").Item(0).InnerText))
                                {
                                    rDFe.Emissao = Convert.ToDateTime(XmlRetornoNFe.GetElementsByTagName("dhEmi").Item(0).InnerText);
                                }
                            }

                            // Records carry the configured ambienteNFe, not a value read from the
                            // document.
                            rDFe.cAmbiente = ambienteNFe;
                            rDFe.DFeXML = _docZip;

                            listDFe.Add(rDFe);
                        }
                    }
                }

                result.status = 1;
                result.descricao = "OK";
                // The record list is serialized to JSON and then Base64 encoded into result.json;
                // an empty list still goes out this way.
                result.json = UtilsFormater.ToBase64String(Newtonsoft.Json.JsonConvert.SerializeObject(listDFe));

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Pages the distribution service from the caller's last NSU and returns the whole raw
        /// reply Base64 encoded when the status is 138.
        /// </summary>
        public string fBuscarDestinadasA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprBuscarDestinadaReq req = new MelvaNo.Models.OprBuscarDestinadaReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprBuscarDestinadaReq>(pJson);

                MelvaNo.Models.OprBuscarDestinadaResp result = new MelvaNo.Models.OprBuscarDestinadaResp();

                string xmlErro = "";
                string rootRetorno = "retDistDFeInt";

                String cStat = "";
                String retornoXML = "";
                string folderEmpresa = "";

                string arqCFG = PathCfg + "EnvSoapDistribuicaoDFe.cfg";

                // rDFeBusca gathers the queried NSU and the ultNSU and maxNSU from the reply.
                MelvaNo.Models.OprDFeBuscaLog rDFeBusca = new MelvaNo.Models.OprDFeBuscaLog();
                rDFeBusca.cCliente = 0;
                rDFeBusca.CpfCnpj = cpfCnpj;
                rDFeBusca.Data = DateTime.Now;
                rDFeBusca.cAmbiente = ambienteNFe;

                if (UtilsString.IsEmpty(folderEmpresa))
                {
                    folderEmpresa = "";
                }

                string xmlString = "";
                string xmlEnvio = "";

                MelvaNo.Models.distDFeInt distDFeInt1 = new MelvaNo.Models.distDFeInt();
                distDFeInt1.tpAmb = "1";
                distDFeInt1.cUFAutor = UtilsString.Left(cMunicipio.ToString(), 2);
                distDFeInt1.CNPJ = cpfCnpj;

                distDFeInt1.distNSU = new MelvaNo.Models.distNSU();
                // The NSU is left-padded with zeros to 15 characters, e.g. "123" becomes
                // "000000000000123".
                distDFeInt1.distNSU.ultNSU = UtilsString.PadLeftZero(req.ultNSU, 15);

                rDFeBusca.pesqNSU = UtilsFormater.ToDecimal(UtilsString.PadLeftZero(req.ultNSU, 15));

                // Same splice path as fDownloadDestinadasA3: serialize, put into {?xmlString},
                // handle special characters, parse.
                xmlString = DraveMex.NFe.NFeUtils.fGetStrXML(typeof(MelvaNo.Models.distDFeInt), distDFeInt1);

                xmlEnvio = Files.ReaderFileTxt(arqCFG);
                xmlEnvio = xmlEnvio.Replace("{?xmlString}", xmlString);
                xmlEnvio = UtilsFormater.FormatCaracteresEspeciais(xmlEnvio);


                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                if (!UtilsString.IsEmpty("https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx"))
                {
                    X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);
                    retornoXML = WebServices.SendRequest(doc, certificado, "https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx", 30000, true, senha);
                }

                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, rootRetorno);

                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    xmlErro = "";
                    String xMotivo = "";
                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }
                    // ultNSU and maxNSU are taken from the first matching elements in the reply
                    // when present.
                    if (XmlRetorno.GetElementsByTagName("ultNSU").Count > 0)
                    {
                        rDFeBusca.ultNSU = UtilsFormater.ToDecimal(XmlRetorno.GetElementsByTagName("ultNSU").Item(0).InnerText);
                    }
                    if (XmlRetorno.GetElementsByTagName("maxNSU").Count > 0)
                    {
                        rDFeBusca.maxNSU = UtilsFormater.ToDecimal(XmlRetorno.GetElementsByTagName("maxNSU").Item(0).InnerText);
                    }

                    if (!UtilsString.IsEmpty(cStat))
                    {
                        if (cStat != "138")
                        {
                            // The error text starts with a space here and is trimmed when copied
                            // to descricao.
                            xmlErro += " " + cStat;
                            xmlErro += " " + xMotivo;
                        }
                    }

                    if (!UtilsString.IsEmpty(xmlErro))
                    {
                        result.status = -1;
                        result.descricao = xmlErro.Trim();
                    }
                    else
                    {
                        xmlErro += " " + cStat;
                        xmlErro += " " + xMotivo;
                        result.status = 1;
                        result.descricao = cStat + " " + xMotivo;
                        // The full raw reply, loteDistDFeInt included, is returned Base64 encoded,
                        // which is the shape fTratarDestinadasA3 decodes and parses.
                        result.xml = UtilsFormater.ToBase64String(retornoXML);
                    }
                }
                else
                {
                    result.status = -1;
                    result.descricao = "Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Sends a recipient manifestation event: fills and signs an evento, wraps it in the event
        /// envelope, posts it, and reads the result in two levels, first the batch status then the
        /// first retEvento's status.
        /// </summary>
        public string fManifestarA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprManifestarReq req = new MelvaNo.Models.OprManifestarReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprManifestarReq>(pJson);
                if (UtilsString.IsEmpty(req.xJust))
                {
                    // Empty justifications get a default text of 23 characters, which passes the
                    // 15-character check below.
                    req.xJust = "Download NFe Importacao";
                }
                //Verifica se a Justificativa tem pelo menos 15 caracteres
                if (req.xJust.Length < 15)
                {
                    // Justifications of 1 to 14 characters are rejected before any template is
                    // read.
                    throw new InvalidOperationException("Justificativa com menos de 15 caracteres !");
                }

                if (UtilsString.IsEmpty(req.chNFe))
                {
                    throw new InvalidOperationException("Chave em branco !");
                }

                MelvaNo.Models.OprManifestarResp result = new MelvaNo.Models.OprManifestarResp();

                string retornoXML = "";
                string xmlEnvio = "";

                xmlEnvio = Files.ReaderFileTxt(@"C:\Alpha\Dlls\NFe\EnvSoapRecepcaoEvManifestar.cfg");
                xmlEnvio = xmlEnvio.Replace("{?tpAmb}", "1");
                xmlEnvio = xmlEnvio.Replace("{?CNPJ}", cpfCnpj);
                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                // Event fields come from the request as given; string.Replace leaves the template
                // unchanged where a placeholder does not occur.
                xmlEnvio = xmlEnvio.Replace("{?chNFe}", req.chNFe);
                xmlEnvio = xmlEnvio.Replace("{?tpEvento}", req.tpEvento);
                xmlEnvio = xmlEnvio.Replace("{?dhEvento}", req.Data);
                xmlEnvio = xmlEnvio.Replace("{?descEvento}", req.xDescEvento);
                xmlEnvio = xmlEnvio.Replace("{?xJust}", req.xJust);
                xmlEnvio = xmlEnvio.Replace("{?nSeqEvento}", req.nSeqEvento);
                // The sequence is trimmed and padded to two digits, e.g. " 1" becomes "01"; the
                // closing brace keeps {?nSeqEvento} from matching inside {?nSeqEvento00}, so the
                // two replacements do not interfere.
                xmlEnvio = xmlEnvio.Replace("{?nSeqEvento00}", UtilsString.PadLeftZero(req.nSeqEvento.Trim(), 2));
                xmlEnvio = xmlEnvio.Replace("{?idLote}", "1");
                xmlEnvio = UtilsFormater.FormatCaracteresEspeciais(xmlEnvio);


                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                // The parsed document's InnerXml, not the raw template text, is what gets signed.
                string rPost = doc.InnerXml;

                X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);

                // Signing the evento element has to happen before it is embedded in the outer
                // envelope, since the outer template takes the already signed text.
                rPost = Certificado2.AssinarXML(rPost, "evento", certificado, true, true, senha);

                //Envia Manifestação
                xmlEnvio = Files.ReaderFileTxt(@"C:\Alpha\Dlls\NFe\EnvSoapRecepcaoEvento.cfg");

                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?xmlEvento}", rPost);

                doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                // This endpoint is a fixed address, not one loaded by fConfigURLs.
                if (!UtilsString.IsEmpty("https://www.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx"))
                {
                    retornoXML = WebServices.SendRequest(doc, certificado, "https://www.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx", 30000, true, senha);
                }

                string xProt = "";
                string cStat = "";
                String rootRetorno = "retEnvEvento";
                String nProt = "";
                String xMotivo = "";

                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, rootRetorno);


                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    xProt = "";
                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                    {
                        nProt = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                    }

                    // At batch level only 128 is accepted; any other code, including an empty one,
                    // returns status -1 with an untrimmed description that starts with a space.
                    if (cStat != "128")
                    {
                        xProt += " " + cStat;
                        xProt += " " + xMotivo;
                        result.status = -1;
                        result.descricao = xProt;
                    }
                    else
                    {
                        // The document is reloaded with just the first retEvento so the following
                        // lookups read the event's own cStat, xMotivo and nProt instead of the
                        // batch values; when there is no retEvento, Item(0) is null and this
                        // throws.
                        XmlRetorno.LoadXml(XmlRetorno.GetElementsByTagName("retEvento").Item(0).OuterXml);
                        if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                        {
                            cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                        }
                        if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                        {
                            xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                        }
                        if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                        {
                            nProt = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                        }

                        if (!UtilsString.IsEmpty(cStat))
                        {
                            // At event level 135 is the success code; any other non-empty code
                            // becomes the error text, while an empty code counts as success.
                            if (cStat != "135")
                            {
                                xProt += " " + cStat;
                                xProt += " " + xMotivo;
                            }
                        }

                        if (!UtilsString.IsEmpty(xProt))
                        {
                            result.status = -1;
                            result.descricao = xProt.Trim();
                        }
                        else
                        {
                            // On success the event protocol nProt is returned; no XML is included
                            // in this response.
                            result.status = 1;
                            result.descricao = cStat + " " + xMotivo;
                            result.protocolo = nProt;
                        }
                    }

                }
                else
                {
                    result.status = -1;
                    result.descricao = "Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Invalidates a range of invoice numbers: checks the justification and range, builds the
        /// Id, signs inutNFe, posts to the state's invalidation URL and returns the signed request
        /// when the status is 100 or 102.
        /// </summary>
        public string fInutilizarA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprInutilizarReq req = new MelvaNo.Models.OprInutilizarReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprInutilizarReq>(pJson);

                //Verifica se a Justificativa tem pelo menos 15 caracteres
                if (req.xJust.Length < 15)
                {
                    throw new InvalidOperationException("Justificativa com menos de 15 caracteres !");
                }


                //Verifica Faixa de Inutilização
                if (Utils.ToInt32(req.NFIni) > Utils.ToInt32(req.NFFin))
                {
                    throw new InvalidOperationException("Faixa de inutilização inválida !");
                }

                MelvaNo.Models.OprInutilizarResp result = new MelvaNo.Models.OprInutilizarResp();

                string xmlErro = "";
                string retornoXML = "";
                string protNFe = "";

                string xmlEnvio = "";

                string xmlEnvioAssinado = "";

                string rootRetorno = "retInutNFe";

                // The Id joins fixed-width pieces: "ID", the two-character state, Ano, cpfCnpj,
                // Modelo, series padded to 3 and both numbers padded to 9. For cMunicipio
                // "3512345", Modelo "55", Serie "1", NFIni "10" and NFFin "12" it reads "ID35" +
                // Ano + cpfCnpj + "55" + "001" + "000000010" + "000000012".
                string Id = "";
                Id += "ID";
                Id += UtilsString.Left(cMunicipio.ToString(), 2);
                Id += req.Ano;
                Id += cpfCnpj;
                Id += req.Modelo;
                Id += UtilsString.PadLeftZero(req.Serie.Trim(), 3);
                Id += UtilsString.PadLeftZero(req.NFIni.Trim(), 9);
                Id += UtilsString.PadLeftZero(req.NFFin.Trim(), 9);

                // The template's own placeholders take the unpadded request values, while {?Id}
                // takes the padded form built above.
                xmlEnvio = Files.ReaderFileTxt(PathCfg + "EnvSoapInutilizarXML.cfg");
                xmlEnvio = xmlEnvio.Replace("{?tpAmb}", ambienteNFe.ToString());
                xmlEnvio = xmlEnvio.Replace("{?CNPJ}", cpfCnpj);
                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?ano}", req.Ano);
                xmlEnvio = xmlEnvio.Replace("{?mod}", req.Modelo);
                xmlEnvio = xmlEnvio.Replace("{?serie}", req.Serie);
                xmlEnvio = xmlEnvio.Replace("{?nNFIni}", req.NFIni);
                xmlEnvio = xmlEnvio.Replace("{?nNFFin}", req.NFFin);
                xmlEnvio = xmlEnvio.Replace("{?xJust}", req.xJust);
                xmlEnvio = xmlEnvio.Replace("{?Id}", Id);
                xmlEnvio = UtilsFormater.FormatCaracteresEspeciais(xmlEnvio);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                xmlEnvioAssinado = doc.InnerXml;

                X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);

                // Signs the inutNFe element; the signed text is kept both to embed in the envelope
                // and to return on success.
                xmlEnvioAssinado = Certificado2.AssinarXML(xmlEnvioAssinado, "inutNFe", certificado, true, true, senha);

                //Envia Inutilizar
                xmlEnvio = Files.ReaderFileTxt(@"C:\Alpha\Dlls\NFe\EnvSoapInutilizar.cfg");

                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?xmlInutilizacao}", xmlEnvioAssinado);


                doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                // The URL comes from urlsNFe, so this needs rsPostA3 to have run fConfigURLs; with
                // an empty URL nothing is sent and retornoXML stays empty.
                if (!UtilsString.IsEmpty(urlsNFe.NfeInutilizacao))
                {
                    retornoXML = WebServices.SendRequest(doc, certificado, urlsNFe.NfeInutilizacao, 30000, true, senha);
                }

                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, rootRetorno);

                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    xmlErro = "";

                    String cStat = "";
                    String nProt = "";
                    String xMotivo = "";
                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                    {
                        nProt = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                    }

                    // Either 100 or 102 counts as success; any other code is reported after the
                    // "ERRO : " prefix.
                    if (cStat != "100" && cStat != "102")
                    {
                        xmlErro += " " + cStat;
                        xmlErro += " " + xMotivo;

                        result.status = -1;
                        result.descricao = "ERRO : " + xmlErro;
                    }
                    else
                    {
                        result.status = 1;
                        result.descricao = cStat + " " + xMotivo;
                        // On success the Base64 XML is the signed request that was sent, not the
                        // service reply.
                        result.xml = UtilsFormater.ToBase64String(xmlEnvioAssinado);
                        result.protocolo = nProt;
                    }
                }
                else
                {
                    result.status = -1;
                    result.descricao = "ERRO Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Sends a voiding event for an authorized invoice: fills the event template from the
        /// request, signs evento, wraps and posts it to the state's event URL, and applies the same
        /// two-level status check as fManifestarA3.
        /// </summary>
        public string fCancelarA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprCancelarReq req = new MelvaNo.Models.OprCancelarReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprCancelarReq>(pJson);

                //Verifica se a Justificativa tem pelo menos 15 caracteres
                if (req.xJust.Length < 15)
                {
                    throw new InvalidOperationException("Justificativa com menos de 15 caracteres !");
                }

                if (UtilsString.IsEmpty(req.chNFe))
                {
                    throw new InvalidOperationException("Chave em branco !");
                }

                MelvaNo.Models.OprCancelarResp result = new MelvaNo.Models.OprCancelarResp();

                string xmlErro = "";
                string retornoXML = "";
                string protNFe = "";

                string xmlEnvio = "";

                string xmlEnvioAssinado = "";

                string rootRetorno = "retEnvEvento";

                xmlEnvio = Files.ReaderFileTxt(@"C:\Alpha\Dlls\NFe\EnvSoapRecepcaoEvCancelar.cfg");
                xmlEnvio = xmlEnvio.Replace("{?tpAmb}", ambienteNFe.ToString());
                xmlEnvio = xmlEnvio.Replace("{?CNPJ}", cpfCnpj);
                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?chNFe}", req.chNFe);
                // req.Protocolo is the authorization protocol of the invoice being voided.
                xmlEnvio = xmlEnvio.Replace("{?nProt}", req.Protocolo);
                xmlEnvio = xmlEnvio.Replace("{?dhEvento}", req.Data);
                // {?dtEnc} takes the first 10 characters of req.Data, e.g. "YYYY-MM-DDThh:mm:ss"
                // gives "YYYY-MM-DD".
                xmlEnvio = xmlEnvio.Replace("{?dtEnc}", UtilsString.Left(req.Data, 10));
                // UF and Municipio from the request fill {?cUFEnc} and {?cMunEnc}; these are
                // independent of the cMunicipio property.
                xmlEnvio = xmlEnvio.Replace("{?cUFEnc}", req.UF);
                xmlEnvio = xmlEnvio.Replace("{?cMunEnc}", req.Municipio);
                xmlEnvio = xmlEnvio.Replace("{?xJust}", req.xJust);
                xmlEnvio = xmlEnvio.Replace("{?nSeqEvento}", req.nSeqEvento);
                xmlEnvio = xmlEnvio.Replace("{?nSeqEvento00}", UtilsString.PadLeftZero(req.nSeqEvento.Trim(), 2));
                xmlEnvio = xmlEnvio.Replace("{?idLote}", "1");
                xmlEnvio = UtilsFormater.FormatCaracteresEspeciais(xmlEnvio);

                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(xmlEnvio);

                // The text to sign is taken from the parsed document, so the template must be
                // well-formed once filled.
                xmlEnvioAssinado = doc.InnerXml;

                X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);

                xmlEnvioAssinado = Certificado2.AssinarXML(xmlEnvioAssinado, "evento", certificado, true, true, senha);

                //Envia Cancelamento
                xmlEnvio = Files.ReaderFileTxt(@"C:\Alpha\Dlls\NFe\EnvSoapRecepcaoEvento.cfg");

                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?xmlEvento}", xmlEnvioAssinado);


                doc = new System.Xml.XmlDocument();
                doc.LoadXml(xmlEnvio);

                // Needs urlsNFe loaded by fConfigURLs; with an empty NfeRecepcaoEvento nothing is
                // sent.
                if (!UtilsString.IsEmpty(urlsNFe.NfeRecepcaoEvento))
                {
                    retornoXML = WebServices.SendRequest(doc, certificado, urlsNFe.NfeRecepcaoEvento, 30000, true, senha);
                }

                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, rootRetorno);

                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    xmlErro = "";
                    String cStat = "";
                    String nProt = "";
                    String xMotivo = "";

                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                    {
                        nProt = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                    }

                    // A batch code other than 128 ends the call with status -1 and an "ERRO : "
                    // description.
                    if (cStat != "128")
                    {
                        xmlErro += " " + cStat;
                        xmlErro += " " + xMotivo;

                        result.status = -1;
                        result.descricao = "ERRO : " + xmlErro;
                    }
                    else
                    {
                        // Narrows the document to the first retEvento so the lookups below read
                        // the event's own result; with no retEvento this throws.
                        XmlRetorno.LoadXml(XmlRetorno.GetElementsByTagName("retEvento").Item(0).OuterXml);

                        if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                        {
                            cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                        }
                        if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                        {
                            xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                        }
                        if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                        {
                            nProt = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                        }

                        if (!UtilsString.IsEmpty(cStat))
                        {
                            // 135 is the event-level success code; other non-empty codes fill
                            // xmlErro and give status -1.
                            if (cStat != "135")
                            {
                                xmlErro += " " + cStat;
                                xmlErro += " " + xMotivo;
                            }
                        }

                        if (!UtilsString.IsEmpty(xmlErro))
                        {
                            result.status = -1;
                            result.descricao = "ERRO " + xmlErro;
                        }
                        else
                        {
                            result.status = 1;
                            result.descricao = cStat + " " + xMotivo;
                            // On success the Base64 XML is the signed evento that was sent, not
                            // the service reply.
                            result.xml = UtilsFormater.ToBase64String(xmlEnvioAssinado);
                            result.protocolo = nProt;
                        }
                    }
                }
                else
                {
                    result.status = -1;
                    result.descricao = "ERRO Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Authorizes one invoice synchronously: wraps the decoded NFe in an enviNFe lot, signs it,
        /// posts it to the state's authorization URL and, when the lot is processed, joins the
        /// signed NFe and its protNFe into an nfeProc document returned with the protocol and a
        /// Code 128 of the key.
        /// </summary>
        public string fEnviarSincronoA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprEnviarSincronoReq req = new MelvaNo.Models.OprEnviarSincronoReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprEnviarSincronoReq>(pJson);

                String xml = req.XML;

                if (UtilsString.IsEmpty(xml))
                {
                    // An empty XML field is rejected before decoding, so a missing document never
                    // reaches the service.
                    throw new InvalidOperationException("XML Vazio !");
                }

                MelvaNo.Models.OprEnviarSincronoResp result = new MelvaNo.Models.OprEnviarSincronoResp();

                int cStat = 0;
                string xmlErro = "";
                string retornoXML = "";
                // The reply root expected from the authorization service; a null result from the
                // helper gives the "no response" branch.
                string cornfeResultMsg = "nfeResultMsg";
                string protocolo = "";
                string xmlEnvioAssinado = "";

                // req.XML is Base64 of the unsigned NFe; the decoded text is what the lot wraps.
                string xmlEnvio = UtilsFormater.ToStringBase64(xml);

                // Series, number, state and key are read from the invoice itself, so the SOAP
                // header's cUF comes from the document and not from cMunicipio.
                string serie = XML.GetValueTagName(xmlEnvio, "serie");
                string nNF = XML.GetValueTagName(xmlEnvio, "nNF");
                string cuf = XML.GetValueTagName(xmlEnvio, "cUF");
                string chave = XML.GetChaveValue(xmlEnvio);

                // The decoded text is concatenated directly after indSinc, so it must be an
                // element fragment that can sit inside enviNFe; the lot id is the invoice number,
                // e.g. nNF "1234" gives <idLote>1234</idLote>.
                xmlEnvio = "<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"4.00\"><idLote>" + nNF + "</idLote><indSinc>1</indSinc>" + xmlEnvio;
                xmlEnvio += "</enviNFe>";

                X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);

                // Signing targets the NFe element inside the lot; the signed lot is kept for the
                // nfeProc assembly.
                xmlEnvio = Certificado2.AssinarXML(xmlEnvio, "NFe", certificado, true, true, senha);

                xmlEnvioAssinado = xmlEnvio;

                xmlEnvio = Files.ReaderFileTxt(PathCfg + "EnvSoapRecepcaoSinc.cfg");
                xmlEnvio = xmlEnvio.Replace("{?xmlString}", xmlEnvioAssinado);
                xmlEnvio = xmlEnvio.Replace("{?cUF}", cuf);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                // Needs urlsNFe loaded by fConfigURLs; with an empty NfeAutorizacao nothing is
                // sent.
                if (!UtilsString.IsEmpty(urlsNFe.NfeAutorizacao))
                {
                    retornoXML = WebServices.SendRequest(doc, certificado, urlsNFe.NfeAutorizacao, 30000, true, senha);
                }

                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, cornfeResultMsg);

                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    xmlErro = "";
                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        // cStat is converted to a number here, so later comparisons are numeric
                        // and the description gets text such as " 104 - reason".
                        cStat = Utils.ToInt16(XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText);
                        xmlErro += " " + cStat.ToString();
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xmlErro += " - " + XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }

                    // 104 is the only lot-level code that goes on to read the protocol; any other
                    // value, including a missing cStat left at 0, returns status -1.
                    if (cStat != 104)
                    {
                        result.status = -1;
                        result.descricao = xmlErro;
                    }
                    else
                    {
                        //Busca NFe do XML Assinado
                        xmlEnvioAssinado = XML.GetXmlDocTagName(xmlEnvioAssinado, "NFe").OuterXml;
                        //Busca Protocolo
                        XmlRetorno.LoadXml(XmlRetorno.GetElementsByTagName("protNFe").Item(0).OuterXml);
                        // The document now holds only the first protNFe, so this nProt is the
                        // invoice's protocol.
                        if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                        {
                            protocolo = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                        }

                        // The nfeProc wrapper puts the signed NFe first and the protNFe after it;
                        // the quoted constants supply the version and namespace attribute values.
                        xmlEnvioAssinado = $"<nfeProc versao={versaoNFe} xmlns={xmlnsNFe}>" + xmlEnvioAssinado;
                        xmlEnvioAssinado += XmlRetorno.GetElementsByTagName("protNFe").Item(0).OuterXml +
                                            "</nfeProc>";

                        //Busca Status
                        cStat = Utils.ToInt16(XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText);

                        // xmlErro is replaced only when protNFe has an xMotivo; otherwise it keeps
                        // the lot-level text built above.
                        if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                        {
                            xmlErro = cStat.ToString() + " - " + XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                        }

                        // Success is decided by the protNFe code: 100 or 150 return status 1 with
                        // protocol, number, nfeProc and barcode, anything else returns status -1
                        // with the reason.
                        switch (cStat)
                        {
                            case 100:
                            case 150:
                                result.status = 1;
                                result.descricao = xmlErro;
                                result.protocolo = protocolo;
                                result.numero = nNF;
                                result.xml = UtilsFormater.ToBase64String(xmlEnvioAssinado);

                                // The barcode is encoded from the key read out of the original
                                // document.
                                result.code128 = UtilsDF.Encode128(chave);
                                break;
                            default:
                                result.status = -1;
                                result.descricao = xmlErro;
                                break;
                        }
                    }
                }
                else
                {
                    result.status = -1;
                    result.descricao = "ERRO Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }//fEnviarSincrono

        /// <summary>
        /// Sends a correction letter event: forces the event type, checks the text, signs evento,
        /// posts it to the state's event URL and on success returns a procEventoNFe joining the
        /// signed event and the service's retEvento.
        /// </summary>
        public string fCartaCorrecaoA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprCartaCorrecaoReq req = new MelvaNo.Models.OprCartaCorrecaoReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprCartaCorrecaoReq>(pJson);

                //Código do Tipo de Evento 110110=CCe
                req.tpEvento = "110110";
                // xJust is overwritten with the correction text, so the justification check below
                // tests the same string as the correction check; a null xCorrecao throws
                // NullReferenceException first.
                req.xJust = req.xCorrecao;

                //Verifica se a Justificativa tem pelo menos 15 caracteres
                if (req.xCorrecao.Length < 15)
                {
                    throw new InvalidOperationException("Correção com menos de 15 caracteres !");
                }
                if (req.xJust.Length < 15)
                {
                    throw new InvalidOperationException("Justificativa com menos de 15 caracteres !");
                }

                if (UtilsString.IsEmpty(req.chNFe))
                {
                    throw new InvalidOperationException("Chave em branco !");
                }

                MelvaNo.Models.OprCartaCorrecaoResp result = new MelvaNo.Models.OprCartaCorrecaoResp();

                string xmlErro = "";
                string retornoXML = "";
                string xmlRetEnv = "";
                string xmlEnvio = "";
                string xmlEnvioAssinado = "";
                string arqCFG = PathCfg + "EnvSoapRecepcaoEvCartaCorrecao.cfg";
                String rootRetorno = "retEnvEvento";

                String cStat = "";
                String nProt = "";
                String xMotivo = "";

                xmlEnvio = Files.ReaderFileTxt(arqCFG);
                xmlEnvio = xmlEnvio.Replace("{?tpAmb}", ambienteNFe.ToString());
                xmlEnvio = xmlEnvio.Replace("{?CNPJ}", cpfCnpj);
                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?chNFe}", req.chNFe);
                xmlEnvio = xmlEnvio.Replace("{?tpEvento}", req.tpEvento);
                xmlEnvio = xmlEnvio.Replace("{?dhEvento}", req.Data);
                xmlEnvio = xmlEnvio.Replace("{?descEvento}", req.xDescEvento);
                xmlEnvio = xmlEnvio.Replace("{?xJust}", req.xJust);
                xmlEnvio = xmlEnvio.Replace("{?xCorrecao}", req.xCorrecao);
                xmlEnvio = xmlEnvio.Replace("{?nSeqEvento}", req.nSeqEvento);
                // Same two-digit padding of the sequence as the other event methods, e.g. "2"
                // becomes "02".
                xmlEnvio = xmlEnvio.Replace("{?nSeqEvento00}", UtilsString.PadLeftZero(req.nSeqEvento.Trim(), 2));
                xmlEnvio = xmlEnvio.Replace("{?idLote}", "1");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                xmlEnvioAssinado = doc.InnerXml;

                X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);

                xmlEnvioAssinado = Certificado2.AssinarXML(xmlEnvioAssinado, "evento", certificado, true, true, senha);

                // The signed event is kept apart because xmlEnvioAssinado is reused only to fill
                // the envelope, while xmlRetEnv becomes the first half of procEventoNFe.
                xmlRetEnv = xmlEnvioAssinado;

                arqCFG = PathCfg + @"EnvSoapRecepcaoEvento.cfg";

                xmlEnvio = Files.ReaderFileTxt(arqCFG);

                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?xmlEvento}", xmlEnvioAssinado);


                doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                // Needs urlsNFe loaded by fConfigURLs; with an empty NfeRecepcaoEvento nothing is
                // sent.
                if (!UtilsString.IsEmpty(urlsNFe.NfeRecepcaoEvento))
                {
                    retornoXML = WebServices.SendRequest(doc, certificado, urlsNFe.NfeRecepcaoEvento, 30000, true, senha);
                }

                //Analisar o arquivo de retorno
                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, rootRetorno);

                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    xmlErro = "";
                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                    {
                        nProt = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                    }

                    // At batch level this method accepts 100, 104 or 128 before reading the event
                    // result; any other code returns status -1.
                    if (cStat != "100" && cStat != "104" && cStat != "128")
                    {
                        xmlErro += " " + cStat;
                        xmlErro += " " + xMotivo;

                        result.status = -1;
                        result.descricao = xmlErro;
                    }
                    else
                    {
                        // The document is narrowed to the first retEvento, whose OuterXml is later
                        // appended to procEventoNFe; with no retEvento this throws.
                        XmlRetorno.LoadXml(XmlRetorno.GetElementsByTagName("retEvento").Item(0).OuterXml);

                        if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                        {
                            cStat = XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                        }
                        if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                        {
                            xMotivo = XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                        }
                        if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                        {
                            nProt = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                        }

                        if (!UtilsString.IsEmpty(cStat))
                        {
                            if (cStat != "135")
                            {
                                xmlErro += " " + cStat;
                                xmlErro += " " + xMotivo;
                            }
                        }

                        if (!UtilsString.IsEmpty(xmlErro))
                        {
                            result.status = -1;
                            result.descricao = xmlErro.Trim();
                        }
                        else
                        {
                            // procEventoNFe, with versao 1.00 and no namespace attribute, holds
                            // the signed event followed by the retEvento returned by the service.
                            xmlRetEnv = "<procEventoNFe versao=\"1.00\">" + xmlRetEnv + XmlRetorno.OuterXml + "</procEventoNFe>";
                            result.status = 1;
                            result.descricao = cStat + " " + xMotivo;
                            result.protocolo = nProt;
                            result.xml = UtilsFormater.ToBase64String(xmlRetEnv);

                        }
                    }
                }
                else
                {
                    result.status = -1;
                    result.descricao = "Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Queries an invoice's status by access key and returns the reply's numeric cStat as the
        /// status, with the protocol and the raw reply in Base64.
        /// </summary>
        public string fConsultarA3(String pJson)
        {
            try
            {
                MelvaNo.Models.OprConsultarReq req = new MelvaNo.Models.OprConsultarReq();
                req = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.OprConsultarReq>(pJson);

                //Valida Entrada
                if (UtilsString.IsEmpty(req.chNFe))
                {
                    throw new InvalidOperationException("Chave em branco !");
                }

                MelvaNo.Models.OprConsultarResp result = new MelvaNo.Models.OprConsultarResp();

                string retornoXML = "";
                string protNFe = "";
                string xmlEnvio = "";
                string rootRetorno = "retConsSitNFe";

                // This query goes out unsigned; the certificate is only handed to SendRequest.
                xmlEnvio = Files.ReaderFileTxt(PathCfg + "EnvSoapConsulta.cfg");
                xmlEnvio = xmlEnvio.Replace("{?cUF}", UtilsString.Left(cMunicipio.ToString(), 2));
                xmlEnvio = xmlEnvio.Replace("{?tpAmb}", ambienteNFe.ToString());
                xmlEnvio = xmlEnvio.Replace("{?chNFe}", req.chNFe);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlEnvio);

                // Both the certificate lookup and the send are skipped when NfeConsulta is empty,
                // which leaves retornoXML empty.
                if (!UtilsString.IsEmpty(urlsNFe.NfeConsulta))
                {
                    X509Certificate2 certificado = CertificadoA3.FindCertificado(serialNumber);
                    retornoXML = WebServices.SendRequest(doc, certificado, urlsNFe.NfeConsulta, 30000, true, senha);
                }

                XmlDocument XmlRetorno = (XmlDocument)XML.GetXmlDocTagName(retornoXML, rootRetorno);

                //Busca Status da resposta
                if (XmlRetorno != null)
                {
                    string resultado = "";
                    int status = 0;
                    if (XmlRetorno.GetElementsByTagName("nProt").Count > 0)
                    {
                        protNFe = XmlRetorno.GetElementsByTagName("nProt").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        // The description joins code and reason as "cStat - xMotivo", or just the
                        // code when no xMotivo exists.
                        resultado = resultado + XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText;
                    }
                    if (XmlRetorno.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        resultado = resultado + " - " + XmlRetorno.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }

                    if (XmlRetorno.GetElementsByTagName("cStat").Count > 0)
                    {
                        status = Utils.ToInt16(XmlRetorno.GetElementsByTagName("cStat").Item(0).InnerText);
                    }

                    // Unlike the other operations, status is the service's own code, e.g. cStat
                    // "100" gives status 100; a reply without cStat gives 0, and only a missing
                    // reply gives -1.
                    result.status = status;
                    result.descricao = resultado;
                    result.protocolo = protNFe;
                    // The whole raw reply is returned, not just retConsSitNFe.
                    result.xml = UtilsFormater.ToBase64String(retornoXML);
                }
                else
                {
                    result.status = -1;
                    result.descricao = "ERRO Envio Sem Reposta do WebService, retorno vazio !";
                }

                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Key slices use fixed 0-based offsets; a key shorter than the slice end throws
        /// ArgumentOutOfRangeException from Substring.
        /// </summary>
        public static string fGetModeloChave(string chave)
        {
            return chave.Substring(20, 2);
        }

        /// <summary>
        /// Series is the three characters at offsets 22 to 24.
        /// </summary>
        public static string fGetSerieChave(string chave)
        {
            return chave.Substring(22, 3);
        }

        /// <summary>
        /// Number is the nine characters at offsets 25 to 33, so the key needs at least 34
        /// characters.
        /// </summary>
        public static string fGetNumeroChave(string chave)
        {
            return chave.Substring(25, 9);
        }

        /// <summary>
        /// COM entry point: requires a certificate serial, loads the state's URLs, then runs the
        /// operation named by action on json and returns its JSON.
        /// </summary>
        public string rsPostA3()
        {
            string retorno = "";

            if (UtilsString.IsEmpty(serialNumber))
            {
                // Thrown before fConfigURLs, so a missing serial never reads the URL files.
                throw new InvalidOperationException("Certificado não informado !");
            }

            // Must run before dispatch because the authorization, query, voiding, invalidation and
            // correction operations read their endpoint from urlsNFe.
            fConfigURLs();

            // A null action throws at ToUpper; an action that matches no case returns an empty
            // string.
            switch (action.ToUpper())
            {
                case "ENVIARSINCRONO":
                    retorno = this.fEnviarSincronoA3(json);
                    break;
                case "CONSULTAR":
                    retorno = this.fConsultarA3(json);
                    break;
                case "CARTACORRECAO":
                    retorno = this.fCartaCorrecaoA3(json);
                    break;
                case "CANCELAR":
                    retorno = this.fCancelarA3(json);
                    break;
                case "INUTILIZAR":
                    retorno = this.fInutilizarA3(json);
                    break;
                case "MANIFESTAR":
                    retorno = this.fManifestarA3(json);
                    break;
                case "BUSCARDESTINADAS":
                    retorno = this.fBuscarDestinadasA3(json);
                    break;
                case "TRATARDESTINADAS":
                    retorno = this.fTratarDestinadasA3(json);
                    break;
                case "DOWNLOADDESTINADAS":
                    retorno = this.fDownloadDestinadasA3(json);
                    break;
                case "ENVIAR":
                    // "ENVIAR" has no operation bound, so it returns an empty string like an
                    // unknown action.
                    break;
            }

            return retorno;
        }

        /// <summary>
        /// Reads the URL table for the configured environment and keeps the first entry whose cUF
        /// text contains the two-character state prefix of cMunicipio.
        /// </summary>
        private void fConfigURLs()
        {
            MelvaNo.Models.URLsNFe[] nfeURLs;
            // Only ambienteNFe equal to 1 selects the production file; 0, 2 or any other value
            // selects the homologation file.
            if (ambienteNFe != 1)
            {
                nfeURLs = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.URLsNFe[]>(Files.ReaderFileTxt(@"C:\Alpha\Dlls\NFe\nfeServHom.json"));
            }
            else
            {
                nfeURLs = Newtonsoft.Json.JsonConvert.DeserializeObject<MelvaNo.Models.URLsNFe[]>(Files.ReaderFileTxt(@"C:\Alpha\Dlls\NFe\nfeServProd.json"));
            }

            // Contains matches the prefix anywhere in an entry's cUF text, e.g. prefix "35"
            // matches an entry whose cUF is "35"; First throws InvalidOperationException when no
            // entry matches, which aborts rsPostA3 before any operation runs.
            urlsNFe = nfeURLs.Where(x => x.cUF.Contains(UtilsString.Left(cMunicipio.ToString(), 2))).First();
        }
    }
}
