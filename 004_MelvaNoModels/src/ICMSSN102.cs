/*
 * Holds the orig and CSOSN strings, serialized under those names.
 */
namespace MelvaNo.Models
{
    public class ICMSSN102
    {
        public string orig { get; set; }

        public string CSOSN { get; set; }
    }
}
