/*
 * Builds NF-e invoice data from a SQL Server database for a COM client, and also renders DANFE
 * PDFs and queries documents issued to the company. GetJson is the main path: it checks that the
 * invoice row exists, then calls the GetDados methods in a fixed order. Each of those methods
 * opens its own connection and fills one section of the shared NFe model. The item step also adds
 * into the public vp_ accumulators, which the totals and additional-information steps read
 * afterwards. fGetXML takes the opposite path: it decodes a base64 JSON model into NFeXML,
 * normalizes and checks it, computes the access key and wraps the serialized infNFe element in an
 * NFe root. Callers set CodNF and the database properties before any data method, and
 * fConfigEmpresa must fill cadEmpresa before fGetXML or GetBuscarDestinada is called.
 */
using MelvaNo.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using DraveMex.NFe;
using DraveMex;
using System.Data;

namespace SafeVeltatecNFeNFCeUtils
{
    /// <summary>
    /// The class is exposed to COM under the given ProgId. With ClassInterfaceType.None no class
    /// interface is generated, so COM clients reach the members only through ISafeNF.
    /// </summary>
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeNF")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SafeNF : ISafeNF
    {
        #region Variaveis

        /// <summary>
        /// CFOP codes joined by commas and tested with IndexOf on the whole text. A match selects
        /// the comb group for an item and the ICMSST form of CST 60. It also keeps the item out of
        /// the ICMSUFDest block and lets GetDadosTransportador fall back to the recipient as
        /// carrier.
        /// </summary>
        private const string ListCFOPCombustivel = "1651,1652,1661,1662,1663,1664,2651,2652,2653,2663,2664,3651,3652,3653,5651,5652,5653,5654,5655,5656,5657,5659,5661,5662,5664,5667,6651,6652,6653,6654,6655,6656,6657,6664,6926,6661,7651,7654";
        /// <summary>
        /// NCM prefixes tested against the first four characters of an item's NCM. A hit adds the
        /// med group and, when no lot was found, a default rastro entry.
        /// </summary>
        private const string ListNCMMed = "3001,3002,3003,3004,3005,3006";
        /// <summary>
        /// IPI CST codes that produce an IPINT group holding only the CST. Any other two-character
        /// CSTIPI produces an IPITrib group with base, rate and value.
        /// </summary>
        private const string ListIPINT = "01,02,03,04,51,52,53,54,55";
        public const string folderVeltatec = "C:\\Alpha\\Dlls\\NFe\\";

        /// <summary>
        /// GetDadosDestinatario sets this to true for a CPF recipient or for one left without an
        /// IE. GetDadosNF reads it to choose indIEDest 9 or 1, so the recipient step has to run
        /// before the NF step.
        /// </summary>
        public bool NaoContribuinteICMS;
        /// <summary>
        /// These are running approximate-tax sums, split into federal, state and municipal parts,
        /// that GetDadosItens fills item by item. The total feeds the invoice vTotTrib and
        /// TotalImpAprox, and the federal and state parts feed the text in GetDadosAdicionais.
        /// </summary>
        public decimal vp_ImpostosAprox;
        public decimal vp_ImpostosAproxF;
        public decimal vp_ImpostosAproxE;
        /// <summary>
        /// Sum of the Simples Nacional credit (vCredICMSSN) from CSOSN 101 and 201 items.
        /// GetDadosAdicionais prints the credit sentence only when this sum is above zero.
        /// </summary>
        public decimal vp_vAprovICMSST;
        public decimal vp_ImpostosAproxM;
        /// <summary>
        /// The ICMS base, ICMS, ST base, ST, IPI, PIS, COFINS and desonerated totals. Each item
        /// adds its stored database columns here whatever tax group it received, and GetDadosTotais
        /// copies the sums into ICMSTot.
        /// </summary>
        public decimal vp_BC_ICMS;
        public decimal vp_BC_ICMS_ST;
        public decimal vp_ICMS;
        public decimal vp_IPI;
        public decimal vp_PIS;
        public decimal vp_COFINS;
        public decimal vp_ICMS_ST;
        public decimal vp_TotalNF;
        /// <summary>
        /// GetDadosTotais recomputes this, and the discount, freight and other-expense sums below,
        /// from the finished det array rather than adding to them per item.
        /// </summary>
        public decimal vp_TotalProd;
        public decimal vp_TotalDesc;
        public decimal vp_ICMSDeson;
        /// <summary>
        /// Totals for the ICMSUFDest group. They grow only for items that pass the interstate
        /// final-consumer test in GetDadosItens; vp_vICMSUFRemet only ever receives zero there.
        /// </summary>
        public decimal vp_vFCPUFDest;
        public decimal vp_vICMSUFDest;
        public decimal vp_vICMSUFRemet;
        /// <summary>
        /// FCP totals. vp_vFCP grows for CST 00 items whose CFOP does not start with 6, and
        /// vp_vFCPST grows for CST 10 items with a positive FCP.
        /// </summary>
        public decimal vp_vFCP;
        public decimal vp_vFCPST;
        public decimal vp_vFCPRet;
        public decimal vp_DescontoItem;
        public decimal vp_Seguro;
        public decimal vp_Frete;
        public decimal vp_OutrasDespesas;
        /// <summary>
        /// Monophase quantity and value totals, kept in three pairs. The plain pair comes from CST
        /// 02, 15 and 53, the retention pair from CST 15, and the previously-retained pair from CST
        /// 61. GetDadosTotais writes each value only when it is above zero.
        /// </summary>
        public decimal vp_qBCMono;
        public decimal vp_vICMSMono;
        public decimal vp_qBCMonoReten;
        public decimal vp_vICMSMonoReten;
        public decimal vp_qBCMonoRet;
        public decimal vp_vICMSMonoRet;

        /// <summary>
        /// The model that GetJson and its GetDados steps fill. GetJson replaces it with a new
        /// instance at the start, and each later step relies on the sections that earlier steps
        /// created.
        /// </summary>
        public NFeModel NFe;
        /// <summary>
        /// Company row loaded by fConfigEmpresa. fGetXML and GetBuscarDestinada read it without
        /// loading it themselves.
        /// </summary>
        public TbCadEmpresa cadEmpresa;

        /// <summary>
        /// Model that fGetXML deserializes, normalizes and serializes; each call to fGetXML
        /// replaces it.
        /// </summary>
        private NFeModel NFeXML = new NFeModel();
        /// <summary>
        /// Kept with its surrounding double quotes so that fGetXML can drop it straight into the
        /// rebuilt infNFe start tag; the namespace below is kept the same way for the NFe root.
        /// </summary>
        private string versaoNFe = "\"4.00\"";
        private string xmlnsNFe = "\"http://www.portalfiscal.inf.br/nfe\"";

        /// <summary>
        /// Base address prefix; GetBuscarDestinada appends the operation name BuscarDestinadas to
        /// it on the non-A3 path.
        /// </summary>
        public string HostRest { get; set; }
        /// <summary>
        /// Server, database and password used by fGetConnectionString. Every database method
        /// depends on these being set first.
        /// </summary>
        public string bdServer { get; set; }
        public string bdName { get; set; }
        public string bdPassword { get; set; }
        /// <summary>
        /// JSON input text. GetBuscarDestinada uses it as the request, and GetPDFXML passes it to
        /// the PDF generator.
        /// </summary>
        public string jsonReq { get; set; }
        /// <summary>
        /// File name, without extension, of the PDF that GetPDFXML writes.
        /// </summary>
        public string chave { get; set; }
        /// <summary>
        /// Input text that GetStringBase64 and GetBase64 convert.
        /// </summary>
        public string base64 { get; set; }
        public string HoraNF { get; set; }
        /// <summary>
        /// Selects which stored XML column GetPDF renders.
        /// </summary>
        public bool IsPreview { get; set; }
        #endregion

        #region ComPublicas

        /// <summary>
        /// Cod of the NotasFiscaisPropria row that every invoice query keys on. Being an int, it is
        /// formatted straight into the SQL text.
        /// </summary>
        public int CodNF { get; set; }

        /// <summary>
        /// Renders a PDF from jsonReq with GerarPdfDanfeNFe and saves it in the PDF folder under
        /// the name in chave.
        /// </summary>
        public void GetPDFXML()
        {
            byte[] pdfBinary;

            if (IsPreview)
            {
                pdfBinary = DraveMex.UtilsFastReport.DanfeNFe.GerarPdfDanfeNFe(jsonReq, null);
            }
            else
            {
                pdfBinary = DraveMex.UtilsFastReport.DanfeNFe.GerarPdfDanfeNFe(jsonReq, null);
            }


            // fGetCaminhoPDF throws when chave resolves outside the PDF folder, so no file is
            // written for such a name.
            Files.SaveFileBinary(fGetCaminhoPDF(chave), pdfBinary, true);
        }

        /// <summary>
        /// Returns an empty string when base64 is empty, otherwise the result of
        /// UtilsFormater.ToStringBase64. fGetXML uses the same call to decode its JSON input.
        /// </summary>
        public string GetStringBase64()
        {
            string s = "";

            if (!UtilsString.IsEmpty(base64))
            {
                s = UtilsFormater.ToStringBase64(base64);
            }

            return s;
        }

        /// <summary>
        /// Counterpart of GetStringBase64 that uses ToBase64String; fGetXML uses that call to
        /// encode its XML output. Empty input again gives an empty string.
        /// </summary>
        public string GetBase64()
        {
            string s = "";

            if (!UtilsString.IsEmpty(base64))
            {
                s = UtilsFormater.ToBase64String(base64);
            }

            return s;
        }

        /// <summary>
        /// Loads the stored XML of invoice CodNF and writes its PDF. The file name comes from the
        /// NFeNumero column, which the query reads under the alias NFeChave.
        /// </summary>
        public void GetPDF()
        {

            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                oCnn.Open();

                string strSQL = string.Format("SELECT NFeXML,NFeXMLDestinatario,NFeNumero AS NFeChave FROM NotasFiscaisPropria WHERE Cod = {0} ", CodNF);

                SqlCommand oCmd = new SqlCommand(strSQL, oCnn);
                SqlDataReader dr = oCmd.ExecuteReader();

                // Stops here when CodNF has no row, before any PDF is built.
                if (!dr.HasRows)
                {
                    throw new InvalidOperationException("NFe não existe !");
                }

                dr.Read();

                byte[] pdfBinary;

                // In preview the NFeXML column is rendered; otherwise the NFeXMLDestinatario
                // column is used.
                if (IsPreview)
                {
                    pdfBinary = UtilsFastReport.DanfeNFe.GerarPdfDanfeNFe(dr["NFeXML"].ToString(), null);
                }
                else
                {
                    pdfBinary = UtilsFastReport.DanfeNFe.GerarPdfDanfeNFe(dr["NFeXMLDestinatario"].ToString(), null);
                }


                Files.SaveFileBinary(fGetCaminhoPDF(dr["NFeChave"].ToString()), pdfBinary, true);
            }


        }

        /// <summary>
        /// Builds the invoice model for CodNF and returns it as JSON. The steps run in an order
        /// they depend on: emitter and recipient come before ide, because ide needs dest and
        /// NaoContribuinteICMS. Ide comes before the items, because finNFe, idDest and indFinal
        /// drive the IPI devolution and ICMSUFDest logic. Items come before totals, and the carrier
        /// step comes before the additional-information step, which may overwrite the recipient
        /// name in homologation. Several steps also write values back to the database.
        /// </summary>
        public string GetJson()
        {
            string s = "";
            NFe = new NFeModel();

            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                oCnn.Open();

                // COUNT returns a single row, so ExecuteScalar gives an int for the cast, with 0
                // when the invoice is missing.
                string strSQL = "SELECT ISNULL(COUNT(*),0) FROM NotasFiscaisPropria WHERE Cod = " + CodNF.ToString();
                SqlCommand oCmd = new SqlCommand(strSQL, oCnn);


                Int32 count = (Int32)oCmd.ExecuteScalar();

                if (count == 0)
                {
                    throw new InvalidOperationException("NFe não existe !");
                }


            }

            // Only infNFe is created here; each GetDados step creates and assigns its own section
            // beneath it.
            NFe.infNFe = new Infnfe();



            // The emitter step comes first because the item step reads emit.enderEmit.UF and the
            // payment step reads emit.CNPJ.
            GetDadosEmitente();
            // Creates dest and sets NaoContribuinteICMS, both of which GetDadosNF reads next.
            GetDadosDestinatario();
            GetDadosNF();
            // Adds to the vp_ accumulators and writes nItem and ImpAproxVlr back to NFItemsPropria
            // for every item.
            GetDadosItens();
            // Needs det from GetDadosItens, and writes TotalImpAprox back to the invoice row.
            GetDadosTotais();
            GetDadosCobranca();
            GetDadosTransportador();
            // Runs last because it reads vp_vAprovICMSST and the approximate-tax sums and may
            // replace dest.xNome. It also saves the final observation text on the invoice row.
            GetDadosAdicionais();

            // pega o objeto 
            if (NFe != null)
            {
                // Newtonsoft serializes with default settings here, so sections that were never
                // set appear as null properties in the JSON.
                s = JsonConvert.SerializeObject(NFe);
            }

