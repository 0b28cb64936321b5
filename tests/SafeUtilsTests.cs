/*
 * Tests exercise the simpler COM classes directly: SafeFiles, SafeQRCode and SafeBarCode,
 * SafeDataBase, SafeLiberacaoSis and Certificado. Each test sets properties, calls one method and
 * checks the file, row, string or exception produced. A temporary folder per instance holds the
 * files, and certificates come from the repository's stubs/certs folder.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using DraveMex;
using SafeVeltatecNFeNFCeUtils;
using Xunit;

namespace Tests
{
    // The plain COM classes as the ERP uses them: create, set the properties, call one method.
    public class SafeUtilsTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        readonly SqlServerFixture db;
        /// <summary>
        /// Unique folder with a trailing slash, so file names can be appended directly.
        /// </summary>
        readonly string pasta = Path.Combine(Path.GetTempPath(), "safe-" + Guid.NewGuid().ToString("N")) + "/";
        static string Certs(string arq) => Path.Combine(Start.Raiz, "stubs", "certs", arq);

        public SafeUtilsTests(SqlServerFixture pDb)
        {
            db = pDb;
            Directory.CreateDirectory(pasta);
        }

        public void Dispose() => Directory.Delete(pasta, true);

        static string[] Entradas(string zip)
        {
            // Entry names are sorted so assertions do not depend on the order in the archive.
            using (var z = Ionic.Zip.ZipFile.Read(zip)) return z.EntryFileNames.OrderBy(n => n).ToArray();
        }

        [Fact]
        public void SafeFilesZipaSalvaELeBase64()
        {
            File.WriteAllText(pasta + "a.xml", "<a/>");
            File.WriteAllText(pasta + "b.xml", "<b/>");
            var files = new SafeFiles { Arquivo = "a.xml", ArquivoZip = "a.zip", Pasta = pasta };
            Assert.True(files.ZipFile());
            Assert.Equal(new[] { "a.xml" }, Entradas(pasta + "a.zip"));

            files = new SafeFiles { Arquivo = "*.xml", ArquivoZip = "lote.zip", Pasta = pasta };
            Assert.True(files.ZipFolder());
            // ZipFolder stores each matching file under the zip's own name as a folder prefix.
            Assert.Equal(new[] { "lote.zip/a.xml", "lote.zip/b.xml" }, Entradas(pasta + "lote.zip"));

            // SaveFileBinary writes the decoded Base64 to Arquivo, a full path here since Pasta is
            // not set.
            files = new SafeFiles { Arquivo = pasta + "c.bin", Base64 = Convert.ToBase64String(new byte[] { 1, 2, 255 }) };
            Assert.True(files.SaveFileBinary());
            Assert.Equal(new byte[] { 1, 2, 255 }, File.ReadAllBytes(pasta + "c.bin"));
            // The bytes written come back as the same Base64.
            Assert.Equal("AQL/", files.GetStringBase64());

            var gz = new MemoryStream();
            // Compresses the ten UTF-8 bytes of "<nfeProc/>"; the GZipStream has to be disposed
            // before ToArray so the stream is complete.
            using (var z = new GZipStream(gz, CompressionMode.Compress)) z.Write(Encoding.UTF8.GetBytes("<nfeProc/>"), 0, 10);
            // GetStringUnzipBase64 reads Arquivo as Base64 gzip data and returns the text inside.
            Assert.Equal("<nfeProc/>", new SafeFiles { Arquivo = Convert.ToBase64String(gz.ToArray()) }.GetStringUnzipBase64());
        }

        [Fact]
        public void QRCodeEBarCodeGravamAImagemERetornamBase64()
        {
            // through the start, as the ERP creates the class by its ProgId
            var r = Start.Run(pasta, "SafeVeltatecNFeNFCeUtils.SafeQRCode", "QRCode=https://nfce.exemplo/qr?p=1|2", "Arquivo=" + pasta + "qr.bmp", "GetQRCode");
            Assert.Equal(0, r.Codigo);
            // The output is the Base64 of the bitmap written to Arquivo.
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(pasta + "qr.bmp")), r.Saida);
            using (var bmp = new System.Drawing.Bitmap(pasta + "qr.bmp"))
                Assert.Equal("https://nfce.exemplo/qr?p=1|2", new ZXing.BarcodeReader().Decode(bmp).Text);

            var barras = new SafeBarCode { BarCode = "789100031550", Arquivo = pasta + "bar.bmp" };
            string base64 = barras.GetBarCode();
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(pasta + "bar.bmp")), base64);
        }

        [Fact]
        public void SafeDataBaseExecutaELevantaErro()
        {
            var sql = new SafeDataBase { ConectionString = db.ConnectionString(), SQL = "INSERT INTO Empresa (Codigo, ContratoKey) VALUES (7, 'K')" };
            sql.fBDExecute();
            Assert.Equal("K", db.Escalar("SELECT ContratoKey FROM Empresa WHERE Codigo = 7"));

            // The asynchronous variant returns before the update; the loop polls for up to 100 ×
            // 50 ms before the assertion.
            new SafeDataBase { ConectionString = db.ConnectionString(), SQL = "UPDATE Empresa SET ContratoKey = 'A' WHERE Codigo = 7" }.fBDExecuteAsync();
            for (int i = 0; i < 100 && (string)db.Escalar("SELECT ContratoKey FROM Empresa WHERE Codigo = 7") != "A"; i++) Thread.Sleep(50);
            Assert.Equal("A", db.Escalar("SELECT ContratoKey FROM Empresa WHERE Codigo = 7"));

            Assert.Throws<SqlException>(() => new SafeDataBase { ConectionString = db.ConnectionString(), SQL = "UPDATE Nada SET x = 1" }.fBDExecute());
            // Even the NoError variant lets a missing table's SqlException reach the caller.
            Assert.Throws<SqlException>(() => new SafeDataBase { ConectionString = db.ConnectionString(), SQL = "UPDATE Nada SET x = 1" }.fBDExecuteNoError());
        }

        [Fact]
        public void LiberacaoSisConfereModuloECnpjDoContrato()
        {
            // Encrypt produces the stored contract; GetContrato must return the decrypted XML.
            string contrato = "<Contrato><Empresa><Cnpj>12345678000195</Cnpj></Empresa><Modulos><Modulo>NFE</Modulo><Modulo>MDFE</Modulo></Modulos></Contrato>".Encrypt();
            var lib = new SafeLiberacaoSis { contrato = contrato, cnpj = "12345678000195", modulo = "NFE" };
            Assert.StartsWith("<Contrato>", lib.GetContrato());
            Assert.Equal("OK", lib.GetModulo());
            lib.modulo = "PDV";
            // A module missing from the contract's Modulos list is refused with its name in the
            // message.
            Assert.Equal("ERRO - Módulo [PDV] não liberado para este cliente. Consulte o seu fornecedor !", lib.GetModulo());
            lib.cnpj = "11222333000181";
            // The CNPJ check wins over the still-unlisted module PDV, so CNPJ is checked first.
            Assert.Equal("ERRO - CNPJ inválido !", lib.GetModulo());
            lib.contrato = "";
            // An empty contract is reported before the CNPJ check.
            Assert.Equal("ERRO - Contrato não informado !", lib.GetModulo());
        }

        [Fact]
        public void CertificadoDoArquivoEDoRepositorio()
        {
            var a1 = new SafeVeltatecNFeNFCeUtils.Certificado { IsA3 = false, arquivo = Certs("a1.pfx"), senha = "1234" };
            // Fields are '|'-separated: serial first, issuer at index 2.
            string[] inf = a1.GetCertificadoInf().Split('|');
            Assert.Equal("1A2B3C4D5E6F7081", inf[0]);
            Assert.Contains("NorroLix Test CA", inf[2]);

            var a3 = new SafeVeltatecNFeNFCeUtils.Certificado { IsA3 = true, serialnumber = "1A2B3C4D5E6F7081" };
            // The same certificate found in the store by serial must give identical information.
            Assert.Equal(a1.GetCertificadoInf(), a3.GetCertificadoInf());

            var vencido = new SafeVeltatecNFeNFCeUtils.Certificado { arquivo = Certs("vencido.pfx"), senha = "1234" };
            // An expired file raises ArgumentException whose message begins with the expiry
            // notice.
            Assert.StartsWith("Certificado vencido em ", Assert.Throws<ArgumentException>(() => vencido.GetCertificadoInf()).Message);
        }

        [Fact]
        public void CertificadoAssinaXMLPeloRepositorio()
        {
            var cert = new SafeVeltatecNFeNFCeUtils.Certificado
            {
                serialnumber = "1A2B3C4D5E6F7081",
                TagAssinar = "evento",
                XML = "<envEvento><idLote>1</idLote><evento><infEvento Id=\"ID1101115124\"><tpEvento>110111</tpEvento></infEvento></evento></envEvento>",
            };
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(cert.AssinarXML());
            // The signature is checked against the key embedded in the signed XML.
            var signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)doc.GetElementsByTagName("Signature")[0]);
            Assert.True(signed.CheckSignature());

            cert.serialnumber = "";
            // An empty serial raises a plain Exception, which Assert.Throws matches only by exact
            // type.
            Assert.Equal("Serial Certificado Vazio !", Assert.Throws<Exception>(() => cert.AssinarXML()).Message);
        }
    }
}
