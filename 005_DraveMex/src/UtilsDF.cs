/*
 * Builds the 44-digit access key of an electronic invoice (NF-e) and encodes text for a Code 128
 * barcode font. GerarChaveAcessoNFe joins fixed-width fields into 43 digits and appends the check
 * digit from CalcularDvModulo11. GetSerieChave and GetNumeroNFChave read fields back from such a
 * key at fixed offsets. Encode128 is separate: it turns printable ASCII into a string of font
 * characters, including a checksum character.
 */
using System;

namespace DraveMex
{
    /// <summary>
    /// Utils Brasil
    /// </summary>
    public static class UtilsDF
    {
        /// <summary>
        /// Monta a chave de acesso da Nota fiscal Eletrônica
        /// </summary>
        /// <param name="uf">Código de Unidade da Federação</param>
        /// <param name="date">Data de Emissão da NF </param>
        /// <param name="cnpj">CNPJ do Emitente</param>
        /// <param name="modelo">Modelo do documento fiscal</param>
        /// <param name="serie">Número de Série do documento fiscal</param>
        /// <param name="numeroNF">Numero do documento fiscal</param>
        /// <param name="tipoEmissao">Força da NF:Normal/Contigência</param>
        /// <param name="codigoNF">Código ou CPF do emitente</param>
        /// <returns></returns>
        public static string GerarChaveAcessoNFe(int uf, DateTime date, string cnpj, string modelo, string serie,
                                                 string numeroNF, string tipoEmissao, string codigoNF = "")
        {
            // Only the two-digit year and the month go into the key; for example, a date in July
            // 2024 gives "2407".
            string ano = date.ToString("yyMM");

            if (UtilsString.IsEmpty(codigoNF))
            {
                // A fixed default eight-digit code is used when none is given, so two keys built
                // from identical inputs come out identical.
                codigoNF = "01522850";
            }

            // Deduções com base qual qtd de caracteres
            // 2 + 4 + 14 + 2 + 3 + 9 + 1 + 8 = 43 + 1 = 44 chars
            string chave = uf.ToString() + ano + UtilsString.PadLeftZero(UtilsString.OnlyNumericChars(cnpj), 14) + modelo +
                           UtilsString.PadLeftZero(serie, 3) + UtilsString.PadLeftZero(numeroNF, 9) +
                           tipoEmissao + UtilsString.PadLeftZero(codigoNF, 8);

            // The 43 digits before the check digit assume a two-digit uf, a two-character modelo
            // and a one-character tipoEmissao; any other widths shift every later field and break
            // the fixed offsets used by GetSerieChave and GetNumeroNFChave.
            return chave + CalcularDvModulo11(chave);
        }

        /// <summary>
        /// A partir da chave prepara os dados para GetSerie
        /// </summary>
        /// <param name="pChave"></param>
        /// <returns></returns>
        public static int GetSerieChave(string pChave)
        {
            // Offset 22 is where the series starts: 2 (uf) + 4 (yyMM) + 14 (CNPJ) + 2 (modelo) =
            // 22, and the series is 3 digits wide.
            return Utils.ToInt16(pChave.Substring(22, 3));
        }

        /// <summary>
        /// A partir da chave prepara os dados para GetNumeroNF
        /// </summary>
        /// <param name="pChave"></param>
        /// <returns></returns>
        public static int GetNumeroNFChave(string pChave)
        {
            // The invoice number follows the series at offset 22 + 3 = 25 and is 9 digits wide.
            return Utils.ToInt32(pChave.Substring(25, 9));
        }

        /// <summary>
        /// Calcula digito Verificador da Chave NFE
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string CalcularDvModulo11(string value)
        {
            // Weights start at 2 on the rightmost digit and rise to 9, then wrap back to 2. A
            // non-digit character makes Convert.ToInt32 throw.
            int pesoAtual = 2;
            int soma = 0;

            for (int i = (value.Length - 1); i >= 0; i--)
            {
                int valor = System.Convert.ToInt32(value[i].ToString());
                soma += (valor * pesoAtual);
                if (pesoAtual < 9)
                {
                    pesoAtual++;
                }
                else
                {
                    pesoAtual = 2;
                }

            }
            // Example for "123": 3*2 + 2*3 + 1*4 = 16, 16 % 11 = 5 and 11 - 5 = 6, so the digit is
            // "6". A remainder of 0 or 1 gives 11 or 10, and both become 0.
            int resto = 11 - (soma % 11);
            if (resto > 9)
            {
                resto = 0;
            }

            return resto.ToString();
        }