            return s;
        }

        /// <summary>
        /// Queries documents issued to the company. When the company is marked CertificadoIsA3, it
        /// calls the distribution service directly through NFeUtils, with the certificate found by
        /// its stored serial number, and hands the result to fTratarBuscarDestinada. Otherwise it
        /// posts jsonReq to the BuscarDestinadas operation under HostRest. Exceptions are rethrown
        /// to the caller.
        /// </summary>
        public void GetBuscarDestinada()
        {
            try
            {

                // Loads cadEmpresa, whose certificate flag chooses the path below.
                fConfigEmpresa();

                OprBuscarDestinadaReq request = new OprBuscarDestinadaReq();
                // Only the A3 path uses the parsed request; the other path forwards the raw
                // jsonReq text.
                request = JsonConvert.DeserializeObject<OprBuscarDestinadaReq>(jsonReq);

                OprBuscarDestinadaResp response = new OprBuscarDestinadaResp();



                if (cadEmpresa.CertificadoIsA3)
                {
                    // The configuration file, service address, certificate, password and request
                    // go to fBuscarDestinadas, and its result goes straight into
                    // fTratarBuscarDestinada.
                    NFeUtils.fTratarBuscarDestinada(NFeUtils.fBuscarDestinadas("C:\\Alpha\\Dlls\\NFe\\EnvSoapDistribuicaoDFe.cfg", "https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx", cadEmpresa, CertificadoA3.FindCertificado(cadEmpresa.CertificadoSerialNumber), cadEmpresa.CertificadoSenha, request));
                }
                else
                {
                    // The reply of SendPost is parsed into an OprBuscarDestinadaResp; the method
                    // itself returns nothing.
                    response = JsonConvert.DeserializeObject<OprBuscarDestinadaResp>(DraveMex.WebServices.SendPost(jsonReq, HostRest + "BuscarDestinadas", -1));
                }

            }

            catch (Exception ex)

            {

                throw ex;

            }

        }
        #endregion

        #region ComPrivadas

        /// <summary>
        /// Loads the company row into cadEmpresa through Dapper, which opens the closed connection
        /// itself. The inner joins need E.UF to match a UFsIBGE description and E.Cidade with E.UF
        /// to match a Cidade row. Without a match the query returns no rows and First throws
        /// InvalidOperationException. When there are several Empresa rows, the first one returned
        /// is used.
        /// </summary>
        public void fConfigEmpresa()
        {
            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                string strSQL = "";
                strSQL = "";
                strSQL += "SELECT ";
                // dbo.fApenasNumeros reduces the document numbers to digits, so CpfCnpj can be
                // used as is for the access key and for the file name in fGetXML.
                strSQL += "  dbo.fApenasNumeros(E.CGC) AS CpfCnpj ";
                strSQL += "  ,dbo.fApenasNumeros(E.InscricaoEstadual) AS InscricaoEstadual ";
                strSQL += "  ,dbo.fApenasNumeros(E.InscricaoMunicipal) AS InscricaoMunicipal ";
                strSQL += "  ,dbo.fApenasNumeros(E.CNAE) AS CNAE ";
                strSQL += "  ,C.Codigo AS cMunicipio ";
                strSQL += "  ,U.Codigo AS cUF ";
                strSQL += "  ,E.Razao AS NomeRazao ";
                strSQL += "  ,E.Fantasia AS ApelidoFantasia ";
                strSQL += "  ,E.Endereco ";
                strSQL += "  ,E.Numero ";
                strSQL += "  ,E.Bairro ";
                strSQL += "  ,E.Cidade AS Municipio";
                strSQL += "  ,E.UF ";
                strSQL += "  ,dbo.fApenasNumeros(E.CEP) AS CEP ";
                strSQL += "  ,dbo.fApenasNumeros(E.Fone) AS Fone ";
                strSQL += "  ,E.Bairro ";
                strSQL += "  ,E.CertificadoSerialNumber ";
                strSQL += "  ,E.CertificadoSenha ";
                strSQL += "  ,E.CertificadoIsA3 ";
                strSQL += "  ,E.AmbienteNFE AS cAmbienteNFe ";
                strSQL += " FROM Empresa E ";
                strSQL += " INNER JOIN UFsIBGE U ON U.Descricao = E.UF";
                strSQL += " INNER JOIN Cidade C ON C.Descricao = E.Cidade AND C.Estado = E.UF";

                // Query maps each column onto the TbCadEmpresa property with the same name or
                // alias, which is why the query renames columns such as Razao to NomeRazao.
                cadEmpresa = oCnn.Query<TbCadEmpresa>(strSQL).First();

            }
        }

        /// <summary>
        /// Builds the connection string from bdServer, bdName and bdPassword with a fixed login.
        /// MultipleActiveResultSets is required because most methods open further SqlDataReaders on
        /// a connection while earlier readers are still open, which would otherwise throw.
        /// </summary>
        public string fGetConnectionString()
        {
            string cs = string.Format("Server={0};Database={1};User Id=sa;Password={2};Application Name=SafeVeltatecNFUtils;MultipleActiveResultSets=True", bdServer, bdName, bdPassword);
            return cs;
        }

        /// <summary>
        /// Maps a document key to a PDF path under the fixed PDF folder. Both the folder and the
        /// result are normalized with GetFullPath, so a name such as 123 becomes the folder path
        /// plus 123.pdf. A name with ..\ segments that resolves outside the folder fails the
        /// StartsWith test and throws instead of returning a path.
        /// </summary>
        private static string fGetCaminhoPDF(string nome)
        {
            // The trailing separator keeps the prefix test from accepting a sibling folder whose
            // name merely starts with the same text.
            string pasta = Path.GetFullPath("C:\\Alpha\\NFe\\PDF\\");
            string caminho = Path.GetFullPath(Path.Combine(pasta, nome + ".pdf"));

            if (!caminho.StartsWith(pasta, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Chave de acesso inválida !");
            }

            return caminho;
        }

        #endregion

        #region ComSCSF
        /// <summary>
        /// Turns a base64 JSON invoice model into infNFe XML and its access key. It decodes the
        /// input and keeps a copy on disk, deserializes it into NFeXML and pads cNF. It then
        /// normalizes with ValidarInformacoesDefault and returns status -1 when ConferirInformacoes
        /// finds errors. Finally it computes the key and check digit, serializes the model, cuts
        /// out infNFe and rebuilds its start tag inside an NFe root. It requires cadEmpresa to be
        /// loaded.
        /// </summary>
        public OprGerarXMLResp fGetXML(string pJson)
        {
            OprGerarXMLResp response = new OprGerarXMLResp();

            try

            {

                string sXML = "";
                // From here on pJson holds the decoded JSON text, and that text is both saved and
                // parsed.
                pJson = UtilsFormater.ToStringBase64(pJson);
                // The copy is named by the company CpfCnpj, so this line throws
                // NullReferenceException when fConfigEmpresa has not run.
                Files.SaveFileTxt("C:\\Veltatec.API\\NFe\\Test\\" + cadEmpresa.CpfCnpj + ".json",pJson,true);
                NFeXML = JsonConvert.DeserializeObject<NFeModel>(pJson);

                string mod = "";
                string serie = "";
                string nNF = "";
                string cUF = "";
                string cNF = "";
                string tpEmis = "";
               

                // cNF is left-padded with zeros to eight characters before it is copied below,
                // because the key generator receives the padded value. For example, 1234 becomes
                // 00001234.
                NFeXML.infNFe.ide.cNF = UtilsString.PadLeftZero(NFeXML.infNFe.ide.cNF, 8);
                
                mod = NFeXML.infNFe.ide.mod;
                serie = NFeXML.infNFe.ide.serie;
                nNF = NFeXML.infNFe.ide.nNF;
                cUF = NFeXML.infNFe.ide.cUF;
                cNF = NFeXML.infNFe.ide.cNF;
                tpEmis = NFeXML.infNFe.ide.tpEmis;
               




                // Normalization runs before the checks, so defaults such as nro SN are already in
                // place when ConferirInformacoes looks at the fields. A missing recipient phone is
                // filled with 14 zeros first and therefore passes the six-character test.
                ValidarInformacoesDefault();
                response = ConferirInformacoes();

                // A failed check returns the ConferirInformacoes response unchanged: descricao
                // lists every problem, and xml and chave are not set.
                if (response.status == -1)
                {
                    return response;
                }

                string stringNFe;
                // Only the first ten characters of dhEmi are parsed, so dhEmi must start with a
                // date that Convert.ToDateTime can read.
                DateTime dhEmi = Convert.ToDateTime(UtilsString.Left(NFeXML.infNFe.ide.dhEmi, 10));
                // GerarChaveAcessoNFe receives the UF code, the issue date, the company CpfCnpj
                // and the ide values copied above, and returns the access key.
                stringNFe = DraveMex.UtilsDF.GerarChaveAcessoNFe(Utils.ToInt16(cUF), dhEmi, cadEmpresa.CpfCnpj, mod, serie, nNF, tpEmis, cNF);

                // cDV takes the last character of the key, so the serialized ide agrees with the
                // Id that is built from the same key below.
                NFeXML.infNFe.ide.cDV = UtilsString.Right(stringNFe, 1);

                // XmlSerializer writes through a StreamWriter into memory, and the bytes are then
                // decoded as UTF-8 to get the XML text.
                MemoryStream textStream = new MemoryStream();
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(NFeModel));
                TextWriter textWriter = new StreamWriter(textStream);
                serializer.Serialize(textWriter, this.NFeXML);
                sXML = UTF8Encoding.UTF8.GetString(textStream.ToArray());

                textWriter.Close();


                // The search and the Replace below rely on infNFe being serialized as a bare
                // <infNFe> tag. If the tag has attributes, it is not found and the else branch
                // reports an error.
                string strInicio = "<infNFe>";
                string strFim = "</infNFe>";

                // The search starts at index 1, and the > 0 test treats a miss (-1) as failure.
                // The ToUpper copies make the search case-insensitive.
                if (sXML.ToUpper().IndexOf(strInicio.ToUpper(), 1) > 0)
                {
                    int posInicio = sXML.ToUpper().IndexOf(strInicio.ToUpper(), 1);
                    // posFim points just past the closing tag, so the substring keeps both tags.
                    // For example, a start at 40 and a closing tag at 900 give 909 and an
                    // 869-character slice.
                    int posFim = sXML.ToUpper().IndexOf(strFim.ToUpper(), 1) + strFim.Length;
                    sXML = sXML.Substring(posInicio, (posFim - posInicio));

                    // Loading the fragment checks that it is well-formed; an XmlException
                    // propagates through the catch to the caller instead of producing a response.
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(sXML);

                    // The bare start tag is replaced by one that carries versao and an Id made of
                    // NFe followed by the key.
                    sXML = sXML.Replace(strInicio, string.Format("<infNFe versao={0} Id={1}>", versaoNFe, "\"NFe" + stringNFe + "\""));
                    // Wrapping only the cut fragment in the NFe root with the portal namespace
                    // also leaves out the XML declaration and the root element the serializer
                    // wrote.
                    sXML = "<NFe xmlns=" + xmlnsNFe + ">" + sXML;

                    sXML += "</NFe>";
                    sXML = UtilsString.RemoveNewLines(sXML);
                    sXML = XML.RemoveHeaderInvalidXML(sXML);


                    response.status = 1;
                    response.descricao = "XML Gerado Com Sucesso !";
                    // The XML passes through FormatCaracteresEspeciais and is then base64-encoded,
                    // while chave returns the full key to the caller.
                    response.xml = UtilsFormater.ToBase64String(UtilsFormater.FormatCaracteresEspeciais(sXML));
                    response.chave = stringNFe;

                }
                else
                {
                    // Reached when no bare infNFe start tag is found after position 0.
                    response.status = -1;
                    response.descricao = "ERRO Gerar XML !";
                }

                return response;
            }

            catch (Exception ex)

            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks the recipient address fields and the freight mode on NFeXML, collecting every
        /// problem into one newline-separated message instead of stopping at the first. Status is 1
        /// with no description when everything passes and -1 with the message otherwise. It runs
        /// after ValidarInformacoesDefault, so it sees the normalized values.
        /// </summary>
        private OprGerarXMLResp ConferirInformacoes()
        {
            OprGerarXMLResp response = new OprGerarXMLResp();



            string cMsgErro = "";

            // A cMun of 0 counts as missing, as do an empty code and an empty municipality name.
            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.cMun) || NFeXML.infNFe.dest.enderDest.cMun == "0" || UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.xMun))
            {
                cMsgErro += "[Municipio] destinatario vazio !\n";
            }

            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.UF))
            {
                cMsgErro += "[UF] destinatario vazio !\n";
            }

            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.xBairro))
            {
                cMsgErro += "[Bairro] destinatario vazio !\n";
            }

            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.CEP))
            {
                cMsgErro += "[CEP] destinatario vazio !\n";
            }


            // Phones shorter than six characters are rejected: a five-digit number fails and a
            // six-digit one passes.
            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.fone) || NFeXML.infNFe.dest.enderDest.fone.Length < 6)
            {
                cMsgErro += "[Telefone] destinatario vazio/inválido !\n";
            }

            if (UtilsString.IsEmpty(NFeXML.infNFe.transp.modFrete))
            {
                cMsgErro += "Modalidade de Frete vazio !\n";
            }
            else
            {



                // A code that ModFreteView.fGetModFrete does not recognize comes back as null and
                // is reported with the value in brackets.
                if (ModFreteView.fGetModFrete(NFeXML.infNFe.transp.modFrete) == null)
                {
                    cMsgErro += string.Format("Modalidade de Frete Inválida [{0}] !\n", NFeXML.infNFe.transp.modFrete);
                }


            }


            // Status starts as success and switches to -1 only when at least one message was
            // collected.
            response.status = 1;

            if (!UtilsString.IsEmpty(cMsgErro))
            {
                response.status = -1;
                response.descricao = cMsgErro;
            }

            return response;
        }

        /// <summary>
        /// Normalizes NFeXML in place before validation. It fixes default codes and cuts cleaned
        /// text to 60, 120 or 500 characters. It fills missing phones and street numbers, derives
        /// indIEDest from the IE, cleans every item and payment entry, and drops the carrier when
        /// the freight mode is 9. It assumes that ide, emit, dest, transp.transporta and det are
        /// present; a null section throws NullReferenceException.
        /// </summary>
        private void ValidarInformacoesDefault()
        {
            // A finNFe of 0 is replaced by 1.
            if (NFeXML.infNFe.ide.finNFe == "0")
            {
                NFeXML.infNFe.ide.finNFe = "1";
            }

            // Left runs before Trim, so a 60-character cut that ends in spaces comes out shorter
            // than 60.
            NFeXML.infNFe.ide.natOp = UtilsString.Left(NFeXML.infNFe.ide.natOp, 60).Trim();

            // indIntermed becomes 0 only for indPres 2, 3, 4 and 9; for any other value, including
            // 1, it is cleared to null.
            if (NFeXML.infNFe.ide.indPres == "2" || NFeXML.infNFe.ide.indPres == "3" || NFeXML.infNFe.ide.indPres == "4" || NFeXML.infNFe.ide.indPres == "9")
            {
                NFeXML.infNFe.ide.indIntermed = "0";
            }
            else
            {
                NFeXML.infNFe.ide.indIntermed = null;
            }

            NFeXML.infNFe.emit.xNome = UtilsString.Left(UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.emit.xNome), 60).Trim();
            NFeXML.infNFe.emit.xFant = UtilsString.Left(UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.emit.xFant), 60).Trim();
            NFeXML.infNFe.emit.enderEmit.xLgr = UtilsString.Left(UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.emit.enderEmit.xLgr), 60).Trim();


            // An empty emitter phone becomes 14 zeros, and the Left call then caps any phone at 14
            // characters.
            if (UtilsString.IsEmpty(NFeXML.infNFe.emit.enderEmit.fone))
            {
                NFeXML.infNFe.emit.enderEmit.fone = "00000000000000";
            }

            NFeXML.infNFe.emit.enderEmit.fone = UtilsString.Left(NFeXML.infNFe.emit.enderEmit.fone, 14).Trim();



            // indIEDest starts at 1 and switches to 9 below when the IE is empty, ISENTO or 0; in
            // that case the IE is cleared as well.
            NFeXML.infNFe.dest.indIEDest = "1";

            // A non-empty IE is trimmed and passed through OnlyNumericChars before the tests
            // below.
            if (!UtilsString.IsEmpty(NFeXML.infNFe.dest.IE)) { NFeXML.infNFe.dest.IE = UtilsString.OnlyNumericChars(NFeXML.infNFe.dest.IE.Trim()); }

            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.IE) || NFeXML.infNFe.dest.IE.ToUpper() == "ISENTO" || NFeXML.infNFe.dest.IE.ToUpper() == "0")
            {
                NFeXML.infNFe.dest.indIEDest = "9";
                NFeXML.infNFe.dest.IE = null;
            }

            NFeXML.infNFe.dest.xNome = UtilsString.Left(UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.dest.xNome), 60).Trim();
            NFeXML.infNFe.dest.enderDest.xLgr = UtilsString.Left(UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.dest.enderDest.xLgr), 60).Trim();

            // A missing street number becomes SN.
            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.nro))
            {
                NFeXML.infNFe.dest.enderDest.nro = "SN";
            }

            if (UtilsString.IsEmpty(NFeXML.infNFe.dest.enderDest.fone))
            {
                NFeXML.infNFe.dest.enderDest.fone = "00000000000000";
            }

            NFeXML.infNFe.dest.enderDest.fone = UtilsString.Left(NFeXML.infNFe.dest.enderDest.fone, 14).Trim();

            // A Select with a mutating lambda runs only when it is enumerated; ToList forces it,
            // so the cleaning takes effect on the det objects that the model keeps. Each GTIN
            // passes through GTINView.fGetGTIN after special characters are removed.
            List<Det> rows = NFeXML.infNFe.det.Select(p =>
                              {
                                  p.prod.cProd = UtilsString.RemoveSpecialsNFe(p.prod.cProd);
                                  p.prod.xProd = UtilsString.Left(UtilsString.RemoveSpecialsNFe(p.prod.xProd), 120).Trim();

                                  p.prod.uCom = UtilsString.RemoveSpecialsNFe(p.prod.uCom);
                                  p.prod.uTrib = UtilsString.RemoveSpecialsNFe(p.prod.uTrib);

                                  // infAdProd is cleaned and cut to 500 characters only when it
                                  // already has content.
                                  if (!UtilsString.IsEmpty(p.infAdProd))
                                  {
                                      p.infAdProd = UtilsString.Left(UtilsString.RemoveSpecialsNFe(p.infAdProd), 500).Trim();
                                  }

                                  p.prod.cEANTrib = GTINView.fGetGTIN(UtilsString.RemoveSpecialsNFe(p.prod.cEANTrib));
                                  p.prod.cEAN = GTINView.fGetGTIN(UtilsString.RemoveSpecialsNFe(p.prod.cEAN));
                                  return p;
                              }).ToList();


            // Only the first pag entry is examined, and its detPag must not be null.
            if (NFeXML.infNFe.pag != null)
            {
                // Entries whose tPag is not two characters long, or is 00, are rewritten to 01.
                // ToList forces the deferred Select so that the change actually happens.
                List<Detpag> rowsPag = (from d in NFeXML.infNFe.pag[0].detPag
                                        where d.tPag.Length != 2 || d.tPag == "00"
                                        select d).Select(d => { d.tPag = "01"; return d; }).ToList();


                // Entries of type 90 get vPag 0.00, the same value GetDadosCobranca gives them.
                List<Detpag> rowsPagCartao = (from d in NFeXML.infNFe.pag[0].detPag
                                              where d.tPag == "90"
                                              select d).Select(d => { d.vPag = "0.00"; return d; }).ToList();

            }

            // For indPres 1 with the emitter and recipient in different UFs, the freight mode is
            // forced to 9, which also drops the carrier below.
            if (NFeXML.infNFe.ide.indPres == "1" && NFeXML.infNFe.emit.enderEmit.UF != NFeXML.infNFe.dest.enderDest.UF)
            {
                NFeXML.infNFe.transp.modFrete = "9";
            }

            // The carrier name and address are cleaned before the freight test, so transporta must
            // exist at this point even when it is removed on the next lines.
            NFeXML.infNFe.transp.transporta.xNome = UtilsString.Left(UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.transp.transporta.xNome), 60).Trim();
            NFeXML.infNFe.transp.transporta.xEnder = UtilsString.Left(UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.transp.transporta.xEnder), 60).Trim();

            // Freight mode 9 removes the whole carrier group.
            if (NFeXML.infNFe.transp.modFrete == "9")
            {
                NFeXML.infNFe.transp.transporta = null;
            }

            // infCpl is cleaned only when infAdic exists and its text is not empty.
            if (NFeXML.infNFe.infAdic != null)
            {
                if (!UtilsString.IsEmpty(NFeXML.infNFe.infAdic.infCpl))
                {
                    NFeXML.infNFe.infAdic.infCpl = UtilsString.RemoveSpecialsNFe(NFeXML.infNFe.infAdic.infCpl).Trim();
                }
            }

        }

        #endregion

        #region METODO BUSCA 


        /// <summary>
        /// Composes infCpl from company settings, invoice observations, PIS/COFINS sums, the
        /// desoneration text and the approximate-tax totals gathered by GetDadosItens; in
        /// homologation it also fills infAdFisco. It sets CRT from the invoice's tax regime,
        /// attaches infAdic when either text is non-empty, and saves infCpl back to the invoice
        /// row. dest, emit and the vp_ totals must be filled first.
        /// </summary>
        public void GetDadosAdicionais()
        {


            string strSQL = "";
            string sInfCpl = "";
            string sInfAdFisco = "";



            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {


                oCnn.Open();


                strSQL = "";
                strSQL += "SELECT ";
                strSQL += "   E.AmbienteNFe ";
                strSQL += "  ,E.NFeMSGPadraoSimples ";
                strSQL += "  ,E.VerificarCSTCFOP ";
                strSQL += "  ,ISNULL(E.PercAproveitamentoICMSST,0) as PercAproveitamentoICMSST ";
                strSQL += " FROM Empresa E ";


                SqlCommand oCmdEmpresa = new SqlCommand(strSQL, oCnn);
                // This reader stays open while the next queries run on the same connection, which
                // MultipleActiveResultSets allows.
                SqlDataReader drEmpresa = oCmdEmpresa.ExecuteReader();

                // The company must exist. Empresa is read without a filter, so the first row
                // returned is used.
                if (!drEmpresa.HasRows)
                {
                    throw new InvalidOperationException("Empresa não Cadastrada !");
                }

                drEmpresa.Read();


                // NaturezaOper and MensagensNF are left-joined, so a missing CFOP or message row
                // still yields the invoice, with empty texts and a false NaoMostrarImpostoAprox.
                strSQL = "";
                strSQL += "SELECT ";
                strSQL += "\t Modelo";
                strSQL += "\t,Serie";
                strSQL += "\t,NumeroNF";
                strSQL += "\t,ISNULL(RegimeTributario,'') as RegimeTributario";
                strSQL += "\t,ISNULL(N.NaturezaOper,0) as CFOP";
                strSQL += "\t,ISNULL(N.MSG,0) as MSG";
                strSQL += "   ,ISNULL(N.OBS,'') as OBS ";
                strSQL += "   ,ISNULL(M.Mensagem,'') as OBSMsg ";
                strSQL += "   ,ISNULL(O.ObsPadrao,'') as OBSCFOP ";
                strSQL += "   ,ISNULL(SituacaoCSTObrigatorio,0) as SituacaoCSTObrigatorio ";
                strSQL += "\t,ISNULL(N.ICMSDesonerado,0) as ICMSDesonerado";
                strSQL += "   ,ISNULL(O.NaoMostrarImpostoAprox,0) AS NaoMostrarImpostoAprox";
                strSQL += " FROM NotasFiscaisPropria N ";
                strSQL += " LEFT JOIN NaturezaOper O ON O.Codigo = N.NaturezaOper ";
                strSQL += " LEFT JOIN MensagensNF M ON M.Codigo = N.MSG ";
                strSQL += " WHERE N.Cod = " + CodNF;


                SqlCommand oCmd = new SqlCommand(strSQL, oCnn);
                SqlDataReader dr = oCmd.ExecuteReader();

                if (!dr.HasRows)
                {
                    throw new InvalidOperationException("NFe não existe !");
                }

                dr.Read();


                string sModelo = UtilsFormater.FormatCaracteresEspeciais(dr["Modelo"]);
                string sSerie = UtilsFormater.FormatCaracteresEspeciais(dr["Serie"]);
                string sNumeroNF = UtilsFormater.FormatCaracteresEspeciais(dr["NumeroNF"]);

                Infadic objInfadic = new Infadic();
              

                // Environment 2 prefixes both texts with the no-fiscal-value notice and replaces
                // the recipient name. GetDadosTransportador has already run by then, so any
                // carrier data it copied from the recipient keeps the original name.
                if (drEmpresa["AmbienteNFe"].ToString() == "2")
                {
                    sInfCpl += "* * SEM VALIDADE FISCAL - AMBIENTE DE HOMOLOGACAO * *";
                    sInfAdFisco += "* * SEM VALIDADE FISCAL - AMBIENTE DE HOMOLOGACAO * *";
                    
                    NFe.infNFe.dest.xNome = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
                }

                // CRT is chosen by an exact uppercase match on the regime text, and any other text
                // leaves CRT unset. For example, Regime Normal gives 3.
                if (dr["RegimeTributario"].ToString().ToUpper() == "SIMPLES NACIONAL") { NFe.infNFe.emit.CRT = "1"; }

                if (dr["RegimeTributario"].ToString().ToUpper() == "Simples Nacional - excesso de sublimite de receita bruta".ToUpper()) { NFe.infNFe.emit.CRT = "2"; }

                if (dr["RegimeTributario"].ToString().ToUpper() == "REGIME NORMAL") { NFe.infNFe.emit.CRT = "3"; }

                if (dr["RegimeTributario"].ToString().ToUpper() == "MEI - MICROEMPREENDEDOR INDIVIDUAL") { NFe.infNFe.emit.CRT = "4"; }

                // The Simples credit sentence needs both the company flag and a positive credit
                // from CSOSN 101 or 201 items. The printed rate is the company's
                // PercAproveitamentoICMSST, and the bool cast needs a non-null flag.
                if ((bool)drEmpresa["NFeMSGPadraoSimples"] && vp_vAprovICMSST > 0)
                {
                    sInfCpl += " Documento emitido por ME ou EPP optante pelo Simples Nacional.Permite o aproveitamento do credito de ICMS no valor de";
                    sInfCpl += " R$ " + UtilsFormater.FormatCurrencyNoSimbol(vp_vAprovICMSST, 2);
                    sInfCpl += " corresponde a aliquota de " + UtilsFormater.FormatCurrencyNoSimbol(UtilsFormater.ToDecimal(drEmpresa["PercAproveitamentoICMSST"]), 2);
                    sInfCpl += " % , nos termos do art. 23 da LC 123/2006.";
                }


                // The invoice OBS, the linked message and the CFOP default observation are
                // appended in that order, each preceded by a space and only when non-empty.
                if (dr["OBS"].ToString().Length > 0) { sInfCpl += " " + UtilsFormater.FormatCaracteresEspeciais(dr["OBS"]); }
                if (dr["OBSMsg"].ToString().Length > 0) { sInfCpl += " " + UtilsFormater.FormatCaracteresEspeciais(dr["OBSMsg"]); }
                if (dr["OBSCFOP"].ToString().Length > 0) { sInfCpl += " " + UtilsFormater.FormatCaracteresEspeciais(dr["OBSCFOP"]); }

                // CALCULO PIS e COFINS

                strSQL = " SELECT ISNULL(SUM(ISNULL(PisVLR,0)),0) as tPIS,ISNULL(SUM(ISNULL(CofinsVLR,0)),0) as tCOFINS ";
                strSQL += " FROM NFItemsPropria I ";
                strSQL += " INNER JOIN Produtos P ON P.Codigo = I.Produto ";
                strSQL += " WHERE ISNULL(P.InformarObsTotalPisCofinsNFe,0) = 1 And " +
                    " I.Modelo = '" + dr["Modelo"].ToString() + "' And " +
                    "I.Serie = " + dr["Serie"].ToString() + " And " +
                    "I.NumeroNF = " + dr["NumeroNF"].ToString();

                // The query sums PIS and COFINS only for items whose product has
                // InformarObsTotalPisCofinsNFe set. The aggregate returns one row, with zeros when
                // nothing matches.
                SqlCommand cmdPISCOFINS = new SqlCommand(strSQL, oCnn);
                SqlDataReader drPISCOFINS = cmdPISCOFINS.ExecuteReader();

                if (drPISCOFINS.HasRows)
                {
                    drPISCOFINS.Read();



                    // The PIS/COFINS line is added only when PIS plus COFINS is above zero; for
                    // example, 12.50 and 57.60 print both values.
                    if (UtilsFormater.ToDecimal(drPISCOFINS["tPIS"]) + UtilsFormater.ToDecimal(drPISCOFINS["tCOFINS"]) > 0)
                    {
                        sInfCpl += " VALOR PIS: R$ " + UtilsFormater.FormatCurrencyNoSimbol(UtilsFormater.ToDecimal(drPISCOFINS["tPIS"]), 2) + " VALOR COFINS: R$ " + UtilsFormater.FormatCurrencyNoSimbol(UtilsFormater.ToDecimal(drPISCOFINS["tCOFINS"]), 2);
                    }

                }


                // Any desonerated amount on the invoice adds the fixed legal text together with
                // the recipient's ISUF and the amount.
                if (UtilsFormater.ToDecimal(dr["ICMSDesonerado"]) > 0)
                {
                    sInfCpl += " ICMS ISENTO CONFORME ART 86 ANEXO IV DO RICMS/MT, IPI SUSPENSO CONFORME ART 59 DO ITEM II RIPI 98. INSCRICAO SUFRAMA: " + NFe.infNFe.dest.ISUF + " – ICMS DESONERADO DE  R$ " + UtilsFormater.FormatCurrencyNoSimbol(UtilsFormater.ToDecimal(dr["ICMSDesonerado"]), 2) + " DO VALOR TOTAL DO ITENS.";
                }


                // Unless the operation nature hides approximate taxes, the text prints
                // vp_ImpostosAproxF, then vp_ImpostosAproxE, then their sum; with 10 and 5 it
                // prints 10, 5 and 15. The municipal part is not included.
                if (!(bool)dr["NaoMostrarImpostoAprox"])
                {
                    sInfCpl += " TRIB APROX R$ " + UtilsFormater.FormatCurrencyNoSimbol(vp_ImpostosAproxF, 2);
                    sInfCpl += " Federal R$ " + UtilsFormater.FormatCurrencyNoSimbol(vp_ImpostosAproxE, 2);
                    sInfCpl += " Estadual e R$ " + UtilsFormater.FormatCurrencyNoSimbol(vp_ImpostosAproxF + vp_ImpostosAproxE, 2) + " Fonte IBPT";
                }



                // infCpl is assigned even when it is empty, so the update below has a value to
                // store.
                objInfadic.infCpl = UtilsString.RemoveNewLines(UtilsFormater.FormatCaracteresEspeciais(sInfCpl));

                if (sInfAdFisco.Length > 0)
                {
                    objInfadic.infAdFisco = UtilsString.RemoveNewLines(UtilsFormater.FormatCaracteresEspeciais(sInfAdFisco));
                }


                // infAdic is attached only when one of the two texts has content.
                if (!UtilsString.IsEmpty(objInfadic.infCpl) || !UtilsString.IsEmpty(objInfadic.infAdFisco))
                {
                    NFe.infNFe.infAdic = objInfadic;
                }

                // This update is parameterized. The stored text is cut to 5000 characters, and an
                // empty string replaces null.
                string sSQLObs = "UPDATE NotasFiscaisPropria SET ObsNFFinal = @ObsNFFinal WHERE Cod = @Cod ";
                using (SqlCommand oCmdObs = new SqlCommand(sSQLObs, oCnn))
                {
                    oCmdObs.Parameters.AddWithValue("@ObsNFFinal", UtilsString.Left(objInfadic.infCpl, 5000) ?? "");
                    oCmdObs.Parameters.AddWithValue("@Cod", CodNF);
                    oCmdObs.ExecuteNonQuery();
                }


            }

        }

        /// <summary>
        /// Builds the pag group and, for financed installments, the cobr group. A company without
        /// NFeFatura, or an invoice of finNFe 3 or 4, gets a single type 90 entry of 0.00.
        /// Otherwise each row of dbo.SpNFGetCobranca becomes a detPag entry, with card data or a
        /// numbered duplicate where its type calls for one. Entries are finally merged by payment
        /// type. ide (finNFe, cNF, nNF) and emit.CNPJ must be filled by earlier steps.
        /// </summary>
        public void GetDadosCobranca()
        {
            List<Pag> lstPag = new List<Pag>();

            List<Detpag> lstDetPag = new List<Detpag>();
            List<Detpag> lstDetPagFinal = new List<Detpag>();

            Pag objPag = new Pag();



            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                oCnn.Open();

                string strSQL = "";
                strSQL += "SELECT ";
                strSQL += "  E.NFeFatura ";
                strSQL += " FROM Empresa E ";


                SqlCommand oCmdEmpresa = new SqlCommand(strSQL, oCnn);
                SqlDataReader drEmpresa = oCmdEmpresa.ExecuteReader();

                if (!drEmpresa.HasRows)
                {
                    throw new InvalidOperationException("Empresa não Cadastrada !");
                }

                drEmpresa.Read();


                // finNFe comes from GetDadosNF, so that step must run first; the bool cast needs a
                // non-null NFeFatura.
                if (!(bool)drEmpresa["NFeFatura"] || NFe.infNFe.ide.finNFe == "3" || NFe.infNFe.ide.finNFe == "4")
                {
                    Detpag objPagFinalNF = new Detpag();
                    objPagFinalNF.tPag = "90";
                    objPagFinalNF.vPag = "0.00";
                    lstDetPag.Add(objPagFinalNF);

                }
                else
                {
                    strSQL = "";
                    strSQL += "EXEC dbo.SpNFGetCobranca " + CodNF.ToString();

                    SqlCommand oCmd = new SqlCommand(strSQL, oCnn);
                    SqlDataReader dr = oCmd.ExecuteReader();

                    // With invoicing on, the procedure must return at least one row.
                    if (!dr.HasRows)
                    {
                        throw new InvalidOperationException("Não Existe Dados para Cobrança !");
                    }

                    List<Dup> lstDup = new List<Dup>();
                    decimal tFinanca = 0;
                    int nDup = 1;
                    while (dr.Read())
                    {

                        Detpag objDetpag = new Detpag();
                        // tPag is padded to two digits (3 becomes 03), but the type tests below
                        // compare the raw cTipo, so they match only when the procedure returns
                        // two-digit codes.
                        objDetpag.tPag = UtilsString.PadLeftZero(dr["cTipo"].ToString(), 2);
                        objDetpag.vPag = UtilsFormater.FormatDecimalENUS(dr["Valor"]);

                        // Type 17 gets a card group with tpIntegra 2, and an empty cAut falls back
                        // to the invoice cNF.
                        if (dr["cTipo"].ToString() == "17")
                        {
                            Card objCard = new Card();
                            objCard.tpIntegra = "2";


                            if (dr["cAut"].ToString().Length == 0)
                            {
                                objCard.cAut = NFe.infNFe.ide.cNF;
                            }
                            else
                            {
                                objCard.cAut = dr["cAut"].ToString();
                            }

                            objDetpag.card = objCard;


                        }

                        // Types 03 and 04 get a card group that also carries the emitter CNPJ and
                        // tBand 99, with the same cAut fallback.
                        if (dr["cTipo"].ToString() == "03" || dr["cTipo"].ToString() == "04")
                        {
                            Card objCard = new Card();
                            objCard.tpIntegra = "2";
                            objCard.CNPJ = NFe.infNFe.emit.CNPJ;
                            objCard.tBand = "99";

                            if (dr["cAut"].ToString().Length == 0)
                            {
                                objCard.cAut = NFe.infNFe.ide.cNF;
                            }
                            else
                            {
                                objCard.cAut = dr["cAut"].ToString();
                            }
                            objDetpag.card = objCard;
                        }

                        // Type 90 is sent with zero value whatever the row's Valor is.
                        if (dr["cTipo"].ToString() == "90")
                        {
                            objDetpag.vPag = "0.00";
                        }


                        lstDetPag.Add(objDetpag);

                        // Every type except 01, 17 and 90 becomes a duplicate numbered 001, 002
                        // and so on in read order, and its value adds to tFinanca.
                        if (dr["cTipo"].ToString() != "01" && dr["cTipo"].ToString() != "17" && dr["cTipo"].ToString() != "90")
                        {
                            Dup objDup = new Dup();

                            objDup.nDup = UtilsString.PadLeftZero(nDup, 3);
                            objDup.dVenc = UtilsFormater.FormatDateUS(dr["Data"]);
                            objDup.vDup = UtilsFormater.FormatDecimalENUS(dr["Valor"]);
                            lstDup.Add(objDup);
                            nDup++;
                            tFinanca +=  UtilsFormater.ToDecimal(dr["Valor"]);
                        }
                        
                    }

                    // cobr is created only when the duplicates add up to more than zero. fat then
                    // has vOrig equal to vLiq and no discount, and nFat is nNF padded to seven
                    // digits.
                    if (tFinanca > 0)
                    {
                        Cobr objCobr = new Cobr();

                        NFe.infNFe.cobr = objCobr;

                        objCobr.dup = lstDup.ToArray();

                        Fat objFat = new Fat();

                        objFat.nFat = UtilsString.PadLeftZero(NFe.infNFe.ide.nNF, 7);
                        objFat.vOrig = UtilsFormater.FormatDecimalENUS(tFinanca);
                        objFat.vDesc = "0.00";
                        objFat.vLiq = UtilsFormater.FormatDecimalENUS(tFinanca);

                        objCobr.fat = objFat;
                    }



                }



                // CONDENSAR TIPOS DE PAGAMENTOS

                lstDetPagFinal = (from d in lstDetPag
                                  group d by d.tPag into d1
                                  select new Detpag
                                  {
                                      // Entries that share a tPag are merged and their vPag values
                                      // summed; for example, two 03 entries of 50.00 and 25.00
                                      // become one 03 entry of 75.00. The merged objects are new
                                      // Detpag instances that hold tPag and vPag.
                                      tPag = d1.First().tPag,
                                      vPag = UtilsFormater.FormatDecimalENUS(d1.Sum(c => UtilsFormater.ToDecimal(c.vPag)))
                                  }
                                  ).ToList();


                objPag.detPag = lstDetPagFinal.ToArray();

                lstPag.Add(objPag);

                // pag holds a single Pag containing the merged entries.
                NFe.infNFe.pag = lstPag.ToArray();




            }


        }

        /// <summary>
        /// Fills dest from dbo.SpNFGetDest and decides NaoContribuinteICMS: a CPF recipient, or one
        /// left without any IE, is flagged as a non-contributor. It throws when the procedure
        /// returns no row, and the NaoContribuinteICMS column must be non-null for the bool cast.
        /// </summary>
        public void GetDadosDestinatario()
        {
            Dest objDest = new Dest();
            NFe.infNFe.dest = objDest;

            string strSQL = "";

            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                oCnn.Open();
               

                strSQL = "";
                strSQL += "EXEC dbo.SpNFGetDest " + CodNF.ToString();

                SqlCommand oCmd = new SqlCommand(strSQL, oCnn);
                SqlDataReader dr = oCmd.ExecuteReader();

                if (!dr.HasRows)
                {
                    throw new InvalidOperationException("Destinatário não Cadastrado !");
                }

                dr.Read();

                NFe.infNFe.dest.xNome = UtilsString.RemoveSpecialsNFe(dr["Descricao"]);
                NaoContribuinteICMS = (bool)dr["NaoContribuinteICMS"];

                // Eleven characters after cleaning means a CPF; any other length is treated as a
                // CNPJ.
                if (UtilsString.RemoveSpecialsNFe(dr["CPFCNPJ"]).Length == 11)
                {
                    NFe.infNFe.dest.CPF = UtilsString.RemoveSpecialsNFe(dr["CPFCNPJ"]);
                    NaoContribuinteICMS = true;
                }
                else
                {
                    NFe.infNFe.dest.CNPJ = UtilsString.RemoveSpecialsNFe(dr["CPFCNPJ"]);

                    // An ISENTO IE is left out, so the null test below flags such a recipient as a
                    // non-contributor.
                    if (UtilsString.RemoveSpecialsNFe(dr["IE"]) != "ISENTO")
                    {
                        NFe.infNFe.dest.IE = UtilsString.RemoveSpecialsNFe(dr["IE"]);
                    }

                }

                // Only a SUFRAMA code of 8 or 9 characters is sent as ISUF.
                if (UtilsString.RemoveSpecialsNFe(dr["SUFRAMA"]).Length == 8 || UtilsString.RemoveSpecialsNFe(dr["SUFRAMA"]).Length == 9)
                {
                    NFe.infNFe.dest.ISUF = UtilsString.RemoveSpecialsNFe(dr["SUFRAMA"]);
                }

                // A non-empty IEP that is not ISENTO replaces the IE, even for a CPF recipient.
                if (UtilsString.RemoveSpecialsNFe(dr["IEP"]).Length > 0 && UtilsString.RemoveSpecialsNFe(dr["IEP"]) != "ISENTO")
                {
                    NFe.infNFe.dest.IE = UtilsString.RemoveSpecialsNFe(dr["IEP"]);
                }

                if (NFe.infNFe.dest.IE == null)
                {
                    NaoContribuinteICMS = true;
                }

                Enderdest objEnderdest = new Enderdest();

                NFe.infNFe.dest.enderDest = objEnderdest;

                NFe.infNFe.dest.enderDest.CEP = UtilsString.RemoveSpecialsNFe(dr["CEP"]);
                NFe.infNFe.dest.enderDest.xLgr = UtilsString.RemoveNewLines(UtilsString.RemoveSpecialsNFe(dr["Endereco"]));
                NFe.infNFe.dest.enderDest.nro = UtilsString.RemoveSpecialsNFe(dr["Numero"]);

                if (UtilsString.RemoveSpecialsNFe(dr["Complemento"]).Length > 0)
                {
                    NFe.infNFe.dest.enderDest.xCpl = UtilsString.RemoveSpecialsNFe(dr["Complemento"]);
                }

                NFe.infNFe.dest.enderDest.xBairro = UtilsString.RemoveSpecialsNFe(dr["Bairro"]);
                NFe.infNFe.dest.enderDest.cMun = UtilsString.RemoveSpecialsNFe(dr["cCidade"]);
                NFe.infNFe.dest.enderDest.xMun = UtilsString.RemoveSpecialsNFe(dr["Cidade"]);
                NFe.infNFe.dest.enderDest.UF = UtilsString.RemoveSpecialsNFe(dr["UF"]);
                NFe.infNFe.dest.enderDest.cPais = UtilsString.RemoveSpecialsNFe(dr["cPais"]);
                NFe.infNFe.dest.enderDest.xPais = UtilsString.RemoveSpecialsNFe(dr["xPais"]);
                NFe.infNFe.dest.enderDest.fone = UtilsString.RemoveSpecialsNFe(dr["Fone"]);

                // When a district is given, it replaces the municipality name.
                if (UtilsString.RemoveSpecialsNFe(dr["xDistrito"]).Length > 0)
                {
                    NFe.infNFe.dest.enderDest.xMun = UtilsString.RemoveSpecialsNFe(dr["xDistrito"]);
                }


                // Foreign recipients (UF EX) lose CPF and CNPJ and get an empty idEstrangeiro;
                // GetDadosNF then sets idDest 3 for them.
                if (NFe.infNFe.dest.enderDest.UF == "EX")
                {
                    NFe.infNFe.dest.CPF = null;
                    NFe.infNFe.dest.CNPJ = null;
                    NFe.infNFe.dest.idEstrangeiro = "";
                }




            }
        }

        /// <summary>
        /// Fills emit and its address from the company row, throwing when the UF or city joins find
        /// no match. An 11-character document is sent as a CPF and anything else as a CNPJ. The
        /// country code and name are constants in the query.
        /// </summary>
        public void GetDadosEmitente()
        {
            Emit objEmit = new Emit();
            NFe.infNFe.emit = objEmit;

            string strSQL = "";

            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                oCnn.Open();

                strSQL = "";
                strSQL += "SELECT ";
                strSQL += "  dbo.fApenasNumeros(E.CGC) AS CNPJ ";
                strSQL += "  ,dbo.fApenasNumeros(E.InscricaoEstadual) AS IE ";
                strSQL += "  ,dbo.fApenasNumeros(E.InscricaoMunicipal) AS IM ";
                strSQL += "  ,dbo.fApenasNumeros(E.CNAE) AS CNAE ";
                strSQL += "  ,C.Codigo as cCidade ";
                strSQL += "  ,U.Codigo as cUF ";
                strSQL += "  ,E.Razao ";
                strSQL += "  ,E.Fantasia ";
                strSQL += "  ,E.Endereco ";
                strSQL += "  ,E.Numero ";
                strSQL += "  ,E.Bairro ";
                strSQL += "  ,E.Cidade ";
                strSQL += "  ,E.UF ";
                strSQL += "  ,dbo.fApenasNumeros(E.CEP) AS CEP ";
                strSQL += "  ,1058 as cPais ";
                strSQL += "  ,'BRASIL' as xPais ";
                strSQL += "  ,dbo.fApenasNumeros(E.Fone) AS Fone ";
                strSQL += "  ,E.NFEServico ";
                strSQL += " FROM Empresa E ";
                strSQL += " INNER JOIN UFsIBGE U ON U.Descricao = E.UF";
                strSQL += " INNER JOIN Cidade C ON C.Descricao = E.Cidade AND C.Estado = E.UF";



                SqlCommand oCmd = new SqlCommand(strSQL, oCnn);
                SqlDataReader dr = oCmd.ExecuteReader();

                if (!dr.HasRows)
                {
                    throw new InvalidOperationException("Empresa não Cadastrada !");
                }

                dr.Read();

                if (UtilsString.RemoveSpecialsNFe(dr["CNPJ"]).Length == 11)
                {
                    NFe.infNFe.emit.CPF = UtilsString.RemoveSpecialsNFe(dr["CNPJ"]);
                }
                else
                {
                    NFe.infNFe.emit.CNPJ = UtilsString.RemoveSpecialsNFe(dr["CNPJ"]);
                }
                NFe.infNFe.emit.IE = UtilsString.RemoveSpecialsNFe(dr["IE"]);
                NFe.infNFe.emit.xNome = UtilsString.RemoveSpecialsNFe(dr["Razao"]);
                NFe.infNFe.emit.xFant = UtilsString.RemoveSpecialsNFe(dr["Fantasia"]);

                Enderemit objEnderEmit = new Enderemit();
                NFe.infNFe.emit.enderEmit = objEnderEmit;

                NFe.infNFe.emit.enderEmit.CEP = UtilsString.RemoveSpecialsNFe(dr["CEP"]);
                NFe.infNFe.emit.enderEmit.xLgr = UtilsString.RemoveSpecialsNFe(dr["Endereco"]);
                NFe.infNFe.emit.enderEmit.nro = UtilsString.RemoveSpecialsNFe(dr["Numero"]);
                NFe.infNFe.emit.enderEmit.xBairro = UtilsString.RemoveSpecialsNFe(dr["Bairro"]);
                NFe.infNFe.emit.enderEmit.cMun = UtilsString.RemoveSpecialsNFe(dr["cCidade"]);
                NFe.infNFe.emit.enderEmit.xMun = UtilsString.RemoveSpecialsNFe(dr["Cidade"]);
                NFe.infNFe.emit.enderEmit.UF = UtilsString.RemoveSpecialsNFe(dr["UF"]);
                NFe.infNFe.emit.enderEmit.cPais = UtilsString.RemoveSpecialsNFe(dr["cPais"]);
                NFe.infNFe.emit.enderEmit.xPais = UtilsString.RemoveSpecialsNFe(dr["xPais"]);
                NFe.infNFe.emit.enderEmit.fone = UtilsString.RemoveSpecialsNFe(dr["Fone"]);
            }


        }

        /// <summary>
        /// Builds one det per NFItemsPropria row of the invoice. Each det gets product data,
        /// tributary units, lot, import, med and comb groups, and its ICMS, PIS, COFINS, IPI and
        /// ICMSUFDest groups, and its values are added into the vp_ totals. nItem and ImpAproxVlr
        /// are written back per item through separate connections. It reads emit UF, dest IE and
        /// UF, and ide finNFe, idDest and indFinal, so the emitter, recipient and NF steps must run
        /// before it.
        /// </summary>
        public void GetDadosItens()
        {
            int i;
            string strSQL;

            
            bool isSimples = false;

            decimal vDescontoItem, vFreteRateado, vOutrasDespRateado;
           
            decimal vImpostosAproxF = 0;
            decimal vImpostosAproxE = 0;
            decimal vImpostosAproxM = 0;

            // Fixed rate multiplied by the item quantity in CSTs 02, 15, 53 and 61, and written
            // with four decimals as the ad rem rate. For example, a quantity of 100 gives 122.00.
            decimal vAliqIBPTFed = 1.22M;




            // The connection is disposed in the finally block. All readers below stay open on it
            // at the same time, which relies on MultipleActiveResultSets.
            SqlConnection oCnnIntesESaida = new SqlConnection(fGetConnectionString());
            try
            {
                oCnnIntesESaida.Open();

                strSQL = "";
                strSQL += "SELECT  ";
                strSQL += "   E.ImpOrdAlfa ";
                strSQL += "   ,E.NFeInformarNumeroNoCodigo";
                strSQL += "   ,ISNULL(E.PercImpostosAprox,0) AS PercImpostosAprox";
                strSQL += "   ,ISNULL(E.PercAproveitamentoICMSST,0) AS PercAproveitamentoICMSST";
                strSQL += "   ,E.UF";
                strSQL += " FROM Empresa E ";


                SqlCommand oCmdEmpresa = new SqlCommand(strSQL, oCnnIntesESaida);
                SqlDataReader drEmpresa = oCmdEmpresa.ExecuteReader();
                // The company reader is read without a row check, so an empty Empresa table makes
                // the first field access throw.
                drEmpresa.Read();



                strSQL = "";
                strSQL += " SELECT ";
                strSQL += " NF.Modelo,NF.Serie,NF.NumeroNF,NF.Cliente,NF.EntradaSaida ";
                strSQL += " ,ISNULL(O.NaoMostrarImpostoAprox,0) AS NaoMostrarImpostoAprox,NF.RegimeTributario";
                strSQL += " ,ISNULL(NF.DescontoP,0) AS DescontoP";
                strSQL += " ,ISNULL(NF.Seguro,0) AS Seguro";
                strSQL += " ,ISNULL(NF.Frete,0) AS Frete";
                strSQL += " ,ISNULL(NF.OutrasDespesas,0) AS OutrasDespesas";
                strSQL += " FROM NotasFiscaisPropria NF ";
                strSQL += " INNER JOIN NaturezaOper O ON O.Codigo = NF.NaturezaOper ";
                // Because of the inner join on NaturezaOper, an invoice whose CFOP is not
                // registered is reported as missing.
                strSQL += " WHERE Cod = " + CodNF;



                SqlCommand oCmd = new SqlCommand(strSQL, oCnnIntesESaida);
                SqlDataReader dr = oCmd.ExecuteReader();

                if (!dr.HasRows)
                {
                    throw new InvalidOperationException("NFe não existe !");
                }

                dr.Read();


                // Items are matched by model, series, number and customer rather than by the
                // invoice Cod.
                string sWhere = string.Format(" WHERE Modelo = '{0}' AND Serie = {1} AND NumeroNF = {2} AND ClienteItens = {3}", dr["Modelo"], dr["Serie"], dr["NumeroNF"], dr["Cliente"]);

                //Simples

                if (dr["RegimeTributario"].ToString().ToUpper() == "SIMPLES NACIONAL")
                {
                    // Simples Nacional and MEI regimes both use the CSOSN switch below; the regime
                    // text is compared in uppercase.
                    isSimples = true;
                }

                if (dr["RegimeTributario"].ToString().ToUpper() == "MEI - MICROEMPREENDEDOR INDIVIDUAL")
                {
                    isSimples = true;
                }


                strSQL = "";
                strSQL += " Select Count(*) as Qtd, SUM(ValorTotalLiquido) as TotalProd  ";
                strSQL += " From NFItemsPropria " + sWhere;


                SqlCommand oCmdCountSemIndex = new SqlCommand(strSQL, oCnnIntesESaida);
                SqlDataReader drCountSemIndex = oCmdCountSemIndex.ExecuteReader();

                if (!drCountSemIndex.HasRows)
                {
                    throw new InvalidOperationException("NFe não itens lançados !");
                }

                drCountSemIndex.Read();

                if (UtilsFormater.ToDecimal(drCountSemIndex["TotalProd"]) > 0)
                {
                    if (UtilsFormater.ToDecimal(dr["DescontoP"]) != 0) { decimal aa = UtilsFormater.ToDecimal(dr["DescontoP"]) / UtilsFormater.ToDecimal(drCountSemIndex["TotalProd"]); };
                    if (UtilsFormater.ToDecimal(dr["Frete"]) != 0) { decimal aa = UtilsFormater.ToDecimal(dr["Frete"]) / UtilsFormater.ToDecimal(drCountSemIndex["TotalProd"]); };
                    if (UtilsFormater.ToDecimal(dr["Seguro"]) != 0) { decimal aa = UtilsFormater.ToDecimal(dr["Seguro"]) / UtilsFormater.ToDecimal(drCountSemIndex["TotalProd"]); };
                    if (UtilsFormater.ToDecimal(dr["OutrasDespesas"]) != 0) { decimal aa = UtilsFormater.ToDecimal(dr["OutrasDespesas"]) / UtilsFormater.ToDecimal(drCountSemIndex["TotalProd"]); };
                }

                i = 1;


                strSQL = "";
                strSQL += " SELECT *  ";
                strSQL += " FROM NFItemsPropria " + sWhere;
                strSQL += " ORDER BY ";

                // ImpOrdAlfa orders the items by description, otherwise by row Cod, and this order
                // fixes the nItem numbers.
                if ((bool)drEmpresa["ImpOrdAlfa"])
                {
                    strSQL += " Descricao ";
                }
                else
                {
                    strSQL += " Cod ";
                }






                SqlCommand oCmdProds = new SqlCommand(strSQL, oCnnIntesESaida);
                SqlDataReader drProds = oCmdProds.ExecuteReader();

               

                List<Det> objlstDet = new List<Det>();

                while (drProds.Read())
                {
                    Det objDet = new Det();
                    Prod objProd = new Prod();
                    Imposto objImposto = new Imposto();
                    ICMS objICMS = new ICMS();

                    objDet.prod = objProd;
                    objDet.imposto = objImposto;
                    objDet.imposto.ICMS = objICMS;


                    strSQL = "";
                    strSQL += " SELECT ";
                    strSQL += " ISNULL(P.ReducaoICMSNF,0) as ReducaoICMSNF,P.IPISaidaEnquadramento,P.DebitoICMS,P.CreditoICMS,P.IVA as MVA,";
                    strSQL += " dbo.fApenasNumeros(P.NCM) as NCM,P.SitTrib,P.PIS,P.COFINS,P.CodAliquota,P.OrigemMercadoria,P.CSOSN,P.CSOSN_OutrasUF,P.Numero,P.Numero1,P.EAN,";
                    strSQL += " P.UnidadeNF,P.EANNF,ISNULL(P.FatorUnNF,0) as FatorUnNF,ISNULL(P.DescricaoVenda,'') as DescricaoVenda,P.DescricaoLivre ";
                    strSQL += " ,ISNULL(N.FederalAliqNac,0) AS FederalAliqNac,ISNULL(N.FederalAliqImp,0) AS FederalAliqImp,ISNULL(N.EstadualAliq,0) AS EstadualAliq";
                    strSQL += " ,ISNULL(N.MunicipalAliq,0) AS MunicipalAliq, dbo.fApenasNumeros(P.CEST) as CESTProd, dbo.fApenasNumeros(N.CEST) as CESTNCM, P.CodAnvisa,P.cBenef,ISNULL(P.cProdANP,'') AS cProdANP ";
                    strSQL += " FROM Produtos P";
                    strSQL += " LEFT JOIN ProdutosNCM N ON N.Codigo = P.NCM";
                    // The product row is read without a row check, so an item whose product is
                    // missing throws on the first field access.
                    strSQL += " WHERE P.Codigo = " + drProds["Produto"].ToString();



                    SqlCommand oCmdProdutos = new SqlCommand(strSQL, oCnnIntesESaida);
                    SqlDataReader drProdutos = oCmdProdutos.ExecuteReader();



                    drProdutos.Read();




                    decimal qFator = UtilsFormater.ToDecimal(drProdutos["ReducaoICMSNF"]) / 100;


                    //CodEan
                    string sCodEan = drProdutos["EAN"].ToString();



                    // vProd is the gross price times the quantity, for example 2.50 × 4 = 10.00. A
                    // zero quantity uses ValorTotalLiquido for both the unit price and the total.
                    decimal precoBruto = UtilsFormater.ToDecimal(drProds["PrecoBruto"]);
                    decimal vProd = precoBruto * UtilsFormater.ToDecimal(drProds["Qtd"]);
                    decimal vProdTeste = UtilsFormater.ToDecimal(drProds["ValorTotalLiquido"]);

                    if (UtilsFormater.ToDecimal(drProds["Qtd"]) == 0)
                    {
                        precoBruto = UtilsFormater.ToDecimal(drProds["ValorTotalLiquido"]);
                        vProd = UtilsFormater.ToDecimal(drProds["ValorTotalLiquido"]);
                    }

                    /* Informações Itens */
                    objDet.nItem = i.ToString();
                    // nItem is written back so that the stored item matches its position in the
                    // document; Database.fBDExecute runs it on a new connection.
                    string sUpdateProd = string.Format("UPDATE NFItemsPropria SET nItem = {0} WHERE Cod = {1} ", i.ToString(), drProds["Cod"].ToString());
                    Database.fBDExecute(sUpdateProd, fGetConnectionString());
                    i++;

                    /* Informações do Produto */

                    string dDescricao = "";
                    string sCodNCM = "";
                    string sCESTF = "";

                    // The sales description is used only when it is longer than two characters and
                    // DescricaoLivre is off; otherwise the item's own description is used.
                    if (drProdutos["DescricaoVenda"].ToString().Length > 2 && !(bool)drProdutos["DescricaoLivre"])
                    {
                        dDescricao = drProdutos["DescricaoVenda"].ToString();
                    }
                    else
                    {
                        dDescricao = drProds["Descricao"].ToString();
                    }


                    // The description is cut to 120 characters before special characters are
                    // removed.
                    objDet.prod.xProd = UtilsString.RemoveSpecialsNFe(UtilsString.Left(dDescricao, 120));
                    objDet.prod.CFOP = UtilsString.OnlyNumericChars(UtilsString.RemoveSpecialsNFe(drProds["CFOP"]));
                    objDet.prod.uCom = UtilsString.RemoveSpecialsNFe(drProds["Unidade"]);
                    sCodNCM = UtilsString.OnlyNumericChars(UtilsString.RemoveSpecialsNFe(drProdutos["NCM"]));
                    objDet.prod.NCM = sCodNCM;
                    // Quantity is formatted with four decimals and the unit price with ten, while
                    // vProd uses the formatter's default precision.
                    objDet.prod.qCom = UtilsFormater.FormatDecimalENUS(drProds["Qtd"],4);
                    objDet.prod.vUnCom = UtilsFormater.FormatDecimalENUS(precoBruto,10);
                    objDet.prod.vProd = UtilsFormater.FormatDecimalENUS(vProd);

                    if (drProdutos["cBenef"].ToString().Length > 0)
                    {
                        objDet.prod.cBenef = drProdutos["cBenef"].ToString();
                    }

                    // The product CEST is applied after the NCM one, so it wins when both exist.
                    if (drProdutos["CESTNCM"].ToString().Length > 0){sCESTF = drProdutos["CESTNCM"].ToString(); }
                    if (drProdutos["CESTProd"].ToString().Length > 0) { sCESTF = drProdutos["CESTProd"].ToString(); }

                    if (!UtilsString.IsEmpty(drProds["PedidoCompra"].ToString()) && drProds["PedidoCompra"].ToString().Length > 0)
                    {
                        objDet.prod.xPed = drProds["PedidoCompra"].ToString();
                        
                    }

                    // nItemPed is set only for a positive numeric value.
                    if (!UtilsString.IsEmpty(drProds["PedidoCompraItem"].ToString()) && Utils.ToInt32(drProds["PedidoCompraItem"].ToString()) > 0)
                    {
                        objDet.prod.nItemPed = drProds["PedidoCompraItem"].ToString();
                       
                    }

                    if (sCESTF.Length > 0)
                    {
                        objDet.prod.CEST = UtilsString.OnlyNumericChars(UtilsString.RemoveSpecialsNFe(sCESTF));
                    }

                    objDet.prod.indTot = "1";


                    // With NFeInformarNumeroNoCodigo set, the item's Numero column becomes cProd,
                    // falling back to the product code when it is empty.
                    if (!(bool)drEmpresa["NFeInformarNumeroNoCodigo"])
                    {
                        objDet.prod.cProd = drProds["Produto"].ToString();
                    }
                    else
                    {
                        objDet.prod.cProd = drProds["Numero"].ToString();
                    }



                    if (UtilsString.IsEmpty(objDet.prod.cProd))
                    {
                        objDet.prod.cProd = drProds["Produto"].ToString();
                    }


                    // cEAN and cEANTrib start out equal; a tributary EAN can replace cEANTrib in
                    // the factor block below.
                    if (!UtilsString.IsEmpty(sCodEan))
                    {
                        objDet.prod.cEAN = sCodEan;
                        objDet.prod.cEANTrib = sCodEan;
                    }



                    List<Rastro> rastro = new List<Rastro>();
                    Rastro objRastro;

                    // A lot is looked up only for a non-zero CodLote, and only the first matching
                    // row becomes a rastro entry, with the quantity at three decimals.
                    if (UtilsFormater.ToDecimal(drProds["CodLote"]) != 0)
                    {
                        strSQL = "Select Lote,dtFabricacao,Vencimento From LotesProdutos Where Codigo = " + drProds["CodLote"].ToString() + " And Produto = " + drProds["Produto"].ToString();

                        SqlCommand oCmdLote = new SqlCommand(strSQL, oCnnIntesESaida);
                        SqlDataReader drLote = oCmdLote.ExecuteReader();

                        if (drLote.HasRows) 
                        { 
                            drLote.Read();
                            dDescricao = UtilsString.Left(dDescricao, 90) + " - " + UtilsString.Left(drLote["Lote"].ToString(), 25);

                            objRastro = new Rastro();
                            objRastro.nLote = drLote["Lote"].ToString();
                            objRastro.qLote = UtilsFormater.FormatDecimalENUS(drProds["Qtd"],3);
                            objRastro.dFab = UtilsFormater.FormatDateUS(drLote["dtFabricacao"]);
                            objRastro.dVal = UtilsFormater.FormatDateUS(drLote["Vencimento"]);
                            rastro.Add(objRastro); 
                            objDet.prod.rastro = rastro.ToArray();
                        }
                    }

                    //DI


                    strSQL = "SELECT * FROM NFItemsImportacao WHERE Codigo = " + drProds["Cod"].ToString();

                    // Only the first NFItemsImportacao row for the item is used, producing one DI
                    // entry and the II group.
                    SqlCommand oCmdNFItemsImportacao = new SqlCommand(strSQL, oCnnIntesESaida);
                    SqlDataReader drNFItemsImportacao = oCmdNFItemsImportacao.ExecuteReader();

                    if (drNFItemsImportacao.HasRows)
                    {
                        drNFItemsImportacao.Read();

                        List<DI> listDI = new List<DI>();
                        DI objDI = new DI();
                        objDI.nDI = drNFItemsImportacao["nDI"].ToString();
                        objDI.dDI = UtilsFormater.FormatDateUS(drNFItemsImportacao["dDI"]);
                        objDI.xLocDesemb = drNFItemsImportacao["xLocDesemb"].ToString();
                        objDI.UFDesemb = drNFItemsImportacao["UFDesemb"].ToString();
                        objDI.dDesemb = UtilsFormater.FormatDateUS(drNFItemsImportacao["dDesemb"]);

                        objDI.tpViaTransp = drNFItemsImportacao["tpViaTransp"].ToString();
                        objDI.vAFRMM = UtilsFormater.FormatDecimalENUS(drNFItemsImportacao["vAFRMM"]);
                        objDI.tpIntermedio = drNFItemsImportacao["tpIntermedio"].ToString();
                        objDI.cExportador = drNFItemsImportacao["cExportador"].ToString();
                        // A tpIntermedio above 1 also fills the CNPJ and UFTerceiro fields of the
                        // DI.
                        if (Utils.ToInt16(objDI.tpIntermedio) > 1)
                        {
                            objDI.CNPJ = drNFItemsImportacao["CNPJ"].ToString();
                            objDI.UFTerceiro = drNFItemsImportacao["UFTerceiro"].ToString();
                        }

                        II objII = new II();
                        objII.vBC = UtilsFormater.FormatDecimalENUS(drNFItemsImportacao["vBC"]);
                        objII.vDespAdu = UtilsFormater.FormatDecimalENUS(drNFItemsImportacao["vDespAdu"]);
                        objII.vII = UtilsFormater.FormatDecimalENUS(drNFItemsImportacao["vII"]);
                        objII.vIOF = UtilsFormater.FormatDecimalENUS(drNFItemsImportacao["vIOF"]);
                        objDet.imposto.II = objII;

                        strSQL = "SELECT * FROM NFItemsImportacaoAdicoes WHERE Codigo = " + drProds["Cod"].ToString();

                        SqlCommand oCmdNFItemsImportacaoAdicoes = new SqlCommand(strSQL, oCnnIntesESaida);
                        SqlDataReader drNFItemsImportacaoAdicoes = oCmdNFItemsImportacaoAdicoes.ExecuteReader();

                        // Only the first addition row is attached to the DI.
                        if (drNFItemsImportacaoAdicoes.HasRows)
                        {
                            drNFItemsImportacaoAdicoes.Read();
                            List<Adi> listAdi = new List<Adi>();
                            Adi objAdi = new Adi();
                            objAdi.nAdicao = drNFItemsImportacaoAdicoes["nAdicao"].ToString();
                            objAdi.nSeqAdic = drNFItemsImportacaoAdicoes["nSeqAdic"].ToString();
                            objAdi.cFabricante = drNFItemsImportacaoAdicoes["cFabricante"].ToString();

                            listAdi.Add(objAdi);

                            objDI.adi = listAdi.ToArray();
                        }

                        listDI.Add(objDI);

                        objDet.prod.DI = listDI.ToArray();
                    }

                    // Medicamento
                    if (ListNCMMed.IndexOf(UtilsString.Left(objDet.prod.NCM, 4)) != -1)
                    {
                        // Items whose NCM starts with a ListNCMMed prefix get a rastro entry;
                        // without a lot, a fixed default lot is added.
                        if (objDet.prod.rastro == null)
                        {
                            Rastro rastroMED;
                            rastroMED = new Rastro();
                            rastroMED.nLote = "99999";
                            rastroMED.qLote = UtilsFormater.FormatDecimalENUS(drProds["Qtd"], 3);
                            rastroMED.dFab = "2020-01-01";
                            rastroMED.dVal = "2030-01-01";
                            rastro.Add(rastroMED);
                            objDet.prod.rastro = rastro.ToArray();
                        }



                        Med med;
                        med = new Med();

                        // An empty or 0 ANVISA code is sent as ISENTO, and vPMC takes the gross
                        // unit price.
                        if (UtilsString.IsEmpty(drProdutos["CodAnvisa"].ToString()) || drProdutos["CodAnvisa"].ToString() == "0")
                        {
                            med.cProdANVISA = "ISENTO";
                        }
                        else
                        {
                            med.cProdANVISA = drProdutos["CodAnvisa"].ToString();
                        }

                        med.vPMC = UtilsFormater.FormatDecimalENUS(precoBruto, 2);
                        objDet.prod.med = med;
                    }




                    // FATOR

                    if (UtilsFormater.ToDecimal(drProdutos["FatorUnNF"]) == 0)
                    {
                        // Without a factor, the tributary unit, quantity and unit price copy the
                        // commercial ones.
                        objDet.prod.uTrib = objDet.prod.uCom;
                        objDet.prod.qTrib = objDet.prod.qCom;
                        objDet.prod.vUnTrib = objDet.prod.vUnCom;

                    }
                    else
                    {
                        if (drProdutos["EANNF"].ToString().Length > 0)
                        {
                            objDet.prod.cEANTrib = drProdutos["EANNF"].ToString();
                        }

                        // With a factor, the tributary quantity is multiplied by it and the unit
                        // price divided by it; for example, 2 units at 24.00 with factor 12 give
                        // 24 tributary units at 2.00.
                        objDet.prod.uTrib = UtilsString.RemoveSpecialsNFe(drProdutos["UnidadeNF"]);
                        objDet.prod.qTrib = UtilsFormater.FormatDecimalENUS(UtilsFormater.ToDecimal(drProds["Qtd"]) * UtilsFormater.ToDecimal(drProdutos["FatorUnNF"]),4);
                        objDet.prod.vUnTrib = UtilsFormater.FormatDecimalENUS(precoBruto / UtilsFormater.ToDecimal(drProdutos["FatorUnNF"]),10);
                    }




                    // A company-wide percentage puts the whole approximate tax into the state
                    // part. Otherwise the federal part (national or import rate, by origin), the
                    // state part and the municipal part come from the NCM table. For example,
                    // vProd 200 with 10 % federal and 18 % state gives 20.00 and 36.00.
                    if (UtilsFormater.ToDecimal(drEmpresa["PercImpostosAprox"]) > 0)
                    {
                        vImpostosAproxE = Math.Round(vProd * UtilsFormater.ToDecimal(drEmpresa["PercImpostosAprox"]) / 100,2);
                    }
                    else
                    {

                        if (drProdutos["OrigemMercadoria"].ToString() == "0")
                        {
                            vImpostosAproxF = Math.Round(vProd * (UtilsFormater.ToDecimal(drProdutos["FederalAliqNac"]) / 100), 2);
                        }
                        else
                        {
                            vImpostosAproxF = Math.Round(vProd * (UtilsFormater.ToDecimal(drProdutos["FederalAliqImp"]) / 100), 2);
                        }

                        vImpostosAproxE = Math.Round(vProd * (UtilsFormater.ToDecimal(drProdutos["EstadualAliq"]) / 100), 2);
                        vImpostosAproxM = Math.Round(vProd * (UtilsFormater.ToDecimal(drProdutos["MunicipalAliq"]) / 100), 2);

                    }


                    // When the operation nature hides approximate taxes, the running totals are
                    // zeroed for every item along with this item's parts, so the invoice totals
                    // stay at zero.
                    if ((bool)dr["NaoMostrarImpostoAprox"])
                    {
                        vp_ImpostosAprox = 0;
                        vp_ImpostosAproxF = 0;
                        vp_ImpostosAproxE = 0;
                        vp_ImpostosAproxM = 0;

                        vImpostosAproxF = 0;
                        vImpostosAproxE = 0;
                        vImpostosAproxM = 0;
                    }
                    else
                    {
                        vp_ImpostosAprox += vImpostosAproxF + vImpostosAproxE + vImpostosAproxM;
                        vp_ImpostosAproxF += vImpostosAproxF;
                        vp_ImpostosAproxE += vImpostosAproxE;
                        vp_ImpostosAproxM += vImpostosAproxM;
                    }



                    // vTotTrib is the sum of the three parts and is also stored on the item row.
                    objDet.imposto.vTotTrib = UtilsFormater.FormatDecimalENUS(vImpostosAproxF + vImpostosAproxE + vImpostosAproxM);

                    string sUpdateProd2 = string.Format("UPDATE NFItemsPropria SET ImpAproxVlr = {0} WHERE Cod = {1} ", objDet.imposto.vTotTrib, drProds["Cod"].ToString());
                    Database.fBDExecute(sUpdateProd2, fGetConnectionString());

                    /* Descontos e Frete e Despesas - Rateado nos itens */

                    vDescontoItem = UtilsFormater.ToDecimal(drProds["DescontoGeral$"]);

                    // Discount, freight and other expenses come already apportioned per item from
                    // the row and are set only when non-zero.
                    if (vDescontoItem != 0 )
                    {
                        objDet.prod.vDesc = UtilsFormater.FormatDecimalENUS(vDescontoItem);
                    }



                    vFreteRateado = UtilsFormater.ToDecimal(drProds["FreteProd"]);
                    if (vFreteRateado != 0 )
                    {
                        objDet.prod.vFrete = UtilsFormater.FormatDecimalENUS(vFreteRateado);
                    }

                    vOutrasDespRateado = UtilsFormater.ToDecimal(drProds["OutrasDespesasI"]);
                    if (vOutrasDespRateado != 0)
                    {
                        objDet.prod.vOutro = UtilsFormater.FormatDecimalENUS(vOutrasDespRateado);
                    }

                    string orig = drProdutos["OrigemMercadoria"].ToString();

                    // The tax code starts as the last two characters of the product's CodAliquota;
                    // a three-character item STributaria replaces it for regimes other than
                    // Simples.
                    string csosn = UtilsString.Right(drProdutos["CodAliquota"].ToString(), 2);


                    if (drProds["STributaria"].ToString().Length == 3 && !isSimples)
                    {
                        csosn = UtilsString.Right(drProds["STributaria"].ToString(), 2);
                    }

                    // An empty origin is sent as 0.
                    if (UtilsString.IsEmpty(orig)) orig = "0";

                    // TRIBUTAÇÃO DE ICMS

                    if (UtilsString.IsEmpty(drProds["STributaria"].ToString()))
                    {
                        // An item without a CST/CSOSN stops the whole build, naming the product.
                        throw new InvalidOperationException(string.Format("Produto [{0}] sem CST/CSOSN de ICMS !", drProds["Produto"].ToString()));
                    }

                    // The full STributaria value, such as 101, drives the CSOSN switch; a
                    // non-numeric value throws here.
                    int stTributaria = Convert.ToInt16(drProds["STributaria"]);

                    // Marks CSTs that may need the ICMSUFDest group; the CFOP test after the tax
                    // blocks can clear it again.
                    bool CalculoDivergente = false;

                    decimal vCreditoICMS = UtilsFormater.ToDecimal(drProdutos["CreditoICMS"]);
                    decimal vDebitoICMS = UtilsFormater.ToDecimal(drProdutos["DebitoICMS"]);

                    // Non-Simples issuers, and Simples items whose code is 61, use the CST switch
                    // on the two-digit code, and other Simples items use the CSOSN switch. A code
                    // that matches no case leaves the ICMS group empty.
                    if (!isSimples || csosn == "61")
                    {
                        switch (csosn)
                        {
                            case "00":

                                ICMS00 icms00 = new ICMS00();

                                icms00.CST = "00";
                                icms00.orig = orig;
                                icms00.modBC = "0";
                                icms00.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseICMS"]);
                                icms00.pICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMS"]);
                                icms00.vICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMSVlr"]);


                                // For CST 00, FCP is added only when the CFOP does not start with
                                // 6, and its value then goes into vp_vFCP.
                                if (UtilsFormater.ToDecimal(drProds["FCP"]) > 0 && UtilsString.Left(objDet.prod.CFOP, 1) != "6")
                                {
                                    icms00.pFCP = UtilsFormater.FormatDecimalENUS(drProds["FCP"]);
                                    icms00.vFCP = UtilsFormater.FormatDecimalENUS(drProds["FCPVlr"]);
                                    vp_vFCP += UtilsFormater.ToDecimal(drProds["FCPVlr"]);
                                }

                                objDet.imposto.ICMS.ICMS00 = icms00;
                                CalculoDivergente = true;

                                break;

                            case "02":
                                ICMS02 icms02 = new ICMS02();

                                decimal vICMSMono02;
                                // Monophase ICMS is the quantity times the fixed rate, rounded to
                                // cents; for example, 50 units give 61.00.
                                vICMSMono02 = Math.Round(UtilsFormater.ToDecimal(drProds["Qtd"]) * vAliqIBPTFed, 2);

                                icms02.CST = "02";
                                icms02.orig = orig;
                                icms02.qBCMono = UtilsFormater.FormatDecimalENUS(drProds["Qtd"],4);
                                icms02.adRemICMS = UtilsFormater.FormatDecimalENUS(vAliqIBPTFed,4);
                                icms02.vICMSMono = UtilsFormater.FormatDecimalENUS(vICMSMono02);
                                objDet.imposto.ICMS.ICMS02 = icms02;

                                vp_qBCMono += UtilsFormater.ToDecimal(drProds["Qtd"]);
                                vp_vICMSMono += vICMSMono02;

                                break;

                            case "10":

                                ICMS10 icms10 = new ICMS10();

                                icms10.CST = "10";
                                icms10.orig = orig;
                                icms10.modBC = "0";
                                icms10.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseICMS"]);
                                icms10.pICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMS"]);
                                icms10.vICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMSVlr"]);
                                icms10.modBCST = "0";
                                icms10.vBCST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                icms10.pICMSST = UtilsFormater.FormatDecimalENUS(drProds["AliqMVA"]);
                                icms10.vICMSST = UtilsFormater.FormatDecimalENUS(drProds["ICMSMVA"]);

                                // For CST 10, FCP goes into the ST part with the ST base, and its
                                // value adds to vp_vFCPST.
                                if (UtilsFormater.ToDecimal(drProds["FCP"]) > 0)
                                {
                                    icms10.vBCFCPST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                    icms10.pFCPST = UtilsFormater.FormatDecimalENUS(drProds["FCP"]);
                                    icms10.vFCPST = UtilsFormater.FormatDecimalENUS(drProds["FCPVlr"]);
                                    vp_vFCPST += UtilsFormater.ToDecimal(drProds["FCPVlr"]);
                                }

                                objDet.imposto.ICMS.ICMS10 = icms10;
                                CalculoDivergente = true;

                                break;

                            case "15":

                                ICMS15 icms15 = new ICMS15();

                                decimal vICMSMono15;
                                // CST 15 reports the same amount twice, as own and as retained
                                // monophase ICMS, and adds it to both total pairs.
                                vICMSMono15 = Math.Round(UtilsFormater.ToDecimal(drProds["Qtd"]) * vAliqIBPTFed, 2);

                                icms15.CST = "15";
                                icms15.orig = orig;

                                icms15.qBCMono = UtilsFormater.FormatDecimalENUS(drProds["Qtd"],4);
                                icms15.adRemICMS = UtilsFormater.FormatDecimalENUS(vAliqIBPTFed,4);
                                icms15.vICMSMono = UtilsFormater.FormatDecimalENUS(vICMSMono15);
                                icms15.qBCMonoReten = UtilsFormater.FormatDecimalENUS(drProds["Qtd"],4);
                                icms15.adRemICMSReten = UtilsFormater.FormatDecimalENUS(vAliqIBPTFed,4);
                                icms15.vICMSMonoReten = UtilsFormater.FormatDecimalENUS(vICMSMono15);


                                objDet.imposto.ICMS.ICMS15 = icms15;

                                vp_qBCMono += UtilsFormater.ToDecimal(drProds["Qtd"]);
                                vp_vICMSMono += vICMSMono15;

                                vp_qBCMonoReten += UtilsFormater.ToDecimal(drProds["Qtd"]);
                                vp_vICMSMonoReten += vICMSMono15;

                                break;

                            case "20":

                                ICMS20 icms20 = new ICMS20();

                                icms20.CST = "20";
                                icms20.orig = orig;
                                icms20.modBC = "0";
                                icms20.pRedBC = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                icms20.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseICMS"]);
                                icms20.pICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMS"]);
                                icms20.vICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMSVlr"]);

                                objDet.imposto.ICMS.ICMS20 = icms20;

                                // Emitters in PR get one fixed cBenef for CSTs 20 and 70 and
                                // another for 40 and 41, replacing the product's own code.
                                if (NFe.infNFe.emit.enderEmit.UF == "PR")
                                {
                                    objDet.prod.cBenef = "PR820003";
                                }

                                // Desonerated ICMS and its reason are added only when the item
                                // carries a positive amount; CSTs 30, 40, 41, 70 and 90 do the
                                // same.
                                if (UtilsFormater.ToDecimal(drProds["ICMSDesonerado"]) > 0)
                                {
                                    icms20.vICMSDeson = UtilsFormater.FormatDecimalENUS(drProds["ICMSDesonerado"]);
                                    icms20.motDesICMS = drProds["ICMSDesoneradoMotivo"].ToString();
                                }

                                CalculoDivergente = true;

                                break;

                            case "30":

                                ICMS30 icms30 = new ICMS30();

                                icms30.CST = "30";
                                icms30.orig = orig;
                                icms30.modBCST = "0";
                                icms30.pRedBCST = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                icms30.vBCST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                icms30.pICMSST = UtilsFormater.FormatDecimalENUS(drProds["AliqMVA"]);
                                icms30.vICMSST = UtilsFormater.FormatDecimalENUS(drProds["ICMSMVA"]);
                                objDet.imposto.ICMS.ICMS30 = icms30;

                                if (UtilsFormater.ToDecimal(drProds["ICMSDesonerado"]) > 0)
                                {
                                    icms30.vICMSDeson = UtilsFormater.FormatDecimalENUS(drProds["ICMSDesonerado"]);
                                    icms30.motDesICMS = drProds["ICMSDesoneradoMotivo"].ToString();
                                }

                                CalculoDivergente = true;

                                break;

                            case "40":
                                ICMS40 icms40 = new ICMS40();

                                icms40.CST = "40";
                                icms40.orig = orig;
                                objDet.imposto.ICMS.ICMS40 = icms40;

                                if (UtilsFormater.ToDecimal(drProds["ICMSDesonerado"]) > 0)
                                {
                                    icms40.vICMSDeson = UtilsFormater.FormatDecimalENUS(drProds["ICMSDesonerado"]);
                                    icms40.motDesICMS = drProds["ICMSDesoneradoMotivo"].ToString();
                                }

                                if (NFe.infNFe.emit.enderEmit.UF == "PR")
                                {
                                    objDet.prod.cBenef = "PR810002";
                                }

                                break;

                            case "41":
                                // CST 41 reuses the ICMS40 group class, carrying CST 41.
                                ICMS40 icms41 = new ICMS40();

                                icms41.CST = "41";
                                icms41.orig = orig;
                                objDet.imposto.ICMS.ICMS40 = icms41;

                                if (UtilsFormater.ToDecimal(drProds["ICMSDesonerado"]) > 0)
                                {
                                    icms41.vICMSDeson = UtilsFormater.FormatDecimalENUS(drProds["ICMSDesonerado"]);
                                    icms41.motDesICMS = drProds["ICMSDesoneradoMotivo"].ToString();
                                }

                                if (NFe.infNFe.emit.enderEmit.UF == "PR")
                                {
                                    objDet.prod.cBenef = "PR810002";
                                }

                                CalculoDivergente = true;

                                break;

                            case "50":

                                // CST 50 is written through the ICMS51 group with only the CST and
                                // origin.
                                ICMS51 icms50 = new ICMS51();

                                icms50.CST = "50";
                                icms50.orig = orig;
                                objDet.imposto.ICMS.ICMS51 = icms50;

                                CalculoDivergente = true;

                                break;

                            case "51":

                                ICMS51 icms51 = new ICMS51();

                                icms51.CST = "51";
                                icms51.orig = orig;
                                icms51.pRedBC = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                icms51.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseICMS"]);
                                icms51.pICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMS"]);
                                icms51.vICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMSVlr"]);
                                objDet.imposto.ICMS.ICMS51 = icms51;

                                CalculoDivergente = true;

                                break;

                            case "53":

                                ICMS53 icms53 = new ICMS53();

                                decimal vICMSMono53 = Math.Round(UtilsFormater.ToDecimal(drProds["Qtd"]) * vAliqIBPTFed,2 );
                                // With a deferral of 100 %, the deferred amount equals the
                                // operation amount, so vICMSMono comes out as 0.00; for example,
                                // 10 units give 12.20 for both. The operation amount is what goes
                                // into the totals.
                                decimal pDif53 = UtilsFormater.ToDecimal("100");
                                decimal vICMSMonoDif53 = Math.Round(UtilsFormater.ToDecimal(drProds["Qtd"]) * vAliqIBPTFed * (pDif53 / 100), 2);

                                icms53.CST = "53";
                                icms53.orig = orig;
                                icms53.qBCMono = UtilsFormater.FormatDecimalENUS(drProds["Qtd"],4);
                                icms53.adRemICMS = UtilsFormater.FormatDecimalENUS(vAliqIBPTFed,4);
                                icms53.vICMSMonoOp = UtilsFormater.FormatDecimalENUS(vICMSMono53);
                                icms53.pDif = UtilsFormater.FormatDecimalENUS(pDif53,4);
                                icms53.vICMSMonoDif = UtilsFormater.FormatDecimalENUS(vICMSMonoDif53);
                                icms53.vICMSMono = UtilsFormater.FormatDecimalENUS(vICMSMono53 - vICMSMonoDif53);
                                objDet.imposto.ICMS.ICMS53 = icms53;

                                vp_qBCMono += UtilsFormater.ToDecimal(drProds["Qtd"]);
                                vp_vICMSMono += vICMSMono53;


                                break;

                            case "60":

                                // CST 60 uses the ICMSST group with zero retained and destination
                                // values when the CFOP is in ListCFOPCombustivel or starts with 6,
                                // and the plain ICMS60 group otherwise.
                                if (ListCFOPCombustivel.IndexOf(objDet.prod.CFOP) != -1 || UtilsString.Left(objDet.prod.CFOP, 1) == "6")
                                {
                                    ICMSST icmsST = new ICMSST();
                                    icmsST.CST = "60";
                                    icmsST.vBCSTRet = "0.00";
                                    icmsST.vICMSSTRet = "0.00";
                                    icmsST.vBCSTDest = "0.00";
                                    icmsST.vICMSSTDest = "0.00";
                                    icmsST.orig = orig;
                                    objDet.imposto.ICMS.ICMSST = icmsST;
                                   

                                }
                                else
                                {

                                    ICMS60 icms60 = new ICMS60();

                                    icms60.CST = "60";
                                    icms60.orig = orig;
                                    objDet.imposto.ICMS.ICMS60 = icms60;
                                   
                                }



                                CalculoDivergente = true;

                                break;

                            case "61":

                                ICMS61 icms61 = new ICMS61();

                                decimal vICMSMono61;
                                // CST 61 records previously retained monophase ICMS; it is also
                                // the only code that reaches this switch for Simples issuers.
                                vICMSMono61 = Math.Round(UtilsFormater.ToDecimal(drProds["Qtd"]) * vAliqIBPTFed, 2);

                                icms61.CST = "61";
                                icms61.orig = orig;
                                icms61.qBCMonoRet = UtilsFormater.FormatDecimalENUS(drProds["Qtd"],4);
                                icms61.adRemICMSRet = UtilsFormater.FormatDecimalENUS(vAliqIBPTFed,4);
                                icms61.vICMSMonoRet = UtilsFormater.FormatDecimalENUS(vICMSMono61);

                                objDet.imposto.ICMS.ICMS61 = icms61;

                                vp_qBCMonoRet += UtilsFormater.ToDecimal(drProds["Qtd"]);
                                vp_vICMSMonoRet += vICMSMono61;

                                break;

                            case "70":

                                ICMS70 icms70 = new ICMS70();

                                icms70.CST = "70";
                                icms70.orig = orig;
                                icms70.modBC = "0";
                                
                                // pRedBC is sent only for a positive reduction, while pRedBCST
                                // takes the Reducao column whatever its value.
                                if (UtilsFormater.ToDecimal(drProds["Reducao"]) > 0)
                                {
                                    icms70.pRedBC = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                }

                                icms70.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseICMS"]);
                                icms70.pICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMS"]);
                                icms70.vICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMSVlr"]);
                                icms70.modBCST = "0";
                                icms70.pRedBCST = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                icms70.vBCST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                icms70.pICMSST = UtilsFormater.FormatDecimalENUS(drProds["AliqMVA"]);
                                icms70.vICMSST = UtilsFormater.FormatDecimalENUS(drProds["ICMSMVA"]);

                                objDet.imposto.ICMS.ICMS70 = icms70;

                                if (UtilsFormater.ToDecimal(drProds["ICMSDesonerado"]) > 0)
                                {
                                    icms70.vICMSDeson = UtilsFormater.FormatDecimalENUS(drProds["ICMSDesonerado"]);
                                    icms70.motDesICMS = drProds["ICMSDesoneradoMotivo"].ToString();
                                }

                                if (NFe.infNFe.emit.enderEmit.UF == "PR")
                                {
                                    objDet.prod.cBenef = "PR820003";
                                }

                                CalculoDivergente = true;

                                break;

                            case "90":

                                ICMS90 icms90 = new ICMS90();

                                icms90.CST = "90";
                                icms90.orig = orig;
                                icms90.modBC = "0";
                                if (UtilsFormater.ToDecimal(drProds["Reducao"]) > 0) { icms90.pRedBC = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]); }
                                icms90.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseICMS"]);
                                icms90.pICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMS"]);
                                icms90.vICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMSVlr"]);
                                // CST 90, like CSOSN 201, 202 and 900, uses ST base mode 4 with
                                // pMVAST from the MVA column.
                                icms90.modBCST = "4";
                                icms90.pMVAST = UtilsFormater.FormatDecimalENUS(drProds["MVA"]);
                                icms90.pRedBCST = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                icms90.vBCST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                icms90.pICMSST = UtilsFormater.FormatDecimalENUS(drProds["AliqMVA"]);
                                icms90.vICMSST = UtilsFormater.FormatDecimalENUS(drProds["ICMSMVA"]);

                                objDet.imposto.ICMS.ICMS90 = icms90;

                                if (UtilsFormater.ToDecimal(drProds["ICMSDesonerado"]) > 0)
                                {
                                    icms90.vICMSDeson = UtilsFormater.FormatDecimalENUS(drProds["ICMSDesonerado"]);
                                    icms90.motDesICMS = drProds["ICMSDesoneradoMotivo"].ToString();
                                }

                                CalculoDivergente = true;

                                break;

                        }

                    }
                    else
                    {

                        switch (stTributaria)
                        {
                            case 101:
                                ICMSSN101 sn101 = new ICMSSN101();
                                sn101.CSOSN = "101";
                                sn101.orig = orig;
                               
                                // The Simples credit applies the company rate to ValorTotalLiquido
                                // rather than vProd. For example, 500.00 at 1.25 % gives 6.25,
                                // which is added to vp_vAprovICMSST.
                                sn101.pCredSN = UtilsFormater.FormatDecimalENUS(drEmpresa["PercAproveitamentoICMSST"]);
                                sn101.vCredICMSSN = UtilsFormater.FormatDecimalENUS(vProdTeste * UtilsFormater.ToDecimal(drEmpresa["PercAproveitamentoICMSST"]) / 100);
                                objDet.imposto.ICMS.ICMSSN101 = sn101;

                                CalculoDivergente = true;

                                vp_vAprovICMSST += UtilsFormater.ToDecimal(sn101.vCredICMSSN);

                                break;

                            case 102:
                                ICMSSN102 sn102 = new ICMSSN102();
                                sn102.CSOSN = "102";
                                sn102.orig = orig;
                                objDet.imposto.ICMS.ICMSSN102 = sn102;

                                CalculoDivergente = true;

                                break;

                            case 103:
                                // CSOSN 103, 300 and 400 reuse the ICMSSN102 group with their own
                                // code.
                                ICMSSN102 sn103 = new ICMSSN102();
                                sn103.CSOSN = "103";
                                sn103.orig = orig;
                                objDet.imposto.ICMS.ICMSSN102 = sn103;

                                break;

                            case 201:

                                ICMSSN201 sn201 = new ICMSSN201();
                                sn201.CSOSN = "201";
                                sn201.orig = orig;

                                sn201.modBCST = "4";
                                sn201.pRedBCST = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                sn201.vBCST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                sn201.pMVAST = UtilsFormater.FormatDecimalENUS(drProds["MVA"]);
                                sn201.pICMSST = UtilsFormater.FormatDecimalENUS(drProds["AliqMVA"]);
                                sn201.vICMSST = UtilsFormater.FormatDecimalENUS(drProds["ICMSMVA"]);

                                sn201.pCredSN = UtilsFormater.FormatDecimalENUS(drEmpresa["PercAproveitamentoICMSST"]);
                                sn201.vCredICMSSN = UtilsFormater.FormatDecimalENUS(vProdTeste * UtilsFormater.ToDecimal(drEmpresa["PercAproveitamentoICMSST"]) / 100);

                                objDet.imposto.ICMS.ICMSSN201 = sn201;


                                vp_vAprovICMSST += UtilsFormater.ToDecimal(sn201.vCredICMSSN);

                                break;

                            case 202:
                                ICMSSN202 sn202 = new ICMSSN202();
                                sn202.CSOSN = "202";
                                sn202.orig = orig;
                                sn202.modBCST = "4";
                                sn202.pRedBCST = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                sn202.vBCST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                sn202.pMVAST = UtilsFormater.FormatDecimalENUS(drProds["MVA"]);
                                sn202.pICMSST = UtilsFormater.FormatDecimalENUS(drProds["AliqMVA"]);
                                sn202.vICMSST = UtilsFormater.FormatDecimalENUS(drProds["ICMSMVA"]);
                                objDet.imposto.ICMS.ICMSSN202 = sn202;

                                break;

                            case 300:
                                ICMSSN102 sn300 = new ICMSSN102();
                                sn300.CSOSN = "300";
                                sn300.orig = orig;
                                objDet.imposto.ICMS.ICMSSN102 = sn300;

                                break;

                            case 400:
                                ICMSSN102 sn400 = new ICMSSN102();
                                sn400.CSOSN = "400";
                                sn400.orig = orig;
                                objDet.imposto.ICMS.ICMSSN102 = sn400;

                                break;

                            case 500:
                                ICMSSN500 sn500 = new ICMSSN500();
                                sn500.CSOSN = "500";
                                sn500.orig = orig;
                                objDet.imposto.ICMS.ICMSSN500 = sn500;

                                break;

                            case 900:

                                ICMSSN900 sn900 = new ICMSSN900();

                                sn900.CSOSN = "900";
                                sn900.orig = orig;
                                sn900.modBC = "0";
                                sn900.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseICMS"]);
                                sn900.pICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMS"]);
                                sn900.vICMS = UtilsFormater.FormatDecimalENUS(drProds["ICMSVlr"]);
                                sn900.modBCST = "4";
                                sn900.pRedBCST = UtilsFormater.FormatDecimalENUS(drProds["Reducao"]);
                                sn900.vBCST = UtilsFormater.FormatDecimalENUS(drProds["BaseMVA"]);
                                sn900.pMVAST = UtilsFormater.FormatDecimalENUS(drProds["MVA"]);
                                sn900.pICMSST = UtilsFormater.FormatDecimalENUS(drProds["AliqMVA"]);
                                sn900.vICMSST = UtilsFormater.FormatDecimalENUS(drProds["ICMSMVA"]);
                                objDet.imposto.ICMS.ICMSSN900 = sn900;

                                break;
                        }
                    }

                    // PIS//===========================



                    PIS objPis = new PIS();

                    objDet.imposto.PIS = objPis;

                    

                    // CST below 49 with a positive rate gives PISAliq, CST below 49 with a zero
                    // rate gives PISNT, and CST 49 or above gives PISOutr with base, rate and
                    // value. For example, CST 01 at 1.65 % gives PISAliq, CST 07 at 0 gives PISNT
                    // and CST 99 gives PISOutr.
                    if (UtilsFormater.ToDecimal(drProds["PIS"]) > 0 && Utils.ToInt16(drProds["CSTPIS"].ToString()) < 49)
                    {
                        Pisaliq objPISAliq = new Pisaliq();

                        objPISAliq.CST = drProds["CSTPIS"].ToString();
                        objPISAliq.vBC = UtilsFormater.FormatDecimalENUS(drProds["BasePIS"]);
                        objPISAliq.pPIS = UtilsFormater.FormatDecimalENUS(drProds["PIS"]);
                        objPISAliq.vPIS = UtilsFormater.FormatDecimalENUS(drProds["PISVlr"]);

                        objDet.imposto.PIS.PISAliq = objPISAliq;
                    }
                    else if (UtilsFormater.ToDecimal(drProds["PIS"]) == 0 && Utils.ToInt16(drProds["CSTPIS"].ToString()) < 49)
                    {
                        PisNT objPisNT = new PisNT();
                        objPisNT.CST = drProds["CSTPIS"].ToString();
                        objDet.imposto.PIS.PISNT = objPisNT;
                    }
                    else if (Utils.ToInt16(drProds["CSTPIS"].ToString()) >= 49)
                    {
                        PisOutr objPisOutr = new PisOutr();
                        objPisOutr.CST = drProds["CSTPIS"].ToString();
                        objPisOutr.vBC = UtilsFormater.FormatDecimalENUS(drProds["BasePIS"]);
                        objPisOutr.pPIS = UtilsFormater.FormatDecimalENUS(drProds["PIS"]);
                        objPisOutr.vPIS = UtilsFormater.FormatDecimalENUS(drProds["PISVlr"]);
                        objDet.imposto.PIS.PISOutr = objPisOutr;
                    }


                    COFINS objCOFINS = new COFINS();

                    objDet.imposto.COFINS = objCOFINS;

                    // COFINS follows the same three-way choice, based on CSTCOFINS and the COFINS
                    // rate.
                    if (UtilsFormater.ToDecimal(drProds["COFINS"]) > 0 && Utils.ToInt16(drProds["CSTCOFINS"].ToString()) < 49)
                    {
                        Cofinsaliq objCOFINSAliq = new Cofinsaliq();
                        objCOFINSAliq.CST = drProds["CSTCOFINS"].ToString();
                        objCOFINSAliq.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseCOFINS"]);
                        objCOFINSAliq.pCOFINS = UtilsFormater.FormatDecimalENUS(drProds["COFINS"]);
                        objCOFINSAliq.vCOFINS = UtilsFormater.FormatDecimalENUS(drProds["COFINSVlr"]);

                        objDet.imposto.COFINS.COFINSAliq = objCOFINSAliq;
                    }
                    else if (UtilsFormater.ToDecimal(drProds["COFINS"]) == 0 && Utils.ToInt16(drProds["CSTCOFINS"].ToString()) < 49)
                    {
                        CofinsNT objCOFINSNT = new CofinsNT();
                        objCOFINSNT.CST = drProds["CSTCOFINS"].ToString();
                        objDet.imposto.COFINS.COFINSNT = objCOFINSNT;
                    }
                    else if (Utils.ToInt16(drProds["CSTCOFINS"].ToString()) >= 49)
                    {
                        CofinsOutr objCOFINSOutr = new CofinsOutr();
                        objCOFINSOutr.CST = drProds["CSTCOFINS"].ToString();
                        objCOFINSOutr.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseCOFINS"]);
                        objCOFINSOutr.pCOFINS = UtilsFormater.FormatDecimalENUS(drProds["COFINS"]);
                        objCOFINSOutr.vCOFINS = UtilsFormater.FormatDecimalENUS(drProds["COFINSVlr"]);
                        objDet.imposto.COFINS.COFINSOutr = objCOFINSOutr;
                    }

                    // Devolução
                    if (NFe.infNFe.ide.finNFe == "4")
                    {
                        // For devolution invoices (finNFe 4), a positive IPI is sent as
                        // impostoDevol with the IPI rate as pDevol, and no IPI group is built.
                        if (UtilsFormater.ToDecimal(drProds["IPIVlr"]) > 0)
                        {
                            Impostodevol objImpostoDevol = new Impostodevol();

                            objImpostoDevol.pDevol = UtilsFormater.FormatDecimalENUS(drProds["IPI"]);

                            IPIDevol objIPIDevol = new IPIDevol();

                            objIPIDevol.vIPIDevol = UtilsFormater.FormatDecimalENUS(drProds["IPIVlr"]);
                            objImpostoDevol.IPI = objIPIDevol;

                            objDet.impostoDevol = objImpostoDevol;
                        }
                    }
                    else //NAO DEVOLUÇÃO
                    {
                        // Otherwise an IPI group is built only for a two-character CSTIPI; an
                        // empty or 0 enquadramento code becomes 999.
                        if (!UtilsString.IsEmpty(drProds["CSTIPI"].ToString()) && drProds["CSTIPI"].ToString().Length == 2)
                        {
                            IPI objIPI = new IPI();

                            objIPI.CNPJProd = "00000000000000";
                            objIPI.cSelo = "N";
                            objIPI.qSelo = "0";

                            if (drProdutos["IPISaidaEnquadramento"].ToString().Length == 0 || drProdutos["IPISaidaEnquadramento"].ToString() == "0")
                            {
                                objIPI.cEnq = "999";
                            }
                            else
                            {
                                objIPI.cEnq = drProdutos["IPISaidaEnquadramento"].ToString();
                            }

                            // CSTs in ListIPINT get only the CST, and the rest carry base, rate
                            // and value.
                            if (ListIPINT.IndexOf(drProds["CSTIPI"].ToString()) != -1)
                            {
                                IpiNT objIPINT = new IpiNT();

                                objIPINT.CST = drProds["CSTIPI"].ToString();

                                objIPI.IPINT = objIPINT;
                            }
                            else
                            {
                                Ipitrib objIPITrib = new Ipitrib();

                                objIPITrib.CST = drProds["CSTIPI"].ToString();
                                objIPITrib.vBC = UtilsFormater.FormatDecimalENUS(drProds["BaseIPI"]);
                                objIPITrib.pIPI = UtilsFormater.FormatDecimalENUS(drProds["IPI"]);
                                objIPITrib.vIPI = UtilsFormater.FormatDecimalENUS(drProds["IPIVlr"]);

                                objIPI.IPITrib = objIPITrib;
                            }



                            objDet.imposto.IPI = objIPI;
                        }
                    }

                    // The ICMSUFDest group is skipped for CFOPs that do not start with 6, for
                    // 6552, 6922 and 6929, and for CFOPs in ListCFOPCombustivel.
                    if (UtilsString.Left(objDet.prod.CFOP, 1) != "6" ||
                        objDet.prod.CFOP == "6552" ||
                        objDet.prod.CFOP  == "6922" ||
                        objDet.prod.CFOP == "6929" ||
                        ListCFOPCombustivel.IndexOf(objDet.prod.CFOP) != -1)
                    {
                        CalculoDivergente = false;
                    }

                    // Any recipient IE sets indIEDest to 1 for the whole invoice, overriding the
                    // value set in GetDadosNF.
                    if (!UtilsString.IsEmpty(NFe.infNFe.dest.IE))
                    {
                        NFe.infNFe.dest.indIEDest = "1";
                    }

                    // The ICMSUFDest group needs a normal invoice (finNFe 1), an interstate
                    // destination (idDest 2), a final consumer (indFinal 1) and a non-contributor
                    // recipient (indIEDest 9).
                    if (CalculoDivergente && NFe.infNFe.ide.finNFe == "1" && NFe.infNFe.ide.idDest == "2" && NFe.infNFe.ide.indFinal == "1" && NFe.infNFe.dest.indIEDest == "9")
                    {
                        // TabelaFCP has one column per UF. The row selected is the emitter's UF;
                        // the destination UF's column is read as AliqICMSDest and the emitter UF's
                        // column as AliqICMS.
                        strSQL = string.Format("Select FCP,[{0}] as AliqICMSDest, [{1}] as AliqICMS From TabelaFCP Where UF = '{1}'", NFe.infNFe.dest.enderDest.UF, NFe.infNFe.emit.enderEmit.UF);

                        SqlCommand cmdTablaFCP = new SqlCommand(strSQL, oCnnIntesESaida);
                        SqlDataReader drTablaFCP = cmdTablaFCP.ExecuteReader();
                        drTablaFCP.Read();



                        if (drTablaFCP.HasRows)
                        {

                            decimal BaseICMS = 0;
                            decimal AliqICMS = 0;
                            decimal AliqICMSDest = 0;

                            // A zero ICMS base falls back to the item's net total.
                            if (UtilsFormater.ToDecimal(drProds["BaseICMS"]) == 0)
                            {
                                BaseICMS = UtilsFormater.ToDecimal(drProds["ValorTotalLiquido"]);
                                AliqICMS = UtilsFormater.ToDecimal(drTablaFCP["AliqICMS"]);
                                AliqICMSDest = UtilsFormater.ToDecimal(drTablaFCP["AliqICMSDest"]);

                            }
                            else
                            {
                                BaseICMS = UtilsFormater.ToDecimal(drProds["BaseICMS"]);
                                AliqICMS = UtilsFormater.ToDecimal(drTablaFCP["AliqICMS"]);
                                AliqICMSDest = UtilsFormater.ToDecimal(drTablaFCP["AliqICMSDest"]);
                            }

                            // The result is the difference between the two rates applied to the
                            // base, rounded and never negative; for example, base 1000 with
                            // AliqICMS 18 and AliqICMSDest 12 gives 60.00.
                            decimal vICMSUFDest = Math.Round((BaseICMS * AliqICMS / 100) - (BaseICMS * AliqICMSDest / 100), 2);

                            if (vICMSUFDest <= 0)
                            {
                                vICMSUFDest = 0;
                            }


                            Icmsufdest objICMSUFDest = new Icmsufdest();

                            objICMSUFDest.vBCUFDest = UtilsFormater.FormatDecimalENUS(BaseICMS);
                            objICMSUFDest.vBCFCPUFDest = UtilsFormater.FormatDecimalENUS(BaseICMS);
                            objICMSUFDest.pFCPUFDest = UtilsFormater.FormatDecimalENUS(drProds["FCP"]);
                            // pICMSUFDest takes AliqICMS and pICMSInter takes AliqICMSDest. The
                            // whole difference goes to the destination, with pICMSInterPart 100
                            // and vICMSUFRemet 0.
                            objICMSUFDest.pICMSUFDest = UtilsFormater.FormatDecimalENUS(AliqICMS);
                            objICMSUFDest.pICMSInter  = UtilsFormater.FormatDecimalENUS(AliqICMSDest);
                            objICMSUFDest.pICMSInterPart  = "100.00";
                            objICMSUFDest.vFCPUFDest = UtilsFormater.FormatDecimalENUS(drProds["FCPVlr"]);
                            objICMSUFDest.vICMSUFDest = UtilsFormater.FormatDecimalENUS(vICMSUFDest);
                            objICMSUFDest.vICMSUFRemet = "0.00";

                            objDet.imposto.ICMSUFDest = objICMSUFDest;


                            vp_vFCPUFDest += UtilsFormater.ToDecimal(drProds["FCPVlr"]);
                            vp_vICMSUFDest += vICMSUFDest;
                            vp_vICMSUFRemet += 0;
                        }
                    }

                    // The comb group is built for CFOPs in ListCFOPCombustivel or for code 61.
                    if (ListCFOPCombustivel.IndexOf(objDet.prod.CFOP) != -1 || csosn == "61")
                    {
                        string vcProdANP = drProdutos["cProdANP"].ToString();
                        Comb objComb = new Comb();


                        // Items sold in KG whose description contains GAS or GLP get a default ANP
                        // code when none is set, and pGLP 100.
                        if (objDet.prod.uTrib == "KG")
                        {

                            if (objDet.prod.xProd.ToUpper().Contains("GAS") || objDet.prod.xProd.ToUpper().Contains("GLP"))
                            {

                                if (UtilsString.IsEmpty(vcProdANP))
                                {
                                     vcProdANP = "210203001";
                                }

                                objComb.pGLP = "100.00";

                            }
                        }


                        // Any other item without an ANP code gets a different default code.
                        if (UtilsString.IsEmpty(vcProdANP))
                        {
                             vcProdANP = "320101001";
                        }

                        // The ANP lookup is parameterized; a matching row with pBio set adds pBio
                        // 0.0001.
                        SqlCommand cmdProdutosANP = new SqlCommand("Select * From TbCad_ProdutosANP Where Codigo = @Codigo", oCnnIntesESaida);
                        cmdProdutosANP.Parameters.AddWithValue("@Codigo", vcProdANP);
                        SqlDataReader drProdutosANP = cmdProdutosANP.ExecuteReader();
                        drProdutosANP.Read();

                        if (drProdutosANP.HasRows)
                        {
                            if ((bool)drProdutosANP["pBio"])
                            {
                                objComb.pBio = "0.0001";
                            }
                        }

                        objComb.cProdANP = vcProdANP;
                        // UFCons is the company's UF, and descANP repeats xProd.
                        objComb.UFCons = drEmpresa["UF"].ToString();
                        objComb.descANP = objDet.prod.xProd;

                        objDet.prod.comb = objComb;
                    }

                    // The item observation, cleaned and cut to 500 characters, becomes infAdProd.
                    if (drProds["ObsItem"].ToString().Length > 0)
                    {
                        objDet.infAdProd = UtilsString.Left(UtilsString.RemoveSpecialsNFe(drProds["ObsItem"]), 500);
                    }

                    // TOTAIZADORES /////////////////////////////////////

                    vp_BC_ICMS += UtilsFormater.ToDecimal(drProds["BaseICMS"]);
                    // These invoice totals add each row's stored values for every item whatever
                    // group was built, so GetDadosTotais reflects the database figures.
                    vp_ICMS += UtilsFormater.ToDecimal(drProds["ICMSVlr"]);

                    vp_BC_ICMS_ST += UtilsFormater.ToDecimal(drProds["BaseMVA"]);
                    vp_ICMS_ST += UtilsFormater.ToDecimal(drProds["ICMSMVA"]);
                    vp_PIS += UtilsFormater.ToDecimal(drProds["PISVlr"]);

                    vp_COFINS += UtilsFormater.ToDecimal(drProds["COFINSVlr"]);
                    vp_IPI += UtilsFormater.ToDecimal(drProds["IPIVlr"]);
                    vp_ICMSDeson += UtilsFormater.ToDecimal(drProds["ICMSDesonerado"]);


                    objlstDet.Add(objDet);

                }

                // det is assigned only after all rows succeed, so an exception leaves it unset.
                NFe.infNFe.det = objlstDet.ToArray();
            }
            finally
            {
                oCnnIntesESaida.Dispose();
            }





        }

        /// <summary>
        /// Fills ide. Fixed defaults come first, then the environment and emission type from the
        /// company and the dates and codes from the invoice. Destination and presence follow from
        /// the CFOP's first digit, and the finality from the invoice and the CFOP's devolution or
        /// adjustment flags. Referenced documents and the accountant's autXML entry are added last.
        /// It reads dest from GetDadosDestinatario and throws when the company, invoice or CFOP row
        /// is missing.
        /// </summary>
        public void GetDadosNF()
        {
            Ide objIde = new Ide();

            NFe.infNFe.ide = objIde;

            string strSQL = "";

            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                oCnn.Open();

                strSQL = "";
                strSQL += "SELECT ";
                strSQL += "  dbo.fApenasNumeros(E.CGC) AS CNPJ ";
                strSQL += "  ,C.Codigo as cCidade ";
                strSQL += "  ,U.Codigo as cUF ";
                strSQL += "  ,E.AmbienteNFe ";
                strSQL += "  ,E.NFeFuso ";
                strSQL += "  ,E.NFeEPEC ";
                strSQL += "  ,E.NFeEPEC_DataEntrada ";
                strSQL += "  ,E.NFeEPEC_Motivo ";
                strSQL += "  ,E.NFeEPEC_HoraEntrada ";
                strSQL += "  ,E.NFeResponsavelTecnico ";
                strSQL += "  ,E.SerieSaidaNFCe ";
                strSQL += " FROM Empresa E ";
                strSQL += " INNER JOIN UFsIBGE U ON U.Descricao = E.UF";
                strSQL += " INNER JOIN Cidade C ON C.Descricao = E.Cidade AND C.Estado = E.UF";



                SqlCommand oCmd = new SqlCommand(strSQL, oCnn);
                SqlDataReader dr = oCmd.ExecuteReader();

                if (!dr.HasRows)
                {
                    throw new InvalidOperationException("Empresa não Cadastrada !");
                }

                dr.Read();

                NFe.infNFe.ide.procEmi = "0";
                NFe.infNFe.ide.verProc = "SafeVeltatec";
                // cNF is set to a fixed value here; fGetXML pads whatever cNF it receives to eight
                // digits.
                NFe.infNFe.ide.cNF = "01522850";
                NFe.infNFe.ide.indFinal = "0";
                NFe.infNFe.ide.indPres = "1";
                NFe.infNFe.ide.tpImp = "1";
                // indFinal ends as 1 for every invoice.
                NFe.infNFe.ide.indFinal = "1";

                // GetDadosDestinatario must run first: dest must exist and NaoContribuinteICMS
                // must be set. GetDadosItens can still change this to 1 when dest has an IE.
                if (NaoContribuinteICMS) { NFe.infNFe.dest.indIEDest = "9"; } else { NFe.infNFe.dest.indIEDest = "1"; }
                NFe.infNFe.ide.tpAmb = UtilsString.RemoveSpecialsNFe(dr["AmbienteNFe"]);
                NFe.infNFe.ide.cMunFG = UtilsString.RemoveSpecialsNFe(dr["cCidade"]);
                NFe.infNFe.ide.cUF = UtilsString.RemoveSpecialsNFe(dr["cUF"]);

                // With NFeResponsavelTecnico set, infRespTec is filled with fixed contact values.
                if ((bool)dr["NFeResponsavelTecnico"])
                {
                    Infresptec objInfResp = new Infresptec();
                    NFe.infNFe.infRespTec = objInfResp;

                    NFe.infNFe.infRespTec.CNPJ = "11222333000181";
                    NFe.infNFe.infRespTec.xContato = "CONTATO EXEMPLO";
                    NFe.infNFe.infRespTec.email = "contato@fornecedor.example";
                    NFe.infNFe.infRespTec.fone = "1100000000";
                }

                // EPEC contingency (tpEmis 4) adds dhCont from the entry date, time and time zone,
                // and the reason as xJust.
                if (!(bool)dr["NFeEPEC"])
                {
                    NFe.infNFe.ide.tpEmis = "1";
                }
                else
                {
                    NFe.infNFe.ide.tpEmis = "4";
                    NFe.infNFe.ide.dhCont = UtilsFormater.FormatDateTimeFuso(dr["NFeEPEC_DataEntrada"], dr["NFeEPEC_HoraEntrada"], dr["NFeFuso"]);
                    NFe.infNFe.ide.xJust = UtilsString.RemoveSpecialsNFe(dr["NFeEPEC_Motivo"]);
                }



                //NFREF
                strSQL = string.Format("SELECT * FROM NotasFiscaisPropria WHERE Cod = {0} ", CodNF);

                SqlCommand oCmdNF = new SqlCommand(strSQL, oCnn);
                SqlDataReader drNF = oCmdNF.ExecuteReader();

                if (!drNF.HasRows)
                {
                    throw new InvalidOperationException("NFe não existe !");
                }

                drNF.Read();

                string natOp = UtilsString.RemoveSpecialsNFe(drNF["NaturezaOper"]);


                // The CFOP code read from the invoice is formatted as a number into this lookup.
                strSQL = string.Format("SELECT Descricao,ISNULL(devolucao,0) as Devolucao,ISNULL(Ajuste,0) as Ajuste FROM NaturezaOper WHERE Codigo = {0}", natOp);

                SqlCommand oCmdNatOp = new SqlCommand(strSQL, oCnn);
                SqlDataReader drNatOp = oCmdNatOp.ExecuteReader();

                if (!drNatOp.HasRows)
                {
                    throw new InvalidOperationException("Natureza de Operação não existe !");
                }

                drNatOp.Read();

                // EntradaSaida E gives an entry invoice (tpNF 0); any other value gives an exit.
                if (drNF["EntradaSaida"].ToString() == "E")
                {
                    NFe.infNFe.ide.tpNF = "0";
                }
                else
                {
                    NFe.infNFe.ide.tpNF = "1";
                }

                // idDest starts at 1, and UF EX gives 3. The CFOP tests run last: a CFOP starting
                // with 2 or 6 gives 2, one starting with 7 gives 3, and each also sets indPres 9.
                // For example, CFOP 6102 gives idDest 2 and indPres 9.
                NFe.infNFe.ide.idDest = "1";

                if (NFe.infNFe.dest.enderDest.UF == "EX")
                {
                    NFe.infNFe.ide.idDest = "3";
                }


                if (UtilsString.Left(natOp, 1) == "2")
                {
                    NFe.infNFe.ide.idDest = "2";
                    NFe.infNFe.ide.indPres = "9";
                }

                if (UtilsString.Left(natOp, 1) == "6")
                {
                    NFe.infNFe.ide.idDest = "2";
                    NFe.infNFe.ide.indPres = "9";
                }

                if (UtilsString.Left(natOp, 1) == "7")
                {
                    NFe.infNFe.ide.idDest = "3";
                    NFe.infNFe.ide.indPres = "9";
                }





                string nfeModelo = UtilsString.RemoveSpecialsNFe(drNF["Modelo"]);
                string nfeSerie = UtilsString.RemoveSpecialsNFe(drNF["Serie"]);
                string nfeNumeroNF = UtilsString.RemoveSpecialsNFe(drNF["NumeroNF"]);


                NFe.infNFe.ide.mod = nfeModelo;
                NFe.infNFe.ide.serie = nfeSerie;
                NFe.infNFe.ide.nNF = nfeNumeroNF;

                // Dates pass through FormatDateTimeFuso with the company time zone, and dhSaiEnt
                // is set only when Saida has a value.
                NFe.infNFe.ide.dhEmi = UtilsFormater.FormatDateTimeFuso(drNF["Emissao"], null, dr["NFeFuso"]);

                if (!UtilsString.IsEmpty(drNF["Saida"].ToString()))
                {
                    NFe.infNFe.ide.dhSaiEnt = UtilsFormater.FormatDateTimeFuso(drNF["Saida"], null, dr["NFeFuso"]);
                }

                NFe.infNFe.ide.natOp = UtilsString.Left(UtilsString.RemoveSpecialsNFe(drNatOp["Descricao"]), 60);

                // finNFe comes from the invoice; CFOP 999 or an adjustment CFOP then forces 3, and
                // a devolution CFOP forces 4, which wins when both flags are set.
                NFe.infNFe.ide.finNFe = UtilsString.RemoveSpecialsNFe(drNF["NFeFinalidade"]);

                if (natOp.Equals("999") || (bool)drNatOp["Ajuste"])
                {
                    NFe.infNFe.ide.finNFe = "3";
                }

                // Devolução
                if ((bool)drNatOp["Devolucao"])
                {
                    NFe.infNFe.ide.finNFe = "4";
                }

                if (UtilsString.RemoveSpecialsNFe(drNF["PedidoCompra"]).Length > 0)
                {
                    Compra objCompra = new Compra();

                    NFe.infNFe.compra = objCompra;
                    NFe.infNFe.compra.xPed = UtilsString.RemoveSpecialsNFe(drNF["PedidoCompra"]);
                }


                // Referenced documents are looked up by this invoice's model, series and number.
                strSQL = string.Format("SELECT ChaveRef FROM NotasFiscaisPropriaReferenciadas WHERE Modelo = '{0}' AND Serie = {1} AND NumeroNF = {2}", nfeModelo, nfeSerie, nfeNumeroNF);

                SqlCommand oCmdNFRef = new SqlCommand(strSQL, oCnn);
                SqlDataReader drNFRef = oCmdNFRef.ExecuteReader();

                if (drNFRef.HasRows)
                {

                    List<Nfref> lstNfref = new List<Nfref>();
                    Nfref objNfref = new Nfref();

                    string sChaveNFe = "";

                    while (drNFRef.Read())
                    {
                        objNfref = new Nfref();
                        sChaveNFe = UtilsString.RemoveSpecialsNFe(drNFRef["ChaveRef"]);

                        // For CFOP 5929 and 6929, a reference that is not 44 characters long is
                        // sent as a refNF of model 02. It carries the emitter's UF, CNPJ and NFC-e
                        // series, and an AAMM made of the current two-digit year and month.
                        if (natOp.Equals("5929") || natOp.Equals("6929"))
                        {
                            if (sChaveNFe.Length != 44)
                            {

                                RefNF objRefNF = new RefNF();
                                objRefNF.cUF = UtilsString.RemoveSpecialsNFe(dr["cUF"]);
                                objRefNF.AAMM = DateTime.Now.ToString("yy") + DateTime.Now.ToString("MM");
                                objRefNF.CNPJ = UtilsString.RemoveSpecialsNFe(dr["CNPJ"]);
                                objRefNF.mod = "02";
                                objRefNF.serie = UtilsString.RemoveSpecialsNFe(dr["SerieSaidaNFCe"]);
                                objRefNF.nNF = sChaveNFe;
                                objNfref.refNF = objRefNF;
                                lstNfref.Add(objNfref);
                                continue;
                            }
                        }



                        // For other references, a 44-character key becomes refNFe. Anything else
                        // becomes a model 04 reference using the recipient's UF (the first two
                        // characters of its municipality code), as a refNF with its CNPJ or a
                        // refNFP with its CPF.
                        if (sChaveNFe.Length == 44)
                        {
                            objNfref.refNFe = sChaveNFe;
                        }
                        else
                        {
                            if (NFe.infNFe.dest.CPF == null)
                            {
                                // NF MODELO 04
                                RefNF objRefNF = new RefNF();
                                objRefNF.cUF = UtilsString.Left(NFe.infNFe.dest.enderDest.cMun, 2);
                                objRefNF.AAMM = DateTime.Now.ToString("yy") + DateTime.Now.ToString("MM");
                                objRefNF.CNPJ = NFe.infNFe.dest.CNPJ;
                                objRefNF.mod = "04";
                                objRefNF.serie = "0";
                                objRefNF.nNF = sChaveNFe;
                                objNfref.refNF = objRefNF;
                            }
                            else
                            {
                                RefNFP objRefNFP = new RefNFP();
                                objRefNFP.cUF = UtilsString.Left(NFe.infNFe.dest.enderDest.cMun, 2);
                                objRefNFP.AAMM = DateTime.Now.ToString("yy") + DateTime.Now.ToString("MM");
                                objRefNFP.CPF = NFe.infNFe.dest.CPF;
                                objRefNFP.mod = "04";
                                objRefNFP.serie = "0";
                                objRefNFP.nNF = sChaveNFe;
                                objNfref.refNFP = objRefNFP;

                            }
                        }



                        lstNfref.Add(objNfref);

                    }

                    NFe.infNFe.ide.NFref = lstNfref.ToArray();
                }

                //FIM NF REF


                //AUTXML

                strSQL = "Select dbo.fApenasNumeros(CNPJ) AS CNPJ From Contabilista";


                SqlCommand oCmdContabilista = new SqlCommand(strSQL, oCnn);
                SqlDataReader drContabilista = oCmdContabilista.ExecuteReader();

                // Only the first Contabilista row is read, and it is added to autXML only when its
                // CNPJ has 14 characters.
                if (drContabilista.HasRows)
                {
                    drContabilista.Read();
                    if (UtilsString.RemoveSpecialsNFe(drContabilista["CNPJ"]).Length == 14)
                    {

                        List<Autxml> lstAutxml = new List<Autxml>();
                        Autxml objAutxml = new Autxml();
                        objAutxml.CNPJ = UtilsString.RemoveSpecialsNFe(drContabilista["CNPJ"]);
                        lstAutxml.Add(objAutxml);
                        NFe.infNFe.autXML = lstAutxml.ToArray();

                    }
                }




            }
        }

        /// <summary>
        /// Builds ICMSTot from the det array (products, discount, freight, other expenses) and from
        /// the vp_ sums gathered by GetDadosItens, and stores the approximate-tax total on the
        /// invoice row. Insurance and II are sent as zero. It must run after GetDadosItens because
        /// it sums NFe.infNFe.det.
        /// </summary>
        public void GetDadosTotais()
        {
            Total objTotal = new Total();


            Icmstot objICMSTot = new Icmstot();

            vp_TotalProd = NFe.infNFe.det.Sum(d => UtilsFormater.ToDecimal(d.prod.vProd));


            // GetDadosItens leaves vDesc, vFrete and vOutro unset on items where they are zero, so
            // these sums depend on UtilsFormater.ToDecimal for unset values.
            vp_DescontoItem = NFe.infNFe.det.Sum(d => UtilsFormater.ToDecimal(d.prod.vDesc));

            vp_Frete = NFe.infNFe.det.Sum(d => UtilsFormater.ToDecimal(d.prod.vFrete));
            vp_OutrasDespesas = NFe.infNFe.det.Sum(d => UtilsFormater.ToDecimal(d.prod.vOutro));

            objICMSTot.vTotTrib = UtilsFormater.FormatDecimalENUS(vp_ImpostosAprox);

            // Stores the formatted total on the invoice through a separate connection.
            string sUpdateProd = string.Format("UPDATE NotasFiscaisPropria SET TotalImpAprox = {0} WHERE Cod = {1} ", objICMSTot.vTotTrib, CodNF);
            Database.fBDExecute(sUpdateProd, fGetConnectionString());


            objICMSTot.vProd = UtilsFormater.FormatDecimalENUS(vp_TotalProd);
            objICMSTot.vDesc = UtilsFormater.FormatDecimalENUS(vp_DescontoItem);
            objICMSTot.vFrete = UtilsFormater.FormatDecimalENUS(vp_Frete);
            objICMSTot.vOutro = UtilsFormater.FormatDecimalENUS(vp_OutrasDespesas);
            objICMSTot.vSeg = "0.00";
            objICMSTot.vICMSDeson = UtilsFormater.FormatDecimalENUS(vp_ICMSDeson);

            objICMSTot.vBC = UtilsFormater.FormatDecimalENUS(vp_BC_ICMS);
            objICMSTot.vICMS = UtilsFormater.FormatDecimalENUS(vp_ICMS);
            objICMSTot.vBCST = UtilsFormater.FormatDecimalENUS(vp_BC_ICMS_ST);
            objICMSTot.vST = UtilsFormater.FormatDecimalENUS(vp_ICMS_ST);

            objICMSTot.vPIS = UtilsFormater.FormatDecimalENUS(vp_PIS);
            objICMSTot.vCOFINS = UtilsFormater.FormatDecimalENUS(vp_COFINS);
            // Monophase totals are set only when above zero, with quantities at two decimals.
            if (vp_qBCMono > 0) { objICMSTot.qBCMono = UtilsFormater.FormatDecimalENUS(vp_qBCMono,2); }
            if (vp_vICMSMono > 0) { objICMSTot.vICMSMono = UtilsFormater.FormatDecimalENUS(vp_vICMSMono); }

            if (vp_qBCMonoReten > 0) { objICMSTot.qBCMonoReten = UtilsFormater.FormatDecimalENUS(vp_qBCMonoReten,2); }
            if (vp_vICMSMonoReten > 0) { objICMSTot.vICMSMonoReten = UtilsFormater.FormatDecimalENUS(vp_vICMSMonoReten); }

            if (vp_qBCMonoRet > 0) { objICMSTot.qBCMonoRet = UtilsFormater.FormatDecimalENUS(vp_qBCMonoRet,2); }
            if (vp_vICMSMonoRet > 0) { objICMSTot.vICMSMonoRet = UtilsFormater.FormatDecimalENUS(vp_vICMSMonoRet); }




            objICMSTot.vII = "0.00";

            // For devolution the IPI total moves to vIPIDevol and vIPI is zero; otherwise it is
            // the reverse.
            if (NFe.infNFe.ide.finNFe == "4")
            {
                objICMSTot.vIPIDevol = UtilsFormater.FormatDecimalENUS(vp_IPI);
                objICMSTot.vIPI = "0.00";
            }
            else
            {
                objICMSTot.vIPIDevol = "0.00";
                objICMSTot.vIPI = UtilsFormater.FormatDecimalENUS(vp_IPI);
            }

            // vNF = products − desonerated ICMS + ST + FCP-ST + IPI + other expenses + freight −
            // discount; for example, 1000 − 0 + 100 + 0 + 30 + 0 + 20 − 50 = 1100.00. Insurance
            // and vFCP are not part of the sum.
            objICMSTot.vNF = UtilsFormater.FormatDecimalENUS(vp_TotalProd - vp_ICMSDeson + vp_ICMS_ST + vp_vFCPST + vp_IPI + vp_OutrasDespesas + vp_Frete - vp_DescontoItem);


            objICMSTot.vFCP = UtilsFormater.FormatDecimalENUS(vp_vFCP);
            objICMSTot.vFCPST = UtilsFormater.FormatDecimalENUS(vp_vFCPST);
            objICMSTot.vFCPSTRet = "0.00";
            objICMSTot.vFCPUFDest = UtilsFormater.FormatDecimalENUS(vp_vFCPUFDest);
            objICMSTot.vICMSUFDest = UtilsFormater.FormatDecimalENUS(vp_vICMSUFDest);
            objICMSTot.vICMSUFRemet = UtilsFormater.FormatDecimalENUS(vp_vICMSUFRemet);

            objTotal.ICMSTot = objICMSTot;
            NFe.infNFe.total = objTotal;
        }

        /// <summary>
        /// Builds transp from the invoice's carrier code, freight mode, vehicle and volume fields.
        /// When the carrier lacks a name or document and the CFOP is in ListCFOPCombustivel, the
        /// recipient's data are used instead, and a name that is still empty becomes O MESMO. dest
        /// must be filled beforehand.
        /// </summary>
        public void GetDadosTransportador()
        {
            string cpfcnpj = "";
            string nome = "";
            string incEstadual = "";
            string endereco = "";
            string municipioNome = "";
            string ufTransp = "";


            string strSQL = "";

            using (SqlConnection oCnn = new SqlConnection(fGetConnectionString()))
            {
                oCnn.Open();

                strSQL = "";
                strSQL += "SELECT ";
                strSQL += "\tISNULL(NaturezaOper,0) as CFOP";
                strSQL += "\t,ISNULL(FreteConta,0) as FreteConta";
                strSQL += "\t,ISNULL(Transportador,0) as Transportador";
                strSQL += "   ,ISNULL(Placa,'') as Placa ";
                strSQL += "   ,ISNULL(UF,'') as UF ";
                strSQL += "   ,ISNULL(Qtd,0) as Qtd ";
                strSQL += "   ,ISNULL(Especie,'') as Especie ";
                strSQL += "   ,ISNULL(Marca,'') as Marca ";
                strSQL += "   ,ISNULL(Numero,'') as Numero ";
                strSQL += "   ,ISNULL(PesoLiquido,0) as PesoLiquido ";
                strSQL += "   ,ISNULL(PesoBruto,0) as PesoBruto ";
                strSQL += " FROM NotasFiscaisPropria WHERE Cod = " + CodNF.ToString() + " ";

                SqlCommand oCmd = new SqlCommand(strSQL, oCnn);
                SqlDataReader dr = oCmd.ExecuteReader();

                if (!dr.HasRows)
                {
                    throw new InvalidOperationException("NFe não existe !");
                }

                dr.Read();

                // A missing carrier (code 0 from ISNULL) finds no row and leaves the fields empty.
                SqlCommand oCmdTransp = new SqlCommand(string.Format("Select * From Transportadora Where Codigo = {0}", dr["Transportador"].ToString()), oCnn);
                SqlDataReader drTransp = oCmdTransp.ExecuteReader();


                if (drTransp.HasRows)
                {
                    drTransp.Read();

                    nome = UtilsString.RemoveSpecialsNFe(drTransp["Descricao"]);
                    cpfcnpj = UtilsString.OnlyNumericChars(drTransp["CgcCpf"].ToString());
                    incEstadual = drTransp["Inscricao"].ToString();
                    endereco = UtilsString.RemoveSpecialsNFe(drTransp["Endereco"]);
                    municipioNome = UtilsString.RemoveSpecialsNFe(drTransp["Cidade"]);
                    ufTransp = UtilsString.RemoveSpecialsNFe(drTransp["UF"]);
                    // The IE is reduced to digits unless it is ISENTO, which is kept as text.
                    if (incEstadual.ToUpper() != "ISENTO") { incEstadual = UtilsString.OnlyNumericChars(incEstadual); }



                }

                if (nome.Length == 0 || cpfcnpj.Length == 0)
                {
                    if (ListCFOPCombustivel.IndexOf(dr["CFOP"].ToString()) != -1)
                    {

                        // When both a CNPJ and a CPF exist, the CPF assigned second wins; an IE
                        // found earlier is kept.
                        if (!UtilsString.IsEmpty(NFe.infNFe.dest.CNPJ))
                        {
                            cpfcnpj = NFe.infNFe.dest.CNPJ;
                        }

                        if (!UtilsString.IsEmpty(NFe.infNFe.dest.CPF))
                        {
                            cpfcnpj = NFe.infNFe.dest.CPF;
                        }


                        nome = NFe.infNFe.dest.xNome;
                        endereco = NFe.infNFe.dest.enderDest.xLgr + " " + NFe.infNFe.dest.enderDest.nro;
                        municipioNome = NFe.infNFe.dest.enderDest.xMun;
                        ufTransp = NFe.infNFe.dest.enderDest.UF;

                    }




                }

                if (nome.Length == 0)
                {
                    nome = "O MESMO";
                }





                Transp objTransp = new Transp();

                Transporta objTransportadora = new Transporta();
                objTransportadora.xNome = UtilsString.RemoveSpecialsNFe(nome);

                // Documents of other lengths are left out; a 12-character value sets neither CPF
                // nor CNPJ.
                if (cpfcnpj.Length == 11) { objTransportadora.CPF = cpfcnpj; }
                if (cpfcnpj.Length == 14) { objTransportadora.CNPJ = cpfcnpj; }
                if (incEstadual.Length > 0) { objTransportadora.IE = incEstadual; }
                // The address is cut to 60 characters before it is cleaned.
                if (endereco.Length > 0) { objTransportadora.xEnder = UtilsString.RemoveSpecialsNFe(UtilsString.Left(endereco, 60)); }
                if (municipioNome.Length > 0) { objTransportadora.xMun = UtilsString.RemoveSpecialsNFe(municipioNome); }
                if (ufTransp.Length > 0) { objTransportadora.UF = UtilsString.RemoveSpecialsNFe(ufTransp); }

                objTransp.transporta = objTransportadora;

                // Vehicle data are added only for CFOPs starting with 5, and only when both plate
                // and UF are present.
                if (UtilsString.Left(dr["CFOP"].ToString(), 1) == "5")
                {
                    if (dr["Placa"].ToString().Length > 0 && dr["UF"].ToString().Length > 0)
                    {
                        Veictransp objVeicTransp = new Veictransp();
                        objVeicTransp.placa = UtilsString.RemoveSpecialsNFe(dr["Placa"]);
                        objVeicTransp.UF = UtilsString.RemoveSpecialsNFe(dr["UF"]);
                        objTransp.veicTransp = objVeicTransp;

                    }
                }






                List<Vol> lstVol = new List<Vol>();
                Vol objVol = new Vol();

                // A single volume entry is sent, with the quantity at zero decimals and the
                // weights at three decimals.
                objVol.qVol = UtilsFormater.FormatDecimalENUS(dr["Qtd"], 0);
                if (dr["Especie"].ToString().Length > 0) { objVol.esp = UtilsString.RemoveSpecialsNFe(dr["Especie"]); }
                if (dr["Marca"].ToString().Length > 0) { objVol.marca = UtilsString.RemoveSpecialsNFe(dr["Marca"]); }
                if (dr["Numero"].ToString().Length > 0) { objVol.nVol = UtilsString.RemoveSpecialsNFe(dr["Numero"]); }
                objVol.pesoL = UtilsFormater.FormatDecimalENUS(dr["PesoLiquido"],3);
                objVol.pesoB = UtilsFormater.FormatDecimalENUS(dr["PesoBruto"],3);
                lstVol.Add(objVol);

                objTransp.vol = lstVol.ToArray();


                // modFrete comes straight from FreteConta, and ISNULL turns a missing value into
                // 0.
                objTransp.modFrete = UtilsString.RemoveSpecialsNFe(dr["FreteConta"]);


                NFe.infNFe.transp = objTransp;


            }
        }



        #endregion
    }


}
