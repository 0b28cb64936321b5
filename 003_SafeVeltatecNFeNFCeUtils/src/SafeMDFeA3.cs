/*
 * Sends MDF-e requests to the SVRS web services using an A3 certificate looked up by serialNumber.
 * fConsultarNaoEnc queries the non-closed-manifest service for cpfCnpj, and fBaixar sends a
 * closing event for the one manifest described by the json property. Both follow the same path:
 * fConfigURLs fills urlsMDFe for ambienteMDFe, and a SOAP template from the template folder has
 * its {?...} placeholders replaced. The request is then posted, the result element is cut out of
 * the response text, and cStat decides between success and a logged error. Each method returns its
 * response object as JSON, with status 1 on success and -1 on error.
 */
using QuanoMex.Models;
using DraveMex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SafeVeltatecNFeNFCeUtils
{

    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeMDFeA3")]
    [ComVisible(true)]
    public class SafeMDFeA3 : ISafeMDFeA3
    {
        #region "Properties"
        /// <summary>
        /// Becomes part of the log file names and selects the CPF or CNPJ template by its length.
        /// </summary>
        public string cpfCnpj { get; set; }
        /// <summary>
        /// Only its first two characters are used, as the {?cUF} value in every template; for
        /// example, "1234567" gives "12".
        /// </summary>
        public string municipio { get; set; }
        public string uf { get; set; }
        /// <summary>
        /// Written into {?tpAmb} and passed to fConfigURLs to choose the endpoint set.
        /// </summary>
        public int ambienteMDFe { get; set; }

        /// <summary>
        /// Used to find the A3 certificate. senha is passed along with the certificate when signing
        /// and when sending.
        /// </summary>
        public string serialNumber { get; set; }
        public string senha { get; set; }
        /// <summary>
        /// Request body deserialized by each method: OprConsultarNaoEncReq in fConsultarNaoEnc, and
        /// OprBaixarReq in fBaixar.
        /// </summary>
        public string json { get; set; }


        /// <summary>
        /// Filled by fConfigURLs at the start of each public call. A request is posted only when
        /// the endpoint it needs is non-empty.
        /// </summary>
        URLsMDFe urlsMDFe = new URLsMDFe();
        /// <summary>
        /// Folder holding the .cfg SOAP templates that both methods read.
        /// </summary>
        private string folderVeltatec = @"C:\Alpha\Dlls\MDFe\";
        /// <summary>
        /// Folder whose LogErro subfolder receives the request and response files when an error
        /// occurs.
        /// </summary>
        private string folderEmpresa = @"C:\Alpha\MDFe\";
        #endregion

        #region "Methods"

        public string fConsultarNaoEnc()
        {
            try
            {


                var oDadosNota = JsonConvert.DeserializeObject<OprConsultarNaoEncReq>(json);


                OprConsultarNaoEncResp RespServices = new OprConsultarNaoEncResp();
                List<OprListaMDFeNaoEnc> listaMDFeNaoEnc = new List<OprListaMDFeNaoEnc>();

                string xmlPrincipal = "";
                string responserServices = "";
                string strAutorizacaoResult = "";
                string errorConsulta = "";
                string xmlRequisicao = "";
                string xmlNameSpace = "mdfeConsNaoEncResult";



                // Endpoints are set first because the send step below checks
                // consultaNaoEncerradas.
                fConfigURLs(this.ambienteMDFe);

                // An 11-character cpfCnpj uses the CPF template and its {?CPF} placeholder; any
                // other length uses the CNPJ template and {?CNPJ}.
                if (cpfCnpj.Length == 11)
                {
                    xmlPrincipal = Files.ReaderFileTxt((folderVeltatec + "EnvSoapConsultaNaoEncCPF.cfg"));
                    xmlPrincipal = xmlPrincipal.Replace("{?CPF}", cpfCnpj);
                }
                else
                {
                    xmlPrincipal = Files.ReaderFileTxt((folderVeltatec + "EnvSoapConsultaNaoEnc.cfg"));
                    xmlPrincipal = xmlPrincipal.Replace("{?CNPJ}", cpfCnpj);
                }


                xmlPrincipal = xmlPrincipal.Replace("{?cUF}", UtilsString.Left(this.municipio.ToString(), 2));
                xmlPrincipal = xmlPrincipal.Replace("{?tpAmb}", ambienteMDFe.ToString());

                XmlDocument x = new XmlDocument();
                // Loading the filled template checks that it is well-formed XML. A malformed
                // result throws here, before anything is sent.
                x.LoadXml(xmlPrincipal);

                xmlRequisicao = xmlPrincipal;

                // When the endpoint is empty, no request is made and responserServices stays as an
                // empty string.
                if (!UtilsString.IsEmpty(urlsMDFe.consultaNaoEncerradas))
                {
                    var vCert = CertificadoA3.FindCertificado(this.serialNumber);
                    responserServices = WebServices.SendRequest(x, vCert, urlsMDFe.consultaNaoEncerradas, 30000, false, this.senha);
                }



                // Unescaping &lt; and &gt; turns any escaped result markup back into tags, so the
                // plain-text search below can find them.
                responserServices = responserServices.Replace("&lt;", "<");
                responserServices = responserServices.Replace("&gt;", ">");

                string tagInicio, tagFimo;
                tagInicio = "<" + xmlNameSpace + "";
                tagFimo = "</" + xmlNameSpace + ">";


                // Both strings are upper-cased, so the search ignores case. It starts at index 1,
                // and the start tag has no closing '>' so attributes such as xmlns still match.
                // For example, "...<mdfeConsNaoEncResult xmlns=...>...</mdfeConsNaoEncResult>"
                // yields the text from the '<' of the start tag through the end of the closing
                // tag.
                if (responserServices.ToUpper().IndexOf(tagInicio.ToUpper(), 1) > 0)
                {
                    int posInicio = responserServices.ToUpper().IndexOf(tagInicio.ToUpper(), 1);
                    // Adding the closing tag's length makes the substring end just after its '>'.
                    int posFim = (responserServices.ToUpper().IndexOf(tagFimo.ToUpper(), 1) + tagFimo.Length);

                    strAutorizacaoResult = responserServices.Substring(posInicio, posFim - posInicio);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strAutorizacaoResult);


                    errorConsulta = "";
                    string cStatRecibo = "", xMotivoRecibo = "";
                    // Only the first cStat and the first xMotivo inside the extracted result are
                    // read.
                    if (doc.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStatRecibo = doc.GetElementsByTagName("cStat").Item(0).InnerText;
                    }

                    if (doc.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivoRecibo = doc.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }


                    if (!UtilsString.IsEmpty(cStatRecibo))
                    {
                        // Any cStat other than 111 becomes error text. When cStat is absent,
                        // errorConsulta stays empty and the call counts as a success.
                        if (cStatRecibo.ToString() != "111")
                        {
                            errorConsulta = errorConsulta + " " + cStatRecibo;
                            errorConsulta = errorConsulta + " " + xMotivoRecibo;
                        }

                    }

                    if (!UtilsString.IsEmpty(errorConsulta))
                    {
                        RespServices.status = -1;
                        RespServices.descricao = "ERRO " + errorConsulta;
                        //Log de erro
                        Files.SaveFileTxt((
                                        folderEmpresa +
                                        @"LogErro\" +
                                        cpfCnpj + "_" +
                                        UtilsFormater.FormatDate(DateTime.Now, "ddMMyyyy") + "_" +
                                        UtilsFormater.FormatTime(DateTime.Now, "hhmmss") + "-req.xml"
                                        ), xmlRequisicao, true);

                        Files.SaveFileTxt((
                                        folderEmpresa +
                                        @"LogErro\" +
                                        cpfCnpj + "_" +
                                        UtilsFormater.FormatDate(DateTime.Now, "ddMMyyyy") + "_" +
                                        UtilsFormater.FormatTime(DateTime.Now, "hhmmss") + "-resp.xml"
                                        ), responserServices, true);

                    }
                    else
                    {
                        // Each infMDFe element becomes one entry holding its chMDFe key and nProt
                        // protocol. When there are no such elements, the empty list is still
                        // returned with status 1.
                        foreach (XmlNode node in doc.DocumentElement.GetElementsByTagName("infMDFe"))
                        {
                            listaMDFeNaoEnc.Add(new OprListaMDFeNaoEnc
                            {
                                Chave = node.GetElementValueByTagName("chMDFe", false),
                                Protocolo = node.GetElementValueByTagName("nProt", false)

                            });
                        }

                        RespServices.status = 1;
                        RespServices.descricao = cStatRecibo + " " + xMotivoRecibo;
                        // The extracted result XML is Base64-encoded so it travels as a single
                        // string inside the JSON.
                        RespServices.xml = UtilsFormater.ToBase64String(strAutorizacaoResult);
                        RespServices.listaMDFeNaoEnc = listaMDFeNaoEnc.ToArray();
                    }
                }
                else
                {
                    RespServices.status = -1;
                    RespServices.descricao = "ERRO Envio Sem Reposta do WebService, retorno vazio !";
                }

                // Success and error alike come back as JSON; only exceptions leave the method,
                // rethrown from the catch.
                return JsonConvert.SerializeObject(RespServices);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        public string fBaixar()
        {
            try
            {


                var oDadosNota = JsonConvert.DeserializeObject<OprBaixarReq>(json);


                OprBaixarResp RespServices = new OprBaixarResp();
                string xmlPrincipal = "";
                string xmlAssinadoEvento = "";
                string responserServices = "";
                string strAutorizacaoResult = "";
                string protocoloCancelamento = "";
                string errorCancelamento = "";
                string xmlNameSpace = "mdfeRecepcaoEventoResult";

                fConfigURLs(this.ambienteMDFe);

                if (cpfCnpj.Length == 11)
                {
                    xmlPrincipal = Files.ReaderFileTxt((folderVeltatec + "EnvSoapRecepcaoEvEncerrarCPF.cfg"));
                    xmlPrincipal = xmlPrincipal.Replace("{?CPF}", cpfCnpj);
                }
                else
                {
                    xmlPrincipal = Files.ReaderFileTxt((folderVeltatec + "EnvSoapRecepcaoEvEncerrar.cfg"));
                    xmlPrincipal = xmlPrincipal.Replace("{?CNPJ}", cpfCnpj);
                }


                xmlPrincipal = xmlPrincipal.Replace("{?tpAmb}", ambienteMDFe.ToString());
                xmlPrincipal = xmlPrincipal.Replace("{?cUF}", UtilsString.Left(this.municipio.ToString(), 2));
                // Chave, Protocolo, Data, UF and Municipio from the request fill the event
                // template.
                xmlPrincipal = xmlPrincipal.Replace("{?chMDFe}", oDadosNota.Chave);
                xmlPrincipal = xmlPrincipal.Replace("{?nProt}", oDadosNota.Protocolo);
                xmlPrincipal = xmlPrincipal.Replace("{?dhEvento}", oDadosNota.Data);

                // dhEvento receives Data whole, while dtEnc receives only its first 10 characters,
                // the date part of a timestamp such as yyyy-MM-ddTHH:mm:ss.
                xmlPrincipal = xmlPrincipal.Replace("{?dtEnc}", UtilsString.Left(oDadosNota.Data, 10));
                xmlPrincipal = xmlPrincipal.Replace("{?cUFEnc}", oDadosNota.UF);
                xmlPrincipal = xmlPrincipal.Replace("{?cMunEnc}", oDadosNota.Municipio);


                // This formatting runs before signing, because any change made after signing would
                // not be covered by the signature.
                xmlPrincipal = UtilsFormater.FormatCaracteresEspeciais(xmlPrincipal);

                var vCert = CertificadoA3.FindCertificado(serialNumber);

                XmlDocument y = new XmlDocument();
                y.LoadXml(xmlPrincipal);

                xmlAssinadoEvento = y.InnerXml;
                // The event XML is signed with the A3 certificate first. The signed element is
                // then placed into a second, outer envelope template through {?xmlEvento}.
                xmlAssinadoEvento = CertificadoA3.Assinar(xmlAssinadoEvento, vCert, senha, true).OuterXml;

                //envio dos dados

                xmlPrincipal = Files.ReaderFileTxt((this.folderVeltatec + "EnvSoapRecepcaoEvento.cfg"));
                xmlPrincipal = xmlPrincipal.Replace("{?cUF}", UtilsString.Left(this.municipio.ToString(), 2));
                xmlPrincipal = xmlPrincipal.Replace("{?xmlEvento}", xmlAssinadoEvento);

                XmlDocument x = new XmlDocument();
                x.LoadXml(xmlPrincipal);

                if (!UtilsString.IsEmpty(urlsMDFe.recepcaoEvento))
                {
                    // As in the query, the request is posted only when recepcaoEvento is set.
                    responserServices = WebServices.SendRequest(x, vCert, urlsMDFe.recepcaoEvento, 30000, false, this.senha);
                }



                responserServices = responserServices.Replace("&lt;", "<");
                responserServices = responserServices.Replace("&gt;", ">");

                string tagInicio, tagFimo;
                tagInicio = "<" + xmlNameSpace + "";
                tagFimo = "</" + xmlNameSpace + ">";


                if (responserServices.ToUpper().IndexOf(tagInicio.ToUpper(), 1) > 0)
                {
                    int posInicio = responserServices.ToUpper().IndexOf(tagInicio.ToUpper(), 1);
                    int posFim = (responserServices.ToUpper().IndexOf(tagFimo.ToUpper(), 1) + tagFimo.Length);

                    strAutorizacaoResult = responserServices.Substring(posInicio, posFim - posInicio);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strAutorizacaoResult);

                    errorCancelamento = "";
                    string cStatRecibo = "", xMotivoRecibo = "";
                    if (doc.GetElementsByTagName("cStat").Count > 0)
                    {
                        cStatRecibo = doc.GetElementsByTagName("cStat").Item(0).InnerText;
                    }

                    if (doc.GetElementsByTagName("xMotivo").Count > 0)
                    {
                        xMotivoRecibo = doc.GetElementsByTagName("xMotivo").Item(0).InnerText;
                    }


                    // The first nProt in the result is returned to the caller as the event
                    // protocol.
                    if (doc.GetElementsByTagName("nProt").Count > 0)
                    {
                        protocoloCancelamento = doc.GetElementsByTagName("nProt").Item(0).InnerText;
                    }

                    if (!UtilsString.IsEmpty(cStatRecibo))
                    {
                        // Any cStat other than 135 is an error. A missing cStat leaves
                        // errorCancelamento empty and counts as a success.
                        if (cStatRecibo.ToString() != "135")
                        {
                            errorCancelamento = errorCancelamento + " " + cStatRecibo;
                            errorCancelamento = errorCancelamento + " " + xMotivoRecibo;
                        }

                    }

                    if (!UtilsString.IsEmpty(errorCancelamento))
                    {
                        RespServices.status = -1;
                        RespServices.descricao = "ERRO " + errorCancelamento;
                        //Log de erro
                        Files.SaveFileTxt((
                                        folderEmpresa +
                                        @"LogErro\" +
                                        cpfCnpj + "_" +
                                        UtilsFormater.FormatDate(DateTime.Now, "ddMMyyyy") + "_" +
                                        UtilsFormater.FormatTime(DateTime.Now, "hhmmss") + "-req.xml"
                                        ), xmlAssinadoEvento, true);

                        Files.SaveFileTxt((
                                        folderEmpresa +
                                        @"LogErro\" +
                                        cpfCnpj + "_" +
                                        UtilsFormater.FormatDate(DateTime.Now, "ddMMyyyy") + "_" +
                                        UtilsFormater.FormatTime(DateTime.Now, "hhmmss") + "-resp.xml"
                                        ), responserServices, true);

                    }
                    else
                    {
                        RespServices.status = 1;
                        RespServices.descricao = cStatRecibo + " " + xMotivoRecibo;
                        RespServices.xml = UtilsFormater.ToBase64String(strAutorizacaoResult);
                        RespServices.protocolo = protocoloCancelamento;
                    }
                }
                else
                {
                    RespServices.status = -1;
                    RespServices.descricao = "ERRO Envio Sem Reposta do WebService, retorno vazio !";
                }

                return JsonConvert.SerializeObject(RespServices);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Overwrites every urlsMDFe endpoint. ambiente 1 selects the production hosts and any
        /// other value the homologation hosts; the QR-code address is the same in both. The
        /// returned string is always empty, and both callers ignore it.
        /// </summary>
        string fConfigURLs(int cAmbienteMDFe)
        {
            string results = "";


            if (cAmbienteMDFe == 1)
            {

                urlsMDFe.recepcao = "https://mdfe.svrs.rs.gov.br/ws/MDFerecepcao/MDFeRecepcao.asmx";
                urlsMDFe.recepcaoSincrono = "https://mdfe.svrs.rs.gov.br/ws/MDFeRecepcaoSinc/MDFeRecepcaoSinc.asmx";
                urlsMDFe.retRecepcao = "https://mdfe.svrs.rs.gov.br/ws/MDFeRetRecepcao/MDFeRetRecepcao.asmx";
                urlsMDFe.recepcaoEvento = "https://mdfe.svrs.rs.gov.br/ws/MDFeRecepcaoEvento/MDFeRecepcaoEvento.asmx";
                urlsMDFe.consulta = "https://mdfe.svrs.rs.gov.br/ws/MDFeConsulta/MDFeConsulta.asmx";
                urlsMDFe.statusServico = "https://mdfe.svrs.rs.gov.br/ws/MDFeStatusServico/MDFeStatusServico.asmx";
                urlsMDFe.consultaNaoEncerradas = "https://mdfe.svrs.rs.gov.br/ws/MDFeConsNaoEnc/MDFeConsNaoEnc.asmx";
                urlsMDFe.consultaDFe = "https://mdfe.svrs.rs.gov.br/WS/MDFeDistribuicaoDFe/MDFeDistribuicaoDFe.asmx";

                urlsMDFe.consultaQrCode = "https://dfe-portal.svrs.rs.gov.br/mdfe/qrCode";
            }
            else
            {

                urlsMDFe.recepcao = "https://mdfe-homologacao.svrs.rs.gov.br/ws/MDFerecepcao/MDFeRecepcao.asmx";
                urlsMDFe.recepcaoSincrono = "https://mdfe-homologacao.svrs.rs.gov.br/ws/MDFeRecepcaoSinc/MDFeRecepcaoSinc.asmx";
                urlsMDFe.retRecepcao = "https://mdfe-homologacao.svrs.rs.gov.br/ws/MDFeRetRecepcao/MDFeRetRecepcao.asmx";
                urlsMDFe.recepcaoEvento = "https://mdfe-homologacao.svrs.rs.gov.br/ws/MDFeRecepcaoEvento/MDFeRecepcaoEvento.asmx";
                urlsMDFe.consulta = "https://mdfe-homologacao.svrs.rs.gov.br/ws/MDFeConsulta/MDFeConsulta.asmx";
                urlsMDFe.statusServico = "https://mdfe-homologacao.svrs.rs.gov.br/ws/MDFeStatusServico/MDFeStatusServico.asmx";
                urlsMDFe.consultaNaoEncerradas = "https://mdfe-homologacao.svrs.rs.gov.br/ws/MDFeConsNaoEnc/MDFeConsNaoEnc.asmx";
                urlsMDFe.consultaDFe = "https://mdfe-homologacao.svrs.rs.gov.br/WS/MDFeDistribuicaoDFe/MDFeDistribuicaoDFe.asmx";
                urlsMDFe.consultaQrCode = "https://dfe-portal.svrs.rs.gov.br/mdfe/qrCode";
            }


            return results;
        }
        #endregion
    }
}
