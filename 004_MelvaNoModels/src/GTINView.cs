/*
 * Checks whether a barcode string is a usable GTIN. fGetGTIN first runs ValidarEan, which applies
 * IsEanLength, HasOnlyNumericChars, PadLeft and CalcularDvEan in turn. It then keeps the code only
 * if its three-digit prefix falls inside a range of the table that GetJsonFromResource reads from
 * an embedded JSON resource. Each rejection returns the text "SEM GTIN". All members are static
 * and share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace MelvaNo.Models
{
    public class GTINView
    {
        public static string fGetGTIN(string ean)
        {
            string fGTIN = "SEM GTIN";

            if (ean == null)
                return fGTIN;

            if (ean.Length != 8 && ean.Length != 12 && ean.Length != 13 && ean.Length != 14)
                return fGTIN;

            if (!ValidarEan(ean))
                return fGTIN;

            int CodPref;

            // A 14-digit code has an extra leading digit, so its prefix is read from positions 1
            // to 3; for example, "17891234567892" gives 789.
            if (ean.Length == 14)
                CodPref = Convert.ToInt16(ean.Substring(1, 3));
            else
                CodPref = Convert.ToInt16(ean.Substring(0, 3));

            //Pegando todos arquivos do Assembly como recurso da aplicação
            Assembly myAssembly = Assembly.GetExecutingAssembly();

            string resource = myAssembly.GetName().Name + ".NFe.Tabelas.";

            // A range matches when CodigoI <= CodPref <= CodigoF, with both ends inclusive; the
            // table is read and parsed again on every call.
            var fGTINView = JsonConvert.DeserializeObject<List<GTIN>>(GetJsonFromResource(myAssembly, resource + "PrefixoGTIN.json"))
                .Where(g => g.CodigoI <= CodPref && !(g.CodigoF < CodPref)).ToList();

            if (fGTINView.Count > 0)
                fGTIN = ean;

            return fGTIN;
        }

        public static string GetJsonFromResource(Assembly assembly, string resourceName)
        {
            string json = "";

            // Returns an empty string when no resource has exactly this name; disposing the reader
            // also closes the stream.
            Stream stream = assembly.GetManifestResourceStream(resourceName);

            if (stream == null)
                return json;

            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.ASCII))
            {
                json = reader.ReadToEnd();
                reader.Close();
            }

            return json;
        }


        /// <summary>
        /// Expects the full code and drops its own check digit first. Weights 3 and 1 alternate
        /// from the rightmost remaining digit. Example: "1236" becomes "123", then 3×3 + 2×1 + 1×3
        /// = 14, the remainder is 4, and the result is 6; a remainder of 0 gives 0.
        /// </summary>
        public static int CalcularDvEan(string ean)
        {
            int dv = 0;

            int peso = 3;

            int somaPeso = 0;

            ean = ean.Substring(0, (ean.Length - 1)); // remove último dígito

            for (int pos = ean.Length - 1; pos >= 0; pos--)
            {
                string posAtual = ean.Substring(pos, 1);

                somaPeso += (Convert.ToInt32(posAtual) * peso);

                peso = 4 - peso;

            }

            int mod = somaPeso % 10;

            if (mod != 0)
            {
                dv = 10 - (mod);
            }

            return dv;
        }

        /// <summary>
        /// Returns the last digit unchecked; padding never changes which digit that is.
        /// </summary>
        public static int GetDvEan(string ean)
        {
            // deve se preencher para que o último dígito seja o dv
            if (ean.Length == 8 || ean.Length == 12)
            {
                ean = PadLeft(ean, 13, "0");
            }

            return Convert.ToInt32(ean.Substring(ean.Length - 1));
        }

        /// <summary>
        /// Needs a non-null string, because IsEanLength reads Length; text with non-digits returns
        /// false before Convert.ToInt32 could throw.
        /// </summary>
        public static bool ValidarEan(string ean)
        {
            if (!IsEanLength(ean))
                return false;

            if (!HasOnlyNumericChars(ean))
                return false;

            // deve se preencher para que o último dígito seja o dv
            if (ean.Length == 8 || ean.Length == 12)
            {
                ean = PadLeft(ean, 13, "0");
            }
            return Convert.ToInt32(ean.Substring(ean.Length - 1)) == CalcularDvEan(ean);
        }

        public static bool IsEanLength(string ean)
        {
            int length = ean.Length;
            return (length == 8 || length == 12 || length == 13 || length == 14);
        }
        /**
   * Completa a left de X sequencias o valor da variavel passada
   */

        public static string PadLeft(string value, int qtd, string sequence = "0")
        {
            // Prepends sequence (qtd - value.Length) times, so a value already qtd long gets
            // nothing; for example, PadLeft("12345678", 13) gives "0000012345678".
            string strFinal = string.Empty;

            for (var i = 0; i < (qtd - value.Length); i++)
            {
                strFinal += sequence;
            }

            return strFinal += value;
        }

        public static bool HasOnlyNumericChars(string value)
        {
            // A null value counts as numeric, while an empty string fails because the pattern
            // needs at least one digit.
            if (value == null)
                return true;
            return Regex.IsMatch(value, @"^[0-9]+$");
        }

    }
}
