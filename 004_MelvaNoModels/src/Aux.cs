/*
 * Fixed strings used to build NF-e and DFe XML text and to reach the listed web service endpoints,
 * plus a settable group of directory paths.
 */
namespace MelvaNo.Models
{
    public class ConfigsAppAux
    {
        /// <summary>
        /// The value carries its own double quotes, so it can be concatenated straight into an
        /// attribute; versaoDFe has none and is used as a bare value.
        /// </summary>
        public const string versaoNFe = "\"4.00\"";
        public const string versaoDFe = "1.01";
        /// <summary>
        /// Both hold the whole attribute text, not just the URI, which is why distDFeInt strips
        /// "xmlns=" and the quotes.
        /// </summary>
        public const string xmlnsDFe = "xmlns=\"http://www.portalfiscal.inf.br/nfe\"";
        public const string xmlnsNFe = "xmlns=\"http://www.portalfiscal.inf.br/nfe\"";
        public const string cabXML = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        public const string URL_DistribuicaoDFe = "https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx";
        public const string URL_RecepcaoEventoAN = "https://www.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx";
        public const string URL_ConsultarGTINDFe = "https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx";
    }

    public class ConfigAppNFe
    {
        public string DiretorioPrincipal { get; set; }
        public string DiretorioFenneDex { get; set; }
        public string DiretorioConfigEmpresas { get; set; }

    }

}
