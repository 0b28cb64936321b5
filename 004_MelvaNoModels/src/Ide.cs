/*
 * Classes for the identification, issuer and recipient parts of an NF-e, shaped for XmlSerializer.
 * Each property becomes an element of the same name in declaration order, null ones are left out,
 * and every value is a string the caller formats. Ide holds the header fields and its NFref array,
 * Emit and Dest each nest one address, and RefNF and RefNFP differ only in CNPJ against CPF.
 */
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class Ide
    {
        public string cUF { get; set; }
        public string cNF { get; set; }
        public string natOp { get; set; }
        public string mod { get; set; }
        public string serie { get; set; }
        public string nNF { get; set; }
        /// <summary>
        /// dhEmi, dhSaiEnt and dhCont are written exactly as the caller's text, offset included.
        /// </summary>
        public string dhEmi { get; set; }
        public string dhSaiEnt { get; set; }
        public string tpNF { get; set; }
        public string idDest { get; set; }
        public string cMunFG { get; set; }
        public string tpImp { get; set; }
        public string tpEmis { get; set; }
        public string cDV { get; set; }
        public string tpAmb { get; set; }
        public string finNFe { get; set; }
        public string indFinal { get; set; }
        public string indPres { get; set; }
        public string indIntermed { get; set; }
        public string procEmi { get; set; }
        public string verProc { get; set; }
        public string dhCont { get; set; }
        public string xJust { get; set; }
        /// <summary>
        /// Each array item becomes its own sibling NFref element with no wrapper: two entries write
        /// two NFref elements, and a null or empty array writes none.
        /// </summary>
        [XmlElement("NFref")]
        public Nfref[] NFref { get; set; }
    }

    public class RefNF
    {
        public string cUF { get; set; }
        /// <summary>
        /// AAMM is text, so a leading zero is kept.
        /// </summary>
        public string AAMM { get; set; }
        public string CNPJ { get; set; }
        public string mod { get; set; }
        public string serie { get; set; }
        public string nNF { get; set; }
    }

    public class RefNFP
    {
        public string cUF { get; set; }
        public string AAMM { get; set; }
        public string CPF { get; set; }
        public string mod { get; set; }
        public string serie { get; set; }
        public string nNF { get; set; }
    }

    public class RefECF
    {
    }

    public class Emit
    {
        /// <summary>
        /// Set either CNPJ or CPF and leave the other null, so that only one element is written.
        /// </summary>
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        /// <summary>
        /// Names the element enderEmit, the same as the property; the address is written as one
        /// nested element.
        /// </summary>
        [XmlElement("enderEmit")]
        public Enderemit enderEmit { get; set; }
        public string IE { get; set; }
        public string CRT { get; set; }
    }

    public class Enderemit
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xBairro { get; set; }
        public string cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
        public string cPais { get; set; }
        public string xPais { get; set; }
        public string fone { get; set; }
    }

    public class Avulsa
    {
    }

    public class Dest
    {
        /// <summary>
        /// CNPJ, CPF and idEstrangeiro work the same way: any left null is omitted.
        /// </summary>
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string idEstrangeiro { get; set; }
        public string xNome { get; set; }
        [XmlElement("enderDest")]
        public Enderdest enderDest { get; set; }
        public string indIEDest { get; set; }
        public string IE { get; set; }
        public string ISUF { get; set; }
    }

    public class Enderdest
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        /// <summary>
        /// xCpl, missing from Enderemit, is written between nro and xBairro.
        /// </summary>
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        public string cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
        public string cPais { get; set; }
        public string xPais { get; set; }
        public string fone { get; set; }
    }

    public class Retirada
    {
    }

    public class Entrega
    {
    }
}
