/*
 * Calls the SNGPC service client for COM callers to validate a user, query an uploaded file by
 * CNPJ and hash, and upload a file. Each call lower-cases Usuario and passes Senha unchanged.
 * EnviaArquivo hashes the XML text at Arquivo with line breaks and tabs removed, zips the file and
 * sends the zip bytes with that hash.
 */
using System;
using System.Linq;
using System.Text;


using SafeVeltatecNFeNFCeUtils.Service.SNGPC;
using System.Security.Cryptography;

namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafeSNGPC")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafeSNGPC : ISafeSNGPC
    {

        public string Usuario { get; set; }
        public string Senha { get; set; }
        public string Arquivo { get; set; }
        public string Hash { get; set; }

        public string CNPJ { get; set; }

        public string ValidarUsuario()
        {
            sngpc loSNGPC = new sngpc();
            return loSNGPC.ValidarUsuario(this.Usuario.ToLower(), this.Senha);
        }

        public string ConsultaDadosArquivo()
        {

            sngpc loSNGPC = new sngpc();
            return loSNGPC.ConsultaDadosArquivoSNGPC(this.Usuario.ToLower(), this.Senha, this.CNPJ, this.Hash);
            
        }

        public string EnviaArquivo()
        {


            ASCIIEncoding encoding= new ASCIIEncoding();

            SafeVeltatecNFeNFCeUtils.Service.SNGPC.sngpc loSNGPC = new sngpc();
            string xXML = "";
            string xArquivoZip = "";
            byte[] xBytes = null;
            string xHashMD5 = "";
            string xRetorno = "";

            xXML = DraveMex.Files.ReaderFileTxt(this.Arquivo);

            // If the file text is empty, no upload is made and an empty string is returned.
            if (!DraveMex.UtilsString.IsEmpty(xXML))
            {
                xXML = xXML.Replace("\r", "").Replace("\n", "").Replace("\t", "");

                // The hash covers the stripped text, but the zip is made from the file on disk,
                // which keeps its line breaks and tabs.
                xHashMD5 = GerarMD5(xXML);

                // The replace is case-sensitive, so nota.XML becomes nota.ZIP.
                xArquivoZip = this.Arquivo.Replace(".XML", ".ZIP");

                DraveMex.Files.Zip(this.Arquivo,xArquivoZip);
                xBytes = DraveMex.Files.ReaderFileBinary(xArquivoZip);

                xRetorno = loSNGPC.EnviaArquivoSNGPC(this.Usuario.ToLower(), this.Senha, xBytes, xHashMD5);
            }

            return xRetorno;

        }

        private string GerarMD5(string Arquivo)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            // Each character is ASCII-encoded before hashing, and the 16-byte MD5 digest becomes
            // 32 upper-case hex digits.
            byte[] buffer = encoding.GetBytes(Arquivo);

            buffer = x.ComputeHash(buffer);
            return ToHexString(buffer);
        }

        private string ToHexString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
