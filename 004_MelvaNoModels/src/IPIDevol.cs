/*
 * Two string fields, pDevol and vIPIDevol, written as elements by name.
 */
namespace MelvaNo.Models
{
    public class IPIDevol
    {
        public string pDevol { get; set; }

        public string vIPIDevol { get; set; }
    }
}
