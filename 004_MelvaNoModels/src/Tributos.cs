/*
 * Data holders for per-item tax details, each made of string properties with no logic. IPI nests
 * two optional sub-objects, and their XmlElement attributes fix the element names used when
 * XmlSerializer writes or reads them. PisOutr and CofinsOutr inherit every member of their base
 * classes and add none.
 */
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class IPI
    {
        public string CNPJProd { get; set; }
        public string cSelo { get; set; }
        public string qSelo { get; set; }
        public string cEnq { get; set; }
        /// <summary>
        /// XmlSerializer writes no element for a null reference property by default. Setting only
        /// IPITrib or only IPINT therefore produces only that element.
        /// </summary>
        [XmlElement("IPITrib")]
        public Ipitrib IPITrib { get; set; }
        [XmlElement("IPINT")]
        public IpiNT IPINT { get; set; }
    }

    public class Ipitrib
    {
        public string CST { get; set; }
        public string vBC { get; set; }
        public string pIPI { get; set; }
        public string vIPI { get; set; }
    }

    public class II
    {
        public string vBC { get; set; }
        public string vDespAdu { get; set; }
        public string vII { get; set; }
        public string vIOF { get; set; }
    }

    /// <summary>
    /// Nothing here computes vPIS from vBC and pPIS; callers must keep them consistent.
    /// </summary>
    public class Pisaliq
    {
        public string CST { get; set; }
        public string vBC { get; set; }
        public string pPIS { get; set; }
        public string vPIS { get; set; }
    }

    /// <summary>
    /// Inherits CST, vBC, pPIS and vPIS from Pisaliq unchanged, so serialized content is the same
    /// four elements.
    /// </summary>
    public class PisOutr : Pisaliq
    {
    }

    public class Cofinsaliq
    {
        public string CST { get; set; }
        public string vBC { get; set; }
        public string pCOFINS { get; set; }
        public string vCOFINS { get; set; }
    }

    /// <summary>
    /// Inherits the four Cofinsaliq members unchanged.
    /// </summary>
    public class CofinsOutr : Cofinsaliq
    {
    }

    /// <summary>
    /// None of these values is derived from the others here; the caller sets each one and must keep
    /// them consistent.
    /// </summary>
    public class Icmsufdest
    {
        public string vBCUFDest { get; set; }
        public string vBCFCPUFDest { get; set; }
        public string pFCPUFDest { get; set; }
        public string pICMSUFDest { get; set; }
        public string pICMSInter { get; set; }
        public string pICMSInterPart { get; set; }
        public string vFCPUFDest { get; set; }
        public string vICMSUFDest { get; set; }
        public string vICMSUFRemet { get; set; }
    }
}
