/*
 * Collects standalone static helpers and string extensions with no shared state: a ternary
 * wrapper, appSettings lookup, digit filtering, date and number validation, current date and time
 * text, and integer conversion. Parsing and formatting follow the current culture wherever the
 * framework calls do.
 */
using System;
using System.Configuration;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DraveMex
{
    /// <summary>
    /// Utilitário de codificação e decodificação
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Método utilizado para o tratamento do if ternário, utilizado pela expressão IIF
        /// </summary>
        /// <param name="expression">
        /// Expressão que irá ser avaliada
        /// </param>
        /// <param name="truePart">
        /// Parte que irá ser executada caso a expressão seja verdadeira
        /// </param>
        /// <param name="falsePart">
        /// Parte que irá ser executada caso a expressão seja falsa
        /// </param>
        /// <returns>
        /// Retorna o parametro truePart caso a expressão seja verdadeira e o parametro falsePart caso a expressão seja falsa.
        /// </returns>
        public static object IIf(bool expression, object truePart, object falsePart)
        {
            // The caller evaluates both truePart and falsePart before this runs, and the result
            // comes back as object, so callers must cast it.
            return expression ? truePart : falsePart;
        }

        /// <summary>
        /// Recuperar o valor do arquivo de configuração
        /// </summary>
        /// <param name="pKey">
        /// Chave do AppSettings
        /// </param>
        public static string GetConfigApp(string pKey)
        {
            // A key missing from appSettings yields null from the indexer, so ToString throws
            // NullReferenceException instead of returning a default.
            return ConfigurationManager.AppSettings[pKey].ToString();
        }

        /// <summary>
        /// Extension que limpa campo deixando apenas numeros
        /// </summary>
        public static string GetOnlyNumber(this string value)
        {
            // Splitting on each non-digit leaves only runs of digits, which are joined back, e.g.
            // "123.456-78" gives "12345678"; a null value throws.
            return string.Join("", Regex.Split(value, "[^\\d]"));
        }

        /// <summary>
        /// Extension que valida se um campo é um DateTime: verifica se o valor é uma instância de DateTime
        /// </summary>
        public static bool IsDateTime(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;

            DateTime myDT;
            // Parsing follows the current culture's date rules, so the same text may pass on one
            // machine and fail on another.
            return DateTime.TryParse(input, out myDT);
        }

        /// <summary>
        /// Extension que valida uma data
        /// </summary>
        public static bool IsDate(this string value)
        {
            const int maximumDatetimeValue = 2099;
            const int minimumDatetimeValue = 1900;

            bool result = true;
            // Expects day/month/year, e.g. "29/02/2024"; a null value throws at Split, and text
            // that does not split into three integer parts returns false.
            string[] data = value.Split(new char[] { '/' });

            int day;
            int month;
            int year;

            if (data.Length == 3 && int.TryParse(data[0], out day) && int.TryParse(data[1], out month) && int.TryParse(data[2], out year))
            {
                if (year >= minimumDatetimeValue && year <= maximumDatetimeValue)
                {
                    if (month >= 1 && month <= 12)
                    {
                        // Up to July, odd months have 31 days and even months 30, and from August
                        // the pattern flips, e.g. month 8 gives 31 and month 9 gives 30. February
                        // has 29 days whenever the year is divisible by 4, so "29/02/2024" passes
                        // and "29/02/2023" fails.
                        int daysInMonth = month == 2 ? (year % 4 == 0 ? 29 : 28) : (month <= 7 ? (month % 2 == 0 ? 30 : 31) : (month % 2 == 0 ? 31 : 30));
                        if (day >= 1 && day <= daysInMonth)
                            result = true;
                        else
                            result = false;
                    }
                    else
                        result = false;
                }
                else
                    result = false;
            }
            else
                result = false;

            return result;
        }

        /// <summary>
        /// Extension que valida se o objeto é um valor numérico
        /// </summary>
        public static bool IsNumeric(this object Expression)
        {
            // Null and DateTime are rejected first; Boolean counts as numeric along with Int16,
            // Int32, Int64, Decimal, Single and Double.
            if (Expression == null || Expression is DateTime)
            {
                return false;
            }

            if (Expression is Int16 || Expression is Int32 || Expression is Int64 || Expression is Decimal  || Expression is Single || Expression is Double || Expression is Boolean)
            {
                return true;
            }
            // Any other value, e.g. a string or a byte, is accepted when its text parses as a
            // Double under the current culture; the parsed value is discarded and any exception
            // means false.
            try
            {
                if (Expression is string)
                {
                    Double.Parse(Expression as string);
                }
                else
                {
                    Double.Parse(Expression.ToString());
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Recuperar a data atual
        /// </summary>
        public static string GetDateNow()
        {
            // The / in the format is the current culture's date separator, so the output reads
            // dd/MM/yyyy with slashes only where that separator is a slash.
            return System.DateTime.Now.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Recuperar a hora atual
        /// </summary>
        public static string GetTimeNow()
        {
            // hh is the 12-hour hour, so 15:30:00 is returned as 03:30:00, with no AM/PM marker.
            return System.DateTime.Now.ToString("hh:mm:ss");
        }

        /// <summary>
        /// Converter string em Int16
        /// </summary>
        public static Int16 ToInt16(this string value)
        {
            // Convert.ToInt16 returns 0 for null but throws on empty or non-numeric text and on
            // values outside the Int16 range.
            return Convert.ToInt16(value);
        }

        /// <summary>
        /// Converter string em Int32
        /// </summary>
        public static Int32 ToInt32(this string value)
        {
            // Text that UtilsString.IsEmpty reports as empty becomes 0; any other text must be a
            // valid Int32 or Convert throws.
            if (UtilsString.IsEmpty(value))
                value = "0";

            return Convert.ToInt32(value);
        }
    }
}
