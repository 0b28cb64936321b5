/*
 * Converts the image returned by fGetBarCode into BMP bytes and returns them as Base64 text, using
 * a memory stream that is disposed after encoding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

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


        public static System.Drawing.Image fGetBarCode(string pTexto)
        {
            return null;
        }
    }
}
