/*
 * Set finger1, finger2 and percExact before calling; none of the three methods takes arguments.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    public interface ISafeBiometria
    {
        string finger1 { get; set; }
        string finger2 { get; set; }
        int percExact { get; set; }

        bool CheckDevice();
        string GetFinger();
        bool VerifyFinger();
    }
}
