/*
 * Sends a CPF to a lookup API and returns the reply, keeping only the first <xml>…</xml> block
 * when the reply contains one. A COM caller sets CPF, calls GetCPF and, on an exception, finds its
 * message in Erro. The static SendPost filters the value through UtilsString.OnlyNumericChars and
 * appends it to the URL path.
 */
using System;
using System.Runtime.InteropServices;
using DraveMex;
using static DraveMex.WebServices;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeConsultaCPF")]
    public class SafeConsultaCPF : ISafeConsultaCPF
    {


        public string CPF { get; set; }
        public string Erro { get; set; }
        public string GetCPF()
        {
            try
            {
                string strCPF = SendPost(CPF);

                // Remove campos extras caso existam na string
                if (strCPF.Contains("<xml>"))
                {
                    var posInicial = strCPF.IndexOf("<xml>");
                    // The end index includes the six characters of "</xml>". For "<xml>a</xml>"
                    // the start is 0 and the end is 6 + 6 = 12, so the whole string is kept.
                    var posFinal = (strCPF.IndexOf("</xml>") + 6);

                    strCPF = strCPF.Substring(posInicial, posFinal - posInicial);
                }

                return strCPF;
            }
            catch (Exception ex)
            {
                // Erro is set only on failure and is never cleared by a successful call.
                Erro = ex.Message;
                throw ex;
            }
        }
        public static string SendPost(string pCPF)
        {
            try
            {
                return Get(string.Format(@"https://app.fiscal-services.example/HubDev/api/CPF/{0}", UtilsString.OnlyNumericChars(pCPF)), 60000, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
