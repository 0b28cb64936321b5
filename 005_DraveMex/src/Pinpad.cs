/*
 * Drives a card pinpad through native functions loaded from a fixed-path DLL. Each public method
 * opens the serial port, performs one device operation and closes the port again, so callers never
 * manage the port themselves. The operations are writing the display, capturing an encrypted PIN
 * block, and reading card data. Every native call reports its status through the single static
 * dwResult field, which each call overwrites, and the code treats zero as success. Outputs of the
 * card read stay in static fields between calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DraveMex
{
    public static class Pinpad
    {
        /// <summary>
        /// All entry points load from this same absolute DLL path, so the library must exist there
        /// on the terminal, and each function writes its status into the final ref argument.
        /// </summary>
        [DllImport("c:\\alpha\\dlls\\ppc900.dll")]
        public static extern void PPC_OpenSerial(byte[] bPort, ref uint dwResult);

        [DllImport("c:\\alpha\\dlls\\ppc900.dll")]
        public static extern void PPC_CloseSerial(ref uint dwResult);

        [DllImport("c:\\alpha\\dlls\\ppc900.dll")]
        public static extern void PPC_ClearDisplay(ref uint dwResult);

        [DllImport("c:\\alpha\\dlls\\ppc900.dll")]
        public static extern void PPC_DisplayString(byte bLine, byte[] sString, ref uint dwResult);

        /// <summary>
        /// The StringBuilder arguments carry the prompt text in, and the native side fills the last
        /// four builders with PIN status, PIN length, the encrypted data block and the KSN.
        /// </summary>
        [DllImport("c:\\alpha\\dlls\\ppc900.dll")]
        public static extern void PPC_CapturePINBlock(byte bPINMin, byte bPINMax, byte bClear, byte bAutoEnd, ushort usTimeout, byte bScreenStyle, byte bPwdLine, byte bLine1, System.Text.StringBuilder sMsgLine1, byte bLine2, System.Text.StringBuilder sMsgLine2, byte bLine3, System.Text.StringBuilder sMsgLine3, byte bLine4, System.Text.StringBuilder sMsgLine4, byte bMode, byte bIndex, byte bKeyOpt, System.Text.StringBuilder sEncWKey, byte bFormat, byte bPAD, byte bCN, System.Text.StringBuilder sPAN, byte bTimeMsg, byte bScreenStyleA, byte bLine1A, System.Text.StringBuilder sMsgLine1A, byte bLine2A, System.Text.StringBuilder sMsgLine2A, System.Text.StringBuilder bPINStatus, System.Text.StringBuilder bPINLen, System.Text.StringBuilder sEncDataBlk, System.Text.StringBuilder sKeyKSN, ref uint dwResult);


        /// <summary>
        /// The native side fills the byte-array buffers and returns scalar card results through the
        /// ref bytes and dwIssuerCode.
        /// </summary>
        [DllImport("c:\\alpha\\dlls\\ppc900.dll")]
        public static extern void PPC_GetEMVCard(byte bTimeout, byte bNetwork, byte bAppType, byte[] sIniAmount, byte[] sDate
            , byte[] sHour, byte[] sTimeStamp, ref byte bCardType, ref byte bChipLastStatus, ref byte bAppTypeSelected
            , ref byte bNetworkSelected, ref byte bAIDIdx, byte[] sTrk1, byte[] sTrk2, byte[] sTrk3, byte[] sPAN, ref byte bPANSeq
            , byte[] sAppLabel, ref byte bServCode, byte[] sCardHolder, byte[] sApplExpir, ref byte bCardExtNum
            , byte[] sBalance, ref uint dwIssuerCode, byte[] sAcquirerData, ref uint dwResult);

        /// <summary>
        /// Shared status of the most recent native call; every method passes it by ref, so a check
        /// made right after a call reads that call's outcome and any earlier value is lost.
        /// </summary>
        private static uint dwResult = 0;
        /// <summary>
        /// Timeout value passed as the first GetEMVCard argument.
        /// </summary>
        private static byte tempoLimite = Convert.ToByte(60);

        /// <summary>
        /// Input buffers for GetEMVCard; pGetCartao replaces them with NUL-terminated strings
        /// before each read, so the sizes declared here do not limit what is sent.
        /// </summary>
        private static byte[] inicialTransacao = new byte[13];
        private static byte[] sCashBackAmount = new byte[13];
        private static byte[] sEncWK = new byte[17];
        private static byte[] dataTransacao = new byte[7];
        private static byte[] horaTransacao = new byte[7];
        private static byte[] timeStamp = new byte[11];
        /// <summary>
        /// These receive the card type, chip status and selection results from GetEMVCard by ref;
        /// they keep the last read's values between calls and are not returned to callers.
        /// </summary>
        private static byte tipoCartaoLido = 0;
        private static byte statusChip = 0;
        private static byte tipoTransacao = 0;
        private static byte adquirenteSelecionado = 0;
        private static byte bAIDIdx = 0;
        private static byte[] floorLimit = new byte[9];
        

        /// <summary>
        /// Abrir a porta de comunicação
        /// </summary>
        /// <returns>
        /// true / false
        /// </returns>
        public static bool pAbrirPorta(string port)
        {
            // The port text is parsed as a number and sent as one byte followed by a zero
            // terminator, e.g. "3" becomes {3, 0}; text that is not an integer from 0 to 255
            // throws before the native call.
            PPC_OpenSerial(new byte[] { Convert.ToByte(port), (byte)0 }, ref dwResult);

            if (dwResult == 0)
                return true;
            else return false;
        }

        /// <summary>
        /// Fechar a porta de comunicação
        /// </summary>
        /// <returns>
        /// true / false
        /// </returns>
        public static bool pFecharPorta()
        {
            PPC_CloseSerial(ref dwResult);

            if (dwResult == 0)
                return true;
            else return false;
        }

        /// <summary>
        /// Builds n copies of a single character; Char.Parse throws unless text is exactly one
        /// character, e.g. Repeat("0", 48) gives 48 zeros.
        /// </summary>
        public static string Repeat(string text, int n)
        {
            return new System.String(
                System.Char.Parse(text), n);
        }
            
        /// <summary>
        /// Captures a PIN and returns the encrypted data block text, or the literal "ERRO" when the
        /// capture reports a non-zero status; the four linha parameters are the prompt messages.
        /// </summary>
        public static string pGetSenha(string port, string linha1 = " POR FAVOR ", string linha2 = " DIGITE A SENHA ", string linha3 = " ", string linha4 = " ")
        {
            // Accepts 4 to 8 digits, and the timeout value 60 is passed to the device as it is.
            byte bPINMin = 4,
            bPINMax = 8,
            bClear = 0,
            bAutoEnd = 1;
            ushort usTimeout = 60;
            byte
            bScreenStyle = 8,
            bPwdLine = 5,
            bLine1 = 1;
            System.Text.StringBuilder
            sMsgLine1 = new System.Text.StringBuilder(linha1);
            byte bLine2 = 2;
            System.Text.StringBuilder sMsgLine2 = new System.Text.StringBuilder(linha2);
            byte bLine3 = 3;
            System.Text.StringBuilder sMsgLine3 = new System.Text.StringBuilder(linha3);
            byte bLine4 = 6;
            System.Text.StringBuilder sMsgLine4 = new System.Text.StringBuilder(linha4);
            byte
            bMode = 1,
            bIndex = 4,
            bKeyOpt = 1;
            // The working key argument is 48 '0' characters built by Repeat.
            System.Text.StringBuilder
            sEncWKey = new System.Text.StringBuilder(Repeat("0", 48));
            byte
            bFormat = 0,
            bPAD = 70,
            bCN = 0;
            // A PAN of twelve zeros is passed in place of a card number.
            System.Text.StringBuilder
            sPAN = new System.Text.StringBuilder("000000000000");
            byte
            bTimeMsg = 5,
            bScreenStyleA = 4,
            bLine1A = 2;
            // The empty builders from here on are output buffers that the native call fills.
            System.Text.StringBuilder
            sMsgLine1A = new System.Text.StringBuilder();
            byte bLine2A = 3;
            System.Text.StringBuilder sMsgLine2A =
            new System.Text.StringBuilder();
            System.Text.StringBuilder
            bPINStatus = new System.Text.StringBuilder();
            System.Text.StringBuilder
            bPINLen = new System.Text.StringBuilder();
            System.Text.StringBuilder
            sEncDataBlk = new System.Text.StringBuilder();
            System.Text.StringBuilder
            sKeyKSN = new System.Text.StringBuilder();

            // The open result is not checked, so only the status written by the capture call below
            // decides the return value.
            pAbrirPorta(port);

            PPC_CapturePINBlock(
                bPINMin,
                bPINMax,
                bClear,
                bAutoEnd,
                usTimeout,
                bScreenStyle,
                bPwdLine,
                bLine1,
                sMsgLine1,
                bLine2,
                sMsgLine2,
                bLine3,
                sMsgLine3,
                bLine4,
                sMsgLine4,
                bMode,
                bIndex,
                bKeyOpt,
                sEncWKey,
                bFormat,
                bPAD,
                bCN,
                sPAN,
                bTimeMsg,
                bScreenStyleA,
                bLine1A,
                sMsgLine1A,
                bLine2A,
                sMsgLine2A,
                bPINStatus,
                bPINLen,
                sEncDataBlk,
                sKeyKSN,
                ref dwResult);

            // The port is closed on both branches, and closing overwrites dwResult, so the status
            // has to be tested before pFecharPorta, as it is here.
            if (dwResult == 0)
            {
                pFecharPorta();
                return sEncDataBlk.ToString();
            }
            else
            {
                pFecharPorta();
                return "ERRO";
            }
        }

        /// <summary>
        /// Shows up to four lines, blocks the calling thread for sleepTime milliseconds, then
        /// closes the port; none of the display statuses are checked.
        /// </summary>
        public static void pDisplay(string port, string linha1 = "", string linha2 = "", string linha3 = "", string linha4 = "", int sleepTime = 2000)
        {
            byte[] bytelinha1 = new byte[16];
            pAbrirPorta(port);

            PPC_ClearDisplay(ref dwResult);

            // Encoding.ASCII turns any non-ASCII character, such as an accented letter, into '?',
            // and no length limit or terminator is added to the bytes.
            bytelinha1 = (System.Text.Encoding.ASCII.GetBytes(linha1));
            PPC_DisplayString(1, bytelinha1, ref dwResult);

            bytelinha1 = (System.Text.Encoding.ASCII.GetBytes(linha2));
            PPC_DisplayString(2, bytelinha1, ref dwResult);

            bytelinha1 = (System.Text.Encoding.ASCII.GetBytes(linha3));
            PPC_DisplayString(3, bytelinha1, ref dwResult);

            bytelinha1 = (System.Text.Encoding.ASCII.GetBytes(linha4));
            PPC_DisplayString(4, bytelinha1, ref dwResult);
            System.Threading.Thread.Sleep(sleepTime);

            pFecharPorta();
        }

        /// <summary>
        /// Reads a card through GetEMVCard and returns its track 1 text; the decoded name, label,
        /// sNascimento and track summary stay local to this method.
        /// </summary>
        public static string pGetCartao(string port)
        {
            // A fixed amount, date, time and timestamp are sent, each terminated by a NUL
            // character.
            inicialTransacao = System.Text.Encoding.UTF8.GetBytes("000000001000" + '\0');
            dataTransacao = System.Text.Encoding.UTF8.GetBytes("161215" + '\0');
            horaTransacao = System.Text.Encoding.UTF8.GetBytes("190000" + '\0');
            timeStamp = System.Text.Encoding.UTF8.GetBytes("0000000000" + '\0');

            // These are 128-byte output buffers for the native side to fill; new arrays already
            // start zeroed.
            byte[] sTrilha1 = new byte[128];
            byte[] sTrilha2 = new byte[128];
            byte[] sTrilha3 = new byte[128];

            Array.Clear(sTrilha1, 0, sTrilha1.Length);
            Array.Clear(sTrilha2, 0, sTrilha2.Length);
            Array.Clear(sTrilha3, 0, sTrilha3.Length);


            byte[] sPAN = new byte[128];
            Array.Clear(sPAN, 0, sPAN.Length);
            byte bPANSeq = 0;

            byte[] sAppLabel = new byte[128];
            Array.Clear(sAppLabel, 0, sAppLabel.Length);
            byte bServCode = 0;

            byte[] sCardHolder = new byte[128];
            byte[] sApplExpir = new byte[128];
            Array.Clear(sCardHolder, 0, sCardHolder.Length);
            Array.Clear(sApplExpir, 0, sApplExpir.Length);
            byte bCardExtNum = 0;

            byte[] sBalance = new byte[128];
            Array.Clear(sBalance, 0, sBalance.Length);
            UInt32 dwIssuerCode = 0;

            byte[] sAcquirerData = new byte[128];


            // As in pGetSenha, the open result is not checked, and the port is closed right after
            // the read, before any decoding.
            pAbrirPorta(port);

            // Passes tempoLimite, 0 and 99 as the first three bytes; card outputs land in the
            // local buffers and in the static ref fields.
            PPC_GetEMVCard((byte)tempoLimite, Convert.ToByte(0), Convert.ToByte(99),
                inicialTransacao,
                dataTransacao,
                horaTransacao,
                timeStamp,
                ref tipoCartaoLido,
                ref statusChip,
                ref tipoTransacao,
                ref adquirenteSelecionado,
                ref bAIDIdx,
                sTrilha1,
                sTrilha2,
                sTrilha3,
                sPAN,
                ref bPANSeq,
                sAppLabel,
                ref bServCode,
                sCardHolder,
                sApplExpir,
                ref bCardExtNum,
                sBalance,
                ref dwIssuerCode,
                sAcquirerData,
                ref dwResult);

            pFecharPorta();

            // Each 128-byte buffer decodes to a 128-character string, and unfilled bytes become
            // NUL characters.
            string NOME = System.Text.Encoding.UTF8.GetString(sCardHolder);
            string sAgencia = System.Text.Encoding.UTF8.GetString(sAppLabel);
            string sCpfNasc = System.Text.Encoding.UTF8.GetString(sApplExpir);
            // sNascimento reorders the first six characters of sApplExpir in pairs, e.g. "300115"
            // becomes "15/01/30"; the 128-character string always has enough characters for these
            // substrings.
            string sNascimento = sCpfNasc.Substring(4, 2) + '/' + sCpfNasc.Substring(2, 2) + '/' + sCpfNasc.Substring(0, 2);

            // Only the name and the label have NULs removed and are trimmed.
            NOME = NOME.Replace("\0", "").Trim();
            sAgencia = sAgencia.Replace("\0", "").Trim();

            string STRILHA1 = System.Text.Encoding.UTF8.GetString(sTrilha1);
            string STRILHA2 = System.Text.Encoding.UTF8.GetString(sTrilha2);
            string STRILHA3 = System.Text.Encoding.UTF8.GetString(sTrilha3);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The decoded tracks always have 128 characters, so these checks are never false, even
            // when a track was not read.
            if(!string.IsNullOrEmpty(STRILHA1))
                sb.AppendFormat("Trilha 1: {0}\n", STRILHA1);
            if(!string.IsNullOrEmpty(STRILHA2))
                sb.AppendFormat("Trilha 2: {0}\n", STRILHA2);
            if(!string.IsNullOrEmpty(STRILHA3))
                sb.AppendFormat("Trilha 3: {0}\n", STRILHA3);

            // Track 1 is returned with its trailing NUL characters still in place.
            return STRILHA1;
        }
    }
}
