/*
 * Groups the COFINS variants as optional child elements; XmlSerializer binds each property to the
 * element name in its attribute and omits null properties when writing.
 */
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class COFINS
    {
        [XmlElement("COFINSAliq")]
        public Cofinsaliq COFINSAliq { get; set; }

        [XmlElement("COFINSST")]
        public CofinsST COFINSST { get; set; }

        [XmlElement("COFINSNT")]
        public CofinsNT COFINSNT { get; set; }

        [XmlElement("COFINSOutr")]
        public CofinsOutr COFINSOutr { get; set; }
    }
}
