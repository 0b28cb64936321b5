/*
 * Same shape as ISafeCadEFDCEST: set the four properties, then call the argument-free void method.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeCadEFDNCM
    {
        string HostRest { get; set; }
        string bdServer { get; set; }
        string bdName { get; set; }
        string bdPassword { get; set; }

        void GetCadEFDNCM();
    }
}
