/*
 * Exposes Code 128 and GS1-128 barcode encoding to COM clients as thin wrappers over one encoder
 * instance and the Gs1128 helpers. Each subset method passes its input to f.Encode with a fixed
 * subset. GS1-128 input is first converted to a Code 128 input string and then encoded with
 * automatic subset choice. The FormatText methods return text from Gs1128.EncodeText, and the Hex
 * variants run the matching encoder and turn its output characters into a hex string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EvteNix;

namespace CRUFLEvteNix.Code128
{
    /// <summary>
    /// The fixed Guid keeps the COM class identity stable, and ClassInterfaceType.None means COM
    /// callers reach members only through ICode128Fonts.
    /// </summary>
    [Guid("00FD2FCF-7608-45CD-9A2A-DCCBC85D762F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Code128Fonts : ICode128Fonts
    {
        /// <summary>
        /// One encoder is shared by every encoding method of this instance.
        /// </summary>
        readonly Code128F f = new Code128F();
        #region ICode128Fonts Members

        public bool UFPrefixFunctions
        {
            get 
            {
                return false;
            }
        }

        public string Code128Auto(string strBarcode)
        {
            return f.Encode(strBarcode, Code128Subset.Auto);
        }

        public string Code128A(string strBarcode)
        {
            return f.Encode(strBarcode, Code128Subset.A);
        }

        public string Code128B(string strBarcode)
        {
            return f.Encode(strBarcode, Code128Subset.B);
        }

        public string Code128C(string strBarcode)
        {
            return f.Encode(strBarcode, Code128Subset.C);
        }

        public string GS1128(string strBarcode)
        {
            // GS1 data is rewritten into Code 128 input first, and the encoding then follows the
            // same Auto path as Code128Auto.
            string strInput = Gs1128.GetAsCode128InputString(strBarcode);
            return f.Encode(strInput, Code128Subset.Auto);
        }

        public string GS1128FormatText(string strBarcode)
        {
            return Gs1128.EncodeText(strBarcode, Gs1AiTextFormat.FormatText, false);
        }

        public string GS1128FormatText2(string strBarcode)
        {
            return Gs1128.EncodeText(strBarcode, Gs1AiTextFormat.FormatText2, false);
        }

        public string GS1128FormatText3(string strBarcode)
        {
            return Gs1128.EncodeText(strBarcode, Gs1AiTextFormat.FormatText3, false);
        }

        public string GS1128FormatText4(string strBarcode)
        {
            return Gs1128.EncodeText(strBarcode, Gs1AiTextFormat.FormatText4, false);
        }

        public string GS1128FormatTextCustom(string strBarcode, string stringFormat)
        {
            return Gs1128.EncodeText(strBarcode, stringFormat);
        }

        public string Mod10(string strBarcode)
        {
            return EvteNix.MyMath.Mod10(strBarcode);
        }

        public string Code128AutoHex(string strBarcode)
        {
            return this.ToHexString(this.Code128Auto(strBarcode));
        }
        public string Code128AHex(string strBarcode)
        {
            return this.ToHexString(this.Code128A(strBarcode));
        }
        public string Code128BHex(string strBarcode)
        {
            return this.ToHexString(this.Code128B(strBarcode));
        }
        public string Code128CHex(string strBarcode)
        {
            return this.ToHexString(this.Code128C(strBarcode));
        }
        public string GS1128Hex(string strBarcode)
        {
            return this.ToHexString(this.GS1128(strBarcode));
        }

        /// <summary>
        /// Each char is cast to a byte, keeping only its low 8 bits, and the dashes are removed
        /// from BitConverter's dash-separated output; for example "AB" gives "4142", and an empty
        /// string gives an empty result.
        /// </summary>
        string ToHexString(string str)
        {
            var bytes = new List<byte>(str.Length);
            foreach (var c in str)
            {
                bytes.Add((byte)c);
            }
            return BitConverter.ToString(bytes.ToArray()).Replace("-", "");
        }
        #endregion
    }
}
