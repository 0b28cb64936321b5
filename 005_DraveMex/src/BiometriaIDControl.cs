/*
 * Wraps a fingerprint reader through the CIDBio API. A shared static reader handles device checks,
 * asynchronous capture and template matching. A capture becomes a base64 template string, and
 * VerifyFinger compares two such templates against a percentage threshold. Reader calls that fail
 * either throw with the library's error message or yield false.
 */
using ControliD;
using System;
using System.Threading.Tasks;

namespace DraveMex
{
    public static class BiometriaIDControl
    {
        public static CIDBio idbio = new CIDBio();

        /// <summary>
        /// True only when the device info query returns BIO_OK. The description, serial and version
        /// it reads are discarded.
        /// </summary>
        public static bool CheckDevice()
        {
            bool ok = false;
            string szDes, szSn, szVersion;
            if (idbio.GetDeviceInfo(out szDes, out szSn, out szVersion) == RetCode.BIO_OK)
            {
                ok = true;
            }
            return ok;
        }

        public static string GetFinger()
        {
            // Creates its own CIDBio instance instead of using the shared idbio field.
            CIDBio cidbio = new CIDBio();

            RetCode ret;
            byte[] imageBuf;
            ret = cidbio.CaptureImage(out imageBuf, out uint width, out uint height);
            // Any code below BIO_OK counts as failure. Codes at or above it go on to template
            // extraction.
            if (ret < RetCode.BIO_OK)
            {
                throw new ArgumentException(CIDBio.GetErrorMessage(ret));
            }

            // get template
            ret = cidbio.ExtractTemplateFromImage(width, height, imageBuf, out string szBase64Template, out int iQuality);
            if (ret < RetCode.BIO_OK)
            {
                throw new ArgumentException(CIDBio.GetErrorMessage(ret));
            }
            return szBase64Template;
        }
        /// <summary>
        /// Bundles the capture return code, image buffer and size so the background task can hand
        /// them back as one value.
        /// </summary>
        struct FingerImage
        {
            public RetCode ret;
            public byte[] imageBuf;
            public uint width;
            public uint height;
        }
        public static async Task<string> GetFingerAsync()
        {
                // Only the blocking capture runs on a thread-pool thread. Error checking and
                // template extraction run after the await.
                var fingerOutput = await Task.Run(() =>
                {
                RetCode ret;
                byte[] imageBuf;
                uint width, height;
                ret = idbio.CaptureImage(out imageBuf, out width, out height);
                return new FingerImage() { ret = ret, imageBuf = imageBuf, width = width, height = height };
                });

            if (fingerOutput.ret < RetCode.BIO_OK)
            {
                throw new ArgumentException(CIDBio.GetErrorMessage(fingerOutput.ret));
            }

            // get template
            RetCode retex = idbio.ExtractTemplateFromImage(fingerOutput.width, fingerOutput.height, fingerOutput.imageBuf, out string szBase64template, out int iQuality);
            if (retex < RetCode.BIO_OK)
            {
                throw new ArgumentException(CIDBio.GetErrorMessage(retex));
            }
            return szBase64template;
        }

        public static bool VerifyFinger(string Finger1, string Finger2, int percExact = 80)
        {
            bool retorno = false;
            int iScore;
            // A failed match call gives false, the same result as a score below the threshold.
            if (idbio.MatchTemplates(Finger1, Finger2, out iScore) < RetCode.BIO_OK)
            {
                return false;
            }
            // Scales the percentage to the score range. With the default 80, 2000 * 80 / 100 =
            // 1600, so a score of 1600 or more passes. Integer division truncates, so 33 gives
            // 660.
            int percD = 2000 * percExact / 100;
            if (iScore >= percD)
            {
                retorno = true;
            }
            return retorno;
        }

    }
}
