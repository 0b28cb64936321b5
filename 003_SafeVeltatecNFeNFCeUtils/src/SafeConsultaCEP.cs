/*
 * Looks up a CEP through a web API and returns the raw response, cut down to its <xml>…</xml>
 * block when one is present. A COM caller sets CEP, calls GetCEP, and can read Erro after a
 * failure. SendPost passes the value through UtilsString.OnlyNumericChars before putting it in the
 * URL.
 */
using System;
using System.Runtime.InteropServices;
using DraveMex;
using static DraveMex.WebServices;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeConsultaCEP")]
    public class SafeConsultaCEP : ISafeConsultaCEP
    {
        public string CEP { get; set; }
        public string Erro { get; set; }
        public string GetCEP()
        {
            try
            {
                string strCEP = SendPost(CEP);

                // Remove campos extras caso existam na string
                if (strCEP.Contains("<xml>"))
                {
                    var posInicial = strCEP.IndexOf("<xml>");
                    // The + 6 is the length of "</xml>", so the closing tag is kept: in
                    // "ab<xml>x</xml>z" start is 2 and end is 8 + 6 = 14, giving "<xml>x</xml>".
                    var posFinal = (strCEP.IndexOf("</xml>") + 6);

                    // If the closing tag is absent, the end becomes -1 + 6 = 5, the length can go
                    // negative, and Substring throws into the catch below.
                    strCEP = strCEP.Substring(posInicial, posFinal - posInicial);
                }

                return strCEP;
            }
            catch (Exception ex)
            {
                // Erro keeps the message for COM callers before the exception is rethrown.
                Erro = ex.Message;
                throw ex;
            }
        }
        public static string SendPost(string pCEP)
        {
            try
            {
                return Get(string.Format(@"https://app.fiscal-services.example/HubDev/api/cep/{0}", UtilsString.OnlyNumericChars(pCEP)), 60000, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
