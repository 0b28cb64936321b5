/*
 * Defines request and response shapes for cancel, consult, send, synchronous send, PDF and XML
 * generation and Inutilizar, plus log records and a GTIN class. Requests hold every value, numbers
 * and dates included, as strings; responses pair an int status and descricao with text payloads
 * such as xml or pdf. The log classes instead use decimal for numeric columns and DateTime for
 * Data, so they keep typed values where the requests keep text.
 */
using System;
using Newtonsoft.Json;


namespace MelvaNo.Models
{
    // Models para Cancelar NF-e
    #region Cancelar NF-e
    public class OprCancelarReq
    {
        public string cAmbienteNFe { get; set; }

        public string CpfCnpj { get; set; }

        public string chNFe { get; set; }

        public string Protocolo { get; set; }

        public string UF { get; set; }

        public string Municipio { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// nSeqEvento and Data are strings, so no numeric or date parsing happens when this object
        /// is bound.
        /// </summary>
        public string nSeqEvento { get; set; }

        public string xJust { get; set; }
    }

    public class OprCancelarResp
    {
        /// <summary>
        /// Every response here has an int status and a descricao; protocolo is on the cancel,
        /// consult, both send and Inutilizar responses but not on the PDF or XML generation ones.
        /// </summary>
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }

        public string protocolo { get; set; }
    }
    #endregion

    // Models para Consultar NF-e
    #region Consultar NF-e
    public class OprConsultarReq
    {
        public string cAmbienteNFe { get; set; }

        public string CpfCnpj { get; set; }

        /// <summary>
        /// chNFe and Chave are separate properties; either may be filled or left null, and nothing
        /// here links them.
        /// </summary>
        public string chNFe { get; set; }

        public string Chave { get; set; }
    }

