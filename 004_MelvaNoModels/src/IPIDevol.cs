namespace MelvaNo.Models
{
    public class IPIDevol
    {
        public string vIPIDevol { get; set; }
    }
}
