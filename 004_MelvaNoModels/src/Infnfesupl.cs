/*
 * Carries the qrCode and urlChave values as plain strings.
 */
namespace MelvaNo.Models
{
    public class Infnfesupl
    {
        public string qrCode { get; set; }

        public string urlChave { get; set; }
    }
}
