/*
 * Pairs a pDevol string with an IPIDevol object written as an IPI element.
 */
using System.Xml.Serialization;

namespace MelvaNo.Models
{
    public class Impostodevol
    {
        public string pDevol { get; set; }

        [XmlElement("IPI")]
        public IPIDevol IPI { get; set; }
    }
}
