/*
 * The Infnfe properties list the note sections in the order XmlSerializer writes them, so
 * reordering properties changes element order in the output. Arrays become repeated sibling
 * elements, and null members are left out. Total, Transp, Cobr and Infadic group their own
 * children the same way, down to small leaf classes that hold only strings.
 */
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    /// <summary>
    /// XmlRoot applies only when Infnfe is itself the serialized root; nested under NFeModel, the
    /// element takes its name from the infNFe property.
    /// </summary>
    [XmlRoot("infNFe")]
    public class Infnfe
    {
        [XmlElement("ide")]
        public Ide ide { get; set; }
        [XmlElement("emit")]
        public Emit emit { get; set; }
        [XmlElement("avulsa")]
        public Avulsa avulsa { get; set; }
        [XmlElement("dest")]
        public Dest dest { get; set; }
        [XmlElement("retirada")]
        public Retirada retirada { get; set; }
        [XmlElement("entrega")]
        public Entrega entrega { get; set; }
        /// <summary>
        /// One autXML element is written per array entry.
        /// </summary>
        [XmlElement("autXML")]
        public Autxml[] autXML { get; set; }
        /// <summary>
        /// One det element per item, each carrying its own nItem attribute.
        /// </summary>
        [XmlElement("det")]
        public Det[] det {  get; set; }
        [XmlElement("total")]
        public Total total { get; set; }
        [XmlElement("transp")]
        public Transp transp { get; set; }
        [XmlElement("cobr")]
        public Cobr cobr { get; set; }
        /// <summary>
        /// Several pag elements can be written in sequence, each with its own detPag list.
        /// </summary>
        [XmlElement("pag")]
        public Pag[] pag { get; set; }
        [XmlElement("infAdic")]
        public Infadic infAdic { get; set; }
        [XmlElement("exporta")]
        public Exporta exporta { get; set; }
        [XmlElement("compra")]
        public Compra compra { get; set; }
        [XmlElement("cana")]
        public Cana cana { get; set; }
        [XmlElement("infRespTec")]
        public Infresptec infRespTec { get; set; }
    }

    public class Total
    {
        [XmlElement("ICMSTot")]
        public Icmstot ICMSTot { get; set; }
        [XmlElement("ISSQNtot")]
        public Issqntot ISSQNtot { get; set; }
        [XmlElement("retTrib")]
        public Rettrib retTrib { get; set; }
    }

    public class Transp
    {
        /// <summary>
        /// modFrete has no attribute, so it is written as a modFrete child and comes first because
        /// it is declared first.
        /// </summary>
        public string modFrete { get; set; }
        [XmlElement("transporta")]
        public Transporta transporta { get; set; }
        [XmlElement("retTransp")]
        public Rettransp retTransp { get; set; }
        [XmlElement("veicTransp")]
        public Veictransp veicTransp { get; set; }
        /// <summary>
        /// reboque and vol repeat as siblings inside transp, after any veicTransp.
        /// </summary>
        [XmlElement("reboque")]
        public Reboque[] reboque { get; set; }
        [XmlElement("vol")]
        public Vol[] vol { get; set; }
    }

    public class Lacre
    {
        public string nLacre { get; set; }
    }

    public class Cobr
    {
        [XmlElement("fat")]
        public Fat fat { get; set; }
        /// <summary>
        /// Each Dup entry becomes a separate dup element following fat.
        /// </summary>
        [XmlElement("dup")]
        public Dup[] dup { get; set; }
    }


    public class Infadic
    {
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
        /// <summary>
        /// The obsCont, obsFisco and procRef lists follow the two plain text fields, each repeated
        /// without a wrapper.
        /// </summary>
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

    /// <summary>
    /// Obsfisco has the same fields as Obscont, but it is a separate type so it serializes under
    /// obsFisco.
    /// </summary>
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
}
