/*
 * Data holders for the totals, transport, billing, payment card, purchase and technical-contact
 * sections of a fiscal document. Every member is a public string auto-property with no logic, so
 * amounts, weights, quantities and dates are kept as text exactly as set. Any parsing, checking or
 * formatting happens elsewhere. Several classes declare no members at all and carry no data.
 */
namespace MelvaNo.Models
{
    /// <summary>
    /// Every amount is a string, so nothing here checks that vNF or any other value is numeric or
    /// consistent with the rest. A caller that adds or compares them must parse them first, and a
    /// property left null simply holds no value.
    /// </summary>
    public class Icmstot
    {
        public string vBC { get; set; }
        public string vICMS { get; set; }
        public string vICMSDeson { get; set; }
        public string vFCPUFDest { get; set; }
        public string vICMSUFDest { get; set; }
        public string vICMSUFRemet { get; set; }
        public string vFCP { get; set; }
        public string vBCST { get; set; }
        public string vST { get; set; }
        public string vFCPST { get; set; }
        public string vFCPSTRet { get; set; }
        public string qBCMono { get; set; }
        public string vICMSMono { get; set; }
        public string qBCMonoReten { get; set; }
        public string vICMSMonoReten { get; set; }
        public string qBCMonoRet { get; set; }
        public string vICMSMonoRet { get; set; }
        public string vProd { get; set; }
        public string vFrete { get; set; }
        public string vSeg { get; set; }
        public string vDesc { get; set; }
        public string vII { get; set; }
        public string vIPI { get; set; }
        public string vIPIDevol { get; set; }
        public string vPIS { get; set; }
        public string vCOFINS { get; set; }
        public string vOutro { get; set; }
        public string vNF { get; set; }
        public string vTotTrib { get; set; }
    }

    /// <summary>
    /// Declares no members, so an instance carries nothing beyond its own presence.
    /// </summary>
    public class Issqntot
    {
    }

    public class Rettrib
    {
    }

    /// <summary>
    /// CNPJ and CPF are separate properties, and nothing here stops both from being set or both
    /// from being left null.
    /// </summary>
    public class Transporta
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string IE { get; set; }
        public string xEnder { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
    }

    public class Rettransp
    {
    }

    public class Veictransp
    {
        public string placa { get; set; }
        public string UF { get; set; }
    }

    public class Reboque
    {
    }

    /// <summary>
    /// Counts and weights are text, so their decimal separator is whatever the caller writes.
    /// </summary>
    public class Vol
    {
        public string qVol { get; set; }
        public string esp { get; set; }
        public string marca { get; set; }
        public string nVol { get; set; }
        public string pesoL { get; set; }
        public string pesoB { get; set; }
    }

    /// <summary>
    /// vLiq is set independently; nothing here derives it from vOrig and vDesc.
    /// </summary>
    public class Fat
    {
        public string nFat { get; set; }
        public string vOrig { get; set; }
        public string vDesc { get; set; }
        public string vLiq { get; set; }
    }

    /// <summary>
    /// dVenc is plain text, with no date type or format check.
    /// </summary>
    public class Dup
    {
        public string nDup { get; set; }
        public string dVenc { get; set; }
        public string vDup { get; set; }
    }

    /// <summary>
    /// CNPJ here is independent of any other CNPJ in these models; each class keeps its own copy.
    /// </summary>
    public class Card
    {
        public string tpIntegra { get; set; }
        public string CNPJ { get; set; }
        public string tBand { get; set; }
        public string cAut { get; set; }
    }

    public class Exporta
    {
    }

    public class Compra
    {
        public string xPed { get; set; }
    }

    public class Cana
    {
    }

    /// <summary>
    /// All four contact fields are optional text with no format validation.
    /// </summary>
    public class Infresptec
    {
        public string CNPJ { get; set; }
        public string xContato { get; set; }
        public string email { get; set; }
        public string fone { get; set; }
    }
}
