/*
 * Tests the DraveMex helpers through their public static members, the way the COM classes use
 * them. The areas covered are access-key building, XML signing checked again with SignedXml, and
 * QR and barcode images read back with ZXing. Also covered are number, date and text formatting,
 * gzip-Base64 unpacking and Ionic zip output. The tests share no state. Only the signing test
 * reads a file outside its own data: the PFX under stubs/certs, found through Raiz. The zip test
 * makes and removes its own temporary folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using DraveMex;
using Xunit;

namespace Tests
{
    // DraveMex as the COM classes of 003 call it.
    public class DraveMexTests
    {
        /// <summary>
        /// Four folders above the test binaries' folder, where the stubs folder is looked up;
        /// changing the depth of the build output breaks this path.
        /// </summary>
        static string Raiz => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>
        /// Loads the Base64 bytes as a Bitmap and returns the text of the first code ZXing
        /// recognises, or null when none is found, so an unreadable image fails the equality check
        /// instead of throwing.
        /// </summary>
        static string Decodificar(string base64)
        {
            using (Bitmap bmp = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
                return new ZXing.BarcodeReader().Decode(bmp)?.Text;
        }

        [Fact]
        public void ChaveAcessoNFeTem44DigitosComDvModulo11()
        {
            string chave = UtilsDF.GerarChaveAcessoNFe(51, new DateTime(2024, 5, 10), "12.345.678/0001-95", "55", "1", "123", "1", "1234");
            // The key reads 51 | 2405 (year and month) | 12345678000195 (CNPJ without punctuation)
            // | 55 | 001 (series padded to 3) | 000000123 (number padded to 9) | 1 | 00001234
            // (code padded to 8) | 4, the final check digit.
            Assert.Equal("51240512345678000195550010000001231000012344", chave);
        }

        [Fact]
        public void AssinarXMLAssinaInfNFeComAssinaturaValida()
        {
            var cert = DraveMex.Certificado.GetCertificateFromFile(Path.Combine(Raiz, "stubs", "certs", "a1.pfx"), "1234");
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><idLote>1</idLote>" +
                         "<NFe><infNFe Id=\"NFe51240512345678000195550010000001231000012344\" versao=\"4.00\"><ide><cUF>51</cUF></ide></infNFe></NFe></enviNFe>";

            string assinado = Certificado2.AssinarXML(xml, "NFe", cert, true, true, "1234");

            // The XML declaration of the input is expected to be gone from the signed result.
            Assert.StartsWith("<enviNFe", assinado);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(assinado);
            XmlElement nfe = (XmlElement)doc.GetElementsByTagName("NFe")[0];
            // The Signature element must end up as the last child of NFe, right after infNFe, not
            // inside it.
            Assert.Equal("Signature", nfe.LastChild.LocalName);
            SignedXml signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)nfe.LastChild);
            Assert.True(signed.CheckSignature(cert.PublicKey.Key));
            // The single reference points to the Id attribute of infNFe, prefixed with '#'.
            Assert.Equal("#NFe51240512345678000195550010000001231000012344", ((Reference)signed.SignedInfo.References[0]).Uri);
        }

        [Fact]
        public void QRCodeEBarCodeGeramImagensLegiveis()
        {
            Assert.Equal("https://nfce.exemplo/qr?p=5124|2|1", Decodificar(QRCode.fGetQRCodeBase64("https://nfce.exemplo/qr?p=5124|2|1")));
            Assert.Equal("ABC-12345", Decodificar(BarCode.fGetBarCodeBase64("ABC-12345")));
        }

        [Fact]
        public void ConversoesDeValores()
        {
            Assert.Equal(1234.56m, UtilsFormater.ToDecimal("1234.56"));
            Assert.Equal(0m, UtilsFormater.ToDecimal(DBNull.Value));
            // Zero decimals rounds 1234.56 up to 1235, and the en-US form uses a dot where
            // decimals appear.
            Assert.Equal("1235", UtilsFormater.FormatDecimalENUS(1234.56m, 0));
            Assert.Equal("1234.5600", UtilsFormater.FormatDecimalENUS("1234.56", nDecimais: 4));
            // Brazilian grouping: dot for thousands and comma for decimals, with no currency
            // symbol.
            Assert.Equal("1.234,56", UtilsFormater.FormatCurrencyNoSimbol(1234.56m, 2));
            // The date part comes from the DateTime, the time from the string, and the offset "-3"
            // is widened to "-03:00".
            Assert.Equal("2024-05-10T14:30:00-03:00", UtilsFormater.FormatDateTimeFuso(new DateTime(2024, 5, 10), "14:30:00", "-3"));
        }

        [Fact]
        public void TextosParaONFe()
        {
            // Accents, the ordinal sign, the en dash and the ellipsis are turned into plain ASCII
            // while tags and quotes stay as they are.
            Assert.Equal("<a x=\"1\">Acao no 5 - teste...</a>", UtilsFormater.FormatCaracteresEspeciais("<a x=\"1\">Ação nº 5 – teste…</a>"));
            Assert.Equal("12345678909", UtilsString.RemoveSpecialsNFe(" 123.456.789-09 "));
            // Parentheses are dropped and the accent removed, but letters and the inner space
            // survive.
            Assert.Equal("ISENTO Joao", UtilsString.RemoveSpecialsNFe("ISENTO (João)"));
            // Line breaks and the indentation between tags go, while the space inside the text "1
            // 2" is kept.
            Assert.Equal("<a><b>1 2</b></a>", UtilsString.RemoveNewLines("<a>\r\n  <b>1 2</b>\r\n</a>"));

            MemoryStream ms = new MemoryStream();
            // The GZipStream must be disposed before ms.ToArray, because the gzip trailer is only
            // written on close; MemoryStream.ToArray still works after the stream is closed.
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
                gz.Write(Encoding.UTF8.GetBytes("<resNFe>ção</resNFe>"), 0, Encoding.UTF8.GetByteCount("<resNFe>ção</resNFe>"));
            Assert.Equal("<resNFe>ção</resNFe>", UtilsString.ToStringUnzipBase64(Convert.ToBase64String(ms.ToArray())));
        }

        [Fact]
        public void ZipEZipFolderGeramArquivosComAsEntradas()
        {
            // The trailing separator lets the file names below be appended directly.
            string pasta = Path.Combine(Path.GetTempPath(), "dravemex" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(pasta);
            foreach (string f in new[] { "a.xml", "b.xml", "c.txt" }) File.WriteAllText(pasta + f, f);

            Files.Zip("a.xml", "a.zip", pasta);
            Files.ZipFolder("*.xml", "lote.zip", pasta);

            using (var zip = Ionic.Zip.ZipFile.Read(pasta + "a.zip"))
                Assert.Equal(new[] { "a.xml" }, zip.EntryFileNames.ToArray());
            using (var zip = Ionic.Zip.ZipFile.Read(pasta + "lote.zip"))
                Assert.Equal(new[] { "lote.zip/a.xml", "lote.zip/b.xml" }, zip.EntryFileNames.OrderBy(x => x).ToArray());
            Directory.Delete(pasta, true);
        }
    }
}
