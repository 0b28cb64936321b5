/*
 * Plain classes, one per ICMS group of an NF-e item, with no logic. Under XmlSerializer, which Ide
 * and Prod in this namespace are annotated for, each property is written as an element of the same
 * name in declaration order, and a null property is left out. Every amount and rate is a string
 * the caller formats; nothing here computes or checks a tax. The ICMS classes open with orig and
 * CST, the ICMSSN ones with orig and CSOSN.
 */
namespace MelvaNo.Models
{
    /// <summary>
    /// With vBC 100.00 and pICMS 18.00, the caller must also set vICMS to 18.00, since nothing
    /// derives it; pFCP and vFCP left null do not appear.
    /// </summary>
    public class ICMS00
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string modBC { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string pFCP { get; set; }
        public string vFCP { get; set; }
    }

    /// <summary>
    /// qBCMono and adRemICMS take the place of vBC and pICMS; vICMSMono holds the caller's result.
    /// </summary>
    public class ICMS02
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string qBCMono { get; set; }
        public string adRemICMS { get; set; }
        public string vICMSMono { get; set; }
    }

    /// <summary>
    /// Own-operation fields come first, then the ST fields ending with vFCPST; moving a property
    /// moves its element in the output.
    /// </summary>
    public class ICMS10
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string modBC { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string modBCST { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
        public string vBCFCPST { get; set; }
        public string pFCPST { get; set; }
        public string vFCPST { get; set; }
    }

    /// <summary>
    /// Repeats the ICMS02 fields and adds the three Reten fields after them; the two classes share
    /// no base type.
    /// </summary>
    public class ICMS15
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string qBCMono { get; set; }
        public string adRemICMS { get; set; }
        public string vICMSMono { get; set; }
        public string qBCMonoReten { get; set; }
        public string adRemICMSReten { get; set; }
        public string vICMSMonoReten { get; set; }
    }

    public class ICMS20
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string modBC { get; set; }
        public string pRedBC { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string vICMSDeson { get; set; }
        public string motDesICMS { get; set; }
    }

    /// <summary>
    /// Apart from vICMSDeson and motDesICMS, only ST fields; there is no vBC or pICMS here.
    /// </summary>
    public class ICMS30
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string modBCST { get; set; }
        public string pRedBCST { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
        public string vICMSDeson { get; set; }
        public string motDesICMS { get; set; }
    }

    /// <summary>
    /// Leaving both Deson fields null writes only orig and CST.
    /// </summary>
    public class ICMS40
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string vICMSDeson { get; set; }
        public string motDesICMS { get; set; }
    }

    public class ICMS51
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string pRedBC { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
    }

    /// <summary>
    /// vICMSMonoOp, pDif and vICMSMonoDif are written before vICMSMono.
    /// </summary>
    public class ICMS53
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string qBCMono { get; set; }
        public string adRemICMS { get; set; }
        public string vICMSMonoOp { get; set; }
        public string pDif { get; set; }
        public string vICMSMonoDif { get; set; }
        public string vICMSMono { get; set; }
    }

    /// <summary>
    /// A filled instance writes exactly two elements.
    /// </summary>
    public class ICMS60
    {
        public string orig { get; set; }
        public string CST { get; set; }
    }

    public class ICMS61
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string qBCMonoRet { get; set; }
        public string adRemICMSRet { get; set; }
        public string vICMSMonoRet { get; set; }
    }

    /// <summary>
    /// Carries pRedBC beside the own-operation fields and pRedBCST beside the ST fields.
    /// </summary>
    public class ICMS70
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string modBC { get; set; }
        public string pRedBC { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string modBCST { get; set; }
        public string pRedBCST { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
        public string vICMSDeson { get; set; }
        public string motDesICMS { get; set; }
    }

    /// <summary>
    /// Unlike ICMS70, vBC comes before pRedBC, and pMVAST sits between modBCST and pRedBCST.
    /// </summary>
    public class ICMS90
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string modBC { get; set; }
        public string vBC { get; set; }
        public string pRedBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string modBCST { get; set; }
        public string pMVAST { get; set; }
        public string pRedBCST { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
        public string vICMSDeson { get; set; }
        public string motDesICMS { get; set; }
    }

    /// <summary>
    /// No properties: an instance serializes as an empty element, and a null one is omitted.
    /// </summary>
    public class ICMSPart
    {
    }

    public class ICMSST
    {
        public string orig { get; set; }
        public string CST { get; set; }
        public string vBCSTRet { get; set; }
        public string vICMSSTRet { get; set; }
        public string vBCSTDest { get; set; }
        public string vICMSSTDest { get; set; }
    }

    /// <summary>
    /// Adds the credit fields pCredSN and vCredICMSSN after orig and CSOSN.
    /// </summary>
    public class ICMSSN101
    {
        public string orig { get; set; }
        public string CSOSN { get; set; }
        public string pCredSN { get; set; }
        public string vCredICMSSN { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes inherited members first, so the order is orig, CSOSN, the six ST
    /// fields, then pCredSN and vCredICMSSN; an ICMSSN201 held in a property typed ICMSSN202 must
    /// be made known to XmlSerializer through XmlInclude or extraTypes, or serialization throws.
    /// </summary>
    public class ICMSSN201 : ICMSSN202
    {
        public string pCredSN { get; set; }
        public string vCredICMSSN { get; set; }
    }

    /// <summary>
    /// Also the base of ICMSSN201, so a field added here appears in both groups.
    /// </summary>
    public class ICMSSN202
    {
        public string orig { get; set; }
        public string CSOSN { get; set; }
        public string modBCST { get; set; }
        public string pMVAST { get; set; }
        public string pRedBCST { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
    }

    public class ICMSSN500
    {
        public string orig { get; set; }
        public string CSOSN { get; set; }
    }

    /// <summary>
    /// Set only the fields needed; null ones stay out of the XML.
    /// </summary>
    public class ICMSSN900
    {
        public string orig { get; set; }
        public string CSOSN { get; set; }
        public string modBC { get; set; }
        public string vBC { get; set; }
        public string pICMS { get; set; }
        public string vICMS { get; set; }
        public string modBCST { get; set; }
        public string pMVAST { get; set; }
        public string pRedBCST { get; set; }
        public string vBCST { get; set; }
        public string pICMSST { get; set; }
        public string vICMSST { get; set; }
    }
}
