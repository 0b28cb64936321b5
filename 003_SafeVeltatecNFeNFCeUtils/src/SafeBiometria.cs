/*
 * Forwards fingerprint calls over COM to BiometriaIDControl: checking the reader, capturing a
 * finger, and comparing two templates against a match threshold.
 */
using DraveMex;
using Newtonsoft.Json;
using System.Runtime.InteropServices;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeBiometria")]
    [ComVisible(true)]
    public class SafeBiometria : ISafeBiometria
    {
        #region "Properties"
        public string finger1 { get; set; }
        public string finger2 { get; set; }
        public int percExact { get; set; }

        #endregion

        #region "Methods"


        public bool CheckDevice()
        {
            return BiometriaIDControl.CheckDevice();
        }

        public string GetFinger()
        {
            return BiometriaIDControl.GetFinger();
        }

        public bool VerifyFinger()
        {
            // A percExact of 0, the int default when the caller never set it, becomes 80 before
            // comparing. The new value stays in the property for later calls.
            if (percExact == 0)
            {
                percExact = 80;
            }

            return BiometriaIDControl.VerifyFinger(finger1, finger2, percExact);
        }
        #endregion
    }
}
