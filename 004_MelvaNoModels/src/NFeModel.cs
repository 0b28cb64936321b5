/*
 * These classes map, through XmlSerializer, onto nested NF-e elements. NFeModel pairs infNFe with
 * infNFeSupl, and the item, payment, reference and tax classes hang beneath them. A property
 * without an attribute is written as a child element under its own property name. Values,
 * including amounts and codes, are kept as strings, so whatever text the caller sets is written
 * unchanged.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class NFeModel
    {
        public Infnfe infNFe { get; set; }
        public Infnfesupl infNFeSupl { get; set; }
    }

    public class Nfref
    {
        public string refNFe { get; set; }
        public string refCTe { get; set; }
        /// <summary>
        /// The refNF, refNFP and refECF groups are alternatives beside refNFe and refCTe;
        /// XmlSerializer writes nothing for a null reference, so only the ones that are set appear.
        /// </summary>
        [XmlElement("refNF")]
        public RefNF refNF { get; set; }
        [XmlElement("refNFP")]
        public RefNFP refNFP { get; set; }
        [XmlElement("refECF")]
        public RefECF refECF { get; set; }
    }

    public class Pag
    {
        /// <summary>
        /// An array marked with XmlElement becomes repeated detPag siblings directly inside pag,
        /// with no wrapping element; a null array writes none.
        /// </summary>
        [XmlElement("detPag")]
        public Detpag[] detPag { get; set; }
        /// <summary>
        /// vTroco follows the detPag entries because XmlSerializer writes members in declared
        /// order.
        /// </summary>
        public string vTroco { get; set; }
    }

    public class Detpag
    {
        public string indPag { get; set; }
        public string tPag { get; set; }
        public string xPag { get; set; }
        public string vPag { get; set; }
        [XmlElement("card")]
        public Card card { get; set; }
    }

    public class Fordia
    {
        public string dia { get; set; }
        public string qtde { get; set; }
    }

    public class Deduc
    {
        public string xDed { get; set; }
        public string vDed { get; set; }
    }

    public class Autxml
    {
        public string CNPJ { get; set; }
    }

    public class Det
    {
        /// <summary>
        /// nItem is written as an attribute on the det element, not as a child, and each item
        /// numbers itself.
        /// </summary>
        [XmlAttribute]
        public string nItem { get; set; }
        [XmlElement("prod")]
        public Prod prod { get; set; }
        [XmlElement("imposto")]
        public Imposto imposto { get; set; }
        [XmlElement("impostoDevol")]
        public Impostodevol impostoDevol { get; set; }
        /// <summary>
        /// infAdProd comes after the tax groups in output, matching its declared position.
        /// </summary>
        public string infAdProd { get; set; }
    }

    public class OrigComb
    {
        public string indImport { get; set; }
        public string cUFOrig { get; set; }
        public string pOrig { get; set; }
    }

    public class Detexport
    {
        public string nDraw { get; set; }
        [XmlElement("exportInd")]
        public Exportind exportInd { get; set; }
    }

    public class Med
    {
        public string cProdANVISA { get; set; }
        public string xMotivoIsencao { get; set; }
        public string vPMC { get; set; }
    }

    public class Imposto
    {
        public string vTotTrib { get; set; }
        [XmlElement("ICMS")]
        public ICMS ICMS { get; set; }
        [XmlElement("IPI")]
        public IPI IPI { get; set; }
        [XmlElement("II")]
        public II II { get; set; }
        [XmlElement("PIS")]
        public PIS PIS { get; set; }
        [XmlElement("COFINS")]
        public COFINS COFINS { get; set; }
        [XmlElement("ICMSUFDest")]
        public Icmsufdest ICMSUFDest { get; set; }
    }

    public class IpiNT
    {
        public string CST { get; set; }
    }

    /// <summary>
    /// Each non-null group is written as its own child, so a caller fills the one PIS form that
    /// applies and leaves the others null.
    /// </summary>
    public class PIS
    {
        [XmlElement("PISAliq")]
        public Pisaliq PISAliq { get; set; }
        [XmlElement("PISST")]
        public PisST PISST { get; set; }
        [XmlElement("PISNT")]
        public PisNT PISNT { get; set; }
        [XmlElement("PISOutr")]
        public PisOutr PISOutr { get; set; }
    }

    public class PisNT
    {
        public string CST { get; set; }
    }

    public class PisST
    {
        public string vBC { get; set; }
        public string pPIS { get; set; }
        public string vPIS { get; set; }
    }
}
