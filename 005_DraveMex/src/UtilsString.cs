using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DraveMex
{
    /// <summary>
    /// Utilitário de textos
    /// </summary>
    public static class UtilsString
    {
        /// <summary>
        /// Verifica se o texto está vazio: nulo, "" ou só com brancos
        /// </summary>
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Retorna os primeiros n caracteres (o texto inteiro quando for menor); nulo continua nulo
        /// </summary>
        public static string Left(string value, int length)
        {
            if (value == null || value.Length <= length) return value;
            return value.Substring(0, length);
        }

        /// <summary>
        /// Retorna os últimos n caracteres (o texto inteiro quando for menor); nulo continua nulo
        /// </summary>
        public static string Right(string value, int length)
        {
            if (value == null || value.Length <= length) return value;
            return value.Substring(value.Length - length);
        }

        /// <summary>
        /// Completa com zeros à esquerda até o tamanho, sem cortar; nulo vira só zeros
        /// </summary>
        public static string PadLeftZero(object value, int length)
        {
            return (value?.ToString() ?? "").PadLeft(length, '0');
        }

        /// <summary>
        /// Deixa apenas os números (Utils.GetOnlyNumber); nulo continua nulo
        /// </summary>
        public static string OnlyNumericChars(string value)
        {
            return value?.GetOnlyNumber();
        }

        /// <summary>
        /// Deixa apenas letras e números; nulo continua nulo
        /// </summary>
        public static string OnlyAlphaNumericChars(string value)
        {
            return value == null ? null : new string(value.Where(char.IsLetterOrDigit).ToArray());
        }

        /// <summary>
        /// Limpa um campo para o XML da NF-e: tira acentos e pontuação (. - / ( ) etc.), mantém
        /// letras, números, espaços e maiúsculas/minúsculas; nulo ou DBNull vira ""
        /// </summary>
        public static string RemoveSpecialsNFe(object value)
        {
            string s = UtilsFormater.FormatCaracteresEspeciais(value);
            return new string(s.Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c))
                               .Select(c => char.IsWhiteSpace(c) ? ' ' : c).ToArray()).Trim();
        }

        /// <summary>
        /// Remove as quebras de linha e tabulações, junto com a indentação que as segue
        /// </summary>
        public static string RemoveNewLines(string value)
        {
            return value == null ? null : Regex.Replace(value, @"[\r\n\t]+\s*", "");
        }

        /// <summary>
        /// Base64 de um conteúdo compactado em GZip (docZip) para o texto UTF-8
        /// </summary>
        public static string ToStringUnzipBase64(string value)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(value)), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
