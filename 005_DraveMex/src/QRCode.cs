using System;
using QRCoder;

namespace DraveMex
{
    public static class QRCode
    {
        /// <summary>
        /// Gera a imagem (BMP) do QR Code do texto e a retorna em Base64, como BarCode.fGetBarCodeBase64
        /// </summary>
        public static string fGetQRCodeBase64(string pTexto)
        {
            using (QRCodeGenerator gerador = new QRCodeGenerator())
            using (QRCodeData dados = gerador.CreateQrCode(pTexto, QRCodeGenerator.ECCLevel.M))
            {
                return Convert.ToBase64String(new BitmapByteQRCode(dados).GetGraphic(10));
            }
        }
    }
}
