/*
 * Queries a CNPJ lookup API and returns the response text, trimmed to the span from "<xml>"
 * through "</xml>" when the opening tag appears. Callers set CNPJ, call GetCNPJ, and read Erro if
 * it throws. SendPost builds the URL from the value after UtilsString.OnlyNumericChars and is
 * static, so it can be called without setting CNPJ.
 */
using System;
using System.Runtime.InteropServices;
using DraveMex;
using static DraveMex.WebServices;

namespace SafeVeltatecNFeNFCeUtils
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("SafeVeltatecNFeNFCeUtils.SafeConsultaCNPJ")]
    public class SafeConsultaCNPJ : ISafeConsultaCNPJ
    {
        public string CNPJ { get; set; }
        public string Erro { get; set; }

        public string GetCNPJ()
        {
            try
            {
                string strCNPJ = SendPost(CNPJ);

                // Remove campos extras caso existam na string
                if (strCNPJ.Contains("<xml>"))
                {
                    var posInicial = strCNPJ.IndexOf("<xml>");
                    // Adding 6 moves past "</xml>" so the tag stays in the result. Only the first
                    // occurrence of each tag is used, so text after the first closing tag is
                    // dropped.
                    var posFinal = (strCNPJ.IndexOf("</xml>") + 6);

                    strCNPJ = strCNPJ.Substring(posInicial, posFinal - posInicial);
                }

                return strCNPJ;
            }
            catch (Exception ex)
            {
                // The message is stored before the rethrow, so Erro holds the last failure until a
                // later one replaces it.
                Erro = ex.Message;
                throw ex;
            }
        }
        public static string SendPost(string pCNPJ)
        {
            try
            {
                return Get(string.Format(@"https://app.fiscal-services.example/HubDev/api/CNPJ/{0}", UtilsString.OnlyNumericChars(pCNPJ)), 60000, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
