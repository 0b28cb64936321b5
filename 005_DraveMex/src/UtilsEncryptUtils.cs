/*
 * Provides text encryption, hashing and a few derived-code routines. Encrypt and Decrypt run DES
 * with a key taken from the first 8 characters of _keyString and with _keyBytes as the IV, and
 * carry the ciphertext as upper-case hex through GetString and GetBytes. The EncryptMd5 overloads
 * and EncryptSha1 return lower-case hex digests. EncryptSAFE and DecryptSAFE form a reversible
 * pair that shifts character codes and reverses the text. GetVeltatecPassword and
 * GetMobilePassword derive date-based codes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DraveMex
{
    public static class UtilsEncryptUtils
    {
        /// <summary>
        /// Key comum entre as criptografias e descriptografias são sabidas
        /// </summary>
        private static byte[] _keyBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static string _keyString = "CHANGEME";

        /// <summary>
        /// Cria uma string criptografada com a chave atual
        /// </summary>
        /// <param name="bytes">array de bites para criptografar</param>
        /// <returns>string criptografada</returns>
        public static string Encrypt(byte[] bytes)
        {
            // DES needs an 8-byte key, so _keyString must be at least 8 characters, and those
            // characters must each be one byte in UTF-8.
            byte[] key = Encoding.UTF8.GetBytes(_keyString.Substring(0, 8));
            using (var des = new DESCryptoServiceProvider())
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(
                        memoryStream, des.CreateEncryptor(key, _keyBytes), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        cryptoStream.FlushFinalBlock();
                        // FlushFinalBlock must run before ToArray so the padded last block is
                        // included. Each byte becomes two hex digits, so the output length is
                        // twice the ciphertext length.
                        return GetString(memoryStream.ToArray());
                    }
                } 
            }
        }

        /// <summary>
        /// Extensão que retorna o valor criptografado da sttring, a chave é a self::key
        /// </summary>
        public static string Encrypt(this string text)
        {
            try
            {
                // A null or empty input gives an empty string, and so does any exception, so an
                // empty result does not tell the caller whether the input was empty or the
                // encryption failed.
                if (string.IsNullOrEmpty(text)) return string.Empty;
                return Encrypt(Encoding.UTF8.GetBytes(text));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Cria uma descriptografia do conteúdo cifrado com a Key atual
        /// </summary>
        public static string Decrypt(this string text)
        {
            try
            {
                if (string.IsNullOrEmpty(text)) return string.Empty;

                byte[] key = Encoding.UTF8.GetBytes(_keyString.Substring(0, 8));
                using (var des = new DESCryptoServiceProvider())
                {
                    // GetBytes expects an even-length hex string. Odd lengths, non-hex characters,
                    // or a wrong key or padding throw, and the catch below turns all of these into
                    // an empty string.
                    byte[] bytes = GetBytes(text);
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(
                            memoryStream, des.CreateDecryptor(key, _keyBytes), CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytes, 0, bytes.Length);
                            cryptoStream.FlushFinalBlock();
                            // The decrypted bytes are read as UTF-8, which matches the encoding
                            // Encrypt(string) used for the plaintext.
                            return Encoding.UTF8.GetString(memoryStream.ToArray());
                        }
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string GetString(System.Collections.Generic.IEnumerable<byte> data)
        {
            var str = new StringBuilder();
            foreach (var b in data)
                str.Append(b.ToString("X2"));
            return str.ToString();
        }
        private static byte[] GetBytes(string data)
        {
            var bytes = new byte[data.Length / 2];
            for (int i = 0; i < data.Length; i += 2)
                bytes[i / 2] = Convert.ToByte(data.Substring(i, 2), 16);
            return bytes;
        }

        #region MD5

        /// <summary>
        /// Gera o hash MD5 de uma Stream
        /// </summary>
        /// <param name="input">Stream para compor o hash MD5</param>
        /// <returns></returns>
        public static string EncryptMd5(this Stream input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // ComputeHash reads the stream from its current position to the end, so the caller
                // must position the stream first. The result is 32 lower-case hex characters.
                byte[] retVal = md5.ComputeHash(input);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Gera o hash MD5 de um array de bytes
        /// </summary>
        /// <param name="input">Bytes para compor o hash MD5</param>
        /// <returns></returns>
        public static string EncryptMd5(this byte[] input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] retVal = md5.ComputeHash(input);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Gera o hash MD5 de um texto
        /// </summary>
        /// <param name="input">Texto para pegar o hash MD5</param>
        /// <returns></returns>
        public static string EncryptMd5(this string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Encoding.Default is used here, not UTF-8, so for non-ASCII text the hash depends
                // on the platform's default encoding and can differ from hashing the UTF-8 bytes.
                byte[] retVal = md5.ComputeHash(Encoding.Default.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gera o hash MD5 de um arquivo
        /// </summary>
        /// <param name="filename">Nome do arquivo.</param>
        /// <returns></returns>
        public static string EncryptMd5FromFile(string filename)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(filename))
                {
                    byte[] retVal = md5.ComputeHash(stream);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        sb.Append(retVal[i].ToString("x2"));
                    }
                    // The explicit Close is redundant because the using block also disposes the
                    // stream.
                    stream.Close();
                    return sb.ToString();
                }
            }
        }
        /// <summary>
        /// Gera o hash MD5 de um arquivo
        /// </summary>
        /// <param name="fileInfo">arquivo.</param>
        /// <returns></returns>
        public static string EncryptMd5FromFile(this FileInfo fileInfo)
        {
            return EncryptMd5FromFile(fileInfo.FullName);
        }

        #endregion

        public static string GetVeltatecPassword(DateTime date, string userName)
        {
            // Only the calendar date keys the HMAC, so every call on the same day with the same
            // user name returns the same value.
            var str = date.Date.ToString("yyyyMMdd");
            var keyStr = Encoding.UTF8.GetBytes(str); var session = Encoding.UTF8.GetBytes(userName);
            var engine = new HMACSHA1(keyStr);
            // The first 8 bytes of the 20-byte HMAC-SHA1 digest are read as a signed Int64 in the
            // machine's byte order. The result can therefore be negative, but the last 10
            // characters are still digits as long as the number has at least 10 of them.
            var session_hash = BitConverter.ToInt64(engine.ComputeHash(session), 0);
            var result = session_hash.ToString();
            // If the decimal text is shorter than 10 characters, Substring throws.
            return result.Substring(result.Length - 10);
        }

        public static string GetMobilePassword(DateTime data)
        {
            try
            {
                var dia = data.Day;
                var mes = data.Month;
                var ano = System.Convert.ToInt32(data.Year.ToString().Substring(2));

                dia *= 2;
                mes *= 3;
                ano /= 2;

                // Example for 15 July 2024: day 15*2 = 30, month 7*3 = 21, year 24/2 = 12, giving
                // "122130". The values stay at two digits at most: day up to 62, month up to 36,
                // year up to 49.
                return UtilsString.PadLeftZero(ano.ToString(), 2) + UtilsString.PadLeftZero(mes.ToString(), 2) + UtilsString.PadLeftZero(dia.ToString(), 2);
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This reverses EncryptSAFE: it undoes the text reversal first, then subtracts 30 and adds
        /// pCon back to each code. pCon must equal the value used to encrypt.
        /// </summary>
        public static string DecryptSAFE(this string pTexto, int pCon = 0)
        {
            string v_s;
            string r_s = "";

            if (UtilsString.IsEmpty(pTexto)) { return ""; }

            // Primeira Etapa: Inverte texto
            // Proxima etapa: Converte
            // Encriptação por Char

            v_s = "";

            int v_Dim = pTexto.Length;
            while (v_Dim >= 1)
            {
                string v = pTexto.Substring(v_Dim - 1, 1);
                v_s += v;
                v_Dim -= 1;
            };

            // Descriptografa Caracter a Caracter
            int v_Funcao2CAA = 1;
            while (v_Funcao2CAA <= pTexto.Length)
            {
                char v_cAscii = System.Convert.ToChar(v_s.Substring(v_Funcao2CAA - 1, 1));

                // Example with pCon 0: the encrypted "`_" is reversed to "_`", and the codes 95
                // and 96 become 65 and 66, giving "AB".
                v_cAscii = System.Convert.ToChar(System.Convert.ToInt32(v_cAscii) - 30 + pCon);

                r_s += System.Convert.ToString(v_cAscii);
                v_Funcao2CAA += 1;
            };

            return r_s;
        }

        public static string EncryptSAFE(this string pTexto, int pCon = 0)
        {
            string v_s;
            string r_s = "";

            if (UtilsString.IsEmpty(pTexto)) { return ""; }

            // The text is upper-cased before shifting, so decrypting returns the upper-case form,
            // not the original casing.
            pTexto = pTexto.ToUpper();

            // Encriptação por caracter
            v_s = "";

            int v_Funcao2CAA = 1;
            while (v_Funcao2CAA <= pTexto.Length)
            {
                char v_cAscii = System.Convert.ToChar(pTexto.Substring(v_Funcao2CAA - 1, 1).ToString());
                // Each code moves up by 30 - pCon; for example, 'A' (65) becomes '_' (95) when
                // pCon is 0. A code pushed below 0 or above char range makes Convert.ToChar throw.
                v_cAscii = System.Convert.ToChar(System.Convert.ToInt32(v_cAscii) + 30 - pCon);
                v_s += System.Convert.ToString(v_cAscii);
                v_Funcao2CAA += 1;
            };

            // String Invertida
            int v_Dim = pTexto.Length;
            // The shifted text has the same length as pTexto, so reversing it by pTexto.Length
            // covers every character.
            while (v_Dim >= 1)
            {
                string v = v_s.Substring(v_Dim - 1, 1);
                r_s += v;
                v_Dim -= 1;
            }

            return r_s;
        }

        private static string CreateInfRespTec(int? idCsrt, string csrt, string chaveNFe)
        {
            string GerarHashCsrt()
            {
                // Without both an id and a CSRT value there is nothing to hash, so null is
                // returned.
                if (!idCsrt.HasValue || string.IsNullOrEmpty(csrt))
                {
                    return null;
                }

                // The CSRT is concatenated in front of the key, hashed with SHA-1 into 40 hex
                // characters, turned back into 20 raw bytes and Base64-encoded.
                return
                    Convert.ToBase64String(HexStringToByteArray((csrt + chaveNFe).EncryptSha1()));
            }

            return GerarHashCsrt();
        }

        public static byte[] HexStringToByteArray(this string inputHex)
        {
            // Removing dashes lets this accept the "AA-BB" form produced by BitConverter.ToString.
            // If the string has an odd length, the last character is ignored because the array
            // length rounds down.
            inputHex = inputHex.Replace("-", string.Empty);

            byte[] resultantArray = new byte[inputHex.Length / 2];
            for (int i = 0; i < resultantArray.Length; i++)
            {
                resultantArray[i] = System.Convert.ToByte(inputHex.Substring(i * 2, 2), 16);
            }

            return resultantArray;
        }

        public static string EncryptSha1(this string input)
        {
            using (SHA1 sha256 = SHA1.Create())
            {
                // The digest is 20 bytes, so the result is 40 lower-case hex characters.
                return (sha256.ComputeHash(Encoding.UTF8.GetBytes(input))).ToHexadecimal(upperCase: false);
            }
        }

        public static string ToHexadecimal(this byte[] value, bool upperCase = true)
        {
            var hexadecimal = "";

            foreach (byte b in value)
            {
                // Each byte is written as two lower-case digits and is only upper-cased at the end
                // if requested.
                hexadecimal += $"{b:x2}";
            }

            if (upperCase) hexadecimal = hexadecimal.ToUpper();

            return hexadecimal;
        }

    }
}
