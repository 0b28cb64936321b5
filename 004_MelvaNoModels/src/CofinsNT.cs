/*
 * Holds a single CST string for a COFINS group.
 */
namespace MelvaNo.Models
{
    public class CofinsNT
    {
        public string CST { get; set; }
    }
}
