/*
 * Stand-in for the ControliD iDBio fingerprint reader SDK (namespace ControliD). It is NOT the real
 * SDK and drives no device: the "reader" is a list of image files named by the appSetting or
 * environment variable CONTROLID_IMAGENS (paths separated by ';'); each CaptureImage reads the next
 * one as an 8-bit grey image. A template is the image reduced to a 16x16 grid of mean grey levels
 * (Base64), and MatchTemplates scores two templates 0..2000 by the correlation of their grids.
 * Without that setting no device is configured and every call returns an error code.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;

namespace ControliD
{
    /// <summary>
    /// Códigos de retorno: BIO_OK é sucesso, os erros ficam abaixo dele
    /// </summary>
    public enum RetCode
    {
        ERROR_TEMPLATE_INVALIDO = -4,
        ERROR_IMAGEM_INVALIDA = -3,
        ERROR_CAPTURA = -2,
        ERROR_SEM_DISPOSITIVO = -1,
        BIO_OK = 0
    }

    public class CIDBio
    {
        private const int Grade = 16;
        private static int proxima = 0;

        private static string[] Imagens()
        {
            string s = ConfigurationManager.AppSettings["CONTROLID_IMAGENS"] ?? Environment.GetEnvironmentVariable("CONTROLID_IMAGENS");
            return (s ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public RetCode GetDeviceInfo(out string descricao, out string serial, out string versao)
        {
            descricao = serial = versao = "";
            if (Imagens().Length == 0) return RetCode.ERROR_SEM_DISPOSITIVO;
            descricao = "iDBio (stand-in)";
            serial = "0";
            versao = "stand-in";
            return RetCode.BIO_OK;
        }

        public RetCode CaptureImage(out byte[] imageBuf, out uint width, out uint height)
        {
            imageBuf = null; width = height = 0;
            string[] imagens = Imagens();
            if (imagens.Length == 0) return RetCode.ERROR_SEM_DISPOSITIVO;
            string arquivo = imagens[proxima++ % imagens.Length];
            if (!File.Exists(arquivo)) return RetCode.ERROR_CAPTURA;
            using (Bitmap bmp = new Bitmap(arquivo))
            {
                width = (uint)bmp.Width; height = (uint)bmp.Height;
                imageBuf = new byte[bmp.Width * bmp.Height];
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        imageBuf[y * bmp.Width + x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
            }
            return RetCode.BIO_OK;
        }

        public RetCode ExtractTemplateFromImage(uint width, uint height, byte[] imageBuf, out string template, out int quality)
        {
            template = null; quality = 0;
            if (imageBuf == null || width < Grade || height < Grade || imageBuf.Length < width * height) return RetCode.ERROR_IMAGEM_INVALIDA;
            byte[] grade = new byte[Grade * Grade];
            for (int gy = 0; gy < Grade; gy++)
                for (int gx = 0; gx < Grade; gx++)
                {
                    long soma = 0, n = 0;
                    for (long y = gy * height / Grade; y < (gy + 1) * height / Grade; y++)
                        for (long x = gx * width / Grade; x < (gx + 1) * width / Grade; x++, n++)
                            soma += imageBuf[y * width + x];
                    grade[gy * Grade + gx] = (byte)(soma / n);
                }
            // A qualidade é o contraste da grade: uma imagem lisa não tem digital
            quality = Math.Min(100, (int)(Desvio(grade) * 100 / 64));
            template = Convert.ToBase64String(grade);
            return RetCode.BIO_OK;
        }

        public RetCode MatchTemplates(string template1, string template2, out int score)
        {
            score = 0;
            byte[] a = LerTemplate(template1), b = LerTemplate(template2);
            if (a == null || b == null) return RetCode.ERROR_TEMPLATE_INVALIDO;
            double ma = a.Average(v => (double)v), mb = b.Average(v => (double)v);
            double cov = 0;
            for (int i = 0; i < a.Length; i++) cov += (a[i] - ma) * (b[i] - mb);
            double da = Desvio(a), db = Desvio(b);
            double corr = da == 0 || db == 0 ? (a.SequenceEqual(b) ? 1 : 0) : cov / a.Length / (da * db);
            score = (int)Math.Round(Math.Max(0, corr) * 2000);
            return RetCode.BIO_OK;
        }

        public static string GetErrorMessage(RetCode ret)
        {
            switch (ret)
            {
                case RetCode.BIO_OK: return "Sucesso";
                case RetCode.ERROR_SEM_DISPOSITIVO: return "Leitor biométrico não encontrado";
                case RetCode.ERROR_CAPTURA: return "Falha na captura da digital";
                case RetCode.ERROR_IMAGEM_INVALIDA: return "Imagem da digital inválida";
                case RetCode.ERROR_TEMPLATE_INVALIDO: return "Template inválido";
                default: return "Erro desconhecido: " + (int)ret;
            }
        }

        private static byte[] LerTemplate(string template)
        {
            try
            {
                byte[] b = Convert.FromBase64String(template ?? "");
                return b.Length == Grade * Grade ? b : null;
            }
            catch (FormatException) { return null; }
        }

        private static double Desvio(byte[] v)
        {
            double m = v.Average(x => (double)x);
            return Math.Sqrt(v.Average(x => (x - m) * (x - m)));
        }
    }
}