    public class OprConsultarResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }

        /// <summary>
        /// xmldestinatario is a second XML text beside xml, and either may be null when left unset.
        /// </summary>
        public string xmldestinatario { get; set; }

        public string protocolo { get; set; }
    }
    #endregion

    // Models de Enviar NF-e
    #region EnviarNfe
    public class OprEnviarReq
    {
        /// <summary>
        /// This send request takes only CpfCnpj and the XML text, with no cAmbienteNFe, unlike the
        /// synchronous request below.
        /// </summary>
        public string CpfCnpj { get; set; }

        public string XML { get; set; }
    }

    public class OprEnviarResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string protocolo { get; set; }

        public string xml { get; set; }

        public string qrcode { get; set; }
    }
    #endregion

    // Models para Enviar NF-e em modo síncrono
    #region Enviar Síncrono
    public class OprEnviarSincronoReq
    {
        public string cAmbienteNFe { get; set; }

        public string CpfCnpj { get; set; }

        public string XML { get; set; }
    }

    public class OprEnviarSincronoResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }

        public string protocolo { get; set; }

        /// <summary>
        /// numero and code128 are text fields that, of the two send responses, only the synchronous
        /// one carries.
        /// </summary>
        public string numero { get; set; }

        public string qrcode { get; set; }

        public string code128 { get; set; }
    }

    #endregion

    // Models de Gerar PDF e XML
    #region GerarPDFXML
    public class OprGerarPDFReq
    {
        public string CpfCnpj { get; set; }

        /// <summary>
        /// Both XML and Chave are accepted, and this class does not require either one.
        /// </summary>
        public string XML { get; set; }

        public string Chave { get; set; }
    }

    public class OprGerarPDFResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string pdf { get; set; }
    }

    public class OprGerarXMLReq
    {
        public string CpfCnpj { get; set; }

        /// <summary>
        /// Json carries the input as text; the matching response returns xml and chave strings.
        /// </summary>
        public string Json { get; set; }
    }

    public class OprGerarXMLResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }

        public string chave { get; set; }
    }
    #endregion

    // Models de Inutilizar NF-e
    #region Inutilizar NF-e
    public class OprInutilizarReq
    {
        public string cAmbienteNFe { get; set; }

        public string CpfCnpj { get; set; }

        public string UF { get; set; }

        public string Ano { get; set; }

        public string Modelo { get; set; }

        public string Serie { get; set; }

        /// <summary>
        /// NFIni and NFFin are strings, so nothing here orders them or checks that they are
        /// numeric.
        /// </summary>
        public string NFIni { get; set; }

        public string NFFin { get; set; }

        public string xJust { get; set; }
    }

    public class OprInutilizarResp
    {
        public int status { get; set; }

        public string descricao { get; set; }

        public string xml { get; set; }

        public string protocolo { get; set; }
    }
    #endregion

    //Models de Log de NF-e
    #region Log NFe
    public class OprNFeLog
    {
        public string Chave { get; set; }

        public string Tipo { get; set; }

        /// <summary>
        /// Numeric columns use decimal, which holds integers such as 123456789 exactly; unset ones
        /// default to 0.
        /// </summary>
        public decimal cCliente { get; set; }

        public string CpfCnpj { get; set; }

        /// <summary>
        /// Data is a DateTime value type, so if never assigned it holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime Data { get; set; }

        public decimal cAmbiente { get; set; }

        public decimal Serie { get; set; }

        public decimal Numero { get; set; }

        public decimal cStat { get; set; }

        public string xMotivo { get; set; }

        public string Protocolo { get; set; }

        public string Assinada { get; set; }

        public string Destinatario { get; set; }

        /// <summary>
        /// Request and Response are strings, so the exchanged payloads are stored as text in the
        /// record.
        /// </summary>
        public string Request { get; set; }

        public string Response { get; set; }
    }

    public class OprDFeBuscaLog
    {
        public decimal cCliente { get; set; }

        public string CpfCnpj { get; set; }

        public DateTime Data { get; set; }

        public decimal cAmbiente { get; set; }

        /// <summary>
        /// pesqNSU, ultNSU and maxNSU are decimals here, whereas OprBuscarDestinadaReq passes
        /// ultNSU as a string, so moving a value between them needs a parse.
        /// </summary>
        public decimal pesqNSU { get; set; }

        public decimal ultNSU { get; set; }

        public decimal maxNSU { get; set; }

        public decimal cStat { get; set; }

        public string xMotivo { get; set; }

        public string Request { get; set; }

        public string Response { get; set; }
    }

    public class OprDFeTratadaLog
    {
        /// <summary>
        /// NSU is a decimal beside the Chave string; neither carries a uniqueness rule here.
        /// </summary>
        public decimal NSU { get; set; }

        public string Chave { get; set; }

        public decimal cCliente { get; set; }

        public string CpfCnpj { get; set; }

        public DateTime Data { get; set; }

        public decimal cAmbiente { get; set; }

        /// <summary>
        /// Modelo is a string while Serie and Numero are decimals, the same split used by the
        /// download and event logs.
        /// </summary>
        public string Modelo { get; set; }

        public decimal Serie { get; set; }

        public decimal Numero { get; set; }

        public string CNPJ { get; set; }

        public string IE { get; set; }

        public string Nome { get; set; }

        public DateTime Emissao { get; set; }

        /// <summary>
        /// ValorNF uses decimal, so an amount such as 1234.56 is held without binary rounding.
        /// </summary>
        public decimal ValorNF { get; set; }

        public string DFeXML { get; set; }
    }

    public class OprDFeDownloadLog
    {
        public string Chave { get; set; }

        public decimal cCliente { get; set; }

        public string CpfCnpj { get; set; }

        public DateTime Data { get; set; }

        public decimal cAmbiente { get; set; }

        public string Modelo { get; set; }

        public decimal Serie { get; set; }

        public decimal Numero { get; set; }

        public string XML { get; set; }

        public decimal cStat { get; set; }

        public string xMotivo { get; set; }

        public string Request { get; set; }

        public string Response { get; set; }
    }

    public class OprDFeEventoLog
    {
        public string Chave { get; set; }

        public decimal cCliente { get; set; }

        public string CpfCnpj { get; set; }

        public DateTime Data { get; set; }

        public string Modelo { get; set; }

        public decimal cAmbiente { get; set; }

        public decimal Serie { get; set; }

        public decimal Numero { get; set; }

        public string DescEvento { get; set; }

        /// <summary>
        /// TpEvento and IdEvento are decimals here, while OprManifestarReq and OprCartaCorrecaoReq
        /// carry tpEvento as a string.
        /// </summary>
        public decimal TpEvento { get; set; }

        public decimal IdEvento { get; set; }

        public string Orgao { get; set; }    

        public string xJustificativa { get; set; }

        public decimal cStat { get; set; }

        public string xMotivo { get; set; }

        public string Protocolo { get; set; }

        public string Assinada { get; set; }

        public string Request { get; set; }

        public string Response { get; set; }
    }
    #endregion

    /// <summary>
    /// Three int fields and a Descricao string; IsInterno is an int rather than a bool, so any
    /// integer fits, and unset ints default to 0.
    /// </summary>
    public class GTIN
    {
        public int CodigoI { get; set; }

        public int CodigoF { get; set; }

        public int IsInterno { get; set; }

        public string Descricao { get; set; }
    }
}
