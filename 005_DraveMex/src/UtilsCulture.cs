/*
 * Exposes two shared read-only CultureInfo objects, pt-BR and en-US, built once on first use of
 * the class, for culture-fixed formatting and parsing.
 */
using System.Globalization;
using System.Runtime.CompilerServices;

namespace DraveMex
{
    public class UtilsCulture
    {
        public UtilsCulture()
        {
            

        }

        /// <summary>
        /// Retornar CulturaInfo
        /// </summary>
        public static readonly CultureInfo PT_BR = new CultureInfo("pt-BR");

        /// <summary>
        /// Retornar CulturaInfo
        /// </summary>
        public static readonly CultureInfo EN_US = new CultureInfo("en-US");
    }
}
