/*
 * Converts the image returned by fGetBarCode into BMP bytes and returns them as Base64 text, using
 * a memory stream that is disposed after encoding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;

namespace DraveMex
{
    public static class BarCode
    {
        public static string fGetBarCodeBase64(string pTexto)
        {
            string resultado = "";

            Image barCode = fGetBarCode(pTexto);

            using (MemoryStream ms = new MemoryStream())
            {
                barCode.Save(ms, ImageFormat.Bmp);

                resultado = Convert.ToBase64String(ms.ToArray());
            }

            return resultado;
        }


        /// <summary>
        /// Imagem do código de barras Code 128 do texto
        /// </summary>
        public static System.Drawing.Image fGetBarCode(string pTexto)
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Height = 80, Margin = 10 }
            };
            return writer.Write(pTexto);
        }
    }
}
