/*
 * Exposes barcode helpers over COM. GetBarCode encodes BarCode as a Base64 image, saves it to the
 * Arquivo path and returns the same Base64 text. GetStringUnzipBase64 runs the Arquivo value
 * through the unzip-and-Base64 string helper.
 */
using DraveMex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Point = System.Drawing.Point;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeBarCode")]
    [ComVisible(true)]
    public class SafeBarCode : ISafeBarCode
    {
        #region "Properties"
        public string BarCode { get; set; }
        public string Arquivo { get; set; }
        #endregion

        #region "Methods"

        public string GetBarCode()
        {
            string result = DraveMex.BarCode.fGetBarCodeBase64(BarCode);
            Files.SaveFileBase64ToBinary(Arquivo, result, false);
            return result;
        }

        public string GetStringUnzipBase64()
        {
            // Arquivo itself is handed to the helper; this method does not open or read a file.
            return UtilsString.ToStringUnzipBase64(Arquivo);
        }
        #endregion
    }
}
