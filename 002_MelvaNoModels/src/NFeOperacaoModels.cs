using DraveMex;
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class Lacre
    {
        public string nLacre { get; set; }
    }

    public class Cobr
    {
        [XmlElement("fat")]
        public Fat fat { get; set; }

        [XmlElement("dup")]
        public Dup[] dup { get; set; }
    }

    public class Pag
    {
        [XmlElement("detPag")]
        public Detpag[] detPag { get; set; }

        public string vTroco { get; set; }
    }

    public class Detpag
    {
        public string indPag { get; set; }

        public string tPag { get; set; }

        public string vPag { get; set; }

        [XmlElement("card")]
        public Card card { get; set; }
    }

    public class Infadic
    {
        public string infAdFisco { get; set; }

        public string infCpl { get; set; }

        [XmlElement("obsCont")]
        public Obscont[] obsCont { get; set; }

        [XmlElement("obsFisco")]
        public Obsfisco[] obsFisco { get; set; }

        [XmlElement("procRef")]
        public Procref[] procRef { get; set; }
    }

    public class Obscont
    {
        public string xCampo { get; set; }

        public string xTexto { get; set; }
    }

    public class Obsfisco
    {
        public string xCampo { get; set; }

        public string xTexto { get; set; }
    }

    public class Procref
    {
        public string nProc { get; set; }

        public string indProc { get; set; }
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
        [XmlAttribute]
        public string nItem { get; set; }

        [XmlElement("prod")]
        public Prod prod { get; set; }

        [XmlElement("imposto")]
        public Imposto imposto { get; set; }

        [XmlElement("impostoDevol")]
        public Impostodevol impostoDevol { get; set; }

        public string infAdProd { get; set; }

    }

    public class Detexport
    {
        public string nDraw { get; set; }

        [XmlElement("exportInd")]
        public Exportind exportInd { get; set; }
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

    public class PIS
    {
        [XmlElement("PISAliq")]
        public Pisaliq PISAliq { get; set; }

        [XmlElement("PISST")]
        public PisST PISST { get; set; }

        [XmlElement("PISNT")]
        public PisNT PISNT { get; set; }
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

    public class COFINS
    {
        [XmlElement("COFINSAliq")]
        public Cofinsaliq COFINSAliq { get; set; }
        [XmlElement("COFINSST")]
        public CofinsST COFINSST { get; set; }
        [XmlElement("COFINSNT")]
        public CofinsNT COFINSNT { get; set; }
    }

    public class CofinsST
    {
        public string vBC { get; set; }
        public string pCOFINS { get; set; }
        public string vCOFINS { get; set; }
    }

    public class CofinsNT
    {
        public string CST { get; set; }
    }

    public class Impostodevol
    {
        public string pDevol { get; set; }

        [XmlElement("IPI")]
        public IPIDevol IPI { get; set; }
    }

    public class IPIDevol
    {
        public string pDevol { get; set; }

        public string vIPIDevol { get; set; }
    }

    public class Infnfesupl
    {
        public string qrCode { get; set; }

        public string urlChave { get; set; }
    }
}

namespace MelvaNo
{
    public static class AppConfigs
    {
        public static Models.ConfigAppNFe appNFe;
    }

    
}
