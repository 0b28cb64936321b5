/*
 * Three string fields, kept as text so their formatting passes through unchanged.
 */
namespace MelvaNo.Models
{
    public class CofinsST
    {
        public string vBC { get; set; }

        public string pCOFINS { get; set; }

        public string vCOFINS { get; set; }
    }
}
