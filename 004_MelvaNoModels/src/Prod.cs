/*
 * Product part of an NF-e item for XmlSerializer. Its scalar fields are strings written in
 * declaration order, and the repeating DI and rastro arrays, with adi inside each DI, are marked
 * [XmlElement], so each entry becomes its own sibling element without a wrapper. med and comb nest
 * single objects, and Exportind has no members.
 */
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class Prod
    {
        public string cProd { get; set; }
        public string cEAN { get; set; }
        public string xProd { get; set; }
        public string NCM { get; set; }
        public string CEST { get; set; }
        public string cBenef { get; set; }
        public string CFOP { get; set; }
        public string uCom { get; set; }
        /// <summary>
        /// Nothing ties these together: buying 3 at 2.50 needs vProd set to 7.50 by the caller.
        /// </summary>
        public string qCom { get; set; }
        public string vUnCom { get; set; }
        public string vProd { get; set; }
        public string cEANTrib { get; set; }
        public string uTrib { get; set; }
        public string qTrib { get; set; }
        public string vUnTrib { get; set; }
        public string vFrete { get; set; }
        public string vDesc { get; set; }
        public string vOutro { get; set; }
        public string indTot { get; set; }
        /// <summary>
        /// Two entries write two DI elements after indTot and before xPed; null or empty writes
        /// none.
        /// </summary>
        [XmlElement("DI")]
        public DI[] DI { get; set; }
        public string xPed { get; set; }
        public string nItemPed { get; set; }
        [XmlElement("rastro")]
        public Rastro[] rastro { get; set; }
        [XmlElement("med")]
        public Med med { get; set; }
        /// <summary>
        /// med and comb are each omitted when null.
        /// </summary>
        [XmlElement("comb")]
        public Comb comb { get; set; }
    }

    public class DI
    {
        public string nDI { get; set; }
        public string dDI { get; set; }
        public string xLocDesemb { get; set; }
        public string UFDesemb { get; set; }
        public string dDesemb { get; set; }
        public string tpViaTransp { get; set; }
        public string vAFRMM { get; set; }
        public string tpIntermedio { get; set; }
        public string CNPJ { get; set; }
        public string UFTerceiro { get; set; }
        public string cExportador { get; set; }
        /// <summary>
        /// adi entries nest inside their own DI, so each DI element holds only its own adi
        /// elements.
        /// </summary>
        [XmlElement("adi")]
        public Adi[] adi { get; set; }
    }

    public class Adi
    {
        public string nAdicao { get; set; }
        public string nSeqAdic { get; set; }
        public string cFabricante { get; set; }
    }

    public class Rastro
    {
        public string nLote { get; set; }
        public string qLote { get; set; }
        public string dFab { get; set; }
        public string dVal { get; set; }
    }

    public class Comb
    {
        public string cProdANP { get; set; }
        public string descANP { get; set; }
        public string pGLP { get; set; }
        public string UFCons { get; set; }
        public string pBio { get; set; }
    }

    public class Exportind
    {
    }
}
