/*
 * Its one void method takes no arguments; callers supply everything through the four properties.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeCadEFDCEST
    {
        string HostRest { get; set; }
        string bdServer { get; set; }
        string bdName { get; set; }
        string bdPassword { get; set; }

        void GetCadEFDCEST();
    }
}
