/*
 * Request shape for a DFe distribution query. The caller sets one of distNSU, consNSU or
 * consChNFe; versao and ns take their defaults from ConfigsAppAux.
 */
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class distDFeInt
    {
        public string tpAmb { get; set; }
        public string cUFAutor { get; set; }
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        [XmlElement("distNSU")]
        public distNSU distNSU { get; set; }
        [XmlElement("consNSU")]
        public consNSU consNSU { get; set; }
        [XmlElement("consChNFe")]
        public consChNFe consChNFe { get; set; }
        /// <summary>
        /// versao and ns are public fields, not properties, yet XmlSerializer still writes them as
        /// attributes.
        /// </summary>
        [XmlAttribute]
        public string versao = MelvaNo.Models.ConfigsAppAux.versaoDFe;
        /// <summary>
        /// Stripping "xmlns=" and the quotes leaves the bare URI, written as an ordinary attribute
        /// named ns, not as a namespace declaration.
        /// </summary>
        [XmlAttribute]
        public string ns = MelvaNo.Models.ConfigsAppAux.xmlnsDFe.Replace("xmlns=", "").Replace("\"", "");
    }

    public class distNSU
    {
        public string ultNSU { get; set; }
    }
    public class consNSU
    {
        public string NSU { get; set; }
    }
    public class consChNFe
    {
        public string chNFe { get; set; }
    }
}