        #region Codigo de Barras 128

        public static string Encode128(string chaine)
        {
            int i = 1;
            int checksum = 0;

            int length = chaine.Length;
            // Errors come back as ordinary return strings, not exceptions, so a caller cannot tell
            // them from encoded output without checking for them.
            if (length == 0)
            {
                return "chaine vide";
            }

            i = 0;
            while (i < length)
            {
                // Every character must be printable ASCII (32 to 126) before any encoding starts.
                if ((chaine[i] < 32) || (chaine[i] > 126))
                {
                    return "chaine invalide";
                }
                i++;
            }

            bool tableB = true;
            i = 0;
            int lg = 0;
            string tmp = "";

            while (i < length)
            {
                if (tableB)
                {
                    // In character mode, a run of 4 digits is needed to switch to digit-pair mode
                    // at the start or when exactly 4 characters remain; anywhere else it takes 6.
                    // The inner loop counts down lg and stops at the first non-digit, so lg < 0
                    // means the whole run is numeric.
                    if ((i == 0) || (i + 3) == (length - 1))
                    {
                        lg = 4;
                    }
                    else
                    {
                        lg = 6;
                    }
                    lg--;
                    if ((i + lg) <= (length - 1))
                    {
                        while (lg >= 0)
                        {
                            if ((chaine[i + lg] >= '0') && (chaine[i + lg] <= '9'))
                            {
                                lg--;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    if (lg < 0)
                    {
                        if (i == 0)
                        {
                            // At i == 0 the digit-pair start character 205 opens the output; later
                            // in the text, 199 marks the switch to digit-pair mode.
                            tmp = char.ToString(((char)(205)));
                        }
                        else
                        {
                            tmp = tmp + char.ToString(((char)(199)));
                        }
                        tableB = false;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            // If the text does not begin with enough digits, it opens with start
                            // character 204 and stays in character mode.
                            tmp = char.ToString(((char)(204)));
                        }
                    }
                }

                if (tableB == false)
                {
                    lg = 2;
                    lg--;
                    // Digit-pair mode needs two more characters that are both digits. If fewer
                    // than two remain, lg stays at 1 and the code switches back to character mode.
                    if ((i + lg) < length)
                    {
                        while (lg >= 0)
                        {
                            if ((chaine[i + lg] >= '0') && (chaine[i + lg] <= '9'))
                            {
                                lg--;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    if (lg < 0)
                    {
                        // Each pair 00-99 becomes one character: values below 95 are shifted by 32
                        // and the rest by 100, so that the checksum loop below can reverse the
                        // shift.
                        int newChar = int.Parse(chaine.Substring(i, (2)));
                        if (newChar < 95)
                        {
                            newChar = newChar + 32;
                        }
                        else
                        {
                            newChar = newChar + 100;
                        }
                        tmp += ((char)(newChar)).ToString();
                        i += 2;
                    }
                    else
                    {
                        // Character 200 switches back to character mode. The same iteration then
                        // emits chaine[i] in the block below.
                        tmp += char.ToString(((char)(200)));
                        tableB = true;
                    }
                }

                if (tableB)
                {
                    tmp += chaine[i].ToString();
                    i++;
                }
            }

            i = 0;
            while (i <= (tmp.Length - 1))
            {
                int newChar = tmp[i];
                if (newChar < 127)
                {
                    newChar -= 32;
                }
                else
                {
                    newChar = newChar - 100;
                }
                if (i == 0)
                {
                    checksum = newChar;
                }
                // Each character is first mapped back to its value (subtract 32 below 127, else
                // 100). The start character counts once, and each later character is weighted by
                // its position, all modulo 103. For "1234": output 205, ',', 'B' gives values 105,
                // 12, 34; 105 % 103 = 2, then (2 + 12) % 103 = 14, then (14 + 2*34) % 103 = 82.
                checksum = (checksum + (i * newChar)) % 103;
                i++;
            }
            if (checksum < 95)
            {
                checksum = checksum + 32;
            }
            else
            {
                checksum = checksum + 100;
            }
            // The checksum value is shifted the same way as the data (82 becomes 'r'), and
            // character 206 always ends the string.
            tmp = tmp + char.ToString(((char)(checksum))) + char.ToString(((char)(206)));

            return tmp;
        }

        #endregion
    }
}
