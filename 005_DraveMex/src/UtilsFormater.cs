using System;
using System.Globalization;
using System.Text;

namespace DraveMex
{
    /// <summary>
    /// Utilitário de conversão e formatação de valores para XML, SQL e textos
    /// </summary>
    public static class UtilsFormater
    {
        private static bool IsNulo(object value) => value == null || value is DBNull || value.ToString().Trim() == "";

        /// <summary>
        /// Converte para decimal: textos usam ponto decimal (cultura invariante); nulo, DBNull, "" ou texto inválido dão 0
        /// </summary>
        public static decimal ToDecimal(object value)
        {
            decimal r;
            if (IsNulo(value)) return 0;
            if (value is string)
                return decimal.TryParse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : 0;
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        /// <summary>
        /// Valor com nDecimais casas, ponto decimal e sem separador de milhar (para SQL e XML); nulo vira zero
        /// </summary>
        /// <param name="pReservado">Aceito pelos chamadores, sem efeito no resultado</param>
        public static string FormatDecimalENUS(object value, int nDecimais = 2, bool pReservado = false)
        {
            return ToDecimal(value).ToString("F" + nDecimais, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Número como literal numérico do SQL; o texto vem do ToString() da cultura atual
        /// </summary>
        /// <param name="pReservado">Aceito pelos chamadores, sem efeito no resultado</param>
        /// <param name="pReservado2">Aceito pelos chamadores, sem efeito no resultado</param>
        public static string FormatNumber(object value, int nDecimais, int pReservado, bool pReservado2)
        {
            decimal r;
            decimal.TryParse(value?.ToString(), NumberStyles.Number, CultureInfo.CurrentCulture, out r);
            return r.ToString("F" + nDecimais, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Valor no formato brasileiro sem o símbolo da moeda, ex. 1.234,56
        /// </summary>
        public static string FormatCurrencyNoSimbol(decimal value, int nDecimais)
        {
            return value.ToString("N" + nDecimais, UtilsCulture.PT_BR);
        }

        /// <summary>
        /// Troca acentos e demais caracteres fora do ASCII (ç ã º ª – …) por ASCII; a marcação XML fica como está
        /// </summary>
        public static string FormatCaracteresEspeciais(object value)
        {
            if (value == null || value is DBNull) return "";

            const string de = "–—“”‘’°", para = "--\"\"''o";
            StringBuilder sb = new StringBuilder();
            foreach (char c in value.ToString().Normalize(NormalizationForm.FormKD))
            {
                if (c < 128) sb.Append(c);
                else if (de.IndexOf(c) >= 0) sb.Append(para[de.IndexOf(c)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Texto UTF-8 para Base64
        /// </summary>
        public static string ToBase64String(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Base64 para texto UTF-8
        /// </summary>
        public static string ToStringBase64(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        private static DateTime ToDateTime(object value)
        {
            return value is DateTime ? (DateTime)value : DateTime.Parse(value.ToString().Trim(), UtilsCulture.PT_BR);
        }

        /// <summary>
        /// Data no formato yyyy-MM-dd, de um DateTime ou de um texto de data (dd/MM/yyyy); nulo vira ""
        /// </summary>
        /// <param name="pPosicao">Num texto, posição onde começam os 10 caracteres da data</param>
        public static string FormatDateUS(object value, int pPosicao = 0)
        {
            if (IsNulo(value)) return "";
            if (!(value is DateTime)) value = UtilsString.Left(value.ToString().Substring(pPosicao), 10);
            return ToDateTime(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Data (DateTime ou texto dd/MM/yyyy) no formato pedido
        /// </summary>
        public static string FormatDate(object value, string format)
        {
            return ToDateTime(value).ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Hora no formato pedido
        /// </summary>
        public static string FormatTime(DateTime value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Data e hora da NF-e com o fuso: yyyy-MM-ddTHH:mm:ss-03:00. Sem hora, vale a hora da data;
        /// o fuso vem em horas ("-3") ou como "-03:00"; sem fuso, vale o da máquina
        /// </summary>
        public static string FormatDateTimeFuso(object date, object time, object fuso)
        {
            DateTime d = ToDateTime(date);
            TimeSpan t;
            if (time is TimeSpan) d = d.Date + (TimeSpan)time;
            else if (!IsNulo(time)) d = d.Date + (TimeSpan.TryParse(time.ToString().Trim(), out t) ? t : ToDateTime(time).TimeOfDay);

            string f = IsNulo(fuso) ? "" : fuso.ToString().Trim().TrimStart('+');
            TimeSpan o = f == "" ? TimeZoneInfo.Local.GetUtcOffset(d)
                       : f.Contains(":") ? TimeSpan.Parse(f) : TimeSpan.FromHours(double.Parse(f, CultureInfo.InvariantCulture));

            return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + (o < TimeSpan.Zero ? "-" : "+") + o.Duration().ToString(@"hh\:mm");
        }
    }
}
