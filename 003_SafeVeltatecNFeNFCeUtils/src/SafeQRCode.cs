/*
 * Makes a QR code image for COM callers and can read a file back as a string through DraveMex.
 */
namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafeQRCode")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafeQRCode : ISafeQRCode
    {

        public string QRCode { get; set; }
        public string Arquivo { get; set; }

        public string GetQRCode()
        {
            // The Base64 image is written to Arquivo as binary and also returned, so one call
            // gives both the file and the text.
            string xImg = DraveMex.QRCode.fGetQRCodeBase64(this.QRCode);
            DraveMex.Files.SaveFileBase64ToBinary(this.Arquivo, xImg);
            return xImg;
        }

        public string GetStringUnzipBase64()
        {
            return DraveMex.UtilsString.ToStringUnzipBase64(this.Arquivo);
        }
    }
}
